/*
 * Hosts a SignaturesComponent. InitComponents creates it and builds its view, then relays its pre-
 * and post-modify events to the base handlers, with IsAppChanging staying raised until all is
 * wired. SetEventHandlers connects the caller's add and remove handlers to the group header.
 */
using System.Windows;
using NovaPDFComponent.SignaturesComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The signatures settings (SignaturesComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class SignaturesGroup : NovaWork
    {
        public SignaturesGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new SignaturesComponent();
            RootComponent.InitView();
            // These are attached after InitView, so events raised during the view's own setup
            // aren't relayed.
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
