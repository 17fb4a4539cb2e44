/*
 * Wraps a list of PrinterData for storage in settings as XML. The constructor starts it with an
 * empty ObservableCollection. Replacing the whole collection raises PropertyChanged, while
 * additions and removals are reported by the collection itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Monitor
{
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    public class PrintersInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private ObservableCollection<PrinterData> _printers;
        public ObservableCollection<PrinterData> Printers
        {
            get { return _printers; }
            set { _printers = value; OnPropertyChanged("Printers"); }
        }

        public PrintersInfo()
        {
            Printers = new ObservableCollection<PrinterData>();
        }
    }
}
