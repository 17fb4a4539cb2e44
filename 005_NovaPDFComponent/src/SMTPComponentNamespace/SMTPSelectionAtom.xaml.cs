using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SMTPComponentNamespace
{
    /// <summary>
    /// Interaction logic for SMTPSelectionAtom.xaml
    /// </summary>
    public partial class SMTPSelectionAtom : Atom
    {
        #region Dependency Properties

        /// <summary>
        /// Dependency Property to get/set the the Manage button visibility.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty = DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(SMTPSelectionAtom), new PropertyMetadata(Visibility.Visible));

        #endregion

        #region Routed Events

        /// <summary>
        /// Identifies the PresetSelectionChanged routed event.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SMTPSelectionAtom));

        /// <summary>
        /// Identifies the NewButtonClick routed event.
        /// </summary>
        public static readonly RoutedEvent NewButtonClickEvent =
            EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SMTPSelectionAtom));

        /// <summary>
        /// Identifies the ManageButtonClick routed event.
        /// </summary>
        public static readonly RoutedEvent ManageButtonClickEvent =
            EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SMTPSelectionAtom));

        /// <summary>
        /// Identifies the ComboBoxOpened routed event.
        /// </summary>
        public static readonly RoutedEvent ComboBoxOpenedEvent =
            EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SMTPSelectionAtom));

        #endregion

        #region Constructors

        public SMTPSelectionAtom()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Visibility property for the Manage button.
        /// </summary>
        public Visibility ManageButtonVisibility
        {
            // Bindings and XAML call GetValue and SetValue directly and bypass this wrapper, so it
            // must hold no extra logic. The default is Visible.
            get { return (Visibility) GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when the selected preset has been changed - Routed Event.
        /// </summary>
        public event RoutedEventHandler PresetSelectionChanged
        {
            // Handlers are stored through AddHandler, so the event bubbles: ancestors can
            // subscribe as well as this control's owner.
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        /// <summary>
        /// Fires when the new button was clicked - Routed Event.
        /// </summary>
        public event RoutedEventHandler NewButtonClick
        {
            // Registered like PresetSelectionChanged, so the event bubbles to ancestors.
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        /// <summary>
        /// Fires when manage button was clicked - Routed Event.
        /// </summary>
        public event RoutedEventHandler ManageButtonClick
        {
            // Registered like PresetSelectionChanged, so the event bubbles to ancestors.
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        /// <summary>
        /// Fires when combo box dropdown was activated - Routed Event.
        /// </summary>
        public event RoutedEventHandler ComboBoxOpened
        {
            // Registered like PresetSelectionChanged, so the event bubbles to ancestors.
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handler for handling the drop-down opened event of combo box and raising the ComboBoxOpenedEvent event
        /// </summary>
        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            // DropDownOpened supplies plain EventArgs, not routed ones, so new routed args are
            // built with this control as the source.
            RoutedEventArgs ev = new RoutedEventArgs
                                     {
                                         RoutedEvent = ComboBoxOpenedEvent,
                                         Source = this
                                     };

            RaiseEvent(ev);
        }

        /// <summary>
        /// Handler for handling the selection changed event of combo box and raising the PresetSelectionChanged event
        /// </summary>
        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box's own args object is re-raised under the new event, so listeners get
            // SelectionChangedEventArgs with the added and removed items. Both events share one
            // object, so marking it handled affects both.
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        /// <summary>
        /// Handler for handling the new button click event and raising the NewButtonClick event
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's args object is reused the same way. Marking it handled also marks the
            // original click.
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
        }

        /// <summary>
        /// Handler for handling the manage button click event and raising the ManageButtonClick event
        /// </summary>
        private void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's args object is reused the same way. Marking it handled also marks the
            // original click.
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
        }

        #endregion
    }
}
