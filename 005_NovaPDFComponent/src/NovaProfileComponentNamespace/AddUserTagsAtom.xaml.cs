using WAFramework;


namespace NovaPDFComponent.NovaProfileComponentNamespace
{
    /// <summary>
    /// Interaction logic for AddUserTagsAtom.xaml
    /// </summary>
    public partial class AddUserTagsAtom : Atom
    {
        public AddUserTagsAtom()
        {
            // Loads the XAML; without it the AddUserTagsCheckBox is never created.
            InitializeComponent();
        }
    }
}
