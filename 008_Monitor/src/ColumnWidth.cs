using System.ComponentModel;

namespace Monitor
{
    /// <summary>
    /// Contains data about width of a column.
    /// </summary>
    public class ColumnWidth
    {
        #region variables
        /// <summary>
        /// Instances are read back by XmlSerializer as part of ColumnsInfo, which needs the public
        /// parameterless constructor and public read/write properties.
        /// </summary>
        private WidthType _widthType;
        /// <summary>
        /// Meaningful only when WidthType is Offset. It is kept, not cleared, while the type is
        /// Autosize, and the dialog compares it between columns only when both are Offset.
        /// </summary>
        private double _offsetValue;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the WidthType.
        /// </summary>
        public WidthType WidthType
        {
            get
            {
                return _widthType;
            }

            set
            {
                _widthType = value;
                OnPropertyChanged("WidthType");
            }
        }

        /// <summary>
        /// Gets or sets OffsetValue.
        /// </summary>
        public double OffsetValue
        {
            get
            {
                return _offsetValue;
            }

            set
            {
                _offsetValue = value;
                OnPropertyChanged("OffsetValue");
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Create an instance of the <see cref="ColumnWidth"/>.
        /// </summary>
        public ColumnWidth()
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="ColumnWidth"/> with the properties preset.
        /// </summary>
        /// <param name="width">WidthType.</param>
        /// <param name="offset">Offset value.</param>
        public ColumnWidth(WidthType width, double offset)
        {
            WidthType = width;
            OffsetValue = offset;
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
