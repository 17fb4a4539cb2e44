/*
 * Code-behind for a view that only loads its XAML-defined content in its constructor.
 */
using System.Windows;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    /// <summary>
    /// Interaction logic for UseIndividualAccountsAtom.xaml
    /// </summary>
    public partial class UseIndividualAccountsAtom
    {
        public UseIndividualAccountsAtom()
        {
            InitializeComponent();
        }
    }
}
