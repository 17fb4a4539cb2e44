/*
 * Starts the Monitor WPF application. OnStartup reads the command-line switches (oem, port and
 * tab), registers a window message for this OEMID and loads the language resources.
 * Application_Startup then decides whether this process runs or hands over to an instance that is
 * already running. A first instance finds the service port and builds MainWindow. For retail
 * editions it runs activation checks, ending in CheckActivationState. It then checks the OEM id
 * and monitor-feature keys and shows the window, behind an admin password if one is set. Every
 * exit taken by a first instance releases the single-instance mutex and closes the window before
 * Environment.Exit(0).
 */
using ServiceClient;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using System.ServiceModel;
using System.Security.Cryptography;
using CustomControls;
using Microsoft.Win32;
using Ops;
using Telemetry;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace Monitor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Used only when another instance is running, to find that instance's window by its title.
        /// </summary>
        [DllImport("User32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Set only from the /oem switch. When the switch is absent it stays null, and string
        /// concatenation in paths and in the message name treats it as empty.
        /// </summary>
        private string OEMID;
        private string portString;
        /// <summary>
        /// -1 means no usable /port value was given, which makes Application_Startup read the port
        /// from the registry instead.
        /// </summary>
        private int port = -1;
        /// <summary>
        /// One-based tab number from /tab, or -1 when the switch is absent or not a number. It is
        /// also passed on to a running instance.
        /// </summary>
        private int startTab = -1;
        /// <summary>
        /// All startup arguments joined with single spaces. It is static and public, so it stays
        /// readable after startup.
        /// </summary>
        public static string commandLine = string.Empty;
        public static UserPreferences UserPrefs;
        public static ResourceDictionary _resources;
        /// <summary>
        /// Stays 0 until OnStartup registers the message.
        /// </summary>
        public static uint WM_CHANGE_TAB = 0;
        public static bool IsTrial = false;
        /// <summary>
        /// Only CheckActivationState sets this flag. Application_Startup reads it to refuse
        /// startup.
        /// </summary>
        public static bool licenseFailed = false;
        /// <summary>
        /// Major version of the entry assembly as text. It is used in the registry key, the data
        /// folder paths and the KPV comparison.
        /// </summary>
        public static string MajorVersion;
        public static LogRegistryMonitor LogMonitor;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Created first because every WriteLog call below reads LogMonitor.
            UserPrefs = new UserPreferences();
            LogMonitor = new LogRegistryMonitor();
            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: After TryInitializeLogging");

            foreach (string s in e.Args)
                commandLine += s + " ";
            // TrimEnd with an empty array trims whitespace, which removes the trailing space the
            // loop adds after the last argument.
            commandLine = commandLine.TrimEnd(new char[] { });

            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: Before reading command line parameters");
            // Each '/' starts a switch. For example, "/oem=ABC /tab=2" splits into "", "oem=ABC "
            // and "tab=2"; after Trim and Split('='), the empty piece matches no case. Only the
            // key is lowercased, so "/TAB=2" works too, and values keep their case.
            foreach (string s in commandLine.Split('/'))
            {
                string[] param = s.Trim().Split('=');
                switch (param[0].ToLower())
                {
                    case "oem":
                        OEMID = param[1];
                        break;
                    case "port":
                        portString = param[1];
                        try
                        {
                            // A value that is not a whole number is ignored, which leaves port at
                            // -1 so the registry fallback applies.
                            port = Convert.ToInt32(portString);
                        }
                        catch
                        {
                        }
                        break;
                    case "tab":
                        try
                        {
                            // A non-numeric tab value leaves startTab at -1, so no tab is selected
                            // and -1 is what gets sent to a running instance.
                            startTab = Convert.ToInt32(param[1]);
                        }
                        catch
                        {
                        }
                        break;
                }
            }

            // Registering the same name returns the same message id in every process. Prefixing it
            // with OEMID lets a second launch of that OEMID address the running instance.
            WM_CHANGE_TAB = MessageHelper.RegisterWindowMessage(OEMID + "MonitorChangeTab");
            int majorVersion = Assembly.GetEntryAssembly().GetName().Version.Major;
            MajorVersion = majorVersion.ToString();
            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: after reading command line parameters");
            // The language is set here because OEMID is only known after parsing.
            UtilOps.SetLanguage(OEMID, "resources.xaml", UtilOps.GetKey(OEMID, "KLG"));
            // base.OnStartup raises the Startup event, so every field parsed above is set before
            // any Startup handler runs.
            base.OnStartup(e);
        }

        private MainWindow mainWindow;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Message box captions and texts below are read from this dictionary, so it must load
            // before any check can fail.
            _resources = new ResourceDictionary();
            _resources.Source = new Uri("/Monitor;component/resources.xaml", UriKind.Relative);
            
            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: has monitor feature in license file");
            // The registry is consulted only when no valid port came from the command line. If the
            // key is missing, port stays -1. If the key exists but the ServicePort value is
            // missing, Convert.ToInt32(null) gives 0.
            if (port == -1)
            {
                string registrySubkey = @"SOFTWARE\Prilaria\novaPDF " + MajorVersion;
                RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(registrySubkey);
                if (RegKey != null)
                {
                    port = Convert.ToInt32(RegKey.GetValue("ServicePort"));
                }
            }
            mainWindow = new MainWindow(OEMID, port);
            // The path ends with a backslash, so file names are appended to it directly.
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + MajorVersion + @"\" + OEMID + @"\";
            // When another instance already holds the single-client lock, control goes to the else
            // branch, which brings that instance forward and exits.
            if (!mainWindow.singleClient.existingClient)
            {
                mainWindow.Init();
                // The trial flag is true only when KTR is exactly "1".
                IsTrial = UtilOps.GetKey(OEMID, "KTR") == "1";
                string openReactivationKey = UtilOps.GetKey(OEMID, "KOV");
                // Only editions that are not OEM, SDK or freeware go through activation. The other
                // editions are checked only against the KPV version key.
                if (!mainWindow.isOEMEdition && !mainWindow.isSDKEdition && !mainWindow.isFreewareEdition)
                {
                    // Activation is checked only when a service client exists and KOV is empty,
                    // "1", or the install is a trial.
                    if (mainWindow.client != null && (string.IsNullOrEmpty(openReactivationKey) || openReactivationKey == "1" || IsTrial))
                    {
                        // If the activation ini file is present, autoactivation is launched.
                        // Otherwise the silent-reactivation path below may apply.
                        if (File.Exists(programData + ActivationCodes.INI_FILE_NAME))
                        {
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: Check is autoactivation is needed)");
                            UtilOps.StartApplication(OEMID, "ActivationClient", -1, " /autoact /source=MonitorAutoactivation", true, true);
                        }
                        else
                        {
                            string value = UtilOps.GetKey(OEMID, "KRC");
                            if (value == string.Empty || value == "1")
                            {
                                // Silent reactivation starts only when an earlier activation left
                                // a .act file or registry info, KRC allows it, and
                                // DidCheckToday("Activation") reports no check yet today.
                                if (File.Exists(programData + OEMID + ".act") ||
                                    UtilOps.HasRegistrationInfoInRegistry())
                                {
                                    if (!UtilOps.DidCheckToday("Activation"))
                                    {
                                        UtilOps.StartApplication(OEMID, "ActivationClient", -1, " /silent /forceReactivation /source=MonitorCheckSilentReactivation /showError", true,
                                            true);
                                    }
                                }
                            }
                        }
                        // This runs after either sub-branch and is the only place that can set
                        // licenseFailed.
                        CheckActivationState(mainWindow.client);
                    }
                }
                else
                {
                    // KPV must equal MajorVersion. For example, an entry assembly of version 11
                    // with KPV "10" shows InvalidOEMID and exits.
                    if (UtilOps.GetKey(OEMID, "KPV") != MajorVersion)
                    {
                        new MessageBoxWindow()
                        {
                            MessageCaption = string.Format(_resources["MainWindowTitle"].ToString(), Monitor.MainWindow.ProductName, MajorVersion),
                            MessageText = _resources["InvalidOEMID"].ToString(),
                            Icon = mainWindow.Icon,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        }.ShowDialog();
                        mainWindow.singleClient.releaseMutex();
                        mainWindow.Close();
                        Environment.Exit(0);
                    }
                }

                // Editions that skip activation never set licenseFailed, so they always reach the
                // key checks below.
                if (!licenseFailed)
                {
                    // The KMI key must equal the OEMID given on the command line, or the app
                    // refuses to start.
                    if (UtilOps.GetKey(OEMID, "KMI") != OEMID)
                    {
                        new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok)
                        {
                            MessageCaption = string.Format(_resources["MainWindowTitle"].ToString(), Monitor.MainWindow.ProductName, MajorVersion),
                            MessageText = _resources["InvalidOEMID"].ToString(),
                            Icon = mainWindow.Icon,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        }.ShowDialog();
                        mainWindow.singleClient.releaseMutex();
                        mainWindow.Close();
                        Environment.Exit(0);
                    }
                    // The window is allowed to open only when the pdfMonitor key is "1".
                    if (UtilOps.GetKey(OEMID, "pdfMonitor") == "1")
                    {
                        if (mainWindow.ToBeShown)
                        {
                            Monitor.MainWindow.isAppLoading = false;
                            // Loading is marked finished and controls management is created before
                            // any window opens, so the password window below can also get its
                            // event handlers.
                            Monitor.MainWindow.controlsManagement = new ControlsManagement(mainWindow, UtilOps.GetKey(OEMID, "KST") == "1", true);
                            Monitor.MainWindow.controlsManagement.AddWindowEventHandlers(mainWindow, true);

                            // A stored hash that differs from the SHA1 hash of an empty string
                            // means an admin password is set, so it must be entered before the
                            // main window appears.
                            if (mainWindow.client.GetAdminPassword(OEMID) != Cryptography.SHA1Hash(string.Empty))
                            {
                                PasswordWindow passwordWindow = new PasswordWindow(mainWindow.client);
                                passwordWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                passwordWindow.Icon = mainWindow.Icon;
                                Monitor.MainWindow.controlsManagement.AddWindowEventHandlers(passwordWindow, false);
                                // A dialog result of false or null (closed or cancelled) both end
                                // the process.
                                if (passwordWindow.ShowDialog() != true)
                                {
                                    mainWindow.singleClient.releaseMutex();
                                    mainWindow.Close();
                                    Environment.Exit(0);
                                }
                                // The password window's state is saved only after the password is
                                // confirmed.
                                Monitor.MainWindow.controlsManagement.SaveHandler.Save(passwordWindow);
                            }

                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: show main window");
                            mainWindow.Show();

                            try
                            {
                                // Any exception from setting the taskbar application id is
                                // ignored, so the main window stays shown.
                                TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new WindowInteropHelper(mainWindow).Handle, OEMID);
                            }
                            catch { }

                            // The tab number is one-based, so /tab=3 selects index 2. A value of 0
                            // or -1 keeps the default tab.
                            if (startTab > 0)
                            {
                                mainWindow.MainTabControl.SelectedIndex = startTab - 1;
                            }
                        }
                        else
                        {
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: do not show main window");
                            mainWindow.singleClient.releaseMutex();
                            mainWindow.Close();
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "WARNING", "Application_Startup: Monitor is not allowed for this license key");
                        new MessageBoxWindow()
                        {
                            MessageCaption = string.Format(_resources["MainWindowTitle"].ToString(), "", ""),
                            MessageText = _resources["NoMonitorFeature"].ToString()
                        }.ShowDialog();
                        mainWindow.singleClient.releaseMutex();
                        mainWindow.Close();
                        Environment.Exit(0);
                    }
                }
                else //error license - app will be closed
                {
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "WARNING", "Application_Startup: error license - do not start tool");
                    mainWindow.singleClient.releaseMutex();
                    mainWindow.Close();
                    Environment.Exit(0);
                }
            }
            else
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OnStartup: Bringing to front the already existing instance of this application");
                // Processes named "Monitor" are listed, leaving out the current process by id.
                Process[] procs = Array.FindAll(Process.GetProcessesByName("Monitor"), p => p.Id != Process.GetCurrentProcess().Id);
                if (procs.Length > 0)
                {
                    // FindWindow is given only a title, taken from the first other process named
                    // "Monitor"; it returns a zero handle if no window matches.
                    IntPtr hUniqueWnd = FindWindow(null, procs[0].MainWindowTitle);
                    // The message carries startTab as its first parameter, which is -1 when no
                    // /tab was given.
                    MessageHelper.SendNotifyMessage(0xFFFFu, WM_CHANGE_TAB, startTab, 0);
                    // The found window is raised to the top, restored if minimized and made the
                    // foreground window.
                    MessageHelper.SetWindowPos(hUniqueWnd, MessageHelper.HWND_TOP, 0, 0, 0, 0, 67u);
                    MessageHelper.ShowWindow(hUniqueWnd, MessageHelper.ShowWindowCommands.Restore);
                    MessageHelper.SetForegroundWindow(hUniqueWnd);
                }
                // A second instance always exits here, whether or not another process was found.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Runs the activation library's window silently to read the licence state. It shows that
        /// window as a dialog only when the state is not one of the accepted ones, and sets
        /// licenseFailed when the dialog does not reach an accepted state.
        /// </summary>
        private void CheckActivationState(ServiceClient.WAFService.WAFServiceContract client)
        {
            // This local variable is named mainWindow and hides the App field of the same name.
            // Below, this.mainWindow refers to the Monitor window.
            ActivationClientLibrary.MainWindow mainWindow = new ActivationClientLibrary.MainWindow("MonitorCheckActivationState");
            if (mainWindow.SingleInstance)
            {
                ActivationClientLibrary.ActivationViewModel viewModel = mainWindow.DataContext as ActivationClientLibrary.ActivationViewModel;
                viewModel.LoadCTMData(OEMID);
                viewModel.Oem = OEMID;
                // These settings are applied before CheckState, which fills viewModel.State.
                mainWindow.StartGUI = false;
                mainWindow.CalledBySetup = false;
                mainWindow.Client = client;
                mainWindow.ShowError = true;
                ActivationClientLibrary.MainWindow.SilentRun = true;
                mainWindow.CheckState(false);

                // The help file path is set before the dialog below can be shown.
                ActivationClientLibrary.MainWindow.HelpFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + MajorVersion + @"\" + viewModel.Oem + @"\" + viewModel.Oem + ".chm";
                if (viewModel.State != ActivationClientLibrary.States.ActiveLicense &&
                    viewModel.State != ActivationClientLibrary.States.ValidLicense &&
                    viewModel.State != ActivationClientLibrary.States.ActiveLicenseMagazine &&
                    viewModel.State != ActivationClientLibrary.States.ActiveTrial &&
                    viewModel.State != ActivationClientLibrary.States.MagazineWithOtherActiveTrial &&
                    viewModel.State != ActivationClientLibrary.States.GracePeriodLicense)
                {
                    licenseFailed = true;
                    // Controls are refreshed before the dialog opens, and the state is checked
                    // again after the dialog closes.
                    mainWindow.UpdateControls();
                    mainWindow.ShowDialog();

                    mainWindow.CheckState(false);
                    // Failing states are all but those of a licence or trial in force, listed
                    // here and above; only such a state clears licenseFailed. If the dialog leaves
                    // a failing state, licenseFailed stays true and Application_Startup exits.
                    if (viewModel.State == ActivationClientLibrary.States.ActiveLicense ||
                        viewModel.State == ActivationClientLibrary.States.ValidLicense ||
                        viewModel.State == ActivationClientLibrary.States.ActiveLicenseMagazine ||
                        viewModel.State == ActivationClientLibrary.States.ActiveTrial ||
                        viewModel.State == ActivationClientLibrary.States.MagazineWithOtherActiveTrial ||
                        viewModel.State == ActivationClientLibrary.States.GracePeriodLicense)
                    {
                        licenseFailed = false;
                        return;
                    }
                }
                else
                {
                    // For an accepted state, the activation window's mutex is released, the window
                    // is closed and licenseFailed is left unchanged.
                    mainWindow.singleClient.releaseMutex();
                    mainWindow.Close();
                    return;
                }
            }
            else
            {
                // The activation window is closed because SingleInstance was false. Monitor still
                // continues unless the OEMID's .lic file is missing, in which case Monitor's own
                // mutex is released and the process exits.
                mainWindow.Close();
                if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + MajorVersion + @"\" + OEMID + @"\" + OEMID + ".lic"))
                {
                    this.mainWindow.singleClient.releaseMutex();
                    this.mainWindow.Close();
                    Environment.Exit(0);
                }
            }
        }
    }
}
