/*
 * Turns a bool into a profile button's label read from App._resources: true gives the public
 * label, and both false and null give the private one.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ProfileManager;

namespace NovaUserInterface
{
    //Converter for the label of the the PublicProfile button/ PrivateProfile button
    public class BoolToStringTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value that is not a bool throws on this cast.
                if ((bool)value)
                    return App._resources["PublicProfileButton"].ToString();
                else
                    return App._resources["PrivateProfileButton"].ToString();
            }
            else
                return App._resources["PrivateProfileButton"].ToString();
        }

        /// <summary>
        /// ConvertBack returns DependencyProperty.UnsetValue, so the binding writes nothing back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
