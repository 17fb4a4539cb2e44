/*
 * Converts a PagesType into a boxed bool that tells whether it belongs to the group named by the
 * string parameter: Pages covers All, Last, Odd, Even and Range, Form covers Form, and Orientation
 * covers Portrait and Landscape.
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
    public class PagesConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset value or an unknown group name gives false, and a null parameter throws.
            // Example: Range with Pages gives true, and Range with Form gives false.
            if (value != DependencyProperty.UnsetValue)
            {
                PagesType pagesType = (PagesType)value;

                //visibility for PagesComboBox
                if ((parameter as string).Equals("Pages") && ( pagesType == PagesType.All 
                                            || pagesType == PagesType.Last 
                                            || pagesType == PagesType.Odd 
                                            || pagesType == PagesType.Even
                                            || pagesType == PagesType.Range
                                            )
                    ||(parameter as string).Equals("Form") && pagesType == PagesType.Form
                ||(parameter as string).Equals("Orientation") && ( pagesType == PagesType.Portrait || pagesType == PagesType.Landscape) )

                    return true;

            }

            return false;
        }

        /// <summary>
        /// UnsetValue tells the binding that no value was produced, so nothing is written back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
