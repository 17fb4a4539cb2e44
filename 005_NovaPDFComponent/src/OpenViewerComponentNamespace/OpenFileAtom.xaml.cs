namespace NovaPDFComponent.OpenViewerComponentNamespace
{
    /// <summary>
    /// Interaction logic for OpenFileAtom.xaml
    /// </summary>
    public partial class OpenFileAtom
    {
        /// <summary>
        /// The saved PDF or a custom file; the code-behind only loads the XAML.
        /// </summary>
        public OpenFileAtom()
        {
            InitializeComponent();
        }
    }
}
