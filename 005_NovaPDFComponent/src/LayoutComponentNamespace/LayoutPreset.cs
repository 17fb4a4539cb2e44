/*
 * Declares the layout area's enumerations: measurement units, binding targets, border positions,
 * page selections, and the kind of view value a user changed. None sets explicit values, so each
 * member's number is its position from 0, and inserting or reordering members changes the number
 * behind existing names.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    // types of measurement units
    [Serializable]
    public enum MeasurementUnit
    {
        Millimeter,
        Centimeter,
        Inch
    }

    // binding target types
    public enum BindingTargetType
    {
        Object,
        BoundingRectangle
    }

    // border position
    [Serializable]
    public enum BorderPosition
    {
        Exterior,
        Interior,
        Neutral
    }

    // pages options
    [Serializable]
    public enum PagesType
    {
        /// <summary>
        /// First is 0, Range is 2 and Portrait is 8.
        /// </summary>
        First,
        Last,
        Range,
        Odd,
        Even,
        All,
        Form,
        Landscape,
        Portrait
    }

    // identify the type of the variable that was modified
    enum ModifiedValueType
    {
        /// <summary>
        /// Each of the six anchors (left, right, top, bottom, vertical, horizontal) has a Check, a
        /// Value and a Percent member, followed by width, height and rotation. With no access
        /// modifier the enum is internal to its assembly.
        /// </summary>
        UnitView,
        LeftAnchorCheckView,
        RightAnchorCheckView,
        TopAnchorCheckView,
        BottomAnchorCheckView,
        VerticalAnchorCheckView,
        HorizontalAnchorCheckView,
        LeftAnchorValueView,
        RightAnchorValueView,
        TopAnchorValueView,
        BottomAnchorValueView,
        VerticalAnchorValueView,
        HorizontalAnchorValueView,
        LeftAnchorPercentView,
        RightAnchorPercentView,
        TopAnchorPercentView,
        BottomAnchorPercentView,
        VerticalAnchorPercentView,
        HorizontalAnchorPercentView,
        WidthView,
        HeightView,
        RotationView
    }





} // namespace NovaPDFComponent.LayoutComponentNamespace
