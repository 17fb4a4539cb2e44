/*
 * Code-behind for an Atom with no behaviour of its own; its constructor loads the matching XAML
 * markup and nothing more.
 */
namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    using System.Windows;
    using System.Windows.Controls;
    using WAFramework;

    /// <summary>
    /// Interaction logic for ImageWatermarksVisibilityAtom.xaml
    /// </summary>
    public partial class ImageWatermarksVisibilityAtom : Atom
    {
        public ImageWatermarksVisibilityAtom()
        {
            InitializeComponent();
        }
    }
}
