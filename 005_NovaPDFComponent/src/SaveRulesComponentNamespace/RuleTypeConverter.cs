/*
 * Converts between RuleType values and their display text, both ways, for WPF bindings. The text
 * for each rule type is looked up in saverulesresources.xaml under a fixed key. Convert and
 * ConvertBack use the same four keys, so a value round-trips as long as the four resource strings
 * differ from each other.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Resources;
using System.Windows;

namespace NovaPDFComponent.SaveRulesComponentNamespace
{
    public class RuleTypeConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                // A new ResourceDictionary is built and loaded from the pack URI on every call;
                // nothing is cached between conversions.
                ResourceDictionary resources = new ResourceDictionary();
                resources.Source = new Uri("/NovaPDFComponent;component/SaveRulesComponent/saverulesresources.xaml", UriKind.Relative);

                // value must be a RuleType here; a RuleType outside these four cases falls through
                // to the empty string below.
                switch ((RuleType)value)
                {
                    case RuleType.RemoveAtBeginning: return resources["RemoveAtBeginningRule"].ToString();
                    case RuleType.RemoveAtEnd: return resources["RemoveAtEndRule"].ToString();
                    case RuleType.RemoveAll: return resources["RemoveAllRule"].ToString();
                    case RuleType.UseRegularExpression: return resources["UseRegularExprRule"].ToString();
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                ResourceDictionary resources = new ResourceDictionary();
                resources.Source = new Uri("/NovaPDFComponent;component/SaveRulesComponent/saverulesresources.xaml", UriKind.Relative);

                // value as string is null for non-string input, and null matches none of the
                // resource texts.
                if (value as string == resources["RemoveAtBeginningRule"].ToString())
                {
                    return RuleType.RemoveAtBeginning;
                }

                if (value as string == resources["RemoveAtEndRule"].ToString())
                {
                    return RuleType.RemoveAtEnd;

                }

                if (value as string == resources["RemoveAllRule"].ToString())
                {
                    return RuleType.RemoveAll;
                }

                if (value as string == resources["UseRegularExprRule"].ToString())
                {
                    return RuleType.UseRegularExpression;
                }

            }

            // When nothing matches, UnsetValue is returned, which a WPF binding treats as no value
            // produced, so the bound source is left unchanged.
            return DependencyProperty.UnsetValue;
        }
    }
}
