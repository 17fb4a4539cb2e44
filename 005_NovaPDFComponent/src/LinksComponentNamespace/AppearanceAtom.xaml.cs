/*
 * Code-behind for AppearanceAtom, a WAFramework.Atom whose constructor only loads its XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.LinksComponentNamespace
{
    /// <summary>
    /// Interaction logic for AppearanceAtom.xaml
    /// </summary>
    public partial class AppearanceAtom : WAFramework.Atom
    {

        public AppearanceAtom()
        {
            InitializeComponent();
        }
    }
}
