using WAFramework;

namespace NovaPDFComponent.MetadataComponentNamespace
{
    /// <summary>Custom property presets of the page; its events come from SelectionAtom.</summary>
    public partial class MetadataSelectionAtom : SelectionAtom
    {
        public MetadataSelectionAtom()
        {
            InitializeComponent();
        }
    }
}
