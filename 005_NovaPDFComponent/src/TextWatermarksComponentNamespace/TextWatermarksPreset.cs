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
        // The GUID the Profile Manager's NovaUtil.SavePreset names for it (ScaleLayout after saving).
        public static readonly Guid ComponentGuid = new Guid("{FC4A8291-E1C9-4448-B8D8-152445009D12}");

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
