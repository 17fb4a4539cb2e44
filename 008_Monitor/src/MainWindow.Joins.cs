/*
 * Opens the lists' settings windows (columns, status, printers), archives jobs, resets the history
 * settings, and handles the remaining window events. Each settings window goes through
 * ShowSettingsWindow. On save, the results are written into App.UserPrefs and the affected list is
 * read again: the history through GetHistoryMonitoringData, the real-time list by replacing its
 * background worker. A column's menu item and its GridViewColumn share a name prefix, which is the
 * text before the first underscore, and they are linked through resources named after it. The sort
 * column's menu item carries an order mark that SetOrderingHeaders rewrites before and after the
 * columns window is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Serialization;
using CustomControls;
using ServiceClient.WAFService;

namespace Monitor
{
    /// <summary>
    /// The settings windows the lists' menus open, archiving, the reset of the history's settings,
    /// and the remaining handlers of MainWindow.xaml.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>Marks the real-time column menu item of the sort column with [ASC] or [DESC].</summary>
        private void SetRealTimeOrdering()
        {
            SetOrderingHeaders(App.UserPrefs.RealTimeColumns.Columns, RealTimeOrderByPropertyName, RealTimeOrderDirection);
        }

        private void SetHistoryOrdering()
        {
            SetOrderingHeaders(App.UserPrefs.HistoryColumns.Columns, HistoryOrderByPropertyName, HistoryOrderDirection);
        }

        /// <summary>
        /// Names each column's menu item after its setting (the columns window finds the sort column
        /// by it) and leaves the order mark only on the item of the column showing orderBy.
        /// </summary>
        private void SetOrderingHeaders(ObservableCollection<ColumnType> columns, string orderBy, ListSortDirection direction)
        {
            foreach (ColumnType column in columns)
            {
                // Every column name has to be the key of a MenuItem resource, because the lookup's
                // result is used without a null check.
                MenuItem item = FindResource(column.Name) as MenuItem;
                item.Name = column.Name;
                // Any earlier mark is stripped first, so repeated calls don't stack suffixes; for
                // example, "Start [ASC]" becomes "Start", and TrimEnd removes the space that was
                // added before the mark.
                string header = item.Header.ToString().Replace(ASCENDING_SUFFIX, "").Replace(DESCENDING_SUFFIX, "").TrimEnd();
                // The test compares property names, not column names: the item's name is mapped
                // through its header's PropertyName before it is checked against orderBy.
                if (ColumnPropertyName(column.Name) == orderBy)
                    header += " " + (direction == ListSortDirection.Ascending ? ASCENDING_SUFFIX : DESCENDING_SUFFIX);
                item.Header = header;
            }
        }

        /// <summary>The job property that the column of a menu item name ("realtimestart_MenuItem") shows.</summary>
        private string ColumnPropertyName(string menuItemName)
        {
            // The prefix before the first underscore plus "_Header" names the GridViewColumn
            // resource, so "realtimestart_MenuItem" becomes "realtimestart_Header". The name must
            // contain an underscore, or IndexOf returns -1 and Substring throws.
            return GridViewSort.GetPropertyName(FindResource(menuItemName.Substring(0, menuItemName.IndexOf("_")) + "_Header") as GridViewColumn);
        }

        /// <summary>
        /// Deserializes the setting's default value string as XML, giving a new object separate
        /// from the user's current settings.
        /// </summary>
        private static T DefaultSetting<T>(string name)
        {
            string str = Monitor.Properties.Settings.Default.Properties[name].DefaultValue as string;
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(str));
        }

        /// <summary>
        /// The whole ColumnsInfo is replaced, not edited column by column.
        /// </summary>
        private void ResetRealTimeColumns()
        {
            App.UserPrefs.RealTimeColumns = DefaultSetting<ColumnsInfo>("RealTimeColumns");
        }

        /// <summary>Every printer checked and shown, installed ones first, each part by name.</summary>
        private void ResetRealTimePrinters()
        {
            App.UserPrefs.RealTimePrinters.Printers = ResetPrinters(App.UserPrefs.RealTimePrinters.Printers);
        }

        /// <summary>
        /// Marks each printer checked and visible in place, then returns a new collection sorted
        /// with non-deleted printers first (false sorts before true) and then by Name; for example,
        /// deleted "A" and installed "B" come out as B, A.
        /// </summary>
        private static ObservableCollection<PrinterData> ResetPrinters(ObservableCollection<PrinterData> printers)
        {
            foreach (PrinterData printer in printers)
            {
                printer.IsPrinterChecked = true;
                printer.IsVisible = true;
            }
            return new ObservableCollection<PrinterData>(printers.OrderBy(p => p.IsDeleted).ThenBy(p => p.Name));
        }

        /// <summary>
        /// The defaults are restored first and CheckHistoryFilters runs next, so the history read
        /// at the end uses the reset settings.
        /// </summary>
        private void HistoryResetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            App.UserPrefs.HistoryStatus = DefaultSetting<StatusInfo>("HistoryStatus");
            App.UserPrefs.HistoryColumns = DefaultSetting<ColumnsInfo>("HistoryColumns");
            App.UserPrefs.HistoryPrinters.Printers = ResetPrinters(App.UserPrefs.HistoryPrinters.Printers);

            CheckHistoryFilters();
            GetHistoryMonitoringData();
        }

        /// <summary>
        /// Shows a settings window over this one, with the telemetry of its controls; true when it
        /// was saved.
        /// </summary>
        private bool ShowSettingsWindow(Window window, Func<bool> saved)
        {
            // Icon, owner and position are set before ShowDialog, which blocks until the window
            // closes.
            window.Icon = Icon;
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            controlsManagement.AddWindowEventHandlers(window);
            window.ShowDialog();
            // saved is evaluated only after the dialog has closed, so it reads the window's final
            // Result; the window's telemetry is either saved or cancelled, never both.
            if (saved())
            {
                controlsManagement.SaveHandler.Save(window);
                return true;
            }
            controlsManagement.CancelHandler.Cancel(window);
            return false;
        }

        /// <summary>Reads the live jobs again with the current filters.</summary>
        private void RestartRealTimeWorker()
        {
            // Stopping the old worker is best effort: any exception is caught so that a new worker
            // always starts.
            try
            {
                realTimeWorker.CancelAsync();
                realTimeWorker.Dispose();
            }
            catch { }
            // The flag is set before RunWorkerAsync, so it is already true when the new worker
            // begins.
            realTimeFiltersUpdated = true;
            realTimeWorker = CreateBackgroundWorker();
            realTimeWorker.RunWorkerAsync();
        }

        private void realtimemorecolumnoptions_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The current order is marked on the menu items before the window receives them.
            SetRealTimeOrdering();
            isAppLoading = true;
            // The window gets the column settings and their menu items in the same order, one item
            // per column.
            ColumnsWindow window = new ColumnsWindow(App.UserPrefs.RealTimeColumns.Columns,
                App.UserPrefs.RealTimeColumns.Columns.Select(c => FindResource(c.Name) as MenuItem).ToList(), MonitorType.RealTime, RealTimeOrderDirection);
            if (ShowSettingsWindow(window, () => window.Result == WindowResult.Save))
            {
                App.UserPrefs.RealTimeColumns.Columns = window.Columns;
                // A null OrderByPropertyName keeps the saved order. Otherwise the value is a menu
                // item name, mapped through ColumnPropertyName to the property stored in
                // UserPrefs.
                if (window.OrderByPropertyName != null)
                {
                    App.UserPrefs.RealTimeOrderBy = ColumnPropertyName(window.OrderByPropertyName);
                    App.UserPrefs.RealTimeOrderDirection = window.OrderDirection;
                }
                // The columns are rebuilt before the sort so that GetColumnHeader finds a header
                // of the new layout. ApplySort then replaces the sort keys and moves the bold to
                // that header.
                SetRealTimeColumns(true);
                if (RealTimeMonitoringDataList != null && RealTimeMonitoringDataList.View != null)
                    GridViewSort.ApplySort(RealTimeMonitoringDataList.View, RealTimeOrderByPropertyName, RealTimeMonitorListView,
                        GetColumnHeader(realTimeMonitorGrid, App.UserPrefs.RealTimeColumns.Columns, RealTimeOrderByPropertyName), true, RealTimeOrderDirection, true);
            }
            // The window marks the menu items as the user picks an order.
            SetRealTimeOrdering();
        }

        /// <summary>
        /// Same flow as the real-time columns handler, applied to the history settings and list.
        /// </summary>
        private void historymorecolumnoptions_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetHistoryOrdering();
            isAppLoading = true;
            ColumnsWindow window = new ColumnsWindow(App.UserPrefs.HistoryColumns.Columns,
                App.UserPrefs.HistoryColumns.Columns.Select(c => FindResource(c.Name) as MenuItem).ToList(), MonitorType.History, HistoryOrderDirection);
            if (ShowSettingsWindow(window, () => window.Result == WindowResult.Save))
            {
                App.UserPrefs.HistoryColumns.Columns = window.Columns;
                if (window.OrderByPropertyName != null)
                {
                    App.UserPrefs.HistoryOrderBy = ColumnPropertyName(window.OrderByPropertyName);
                    App.UserPrefs.HistoryOrderDirection = window.OrderDirection;
                }
                SetHistoryColumns(true);
                if (HistoryMonitoringDataList != null && HistoryMonitoringDataList.View != null)
                    GridViewSort.ApplySort(HistoryMonitoringDataList.View, HistoryOrderByPropertyName, HistoryMonitorListView,
                        GetColumnHeader(historyMonitorGrid, App.UserPrefs.HistoryColumns.Columns, HistoryOrderByPropertyName), true, HistoryOrderDirection, true);
            }
            // Runs after both save and cancel, so the menu headers match the stored order again.
            SetHistoryOrdering();
        }

        /// <summary>
        /// On save, the status filter is recomputed from the new states before the live read
        /// restarts with it.
        /// </summary>
        private void realtimemoreoptions_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            StatusWindow window = new StatusWindow(App.UserPrefs.RealTimeStatus.States,
                App.UserPrefs.RealTimeStatus.States.Select(s => FindResource(s.Name) as MenuItem).ToList(), MonitorType.RealTime);
            if (ShowSettingsWindow(window, () => window.Result == WindowResult.Save))
            {
                App.UserPrefs.RealTimeStatus.States = window.States;
                SetRealTimeSelectedStatus();
                RestartRealTimeWorker();
            }
        }

        /// <summary>
        /// Same as the real-time status handler, except the history is read again instead of
        /// restarting a worker.
        /// </summary>
        private void historymoreoptions_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            StatusWindow window = new StatusWindow(App.UserPrefs.HistoryStatus.States,
                App.UserPrefs.HistoryStatus.States.Select(s => FindResource(s.Name) as MenuItem).ToList(), MonitorType.History);
            if (ShowSettingsWindow(window, () => window.Result == WindowResult.Save))
            {
                App.UserPrefs.HistoryStatus.States = window.States;
                SetHistorySelectedStatus();
                GetHistoryMonitoringData();
            }
        }

        /// <summary>
        /// The real-time printers window is opened with MonitorType.CaptureStation; the history one
        /// uses MonitorType.History.
        /// </summary>
        private void realtimeprintersmoreoptions_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            PrintersWindow window = new PrintersWindow(App.UserPrefs.RealTimePrinters.Printers, MonitorType.CaptureStation);
            if (ShowSettingsWindow(window, () => window.Result == WindowResult.Save))
            {
                App.UserPrefs.RealTimePrinters.Printers = window.PrintersList;
                SetRealTimeSelectedPrinters();
                RestartRealTimeWorker();
            }
        }

        private void historyprintersmoreoptions_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            PrintersWindow window = new PrintersWindow(App.UserPrefs.HistoryPrinters.Printers, MonitorType.History);
            if (ShowSettingsWindow(window, () => window.Result == WindowResult.Save))
            {
                App.UserPrefs.HistoryPrinters.Printers = window.PrintersList;
                SetHistorySelectedPrinters();
                GetHistoryMonitoringData();
            }
        }

        /// <summary>Asks before archiving; true when the user agreed.</summary>
        private bool ConfirmArchive(string messageKey)
        {
            MessageBoxWindow box = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.YesNo)
            {
                MessageCaption = string.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion),
                MessageText = App._resources[messageKey].ToString(),
                Icon = this.Icon,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            box.ShowDialog();
            // Any result other than Yes counts as a refusal.
            return box.Result == MessageBoxWindow.ActualResult.Yes;
        }

        /// <summary>
        /// After archiving, the list shown is read again; the other list is read again when its tab
        /// is next selected.
        /// </summary>
        private void ReloadAfterArchive()
        {
            // The flag is set on every archive, whichever list is active.
            archivedFromHistory = true;
            if (isHistory)
                GetHistoryMonitoringData();
            else
                RestartRealTimeWorker();
        }

        private void ArchiveSelectionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ListView activeListView = isHistory ? HistoryMonitorListView : RealTimeMonitorListView;
            // An empty selection shows a warning and archives nothing.
            if (activeListView.SelectedItems == null || activeListView.SelectedItems.Count == 0)
            {
                new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = string.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion),
                    MessageText = App._resources["ArchiveEmptySelectionWarning"].ToString(),
                    Icon = this.Icon,
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
                return;
            }
            if (ConfirmArchive("ArchiveSelectionWarning"))
            {
                // The selection is copied into a new Collection; the cast expects every selected
                // item to be a MonitoringData.
                client.ArchiveSelectedMonitorData(new Collection<MonitoringData>(activeListView.SelectedItems.Cast<MonitoringData>().ToList()), OEMID);
                ReloadAfterArchive();
            }
        }

        /// <summary>Archives the jobs that the list's filters select, as Delete by filter deletes them.</summary>
        private void ArchiveByFilterMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmArchive("ArchiveByFilter"))
            {
                if (isHistory)
                {
                    // For the All period, 0 is passed for both bounds instead of times; any other
                    // period sends start and end as UTC file times.
                    if (Period == MainWindow.MonitoringPeriod.All)
                        client.ArchiveByFilterMonitoringData(HistorySelectedPrinters, 0, 0, historySelectedStatus, SearchText, OEMID);
                    else
                        client.ArchiveByFilterMonitoringData(HistorySelectedPrinters, start.ToFileTimeUtc(), end.ToFileTimeUtc(), historySelectedStatus, SearchText, OEMID);
                }
                else
                {
                    // The real-time list sends no time bounds and null search text, so only its
                    // printers and status select the jobs.
                    client.ArchiveByFilterMonitoringData(RealTimeSelectedPrinters, 0, 0, realTimeSelectedStatus, null, OEMID);
                }
                ReloadAfterArchive();
            }
        }

        private void ArchiveAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmArchive("ArchiveAllWarning"))
            {
                client.ArchiveAllMonitorData(OEMID);
                ReloadAfterArchive();
            }
        }

        /// <summary>Shows or hides the archived jobs in both lists.</summary>
        private void ShowArchivedMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The flag and the menu check mark are toggled together, and only the list shown is
            // read again.
            ShowArchived = !ShowArchived;
            (sender as MenuItem).IsChecked = ShowArchived;
            if (isHistory)
                GetHistoryMonitoringData();
            else
                RestartRealTimeWorker();
        }

        /// <summary>
        /// The tab selected in the tab control (not in a list or combo inside it, whose selection
        /// events pass through it too) starts its list.
        /// </summary>
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events from lists and combo boxes inside the tabs bubble through the tab
            // control; only those raised by the tab control itself go on.
            if (e.OriginalSource != MainTabControl)
                return;
            if (RealTimeTabItem.IsSelected)
                RealTimeTabItem_Selected(RealTimeTabItem, e);
            else if (HistoryTabItem.IsSelected)
                HistoryTabItem_Selected(HistoryTabItem, e);
        }

        private void RefreshRealTimeButton_Click(object sender, RoutedEventArgs e)
        {
            // The monitoring state is read from the service again before the worker restarts.
            IsMonitoringEnabled = client.GetPrinterMonitorEnabling(OEMID);
            RestartRealTimeWorker();
        }

        private void RefreshHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            GetHistoryMonitoringData();
        }

        private void HistoryFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = this.FindResource("CopyFiltersFromRealTimeMenu") as ContextMenu;
            cm.PlacementTarget = (sender as Button);
            cm.Placement = PlacementMode.Bottom;
            // Each click toggles the menu under the button, and the telemetry handler is added on
            // every click.
            cm.IsOpen = !cm.IsOpen;

            controlsManagement.AddContextMenuEventHandler(cm, null, false);
        }

        /// <summary>Opens the print queue of the selected job's printer, else of the printer chosen in Tools.</summary>
        private void OpenPrinterQueue_Click(object sender, RoutedEventArgs e)
        {
            ListView activeListView = isHistory ? HistoryMonitorListView : RealTimeMonitorListView;
            // A selected job's printer takes precedence; with no MonitoringData selected, the
            // printer chosen in Tools is used, and an empty or null name opens nothing.
            string printer = activeListView.SelectedItem is MonitoringData ? (activeListView.SelectedItem as MonitoringData).PrinterName : toolsControl.SelectedPrinter;
            // The printer name is wrapped in quotes so that a name with spaces stays one argument.
            if (!string.IsNullOrEmpty(printer))
                Process.Start("rundll32.exe", "printui.dll,PrintUIEntry /o /n \"" + printer + "\"");
        }

        /// <summary>The start and end pickers are shown for a date range only.</summary>
        private void periodsComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Hidden, unlike Collapsed, keeps the space the pickers take in the layout.
            Visibility visibility = Period == MonitoringPeriod.DateRange ? Visibility.Visible : Visibility.Hidden;
            startPeriodPicker.Visibility = visibility;
            startTimePicker.Visibility = visibility;
            stopPeriodPicker.Visibility = visibility;
            stopTimePicker.Visibility = visibility;
        }

        /// <summary>Stops showing the news (also on later starts) and hides their tab.</summary>
        private void HideNewsButton_Click(object sender, RoutedEventArgs e)
        {
            if (news.announcements.mustShowAnnouncements)
                news.announcements.HideNews();
            // If the news tab is current, the first tab is selected before the news tab is
            // collapsed, so the window is not left on a hidden tab.
            if (NewsTabItem.IsSelected)
                MainTabControl.SelectedIndex = 0;
            NewsTabItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>A double-click on a column's gripper sizes the column to its content and keeps it so.</summary>
        private void PART_HeaderGripper_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The gripper is a Thumb inside the header template; its TemplatedParent is the column
            // header.
            GridViewColumnHeader header = (sender as Thumb).TemplatedParent as GridViewColumnHeader;
            if (header != null && header.Column != null)
            {
                // MainWindow_PropertyChanged records the width change as Autosize.
                autosize = true;
                // Setting ActualWidth first and then NaN forces a new measure: assigning NaN to a
                // width that is already NaN changes nothing, and the column would not resize.
                header.Column.Width = header.Column.ActualWidth;
                header.Column.Width = double.NaN;
                // Marked handled so the double-click goes no further.
                e.Handled = true;
            }
        }

        /// <summary>A column resized by dragging keeps the width it was given.</summary>
        private void PART_HeaderGripper_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            GridViewColumnHeader header = (sender as Thumb).TemplatedParent as GridViewColumnHeader;
            if (header == null || header.Column == null)
                return;
            // Only the columns of the list being shown are searched.
            ObservableCollection<ColumnType> columns = isHistory ? App.UserPrefs.HistoryColumns.Columns : App.UserPrefs.RealTimeColumns.Columns;
            foreach (ColumnType column in columns)
            {
                // A setting's column is found through its "_Header" resource, named from the
                // prefix before the first underscore as in ColumnPropertyName. The dragged width
                // is then stored as a fixed offset.
                if (FindResource(column.Name.Substring(0, column.Name.IndexOf("_")) + "_Header") == header.Column)
                {
                    column.ColumnWidth.WidthType = WidthType.Offset;
                    column.ColumnWidth.OffsetValue = header.Column.ActualWidth;
                }
            }
        }
    }
}
