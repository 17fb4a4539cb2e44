/*
 * Lets the user reorder, check or uncheck, and show or hide a list of printers, working on copies
 * of the PrinterData items it is given. UpdatePrintersList builds the copied PrintersList and
 * binds it to PrintersListView, and each button handler snapshots the current selection, edits
 * PrintersList in place and restores the selection. Rows whose flags change are removed and
 * re-inserted at the same index so the collection raises change events and the view redraws them.
 * SelectionChanged re-enables the buttons and disables those that would do nothing for a single
 * row. Result records whether Save or Cancel closed the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Monitor
{
    /// <summary>
    /// Interaction logic for PrintersWindow.xaml
    /// </summary>
    public partial class PrintersWindow : Window
    {

        /// <summary>
        /// Raises PropertyChanged for the named property when any handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        ObservableCollection<PrinterData> _printersList;
        public ObservableCollection<PrinterData> PrintersList
        {
            get
            {
                return _printersList;
            }
            set
            {
                this._printersList = value;
                this.OnPropertyChanged("PrintersList");
            }
        }

        /// <summary>
        /// Chooses which saved printer list ResetButton reloads: the real-time list for
        /// CaptureStation, the history list otherwise.
        /// </summary>
        public MonitorType PrintersType;
        /// <summary>
        /// Set to Save only by SaveButton; every other way of closing leaves the Cancel set in the
        /// constructor.
        /// </summary>
        public WindowResult Result;
        #region "Constructor & methods"
        public PrintersWindow(ObservableCollection<PrinterData> printers, MonitorType type)
        {
            InitializeComponent();
            DataContext = this;
            this.Title = App._resources["PrintersLabel"].ToString();
            UpdatePrintersList(printers);
            PrintersType = type;
            PrintersListView.Focus();

            // Starts as Cancel so that closing the window from its title bar counts as a cancel.
            Result = WindowResult.Cancel;
            // Buttons stay disabled until the first SelectionChanged, because the handlers act
            // only on selected rows.
            SetButtonsEnabling(false);
            
        }

        /// <summary>
        /// Replaces PrintersList with new PrinterData copies, so edits in this window never touch
        /// the objects in the passed collection.
        /// </summary>
        public void UpdatePrintersList(ObservableCollection<PrinterData> printers)
        {

            PrintersList = new ObservableCollection<PrinterData>();
            foreach (PrinterData pd in printers)
            {
                // IsDefault is not copied; it is recomputed by comparing the printer's Name with
                // MainWindow.defaultPrinter.
                PrintersList.Add(new PrinterData()
                {
                    Name = pd.Name,
                    ID = pd.ID,
                    IsPrinterChecked = pd.IsPrinterChecked,
                    IsDeleted = pd.IsDeleted,
                    IsDefault = pd.Name == MainWindow.defaultPrinter ? true : false,
                    IsVisible = pd.IsVisible
                });
                
            }
            PrintersListView.ItemsSource = PrintersList;

        }
        #endregion
        #region "Buttons"
        /// <summary>
        /// Sets IsPrinterChecked on every selected row that is unchecked and leaves checked rows
        /// alone.
        /// </summary>
        private void CheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrintersListView.SelectedItems.Count > 0)
            {
                // The selection is copied first, because removing and re-inserting rows changes
                // SelectedItems while it would still be enumerated.
                List<PrinterData> pdl = new List<PrinterData>();
                foreach (PrinterData pd in PrintersListView.SelectedItems)
                {
                    pdl.Add(pd);
                }
                foreach (PrinterData pd in pdl)
                {
                    int i = PrintersList.IndexOf(pd);
                    if (!PrintersList[i].IsPrinterChecked)
                    {
                        PrintersList[i].IsPrinterChecked = true;
                        PrinterData pr = PrintersList[i];
                        // Removing and re-inserting the same item at the same index makes the
                        // ObservableCollection raise change events, so the ListView rebuilds the
                        // row and shows the new flag.
                        PrintersList.RemoveAt(i);
                        PrintersList.Insert(i, pr);
                    }
                }
                // RemoveAt also drops the row from the selection, so the saved selection is
                // restored here.
                PrintersListView.SelectedItems.Clear();
                foreach (PrinterData pd in pdl)
                {
                    PrintersListView.SelectedItems.Add(pd);
                }
                    
                // Done after the selection is restored, because restoring it fires
                // SelectionChanged, which enables the buttons again.
                CheckAllButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirror of CheckAllButton_Click: clears IsPrinterChecked on selected rows that are
        /// checked, then restores the selection and disables this button.
        /// </summary>
        private void UncheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrintersListView.SelectedItems.Count > 0)
            {
                List<PrinterData> pdl = new List<PrinterData>();
                foreach (PrinterData pd in PrintersListView.SelectedItems)
                {
                    pdl.Add(pd);
                }
                foreach (PrinterData pd in pdl)
                {
                    int i = PrintersList.IndexOf(pd);
                    if (PrintersList[i].IsPrinterChecked)
                    {
                        PrintersList[i].IsPrinterChecked = false;
                        PrinterData pr = PrintersList[i];
                        PrintersList.RemoveAt(i);
                        PrintersList.Insert(i, pr);
                    }
                }
                PrintersListView.SelectedItems.Clear();
                foreach (PrinterData pd in pdl)
                {
                    PrintersListView.SelectedItems.Add(pd);
                }
                UncheckAllButton.IsEnabled = false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = WindowResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Moves each selected row up by one while keeping their relative order; a row never jumps
        /// over another selected row.
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrintersListView.SelectedItems.Count > 0)
            {
                List<PrinterData> pdl = new List<PrinterData>();
                foreach (PrinterData pd in PrintersListView.SelectedItems)
                {
                    pdl.Add(pd);
                }

                // Rows are handled from top to bottom so a row that has just moved up frees the
                // slot below it for the next selected row. Example: [A,B,C,D] with B and D
                // selected gives [B,A,C,D], then [B,A,D,C].
                pdl = pdl.OrderBy(p => PrintersList.IndexOf(p)).ToList();
                for (int j = 0; j < pdl.Count; j++)
                {
                    int i = PrintersList.IndexOf(pdl[j]);
                    // A row at index 0, or one whose upper neighbour is also selected, stays put,
                    // so a selected block at the top does not move.
                    if (i > 0 && !pdl.Contains(PrintersList[i - 1]))
                    {
                        PrintersList.RemoveAt(i);
                        PrintersList.Insert(i - 1, pdl[j]);
                    }
                }

                PrintersListView.SelectedItems.Clear();
                foreach (PrinterData pd in pdl)
                {
                    PrintersListView.SelectedItems.Add(pd);
                }
            }
        }

        /// <summary>
        /// Mirror of UpButton_Click: moves each selected row down by one, leaving rows at the
        /// bottom or under a selected neighbour in place.
        /// </summary>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrintersListView.SelectedItems.Count > 0)
            {
                List<PrinterData> pdl = new List<PrinterData>();
                foreach (PrinterData pd in PrintersListView.SelectedItems)
                {
                    pdl.Add(pd);
                }

                pdl = pdl.OrderBy(p => PrintersList.IndexOf(p)).ToList();
                // Rows are handled from bottom to top for the same reason UpButton goes top to
                // bottom.
                for (int j = pdl.Count - 1; j >= 0; j--)
                {
                    int i = PrintersList.IndexOf(pdl[j]);
                    if (i < PrintersList.Count - 1 && !pdl.Contains(PrintersList[i + 1]))
                    {
                        PrintersList.RemoveAt(i);
                        PrintersList.Insert(i + 1, pdl[j]);
                    }
                }
                PrintersListView.SelectedItems.Clear();
                foreach (PrinterData pd in pdl)
                {
                    PrintersListView.SelectedItems.Add(pd);
                }
            }
        }

        /// <summary>
        /// Sets IsVisible on selected rows that are hidden, using the same snapshot, remove and
        /// re-insert, and reselect steps as CheckAllButton_Click.
        /// </summary>
        private void MakeVisibleButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrintersListView.SelectedItems.Count > 0)
            {
                List<PrinterData> pdl = new List<PrinterData>();
                foreach (PrinterData pd in PrintersListView.SelectedItems)
                {
                    pdl.Add(pd);
                }
                foreach (PrinterData pd in pdl)
                {
                    int i = PrintersList.IndexOf(pd);
                    if (!PrintersList[i].IsVisible)
                    {
                        PrintersList[i].IsVisible = true;
                        PrinterData pr = PrintersList[i];
                        PrintersList.RemoveAt(i);
                        PrintersList.Insert(i, pr);
                    }
                }
                PrintersListView.SelectedItems.Clear();
                foreach (PrinterData pd in pdl)
                {
                    PrintersListView.SelectedItems.Add(pd);
                }
                MakeVisibleButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears IsVisible on selected rows that are visible, by the same steps as
        /// MakeVisibleButton_Click.
        /// </summary>
        private void MakeInvisibleButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrintersListView.SelectedItems.Count > 0)
            {
                List<PrinterData> pdl = new List<PrinterData>();
                foreach (PrinterData pd in PrintersListView.SelectedItems)
                {
                    pdl.Add(pd);
                }
                foreach (PrinterData pd in pdl)
                {
                    int i = PrintersList.IndexOf(pd);
                    if (PrintersList[i].IsVisible)
                    {
                        PrintersList[i].IsVisible = false;
                        PrinterData pr = PrintersList[i];
                        PrintersList.RemoveAt(i);
                        PrintersList.Insert(i, pr);
                    }
                }
                PrintersListView.SelectedItems.Clear();
                foreach (PrinterData pd in pdl)
                {
                    PrintersListView.SelectedItems.Add(pd);
                }
                MakeInvisibleButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Reloads the saved printer list for PrintersType, marks every printer checked and
        /// visible, and sorts the list.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrintersType == MonitorType.CaptureStation)
                UpdatePrintersList(App.UserPrefs.RealTimePrinters.Printers);
            else
                UpdatePrintersList(App.UserPrefs.HistoryPrinters.Printers);
            foreach (PrinterData pd in PrintersList)
            {
                if (!pd.IsPrinterChecked)
                {
                    pd.IsPrinterChecked = true;
                }
                if (!pd.IsVisible)
                {
                    pd.IsVisible = true;
                }
            }
                
            // Target order puts printers with IsDeleted false first, each group by Name.
            List<PrinterData> listSortedByStatus = PrintersList.OrderBy(p => p.IsDeleted).ThenBy(p => p.Name).ToList();
            int i = 0;
            // Each pass either moves the row at i to its index in the sorted list or, once it
            // matches, advances i. Example: [C,A,B] sorts to [A,B,C]; at i=0 C is moved to index
            // 2, giving [A,B,C], and i then steps through the three matches.
            while (i < listSortedByStatus.Count)
            {
                if (!PrintersList[i].Equals(listSortedByStatus[i]))
                {
                    PrinterData pr = PrintersList[i];
                    PrintersList.RemoveAt(i);
                    PrintersList.Insert(listSortedByStatus.IndexOf(pr), pr);
                }
                else
                    i++;
            }
            
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Result = WindowResult.Save;
            this.Close();
        }

        #endregion

        #region "General"

       

        /// <summary>
        /// All six buttons are enabled first; for a single selected row, the button of each pair
        /// that would change nothing is then disabled. With zero or several rows selected all stay
        /// enabled, and the handlers do nothing on an empty selection.
        /// </summary>
        private void PrintersListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetButtonsEnabling(true);
            if (PrintersListView.SelectedItems != null && PrintersListView.SelectedItems.Count == 1)
            {
                PrinterData pd = PrintersListView.SelectedItem as PrinterData;
                if (pd.IsPrinterChecked)
                    CheckAllButton.IsEnabled = false;
                else
                    UncheckAllButton.IsEnabled = false;
                if (pd.IsVisible)
                    MakeVisibleButton.IsEnabled = false;
                else
                    MakeInvisibleButton.IsEnabled = false;
                
            }
        }

        private void SetButtonsEnabling(bool enabled)
        {
            UpButton.IsEnabled = enabled;
            DownButton.IsEnabled = enabled;
            MakeVisibleButton.IsEnabled = enabled;
            MakeInvisibleButton.IsEnabled = enabled;
            CheckAllButton.IsEnabled = enabled;
            UncheckAllButton.IsEnabled = enabled;
        }

        /// <summary>
        /// Walks up from the column header gripper to the nearest Canvas ancestor and marks the
        /// drag handled when it would shrink that Canvas below its MinWidth, which blocks the
        /// resize.
        /// </summary>
        private void PART_HeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DependencyObject obj = sender as DependencyObject;
            // If no Canvas is found, GetParent finally returns null and obj.GetType() throws; the
            // empty catch swallows this and the drag goes on unchanged.
            try
            {

                do
                {
                    obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
                }
                while (obj.GetType() != typeof(Canvas));
                Canvas can = obj as Canvas;
                if (can.ActualWidth + e.HorizontalChange < can.MinWidth)
                    e.Handled = true;
            }
            catch
            {
            }
        }


        #endregion

        /// <summary>
        /// Finds the ListViewItem that holds the clicked CheckBox, selects that row, names the
        /// CheckBox after the row index and passes it with its new state, written as "true" or
        /// "false", to MainWindow.controlsManagement.
        /// </summary>
        private void IsVisibleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject obj = sender as DependencyObject;
            while (obj != null && !(obj is ListViewItem))
            {
                obj = VisualTreeHelper.GetParent(obj);
                // Stops at the enclosing ListView so the walk never climbs past it.
                if (obj is Selector) break;
            }
            var listview = ItemsControl.ItemsControlFromItemContainer(obj) as ListView;
            int itemIndex = listview.ItemContainerGenerator.IndexFromContainer(obj);
            string itemValue = (sender as CheckBox).IsChecked == true ? "true" : "false";

            PrintersListView.SelectedIndex = itemIndex;
            (sender as CheckBox).Name = "PrinterCheckBox" + itemIndex.ToString();
            MainWindow.controlsManagement.AddControlChange(sender as CheckBox, itemValue);
        }

        

    }
}
