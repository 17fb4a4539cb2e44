/*
 * Merges several bound values into one boolean for a WPF multi-binding: the result is true only
 * when every value is true. Converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    public class AndConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == System.Windows.DependencyProperty.UnsetValue ||
                 values[1] == System.Windows.DependencyProperty.UnsetValue)
                return System.Windows.DependencyProperty.UnsetValue;
            bool ret = true;
            // Each entry is cast to bool, so every value must be a boolean. For example {true,
            // false, true} gives false.
            foreach (bool value in values)
            {
                ret = ret && value;
            }
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
