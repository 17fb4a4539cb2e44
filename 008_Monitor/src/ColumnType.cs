using System.ComponentModel;
using System.Configuration;

namespace Monitor
{
    /// <summary>
    /// Contains data about column.
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class ColumnType : INotifyPropertyChanged
    {
        #region variables
        /// <summary>
        /// Matched against MenuItem.Name to find the sort column, so it must equal the name of the
        /// corresponding menu item.
        /// </summary>
        private string _name;
        private bool _isChecked;
        /// <summary>
        /// Shown read-only in the dialog; only the Show and Hide buttons change it, while IsChecked
        /// can also be edited from the row checkbox.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// Starts null. The dialog reads WidthType and OffsetValue through it without a null check,
        /// so every instance it receives needs a ColumnWidth.
        /// </summary>
        private ColumnWidth _columnWidth;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the column's Name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets whether the column is checked.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Gets or sets whether the column is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Gets or sets the ColumnWidth of the column.
        /// </summary>
        public ColumnWidth ColumnWidth
        {
            get
            {
                return _columnWidth;
            }

            set
            {
                _columnWidth = value;
                OnPropertyChanged("ColumnWidth");
            }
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
