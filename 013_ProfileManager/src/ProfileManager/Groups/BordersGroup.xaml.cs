/*
 * Hosts a BordersComponent with a preset selector. Unlike most of these groups, it forwards only
 * pre-modify and post-modify events. It has no changed-value handler and no global-update
 * subscription. InitComponents also shows or hides the selector's manage button, and
 * SetEventHandlers connects preset selection changes and the header's add and remove buttons.
 */
namespace ProfileManager.Groups {
    using System.Windows;
    using System.Windows.Controls;
    using NovaPDFComponent.BordersComponentNamespace;
    using WAFramework;
    /// <summary>
    /// Interaction logic for BordersGroup.xaml
    /// </summary>
    public partial class BordersGroup : NovaWork {
        public BordersGroup() {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement) {
            // The group stays marked as app-changing from component creation until the button
            // visibility is set. The flag is cleared only in the last step.
            IsAppChanging   = true;
            RootComponent   = new BordersComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent    += PreModifyHandler;
            RootComponent.PostModifyEvent   += PostModifyValue;
            // Manage button of preset selection
            BorderSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            // If an earlier step throws, this reset is never reached.
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove) {
            // Each change of border preset is passed to the caller's select handler.
            BorderSelectionAtom.PresetSelectionChanged      += select;
            GroupHeader.AddButtonClick                      += add;
            GroupHeader.RemoveButtonClick                   += remove;
        }
    }
}
