/*
 * Keeps the monitor window's data in step with the user's settings and with the monitoring service
 * behind `client`. Column drags in the two grids are mapped back onto the full saved column lists.
 * Local printers whose printer data matches OEMID are gathered, and the real-time and history
 * printer preferences are merged against them. Data is fetched off the UI thread. A looping
 * real-time worker reads every five seconds and rebinds through ProgressChanged. A one-shot
 * history worker runs after PrepareData has captured the pickers and the selection, and its
 * completion handler rebinds and reselects. A third worker polls for a count of new entries, using
 * the maxima that ReadRealTimeData records, and shows it in the tab header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using CustomControls;
using FirstFloor.ModernUI.Presentation;
using NovaPDFUtils.NovaUtil;
using Ops;
using ServiceClient.WAFService;
using Telemetry;
using Monitor.Properties;
using Help = System.Windows.Forms.Help;
using HelpNavigator = System.Windows.Forms.HelpNavigator;

namespace Monitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IAppData
    {
        #region Private methods

        /// <summary>
        /// Grid move indexes count only checked (visible) columns, while the saved list also holds
        /// unchecked ones, so both indexes are translated to full-list positions before the saved
        /// order is changed.
        /// </summary>
        private void realTimeGridView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only column moves change the saved order; other collection actions are ignored here.
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                // The first loop stops just after the (OldStartingIndex+1)-th checked column, so
                // element - 1 is the moved column's full-list index. Example: columns [A✓, B✗, C✓,
                // D✓] with D dragged from visible index 2 stops at element 4, giving D at 3.
                int element = 0;
                int index = 0;
                while (index < e.OldStartingIndex + 1)
                {
                    if (App.UserPrefs.RealTimeColumns.Columns[element].IsChecked)
                        index++;
                    element = element + 1;
                }
                // newElement becomes the full-list index just past the NewStartingIndex-th checked
                // column, or 0 when the target is the first visible slot.
                int newElement = 0;
                index = 0;
                while (index < e.NewStartingIndex)
                {
                    if (App.UserPrefs.RealTimeColumns.Columns[newElement].IsChecked)
                        index++;
                    newElement = newElement + 1;
                }
                // Both variables refer to the same column object; the insert below adds a second
                // reference before the original is dropped.
                ColumnType item = App.UserPrefs.RealTimeColumns.Columns[element - 1];
                ColumnType item1 = App.UserPrefs.RealTimeColumns.Columns[element - 1];
                // The insert happens first because both indexes were measured on the unchanged
                // list. Moving left (D to 0 above): Insert(0, D) gives [D,A,B,C,D], and the
                // original has shifted to index element, so RemoveAt(4) leaves [D,A,B,C].
                if (element > newElement)
                    App.UserPrefs.RealTimeColumns.Columns.Insert(newElement, item);
                else
                    App.UserPrefs.RealTimeColumns.Columns.Insert(newElement + 1, item);
                // Moving right, the copy sits after the original, so Remove drops the first
                // occurrence, which is the original. Example: A from 0 to 2 gives newElement 3,
                // Insert(4, A) gives [B,C,D,A] after removal, and visible order C, D, A.
                if (element > newElement)
                    App.UserPrefs.RealTimeColumns.Columns.RemoveAt(element);
                else
                    App.UserPrefs.RealTimeColumns.Columns.Remove(item1);
            }
        }

        /// <summary>
        /// Same checked-column mapping as the real-time handler, applied to the history column
        /// preferences.
        /// </summary>
        private void historyGridView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                int element = 0;
                int index = 0;
                while (index < e.OldStartingIndex + 1)
                {
                    if (App.UserPrefs.HistoryColumns.Columns[element].IsChecked)
                        index++;
                    element = element + 1;
                }
                int newElement = 0;
                index = 0;
                while (index < e.NewStartingIndex)
                {
                    if (App.UserPrefs.HistoryColumns.Columns[newElement].IsChecked)
                        index++;
                    newElement = newElement + 1;
                }
                ColumnType item = App.UserPrefs.HistoryColumns.Columns[element - 1];
                ColumnType item1 = App.UserPrefs.HistoryColumns.Columns[element - 1];
                if (element > newElement)
                    App.UserPrefs.HistoryColumns.Columns.Insert(newElement, item);
                else
                    App.UserPrefs.HistoryColumns.Columns.Insert(newElement + 1, item);
                if (element > newElement)
                    App.UserPrefs.HistoryColumns.Columns.RemoveAt(element);
                else
                    App.UserPrefs.HistoryColumns.Columns.Remove(item1);
            }
        }

        /// <summary>
        /// Opens the help file named after OEMID from FilesPath at a topic chosen from the current
        /// tab, unless a known dialog is open.
        /// </summary>
        private void OpenHelp()
        {
            string helpFile = FilesPath + OEMID + ".chm";
            // Default topic for tab 0 and for any tab index not listed below.
            int topicId = 1575;

            switch (MainTabControl.SelectedIndex)
            {
                case 1:
                    topicId = 1576;
                    break;
                case 2:
                    // On tab 2 the tools control's OpenWindow value is used directly as the topic
                    // id when it is non-zero.
                    if (toolsControl.OpenWindow != 0)
                        topicId = (int)toolsControl.OpenWindow;
                    else
                        topicId = 1577;
                    break;
                case 3:
                    topicId = 1578;
                    break;
            }

            // An open dialog of one of these types overrides the tab topic; the loop stops at the
            // first match in App.Current.Windows order, so that order decides when several are
            // open.
            foreach (Window openWindow in App.Current.Windows)
            {
                if (openWindow is PrintersWindow)
                {
                    topicId = 1579;
                    break;
                }
                else if (openWindow is HistoryWindow)
                {
                    topicId = 1609;
                    break;
                }
                else if (openWindow is StatusWindow)
                {
                    topicId = 1695;
                    break;
                }
                else if (openWindow is ColumnsWindow)
                {
                    topicId = 1694;
                    break;
                }
            }

            // The topic id is passed as a string, as HelpNavigator.TopicId expects.
            Help.ShowHelp(null, helpFile, HelpNavigator.TopicId, topicId.ToString());
        }

        /// <summary>
        /// Rebuilds allPrintersByOEM (name to brace-stripped GUID) and the tools control's printer
        /// list from the installed printers. It keeps the previous selection when that printer is
        /// still listed.
        /// </summary>
        private void GetPrintersByOem()
        {
            PrinterSettings prnTools = new PrinterSettings();
            // A freshly constructed PrinterSettings names the system default printer;
            // AddRealTimePrinters and AddHistoryPrinters compare against it to set IsDefault.
            defaultPrinter = prnTools.PrinterName;

            if (allPrintersByOEM == null)
                allPrintersByOEM = new Collection<KeyValuePair<string, string>>();
            else
                allPrintersByOEM.Clear();

            string printer = null;
            // The selected printer is remembered before the list is replaced, so it can be
            // restored at the end.
            if (toolsControl.Printers != null && toolsControl.Printers.Count > 0)
            {
                printer = toolsControl.SelectedPrinter;
                toolsControl.Printers = new ObservableCollection<string>();
            }
            foreach (string cPrinter in PrinterSettings.InstalledPrinters)
            {
                IntPtr printerHandle;
                PrinterUtils.OpenPrinter(cPrinter, out printerHandle, IntPtr.Zero);
                uint dwType;
                byte[] bytes = new byte[100];
                uint dwNeeded;
                // The value is read into a 100-byte buffer and decoded as UTF-16, then trailing
                // nulls are trimmed before comparing with OEMID.
                PrinterUtils.GetPrinterData(printerHandle, PrinterUtils.OEM_ID, out dwType, bytes, 100, out dwNeeded);
                string chPrinterName = Encoding.Unicode.GetString(bytes);
                chPrinterName = chPrinterName.TrimEnd('\0');
                int cbNeeded = 0;
                // The first GetPrinter call passes no buffer only to learn the size needed for
                // level-2 info; the second call fills the allocated block.
                PrinterUtils.GetPrinter(printerHandle, 2, IntPtr.Zero, 0, out cbNeeded);
                if (cbNeeded > 0)
                {
                    IntPtr pAddr = Marshal.AllocHGlobal((int)cbNeeded);
                    if (PrinterUtils.GetPrinter(printerHandle, 2, pAddr, cbNeeded, out cbNeeded))
                    {
                        PrinterUtils.PRINTER_INFO_2 Info2 = new PrinterUtils.PRINTER_INFO_2();
                        Info2 = (PrinterUtils.PRINTER_INFO_2)Marshal.PtrToStructure(pAddr, typeof(PrinterUtils.PRINTER_INFO_2));
                        // An empty pServerName in PRINTER_INFO_2 marks a local printer rather than
                        // a connection to one on a server, so only local printers with a matching
                        // value are kept.
                        if (chPrinterName == OEMID && (string.IsNullOrEmpty(Info2.pServerName) || string.IsNullOrEmpty(Info2.pServerName)))
                        {
                            PrinterUtils.GetPrinterData(printerHandle, PrinterUtils.PRINTER_GUID, out dwType, bytes, 100, out dwNeeded);
                            string guid = Encoding.Unicode.GetString(bytes);
                            // Braces are removed so the stored ID is the bare GUID text.
                            guid = guid.TrimEnd('\0').Replace("{", "").Replace("}", "");
                            toolsControl.Printers.Add(cPrinter);
                            allPrintersByOEM.Add(new KeyValuePair<string, string>(cPrinter, guid));
                        }
                    }
                    // The unmanaged block is freed whether or not the second GetPrinter call
                    // succeeded; the handle is closed for every printer opened.
                    Marshal.FreeHGlobal(pAddr);
                }
                PrinterUtils.ClosePrinter(printerHandle);
            }
            // With no matching printers the selection is left untouched.
            if (toolsControl.Printers.Count > 0)
            {
                if (!string.IsNullOrEmpty(printer) && toolsControl.Printers.Contains(printer))
                    toolsControl.SelectedPrinter = printer;
                else
                    toolsControl.SelectedPrinter = toolsControl.Printers[0];
            }
        }

        /// <summary>
        /// Fetches the current real-time rows for the selected printers and statuses, and records
        /// the newest start and stop times. The notification worker passes those times to the
        /// service.
        /// </summary>
        private void ReadRealTimeData()
        {
            {
                // Without at least one printer and one status nothing is fetched and realTimeData
                // keeps its previous contents.
                if (RealTimeSelectedPrinters != null && RealTimeSelectedPrinters.Count > 0
                    && realTimeSelectedStatus != null && realTimeSelectedStatus.Count > 0)
                {
                    // The old collection is emptied under thisLock because the UI thread may be
                    // binding it in realTimeWorker_ProgressChanged.
                    lock (thisLock)
                    {
                        if (realTimeData != null)
                            realTimeData.Clear();
                    }
                    // A zero start and stop is the same pair the history query sends for
                    // MonitoringPeriod.All, and the search text is empty, so filtering rests on
                    // printers, statuses and ShowArchived.
                    realTimeData = client.GetMonitoringData(RealTimeSelectedPrinters, 0, 0,
                                                                    realTimeSelectedStatus, null, string.Empty, ShowArchived, true, OEMID);
                    // Clearing the flag tells PrepareRealTimeData that the next start need not
                    // reset the data for a filter change.
                    realTimeFiltersUpdated = false;
                    if (realTimeData != null && realTimeData.Count > 0)
                    {
                        // Max is taken only over a non-empty result, because Max throws on an
                        // empty sequence.
                        realTimeMaxStartTime = realTimeData.Max(n => n.Start);
                        realTimeMaxStopTime = realTimeData.Max(n => n.Stop);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread before the history worker starts, because it reads the list view
        /// and the date and time pickers, which the worker thread cannot touch.
        /// </summary>
        private void PrepareData()
        {
            try
            {
                // With filters set and at least one printer and status chosen, the selected
                // entries and the requested period are captured. Otherwise only the containers are
                // made ready and emptied.
                if (setHistoryFilters && HistorySelectedPrinters != null && HistorySelectedPrinters.Count > 0
                    && historySelectedStatus != null && historySelectedStatus.Count > 0)
                {
                    if (this.historySelectedData != null)
                    {
                        if (this.historySelectedData.Count() > 0)
                            this.historySelectedData.Clear();
                    }
                    else
                        this.historySelectedData = new List<int>();
                    // EntryIndex values of the selected rows are saved so HistorySelectItems can
                    // reselect the same entries after the reload.
                    if (this.HistoryMonitorListView != null && this.HistoryMonitorListView.SelectedItems != null)
                    {
                        foreach (MonitoringData item1 in this.HistoryMonitorListView.SelectedItems)
                        {
                            this.historySelectedData.Add(item1.EntryIndex);
                        }
                    }

                    // Date comes from the date picker and time of day from the time picker, as
                    // local time. A picker with no date makes Value throw, and the outer catch
                    // then skips the rest of the preparation.
                    start = new DateTime(startPeriodPicker.SelectedDate.Value.Year,
                                    startPeriodPicker.SelectedDate.Value.Month,
                                    startPeriodPicker.SelectedDate.Value.Day,
                                    startTimePicker.SelectedTime.Hours,
                                    startTimePicker.SelectedTime.Minutes,
                                    startTimePicker.SelectedTime.Seconds, DateTimeKind.Local);
                    end = new DateTime(stopPeriodPicker.SelectedDate.Value.Year,
                                    stopPeriodPicker.SelectedDate.Value.Month,
                                    stopPeriodPicker.SelectedDate.Value.Day,
                                    stopTimePicker.SelectedTime.Hours,
                                    stopTimePicker.SelectedTime.Minutes,
                                    stopTimePicker.SelectedTime.Seconds,DateTimeKind.Local);
                    if (HistoryMonitoringDataList == null)
                        HistoryMonitoringDataList = new System.Windows.Data.CollectionViewSource();
                    if (historyData == null)
                        historyData = new Collection<MonitoringData>();
                    else
                    {
                        historyData.Clear();
                    }
                }
                else
                {
                    if (HistoryMonitoringDataList == null)
                        HistoryMonitoringDataList = new System.Windows.Data.CollectionViewSource();
                    if (historyData == null)
                        historyData = new Collection<MonitoringData>();
                    else
                    {
                        historyData.Clear();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs on the history worker thread and replaces historyData with a new collection from
        /// the service; if the filter checks fail, the collection emptied by PrepareData remains.
        /// </summary>
        private void ReadHistoryData()
        {
            if (setHistoryFilters && HistorySelectedPrinters != null && HistorySelectedPrinters.Count > 0
                    && historySelectedStatus != null && historySelectedStatus.Count > 0)
            {
                // A bounded period sends start and end as UTC file times (ToFileTimeUtc converts
                // the local times). MonitoringPeriod.All sends 0 and 0.
                if (Period != MonitoringPeriod.All)
                    historyData = client.GetMonitoringData(HistorySelectedPrinters, start.ToFileTimeUtc(), end.ToFileTimeUtc(),
                                      historySelectedStatus, null, SearchText, ShowArchived, false, OEMID);
                else
                    historyData = client.GetMonitoringData(HistorySelectedPrinters, 0, 0,
                                      historySelectedStatus, null, SearchText, ShowArchived, false, OEMID);
            }
        }

        /// <summary>
        /// Merges name-to-ID pairs into the real-time printer preferences. It updates known IDs,
        /// inserts new ones in name order, and adds each checked printer's ID to
        /// RealTimeSelectedPrinters.
        /// </summary>
        private void AddRealTimePrinters(Collection<KeyValuePair<string, string>> printers, bool sharedOrDeleted)
        {
            if (printers != null)
            {
                if (App.UserPrefs.RealTimePrinters == null)
                    App.UserPrefs.RealTimePrinters = new PrintersInfo { };
                foreach (KeyValuePair<string, string> printer in printers)
                {
                    string printerName = printer.Key;

                    // For shared or deleted lists, an ID that ExistingPrinterID reports for
                    // allPrintersByOEM takes the name of the first local pair with that ID.
                    if (sharedOrDeleted)
                    {
                        if (ExistingPrinterID(allPrintersByOEM, printer.Value) != null)
                        {
                            if (printer.Key != allPrintersByOEM.First(kvp => kvp.Value == printer.Value).Key)
                                printerName = allPrintersByOEM.First(kvp => kvp.Value == printer.Value).Key;
                        }
                    }
                    // A shared or deleted pair is processed only when its name was not replaced
                    // above. A pair whose ID is installed locally under another name is therefore
                    // skipped.
                    if (!sharedOrDeleted || (sharedOrDeleted && printerName == printer.Key))
                    {
                        PrinterData printerInfo = ExistingPrinterInRealTimeSettings(printer.Value);
                        if (printerInfo == null)
                        {
                            printerInfo = new PrinterData { Name = printerName, ID = printer.Value, IsDeleted = sharedOrDeleted, IsDefault = printerName == defaultPrinter, IsPrinterChecked = true, IsVisible = true };
                            // Linear scan for the first saved name that sorts at or after the new
                            // one. Example: saved [B, D] and new C stops with j = 2, the step back
                            // gives 1, and the list becomes [B, C, D]. With no such name, j equals
                            // Count and the entry is appended.
                            int j = 0;
                            bool found = false;
                            while (!found && j < App.UserPrefs.RealTimePrinters.Printers.Count)
                            {
                                if (printerInfo.Name.CompareTo(App.UserPrefs.RealTimePrinters.Printers[j].Name) <= 0)
                                    found = true;
                                j++;
                            }
                            if (j > 0 && found)
                                j--;
                            App.UserPrefs.RealTimePrinters.Printers.Insert(j, printerInfo);
                        }
                        else
                        {
                            // A known ID keeps its saved IsPrinterChecked and IsVisible; only
                            // name, deleted flag and default flag are refreshed.
                            printerInfo.Name = printerName;
                            printerInfo.IsDeleted = sharedOrDeleted;
                            printerInfo.IsDefault = printerName == defaultPrinter;
                        }
                        if (printerInfo.IsPrinterChecked)
                            RealTimeSelectedPrinters.Add(printerInfo.ID);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first real-time preference entry with this ID, or null; Printers must not be
        /// null.
        /// </summary>
        private PrinterData ExistingPrinterInRealTimeSettings(string printerID)
        {
            foreach (PrinterData printer in App.UserPrefs.RealTimePrinters.Printers)
            {
                if (printer.ID == printerID)
                    return printer;
            }
            return null;
        }

        /// <summary>
        /// Returns the first history preference entry with this ID, or null; Printers must not be
        /// null.
        /// </summary>
        private PrinterData ExistingPrinterInHistorySettings(string printerID)
        {
            foreach (PrinterData printer in App.UserPrefs.HistoryPrinters.Printers)
            {
                if (printer.ID == printerID)
                    return printer;
            }
            return null;
        }

        /// <summary>
        /// Same merge as AddRealTimePrinters, applied to the history printer preferences and
        /// HistorySelectedPrinters.
        /// </summary>
        private void AddHistoryPrinters(Collection<KeyValuePair<string, string>> printers, bool sharedOrDeleted)
        {
            if (printers != null)
            {
                if (App.UserPrefs.HistoryPrinters == null)
                    App.UserPrefs.HistoryPrinters = new PrintersInfo { };
                foreach (KeyValuePair<string, string> printer in printers)
                {
                    string printerName = printer.Key;

                    if (sharedOrDeleted)
                    {
                        if (ExistingPrinterID(allPrintersByOEM, printer.Value) != null)
                        {
                            if (printer.Key != allPrintersByOEM.First(kvp => kvp.Value == printer.Value).Key)
                                printerName = allPrintersByOEM.First(kvp => kvp.Value == printer.Value).Key;
                        }
                    }
                    if (!sharedOrDeleted || (sharedOrDeleted && printerName == printer.Key))
                    {
                        PrinterData printerInfo = ExistingPrinterInHistorySettings(printer.Value);
                        if (printerInfo == null)
                        {
                            printerInfo = new PrinterData { Name = printerName, ID = printer.Value, IsDeleted = sharedOrDeleted, IsDefault = printerName == defaultPrinter, IsPrinterChecked = true, IsVisible = true };
                            int j = 0;
                            bool found = false;
                            while (!found && j < App.UserPrefs.HistoryPrinters.Printers.Count)
                            {
                                if (printerInfo.Name.CompareTo(App.UserPrefs.HistoryPrinters.Printers[j].Name) <= 0)
                                    found = true;
                                j++;
                            }
                            if (j > 0 && found)
                                j--;
                            App.UserPrefs.HistoryPrinters.Printers.Insert(j, printerInfo);
                        }
                        else
                        {
                            printerInfo.Name = printerName;
                            printerInfo.IsDeleted = sharedOrDeleted;
                            printerInfo.IsDefault = printerName == defaultPrinter;
                        }
                        if (printerInfo.IsPrinterChecked)
                            HistorySelectedPrinters.Add(printerInfo.ID);
                    }
                }
            }
        }

        /// <summary>
        /// For each saved real-time printer whose ID ExistingPrinterID does not find in the given
        /// list, one service call decides its fate. A printer that still has monitoring data stays,
        /// marked IsDeleted, and any other is removed along with its selection.
        /// </summary>
        private void RemoveRealTimePrinters(Collection<KeyValuePair<string, string>> printers)
        {
            if (App.UserPrefs.RealTimePrinters.Printers != null)
            {
                List<PrinterData> printersToDelete = new List<PrinterData>();
                for (int i = 0; i < App.UserPrefs.RealTimePrinters.Printers.Count; i++)
                {
                    PrinterData printer = App.UserPrefs.RealTimePrinters.Printers[i];
                    if (ExistingPrinterID(printers, printer.ID) == null)
                    {
                        bool hasJobs = client.PrinterHasMonitoringData(OEMID, printer.ID);
                        if (hasJobs)
                        {
                            printer.IsDeleted = true;
                        }
                        else
                            printersToDelete.Add(printer);
                    }
                }
                // Removal happens after the indexed loop so that deleting entries does not shift
                // the indexes still being visited.
                foreach (PrinterData printer in printersToDelete)
                {
                    if (RealTimeSelectedPrinters.Contains(printer.ID))
                        RealTimeSelectedPrinters.Remove(printer.ID);
                    App.UserPrefs.RealTimePrinters.Printers.Remove(printer);
                }
            }
        }

        /// <summary>
        /// Same pruning as RemoveRealTimePrinters, applied to the history printer preferences and
        /// HistorySelectedPrinters.
        /// </summary>
        private void RemoveHistoryPrinters(Collection<KeyValuePair<string, string>> printers)
        {
            if (App.UserPrefs.HistoryPrinters.Printers != null)
            {
                List<PrinterData> printersToDelete = new List<PrinterData>();
                for (int i = 0; i < App.UserPrefs.HistoryPrinters.Printers.Count; i++)
                {
                    PrinterData printer = App.UserPrefs.HistoryPrinters.Printers[i];
                    if (ExistingPrinterID(printers, printer.ID) == null)
                    {
                        bool hasJobs = client.PrinterHasMonitoringData(OEMID, printer.ID);
                        if (hasJobs)
                        {
                            printer.IsDeleted = true;
                        }
                        else
                            printersToDelete.Add(printer);
                    }
                }
                foreach (PrinterData printer in printersToDelete)
                {
                    if (HistorySelectedPrinters.Contains(printer.ID))
                        HistorySelectedPrinters.Remove(printer.ID);
                    App.UserPrefs.HistoryPrinters.Printers.Remove(printer);
                }
            }
        }

        /// <summary>
        /// Linear search by ID; true at the first match, false for an empty list.
        /// </summary>
        private bool IsPrinterAdded(Collection<PrinterData> printersList, string printerID)
        {
            foreach (PrinterData item in printersList)
            {
                if (item.ID == printerID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reselects rows whose EntryIndex was saved by PrepareRealTimeData. It is called from
        /// realTimeWorker_ProgressChanged while that method already holds thisLock, which works
        /// because the lock is re-entrant on the same thread.
        /// </summary>
        private void RealTimeSelectItems()
        {
            lock (thisLock)
            {
                if (realTimeSelectedData != null && realTimeSelectedData.Count > 0)
                {
                    foreach (int el in realTimeSelectedData)
                    {
                        // UpdateLayout brings the items up to date after the source swap and sort
                        // before they are enumerated.
                        RealTimeMonitorListView.UpdateLayout();
                        foreach (MonitoringData monitoringElement in RealTimeMonitorListView.Items)
                        {
                            if (monitoringElement.EntryIndex == el)
                            {
                                RealTimeMonitorListView.SelectedItems.Add(monitoringElement);
                                // Focus is moved only once containers exist, so the handler is
                                // attached here and detaches itself when generation completes.
                                RealTimeMonitorListView.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After containers are generated, posts a focus call to the selected row's container at
        /// Input priority. This is skipped while any of five context menus is open, so focus is not
        /// taken from that menu.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            lock (thisLock)
            {
                try
                {
                    // The handler detaches itself only on ContainersGenerated; other generator
                    // states leave it attached for the next change.
                    if (RealTimeMonitorListView.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                    {
                        RealTimeMonitorListView.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                        ContextMenu realTimeItemStatusContextMenu = FindResource("RealTimeStatusContextMenu") as ContextMenu;
                        ContextMenu columnsContextMenu = FindResource("realTimeColumnsContextMenuButton") as ContextMenu;
                        ContextMenu copyFiltersMenu = FindResource("CopyFiltersFromHistoryMenu") as ContextMenu;
                        ContextMenu printersContextMenu = FindResource("RealTimePrintersContextMenu") as ContextMenu;
                        ContextMenu deleteMenu = FindResource("DeleteMenu") as ContextMenu;

                        if (!printersContextMenu.IsOpen && !realTimeItemStatusContextMenu.IsOpen && !columnsContextMenu.IsOpen && !copyFiltersMenu.IsOpen && !deleteMenu.IsOpen)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Input,
                                  new Action(() =>
                                  {
                                      // With virtualization the selected item may have no
                                      // container; the cast then yields null and the Focus call's
                                      // exception is caught and ignored.
                                      UIElement uiElement = (UIElement)RealTimeMonitorListView.ItemContainerGenerator.ContainerFromItem(RealTimeMonitorListView.SelectedItem);
                                      try
                                      {
                                          uiElement.Focus();
                                      }
                                      catch (Exception)
                                      {
                                      }
                                  }));

                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Reselects history rows by their saved EntryIndex. It runs on the UI thread, is not
        /// locked, and for each saved index walks the items until the first match.
        /// </summary>
        private void HistorySelectItems()
        {
            if (historySelectedData != null && historySelectedData.Count > 0)
            {
                foreach (int el in historySelectedData)
                {
                    foreach (MonitoringData monitoringElement in HistoryMonitorListView.Items)
                    {
                        if (monitoringElement.EntryIndex == el)
                        {
                            HistoryMonitorListView.SelectedItems.Add(monitoringElement);
                            break;
                        }
                    }
                }
            }
        }

        #region Bacground Worker methods
        /// <summary>
        /// PrepareRealTimeData runs first so the current selection and empty containers are in
        /// place before the worker's first read.
        /// </summary>
        private BackgroundWorker CreateBackgroundWorker()
        {
            PrepareRealTimeData();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += realTimeWorker_DoWork;

            // ProgressChanged is the only path by which fetched real-time data reaches the grid,
            // so progress reporting must stay enabled.
            worker.ProgressChanged += realTimeWorker_ProgressChanged;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            return worker;
        }

        /// <summary>
        /// Rebinds the real-time view to the latest realTimeData, updates the count label and,
        /// unless ordering is by "Start", reapplies the sort and reselection.
        /// </summary>
        void realTimeWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lock (thisLock)
            {
                // The old source is emptied and its view refreshed before the new collection is
                // attached.
                if (RealTimeMonitoringDataList.Source != null)
                {
                    (RealTimeMonitoringDataList.Source as Collection<MonitoringData>).Clear();
                    (RealTimeMonitoringDataList.View as ListCollectionView).Refresh();
                }
                RealTimeMonitoringDataList.Source = realTimeData;

                if (realTimeData == null || realTimeData.Count == 0)
                    RealTimeShowingLabel.Content = App._resources["NothingToShowLabel"].ToString();
                else
                    RealTimeShowingLabel.Content = string.Format(App._resources["RealTimeShowingLabel"].ToString(), realTimeData.Count());

                // Sorting by "Start" skips both the sort and RealTimeSelectItems here.
                if (realTimeData != null && realTimeData.Count > 0 && RealTimeOrderByPropertyName != "Start")
                {
                    SetRealTimeOrdering();
                    GridViewColumnHeader columnheader = GetColumnHeader(realTimeMonitorGrid, App.UserPrefs.RealTimeColumns.Columns, RealTimeOrderByPropertyName);
                    GridViewSort.ApplySort(RealTimeMonitoringDataList.View, RealTimeOrderByPropertyName, this.RealTimeMonitorListView, columnheader, true, RealTimeOrderDirection, true);
                    RealTimeSelectItems();
                }
            }
        }

        /// <summary>
        /// Polls while isRealTime is true, every 5 s when monitoring is enabled and every 2 s
        /// otherwise. Exceptions from a read are swallowed so one failed call does not end the
        /// loop.
        /// </summary>
        void realTimeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (isRealTime)
            {
                if (IsMonitoringEnabled)
                {
                    try
                    {
                        ReadRealTimeData();
                        // Progress is reported through the realTimeWorker field rather than
                        // sender, so the worker running this handler must be the one stored there.
                        realTimeWorker.ReportProgress(100, "");
                    }
                    catch { }
                    Thread.Sleep(5000);
                }
                else
                {
                    Thread.Sleep(2000);
                }
            }
        }

        /// <summary>
        /// Under thisLock, saves the selected entry indexes. It resets realTimeData only when
        /// realTimeFiltersUpdated is set, or when no printers or statuses are chosen.
        /// </summary>
        private void PrepareRealTimeData()
        {
            lock (thisLock)
            {
                if (RealTimeSelectedPrinters != null && RealTimeSelectedPrinters.Count > 0
                                && realTimeSelectedStatus != null && realTimeSelectedStatus.Count > 0)
                {
                    if (realTimeSelectedData != null)
                    {
                        if (realTimeSelectedData.Count > 0)
                            realTimeSelectedData.Clear();
                    }
                    else
                        realTimeSelectedData = new List<int>();
                    if (RealTimeMonitorListView != null && RealTimeMonitorListView.SelectedItems != null)
                    {
                        foreach (MonitoringData item1 in RealTimeMonitorListView.SelectedItems)
                        {
                            realTimeSelectedData.Add(item1.EntryIndex);
                        }
                    }

                    // Without a filter change, the existing rows stay visible until the next read
                    // replaces them.
                    if (realTimeFiltersUpdated)
                    {
                        if (RealTimeMonitoringDataList == null)
                            RealTimeMonitoringDataList = new System.Windows.Data.CollectionViewSource();
                        if (realTimeData == null)
                            realTimeData = new Collection<MonitoringData>();
                        else
                            realTimeData.Clear();
                    }
                }
                else
                {
                    if (RealTimeMonitoringDataList == null)
                        RealTimeMonitoringDataList = new System.Windows.Data.CollectionViewSource();
                    if (realTimeData == null)
                        realTimeData = new Collection<MonitoringData>();
                    else
                        realTimeData.Clear();
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread; any exception ends up in RunWorkerCompleted's Error rather than
        /// being thrown here.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadHistoryData();
        }
        #endregion

        #region Real time notification background worker

        /// <summary>
        /// Builds the worker that polls for the count of new entries; its ProgressChanged writes
        /// that count into the real-time tab header.
        /// </summary>
        private BackgroundWorker CreateNotificationBackgroundWorker()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += realTimeNotificationWorker_DoWork;

            worker.ProgressChanged += realTimeNotificationWorker_ProgressChanged;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            return worker;
        }

        /// <summary>
        /// With newDataCount 3 the header reads the RealTimeTabItem text followed by "(3)"; a count
        /// of 0 leaves the header unchanged here.
        /// </summary>
        void realTimeNotificationWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (newDataCount > 0)
                RealTimeTabItem.Header = App._resources["RealTimeTabItem"].ToString() + "(" + newDataCount.ToString() + ")";
        }

        /// <summary>
        /// IsMonitoringEnabled is checked once at start, and the loop then runs while isHistory is
        /// true, polling every 5 s.
        /// </summary>
        void realTimeNotificationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (IsMonitoringEnabled)
            {
                while (isHistory)
                {
                    if (RealTimeSelectedPrinters != null && RealTimeSelectedPrinters.Count > 0
                                    && realTimeSelectedStatus != null && realTimeSelectedStatus.Count > 0)
                    {
                        try
                        {
                            // The query uses the start and stop maxima from the last
                            // ReadRealTimeData. A result of -1 suppresses the report, while 0 is
                            // reported but ignored by ProgressChanged.
                            newDataCount = client.GetNewMonitoringDataCount(RealTimeSelectedPrinters, realTimeMaxStartTime, realTimeMaxStopTime, realTimeSelectedStatus, ShowArchived, OEMID);
                            if (newDataCount > -1)
                                realTimeNotificationWorker.ReportProgress(100, "");
                        }
                        catch { }
                    }
                    Thread.Sleep(5000);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Starts a history reload: PrepareData captures UI state first, then a new worker runs
        /// ReadHistoryData and worker_RunWorkerCompleted binds the result.
        /// </summary>
        private void GetHistoryMonitoringData()
        {
            PrepareData();
            // On the first call there is no previous worker and the exception is swallowed; later
            // calls ask the previous worker to stop before it is replaced.
            try
            {
                historyWorker.CancelAsync();
                historyWorker.Dispose();
            }
            catch { }
            historyWorker = new BackgroundWorker();
            historyWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
            historyWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            historyWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Binds the fetched history, sets the count label, reapplies the saved sort, reselects
        /// rows and records every loaded EntryIndex in existingIndexes.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only the worker currently stored in historyWorker may update the grid, so a replaced
            // worker finishing late is ignored.
            if (sender != historyWorker)
                return;

            // A failed fetch is reported, and the grid keeps what it showed.
            if (e.Error != null)
            {
                new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Error, CustomControls.MessageBoxWindow.BoxType.OK) { MessageCaption = string.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion), MessageText = App._resources["CannotConnectError"].ToString(), Icon = this.Icon, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                return;
            }

            if (HistoryMonitoringDataList.Source != null)
            {
                (HistoryMonitoringDataList.Source as Collection<MonitoringData>).Clear();
            }
            HistoryMonitoringDataList.Source = historyData;
            // The empty case is tested first, so a count of 0 never reaches the modulo test. A
            // count that is a multiple of 1000, such as 2000, adds the scroll-down hint.
            if (historyData == null || historyData.Count() == 0)
                HistoryShowingLabel.Content = App._resources["NothingToShowLabel"].ToString();
            else if (historyData.Count() % 1000 == 0)
                HistoryShowingLabel.Content = string.Format(App._resources["HistoryShowingLabel"].ToString(), historyData.Count) + " " + App._resources["ScrollDownForMoreLabel"].ToString();
            else
                HistoryShowingLabel.Content = string.Format(App._resources["HistoryShowingLabel"].ToString(), historyData.Count);

            if (historyData != null && historyData.Count > 0)
            {
                foreach (GridViewColumn column in historyMonitorGrid.Columns)
                {
                    ((GridViewColumnHeader)column.Header).FontWeight = FontWeights.Normal; // Remove Sort indicators if applied
                }
                // The saved ordering is applied to the new view before reselecting, so selection
                // is made on the sorted rows.
                SetHistoryOrdering();
                GridViewColumnHeader columnheader = GetColumnHeader(historyMonitorGrid, App.UserPrefs.HistoryColumns.Columns, HistoryOrderByPropertyName);
                GridViewSort.ApplySort(HistoryMonitoringDataList.View, HistoryOrderByPropertyName, this.HistoryMonitorListView, columnheader, true, HistoryOrderDirection, true);
                HistorySelectItems();
                // A new collection is built each time, so it holds only the indexes of the rows
                // just loaded.
                existingIndexes = new Collection<int>();
                foreach (MonitoringData entry in historyData)
                {
                    existingIndexes.Add(entry.EntryIndex);
                }
            }
        }
    }
}
