/*
 * Builds the FTP group. InitComponents creates an FTPComponent and routes its pre-modify,
 * post-modify and changed-value events to NovaWork's handlers. SetEventHandlers wires only the
 * header buttons.
 */
using System.Windows;
using NovaPDFComponent.FTPComponentNamespace;

namespace ProfileManager.Groups
{
    /// <summary>The FTP upload settings (FTPComponent): a page of its own, or a group inside a profile's page.</summary>
    public partial class FTPGroup : NovaWork
    {
        public FTPGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            RootComponent = new FTPComponent();
            RootComponent.InitView();
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            // This group also subscribes to ChangedValueEvent, which the preset-picker groups do
            // not.
            RootComponent.ChangedValueEvent += ChangedValueHandler;
            IsAppChanging = false;
        }

        /// <summary>
        /// select is not hooked to anything here; only the header's add and remove buttons get
        /// handlers.
        /// </summary>
        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            GroupHeader.AddButtonClick += add;
            GroupHeader.RemoveButtonClick += remove;
        }
    }
}
