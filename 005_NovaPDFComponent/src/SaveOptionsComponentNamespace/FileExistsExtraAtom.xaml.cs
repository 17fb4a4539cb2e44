using WAFramework;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    /// <summary>When the file exists: the existing PDF's password and the page to insert at; the XAML binds the page's views.</summary>
    public partial class FileExistsExtraAtom : Atom
    {
        public FileExistsExtraAtom()
        {
            InitializeComponent();
        }
    }
}
