/*
 * Code-behind for a WPF Atom; the constructor calls InitializeComponent to build it from markup,
 * and nothing else runs here.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.FontsComponentNamespace
{
    /// <summary>
    /// Interaction logic for ForceEmbeddingOfProtectedFontsAtom.xaml
    /// </summary>
    public partial class ForceEmbeddingOfProtectedFontsAtom : Atom
    {
        public ForceEmbeddingOfProtectedFontsAtom()
        {
            InitializeComponent();
        }
    }
}
