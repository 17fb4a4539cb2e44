using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;

namespace Monitor
{
    /// <summary>
    /// Contains Columns.
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class ColumnsInfo
    {
        #region variables
        private ObservableCollection<ColumnType> _columns;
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
                // Raised only when the whole collection is replaced; adding, removing or moving
                // items is reported by the ObservableCollection itself.
                OnPropertyChanged("Columns");
            }
        }

        /// <summary>
        ///  Create an instance of the <see cref="ColumnsInfo"/>.
        /// </summary>
        public ColumnsInfo()
        {
            // Starts empty so Columns is never null on a new instance; ResetButton_Click passes
            // the deserialized Columns straight to SetColumns, which iterates it.
            Columns = new ObservableCollection<ColumnType>();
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
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
