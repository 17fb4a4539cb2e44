/*
 * Code-behind for the correct-line-width atom; the constructor only calls InitializeComponent, so
 * all of its content and bindings come from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for CorrectLineWidthAtom.xaml
    /// </summary>
    public partial class CorrectLineWidthAtom : Atom
    {
        public CorrectLineWidthAtom()
        {
            InitializeComponent();
        }
    }
}
