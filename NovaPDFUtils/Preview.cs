/*
 * Holds WPF pieces for component previews: a panel tagged with an ObjectType, an element that
 * draws a text as a stroked outline, and a converter that wraps values in square brackets.
 * TextFormatter builds a fresh FormattedText from the current text, font and size both to measure
 * and to draw. A new Text, a new Font or a changed FontSize re-measures it, so MinWidth and
 * MinHeight track the text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace NovaPDFUtils
{
    /// <summary>What a preview shows.</summary>
    public enum ObjectType { UNKNOWN, Overlay }

    /// <summary>The panel a component's GetPreview returns.</summary>
    public class GridContainer : Grid
    {
        public ObjectType ObjectType { get; set; }
    }

    /// <summary>
    /// A text drawn as an outline. MinWidth and MinHeight follow the size the text takes, so a
    /// caller can fit it by changing FontSize.
    /// </summary>
    public class TextFormatter : FrameworkElement
    {
        /// <summary>
        /// The change callback runs only when the value actually changes, and it sets MinWidth and
        /// MinHeight from the new size.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = System.Windows.Documents.TextElement.FontSizeProperty.AddOwner(typeof(TextFormatter),
            new FrameworkPropertyMetadata(12.0, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) => ((TextFormatter)d).Measure()));

        private string _text = "";
        private FontFamily _font = new FontFamily("Arial");

        /// <summary>
        /// Null is stored as "" because FormattedText rejects null text.
        /// </summary>
        public string Text { get { return _text; } set { _text = value ?? ""; Measure(); } }
        public FontFamily Font { get { return _font; } set { _font = value; Measure(); } }
        /// <summary>
        /// Changing Stroke neither re-measures nor re-renders; the new brush shows at the next
        /// render.
        /// </summary>
        public Brush Stroke { get; set; } = Brushes.Black;

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        private FormattedText Format()
        {
            // Always bold, at pixelsPerDip 1.0, with Stroke also passed as the foreground brush.
            return new FormattedText(_text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(_font, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), FontSize, Stroke, 1.0);
        }

        private void Measure()
        {
            FormattedText text = Format();
            MinWidth = text.Width;
            MinHeight = text.Height;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draws only the outline: no fill brush and a 1-wide pen in Stroke, with the text's
            // top-left at the origin.
            drawingContext.DrawGeometry(null, new Pen(Stroke, 1), Format().BuildGeometry(new Point(0, 0)));
        }
    }

    /// <summary>"text" → "[text]".</summary>
    public class StringInSquareBracketsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "[" + value + "]";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Trim removes every leading and trailing bracket, so "[[a]]" becomes "a"; null stays
            // null.
            return value?.ToString().Trim('[', ']');
        }
    }
}
