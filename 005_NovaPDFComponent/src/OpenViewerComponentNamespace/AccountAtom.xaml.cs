using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.OpenViewerComponentNamespace
{
    /// <summary>
    /// Interaction logic for AccountAtom.xaml
    /// </summary>
    public partial class AccountAtom 
    {
        /// <summary>
        /// Username and password panel; the code-behind only loads the XAML.
        /// </summary>
        public AccountAtom()
        {
            InitializeComponent();
        }
    }
}
