using System.Windows;
using NovaPDFComponent.EmailSmtpComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The e-mail through an SMTP server settings (EmailSmtpComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class EmailSmtpGroup : NovaWork
    {
        public EmailSmtpGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new EmailSmtpComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            RootComponent.ChangedValueEvent += ChangedValueHandler;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
