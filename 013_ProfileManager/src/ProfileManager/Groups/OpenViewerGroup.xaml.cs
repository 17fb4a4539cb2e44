/*
 * Hosts an OpenViewerComponent. InitComponents creates it and builds its view, then forwards its
 * pre-modify, post-modify and changed-value events to the base handlers, with IsAppChanging raised
 * until the wiring is done. SetEventHandlers wires the header's add and remove buttons.
 */
using System.Windows;
using NovaPDFComponent.OpenViewerComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The open-in-viewer settings (OpenViewerComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class OpenViewerGroup : NovaWork
    {
        public OpenViewerGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new OpenViewerComponent();
            RootComponent.InitView();
            // Subscribing after InitView keeps events raised while the view is built from reaching
            // these handlers.
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            RootComponent.ChangedValueEvent += ChangedValueHandler;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
