/*
 * Hosts an SFTPComponent. InitComponents creates it, builds its view and forwards its pre-modify,
 * post-modify and changed-value events to the base handlers while IsAppChanging is raised.
 * SetEventHandlers wires the header's add and remove buttons.
 */
using System.Windows;
using NovaPDFComponent.SFTPComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The SFTP upload settings (SFTPComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class SFTPGroup : NovaWork
    {
        public SFTPGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new SFTPComponent();
            RootComponent.InitView();
            // The handlers are attached after InitView, so events fired while the view is built
            // aren't relayed.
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
