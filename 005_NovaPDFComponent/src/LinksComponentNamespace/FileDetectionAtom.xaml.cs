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
        /// The two checkboxes bind DetectFileNamesView and CheckFileExistsView. Nothing else
        /// happens here.
        /// </summary>
        public FileDetectionAtom()
        {
            InitializeComponent();
        }
    }
}
