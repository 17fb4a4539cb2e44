using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.LinksComponentNamespace
{
    /// <summary>
    /// Interaction logic for FileDetectionAtom.xaml
    /// </summary>
    public partial class FileDetectionAtom : WAFramework.Atom
    {
        /// <summary>
        /// The checkboxes bind DetectFileNamesView, CheckFileExistsView and DetectPhoneLinksView.
        /// Nothing else happens here.
        /// </summary>
        public FileDetectionAtom()
        {
            InitializeComponent();
        }
    }
}
