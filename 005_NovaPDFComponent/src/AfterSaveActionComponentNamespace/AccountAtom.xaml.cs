/*
 * Code-behind for an Atom view whose content comes from its XAML, plus a binding converter that
 * maps a RunType value to one bool per option named by the converter parameter, and back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WAFramework;

namespace NovaPDFComponent.AfterSaveActionComponentNamespace
{
    /// <summary>
    /// Interaction logic for AccountAtom.xaml
    /// </summary>
    public partial class AccountAtom : Atom
    {
        public AccountAtom()
        {
            // Loads the controls declared in the matching XAML.
            InitializeComponent();
        }
    }
    public class RunAsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or unset source value reads as false for every option.
            if (value != null && value != DependencyProperty.UnsetValue)
            {
                // Matching is case-sensitive: value Minimized with parameter "minimized" gives
                // true, with "hidden" gives false.
                if (
                    (((RunType)value) == RunType.Normal && parameter.ToString().Equals("normal")) ||
                    (((RunType)value) == RunType.Minimized && parameter.ToString().Equals("minimized")) ||
                    (((RunType)value) == RunType.Hidden && parameter.ToString().Equals("hidden"))
                    )
                {
                    return true;
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a true value yields its option's RunType; false returns UnsetValue, so WPF
            // leaves the source unchanged when an option is cleared.
            if ((bool)value && parameter.ToString() == "minimized")
            {
                return RunType.Minimized;
            }
            if ((bool)value && parameter.ToString() == "hidden")
            {
                return RunType.Hidden;
            }
            if ((bool)value && parameter.ToString() == "normal")
            {
                return RunType.Normal;
            }
            return DependencyProperty.UnsetValue;
        }


    }
}
