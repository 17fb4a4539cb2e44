/*
 * Code-behind for an Atom whose entire content comes from its XAML markup; the constructor just
 * loads that markup through InitializeComponent.
 */
namespace NovaPDFComponent.ImageDownsamplingComponentNamespace
{
    using System.Windows.Controls;
    using WAFramework;

    /// <summary>
    /// Interaction logic for DownsampleHighColorImagesAtom.xaml
    /// </summary>
    public partial class DownsampleHighColorImagesAtom : Atom
    {
        public DownsampleHighColorImagesAtom()
        {
            InitializeComponent();
        }
    }
}
