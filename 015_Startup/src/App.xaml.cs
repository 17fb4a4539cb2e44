/*
 * Starts the WPF application: OnStartup reads the command-line switches, sets up logging, the
 * language, a tab-change window message and user preferences, and then calls the base method,
 * which raises the Startup event. Application_Startup builds the main window and uses its
 * single-client state to choose between two paths. A first instance runs the edition, activation
 * and license-key checks and may launch ActivationClient. It then either shows the window on the
 * requested tab or shows an error and exits. A second instance broadcasts the requested tab,
 * brings the other instance's window to the front and exits. FileInfo is a separate bindable
 * record that raises PropertyChanged from each setter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using CustomControls;
using Microsoft.WindowsAPICodePack.Taskbar;
using Ops;
using Telemetry;

namespace Startup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Stays empty when no /oem= switch is given. It is then passed as-is to every settings
        /// lookup, to the window-message name and to the files path.
        /// </summary>
        private string OEMID = string.Empty;
        /// <summary>
        /// Holds -1 when no valid /tab= switch was seen. Only values above 0 select a tab, and they
        /// count from 1.
        /// </summary>
        private int startTab = -1;

        public static UserPreferences UserPrefs;
        /// <summary>
        /// Static and checked in Application_Startup. When it is true, the first instance logs a
        /// warning and exits instead of showing the window.
        /// </summary>
        public static bool licenseFailed;
        /// <summary>
        /// Built by appending each argument plus a space, then trimmed in OnStartup. For example,
        /// /oem=A and /tab=2 give "/oem=A /tab=2".
        /// </summary>
        public static string commandLine;
        public static uint WM_CHANGE_TAB;
        
        public static bool IsTrial;
        private string FilesPath;
        /// <summary>
        /// With a null class name, FindWindow matches a top-level window by its title alone and
        /// returns IntPtr.Zero when none matches.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public enum Languages
        {
            All,
            List
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args != null)
            {
                // Arguments are handled in order. A /close switch exits at once, so any argument
                // after it is never read.
                foreach (string arg in e.Args)
                {
                    commandLine += arg + " ";
                    if (arg.StartsWith("/oem="))
                    {
                        // The prefix check guarantees that '=' sits right after "oem", so this
                        // keeps the rest of the argument: "/oem=XYZ" gives "XYZ".
                        OEMID = arg.Substring(arg.IndexOf('=') + 1);
                    }
                    else if (arg.StartsWith("/close"))
                    {
                        Environment.Exit(0);
                    }
                    else if (arg.StartsWith("/tab="))
                    {
                        try
                        {
                            // Text that is not a number, such as "/tab=x" or an empty "/tab=",
                            // throws here. The error is swallowed and startTab keeps its previous
                            // value.
                            startTab = Convert.ToInt32(arg.Substring(arg.IndexOf('=') + 1));
                        }
                        catch
                        {
                        }
                    }
                }
            }

            LogMonitor = new ServiceClient.LogRegistryMonitor();
            // When no arguments were given, commandLine is still null here and becomes an empty
            // string.
            commandLine = (commandLine ?? string.Empty).Trim();

            Version version = Assembly.GetEntryAssembly().GetName().Version;
            ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "OnStartup : Startup version: " + version.Major + "." + version.Minor + "." + version.Build);
            // Only the major number is kept, as text, for example "11". It later forms part of
            // FilesPath and is compared with the KPV setting.
            MajorVersion = version.Major.ToString();
            UtilOps.SetLanguage(OEMID, "Resources.xaml", UtilOps.GetKey(OEMID, "KLG", FileType.Settings, null, false));
            // The message name includes OEMID, so the running instance and a second launch with
            // the same /oem= value build the same name.
            WM_CHANGE_TAB = MessageHelper.RegisterWindowMessage(OEMID + "StartupChangeTab");
            UserPrefs = new UserPreferences();
            // Called last, so the Startup event handlers see OEMID, LogMonitor, MajorVersion,
            // WM_CHANGE_TAB and UserPrefs already set.
            base.OnStartup(e);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Declared outside the try block so the catch can tell whether a window was created,
            // whether it is visible and whether its single-client hold must be released.
            MainWindow mainWindow = null;
            try
            {
                mainWindow = new MainWindow(OEMID);
                // The MainWindow constructor has already set existingClient. When it is true, this
                // process is a second launch and takes the else branch below.
                if (!mainWindow.singleClient.existingClient)
                {
                    IsTrial = UtilOps.GetKey(OEMID, "KTR", FileType.Settings, null, false) == "1";
                    // The path ends with a backslash, so file names can be appended directly. It
                    // is built from CommonApplicationData, a fixed subfolder that includes
                    // MajorVersion, and OEMID.
                    FilesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + App.MajorVersion + "\\" + OEMID + "\\";

                    string g = UtilOps.GetKey(OEMID, "KOV", FileType.Settings, null, false);

                    // Only editions that are not OEM, SDK or freeware run the activation checks.
                    // The other editions instead must match the licensed major version.
                    if (!mainWindow.isOEMEdition && !mainWindow.isSDKEdition && !mainWindow.isFreewareEdition)
                    {
                        // Activation handling runs when the KOV setting is missing, empty or "1",
                        // or when the product is a trial.
                        if (string.IsNullOrEmpty(g) || g == "1" || IsTrial)
                        {
                            // An activation INI file in FilesPath takes precedence.
                            // Auto-activation is launched and the reactivation check is skipped.
                            if (File.Exists(FilesPath + ActivationCodes.INI_FILE_NAME))
                            {
                                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Application_Startup: Check is autoactivation is needed)");
                                UtilOps.StartApplication(OEMID, "ActivationClient", -1, " /autoact /source=StartupAutoactivation", true, true);
                            }
                            else
                            {
                                string forceReactivationKeyValue = UtilOps.GetKey(OEMID, "KRC", FileType.Settings);
                                // A missing setting counts as consent here, the same as "1".
                                if (forceReactivationKeyValue == string.Empty || forceReactivationKeyValue == "1")
                                {
                                    if (File.Exists(FilesPath + OEMID + ".act") || UtilOps.HasRegistrationInfoInRegistry())
                                    {
                                        // Through DidCheckToday, the silent reactivation runs at
                                        // most once per day for existing registration data.
                                        if (!UtilOps.DidCheckToday("Activation"))
                                        {
                                            UtilOps.StartApplication(OEMID, "ActivationClient", -1, " /silent /forceReactivation /source=StartupCheckSilentReactivation /showError", true, true);
                                        }
                                    }
                                }
                            }
                            // Runs after any ActivationClient launch above, whichever branch was
                            // taken.
                            mainWindow.CheckActivationState();
                        }
                    }
                    else
                    {
                        // Compares the KPV setting with the running major version. For example,
                        // KPV "10" against MajorVersion "11" shows the error and exits.
                        if (UtilOps.GetKey(OEMID, "KPV", FileType.Settings, null, false) != MajorVersion) // Different version license, so quit product
                        {
                            ResourceDictionary resource = new ResourceDictionary();
                            resource.Source = new Uri("/Startup;component/resources.xaml", UriKind.RelativeOrAbsolute);

                            MessageBoxWindow.MessageType messageType = MessageBoxWindow.MessageType.Error;
                            MessageBoxWindow.BoxType boxType = MessageBoxWindow.BoxType.OK;
                            var messageBox = new MessageBoxWindow(messageType, boxType);
                            messageBox.MessageCaption = string.Format(resource["MainWindowTitle"].ToString(), string.Empty, string.Empty);
                            messageBox.MessageText = resource["InvalidLic"].ToString();
                            messageBox.Icon = mainWindow.Icon;
                            messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            messageBox.ShowDialog();
                            mainWindow.singleClient.releaseMutex();
                            mainWindow.Close();
                            Environment.Exit(0);
                        }
                    }
                    // Any value other than "1", including a missing setting, shows the error box
                    // and ends the process.
                    if (UtilOps.GetKey(OEMID, "pdfGettingStarted", FileType.Settings) != "1")
                    {
                        ResourceDictionary resource = new ResourceDictionary();
                        resource.Source = new Uri("/Startup;component/resources.xaml", UriKind.RelativeOrAbsolute);
                        ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "Application_Startup: Printers Management is not allowed for this license key");

                        MessageBoxWindow.MessageType messageType = MessageBoxWindow.MessageType.Error;
                        MessageBoxWindow.BoxType boxType = MessageBoxWindow.BoxType.OK;
                        var messageBox = new MessageBoxWindow(messageType, boxType);
                        messageBox.MessageCaption = string.Format(resource["MainWindowTitle"].ToString(), string.Empty, string.Empty);
                        messageBox.MessageText = resource["NoGettingStartedFeature"].ToString();
                        messageBox.Icon = mainWindow.Icon;
                        messageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        messageBox.ShowDialog();
                        mainWindow.singleClient.releaseMutex();
                        mainWindow.Close();
                        Environment.Exit(0);
                    }
                    if (!licenseFailed)
                    {
                        // The KMI setting must equal the OEMID given on the command line. With no
                        // /oem= switch, that means the setting must be empty.
                        if (UtilOps.GetKey(OEMID, "KMI", FileType.Settings, null, false) != this.OEMID) // Invalid license, so quit product
                        {
                            ResourceDictionary resource = new ResourceDictionary();
                            resource.Source = new Uri("/Startup;component/resources.xaml", UriKind.RelativeOrAbsolute);

                            MessageBoxWindow.MessageType messageType = MessageBoxWindow.MessageType.Error;
                            MessageBoxWindow.BoxType boxType = MessageBoxWindow.BoxType.OK;
                            var messageBox = new MessageBoxWindow(messageType, boxType);
                            messageBox.MessageCaption = string.Format(resource["MainWindowTitle"].ToString(), string.Empty, string.Empty);
                            messageBox.MessageText = resource["InvalidLic"].ToString();
                            messageBox.Icon = mainWindow.Icon;
                            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            messageBox.ShowDialog();

                            mainWindow.singleClient.releaseMutex();
                            mainWindow.Close();

                            Environment.Exit(0);
                        }
                        // Init runs before isAppLoading is cleared and before ControlsManagement
                        // is attached, so handlers added here do not see the loading phase.
                        mainWindow.Init();
                        mainWindow.isAppLoading = false;
                        // The second argument is true only when the KST setting is "1".
                        mainWindow.controlsManagement = new ControlsManagement(mainWindow, Convert.ToBoolean(UtilOps.GetKey(OEMID, "KST", FileType.Settings, null, false) == "1"), true);
                        mainWindow.controlsManagement.AddWindowEventHandlers(mainWindow, true);

                        mainWindow.Show();
                        try
                        {
                            // Placed after Show because WindowInteropHelper.Handle is zero until
                            // the window has been shown. Taskbar errors are ignored so that
                            // startup continues.
                            TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new WindowInteropHelper(mainWindow).Handle, OEMID);
                        }
                        catch
                        {
                        }
                        if (startTab > 0)
                        {
                            // The /tab= value counts from 1, so /tab=1 selects index 0 and /tab=3
                            // selects index 2.
                            mainWindow.MainTabControl.SelectedIndex = startTab - 1;
                        }
                    }
                    else
                    {
                        ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "Application_Startup: Printers Management is not allowed for this license key");
                        Environment.Exit(0);                      
                    }
                }
                else
                {
                    // Bringing to front the already working instance of the app (same OEMID type as this one)
                    ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "OnStartup: Bringing to front the already existing instance of this application");
                    // Matches by process name only, so the first other process with that name is
                    // used.
                    Process[] processes = Process.GetProcessesByName("Startup");
                    int currentId = Process.GetCurrentProcess().Id;
                    Process other = Array.Find(processes, p => p.Id != currentId);
                    if (other != null)
                    {
                        // The window is looked up by the title of the first other process named
                        // "Startup".
                        IntPtr MyWindow = FindWindow(null, other.MainWindowTitle);
                        // Broadcast to all top-level windows, with startTab as wParam, so the
                        // running instance can switch tabs. A value of -1 is sent when no /tab=
                        // switch was given.
                        MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, App.WM_CHANGE_TAB, startTab, 0);
                        MessageHelper.SetWindowPos(MyWindow, MessageHelper.HWND_TOP, 0, 0, 0, 0, MessageHelper.NOSIZE | MessageHelper.NOMOVE | MessageHelper.SHOWWINDOW);
                        MessageHelper.ShowWindow(MyWindow, MessageHelper.ShowWindowCommands.Restore);
                        MessageHelper.SetForegroundWindow(MyWindow);
                    }
                    // Runs whether or not another process was found, so a second launch never
                    // shows its own window.
                    Environment.Exit(0);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged, with their message and no stack trace. If no window is
                // shown, the app exits.
                ServiceClient.Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "Application_Startup: error - " + ex.Message);
                if (mainWindow == null || !mainWindow.IsVisible)
                {
                    // The hold is released only when this process owns it. When the window is
                    // already visible, the error is logged and the app keeps running.
                    if (mainWindow != null && mainWindow.singleClient != null && !mainWindow.singleClient.existingClient)
                        mainWindow.singleClient.releaseMutex();
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Assigned at the start of OnStartup's main steps, before any log call in this class uses
        /// it.
        /// </summary>
        public static ServiceClient.LogRegistryMonitor LogMonitor;
        public static string MajorVersion;
    }

    /// <summary>
    /// Inside namespace Startup, the plain name FileInfo resolves to this class and not to
    /// System.IO.FileInfo. Code here that needs the file-system type must qualify it.
    /// </summary>
    public class FileInfo : System.ComponentModel.INotifyPropertyChanged
    {
        private string fileName;
        private bool toBeUsed;
        private bool exists;
        private bool addSubfolders;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // When nothing is subscribed, the event is null and no notification is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each setter stores the value and then raises PropertyChanged with its own property name,
        /// even when the new value equals the old one.
        /// </summary>
        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value; OnPropertyChanged("FileName");
            }
        }
        public bool ToBeUsed
        {
            get => toBeUsed;
            set
            {
                toBeUsed = value; OnPropertyChanged("ToBeUsed");
            }
        }
        public bool Exists
        {
            get => exists;
            set
            {
                exists = value; OnPropertyChanged("Exists");
            }
        }
        public bool AddSubfolders
        {
            get => addSubfolders;
            set
            {
                addSubfolders = value; OnPropertyChanged("AddSubfolders");
            }
        }
    }
}
