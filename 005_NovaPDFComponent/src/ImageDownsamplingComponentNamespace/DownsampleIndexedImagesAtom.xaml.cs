/*
 * Code-behind for an Atom with no logic of its own; the constructor only loads the matching XAML
 * markup through InitializeComponent.
 */
namespace NovaPDFComponent.ImageDownsamplingComponentNamespace
{
    using System.Windows.Controls;
    using WAFramework;

    /// <summary>
    /// Interaction logic for DownsampleIndexedImagesAtom.xaml
    /// </summary>
    public partial class DownsampleIndexedImagesAtom : Atom
    {
        public DownsampleIndexedImagesAtom()
        {
            InitializeComponent();
        }
    }
}
