/*
 * Hosts an ImageWatermarksComponent. InitComponents creates it, builds its view, forwards its pre-
 * and post-modify events to the base handlers, and shows or collapses the selection atom's manage
 * button. SetEventHandlers connects the caller's handlers to preset selection and to the header's
 * add and remove buttons.
 */
using System.Windows;
using NovaPDFComponent.ImageWatermarksComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The image watermarks settings (ImageWatermarksComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class ImageWatermarksGroup : NovaWork
    {
        public ImageWatermarksGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new ImageWatermarksComponent();
            RootComponent.InitView();
            // These handlers are subscribed only after InitView, so events raised while the view
            // is built reach neither handler.
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            // Visible offers the preset management button; Collapsed hides it and frees its layout
            // space.
            ImageWatermarksSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            ImageWatermarksSelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
