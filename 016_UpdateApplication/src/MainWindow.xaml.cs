/*
 * Runs the update-check window. It reads an encrypted per-OEM configuration file for the product
 * name, links and changelog URL. It then downloads a changelog XML, or reuses the cached copy, and
 * fills the version, news and major-version panels through properties that raise PropertyChanged.
 * The constructor loads configuration and branding. Update or the Refresh button run LoadXML and
 * then rebuild the announcements, and AskForUpgrade opens upgrade dialogs from the state LoadXML
 * leaves in newVersion, the highest-version fields and majorVersionLink. A registered window
 * message toggles telemetry sending, and closing the window saves announcements, releases the
 * client's mutex and ends the process.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Interop;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Security;
using System.Runtime.InteropServices;
using Ops;
using Telemetry;
using System.ComponentModel;
using System.Net;
using Microsoft.Win32;
using CryptUtil;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Text;
using System.Globalization;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace UpdateApplication
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IAppData
    {
        private bool _hasMajorVersionInfo;
        /// <summary>
        /// Set to true by LoadXML when the changelog contains a MAJORVERSION node, whether or not
        /// that version is newer. AskForUpgrade also requires majorVersionLink before it offers the
        /// major-version dialog.
        /// </summary>
        public bool HasMajorVersionInfo
        {
            get { return _hasMajorVersionInfo; }
            set
            {
                _hasMajorVersionInfo = value;
                OnPropertyChanged("HasMajorVersionInfo");
            }
        }

        private bool _isMajorVersion;
        /// <summary>
        /// True only when the changelog's MAJORVERSION major number is greater than the product
        /// major part of the running assembly. LoadXML sets it to false otherwise.
        /// </summary>
        public bool IsMajorVersion
        {
            get { return _isMajorVersion; }
            set
            {
                _isMajorVersion = value;
                OnPropertyChanged("IsMajorVersion");
            }
        }

        private bool _showHTMLContent;
        /// <summary>
        /// The constructor sets this to false; no other code in this class writes it.
        /// </summary>
        public bool ShowHTMLContent
        {
            get { return _showHTMLContent; }
            set
            {
                _showHTMLContent = value;
                OnPropertyChanged("ShowHTMLContent");
            }
        }

        private bool _showUpdates;
        /// <summary>
        /// ShowUpdates and WaitForUpdates are always flipped together: the wait panel is shown
        /// while the changelog and announcements load, and the update panels are shown afterwards.
        /// </summary>
        public bool ShowUpdates
        {
            get { return _showUpdates; }
            set
            {
                _showUpdates = value;
                OnPropertyChanged("ShowUpdates");
            }
        }

        private bool _waitForUpdates;
        public bool WaitForUpdates
        {
            get { return _waitForUpdates; }
            set
            {
                _waitForUpdates = value;
                OnPropertyChanged("WaitForUpdates");
            }
        }

        /// <summary>
        /// Supplies releaseMutex, which Window_Closing calls before the process exits.
        /// </summary>
        private SingleClient client;
        private string oemID;
        /// <summary>
        /// When true, download and parse failures neither raise the error flag nor show a dialog
        /// and exit the process, so a background run ends quietly.
        /// </summary>
        private bool silent;
        /// <summary>
        /// Starts true in the constructor. LoadXML lowers it when a freshly downloaded changelog
        /// has the same CRC32 as the cached one, or when no listed build is newer than the
        /// installed one.
        /// </summary>
        public bool showWindow;
        /// <summary>
        /// These three links are filled by LoadCTMData from the DBC, DTC and DLC keys and opened as
        /// they stand by the three promotional button handlers.
        /// </summary>
        private string buyNowLink;
        private string tryFreeLink;
        private string learnMoreLink;

        /// <summary>
        /// Read from the changelog's MAJORVERSION node. They are passed to every Announcements
        /// instance and to the major-version UpgradeWindow.
        /// </summary>
        private int majorVersion_major;
        private int majorVersion_minor;
        private int majorVersion_build;
        public bool mustShowAnnouncements;

        /// <summary>
        /// GWL_STYLE is the GetWindowLong index for the window style, and WS_MINIMIZEBOX is the
        /// single style bit that DisableMinimizeButton clears.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MINIMIZEBOX = 0x00020000;

        /// <summary>
        /// Message id registered from oemID plus a fixed suffix. Every process that registers the
        /// same string gets the same id, which lets another process with the same oemID signal this
        /// window.
        /// </summary>
        private uint WM_SEND_TELEMETRY;

        /// <summary>
        /// Highest build found in the changelog that is newer than the installed one. These start
        /// at 0 and are never reset, so repeated LoadXML calls can only raise them.
        /// </summary>
        private int currentMajorVersion;
        private int currentMinorVersion;
        private int currentBuildVersion;
        private string majorVersionLink;

        /// <summary>
        /// The value of the "KLK" key, read again before each load and passed to both the changelog
        /// URL and the announcements.
        /// </summary>
        private string stickerCode;
        /// <summary>
        /// Set by LoadXML once a download attempt finishes without an exception. Update only tries
        /// silent reactivation when it is set.
        /// </summary>
        private bool tryReactivation;

        /// <summary>
        /// Raised by LoadXML when a news item marked must-show is newer than lastMustShow and at
        /// most 30 days old.
        /// </summary>
        public bool mustShowNews;

        #region Telemetry

        public string GetOemID()
        {
            return oemID;
        }

        /// <summary>
        /// Builds the local SOAP service address from the ServicePort value under the HKLM key for
        /// the current major version. When the key is missing the port stays empty. When the value
        /// is missing, ToString on null throws and the method returns an empty string.
        /// </summary>
        public string GetRemoteAddress()
        {
            try
            {
                string regKeyPath = @"SOFTWARE\Prilaria\novaPDF " + App.MajorVersion;
                RegistryKey masterKey = Registry.LocalMachine.OpenSubKey(regKeyPath);
                string port = string.Empty;

                if (masterKey != null)
                {
                    port = masterKey.GetValue("ServicePort").ToString();
                }

                return @"http://localhost:" + port + @"/novaPDF" + App.MajorVersion +  @"Service/Soap";
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetPredefinedSelectedValue()
        {
            return string.Empty;
        }

        public void SetEmptyPredefinedSelectedValue()
        {
            
        }

        /// <summary>
        /// Uses the executing assembly, while GetAppVersion uses the entry assembly, so the two can
        /// describe different assemblies when this code is loaded by another host.
        /// </summary>
        public string GetAppName()
        {
            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            return appName;
        }

        public string GetProductName()
        {
            return productName;
        }

        public Version GetAppVersion()
        {
            Version appVersion = Assembly.GetEntryAssembly().GetName().Version;
            return appVersion;
        }

        public string GetAdditionalInfo()
        {
            return string.Empty;
        }

        public string GetSecondAdditionalInfo()
        {
            return string.Empty;
        }

        /// <summary>
        /// Interaction is reported only while isAppLoading is false, so events raised during
        /// startup are treated as programmatic.
        /// </summary>
        public bool IsUserInteraction()
        {
            return !isAppLoading;
        }


        #endregion
        
        /// <summary>
        /// Static, so every window shares the last dictionary loaded. LoadXML and the refresh
        /// handler read their format strings from it, so the constructor must have run first.
        /// </summary>
        public static ResourceDictionary _resources;
        private bool newVersion;
        public bool isAppLoading;
        public ControlsManagement controlsManagement;
        public Announcements announcements;
        public string productName;

        private string annContext;
        private string annLink;
        private string updatesURL;
        public bool showUpdateInfoError;

        public string lastUpdate;
        /// <summary>
        /// Date of the newest must-show news already flagged. LoadXML loads it from
        /// LastMustShowDate in the registry and advances it while it scans news. DateTime.MinValue
        /// means none has been seen, so any must-show item qualifies.
        /// </summary>
        public DateTime lastMustShow = DateTime.MinValue;

        private IntPtr _windowHandle;

        /// <summary>
        /// Order matters here. Configuration must be loaded before branding chooses a context, and
        /// the message id and DataContext must be set before the window is shown. The
        /// SourceInitialized handler is attached last so that the minimize button is removed once a
        /// handle exists.
        /// </summary>
        public MainWindow(SingleClient client, string oemID, bool silentRun)
        {
            
            InitializeComponent();

            // Registered on the Window class rather than on this instance, so the Help command (F1
            // by default) opens the help file from any Window in the application, including the
            // child dialogs.
            CommandManager.RegisterClassCommandBinding(typeof(Window),
                new CommandBinding(ApplicationCommands.Help,
                    (x, y) => OpenHelp()));

            // Loaded by relative component URI from this assembly; a missing key later throws
            // where LoadXML or the handlers index it.
            _resources = new ResourceDictionary();
            _resources.Source = new Uri("/UpdateApplication;component/resources.xaml", UriKind.Relative);

            this.client = client;
            this.oemID = oemID;
            this.silent = silentRun;

            // Fills productName, annLink, updatesURL and the promotional links. File.ReadAllText
            // throws if the configuration file is absent, and that exception leaves the
            // constructor.
            LoadCTMData();
            

            // Height and Width still hold the XAML design size here, so the window can never be
            // resized smaller than its initial layout.
            MinHeight = Height;
            MinWidth = Width;

            annContext = Announcements.NOVAPDF_CHECKUPDATES_CONTEXT;

            IconBitmapDecoder iconDecoder;

            // Only this one oemID gets the alternate announcement context and its own icon, and
            // keeps the promotional rows. Every other oemID uses the default context and icon.
            if (this.oemID == @"doPdf" + App.MajorVersion + "_Prilaria")
            {
                annContext = Announcements.DOPDF_CHECKUPDATES_CONTEXT;
                iconDecoder = new IconBitmapDecoder(new Uri(@"pack://application:,,,/UpdateApplication;component/Images/dopdf.ico", UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.Default);
            }
            else
            {
                iconDecoder = new IconBitmapDecoder(new Uri(@"pack://application:,,,/UpdateApplication;component/Images/novapdf.ico", UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.Default);
                // Row 3 is removed before row 2 so that the second index still refers to the
                // original row; removing 2 first would shift the old row 3 down and delete the
                // wrong row.
                MainGrid.RowDefinitions.RemoveAt(3);
                MainGrid.RowDefinitions.RemoveAt(2);

                FeaturesLabel.Visibility = System.Windows.Visibility.Hidden;
                BuyNowButton.Visibility = System.Windows.Visibility.Hidden;
                TryFreeButton.Visibility = System.Windows.Visibility.Hidden;
                LearnMoreButton.Visibility = System.Windows.Visibility.Hidden;
            }

            // Uses the first frame of the multi-size .ico as the window icon; child dialogs later
            // copy this Icon.
            Icon = iconDecoder.Frames[0];

            // The name includes oemID, so only processes using the same oemID share this message
            // id; WndProc compares incoming messages against it.
            WM_SEND_TELEMETRY = MessageHelper.RegisterWindowMessage(oemID + "SendTelemetry");

            showWindow = true;

            // Bindings inside MainGrid resolve against this window, which is why the boolean
            // properties above raise PropertyChanged.
            MainGrid.DataContext = this;

            ShowHTMLContent = false;

            SourceInitialized += MainWindow_SourceInitialized;
        }

        /// <summary>
        /// The HwndSource exists only from this point on, so this is the earliest place the Win32
        /// message hook can be attached.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        /// <summary>
        /// Handles only the registered telemetry message. wParam 1 turns sending on and attaches
        /// event handlers to this window; any other value turns sending off. handled is never set,
        /// so every message still reaches WPF's own processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SEND_TELEMETRY)
            {
                // controlsManagement is a public field set from outside; this line needs it
                // assigned before the message arrives.
                controlsManagement.SetSendingFlag((int)wParam == 1);
                if ((int)wParam == 1)
                {
                    controlsManagement.AddWindowEventHandlers(this, true);
                }
            }

            return IntPtr.Zero;
        }

        void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // A nonzero handle is available from SourceInitialized onward; DisableMinimizeButton
            // depends on it.
            _windowHandle = new WindowInteropHelper(this).Handle;

            DisableMinimizeButton();
        }

        /// <summary>
        /// Throws if called before SourceInitialized has stored the handle.
        /// </summary>
        protected void DisableMinimizeButton()
        {
            if (_windowHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException("The window has not yet been completely initialized");
            }

            // Reads the current style and clears only bit 0x00020000. A style of 0x00CF0000
            // becomes 0x00CD0000, and every other style bit is kept.
            SetWindowLong(_windowHandle, GWL_STYLE,
                GetWindowLong(_windowHandle, GWL_STYLE) & ~WS_MINIMIZEBOX);
        }

        /// <summary>
        /// Bound to the class-wide Help command. It opens a compiled help file named after oemID,
        /// in the per-OEM folder under CommonApplicationData for the entry assembly's major
        /// version, at a fixed topic id.
        /// </summary>
        private void OpenHelp()
        {
            string helpFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + @"\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + oemID + @"\" + oemID + ".chm";

            int topicID = 1527;

            Help.ShowHelp(null, helpFile, HelpNavigator.TopicId, topicID.ToString());
        }

        /// <summary>
        /// Public entry point: shows the wait panel, runs LoadXML, rebuilds the announcements into
        /// webBrowserGrid, and swaps the panels back. After that it may start a silent
        /// reactivation. checkUpdate is passed straight to LoadXML to force a download.
        /// </summary>
        public void Update(bool checkUpdate)
        {
            WaitForUpdates = true;
            ShowUpdates = false;
            WaitGrid.Refresh();
            TreeScrollViewer.Refresh();
            BottomStackPanel.Refresh();
            
            stickerCode = UtilOps.GetKey(oemID, "KLK", FileType.Blob, null, false);

            // The result is kept in newVersion, which AskForUpgrade reads later to decide whether
            // to offer the newest build.
            newVersion = LoadXML(stickerCode, checkUpdate);

            //read announcements
            announcements = new Announcements(stickerCode, oemID, annContext, annLink, 0, true, this.productName, this.majorVersion_major, this.majorVersion_minor, this.majorVersion_build, this.Icon, webBrowserGrid, default(AddType), true);
            // ReadAnnouncements may return null when there is nothing to show. Only a non-null
            // host is added, and the grid takes the announcements' maximum height.
            WindowsFormsHost aux = announcements.ReadAnnouncements();

            if (aux != null)
            {
                webBrowserGrid.Children.Add(aux);
                webBrowserGrid.Height = announcements.annMaxHeight;
            }

            WaitForUpdates = false;
            ShowUpdates = true;
            WaitGrid.Refresh();
            TreeScrollViewer.Refresh();
            BottomStackPanel.Refresh();

            //check if activation is set and registration info exists
            string kov = UtilOps.GetKey(oemID, "KOV", FileType.Blob, null, false);

            //check if we need to try reactivation
            if (tryReactivation)
            {
                // Reactivation is tried only for the two oemID forms compared here. The checks
                // below then exit early, in order: a KOV value set to anything other than "1", a
                // check already done today, or no registration info in either the registry or the
                // .act file.
                if (oemID == @"nPdf" + App.MajorVersion + "_Prilaria" || oemID.ToLower() == @"bmon" + App.MajorVersion + "_Prilaria")
                {
                    if (!string.IsNullOrEmpty(kov) && kov != "1")
                    {
                        return;
                    }

                    if (UtilOps.DidCheckToday("Activation"))
                    {
                        return;
                    }

                    if (!UtilOps.HasRegistrationInfoInRegistry() && !File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\" + productName + " " + App.MajorVersion + "\\" + oemID + "\\" + oemID + ".act"))
                    {
                        return;
                    }

                    // Reactivation starts only when the KRC value is empty or "1"; any other value
                    // disables it.
                    string silentActCheck = UtilOps.GetKey(oemID, "KRC", FileType.Blob, null, false);
                    if (silentActCheck == string.Empty || silentActCheck == "1")
                    {
                        //try reactivation whenever the CHECK UPDATES dialog is open - even with manual click
                        UtilOps.StartApplication(oemID, "ActivationClient", -1, " /silent /forceReactivation /source=UpdateCheckTryReactivation", false, true);
                    }
                }
            }

        }

        /// <summary>
        /// Can open two non-modal dialogs one after the other: one for the highest newer build on
        /// the current line, and one for a major version that carries a link. Each is owned by this
        /// window and centred on it.
        /// </summary>
        public void AskForUpgrade()
        {
            if (newVersion)
            {
                // Uses the download link that LoadXML placed on versionLink, and the highest
                // version LoadXML found.
                UpgradeWindow wnd = new UpgradeWindow(productName, oemID, currentMajorVersion, currentMinorVersion, currentBuildVersion, versionLink.NavigateUri.ToString(), false);
                wnd.Owner = this;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.Show();
                // The icon is assigned after Show, so the dialog takes this window's icon once it
                // is already visible.
                wnd.Icon = Icon;
            }

            if (HasMajorVersionInfo && !string.IsNullOrEmpty(majorVersionLink))
            {
                UpgradeWindow wnd = new UpgradeWindow(productName, oemID, majorVersion_major, majorVersion_minor, majorVersion_build, majorVersionLink, true);
                wnd.Owner = this;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.Show();
                wnd.Icon = Icon;
            }
        }

        /// <summary>
        /// Rebuilds every panel from the changelog. It clears the old items, downloads a new copy
        /// when asked or when none is cached, and records the update time. It then parses the
        /// cached XML into build, news and major-version sections. It returns true when at least
        /// one listed build is newer than the installed product. As side effects it sets
        /// showWindow, mustShowNews, lastMustShow, showUpdateInfoError, tryReactivation and the
        /// version fields.
        /// </summary>
        public bool LoadXML(string stickerCode, bool checkUpdate)
        {
            // Reset on every call, so the flag reflects only the latest download attempt.
            showUpdateInfoError = false;
            bool auxNewVersion = false;

            //clear previous elements
            versionsTreeView.Items.Clear();
            newsTreeView.Items.Clear();
            // The announcements host is removed here too; callers add a fresh one after LoadXML
            // returns.
            webBrowserGrid.Children.Clear();
            webBrowserGrid.Height = 0;

            #region CTM

            // Reloads configuration when productName is still empty, because the registry key
            // name, the labels and the URL below all depend on it.
            if (String.IsNullOrEmpty(this.productName))
            {
                LoadCTMData();
            }

            #endregion

            // The per-OEM data folder holds both the cached changelog and the temporary download;
            // it is created if it does not exist.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + App.MajorVersion + "\\" + oemID + "";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            //Last Update

            string regKey = UpdateRegistry.UserKey(productName, App.MajorVersion, oemID);

            RegistryKey masterKey = Registry.CurrentUser.OpenSubKey(regKey);

            if (masterKey != null)
            {
                try
                {
                    // UpdatedDate is stored as a FILETIME tick count in a string. Any missing or
                    // malformed value is ignored, and the label keeps its previous text.
                    lastUpdate = masterKey.GetValue("UpdatedDate").ToString();
                    LastUpdateLabel.Content = String.Format(_resources["LastUpdateLabel"].ToString(), DateTime.FromFileTimeUtc(Convert.ToInt64(lastUpdate)).ToString("MMMM dd, yyyy H:mm:ss"));
                }
                catch (Exception)
                {
                }
            }

            // The download branch runs when checkUpdate is true or when no cached file exists;
            // otherwise the cached file is used as it is.
            string xmlPath = path + "\\changelog.xml";

            //download the changelog when checking for updates or when there is no local copy
            if (checkUpdate || (!checkUpdate && !File.Exists(xmlPath)))
            {
                try
                {
                    // Restricts outgoing connections to TLS 1.2 or 1.3. This setting is
                    // process-wide, so it also applies to any later web request in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;
                    // updatesURL comes from the CCL configuration key. {0} receives the KLK value
                    // and {1} the installed version joined with underscores, so version 11.3.250
                    // is sent as "11_3_250".
                    System.Net.HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(String.Format(updatesURL, stickerCode, App.MajorVersion + "_" + App.MinorVersion + "_" + App.BuildVersion));
                    System.Net.HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();

                    // GetResponse throws WebException for most error statuses, so such failures
                    // land in the catch below rather than in the else branch.
                    if (webResponse.StatusCode == HttpStatusCode.OK)
                    {
                        Stream mystream = webResponse.GetResponseStream();
                        StreamReader datastring = new StreamReader(mystream);

                        // The response is first written to a separate file so that it can be
                        // compared with the cached copy before anything is replaced.
                        string xmlPathForDownloadedFile = path + @"\newchangelog.xml";
                        StreamWriter streamwriter_obj = new StreamWriter(xmlPathForDownloadedFile);

                        streamwriter_obj.Write(datastring.ReadToEnd());
                        datastring.Close();
                        streamwriter_obj.Close();
                        mystream.Close();

                        //overwrite changelog file if the crc are different 
                        if (File.Exists(xmlPath))
                        {
                            // Equal CRC32 values mean the changelog has not changed since the last
                            // download. The window is then marked as not needing to be shown, and
                            // the cached file stays as it is.
                            uint oldCRC = UtilOps.ComputeCRC32(File.ReadAllBytes(xmlPath));
                            uint newCRC = UtilOps.ComputeCRC32(File.ReadAllBytes(xmlPathForDownloadedFile));
                            if (oldCRC == newCRC)
                            {
                                this.showWindow = false;
                            }
                            else
                            {
                                File.Copy(xmlPathForDownloadedFile, xmlPath, true);
                            }
                        }
                        else
                        {
                            File.Copy(xmlPathForDownloadedFile, xmlPath);
                        }

                        // The temporary file is removed on every successful path, so only
                        // changelog.xml remains in the folder.
                        File.Delete(xmlPathForDownloadedFile);

                        DateTime now = DateTime.Now;

                        string RegKeyPath = @"HKEY_CURRENT_USER\" + regKey;
                        // Records the time of this successful download as a UTC FILETIME string in
                        // the same HKCU key that was read above.
                        Registry.SetValue(RegKeyPath, "UpdatedDate", now.ToFileTimeUtc().ToString(), RegistryValueKind.String);

                        LastUpdateLabel.Content = String.Format(_resources["LastUpdateLabel"].ToString(), now.ToString("MMMM dd, yyyy H:mm:ss"));
                    }
                    else
                    {
                        // A response with a status other than OK marks an error only for
                        // interactive runs; the refresh handler reports it.
                        if (!this.silent)
                        {
                            showUpdateInfoError = true;
                        }
                    }

                    // Reached whenever the request completed without an exception, even when the
                    // status was not OK.
                    this.tryReactivation = true;

                }
                catch (Exception)
                {
                    if (!this.silent)
                    {
                        showUpdateInfoError = true;
                    }
                }
            }

            // The key is opened again because the download branch may have just created it.
            masterKey = Registry.CurrentUser.OpenSubKey(regKey);

            if (masterKey != null)
            {
                try
                {
                    // An absent or unparsable LastMustShowDate leaves lastMustShow unchanged; it
                    // is DateTime.MinValue on the first run.
                    this.lastMustShow = DateTime.Parse(masterKey.GetValue("LastMustShowDate").ToString());
                }
                catch (Exception)
                {
                }
            }

            XmlDocument xmlDoc = new XmlDocument();
            if (File.Exists(xmlPath))
            {
                try
                {
                    // Any exception from here to the end of parsing, including a bad version
                    // number or link, goes to the single catch below and ends an interactive run.
                    xmlDoc.Load(xmlPath);

                    // These are filled from the DOWNLOAD section. They are only used when BUILDS
                    // is processed, so DOWNLOAD must appear before BUILDS in the XML for its text
                    // and link to take effect.
                    string direct_download_text_btn = string.Empty, no_update_text = string.Empty, direct_download_link_btn = string.Empty;
                    bool fillNewReleasesLabel = false;

                    // Walks the children of each top-level node other than the XML declaration.
                    // Section names are matched case-insensitively after trimming, and unknown
                    // names are skipped.
                    foreach (XmlNode node in xmlDoc.ChildNodes)
                    {
                        if (node.NodeType != XmlNodeType.XmlDeclaration && node.ChildNodes != null)
                            foreach (XmlNode childnode in node.ChildNodes)
                            {
                                #region DOWNLOAD

                                if (childnode.Name.ToUpper().Trim().Equals("DOWNLOAD"))
                                {
                                    foreach (XmlNode child in childnode)
                                    {
                                        if (child.Name.ToUpper().Trim().Equals("DESC_YES"))
                                        {
                                            direct_download_text_btn = child.InnerText;
                                        }

                                        // DESC_YES is taken even when empty, but LINK and DESC_NO
                                        // only when they have text, so an empty element does not
                                        // overwrite an earlier value.
                                        if (child.Name.ToUpper().Trim().Equals("LINK") && (child.InnerText != null && child.InnerText != string.Empty))
                                        {
                                            direct_download_link_btn = child.InnerText;
                                        }

                                        if (child.Name.ToUpper().Trim().Equals("DESC_NO") && (child.InnerText != null && child.InnerText != string.Empty))
                                        {
                                            no_update_text = child.InnerText;
                                        }
                                    }
                                }

                                #endregion DOWNLOAD

                                // Each child of BUILDS is one release. Only releases newer than
                                // the installed product are added under a single Version History
                                // node.
                                if (childnode.Name.ToUpper().Trim().Equals("BUILDS"))
                                {
                                    string versionDesription;

                                    VersionHistoryTreeItem versionHistoryTreeItem = new VersionHistoryTreeItem();
                                    versionHistoryTreeItem.VersionHistoryDescription = _resources["VersionHistory"].ToString();

                                    foreach (XmlNode buildNode in childnode.ChildNodes)
                                    {
                                        VersionTreeItem versionTreeItem = new VersionTreeItem();

                                        // Each build's header starts from the VersionHeader
                                        // resource; the version and date are appended only if the
                                        // build is kept.
                                        versionDesription = _resources["VersionHeader"].ToString() + " ";
                                        string majorVersion = string.Empty, minorVersion = string.Empty, buildVersion = string.Empty, date = string.Empty;
                                        foreach (XmlNode itemNode in buildNode)
                                        {
                                            if (itemNode.Name.ToUpper().Trim().Equals("DATE"))
                                            {
                                                string format = "dd-MM-yyyy";
                                                DateTime outDate = DateTime.MinValue;
                                                // A date that does not match dd-MM-yyyy leaves
                                                // DateTime.MinValue, which is shown as the year
                                                // 0001.
                                                DateTime.TryParseExact(itemNode.InnerText, format, null, DateTimeStyles.None, out outDate);
                                                date = outDate.ToString("MMMM dd, yyyy");
                                            }

                                            if (itemNode.Name.ToUpper().Trim().Equals("MAJORVER"))
                                            {
                                                majorVersion = itemNode.InnerText;

                                                // The label's format string is filled only once per
                                                // call, using the first MAJORVER met in any build,
                                                // normally the first build listed.
                                                if (!fillNewReleasesLabel)
                                                {
                                                    NewReleasesLabel.Content = String.Format(NewReleasesLabel.Content.ToString(), productName, majorVersion);
                                                    fillNewReleasesLabel = true;
                                                }
                                            }

                                            if (itemNode.Name.ToUpper().Trim().Equals("MINORVER"))
                                            {
                                                minorVersion = itemNode.InnerText;
                                            }
                                            if (itemNode.Name.ToUpper().Trim().Equals("BUILD"))
                                            {
                                                buildVersion = itemNode.InnerText;
                                            }
                                            if (itemNode.Name.ToUpper().Trim().Equals("LINK") && (itemNode.InnerText != null && itemNode.InnerText != string.Empty))
                                            {
                                                // An invalid URI here throws and aborts parsing of
                                                // the whole changelog.
                                                versionTreeItem.VersionURI = new Uri(itemNode.InnerText);
                                             }

                                            if (itemNode.Name.ToUpper().Trim().Equals("FEATURES"))
                                            {

                                                // FEATURES, FIXES and UPDATES each add one line per
                                                // child node, differing only in the icon used, all
                                                // in the same list of the build.
                                                foreach (XmlNode featureNode in itemNode.ChildNodes)
                                                {
                                                    BitmapImage img = new BitmapImage();
                                                    img.BeginInit();
                                                    img.UriSource = new Uri("Images\\feature.png", UriKind.RelativeOrAbsolute);
                                                    img.EndInit();

                                                    InfoTreeItem fp = new InfoTreeItem();
                                                    fp.InfoDescription = featureNode.InnerText;
                                                    fp.InfoImageUri = img;

                                                    versionTreeItem.VersionsLinks.Add(fp);
                                                }
                                            }

                                            if (itemNode.Name.ToUpper().Trim().Equals("FIXES"))
                                            {
                                                foreach (XmlNode fixNode in itemNode.ChildNodes)
                                                {
                                                    BitmapImage img = new BitmapImage();
                                                    img.BeginInit();
                                                    img.UriSource = new Uri("Images\\fix.png", UriKind.RelativeOrAbsolute);
                                                    img.EndInit();

                                                    InfoTreeItem fp = new InfoTreeItem();
                                                    fp.InfoDescription = fixNode.InnerText;
                                                    fp.InfoImageUri = img;

                                                    versionTreeItem.VersionsLinks.Add(fp);
                                                }
                                            }

                                            if (itemNode.Name.ToUpper().Trim().Equals("UPDATES"))
                                            {
                                                foreach (XmlNode fixNode in itemNode.ChildNodes)
                                                {
                                                    BitmapImage img = new BitmapImage();
                                                    img.BeginInit();
                                                    img.UriSource = new Uri("Images\\update.png", UriKind.RelativeOrAbsolute);
                                                    img.EndInit();

                                                    InfoTreeItem fp = new InfoTreeItem();
                                                    fp.InfoDescription = fixNode.InnerText;
                                                    fp.InfoImageUri = img;

                                                    versionTreeItem.VersionsLinks.Add(fp);
                                                }
                                            }
                                        }
                                        //list only versions that are not lower than the one that is installed
                                        if (!IsLowerVersion(Convert.ToInt32(majorVersion), Convert.ToInt32(minorVersion), Convert.ToInt32(buildVersion)))
                                        {
                                            // Convert.ToInt32 on the version strings above throws
                                            // for missing or non-numeric values. Only the first
                                            // newer build in document order is expanded, so the
                                            // changelog's order decides which release is opened.
                                            if (!auxNewVersion)
                                            {
                                                auxNewVersion = true;
                                                versionTreeItem.IsExpandedItem = true;
                                            }
                                            //keep the highest version (to use for update)
                                            if (currentMajorVersion < Convert.ToInt32(majorVersion))
                                            {
                                                // Compared field by field, with major first.
                                                // Starting from 10.4.200, a build 10.5.3 raises
                                                // minor and build together to 10.5.3, and 10.4.150
                                                // changes nothing.
                                                currentMajorVersion = Convert.ToInt32(majorVersion);
                                                currentMinorVersion = Convert.ToInt32(minorVersion);
                                                currentBuildVersion = Convert.ToInt32(buildVersion);
                                            }
                                            else if (currentMajorVersion == Convert.ToInt32(majorVersion))
                                            {
                                                // A higher minor replaces the build as well, even
                                                // when the new build number is smaller.
                                                if (currentMinorVersion < Convert.ToInt32(minorVersion))
                                                {
                                                    currentMinorVersion = Convert.ToInt32(minorVersion);
                                                    currentBuildVersion = Convert.ToInt32(buildVersion);
                                                }
                                                else if (currentMinorVersion == Convert.ToInt32(minorVersion))
                                                {
                                                    if (currentBuildVersion < Convert.ToInt32(buildVersion))
                                                    {
                                                        currentBuildVersion = Convert.ToInt32(buildVersion);
                                                    }
                                                }
                                            }
                                            // With a VersionHeader of "Version", build 10.5.3 is
                                            // shown as "Version 10.5.3 (date)", where the date is
                                            // formatted as month name, day and year.
                                            versionDesription = versionDesription + majorVersion + "." + minorVersion + "." + buildVersion + " (" + date + ")";
                                            versionTreeItem.VersionDescription = versionDesription;
                                            versionHistoryTreeItem.VersionsHistoryLinks.Add(versionTreeItem);
                                        }
                                    }

                                    // With a newer build, the download link text and target come
                                    // from the DOWNLOAD section. An empty link makes new Uri throw
                                    // and ends parsing. Without one, the DESC_NO text replaces the
                                    // link text.
                                    if (auxNewVersion)
                                    {
                                        versionLinkText.Text = direct_download_text_btn;
                                        versionLink.NavigateUri = new Uri(direct_download_link_btn);
                                        versionsTreeView.Items.Add(versionHistoryTreeItem);
                                        versionHistoryTreeItem.IsExpandedItem = true;
                                    }
                                    else
                                    {
                                        latestVersionLink.Text = no_update_text;
                                    }

                                    // No newer build means there is nothing to offer, so the
                                    // window is marked as not needing to be shown.
                                    if (versionHistoryTreeItem.VersionsHistoryLinks.Count == 0)
                                    {
                                        showWindow = false;
                                    }
                                }

                                // Every child of NEWSLIST becomes one linked entry with an
                                // optional excerpt, collected under a single News node.
                                if (childnode.Name.ToUpper().Trim().Equals("NEWSLIST"))
                                {
                                    NewsTreeItem newsTreeItem = new NewsTreeItem();
                                    newsTreeItem.NewsDescription = _resources["NewsHeader"].ToString();

                                    foreach (XmlNode newsNode in childnode.ChildNodes)
                                    {
                                        string description = string.Empty, link = string.Empty, summaryOfNews = string.Empty;
                                        DateTime outDate = DateTime.MinValue;
                                        bool mustShow = false;

                                        foreach (XmlNode itemNode in newsNode)
                                        {
                                            if (itemNode.Name.ToUpper().Trim().Equals("DATE"))
                                            {
                                                string format = "dd-MM-yyyy";
                                                // DATE overwrites description with a "Month day
                                                // year: " prefix, so DATE must precede DESCRIPTION
                                                // inside an item; otherwise the description text is
                                                // lost.
                                                DateTime.TryParseExact(itemNode.InnerText, format, null, DateTimeStyles.None, out outDate);
                                                description = outDate.ToString("MMMM") + " " + outDate.Day.ToString() + " " + outDate.Year.ToString() + ": ";
                                            }

                                            if (itemNode.Name.ToUpper().Trim().Equals("DESCRIPTION"))
                                            {
                                                description = description + itemNode.InnerText;
                                            }

                                            if (itemNode.Name.ToUpper().Trim().Equals("LINK"))
                                            {
                                                // LINK and EXCERPT are appended rather than
                                                // replaced, so repeated elements are joined
                                                // together.
                                                link = link + itemNode.InnerText;
                                            }

                                            if (itemNode.Name.ToUpper().Trim().Equals("EXCERPT"))
                                            {
                                                summaryOfNews = summaryOfNews + itemNode.InnerText;
                                            }

                                            if (itemNode.Name.ToUpper().Trim().Equals("MUSTSHOW"))
                                            {
                                                // MUSTSHOW counts only as "yes" or "1", in any
                                                // letter case.
                                                if (itemNode.InnerText.ToLower().Equals("yes") || itemNode.InnerText.ToLower().Equals("1"))
                                                {
                                                    mustShow = true;
                                                }
                                            }
                                        }

                                        // An item qualifies when it is marked must-show, is dated
                                        // after lastMustShow, and is no more than 30 whole days
                                        // old. With lastMustShow unset, an item dated 10 days ago
                                        // qualifies; one 31 days old does not. TimeSpan.Days
                                        // truncates, so 30 days and 23 hours still counts as 30.
                                        if (mustShow && this.lastMustShow.CompareTo(outDate) < 0)
                                        {
                                            //check if news are not older then 30 days since the must show date
                                            if (DateTime.Now.Subtract(outDate).Days <= 30)
                                            {
                                                // lastMustShow moves forward as qualifying items are
                                                // met, so a later item must be newer than the last
                                                // one flagged.
                                                mustShowNews = true;
                                                this.lastMustShow = outDate;
                                            }
                                        }

                                        LinkTreeItem linkTreeItem = new LinkTreeItem();
                                        linkTreeItem.LinkDescription = description;
                                        // A news item without a LINK leaves an empty string, and
                                        // new Uri then throws, which aborts parsing of the
                                        // changelog.
                                        linkTreeItem.LinkURI = new Uri(link);

                                        linkTreeItem.Summaries = new ObservableCollection<SummaryItem>();
                                        // An empty Summaries collection is always assigned, so the
                                        // template can bind to it even when the item has no
                                        // excerpt.
                                        if (!string.IsNullOrEmpty(summaryOfNews))
                                        {
                                            SummaryItem sItem = new SummaryItem();
                                            sItem.Summary = summaryOfNews;
                                            
                                            linkTreeItem.Summaries.Add(sItem);
                                        }

                                        BitmapImage img = new BitmapImage();
                                        img.BeginInit();
                                        img.UriSource = new Uri("Images\\news.png", UriKind.RelativeOrAbsolute);
                                        img.EndInit();
                                        linkTreeItem.LinkImageUri = img;

                                        newsTreeItem.NewsLinks.Add(linkTreeItem);
                                    }

                                    // ContainerFromItem returns null when the tree has not yet
                                    // generated a container for the item. The cast then fails on
                                    // IsExpanded, and the empty catch skips expanding that item.
                                    newsTreeView.Items.Add(newsTreeItem);
                                    foreach (var item in newsTreeView.Items)
                                    {
                                        DependencyObject idoc = newsTreeView.ItemContainerGenerator.ContainerFromItem(item);
                                        try
                                        {
                                            ((TreeViewItem)idoc).IsExpanded = true;
                                        }
                                        catch { }
                                    }
                                }

                                // Reads an announced major version. HasMajorVersionInfo is set as
                                // soon as the section exists, even if the version turns out not to
                                // be newer.
                                if (childnode.Name.ToUpper().Trim().Equals("MAJORVERSION"))
                                {
                                    HasMajorVersionInfo = true;

                                    foreach (XmlNode majorVersionNode in childnode)
                                    {
                                        if (majorVersionNode.Name.ToUpper().Trim().Equals("MAJORVER") && (majorVersionNode.InnerText != null && majorVersionNode.InnerText != string.Empty))
                                        {
                                            // Compared against the running assembly's product
                                            // major part. If the version is not greater, the loop
                                            // breaks, and any MINORVER, BUILD or LINK that follow
                                            // it are not read.
                                            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                                            majorVersion_major = Convert.ToInt32(majorVersionNode.InnerText);
                                            if (majorVersion_major > info.ProductMajorPart)
                                            {
                                                IsMajorVersion = true;
                                            }
                                            else
                                            {
                                                IsMajorVersion = false;
                                                break;
                                            }
                                        }

                                        if (majorVersionNode.Name.ToUpper().Trim().Equals("MINORVER") && (majorVersionNode.InnerText != null && majorVersionNode.InnerText != string.Empty))
                                        {
                                            majorVersion_minor = Convert.ToInt32(majorVersionNode.InnerText);
                                        }
                                        if (majorVersionNode.Name.ToUpper().Trim().Equals("BUILD") && (majorVersionNode.InnerText != null && majorVersionNode.InnerText != string.Empty))
                                        {
                                            majorVersion_build = Convert.ToInt32(majorVersionNode.InnerText);
                                        }
                                        if (majorVersionNode.Name.ToUpper().Trim().Equals("LINK") && (majorVersionNode.InnerText != null && majorVersionNode.InnerText != string.Empty))
                                        {
                                            majorVersionLink = majorVersionNode.InnerText;
                                        }
                                    }
                                }
                            }
                    }
                }
                catch (Exception)
                {
                    // An interactive run reports a changelog that cannot be parsed and ends the
                    // whole process. A silent run keeps whatever was filled before the error and
                    // returns.
                    if (!this.silent)
                    {
                        System.Windows.MessageBox.Show(_resources["ReadingError"].ToString(), String.Format(_resources["MainWindowTitle"].ToString(), productName, App.MajorVersion), MessageBoxButton.OK, MessageBoxImage.Error);
                        Environment.Exit(0);
                    }
                }
            }
            else
            {
                // Reached only when no cached changelog exists after the download attempt, for
                // example when a first download failed.
                if (!this.silent)
                {
                    System.Windows.MessageBox.Show(_resources["FindingError"].ToString(), String.Format(_resources["MainWindowTitle"].ToString(), productName, App.MajorVersion), MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(0);
                }
            }

            // True when any listed build is newer than the installed one; the same condition
            // decides whether Version History was added.
            return auxNewVersion;
        }

        /// <summary>
        /// Returns true when the given version is lower than or equal to the installed product
        /// version. Against installed 10.4.100, 10.4.100 and 10.3.900 return true, while 10.4.101
        /// and 11.0.0 return false. Equal versions count as lower, so the installed build is never
        /// listed.
        /// </summary>
        private bool IsLowerVersion(int majorVersion, int minorVersion, int buildVersion)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            int productMajorPart = info.ProductMajorPart;
            if (productMajorPart > majorVersion)
                return true;

            else if (productMajorPart == majorVersion)
            {
                int productMinorPart = info.ProductMinorPart;
                if (productMinorPart > minorVersion)
                    return true;

                else if (productMinorPart == minorVersion)
                {
                    int productBuildPart = info.ProductBuildPart;
                    if (productBuildPart >= buildVersion)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Passes the clicked URI to Process.Start, which hands it to the shell to open.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Same sequence as Update but always forces a download. Shown announcements are saved
        /// before they are replaced, and any download error is reported once the panels are
        /// restored.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            WaitForUpdates = true;
            ShowUpdates = false;
            WaitGrid.Refresh();
            TreeScrollViewer.Refresh();
            BottomStackPanel.Refresh();
            stickerCode = UtilOps.GetKey(oemID, "KLK", FileType.Blob, null, false);
            LoadXML(stickerCode, true);

            this.announcements.SaveShownAnnouncements();
            this.announcements = new Announcements(stickerCode, oemID, annContext, annLink, 0, true, this.productName, this.majorVersion_major, this.majorVersion_minor, this.majorVersion_build, this.Icon, webBrowserGrid, default(AddType), true);
            var aux = this.announcements.ReadAnnouncements();

            if (aux != null)
            {
                webBrowserGrid.Children.Add(aux);
                // Here the grid takes the host's own height, while Update uses the announcements'
                // maximum height.
                webBrowserGrid.Height = aux.Height;
            }

            WaitForUpdates = false;
            ShowUpdates = true;
            WaitGrid.Refresh();
            TreeScrollViewer.Refresh();
            BottomStackPanel.Refresh();

            if (showUpdateInfoError)
            {
                // The message includes the time of the last successful download, read from
                // lastUpdate in FILETIME form.
                System.Windows.MessageBox.Show(String.Format(_resources["ErrorUpdateMessage"].ToString(), DateTime.FromFileTimeUtc(Convert.ToInt64(lastUpdate)).ToString("MMMM dd, yyyy H:mm:ss")), string.Format(_resources["MainWindowTitle"].ToString(), productName, App.MajorVersion), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region CTM

        /// <summary>
        /// Reads the per-OEM configuration file as UTF-16 text. Only content that starts with the
        /// "NCTM#01" tag is decrypted; anything else leaves every field unchanged.
        /// </summary>
        private void LoadCTMData()
        {
            string ctmFullPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + oemID + "\\" + oemID + ".ctm";
            string encodedCtmInfo = File.ReadAllText(ctmFullPath, Encoding.Unicode);

            // Substring(7) removes exactly the seven characters of the "NCTM#01" tag before the
            // rest is decrypted.
            if (encodedCtmInfo.StartsWith("NCTM#") && encodedCtmInfo.StartsWith("NCTM#01"))
            {
                //decode ctm
                encodedCtmInfo = encodedCtmInfo.Substring(7);

                string ctmInfo = NovaCryptUtil.DecryptString(encodedCtmInfo, NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);
                // The decrypted text holds one key=value pair per line, and lines without '=' are
                // skipped.
                string[] splittedData = ctmInfo.Split('\n');

                foreach (string info in splittedData)
                {
                    if (info.Contains('='))
                    {
                        // The text is split at the first '=' only, so "CCL=a=b" yields key CCL and
                        // value "a=b". Carriage returns left by CRLF line endings are stripped
                        // from both parts.
                        int position = info.IndexOf("=");
                        string key = info.Substring(0, position).Trim().Replace("\r", "").Replace("\n", "");
                        string val = info.Substring(position + 1, info.Length - position - 1).Trim().Replace("\r", "").Replace("\n", "");

                        // Keys that are not listed here are ignored, and a key repeated later in
                        // the file overwrites the earlier value.
                        switch (key)
                        {
                            case "DBC": // Buy Now link
                                buyNowLink = val;
                                break;
                            case "DTC": // Try Free link
                                tryFreeLink = val;
                                break;
                            case "DLC": // Learn More link
                                learnMoreLink = val;
                                break;
                            case "CPN":
                                productName = val;
                                break;
                            case "CAU":
                                annLink = val;
                                break;
                            case "CCL":
                                updatesURL = val;
                                break;
                        }
                    }
                }
            }
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs for every close path. It saves shown announcements and closes the telemetry
        /// handler, ignoring any error. It then releases the single-instance mutex, starts a
        /// companion application for this oemID, and ends the process with exit code 0.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.announcements != null)
            {
                this.announcements.SaveShownAnnouncements();
            }

            try
            {
                controlsManagement.CloseHandler.Close();
            }
            catch      
            {
            }

            client.releaseMutex();

            UtilOps.StartApplication(oemID, "GoogleAnalytics", -1, "", false, false);
            // Environment.Exit ends the process directly, so nothing after this handler runs,
            // including any remaining closing logic.
            Environment.Exit(0);
        }

        /// <summary>
        /// The three promotional handlers open the links read from the configuration file, as they
        /// stand.
        /// </summary>
        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(buyNowLink);
        }

        private void TryFreeButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(tryFreeLink);
        }

        private void LearnMoreButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(learnMoreLink);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the bindings under MainGrid. The handler is checked for null
        /// first, because nothing may have subscribed yet.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Win32 style accessors used only by DisableMinimizeButton.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Opens the update-frequency dialog modally. Telemetry handlers are attached before it is
        /// shown. A true result saves the dialog's settings; false or null cancels them.
        /// </summary>
        private void ChangeUpdatesFrequencyButton_Click(object sender, RoutedEventArgs e)
        {
            CheckUpdatesWindow wnd = new CheckUpdatesWindow(this.oemID, this.Icon, productName);
            wnd.Owner = this;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            controlsManagement.AddWindowEventHandlers(wnd, false);
            bool? result = wnd.ShowDialog();
            if (result == true)
            {
                controlsManagement.SaveHandler.Save(wnd);
            }
            else
            {
                controlsManagement.CancelHandler.Cancel(wnd);
            }
        }
    }
}
