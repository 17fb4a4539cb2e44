/*
 * Code-behind for the name atom that only loads its XAML markup.
 */
using System.Windows.Controls;
using WAFramework;


namespace NovaPDFComponent.LayoutComponentNamespace
{
    public partial class NameAtom : Atom
    {
        public NameAtom()
        {
            InitializeComponent();
        }
    }
}
