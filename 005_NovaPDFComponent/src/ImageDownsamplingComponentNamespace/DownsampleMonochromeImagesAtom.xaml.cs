/*
 * Code-behind for an Atom defined wholly in XAML; its constructor does nothing beyond calling
 * InitializeComponent to build that markup.
 */
namespace NovaPDFComponent.ImageDownsamplingComponentNamespace
{
    using System.Windows.Controls;
    using WAFramework;

    /// <summary>
    /// Interaction logic for DownsampleMonochromeImagesAtom.xaml
    /// </summary>
    public partial class DownsampleMonochromeImagesAtom : Atom
    {
        public DownsampleMonochromeImagesAtom()
        {
            InitializeComponent();
        }
    }
}
