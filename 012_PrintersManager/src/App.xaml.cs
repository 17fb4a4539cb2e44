/*
 * Starts the printer management tool. OnStartup parses the slash-separated command line into
 * instance fields and registers a tab-change window message, then calls base.OnStartup.
 * Application_Startup then connects to the local SOAP service, reads edition flags from the
 * encrypted .ctm file through LoadCTMData, and runs the activation check in CheckActivationState,
 * which sets the static licenseFailed flag that decides whether the tool goes on. With /silent,
 * one add, set or remove printer operation runs and the process exits; otherwise the main window
 * is shown, behind an admin password prompt when one is stored, or an already running instance is
 * brought to the front. Early stops end in Environment.Exit(0), mostly after releasing the main
 * window's mutex and closing it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using ActivationClientLibrary;
using CustomControls;
using Ops;
using ServiceClient.WAFService;
using Microsoft.Win32;
using NovaPDFUtils.NovaUtil;
using System.IO;
using ServiceClient;
using ServiceClient.LogService;
using System.Diagnostics;
using Telemetry;
using System.Text;
using PrintersManager;

namespace PrintersManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The default is built from the entry assembly's major version, and /oem=value replaces
        /// it; the value is used in data folder paths, UtilOps.GetKey lookups, the window message
        /// name and service calls.
        /// </summary>
        private string OEMID = "nPdf" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "_Prilaria";
        /// <summary>
        /// These hold the raw /port text, the /printer name and the /printerport port name, and
        /// stay null when the switch is absent.
        /// </summary>
        private string portString, printerName, printerPort;
        /// <summary>
        /// -1 means no usable /port value, so Application_Startup falls back to the ServicePort
        /// registry value; any value above -1 selects an explicit localhost endpoint.
        /// </summary>
        private int port = -1;
        /// <summary>
        /// Holds the raw arguments joined with single spaces. OnStartup appends to it, so it must
        /// start empty.
        /// </summary>
        public static string commandLine = string.Empty;
        /// <summary>
        /// The /tab value is 1-based: /tab=2 selects tab index 1, while -1 or 0 leaves the default
        /// tab. The same value is also sent to an already running instance.
        /// </summary>
        private int startTab = -1;
        /// <summary>
        /// The /profile value becomes the active profile for the printer in silent set and add
        /// operations.
        /// </summary>
        string profileGUID;
        bool isSilent;

        /// <summary>
        /// Each of these is null when its switch is absent or its value isn't a boolean. The
        /// nullable values go unchanged into PrinterProfilesData, and allowPrivates adds /ap to the
        /// add command only when it has a value.
        /// </summary>
        bool? allowPrivates;
        bool? showSelectProfile;
        bool? allowHideDialog;
        /// <summary>
        /// The last of /add, /set or /remove on the command line wins, and the value is read only
        /// in silent mode.
        /// </summary>
        OperationType operation;

        private MainWindow mainWindow;

        public static UserPreferences UserPrefs;

        /// <summary>
        /// RegisterWindowMessage returns the same id in every process for the same name, so
        /// instances with the same OEMID agree on this message.
        /// </summary>
        public static uint WM_CHANGE_TAB;

        #region DLL Import
        /// <summary>
        /// With lpClassName null, any top-level window whose title matches is found; this is used
        /// to locate the running instance's window.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(
                string lpClassName, // class name   
                string lpWindowName // window name
                );
        #endregion

        /// <summary>
        /// These edition flags are set from the .ctm file by LoadCTMData. If that file can't be
        /// read, they stay false and the activation path runs.
        /// </summary>
        public static bool IsSDKVersion;
        public static bool IsOEMVersion;
        public static bool IsFreewareVersion;
        /// <summary>
        /// Set only when a port is known; it stays null when the default endpoint configuration is
        /// used.
        /// </summary>
        public static string RemoteAddress;
        /// <summary>
        /// Filled by CheckActivationState and passed to mainWindow.Init; it stays null when that
        /// check is skipped.
        /// </summary>
        private string licensingInfo;
        /// <summary>
        /// Comes from the CPN entry of the .ctm file and is used for the trial call and a message
        /// caption.
        /// </summary>
        private string productName;
        /// <summary>
        /// The entry assembly's major version as text, set in OnStartup and used in folder paths
        /// and captions.
        /// </summary>
        public static string MajorVersion;

        /// <summary>
        /// Created first in OnStartup, because each log call in this file reads its modules, module
        /// id and enabled setting.
        /// </summary>
        public static LogRegistryMonitor LogMonitor;

        /// <summary>
        /// Sets up preferences and logging, parses the arguments and loads the language, and only
        /// then calls base.OnStartup. That call raises the Startup event, so Startup handlers see
        /// every parsed field.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            UserPrefs = new UserPreferences();
            LogMonitor = new LogRegistryMonitor();
            // StackFrame(true) supplies the source file name and line for the log entry; without
            // debug symbols these come back null and 0.
            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: After TryInitializeLogging");

            MajorVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
            operation = OperationType.None;

            // Arguments split by the shell are rejoined here, so values may contain spaces:
            // ["/printer=My", "PDF", "/silent"] becomes "/printer=My PDF /silent".
            foreach (string s in e.Args)
            {
                commandLine += s + " ";
            }

            // Removes the space added after the last argument.
            commandLine = commandLine.TrimEnd();

            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: Before reading command line parameters");

            // Splitting on '/' yields an empty first segment, which matches no case. Each segment
            // is trimmed and split on '='; the key is lowercased and the value keeps its case, so
            // "printer=My PDF " gives "printer" and "My PDF". A value containing '/' is cut at
            // that character, and unknown switches are ignored.
            foreach (string arg in commandLine.Split(new char[] { '/' }))
            {
                string[] args = arg.Trim().Split(new char[] { '=' });
                switch (args[0].ToLower())
                {
                    case "oem":
                        OEMID = args[1];
                        break;
                    case "port":
                        portString = args[1];
                        try
                        {
                            // An unparsable value throws, the catch ignores it, and port stays -1
                            // so the registry fallback applies.
                            port = Convert.ToInt32(portString);
                        }
                        catch
                        {
                        }
                        break;
                    case "silent":
                        isSilent = true;
                        break;
                    case "printer":
                        printerName = args[1];
                        break;
                    case "profile":
                        profileGUID = args[1];
                        break;
                    case "add":
                        operation = OperationType.Add;
                        break;
                    case "set":
                        operation = OperationType.Set;
                        break;
                    case "remove":
                        operation = OperationType.Remove;
                        break;
                    case "printerport":
                        printerPort = args[1];
                        break;
                    case "tab":
                        try
                        {
                            // A bad value leaves startTab at -1.
                            startTab = Convert.ToInt32(args[1]);
                        }
                        catch
                        {
                        }
                        break;
                    case "allowprivates":
                        try
                        {
                            // Convert.ToBoolean accepts "true" or "false" in any letter case;
                            // anything else throws and leaves the field null.
                            allowPrivates = Convert.ToBoolean(args[1]);
                        }
                        catch
                        { }
                        break;
                    case "showselect":
                        try
                        {
                            showSelectProfile = Convert.ToBoolean(args[1]);
                        }
                        catch
                        { }
                        break;
                    case "allowhide":
                        try
                        {
                            allowHideDialog = Convert.ToBoolean(args[1]);
                        }
                        catch
                        { }
                        break;
                }
            }

            // This must follow the argument loop so the message name uses the final OEMID.
            WM_CHANGE_TAB = MessageHelper.RegisterWindowMessage(OEMID + "PrintersManagerChangeTab");

            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: after reading command line parameters");
            // Loads localized strings from resources.xaml, using the value UtilOps.GetKey returns
            // for this OEMID under KLG.
            UtilOps.SetLanguage(OEMID, "resources.xaml", UtilOps.GetKey(OEMID, "KLG"));

            base.OnStartup(e);
        }

        /// <summary>
        /// Handles the Startup event, and the order of its steps matters. The service client and
        /// FilesPath must exist before the main window and the trial check. LoadCTMData must set
        /// the edition flags before the activation branch, and CheckActivationState must set
        /// licenseFailed before the final branch. That branch chooses between silent operations,
        /// showing the window, raising another instance or exiting.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: has printer management flag in license file");

            // With no /port switch, ServicePort is read from the versioned registry key. If the
            // key is missing, port stays -1; if only the value is missing, Convert.ToInt32(null)
            // gives 0.
            if (port == -1)
            {
                RegistryKey rkApp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString());
                if (rkApp != null)
                {
                    port = Convert.ToInt32(rkApp.GetValue("ServicePort"));
                }
            }

            WAFServiceContract client = null;
            try
            {
                if (OEMID != null && port > -1)
                {
                    RemoteAddress = "http://localhost:" + port.ToString() + "/novaPDF" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "Service/Soap";
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "Application_Startup:   error creating wafservice connection " + ex.Message);
            }

            // Points to the common application data folder for this version and OEMID, with a
            // trailing backslash so file names can be appended directly.
            PrintersManager.MainWindow.FilesPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + MajorVersion + @"\" + OEMID + @"\";

            // Created before any check because the exit paths below use its singleClient mutex and
            // Close.
            mainWindow = new MainWindow(OEMID, isSilent);

            // Sets the edition flags and productName that the checks below read.
            LoadCTMData();

            try
            {
                // A result of -1 is treated as an invalid .ctm file: the message is shown and the
                // tool exits.
                if (client.TryAddTrialData(OEMID, productName) == -1)
                {
                    new MessageBoxWindow((MessageBoxWindow.MessageType)0, (MessageBoxWindow.BoxType)0)
                    {
                        MessageCaption = string.Format(PrintersManager.MainWindow._resources["MainWindowTitle"].ToString(), productName, MajorVersion),
                        MessageText = PrintersManager.MainWindow._resources["InvalidCTMFile"].ToString(),
                        Icon = this.MainWindow.Icon,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    }.ShowDialog();

                    mainWindow.singleClient.releaseMutex();
                    mainWindow.Close();
                    Environment.Exit(0);
                }
            }
            catch (System.ServiceModel.EndpointNotFoundException endptNotFoundEx)
            {
                // The service endpoint could not be reached, so the user is asked whether to
                // restart the service.
                ServiceRestartWindow serviceRestart = new ServiceRestartWindow("novaPDF {0} Server ");
                bool? res = serviceRestart.ShowDialog();

                if (res != null && res.Value == true)
                {
                    string servicelocation = @"SOFTWARE\Prilaria\novaPDF " + MajorVersion;
                    RegistryKey reg = Registry.LocalMachine.OpenSubKey(servicelocation);

                    if (reg != null)
                    {
                        // DriverPath from the versioned registry key gives the folder that holds
                        // ServerRestart.exe.
                        string inimgrLocation = reg.GetValue("DriverPath").ToString();
                        if (!string.IsNullOrEmpty(inimgrLocation))
                        {
                            string serverRestart = inimgrLocation + "\\ServerRestart.exe";

                            ProcessStartInfo info = new ProcessStartInfo();
                            info.FileName = serverRestart;
                            info.UseShellExecute = true;
                            // The runas verb with UseShellExecute asks for elevation; declining
                            // the prompt throws Win32Exception, which is handled as an exit below.
                            info.Verb = "runas";
                            info.WindowStyle = ProcessWindowStyle.Hidden;

                            Process wExProc;
                            try
                            {
                                wExProc = Process.Start(info);
                            }
                            catch (System.ComponentModel.Win32Exception)
                            {
                                mainWindow.singleClient.releaseMutex();
                                mainWindow.Close();
                                Environment.Exit(0);
                                return;
                            }

                            // Blocks until the restart tool ends. Exit code 1 stops the tool,
                            // while any other code lets startup continue without repeating the
                            // trial call.
                            wExProc.WaitForExit();

                            if (wExProc.ExitCode == 1)
                            {
                                mainWindow.singleClient.releaseMutex();
                                mainWindow.Close();
                                Environment.Exit(0);
                            }
                        }
                    }
                }
                else
                {
                    // The restart was declined, so the tool exits.
                    mainWindow.singleClient.releaseMutex();
                    mainWindow.Close();
                    Environment.Exit(0);
                }
            }

            // A KOV value that is empty or "1", or a KTR value of "1", sends a regular edition
            // through the activation steps below.
            string key = UtilOps.GetKey(OEMID, "KOV");

            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: after reading version");

            bool autoactivationAllowed = UtilOps.GetKey(OEMID, "KTR") == "1";

            // Only editions with none of the SDK, OEM or freeware flags run activation. The others
            // must instead have a KPV value equal to the running major version, or they exit with
            // the invalid OEMID message.
            if (!(IsOEMVersion || IsSDKVersion || IsFreewareVersion))
            {
                if ((String.IsNullOrEmpty(key) || key == "1" || autoactivationAllowed == true))
                {
                    // An activation INI file in FilesPath starts auto-activation through the
                    // ActivationClient application. Otherwise a silent reactivation starts only
                    // when three conditions hold: KRC is empty or "1", registration data exists as
                    // an .act file or in the registry, and UtilOps.DidCheckToday("Activation")
                    // returns false.
                    if (System.IO.File.Exists(PrintersManager.MainWindow.FilesPath + ActivationCodes.INI_FILE_NAME))
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: Check is autoactivation is needed)");
                        UtilOps.StartApplication(OEMID, "ActivationClient", -1, " /autoact /source=PrinterManagerAutoactivation", true, true);
                    }
                    else
                    {
                        string checksOnApp = UtilOps.GetKey(OEMID, "KRC");

                        if (checksOnApp == string.Empty || checksOnApp == "1")
                        {
                            if (File.Exists(PrintersManager.MainWindow.FilesPath + OEMID + ".act") || UtilOps.HasRegistrationInfoInRegistry())
                            {
                                if (!UtilOps.DidCheckToday("Activation"))
                                {
                                    UtilOps.StartApplication(OEMID, "ActivationClient", -1, " /silent /forceReactivation /source=PrinterManagerCheckSilentReactivation /showError", true, true);
                                }
                            }
                        }
                    }

                    // Sets licenseFailed and licensingInfo, and runs after any activation client
                    // start above.
                    this.CheckActivationState(client);
                }
            }
            else if (UtilOps.GetKey(OEMID, "KPV") != System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString())
            {
                new MessageBoxWindow((MessageBoxWindow.MessageType)0, (MessageBoxWindow.BoxType)0)
                {
                    MessageCaption = string.Format(PrintersManager.MainWindow._resources["MainWindowTitle"].ToString(), PrintersManager.MainWindow.ProductName, MajorVersion),
                    MessageText = PrintersManager.MainWindow._resources["InvalidOEMID"].ToString(),
                    Icon = mainWindow.Icon,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
                mainWindow.singleClient.releaseMutex();
                mainWindow.Close();
                Environment.Exit(0);
            }

            // licenseFailed stays false when CheckActivationState was skipped, so those editions
            // go straight on.
            if (!licenseFailed)
            {
                // Any value other than "0" for pdfPrinterManager, including an empty one, enables
                // the tool.
                if (UtilOps.GetKey(OEMID, "pdfPrinterManager") != "0")
                {
                    // Init receives the port, silent flag, service client and licensing text
                    // before either branch below runs.
                    mainWindow.Init(port, isSilent, client, licensingInfo);

                    // When SingleInstance is false, the else branch raises an existing process
                    // instead of using this window.
                    if (mainWindow.SingleInstance)
                    {
                        // Silent mode runs at most one printer operation, chosen by operation, and
                        // then always exits, whether or not that operation's checks passed.
                        if (isSilent)
                        {
                            if (operation == OperationType.Set)
                            {
                                // Set needs a printer, a profile and an OEMID, and
                                // PrinterUtils.IsPrinterOemId must match the printer to this
                                // OEMID.
                                if (OEMID != null && printerName != null && profileGUID != null && PrinterUtils.IsPrinterOemId(printerName, OEMID))
                                {
                                    string printerGUID = PrinterUtils.GetPrinterGUID(printerName);
                                    // Drops the first and last characters of the GUID string, so a
                                    // 38-character value becomes the 36 characters between them.
                                    printerGUID = printerGUID.Substring(1, printerGUID.Length - 2);

                                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: Silently setting " + profileGUID + " as active profile for printer " + printerGUID);

                                    PrintersManager.MainWindow.client.UpdatePrinterData(new PrinterProfilesData
                                    {

                                        PrinterGuid = printerGUID,
                                        ActiveProfile = profileGUID,
                                        AllowPrivateProfiles = allowPrivates,
                                        ShowSelectProfile = showSelectProfile,
                                        AllowHideDialog = allowHideDialog
                                    }, OEMID);
                                }
                            }

                            if (operation == OperationType.Remove)
                            {
                                // Only printers that PrinterUtils.IsPrinterOemId matches to this
                                // OEMID are deleted.
                                if (OEMID != null && printerName != null && PrinterUtils.IsPrinterOemId(printerName, OEMID))
                                {
                                    PrinterAction.DeletePrinter(printerName);
                                }
                            }

                            if (operation == OperationType.Add)
                            {
                                // The name must not be blank, must contain no backslash, '=' or
                                // comma, and must be at most 245 characters. The port must not be
                                // blank and must be at most 245 characters. Input failing any
                                // check is skipped without a log entry before the exit.
                                if (OEMID != null && printerName != null && printerName.Trim() != String.Empty && !printerName.Contains(@"\") && !printerName.Contains(@"=") && !printerName.Contains(@",") && printerName.Length <= 245 && printerPort != null && printerPort.Trim() != String.Empty && printerPort.Length <= 245)
                                {
                                    PrinterAction printerAction = new PrinterAction();

                                    bool portExists = false; ;
                                    // GetPortByName returns null when no port has that name, and
                                    // such a port is accepted. An existing port is accepted only
                                    // if its monitor name, lowercased, equals the product monitor
                                    // name with the major version appended.
                                    object pi = printerAction.GetPortByName(printerPort);
                                    if (pi != null)
                                    {
                                        if (((PrinterAction.PORT_INFO_2)pi).pMonitorName.ToLower() == "novapdf" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString())
                                        {
                                            portExists = true;
                                        }
                                        else
                                        {
                                            portExists = false;
                                        }
                                    }
                                    else
                                    {
                                        portExists = true;
                                    }

                                    if (portExists)
                                    {
                                        // printerutils.exe is expected beside the executing
                                        // assembly. CodeBase is a URI, so its path is unescaped
                                        // before the directory is taken.
                                        UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                                        string printerUtilsPath = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)) + "\\printerutils.exe";

                                        ProcessStartInfo startInfo = new ProcessStartInfo();
                                        startInfo.FileName = printerUtilsPath; // Command to run
                                        // The switches are /op=2, the port, the driver name with
                                        // the major version, the trimmed printer name, the OEMID
                                        // and the service port. /ap is added only when
                                        // /allowprivates was parsed.
                                        startInfo.Arguments = "/op=2 /po=" + printerPort + " /dn=novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "  /pn=" + printerName.Trim() + " /oem=" + OEMID + " /sp=" + port.ToString() + (allowPrivates == null ? "" : " /ap=" + allowPrivates.ToString());
                                        startInfo.UseShellExecute = true;

                                        // Waits at most 10 seconds (10000 ms); the printer GUID is
                                        // read afterwards whether or not the tool has finished.
                                        Process.Start(startInfo).WaitForExit(10000);
                                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: Silently adding " + printerName + " on port " + printerPort);
                                        string printerGUID = PrinterUtils.GetPrinterGUID(printerName);
                                        printerGUID = printerGUID.Substring(1, printerGUID.Length - 2);
                                        // The new printer gets the profile and the nullable
                                        // options; profileGUID is null when /profile was omitted.
                                        PrintersManager.MainWindow.client.UpdatePrinterData(new PrinterProfilesData
                                        {
                                            PrinterGuid = printerGUID,
                                            ActiveProfile = profileGUID,
                                            AllowPrivateProfiles = allowPrivates,
                                            ShowSelectProfile = showSelectProfile,
                                            AllowHideDialog = allowHideDialog
                                        }, OEMID);
                                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: Silently setting " + profileGUID + " as active profile for printer " + printerGUID);
                                    }
                                    else
                                    {
                                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "Application_Startup: This operation is not allowed, the given port does not have a novapdf" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + " monitor");
                                    }

                                    // Closes the PrinterAction used for the port lookup, whether
                                    // or not the printer was added.
                                    printerAction.Close();
                                }
                            }

                            mainWindow.singleClient.releaseMutex();
                            mainWindow.Close();

                            Environment.Exit(0);
                        }
                        else
                        {
                            string companyLocation = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() +
                               @"\" + OEMID + @"\" + OEMID + @".lic";

                            if (mainWindow.ToBeShown)
                            {
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: show main window");

                                PrintersManager.MainWindow.IsAppLoading = false;

                                // ControlsManagement receives true when the KST value is "1", and
                                // its handlers are attached to the main window before the window
                                // is shown.
                                mainWindow.controlsManagement = new ControlsManagement(mainWindow, UtilOps.GetKey(OEMID, "KST") == "1");

                                mainWindow.controlsManagement.AddWindowEventHandlers(mainWindow);

                                try
                                {
                                    mainWindow.Show();

                                    try
                                    {
                                        // Groups the window on the taskbar under an application id
                                        // equal to OEMID. Failures here and in Show are ignored so
                                        // startup continues.
                                        Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle, OEMID);
                                    }
                                    catch
                                    {
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string m = ex.Message;
                                }

                                // Converts the 1-based /tab value: /tab=3 selects index 2, and a
                                // startTab of 0 or -1 leaves the selection as it is.
                                if (startTab > 0)
                                {
                                    mainWindow.MainTabControl.SelectedIndex = startTab - 1;
                                }

                                // The stored admin password is compared with the SHA1 hash of an
                                // empty string, and any other value means a password must be
                                // entered.
                                string pwd = PrintersManager.MainWindow.client.GetAdminPassword(OEMID);
                                string empty = Cryptography.SHA1Hash(String.Empty);

                                if (pwd != empty)
                                {
                                    PasswordWindow wndPassword = new PasswordWindow(PrintersManager.MainWindow.client);
                                    wndPassword.Owner = mainWindow;
                                    wndPassword.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    wndPassword.Icon = mainWindow.Icon;

                                    mainWindow.controlsManagement.AddWindowEventHandlers(wndPassword, false);

                                    // A result of false or null (cancelled or closed) stops the
                                    // tool. In both outcomes the password window is first passed
                                    // to SaveHandler.Save.
                                    if (wndPassword.ShowDialog() != true)
                                    {
                                        mainWindow.controlsManagement.SaveHandler.Save(wndPassword);

                                        mainWindow.singleClient.releaseMutex();
                                        mainWindow.Close();

                                        Environment.Exit(0);
                                    }
                                    else
                                    {
                                        mainWindow.controlsManagement.SaveHandler.Save(wndPassword);
                                    }
                                }
                            }
                            else
                            {
                                // ToBeShown is false, so the window is closed without an explicit
                                // exit call.
                                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: do not show main window");
                                mainWindow.Close();
                            }
                        }
                    }
                    else
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: Bringing to front the already existing instance of this application");

                        // Only the first other process with this name is used, and its window is found
                        // by its main window title.
                        Process[] processes = Array.FindAll(Process.GetProcessesByName("PrintersManager"), p => p.Id != Process.GetCurrentProcess().Id);

                        if (processes.Length > 0)
                        {
                            IntPtr WindowToFind = FindWindow(null, processes[0].MainWindowTitle);

                            // The tab request is broadcast to all top-level windows with startTab
                            // as wParam, -1 when /tab was not given, before the found window is
                            // raised, restored and focused.
                            MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_CHANGE_TAB, startTab, 0);

                            MessageHelper.SetWindowPos(WindowToFind, MessageHelper.HWND_TOP, 0, 0, 0, 0, 67u);

                            MessageHelper.ShowWindow(WindowToFind, MessageHelper.ShowWindowCommands.Restore);
                            MessageHelper.SetForegroundWindow(WindowToFind);
                        }

                        // This instance then closes and exits without showing its own window.
                        mainWindow.Close();
                        Environment.Exit(0);
                    }
                }
                else
                {
                    // pdfPrinterManager is "0", so a message is shown and the tool exits.
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "Application_Startup: Printers Management is not allowed for this license key");

                    new MessageBoxWindow((MessageBoxWindow.MessageType)0, (MessageBoxWindow.BoxType)0)
                    {
                        MessageCaption = string.Format(PrintersManager.MainWindow._resources["MainWindowTitle"].ToString(), PrintersManager.MainWindow.ProductName, MajorVersion),
                        MessageText = PrintersManager.MainWindow._resources["NoPrinterManagerFeature"].ToString(),
                        Icon = mainWindow.Icon,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    }.ShowDialog();

                    mainWindow.singleClient.releaseMutex();
                    mainWindow.Close();
                    Environment.Exit(0);
                }
            }
            else
            {
                // Activation left a failing state, so the tool exits.
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "Application_Startup: error license - do not start tool");
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Set true by CheckActivationState when the license state is in its failing list, and
        /// cleared if the activation dialog resolves it; false by default.
        /// </summary>
        public static bool licenseFailed = false;

        /// <summary>
        /// Reads OEMID.ctm from the versioned data folder as UTF-16, checks its header, and
        /// decrypts the rest into key=value lines. Those lines set the static edition flags and
        /// productName. Any read or decrypt error is logged and leaves the earlier values
        /// unchanged, so on first use the flags stay false.
        /// </summary>
        private void LoadCTMData()
        {
            // must do this because the ctm file is in Unicode format
            try
            {
                string ctmContent = System.IO.File.ReadAllText(
                Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() +
                            @"\" + OEMID + @"\" + OEMID + @".ctm", System.Text.Encoding.Unicode);

                if (ctmContent.StartsWith("NCTM#"))
                {
                    // "NCTM#01" is 7 characters, so Substring(7) passes exactly the text after the
                    // header to DecryptString; other versions are logged and ignored.
                    if (ctmContent.StartsWith("NCTM#01"))
                    {
                        ctmContent = CryptUtil.NovaCryptUtil.DecryptString(ctmContent.Substring(7), CryptUtil.NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);

                        string[] lines = ctmContent.Split(new char[] { '\n' });
                        foreach (string line in lines)
                        {
                            // Each line is split at its first '=', and the key and value are
                            // trimmed and stripped of '\r' and '\n'. For example, "CPN = Sample
                            // Name\r" gives key "CPN" and value "Sample Name". Lines without '='
                            // and unknown keys are ignored, and a repeated key keeps its last
                            // value.
                            if (line.Contains('='))
                            {
                                int pos = line.IndexOf("=");

                                string key = line.Substring(0, pos).Trim().Replace("\r", "").Replace("\n", "");
                                string value = line.Substring(pos + 1, line.Length - pos - 1).Trim().Replace("\r", "").Replace("\n", "");

                                switch (key)
                                {
                                    case "CEK":
                                        // Only the exact value "1" sets a flag; any other value
                                        // clears it.
                                        IsSDKVersion = value == "1" ? true : false;
                                        break;
                                    case "CEO":
                                        IsOEMVersion = value == "1" ? true : false;
                                        break;
                                    case "CFR":
                                        IsFreewareVersion = value == "1" ? true : false;
                                        break;
                                    case "CPN":
                                        productName = value;
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadCTMData: Invalid CTM file version (content does not starts with NCTM#01)");
                    }
                }
                else
                {
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadCTMData: Invalid CTM file version (content does not starts with NCTM#)");
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "LoadCTMData: error " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the activation library's window in silent mode to learn the license state, and
        /// stores the licensing description for mainWindow.Init. If another activation instance is
        /// running, it closes its own window and exits only when the OEMID.lic file is missing.
        /// </summary>
        private void CheckActivationState(ServiceClient.WAFService.WAFServiceContract client)
        {
            ActivationClientLibrary.MainWindow actWnd = new ActivationClientLibrary.MainWindow("PrintersManagerCheckActivationState");

            if (actWnd.SingleInstance)
            {
                ActivationViewModel av = actWnd.DataContext as ActivationViewModel;
                av.Oem = OEMID;
                // The view model needs the OEMID before LoadCTMData reads that OEMID's data.
                av.LoadCTMData(av.Oem);

                actWnd.StartGUI = false;
                actWnd.CalledBySetup = false;
                actWnd.Client = client;
                actWnd.ShowError = true;
                // SilentRun is static on the activation window class, so it stays set for any
                // later use of that class in this process.
                ActivationClientLibrary.MainWindow.SilentRun = true;
                actWnd.CheckState(false);
                // Read after CheckState so the description reflects the state just determined.
                licensingInfo = actWnd.GetLicensingInfoDescription();

                ActivationClientLibrary.MainWindow.HelpFile = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() +
                                                                   @"\" + av.Oem + @"\" + av.Oem + @".chm";

                // Fourteen states count as failing, ActiveTrial among them. For these the flag is
                // set and the activation dialog is shown so the user can act. After it closes, the
                // state is checked again, and the flag is cleared only if the new state is outside
                // the same list.
                if (av.State == States.ActiveTrial || av.State == States.LicenseIncomplete || av.State == States.MustReactivateLicense ||
                        av.State == States.ExpiredCurrentTrial || av.State == States.ExpiredOldTrial || av.State == States.ExpiredLicense || av.State == States.BlacklistedLicense || av.State == States.ErrorLicense ||
                        av.State == States.UnlicensedMagazine || av.State == States.MagazineWithOtherActiveTrial || av.State == States.BlockedKey || av.State == States.Unknown || av.State == States.BlockedHDWID || av.State == States.GraceExpiredLicenseIncomplete)
                {
                    licenseFailed = true;
                    actWnd.UpdateControls();
                    actWnd.ShowDialog();
                    actWnd.CheckState(false);

                    if (av.State != States.ActiveTrial && av.State != States.LicenseIncomplete && av.State != States.MustReactivateLicense &&
                        av.State != States.ExpiredCurrentTrial && av.State != States.ExpiredOldTrial && av.State != States.ExpiredLicense && av.State != States.BlacklistedLicense && av.State != States.ErrorLicense &&
                        av.State != States.UnlicensedMagazine && av.State != States.MagazineWithOtherActiveTrial && av.State != States.BlockedKey && av.State != States.Unknown && av.State != States.BlockedHDWID && av.State != States.GraceExpiredLicenseIncomplete)
                    {
                        licenseFailed = false;
                    }
                }
                else
                {
                    // The state is not failing, so the activation window's mutex is released and
                    // the window is closed without being shown.
                    actWnd.singleClient.releaseMutex();
                    actWnd.Close();
                }
            }
            else
            {
                // Another activation instance is running, so this one is closed, and the tool
                // continues only if an OEMID.lic license file exists.
                actWnd.Close();

                if (!File.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Prilaria\novaPDF " + MajorVersion +
                    @"\" + OEMID + @"\" + OEMID + @".lic"))
                {
                    mainWindow.singleClient.releaseMutex();
                    mainWindow.Close();
                    Environment.Exit(0);
                }
            }
        }
    }
}
