/*
 * Code-behind for the correct-fill-colors atom; its constructor only calls InitializeComponent, so
 * all of its content and bindings live in its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for CorrectFillColorsAtom.xaml
    /// </summary>
    public partial class CorrectFillColorsAtom : Atom
    {
        public CorrectFillColorsAtom()
        {
            InitializeComponent();
        }
    }
}
