/*
 * Code-behind for the merge group. InitComponents creates a MergeComponent, wires its pre-modify,
 * post-modify and changed-value events, subscribes it to the shared WafGlobalInformation updates,
 * and sets the manage button's visibility from enableManagement. SetEventHandlers attaches the
 * caller's handlers to preset selection changes and to the header's add and remove buttons.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFComponent;
using NovaPDFComponent.MergeComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>
    /// Interaction logic for MergeGroup.xaml
    /// </summary>
    public partial class MergeGroup : NovaWork
    {

        public MergeGroup()
        {
            InitializeComponent();
        }

        #region Public

        public override void InitComponents(bool enableManagement)
        {
            // IsAppChanging stays true for the whole setup and is cleared only after every
            // subscription and the visibility change.
            IsAppChanging = true;

            RootComponent = new MergeComponent();

            RootComponent.InitView();
            RootComponent.PreModifyEvent += this.PreModifyHandler;
            RootComponent.PostModifyEvent += new WAFramework.Component.PostModifyEventHandler(this.PostModifyValue);
            RootComponent.ChangedValueEvent += this.ChangedValueHandler;
            // The cast is valid because RootComponent was assigned a MergeComponent just above.
            WafGlobalInformation.Instance.ValuesUpdated += ((MergeComponent)RootComponent).GlobalInformationUpdated;
            // Enable/Disable button for Admin
            MergeSelectionAtom.ManageButtonVisibility = enableManagement ? Visibility.Visible : Visibility.Collapsed;

            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select,
                                              RoutedEventHandler add,
                                              RoutedEventHandler remove)
        {

            this.MergeSelectionAtom.PresetSelectionChanged += select;

            this.GroupHeader.AddButtonClick += add;

            this.GroupHeader.RemoveButtonClick += remove;
        }

        #endregion
    }
}
