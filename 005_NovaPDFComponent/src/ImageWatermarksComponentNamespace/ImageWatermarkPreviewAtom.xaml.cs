/*
 * Code-behind for an Atom whose preview button asks the bound ImageWatermarksComponent to refresh
 * its image details.
 */
namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    using System.Windows;
    using System.Windows.Controls;
    using NovaPDFUtils;
    using WAFramework;

    /// <summary>
    /// Interaction logic for ImageWatermarkPreviewAtom.xaml
    /// </summary>
    public partial class ImageWatermarkPreviewAtom : Atom
    {
        public ImageWatermarkPreviewAtom()
        {
            InitializeComponent();
        }

        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // A click is ignored while no DataContext is set; otherwise the component's
            // UpdateImageDetails is called with true.
            if (DataContext != null)
            {
                (DataContext as ImageWatermarksComponent).UpdateImageDetails(( true));
            }
        }
    }
}
