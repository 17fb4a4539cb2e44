using System.Windows;
using NovaPDFComponent.EmailMapiComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The e-mail through the default client settings (EmailMapiComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class EmailMapiGroup : NovaWork
    {
        public EmailMapiGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new EmailMapiComponent();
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
