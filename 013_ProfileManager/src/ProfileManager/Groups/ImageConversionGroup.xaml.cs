/*
 * Builds the image conversion group. InitComponents creates the component, builds its view and
 * subscribes the pre- and post-modify handlers. SetEventHandlers connects the caller's select, add
 * and remove handlers to the picker and the header.
 */
using System.Windows;
using NovaPDFComponent.ImageConversionComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The image conversion settings (ImageConversionComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class ImageConversionGroup : NovaWork
    {
        public ImageConversionGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            // The flag is held true from the component's creation until its handlers and button
            // visibility are set.
            IsAppChanging = true;
            RootComponent = new ImageConversionComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            // Without management, the manage button is collapsed, so it takes no space in the
            // layout.
            ImageConversionSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            ImageConversionSelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
