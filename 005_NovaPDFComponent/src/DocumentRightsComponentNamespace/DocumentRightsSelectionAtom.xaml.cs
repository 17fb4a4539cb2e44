using WAFramework;

namespace NovaPDFComponent.DocumentRightsComponentNamespace
{
    /// <summary>Copyright presets of the page; its events come from SelectionAtom.</summary>
    public partial class DocumentRightsSelectionAtom : SelectionAtom
    {
        public DocumentRightsSelectionAtom()
        {
            InitializeComponent();
        }
    }
}
