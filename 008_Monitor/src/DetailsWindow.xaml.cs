/*
 * Shows a text report for one monitoring record at a time from a list handed in by the caller, and
 * lets the user step through that list. The constructor stores the list, builds the report for the
 * first item and becomes the data context of the two control groups, so bindings follow
 * MonitoringDataItems, CurrentIndex and JobMemo through the notifications their setters raise.
 * ComposeJobMemo turns one record into report text, using localized headers from App._resources
 * and field values from MainWindow.GetMonitorigDataPropertyValue. The Prev and Next handlers move
 * CurrentIndex and rebuild JobMemo from the item at the new index.
 */
using ServiceClient.WAFService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Monitor
{
    /// <summary>
    /// Interaction logic for DetailsWindow.xaml
    /// </summary>
    public partial class DetailsWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propertyName)
        {
            // Raises PropertyChanged only when a handler is attached. Each setter below calls this
            // with its own property name so that bound controls refresh.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// The list being browsed. Bindings are told only when a new list is assigned, not when
        /// items inside it change.
        /// </summary>
        private List<ServiceClient.WAFService.MonitoringData> _monitoringDataItems;
        public List<ServiceClient.WAFService.MonitoringData> MonitoringDataItems
        {
            get { return _monitoringDataItems; }
            set
            {
                _monitoringDataItems = value;
                OnPropertyChanged("MonitoringDataItems");
            }
        }

        /// <summary>
        /// Zero-based position in MonitoringDataItems of the record whose report is in JobMemo. The
        /// click handlers keep the two in step.
        /// </summary>
        private int _currentIndex;
        public int CurrentIndex
        {
            get { return _currentIndex; }
            set
            {
                _currentIndex = value;
                OnPropertyChanged("CurrentIndex");
            }
        }

        /// <summary>
        /// Multi-line report text for the current record, rebuilt by ComposeJobMemo each time the
        /// position changes.
        /// </summary>
        private string _jobMemo;
        public string JobMemo
        {
            get { return _jobMemo; }
            set
            {
                _jobMemo = value;
                OnPropertyChanged("JobMemo");
            }
        }

        public DetailsWindow(List<ServiceClient.WAFService.MonitoringData> SelectedItems)
        {
            InitializeComponent();
            // The title comes from a resource format string, with the product name as {0} and the
            // major version as {1}.
            Title = string.Format(App._resources["DetailsWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion);
            MonitoringDataItems = SelectedItems;
            // The list must hold at least one item, since item 0 is read here.
            JobMemo = ComposeJobMemo(MonitoringDataItems[0]);
            JobDetailsControls.DataContext = this;
            OperationsControls.DataContext = this;
            CurrentIndex = 0;
        }

        /// <summary>
        /// Builds the report in four blocks separated by blank lines: printer and sender, the entry
        /// and its outcome, times, and the document. Each line is a header, a colon and the value.
        /// A header missing from the resources gives an empty header through the null-conditional.
        /// </summary>
        private string ComposeJobMemo(MonitoringData monitoringData)
        {
            string jobMemoString = string.Empty;
            jobMemoString += App._resources["PrinterNameHeader"]?.ToString() + Environment.NewLine;
            jobMemoString += App._resources["PrinterNameHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "PrinterName") + Environment.NewLine;
            jobMemoString += App._resources["DomainHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "Domain") + Environment.NewLine;
            jobMemoString += App._resources["ComputerHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "Computer") + Environment.NewLine;
            jobMemoString += App._resources["UserHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "User") + Environment.NewLine;
            jobMemoString += Environment.NewLine + App._resources["EntryIndexHeader"]?.ToString() + Environment.NewLine;
            jobMemoString += App._resources["EntryIndexHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "Job") + Environment.NewLine;
            jobMemoString += App._resources["StatusHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "Status") + Environment.NewLine;
            jobMemoString += App._resources["ExtraInfoHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "ExtraInfo") + Environment.NewLine;
            jobMemoString += App._resources["ErrorNumberHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "ErrorNumber") + Environment.NewLine;
            jobMemoString += App._resources["ArchivedHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "Archived") + Environment.NewLine;
            jobMemoString += Environment.NewLine + App._resources["TimeHeader"]?.ToString() + Environment.NewLine;
            // Start, Stop, StartPrinting and StopPrinting are Windows file times, counted in
            // 100-nanosecond ticks since 1601 UTC. They are shown in local time with milliseconds.
            jobMemoString += App._resources["StartHeader"]?.ToString() + ": " + DateTime.FromFileTimeUtc(monitoringData.Start).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff") + Environment.NewLine;
            jobMemoString += App._resources["StopHeader"]?.ToString() + ": " + DateTime.FromFileTimeUtc(monitoringData.Stop).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff") + Environment.NewLine;
            // The duration is also read as a file time, but it is printed without local conversion
            // and only as a clock time. For example, 900,000,000 ticks (90 s) reads 00:01:30.000.
            jobMemoString += App._resources["JobDurationHeader"]?.ToString() + ": " + DateTime.FromFileTimeUtc(monitoringData.JobDuration).ToString("HH:mm:ss.fff") + Environment.NewLine;
            jobMemoString += App._resources["StartPrintingHeader"]?.ToString() + ": " + DateTime.FromFileTimeUtc(monitoringData.StartPrinting).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff") + Environment.NewLine;
            // A zero stop time or print duration is shown as the not-available label rather than
            // as the 1601 base date.
            jobMemoString += App._resources["StopPrintingHeader"]?.ToString() + ": " + ((monitoringData.StopPrinting != 0) ? DateTime.FromFileTimeUtc(monitoringData.StopPrinting).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff") : App._resources["NotAvailableLabel"].ToString()) + Environment.NewLine;
            jobMemoString += App._resources["PrintDurationHeader"]?.ToString() + ": " + ((monitoringData.PrintDuration != 0) ? DateTime.FromFileTimeUtc(monitoringData.PrintDuration).ToString("HH:mm:ss.fff") : App._resources["NotAvailableLabel"].ToString()) + Environment.NewLine;
            jobMemoString += Environment.NewLine + App._resources["DocHeader"]?.ToString() + Environment.NewLine;
            jobMemoString += App._resources["DocNameHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "DocName") + Environment.NewLine;
            jobMemoString += App._resources["PDFPathHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "PDFPath") + Environment.NewLine;
            jobMemoString += App._resources["PageHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "Page") + Environment.NewLine;
            jobMemoString += App._resources["ProfileNameHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "ProfileName") + Environment.NewLine;
            jobMemoString += App._resources["LocationHeader"]?.ToString() + ": " + MainWindow.GetMonitorigDataPropertyValue(monitoringData, "Location") + Environment.NewLine;
            // History is appended under the warnings label only for records with status 10, and
            // only when it is not blank after trimming.
            if (monitoringData.Status == 10)
            {
                string historyData = MainWindow.GetMonitorigDataPropertyValue(monitoringData, "History");
                jobMemoString += (string.IsNullOrEmpty(historyData.Trim())) ? string.Empty :
                    Environment.NewLine + App._resources["WarningsLabel"]?.ToString() + Environment.NewLine + historyData;
            }
            return jobMemoString;
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps back one record, then rebuilds the report from the item at the new index.
            CurrentIndex = CurrentIndex - 1;
            JobMemo = ComposeJobMemo(MonitoringDataItems[CurrentIndex]);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps forward one record, then rebuilds the report from the item at the new index.
            CurrentIndex = CurrentIndex + 1;
            JobMemo = ComposeJobMemo(MonitoringDataItems[CurrentIndex]);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
