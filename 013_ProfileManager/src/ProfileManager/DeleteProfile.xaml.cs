/*
 * Dialog window that exposes a bindable list of presets and a selected preset, and closes with a
 * true result when its button is clicked.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for DeleteBox.xaml
    /// </summary>
    public partial class DeleteBox : Window, INotifyPropertyChanged
    {
        #region members

        /// <summary>
        /// defineste colectia de profile
        /// </summary>
        private ObservableCollection<Preset> _presetList;

        #endregion

        #region constructor

        public DeleteBox(ImageSource icon)
        {
            InitializeComponent();
            // Assigning through the property raises PropertyChanged, and bindings see an empty
            // collection rather than null.
            PresetList = new ObservableCollection<Preset>();
            Title = App._resources["DeleteBoxTitle"].ToString();
            Icon = icon;
        }

        #endregion

        #region properties

        /// <summary>
        /// defineste colectia de profile
        /// </summary>
        public ObservableCollection<Preset> PresetList
        {
            get => _presetList;
            set
            {
                _presetList = value;
                NotifyPropertyChanged("PresetList");
            }
        }

        /// <summary>
        /// defineste proprietatea preset selectat
        /// </summary>
        public Preset SelectedPreset
        {
            // Plain auto-property: assigning it raises no PropertyChanged, so bindings are not
            // told when code changes it.
            get;
            set;
        }

        #endregion

        #region events



        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // For a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }
        #endregion
    }
}
