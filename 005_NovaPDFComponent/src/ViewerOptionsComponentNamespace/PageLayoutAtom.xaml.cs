/*
 * Code-behind for the PageLayoutAtom view, a WAFramework Atom whose constructor only loads its
 * XAML markup through InitializeComponent.
 */
using System.Windows;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for PageLayoutAtom.xaml
    /// </summary>
    public partial class PageLayoutAtom : Atom
    {
        public PageLayoutAtom()
        {
            this.InitializeComponent();
        }
    }
}
