using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SecurityComponentNamespace
{
    /// <summary>
    /// Interaction logic for EncryptXMPMetadataAtom.xaml
    /// </summary>
    public partial class EncryptXMPMetadataAtom : Atom
    {
        /// <summary>
        /// This constructor will initialize also the design components of the control
        /// </summary>
        public EncryptXMPMetadataAtom()
        {
            // The check box binds to the data context's EncryptXMPMetadata, which decides whether
            // XMP metadata is encrypted.
            InitializeComponent();
        }
    }

}
