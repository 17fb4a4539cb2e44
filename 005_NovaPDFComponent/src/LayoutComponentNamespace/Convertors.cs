using System;
using System.Globalization;
using System.Windows.Data;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Unit arithmetic of the layout page. Form sizes are in thousandths of a millimetre, screen
    /// sizes in device-independent pixels (96 per inch), anchors either in a MeasurementUnit or as
    /// a fraction of the form.
    /// </summary>
    public static class Convertors
    {
        public static double MillimetersToDIP(double millimeters)
        {
            return millimeters / 25.4 * 96;
        }

        public static double DIPToMillimeters(double dip)
        {
            return dip * 25.4 / 96;
        }

        public static double UnitToDIP(MeasurementUnit unit, double value)
        {
            return MillimetersToDIP(value * MillimetersPer(unit));
        }

        public static double ConvertValueInUnit(MeasurementUnit fromUnit, MeasurementUnit toUnit, double value)
        {
            double millimeters = value * MillimetersPer(fromUnit);
            return millimeters / MillimetersPer(toUnit);
        }

        /// <summary>A fraction of the form (0.5 = the middle) as an offset in the unit.</summary>
        public static double PercentToOffset(MeasurementUnit unit, double fraction, double formSize)
        {
            return fraction * formSize / 1000 / MillimetersPer(unit);
        }

        /// <summary>An offset in the unit as a fraction of the form.</summary>
        public static double OffsetToPercent(MeasurementUnit unit, double offset, double formSize)
        {
            return 1000 * offset * MillimetersPer(unit) / formSize;
        }

        /// <summary>An anchor's value (percent or offset in the unit) as a fraction of the form.</summary>
        public static double GetAnchorValue(bool isPercent, double value, double formSize, MeasurementUnit unit)
        {
            return isPercent ? value / 100 : OffsetToPercent(unit, value, formSize);
        }

        /// <summary>A distance on the screen (DIP) in an anchor's terms: percent of the form or the unit.</summary>
        public static double GetConvertedAnchorValue(double dip, bool isPercent, MeasurementUnit unit, double formSize)
        {
            double millimeters = DIPToMillimeters(dip);
            return isPercent ? 100 * OffsetToPercent(MeasurementUnit.Millimeter, millimeters, formSize)
                             : ConvertValueInUnit(MeasurementUnit.Millimeter, unit, millimeters);
        }

        private static double MillimetersPer(MeasurementUnit unit)
        {
            return unit == MeasurementUnit.Inch ? 25.4 : unit == MeasurementUnit.Centimeter ? 10 : 1;
        }
    }

    /// <summary>
    /// Size of the object (fraction of the form) as shown: percent, or offset in the unit.
    /// Values: size, unit (ComboData), form size, percent flag.
    /// </summary>
    public class PercentageToUnitObjectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double size = System.Convert.ToDouble(values[0]);
            return (bool)values[3] ? size * 100 : Convertors.PercentToOffset((MeasurementUnit)((ComboData)values[1]).Index, size, System.Convert.ToDouble(values[2]));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Extent of the rotated, stretched object along one axis, as shown (the page's own
    /// GetSizeControlValue). Values: size, unit, form size, percent flag, other size, rotation,
    /// rotation stretch, stretch, other form size; the rest only trigger a new value.
    /// </summary>
    public class PercentageToUnitBoundingConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double size = System.Convert.ToDouble(values[0]), formSize = System.Convert.ToDouble(values[2]);
            double otherSize = System.Convert.ToDouble(values[4]), formOtherSize = System.Convert.ToDouble(values[8]);
            double radians = System.Convert.ToDouble(values[5]) * Math.PI / 180;
            double stretch = System.Convert.ToDouble(values[6]) * System.Convert.ToDouble(values[7]);
            if ((bool)values[3])
                return (Math.Abs(Math.Cos(radians)) * size * formSize + Math.Abs(Math.Sin(radians)) * otherSize * formOtherSize) * stretch / formSize * 100;
            MeasurementUnit unit = (MeasurementUnit)((ComboData)values[1]).Index;
            return (Math.Abs(Math.Cos(radians)) * Convertors.PercentToOffset(unit, size, formSize)
                 + Math.Abs(Math.Sin(radians)) * Convertors.PercentToOffset(unit, otherSize, formOtherSize)) * stretch;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
