/*
 * Code-behind for a profile group that creates an ActionComponent as its root, runs its view
 * setup, and routes its pre-modify and post-modify events to the group's own handlers. The
 * enableManagement argument is not read here.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using WAFramework;

using NovaPDFComponent;
using NovaPDFComponent.ActionComponentNamespace;


namespace ProfileManager.Groups
{
    /// <summary>
    /// Interaction logic for ActionGroup.xaml
    /// </summary>
    public partial class ActionGroup : NovaWork
    {
        public ActionGroup()
        {
            InitializeComponent();
        }

        #region Public

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;

            // Each call creates a new component, which replaces any earlier root.
            RootComponent = new ActionComponent();

            RootComponent.InitView();
            RootComponent.PreModifyEvent += this.PreModifyHandler;
            RootComponent.PostModifyEvent += new WAFramework.Component.PostModifyEventHandler(this.PostModifyValue);

            IsAppChanging = false;
        }

        #endregion
    }
}
