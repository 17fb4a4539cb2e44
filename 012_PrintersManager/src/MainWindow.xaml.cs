using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using CryptUtil;
using NovaPDFUtils.NovaUtil;
using Ops;
using ServiceClient.WAFService;
using Telemetry;

namespace PrintersManager
{
    /// <summary>
    /// The program's window: the OEM's printers, and the commands that add, modify and remove them
    /// through the add/modify dialog (PrinterAction). It holds what the program shares: the OEM, the
    /// WAF service's client and port, the texts, and the printers' ports.
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        /// <summary>%ProgramData%\Prilaria\&lt;product&gt; &lt;major&gt;\&lt;oem&gt;\ (set by App).</summary>
        public static string FilesPath;
        public static ResourceDictionary _resources;
        public static string ProductName;
        public static string OEMID;
        public static int PORT;
        public static WAFServiceContract client;
        /// <summary>The ports of the OEM's printers.</summary>
        public static List<string> ports = new List<string>();
        /// <summary>True until the window is shown; telemetry records nothing before.</summary>
        public static bool IsAppLoading = true;

        public SingleClient singleClient;
        public bool SingleInstance;
        public bool ToBeShown;
        public ControlsManagement controlsManagement;
        public List<PrinterData> PrintersData = new List<PrinterData>();
        /// <summary>Broadcast when a printer of the OEM was added, and when it was removed.</summary>
        public uint WM_ADD_PRINTER, WM_DELETE_PRINTER;

        public MainWindow(string oem, bool silent)
        {
            OEMID = oem;
            singleClient = new SingleClient(oem + "PrintersManager" + App.MajorVersion);
            SingleInstance = !singleClient.existingClient;
            _resources = new ResourceDictionary { Source = new Uri("/PrintersManager;component/resources.xaml", UriKind.Relative) };
            ProductName = UtilOps.GetKey(oem, "CPN", FileType.CTM);
            InitializeComponent();
        }

        /// <summary>
        /// Joins the window to the WAF service. A silent run stops there: App runs its operation
        /// and ends. Otherwise it lists the OEM's printers and is to be shown.
        /// </summary>
        public void Init(int port, bool silent, WAFServiceContract client, string licensingInfo)
        {
            PORT = port;
            MainWindow.client = client;
            WM_ADD_PRINTER = MessageHelper.RegisterWindowMessage(OEMID + ProductName + "AddPrinter");
            WM_DELETE_PRINTER = MessageHelper.RegisterWindowMessage(OEMID + ProductName + "DeletePrinter");
            if (silent || !SingleInstance)
                return;
            Title = string.Format(_resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion);
            GetPrintersByOEMID(OEMID);
            ToBeShown = true;
        }

        /// <summary>Lists the printers of the spooler that belong to the OEM, with their settings, and their ports.</summary>
        public void GetPrintersByOEMID(string oem)
        {
            PrintersData = new List<PrinterData>();
            ports = new List<string>();
            foreach (string printer in PrinterUtils.GetPrinters())
            {
                if (!PrinterUtils.IsPrinterOemId(printer, oem))
                    continue;
                PrinterUtils.PRINTER_INFO_2 info = PrinterUtils.GetPrinterInfo(printer);
                ports.Add(info.pPortName);
                PrintersData.Add(new PrinterData
                {
                    Printer = printer,
                    Port = info.pPortName,
                    Guid = PrinterUtils.GetPrinterGUID(printer),
                    SharedPrinter = (info.Attributes & PrinterUtils.PRINTER_ATTRIBUTE_SHARED) != 0,
                    SharedPrinterName = info.pShareName
                }.ReadSettings(PrinterUtils.GetPrinterSettings(printer)));
            }
            printersList.ItemsSource = PrintersData;
        }

        private void AddPrinterButton_Click(object sender, RoutedEventArgs e)
        {
            PrinterAction dialog = new PrinterAction(this, Action.Add, true, true) { Owner = this, DataContext = new PrinterData() };
            controlsManagement.AddWindowEventHandlers(dialog);
            dialog.ShowDialog();
        }

        private void ModifyPrinterButton_Click(object sender, RoutedEventArgs e)
        {
            PrinterData printer = printersList.SelectedItem as PrinterData;
            if (printer == null)
                return;
            PrinterAction dialog = new PrinterAction(this, Action.Modify, true, true) { Owner = this, DataContext = printer, oldPrinterName = printer.Printer };
            controlsManagement.AddWindowEventHandlers(dialog);
            // A cancelled dialog may have changed the listed printer: the list is read again.
            if (dialog.ShowDialog() != true)
                GetPrintersByOEMID(OEMID);
        }

        private void RemovePrinterButton_Click(object sender, RoutedEventArgs e)
        {
            PrinterData printer = printersList.SelectedItem as PrinterData;
            if (printer == null)
                return;
            PrinterAction.DeletePrinter(printer.Printer);
            GetPrintersByOEMID(OEMID);
            MessageHelper.SendNotifyMessage(MessageHelper.HWND_BROADCAST, WM_DELETE_PRINTER, 0, 0);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(WndProc);
        }

        /// <summary>
        /// Another launch asks for a tab (wParam, 1-based, as /tab); another program added or removed
        /// a printer.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if ((uint)msg == App.WM_CHANGE_TAB && (int)wParam > 0)
                MainTabControl.SelectedIndex = (int)wParam - 1;
            else if ((uint)msg == WM_ADD_PRINTER || (uint)msg == WM_DELETE_PRINTER)
                GetPrintersByOEMID(OEMID);
            return IntPtr.Zero;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            controlsManagement?.CloseHandler.Close();
            singleClient.releaseMutex();
        }

        #region IAppData
        public string GetAppName() { return Assembly.GetExecutingAssembly().GetName().Name; }
        public string GetOemID() { return OEMID; }
        public string GetRemoteAddress() { return App.RemoteAddress ?? string.Empty; }
        public string GetAdditionalInfo() { return string.Empty; }
        public string GetSecondAdditionalInfo() { return string.Empty; }
        public string GetPredefinedSelectedValue() { return string.Empty; }
        public void SetEmptyPredefinedSelectedValue() { }
        public bool IsUserInteraction() { return !IsAppLoading; }
        #endregion
    }
}
