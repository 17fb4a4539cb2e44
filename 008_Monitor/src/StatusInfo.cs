/*
 * Holds a list of StatusType entries, each with a name and checked and visible flags, for storing
 * in application settings. The attribute asks the settings system to store StatusInfo as XML.
 * Every property setter raises PropertyChanged with the property's name.
 */
using System.Configuration;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Monitor
{
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class StatusInfo
    {

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        ObservableCollection<StatusType> _states;
        public ObservableCollection<StatusType> States
        {
            get { return _states; }
            set { _states = value; OnPropertyChanged("States"); }
        }

        /// <summary>
        /// States starts as an empty collection so callers can add to it without a null check.
        /// </summary>
        public StatusInfo()
        {
            States = new ObservableCollection<StatusType>();
        }

    }

    /// <summary>
    /// One status entry; each setter stores the value and raises PropertyChanged even when the
    /// value is unchanged.
    /// </summary>
    public class StatusType
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; OnPropertyChanged("IsChecked"); }
        }

        bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; OnPropertyChanged("IsVisible"); }
        }

       
    }
}
