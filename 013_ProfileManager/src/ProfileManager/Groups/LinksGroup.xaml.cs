/*
 * Hosts a LinksComponent. InitComponents creates it and builds its view with IsAppChanging raised
 * throughout, then forwards its pre- and post-modify events to the base handlers. SetEventHandlers
 * wires the caller's add and remove handlers to the group header.
 */
using System.Windows;
using NovaPDFComponent.LinksComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The links settings (LinksComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class LinksGroup : NovaWork
    {
        public LinksGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new LinksComponent();
            RootComponent.InitView();
            // This comes after InitView, so nothing raised while the view is built is forwarded.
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
