/*
 * Sets up the e-mail recipients root component with its modify events and manage-button
 * visibility, then wires caller-supplied preset-selection, add and remove handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace NovaUserInterface.Groups
{
    using NovaPDFComponent.EmailRecipientsComponentNamespace;
    using NovaUserInterface.Utils;
    using WAFramework;

    /// <summary>
    /// Interaction logic for EmailRecipientsGroup.xaml
    /// </summary>
    public partial class EmailRecipientsGroup : NovaWork
    {
        public EmailRecipientsGroup()
        {
            InitializeComponent();
        }

        public override void InitComponents(Boolean enableManagement)
        {
            // IsAppChanging stays true for the whole setup and is cleared only after every
            // subscription and the visibility change are done.
            this.IsAppChanging = true;
            this.RootComponent = new EmailRecipientsComponent();
            this.RootComponent.InitView();
            this.RootComponent.PreModifyEvent += this.PreModifyHandler;
            this.RootComponent.PostModifyEvent += this.PostModifyValue;
            this.EmailRecipientsSelectionAtom.ManageButtonVisibility = (enableManagement == true) ? Visibility.Visible : Visibility.Collapsed;

            this.IsAppChanging = false;
        }

        public override void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
            // Each call adds another subscription with +=, so calling this method twice makes each
            // handler run twice per event.
            this.EmailRecipientsSelectionAtom.PresetSelectionChanged += select;

            this.GroupHeader.AddButtonClick += add;
            this.GroupHeader.RemoveButtonClick += remove;
        }
    }
}
