/*
 * Hosts an AfterSaveCopyComponent in a group panel. InitComponents creates the component, builds
 * its view, sends its pre-modify, post-modify and changed-value events to the group's handlers,
 * and subscribes it to global value updates. SetEventHandlers connects the header's add and remove
 * buttons.
 */
namespace ProfileManager.Groups {
    using System.Windows;
    using NovaPDFComponent.AfterSaveCopyComponentNamespace;
    using WAFramework;
    /// <summary>
    /// Interaction logic for AfterSaveCopyGroup.xaml
    /// </summary>
    public partial class AfterSaveCopyGroup : NovaWork {
        public AfterSaveCopyGroup() {
            InitializeComponent();
        }

        /// <summary>
        /// IsAppChanging is true only while the component is built and wired. enableManagement is
        /// ignored because this group has no preset selector.
        /// </summary>
        public override void InitComponents(bool enableManagement) {
            IsAppChanging   = true;
            RootComponent   = new AfterSaveCopyComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent    += PreModifyHandler;
            RootComponent.PostModifyEvent   += PostModifyValue;
            RootComponent.ChangedValueEvent += ChangedValueHandler;
            WafGlobalInformation.Instance.ValuesUpdated += RootComponent.GlobalInformationUpdated;
            IsAppChanging = false;
        }

        /// <summary>
        /// The select handler goes unused here. Handlers are combined with +=, so a second call
        /// makes each click run them twice.
        /// </summary>
        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove) {
            GroupHeader.AddButtonClick      += add;
            GroupHeader.RemoveButtonClick   += remove;
        }
    }
}
