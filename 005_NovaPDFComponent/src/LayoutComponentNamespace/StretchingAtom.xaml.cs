/*
 * WPF Atom whose constructor only loads its XAML-defined content; it adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    public partial class StretchingAtom : Atom
    {
        
        public StretchingAtom()
            : base()
        {
            this.InitializeComponent();

        }
    }
}
