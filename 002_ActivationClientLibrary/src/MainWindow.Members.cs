using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using CryptUtil;
using CustomControls;
using DeactivationClientLibrary;
using Ops;
using ServiceClient;
using ServiceClient.ActivationWebService;
using ServiceClient.WAFService;
using Telemetry;

namespace ActivationClientLibrary
{
    /// <summary>
    /// The window's state and the members the ActivationClient program and the other programs use:
    /// new MainWindow(source), SingleInstance / singleClient, Client, the flags set from the command
    /// line, CheckState, the licence description, help and the proxy of the activation clients.
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        public static bool SilentRun;
        public static string HelpFile = string.Empty;
        public static string ProductName = string.Empty;
        public static string MajorVersion = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.Major.ToString();
        public static ResourceDictionary _resources;
        public static LogRegistryMonitor LogMonitor = new LogRegistryMonitor();

        /// <summary>The local WAF service (trial data, start dates, proxy settings).</summary>
        public WAFServiceContract Client { get; set; }
        public ActivationAPIService activationClient;
        public ServiceClient.HttpActivationWebService.ActivationAPIService httpActivationClient;
        public Announcements announcements;
        /// <summary>Held while this window is the only activation window; released when it closes.</summary>
        public SingleClient singleClient;

        public uint WM_LICENSE_CHANGED, WM_LICENSE_DEACTIVATED, WM_LICENSE_REFRESH, WM_SHOW_EXISTING;

        public bool SingleInstance, StartGUI = true, CalledBySetup, ShowError, ForceReactivation, ForceSilent, DriverGUI;
        public bool OnlineAutoActivation, Reactivation, ErrorReactivation, ToBeClosed;
        /// <summary>Where the activation was asked from, sent with the registration ("RegistrationSource=").</summary>
        public string RegistrationSource = string.Empty;

        private bool mustReactivateLicense, gracePeriodLicense, IsTrial, newKey, shownMessage, closed;
        private string hasReccurentCheck, strictReccurentCheck, activatedProductKey, annContext, annLink, error = string.Empty;

        /// <param name="source">The caller, kept as the RegistrationSource (ActivationClient passes "" and works it out).</param>
        public MainWindow(string source)
        {
            _resources = new ResourceDictionary { Source = new Uri("/ActivationClientLibrary;component/resources.xaml", UriKind.Relative) };
            InitializeComponent();
            DataContext = new ActivationViewModel();
            RegistrationSource = source;
            singleClient = new SingleClient("ActivationClient");
            SingleInstance = !singleClient.existingClient;
        }

        #region IAppData
        public string GetAppName() { return Assembly.GetExecutingAssembly().GetName().Name; }
        public string GetOemID() { return (DataContext as ActivationViewModel).Oem; }
        public string GetRemoteAddress() { return string.Empty; }
        public string GetAdditionalInfo() { return string.Empty; }
        public string GetSecondAdditionalInfo() { return string.Empty; }
        public string GetPredefinedSelectedValue() { return string.Empty; }
        public void SetEmptyPredefinedSelectedValue() { }
        public bool IsUserInteraction() { return IsVisible; }
        #endregion

