/*
 * Lets the user edit a text watermark preset: the text, font, size, bold, italic and outline
 * styles, colour, opacity and the View, Print and Export flags. Each setting has a backing field
 * and a View property whose setter raises a change notice and calls OnRefresh with its own name.
 * InternalLoadData copies the CurrentPreset into these properties, and InternalStoreData writes
 * them back in the same order. A new setting therefore needs a field, a property and a line in
 * both methods as well as in the preset.
 */
using System;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.TextWatermarksComponentNamespace
{
    /// <summary>Page of a text watermark (TextWatermarksPreset).</summary>
    public class TextWatermarksComponent : Component
    {
        /// <summary>
        /// The page's working copy; the preset changes only when InternalStoreData runs.
        /// </summary>
        private string _watermarkText;
        private string _fontName;
        private FontType _fontType;
        private double _fontSize;
        private bool _bold;
        private bool _italic;
        private bool _outline;
        private string _color;
        private int _opacity;
        private bool _view;
        private bool _print;
        private bool _export;

        public TextWatermarksComponent()
        {
            // Taken from TextWatermarksPreset.ComponentGuid, so page and preset cannot hold
            // different GUIDs.
            GUID = TextWatermarksPreset.ComponentGuid;
        }

        public string WatermarkTextView { get { return _watermarkText; } set { _watermarkText = value; NotifyPropertyChanged("WatermarkTextView"); OnRefresh("WatermarkTextView"); } }
        public string FontNameView { get { return _fontName; } set { _fontName = value; NotifyPropertyChanged("FontNameView"); OnRefresh("FontNameView"); } }
        public FontType FontTypeView { get { return _fontType; } set { _fontType = value; NotifyPropertyChanged("FontTypeView"); OnRefresh("FontTypeView"); } }
        /// <summary>
        /// Point size as a double, matching the preset; Default starts at 36.
        /// </summary>
        public double FontSizeView { get { return _fontSize; } set { _fontSize = value; NotifyPropertyChanged("FontSizeView"); OnRefresh("FontSizeView"); } }
        public bool BoldView { get { return _bold; } set { _bold = value; NotifyPropertyChanged("BoldView"); OnRefresh("BoldView"); } }
        public bool ItalicView { get { return _italic; } set { _italic = value; NotifyPropertyChanged("ItalicView"); OnRefresh("ItalicView"); } }
        public bool OutlineView { get { return _outline; } set { _outline = value; NotifyPropertyChanged("OutlineView"); OnRefresh("OutlineView"); } }
        public string ColorView { get { return _color; } set { _color = value; NotifyPropertyChanged("ColorView"); OnRefresh("ColorView"); } }
        /// <summary>
        /// Percent, 50 by default.
        /// </summary>
        public int OpacityView { get { return _opacity; } set { _opacity = value; NotifyPropertyChanged("OpacityView"); OnRefresh("OpacityView"); } }
        public bool ViewView { get { return _view; } set { _view = value; NotifyPropertyChanged("ViewView"); OnRefresh("ViewView"); } }
        public bool PrintView { get { return _print; } set { _print = value; NotifyPropertyChanged("PrintView"); OnRefresh("PrintView"); } }
        public bool ExportView { get { return _export; } set { _export = value; NotifyPropertyChanged("ExportView"); OnRefresh("ExportView"); } }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            // CurrentPreset must be a TextWatermarksPreset.
            TextWatermarksPreset p = CurrentPreset as TextWatermarksPreset;
            // Each assignment goes through its setter, so loading raises a notice and an OnRefresh
            // call for all twelve settings.
            WatermarkTextView = p.WatermarkText;
            FontNameView = p.FontName;
            FontTypeView = p.FontType;
            FontSizeView = p.FontSize;
            BoldView = p.Bold;
            ItalicView = p.Italic;
            OutlineView = p.Outline;
            ColorView = p.Color;
            OpacityView = p.Opacity;
            ViewView = p.View;
            PrintView = p.Print;
            ExportView = p.Export;
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            TextWatermarksPreset p = CurrentPreset as TextWatermarksPreset;
            // Strings, enums and numbers are assigned directly; none of them is shared in a way
            // that later view edits could change.
            p.WatermarkText = WatermarkTextView;
            p.FontName = FontNameView;
            p.FontType = FontTypeView;
            p.FontSize = FontSizeView;
            p.Bold = BoldView;
            p.Italic = ItalicView;
            p.Outline = OutlineView;
            p.Color = ColorView;
            p.Opacity = OpacityView;
            p.View = ViewView;
            p.Print = PrintView;
            p.Export = ExportView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            TextWatermarksPreset preset = new TextWatermarksPreset();
            // Default gives a grey Confidential in Arial 36 at opacity 50, shown on view, print
            // and export.
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(TextWatermarksPreset);
        }
    }
}
