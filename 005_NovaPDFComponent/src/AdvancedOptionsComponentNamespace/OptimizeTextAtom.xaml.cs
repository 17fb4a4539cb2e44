/*
 * Code-behind for the optimize-text atom; the constructor only calls InitializeComponent, so all
 * of its content and bindings come from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for OptimizeTextAtom.xaml
    /// </summary>
    public partial class OptimizeTextAtom : Atom
	{
        public OptimizeTextAtom()
        {
            InitializeComponent();
        }
    }
}
