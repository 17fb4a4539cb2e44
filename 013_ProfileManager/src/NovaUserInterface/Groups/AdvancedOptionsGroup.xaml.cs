/*
 * Creates the advanced-options root component, routes its pre- and post-modify events into the
 * inherited handlers, and lets the caller attach preset-selection, add and remove handlers. The
 * named parts used here come from InitializeComponent, so the constructor must run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace ProfileManager.Groups
{
    using NovaPDFComponent.AdvancedOptionsComponentNamespace;
    using WAFramework;

    /// <summary>
    /// Interaction logic for AdvancedOptionsGroup.xaml
    /// </summary>
    public partial class AdvancedOptionsGroup : NovaWork
    {
        
        public AdvancedOptionsGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(Boolean enableManagement)
        {
            this.IsAppChanging = true;
            this.RootComponent = new AdvancedOptionsComponent();
            // Handlers are attached after InitView, so any event raised during InitView reaches
            // none of them.
            this.RootComponent.InitView();
            this.RootComponent.PreModifyEvent += this.PreModifyHandler;
            this.RootComponent.PostModifyEvent += this.PostModifyValue;
            // Collapsed rather than Hidden, so the manage button takes no layout space when
            // management is off.
            this.AdvancedOptionsSelectionAtom.ManageButtonVisibility = (enableManagement == true) ? Visibility.Visible : Visibility.Collapsed;

            this.IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            this.AdvancedOptionsSelectionAtom.PresetSelectionChanged += select;
            
            this.GroupHeader.AddButtonClick += add;
            this.GroupHeader.RemoveButtonClick += remove;
        }
    }
}
