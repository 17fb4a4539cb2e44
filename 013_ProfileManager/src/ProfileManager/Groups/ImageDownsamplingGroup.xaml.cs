/*
 * Builds the image downsampling group. InitComponents creates an ImageDownsamplingComponent,
 * builds its view and wires its modify events to NovaWork's handlers. SetEventHandlers hooks the
 * caller's select handler to the preset picker and the add and remove handlers to the header
 * buttons.
 */
using System.Windows;
using NovaPDFComponent.ImageDownsamplingComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The image downsampling settings (ImageDownsamplingComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class ImageDownsamplingGroup : NovaWork
    {
        public ImageDownsamplingGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new ImageDownsamplingComponent();
            RootComponent.InitView();
            // The handlers are subscribed only after InitView, so they see no events from the
            // view's construction.
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            ImageDownsamplingSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        /// <summary>
        /// Calling this twice subscribes each handler twice.
        /// </summary>
        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            ImageDownsamplingSelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
