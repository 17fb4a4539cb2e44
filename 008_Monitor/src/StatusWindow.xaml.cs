/*
 * Hosts a dialog where the user reorders a list of status entries and toggles each one's
 * visibility and checked flag, working on copies of the StatusType items it is given. The
 * constructor copies the input into States and binds the list view to it, and the button handlers
 * then edit that collection in place. Selection changes drive which buttons are enabled, and
 * several handlers reselect items, which re-runs that logic. Save or Cancel sets Result and
 * closes, so a caller reads Result and States after the window shuts. Reset swaps in a fresh list
 * parsed from the XML default of the RealTime or History status setting.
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
using System.IO;
using System.Windows.Documents;

namespace Monitor
{
    public partial class StatusWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list for the list view; SetStates replaces it with a new collection, so any
        /// handler that captured the old instance would stop seeing updates.
        /// </summary>
        private ObservableCollection<StatusType> _states;
        private List<MenuItem> _menuItems;

        /// <summary>
        /// Public field a caller reads after Close; it starts as Cancel so closing through the
        /// title bar also counts as Cancel.
        /// </summary>
        public WindowResult Result;
        /// <summary>
        /// Chooses which settings default ResetButton_Click parses: RealTimeStatus for RealTime,
        /// HistoryStatus otherwise.
        /// </summary>
        private MonitorType type;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by the States and MenuItems setters so bindings through DataContext pick up a
        /// replaced collection.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<StatusType> States
        {
            get { return _states; }
            set
            {
                _states = value;
                this.OnPropertyChanged("States");
            }
        }

        public List<MenuItem> MenuItems
        {
            get { return _menuItems; }
            set
            {
                _menuItems = value;
                this.OnPropertyChanged("MenuItems");
            }
        }

        /// <summary>
        /// Buttons start disabled because nothing is selected yet; StatusListView_SelectionChanged
        /// enables them later.
        /// </summary>
        public StatusWindow(ObservableCollection<StatusType> states, List<MenuItem> items, MonitorType type)
        {
            InitializeComponent();
            SetStates(states);
            MenuItems = items;

            // Set after States and MenuItems are assigned, so XAML bindings to this window resolve
            // against populated values.
            DataContext = this;

            Title = App._resources["StatusHeader"].ToString();

            Result = WindowResult.Cancel;

            this.type = type;

            SetButtonsEnabling(false);
        }

        /// <summary>
        /// Copies only Name, IsVisible and IsChecked into new items, so edits here never touch the
        /// caller's objects and any other StatusType members keep their defaults. Setting
        /// ItemsSource directly also clears the current selection.
        /// </summary>
        private void SetStates(ObservableCollection<StatusType> states)
        {
            States = new ObservableCollection<StatusType>();
            foreach (StatusType state in states)
                States.Add(new StatusType()
                {
                    Name = state.Name,
                    IsVisible = state.IsVisible,
                    IsChecked = state.IsChecked
                });

            StatusListView.ItemsSource = States;
        }

        /// <summary>
        /// Each selected item moves up one row unless the row above is itself selected, so a
        /// selected block stays intact. Example: [A,B,C,D] with B and C selected gives [B,A,C,D]
        /// after B moves, then [B,C,A,D] after C moves; with A and B selected, nothing moves
        /// because A is at index 0 and B's neighbor is selected.
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (StatusListView.SelectedItems.Count > 0)
            {
                List<StatusType> toBeSwapped = new List<StatusType>();
                foreach (StatusType obj in StatusListView.SelectedItems)
                    toBeSwapped.Add(obj);
                // Items must be handled top-down so an upper item moves before the one below it
                // checks its neighbor.
                toBeSwapped.Sort((a, b) => States.IndexOf(a).CompareTo(States.IndexOf(b)));
                for (int i = 0; i < toBeSwapped.Count; i++)
                {
                    int index = States.IndexOf(toBeSwapped[i]);
                    if (index > 0)
                        if (!toBeSwapped.Contains(States[index - 1]))
                        {
                            States.RemoveAt(index);
                            States.Insert(index - 1, toBeSwapped[i]);
                        }
                }
                // RemoveAt drops a moved item from the selection, so the whole original selection
                // is restored afterwards.
                StatusListView.SelectedItems.Clear();
                foreach (StatusType obj in toBeSwapped)
                    StatusListView.SelectedItems.Add(obj);
            }
        }

        /// <summary>
        /// Mirror of UpButton_Click: the loop runs from the bottom selected item upwards, so the
        /// lowest item makes room before the one above it moves.
        /// </summary>
        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (StatusListView.SelectedItems.Count > 0)
            {
                List<StatusType> toBeSwapped = new List<StatusType>();
                foreach (StatusType obj in StatusListView.SelectedItems)
                    toBeSwapped.Add(obj);
                toBeSwapped.Sort((a, b) => States.IndexOf(a).CompareTo(States.IndexOf(b)));
                for (int i = toBeSwapped.Count - 1; i >= 0; i--)
                {
                    int index = States.IndexOf(toBeSwapped[i]);
                    // The last row cannot move down, and a row whose lower neighbor is selected
                    // waits, which keeps a selected block together.
                    if (index < States.Count - 1)
                        if (!toBeSwapped.Contains(States[index + 1]))
                        {
                            States.RemoveAt(index);
                            States.Insert(index + 1, toBeSwapped[i]);
                        }
                }
                StatusListView.SelectedItems.Clear();
                foreach (StatusType obj in toBeSwapped)
                    StatusListView.SelectedItems.Add(obj);
            }
        }

        /// <summary>
        /// Sets IsVisible on every selected item that lacks it.
        /// </summary>
        private void MakeVisibleButton_Click(object sender, RoutedEventArgs e)
        {
            if (StatusListView.SelectedItems.Count > 0)
            {
                List<StatusType> toBeSwapped = new List<StatusType>();
                foreach (StatusType obj in StatusListView.SelectedItems)
                    toBeSwapped.Add(obj);
                foreach (StatusType state in toBeSwapped)
                {
                    int index = States.IndexOf(state);
                    if (!States[index].IsVisible)
                    {
                        States[index].IsVisible = true;
                        // Removing and reinserting at the same index raises collection
                        // notifications, so the list view rebuilds the row and shows the new flag.
                        StatusType temp = States[index];
                        States.RemoveAt(index);
                        States.Insert(index, temp);
                    }
                }
                StatusListView.SelectedItems.Clear();
                foreach (StatusType obj in toBeSwapped)
                    StatusListView.SelectedItems.Add(obj);

                // Disabled after the reselect loop, because reselecting fires SelectionChanged,
                // which would enable the button again.
                MakeVisibleButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same steps as MakeVisibleButton_Click with the flag cleared; the item is reinserted at
        /// its index to refresh its row.
        /// </summary>
        private void MakeInvisibleButton_Click(object sender, RoutedEventArgs e)
        {
            if (StatusListView.SelectedItems.Count > 0)
            {
                List<StatusType> toBeSwapped = new List<StatusType>();
                foreach (StatusType obj in StatusListView.SelectedItems)
                    toBeSwapped.Add(obj);
                foreach (StatusType state in toBeSwapped)
                {
                    int index = States.IndexOf(state);
                    if (States[index].IsVisible)
                    {
                        States[index].IsVisible = false;
                        StatusType temp = States[index];
                        States.RemoveAt(index);
                        States.Insert(index, temp);
                    }
                }
                StatusListView.SelectedItems.Clear();
                foreach (StatusType obj in toBeSwapped)
                    StatusListView.SelectedItems.Add(obj);

                MakeInvisibleButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// The default value of the chosen setting is an XML string deserialized into StatusInfo;
        /// SetStates then replaces the list with copies of its States, and the selection is
        /// cleared.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            string defaultString = type == MonitorType.RealTime ? Monitor.Properties.Settings.Default.Properties["RealTimeStatus"].DefaultValue as string : Monitor.Properties.Settings.Default.Properties["HistoryStatus"].DefaultValue as string;

            XmlSerializer deserializer = new XmlSerializer(typeof(StatusInfo));
            StatusInfo info = (StatusInfo)deserializer.Deserialize(new StringReader(defaultString));

            SetStates(info.States);
        }

        /// <summary>
        /// Sets IsChecked on each selected item, refreshes its row by reinsertion, then disables
        /// CheckButton after the reselect so SelectionChanged does not re-enable it.
        /// </summary>
        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            if (StatusListView.SelectedItems.Count > 0)
            {
                List<StatusType> toBeSwapped = new List<StatusType>();
                foreach (StatusType obj in StatusListView.SelectedItems)
                    toBeSwapped.Add(obj);
                foreach (StatusType state in toBeSwapped)
                {
                    int index = States.IndexOf(state);
                    if (!States[index].IsChecked)
                    {
                        States[index].IsChecked = true;
                        StatusType temp = States[index];
                        States.RemoveAt(index);
                        States.Insert(index, temp);
                    }
                }
                StatusListView.SelectedItems.Clear();
                foreach (StatusType obj in toBeSwapped)
                    StatusListView.SelectedItems.Add(obj);

                CheckButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears IsChecked on each selected item; the steps and order match CheckButton_Click.
        /// </summary>
        private void UncheckButton_Click(object sender, RoutedEventArgs e)
        {
            if (StatusListView.SelectedItems.Count > 0)
            {
                List<StatusType> toBeSwapped = new List<StatusType>();
                foreach (StatusType obj in StatusListView.SelectedItems)
                    toBeSwapped.Add(obj);
                foreach (StatusType state in toBeSwapped)
                {
                    int index = States.IndexOf(state);
                    if (States[index].IsChecked)
                    {
                        States[index].IsChecked = false;
                        StatusType temp = States[index];
                        States.RemoveAt(index);
                        States.Insert(index, temp);
                    }
                }
                StatusListView.SelectedItems.Clear();
                foreach (StatusType obj in toBeSwapped)
                    StatusListView.SelectedItems.Add(obj);

                UncheckButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Sets Result before closing so the caller sees Save once the window is gone.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = WindowResult.Save;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = WindowResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// All buttons are enabled first. With exactly one item selected, the button that would
        /// repeat its current state is disabled: a checked, visible item leaves Uncheck and
        /// MakeInvisible enabled. With several or no items selected every button stays enabled, and
        /// handlers do nothing on an empty selection.
        /// </summary>
        private void StatusListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetButtonsEnabling(true);
            if (this.StatusListView.SelectedItems != null && this.StatusListView.SelectedItems.Count == 1)
            {
                StatusType st = this.StatusListView.SelectedItem as StatusType;
                if (st.IsChecked)
                    this.CheckButton.IsEnabled = false;
                else
                    this.UncheckButton.IsEnabled = false;

                if (st.IsVisible)
                    this.MakeVisibleButton.IsEnabled = false;
                else this.MakeInvisibleButton.IsEnabled = false;
            }
        }

        private void SetButtonsEnabling(bool enable)
        {
            UpButton.IsEnabled = enable;
            DownButton.IsEnabled = enable;
            MakeVisibleButton.IsEnabled = enable;
            MakeInvisibleButton.IsEnabled = enable;
            CheckButton.IsEnabled = enable;
            UncheckButton.IsEnabled = enable;
        }

        /// <summary>
        /// Climbs the visual tree from the column gripper to the nearest Canvas and marks the drag
        /// handled if it would make that Canvas narrower than its MinWidth. If no Canvas ancestor
        /// exists, the walk reaches null and the exception is swallowed, so the drag proceeds
        /// unchecked.
        /// </summary>
        private void PART_HeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DependencyObject current = sender as DependencyObject;
            try
            {
                do
                {
                    current = VisualTreeHelper.GetParent(current);
                } while (current.GetType() != typeof(Canvas));
                Canvas rootViewControl = current as Canvas;


                if (rootViewControl.ActualWidth + e.HorizontalChange < rootViewControl.MinWidth)
                {
                    e.Handled = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Walks up from the clicked check box until it reaches a ListViewItem, a Selector or null,
        /// then uses that container's index to select the row.
        /// </summary>
        private void StatusCheckBox_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject parent = sender as DependencyObject;
            while (!(parent is System.Windows.Controls.ListViewItem) && parent != null)
            {
                if (parent is Selector)
                    break;
                parent = VisualTreeHelper.GetParent(parent);
            }
            int itemIndex = (ItemsControl.ItemsControlFromItemContainer(parent) as System.Windows.Controls.ListView).ItemContainerGenerator.IndexFromContainer(parent);
            // Reads the box's IsChecked at the moment Click runs and records it as the text "true"
            // or "false".
            string oldValue = ((CheckBox)sender).IsChecked == true ? "true" : "false";

            // The box is renamed with its row index, for example row 3 becomes StatusCheckBox3,
            // before it and the recorded value are handed to the shared controlsManagement change
            // list.
            StatusListView.SelectedIndex = itemIndex;
            ((CheckBox)sender).Name = "StatusCheckBox" + itemIndex.ToString();

            MainWindow.controlsManagement.AddControlChange((CheckBox)sender, oldValue);
        }
    }
}
