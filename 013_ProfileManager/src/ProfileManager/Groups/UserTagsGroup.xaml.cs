/*
 * Hosts a UserTagsComponent with a preset selector. It routes pre-modify, post-modify and
 * changed-value events to the group but does not subscribe to global value updates. InitComponents
 * shows or hides the selector's manage button according to enableManagement. SetEventHandlers
 * connects preset changes and the header's add and remove buttons.
 */
using System.Windows;

namespace ProfileManager.Groups {
    using System.Windows.Controls;
    using NovaPDFComponent.UserTagsComponentNamespace;
    using WAFramework;

    /// <summary>
    /// Interaction logic for UserTagsGroup.xaml
    /// </summary>
    public partial class UserTagsGroup : NovaWork {
        public UserTagsGroup() {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement) {
            IsAppChanging   = true;
            // The component is created and its view initialised before any event is attached. This
            // order keeps setup-time changes away from the group's handlers.
            RootComponent   = new UserTagsComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent    += PreModifyHandler;
            RootComponent.PostModifyEvent   += PostModifyValue;
            RootComponent.ChangedValueEvent += ChangedValueHandler;
            // Manage button of preset selection
            UserTagsSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            // IsAppChanging returns to false only after the visibility change, which keeps that
            // change inside the app-changing window too.
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove) {
            // Tag preset changes go to the caller's select handler, and the header buttons go to
            // add and remove.
            UserTagsSelectionAtom.PresetSelectionChanged    += select;
            GroupHeader.AddButtonClick                      += add;
            GroupHeader.RemoveButtonClick                   += remove;
        }
    }
}
