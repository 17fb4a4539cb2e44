/*
 * Holds a WPF binding converter that adds 25 to an int, plus two serializable records of bookmark
 * display options. One record describes the root bookmark, with a name and an enabled flag; the
 * other describes how headings are shown. Both records default to not bold, not italic and opaque
 * black, and each has a copy constructor that copies every field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using WAFramework;
using System.Xml.Serialization;
using NovaPDFUtils;
using System.Security.Cryptography;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public class SizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxes straight to int, so a value that is not a boxed int throws
            // InvalidCastException; for example, 100 becomes 125.
            return (int)value + 25;
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            
            // Returning UnsetValue leaves the binding source untouched, so the conversion only
            // works one way.
            return DependencyProperty.UnsetValue;
        }
    }

    [Serializable]
    public class RootBookmarkData
    {
        public string Name;
        public Boolean Enabled;
        public Boolean Bold;
        public Boolean Italic;
        public String Color;

        public RootBookmarkData()
        {
            Enabled = false;
            // The default name is the document-title macro template from NovaUtil.
            Name = NovaUtil.MacroTemplates.DocumentTitle;
            Bold = false;
            Italic = false;
            Color = "#FF000000";
        }

        /// <summary>
        /// Copies field by field; passing a null copy throws NullReferenceException.
        /// </summary>
        public RootBookmarkData(RootBookmarkData copy)
        {
            Enabled = copy.Enabled;
            Name = copy.Name;
            Bold = copy.Bold;
            Italic = copy.Italic;
            Color = copy.Color;
        }

    }

    [Serializable]
    public class HeadingDefinitionDisplayOptionsData
    {
        public Boolean Bold;
        public Boolean Italic;
        public String Color;

        public HeadingDefinitionDisplayOptionsData()
        {
            Bold = false;
            Italic = false;
            Color = "#FF000000";
        }

        public HeadingDefinitionDisplayOptionsData(HeadingDefinitionDisplayOptionsData copy)
        {
            Bold = copy.Bold;
            Italic = copy.Italic;
            Color = copy.Color;
        }
    }
}
