/*
 * Hosts a SaveRulesComponent with a preset selector. It forwards pre-modify, post-modify and
 * changed-value events but does not subscribe to global value updates. InitComponents sets the
 * manage button's visibility from enableManagement. SetEventHandlers sends preset changes and the
 * header's add and remove clicks to the caller's handlers.
 */
namespace ProfileManager.Groups {
    using System.Windows;
    using System.Windows.Controls;
    using NovaPDFComponent.SaveRulesComponentNamespace;
    using WAFramework;
    /// <summary>
    /// Interaction logic for SaveRulesGroup.xaml
    /// </summary>
    public partial class SaveRulesGroup : NovaWork {
        public SaveRulesGroup() {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement) {
            IsAppChanging   = true;
            // Each call replaces RootComponent with a new instance. Handlers attached to an
            // earlier instance are not removed here.
            RootComponent   = new SaveRulesComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent    += PreModifyHandler;
            RootComponent.PostModifyEvent   += PostModifyValue;
            RootComponent.ChangedValueEvent += ChangedValueHandler;
            // Manage button of preset selection
            SaveRulesSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove) {
            // Repeat calls stack the handlers, so one selection change would invoke select once
            // for each call.
            SaveRulesSelectionAtom.PresetSelectionChanged   += select;
            GroupHeader.AddButtonClick                      += add;
            GroupHeader.RemoveButtonClick                   += remove;
        }
    }
}
