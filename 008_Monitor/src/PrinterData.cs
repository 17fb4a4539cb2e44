/*
 * Bindable record for one printer: a name, an ID and four flags, with each setter storing the
 * value and then raising PropertyChanged with the property's name, even when the value is
 * unchanged.
 */
using System.ComponentModel;

namespace Monitor
{
    /// <summary>
    /// Lets instances be stored in application settings in XML form.
    /// </summary>
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    public class PrinterData : INotifyPropertyChanged
    {
        private string name;
        private string id;
        private bool isPrinterChecked;
        private bool isDeleted;
        private bool isDefault;
        private bool isVisible;

        /// <summary>
        /// Raised by every setter below; OnPropertyChanged does nothing when no handler is
        /// attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public string ID
        {
            get { return id; }
            set { id = value; OnPropertyChanged("ID"); }
        }

        public bool IsPrinterChecked
        {
            get { return isPrinterChecked; }
            set { isPrinterChecked = value; OnPropertyChanged("IsPrinterChecked"); }
        }

        public bool IsDeleted
        {
            get { return isDeleted; }
            set { isDeleted = value; OnPropertyChanged("IsDeleted"); }
        }

        public bool IsDefault
        {
            get { return isDefault; }
            set { isDefault = value; OnPropertyChanged("IsDefault"); }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; OnPropertyChanged("IsVisible"); }
        }

        /// <summary>
        /// XML serialization needs a public parameterless constructor; all fields start at null or
        /// false.
        /// </summary>
        public PrinterData()
        {            
        }
    }
}
