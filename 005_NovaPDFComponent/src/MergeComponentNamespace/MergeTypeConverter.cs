/*
 * Two-way converter between MergeType and one radio button's bool state, with the
 * ConverterParameter naming the button's option.
 */
using System;
using System.Windows.Data;

namespace NovaPDFComponent.MergeComponentNamespace
{
	public class MergeTypeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Convert returns true only when value matches the parameter, so InsertAtPage with
			// "InsertPage" gives true. Null or UnsetValue gives false.
			if (value != null && value != System.Windows.DependencyProperty.UnsetValue)
				if (((MergeType)value == MergeType.AppendAtTheEnd && (string)parameter == "AppendEnd") || (((MergeType)value == MergeType.InsertAtTheBeginning && (string)parameter == "InsertBeginning")) || (((MergeType)value == MergeType.InsertAtPage && (string)parameter == "InsertPage")))
					return true;
			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((bool)value && (string)parameter == "InsertBeginning")
				return MergeType.InsertAtTheBeginning;
			else
				if ((bool)value && (string)parameter == "InsertPage")
				return MergeType.InsertAtPage;
			// Any other case, including false, falls back to AppendAtTheEnd.
			return MergeType.AppendAtTheEnd;
		}
	}
}
