/*
 * WPF value converters for bindings: they turn sets of flags into visibility or a license-type
 * text, choose between two version values, and add an opening bracket. Their ConvertBack methods
 * return empty arrays or a plain object, so every binding that uses them works in one direction
 * only.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Ops
{
    #region Converters

    /// <summary>
    /// Needs at least five bound boolean values, and a parameter of "Edition" or "NotEdition".
    /// </summary>
    public class Bool5ToVisibleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If any of the five values is still unset, the result is Collapsed.
            if (values != null && values[0] != DependencyProperty.UnsetValue &&
                    values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue &&
                    values[3] != DependencyProperty.UnsetValue
                    && values[4] != DependencyProperty.UnsetValue)
            {
                bool boolValue1 = (bool)values[0];
                bool boolValue2 = (bool)values[1];
                bool boolValue3 = (bool)values[2];
                bool boolValue4 = (bool)values[3];
                bool boolValue5 = (bool)values[4];

                // "Edition" is visible only when the third and fourth values are false, the first
                // or second is true, and the fifth is true. Example: (true, false, false, false,
                // true) gives Visible; changing the fifth value to false gives Collapsed.
                if (parameter.ToString() == "Edition")
                {
                    if ((!boolValue3 && !boolValue4 && (boolValue1 || boolValue2)) && boolValue5)
                    {
                        return Visibility.Visible;
                    }
                }
                else
                {
                    // "NotEdition" is visible only when the first four values are all false; the
                    // fifth value is ignored.
                    if (parameter.ToString() == "NotEdition" && !boolValue3 && !boolValue1 && !boolValue2 && !boolValue4)
                    {
                        return Visibility.Visible;

                    }
                }
            }
            // Any other parameter, or a failed check, gives Collapsed.
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return new object[5];
        }
    }

    public class NotBoolToVisibleConverter : IValueConverter
    {
        /// <summary>
        /// Inverts a boolean into visibility: true gives Collapsed and false gives Visible. A null
        /// value returns UnsetValue, so the binding uses its fallback.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if ((bool)value)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    public class VersionConverter : IMultiValueConverter
    {
        /// <summary>
        /// Picks the first value unless it is null or only whitespace, then falls back to the
        /// second, and pads the result with one space on each side. Example: ("", "2.1") gives "
        /// 2.1 ".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values[0] != DependencyProperty.UnsetValue &&
                    values[1] != DependencyProperty.UnsetValue)
            {
                if (values[0] != null && values[0].ToString().Trim() != String.Empty)
                {
                    return " " + values[0].ToString() + " ";
                }
                else
                {
                    return " " + values[1].ToString() + " ";
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return new object[2];
        }
    }

    public class Bool3ToStringConverter : IMultiValueConverter
    {
        /// <summary>
        /// Text is produced only when the first or second flag is true; the third flag then picks
        /// LicenceType1 (true) or LicenceType2 (false). In every other case the result is
        /// UnsetValue. The resource dictionary is loaded again on each call.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values[0] != DependencyProperty.UnsetValue &&
                    values[1] != DependencyProperty.UnsetValue && values[2] != DependencyProperty.UnsetValue)
            {
                ResourceDictionary resources = new ResourceDictionary();
                resources.Source = new Uri("pack://application:,,,/Ops;component/Resources.xaml");
                if ((bool)values[0] || (bool)values[1])
                {
                    if ((bool)values[2])
                    {
                        return resources["LicenceType1"].ToString();
                    }
                    else
                    {
                        return resources["LicenceType2"].ToString();
                    }
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return new object[3];
        }
    }

    [ValueConversion(typeof(string), typeof(string))]
    public class OneBracketConverter : IValueConverter
    {
        /// <summary>
        /// Prefixes the value with "(" and adds a trailing space but no closing bracket, so 5 gives
        /// "(5 ". A null or unset value gives an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value != DependencyProperty.UnsetValue)
            {
                return "(" + value.ToString() + " ";
            }
            return String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new object();
        }
    }

    #endregion
}
