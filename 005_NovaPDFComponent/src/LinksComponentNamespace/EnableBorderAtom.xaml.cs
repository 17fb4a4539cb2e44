/*
 * Code-behind for EnableBorderAtom, a WAFramework.Atom whose constructor only loads its
 * XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.LinksComponentNamespace
{
    /// <summary>
    /// Interaction logic for EnableBorderAtom.xaml
    /// </summary>
    public partial class EnableBorderAtom : WAFramework.Atom
    {
        public EnableBorderAtom()
        {
            InitializeComponent();
        }
    }
}
