/*
 * Code-behind for a WAFramework Atom whose only work is loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    public partial class SensitivityAtom : Atom
    {
        public SensitivityAtom()
        {
            InitializeComponent();
        }
    }
}
