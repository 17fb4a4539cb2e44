/*
 * Builds the bookmarks group. InitComponents creates its BookmarksComponent and routes the modify
 * events to NovaWork's handlers. SetEventHandlers hooks the caller's select, add and remove
 * handlers to the preset picker and the header buttons.
 */
using System.Windows;
using NovaPDFComponent.BookmarksComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The bookmarks settings (BookmarksComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class BookmarksGroup : NovaWork
    {
        public BookmarksGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new BookmarksComponent();
            RootComponent.InitView();
            // The handlers are subscribed only after InitView, so nothing the component raises
            // while it builds its view reaches them.
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            // When management is off, the manage button is collapsed.
            BookmarksSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            BookmarksSelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
