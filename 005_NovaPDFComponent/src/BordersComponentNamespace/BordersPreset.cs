using System;

namespace NovaPDFComponent.BordersComponentNamespace
{
    // border style values
    [Serializable]
    public enum BorderStyle
    {
        /// <summary>
        /// Members are numbered by position, so reordering changes each name's number.
        /// </summary>
        Solid,
        Dashed
    }

    // border size units 
    [Serializable]
    public enum BorderUnit
    {
        Millimeter,
        Centimeter,
        Inch
    }

    /// <summary>Border drawn around links: style, width (in BorderUnit) and colour ("#AARRGGBB").</summary>
    [Serializable]
    public class BordersPreset : WAFramework.Preset
    {
        // A new GUID: no component of this area was in the tree.
        public static readonly Guid ComponentGuid = new Guid("{3F1E5B7A-9C2D-4E8F-B6A1-0D4C7E2F9A53}");

        public BordersPreset()
        {
            Component = ComponentGuid;
        }

        public BordersPreset(WAFramework.Preset fromPreset) : base(fromPreset)
        {
            Component = ComponentGuid;
            BordersPreset p = fromPreset as BordersPreset;
            BorderStyle = p.BorderStyle;
            BorderWidth = p.BorderWidth;
            BorderUnit = p.BorderUnit;
            BorderColor = p.BorderColor;
        }

        public override void Default()
        {
            BorderStyle = BorderStyle.Solid;
            BorderWidth = 1;
            BorderUnit = BorderUnit.Millimeter;
            BorderColor = "#FF000000";
        }

        public BorderStyle BorderStyle { get; set; }
        public double BorderWidth { get; set; }
        public BorderUnit BorderUnit { get; set; }
        public string BorderColor { get; set; }
    }
}
