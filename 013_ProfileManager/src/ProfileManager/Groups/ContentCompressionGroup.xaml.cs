/*
 * Builds the content compression group. InitComponents creates the component, builds its view and
 * then subscribes the pre- and post-modify handlers. SetEventHandlers connects the caller's select
 * handler to the preset picker and the add and remove handlers to the header.
 */
using System.Windows;
using NovaPDFComponent.ContentCompressionComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The content compression settings (ContentCompressionComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class ContentCompressionGroup : NovaWork
    {
        public ContentCompressionGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            // The flag stays true through the whole setup and is cleared only once the component
            // is built and wired.
            IsAppChanging = true;
            RootComponent = new ContentCompressionComponent();
            RootComponent.InitView();
            // These handlers are subscribed after InitView, so events raised while the view is
            // built go unhandled.
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            ContentCompressionSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            ContentCompressionSelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
