/*
 * Code-behind for the ignore-white-rectangles atom; its constructor only calls
 * InitializeComponent, so all of its content and bindings come from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for IgnoreWhiteRectanglesAtom.xaml
    /// </summary>
    public partial class IgnoreWhiteRectanglesAtom : Atom
    {
        public IgnoreWhiteRectanglesAtom()
        {
            InitializeComponent();
        }
    }
}
