using WAFramework;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
    /// <summary>
    /// Interaction logic for DocumentAuthorAtom.xaml
    /// </summary>
    public partial class DocumentAuthorAtom : Atom
    {
        public DocumentAuthorAtom()
        {
            InitializeComponent();
        }
    }
}
