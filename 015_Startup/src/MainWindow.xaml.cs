/*
 * Runs one window per OEM and major version. The constructor claims that slot through SingleClient
 * and returns with nothing else set if another instance holds it; otherwise it reads the OEM's
 * customization keys and builds the shared service client, moved to the registry's ServicePort
 * when one is set. CheckActivationState can end the process or set App.licenseFailed. Init fills
 * the printer list, macro delimiters and Tools control from the statics the constructor set. The
 * printing settings button edits the shared SettingsViewModel in a dialog and saves its choice,
 * and WndProc lets a later start switch the tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using ActivationClientLibrary;
using CryptUtil;
using Microsoft.Win32;
using NovaPDFUtils.NovaUtil;
using Ops;
using ServiceClient.WAFService;
using Telemetry;

namespace Startup
{
    /// <summary>
    /// The program's window: the printing settings of the OEM's printers (PrintingSettingsWindow),
    /// the Tools and About pages. One runs per OEM; a later start only asks it for its tab.
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        /// <summary>
        /// Set once by the constructor to the client it settles on, then lent to the Tools control
        /// and the activation window.
        /// </summary>
        public static WAFServiceContract Client;
        public static string OemID;
        /// <summary>The WAF service's port, handed on to the Profile Manager.</summary>
        public static int Port = -1;
        public static ResourceDictionary _resources;
        public static string ProductName;

        /// <summary>
        /// Named oem + "Startup" + major version, so one instance runs per OEM and major version.
        /// CheckActivationState releases its mutex before exiting the process.
        /// </summary>
        public SingleClient singleClient;
        /// <summary>
        /// Each is true only when its customization key reads exactly "1".
        /// </summary>
        public bool isOEMEdition, isSDKEdition, isFreewareEdition;
        /// <summary>True while the program itself sets its controls, which are no user actions.</summary>
        public bool isAppLoading = true;
        /// <summary>
        /// Handed to the Tools control in OnSourceInitialized and to each printing settings window,
        /// so it has to be set before the window's handle is created.
        /// </summary>
        public ControlsManagement controlsManagement;

        /// <summary>The service's address when the registry's ServicePort replaces the configured port.</summary>
        private string remoteAddress;
        /// <summary>The OEM's printers: name, and GUID without braces, as the service keys a printer's data.</summary>
        private readonly Dictionary<string, string> printers = new Dictionary<string, string>();
        /// <summary>
        /// One instance serves every printing settings dialog, so the macro delimiters from Init
        /// and the last dialog's values carry over to the next dialog.
        /// </summary>
        private readonly SettingsViewModel settings = new SettingsViewModel();

        public MainWindow(string oem)
        {
            // When another instance already runs, the window is left without components, OemID or
            // Client; callers can tell this from singleClient.existingClient.
            singleClient = new SingleClient(oem + "Startup" + App.MajorVersion);
            if (singleClient.existingClient)
                return;

            OemID = oem;
            _resources = new ResourceDictionary { Source = new Uri("/Startup;component/resources.xaml", UriKind.RelativeOrAbsolute) };
            ProductName = UtilOps.GetKey(oem, "CPN", FileType.CTM);
            isSDKEdition = UtilOps.GetKey(oem, "CEK", FileType.CTM) == "1";
            isOEMEdition = UtilOps.GetKey(oem, "CEO", FileType.CTM) == "1";
            isFreewareEdition = UtilOps.GetKey(oem, "CFR", FileType.CTM) == "1";
            InitializeComponent();
            // The resource is a format string: the product name fills its first placeholder and
            // the major version its second.
            Title = string.Format(_resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion);

            // The configured endpoint, on the registry's ServicePort when the installation set one.
            var client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            // The key's last segment is the folder name that Path.GetDirectoryName yields for the
            // OEM folder, e.g. "Product" for a path ending in Product\Oem. Registry.GetValue gives
            // null when the key or value is absent, which keeps the configured endpoint.
            object servicePort = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Prilaria\" + Path.GetFileName(Path.GetDirectoryName(UtilOps.GetOemFolder(oem))), "ServicePort", null);
            if (servicePort != null)
            {
                remoteAddress = new UriBuilder(client.Endpoint.Address.Uri) { Port = Convert.ToInt32(servicePort) }.Uri.ToString();
                client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", remoteAddress);
            }
            // Read from the client actually kept, so Port follows ServicePort when that is set;
            // otherwise remoteAddress stays null.
            Port = client.Endpoint.Address.Uri.Port;
            Client = client;
        }

        /// <summary>Fills the pages, once the licence checks have let the program start.</summary>
        public void Init()
        {
            // Keys are printer names, so a repeated name keeps the last GUID. Braces are trimmed,
            // so "{AB-12}" becomes "AB-12".
            foreach (string printer in PrinterUtils.GetPrinters().Where(p => PrinterUtils.IsPrinterOemId(p, OemID)))
                printers[printer] = PrinterUtils.GetPrinterGUID(printer).Trim('{', '}');
            PrintersComboBox.ItemsSource = printers.Keys;
            // With no matching printer nothing gets selected, and the printing settings button
            // then does nothing.
            PrintersComboBox.SelectedIndex = 0;

            string macroStart = UtilOps.GetKey(OemID, "CMS", FileType.CTM), macroEnd = UtilOps.GetKey(OemID, "CME", FileType.CTM);
            // The two delimiters are set together, and only when neither reads as an empty string.
            if (macroStart != string.Empty && macroEnd != string.Empty)
            {
                settings.Macros["macroStart"] = macroStart;
                settings.Macros["macroEnd"] = macroEnd;
            }

            // This is a separate collection of the names; SelectedPrinter is null when there are
            // none.
            toolsControl.Printers = new ObservableCollection<string>(printers.Keys);
            toolsControl.SelectedPrinter = toolsControl.Printers.FirstOrDefault();
            toolsControl.Client = Client;
            toolsControl.OemID = OemID;
            toolsControl.Port = Port;
            toolsControl.ParentWindow = this;
            toolsControl.SendTelemetry = true;
        }

        /// <summary>
        /// Asks the activation window, silently, for the licence's state. A failing state shows that
        /// window; App.licenseFailed then stays set unless what the user does there ends the failure.
        /// </summary>
        public void CheckActivationState()
        {
            var window = new ActivationClientLibrary.MainWindow("StartupCheckActivationState");
            // SingleInstance false means another activation window is already open.
            if (!window.SingleInstance)
            {
                // Another activation window is open: without a licence file the program ends.
                window.Close();
                // With a licence file present the check is skipped and App.licenseFailed keeps its
                // value.
                if (!UtilOps.HasFile(OemID, FileType.License))
                {
                    // The mutex is released first so that a later start can become the running
                    // instance.
                    singleClient.releaseMutex();
                    Close();
                    Environment.Exit(0);
                }
                return;
            }

            var viewModel = (ActivationViewModel)window.DataContext;
            viewModel.Oem = OemID;
            viewModel.LoadCTMData(OemID);
            window.StartGUI = false;
            window.CalledBySetup = false;
            window.Client = Client;
            window.ShowError = true;
            // SilentRun is static on the activation window class, so it stays set for later
            // windows in this process.
            ActivationClientLibrary.MainWindow.SilentRun = true;
            window.CheckState(false);
            if (IsFailing(viewModel.State))
            {
                window.UpdateControls();
                window.ShowDialog();
                // The state is checked again after the dialog closes, so App.licenseFailed
                // reflects what the user did there.
                window.CheckState(false);
                App.licenseFailed = IsFailing(viewModel.State);
            }
            else
            {
                // A passing state closes the window without showing it, releasing its
                // single-instance mutex first.
                window.singleClient.releaseMutex();
                window.Close();
            }
        }

        private static bool IsFailing(States state)
        {
            // Six states pass: active, valid, magazine-active, trial, magazine with another active
            // trial, and grace-period. Any other value of States fails.
            return state != States.ActiveLicense && state != States.ValidLicense && state != States.ActiveLicenseMagazine &&
                state != States.ActiveTrial && state != States.MagazineWithOtherActiveTrial && state != States.GracePeriodLicense;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook can only be added here, once the window has its HwndSource.
            toolsControl.ctrlMng = controlsManagement;
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
        }

        /// <summary>A later start of the program asks here for its /tab (App.WM_CHANGE_TAB, wParam the tab counted from 1).</summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // wParam counts tabs from 1, so 2 selects index 1, the second tab; zero or negative
            // values are ignored. handled stays false, so default handling still sees the message.
            if ((uint)msg == App.WM_CHANGE_TAB && (int)wParam > 0)
                MainTabControl.SelectedIndex = (int)wParam - 1;
            return IntPtr.Zero;
        }

        private void PrintingSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            string printer = PrintersComboBox.SelectedItem as string;
            if (printer == null)
                return;
            // The service keys printer data by the GUID without braces, so that form is passed on.
            var window = new PrintingSettingsWindow(printer, printers[printer], Icon, settings, controlsManagement) { Owner = this };
            controlsManagement.AddWindowEventHandlers(window);
            // Only an accepted dialog (true) saves; cancelling or closing leaves the registry as
            // it was.
            if (window.ShowDialog() == true)
            {
                try
                {
                    // A failing write is logged, not shown to the user; the settings object keeps
                    // the dialog's values.
                    settings.SavePrinterChoice(OemID, printer);
                }
                catch (Exception ex)
                {
                    ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "PrintingSettingsButton_Click: error - " + ex.Message);
                }
            }
        }

        private void About_Loaded(object sender, RoutedEventArgs e)
        {
            // Apart from the edition flags, trial state and product name, the arguments are fixed;
            // the fourth is true only when the key "CRB" reads "1".
            About.LoadAboutData(OemID, isOEMEdition, isSDKEdition, UtilOps.GetKey(OemID, "CRB", FileType.CTM) == "1", App.IsTrial, ProductName, false, null, 0, null);
        }

        #region IAppData

        public string GetAppName()
        {
            // Returns the Startup assembly's simple name, without a version.
            return Assembly.GetExecutingAssembly().GetName().Name;
        }

        public string GetOemID()
        {
            return OemID;
        }

        public string GetRemoteAddress()
        {
            // Null unless the registry's ServicePort moved the endpoint.
            return remoteAddress;
        }

        /// <summary>
        /// This program has no extra information, predefined value or selection to clear, so these
        /// members return empty strings or do nothing.
        /// </summary>
        public string GetAdditionalInfo()
        {
            return string.Empty;
        }

        public string GetSecondAdditionalInfo()
        {
            return string.Empty;
        }

        public string GetPredefinedSelectedValue()
        {
            return string.Empty;
        }

        public void SetEmptyPredefinedSelectedValue()
        {
        }

        public bool IsUserInteraction()
        {
            // Reports user interaction only once isAppLoading has been cleared.
            return !isAppLoading;
        }

        #endregion
    }
}
