/*
 * Attached bool property Stretch, default true, for use on ListView elements. Its coerce callback
 * rejects any other element with ArgumentException, subscribes the static Loaded and SizeChanged
 * handlers on the ListView, and returns the value unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;

namespace NovaPDFComponent.FontsComponentNamespace
{

    public class ListViewColumns : DependencyObject
    {

        public static readonly DependencyProperty StretchProperty =

            DependencyProperty.RegisterAttached("Stretch", typeof(bool), typeof(ListViewColumns),

                new UIPropertyMetadata(true, null, new CoerceValueCallback(OnCoerceStretch)));

        public static bool GetStretch(DependencyObject obj)
        {
            return (bool)obj.GetValue(StretchProperty);
        }

        public static void SetStretch(DependencyObject obj, bool value)
        {
            obj.SetValue(StretchProperty, value);
        }

        public static object OnCoerceStretch(DependencyObject source, object value)
        {

            ListView lv = source as ListView;

            // The as-cast above yields null for other types, so this check also keeps lv from
            // being null below.
            if (!(source is ListView))
                throw new ArgumentException("This property may only be used on ListViews");

            lv.Loaded += new RoutedEventHandler(lv_Loaded);

            lv.SizeChanged += new SizeChangedEventHandler(lv_SizeChanged);

            // Coercion never alters the value; the callback is used only to reach the ListView.
            return value;

        }



        private static void lv_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
        }

        private static void lv_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

    }
}
