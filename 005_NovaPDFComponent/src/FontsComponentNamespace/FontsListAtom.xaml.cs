/*
 * Value converters and code-behind for the font list. ColumnWidthConverter derives a width by
 * subtracting three numbers from a first one, and SelectedItemsConverter turns a count into a
 * bool. The click handlers mark the selected fonts, then call FontsComponent.SaveFontData so
 * bindings pick up flags that were changed in place.
 */
using System.Windows;
using NovaPDFUtils.NovaUtil;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;

namespace NovaPDFComponent.FontsComponentNamespace
{
    public class ColumnWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // First value minus the other three, e.g. 500 - 20 - 100 - 100 = 280;
                // Convert.ToInt32 rounds doubles to whole numbers.
                return System.Convert.ToInt32(values[0])
                    - System.Convert.ToInt32(values[1])
                    - System.Convert.ToInt32(values[2])
                    - System.Convert.ToInt32(values[3]);

            }
            catch
            {
                // Fewer than four values, or any value Convert.ToInt32 cannot handle, gives width
                // 0 instead of an exception.
                return 0;
            }
        }

        public object[] ConvertBack(object value, System.Type[] targetType, object parameter, CultureInfo culture)
        {
            // One-way only: hands back four nulls.
            return new object[4];
        }
    }

    public class SelectedItemsConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes to int, so the bound value must be a boxed int; 0 gives false and any
            // positive count gives true.
            if ((int)value > 0)
                return true;
            else
                return false;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding not to write back to the source.
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Interaction logic for FontsListAtom.xaml
    /// </summary>
    public partial class FontsListAtom
    {
        public FontsListAtom()
        {
            InitializeComponent();
        }

        void EmbedChanged(object sender, RoutedEventArgs e)
        {
            // Assumes the DataContext is the FontsComponent; any other type throws
            // InvalidCastException.
            FontsComponent fontsComponent = (FontsComponent)DataContext;
            fontsComponent.SaveFontData();
        }

        void AlwaysEmbedSelected_Click(object sender, RoutedEventArgs e)
        {
            FontsComponent fontsComponent = (FontsComponent)DataContext;

            foreach (FontData fontData in FontsListView.SelectedItems)
            {
                // Only AlwaysEmbed is set here; NeverEmbed keeps whatever FontData already holds.
                fontData.AlwaysEmbed = true;
            }

            fontsComponent.SaveFontData();
        }

        void NeverEmbedSelected_Click(object sender, RoutedEventArgs e)
        {
            FontsComponent fontsComponent = (FontsComponent)DataContext;

            foreach (FontData fontData in FontsListView.SelectedItems)
            {
                fontData.NeverEmbed = true;
            }

            fontsComponent.SaveFontData();
        }

        void DontEmbedSelected_Click(object sender, RoutedEventArgs e)
        {
            FontsComponent fontsComponent = (FontsComponent)DataContext;

            foreach (FontData fontData in FontsListView.SelectedItems)
            {
                fontData.AlwaysEmbed = false;
                fontData.NeverEmbed = false;
            }

            fontsComponent.SaveFontData();
        }
    }
}
