/*
 * Dialog presenting a collection of preset path strings. PresetPaths raises PropertyChanged on
 * each assignment so that bindings to it refresh. OK closes the dialog with DialogResult true, and
 * the Cancel handler does nothing itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for PrivatePresets.xaml
    /// </summary>
    public partial class PrivatePresets : Window, INotifyPropertyChanged
    {
		private ObservableCollection<string> _presetPaths;

        public PrivatePresets(ImageSource icon)
        {
            InitializeComponent();
			this.Title = App._resources["PresetsWindowTitle"].ToString();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Icon = icon;
        }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Subscribers are invoked only when the event is non-null, because raising an event with
		/// no handlers attached would throw.
		/// </summary>
		private void OnPropertyChanged(string property)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		public ObservableCollection<string> PresetPaths
		{
			get
			{
				return this._presetPaths;
			}
			set
			{
				// The notification fires on every assignment, including when the same collection
				// is assigned again.
				this._presetPaths = value;
				this.OnPropertyChanged("PresetPaths");
			}
		}

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
