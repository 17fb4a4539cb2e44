using WAFramework;

namespace NovaPDFComponent.AfterSaveDeleteComponentNamespace
{
    /// <summary>Account that reaches the file to delete; the XAML binds the page's views.</summary>
    public partial class AccountAtom : Atom
    {
        public AccountAtom()
        {
            InitializeComponent();
        }
    }
}
