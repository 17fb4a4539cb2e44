/*
 * Models the editable settings behind bookmark generation: heading definitions with their
 * detection and display options, plus a root bookmark. The other classes derive from HeadingBase,
 * which holds the owning BookmarksComponent and raises PropertyChanged. Most property setters
 * store the value, raise PropertyChanged with the property name, then call Component.SaveData with
 * a view key, so each edit is both announced and saved. Detection options keep a back-reference to
 * their HeadingDefinition and rewrite its Description whenever a font, size or style criterion
 * changes. The comparison methods on detection options classify two definitions as duplicates, as
 * overlapping, or as one narrowing the other.
 */
using System;
using System.ComponentModel;
using System.Text;
using NovaPDFUtils;

namespace NovaPDFComponent.BookmarksComponentNamespace.BookmarkDefinition
{
    [Serializable]
    public class HeadingBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Not serialized, so an instance restored from serialized data has a null Component until
        /// it is assigned again.
        /// </summary>
        [NonSerialized]
        private BookmarksComponent _component;

        /// <summary>
        /// Leaves Component null; it must be assigned before any derived setter runs, because those
        /// setters call Component.SaveData.
        /// </summary>
        public HeadingBase()
        {
            Component = null;
        }

        public HeadingBase(BookmarksComponent component)
        {
            Component = component;
        }

        #region Properties

        public BookmarksComponent Component { get => _component; set => _component = value; }

        #endregion

        #region Methods

        #region INotifyPropertyChanged

        #region Members

        /// <summary>
        /// The field: target keeps subscribed handlers out of serialized data, so a deserialized
        /// instance starts with no subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Protected methods

        /// <summary>
        /// Notify changes to a property
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            // The event is null when nothing is subscribed, so raising it is skipped in that case.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        } //NotifyPropertyChanged(string name)

        #endregion

        #endregion

