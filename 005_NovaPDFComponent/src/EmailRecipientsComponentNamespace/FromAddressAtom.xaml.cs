using WAFramework;

namespace NovaPDFComponent.EmailRecipientsComponentNamespace
{
    /// <summary>Sender address; the XAML binds the page's view.</summary>
    public partial class FromAddressAtom : Atom
    {
        public FromAddressAtom()
        {
            InitializeComponent();
        }
    }
}
