/*
 * Code-behind for the optimize-image-sequences atom; its constructor only calls
 * InitializeComponent, so all of its content and bindings come from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for OptimizeImageSequencesAtom.xaml
    /// </summary>
    public partial class OptimizeImageSequencesAtom : Atom
    {
        public OptimizeImageSequencesAtom()
        {
            InitializeComponent();
        }
    }
}
