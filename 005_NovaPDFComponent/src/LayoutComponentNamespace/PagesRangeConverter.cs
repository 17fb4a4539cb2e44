/*
 * Converts a PagesType into a boxed bool that is true only for Range and false for any other value
 * or an unset binding value. ConvertBack returns UnsetValue, so nothing flows back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Converter used to set the visibility of the Pages ComboBox or Range TextBox
    /// </summary>
    public class PagesRangeConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                PagesType pagesType = (PagesType)value;

                if (pagesType == PagesType.Range
                    )

                    return true;
                    
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
