/*
 * A WPF dialog for editing a monitor's column setup: the order of the columns, whether each is
 * visible and checked, the width mode and offset, and which column orders the list and in which
 * direction. The constructor deep-copies the incoming columns, so every handler edits only these
 * copies until the caller reads Columns after Result becomes Save. Handlers that change columns
 * either remove and reinsert the affected rows or rebuild the whole collection through SetColumns,
 * and then restore the selection. ColumnsListView_SelectionChanged first enables every editing
 * control and then disables those that would change nothing for the current selection. The sort
 * choice is written straight into the headers of the caller's menu items as an " [ASC]" or "
 * [DESC]" suffix, so it is not undone when the window closes with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Serialization;
using MessageBox = System.Windows.MessageBox;

namespace Monitor
{
    /// <summary>
    /// Interaction logic for ColumnsWindow.xaml
    /// </summary>
    public partial class ColumnsWindow : Window, INotifyPropertyChanged
    {
        #region variables
        /// <summary>
        /// Working copy bound as the list view's ItemsSource; SetColumns replaces it with a new
        /// collection each time it runs.
        /// </summary>
        private ObservableCollection<ColumnType> _columns;
        /// <summary>
        /// The caller's own MenuItem objects, not copies; the sort buttons rewrite their Header
        /// text in place.
        /// </summary>
        private List<MenuItem> _menuItems;
        /// <summary>
        /// Matched against both ColumnType.Name and MenuItem.Name; it is null when no menu header
        /// carries a sort marker.
        /// </summary>
        private string _orderByPropertyName;
        private ListSortDirection _orderDirection;
        /// <summary>
        /// Chooses which settings default ResetButton_Click deserializes: RealTimeColumns for
        /// RealTime, and HistoryColumns for every other type.
        /// </summary>
        private MonitorType type;
        /// <summary>
        /// True only while the selection handler writes the placeholder 100.0 into the spin for a
        /// mixed selection, so that NumericSpin_ValueChangedEvent does not copy that value onto
        /// every selected column.
        /// </summary>
        private bool _showingMixedWidth;
        /// <summary>
        /// Read by the caller after the window closes. It starts as Cancel and only the Save button
        /// sets Save, so closing the window any other way reports Cancel.
        /// </summary>
        public WindowResult Result;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets Columns.
        /// </summary>
        public ObservableCollection<ColumnType> Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                // Raising the change lets XAML bindings to Columns, resolved through DataContext =
                // this, pick up the new collection.
                OnPropertyChanged("Columns");
            }
        }

        /// <summary>
        /// Gets or sets MenuItems.
        /// </summary>
        public List<MenuItem> MenuItems
        {
            get { return _menuItems; }
            set
            {
                _menuItems = value;
                OnPropertyChanged("MenuItems");
            }
        }

        /// <summary>
        ///  Gets or sets OrderByPropertyName.
        /// </summary>
        public string OrderByPropertyName
        {
            get { return _orderByPropertyName; }
            set
            {
                _orderByPropertyName = value;
                OnPropertyChanged("OrderByPropertyName");
            }
        }

        /// <summary>
        ///  Gets or sets OrderDirection.
        /// </summary>
        public ListSortDirection OrderDirection
        {
            get { return _orderDirection; }
            set
            {
                _orderDirection = value;
                OnPropertyChanged("OrderDirection");
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnsWindow"/> class.
        /// </summary>
        /// <param name="columns">List of columns.</param>
        /// <param name="items">List of columns menu items.</param>
        /// <param name="type">Type of monitor.</param>
        /// <param name="orderDirection">Direction of order.</param>
        public ColumnsWindow(ObservableCollection<ColumnType> columns, List<MenuItem> items, MonitorType type, ListSortDirection orderDirection)
        {
            // Must run first, because SetColumns and SetButtonsEnabling use named controls that
            // InitializeComponent creates.
            InitializeComponent();
            // Copies the columns so that no edit reaches the caller's objects unless the caller
            // takes Columns back after Save.
            SetColumns(columns);
            MenuItems = items;
            // XAML bindings resolve against this window's own properties, such as MenuItems and
            // OrderDirection.
            DataContext = this;
            Title = App._resources["RealTimeColumnsButton"].ToString();
            Result = WindowResult.Cancel;
            this.type = type;
            // Nothing is selected yet, so every editing control starts disabled until the
            // selection handler enables them.
            SetButtonsEnabling(false);
            // Default width mode shown in the controls. The width handlers in this class do
            // nothing while the selection is empty, so no column is changed here.
            OffsetRadioButton.IsChecked = true;
            OffsetNumericSpin.CurrentValue = 100.0;

            // The sort column is read from the menu headers rather than passed in, while the
            // direction comes from the parameter.
            OrderByPropertyName = SetOrderingHeader(items);
            OrderDirection = orderDirection;
        }
        #endregion

        #region methods
        /// <summary>
        /// Method that sets markedup (ASC or DESC) column of list view.
        /// </summary>
        /// <param name="items">Column menu items.</param>
        /// <returns>Column name.</returns>
        private string SetOrderingHeader(List<MenuItem> items)
        {
            // Returns the Name of the first item whose header contains either marker. For example,
            // with headers "Name" and "Size [DESC]" it returns the second item's Name; with no
            // marker anywhere it returns null.
            foreach (MenuItem item in items)
            {
                if (item.Header.ToString().Contains("[ASC]") || item.Header.ToString().Contains("[DESC]")) return item.Name;
            }

            return null;
        }

        /// <summary>
        /// Setter method for columns.
        /// </summary>
        /// <param name="columns">New columns.</param>
        private void SetColumns(ObservableCollection<ColumnType> columns)
        {
            // Builds fresh ColumnType and ColumnWidth objects for each entry. Passing Columns
            // itself works because the parameter keeps the old collection while the property
            // receives the new one, so the loop reads the old and fills the new. Each source
            // column needs a non-null ColumnWidth.
            Columns = new ObservableCollection<ColumnType>();
            foreach (ColumnType colType in columns)
            {
                Columns.Add(new ColumnType()
                {
                    Name = colType.Name,
                    IsVisible = colType.IsVisible,
                    IsChecked = colType.IsChecked,
                    ColumnWidth = new ColumnWidth() { WidthType = colType.ColumnWidth.WidthType, OffsetValue = colType.ColumnWidth.OffsetValue }
                });
            }
            // A new ItemsSource makes the list view rebuild every row and drop the selection, so
            // callers that rebuild restore the selection afterwards.
            ColumnsListView.ItemsSource = Columns;
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (ColumnsListView.SelectedItems.Count > 0)
            {
                // The selection is copied first because removing an item from the source also
                // removes it from SelectedItems while the moves are in progress.
                List<ColumnType> _selectedColumns = new List<ColumnType>();
                foreach (var column in ColumnsListView.SelectedItems)
                {
                    _selectedColumns.Add(column as ColumnType);
                }

                // Sorting by current position lets the topmost selected column move first, which
                // the neighbour check below relies on.
                _selectedColumns.Sort((a, b) => Columns.IndexOf(a).CompareTo(Columns.IndexOf(b)));
                for (int i = 0; i < _selectedColumns.Count; i++)
                {
                    int colIndex = Columns.IndexOf(_selectedColumns[i]);

                    // A column moves up only if it is not first and the row above is not also
                    // selected. Example: with rows 2 and 3 selected, row 2 moves to 1, then row 3
                    // finds the unselected row now at 2 and moves there, so the block shifts up by
                    // one and keeps its order. A block that starts at row 0 stays put.
                    if (colIndex > 0 && !_selectedColumns.Contains(Columns[colIndex - 1]))
                    {
                        Columns.RemoveAt(colIndex);
                        Columns.Insert(colIndex - 1, _selectedColumns[i]);
                    }
                }

                // Reselects the moved objects, which the remove and insert calls had dropped from
                // the selection.
                ColumnsListView.SelectedItems.Clear();
                foreach (var column in _selectedColumns)
                {
                    ColumnsListView.SelectedItems.Add(column);
                }
            }
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (ColumnsListView.SelectedItems.Count > 0)
            {
                List<ColumnType> _selectedColumns = new List<ColumnType>();
                foreach (var column in ColumnsListView.SelectedItems)
                {
                    _selectedColumns.Add(column as ColumnType);
                }

                _selectedColumns.Sort((a, b) => Columns.IndexOf(a).CompareTo(Columns.IndexOf(b)));
                // Walks from the bottom so the lowest selected column moves first. This mirrors
                // the upward case: a selected block already touching the last row does not move.
                for (int i = _selectedColumns.Count - 1; i >= 0; i--)
                {
                    int colIndex = Columns.IndexOf(_selectedColumns[i]);

                    if (colIndex < Columns.Count - 1 && !_selectedColumns.Contains(Columns[colIndex + 1]))
                    {
                        Columns.RemoveAt(colIndex);
                        Columns.Insert(colIndex + 1, _selectedColumns[i]);
                    }
                }

                ColumnsListView.SelectedItems.Clear();
                foreach (var column in _selectedColumns)
                {
                    ColumnsListView.SelectedItems.Add(column);
                }
            }
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void MakeVisibleButton_Click(object sender, RoutedEventArgs e)
        {
            if (ColumnsListView.SelectedItems.Count > 0)
            {
                List<ColumnType> _selectedColumns = new List<ColumnType>();
                foreach (var column in ColumnsListView.SelectedItems)
                {
                    _selectedColumns.Add(column as ColumnType);
                }

                foreach (var column in _selectedColumns)
                {
                    // IndexOf finds the same object reference in the current collection, because
                    // the selection holds items of Columns itself.
                    int colIndex = Columns.IndexOf(column);

                    // Only columns that are not yet visible are changed and redrawn; the others
                    // are left alone.
                    if (!Columns[colIndex].IsVisible)
                    {
                        Columns[colIndex].IsVisible = true;

                        // The row is removed and reinserted at the same index to redraw it.
                        ColumnType temp = Columns[colIndex];
                        Columns.RemoveAt(colIndex);
                        Columns.Insert(colIndex, temp);
                    }
                }

                // Restoring the selection runs ColumnsListView_SelectionChanged, which enables all
                // buttons again.
                ColumnsListView.SelectedItems.Clear();
                foreach (var column in _selectedColumns)
                {
                    ColumnsListView.SelectedItems.Add(column);
                }

                // Must come after the selection is restored, otherwise the selection handler would
                // enable the button again. After this action every selected column is visible, so
                // the button has nothing left to do.
                MakeVisibleButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void MakeInvisibleButton_Click(object sender, RoutedEventArgs e)
        {
            if (ColumnsListView.SelectedItems.Count > 0)
            {
                List<ColumnType> _selectedColumns = new List<ColumnType>();
                foreach (var column in ColumnsListView.SelectedItems)
                {
                    _selectedColumns.Add(column as ColumnType);
                }

                foreach (var column in _selectedColumns)
                {
                    int colIndex = Columns.IndexOf(column);

                    // The mirror of MakeVisibleButton_Click: only visible columns are hidden, and
                    // each changed row is removed and reinserted at the same index.
                    if (Columns[colIndex].IsVisible)
                    {
                        Columns[colIndex].IsVisible = false;

                        ColumnType temp = Columns[colIndex];
                        Columns.RemoveAt(colIndex);
                        Columns.Insert(colIndex, temp);
                    }
                }

                ColumnsListView.SelectedItems.Clear();
                foreach (var column in _selectedColumns)
                {
                    ColumnsListView.SelectedItems.Add(column);
                }

                // Disabled after the reselection for the same reason as in
                // MakeVisibleButton_Click.
                MakeInvisibleButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset rebuilds the columns from the default value declared for the settings
            // property, not from the currently saved value.
            string defaultColumns;
            if (type == MonitorType.RealTime)
            {
                defaultColumns = Properties.Settings.Default.Properties["RealTimeColumns"].DefaultValue as string;
            }
            else
            {
                defaultColumns = Properties.Settings.Default.Properties["HistoryColumns"].DefaultValue as string;
            }

            // The default is XML for a ColumnsInfo, and its Columns collection becomes the new
            // working copy.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ColumnsInfo));
            ColumnsInfo defaultSettings = (ColumnsInfo)xmlSerializer.Deserialize(new System.IO.StringReader(defaultColumns));

            // Only the columns are reset; OrderByPropertyName, OrderDirection and the menu headers
            // stay as they are. The selection is cleared by the rebuild.
            SetColumns(defaultSettings.Columns);
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            if (ColumnsListView.SelectedItems.Count > 0)
            {
                List<ColumnType> _selectedColumns = new List<ColumnType>();
                foreach (var column in ColumnsListView.SelectedItems)
                {
                    _selectedColumns.Add(column as ColumnType);
                }

                foreach (var column in _selectedColumns)
                {
                    int colIndex = Columns.IndexOf(column);

                    // Only unchecked columns are changed and redrawn by a remove and reinsert at
                    // the same index.
                    if (!Columns[colIndex].IsChecked)
                    {
                        Columns[colIndex].IsChecked = true;

                        ColumnType temp = Columns[colIndex];
                        Columns.RemoveAt(colIndex);
                        Columns.Insert(colIndex, temp);
                    }
                }

                ColumnsListView.SelectedItems.Clear();
                foreach (var column in _selectedColumns)
                {
                    ColumnsListView.SelectedItems.Add(column);
                }

                // Comes after the reselection, which would otherwise enable the button again
                // through the selection handler.
                CheckButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void UncheckButton_Click(object sender, RoutedEventArgs e)
        {
            if (ColumnsListView.SelectedItems.Count > 0)
            {
                List<ColumnType> _selectedColumns = new List<ColumnType>();
                foreach (var column in ColumnsListView.SelectedItems)
                {
                    _selectedColumns.Add(column as ColumnType);
                }

                foreach (var column in _selectedColumns)
                {
                    int colIndex = Columns.IndexOf(column);

                    // The mirror of CheckButton_Click: only checked columns are unchecked and
                    // redrawn.
                    if (Columns[colIndex].IsChecked)
                    {
                        Columns[colIndex].IsChecked = false;

                        ColumnType temp = Columns[colIndex];
                        Columns.RemoveAt(colIndex);
                        Columns.Insert(colIndex, temp);
                    }
                }

                ColumnsListView.SelectedItems.Clear();
                foreach (var column in _selectedColumns)
                {
                    ColumnsListView.SelectedItems.Add(column);
                }

                // Placed after the reselection for the same reason as in CheckButton_Click.
                UncheckButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The caller is expected to read Result, and after Save the edited Columns, once the
            // window has closed.
            Result = WindowResult.Save;
            Close();
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = WindowResult.Cancel;
            Close();
        }

        /// <summary>
        /// List selection changed event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void ColumnsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every control is enabled first, and the branches below disable only what makes no
            // sense for the current selection.
            SetButtonsEnabling(true);
            if (ColumnsListView.SelectedItems != null && ColumnsListView.SelectedItems.Count == 1)
            {
                ColumnType column = ColumnsListView.SelectedItem as ColumnType;

                // For a single column, the button matching its current state is disabled. For
                // example, an already checked column leaves only Uncheck enabled.
                if (column.IsChecked)
                    CheckButton.IsEnabled = false;
                else
                    UncheckButton.IsEnabled = false;

                if (column.IsVisible)
                    MakeVisibleButton.IsEnabled = false;
                else
                    MakeInvisibleButton.IsEnabled = false;

                // The width controls mirror the selected column's own setting.
                if (column.ColumnWidth.WidthType == WidthType.Autosize)
                    AutosizeRadioButton.IsChecked = true;
                else
                    OffsetRadioButton.IsChecked = true;

                OffsetNumericSpin.CurrentValue = column.ColumnWidth.OffsetValue;

                // The sort radio buttons show a direction only when this column is the sort
                // column; for any other column both are cleared.
                if (OrderByPropertyName == column.Name && OrderDirection == ListSortDirection.Ascending)
                {
                    AscendingRadioButton.IsChecked = true;
                }
                else if (OrderByPropertyName == column.Name && OrderDirection == ListSortDirection.Descending)
                {
                    DescendingRadioButton.IsChecked = true;
                }
                else
                {
                    AscendingRadioButton.IsChecked = false;
                    DescendingRadioButton.IsChecked = false;
                }
            }
            else if (ColumnsListView.SelectedItems != null && ColumnsListView.SelectedItems.Count > 1)
            {
                // All selected columns are compared with the first one. They count as different if
                // their width types differ, or if both are Offset with different offsets. Example:
                // Offset 120 against Offset 80 is different, but Autosize 0 against Autosize 50 is
                // not, because offsets are ignored for Autosize.
                ColumnWidth width = (ColumnsListView.SelectedItems[0] as ColumnType).ColumnWidth;

                bool different = false;
                for (int i = 0; i < ColumnsListView.SelectedItems.Count; i++)
                {
                    if ((ColumnsListView.SelectedItems[i] as ColumnType).ColumnWidth.WidthType != width.WidthType ||
                        ((width.WidthType == WidthType.Offset && (ColumnsListView.SelectedItems[i] as ColumnType).ColumnWidth.WidthType == WidthType.Offset) && width.OffsetValue != (ColumnsListView.SelectedItems[i] as ColumnType).ColumnWidth.OffsetValue))
                    {
                        different = true;
                        break;
                    }
                }

                // A mixed selection shows Offset with a neutral 100.0. The guard flag stops this
                // display value from being written into the columns.
                if (different)
                {
                    OffsetRadioButton.IsChecked = true;
                    _showingMixedWidth = true;
                    OffsetNumericSpin.CurrentValue = 100.0;
                    _showingMixedWidth = false;
                }
                else
                {
                    if (width.WidthType == WidthType.Autosize)
                        AutosizeRadioButton.IsChecked = true;
                    else
                        OffsetRadioButton.IsChecked = true;

                    OffsetNumericSpin.CurrentValue = width.OffsetValue;
                }

                // Sorting needs a single column, so the direction buttons stay disabled when
                // several rows are selected.
                AscendingRadioButton.IsEnabled = false;
                DescendingRadioButton.IsEnabled = false;
            }
            else
            {
                // An empty selection, for example right after SetColumns rebuilds the rows,
                // disables only the sort buttons. The other buttons remain enabled from the first
                // call, but their handlers check for a selection before doing anything.
                AscendingRadioButton.IsEnabled = false;
                DescendingRadioButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Sets the enabling of forwad, backward and check/uncheck buttons.
        /// </summary>
        /// <param name="enabled">True or false.</param>
        private void SetButtonsEnabling(bool enabled)
        {
            UpButton.IsEnabled = enabled;
            DownButton.IsEnabled = enabled;
            MakeVisibleButton.IsEnabled = enabled;
            MakeInvisibleButton.IsEnabled = enabled;
            CheckButton.IsEnabled = enabled;
            UncheckButton.IsEnabled = enabled;
            // WidthControls is a container, and disabling it also disables the width controls
            // inside it.
            WidthControls.IsEnabled = enabled;
            AscendingRadioButton.IsEnabled = enabled;
            DescendingRadioButton.IsEnabled = enabled;
        }

        /// <summary>
        /// Prevents a column header from being resized below its minimum width.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void PART_HeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Walks up the visual tree from the dragged gripper to the first Canvas ancestor,
            // whose width and MinWidth describe the header being resized.
            DependencyObject parent = sender as DependencyObject;
            try
            {
                do
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }
                while (parent.GetType() != typeof(Canvas));

                Canvas grid = parent as Canvas;

                // The drag is cancelled when it would push the width below MinWidth. Example: with
                // ActualWidth 60, MinWidth 50 and a change of -15, the result is 45, which is less
                // than 50, so the event is handled.
                if (grid.ActualWidth + e.HorizontalChange < grid.MinWidth)
                    e.Handled = true;
            }
            catch
            {
                // If no Canvas is found, GetParent ends at null and GetType throws; the exception
                // is caught here and the drag continues unchecked.
                return;
            }
        }

        /// <summary>
        /// Button event handler, that sets width of columns.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void SetWidth(object sender, RoutedEventArgs e)
        {
            if (ColumnsListView.SelectedItems != null && ColumnsListView.SelectedItems.Count > 0)
            {
                List<int> indexes = new List<int>();
                // The sender's name decides the mode: the Autosize radio button sets Autosize, and
                // any other sender sets Offset.
                if ((sender as RadioButton).Name == "AutosizeRadioButton")
                {
                    foreach (ColumnType column in ColumnsListView.SelectedItems)
                    {
                        if (column.ColumnWidth.WidthType != WidthType.Autosize)
                        {
                            // Switching to Autosize changes only the type and keeps the stored
                            // offset, so switching back to Offset would show that offset again.
                            column.ColumnWidth.WidthType = WidthType.Autosize;
                        }
                        // Row indexes are recorded before the rebuild, because SetColumns replaces
                        // the objects and the selection can only be restored by position.
                        indexes.Add(ColumnsListView.Items.IndexOf(column));
                    }
                }
                else
                {
                    foreach (ColumnType column in ColumnsListView.SelectedItems)
                    {
                        if (column.ColumnWidth.WidthType != WidthType.Offset)
                        {
                            column.ColumnWidth.WidthType = WidthType.Offset;
                            // A column that was not already Offset takes the spin's current value;
                            // columns that were already Offset keep their own offset.
                            column.ColumnWidth.OffsetValue = OffsetNumericSpin.CurrentValue;
                        }
                        indexes.Add(ColumnsListView.Items.IndexOf(column));
                    }
                }

                // The rebuild redraws every row with the new width data, and the loop then
                // reselects the same positions in the new collection.
                SetColumns(Columns);
                foreach (int index in indexes)
                {
                    ColumnsListView.SelectedItems.Add(ColumnsListView.Items[index]);
                }
            }
        }

        /// <summary>
        /// Adds changed control to changes list.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void AddClickChange(object sender, RoutedEventArgs e)
        {
            // Climbs from the clicked control to its ListViewItem row container, stopping early if
            // it reaches the Selector itself.
            DependencyObject parent = sender as DependencyObject;

            while (parent != null && !(parent is ListViewItem))
            {
                if (parent is Selector)
                    break;

                parent = VisualTreeHelper.GetParent(parent);
            }

            // The container's position in its owning ListView gives the row index that the clicked
            // control belongs to.
            int index = (ItemsControl.ItemsControlFromItemContainer(parent) as ListView).ItemContainerGenerator.IndexFromContainer(parent);

            string value = String.Empty;
            if (sender is CheckBox)
            {
                // The checkbox gets a name that includes its row index, so each row's checkbox has
                // its own name when it is passed to MainWindow.controlsManagement along with its
                // state as "true" or "false".
                value = (sender as CheckBox).IsChecked == true ? "true" : "false";
                (sender as CheckBox).Name = "ColumnCheckBox" + index.ToString();

                MainWindow.controlsManagement.AddControlChange(sender as CheckBox, value);
            }

            // Selects the clicked row, which runs the selection handler and updates the buttons
            // for that row.
            ColumnsListView.SelectedIndex = index;
        }

        /// <summary>
        /// Method that changes properties of columns, on which event occurs.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void NumericSpin_ValueChangedEvent(object sender, EventArgs e)
        {
            // Changes are ignored while the shared MainWindow.isAppLoading flag is set, which
            // ColumnsSettingsWindow_Loaded clears, and while the mixed-width placeholder is being
            // shown.
            if (!MainWindow.isAppLoading && !_showingMixedWidth && ColumnsListView.SelectedItems != null && ColumnsListView.SelectedItems.Count > 0)
            {
                List<int> indexes = new List<int>();
                foreach (ColumnType column in ColumnsListView.SelectedItems)
                {
                    // Every selected column gets the spin's value as its offset, whatever its
                    // width type.
                    column.ColumnWidth.OffsetValue = OffsetNumericSpin.CurrentValue;
                    indexes.Add(ColumnsListView.Items.IndexOf(column));
                }

                // Rebuilds the rows and then reselects them by their earlier positions, as
                // SetWidth does.
                SetColumns(Columns);
                foreach (int index in indexes)
                {
                    ColumnsListView.SelectedItems.Add(ColumnsListView.Items[index]);
                }
            }
        }

        /// <summary>
        /// Window loaded event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void ColumnsSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the shared flag once the window has loaded, so spin changes made from then on
            // are applied to the columns.
            MainWindow.isAppLoading = false;
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void AscendingButton_Click(object sender, RoutedEventArgs e)
        {
            // The index is saved because SetColumns drops the selection. This button is enabled
            // only when exactly one row is selected, so SelectedItem is set here.
            int index = ColumnsListView.SelectedIndex;
            OrderByPropertyName = (ColumnsListView.SelectedItem as ColumnType).Name;
            OrderDirection = ListSortDirection.Ascending;

            foreach (MenuItem item in MenuItems)
            {
                if (item.Name == OrderByPropertyName)
                {
                    // Every marker is stripped from all headers, and " [ASC]" is appended only to
                    // the item whose Name equals the new sort column. For example, a plain header
                    // "Size" becomes "Size [ASC]", and the previous sort item loses its marker.
                    item.Header = item.Header.ToString().Replace("[ASC]", "").Replace("[DESC]", "") + " [ASC]";
                }
                else
                {
                    item.Header = item.Header.ToString().Replace("[ASC]", "").Replace("[DESC]", "");
                }
            }

            // Rebuilds the rows and reselects the same position, which also runs the selection
            // handler so the radio buttons show the new direction.
            SetColumns(Columns);
            ColumnsListView.SelectedIndex = index;
        }

        /// <summary>
        /// Button click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event data.</param>
        private void DescendingButton_Click(object sender, RoutedEventArgs e)
        {
            int index = ColumnsListView.SelectedIndex;
            OrderByPropertyName = (ColumnsListView.SelectedItem as ColumnType).Name;
            OrderDirection = ListSortDirection.Descending;

            foreach (MenuItem item in MenuItems)
            {
                if (item.Name == OrderByPropertyName)
                {
                    // Same rewriting as in AscendingButton_Click, but with the " [DESC]" suffix.
                    item.Header = item.Header.ToString().Replace("[ASC]", "").Replace("[DESC]", "") + " [DESC]";
                }
                else
                {
                    item.Header = item.Header.ToString().Replace("[ASC]", "").Replace("[DESC]", "");
                }
            }

            SetColumns(Columns);
            // Restores the selection by position after the rebuild, as in AscendingButton_Click.
            ColumnsListView.SelectedIndex = index;
        }
        #endregion

        #region INotifyPropertyChanged members
        /// <summary>
        /// Occurs when the value of a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The event is raised only when at least one handler is attached, such as a XAML
            // binding through DataContext.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
