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
}
