using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using ServiceClient;
using ServiceClient.WAFService;
using System.Windows.Media.Animation;
using Ops;
using CustomControls;

namespace Monitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region Private Methods
        /// <summary>
        /// Helper function that returns the GridViewColumnHeader object in the grid parameter for a specified propertyName
        /// </summary>
        /// <param name="grid">grid to search the column in</param>
        /// <param name="propertyName">propertyName of the column to search for</param>
        /// <returns>GridViewColumnHeader for the corresponding column</returns>
        private GridViewColumnHeader GetColumnHeader(GridView grid, ObservableCollection<ColumnType> columns, string propertyName)
        {
            foreach(ColumnType item in columns)
            {
                // The header resource key is the item name up to its first underscore plus
                // "_Header", e.g. "historyentryindex_MenuItem" becomes "historyentryindex_Header".
                // A name without an underscore makes IndexOf return -1 and Substring throw.
                // FindResource throws when the key is not defined.
                var columnHeaderName = item.Name.Substring(0, item.Name.IndexOf("_")) + "_Header";
                var columnObject = FindResource(columnHeaderName) as GridViewColumn;
                if(GridViewSort.GetPropertyName(columnObject) == propertyName)
                {
                    // Returns null when the header is not a GridViewColumnHeader.
                    return columnObject.Header as GridViewColumnHeader;
                }
            }
            //because we update the header items in an async method, sometimes
            //it will return a null result because this is called on the main thread.
            //We can't have the GridViewSort class call this async method, so we return
            //a null value and we will attempt to set the GridViewColumnHeader in the OrderByName method
            //which will be called after the headers have been updated
            return null;
        }
        /// <summary>
        /// Gets the next 1000 history records when user hits bottom of list
        /// </summary>
        private void GetNextNMonitoringDataBatch()
        {
            var verticalScrollChanged = (System.Windows.Controls.Primitives.ScrollBar)FindElementRecursive(HistoryMonitorListView, typeof(System.Windows.Controls.Primitives.ScrollBar));
            //
            // Check that the scrollbar has actually reached the bottom of the listview.
            //
            if (verticalScrollChanged.Value == verticalScrollChanged.Maximum)
            {
                Collection<MonitoringData> next1000Data = new Collection<MonitoringData>();
                if (Period == MonitoringPeriod.All)
                {
                    // For All, both time bounds are sent as 0; the other periods send start and
                    // end as UTC Windows file times.
                    next1000Data = client.GetMonitoringData(HistorySelectedPrinters, 0, 0, historySelectedStatus, existingIndexes, SearchText, ShowArchived, false, OEMID);
                }
                else
                {
                    next1000Data = client.GetMonitoringData(HistorySelectedPrinters, start.ToFileTimeUtc(), end.ToFileTimeUtc(), historySelectedStatus, existingIndexes, SearchText, ShowArchived, false, OEMID);
                }
                //
                // Check that the webservice returned any records.
                //
                if (next1000Data != null && next1000Data.Count > 0)
                {
                    foreach (var item in next1000Data)
                    {
                        // Every loaded EntryIndex is kept and sent with the next request, so the
                        // list passed to the service grows by one entry per record loaded.
                        existingIndexes.Add(item.EntryIndex);
                        historyData?.Add(item);
                    }
                }
                //
                // Clear the records already in the listview so no duplicates are shown.
                //
                if (HistoryMonitoringDataList.Source != null && !ReferenceEquals(HistoryMonitoringDataList.Source, historyData))
                {//necessary for switching from real time to history or vice versa
                    (HistoryMonitoringDataList.Source as Collection<MonitoringData>).Clear();
                }
                HistoryMonitoringDataList.Source = historyData;
                //
                // Update the label next to the search box with how many records are shown and whether more can be shown
                //
                if (historyData == null || historyData.Count() == 0)
                {
                    // Shown when no records are loaded.
                    HistoryShowingLabel.Content = App._resources["NothingToShowLabel"].ToString();
                }
                else if (historyData.Count() % 1000 == 0)
                {
                    HistoryShowingLabel.Content = string.Format(App._resources["HistoryShowingLabel"].ToString(), historyData.Count()) + " " + App._resources["ScrollDownForMoreLabel"].ToString();
                }
                else
                {
                    HistoryShowingLabel.Content = string.Format(App._resources["HistoryShowingLabel"].ToString(), historyData.Count());
                }
                //
                // Dynamically set the sorting headers for the history grid
                //
                if (historyData != null && historyData.Count > 0)
                {
                    // Runs only when records exist. Any user-chosen sort is replaced by EntryIndex
                    // ascending, and the bold marker is moved to that header. Each header must be
                    // a GridViewColumnHeader for the cast to work.
                    foreach (var col in historyMonitorGrid.Columns)
                    {
                        if ((col.Header as GridViewColumnHeader).FontWeight == FontWeights.Bold)
                        {
                            (col.Header as GridViewColumnHeader).FontWeight = FontWeights.Normal;
                        }
                    }
                    var defaultSortHeader = (FindResource("historyentryindex_Header") as GridViewColumn).Header as GridViewColumnHeader;
                    defaultSortHeader.FontWeight = FontWeights.Bold;

                    // Cleared first so EntryIndex is the only sort key.
                    HistoryMonitoringDataList.View.SortDescriptions.Clear();
                    HistoryMonitoringDataList.View.SortDescriptions.Add(new SortDescription("EntryIndex", ListSortDirection.Ascending));
                    GridViewSort.SetSortedColumnHeader(HistoryMonitorListView, defaultSortHeader);
                    //set checkboxes
                    HistorySelectItems();
                }
            }
        }
        /// <summary>
        /// Checks to see if any filter has changed from the user's action
        /// </summary>
        private void CheckRealTimeFilters()
        {
            // Any exception while applying the stored real-time preferences resets them. The reset
            // handler is called with null sender and args.
            try
            {
                // False keeps the stored widths of autosize columns unchanged.
                SetRealTimeColumns(false);
                SetRealTimeSelectedStatus();
                SetRealTimeSelectedPrinters();
            }
            catch (Exception)
            {
                RealTimeResetMenuItem_Click(null, null);
            }
        }
        /// <summary>
        /// Modifies the columns in the Real Time grid to display the custom user preference
        /// </summary>
        private void SetRealTimeColumns(bool hasChanged)
        {

            FindResource("realTimeColumnsContextMenuButton");

            //clear the columns
            try
            {
                realTimeMonitorGrid.Columns.Clear();
            }
            catch { }
            //set the columns
            if (App.UserPrefs.RealTimeColumns != null)
            {
                for (int index = 0; index < App.UserPrefs.RealTimeColumns.Columns.Count; index++)
                {
                    var runObject = App.UserPrefs.RealTimeColumns.Columns[index].Name.Substring(0, App.UserPrefs.RealTimeColumns.Columns[index].Name.IndexOf("_")) + "_Header";
                    // Each checked entry adds its shared header resource once; the Contains test
                    // stops a repeated entry from adding the same column object twice.
                    if (!realTimeMonitorGrid.Columns.Contains(FindResource(runObject) as GridViewColumn) && App.UserPrefs.RealTimeColumns.Columns[index].IsChecked)
                    {
                        //set the column in the grid
                        realTimeMonitorGrid.Columns.Add(FindResource(runObject) as GridViewColumn);
                        // Offset columns take the stored width as a fixed size.
                        if (App.UserPrefs.RealTimeColumns.Columns[index].ColumnWidth.WidthType == WidthType.Offset)
                        {
                            realTimeMonitorGrid.Columns[realTimeMonitorGrid.Columns.Count - 1].Width = Convert.ToDouble(App.UserPrefs.RealTimeColumns.Columns[index].ColumnWidth.OffsetValue);
                        }
                        else if (App.UserPrefs.RealTimeColumns.Columns[index].ColumnWidth.WidthType == WidthType.Autosize)
                        {

                            // Only when the caller reports a change is the rendered width copied
                            // into the preferences. A rebuild with false keeps the stored value.
                            if (hasChanged)
                            {
                                App.UserPrefs.RealTimeColumns.Columns[index].ColumnWidth.OffsetValue = realTimeMonitorGrid.Columns[realTimeMonitorGrid.Columns.Count - 1].ActualWidth;
                            }

                            // Assigning the concrete width first makes the following NaN a real
                            // change of the Width property, so WPF measures the column again
                            // instead of keeping the old auto width. NaN means auto-size for a
                            // GridViewColumn.
                            realTimeMonitorGrid.Columns[realTimeMonitorGrid.Columns.Count - 1].Width = realTimeMonitorGrid.Columns[realTimeMonitorGrid.Columns.Count - 1].ActualWidth;
                            //to make sure the column is automatically resized when new data flows in, we set the value back to auto
                            realTimeMonitorGrid.Columns[realTimeMonitorGrid.Columns.Count - 1].Width = Double.NaN;

                        }
                    }
                    //reset the property changed event handlers
                    ((INotifyPropertyChanged)(FindResource(runObject) as GridViewColumn)).PropertyChanged += new PropertyChangedEventHandler(MainWindow_PropertyChanged);
                }
            }

            // Sort settings are applied after the columns are rebuilt.
            RealTimeOrderByPropertyName = App.UserPrefs.RealTimeOrderBy;
            RealTimeOrderDirection = App.UserPrefs.RealTimeOrderDirection;
        }
        /// <summary>
        /// Modifies the columns in the History grid to display the custom user preference
        /// </summary>
        private void SetHistoryColumns(bool hasChanged)
        {
            //clear the columns
            try
            {
                historyMonitorGrid.Columns.Clear();
            }
            catch { }
            //set the columns
            if (App.UserPrefs.HistoryColumns != null)
            {
                for (int index = 0; index < App.UserPrefs.HistoryColumns.Columns.Count; index++)
                {
                    var runObject = App.UserPrefs.HistoryColumns.Columns[index].Name.Substring(0, App.UserPrefs.HistoryColumns.Columns[index].Name.IndexOf("_")) + "_Header";
                    if (!historyMonitorGrid.Columns.Contains(FindResource(runObject) as GridViewColumn) && App.UserPrefs.HistoryColumns.Columns[index].IsChecked)
                    {
                        //set the column in the grid
                        historyMonitorGrid.Columns.Add(FindResource(runObject) as GridViewColumn);
                        if (App.UserPrefs.HistoryColumns.Columns[index].ColumnWidth.WidthType == WidthType.Offset)
                        {
                            historyMonitorGrid.Columns[historyMonitorGrid.Columns.Count - 1].Width = Convert.ToDouble(App.UserPrefs.HistoryColumns.Columns[index].ColumnWidth.OffsetValue);
                        }
                        else if (App.UserPrefs.HistoryColumns.Columns[index].ColumnWidth.WidthType == WidthType.Autosize)
                        {

                            // Only when the caller reports a change is the rendered width copied
                            // into the preferences.
                            if (hasChanged)
                            {
                                App.UserPrefs.HistoryColumns.Columns[index].ColumnWidth.OffsetValue = historyMonitorGrid.Columns[historyMonitorGrid.Columns.Count - 1].ActualWidth;
                            }

                            // Assigning the concrete width first makes the following NaN a real
                            // change, so the column is measured again.
                            historyMonitorGrid.Columns[historyMonitorGrid.Columns.Count - 1].Width = historyMonitorGrid.Columns[historyMonitorGrid.Columns.Count - 1].ActualWidth;
                            //to make sure the column is automatically resized when new data flows in, we set the value back to auto
                            historyMonitorGrid.Columns[historyMonitorGrid.Columns.Count - 1].Width = Double.NaN;

                        }
                    }
                    //reset the property changed event handlers
                    ((INotifyPropertyChanged)(FindResource(runObject) as GridViewColumn)).PropertyChanged += new PropertyChangedEventHandler(MainWindow_PropertyChanged);
                }
            }
            HistoryOrderByPropertyName = App.UserPrefs.HistoryOrderBy;
            HistoryOrderDirection = App.UserPrefs.HistoryOrderDirection;
        }
        /// <summary>
        /// Event handler for setting the column widths
        /// </summary>
        private void MainWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The flag is one-shot. The first column change after it is armed records the width,
            // then the flag is cleared so later changes are ignored until it is set again.
            if (autosize)
            {
                autosize = false;
                if (!isHistory)
                {
                    //resolve the column index
                    int index = realTimeMonitorGrid.Columns.IndexOf(sender as GridViewColumn);
                    // Maps the column's position in the grid back to its index in the preferences
                    // list by counting only checked entries. For example, with prefs [A checked, B
                    // unchecked, C checked], grid index 1 gives count 3, so the entry updated is 2
                    // (C). This relies on the grid holding the checked columns in preference
                    // order, and on the sender being in the grid: an index of -1 leaves count at
                    // 0.
                    int count2 = 0;
                    int count = 0;
                    while (count2 <= index)
                    {
                        if (App.UserPrefs.RealTimeColumns.Columns[count].IsChecked)
                        {
                            count2++;
                        }
                        count++;
                    }
                    // Marks the column as autosize and stores its current rendered width.
                    App.UserPrefs.RealTimeColumns.Columns[count - 1].ColumnWidth.WidthType = WidthType.Autosize;
                    App.UserPrefs.RealTimeColumns.Columns[count - 1].ColumnWidth.OffsetValue = ((sender as GridViewColumn).ActualWidth);
                }
                else
                {
                    //resolve the column index
                    int index = historyMonitorGrid.Columns.IndexOf(sender as GridViewColumn);
                    // Same mapping as above, against the history preferences.
                    int count2 = 0;
                    int count = 0;
                    while (count2 <= index)
                    {
                        if (App.UserPrefs.HistoryColumns.Columns[count].IsChecked)
                        {
                            count2++;
                        }
                        count++;
                    }
                    // Marks the column as autosize and stores its current rendered width.
                    App.UserPrefs.HistoryColumns.Columns[count - 1].ColumnWidth.WidthType = WidthType.Autosize;
                    App.UserPrefs.HistoryColumns.Columns[count - 1].ColumnWidth.OffsetValue = ((sender as GridViewColumn).ActualWidth);

                }
            }
        }
        /// <summary>
        /// Loads the status IDs into memory for use in queries
        /// </summary>
        private void SetRealTimeSelectedStatus()
        {
            try
            {
                // Clear throws when the field is null, and the catch creates the collection
                // instead. Either way it ends up empty before refilling.
                realTimeSelectedStatus.Clear();
            }
            catch
            {
                realTimeSelectedStatus = new Collection<int>();
            }
            //set statuses
            foreach (StatusType item in App.UserPrefs.RealTimeStatus.States)
            {
                if (item.IsChecked)
                {
                    // A name with no mapping is added as -1.
                    realTimeSelectedStatus.Add(GetRealTimeStatusValue(item.Name));
                }
            }
        }
        /// <summary>
        ///  Loads the Printers IDs selected into memory for use in queries
        /// </summary>
        private void SetRealTimeSelectedPrinters()
        {
            try
            {
                RealTimeSelectedPrinters.Clear();
            }
            catch
            {
                RealTimeSelectedPrinters = new Collection<string>();
            }
            //set printers
            foreach (PrinterData item in App.UserPrefs.RealTimePrinters.Printers)
            {
                if (item.IsPrinterChecked)
                {
                    RealTimeSelectedPrinters.Add(item.ID);
                }
            }
        }
        /// <summary>
        ///  Loads the Printers IDs selected into memory for use in queries
        /// </summary>
        private void SetHistorySelectedPrinters()
        {
            try
            {
                HistorySelectedPrinters.Clear();
            }
            catch
            {
                HistorySelectedPrinters = new Collection<string>();
            }
            //set printers
            foreach (PrinterData item in App.UserPrefs.HistoryPrinters.Printers)
            {
                if (item.IsPrinterChecked)
                {
                    HistorySelectedPrinters.Add(item.ID);
                }
            }
        }
        /// <summary>
        /// Gets the value of the status in the menu item
        /// </summary>
        /// <param name="name">name of the status</param>
        /// <returns>status mapped value</returns>
        private int GetRealTimeStatusValue(string name)
        {
            // Codes 0 to 10 match the history mapping below; any unknown name returns -1.
            switch (name)
            {
                case "realtimestarted_MenuItem":
                    return 0;
                case "realtimepreprocessing_MenuItem":
                    return 1;
                case "realtimeprinting_MenuItem":
                    return 2;
                case "realtimesave_MenuItem":
                    return 3;
                case "realtimepostprocessing_MenuItem":
                    return 4;
                case "realtimewaiting_MenuItem":
                    return 5;
                case "realtimeexecuting_MenuItem":
                    return 6;
                case "realtimesuccess_MenuItem":
                    return 7;
                case "realtimecanceled_MenuItem":
                    return 8;
                case "realtimeerror_MenuItem":
                    return 9;
                case "realtimewarning_MenuItem":
                    return 10;
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Checks to see if any filter has changed from the user's action
        /// </summary>
        private void CheckHistoryFilters()
        {
            try
            {
                SetHistoryColumns(false);
                SetHistorySelectedStatus();
                SetHistorySelectedPrinters();
                SearchText = App.UserPrefs.SearchText;
                // A stored period of -1 means none was saved, and the view falls back to ThisWeek.
                // The saved int is cast to the enum without a range check.
                if (App.UserPrefs.Period > -1)
                {
                    Period = (MonitoringPeriod)App.UserPrefs.Period;
                    // The pickers are restored only for a date range; other periods ignore the
                    // stored dates.
                    if (Period == MonitoringPeriod.DateRange)
                    {
                        startPeriodPicker.SelectedDate = App.UserPrefs.StartDate;
                        startTimePicker.SelectedTime = App.UserPrefs.StartTime;
                        stopPeriodPicker.SelectedDate = App.UserPrefs.StopDate;
                        stopTimePicker.SelectedTime = App.UserPrefs.StopTime;
                    }
                }
                else
                {
                    Period = MonitoringPeriod.ThisWeek;
                }
            }
            catch (Exception)//we have a bad file, reset the view filters/preferences
            {
                HistoryResetMenuItem_Click(null, null);
            }
        }
        /// <summary>
        /// Loads the status IDs into memory for use in queries
        /// </summary>
        private void SetHistorySelectedStatus()
        {
            //clear the collection
            try
            {
                // Clear throws when the field is null, and the catch creates the collection
                // instead.
                historySelectedStatus.Clear();
            }
            catch
            {
                historySelectedStatus = new Collection<int>();
            }
            //set statuses
            foreach (StatusType item in App.UserPrefs.HistoryStatus.States)
            {
                if (item.IsChecked)
                {
                    historySelectedStatus.Add(GetHistoryStatusValue(item.Name));
                }
            }
        }
        /// <summary>
        /// Gets the mapped value for the menu item
        /// </summary>
        /// <param name="name">name of the status</param>
        /// <returns>mapped value</returns>
        private int GetHistoryStatusValue(string name)
        {
            // Uses the same codes as the real-time mapping; any unknown name returns -1.
            switch (name)
            {
                case "historystarted_MenuItem":
                    return 0;
                case "historypreprocessing_MenuItem":
                    return 1;
                case "historyprinting_MenuItem":
                    return 2;
                case "historysave_MenuItem":
                    return 3;
                case "historypostprocessing_MenuItem":
                    return 4;
                case "historywaiting_MenuItem":
                    return 5;
                case "historyexecuting_MenuItem":
                    return 6;
                case "historysuccess_MenuItem":
                    return 7;
                case "historycanceled_MenuItem":
                    return 8;
                case "historyerror_MenuItem":
                    return 9;
                case "historywarning_MenuItem":
                    return 10;
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Click event handler to close the window
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Close runs Window_Closing first, so preferences are saved before the process ends.
            // Exit then stops the process even if workers or other windows are still running.
            Environment.Exit(0);
        }

        /// <summary>
        /// Click event handler that opens the help page for the window
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp();
        }
        /// <summary>
        /// Event handler that saves the user's preferences when the window is closed
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Preferences are saved only while the window is visible; closing it when hidden skips
            // the save.
            if (this.IsVisible)
            {
                App.UserPrefs.Maximized = (WindowState == WindowState.Maximized);
                App.UserPrefs.WindowTop = Top;
                App.UserPrefs.WindowLeft = Left;
                App.UserPrefs.WindowHeight = this.Height;
                App.UserPrefs.WindowWidth = this.Width;
                App.UserPrefs.ShowArchived = ShowArchived;
                if (RealTimeMonitorListView != null && RealTimeMonitorListView.Items != null && RealTimeMonitorListView.Items.SortDescriptions.Count > 0)
                {
                    // Only the first sort key is persisted.
                    App.UserPrefs.RealTimeOrderBy = RealTimeMonitorListView.Items.SortDescriptions[0].PropertyName;
                    App.UserPrefs.RealTimeOrderDirection = RealTimeMonitorListView.Items.SortDescriptions[0].Direction;
                }
                else//if RealTimeMonitorListView.Items is null, because the results were empty, 
                    //use what was previously set
                {
                    App.UserPrefs.RealTimeOrderBy = RealTimeOrderByPropertyName;
                    App.UserPrefs.RealTimeOrderDirection = RealTimeOrderDirection;
                }
                // History filters are written only when setHistoryFilters is set.
                // SelectedDate.Value throws if either date picker has no date.
                if (setHistoryFilters)
                {
                    App.UserPrefs.Period = (int)Period;
                    App.UserPrefs.StartDate = startPeriodPicker.SelectedDate.Value;
                    App.UserPrefs.StartTime = startTimePicker.SelectedTime;
                    App.UserPrefs.StopDate = stopPeriodPicker.SelectedDate.Value;
                    App.UserPrefs.StopTime = stopTimePicker.SelectedTime;
                    App.UserPrefs.SearchText = SearchText;
                    if (HistoryMonitorListView != null && HistoryMonitorListView.Items != null && HistoryMonitorListView.Items.SortDescriptions.Count > 0)
                    {
                        App.UserPrefs.HistoryOrderBy = HistoryMonitorListView.Items.SortDescriptions[0].PropertyName;
                        App.UserPrefs.HistoryOrderDirection = HistoryMonitorListView.Items.SortDescriptions[0].Direction;
                    }
                    else//if HistoryMonitorListView.Items is null, because the results were empty, 
                    //use what was previously set
                    {
                        App.UserPrefs.HistoryOrderBy = HistoryOrderByPropertyName;
                        App.UserPrefs.HistoryOrderDirection = HistoryOrderDirection;
                    }
                }
                App.UserPrefs.Save();
            }

            //tell webserver there are no announcements to change the image back to blank
            if (news.announcements != null && news.announcements.mustShowAnnouncements)
            {
                news.announcements.SaveShownAnnouncements();
            }

            //update google analytics
            try
            {
                // Failures here are ignored so the remaining shutdown steps still run.
                controlsManagement.CloseHandler.Close();
            }
            catch
            { }

            // The mutex is released before workers are cancelled and before the other application
            // is started.
            singleClient.releaseMutex();
            EndAllThreads();

            UtilOps.StartApplication(OEMID, "GoogleAnalytics", -1, "", false, false);
        }
        /// <summary>
        /// Cancels all existing background workers
        /// </summary>
        private void EndAllThreads()
        {

            //try to end thread
            try
            {
                // CancelAsync throws InvalidOperationException when the worker does not support
                // cancellation. Each worker has its own try so one failure does not stop the rest.
                realTimeWorker.CancelAsync();
                realTimeWorker.Dispose();
            }
            catch
            { }
            //try to end thread
            try
            {
                realTimeNotificationWorker.CancelAsync();
                realTimeNotificationWorker.Dispose();
            }
            catch
            { }
            //try to end thread
            try
            {
                historyWorker.CancelAsync();
                historyWorker.Dispose();
            }
            catch
            { }
            //try to end thread
            try
            {
                enableMonitoringWorker.CancelAsync();
                enableMonitoringWorker.Dispose();
            }
            catch
            { }
        }
        /// <summary>
        /// Click event handler for adding and removal of columns in the Real Time grid
        /// </summary>
        private void RealTimeColumnButton_Click(object sender, RoutedEventArgs e)
        {
            //set ordering
            try
            {
                // A failure to apply ordering is logged as a warning, but the menu still opens.
                SetRealTimeOrdering();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "RealTimeColumnButton_Click: error - " + ex.Message);
            }
            var columnsContextMenu = FindResource("realTimeColumnsContextMenuButton") as ContextMenu;
            // Rebuilt from the preferences on every open.
            columnsContextMenu.Items.Clear();
            //load columns
            foreach (ColumnType Name in App.UserPrefs.RealTimeColumns.Columns)
            {
                if (Name.IsVisible)
                {
                    //get the reference to the menu item
                    var realTimeColumnHeader = FindResource(Name.Name) as MenuItem;
                    realTimeColumnHeader.Visibility = Visibility.Visible;
                    realTimeColumnHeader.IsChecked = Name.IsChecked;
                    columnsContextMenu.Items.Add(realTimeColumnHeader);
                    // The Name is set so the click handler can recover the column prefix, the part
                    // before the first underscore.
                    realTimeColumnHeader.Name = Name.Name;
                }
            }
            // Group headers inserted here shift the positions of the column items that the click
            // handler reads.
            TryAddRealTimeColumnsGroup(columnsContextMenu);
            columnsContextMenu.Items.Add(new Separator());
            columnsContextMenu.Items.Add(FindResource("realtimemorecolumnoptions_MenuItem") as MenuItem);
            columnsContextMenu.PlacementTarget = sender as Button;
            columnsContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            // Toggling lets a second click on the button close the menu.
            columnsContextMenu.IsOpen = !columnsContextMenu.IsOpen;
            controlsManagement.AddContextMenuEventHandler(columnsContextMenu);
        }
        /// <summary>
        /// Handler for adding or removing a column in the Real Time grid
        /// </summary>
        private void RealTimeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The item Name must contain an underscore; the part before it forms the resource
            // keys.
            var name = (sender as MenuItem).Name.Substring(0, (sender as MenuItem).Name.IndexOf('_'));
            if ((sender as MenuItem).IsChecked)
            {
                //determine the index of the column checkbox
                var indexOfMenuItem = (FindResource("realTimeColumnsContextMenuButton") as ContextMenu).Items.IndexOf(sender as MenuItem);
                int count2 = 0;
                var count = 0;
                //find out what the index is in columns
                for (count = 0; count < indexOfMenuItem; count++)
                {
                    if (count < App.UserPrefs.RealTimeColumns.Columns.Count)
                    {
                        if (App.UserPrefs.RealTimeColumns.Columns[count].IsChecked)
                        {
                            count2++;
                        }
                    }
                }
                realTimeMonitorGrid.Columns.Insert(count2, this.FindResource(name + "_Header") as GridViewColumn);
                SetRealTimeColumnCheckedValue(name + "_MenuItem", true);
            }
            else
            {
                realTimeMonitorGrid.Columns.Remove(this.FindResource(name + "_Header") as GridViewColumn);
                SetRealTimeColumnCheckedValue(name + "_MenuItem", false);
            }
        }
        /// <summary>
        /// Handler for adding or removing a column in the History grid
        /// </summary>
        private void HistoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The item Name must contain an underscore; the part before it forms the resource
            // keys.
            var name = (sender as MenuItem).Name.Substring(0, (sender as MenuItem).Name.IndexOf('_'));
            if ((sender as MenuItem).IsChecked)
            {
                //determine the index of the column checkbox
                var indexOfMenuItem = (FindResource("HistoryColumnsContextMenuButton") as ContextMenu).Items.IndexOf(sender as MenuItem);
                int count2 = 0;
                var count = 0;
                //find out what the index is in columns
                for (count = 0; count < indexOfMenuItem; count++)
                {
                    if (count < App.UserPrefs.HistoryColumns.Columns.Count)
                    {
                        if (App.UserPrefs.HistoryColumns.Columns[count].IsChecked)
                        {
                            count2++;
                        }
                    }
                }
                historyMonitorGrid.Columns.Insert(count2, this.FindResource(name + "_Header") as GridViewColumn);
                SetHistoryColumnCheckedValue(name + "_MenuItem", true);
            }
            else
            {
                historyMonitorGrid.Columns.Remove(this.FindResource(name + "_Header") as GridViewColumn);
                SetHistoryColumnCheckedValue(name + "_MenuItem", false);
            }
        }
        /// <summary>
        /// Handler for changing the status filter
        /// </summary>
        private void RealTimeStatusMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var runMenuItem = sender as MenuItem;
            if (runMenuItem.IsChecked)
            {
                realTimeSelectedStatus.Add(GetRealTimeStatusValue(runMenuItem.Name));
            }
            else
            {
                // Collection.Remove drops only the first matching value.
                realTimeSelectedStatus.Remove(GetRealTimeStatusValue(runMenuItem.Name));
            }
            //update the value in memory
            SetRealTimeStatusCheckedValue(runMenuItem.Name, runMenuItem.IsChecked);
            // The running worker is cancelled and replaced. The status list and the updated flag
            // are set before the new worker starts, so it reads the new filter. Each failure is
            // ignored so a missing or already-disposed worker does not block the restart.
            try
            {
                realTimeWorker.CancelAsync();
                realTimeWorker.Dispose();
            }
            catch
            { }
            realTimeFiltersUpdated = true;
            realTimeWorker = CreateBackgroundWorker();
            realTimeWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Sets the Real Time status value based on the name parameter in the user preferences
        /// </summary>
        /// <param name="name">the menu items name</param>
        /// <param name="isChecked">whether the menu item is checked</param>
        private void SetRealTimeStatusCheckedValue(string name, bool isChecked)
        {
            foreach (StatusType item in App.UserPrefs.RealTimeStatus.States)
            {
                if (item.Name == name)
                {
                    item.IsChecked = isChecked;
                }
            }
        }
        /// <summary>
        /// Sets the Real Time column value based on the name parameter in the user preferences
        /// </summary>
        /// <param name="name">the menu items name</param>
        /// <param name="isChecked">whether the menu item is checked</param>
        private void SetRealTimeColumnCheckedValue(string name, bool isChecked)
        {
            foreach (ColumnType item in App.UserPrefs.RealTimeColumns.Columns)
            {
                if (item.Name == name)
                {
                    item.IsChecked = isChecked;
                }
            }
        }
        /// <summary>
        /// Sets the History column value based on the name parameter in the user preferences
        /// </summary>
        /// <param name="name">the menu items name</param>
        /// <param name="isChecked">whether the menu item is checked</param>
        private void SetHistoryColumnCheckedValue(string name, bool isChecked)
        {
            foreach (ColumnType item in App.UserPrefs.HistoryColumns.Columns)
            {
                if (item.Name == name)
                {
                    item.IsChecked = isChecked;
                }
            }
        }

        /// <summary>
        /// Handler for changing the status filter
        /// </summary>
        private void HistoryStatusMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var runMenuItem = sender as MenuItem;
            if (runMenuItem.IsChecked)
            {
                historySelectedStatus.Add(GetHistoryStatusValue(runMenuItem.Name));
            }
            else
            {
                historySelectedStatus.Remove(GetHistoryStatusValue(runMenuItem.Name));
            }
            //update the value in memory
            SetHistoryStatusCheckedValue(runMenuItem.Name, runMenuItem.IsChecked);
            // Reloads the history with the updated status list.
            GetHistoryMonitoringData();
        }
        /// <summary>
        /// Sets the History status value based on the name parameter in the user preferences
        /// </summary>
        /// <param name="name">the menu items name</param>
        /// <param name="isChecked">whether the menu item is checked</param>
        private void SetHistoryStatusCheckedValue(string name, bool isChecked)
        {
            foreach (StatusType item in App.UserPrefs.HistoryStatus.States)
            {
                if (item.Name == name)
                {
                    item.IsChecked = isChecked;
                }
            }
        }
        /// <summary>
        /// Click event handler for Tools button
        /// </summary>
        private void ToolsButton_Click(object sender, RoutedEventArgs e)
        {
            var columnsContextMenu = FindResource("DeleteMenu") as ContextMenu;
            columnsContextMenu.PlacementTarget = sender as Button;
            columnsContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            columnsContextMenu.IsOpen = !columnsContextMenu.IsOpen;
            controlsManagement.AddContextMenuEventHandler(columnsContextMenu);
        }

        #endregion
        #region Event Handlers
        /// <summary>
        /// Opens the selected event in detailed view
        /// </summary>
        private void MonitorListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on a column header are ignored so they do not open details.
            var hitTest = e.MouseDevice.DirectlyOver;
            if (hitTest != null && hitTest is FrameworkElement && !(hitTest is GridViewColumnHeader))
            {
                isAppLoading = true;
                List<MonitoringData> selectedValues = new List<MonitoringData>();
                // The real-time selection wins when that view is active; otherwise the history
                // selection is used.
                if (isRealTime && RealTimeMonitorListView.SelectedItems != null && RealTimeMonitorListView.SelectedItems.Count > 0)
                {
                    foreach (var item in RealTimeMonitorListView.SelectedItems)
                    {
                        selectedValues.Add((item as MonitoringData));
                    }
                }
                else if(HistoryMonitorListView.SelectedItems != null && HistoryMonitorListView.SelectedItems.Count > 0)
                {
                    foreach (var item in HistoryMonitorListView.SelectedItems)
                    {
                        selectedValues.Add((item as MonitoringData));
                    }
                }
                if(selectedValues.Count > 0)
                {
                    DetailsWindow details = new DetailsWindow(selectedValues);
                    details.Icon = this.Icon;
                    details.Owner = this;
                    details.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    controlsManagement.AddWindowEventHandlers(details);
                    // Cleared before ShowDialog, which blocks until the details window closes. The
                    // window's state is saved after it closes.
                    isAppLoading = false;
                    details.ShowDialog();
                    controlsManagement.SaveHandler.Save(details);
                }
            }
        }
        /// <summary>
        /// Click event handler for Printers button
        /// </summary>
        private void RealTimePrintersButton_Click(object sender, RoutedEventArgs e)
        {
            var columnsContextMenu = FindResource("RealTimePrintersContextMenu") as ContextMenu;
            try
            {
                columnsContextMenu.Items.Clear();
            }
            catch
            { }
            foreach (PrinterData Name in App.UserPrefs.RealTimePrinters.Printers)
            {
                if (Name.IsVisible)
                {
                    // The menu is rebuilt on every open. Tag carries the printer ID for the click
                    // handler.
                    var realTimePrinterItem = new MenuItem();
                    realTimePrinterItem.IsCheckable = true;
                    realTimePrinterItem.Visibility = Visibility.Visible;
                    realTimePrinterItem.IsChecked = Name.IsPrinterChecked;
                    columnsContextMenu.Items.Add(realTimePrinterItem);
                    realTimePrinterItem.Header = Name.Name;
                    realTimePrinterItem.Click += new RoutedEventHandler(RealTimePrintersMenuItem_Click);
                    realTimePrinterItem.Tag = Name.ID;
                    realTimePrinterItem.Style = FindResource("PrinterMenuItemStyle") as Style;
                }
            }
            //we have no printers show the experience
            if (App.UserPrefs.RealTimePrinters.Printers.Count == 0)
            {
                columnsContextMenu.Items.Add(FindResource("realtimenoprinters_MenuItem") as MenuItem);
                columnsContextMenu.PlacementTarget = sender as Button;
                columnsContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                columnsContextMenu.IsOpen = !columnsContextMenu.IsOpen;
            }
            else
            {
                TryAddRealTimePrintersGroup(columnsContextMenu);
                //show more printers button
                columnsContextMenu.Items.Add(new Separator());
                columnsContextMenu.Items.Add(FindResource("realtimeprintersmoreoptions_MenuItem") as MenuItem);
                columnsContextMenu.PlacementTarget = sender as Button;
                columnsContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                columnsContextMenu.IsOpen = !columnsContextMenu.IsOpen;
                controlsManagement.AddContextMenuEventHandler(columnsContextMenu);
            }
        }
        /// <summary>
        /// Used to add the group option for Real Time
        /// </summary>
        private void TryAddRealTimePrintersGroup(ContextMenu statusCM)
        {
            try
            {
                // False sorts before true, so non-deleted printers come first, each block ordered
                // by name.
                var Ordered = App.UserPrefs.RealTimePrinters.Printers.OrderBy(p => p.IsDeleted).ThenBy(p => p.Name).ToList();
                for (int index = 0; index < Ordered.Count; index++)
                {
                    // Group headers are added only when every printer is checked and visible and
                    // the stored list is already in the sorted order. In that case the menu
                    // positions match the list positions used below. Any mismatch returns without
                    // adding headers.
                    if (Ordered[index].ID != App.UserPrefs.RealTimePrinters.Printers[index].ID ||
                        !App.UserPrefs.RealTimePrinters.Printers[index].IsPrinterChecked ||
                        !App.UserPrefs.RealTimePrinters.Printers[index].IsVisible)
                    {
                        return;
                    }
                }
                //add the group
                var indexOfFirstItem = App.UserPrefs.RealTimePrinters.Printers.IndexOf(App.UserPrefs.RealTimePrinters.Printers.First(p => !p.IsDeleted));
                if (indexOfFirstItem > -1)
                {
                    var group = FindResource("realtimeexistingprinters_MenuItem") as MenuItem;
                    statusCM.Items.Insert(0, group);
                }
                indexOfFirstItem = App.UserPrefs.RealTimePrinters.Printers.IndexOf(App.UserPrefs.RealTimePrinters.Printers.First(p => p.IsDeleted));
                if (indexOfFirstItem > -1)
                {
                    var group = FindResource("realtimedeletedprinters_MenuItem") as MenuItem;
                    // The extra 1 accounts for the existing-printers header already inserted at
                    // position 0. For example, with printers [P1, P2, D1 (deleted)], the
                    // deleted-printers header goes in at 2 + 1 = 3, giving [Existing, P1, P2,
                    // Deleted, D1].
                    statusCM.Items.Insert(indexOfFirstItem + 1, group);
                }
            }
            catch
            { }
        }

        #endregion
    }
}
