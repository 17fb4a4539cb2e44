/*
 * Code-behind for a XAML-defined Atom control; its constructor only builds the controls declared
 * in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.ContentCompressionComponentNamespace
{
    /// <summary>
    /// Interaction logic for IndexedImagesAtom.xaml
    /// </summary>
    public partial class IndexedImagesAtom : Atom
    {
        public IndexedImagesAtom()
        {
            InitializeComponent();
        }
    }
}