        #endregion
    } //class HeadingBase

    [Serializable]
    public class HeadingDefinition : HeadingBase
    {
        /// <summary>
        /// Key passed to Component.SaveData by every setter here; the detection and display option
        /// classes use the same key, while RootBookmark uses its own.
        /// </summary>
        private const string VIEW_CONFIG_VALUE = "SelectedHeadingDefinitionView";
        private string _name;
        private string _description;
        private NovaUtil.ComboData _headingLevel;
        private bool _enabled;
        private HeadingDefinitionDetectionOptions _detectionOptions;
        private HeadingDefinitionDisplayOptions _displayOptions;

        public HeadingDefinition(string name, NovaUtil.ComboData headingLevel, NovaUtil.FontData detectionFont,
            BookmarksComponent component) : base(component)
        {
            // Assigning through the setters means each assignment raises PropertyChanged and calls
            // SaveData, so the component must already be usable at this point.
            Name = name;
            HeadingLevel = headingLevel;
            Enabled = true;
            // Its constructor immediately writes Description on this object from the detection
            // defaults, e.g. "Arial,16±0.5,Bold" when the font name is Arial.
            DetectionOptions = new HeadingDefinitionDetectionOptions(this, detectionFont, component);
            DisplayOptions = new HeadingDefinitionDisplayOptions(component);
        } //HeadingDefinition

        #region Properties

        public string Name { get => _name; set { _name = value; NotifyPropertyChanged("Name"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        /// <summary>
        /// Also written by HeadingDefinitionDetectionOptions.UpdateDescription whenever a font,
        /// size or style criterion changes, so user text here can be overwritten.
        /// </summary>
        public string Description { get => _description; set { _description = value; NotifyPropertyChanged("Description"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public NovaUtil.ComboData HeadingLevel { get => _headingLevel; set { _headingLevel = value; NotifyPropertyChanged("HeadingLevel"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public bool Enabled { get => _enabled; set { _enabled = value; NotifyPropertyChanged("Enabled"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public HeadingDefinitionDetectionOptions DetectionOptions { get => _detectionOptions; set { _detectionOptions = value; NotifyPropertyChanged("DetectionOptions"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public HeadingDefinitionDisplayOptions DisplayOptions { get => _displayOptions; set { _displayOptions = value; NotifyPropertyChanged("DisplayOptions"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        #endregion
    } //class HeadingDefinition

    [Serializable]
    public class HeadingDefinitionDetectionOptions : HeadingBase
    {
        private const string VIEW_CONFIG_VALUE = "SelectedHeadingDefinitionView";
        /// <summary>
        /// Back-reference to the owning definition; UpdateDescription writes that definition's
        /// Description, so it must be non-null before any font, size or style setter runs.
        /// </summary>
        private HeadingDefinition _parent;
        private bool _detectFont;
        private NovaUtil.FontData _detectionFont;
        private bool _detectSize;
        /// <summary>
        /// Centre of the accepted size range, with DetectionSizeMargin as the half-width, so 16
        /// with 0.5 covers 15.5 to 16.5 in IsOverlapping.
        /// </summary>
        private double _detectionSize;
        private double _detectionSizeMargin;
        private bool _detectStyle;
        private bool _detectBold;
        private bool _detectItalic;
        private bool _detectColor;
        private string _detectionColor;
        
        public HeadingDefinitionDetectionOptions(HeadingDefinition parent, NovaUtil.FontData detectionFont,
            BookmarksComponent component) : base(component)
        {
            // Fields are set directly rather than through the setters, so construction raises no
            // PropertyChanged events here; the only save comes from the final Description update
            // on the parent.
            _detectFont = true;
            _detectionFont = detectionFont;
            _detectSize = true;
            _detectionSize = 16;
            _detectionSizeMargin = 0.5;
            _detectStyle = true;
            _detectBold = true;
            _detectItalic = false;
            _detectColor = false;
            _detectionColor = "#FF000000";
            // Must be assigned before UpdateDescription, which writes Parent.Description.
            _parent = parent;
            UpdateDescription();
        } //HeadingDefinitionDetectionOptions

        #region Properties

        public HeadingDefinition Parent { get => _parent; set => _parent = value; }

        public bool DetectFont { get => _detectFont; set { _detectFont = value; NotifyPropertyChanged("DetectFont"); UpdateDescription(); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public NovaUtil.FontData DetectionFont { get => _detectionFont; set { _detectionFont = value; NotifyPropertyChanged("DetectionFont"); UpdateDescription(); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public bool DetectSize { get => _detectSize; set { _detectSize = value; NotifyPropertyChanged("DetectSize"); UpdateDescription(); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public double DetectionSize { get => _detectionSize; set { _detectionSize = value; NotifyPropertyChanged("DetectionSize"); UpdateDescription(); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public double DetectionSizeMargin { get => _detectionSizeMargin; set { _detectionSizeMargin = value; NotifyPropertyChanged("DetectionSizeMargin"); UpdateDescription(); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public bool DetectStyle { get => _detectStyle; set { _detectStyle = value; NotifyPropertyChanged("DetectStyle"); UpdateDescription(); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public bool DetectBold { get => _detectBold; set { _detectBold = value; NotifyPropertyChanged("DetectBold"); UpdateDescription(); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public bool DetectItalic { get => _detectItalic; set { _detectItalic = value; NotifyPropertyChanged("DetectItalic"); UpdateDescription(); Component.SaveData(VIEW_CONFIG_VALUE); } }

        /// <summary>
        /// Color is not part of the description text, so, unlike the criteria above, these two
        /// setters do not call UpdateDescription.
        /// </summary>
        public bool DetectColor { get => _detectColor; set { _detectColor = value; NotifyPropertyChanged("DetectColor"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public string DetectionColor { get => _detectionColor; set { _detectionColor = value; NotifyPropertyChanged("DetectionColor"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the heading definition's description by its detection parameters
        /// </summary>
        private void UpdateDescription()
        {
            // Builds a comma-separated summary from the enabled font, size and style criteria in
            // that order, leaving out disabled criteria and never including color. With font
            // Arial, size 16, margin 0.5 and only Bold detected, the result is
            // "Arial,16±0.5,Bold"; with no criterion enabled it is an empty string.
            var sb = new StringBuilder();
            if (DetectFont && DetectionFont != null)
            {
                sb.Append(DetectionFont.FontName);
            }
            if (DetectSize)
            {
                // A comma is added only when something precedes it, so the text never starts with
                // a separator.
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                // double.ToString uses the current culture, so the decimal separator can be a
                // comma, as in "16±0,5".
                sb.Append(DetectionSize.ToString());
                sb.Append("±");
                sb.Append(DetectionSizeMargin.ToString());
            }
            if (DetectStyle)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                // Style becomes "Bold", "Bold&Italic" or "Italic", or "None" when style detection
                // is on but neither flag is set.
                if (DetectBold)
                {
                    sb.Append("Bold");
                    if (DetectItalic)
                    {
                        sb.Append("&Italic");
                    }
                }
                else if (DetectItalic)
                {
                    sb.Append("Italic");
                }
                else
                {
                    sb.Append("None");
                }
            }

            Parent.Description = sb.ToString();
        } //UpdateDescription()

        /// <summary>
        /// Compares all detection parameters except those regarding the size, with those of the specified definition
        /// </summary>
        /// <param name="detOpt">The definition to compare with</param>
        /// <returns>Flag signaling that the detection parameters are equal</returns>
        private bool HasSameBaseOptions(HeadingDefinitionDetectionOptions detOpt)
        {
            // Only the DetectSize flag is compared here; size and margin values are left to
            // IsDuplicate and IsOverlapping. Font name, font type and color are compared even when
            // their detect flags are off. Both DetectionFont objects must be non-null, because
            // FontName is read directly.
            if (DetectFont != detOpt.DetectFont ||
                !DetectionFont.FontName.Equals(detOpt.DetectionFont.FontName) ||
                DetectionFont.FontType != detOpt.DetectionFont.FontType ||
                DetectSize != detOpt.DetectSize)
            {
                return false;
            }
            if (DetectStyle != detOpt.DetectStyle ||
                DetectItalic != detOpt.DetectItalic ||
                DetectBold != detOpt.DetectBold)
            {
                return false;
            }
            if (DetectColor != detOpt.DetectColor ||
                !DetectionColor.Equals(detOpt.DetectionColor))
            {
                return false;
            }
            return true;
        } //HasSameBaseOptions(HeadingDefinitionDetectionOptions detOpt)

        /// <summary>
        /// Returns a flag value, signaling whether the heading definition is a duplicate of the definition specified
        /// </summary>
        /// <param name="detOpt">The heading definition to compare to</param>
        /// <returns>True, if the heading definition is a duplicate, else False</returns>
        public bool IsDuplicate(HeadingDefinitionDetectionOptions detOpt)
        {
            // Duplicate means equal base options plus exactly equal size and margin, compared as
            // doubles, so 16±0.5 matches 16±0.5 but not 16±0.6.
            if (!HasSameBaseOptions(detOpt) ||
                DetectionSize != detOpt.DetectionSize ||
                DetectionSizeMargin != detOpt.DetectionSizeMargin)
            {
                return false;
            }
            return true;
        } //IsDuplicate(HeadingDefinitionDetectionOptions detOpt)

        /// <summary>
        /// Returns a flag value, signaling whether the heading definition is overlapping the definition specified
        /// </summary>
        /// <param name="detOpt">The heading definition to compare to</param>
        /// <returns>True, if the size intervals of the definitions intersect, else False</returns>
        public bool IsOverlapping(HeadingDefinitionDetectionOptions detOpt)
        {
            if (!HasSameBaseOptions(detOpt))
            {
                return false;
            }

            // Equal centre sizes count as overlapping whatever the margins, so the range check
            // runs only when the sizes differ.
            if (DetectionSize != detOpt.DetectionSize)
            {
                // Sizes and margins are rounded to two decimals and scaled to integer hundredths,
                // so the comparison works on whole numbers; 16±0.5 becomes the range 1550 to 1650.
                int thisRangeMin = (int)(Math.Round(DetectionSize, 2) * 100) - (int)(Math.Round(DetectionSizeMargin, 2) * 100);
                int thisRangeMax = (int)(Math.Round(DetectionSize, 2) * 100) + (int)(Math.Round(DetectionSizeMargin, 2) * 100);
                int detOptRangeMin = (int)(Math.Round(detOpt.DetectionSize, 2) * 100) - (int)(Math.Round(detOpt.DetectionSizeMargin, 2) * 100);
                int detOptRangeMax = (int)(Math.Round(detOpt.DetectionSize, 2) * 100) + (int)(Math.Round(detOpt.DetectionSizeMargin, 2) * 100);

                // The intersection runs from the larger minimum to the smaller maximum and is
                // empty only when max < min. For 16±0.5 against 17±0.5, both bounds are 1650, so
                // ranges that only touch still count as overlapping.
                int min = thisRangeMin > detOptRangeMin ? thisRangeMin : detOptRangeMin;
                int max = thisRangeMax < detOptRangeMax ? thisRangeMax : detOptRangeMax;

                if (max < min)
                {
                    return false;
                }
            }
            return true;
        } //IsOverlapping(HeadingDefinitionDetectionOptions detOpt)

        /// <summary>
        /// Returns a flag value, signaling whether the heading definition is a subdefinition of (is more detailed than) the definition specified
        /// </summary>
        /// <param name="detOpt">The heading definition to compare to</param>
        /// <returns>True, if the heading definition is a subdefinition, else False</returns>
        public bool IsSubDefinition(HeadingDefinitionDetectionOptions detOpt)
        {
            // Each criterion enabled on detOpt must also be enabled here with equal values;
            // criteria that detOpt leaves off impose nothing, so extra criteria here make this
            // definition the narrower one. For example, a detOpt detecting only font Arial accepts
            // this definition detecting Arial plus size 16, and identical options also return
            // true.
            if (detOpt.DetectFont)
            {
                if (!DetectFont ||
                    !DetectionFont.FontName.Equals(detOpt.DetectionFont.FontName) ||
                    DetectionFont.FontType != detOpt.DetectionFont.FontType)
                {
                    return false;
                }
            }
            if (detOpt.DetectSize)
            {
                if (!DetectSize ||
                    DetectionSize != detOpt.DetectionSize ||
                    DetectionSizeMargin != detOpt.DetectionSizeMargin)
                {
                    return false;
                }
            }
            if (detOpt.DetectStyle)
            {
                if (!DetectStyle ||
                    DetectBold != detOpt.DetectBold ||
                    DetectItalic != detOpt.DetectItalic)
                {
                    return false;
                }
            }
            if (detOpt.DetectColor)
            {
                if (!DetectColor ||
                    DetectionColor != detOpt.DetectionColor)
                {
                    return false;
                }
            }
            return true;
        } //IsSubDefinition(HeadingDefinitionDetectionOptions detOpt)

        /// <summary>
        /// Checks if the detection options have at least one detection value enabled
        /// </summary>
        public bool IsValid()
        {
            // Only the four flags are checked, not the values they enable.
            return DetectFont || DetectSize || DetectStyle || DetectColor;
        } //IsValid()

        #endregion
    } //class HeadingDefinitionDetectionOptions

    [Serializable]
    public class HeadingDefinitionDisplayOptions : HeadingBase
    {
        /// <summary>
        /// Same key as HeadingDefinition, so display edits save under the heading definition view.
        /// </summary>
        private const string VIEW_CONFIG_VALUE = "SelectedHeadingDefinitionView";
        private bool _bold;
        private bool _italic;
        private string _color;

        public HeadingDefinitionDisplayOptions(BookmarksComponent component) : base(component)
        {
            // Assigned through the setters, so construction raises three PropertyChanged events
            // and makes three SaveData calls.
            Bold = false;
            Italic = false;
            Color = "#FF000000";
        } //HeadingDefinitionDisplayOptions

        #region Properties

        public bool Bold { get => _bold; set { _bold = value; NotifyPropertyChanged("Bold"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public bool Italic { get => _italic; set { _italic = value; NotifyPropertyChanged("Italic"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public string Color { get => _color; set { _color = value; NotifyPropertyChanged("Color"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        #endregion
    } //class HeadingDefinitionDisplayOptions

    /// <summary>
    /// Unlike the heading classes, it carries no [Serializable] attribute, and its setters save
    /// under the RootBookmarkView key.
    /// </summary>
    public class RootBookmark : HeadingBase
    {
        private const string VIEW_CONFIG_VALUE = "RootBookmarkView";
        private string _name;
        private bool _enabled;
        private bool _bold;
        private bool _italic;
        private string _color;

        public RootBookmark(BookmarksComponent component) : base(component)
        {
            // The setters are used, so each of the five defaults raises PropertyChanged and calls
            // SaveData; Name starts as NovaUtil's document-title macro template.
            Enabled = false;
            Name = NovaUtil.MacroTemplates.DocumentTitle;
            Bold = false;
            Italic = false;
            Color = "#FF000000";
        } //RootBookmark

        #region Properties

        public string Name { get => _name; set { _name = value; NotifyPropertyChanged("Name"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public bool Enabled { get => _enabled; set { _enabled = value; NotifyPropertyChanged("Enabled"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public bool Bold { get => _bold; set { _bold = value; NotifyPropertyChanged("Bold"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public bool Italic { get => _italic; set { _italic = value; NotifyPropertyChanged("Italic"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        public string Color { get => _color; set { _color = value; NotifyPropertyChanged("Color"); Component.SaveData(VIEW_CONFIG_VALUE); } }

        #endregion
    } //class RootBookmark
}
