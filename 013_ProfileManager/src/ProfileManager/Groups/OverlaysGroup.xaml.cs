/*
 * Hosts an OverlaysComponent. InitComponents creates it, builds its view and forwards its pre- and
 * post-modify events to the base handlers, all with IsAppChanging raised. SetEventHandlers
 * connects the caller's handlers to the selection atom's preset changes and to the header's add
 * and remove buttons.
 */
using System.Windows;
using NovaPDFComponent.OverlaysComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The overlays settings (OverlaysComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class OverlaysGroup : NovaWork
    {
        public OverlaysGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new OverlaysComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            // Visible offers the preset management button; Collapsed hides it and takes it out of
            // the layout.
            OverlaysSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            OverlaysSelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
