using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SecurityComponentNamespace
{
    /// <summary>
    /// Interaction logic for EncryptionLevelAtom.xaml
    /// </summary>
    public partial class EncryptionLevelAtom : Atom
    {
        /// <summary>
        /// This constructor will initialize also the design components of the control
        /// </summary>
        public EncryptionLevelAtom()
        {
            // The combo box takes its choices from EncryptionLevels and binds the selected one to
            // EncryptionLevel.
            InitializeComponent();
        }
    }
}
