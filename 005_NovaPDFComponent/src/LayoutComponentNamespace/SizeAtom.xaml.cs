/*
 * Code-behind for the size atom; it only loads its XAML, and no size logic runs in this class.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using WAFramework;
using Label = System.Windows.Controls.Label;


namespace NovaPDFComponent.LayoutComponentNamespace
{
    public partial class SizeAtom : Atom
    {
        public SizeAtom()
        {
            InitializeComponent();
        }
    }
}
