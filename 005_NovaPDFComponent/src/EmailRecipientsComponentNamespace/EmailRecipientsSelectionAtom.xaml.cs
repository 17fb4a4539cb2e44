using WAFramework;

namespace NovaPDFComponent.EmailRecipientsComponentNamespace
{
    /// <summary>Recipient presets of the page; its events come from SelectionAtom.</summary>
    public partial class EmailRecipientsSelectionAtom : SelectionAtom
    {
        public EmailRecipientsSelectionAtom()
        {
            InitializeComponent();
        }
    }
}
