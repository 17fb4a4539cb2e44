/*
 * Code-behind for the measurement unit atom: it loads its XAML, and its combo box selection
 * handler is empty, so a selection change runs no code here.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using WAFramework;


namespace NovaPDFComponent.LayoutComponentNamespace
{
    public partial class MeasurementUnitAtom : Atom
    {
        public MeasurementUnitAtom()
        {
            InitializeComponent();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
