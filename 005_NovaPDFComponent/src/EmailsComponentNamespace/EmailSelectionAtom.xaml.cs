/*
 * Wraps a preset combo box and New and Manage buttons in one reusable element that reports user
 * actions to its containers through four bubbling routed events, so the inner controls stay
 * hidden. Each private handler, wired from the XAML, turns an inner control's event into one of
 * these events raised from this element. A parent can then attach handlers by event name.
 * ManageButtonVisibility lets the host hide the Manage button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WAFramework;

namespace NovaPDFComponent.EmailsComponentNamespace
{  
    public partial class EmailSelectionAtom : Atom
    {
        /// <summary>
        /// A dependency property, so the visibility can be bound or styled from XAML; new instances
        /// start as Visible.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty
                               = DependencyProperty.Register("ManageButtonVisibility",typeof(Visibility),typeof(EmailSelectionAtom),new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// All four events bubble, so any ancestor can handle them without holding a reference to
        /// this control.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmailSelectionAtom));

        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmailSelectionAtom));

        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmailSelectionAtom));

        public static readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmailSelectionAtom));
        public EmailSelectionAtom() : base()
        {
           InitializeComponent();  
        }

        #region Internal Properties

        public Visibility ManageButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ManageButtonVisibilityProperty);
            }
            set
            {
                SetValue(ManageButtonVisibilityProperty, value);
            }
        }

        #endregion

        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        } 

        /// <summary>
        /// Re-raises the same SelectionChangedEventArgs under PresetSelectionChanged, so handlers
        /// can cast the args to read the added and removed items.
        /// </summary>
        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           e.RoutedEvent = PresetSelectionChangedEvent;
           RaiseEvent(e);
        }

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        /// <summary>
        /// Re-tags the button's click args instead of creating new ones, so the original source
        /// information travels with the event.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
           e.RoutedEvent = NewButtonClickEvent;
           RaiseEvent(e);
        }

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        private void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
        }

        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        /// <summary>
        /// DropDownOpened only supplies plain EventArgs, which cannot be routed, so a new
        /// RoutedEventArgs is built with this element as Source.
        /// </summary>
        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs();
            newEventArgs.RoutedEvent = ComboBoxOpenedEvent;
            newEventArgs.Source = this;

            base.RaiseEvent(newEventArgs);
        }
    }
}
