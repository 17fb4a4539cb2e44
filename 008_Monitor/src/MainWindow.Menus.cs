/*
 * Handles the main window's menus and list interactions for two monitoring views, a live view and
 * a history view. Clicks on printer, status and column menus update App.UserPrefs and the
 * selected-printer sets, then restart the real-time BackgroundWorker or reload history through
 * GetHistoryMonitoringData. Context menus are rebuilt from shared resources on each open, and
 * group header items are inserted only when the user's saved order still matches the installed
 * default order. Delete actions ask for confirmation, remove records through the service client,
 * then refresh printers and history. Scroll, wheel and PageDown input on the history list request
 * the next batch of records.
 */
using ActivationClientLibrary;
using CustomControls;
using FirstFloor.ModernUI.Presentation;
using ServiceClient;
using ServiceClient.WAFService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Telemetry;
using Monitor.Properties;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows.Markup;
using System.Security.Cryptography.X509Certificates;
using System.Resources;

namespace Monitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged,
        IAppData, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Adds "existing" and "deleted" header items to a printer context menu. Headers are added
        /// only when the saved printer list is still in its canonical order (not-deleted printers
        /// first, each part sorted by name), and every printer is both checked and visible;
        /// otherwise the method returns without changing the menu.
        /// </summary>
        void TryAddHistoryPrintersGroup(System.Windows.Controls.ContextMenu statusCM)
        {
            try
            {
                // Check if Printers list changed order since last startup: alphabetical order + deleted at the end.
                var UserPrefsSorted = App.UserPrefs.HistoryPrinters.Printers.OrderBy(p => p.IsDeleted).ThenBy(p => p.Name).ToList();
                // Compares by position, so a single rearranged, unchecked or hidden printer stops
                // all header insertion.
                for (int iPrinter = 0; iPrinter < UserPrefsSorted.Count; iPrinter++)
                {
                    if (UserPrefsSorted[iPrinter].ID != App.UserPrefs.HistoryPrinters.Printers[iPrinter].ID || 
                        !App.UserPrefs.HistoryPrinters.Printers[iPrinter].IsPrinterChecked || 
                        !App.UserPrefs.HistoryPrinters.Printers[iPrinter].IsVisible)
                    {
                        return;
                    }
                }

                // Insert existing printers
                int indexFirstNotDeletedPrinters = 
                        App.UserPrefs.HistoryPrinters.Printers.IndexOf(
                            App.UserPrefs.HistoryPrinters.Printers.First(p => !p.IsDeleted));
                if (indexFirstNotDeletedPrinters > -1)
                {
                    MenuItem mi = FindResource("historyexistingprinters_MenuItem") as MenuItem;
                    // Inserting at 0 shifts every later item down by one position.
                    statusCM.Items.Insert(0, mi);
                }
                // Insert deleted printers
                int indexFirstDeletedPrinters = App.UserPrefs.HistoryPrinters.Printers.IndexOf(App.UserPrefs.HistoryPrinters.Printers.First(p => p.IsDeleted));
                if (indexFirstDeletedPrinters > -1)
                {
                    MenuItem mi = FindResource("historydeletedprinters_MenuItem") as MenuItem;
                    // The +1 accounts for the header already inserted at position 0. For example,
                    // with printers [A, B, X(deleted)], X's index is 2, and the deleted header
                    // goes in at 3, directly above X.
                    statusCM.Items.Insert(indexFirstDeletedPrinters + 1, mi);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The menu item's Tag holds the printer ID. First throws if no saved printer has that ID,
        /// and this handler has no catch around it.
        /// </summary>
        private void RealTimePrintersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderItem = sender as MenuItem;

            var index = App.UserPrefs.RealTimePrinters.Printers.IndexOf(App.UserPrefs.RealTimePrinters.Printers.First(p => p.ID == senderItem.Tag.ToString()));

            // Keeps the in-memory selection set and the persisted IsPrinterChecked flag in step,
            // so both reflect the same choice.
            if (senderItem.IsChecked)
            {
                RealTimeSelectedPrinters.Add(App.UserPrefs.RealTimePrinters.Printers[index].ID);
                App.UserPrefs.RealTimePrinters.Printers[index].IsPrinterChecked = true;
            }
            else
            {
                RealTimeSelectedPrinters.Remove(App.UserPrefs.RealTimePrinters.Printers[index].ID);
                App.UserPrefs.RealTimePrinters.Printers[index].IsPrinterChecked = false;
            }

            // Any failure while stopping or disposing the previous worker is ignored, so a new
            // worker is always started.
            try
            {
                realTimeWorker.CancelAsync();
                realTimeWorker.Dispose();
            }
            catch
            {
            }

            // The flag is set before the new worker starts, so it is already set when the worker
            // runs.
            realTimeFiltersUpdated = true;
            realTimeWorker = CreateBackgroundWorker();
            realTimeWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Same bookkeeping as the real-time handler. The history view is then reloaded directly
        /// instead of restarting a worker.
        /// </summary>
        private void HistoryPrintersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderItem = sender as MenuItem;

            var index = App.UserPrefs.HistoryPrinters.Printers.IndexOf(App.UserPrefs.HistoryPrinters.Printers.First(p => p.ID == senderItem.Tag.ToString()));

            if (senderItem.IsChecked)
            {
                HistorySelectedPrinters.Add(App.UserPrefs.HistoryPrinters.Printers[index].ID);
                App.UserPrefs.HistoryPrinters.Printers[index].IsPrinterChecked = true;
            }
            else
            {
                HistorySelectedPrinters.Remove(App.UserPrefs.HistoryPrinters.Printers[index].ID);
                App.UserPrefs.HistoryPrinters.Printers[index].IsPrinterChecked = false;
            }

            GetHistoryMonitoringData();
        }

        /// <summary>
        /// Converts a predefined period choice into start and stop date/time picker values. The
        /// ComboBox items must follow the MonitoringPeriod enum order, because SelectedIndex is
        /// cast straight to it.
        /// </summary>
        private void periodsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedIndex = (MainWindow.MonitoringPeriod)(sender as ComboBox).SelectedIndex;

            switch (selectedIndex)
            {
                // Runs from the top of the current hour to now. For example, at 14:37:12 the range
                // is 14:00:00 to 14:37:12.
                case (MainWindow.MonitoringPeriod.RecentHour):
                    {
                        startPeriodPicker.SelectedDate = DateTime.Now;
                        startTimePicker.SelectedTime = new TimeSpan(DateTime.Now.Hour, 0, 0);
                        stopPeriodPicker.SelectedDate = DateTime.Now;
                        stopTimePicker.SelectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    }
                    break;
                // A rolling 60 minutes. Taking lastHour.Date also handles the case just after
                // midnight: at 00:20 the start is 23:20 on the previous day.
                case (MainWindow.MonitoringPeriod.LastHour):
                    {
                        var lastHour = DateTime.Now.AddHours(-1);
                        startPeriodPicker.SelectedDate = lastHour.Date;
                        startTimePicker.SelectedTime = new TimeSpan(lastHour.Hour, lastHour.Minute, lastHour.Second);
                        stopPeriodPicker.SelectedDate = DateTime.Now;
                        stopTimePicker.SelectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    }
                    break;
                case (MainWindow.MonitoringPeriod.Today):
                    {
                        startPeriodPicker.SelectedDate = DateTime.Now;
                        startTimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                        stopPeriodPicker.SelectedDate = DateTime.Now;
                        stopTimePicker.SelectedTime = new TimeSpan(23, 59, 59);
                    }
                    break;
                case (MainWindow.MonitoringPeriod.Yesterday):
                    {
                        startPeriodPicker.SelectedDate = DateTime.Today.AddDays(-1);
                        startTimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                        stopPeriodPicker.SelectedDate = DateTime.Today.AddDays(-1);
                        stopTimePicker.SelectedTime = new TimeSpan(23, 59, 59);
                    }
                    break;
                // Finds the start of the week from the culture's first weekday. With Monday (1) as
                // first day and today Sunday (0): ((0 - 1) + 7) % 7 = 6, so the start is six days
                // back. Adding 7 before the modulo keeps the result non-negative.
                case (MainWindow.MonitoringPeriod.ThisWeek):
                    {
                        var firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                        var dayOfWeek = DateTime.Now.DayOfWeek;
                        // The stop date is start + 6 days, so the range covers the whole week,
                        // including days still to come.
                        startPeriodPicker.SelectedDate = DateTime.Today.AddDays(-(((dayOfWeek - firstDayOfWeek) + 7) % 7));
                        startTimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                        stopPeriodPicker.SelectedDate = startPeriodPicker.SelectedDate.Value.AddDays(6);
                        stopTimePicker.SelectedTime = new TimeSpan(23, 59, 59);
                    }
                    break;
                case (MainWindow.MonitoringPeriod.PreviousWeek):
                    {
                        var firstDayOfWeek = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                        var dayOfWeek = DateTime.Now.DayOfWeek;
                        // Same week-start calculation, moved back a further 7 days.
                        startPeriodPicker.SelectedDate = DateTime.Today.AddDays(-(((dayOfWeek - firstDayOfWeek) + 7) % 7) - 7);
                        startTimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                        stopPeriodPicker.SelectedDate = startPeriodPicker.SelectedDate.Value.AddDays(6);
                        stopTimePicker.SelectedTime = new TimeSpan(23, 59, 59);
                    }
                    break;
                case (MainWindow.MonitoringPeriod.ThisMonth):
                    {
                        // Moves back to day 1 of the month. For example, on the 15th this is
                        // AddDays(-14).
                        startPeriodPicker.SelectedDate = DateTime.Today.AddDays(-DateTime.Now.Day + 1);
                        startTimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                        // Day 1 plus one month minus one day gives the month's last day. For
                        // example, 1 Feb gives 28 or 29 Feb.
                        stopPeriodPicker.SelectedDate = startPeriodPicker.SelectedDate.Value.AddMonths(1).AddDays(-1);
                        stopTimePicker.SelectedTime = new TimeSpan(23, 59, 59);
                    }
                    break;
                case (MainWindow.MonitoringPeriod.PreviousMonth):
                    {
                        // AddMonths clamps the day to the shorter month. For example, 31 Mar
                        // becomes 28 Feb, and subtracting (28 - 1) days then gives 1 Feb.
                        var firstDay = DateTime.Today.AddMonths(-1);
                        firstDay = firstDay.AddDays(-firstDay.Day + 1);
                        startPeriodPicker.SelectedDate = firstDay;
                        startTimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                        // Subtracting today's day number lands on the last day of the previous
                        // month. For example, 15 Mar minus 15 days gives 28 or 29 Feb.
                        stopPeriodPicker.SelectedDate = DateTime.Today.AddDays(-DateTime.Now.Day);
                        stopTimePicker.SelectedTime = new TimeSpan(23, 59, 59);
                    }
                    break;
                case (MainWindow.MonitoringPeriod.Last7Days):
                    {
                        // Going back 6 days and including today gives 7 calendar days. The same
                        // reasoning gives 30 days for -29 below.
                        startPeriodPicker.SelectedDate = DateTime.Now.AddDays(-6);
                        startTimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                        stopPeriodPicker.SelectedDate = DateTime.Now;
                        stopTimePicker.SelectedTime = new TimeSpan(23, 59, 59);
                    }
                    break;
                case (MainWindow.MonitoringPeriod.Last30Days):
                    {
                        startPeriodPicker.SelectedDate = DateTime.Now.AddDays(-29);
                        startTimePicker.SelectedTime = new TimeSpan(0, 0, 0);
                        stopPeriodPicker.SelectedDate = DateTime.Now;
                        stopTimePicker.SelectedTime = new TimeSpan(23, 59, 59);
                    }
                    break;
                case (MainWindow.MonitoringPeriod.All):
                    {
                        // Asks the service for the earliest record's start time as a Windows file
                        // time in UTC. A negative value is treated as "no data".
                        var firstUTCDate = client.GetFirstMonitoringDataStartime(OEMID);
                        if (firstUTCDate > -1)
                        {
                            var firstUTCDateTime = DateTime.FromFileTimeUtc(firstUTCDate);
                            var localStartDateTime = firstUTCDateTime.ToLocalTime();

                            // The start is the first record's local date and time, and the stop is
                            // now.
                            startPeriodPicker.SelectedDate = new DateTime(localStartDateTime.Year, localStartDateTime.Month, localStartDateTime.Day);
                            startTimePicker.SelectedTime = new TimeSpan(localStartDateTime.Hour, localStartDateTime.Minute, localStartDateTime.Second);
                            stopPeriodPicker.SelectedDate = DateTime.Now;
                            stopTimePicker.SelectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                        }
                        else
                        {
                            // With no data, start and stop are both the current moment, which
                            // gives an empty range.
                            startPeriodPicker.SelectedDate = DateTime.Now;
                            startTimePicker.SelectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                            stopPeriodPicker.SelectedDate = DateTime.Now;
                            stopTimePicker.SelectedTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                        }
                    }
                    break;
            }

            // Only the history view is reloaded here. The pickers are updated in either view.
            if (isHistory)
            {
                GetHistoryMonitoringData();
            }

            // Stores the enum member's name, not the numeric index.
            predefinedSelectedValue = selectedIndex.ToString();
        }

        /// <summary>
        /// Rebuilds the real-time status context menu on every click, then toggles it open or
        /// closed under the button.
        /// </summary>
        private void RealTimeStatusButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.ContextMenu statusCM = this.FindResource("RealTimeStatusContextMenu") as System.Windows.Controls.ContextMenu;

            // Clearing first keeps each click from stacking another copy of the entries.
            statusCM.Items.Clear();

            // Real Time Status preferences visible elements and insert their MenuItems
            foreach (var state in App.UserPrefs.RealTimeStatus.States)
            {
                if (state.IsVisible)
                {
                    // Each state's Name is also the resource key of its menu item. The item's
                    // check mark is taken from the saved preference.
                    MenuItem mi = FindResource(state.Name) as MenuItem;

                    mi.Visibility = Visibility.Visible;
                    mi.IsChecked = state.IsChecked;
                    statusCM.Items.Add(mi);
                    mi.Name = state.Name;
                }
            }

            // Group headers are inserted after the visible states are added, because their
            // positions are counted from those items.
            TryAddRealTimeStatusGroup(statusCM);

            statusCM.Items.Add(new Separator());
            statusCM.Items.Add(FindResource("realtimemoreoptions_MenuItem") as MenuItem);

            statusCM.PlacementTarget = sender as System.Windows.Controls.Button;
            statusCM.Placement = PlacementMode.Bottom;
            // Toggling lets a second click on the button close a menu that is already open.
            statusCM.IsOpen = !statusCM.IsOpen;

            controlsManagement.AddContextMenuEventHandler(statusCM);
        }

        /// <summary>
        /// Inserts "in progress" and "finished" header items into the status menu. States at
        /// positions 0 to 6 form the first group, and later positions form the second. Headers are
        /// added only when the saved state order still matches the installed default.
        /// </summary>
        void TryAddRealTimeStatusGroup(System.Windows.Controls.ContextMenu statusCM)
        {
            try
            {
                // Get Default (Installation) FilterSettings
                var stringXML = Monitor.Properties.Settings.Default.Properties["RealTimeStatus"].DefaultValue as string;

                XmlSerializer serializer = new XmlSerializer(typeof(StatusInfo));
                StatusInfo statesInfo = (StatusInfo)serializer.Deserialize(new StringReader(stringXML));

                // 8 is the finished header's insert position when nothing is hidden: the
                // in-progress header plus seven in-progress states. Each hidden state in that
                // range lowers it by one.
                int iInProgress = 8;
                int iFinished = 0;

                // Check if Real Time Status preferences changed order since last startup.
                for (int iState = 0; iState < statesInfo.States.Count; iState++)
                {
                    // If the user's list is shorter than the default, the index throws and the
                    // catch leaves the menu without headers.
                    if (statesInfo.States[iState].Name != App.UserPrefs.RealTimeStatus.States[iState].Name)
                    {
                        return;
                    }
                    else
                    {
                        if (!App.UserPrefs.RealTimeStatus.States[iState].IsVisible)
                        {
                            if (iState <= 6)
                            {
                                iInProgress--;
                            }
                            else
                            {
                                iFinished++;
                            }
                        }
                    }
                }

                // Insert InProgress Group
                if (iInProgress != 1)
                {
                    MenuItem mi = FindResource("realtimeinprogress_MenuItem") as MenuItem;
                    statusCM.Items.Insert(0, mi);
                }
                else
                {
                    iInProgress--;
                }

                // Insert Finished Group
                if (iFinished < 4)
                {
                    MenuItem mi = FindResource("realtimefinished_MenuItem") as MenuItem;
                    statusCM.Items.Insert(iInProgress, mi);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Inserts job, printer, time and document header items into the real-time columns menu.
        /// Default column positions 0-4 form the job group, 5-9 printer, 10-15 time and 16-20
        /// document. Headers are added only when the saved column order matches the installed
        /// default.
        /// </summary>
        void TryAddRealTimeColumnsGroup(System.Windows.Controls.ContextMenu statusCM)
        {
            try
            {
                // Get Default (Installation) Columns
                var stringXML = Monitor.Properties.Settings.Default.Properties["RealTimeColumns"].DefaultValue as string;

                XmlSerializer serializer = new XmlSerializer(typeof(ColumnsInfo));
                ColumnsInfo columnsInfo = (ColumnsInfo)serializer.Deserialize(new System.IO.StringReader(stringXML));

                // These are the insert positions when nothing is hidden. The printer header goes
                // at 6 (job header plus 5 job columns). The time header goes at 12 (6 + printer
                // header + 5 columns). The document header goes at 19 (12 + time header + 6
                // columns). iDoc counts hidden document columns.
                int iJob = 6;
                int iPrinter = 12;
                int iTime = 19;
                int iDoc = 0;

                // Check if Real Time Columns preferences changed order since last startup.
                for (int iColumn = 0; iColumn < columnsInfo.Columns.Count; iColumn++)
                {
                    if (columnsInfo.Columns[iColumn].Name != App.UserPrefs.RealTimeColumns.Columns[iColumn].Name)
                    {
                        return;
                    }
                    else
                    {
                        // A hidden column moves up every later header by one. For example, hiding
                        // column 2 gives 5, 11 and 18.
                        if (!App.UserPrefs.RealTimeColumns.Columns[iColumn].IsVisible)
                        {
                            if (iColumn <= 4)
                            {
                                iJob--;
                                iPrinter--;
                                iTime--;
                            }
                            else if (iColumn <= 9)
                            {
                                iPrinter--;
                                iTime--;
                            }
                            else if (iColumn <= 15)
                            {
                                iTime--;
                            }
                            else if (iColumn <= 20)
                            {
                                iDoc++;
                            }
                        }
                    }
                }

                // Insert Job Group
                if (iJob != 1)
                {
                    MenuItem mi = FindResource("realtimejobgroup_MenuItem") as MenuItem;
                    statusCM.Items.Insert(0, mi);
                }
                else
                {
                    iJob--;
                    iPrinter--;
                    iTime--;
                }

                // Insert Printer Group
                if (iJob != iPrinter - 1)
                {
                    MenuItem mi = FindResource("realtimeprinter_MenuItem") as MenuItem;
                    statusCM.Items.Insert(iJob, mi);
                }
                else
                {
                    iPrinter--;
                    iTime--;
                }

                // Insert Time Group
                if (iPrinter != iTime - 1)
                {
                    MenuItem mi = FindResource("realtimetime_MenuItem") as MenuItem;
                    statusCM.Items.Insert(iPrinter, mi);
                }
                else
                {
                    iTime--;
                }

                // Insert Doc Group
                if (iDoc < 5)
                {
                    MenuItem mi = FindResource("realtimedoc_MenuItem") as MenuItem;
                    statusCM.Items.Insert(iTime, mi);
                }
            }
            catch (Exception ex)
            {
                // The exception message is read into a local and not used further, so any failure
                // just leaves the menu as built so far.
                var message = ex.Message;
            }
        }

        /// <summary>
        /// Uses the same header placement as the real-time columns menu, but against the history
        /// column defaults and preferences and with the history resource items.
        /// </summary>
        void TryAddHistoryColumnsGroup(System.Windows.Controls.ContextMenu statusCM)
        {
            try
            {
                // Get Default (Installation) Columns
                var stringXML = Monitor.Properties.Settings.Default.Properties["HistoryColumns"].DefaultValue as string;

                XmlSerializer serializer = new XmlSerializer(typeof(ColumnsInfo));
                ColumnsInfo columnsInfo = (ColumnsInfo)serializer.Deserialize(new System.IO.StringReader(stringXML));

                // Starting positions 6, 12 and 19 follow the same group sizes of 5, 5, 6 and 5
                // columns.
                int iJob = 6;
                int iPrinter = 12;
                int iTime = 19;
                int iDoc = 0;

                // Check if History Columns preferences changed order since last startup.
                for (int iColumn = 0; iColumn < columnsInfo.Columns.Count; iColumn++)
                {
                    // A renamed, reordered or shorter user list ends the method here, or via the
                    // catch, with no headers.
                    if (columnsInfo.Columns[iColumn].Name != App.UserPrefs.HistoryColumns.Columns[iColumn].Name)
                    {
                        return;
                    }
                    else
                    {
                        if (!App.UserPrefs.HistoryColumns.Columns[iColumn].IsVisible)
                        {
                            if (iColumn <= 4)
                            {
                                iJob--;
                                iPrinter--;
                                iTime--;
                            }
                            else if (iColumn <= 9)
                            {
                                iPrinter--;
                                iTime--;
                            }
                            else if (iColumn <= 15)
                            {
                                iTime--;
                            }
                            else if (iColumn <= 20)
                            {
                                iDoc++;
                            }
                        }
                    }
                }

                // Insert Job Group
                if (iJob != 1)
                {
                    MenuItem mi = FindResource("historyjobgroup_MenuItem") as MenuItem;
                    statusCM.Items.Insert(0, mi);
                }
                else
                {
                    iJob--;
                    iPrinter--;
                    iTime--;
                }

                // Insert Printer Group
                if (iJob != iPrinter - 1)
                {
                    MenuItem mi = FindResource("historyprinter_MenuItem") as MenuItem;
                    statusCM.Items.Insert(iJob, mi);
                }
                else
                {
                    iPrinter--;
                    iTime--;
                }

                // Insert Time Group
                if (iPrinter != iTime - 1)
                {
                    MenuItem mi = FindResource("historytime_MenuItem") as MenuItem;
                    statusCM.Items.Insert(iPrinter, mi);
                }
                else
                {
                    iTime--;
                }

                // Insert Doc Group
                if (iDoc < 5)
                {
                    MenuItem mi = FindResource("historydoc_MenuItem") as MenuItem;
                    statusCM.Items.Insert(iTime, mi);
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }
        }

        /// <summary>
        /// Deletes the selected records from the active view after a Yes/No confirmation. With no
        /// selection, it only shows a warning.
        /// </summary>
        private void DeleteSelectionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Collection<MonitoringData> itemsToDelete = new Collection<MonitoringData>();

            System.Windows.Controls.ListView activeListView;

            if (isHistory)
            {
                activeListView = HistoryMonitorListView;
            }
            else
            {
                activeListView = RealTimeMonitorListView;
            }

            if (activeListView.SelectedItems != null && activeListView.SelectedItems.Count > 0)
            {
                MessageBoxWindow msgRes = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.YesNo)
                {
                    MessageCaption = string.Format(App._resources["MainWindowTitle"].ToString(),
                        ProductName, App.MajorVersion),
                    MessageText = App._resources["DeleteSelectionWarning"].ToString(),
                    Icon = this.Icon,
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                msgRes.ShowDialog();

                if (msgRes.Result == MessageBoxWindow.ActualResult.Yes)
                {
                    // Selected items are copied into a separate collection for the service call.
                    // Each one is also removed from the real-time data, in both views; the ?.
                    // skips this when no real-time data exists.
                    foreach (MonitoringData jobToDelete in activeListView.SelectedItems)
                    {
                        itemsToDelete.Add(jobToDelete);
                        realTimeData?.Remove(jobToDelete);
                    }

                    // The view source is created if missing, and its Source is reassigned so the
                    // real-time list reflects the removals.
                    if (RealTimeMonitoringDataList == null)
                    {
                        RealTimeMonitoringDataList = new CollectionViewSource();
                    }

                    RealTimeMonitoringDataList.Source = realTimeData;

                    // The server-side delete runs after the local removal. The history list is
                    // then reloaded from the service, so it shows what remains on the server.
                    client.DeleteSelectedMonitorData(itemsToDelete, OEMID);

                    if (isHistory)
                    {
                        GetHistoryMonitoringData();
                    }

                    deleteFromHistory = true;

                    // After records are deleted, the printer lists are refreshed and printers are
                    // pruned from both the real-time and history preferences.
                    UpdateOldPrinters();

                    RemoveRealTimePrinters(allPrintersByOEM);
                    RemoveHistoryPrinters(allPrintersByOEM);
                }
            }
            else
            {
                var msgInfo = new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = string.Format(App._resources["MainWindowTitle"].ToString(),
                        ProductName, App.MajorVersion),
                    MessageText = App._resources["DeleteEmptySelectionWarning"].ToString(),
                    Icon = this.Icon,
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                msgInfo.ShowDialog();
            }
        }

        /// <summary>
        /// Same sequence as deleting a selection, but it clears all local real-time data and asks
        /// the service to delete every record for this OEMID.
        /// </summary>
        private void DeleteAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxWindow msgRes = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.YesNo)
            {
                MessageCaption = string.Format(App._resources["MainWindowTitle"].ToString(),
                    ProductName, App.MajorVersion),
                MessageText = App._resources["DeleteAllWarning"].ToString(),
                Icon = this.Icon,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            msgRes.ShowDialog();

            if (msgRes.Result == MessageBoxWindow.ActualResult.Yes)
            {
                realTimeData?.Clear();
                if (RealTimeMonitoringDataList == null)
                {
                    RealTimeMonitoringDataList = new CollectionViewSource();
                }
                RealTimeMonitoringDataList.Source = realTimeData;

                client.DeleteAllMonitorData(OEMID);

                if (isHistory)
                {
                    GetHistoryMonitoringData();
                }

                deleteFromHistory = true;

                UpdateOldPrinters();

                RemoveRealTimePrinters(allPrintersByOEM);
                RemoveHistoryPrinters(allPrintersByOEM);
            }
        }

        /// <summary>
        /// When the second tab is showing, a PageDown anywhere in the window is redirected to the
        /// history list. The list is focused, and a synthetic PreviewKeyDown for PageDown is raised
        /// on it, so it pages as if it had received the key.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (MainTabControl.SelectedIndex == 1 && e.Key == Key.Next)
            {
                HistoryMonitorListView.Focus();
                var key = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(HistoryMonitorListView), 0, Key.Next)
                {
                    RoutedEvent = UIElement.PreviewKeyDownEvent
                };
                HistoryMonitorListView.RaiseEvent(key);
            }
        }

        /// <summary>
        /// Walks up the visual tree from the header gripper to the nearest Canvas ancestor. If the
        /// drag would shrink that canvas below its MinWidth, the event is marked handled so the
        /// resize does not go through.
        /// </summary>
        void PART_HeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // This code will test to see if the DragDeltaEvent is happening on a gripper within a header in a canvas.
            // If it is, then it will prevent it from bubbling up if the width is slanted to be too small.
            DependencyObject src = sender as DependencyObject;
            try
            {
                // grab the parent 
                do
                {
                    // If no Canvas is found, GetParent eventually returns null, src.GetType()
                    // throws, and the empty catch lets the drag proceed unchanged.
                    src = VisualTreeHelper.GetParent(src);
                } while (src.GetType() != typeof(Canvas));

                Canvas parentCanvas = src as Canvas;
                if (parentCanvas.ActualWidth + e.HorizontalChange < parentCanvas.MinWidth)
                {
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A new worker is created on each click, so the toggle and service calls run off the UI
        /// thread.
        /// </summary>
        private void EnableMonitorButton_Click(object sender, RoutedEventArgs e)
        {
            enableMonitoringWorker = new BackgroundWorker();
            enableMonitoringWorker.DoWork += enableMonitoringWorker_DoWork;
            enableMonitoringWorker.RunWorkerAsync();
        }


        void enableMonitoringWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The flag is flipped on the worker thread. The service calls below then send the new
            // value.
            IsMonitoringEnabled = !IsMonitoringEnabled;

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE",
                 "enableMonitoringWorker_DoWork: Monitoring is: " + (IsMonitoringEnabled ? "enabled" : "disabled"));

            // Two calls are made in order: set the enabled state, then record the change in the
            // monitoring history.
            client.SetPrinterMonitorEnabling(OEMID, IsMonitoringEnabled);
            client.AddMonitoringHistory(OEMID, IsMonitoringEnabled);
        }

        /// <summary>
        /// Opens the history settings dialog modally. isAppLoading stays true while the window is
        /// built and its handlers are attached, and is cleared before the dialog is shown.
        /// </summary>
        private void HistoryButton_Click(object sender, RoutedEventArgs e)
        {
            isAppLoading = true;

            HistoryWindow hw = new HistoryWindow(this)
            {
                Icon = this.Icon,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            controlsManagement.AddWindowEventHandlers(hw);

            isAppLoading = false;
            var res = hw.ShowDialog();

            // Only an explicit true result saves. A false or null result cancels the changes.
            if (res.GetValueOrDefault() == true)
            {
                controlsManagement.SaveHandler.Save(hw);
            }
            else
            {
                controlsManagement.CancelHandler.Cancel(hw);
            }
        }

        /// <summary>
        /// Loads the next batch of history records when a scroll ends on the history list.
        /// Intermediate scroll events are ignored.
        /// </summary>
        private void MonitorListView_Scroll(object sender, ScrollEventArgs e)
        {
            var listView = (sender as System.Windows.Controls.ListView);

            if (listView.Name == "HistoryMonitorListView" && e.ScrollEventType == ScrollEventType.EndScroll)
            {
                GetNextNMonitoringDataBatch();
            }
        }

        /// <summary>
        /// PageDown on any list wired to this handler requests the next batch, whichever view it
        /// belongs to.
        /// </summary>
        private void MonitorListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Next)
            {
                GetNextNMonitoringDataBatch();
            }
        }

        /// <summary>
        /// Every wheel notch on the history list requests the next batch.
        /// </summary>
        private void MonitorListView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var listView = (sender as System.Windows.Controls.ListView);

            if (listView.Name == "HistoryMonitorListView")
            {
                GetNextNMonitoringDataBatch();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree under parent for the first element whose exact
        /// runtime type is targetType; subclasses do not match. Returns null if none is found.
        /// </summary>
        private UIElement FindElementRecursive(FrameworkElement parent, Type targetType)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count == 0)
                return null;

            UIElement foundElement = null;
            for (int i = 0; i < count; i++)
            {
                object child = VisualTreeHelper.GetChild(parent, i);
                Type childType = child.GetType();
                if (childType == targetType)
                {
                    foundElement = child as UIElement;
                    break;
                }
                else
                    foundElement = FindElementRecursive(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, targetType);

                if (foundElement != null)
                    break;
            }
            return foundElement;
        }
    }
}
