/*
 * Code-behind for the email Outlook group. Its root EmailOutlookComponent gets its view set up,
 * reports pre-modify, post-modify and changed-value events back to the group, and receives updates
 * from the shared WafGlobalInformation instance. The caller's add and remove handlers are then
 * attached to the header buttons.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using System.Drawing.Printing;
using WAFramework;

using NovaPDFComponent;
using NovaPDFComponent.EmailOutlookComponentNamespace;


namespace ProfileManager.Groups
{
    /// <summary>
    /// Interaction logic for EmailOutlookGroup.xaml
    /// </summary>
    public partial class EmailOutlookGroup : NovaWork
    {
        public EmailOutlookGroup()
        {
            InitializeComponent();
        }

        #region Public

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;

            RootComponent = new EmailOutlookComponent();

            RootComponent.InitView();
            RootComponent.PreModifyEvent += this.PreModifyHandler;
            RootComponent.PostModifyEvent += new WAFramework.Component.PostModifyEventHandler(this.PostModifyValue);
            RootComponent.ChangedValueEvent += this.ChangedValueHandler;
            // The cast is valid only because the line above stored an EmailOutlookComponent in
            // RootComponent, and the subscription lets global value changes reach it.
            WafGlobalInformation.Instance.ValuesUpdated += ((EmailOutlookComponent)RootComponent).GlobalInformationUpdated;

            IsAppChanging = false;
        }

        /// <summary>
        /// The select handler is ignored because this group has nothing to attach it to.
        /// </summary>
        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            this.GroupHeader.AddButtonClick += add;

            this.GroupHeader.RemoveButtonClick += remove;
        }

        #endregion
    }
}
