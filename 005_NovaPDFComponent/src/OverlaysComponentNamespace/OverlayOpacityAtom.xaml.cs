/*
 * Code-behind for an overlay opacity atom that only loads its XAML content and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.OverlaysComponentNamespace
{
    /// <summary>
    /// Interaction logic for OverlayOpacityAtom.xaml
    /// </summary>
    public partial class OverlayOpacityAtom : WAFramework.Atom
    {
        public OverlayOpacityAtom()
        {
            InitializeComponent();
        }
    }
}
