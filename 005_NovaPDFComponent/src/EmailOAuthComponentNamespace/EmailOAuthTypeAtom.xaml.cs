using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    /// <summary>
    /// Interaction logic for EmailOAuthTypeAtom.xaml
    /// </summary>
    public partial class EmailOAuthTypeAtom : WAFramework.Atom
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EmailOAuthTypeAtom()
        {
            // Loads the email provider selection layout.
            InitializeComponent();
        }
    }
}
