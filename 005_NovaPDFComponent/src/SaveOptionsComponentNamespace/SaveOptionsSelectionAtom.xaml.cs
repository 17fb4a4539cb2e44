using WAFramework;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    /// <summary>Save presets of the page; its events come from SelectionAtom.</summary>
    public partial class SaveOptionsSelectionAtom : SelectionAtom
    {
        public SaveOptionsSelectionAtom()
        {
            InitializeComponent();
        }
    }
}
