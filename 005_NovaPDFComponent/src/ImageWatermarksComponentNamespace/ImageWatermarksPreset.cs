/*
 * Holds the image watermark settings as a serializable preset and supplies two WPF value
 * converters for binding them. A preset is built either empty and then filled by Default, or by
 * copying another preset, and both paths stamp the same component Guid into Component. The
 * converters map a bool to 1.0 or 0.0 and a 0–100 integer percent to a 0–1 double, and both are
 * one-way only.
 */
namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Data;
    using NovaPDFUtils;
    using WAFramework;

    /// <summary>
    /// Serializable covers every private field below, including the user name and password strings,
    /// so all of them are written out whenever the preset is serialized.
    /// </summary>
    [Serializable]
    public class ImageWatermarksPreset : Preset
    {
        #region private

        private NovaUtil.LocationType _location;
        private string _imageFile;
        private string _userName;
        private string _password;
        private bool _transparency;
        private string _transparentColor;
        private int _opacity;
        private int _colorVariation;
        private bool _view;
        private bool _print;
        private bool _export;
        #endregion private

        public ImageWatermarksPreset()
        {
            Component = new Guid("{6A75C3BA-38B0-4ed4-97B1-8610CFE74BAC}");
        }

        public ImageWatermarksPreset(Preset fromPreset)
            : base(fromPreset)
        {
            Component = new Guid("{6A75C3BA-38B0-4ed4-97B1-8610CFE74BAC}");

            // The source is cast to ImageWatermarksPreset once the base constructor has run, and
            // then each watermark setting is copied through its property.
            var p = fromPreset as ImageWatermarksPreset;

            Location = p.Location;
            ImageFile = p.ImageFile;
            UserName = p.UserName;
            Password = p.Password;
            Transparency = p.Transparency;
            TransparentColor = p.TransparentColor;
            Opacity = p.Opacity;
            ColorVariation = p.ColorVariation;
            View = p.View;
            Print = p.Print;
            Export = p.Export;
        }

        public override void Default()
        {
            Location = NovaUtil.LocationType.Desktop;
            ImageFile = "default.png";
            UserName = "";
            Password = "";
            Transparency = false;
            // The colour is an #AARRGGBB string, and the Opacity of 100 is a percent that
            // NormalizePercentConverter turns into 1.0.
            TransparentColor = "#FF000000";
            Opacity = 100;
            ColorVariation = 0;
            View = true;
            Print = true;
            Export = true;
        }

        public NovaUtil.LocationType Location { get => _location; set => _location = value; }

        public string ImageFile { get => _imageFile; set => _imageFile = value; }

        public string UserName { get => _userName; set => _userName = value; }

        public string Password { get => _password; set => _password = value; }

        public bool Transparency { get => _transparency; set => _transparency = value; }

        public string TransparentColor { get => _transparentColor; set => _transparentColor = value; }

        public int Opacity { get => _opacity; set => _opacity = value; }

        public int ColorVariation { get => _colorVariation; set => _colorVariation = value; }

        public bool View { get => _view; set => _view = value; }

        public bool Print { get => _print; set => _print = value; }

        public bool Export { get => _export; set => _export = value; }
    }

    [ValueConversion(typeof(bool), typeof(double))]
    public class BoolToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxes the bound value as a bool: true gives 1.0 and false gives 0.0, and both are
            // returned as a double.
            if ((bool)value)
                return (double)1;
            else
                return (double)0;
        }

        /// <summary>
        /// Returning UnsetValue means a two-way binding never writes a value back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    [ValueConversion(typeof(int), typeof(double))]
    public class NormalizePercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Dividing by a double avoids integer division, so 75 becomes 0.75, whereas 75 / 100
            // computed in int would give 0.
            return (int)value / (double)100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