        /// <summary>Reads the OEM's customization file into the view model and takes the product name and announcements address from it.</summary>
        public bool LoadCTMData()
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            if (!avm.LoadCTMData(avm.Oem))
                return false;
            ProductName = avm.ProductName;
            annLink = avm.AnnouncementsLink;
            // The trial context of Announcements named after the product, found at run time.
            annContext = typeof(Announcements).GetField(ProductName.ToUpperInvariant() + "_TRIAL_CONTEXT")?.GetValue(null) as string;
            return true;
        }

        private string OemFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\" + ProductName + " " + MajorVersion + "\\" + (DataContext as ActivationViewModel).Oem + "\\";
            }
        }

        /// <summary>
        /// Checks the installed licence: no licence gives ValidKey; a licence that does not verify or
        /// holds no key InvalidKey; a black-listed key BlackListedLicenceKey; an activation issued for
        /// another computer InvalidHWIDKey. Fills the registration fields from activation.desc.
        /// </summary>
        public int ReadRegistrationInfo()
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            if (File.Exists(OemFolder + ActivationCodes.DESC_FILE_NAME))
            {
                IniParser ini = new IniParser(OemFolder + ActivationCodes.DESC_FILE_NAME, true);
                avm.FirstName = ini.GetSetting(ActivationCodes.DESC_ACTIVATION_TAG, ActivationCodes.DESC_FIRST_NAME);
                avm.LastName = ini.GetSetting(ActivationCodes.DESC_ACTIVATION_TAG, ActivationCodes.DESC_LAST_NAME);
                avm.Email = ini.GetSetting(ActivationCodes.DESC_ACTIVATION_TAG, ActivationCodes.DESC_EMAIL);
                avm.Company = ini.GetSetting(ActivationCodes.DESC_ACTIVATION_TAG, ActivationCodes.DESC_COMPANY);
                avm.Comments = ini.GetSetting(ActivationCodes.DESC_ACTIVATION_TAG, ActivationCodes.DESC_COMMENTS);
            }
            if (!File.Exists(OemFolder + avm.Oem + ".lic"))
                return (int)UtilOps.ValidKeyResultEnum.ValidKey;
            if (string.IsNullOrEmpty(UtilOps.GetKey(avm.Oem, "KLK", FileType.License)))
                return (int)UtilOps.ValidKeyResultEnum.InvalidKey;
            if (!UtilOps.ValidBlackListLicense(avm.Oem, null))
                return (int)UtilOps.ValidKeyResultEnum.BlackListedLicenceKey;
            string hardwareKey = UtilOps.GetKey(avm.Oem, ActivationCodes.HDW_ID_KEY, FileType.Activation);
            if (File.Exists(OemFolder + avm.Oem + ".act") && hardwareKey != UtilOps.GetHardwareId())
                return (int)UtilOps.ValidKeyResultEnum.InvalidHWIDKey;
            return (int)UtilOps.ValidKeyResultEnum.ValidKey;
        }

        /// <summary>The licence as the state page describes it: state, key, quantity, trial end, registration.</summary>
        public string GetLicensingInfoDescription()
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            StringBuilder text = new StringBuilder(ProductName + " " + MajorVersion + " " + avm.Edition).AppendLine();
            text.AppendLine(string.Format(_resources["LicenseInfoState"].ToString(), _resources["State_" + avm.State]));
            if (!string.IsNullOrEmpty(avm.ProductKey))
                text.AppendLine(string.Format(_resources["LicenseInfoKey"].ToString(), avm.ProductKey));
            if (avm.LicenseQuantity > 0)
                text.AppendLine(string.Format(_resources["LicenseInfoQuantity"].ToString(), avm.LicenseQuantity));
            if (IsTrial && avm.ExpirationDate != DateTime.MinValue)
                text.AppendLine(string.Format(_resources["LicenseInfoExpiration"].ToString(), avm.ExpirationDate.ToLongDateString()));
            string registered = (avm.FirstName + " " + avm.LastName + " " + avm.Company).Trim();
            if (registered.Length > 0 && (avm.State == States.ActiveLicense || avm.State == States.ValidLicense || avm.State == States.ActiveLicenseMagazine))
                text.AppendLine(string.Format(_resources["LicenseInfoRegistration"].ToString(), registered));
            return text.ToString();
        }

        public void SetLicenseInfoDescription()
        {
            LicenseInfoTextBox.Text = GetLicensingInfoDescription();
        }

        /// <summary>Shows what the licence file chosen on the online activation page holds.</summary>
        private void SetLicenseFilePathInfo()
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            LicenseFileInfoTextBlock.Text = string.Format(_resources["LicenseInfoFile"].ToString(), avm.ProductKey, avm.LicenseType, avm.LicenseQuantity);
            ServerLicenseQuantityTextBlock.Text = avm.Quantity.ToString();
        }

        private void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "DeleteFile: " + path + " - " + ex.Message);
            }
        }

        /// <summary>Opens the help file at this dialog's topic.</summary>
        public static void OpenHelp()
        {
            OpenHelp(helpId);
        }

        private static void OpenHelp(int topic)
        {
            try
            {
                System.Windows.Forms.Help.ShowHelp(null, HelpFile, System.Windows.Forms.HelpNavigator.TopicId, topic.ToString());
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "OpenHelp: " + ex.Message);
            }
        }

        /// <summary>Opens the web page whose address is the application setting of that name.</summary>
        private void OpenLink(string setting)
        {
            string address = ConfigurationManager.AppSettings[setting];
            if (string.IsNullOrEmpty(address))
            {
                ShowMessage(_resources["NoLinkMessage"].ToString(), MessageBoxWindow.MessageType.Warning);
                return;
            }
            try
            {
                Process.Start(address);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "OpenLink: error starting link - " + ex.Message);
            }
        }

        private void ShowMessage(string text, MessageBoxWindow.MessageType type)
        {
            MessageBoxWindow box = new MessageBoxWindow(type, MessageBoxWindow.BoxType.OK)
            {
                MessageCaption = string.Format(_resources["ApplicationTitle"].ToString(), ProductName, MajorVersion),
                MessageText = text
            };
            if (IsVisible)
            {
                box.Owner = this;
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            box.ShowDialog();
        }

        /// <summary>Sends the calls of an activation web service client through the proxy, or straight when none is used.</summary>
        public void SetProxy(ActivationAPIService client, ProxyData proxyData)
        {
            if (proxyData == null || !proxyData.UseProxy || string.IsNullOrEmpty(proxyData.Server))
            {
                client.Proxy = null;
                return;
            }
            WebProxy proxy = new WebProxy(proxyData.Server, proxyData.Port);
            if (proxyData.RequireAuthentication)
                proxy.Credentials = new NetworkCredential(proxyData.Username, proxyData.Password);
            client.Proxy = proxy;
        }

        /// <summary>Creates the activation web service clients, with the proxy saved in the WAF service.</summary>
        private void CreateActivationClients()
        {
            if (activationClient == null)
            {
                activationClient = new ActivationAPIService();
                httpActivationClient = new ServiceClient.HttpActivationWebService.ActivationAPIService();
            }
            try
            {
                ProxyData proxyData = Client.GetProxySettings((DataContext as ActivationViewModel).Oem);
                SetProxy(activationClient, proxyData);
                SetProxy(httpActivationClient, proxyData);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "CreateActivationClients: no proxy settings - " + ex.Message);
            }
        }

        /// <summary>Tells every window of the suite that the licence changed (or was deactivated, or must be read again).</summary>
        private void BroadcastLicenseMessage(uint message)
        {
            try
            {
                MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, message, 0, 0);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "BroadcastLicenseMessage: " + ex.Message);
            }
        }

        /// <summary>A second ActivationClient broadcasts WM_SHOW_EXISTING; this window then comes to the front.</summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (WM_SHOW_EXISTING != 0 && (uint)msg == WM_SHOW_EXISTING)
            {
                if (WindowState == WindowState.Minimized)
                    WindowState = WindowState.Normal;
                Activate();
            }
            return IntPtr.Zero;
        }
    }
}
