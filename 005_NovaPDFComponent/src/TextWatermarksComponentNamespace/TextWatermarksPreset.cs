using System;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.TextWatermarksComponentNamespace
{
    /// <summary>
    /// A text stamped on the pages: its font (size in points), style, colour ("#AARRGGBB"), opacity
    /// (percent) and when it shows. Where it goes is the LAYOUT preset it references.
    /// </summary>
    [Serializable]
    public class TextWatermarksPreset : Preset
    {
        // A new GUID: no component of this area was in the tree.
        public static readonly Guid ComponentGuid = new Guid("{3F11FC39-BD68-4C37-A3F9-4395474A2DD1}");

        public TextWatermarksPreset()
        {
            Component = ComponentGuid;
        }

        public TextWatermarksPreset(Preset fromPreset) : base(fromPreset)
        {
            Component = ComponentGuid;
            TextWatermarksPreset p = fromPreset as TextWatermarksPreset;
            WatermarkText = p.WatermarkText;
            FontName = p.FontName;
            FontType = p.FontType;
            FontSize = p.FontSize;
            Bold = p.Bold;
            Italic = p.Italic;
            Outline = p.Outline;
            Color = p.Color;
            Opacity = p.Opacity;
            View = p.View;
            Print = p.Print;
            Export = p.Export;
        }

        public override void Default()
        {
            WatermarkText = "Confidential";
            FontName = "Arial";
            FontType = FontType.Normal;
            FontSize = 36;
            Bold = false;
            Italic = false;
            Outline = false;
            Color = "#FF808080";
            Opacity = 50;
            View = true;
            Print = true;
            Export = true;
        }

        public string WatermarkText { get; set; }
        public string FontName { get; set; }
        public FontType FontType { get; set; }
        public double FontSize { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Outline { get; set; }
        public string Color { get; set; }
        public int Opacity { get; set; }
        public bool View { get; set; }
        public bool Print { get; set; }
        public bool Export { get; set; }
    }
}
