using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SecurityComponentNamespace
{
    /// <summary>
    /// Interaction logic for PermissionsAtom.xaml
    /// </summary>
    public partial class PermissionsAtom : Atom
    {
        /// <summary>
        /// This constructor will initialize also the design components of the control
        /// </summary>
        public PermissionsAtom()
        {
            // Each check box binds to one reader permission flag on the data context, with no
            // logic of its own.
            InitializeComponent();
        }
    }
}
