/*
 * Code-behind for a preset selector atom that turns its inner controls' events into its own
 * bubbling routed events. Each private handler relabels or builds event args under one of the four
 * routed events registered here and raises them from this atom, so parents can subscribe to
 * PresetSelectionChanged, NewButtonClick, ManageButtonClick or ComboBoxOpened on the atom itself.
 * ManageButtonVisibility is a Visibility dependency property that is visible by default.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using System;
namespace NovaPDFComponent.AfterSaveActionComponentNamespace
{
    /// <summary>
    /// Interaction logic for AfterSaveActionSelectionAtom.xaml
    /// </summary>
    public partial class AfterSaveActionSelectionAtom : Atom
    {
        public AfterSaveActionSelectionAtom()
        {
            InitializeComponent();
        }

        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Registered with Visibility.Visible as the default, so the value stays visible until a
        /// host sets it.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty =
            DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(AfterSaveActionSelectionAtom), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Bubble routing lets any ancestor element handle this event by attaching to it.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent(
             "PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AfterSaveActionSelectionAtom));
      
        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }


        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reuses the incoming SelectionChangedEventArgs under this atom's event, so handlers
            // can cast the args back to read the added and removed items.
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }


        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent(
            "NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AfterSaveActionSelectionAtom));
        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // The click args are relabelled the same way, and ManageButton_Click below follows the
            // same pattern.
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
        }


        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent(
            "ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AfterSaveActionSelectionAtom));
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


        public static readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent(
           "ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AfterSaveActionSelectionAtom));
        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            // DropDownOpened supplies plain EventArgs, which cannot be routed, so new
            // RoutedEventArgs are built with this atom set as the source.
            RaiseEvent(new RoutedEventArgs
            {
                RoutedEvent = ComboBoxOpenedEvent,
                Source = this
            });
        } 
    }
}
