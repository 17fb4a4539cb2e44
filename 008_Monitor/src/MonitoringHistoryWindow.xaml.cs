/*
 * Shows the monitoring history records fetched from the service for the current OEMID, newest
 * first, and lets the user turn one record into the parent window's custom time filter. The
 * constructor loads and sorts the rows, then SelectItem highlights the row whose start and stop
 * already match the parent's date and time pickers. The filter button and a double-click both go
 * through SetTimeFilter, which copies the selected row's times back into those pickers and closes
 * the window. The skipSelection flag links the constructor to the SelectionChanged handler when no
 * row matched.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ServiceClient.WAFService;
using Monitor.Properties;
using System.ServiceModel;

namespace Monitor
{
    /// <summary>
    /// Interaction logic for HistoryWindow.xaml
    /// </summary>
    public partial class HistoryWindow : Window
    {
        private CollectionViewSource _historyList;
        private WAFServiceContract client;
        private string OemId;
        private MainWindow parent;
        /// <summary>
        /// Set only when the constructor found no matching row; it makes the next SelectionChanged
        /// clear the selection once.
        /// </summary>
        private bool skipSelection;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public CollectionViewSource HistoryList
        {
            get { return _historyList; }
            set
            { _historyList = value; OnPropertyChanged("HistoryList"); }
        }

        public HistoryWindow(MainWindow parent)
        {
            InitializeComponent();
            this.Title = App._resources["MonitoringHistoryButton"].ToString();
            this.DataContext = this;

            HistoryList = new CollectionViewSource();
            this.client = parent.client;
            this.OemId = MainWindow.OEMID;
            this.parent = parent;
            // StartDate and StopDate in these rows are Windows file times in UTC, converted to
            // local time wherever they are compared with or written to the pickers.
            HistoryList.Source = client.GetMonitoringHistoryData(MainWindow.OEMID);

            if (HistoryList.Source != null && (HistoryList.Source as Collection<MonitoringHistoryData>).Count > 0)
            {
                // Sorting happens before SelectItem, so if several rows match the pickers, the
                // newest one is selected first.
                GridViewSort.ApplySort(HistoryList.View, "StartDate", HistoryListView, new GridViewColumnHeader(), true, ListSortDirection.Descending, false);

                if (SelectItem() == null)
                {
                    HistoryListView.UnselectAll();
                    skipSelection = true;
                }
            }
        }

        private MonitoringHistoryData SelectItem()
        {
            foreach (MonitoringHistoryData data in HistoryList.View)
            {
                // Matching is exact to the tick: a run starting at 14:30:00 local matches only
                // when the start picker shows that day and the time picker holds exactly 14:30:00.
                if (parent.startPeriodPicker.SelectedDate == DateTime.FromFileTimeUtc(data.StartDate).ToLocalTime().Date && parent.startTimePicker.SelectedTime == DateTime.FromFileTimeUtc(data.StartDate).ToLocalTime().TimeOfDay)
                {
                    // A StopDate of -1 marks a run with no stop; it matches only the filter
                    // SetTimeFilter writes for such runs, today at 23:59:59.
                    if ((data.StopDate > -1 && parent.stopPeriodPicker.SelectedDate == DateTime.FromFileTimeUtc(data.StopDate).ToLocalTime().Date && parent.stopTimePicker.SelectedTime == DateTime.FromFileTimeUtc(data.StopDate).ToLocalTime().TimeOfDay) ||
                        (data.StopDate == -1 && parent.stopPeriodPicker.SelectedDate.Value.Date == DateTime.Today && parent.stopTimePicker.SelectedTime == new TimeSpan(23, 59, 59)))
                    {
                        HistoryListView.SelectedItem = data;
                        return data;
                    }
                }
            }

            return null;
        }

        private void PART_HeaderGripper_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            DependencyObject dep = sender as DependencyObject;

            try
            {
                // Climbs the visual tree from the gripper to the first Canvas ancestor; if none
                // exists, the walk reaches null and the exception is swallowed, leaving the drag
                // untouched.
                do
                {
                    dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                }
                while (dep.GetType() != typeof(System.Windows.Controls.Canvas));

                Canvas canvas = dep as Canvas;

                // Blocks a drag that would shrink the canvas below MinWidth: ActualWidth 120 and
                // HorizontalChange -30 give 90, which is under a MinWidth of 100, so the event is
                // marked handled.
                if (canvas.ActualWidth + e.HorizontalChange < canvas.MinWidth)
                {
                    e.Handled = true;
                }
            }
            catch 
            {
            }
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            SetTimeFilter();
        }

        private void SetTimeFilter()
        {
            // With no selected row, nothing in the parent changes and the window is not closed
            // here.
            if (HistoryListView.SelectedItem != null)
            {
                // Switches the parent's period selector to index 11 before writing the explicit
                // start and stop values.
                parent.periodsComboBox.SelectedIndex = 11;
                parent.startPeriodPicker.SelectedDate = DateTime.FromFileTimeUtc((HistoryListView.SelectedItem as MonitoringHistoryData).StartDate).ToLocalTime().Date;
                parent.startTimePicker.SelectedTime = DateTime.FromFileTimeUtc((HistoryListView.SelectedItem as MonitoringHistoryData).StartDate).ToLocalTime().TimeOfDay;

                if ((HistoryListView.SelectedItem as MonitoringHistoryData).StopDate > -1)
                {
                    parent.stopPeriodPicker.SelectedDate = DateTime.FromFileTimeUtc((HistoryListView.SelectedItem as MonitoringHistoryData).StopDate).ToLocalTime().Date;
                    parent.stopTimePicker.SelectedTime = DateTime.FromFileTimeUtc((HistoryListView.SelectedItem as MonitoringHistoryData).StopDate).ToLocalTime().TimeOfDay;
                }
                else
                {
                    // Open-ended runs get today's date and 23:59:59, the same pair SelectItem
                    // checks, so reopening the window reselects this row.
                    parent.stopPeriodPicker.SelectedDate = DateTime.Now;
                    parent.stopTimePicker.SelectedTime = new TimeSpan(23, 59, 59);
                }

                this.Close();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void HistoryListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
            SetTimeFilter();
        }

        private void HistoryListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Consumes the flag on the first selection change, so only that one selection is
            // undone.
            if (skipSelection)
            {
                skipSelection = false;
                (sender as ListView).SelectedIndex = -1;
            }
        }
    }
}
