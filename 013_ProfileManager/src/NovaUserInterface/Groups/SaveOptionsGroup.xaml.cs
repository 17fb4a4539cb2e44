/*
 * Sets up the save-options root component like the other groups, and also forwards its Refresh
 * event to the location atom's handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ProfileManager.Groups
{
    using NovaPDFComponent.SaveOptionsComponentNamespace;
    using WAFramework;

    /// <summary>
    /// Interaction logic for SaveOptionsGroup.xaml
    /// </summary>
    public partial class SaveOptionsGroup : NovaWork
    {
        public SaveOptionsGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(Boolean enableManagement)
        {
            this.IsAppChanging = true;
            this.RootComponent = new SaveOptionsComponent();
            this.RootComponent.InitView();
            this.RootComponent.PreModifyEvent += this.PreModifyHandler;
            this.RootComponent.PostModifyEvent += this.PostModifyValue;
            // This extra subscription lets the root component drive the location atom; it is
            // attached after InitView, so refreshes raised during InitView do not reach it.
            this.RootComponent.Refresh += this.LocationAtom.RefreshHandlerImpl;
            // A true enableManagement shows the manage button; false collapses it and removes it
            // from layout.
            this.SaveOptionsSelectionAtom.ManageButtonVisibility = (enableManagement == true) ? Visibility.Visible : Visibility.Collapsed;

            this.IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            this.SaveOptionsSelectionAtom.PresetSelectionChanged += select;

            this.GroupHeader.AddButtonClick += add;
            this.GroupHeader.RemoveButtonClick += remove;
        }
    }
}
