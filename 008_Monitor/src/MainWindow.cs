/*
 * Handles the main monitoring window's user commands. These export the shown list to CSV, delete
 * records by the current filter, and build the status, column and printer drop-down menus. They
 * also switch between the real-time and history tabs, and copy or reset filter settings between
 * the two views. The isHistory flag picks which list view, grid and filters a command acts on. The
 * menus are built from the status, column and printer lists in App.UserPrefs, and the copy and
 * reset handlers rewrite those lists. Tab switches cancel, dispose and recreate the realTimeWorker
 * and realTimeNotificationWorker background workers, and the setRealTimeFilters and
 * setHistoryFilters flags make filter setup run once per view.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;

using Microsoft.Win32;
using ServiceClient;
using ServiceClient.WAFService;
#endregion

namespace Monitor
{
	public partial class MainWindow : Window, INotifyPropertyChanged , Telemetry.IAppData
	{
		//export history select handler
		private void ExportMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The list and grid of the active tab are used; isHistory is set by the tab selection
			// handlers further down.
			ListView listView;
			if (isHistory)
            {
				listView = HistoryMonitorListView;
				FindResource("HistoryColumnsContextMenuButton");
			}
			else
            {
				listView = RealTimeMonitorListView;
				var result = FindResource("realTimeColumnsContextMenuButton");				
			}
			GridView gridView = isHistory ? historyMonitorGrid : realTimeMonitorGrid;
			// Export runs only when the list has at least one row; otherwise an information box
			// with the NoMonitorData text is shown and nothing is written.
			if (listView != null && listView.Items.Count > 0)
			{
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.Filter = "CSV File(*.csv)|*.csv";
				dialog.CheckFileExists = false;
				if (dialog.ShowDialog() == true)
				{
					string title = string.Empty;
					// The header row is built from each column's binding path, in the grid's
					// current column order, so headers are property names rather than displayed
					// captions. A plain Binding gives its own path, a MultiBinding gives the path
					// of its second child binding, and a template column loads its cell template,
					// expects a TextBlock whose Text is multi-bound, and takes the first child
					// binding.
					for (int i = 0; i < gridView.Columns.Count; i++)
					{
						if (gridView.Columns[i].DisplayMemberBinding is Binding)
						{
							title += (gridView.Columns[i].DisplayMemberBinding as Binding).Path.Path + ",";
						}
						else if (gridView.Columns[i].DisplayMemberBinding is MultiBinding)
						{
							title += ((gridView.Columns[i].DisplayMemberBinding as MultiBinding).Bindings[1] as Binding).Path.Path + ",";
						}
						else
						{
							var gridContent = gridView.Columns[i].CellTemplate.LoadContent() as TextBlock;
							var textmulti = BindingOperations.GetMultiBindingExpression(gridContent, TextBlock.TextProperty).ParentMultiBinding.Bindings[0];
							title += (textmulti as Binding).Path.Path + ",";							
						}
					}

					if (title != string.Empty)
					{
						// The trailing comma is dropped, so "Domain,Page," becomes "Domain,Page".
						title = title.Substring(0, title.Length - 1);
					
						StreamWriter sw = new StreamWriter(dialog.FileName);
						sw.WriteLine(title);
						string line;
						// Each row resolves its columns by the same three rules as the header, so
						// every value lines up under its property name;
						// GetMonitorigDataPropertyValue turns the path into text and CsvField
						// quotes it when needed.
						foreach (MonitoringData item in listView.Items)
						{
							line = string.Empty;
							for (int j = 0; j < gridView.Columns.Count; j++)
							{
								if (gridView.Columns[j].DisplayMemberBinding is Binding)
								{
									// Values are joined with commas; a value that contains a comma or
									// a line break, or starts with a quote, is quoted so it stays one field.
									line += CsvField(GetMonitorigDataPropertyValue(item, (gridView.Columns[j].DisplayMemberBinding as Binding).Path.Path)) + ",";
								}
								else if (gridView.Columns[j].DisplayMemberBinding is MultiBinding)
								{
									line += CsvField(GetMonitorigDataPropertyValue(item, ((gridView.Columns[j].DisplayMemberBinding as MultiBinding).Bindings[1] as Binding).Path.Path)) + ",";
								}
								else
								{
									var gridContent = gridView.Columns[j].CellTemplate.LoadContent() as TextBlock;
									var textmulti = BindingOperations.GetMultiBindingExpression(gridContent, TextBlock.TextProperty).ParentMultiBinding.Bindings[0];
									line += CsvField(GetMonitorigDataPropertyValue(item, (textmulti as Binding).Path.Path)) + ",";							
								}
							}
							// The row's trailing comma is removed the same way as the header's.
							sw.WriteLine(line.Substring(0, line.Length - 1));
						}
						sw.Close();

						// The caption is the window title resource formatted with the product name
						// and major version, as in the other message boxes here.
						var box = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Information, CustomControls.MessageBoxWindow.BoxType.OK)
						{
							MessageCaption = String.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion),
							MessageText = App._resources["DataExportedSuccesfully"].ToString(),
							Icon = this.Icon,
							Owner = this,
							WindowStartupLocation = WindowStartupLocation.CenterOwner
						};
						box.ShowDialog();
					}
				}
			}
			else
			{
				var box = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Information, CustomControls.MessageBoxWindow.BoxType.OK)
				{
					MessageCaption = String.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion),
					MessageText = App._resources["NoMonitorData"].ToString(),
					Icon = this.Icon,
					Owner = this,
					WindowStartupLocation = WindowStartupLocation.CenterOwner
				};
				box.ShowDialog();
			}
		}

		/// <summary>
		/// Maps a binding path to the text written into the CSV. Converter-backed columns run the
		/// same converter classes with null target, parameter and culture. Timestamps are Windows
		/// file times read as UTC and shown in local time. Any path without a case returns an empty
		/// string, so that column exports blank cells.
		/// </summary>
		public static string GetMonitorigDataPropertyValue(MonitoringData monitoringData, string property)
		{
			if (property == "Domain") 
			{
				return monitoringData.Domain;
			}
			else if (property == "ErrorNumber") 
			{ 
				return monitoringData.ErrorNumber; 
			}
			else if (property == "Page") 
			{ 
				return monitoringData.Page.ToString(); 
			}
			else if (property == "Location") 
			{ 
				// Location goes through LocationConverter, and its result is turned into text with
				// ToString.
				var locationConverter = new LocationConverter();
				return locationConverter.Convert(monitoringData.Location, null, null, null).ToString(); 
			}
			else if (property == "PrinterName") 
			{ 
				return monitoringData.PrinterName; 
			}
			else if (property == "PrinterID")
			{
				return monitoringData.PrinterID;
			}
			else if (property == "EntryIndex") 
			{ 
				return monitoringData.EntryIndex.ToString(); 	
			}
			else if (property == "ExtraInfo")
			{
				DescriptionConverter converter = new DescriptionConverter();
				// DescriptionConverter receives a value array of the page first and ExtraInfo
				// second, the same shape a multi-binding would pass.
				string pagesProcessed = (string)converter.Convert(new object[] { monitoringData.Page, monitoringData.ExtraInfo }, null, null, null);
				return pagesProcessed;
			}
			else if (property == "Job") 
			{ 
				return monitoringData.Job.ToString(); 
			}
			else if (property == "Computer") 
			{ 
				return monitoringData.Computer; 
			}
			else if (property == "User") 
			{ 
				return monitoringData.User; 
			}
			else if (property == "DocName") 
			{ 
				return monitoringData.DocName; 
			}
			else if (property == "Start") 
			{ 
				// The timestamp is wrapped as ="yyyy-MM-dd HH:mm:ss.fff" so a spreadsheet keeps it
				// as text. CsvField leaves it unchanged because it neither starts with a quote nor
				// contains a comma or line break.
				return "=\"" + DateTime.FromFileTimeUtc(monitoringData.Start).ToLocalTime().ToString(@"yyyy-MM-dd HH:mm:ss.fff") + "\"";
			}
			else if (property == "Stop") 
			{
				return "=\"" + DateTime.FromFileTimeUtc(monitoringData.Stop).ToLocalTime().ToString(@"yyyy-MM-dd HH:mm:ss.fff") + "\"";
			}
			else if (property == "PDFPath") 
			{ 
				return monitoringData.PDFPath;
			}
			else if (property == "Status") 
			{
				StatusConverter converter = new StatusConverter();
				string statusObj = converter.Convert(monitoringData.Status, null, null, null).ToString();				
				return statusObj; 
			}
			else if (property == "ProfileName") 
			{ 
				return monitoringData.ProfileName; 
			}
			else if (property == "JobDuration") 
			{ 
				// Durations are elapsed file-time ticks, so they are not shifted to local time.
				// For example, 15,000,000 ticks is 1.5 s after the file-time origin and formats as
				// ="00:00:01.500".
				return "=\"" + DateTime.FromFileTimeUtc(monitoringData.JobDuration).ToString(@"HH:mm:ss.fff") + "\"";
			}
			else if (property == "StartPrinting") 
			{ 
				return "=\"" + DateTime.FromFileTimeUtc(monitoringData.StartPrinting).ToLocalTime().ToString(@"yyyy-MM-dd HH:mm:ss.fff") + "\"";
			}
			else if (property == "StopPrinting") 
			{ 
				return "=\"" + DateTime.FromFileTimeUtc(monitoringData.StopPrinting).ToLocalTime().ToString(@"yyyy-MM-dd HH:mm:ss.fff") + "\"";
			}
			else if (property == "PrintDuration") 
			{ 
				// The print duration is formatted like JobDuration, as an elapsed time without a
				// local-time shift.
				return "=\"" + DateTime.FromFileTimeUtc(monitoringData.PrintDuration).ToString(@"HH:mm:ss.fff") + "\"";
			}
			else if (property == "Archived") 
			{ 
				return monitoringData.Archived.ToString(); 		
			}
			else if (property == "History") 
			{
				HistoryConverter converter = new HistoryConverter();
				// HistoryConverter gets the page and the History value in that order, matching the
				// ExtraInfo case.
				string pagesProcessed = (string)converter.Convert(new object[] { monitoringData.Page, monitoringData.History }, null, null, null);
				return pagesProcessed; 
			}

			// Unknown property names fall through to an empty cell.
			return string.Empty;
			
		}

		/// <summary>
		/// Quotes one CSV value only when needed. Null becomes empty, and text without a comma, CR
		/// or LF that does not start with a quote is returned as is. Anything else is wrapped in
		/// quotes with inner quotes doubled, so a,b becomes "a,b" and "x" becomes """x""".
		/// </summary>
		private static string CsvField(string value)
		{
			if (value == null)
				return string.Empty;
			if (value.IndexOfAny(new[] { ',', '\r', '\n' }) < 0 && !value.StartsWith("\""))
				return value;
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		//delete by filter select handler
		private void DeleteByFilterMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Deletion proceeds only when the user answers Yes.
			var boxResult = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YesNo)
			{
				MessageCaption = String.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion),
				MessageText = App._resources["DeleteByFilter"].ToString(),
				Icon = this.Icon,
				Owner = this,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			boxResult.ShowDialog();
			if (boxResult.Result == CustomControls.MessageBoxWindow.ActualResult.Yes)
			{
				if (isHistory)
				{
					// For the All period the range is sent as 0 and 0; otherwise the chosen start
					// and end are sent as UTC file times with the search text. The real-time
					// branch always sends 0 and 0 and no search text.
					if (Period == MainWindow.MonitoringPeriod.All)
					{
						client.DeleteByFilterMonitoringData(HistorySelectedPrinters, 0, 0, historySelectedStatus, SearchText, OEMID);
					}
					else
					{
						client.DeleteByFilterMonitoringData(HistorySelectedPrinters, start.ToFileTimeUtc(), end.ToFileTimeUtc(), historySelectedStatus, SearchText, OEMID);
					}
					// Only the history list is reloaded here; the real-time view picks up the
					// change through the flag set below.
					GetHistoryMonitoringData();
				}
				else
				{
					client.DeleteByFilterMonitoringData(RealTimeSelectedPrinters, 0, 0, realTimeSelectedStatus, null, OEMID);	
				}
				// RealTimeTabItem_Selected reads this flag to mark real-time filters as updated,
				// and HistoryTabItem_Selected clears it again.
				deleteFromHistory = true;				
				// After deleting, the printer lists are refreshed and the current printers for
				// this OEM are removed from both views' printer sets.
				UpdateOldPrinters();
				RemoveRealTimePrinters(allPrintersByOEM);
				RemoveHistoryPrinters(allPrintersByOEM);
				
			}
		}

		//show history status context menu
		private void HistoryStatusButton_Click(object sender, RoutedEventArgs e)
		{
			// The menu is rebuilt on every click. Each visible saved state finds its shared
			// MenuItem resource by the state's name and takes the saved check mark.
			ContextMenu cm = this.FindResource("HistoryStatusContextMenu") as ContextMenu;
			cm.Items.Clear();
			foreach (StatusType state in App.UserPrefs.HistoryStatus.States)
			{
				if (state.IsVisible)
				{					
					MenuItem mi = this.FindResource(state.Name) as MenuItem;
					mi.Visibility = Visibility.Visible;
					mi.IsChecked = state.IsChecked;
					cm.Items.Add(mi);
					mi.Name = state.Name;					
				}
			}
			// Group header items are inserted among the state items before the separator and the
			// more-options item are appended.
			TryAddHistoryStatusGroup(cm);
			cm.Items.Add(new Separator());
			cm.Items.Add(this.FindResource("historymoreoptions_MenuItem") as MenuItem);
			
			cm.PlacementTarget = (sender as Button);
			cm.Placement = PlacementMode.Bottom;
			// Toggling IsOpen lets a second click on the button close a menu that is already open.
			cm.IsOpen = !cm.IsOpen;
			
			controlsManagement.AddContextMenuEventHandler(cm, null, false);
			
		}

		/// <summary>
		/// Adds group headers only while the user's state list keeps the default order. Names are
		/// compared index by index with the default setting XML, and any mismatch returns with no
		/// headers. Hidden states at indexes 0–6 lower nrFirstItems from 8, and later ones raise
		/// nrLastItems. With none hidden, the in-progress header goes at 0 and seven states follow.
		/// The finished header is then inserted at 8, and it is added only while fewer than four
		/// later states are hidden.
		/// </summary>
		private void TryAddHistoryStatusGroup(ContextMenu statusCM)
		{
			try
			{
				string str = Monitor.Properties.Settings.Default.Properties["HistoryStatus"].DefaultValue as string;
				XmlSerializer xSer = new XmlSerializer(typeof(StatusInfo));
				StatusInfo defaults = (StatusInfo)xSer.Deserialize(new StringReader(str));

				int nrFirstItems = 8;
				int nrLastItems = 0;

				for (int i = 0; i < defaults.States.Count; i++)
				{
					//if the order was changed return
					if (defaults.States[i].Name != App.UserPrefs.HistoryStatus.States[i].Name)
						return;

					if (!App.UserPrefs.HistoryStatus.States[i].IsVisible)
					{
						if (i <= 6)
							nrFirstItems--;
						else
							nrLastItems++;
					}
				}

				MenuItem mi;
				//if some items have been removed add the "in progress" group
				if (nrFirstItems != 1)
				{
					mi = this.FindResource("historyinprogress_MenuItem") as MenuItem;
					statusCM.Items.Insert(0, mi);
				}
				else
				{
					// When all seven first states are hidden no in-progress header is added, and
					// nrFirstItems drops to 0 so the finished header goes first.
					nrFirstItems--;
				}

				//if some items have been removed add the "finished ok/with error" group
				if (nrLastItems < 4)
				{
					mi = this.FindResource("historyfinished_MenuItem") as MenuItem;
					statusCM.Items.Insert(nrFirstItems, mi);
				}
			}
			catch { }

		}

		//show history columns context menu
		/// <summary>
		/// Handles the Click event of the HistoryColumnsButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void HistoryColumnsButton_Click(object sender, RoutedEventArgs e)
		{
			// If SetHistoryOrdering throws, a warning is logged with the source file and line and
			// the menu still opens.
			ContextMenu cm;
			try
			{
				SetHistoryOrdering();
			}
			catch (Exception ex)
			{
				ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()),
					new StackFrame(true).GetFileLineNumber(), "WARNING", "HistoryColumnsButton_Click: error - " + ex.Message);
			}

			// The columns menu is built the same way as the status menu, from visible column
			// preferences whose names are the resource keys of shared MenuItems.
			cm = this.FindResource("HistoryColumnsContextMenuButton") as ContextMenu;	
			cm.Items.Clear();
			foreach (ColumnType column in App.UserPrefs.HistoryColumns.Columns)
			{
				if (column.IsVisible)
				{
					MenuItem mi = this.FindResource(column.Name) as MenuItem;
					mi.Visibility = Visibility.Visible;
					mi.IsChecked = column.IsChecked;
					cm.Items.Add(mi);
					mi.Name = column.Name;
				}
			}
			// Column group headers are added by TryAddHistoryColumnsGroup before the separator and
			// the more-options item.
			TryAddHistoryColumnsGroup(cm);
			cm.Items.Add(new Separator());
			cm.Items.Add(this.FindResource("historymorecolumnoptions_MenuItem") as MenuItem);

			cm.PlacementTarget = (sender as Button);
			cm.Placement = PlacementMode.Bottom;
			cm.IsOpen = !cm.IsOpen;

			controlsManagement.AddContextMenuEventHandler(cm, null, false);
		}
		//details show request handler
		private void HistoryMonitorListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-clicks on a column header are ignored, so header clicks do not open details.
			// Otherwise every selected row is copied into a list and shown in a modal
			// DetailsWindow.
			IInputElement element = e.MouseDevice.DirectlyOver;
			if (element != null && element is FrameworkElement)
			{
				if (!(element is GridViewColumnHeader) && HistoryMonitorListView.SelectedItems != null && HistoryMonitorListView.SelectedItems.Count > 0)
				{
					List<MonitoringData> monitoringData = new List<MonitoringData>();
					foreach (MonitoringData m in HistoryMonitorListView.SelectedItems)
					{
						monitoringData.Add(m);
					}
					var window = new DetailsWindow(monitoringData)
					{
						Icon = this.Icon,
						Owner = this,
						WindowStartupLocation = WindowStartupLocation.CenterOwner
					};
					window.ShowDialog();
				}
			}
		}

		//start date change handler
		private void startPeriodPicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// History reloads only while the history tab is active and both the start and stop
			// dates are set.
			if (isHistory)
			{
				if (startPeriodPicker.SelectedDate.HasValue)
				{
					TimeSpan? value = startTimePicker.SelectedTime;
					if (stopPeriodPicker.SelectedDate.HasValue)
					{
						value = stopTimePicker.SelectedTime;
					

						GetHistoryMonitoringData();
					}
				}
			}
		}
		//start time change handler
		private void startTimePicker_SelectedTimeChanged(object sender, CustomControls.TimeSelectedChangedRoutedEventArgs e)
		{
			// A time change triggers the same reload under the same conditions as a date change.
			if (isHistory)
			{
				if (startPeriodPicker.SelectedDate.HasValue)
				{
					TimeSpan? value = startTimePicker.SelectedTime;
					if (stopPeriodPicker.SelectedDate.HasValue)
					{
						value = stopTimePicker.SelectedTime;
						GetHistoryMonitoringData();
					}
				}
			}
		}

		// read history data based on filters
		private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// On the history tab every text change reloads history; the real-time tab ignores the
			// search box.
			if (isHistory)
				GetHistoryMonitoringData();
		}

		//show history cells context menu
		private void HistoryPrintersButton_Click(object sender, RoutedEventArgs e)
		{
			// Printer items are created fresh on each click rather than taken from resources. Each
			// item's Tag carries the printer ID for HistoryPrintersMenuItem_Click, and clearing
			// the old items is wrapped so a failure there does not stop the rebuild.
			ContextMenu cm = this.FindResource("HistoryPrintersContextMenu") as ContextMenu;
            try
            {
				cm.Items.Clear();
			}
			catch { }
			
			foreach (PrinterData printer in App.UserPrefs.HistoryPrinters.Printers)
			{
				if (printer.IsVisible)
				{
					MenuItem mi = new MenuItem();
					mi.IsCheckable = true;
					mi.Visibility = Visibility.Visible;
					mi.IsChecked = printer.IsPrinterChecked;
					cm.Items.Add(mi);
					mi.Header = printer.Name;
					mi.Click += new RoutedEventHandler(HistoryPrintersMenuItem_Click);
					mi.Tag = printer.ID;
					mi.Style = this.FindResource("PrinterMenuItemStyle") as Style;	
				}
			}

			if (App.UserPrefs.RealTimePrinters.Printers.Count == 0)
			{
				cm.Items.Add(this.FindResource("historynoprinters_MenuItem") as MenuItem);

				cm.PlacementTarget = (sender as Button);
				cm.Placement = PlacementMode.Bottom;
				cm.IsOpen = !cm.IsOpen;
				return;
			}

			// Group headers are inserted before the separator and the more-options item, as in the
			// status menu.
			TryAddHistoryPrintersGroup(cm);
			cm.Items.Add(new Separator());
			cm.Items.Add(this.FindResource("historyprintersmoreoptions_MenuItem") as MenuItem);
			
			cm.PlacementTarget = (sender as Button);
			cm.Placement = PlacementMode.Bottom;
			cm.IsOpen = !cm.IsOpen;

			controlsManagement.AddContextMenuEventHandler(cm, null, false);
			
		}

		/// <summary>
		/// Entering the real-time tab stops the notification worker that runs while history is
		/// shown. On the first visit only, it resets the selected status and printers, reads the
		/// monitoring-enabled flag from the service, adds current and older printers, and drops
		/// saved settings for printers that no longer exist.
		/// </summary>
		private void RealTimeTabItem_Selected(object sender, RoutedEventArgs e)
		{
			RealTimeTabItem.Header = App._resources["RealTimeTabItem"].ToString();
			isHistory = false;
			try
			{
				realTimeNotificationWorker.CancelAsync();
				realTimeNotificationWorker.Dispose();
			}
			catch { }

			if (!setRealTimeFilters)
			{
				realTimeSelectedStatus = new Collection<int>();
				RealTimeSelectedPrinters = new Collection<string>();

                IsMonitoringEnabled = client.GetPrinterMonitorEnabling(OEMID);
                AddRealTimePrinters(allPrintersByOEM, false);
                AddRealTimePrinters(oldMonitoringPrinters, true);
                RemoveRealTimeExpiredPrinterSettings();
				CheckRealTimeFilters();
				setRealTimeFilters = true;
				realTimeFiltersUpdated = true;
			}

            isRealTime = true;
            //if deleted from History or Archived from History, update the realtime tab
			if (deleteFromHistory || archivedFromHistory)
				realTimeFiltersUpdated = true;

			try
			{
				realTimeWorker.CancelAsync();
				realTimeWorker.Dispose();
			}
			catch { }
			// The previous worker was cancelled and disposed, so a new one is created and started
			// on every selection of this tab.
			realTimeWorker = CreateBackgroundWorker();
			realTimeWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Removes saved real-time printer entries whose ID is in neither allPrintersByOEM nor
		/// oldMonitoringPrinters. Matches are collected first and removed afterwards, because
		/// removing from the collection while enumerating it would throw.
		/// </summary>
		private void RemoveRealTimeExpiredPrinterSettings()
		{
			List<PrinterData> printersToRemove = new List<PrinterData>();
			foreach (PrinterData printer in App.UserPrefs.RealTimePrinters.Printers)
			{
				if (ExistingPrinterID(allPrintersByOEM, printer.ID) == null)
				{
					if (ExistingPrinterID(oldMonitoringPrinters, printer.ID) == null)
					{
						printersToRemove.Add(printer);
					}
				}
			}
			foreach (PrinterData p in printersToRemove)
			{
				App.UserPrefs.RealTimePrinters.Printers.Remove(p);
			}
		}

		/// <summary>
		/// Works like the real-time version, but on the history printer preferences.
		/// </summary>
		private void RemoveHistoryExpiredPrinterSettings()
		{
			List<PrinterData> printersToRemove = new List<PrinterData>();
			foreach (PrinterData printer in App.UserPrefs.HistoryPrinters.Printers)
			{
				if (ExistingPrinterID(allPrintersByOEM, printer.ID) == null)
				{
					if (ExistingPrinterID(oldMonitoringPrinters, printer.ID) == null)
					{
						printersToRemove.Add(printer);
					}
				}
			}
			foreach (PrinterData p in printersToRemove)
			{
				App.UserPrefs.HistoryPrinters.Printers.Remove(p);
			}
		}

		/// <summary>
		/// isAppLoading is forced to true during the switch and then restored to whatever it was
		/// before, not simply reset to false.
		/// </summary>
		private void HistoryTabItem_Selected(object sender, RoutedEventArgs e)
		{
			bool oldLoadingState = isAppLoading;
			isAppLoading = true;
			isRealTime = false;
			try
			{
				realTimeWorker.CancelAsync();
				realTimeWorker.Dispose();
			}
			catch { }

			// History status and index collections are created and filters checked only on the
			// first visit to this tab.
			if (!setHistoryFilters)
			{
				historySelectedStatus = new Collection<int>();
				existingIndexes = new Collection<int>();
				
				CheckHistoryFilters();
				
				setHistoryFilters = true;

				
			}
            isHistory = true;
            // The delete and archive flags are cleared on entering history, so they only record
            // changes made since the last history visit.
            deleteFromHistory = false;
			archivedFromHistory = false;

			// History data is read automatically only on the first visit; later visits keep the
			// list until a filter change reloads it.
			if (firstTimeHistoryRead)
			{
				GetHistoryMonitoringData();
				firstTimeHistoryRead = false;
			}
            // The notification worker runs only while the history tab is shown; the real-time tab
            // handler cancels it.
            realTimeNotificationWorker = CreateNotificationBackgroundWorker();
            realTimeNotificationWorker.RunWorkerAsync();
			isAppLoading = oldLoadingState;
		}

		private void About_Loaded(object sender, RoutedEventArgs e)
		{
			// If the About control cannot load its data, an error box is shown and the main window
			// closes.
			if(!((Ops.AboutControl)sender).LoadAboutData(OEMID, isOEMEdition, isSDKEdition, rebranded, App.IsTrial, ProductName, false, null, 0, null))
            {
				var box = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Error, CustomControls.MessageBoxWindow.BoxType.OK)
				{
					MessageCaption = String.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion),
					MessageText = App._resources["InvalidCTMFile"].ToString(),
					Icon = this.Icon,
					Owner = this,
					WindowStartupLocation = WindowStartupLocation.CenterOwner
				};
                box.ShowDialog();
				this.Close();
			}
		}

		private void RealTimeMonitorListView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Selected rows are recorded as entry indexes under thisLock, because
			// realTimeSelectedData is shared with any code that takes the same lock.
			lock (thisLock)
			{
				if (realTimeSelectedData != null)
					realTimeSelectedData.Clear();
				if (RealTimeMonitorListView != null && RealTimeMonitorListView.SelectedItems != null)
				{
					foreach (MonitoringData data in RealTimeMonitorListView.SelectedItems)
					{
						realTimeSelectedData.Add(data.EntryIndex);
					}
				}
			}
		}

		private void RealTimeMonitorListView_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			lock (thisLock)
			{
				// Unlike the mouse handler, this one does not check realTimeSelectedData for null
				// before clearing it.
				realTimeSelectedData.Clear();
				if (RealTimeMonitorListView != null && RealTimeMonitorListView.SelectedItems != null)
				{
					foreach (MonitoringData data in RealTimeMonitorListView.SelectedItems)
					{
						realTimeSelectedData.Add(data.EntryIndex);
					}
				}
			}
		}
		//show realtime filters context menu
		private void RealTimeFiltersButton_Click(object sender, RoutedEventArgs e)
		{
			// Opens the menu that offers copying filters from history, placed below the button and
			// toggled like the other menus.
			ContextMenu cm = this.FindResource("CopyFiltersFromHistoryMenu") as ContextMenu;
			cm.PlacementTarget = (sender as Button);
			cm.Placement = PlacementMode.Bottom;
			cm.IsOpen = !cm.IsOpen;

			controlsManagement.AddContextMenuEventHandler(cm, null, false);
		}
		/// <summary>
		/// Handles the Click event of the CopyFromHistoryMenuItem control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void CopyFromHistoryMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Copies history filters into the real-time view after confirmation. If history
			// filters were never set up, they are initialised first so there is something to copy.
			var boxResult = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YesNo)
			{
				MessageCaption = String.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion),
				MessageText = App._resources["CopyHistoryFiltersWarning"].ToString(),
				Icon = this.Icon,
				Owner = this,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			boxResult.ShowDialog();
			if (boxResult.Result == CustomControls.MessageBoxWindow.ActualResult.Yes)
			{
				if (!setHistoryFilters)
				{
					historySelectedStatus = new Collection<int>();
					existingIndexes = new Collection<int>();
					HistorySelectedPrinters = new Collection<string>();
					App.UserPrefs.HistoryPrinters.Printers = new ObservableCollection<PrinterData>();
					AddHistoryPrinters(allPrintersByOEM, false);
                    AddHistoryPrinters(oldMonitoringPrinters, true);
                    CheckHistoryFilters();
					
					setHistoryFilters = true;
				}

				App.UserPrefs.RealTimeStatus.States.Clear();
				foreach (StatusType state in App.UserPrefs.HistoryStatus.States)
				{
					// Each status name has "history" replaced with "realtime" so it matches the
					// real-time menu item resource keys.
					App.UserPrefs.RealTimeStatus.States.Add(new StatusType { Name = state.Name.Replace("history", "realtime"), IsVisible = state.IsVisible, IsChecked = state.IsChecked});
				}
				SetRealTimeSelectedStatus();

				App.UserPrefs.RealTimeColumns.Columns.Clear();
				foreach (ColumnType column in App.UserPrefs.HistoryColumns.Columns)
				{
					// Column widths are copied into new ColumnWidth objects, so later width
					// changes in one view do not affect the other.
					App.UserPrefs.RealTimeColumns.Columns.Add(new ColumnType { Name = column.Name.Replace("history", "realtime"), IsVisible = column.IsVisible, IsChecked = column.IsChecked, ColumnWidth = new ColumnWidth { WidthType = column.ColumnWidth.WidthType, OffsetValue = column.ColumnWidth.OffsetValue } });
				}
				SetRealTimeColumns(true);

				App.UserPrefs.RealTimePrinters.Printers.Clear();
				foreach (PrinterData printer in App.UserPrefs.HistoryPrinters.Printers)
				{
					// Printer entries are copied field by field into new PrinterData objects
					// rather than shared between views.
					App.UserPrefs.RealTimePrinters.Printers.Add(new PrinterData { ID = printer.ID, IsDefault = printer.IsDefault, IsDeleted = printer.IsDeleted, IsPrinterChecked = printer.IsPrinterChecked, IsVisible = printer.IsVisible, Name = printer.Name });
				}
				SetRealTimeSelectedPrinters();

				try
				{
					realTimeWorker.CancelAsync();
					realTimeWorker.Dispose();
				}
				catch { }
				// The flag is set before the new worker starts, so the worker's first run sees the
				// updated filters.
				realTimeFiltersUpdated = true;
				realTimeWorker = CreateBackgroundWorker();
				realTimeWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Copies real-time filters into history after confirmation, renaming "realtime" to
		/// "history". This direction has no initialisation step and ends by reloading history.
		/// </summary>
		private void CopyFromRealTimeMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var boxResult = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YesNo)
			{
				MessageCaption = String.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion),
				MessageText = App._resources["CopyRealtimeFiltersWarning"].ToString(),
				Icon = this.Icon,
				Owner = this,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			boxResult.ShowDialog();
			if (boxResult.Result == CustomControls.MessageBoxWindow.ActualResult.Yes)
			{
				App.UserPrefs.HistoryStatus.States.Clear();
				foreach (StatusType state in App.UserPrefs.RealTimeStatus.States)
				{
					App.UserPrefs.HistoryStatus.States.Add(new StatusType { Name = state.Name.Replace("realtime", "history"), IsVisible = state.IsVisible, IsChecked = state.IsChecked });
				}
				SetHistorySelectedStatus();

				App.UserPrefs.HistoryColumns.Columns.Clear();
				foreach (ColumnType column in App.UserPrefs.RealTimeColumns.Columns)
				{
					App.UserPrefs.HistoryColumns.Columns.Add(new ColumnType { Name = column.Name.Replace("realtime", "history"), IsVisible = column.IsVisible, IsChecked = column.IsChecked, ColumnWidth = new ColumnWidth { WidthType = column.ColumnWidth.WidthType, OffsetValue = column.ColumnWidth.OffsetValue } });
				}
				SetHistoryColumns(true);

				App.UserPrefs.HistoryPrinters.Printers.Clear();
				foreach (PrinterData printer in App.UserPrefs.RealTimePrinters.Printers)
				{
					App.UserPrefs.HistoryPrinters.Printers.Add(new PrinterData { ID = printer.ID, IsDefault = printer.IsDefault, IsDeleted = printer.IsDeleted, IsPrinterChecked = printer.IsPrinterChecked, IsVisible = printer.IsVisible, Name = printer.Name });
				}
				SetHistorySelectedPrinters();

				GetHistoryMonitoringData();
			}
		}

		/// <summary>
		/// Restores default status, columns and printers for the real-time view, rechecks filters
		/// and marks them updated. It then reapplies the saved sort property and direction when the
		/// list's view exists.
		/// </summary>
		private void RealTimeResetMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ResetRealTimeStatus();
			ResetRealTimeColumns();
			ResetRealTimePrinters();

			CheckRealTimeFilters();
			
			realTimeFiltersUpdated = true;
			if (RealTimeMonitoringDataList != null && RealTimeMonitoringDataList.View != null)
            {
				GridViewColumnHeader defaultSortColumn = GetColumnHeader(realTimeMonitorGrid, App.UserPrefs.RealTimeColumns.Columns, RealTimeOrderByPropertyName);
				GridViewSort.ApplySort(RealTimeMonitoringDataList.View, RealTimeOrderByPropertyName, RealTimeMonitorListView, defaultSortColumn, true, RealTimeOrderDirection, true);
			}

		}

		/// <summary>
		/// Replaces the real-time status preferences with the setting's default value, deserialized
		/// from its XML string rather than taken from the user's saved value.
		/// </summary>
		private void ResetRealTimeStatus()
        {
			string str = Monitor.Properties.Settings.Default.Properties["RealTimeStatus"].DefaultValue as string;
			XmlSerializer xSer = new XmlSerializer(typeof(StatusInfo));
			StatusInfo defaults = (StatusInfo)xSer.Deserialize(new StringReader(str));

			App.UserPrefs.RealTimeStatus = defaults;
		}
	}
}
