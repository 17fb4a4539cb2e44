/*
 * Starts the activation client and decides, from command-line switches, a settings file, registry
 * values and the local activation service, whether to activate, reactivate, deactivate, show the
 * main window or exit. OnStartup runs first: it reads the OEM id, registers the show-existing
 * message, creates the log monitor, loads the encrypted settings file and sets the UI language.
 * Application_Startup then builds the main window, rejects editions that cannot activate and, in
 * the first instance only, parses the rest of the switches and binds the SOAP client to a local
 * port. It then works through a chain of checks, each of which may show the window or end the
 * process with Environment.Exit. A second instance only brings the running one forward and exits.
 * Startup steps share state through instance fields, plus the static client and CalledBySetup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows;
using ActivationClientLibrary;
using ServiceClient;
using ServiceClient.WAFService;
using Ops;
using System.Text;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Taskbar;
using CustomControls;
using CryptUtil;

namespace ActivationClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        #region Fields

        /// <summary>
        /// Set together with Window.CalledBySetup when a /setup switch is seen; the
        /// service-unreachable handler reads it as App.CalledBySetup to skip the restart dialog
        /// during setup.
        /// </summary>
        public static bool CalledBySetup = false;

        /// <summary>
        /// Service port as text; a /port= switch gives a fallback, and a ServicePort registry
        /// value, when present, replaces it before the service address is built.
        /// </summary>
        string port = string.Empty;

        private string serviceAddress;

        /// <summary>
        /// Filled from the /oem= switch in OnStartup, then possibly replaced by the CMI entry of
        /// the settings file; an empty value yields settings and license paths with an empty OEM
        /// folder name.
        /// </summary>
        private string OemID = string.Empty;

        /// <summary>
        /// Decimal text of a caller's window handle from /window=; SendNotificationMessage parses
        /// it and notifies that window.
        /// </summary>
        string windowHandle = string.Empty;

        /// <summary>
        /// Static so it can be reached as App.client; the same instance is handed to Window.Client,
        /// so both talk to the same endpoint.
        /// </summary>
        public static WAFServiceContract client;

        /// <summary>
        /// Stays Security unless the settings file sets CEK, CEO or CFR to "1"; Free and Client
        /// make Application_Startup show an error and exit.
        /// </summary>
        ProductEdition edition = ProductEdition.Security;

        /// <summary>
        /// Registered in Application_Startup before any call to SendNotificationMessage, which
        /// sends it; it stays zero until then.
        /// </summary>
        uint WM_ACTIVATION_STARTED;

        /// <summary>
        /// Set by /forceReactivation or by the checkState logic; the shown code reads it only
        /// inside the /silent branch.
        /// </summary>
        bool forceReactivation = false;

        bool autoActivation = false;
        bool forceSilent = false;

        string productName;
        bool checkAnn;
        bool checkState;
        bool deactivate;
        /// <summary>
        /// Major part of the entry assembly version as text; OnStartup sets it before LoadCTMData,
        /// which builds the settings file path from it.
        /// </summary>
        static string MajorVersion;
        /// <summary>
        /// Written by LoadCTMData and passed on unchanged to viewModel.LoadCTMData, so both read
        /// the same settings file.
        /// </summary>
        private string ctmFilePath;

        /// <summary>
        /// Created in OnStartup before LoadCTMData runs, because every Utils.WriteLog call here
        /// reads its LogModules, ModuleID and IsEnabled.
        /// </summary>
        private static LogRegistryMonitor LogMonitor;
        #endregion

        /// <summary>
        /// Win32 lookup of a top-level window by class and title; with a null class, only the title
        /// is matched.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so each
        /// instance using the same OEM id shares this message.
        /// </summary>
        public uint WM_SHOW_EXISTING;

        /// <summary>
        /// base.OnStartup raises the Startup event, so the settings, version and language are in
        /// place before any Startup handler runs.
        /// </summary>
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            #region Check command line for integration config

            // Only the first /oem= switch counts here; Application_Startup repeats the scan and
            // assigns the last match to the view model.
            foreach (var arg in e.Args)
                if (arg.StartsWith("/oem="))
                {
                    // Takes everything after the first '=': "/oem=ABC" gives "ABC", and "/oem="
                    // gives an empty id.
                    OemID = arg.Substring(arg.IndexOf('=') + 1);
                    break;
                }
            #endregion
            // The message name is the OEM id followed by "ActivationClient", so instances with
            // different OEM ids do not signal each other.
            WM_SHOW_EXISTING = MessageHelper.RegisterWindowMessage(OemID + "ActivationClient");
             
            LogMonitor = new LogRegistryMonitor();

            // Taken from the entry assembly, not this class, so the version matches the running
            // executable; version 11 gives "11".
            int version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major;
            MajorVersion = version.ToString();

            // Must run after MajorVersion and OemID are set, since both go into the file path; it
            // may replace OemID, which the language call below then uses.
            LoadCTMData();

            UtilOps.SetLanguage(OemID, "/ActivationClientLibrary;component/resources.xaml", UtilOps.GetKey(OemID, "KLG"));

            base.OnStartup(e);
        }

        /// <summary>
        /// All switches are matched by prefix with StartsWith, so "/silentX" also counts as
        /// /silent; only /drivergui is compared case-insensitively.
        /// </summary>
        public void Application_Startup(object sender, StartupEventArgs e)
        {
            // The window is created before the edition and single-instance checks, so every exit
            // path below closes it first.
            ActivationClientLibrary.MainWindow Window = new ActivationClientLibrary.MainWindow(string.Empty);

            // SilentRun is static and set before the single-instance test, so it is in place even
            // on the path that only forwards to the existing instance.
            foreach (var arg in e.Args)
                if (arg.StartsWith("/silent"))
                {
                    ActivationClientLibrary.MainWindow.SilentRun = true;
                    break;
                }
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("/ActivationClientLibrary;component/resources.xaml", UriKind.Relative);
            // edition comes from LoadCTMData in OnStartup; Free and Client editions show the
            // UnavailableEditionMessage with the product name and exit with code 0.
            if (edition == ProductEdition.Free || edition == ProductEdition.Client)
            {
                
                System.Windows.MessageBox.Show(string.Format(rd["UnavailableEditionMessage"].ToString(), productName), productName, MessageBoxButton.OK, MessageBoxImage.Error);
                Window.Close();
                Environment.Exit(0);
                return;
            }
            // SingleInstance is read from the window; the else branch handles a second start by
            // bringing the earlier process forward.
            if (Window.SingleInstance)
            {
                ActivationViewModel viewModel = Window.DataContext as ActivationViewModel;
                viewModel.Oem = OemID;
                bool silentReactivation = false;

                // Each switch is tested against every prefix in one pass, so repeated switches
                // keep the last value and several flags can be set together.
                foreach (var arg in e.Args)
                {
                    if (arg.StartsWith("/oem="))
                        viewModel.Oem = arg.Substring(arg.IndexOf('=') + 1);
                    if (arg.StartsWith("/close"))
                        Window.StartGUI = false;
                    if (arg.StartsWith("/setup"))
                    {
                        Window.CalledBySetup = true;
                        CalledBySetup = true;
                    }
                    // This port is only a fallback. The ServicePort registry value replaces it
                    // whenever it is set.
                    if (arg.StartsWith("/port"))
                        port = arg.Substring(arg.IndexOf('=') + 1);
                    // /silent marks a silent reactivation run; the branch that handles it always
                    // returns, so later setup and daily checks are skipped.
                    if (arg.StartsWith("/silent"))
                        silentReactivation = true;
                    if (arg.StartsWith("/autoact"))
                        autoActivation = true;
                    if (arg.StartsWith("/showError"))
                        Window.ShowError = true;
                    if (arg.StartsWith("/window"))
                        windowHandle = arg.Substring(arg.IndexOf('=') + 1);
                    if (arg.StartsWith("/forceReactivation"))
                        forceReactivation = true;
                    if (arg.StartsWith("/source"))
                        Window.RegistrationSource = arg.Substring(arg.IndexOf('=') + 1);
                    if (arg.StartsWith("/forceSilent"))
                    {
                        forceSilent = true;
                        Window.ForceSilent = true;
                    }
                    if (arg.StartsWith("/checkAnn"))
                        checkAnn = true;
                    if (arg.StartsWith("/deactivate"))
                        deactivate = true;
                    // ToLower makes this the only case-insensitive switch: "/DriverGUI" and
                    // "/drivergui" both set DriverGUI.
                    if (arg.ToLower().StartsWith("/drivergui"))
                        Window.DriverGUI = true;
                    if (arg.StartsWith("/checkState"))
                        checkState = true;
                }

                // The view model reads the same settings file; if it reports failure the process
                // exits with code 0 and no message.
                if (!viewModel.LoadCTMData(ctmFilePath))
                {
                    Window.Close();

                    Environment.Exit(0);
                    return;
                }
                // Help file lives under CommonApplicationData in the vendor folder, then
                // "<product> <major>", then the OEM folder, named "<oem>.chm"; product "P",
                // version 11, OEM "X" gives ...\P 11\X\X.chm.
                ActivationClientLibrary.MainWindow.HelpFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria" + @"\" + productName + @" " + MajorVersion + @"\" + viewModel.Oem + @"\" + viewModel.Oem + ".chm";
                // Relative to HKEY_LOCAL_MACHINE; a missing key leaves the /port value or an empty
                // string.
                string keyName = "SOFTWARE\\Prilaria\\" + productName + @" " + MajorVersion;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (key != null)
                    {
                        // GetValue returns the supplied default when the value is absent, so the
                        // /port fallback survives; a ServicePort of 8080 overrides "/port=9000".
                        port = key.GetValue("ServicePort", port).ToString();
                        key.Close();
                    }
                }
                serviceAddress = "http://localhost:" + port + "/novaPDF" + MajorVersion + "Service/Soap";
                // With no port known, the client is built from the named binding alone, so the
                // endpoint address comes from configuration.
                if (port != null && port != String.Empty)
                { client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", serviceAddress); }
                else
                { client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract"); }
                // Copies the license file for this product and OEM before any service call reads
                // license state.
                UtilOps.TryCopyLicFile(productName, viewModel.Oem);
                // Registered here so SendNotificationMessage, called only after this point, has a
                // non-zero message id.
                WM_ACTIVATION_STARTED = MessageHelper.RegisterWindowMessage("NOVAActClientStart");

                // A /source= switch wins; otherwise the source is inferred from the other
                // switches.
                if (Window.RegistrationSource == string.Empty)
                {
                    // Counts all arguments, so a single switch of any kind, for example only
                    // "/oem=X", selects DriverRegisterTrial.
                    if (e.Args.Length == 1)
                    {
                        Window.RegistrationSource = "DriverRegisterTrial";
                    }
                    else if (windowHandle != string.Empty)
                    {
                        Window.RegistrationSource = "DriverRegisterDlg";
                    }
                    else if (silentReactivation)
                    {
                        Window.RegistrationSource = "DriverReactivate";
                    }
                    else
                    {
                        Window.RegistrationSource = "DriverCall";
                    }
                }

                // From here on the window uses the same client, so a failure to reach the service
                // affects window calls as well.
                Window.Client = client;

                #region startup activity
                bool trialData = false;

                // This is the first service call; if the endpoint is not found, trialData stays
                // false and the later TryAddTrialData call tries again.
                try
                {
                    trialData = client.IsTrialDataAdded(viewModel.Oem);
                }
                catch (System.ServiceModel.EndpointNotFoundException )
                {
                    //accept only when called from passive (/setup does not create this trialdata.bin file
                    if (!App.CalledBySetup)
                    {
                        // The "{0}" in the caption is a format placeholder for the dialog to fill.
                        ServiceRestartWindow restartWindow = new ServiceRestartWindow("novaPDF {0} Server ");
                        var dialogResult = restartWindow.ShowDialog();

                        // Only an explicit true continues; false or a closed dialog (null) ends
                        // the process.
                        if (dialogResult.HasValue && dialogResult.Value == true)
                        {
                            string keyDriver = "SOFTWARE\\Prilaria\\novaPDF ";
                            var _mversion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major;
                            keyDriver = keyDriver + _mversion.ToString();
                            // The key is built from a fixed product prefix plus the entry
                            // assembly's major version; a missing key skips the restart and
                            // startup goes on.
                            var _key = Registry.LocalMachine.OpenSubKey(keyDriver);

                            if (_key != null)
                            {
                                string _path = _key.GetValue("DriverPath").ToString();
                                if (string.IsNullOrEmpty(_path) == false)
                                {
                                    var fullpath = _path + @"\ServerRestart.exe";
                                    // The runas verb with UseShellExecute asks for elevation; the
                                    // restart tool is expected in the DriverPath folder.
                                    ProcessStartInfo startInfo = new ProcessStartInfo
                                    {
                                        FileName = fullpath,
                                        UseShellExecute = true,
                                        Verb = "runas",
                                        WindowStyle = ProcessWindowStyle.Hidden
                                    };
                                    Process process;
                                    try
                                    {
                                        process = Process.Start(startInfo);
                                    }
                                    catch (System.ComponentModel.Win32Exception)
                                    {
                                        // Declining the elevation prompt ends startup, as
                                        // cancelling the restart dialog does.
                                        Environment.Exit(0);
                                        return;
                                    }
                                    // Startup blocks until the restart tool exits; exit code 1
                                    // ends startup, and any other code lets it continue with the
                                    // service calls below.
                                    process.WaitForExit();

                                    if (process.ExitCode == 1)
                                    {
                                        Environment.Exit(0);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Declining the restart dialog ends startup.
                            Environment.Exit(0);
                        }
                    }
                }

                // Deactivation runs the window's deactivate handler directly, with null sender and
                // args, then exits without checking trial data.
                if (deactivate)
                {
                    Window.DeactivateButton_Click(null, null);
                    Window.Close();
                    Environment.Exit(0);
                    return;
                }

                // When the earlier check failed or reported no trial data, the service is asked to
                // add it; a result of -1 shows FileErrorMessage and exits.
                if (!trialData)
                {
                    if (client.TryAddTrialData(viewModel.Oem, productName) == -1)
                    {
                        new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.OK)
                        {
                            MessageCaption = string.Format(rd["MainWindowTitle"].ToString(), productName, MajorVersion),
                            MessageText = rd["FileErrorMessage"].ToString()
                        }.ShowDialog();
                        Environment.Exit(0);
                        return;
                    }
                }

                // DateTime.MinValue is the service's answer for no manual activation start, so the
                // view model flag is cleared only then.
                if (Window.Client.GetManualActivationStartDate(viewModel.Oem) == DateTime.MinValue)
                {
                    viewModel.ManualActivationStarted = false;
                }

                #endregion checkState
                // Announcements are handled only in the three trial states; in any other state
                // this block does nothing and the checks below continue.
                if (checkAnn)
                {
                    Window.CheckState(true);
                    if (viewModel.State == States.ActiveTrial ||
                        viewModel.State == States.ExpiredCurrentTrial ||
                        viewModel.State == States.ExpiredOldTrial)
                    {
                        // In a trial state with nothing to announce the process exits; otherwise
                        // the window opens on its first page and the taskbar id is set to the OEM
                        // id.
                        if (Window.announcements.mustShowAnnouncements)
                        {
                            Window.Show();
                            Window.ShowFirstPage();
                            try
                            {
                                TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new System.Windows.Interop.WindowInteropHelper(Window).Handle, viewModel.Oem);
                            }
                            catch { };
                        }
                        else
                        {
                            Window.Close();
                            Environment.Exit(0);
                            return;
                        }
                    }
                }
                // checkState only sets flags: autoActivation when the ini file exists, or
                // forceReactivation when reactivation is due and not yet checked today.
                if (checkState)
                {
                    // Unlike the KOV and KRC reads, this read passes explicit arguments (JSON file
                    // type, a null value and true); the result counts only when it is exactly "1".
                    var disableAuto = UtilOps.GetKey(viewModel.Oem, "KTR", FileType.JSON, null, true) == "1";
                    var k_ov = UtilOps.GetKey(viewModel.Oem, "KOV");
                    // Proceeds when KOV is missing, empty or "1", or when disableAuto is set; any
                    // other KOV value with disableAuto false skips both flags.
                    if ((String.IsNullOrEmpty(k_ov) || k_ov == "1") || disableAuto)
                    {
                        string IniPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria" + @"\" + productName + @" " + MajorVersion + @"\" + viewModel.Oem + @"\";

                        // The ini file takes priority: when present, reactivation checks are
                        // skipped and auto activation is used.
                        if (File.Exists(IniPath + ActivationCodes.INI_FILE_NAME) == true)
                        {
                            autoActivation = true;
                        }
                        else
                        {
                            string reactivation = UtilOps.GetKey(viewModel.Oem, "KRC");
                            if (reactivation == string.Empty || reactivation == "1")
                            {
                                // Reactivation needs proof of an earlier activation, either the
                                // "<oem>.act" file in the OEM folder or registration data in the
                                // registry.
                                if (File.Exists(IniPath + viewModel.Oem + ".act") == true || UtilOps.HasRegistrationInfoInRegistry())
                                {
                                    // DidCheckToday limits forced reactivation to once per day
                                    // under the "Activation" name.
                                    bool daychk = UtilOps.DidCheckToday("Activation");
                                    if (!daychk)
                                    {
                                        forceReactivation = true;
                                    }
                                }
                            }
                        }
                    }
                }
                #region silent autoactivation on startup
                // A successful pass through this block always returns; if TryActivateLicense or a
                // later call throws, the error is logged and flow continues into the checks below.
                if (autoActivation)
                {

                    try
                    {
                        Window.TryActivateLicense();
                        // With forceSilent the window is never shown here; the process exits
                        // whatever the activation result.
                        if (!forceSilent)
                        {
                            Window.CheckState(true);
                            // The window opens only in states that still need user attention
                            // (incomplete, grace, error, trial, expired, blocked, unknown); any
                            // other state closes and exits.
                            if (viewModel.State == States.LicenseIncomplete || viewModel.State == States.GraceExpiredLicenseIncomplete ||
                                viewModel.State == States.ErrorLicense ||
                                viewModel.State == States.GracePeriodLicense ||
                                viewModel.State == States.MustReactivateLicense ||
                                viewModel.State == States.Unknown || viewModel.State == States.UnlicensedMagazine ||
                                viewModel.State == States.ActiveTrial || viewModel.State == States.MagazineWithOtherActiveTrial ||
                                viewModel.State == States.ExpiredCurrentTrial || viewModel.State == States.ExpiredOldTrial || viewModel.State == States.ExpiredLicense ||
                                viewModel.State == States.BlockedHDWID || viewModel.State == States.BlockedKey || viewModel.State == States.BlacklistedLicense)
                            {
                                UtilOps.UpdateZipLicFile(viewModel.Oem, true);
                                SendNotificationMessage();
                                Window.Show();
                                try
                                {
                                    TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new System.Windows.Interop.WindowInteropHelper(Window).Handle, viewModel.Oem);
                                }
                                catch { };
                            }
                            else
                            {
                                Window.Close();
                                Environment.Exit(0);
                            }
                        }
                        else
                        {
                            Window.Close();
                            Environment.Exit(0);
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Each log call builds StackFrame objects with file info to record the
                        // source file name and line of the call.
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR",
                        "Application_Startup: Fail at autoActivation - " + ex.Message);
                        // After an error, a hidden window is shown once with fresh state; an
                        // already visible window is left as it is.
                        if (!forceSilent)
                        {
                            if (Window.Visibility != Visibility.Visible)
                            {
                                Window.CheckState(true);
                                UtilOps.UpdateZipLicFile(viewModel.Oem, true);
                                SendNotificationMessage();
                                Window.Show();
                                try
                                {
                                    TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new System.Windows.Interop.WindowInteropHelper(Window).Handle, viewModel.Oem);
                                }
                                catch { };
                            }
                        }
                    }
                }
                #endregion
                // The whole silent path ends in the return below, so the setup and daily
                // reactivation logic further down never runs with /silent.
                if (silentReactivation)
                {
                    // Here KTR is read with default arguments; only the exact text "1" disables
                    // automatic reactivation.
                    bool disableAuto = UtilOps.GetKey(viewModel.Oem, "KTR") == "1";
                    //check for valid .act and .bin in activation client folder
                    if (disableAuto == false && UtilOps.ValidActivationLicense(viewModel.Oem))
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO",
                        "Application_Startup: Checked and found valid activation");
                        // Forced reactivation sets both window flags before reactivating online;
                        // the success message is logged after the call whatever the outcome.
                        if (forceReactivation)
                        {
                            Window.ForceReactivation = true;
                            Window.Reactivation = true;
                            Window.TryReactivateAppOnline(false, true);
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled,
                            Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO",
                            "Application_Startup: Successful reactivation");
                            // The process ends only when no reactivation error was recorded; with
                            // an error the method returns and leaves the window to the user.
                            if (!Window.ErrorReactivation)
                            {
                                Window.Close();
                                Environment.Exit(0);
                            }
                            return;
                        }
                        else
                        {
                            // Uses OemID for the folder and file name, the same pattern as the
                            // checks further down.
                            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria" + @"\" + productName + @" " + MajorVersion + @"\" + OemID + @"\" + OemID + ".act") == true
                                || UtilOps.HasRegistrationInfoInRegistry())
                            {
                                string reactivation = UtilOps.GetKey(viewModel.Oem, "KRC");
                                if (reactivation == string.Empty || reactivation == "1")
                                {
                                    Window.Reactivation = true;
                                    Window.TryReactivateAppOnline(false, true);

                                    // Exits when forceSilent is set or the window asks to be
                                    // closed; otherwise control reaches the state check below.
                                    if (forceSilent || Window.ToBeClosed)
                                    {
                                        Environment.Exit(0);
                                    }
                                }
                            }
                        }
                    }
                    // Same state list as the auto activation path: these states keep the window
                    // open, all others exit.
                    if (!forceSilent)
                    {
                        Window.CheckState(true);
                        if (viewModel.State == States.LicenseIncomplete || viewModel.State == States.GraceExpiredLicenseIncomplete ||
                            viewModel.State == States.ErrorLicense ||
                            viewModel.State == States.GracePeriodLicense ||
                            viewModel.State == States.MustReactivateLicense ||
                            viewModel.State == States.Unknown || viewModel.State == States.UnlicensedMagazine ||
                            viewModel.State == States.ActiveTrial || viewModel.State == States.MagazineWithOtherActiveTrial ||
                            viewModel.State == States.ExpiredCurrentTrial || viewModel.State == States.ExpiredOldTrial || viewModel.State == States.ExpiredLicense ||
                            viewModel.State == States.BlockedHDWID || viewModel.State == States.BlockedKey || viewModel.State == States.BlacklistedLicense)
                        {
                            UtilOps.UpdateZipLicFile(viewModel.Oem, true);
                            SendNotificationMessage();
                            Window.Show();
                            try
                            {
                                TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new System.Windows.Interop.WindowInteropHelper(Window).Handle, viewModel.Oem);
                            }
                            catch { };
                        }
                        else
                        {
                            Window.Close();
                            Environment.Exit(0);
                        }
                    }
                    // Ends startup for /silent runs whatever happened above.
                    return;
                }

                // During setup, a trial copy is made for the lite edition; if trial data already
                // existed before this run, the license archive is updated and the process exits.
                if (CalledBySetup)
                {
                    if (viewModel.IsLiteMagEdition)
                    {
                        Window.TryCopyLiteTrial();
                    }

                    if (trialData == true)
                    {
                        UtilOps.UpdateZipLicFile(viewModel.Oem, true);
                        Window.Close();
                        Environment.Exit(0);
                        return;
                    }
                }

                // Read with the same explicit arguments as KTR above; empty or "1" allows daily
                // reactivation.
                string kRC = UtilOps.GetKey(viewModel.Oem, "KRC", FileType.JSON, null, true);

                // Daily reactivation is tried only when no activation.ini is present, KRC allows
                // it, an earlier activation exists, and no check has run today.
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria" + @"\" + productName + @" " + MajorVersion + @"\" + OemID + @"\activation.ini") == false)
                {
                    if (kRC == string.Empty || kRC == "1")
                    {
                        if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria" + @"\" + productName + @" " + MajorVersion + @"\" + OemID + @"\" + OemID + ".act") == true
                            || UtilOps.HasRegistrationInfoInRegistry())
                        {
                            // Once today's check is recorded, later starts on the same day skip
                            // this block and reach the plain activation path below.
                            bool daychk = UtilOps.DidCheckToday("Activation");
                            if (!daychk)
                            {
                            #region comment reactivation
                                try
                                {
                                    // Reactivation and ForceReactivation are saved and restored so
                                    // this one-off forced online check does not leave them set for
                                    // later window actions.
                                    bool tmpReactivation = Window.Reactivation;
                                    bool tmpForceReactivation = Window.ForceReactivation;
                                    Window.Reactivation = true;
                                    Window.ForceReactivation = true;
                                    Window.TryReactivateAppOnline(false, false);
                                    Window.Reactivation = tmpReactivation;
                                    Window.ForceReactivation = tmpForceReactivation;
                                    if (!forceSilent)
                                    {
                                        Window.CheckState(true);
                                        Window.Show();
                                        Window.ShowFirstPage();
                                    }
                                    else
                                    {
                                        Window.Close();
                                        Environment.Exit(0);
                                    }
                                }
                                catch
                                {
                                    // On failure a hidden window is shown with refreshed state
                                    // unless forceSilent is set.
                                    if (!forceSilent)
                                    {
                                        if (Window.Visibility != Visibility.Visible)
                                        {
                                            Window.CheckState(true);
                                            UtilOps.UpdateZipLicFile(viewModel.Oem, true);
                                            SendNotificationMessage();
                                            Window.Show();
                                            try
                                            {
                                                TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new System.Windows.Interop.WindowInteropHelper(Window).Handle, viewModel.Oem);
                                            }
                                            catch { };
                                        }
                                    }
                                }
                            #endregion comment reactivation
                                // Whether reactivation succeeded or failed, startup ends here and
                                // the plain activation path below is skipped.
                                return;
                            }
                        }
                    }
                }

                // Default path: try activating with the stored license, then show the window
                // unless forceSilent asks for a silent exit.
                Window.TryActivateLicense();
                if (!forceSilent)
                {
                    Window.CheckState(true);
                    UtilOps.UpdateZipLicFile(viewModel.Oem, true);
                    SendNotificationMessage();
                    Window.Show();
                    Window.ShowFirstPage();
                    // Setup runs, except for the lite edition, go straight to the trial action as
                    // if its button had been pressed.
                    if (CalledBySetup && !viewModel.IsLiteMagEdition)
                    {
                        Window.TrialButton_Click(null, null);
                    }
                    try
                    {
                        TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new System.Windows.Interop.WindowInteropHelper(Window).Handle, viewModel.Oem);
                    }
                    catch { };
                }
                else
                {
                    Window.Close();
                    Environment.Exit(0);
                }
            }
            else
            {
                // Second-instance path: the new process signals the existing one and then exits.
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled,
                       Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO",
                       "Application_Startup: Bringing to front the already existing instance of this application");

                // With no other matching process, this branch only closes and exits.
                Process[] instances = Array.FindAll(Process.GetProcessesByName("ActivationClient"), p => p.Id != Process.GetCurrentProcess().Id);
                // Only other processes named ActivationClient count; the first one found is
                // brought forward.
                if (instances.Length != 0)
                {
                    // The handle is looked up by the other process's main window title, so a
                    // window titled differently is not found.
                    IntPtr hWnd = FindWindow(null, instances[0].MainWindowTitle);
                    // 0xffff is the Win32 broadcast handle, so every top-level window receives
                    // WM_SHOW_EXISTING; instances registered for the same OEM id recognise it.
                    MessageHelper.SendNotifyMessage(0xffff, WM_SHOW_EXISTING, 0, 0);
                    // Moves the found window to the top with no size or position change, then
                    // restores it if minimised and gives it focus.
                    MessageHelper.SetWindowPos(hWnd, MessageHelper.HWND_TOP, 0, 0, 0, 0, MessageHelper.TOPMOST_FLAGS);
                    MessageHelper.ShowWindow(hWnd, MessageHelper.ShowWindowCommands.Restore);
                    MessageHelper.SetForegroundWindow(hWnd);
                }

                Window.Close();

                Environment.Exit(0);

                Window.Close();

                Environment.Exit(0);
            }
        }

        #region appsettings
        /// <summary>
        /// Returns false when the file content lacks the expected header, logging why; the file
        /// itself is read without a guard, so an I/O error leaves this method as an exception.
        /// </summary>
        private bool LoadCTMData()
        {
            bool retValue = true;
            // Built from MajorVersion and the OEM id given by /oem=, so OnStartup must set both
            // first; the folder is "<product> <major>\<oem>\<oem>.ctm" under
            // CommonApplicationData.
            ctmFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + MajorVersion + @"\" + OemID + @"\" + OemID + ".ctm";
            // The file is read as UTF-16 text, matching how it was written.
            var fileContent = File.ReadAllText(ctmFilePath, Encoding.Unicode);
            // A header with the right first five characters but a different version gets its own
            // log message, so the two failure cases can be told apart.
            if (fileContent.StartsWith("NCTM#"))
            {
                if (fileContent.StartsWith("NCTM#01"))
                {
                    // Substring(7) drops the seven header characters; the rest is decrypted to
                    // plain text before parsing.
                    fileContent = NovaCryptUtil.DecryptString(fileContent.Substring(7), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);

                    // Splitting on '\n' leaves a '\r' on Windows line endings, which the Replace
                    // calls below remove.
                    string[] entries = fileContent.Split('\n');
                    foreach (string entry in entries)
                    {
                        // Lines without '=' are skipped, so blank lines and other text are
                        // ignored.
                        if (entry.Contains('='))
                        {
                            int equalIndex = entry.IndexOf("=");
                            // The split is at the first '=', so values may themselves contain '=';
                            // "CPN = My App\r" gives key "CPN" and value "My App".
                            string key = entry.Substring(0, equalIndex).Trim().Replace("\r", "").Replace("\n", "");
                            string value = entry.Substring(equalIndex + 1, entry.Length - equalIndex - 1).Trim().Replace("\r", "").Replace("\n", "");
                            // Unknown keys are ignored, and a later line overrides an earlier one:
                            // CEK=1 followed by CFR=1 ends with the Free edition.
                            switch (key)
                            {
                                case "CEK":
                                    if (value == "1")
                                        edition = ProductEdition.Client;
                                    break;
                                case "CEO":
                                    if (value == "1")
                                        edition = ProductEdition.Client;
                                    break;
                                case "CFR":
                                    if (value == "1")
                                        edition = ProductEdition.Free;
                                    break;
                                case "CPN":
                                    // Product name feeds the help path, registry key and messages;
                                    // it stays null if CPN is missing.
                                    productName = value;
                                    break;
                                case "CMI":
                                    // Replaces the OEM id from the command line, so later folder
                                    // paths and the language call use the file's value.
                                    OemID = value;
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR",
                        "LoadCTMData: Invalid CTM file version (content does not starts with NCTM#01)");
                    retValue = false;
                }
            }
            else
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR",
                        "LoadCTMData: Invalid CTM file version (content does not starts with NCTM#)");
                retValue = false;
            }
            return retValue;
        }
        #endregion


        /// <summary>
        /// Notifies the window given by /window= that activation has started; an empty, non-numeric
        /// or zero handle sends nothing.
        /// </summary>
        public void SendNotificationMessage()
        {
            if ((windowHandle != null) && (windowHandle != "") && (windowHandle.Length > 0))
            {
                try
                {
                    // Parsing errors and values beyond the uint range throw here and are swallowed
                    // by the empty catch, so a bad handle sends nothing.
                    uint handle = Convert.ToUInt32(windowHandle);
                    if (handle > 0)
                    {
                        // SendNotifyMessage does not wait for the target window to process the
                        // message, so a busy caller window does not block startup.
                        MessageHelper.SendNotifyMessage(handle, WM_ACTIVATION_STARTED, 0, 0);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // Checks whether the given address belongs to this machine
        private bool IsLocalIP(string ip)
        {
            try
            {
                if (ip.ToLower().Equals("localhost") || IPAddress.IsLoopback(System.Net.IPAddress.Parse(ip)))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // A host name that is not an IP address makes Parse throw; this is logged as INFO
                // and the check moves on to the DNS comparison.
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO",
                "IsLocalIP: not localhost");
            }

            try
            {
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (address.ToString().Equals(ip))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING",
                "IsLocalIP: error  - " + ex.Message);
            }
            // Reached when no check matched or a DNS lookup failed; both count as not local.
            return false;
        }

    }
}
