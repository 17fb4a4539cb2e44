/*
 * Code-behind for the FullScreenAtom view, a WAFramework Atom whose constructor only loads its
 * XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for FullScreenAtom.xaml
    /// </summary>
    public partial class FullScreenAtom : Atom
    {
        public FullScreenAtom()
        {
            InitializeComponent();
        }
    }
}
