/*
 * Code-behind for a WPF Atom whose constructor only loads its markup through InitializeComponent;
 * it adds no state or logic.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;


namespace NovaPDFComponent.ContentCompressionComponentNamespace
{
    /// <summary>
    /// Interaction logic for HighColorImagesAtom.xaml
    /// </summary>
    public partial class HighColorImagesAtom : Atom
    {
        public HighColorImagesAtom()
        {
            InitializeComponent();
        }
    }
}
