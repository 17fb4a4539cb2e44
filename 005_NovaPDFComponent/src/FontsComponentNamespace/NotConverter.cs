/*
 * Inverts a bool in both directions, so a two-way binding stays consistent; a null or non-bool
 * value throws when unboxed.
 */
using System;
using System.Windows.Data;

namespace NovaPDFComponent.FontsComponentNamespace
{
    public class NotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }

    
}
