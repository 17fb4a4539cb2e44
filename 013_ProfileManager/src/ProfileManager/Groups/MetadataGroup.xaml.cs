/*
 * Hosts a MetadataComponent. This is the fullest wiring among these groups: pre-modify,
 * post-modify and changed-value events, global value updates, and a preset selector whose manage
 * button follows enableManagement. SetEventHandlers connects preset changes and the header's add
 * and remove clicks to the handlers supplied by the caller.
 */
namespace ProfileManager.Groups {
    using System.Windows;
    using System.Windows.Controls;
    using NovaPDFComponent.MetadataComponentNamespace;
    using WAFramework;

    public partial class MetadataGroup : NovaWork {
        public MetadataGroup() {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement) {
            IsAppChanging   = true;
            RootComponent   = new MetadataComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent        += PreModifyHandler;
            RootComponent.PostModifyEvent       += PostModifyValue;
            RootComponent.ChangedValueEvent     += ChangedValueHandler;
            // The component itself subscribes to the shared WafGlobalInformation.Instance. This
            // handler stays attached after the group is set up.
            WafGlobalInformation.Instance.ValuesUpdated += RootComponent.GlobalInformationUpdated;
            // Manage button of preset selection
            MetadataSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove) {
            // Changes of metadata preset go to the caller's select handler.
            MetadataSelectionAtom.PresetSelectionChanged    += select;
            GroupHeader.AddButtonClick                      += add;
            GroupHeader.RemoveButtonClick                   += remove;
        }
    }
}
