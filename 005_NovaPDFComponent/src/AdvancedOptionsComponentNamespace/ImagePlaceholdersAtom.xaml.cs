/*
 * Code-behind for the image-placeholders atom; the constructor only calls InitializeComponent, so
 * all of its content and bindings come from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for ImagePlaceholdersAtom.xaml
    /// </summary>
    public partial class ImagePlaceholdersAtom : Atom
    {
        public ImagePlaceholdersAtom()
        {
            InitializeComponent();
        }
    }
}
