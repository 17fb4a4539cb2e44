/*
 * Builds the document information group. InitComponents creates a DocumentInfoComponent, builds
 * its view and wires its modify events. SetEventHandlers attaches the caller's handlers to the
 * preset picker and the header's add and remove buttons.
 */
using System.Windows;
using NovaPDFComponent.DocumentInfoComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The document information settings (DocumentInfoComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class DocumentInfoGroup : NovaWork
    {
        public DocumentInfoGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new DocumentInfoComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            // When enableManagement is false, the picker's manage button is collapsed rather than
            // hidden.
            DocumentInfoSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        /// <summary>
        /// Each call adds the handlers again, because += does not replace the earlier ones.
        /// </summary>
        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            DocumentInfoSelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
