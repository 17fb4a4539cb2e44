/*
 * Fetches announcements for one context from the activation web service, orders them so unseen
 * ones come first, and shows the first one in an embedded Windows Forms browser that is hosted in
 * WPF. A history of shown announcement codes, each with a timestamp, is kept encrypted in the
 * registry under a key chosen by user or machine context, with a separate value for News and for
 * other types. The constructor collapses the parent element, ReadAnnouncements builds the browser
 * and starts navigation, and the browser events then make the parent visible, hook up link clicks
 * and record the code of the page that was shown. SaveShownAnnouncements writes that history back
 * and HideNews turns news off for good. shownAnnouncements is shared by OrderAnnouncements, the
 * document handler and the save step, and each read clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Win32;
using System.Diagnostics;
using CryptUtil;
using System.Windows.Media;
using ServiceClient.ActivationWebService;
using System.Windows.Controls;

namespace Ops
{
    public class Announcements
    {
        /// <summary>
        /// Context names passed to the service and added to the page URL as the ctx parameter.
        /// </summary>
        public static readonly string NOVAPDF_TRIAL_CONTEXT = "trial-ads-nova";
        public static readonly string BMON_TRIAL_CONTEXT = "trial-ads-bmon";
        public static readonly string NOVAPDF_CHECKUPDATES_CONTEXT = "checkforupdates-nova";
        public static readonly string DOPDF_CHECKUPDATES_CONTEXT = "checkforupdates-dopdf";
        public static readonly string BMON_CHECKUPDATES_CONTEXT = "checkforupdates-bmon";
        public static readonly string NOVAPDF_NEWS_CONTEXT = "novapdf-ads-tab";
        public static readonly string BMON_NEWS_CONTEXT = "bmon-ads-tab";

        private WebBrowser2 webBrowser;
        private string upgradePrices = String.Empty;
        /// <summary>
        /// Public starting height for Ann-type pages; OrderAnnouncements may raise it but never
        /// lowers it.
        /// </summary>
        public Int32 annMaxHeight = 200;
        private string annLink;
        private string upgradeLink = String.Empty;
        private bool navigationError = false;
        /// <summary>
        /// Announcement code mapped to the time it was last shown; it round-trips through UTC
        /// file-time numbers in the registry.
        /// </summary>
        private Dictionary<string, DateTime> shownAnnouncements;
        /// <summary>
        /// Set true when there is an unseen announcement, an expired one, no history at all, or any
        /// News item; callers read it after ReadAnnouncements.
        /// </summary>
        public bool mustShowAnnouncements = false;
        ActivationAPIService client = new ActivationAPIService();
        private string productKey;
        private string oemID;
        private string context;
        private bool isUserContext;
        private string productName;
        private int major;
        private int minor;
        private int build;
        private ImageSource icon;
        private UIElement parent;
        private string ctmAnnLink;
        /// <summary>
        /// Sent unchanged as the tday query value, so the default -1 appears in the URL as
        /// "tday=-1".
        /// </summary>
        private int trialDay = -1;
        private AddType addType;
        private string version;
        private string registryKey;
        private bool checkAnnFlag;

        public Announcements(string productKey, string oemID, string context, string ctmAnnLink, int trialDay, 
            bool isUserContext, string productName, int major, int minor, int build 
            , ImageSource icon, UIElement parent, AddType addType, bool checkAnnFlag)
        {
            // The hive depends on isUserContext. The path ends in the entry assembly's major
            // version, then the OEM id in user context or "Install" in machine context, so each
            // major version and OEM keeps its own history.
            registryKey = (isUserContext ? "HKEY_CURRENT_USER" : "HKEY_LOCAL_MACHINE") + "\\SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + (isUserContext ? "\\" + oemID : "\\Install");
            shownAnnouncements = new Dictionary<string, DateTime>();
            this.productKey = productKey;
            this.oemID = oemID;
            this.context = context;
            this.isUserContext = isUserContext;
            this.productName = productName;
            this.major = major;
            this.minor = minor;
            this.build = build;
            this.icon = icon;
            this.trialDay = trialDay;
            this.parent = parent;
            // Stays collapsed until webBrowser_Navigated reports a navigation without error.
            this.parent.Visibility = Visibility.Collapsed;
            this.ctmAnnLink = ctmAnnLink;
            this.addType = addType;
            this.checkAnnFlag = checkAnnFlag;
        }

        public WindowsFormsHost ReadAnnouncements()
        {
            // When the flag is set, announcements are shown only if the license value "KSA" for
            // this OEM is exactly "1".
            if (checkAnnFlag)
            {
                if (UtilOps.GetKey(oemID, "KSA", FileType.License) != "1")
                {
                    return null;
                }
            }
            if (addType == AddType.News)
            {
                // Registry.GetValue returns null when the value is missing, so news stays on until
                // HideNews has written "1".
                object o = Microsoft.Win32.Registry.GetValue(registryKey, "HideNews", null);
                if(o != null && o.ToString() == "1")
                {
                    return null;
                }
            }
            try
            {
                // Cleared so the history rebuilt by OrderAnnouncements reflects only this read.
                shownAnnouncements.Clear();
                int errNo = 0;
                List<AnnWsdl> announcements = client.GetCtxAnnouncements(context, productKey, trialDay, errNo, String.Empty).ToList();
                if (announcements != null && announcements.Count > 0)
                {
                    // After ordering, index 0 is the first announcement with no history entry, or
                    // a previously shown one if every announcement has been shown before.
                    OrderAnnouncements(announcements);
                    string strOrderedList = string.Empty;
                    // With one announcement no olist is added. For ordered codes C, B, A the loop
                    // builds "&olist=C,B,A,", and the Substring removes the trailing comma.
                    if (announcements.Count > 1)
                    {
                        strOrderedList += "&olist=";
                        for (int i = 0; i < announcements.Count; i++)
                        {
                            strOrderedList += announcements[i].code + ",";
                        }
                        strOrderedList = strOrderedList.Substring(0, strOrderedList.Length - 1);
                    }
                    // For example: base link + "C.html?ctx=trial-ads-nova&tday=3&olist=C,B,A&key="
                    // + product key.
                    annLink = ctmAnnLink + announcements[0].code + ".html?ctx=" + context + "&tday=" + trialDay.ToString() + strOrderedList + "&key=" + productKey;
                    webBrowser = new WebBrowser2();
                    // Ann pages get a fixed height with no scroll bars; News pages keep their
                    // default size and can scroll.
                    if (addType == AddType.Ann)
                    {
                        webBrowser.Height = annMaxHeight;
                        webBrowser.ScrollBarsEnabled = false;
                    }
                    else
                    {
                        webBrowser.ScrollBarsEnabled = true;
                    }
                    // Handlers are attached before Navigate so no event from the first load is
                    // lost.
                    webBrowser.NavigateError += new WebBrowserNavigateErrorEventHandler(webBrowser_NavigateError);
                    webBrowser.Navigated += new WebBrowserNavigatedEventHandler(webBrowser_Navigated);
                    webBrowser.ProgressChanged += new WebBrowserProgressChangedEventHandler(WebBrowser_ProgressChanged);
                    webBrowser.Navigate(annLink);

                    WindowsFormsHost winFormHost = new WindowsFormsHost();
                    winFormHost.Child = webBrowser;
                    // News sets the flag whenever it returns a host, whatever OrderAnnouncements
                    // decided.
                    if (addType == AddType.News && announcements != null && announcements.Count > 0)
                    {
                        mustShowAnnouncements = true;
                    }
                    return winFormHost;
                }
            }
            catch(Exception)
            {
            }
            // Reached when the service returns nothing or any step above throws; callers get null
            // and no host.
            return null;
        }

        /// <summary>
        /// A CurrentProgress of -1 is treated as the end of loading. It runs the document handler
        /// with null arguments, which that handler never reads, and it can fire more than once per
        /// page.
        /// </summary>
        void WebBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            if (e.CurrentProgress == -1)
            {
                webBrowser_DocumentCompleted(sender, null);
            }
        }

        /// <summary>
        /// Reorders the list in place. Each code found in the stored history is moved to the end in
        /// history order, so unseen items keep their service order at the front. Example: service
        /// [A,B,C] with history "B;t1,A;t2" gives [C,B,A].
        /// </summary>
        private void OrderAnnouncements(List<AnnWsdl> announcements)
        {
            // The history value name depends on the type: "News" for news, "ShownAnnouncements"
            // otherwise.
            object o = Microsoft.Win32.Registry.GetValue(registryKey, addType == AddType.News ? "News" : "ShownAnnouncements", null);
            if (o != null)
            {
                // The decrypted text has the form "code;filetime,code;filetime".
                string[] announcementsCodes = NovaCryptUtil.DecryptString(o.ToString(),
                        NovaCryptUtil.STRING_ENCRYPTION_PASSWORD).Split(new char[] { ',' });
                foreach (string announcement in announcementsCodes)
                {
                    string[] comp = announcement.Split(new char[] { ';' });
                    // If a code is listed twice, Dictionary.Add throws. ReadAnnouncements catches
                    // this and returns null.
                    shownAnnouncements.Add(comp[0], DateTime.FromFileTimeUtc(Convert.ToInt64(comp[1])));
                    List<AnnWsdl> shown = announcements.Where(a => a.code == comp[0]).ToList();
                    if (shown != null && shown.Count > 0)
                    {
                        // Moving the item to the end puts shown items behind unseen ones.
                        announcements.Remove(shown[0]);
                        announcements.Add(shown[0]);
                        if (shown[0].display_days > 0)
                        {
                            // A shown item is due again once its display days have passed. Shown
                            // at day 0 with display_days 7 makes this true from day 7 onward;
                            // display_days 0 never expires.
                            if (DateTime.FromFileTimeUtc(Convert.ToInt64(comp[1])).AddDays((double)shown[0].display_days) < DateTime.Now)
                            {
                                mustShowAnnouncements = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // With no stored history at all, there is always something to show.
                mustShowAnnouncements = true;
            }
            // Only the first unseen announcement counts: it sets the flag and may raise
            // annMaxHeight to its min_height. Both branches break, so later items are never
            // checked.
            foreach (AnnWsdl announcement in announcements)
            {
                if (!shownAnnouncements.ContainsKey(announcement.code))
                {
                    mustShowAnnouncements = true;
                    if (announcement.min_height > annMaxHeight)
                    {
                        annMaxHeight = announcement.min_height;
                        break;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the history back only when it has entries, then clears it, so a second call
        /// before another read does nothing. In machine context it also records an encrypted
        /// LastAnnouncementsCheck timestamp, which uses the file password.
        /// </summary>
        public void SaveShownAnnouncements()
        {
            if (shownAnnouncements != null && shownAnnouncements.Count > 0)
            {
                string value = String.Empty;
                foreach (KeyValuePair<string, DateTime> pair in shownAnnouncements)
                {
                    // Each entry becomes "code;filetime,", for example "C;133000000000000000,";
                    // the trailing comma of the last entry is trimmed below.
                    value += (pair.Key + ";" + pair.Value.ToFileTimeUtc().ToString() + ",");
                }
                value = value.Substring(0, value.Length - 1);
                value = NovaCryptUtil.EncryptString(value, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                Microsoft.Win32.Registry.SetValue(registryKey, addType == AddType.News ? "News" : "ShownAnnouncements", value);
                shownAnnouncements.Clear();
                if (!isUserContext)
                {
                    UtilOps.AddRegistryInfo("LastAnnouncementsCheck",
                        NovaCryptUtil.EncryptString(DateTime.Now.ToFileTimeUtc().ToString(),
                        NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));
                }
            }
        }

        void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // navigationError is never reset in this class, so after one failed navigation the
            // parent stays collapsed for this instance.
            if (!navigationError)
            {
                parent.Visibility = Visibility.Visible;
            }
        }

        void webBrowser_NavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            navigationError = true;
        }

        /// <summary>
        /// Runs after a page finishes loading. It hooks up the clicks of every anchor, records the
        /// page's ann-code meta value as shown now, and copies the page title into a TabItem
        /// header. Each handler is removed before it is added, because this can run several times
        /// for one page and must not attach duplicates.
        /// </summary>
        void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            HtmlElementCollection links = (sender as WebBrowser2).Document.GetElementsByTagName("a");
            if (links != null && links.Count > 0)
            {
                foreach (HtmlElement link in links)
                {
                    // The install anchor supplies the download address in "action-link" and the
                    // target version in "link-version".
                    if (link.Id != null && link.Id.Equals("installbtn"))
                    {
                        try
                        {
                            upgradeLink = link.GetAttribute("action-link");
                            link.Click -= new HtmlElementEventHandler(installBtnClick);
                            link.Click += new HtmlElementEventHandler(installBtnClick);
                            version = link.GetAttribute("link-version");
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (link.Id != null && link.Id.Equals("upgradebtn"))
                    {
                        // The upgrade anchor supplies an address template in "action-link" that
                        // upgradePricesBtnClick formats with the product key.
                        try
                        {
                            upgradePrices = link.GetAttribute("action-link");
                            link.Click -= new HtmlElementEventHandler(upgradePricesBtnClick);
                            link.Click += new HtmlElementEventHandler(upgradePricesBtnClick);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // All other anchors open in the external browser through OpenLink.
                        link.Click -= new HtmlElementEventHandler(OpenLink);
                        link.Click += new HtmlElementEventHandler(OpenLink);
                    }
                }
            }

            HtmlElementCollection meta = (sender as WebBrowser2).Document.GetElementsByTagName("meta");
            string annCode = null;
            // Only the first ann-code meta with non-empty content is recorded. An existing entry
            // gets its time updated; otherwise one is added.
            foreach (HtmlElement el in meta)
            {
                if (el.GetAttribute("name") == "ann-code")
                {
                    annCode = el.GetAttribute("content");
                    if (!String.IsNullOrEmpty(annCode))
                    {
                        if (shownAnnouncements.ContainsKey(annCode))
                        {
                            shownAnnouncements[annCode] = DateTime.Now;
                        }
                        else
                        {
                            shownAnnouncements.Add(annCode, DateTime.Now);
                        }
                        break;
                    }
                }
            }

            if (parent is TabItem)
            {
                (parent as TabItem).Header = (sender as WebBrowser2).Document.Title;
            }
        }

        /// <summary>
        /// When an action-link template exists, its {0} is replaced with the product key, and the
        /// result replaces the template in the field. Otherwise the anchor's href is used. Only
        /// http or https addresses are started.
        /// </summary>
        private void upgradePricesBtnClick(object sender, HtmlElementEventArgs e)
        {
            if (!String.IsNullOrEmpty(upgradePrices))
            {
                upgradePrices = String.Format(upgradePrices, productKey);
                if (IsWebLink(upgradePrices))
                {
                    Process.Start(upgradePrices);
                }
            }
            else
            {
                string link = (sender as HtmlElement).GetAttribute("href");
                if (!String.IsNullOrEmpty(link) && IsWebLink(link))
                {
                    Process.Start(link);
                }
            }
            // Setting ReturnValue to false cancels the anchor's own navigation inside the embedded
            // browser.
            e.ReturnValue = false;
        }

        private static bool IsWebLink(string link)
        {
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void installBtnClick(object sender, HtmlElementEventArgs e)
        {
            // Falls back to the anchor's href when the page gave no action-link.
            if (String.IsNullOrEmpty(upgradeLink))
            {
                upgradeLink = (sender as HtmlElement).GetAttribute("href");
            }
            if (!String.IsNullOrEmpty(upgradeLink))
            {
                Download download = new Download(upgradeLink);
                // A link-version value overrides the version given to the constructor, and later
                // clicks keep using it. "9.2.305" gives 9, 2, 305; "9.2" gives a Build of -1.
                if (!String.IsNullOrEmpty(version))
                {
                    Version tempVer = Version.Parse(version);
                    major = tempVer.Major;
                    minor = tempVer.Minor;
                    build = tempVer.Build;
                }
                download.DownloadAndInstall(productName, major, minor, build, icon);
            }
        }

        /// <summary>
        /// Opens the href in the external browser only if it is an http or https address, and
        /// always cancels the navigation inside the embedded browser.
        /// </summary>
        private void OpenLink(object sender, HtmlElementEventArgs e)
        {
            string link = (sender as HtmlElement).GetAttribute("href");
            if (!String.IsNullOrEmpty(link) && IsWebLink(link))
            {
                Process.Start(link);
            }
            e.ReturnValue = false;
        }

        /// <summary>
        /// Only for News. It stops the browser, blocks further navigation and stores HideNews =
        /// "1", which makes later ReadAnnouncements calls return null. A failed registry write is
        /// ignored, so news would then show again next time.
        /// </summary>
        public void HideNews()
        {
            if (addType == AddType.News)
            {
                webBrowser.Stop();
                webBrowser.AllowNavigation = false;
                try
                {
                    Microsoft.Win32.Registry.SetValue(registryKey, "HideNews", "1");
                }
                catch
                {
                }
            }
        }
    }
}
