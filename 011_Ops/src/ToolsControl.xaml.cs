/*
 * Backs the Tools page. It opens the Windows printing preferences of the printer chosen from
 * Printers, or a modal password-change window that uses the WAF service client. The owner sets
 * Client, OemID, ParentWindow and the telemetry properties before the buttons are used. OpenWindow
 * is ChangePassword only while that dialog is shown, so the owner can tell which tool is open.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ServiceClient.WAFService;

namespace Ops
{
    /// <summary>
    /// The Tools page: the printing preferences of one of the OEM's printers and the change of the
    /// administrator password through the WAF service.
    /// </summary>
    public partial class ToolsControl : UserControl
    {
        /// <summary>The tool window open, by its help topic.</summary>
        public enum ToolWindow
        {
            None = 0,
            ChangePassword = 1610
        }

        public static readonly DependencyProperty PrintersProperty =
            DependencyProperty.Register("Printers", typeof(ObservableCollection<string>), typeof(ToolsControl));
        /// <summary>
        /// Binds two-way by default, so a binding to it writes the selection back without stating
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedPrinterProperty =
            DependencyProperty.Register("SelectedPrinter", typeof(string), typeof(ToolsControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ObservableCollection<string> Printers
        {
            get { return (ObservableCollection<string>)GetValue(PrintersProperty); }
            set { SetValue(PrintersProperty, value); }
        }

        public string SelectedPrinter
        {
            get { return (string)GetValue(SelectedPrinterProperty); }
            set { SetValue(SelectedPrinterProperty, value); }
        }

        public WAFServiceContract Client { get; set; }
        public string OemID { get; set; }
        public int Port { get; set; }
        public Window ParentWindow { get; set; }
        /// <summary>The product edition (ActivationClientLibrary.ProductEdition).</summary>
        public Enum Edition { get; set; }
        /// <summary>Whether the user's actions are recorded for telemetry, with ctrlMng.</summary>
        public bool SendTelemetry { get; set; }
        /// <summary>The owner's Telemetry.ControlsManagement, which records the tool windows' actions.</summary>
        public object ctrlMng { get; set; }
        public ToolWindow OpenWindow { get; private set; }

        public ToolsControl()
        {
            InitializeComponent();
            // Set per instance here, because a collection given as the property's default value
            // would be shared by every control.
            Printers = new ObservableCollection<string>();
        }

        private void PreferencesButton_Click(object sender, RoutedEventArgs e)
        {
            // With no printer chosen nothing starts. /e opens the printing preferences of the
            // printer named by /n, and the quotes keep a name with spaces whole.
            if (!string.IsNullOrEmpty(SelectedPrinter))
                Process.Start("rundll32.exe", "printui.dll,PrintUIEntry /e /n \"" + SelectedPrinter + "\"");
        }

        private void ChangePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // A null ParentWindow gives the dialog no icon and no owner.
            ChangePasswordWindow window = new ChangePasswordWindow(ParentWindow?.Icon, OemID) { Owner = ParentWindow, client = Client };
            // The call is bound at run time, so ctrlMng must have a matching
            // AddWindowEventHandlers method.
            if (SendTelemetry && ctrlMng != null)
                ((dynamic)ctrlMng).AddWindowEventHandlers(window, false);
            OpenWindow = ToolWindow.ChangePassword;
            try
            {
                window.ShowDialog();
            }
            finally
            {
                // Reset in finally, so OpenWindow returns to None even when the dialog throws.
                OpenWindow = ToolWindow.None;
            }
        }
    }
}
