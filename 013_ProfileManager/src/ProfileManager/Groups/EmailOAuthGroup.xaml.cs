/*
 * Code-behind for the email OAuth group. InitComponents builds an EmailOAuthComponent as the root,
 * wires its pre-modify, post-modify and changed-value events to the group, and subscribes it to
 * the shared WafGlobalInformation updates. SetEventHandlers hooks up only the header's add and
 * remove buttons.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using System.Drawing.Printing;
using WAFramework;

using NovaPDFComponent;
using NovaPDFComponent.EmailOAuthComponentNamespace;


namespace ProfileManager.Groups
{
    /// <summary>
    /// Interaction logic for EmailOAuthGroup.xaml
    /// </summary>
    public partial class EmailOAuthGroup : NovaWork
    {
        public EmailOAuthGroup()
        {
            InitializeComponent();
        }

        #region Public

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;

            RootComponent = new EmailOAuthComponent();

            RootComponent.InitView();
            RootComponent.PreModifyEvent += this.PreModifyHandler;
            RootComponent.PostModifyEvent += new WAFramework.Component.PostModifyEventHandler(this.PostModifyValue);
            RootComponent.ChangedValueEvent += this.ChangedValueHandler;
            // The cast holds because RootComponent was just assigned an EmailOAuthComponent, and
            // later global value updates are sent to that component.
            WafGlobalInformation.Instance.ValuesUpdated += ((EmailOAuthComponent)RootComponent).GlobalInformationUpdated;

            IsAppChanging = false;
        }

        /// <summary>
        /// The select handler is accepted but never attached.
        /// </summary>
        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            this.GroupHeader.AddButtonClick += add;

            this.GroupHeader.RemoveButtonClick += remove;
        }

        #endregion
    }
}
