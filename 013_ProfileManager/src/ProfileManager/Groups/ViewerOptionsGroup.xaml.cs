/*
 * Hosts a ViewerOptionsComponent. InitComponents creates it, builds its view, relays its pre- and
 * post-modify events to the base handlers and sets the selection atom's manage button from
 * enableManagement, all while IsAppChanging is raised. SetEventHandlers connects preset selection
 * and the header's buttons to the caller's handlers.
 */
using System.Windows;
using NovaPDFComponent.ViewerOptionsComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The viewer options settings (ViewerOptionsComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class ViewerOptionsGroup : NovaWork
    {
        public ViewerOptionsGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new ViewerOptionsComponent();
            RootComponent.InitView();
            // This comes after InitView, so events raised while the view is built aren't relayed.
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            ViewerOptionsSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            ViewerOptionsSelectionAtom.PresetSelectionChanged += select;
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
