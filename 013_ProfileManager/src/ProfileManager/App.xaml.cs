/*
 * Runs start-up for a WPF tool that edits printer profiles, in two stages that share state through
 * static fields. OnStartup parses the command line and decides whether the printer is local or
 * given as a `\\host\printer` name. It then builds the SOAP service client, resolves the data
 * folder and reads the encrypted customization (CTM) file into statics such as ProductName, the
 * build flags and the delimiters. AppStartup reads those statics and checks the OEM ID and port,
 * the CTM header, activation and license keys. It then seeds default presets through the service
 * when none exist, wires every tab view, asks for the admin password when one is set and opens the
 * active profile. Most fatal checks show a message box and end the process with
 * Environment.Exit(0) instead of returning.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Reflection;
using System.Diagnostics;
using NovaPDFComponent;
using NovaPDFComponent.ActionComponentNamespace;
using NovaPDFComponent.AdvancedOptionsComponentNamespace;
using NovaPDFComponent.AfterSaveActionComponentNamespace;
using NovaPDFComponent.AfterSaveCopyComponentNamespace;
using NovaPDFComponent.AfterSaveDeleteComponentNamespace;
using NovaPDFComponent.BookmarksComponentNamespace;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.ContentCompressionComponentNamespace;
using NovaPDFComponent.ContentComponentNamespace;
using NovaPDFComponent.DocumentInfoComponentNamespace;
using NovaPDFComponent.DocumentRightsComponentNamespace;
using NovaPDFComponent.EmailMapiComponentNamespace;
using NovaPDFComponent.EmailOAuthComponentNamespace;
using NovaPDFComponent.EmailOutlookComponentNamespace;
using NovaPDFComponent.EmailSmtpComponentNamespace;
using NovaPDFComponent.FontsComponentNamespace;
using NovaPDFComponent.FTPComponentNamespace;
using NovaPDFComponent.GeneratePDFComponent;
using NovaPDFComponent.ImageConversionComponentNamespace;
using NovaPDFComponent.ImageDownsamplingComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.LinksComponentNamespace;
using NovaPDFComponent.MergeComponentNamespace;
using NovaPDFComponent.MetadataComponentNamespace;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFComponent.OpenViewerComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SaveOptionsComponentNamespace;
using NovaPDFComponent.SaveRulesComponentNamespace;
using NovaPDFComponent.SecurityComponentNamespace;
using NovaPDFComponent.SFTPComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFComponent.UserTagsComponentNamespace;
using NovaPDFComponent.ViewerOptionsComponentNamespace;
using WAFramework;
using FirstFloor.ModernUI.Presentation;
using System.Windows.Media;
using LayoutEditor;
using System.IO;
using System.Windows.Media.Imaging;
using Ops;
using Microsoft.WindowsAPICodePack.Taskbar;
using System.Windows.Interop;
using ServiceClient.WAFService;
using WAFService = ServiceClient.WAFService;
using Utils = ServiceClient.Utils;
using Preset = WAFramework.Preset;
using ServiceClient;
using CryptUtil;
using CustomControls;

namespace ProfileManager
{
    public partial class App : Application
    {
        /// <summary>
        /// Filled only by OnStartup, and only when arguments are present; AppStartup dereferences
        /// it at once, so AppStartup depends on OnStartup having run with arguments first.
        /// </summary>
        private CommandLineParameter parameters;

        /// <summary>
        /// Built in OnStartup from Host, Port and MajorVersion; clients use it only when Port is
        /// non-empty, otherwise they use the endpoint configured under the binding name alone.
        /// </summary>
        public static string RemoteAddress = null;
        /// <summary>
        /// OEM ID from the command line; it names the per-OEM folder, the .ctm, .lic and .act
        /// files, and is the first argument of most GetKey calls.
        /// </summary>
        public static string OEMID = null;
        public static string Port = null;
        /// <summary>
        /// For a `\\host\name` printer this ends up holding only the part after the host; for a
        /// local printer it keeps the full name.
        /// </summary>
        public static string PrinterName = String.Empty;
        /// <summary>
        /// Keeps the printer string exactly as passed, so the GUID lookup in OnStartup sees it
        /// before PrinterName is shortened.
        /// </summary>
        public static string RemotePrinterName = String.Empty;
        public static string ProductName;
        /// <summary>
        /// Two layouts depend on Remote. The local path ends with a backslash and callers append
        /// OEMID plus "\\" before file names. The remote path is already the per-host Config folder
        /// with no trailing backslash, so callers add "\\" first. Every path built from it branches
        /// on Remote for this reason.
        /// </summary>
        public static string FilesPath = String.Empty;
        /// <summary>
        /// Loaded from Resources.xaml after SetLanguage; every caption and message after that point
        /// in start-up is looked up here by key.
        /// </summary>
        public static ResourceDictionary _resources;
        public static string WindowHandle = String.Empty;
        /// <summary>
        /// True only when the printer name starts with a backslash; it switches file paths and
        /// GetKey's path argument to the server's Config folder and keeps local-only menu items
        /// hidden.
        /// </summary>
        public static bool Remote = false;
        public static bool VendorMode = false;
        public static string ActiveProfile = String.Empty;
        /// <summary>
        /// Read by AppStartup after the activation check; while it is true the license block is
        /// skipped and the process exits.
        /// </summary>
        public static bool licenseFailed = false;
        /// <summary>
        /// Set by a bare "layout" argument; together with mode=sdk it drives
        /// LayoutEditorControl.ShowSDKValues.
        /// </summary>
        private bool showLayoutValues = false;
        public static UserPreferences UserPrefs;
        public static bool IsOEMVersion = false;
        public static bool IsSDKVersion = false;
        public static bool IsFreewareVersion = false;
        /// <summary>
        /// Static and built with +=, so the parser assumes it is still empty when
        /// ReadCommandLineParameters runs.
        /// </summary>
        public static string commandLine = String.Empty;
        /// <summary>
        /// Default delimiters for this and the next four fields; LoadCTMData replaces any of them
        /// whose key appears in the decrypted CTM text, and only the macro pair is also published
        /// to WafGlobalInformation.
        /// </summary>
        public static string MacroStart = "[";
        public static string MacroStop = "]";
        public static string TagStart = "[[[";
        public static string TagEnd = "]]]";
        public static string TagMiddle = ":";

        /// <summary>
        /// Created in OnStartup and used there for the client path and trial data, then passed to
        /// CheckActivationState.
        /// </summary>
        private WAFService.WAFServiceContract client;
        /// <summary>
        /// Set by LoadCTMData when the CTM carries an icon; AppStartup then prefers it to the
        /// embedded application icon.
        /// </summary>
        private BitmapFrame Icon;
        public static bool Rebranded = false;
        /// <summary>
        /// "localhost" unless the printer name carries a host, which OnStartup then cuts out of it.
        /// </summary>
        public static string Host;
        /// <summary>
        /// True only when the "KTR" key reads exactly "1"; it also forces the activation branch in
        /// AppStartup and blocks the unblocking step in TryUnblockLicensing.
        /// </summary>
        public static bool IsTrial = false;
        /// <summary>
        /// Major part of the entry assembly's version as text; it appears in every data path, the
        /// registry key and the service path, and must equal the "KPV" key for OEM and SDK builds.
        /// </summary>
        public static string MajorVersion;
        public static string PrinterGUID;

        /// <summary>
        /// Passed to every Utils.WriteLog call; both branches of OnStartup create it, so logging
        /// works even when the arguments are missing.
        /// </summary>
        public static LogRegistryMonitor LogMonitor;

        /// <summary>
        /// Read from the "pdfOemTrusted" key only for OEM builds; it stays false for every other
        /// build.
        /// </summary>
        public static bool OemTrusted = false;

        /// <summary>
        /// Runs before the Startup event is raised. Without arguments it logs, shuts down with exit
        /// code 1 and never calls base.OnStartup, so no Startup handler runs in that case.
        /// </summary>
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            if (e.Args != null && e.Args.Count() > 0)
            {
                // Set before any window is created, so every dialog shown below already uses this
                // accent color.
                AppearanceManager.Current.AccentColor = Color.FromRgb(162, 0, 37);

                LogMonitor = new LogRegistryMonitor();

                showLayoutValues = false;
                // ReadCommandLineParameters may set showLayoutValues again (reset just above), and
                // every later step reads parameters, so this call must come first.
                parameters = ReadCommandLineParameters(e);

                MajorVersion = Assembly.GetEntryAssembly().GetName().Version.Major.ToString();

                // An empty printer stops start-up before any path or service work; the text is
                // literal because the resource dictionary is not loaded yet.
                if (String.IsNullOrEmpty(parameters.PrinterName))
                {
                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK) { MessageCaption = "Profile Manager", MessageText = "You need to have a printer in order to perform this operation. Define a printer in the Printer Manager.", WindowStartupLocation = WindowStartupLocation.CenterOwner}.ShowDialog();
                    System.Environment.Exit(0);
                }

                // Default local data folder under CommonApplicationData, ending in a backslash;
                // the remote branch further down replaces it.
                FilesPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + MajorVersion + "\\";

                Host = "localhost";
                PrinterName = parameters.PrinterName;
                RemotePrinterName = PrinterName;

                // Looked up with the full printer string, before the remote branch strips the
                // host; the GUID is published wrapped in braces.
                PrinterGUID = NovaUtil.GetPrinterGUID(RemotePrinterName);

                WAFramework.WafGlobalInformation.Instance.SetValue("printerGUID", "{" + PrinterGUID + "}");

                UserPrefs = new UserPreferences();

                System.Version version = Assembly.GetEntryAssembly().GetName().Version;

                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OnStartup: Profile Manager version: " + version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString());

                OEMID = parameters.OemID;
                Port = parameters.Port;

                WAFramework.WafGlobalInformation.Instance.SetValue("oemID", OEMID);

                // Publishes the process working directory as "guiPath" before the view code that
                // may read it runs.
                SetGuiPath();

                // Treated as `\\host\printer`: for `\\srv01\Office PDF`, Substring(2) gives
                // `srv01\Office PDF`, Host becomes `srv01` and PrinterName `Office PDF`. The code
                // requires a backslash after the host name.
                if (parameters.PrinterName.StartsWith("\\"))
                {
                    String host = parameters.PrinterName.Substring(2);

                    Host = host.Substring(0, host.IndexOf("\\"));

                    // A remote printer is published with isServer false and its host name, so
                    // shared code knows to talk to that machine.
                    WAFramework.WafGlobalInformation.Instance.SetValue("isServer", false);
                    WAFramework.WafGlobalInformation.Instance.SetValue("host", Host);

                    Remote = true;

                    PrinterName = host.Substring(host.IndexOf("\\") + 1);

                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: remote printer " + PrinterName);
                }
                else
                {
                    // Local printer: published as the server, and PrinterName keeps the full name.
                    WAFramework.WafGlobalInformation.Instance.SetValue("isServer", true);
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: remote printer " + parameters.PrinterName);
                }
                // Published as given, even when empty; the printer value is the shortened name for
                // remote printers.
                WAFramework.WafGlobalInformation.Instance.SetValue("port", parameters.Port);
                WAFramework.WafGlobalInformation.Instance.SetValue("printer", PrinterName);

                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: after setting language");

                try
                {
                    // Always built, but only used when a port was passed; with Host `srv01` and
                    // port 8080 it targets srv01 on port 8080 at a service path holding
                    // MajorVersion and ending in /Soap.
                    RemoteAddress = ("http://" + Host + ":" + parameters.Port + "/novaPDF" + MajorVersion + "Service/Soap");

                    // Without a port the client relies entirely on the endpoint configured under
                    // that binding name.
                    if (parameters.Port != null && parameters.Port != String.Empty)
                    {
                        client = new WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", RemoteAddress);
                    }
                    else
                    {
                        client = new WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                    }

                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStartup: after creating waf client at address");
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "OnStartup: error creating waf client -" + ex.Message);
                }

                if (Remote)
                {
                    // The service reports a base folder. Any trailing backslash is cut, then the
                    // vendor and version folders, the OEM ID and `host_port` are appended, ending
                    // in Config. For a base of `D:\Data\`, OEM `X1`, host `srv01` and port 8080,
                    // that gives `D:\Data\...\X1\srv01_8080\Config`. If the base is empty or that
                    // folder is missing, the same relative path is used under the user's roaming
                    // ApplicationData.
                    FilesPath = client.GetClientPath(parameters.OemID);

                    if (String.IsNullOrEmpty(FilesPath) || !Directory.Exists((FilesPath.EndsWith("\\") ? FilesPath.Substring(0, FilesPath.Length - 1) : FilesPath) + "\\Prilaria\\novaPDF " + MajorVersion + "\\" + parameters.OemID + "\\" + Host + "_" + parameters.Port + "\\Config"))
                    {
                        FilesPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Prilaria\\novaPDF " + MajorVersion + "\\" + parameters.OemID + "\\" + Host + "_" + parameters.Port + "\\Config";
                    }
                    else
                    {
                        FilesPath = (FilesPath.EndsWith("\\") ? FilesPath.Substring(0, FilesPath.Length - 1) : FilesPath) + "\\Prilaria\\novaPDF " + MajorVersion + "\\" + parameters.OemID + "\\" + Host + "_" + parameters.Port + "\\Config";
                    }
                }

                // FilesPath is final only from here, so it is published after the remote branch;
                // remote GetKey calls read their keys from this folder.
                WAFramework.WafGlobalInformation.Instance.SetValue("filesPath", FilesPath);
                // The language comes from the value GetKey returns for "KLG"; SetLanguage runs
                // before the dictionary below is loaded from the same Resources.xaml URI.
                Ops.UtilOps.SetLanguage(parameters.OemID, "/ProfileManager;component/Resources.xaml", Ops.UtilOps.GetKey(parameters.OemID, "KLG", FileType.NoFile, Remote ? FilesPath : null, false));
                _resources = new ResourceDictionary();
                _resources.Source = new Uri("/ProfileManager;component/Resources.xaml", UriKind.RelativeOrAbsolute);

                // The three out arguments are the static flags, so they are written directly; the
                // method also sets ProductName, Rebranded, Icon and the delimiters, and
                // ProductName must be set before TryAddTrialData below.
                LoadCTMData(out IsSDKVersion, out IsOEMVersion, out IsFreewareVersion);

                try
                {
                    // A result of -1 ends the process with the CTM error message; any other result
                    // lets start-up carry on. This is the first real call to the service, so an
                    // unreachable service surfaces here.
                    if (client.TryAddTrialData(parameters.OemID, ProductName) == -1)
                    {
                        new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["CTMFileErrorMessage"].ToString()}.ShowDialog();
                        System.Environment.Exit(0);
                    }
                }
                catch (System.ServiceModel.EndpointNotFoundException)
                {
                    // Raised when nothing answers at the endpoint; the user can accept a server
                    // restart, and declining ends the process.
                    ServiceRestartWindow srw = new ServiceRestartWindow("novaPDF {0} Server ");

                    if (srw.ShowDialog().Value == true)
                    {
                        // Read-only lookup under HKLM in a key named after the major version; the
                        // DriverPath value gives the folder of the restart tool.
                        String sKeyName = "SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString();

                        using (Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sKeyName))
                        {
                            // Without that key nothing is launched and start-up simply continues.
                            if (rkey != null)
                            {
                                String driverPath = rkey.GetValue("DriverPath").ToString();

                                if (!String.IsNullOrEmpty(driverPath))
                                {
                                    String fileNameExe = driverPath + "\\ServerRestart.exe";

                                    Process processCp = null;
                                    try
                                    {
                                        // The "runas" verb asks Windows for elevation, and a verb
                                        // only applies with UseShellExecute true. Cancelling the
                                        // elevation prompt raises Win32Exception, which ends the
                                        // process.
                                        processCp = Process.Start(new ProcessStartInfo
                                    {
                                        FileName = fileNameExe,
                                        UseShellExecute = true,
                                        Verb = "runas",
                                        WindowStyle = ProcessWindowStyle.Hidden
                                    });
                                    }
                                    catch (System.ComponentModel.Win32Exception)
                                    {
                                        System.Environment.Exit(0);
                                    }

                                    // Blocks the UI thread until the restart tool finishes; exit
                                    // code 1 ends the process, and any other code lets start-up
                                    // continue.
                                    processCp.WaitForExit();

                                    if (processCp.ExitCode == 1)
                                    {
                                        System.Environment.Exit(0);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        System.Environment.Exit(0);
                    }
                }

                // Raises Application.Startup only after every static above is set, so a Startup
                // handler can rely on them.
                base.OnStartup(e);
            }
            else
            {
                LogMonitor = new LogRegistryMonitor();
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "OnStartup: Invalid or unexisting arguments");
                // A non-zero exit code marks the missing-arguments case; base.OnStartup is not
                // called on this path.
                this.Shutdown(1);
            }
        }

        /// <summary>
        /// Startup handler that works on the statics filled by OnStartup. It checks the OEM ID and
        /// port, the CTM header, activation, version and license keys, then seeds defaults, builds
        /// the views, checks the password and opens the active profile. Any exception ends in the
        /// outer catch, which shows the error and exits.
        /// </summary>
        [LoaderOptimization(LoaderOptimization.MultiDomain)]
        void AppStartup(object sender, StartupEventArgs e)
        {
            // Taken from the "window=" argument; ReadCommandLineParameters gives this property no
            // default of its own.
            WindowHandle = parameters.WindowHandle;

            try
            {
                Boolean canEditLicense = false;

                String fileLicPath = String.Empty;
                // With OEM `X1`, the remote license path is `...\Config\X1.lic`, while the local
                // one is `...\X1\X1.lic` under the local data folder; the trailing-backslash
                // difference in FilesPath explains the two forms.
                if (Remote)
                {
                    fileLicPath = FilesPath + "\\" + parameters.OemID + ".lic";
                }
                else
                {
                    fileLicPath = FilesPath + parameters.OemID + "\\" + parameters.OemID + ".lic";
                }

                // Both values default to String.Empty in ReadCommandLineParameters, so a missing
                // "oemid=" or "port=" argument lands in the final else with the StartRequirements
                // message.
                if (parameters.OemID != String.Empty && parameters.Port != String.Empty)
                {
                    try
                    {
                        // The parsed number is discarded; only a parse failure matters, and it
                        // shows PortError and exits.
                        Convert.ToInt32(parameters.Port);
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "AppStartup: Invalid port -" + ex.Message);
                        MessageBoxWindow msgWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK);
                        msgWindow.MessageCaption = _resources["MainWindowTitle"].ToString();
                        msgWindow.MessageText = _resources["PortError"].ToString();
                        msgWindow.Top = UserPrefs.WindowTop;
                        msgWindow.Left = UserPrefs.WindowLeft;
                        msgWindow.ShowDialog();
                        System.Environment.Exit(0);
                    }

                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: before checking CTM");

                    // Re-reads the CTM file and checks only its header; the full parse already ran
                    // in OnStartup.
                    if (!checkCTM())
                    {
                        MessageBoxWindow msgWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK);
                        msgWindow.MessageCaption = _resources["MainWindowTitle"].ToString();
                        msgWindow.MessageText = _resources["CTMFileErrorMessage"].ToString();
                        msgWindow.Top = UserPrefs.WindowTop;
                        msgWindow.Left = UserPrefs.WindowLeft;
                        msgWindow.ShowDialog();
                        System.Environment.Exit(0);
                    }

                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: after checking CTM");

                    // Admin tools are offered for "mode=adm" or when VendorMode is set. VendorMode
                    // is set only while CreateDefaults runs, after this.
                    canEditLicense = parameters.Mode == "adm" || VendorMode == true;
                    // Static switch on the layout editor, true for mode=sdk or for a bare "layout"
                    // argument.
                    LayoutEditor.LayoutEditorControl.ShowSDKValues = parameters.Mode == "sdk" || showLayoutValues == true;

                    // Only the exact text "1" means trial; empty or any other value means not.
                    IsTrial = Ops.UtilOps.GetKey(parameters.OemID, "KTR", FileType.NoFile, Remote ? FilesPath : null, false) == "1";

                    if (IsOEMVersion)
                    {
                        OemTrusted = Ops.UtilOps.GetKey(parameters.OemID, "pdfOemTrusted", FileType.NoFile, Remote ? FilesPath : null, false) == "1";
                    }

                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: IsTrial is " + (IsTrial ? "true" : "false"));

                    // The window is built before the license gates; the exits below leave it
                    // unshown.
                    MainWindow window = new MainWindow();

                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: Before loading CTM data");

                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: Before checking activation");

                    // Read with a null path; the branch that uses it runs only for local printers,
                    // where keys come from the local data.
                    String isTimedRegistration = Ops.UtilOps.GetKey(OEMID, "KOV", FileType.NoFile, null, false);
                    // Activation is checked only for a retail build (not OEM, SDK or freeware) on
                    // a local printer, and then only when this key is empty, "1", or the build is
                    // a trial. With the key "0" and no trial, the whole block is skipped.
                    if (!IsOEMVersion && !IsSDKVersion && !IsFreewareVersion && !Remote && (String.IsNullOrEmpty(isTimedRegistration) || isTimedRegistration == "1" || IsTrial))
                    {
                        // When the activation INI exists, the external activation client is
                        // started with auto-activation switches; otherwise a silent reactivation
                        // is considered. Either way CheckActivationState runs afterwards.
                        if (File.Exists(FilesPath + OEMID + "\\" + Ops.ActivationCodes.INI_FILE_NAME))
                        {
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: Check is autoactivation is needed)");
                            Ops.UtilOps.StartApplication(OEMID, "ActivationClient", -1, " /autoact /source=ProfileManagerAutoactivation", true, true);
                        }
                        else
                        {
                            String autoactivation = Ops.UtilOps.GetKey(OEMID, "KRC", FileType.NoFile, null, false);
                            // Empty and "1" both enable it. A silent reactivation also needs an
                            // .act file or registration data in the registry, and runs at most
                            // once a day per DidCheckToday("Activation").
                            if (autoactivation == String.Empty || autoactivation == "1")
                            {
                                if (File.Exists(FilesPath + OEMID + "\\" + OEMID + ".act") ||
                                    UtilOps.HasRegistrationInfoInRegistry())
                                {
                                    if (!UtilOps.DidCheckToday("Activation"))
                                    {
                                        Ops.UtilOps.StartApplication(OEMID, "ActivationClient", -1, " /silent /forceReactivation /source=ProfileManagerCheckSilentReactivation /showError", true, true);
                                    }
                                }
                            }
                        }
                        // Runs the activation library in-process; it may set licenseFailed, which
                        // the license block below reads.
                        CheckActivationState(client);
                    }
                    
                    // OEM and SDK builds need the "KPV" key to equal MajorVersion as text: "7"
                    // matches a major version of 7, but "7.0" does not and ends the process.
                    if (IsOEMVersion || IsSDKVersion)
                    {
                        if (Ops.UtilOps.GetKey(OEMID, "KPV", FileType.NoFile, null, false) != MajorVersion)
                        {
                            // Unlike the other dialogs, this caption is formatted with ProductName
                            // and MajorVersion.
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK) { MessageCaption = String.Format(_resources["MainWindowTitle"].ToString(), ProductName, MajorVersion), MessageText = _resources["InvalidLicFile"].ToString(), WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                            System.Environment.Exit(0);
                        }
                    }

                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: after checking activation");

                    // license management
                    if (licenseFailed == false)
                    {
                        // Only "0" forbids profile management; any other value, empty included,
                        // lets start-up through.
                        if (Ops.UtilOps.GetKey(parameters.OemID, "pdfManageProfiles", FileType.NoFile, Remote ? FilesPath : null, false) == "0")
                        {
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "WARNING", "OnStartup: Profiles management is not allowed");
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["NoProfileMngmtMessage"].ToString(), Top = UserPrefs.WindowTop, Left = UserPrefs.WindowLeft}.ShowDialog();
                            System.Environment.Exit(0);
                        }

                        // The "KMI" key must equal the command-line OEM ID under a plain ordinal
                        // string comparison; a mismatch shows InvalidOEMID and exits.
                        if (Ops.UtilOps.GetKey(parameters.OemID, "KMI", FileType.NoFile, Remote ? FilesPath : null, false) == parameters.OemID)
                        {
                            // The CTM icon is used when the build is rebranded or an icon was
                            // decoded; otherwise the first frame of the embedded .ico is used.
                            if (Rebranded || Icon != null)
                            {
                                this.MainWindow.Icon = Icon;
                            }
                            else
                            {
                                Uri uri = new Uri("pack://application:,,,/ProfileManager;component/Images/novapdf.ico");
                                IconBitmapDecoder decoder = new IconBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);

                                this.MainWindow.Icon = decoder.Frames[0];
                            }
                            // Only "0" publishes noMacroFeature as "1"; for any other value the
                            // flag is not set here at all.
                            if (Ops.UtilOps.GetKey(parameters.OemID, "pdfMacros", FileType.NoFile, Remote ? FilesPath : null, false) == "0")
                            {
                                WAFramework.WafGlobalInformation.Instance.SetValue("noMacroFeature", "1");
                            }

                            // Vendor presets are considered unless the general settings hide them;
                            // the value is stored statically on MainWindow.
                            ProfileManager.MainWindow.ConsiderVendor = !NovaUtil.GetGeneralSettings().HideVendorPresets;

                            // ApplyLicense and GenerateDictionaries run in this order, both before
                            // the defaults are created below.
                            NovaUtil.Instance.ApplyLicense();

                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: after ApplyLicenses");

                            NovaUtil.Instance.GenerateDictionaries();
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: after GenerateDictionaries");

                            // A database without the vendor's default profile gets the defaults
                            // once, stored as the vendor's while VendorMode is set.
                            VendorMode = true;
                            // CreateDefaults catches its own errors, so a failing service here
                            // shows the connection message and start-up goes on.
                            CreateDefaults();
                            VendorMode = false;

                            // Headers and tab visibility are set before the window is first shown.
                            window.ManageProfilePages.SetHeaders();
                            window.HideUnnecessaryTabs();

                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: Before showing the window");

                            // Shown before the taskbar call, because WindowInteropHelper.Handle
                            // stays zero until the window has a native handle.
                            window.Show();

                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: Before showint the window");

                            try
                            {
                                // Groups the window's taskbar button under the OEM ID; any failure
                                // is swallowed, as this is cosmetic.
                                TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new WindowInteropHelper(window).Handle, OEMID);
                            }
                            catch
                            {
                            }

                            // Runs before CreateComponents, which hooks window methods into each
                            // view's GuiHandler.
                            window.SetGuiHandlers();

                            // canEditLicense becomes the adminMode argument; VendorMode is already
                            // false again at this point.
                            CreateComponents(window, canEditLicense);

                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: After creating components");

                            window.DelayedInit();
                            // Cleared for the telemetry and password steps, then set again before
                            // the profiles are loaded below.
                            ProfileManager.MainWindow.IsAppLoading = false;

                            // Telemetry is enabled only when "KST" reads "1"; handlers are
                            // attached to the main window right away.
                            ProfileManager.MainWindow.controlsManagement = new Telemetry.ControlsManagement(window, Ops.UtilOps.GetKey(OEMID, "KST", FileType.NoFile, Remote ? FilesPath : null, false) == "1", false);
                            ProfileManager.MainWindow.controlsManagement.AddWindowEventHandlers(window, true);

                            if (canEditLicense == true)
                            {
                                // check password
                                String param = NovaUtil.GetPassword();
                                // The stored value is compared with the SHA-1 hash of an empty
                                // string; equal means no password was set, so admin mode is
                                // granted without a prompt.
                                String emptyHash = Ops.Cryptography.SHA1Hash(String.Empty);

                                if (param == emptyHash)
                                {
                                    NovaUtil.Instance.AdminMode = true;
                                }
                                else
                                {
                                    // The password dialog is owned by the main window and tracked
                                    // by telemetry; cancelling it records the cancel, closes the
                                    // main window and returns, so none of the profile loading
                                    // below runs.
                                    PasswordWindow passWnd = new PasswordWindow();
                                    passWnd.Icon = window.Icon;
                                    passWnd.Owner = window;
                                    ProfileManager.MainWindow.controlsManagement.AddWindowEventHandlers(passWnd, false);

                                    if (passWnd.ShowDialog() == true)
                                    {
                                        NovaUtil.Instance.AdminMode = true;
                                    }
                                    else
                                    {
                                        ProfileManager.MainWindow.controlsManagement.CancelHandler.Cancel(passWnd);
                                        window.Close();
                                        return;
                                    }

                                    // The save is recorded only after a successful password entry.
                                    ProfileManager.MainWindow.controlsManagement.SaveHandler.Save(passWnd);
                                }
                            }

                            ProfileManager.MainWindow.IsAppLoading = true;
                            // Invisible profiles are fetched before the state machine jump, so the
                            // profile list is built with them known.
                            window.GetInvisibleProfiles();
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: After getting invisible profiles");
                            // Moves the state machine to the profile component's view at the
                            // PROFILE path with a trailing slash.
                            NovaStateMachine.Instance.Jump(NovaUtil.Instance.ComponentGuids[typeof(NovaPDFComponent.NovaProfileComponentNamespace.NovaProfileComponent)], Semantics.PROFILE + "/");

                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: After jump to profiles");

                            window.DelayedLink();
                            // Set from the "active=" argument just before SelectActiveProfile
                            // reads it.
                            ActiveProfile = parameters.ActiveProfile;
                            window.SelectActiveProfile();
                            window.GetShowSelectProfileDialog();
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: After select active profile and get show select");

                            window.Title = _resources["MainWindowTitle"].ToString();

                            // The title uses the printer string as passed: `\\srv01\Office PDF`
                            // gives `\\srv01\Office PDF - ` followed by the resource title.
                            if (parameters.PrinterName != null && parameters.PrinterName != String.Empty)
                            {
                                window.Title = parameters.PrinterName + " - " + window.Title;
                            }

                            window.SetActiveProfile();
                            window.EnableActiveButton();

                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "AppStartup: set avctive profile ");

                            // Runs after the window is fully set up; TryUnblockLicensing catches
                            // its own errors, so none reach the outer handler.
                            TryUnblockLicensing(fileLicPath);

                            // Publishes the ready window so other components can reach it through
                            // WafGlobalInformation.
                            WAFramework.WafGlobalInformation.Instance.SetValue("MainWindow", window);
                        }
                        else
                        {
                            Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "AppStartup: Invalid oemid - different from the one in license file");
                            new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["InvalidOEMID"].ToString(), Top = UserPrefs.WindowTop, Left = UserPrefs.WindowLeft}.ShowDialog();
                            System.Environment.Exit(0);
                        }
                    }
                    else
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "WARNING", "Application_Startup: error license - do not start tool");
                        System.Environment.Exit(0);
                    }
                }
                else
                {
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "AppStartup: Invalid oemid and/or port");
                    new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["StartRequirements"].ToString(), Top = UserPrefs.WindowTop, Left = UserPrefs.WindowLeft}.ShowDialog();
                    System.Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                // Any exception in start-up lands here; the message joins the fixed text and
                // ex.Message with no separator, then the process exits.
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "AppStartup: Exception caught - " + ex.Message);
                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = "There was an error loading the Profile Manager" + ex.Message, Top = UserPrefs.WindowTop, Left = UserPrefs.WindowLeft}.ShowDialog();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Runs the activation library's window in-process and silently with the given service
        /// client. When the library reports another instance, the window is closed and the process
        /// exits unless the OEM's license file exists. It is only called for local printers, so the
        /// CommonApplicationData path below matches the local layout.
        /// </summary>
        private void CheckActivationState(WAFService.WAFServiceContract client)
        {
            // The string is the source name passed to the activation library for this caller.
            ActivationClientLibrary.MainWindow activationMainWindow = new ActivationClientLibrary.MainWindow("ProfileManagerCheckActivationState");
            if (activationMainWindow.SingleInstance)
            {
                ActivationClientLibrary.ActivationViewModel viewModel = (activationMainWindow.DataContext as ActivationClientLibrary.ActivationViewModel);
                // The view model needs the OEM ID and its CTM data before CheckState can judge the
                // license.
                viewModel.Oem = OEMID;
                viewModel.LoadCTMData(viewModel.Oem);
                activationMainWindow.StartGUI = false;
                activationMainWindow.CalledBySetup = false;
                activationMainWindow.Client = client;
                activationMainWindow.ShowError = true;
                // SilentRun is static on the library window, so it affects every use of that class
                // in this process.
                ActivationClientLibrary.MainWindow.SilentRun = true;
                // CheckState(false) updates viewModel.State, which the test below reads.
                activationMainWindow.CheckState(false);
                // Help file path is per OEM: the OEM folder under CommonApplicationData holding
                // `<OEM>.chm`.
                ActivationClientLibrary.MainWindow.HelpFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + MajorVersion + "\\" + viewModel.Oem + "\\" + viewModel.Oem + ".chm";

                // Six states count as licensed. Any other state sets licenseFailed, shows the
                // activation dialog modally, then checks the state once more.
                if (viewModel.State != ActivationClientLibrary.States.ActiveLicense &&
                    viewModel.State != ActivationClientLibrary.States.ValidLicense &&
                    viewModel.State != ActivationClientLibrary.States.ActiveLicenseMagazine &&
                    viewModel.State != ActivationClientLibrary.States.ActiveTrial &&
                    viewModel.State != ActivationClientLibrary.States.MagazineWithOtherActiveTrial &&
                    viewModel.State != ActivationClientLibrary.States.GracePeriodLicense
                    )
                {
                    licenseFailed = true;

                    activationMainWindow.UpdateControls();
                    activationMainWindow.ShowDialog();
                    activationMainWindow.CheckState(false);

                    // A state that still fails keeps the tool closed.
                    if (viewModel.State == ActivationClientLibrary.States.ActiveLicense ||
                        viewModel.State == ActivationClientLibrary.States.ValidLicense ||
                        viewModel.State == ActivationClientLibrary.States.ActiveLicenseMagazine ||
                        viewModel.State == ActivationClientLibrary.States.ActiveTrial ||
                        viewModel.State == ActivationClientLibrary.States.MagazineWithOtherActiveTrial ||
                        viewModel.State == ActivationClientLibrary.States.GracePeriodLicense)
                    {
                        licenseFailed = false;
                    }
                }
                else
                {
                    // Licensed on the first check: the single-instance mutex is released and the
                    // hidden window closed without being shown.
                    activationMainWindow.singleClient.releaseMutex();
                    activationMainWindow.Close();
                    return;
                }
            }
            else
            {
                activationMainWindow.Close();

                // The process ends only when the license file is missing; otherwise control
                // returns with licenseFailed unchanged.
                if (!File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + MajorVersion + "\\" + OEMID + "\\" + OEMID + ".lic"))
                {
                    System.Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Checks if unlicensing is blocked for N days.if not TryUnblockLicensing tries to unblock licensing and resets key which counts how many 
        /// times the licensing was changed during the trial period
        /// </summary>
        private void TryUnblockLicensing(string licFilePath)
        {
            // Reads the "KBD", "KBU" and "KLT" keys as integers; Convert.ToInt32 throws
            // FormatException on empty or non-numeric text, which skips the whole step and is only
            // logged. For example, "KBD" reading "" ends the method at the catch.
            try
            {
                string dmode = Ops.UtilOps.GetKey(OEMID, "KBD", FileType.NoFile, Remote? FilesPath : null, false);
                int demoMode = Convert.ToInt32(dmode);

                string bt = Ops.UtilOps.GetKey(OEMID, "KBU", FileType.NoFile, Remote? FilesPath : null, false);
                int bltype = Convert.ToInt32(bt);

                WAFService.OwnerType ownerType;
                // User is chosen only when the type is 1 or 2 and demo mode is 0. Every
                // other combination, including unknown values, counts as Machine.
                if ((bltype == 1 || bltype == 2) && demoMode == 0)
                {
                    ownerType = WAFService.OwnerType.User;
                }
                else
                {
                    ownerType = WAFService.OwnerType.Machine;
                }

                int trialType = Convert.ToInt32(Ops.UtilOps.GetKey(OEMID, "KLT", FileType.NoFile, Remote ? FilesPath : null, false));

                // Stays int.MaxValue when "KCA" cannot be converted, so the service is then asked
                // with no practical limit.
                int unlicensingLimit = int.MaxValue;
                try
                {
                    unlicensingLimit = Convert.ToInt32(Ops.UtilOps.GetKey(OEMID, "KCA", FileType.NoFile, Remote ? FilesPath : null, false));
                }
                catch { };

                // A fresh client with the same endpoint rules as in OnStartup: RemoteAddress only
                // when Port is non-empty.
                WAFService.WAFServiceContract wcFUB;

                if (Port != null && Port != String.Empty)
                {
                    wcFUB = new WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", RemoteAddress);
                }
                else
                {
                    wcFUB = new WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }

                // Nothing happens while the service still allows unlicensing for this owner and
                // limit.
                if (wcFUB.IsUnlicensingAllowed(OEMID, ownerType, unlicensingLimit) == false)
                {
                    // Only non-trial builds with trial type 0 or 6 go on; a type of 3, for
                    // example, ends the step here.
                    if (!IsTrial && (trialType == 0 || trialType == 6))
                    {
                        String path = null;
                        String unblockUntil = null;
                        try
                        {
                            // A failed read leaves path null, which skips the rest.
                            path = Ops.UtilOps.GetKey(OEMID, "KAU", FileType.NoFile, Remote ? FilesPath : null, false);
                        }
                        catch { };
                        if (path != null && path != String.Empty)
                        {
                            unblockUntil = path;

                            // The key holds a Windows FILETIME count (100-nanosecond ticks) that
                            // FromFileTimeUtc converts. Unblocking goes on only if that moment is
                            // later than DateTime.Now. A value of 0 maps to the FILETIME epoch,
                            // which is long past, so nothing happens; non-numeric text throws into
                            // the catch.
                            Boolean isUnblockingEnd = System.DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(unblockUntil)), DateTimeKind.Utc).CompareTo(DateTime.Now) > 0;
                            if (isUnblockingEnd)
                            {
                                // The license-change counter is reset only when the service
                                // accepts the unblocking end date.
                                if (wcFUB.SetUnblockingEndDate(OEMID, unblockUntil))
                                {
                                    wcFUB.ResetLicenceChange(OEMID);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "TryUnblockingLicensing: Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Reads and decrypts the OEM's .ctm file and copies known key=value lines into the build
        /// flags and other statics. It returns false on a bad header or any exception, and true
        /// otherwise, even when no keys were found. Keys applied before an exception stay applied.
        /// </summary>
        private bool LoadCTMData(out bool IsSDKVersion, out bool IsOEMVersion, out bool IsFreewareVersion)
        {
            // The out parameters share names with the static flags and hide them inside this
            // method; OnStartup passes those statics, so these writes land there. Assigning first
            // makes every flag false when its key is missing or reading fails.
            IsOEMVersion = IsSDKVersion = IsFreewareVersion = false;

            try
            {
                Boolean operationResult = true;

                String compiledText = String.Empty;
                // Remote FilesPath is the Config folder holding `<OEM>.ctm` directly; locally the
                // file sits in the OEM subfolder.
                if (Remote)
                {
                    // Encoding.Unicode reads the file as UTF-16 little-endian.
                    compiledText = File.ReadAllText(FilesPath + "\\" + OEMID + ".ctm", Encoding.Unicode);
                }
                else
                {

                    compiledText = File.ReadAllText(FilesPath + OEMID + "\\" + OEMID + ".ctm", Encoding.Unicode);
                }

                // Files must start with "NCTM#" and then version "01"; "NCTM#02..." logs the
                // version error and returns false.
                if (compiledText.StartsWith("NCTM#"))
                {
                    if (compiledText.StartsWith("NCTM#01"))
                    {
                        // Substring(7) drops the seven-character "NCTM#01" header; the rest is
                        // decrypted with the fixed file password from CryptUtil.
                        compiledText = NovaCryptUtil.DecryptString(compiledText.Substring(7), CryptUtil.NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);

                        // Lines are split on '\n'; any line without '=' is ignored.
                        foreach (var pair in compiledText.Split('\n'))
                        {
                            if (pair.Contains('='))
                            {
                                // The split is at the first '=', so a value may contain '=':
                                // "CPN=A=B" gives key CPN and value "A=B". Both parts are trimmed
                                // and stray carriage returns removed.
                                int index = pair.IndexOf("=");
                                String key = pair.Substring(0, index).Trim().Replace("\r", "").Replace("\n", "");
                                string value = pair.Substring(index + 1, pair.Length - index - 1).Trim().Replace("\r", "").Replace("\n", "");

                                // Unknown keys are ignored, and a key that repeats overwrites the
                                // earlier value.
                                switch (key)
                                {
                                    case "CPN":
                                        ProductName = value;
                                        break;
                                    case "CEK":
                                        // Only the exact value "1" sets a flag; "true" or "01"
                                        // leave it false.
                                        IsSDKVersion = value == "1" ? true : false;
                                        break;
                                    case "CEO":
                                        IsOEMVersion = value == "1" ? true : false;
                                        break;
                                    case "CFR":
                                        IsFreewareVersion = value == "1" ? true : false;
                                        break;
                                    case "CRB":
                                        Rebranded = (value == "1" ? true : false);
                                        break;
                                    case "CII":
                                        // The value is turned into bytes with StringToByteArray
                                        // and the stream rewound before decoding; the first frame
                                        // becomes Icon. Malformed data throws, and the method
                                        // returns false.
                                        MemoryStream iconStream = new MemoryStream(UtilOps.StringToByteArray(value));
                                        iconStream.Seek(0, SeekOrigin.Begin);

                                        IconBitmapDecoder decoder = new IconBitmapDecoder(iconStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                                        Icon = decoder.Frames[0];
                                        break;

                                    // Macro delimiters go both to WafGlobalInformation and to the
                                    // statics; the tag delimiters below only change the statics.
                                    case "CMS":
                                        WAFramework.WafGlobalInformation.Instance.SetValue("macroStart", value);
                                        MacroStart = value;
                                        break;
                                    case "CME":
                                        WAFramework.WafGlobalInformation.Instance.SetValue("macroEnd", value);
                                        MacroStop = value;
                                        break;

                                    case "CTS":
                                        TagStart = value;
                                        break;

                                    case "CTE":
                                        TagEnd = value;
                                        break;

                                    case "CTM":
                                        TagMiddle = value;
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "LoadCTMData: Invalid CTM file version (content does not starts with NCTM#01)");
                        operationResult = false;
                    }
                }
                else
                {
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "LoadCTMData: Invalid CTM file version (content does not starts with NCTM#)");
                    operationResult = false;
                }

                // True only when the header matched and decryption and parsing finished without an
                // exception.
                return operationResult;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "LoadCTMData: Error - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same file and header test as LoadCTMData, without decrypting; a missing or unreadable
        /// file throws into the catch and gives false.
        /// </summary>
        private bool checkCTM()
        {
            try
            {
                String compiledText = String.Empty;
                if (Remote)
                {
                    compiledText = File.ReadAllText(FilesPath + "\\" + OEMID + ".ctm", Encoding.Unicode);
                }
                else
                {
                    compiledText = File.ReadAllText(FilesPath + OEMID + "\\" + OEMID + ".ctm", Encoding.Unicode);
                }

                if (compiledText.StartsWith("NCTM#"))
                {
                    if (compiledText.StartsWith("NCTM#01"))
                    {
                        return true;
                    }
                    else
                    {
                        Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "checkCTM: Invalid CTM file version (content does not starts with NCTM#01)");
                        return false;
                    }
                }
                else
                {
                    Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "checkCTM: Invalid CTM file version (content does not starts with NCTM#)");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "checkCTM: Error - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Joins the arguments with single spaces and splits the result on '*' into key=value
        /// pairs. Keys are matched case-insensitively and values keep their case. Unknown keys are
        /// ignored, and a repeated key keeps its last value.
        /// </summary>
        private CommandLineParameter ReadCommandLineParameters(StartupEventArgs e)
        {
            CommandLineParameter parameter = new CommandLineParameter();
            // Defaults: empty text for most values and "A4" for the form, so callers can test for
            // String.Empty instead of null.
            parameter.OemID = String.Empty;
            parameter.Port = String.Empty;
            parameter.Mode = String.Empty;
            parameter.SaveGUID = String.Empty;
            parameter.NewGUID = String.Empty;
            parameter.FormName = "A4";
            parameter.FilePath = String.Empty;
            parameter.PrinterName = String.Empty;
            parameter.ActiveProfile = String.Empty;

            foreach (string arg in e.Args)
            {
                // Arguments split by the shell are rejoined: ["printer=Office", "PDF*oemid=X1"]
                // becomes "printer=Office PDF*oemid=X1", giving printer "Office PDF" and oemid
                // "X1".
                commandLine += arg + " ";
            }

            commandLine = commandLine.TrimEnd();

            foreach (String argument in commandLine.Split('*'))
            {
                // Each piece is trimmed, then split on every '='; only the part between the first
                // and second '=' is taken as the value.
                String[] re = argument.Trim().Split('=');
                switch (re[0].ToLower())
                {
                    case "oemid":
                        parameter.OemID = re[1];
                        break;

                    case "port":
                        parameter.Port = re[1];
                        break;

                    case "mode":
                        parameter.Mode = re[1];
                        break;

                    case "newguid":
                        parameter.NewGUID = re[1];
                        break;

                    case "saveguid":
                        parameter.SaveGUID = re[1];
                        break;

                    case "path":
                        parameter.FilePath = re[1];
                        break;

                    case "form":
                        parameter.FormName = re[1];
                        break;

                    case "printer":
                        parameter.PrinterName = re[1];
                        break;

                    case "window":
                        parameter.WindowHandle = re[1];
                        break;

                    case "active":
                        parameter.ActiveProfile = re[1];
                        break;

                    case "layout":
                        // "layout" needs no value and only switches showLayoutValues on.
                        this.showLayoutValues = true;
                        break;
                }
            }

            return parameter;
        }

        /// <summary>
        /// Same recipe as the other single-preset helpers below: a default, public, user-created
        /// preset with a fresh Guid, filled by Default() and saved on its own with no reference
        /// from a profile.
        /// </summary>
        private void CreateAfterSaveDeleteDefaultPresets()
        {
            AfterSaveDeletePreset afDefPreset = new AfterSaveDeletePreset();
            afDefPreset.IsDefault = true;
            afDefPreset.IsPrivate = false;
            afDefPreset.Creator = PresetCreator.User;
            afDefPreset.Id = Guid.NewGuid();
            afDefPreset.Default();

            NovaUtil.Instance.SavePreset(afDefPreset);
        }

        private void CreateAfterSaveCopyDefaultPreset()
        {
            AfterSaveCopyPreset afDefPreset = new AfterSaveCopyPreset();
            afDefPreset.IsDefault = true;
            afDefPreset.IsPrivate = false;
            afDefPreset.Creator = PresetCreator.User;
            afDefPreset.Id = Guid.NewGuid();
            afDefPreset.Default();

            NovaUtil.Instance.SavePreset(afDefPreset);
        }

        private void CreateActionDefaultPreset()
        {
            ActionPreset aDefPreset = new ActionPreset();
            aDefPreset.IsDefault = true;
            aDefPreset.IsPrivate = false;
            aDefPreset.Creator = PresetCreator.User;
            aDefPreset.Id = Guid.NewGuid();
            aDefPreset.Default();

            NovaUtil.Instance.SavePreset(aDefPreset);
        }

        /// <summary>
        /// Hangs the action chain off the default preset of the component with the fixed Guid
        /// below. It adds profile → GENERATE → generate preset → ACTION → action preset. OEM builds
        /// also get a RUN and a DELETE step, and other builds an OPEN step. The profile is saved
        /// last, after every preset it now references.
        /// </summary>
        private void CreateActionsDefaults()
        {
            // Fetched from NovaUtil, so it must already exist; CreateDefaults saves the profile
            // before calling this helper.
            Preset pofProfile = NovaUtil.GetDefaultPresetByComponent(new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"));

            GeneratePDFPreset gpDefPreset = new GeneratePDFPreset();
            gpDefPreset.IsDefault = true;
            gpDefPreset.IsPrivate = false;
            gpDefPreset.Creator = PresetCreator.User;
            gpDefPreset.Id = Guid.NewGuid();
            // The generate preset and its action are marked temporary, unlike most presets in this
            // class.
            gpDefPreset.IsTemporary = true;
            gpDefPreset.Default();

            ActionPreset aDefPreset = new ActionPreset();
            aDefPreset.IsDefault = true;
            aDefPreset.IsPrivate = false;
            aDefPreset.Creator = PresetCreator.User;
            aDefPreset.Id = Guid.NewGuid();
            aDefPreset.IsTemporary = true;
            aDefPreset.Default();

            pofProfile.AddReference(Semantics.GENERATE, gpDefPreset);
            gpDefPreset.AddReference(Semantics.ACTION, aDefPreset);

            NovaUtil.Instance.SavePreset(gpDefPreset, true);
            NovaUtil.Instance.SavePreset(aDefPreset, false);

            // The two blocks test opposite conditions, so exactly one of them runs.
            if (IsOEMVersion)
            {
                AfterSaveActionPreset afsaDefPreset = new AfterSaveActionPreset();
                afsaDefPreset.IsDefault = true;
                afsaDefPreset.IsPrivate = false;
                afsaDefPreset.Creator = PresetCreator.User;
                afsaDefPreset.Id = Guid.NewGuid();
                afsaDefPreset.Default();

                ActionPreset afsaDActionefPreset = new ActionPreset();
                afsaDActionefPreset.IsDefault = true;
                afsaDActionefPreset.IsPrivate = false;
                afsaDActionefPreset.Creator = PresetCreator.User;
                afsaDActionefPreset.Id = Guid.NewGuid();
                afsaDActionefPreset.IsTemporary = true;
                afsaDActionefPreset.Default();
                // ExecutionIndex 1 here and 2 on the delete action give the run step and the
                // delete step distinct positions in order.
                afsaDActionefPreset.ExecutionIndex = 1;

                pofProfile.AddReference(Semantics.RUN, afsaDefPreset);
                afsaDefPreset.AddReference(Semantics.ACTION, afsaDActionefPreset);

                AfterSaveDeletePreset afsdDefPreset = new AfterSaveDeletePreset();
                afsdDefPreset.IsDefault = true;
                afsdDefPreset.IsPrivate = false;
                afsdDefPreset.Creator = PresetCreator.User;
                afsdDefPreset.Id = Guid.NewGuid();
                afsdDefPreset.Default();

                ActionPreset afsdDActionDefPreset = new ActionPreset();
                afsdDActionDefPreset.IsDefault = true;
                afsdDActionDefPreset.IsPrivate = false;
                afsdDActionDefPreset.Creator = PresetCreator.User;
                afsdDActionDefPreset.Id = Guid.NewGuid();
                afsdDActionDefPreset.IsTemporary = true;
                afsdDActionDefPreset.Default();
                afsdDActionDefPreset.ExecutionIndex = 2;

                pofProfile.AddReference(Semantics.DELETE, afsdDefPreset);
                afsdDefPreset.AddReference(Semantics.ACTION, afsdDActionDefPreset);

                NovaUtil.Instance.SavePreset(afsaDefPreset, true);
                NovaUtil.Instance.SavePreset(afsaDActionefPreset, false);
                NovaUtil.Instance.SavePreset(afsdDefPreset, true);
                NovaUtil.Instance.SavePreset(afsdDActionDefPreset, false);
            }
            if (!IsOEMVersion)
            {
                OpenViewerPreset ovDefPreset = new OpenViewerPreset();
                ovDefPreset.IsDefault = true;
                ovDefPreset.IsPrivate = false;
                ovDefPreset.Creator = PresetCreator.User;
                ovDefPreset.Id = Guid.NewGuid();
                ovDefPreset.Default();

                ActionPreset oActionDefPReset = new ActionPreset();
                // The only action preset here with IsDefault false.
                oActionDefPReset.IsDefault = false;
                oActionDefPReset.IsPrivate = false;
                oActionDefPReset.Creator = PresetCreator.User;
                oActionDefPReset.Id = Guid.NewGuid();
                oActionDefPReset.IsTemporary = true;
                oActionDefPReset.Default();
                oActionDefPReset.ExecutionIndex = 1;

                pofProfile.AddReference(Semantics.OPEN, ovDefPreset);
                ovDefPreset.AddReference(Semantics.ACTION, oActionDefPReset);

                NovaUtil.Instance.SavePreset(ovDefPreset, true);
                NovaUtil.Instance.SavePreset(oActionDefPReset, false);
            }

            NovaUtil.Instance.SavePreset(pofProfile, true);
        }

        /// <summary>
        /// Builds default presets for two e-mail areas and saves both with the false flag, with no
        /// profile reference.
        /// </summary>
        private void CreateEmailDefaultPresets()
        {
            EmailMapiPreset eaPreset = new EmailMapiPreset();
            eaPreset.IsDefault = true;
            eaPreset.IsPrivate = false;
            eaPreset.Creator = PresetCreator.User;
            eaPreset.Id = Guid.NewGuid();
            eaPreset.Default();

            EmailSmtpPreset ersPreset = new EmailSmtpPreset();
            ersPreset.IsDefault = true;
            ersPreset.IsPrivate = false;
            ersPreset.Creator = PresetCreator.User;
            ersPreset.Id = Guid.NewGuid();
            ersPreset.Default();

            NovaUtil.Instance.SavePreset(eaPreset, false);
            NovaUtil.Instance.SavePreset(ersPreset, false);
        }

        /// <summary>
        /// Builds a single default e-mail preset and saves it with the false flag, with no profile
        /// reference.
        /// </summary>
        private void CreateEmailOutlookDefaultPresets()
        {
            EmailOutlookPreset eoPreset = new EmailOutlookPreset();
            eoPreset.IsDefault = true;
            eoPreset.IsPrivate = false;
            eoPreset.Creator = PresetCreator.User;
            eoPreset.Id = Guid.NewGuid();
            eoPreset.Default();

            NovaUtil.Instance.SavePreset(eoPreset, false);
        }

        /// <summary>
        /// Builds the OAuth e-mail default preset and saves it with the false flag, with no profile
        /// reference.
        /// </summary>
        private void CreateEmailOAuthDefaultPresets()
        {
            EmailOAuthPreset eoaPreset = new EmailOAuthPreset();
            eoaPreset.IsDefault = true;
            eoaPreset.IsPrivate = false;
            eoaPreset.Creator = PresetCreator.User;
            eoaPreset.Id = Guid.NewGuid();
            eoaPreset.Default();

            NovaUtil.Instance.SavePreset(eoaPreset, false);
        }

        /// <summary>
        /// Builds default presets for the two file-transfer areas and saves both with the false
        /// flag, with no profile reference.
        /// </summary>
        private void CreateFTPDefaultPresets()
        {
            FTPPreset ftpPreset = new FTPPreset();
            ftpPreset.IsDefault = true;
            ftpPreset.IsPrivate = false;
            ftpPreset.Creator = PresetCreator.User;
            ftpPreset.Id = Guid.NewGuid();
            ftpPreset.Default();

            SFTPPreset sftpPreset = new SFTPPreset();
            sftpPreset.IsDefault = true;
            sftpPreset.IsPrivate = false;
            sftpPreset.Creator = PresetCreator.User;
            sftpPreset.Id = Guid.NewGuid();
            sftpPreset.Default();

            NovaUtil.Instance.SavePreset(ftpPreset, false);
            NovaUtil.Instance.SavePreset(sftpPreset, false);
        }

        /// <summary>
        /// Shape shared by the next four helpers: fetch the default profile anew, add one reference
        /// to a fresh default preset, save the profile, then save the new preset.
        /// </summary>
        private void CreateDocumentRightsDefaultPreset()
        {
            Preset pofProfile = NovaUtil.GetDefaultPresetByComponent(new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"));

            DocumentRightsPreset drDefPreset = new DocumentRightsPreset();
            drDefPreset.IsDefault = true;
            drDefPreset.IsPrivate = false;
            drDefPreset.Creator = PresetCreator.User;
            drDefPreset.Id = Guid.NewGuid();
            drDefPreset.Default();

            pofProfile.AddReference(Semantics.COPYRIGHT, drDefPreset);

            NovaUtil.Instance.SavePreset(pofProfile, true);
            NovaUtil.Instance.SavePreset(drDefPreset);
        }

        /// <summary>
        /// Adds a default metadata preset under METADATA, using the same fetch, reference and save
        /// steps as the helper above.
        /// </summary>
        private void CreateMetadataDefaultPreset()
        {
            Preset pofProfile = NovaUtil.GetDefaultPresetByComponent(new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"));

            MetadataPreset mDefPreset = new MetadataPreset();
            mDefPreset.IsDefault = true;
            mDefPreset.IsPrivate = false;
            mDefPreset.Creator = PresetCreator.User;
            mDefPreset.Id = Guid.NewGuid();
            mDefPreset.Default();

            pofProfile.AddReference(Semantics.METADATA, mDefPreset);

            NovaUtil.Instance.SavePreset(pofProfile, true);
            NovaUtil.Instance.SavePreset(mDefPreset);
        }

        /// <summary>
        /// Adds a default save-rules preset under SAVE_RULES, using the same steps as the helper
        /// above.
        /// </summary>
        private void CreateSaveRulesDefaultPreset()
        {
            Preset pofProfile = NovaUtil.GetDefaultPresetByComponent(new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"));

            SaveRulesPreset srDefPreset = new SaveRulesPreset();
            srDefPreset.IsDefault = true;
            srDefPreset.IsPrivate = false;
            srDefPreset.Creator = PresetCreator.User;
            srDefPreset.Id = Guid.NewGuid();
            srDefPreset.Default();

            pofProfile.AddReference(Semantics.SAVE_RULES, srDefPreset);

            NovaUtil.Instance.SavePreset(pofProfile, true);
            NovaUtil.Instance.SavePreset(srDefPreset);
        }

        /// <summary>
        /// Adds a default user-tags preset under USER_TAGS, using the same steps as the helper
        /// above.
        /// </summary>
        private void CreateUserTagsDefaultPreset()
        {
            Preset pofProfile = NovaUtil.GetDefaultPresetByComponent(new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"));

            UserTagsPreset uTagsDefPreset = new UserTagsPreset();
            uTagsDefPreset.IsDefault = true;
            uTagsDefPreset.IsPrivate = false;
            uTagsDefPreset.Creator = PresetCreator.User;
            uTagsDefPreset.Id = Guid.NewGuid();
            uTagsDefPreset.Default();

            pofProfile.AddReference(Semantics.USER_TAGS, uTagsDefPreset);

            NovaUtil.Instance.SavePreset(pofProfile, true);
            NovaUtil.Instance.SavePreset(uTagsDefPreset);
        }

        /// <summary>
        /// Adds a default merge preset under MERGE, using the same steps as the helper above.
        /// </summary>
        private void CreateMergeDefaultPreset()
        {
            Preset pofProfile = NovaUtil.GetDefaultPresetByComponent(new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"));

            MergePreset mDefPreset = new MergePreset();
            mDefPreset.IsDefault = true;
            mDefPreset.IsPrivate = false;
            mDefPreset.Creator = PresetCreator.User;
            mDefPreset.Id = Guid.NewGuid();
            mDefPreset.Default();

            pofProfile.AddReference(Semantics.MERGE, mDefPreset);

            NovaUtil.Instance.SavePreset(pofProfile, true);
            NovaUtil.Instance.SavePreset(mDefPreset);
        }

        /// <summary>
        /// Seeds the default preset tree for this OEM through the service, but only when no default
        /// profile exists yet, so an existing database is left untouched. The profile's own
        /// sub-presets are built and saved first. The helpers then attach the remaining areas to
        /// that saved profile. Any exception is logged and reported, and start-up continues.
        /// </summary>
        private void CreateDefaults()
        {
            WAFService.WAFServiceContract wcCF;

            if (Port != null && Port != String.Empty)
            {
                // Another fresh client with the same endpoint rules as in OnStartup.
                wcCF = new WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", RemoteAddress);
            }
            else
            {
                wcCF = new WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            try
            {
                // The default-profile check is made per OEM; when a default already exists,
                // nothing below runs.
                if (!wcCF.CheckDefaultPreset(new NovaProfileComponent().GUID, OEMID))
                {
                    #region create default presets
                    NovaProfilePreset poPreset = new NovaProfilePreset();
                    poPreset.IsDefault = true;
                    // The only preset marked as root; the other defaults hang below it.
                    poPreset.IsRoot = true;
                    poPreset.IsPrivate = false;
                    poPreset.Creator = PresetCreator.User;
                    poPreset.Id = Guid.NewGuid();
                    poPreset.Default();


                    BordersPreset borderPreset = new BordersPreset();
                    borderPreset.IsDefault = true;
                    borderPreset.IsPrivate = false;
                    borderPreset.Creator = PresetCreator.User;
                    borderPreset.Id = Guid.NewGuid();
                    borderPreset.Default();

                    LinksPreset linksPreset = new LinksPreset();
                    linksPreset.IsDefault = true;
                    linksPreset.IsPrivate = false;
                    linksPreset.Creator = PresetCreator.User;
                    linksPreset.Id = Guid.NewGuid();
                    linksPreset.Default();


                    AdvancedOptionsPreset aoPreset = new AdvancedOptionsPreset();
                    aoPreset.IsDefault = true;
                    aoPreset.IsPrivate = false;
                    aoPreset.Creator = PresetCreator.User;
                    aoPreset.Id = Guid.NewGuid();
                    aoPreset.Default();

                    AfterSaveActionPreset asaPreset = new AfterSaveActionPreset();
                    asaPreset.IsDefault = true;
                    asaPreset.IsPrivate = false;
                    asaPreset.Creator = PresetCreator.User;
                    asaPreset.Id = Guid.NewGuid();
                    asaPreset.Default();

                    BookmarksPreset bPreset = new BookmarksPreset();
                    bPreset.IsDefault = true;
                    bPreset.IsPrivate = false;
                    bPreset.Creator = PresetCreator.User;
                    bPreset.Id = Guid.NewGuid();
                    bPreset.Default();

                    ContentCompressionPreset ccPreset = new ContentCompressionPreset();
                    ccPreset.IsDefault = true;
                    ccPreset.IsPrivate = false;
                    ccPreset.Creator = PresetCreator.User;
                    ccPreset.Id = Guid.NewGuid();
                    ccPreset.Default();


                    DocumentInfoPreset diPreset = new DocumentInfoPreset();
                    diPreset.IsDefault = true;
                    diPreset.IsPrivate = false;
                    diPreset.Creator = PresetCreator.User;
                    diPreset.Id = Guid.NewGuid();
                    diPreset.Default();

                    FontsPreset fontsPreset = new FontsPreset();
                    fontsPreset.IsDefault = true;
                    fontsPreset.IsPrivate = false;
                    fontsPreset.Creator = PresetCreator.User;
                    fontsPreset.Id = Guid.NewGuid();
                    fontsPreset.Default();

                    ImageConversionPreset icPreset = new ImageConversionPreset();
                    icPreset.IsDefault = true;
                    icPreset.IsPrivate = false;
                    icPreset.Creator = PresetCreator.User;
                    icPreset.Id = Guid.NewGuid();
                    icPreset.Default();

                    ImageDownsamplingPreset idPreset = new ImageDownsamplingPreset();
                    idPreset.IsDefault = true;
                    idPreset.IsPrivate = false;
                    idPreset.Creator = PresetCreator.User;
                    idPreset.Id = Guid.NewGuid();
                    idPreset.Default();

                    ImageWatermarksPreset imgwPreset = new ImageWatermarksPreset();
                    imgwPreset.IsDefault = true;
                    imgwPreset.IsPrivate = false;
                    imgwPreset.Creator = PresetCreator.User;
                    imgwPreset.Id = Guid.NewGuid();
                    imgwPreset.Default();

                    OverlaysPreset ovrPreset = new OverlaysPreset();
                    ovrPreset.IsDefault = true;
                    ovrPreset.IsPrivate = false;
                    ovrPreset.Creator = PresetCreator.User;
                    ovrPreset.Id = Guid.NewGuid();
                    ovrPreset.Default();

                    SaveOptionsPreset soPreset = new SaveOptionsPreset();
                    soPreset.IsDefault = true;
                    soPreset.IsPrivate = false;
                    soPreset.Creator = PresetCreator.User;
                    soPreset.Id = Guid.NewGuid();
                    soPreset.Default();

                    SecurityPreset secPreset = new SecurityPreset();
                    secPreset.IsDefault = true;
                    secPreset.IsPrivate = false;
                    secPreset.Creator = PresetCreator.User;
                    secPreset.Id = Guid.NewGuid();
                    secPreset.Default();

                    SignaturesPreset signPreset = new SignaturesPreset();
                    signPreset.IsDefault = true;
                    signPreset.IsPrivate = false;
                    signPreset.Creator = PresetCreator.User;
                    signPreset.Id = Guid.NewGuid();
                    signPreset.Default();

                    TextWatermarksPreset txtwmkPreset = new TextWatermarksPreset();
                    txtwmkPreset.IsDefault = true;
                    txtwmkPreset.IsPrivate = false;
                    txtwmkPreset.Creator = PresetCreator.User;
                    txtwmkPreset.Id = Guid.NewGuid();
                    txtwmkPreset.Default();

                    ViewerOptionsPreset viewoptPreset = new ViewerOptionsPreset();
                    viewoptPreset.IsDefault = true;
                    viewoptPreset.IsPrivate = false;
                    viewoptPreset.Creator = PresetCreator.User;
                    viewoptPreset.Id = Guid.NewGuid();
                    viewoptPreset.Default();


                    ContentPreset cnPreset = new ContentPreset();
                    cnPreset.IsDefault = true;
                    cnPreset.IsPrivate = false;
                    cnPreset.Creator = PresetCreator.User;
                    cnPreset.Id = Guid.NewGuid();
                    cnPreset.IsTemporary = true;
                    cnPreset.Default();

                    LayoutsPreset layPreset1 = new LayoutsPreset();
                    layPreset1.IsDefault = true;
                    layPreset1.IsPrivate = false;
                    // The only preset here with Creator Vendor; the other defaults are
                    // user-created.
                    layPreset1.Creator = PresetCreator.Vendor;
                    layPreset1.Id = Guid.NewGuid();
                    layPreset1.IsTemporary = true;
                    layPreset1.Default();
                    // Width 210000 and height 297000 in the layout's own units, so the default
                    // form is taller than wide.
                    layPreset1.FormWidth = 210000;
                    layPreset1.FormHeight = 297000;

                    BordersPreset border1Preset = new BordersPreset();
                    border1Preset.IsDefault = true;
                    border1Preset.IsPrivate = false;
                    border1Preset.Creator = PresetCreator.User;
                    border1Preset.Id = Guid.NewGuid();
                    border1Preset.Default();

                    AfterSaveCopyPreset copyPrClsPreset = new AfterSaveCopyPreset();
                    copyPrClsPreset.IsDefault = true;
                    copyPrClsPreset.IsPrivate = false;
                    copyPrClsPreset.Creator = PresetCreator.User;
                    copyPrClsPreset.Id = Guid.NewGuid();
                    copyPrClsPreset.Default();

                    AfterSaveDeletePreset delPrClsPreset = new AfterSaveDeletePreset();
                    delPrClsPreset.IsDefault = true;
                    delPrClsPreset.IsPrivate = false;
                    delPrClsPreset.Creator = PresetCreator.User;
                    delPrClsPreset.Id = Guid.NewGuid();
                    delPrClsPreset.Default();

                    EmailMapiPreset emailPreset = new EmailMapiPreset();
                    emailPreset.IsDefault = true;
                    emailPreset.IsPrivate = false;
                    emailPreset.Creator = PresetCreator.User;
                    emailPreset.Id = Guid.NewGuid();
                    emailPreset.Default();

                    EmailSmtpPreset emailSmtpPreset = new EmailSmtpPreset();
                    emailSmtpPreset.IsDefault = true;
                    emailSmtpPreset.IsPrivate = false;
                    emailSmtpPreset.Creator = PresetCreator.User;
                    emailSmtpPreset.Id = Guid.NewGuid();
                    emailSmtpPreset.Default();

                    ActionPreset aPreset = new ActionPreset();
                    aPreset.IsDefault = true;
                    aPreset.IsPrivate = false;
                    aPreset.Creator = PresetCreator.User;
                    aPreset.Id = Guid.NewGuid();
                    aPreset.Default();
                    #endregion

                    #region preset hierarcy

                    // The deepest branch runs profile → CONTENT → content → LAYOUT → layout →
                    // BORDER → border; links carry a border of their own.
                    linksPreset.AddReference(Semantics.BORDER, borderPreset);
                    
                    poPreset.AddReference(Semantics.LINK, linksPreset);
                    poPreset.AddReference(Semantics.VIEWER_OPTION, viewoptPreset);
                    // The run default stays the Run area's own: a profile's run steps are actions (CreateActionsDefaults).
                    poPreset.AddReference(Semantics.ADVANCED_OPTION, aoPreset);
                    poPreset.AddReference(Semantics.CONTENT_COMPRESSION, ccPreset);
                    poPreset.AddReference(Semantics.DOCUMENT_INFO, diPreset);
                    poPreset.AddReference(Semantics.IMAGE_CONVERSION, icPreset);
                    poPreset.AddReference(Semantics.IMAGE_DOWNSAMPLING, idPreset);
                    poPreset.AddReference(Semantics.SAVE, soPreset);
                    poPreset.AddReference(Semantics.SECURITY, secPreset);
                    poPreset.AddReference(Semantics.FONT, fontsPreset);
                    poPreset.AddReference(Semantics.BOOKMARKS, bPreset);
                    poPreset.AddReference(Semantics.CONTENT, cnPreset);
                    cnPreset.AddReference(Semantics.LAYOUT, layPreset1);
                    layPreset1.AddReference(Semantics.BORDER, border1Preset);

                    #endregion
                    #region save default presets
                    // Child presets are saved before the presets that reference them (border
                    // before links, border1 and content before the profile).
                    NovaUtil.Instance.SavePreset(borderPreset);
                    NovaUtil.Instance.SavePreset(linksPreset, true);               
                    NovaUtil.Instance.SavePreset(viewoptPreset);
                    NovaUtil.Instance.SavePreset(asaPreset);
                    NovaUtil.Instance.SavePreset(aoPreset);
                    NovaUtil.Instance.SavePreset(ccPreset);
                    NovaUtil.Instance.SavePreset(diPreset);
                    NovaUtil.Instance.SavePreset(icPreset);
                    NovaUtil.Instance.SavePreset(idPreset);
                    NovaUtil.Instance.SavePreset(soPreset);
                    NovaUtil.Instance.SavePreset(secPreset);
                    NovaUtil.Instance.SavePreset(fontsPreset);
                    NovaUtil.Instance.SavePreset(bPreset);
                    NovaUtil.Instance.SavePreset(cnPreset, true);
                    NovaUtil.Instance.SavePreset(border1Preset);
                    NovaUtil.Instance.SavePreset(aPreset);
                    NovaUtil.Instance.SavePreset(poPreset, true);
                    // These presets are saved with no reference from the profile.
                    NovaUtil.Instance.SavePreset(imgwPreset, true);
                    NovaUtil.Instance.SavePreset(txtwmkPreset, true);
                    NovaUtil.Instance.SavePreset(ovrPreset, true);
                    NovaUtil.Instance.SavePreset(signPreset, true);
                    NovaUtil.Instance.SavePreset(copyPrClsPreset, true);
                    NovaUtil.Instance.SavePreset(delPrClsPreset, true);
                    NovaUtil.Instance.SavePreset(emailPreset, true);
                    NovaUtil.Instance.SavePreset(emailSmtpPreset, true);
                    #endregion

                    // The areas not made above get their defaults from their helpers. The other
                    // helpers repeat presets made above; the e-mail OAuth default is the service's.
                    CreateActionsDefaults();
                    // These helpers run inside the same try, so an exception in any one of them
                    // skips the remaining ones and lands in the catch below.
                    CreateEmailOutlookDefaultPresets();
                    CreateFTPDefaultPresets();
                    CreateDocumentRightsDefaultPreset();
                    CreateMetadataDefaultPreset();
                    CreateSaveRulesDefaultPreset();
                    CreateUserTagsDefaultPreset();
                    CreateMergeDefaultPreset();
                }
            }
            catch(Exception ex)
            {
                // Only logged and reported; the caller goes on with start-up, and the dialog is
                // placed at the saved window position.
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "CreateDefaults: Exception caught - " + ex.Message);
                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["ServerConnectionErrorMessage"].ToString(), Top = UserPrefs.WindowTop, Left = UserPrefs.WindowLeft}.ShowDialog();
            }
        }

        /// <summary>
        /// Wires and prepares every view that has a tab. adminMode adds the admin tools and, for
        /// local printers, the bulk profile menu items. The try sits outside the loop, so an
        /// exception in one view stops the views after it, and the failure is only logged.
        /// </summary>
        private void CreateComponents(MainWindow w, bool adminMode)
        {
            try
            {
                foreach (NovaView nv in NovaUtil.Instance.Views.Values)
                {
                    // Views with a TabIndex of -1 or lower are skipped entirely.
                    if (nv.TabIndex > -1)
                    {
                        // The window's handlers are hooked before InitComponents, so changes
                        // raised during initialization already reach the window.
                        nv.GuiHandler.PreModifyHandler = w.ModifyChanged;
                        nv.GuiHandler.ChangedValueHandler = w.AddContextMenuHandler;
                        nv.GuiHandler.InitComponents(true);
                        nv.GuiHandler.ApplyComponent();
                        nv.GuiHandler.ApplyRestrictions(null);

                        // At start-up VendorMode has already been reset after CreateDefaults, so
                        // this takes the hide branch.
                        if (VendorMode)
                        {
                            nv.GuiHandler.ShowAdminDefault();
                        }
                        else
                        {
                            nv.GuiHandler.HideAdminDefault();
                        }

                        if (adminMode)
                        {
                            nv.GuiHandler.ShowAdminTools();

                            // For remote printers the delete-all, import and export items keep
                            // whatever visibility they already had.
                            if (!Remote)
                            {
                                w.DeleteAllProfilesMenuItem.Visibility = Visibility.Visible;
                                w.ImportProfilesMenuItem.Visibility = Visibility.Visible;
                                w.ImportProfilesSeparator.Visibility = Visibility.Visible;
                                w.ExportProfilesMenuItem.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "CreateComponents: Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Publishes the process working directory, with a trailing backslash, as "guiPath"; it
        /// depends on how the tool was launched, not on where the executable lives.
        /// </summary>
        private void SetGuiPath()
        {
            String guiPath = System.IO.Directory.GetCurrentDirectory() + "\\";

            WAFramework.WafGlobalInformation.Instance.SetValue("guiPath", guiPath);
        }
    }
}
