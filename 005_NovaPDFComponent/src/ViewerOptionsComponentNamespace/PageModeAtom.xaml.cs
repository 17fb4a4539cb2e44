using NovaPDFUtils;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for PageModeAtom.xaml
    /// </summary>
    public partial class PageModeAtom
    {
        public PageModeAtom()
        {
            // Builds the label and combo box from the XAML; both named fields stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
