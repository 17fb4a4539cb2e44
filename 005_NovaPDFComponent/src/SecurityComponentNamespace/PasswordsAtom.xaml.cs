using WAFramework;

namespace NovaPDFComponent.SecurityComponentNamespace
{
    /// <summary>
    /// Interaction logic for PasswordsAtom.xaml
    /// </summary>
    public partial class PasswordsAtom : Atom
    {
        /// <summary>
        /// The owner and user password boxes bind to the page's password views through
        /// PasswordBinding; the page keeps them encrypted in the preset.
        /// </summary>
        public PasswordsAtom()
        {
            InitializeComponent();
        }
    }
}
