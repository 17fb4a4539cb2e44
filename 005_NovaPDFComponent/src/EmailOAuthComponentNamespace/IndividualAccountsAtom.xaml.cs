using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    /// <summary>
    /// Interaction logic for IndividualAccountsAtom.xaml
    /// </summary>
    public partial class IndividualAccountsAtom : WAFramework.Atom
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IndividualAccountsAtom()
        {
            // Loads the account reuse or ask selection layout.
            InitializeComponent();
        }
    }
}
