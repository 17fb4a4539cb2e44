using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SecurityComponentNamespace
{
    /// <summary>
    /// Interaction logic for DisablePasswordsAtom.xaml
    /// </summary>
    public partial class DisablePasswordsAtom : Atom
    {
        /// <summary>
        /// This constructor will initialize also the design components of the control
        /// </summary>
        public DisablePasswordsAtom()
        {
            // The two check boxes bind to the data context's password change settings, and no
            // other logic is needed here.
            InitializeComponent();
        }
    }

}
