/*
 * Turns the events of the presets combo box and the New and Manage buttons into bubbling routed
 * events of the atom, so an ancestor page can handle them with one handler per event. The
 * protected handlers change the routed event of the arguments they receive and raise them again
 * from the atom. The drop-down opening brings plain EventArgs, so it gets new routed arguments.
 * ManageButtonVisibility is a dependency property so that the button can bind to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WAFramework
{
    /// <summary>
    /// Base of a page's preset selection atom: a presets combo box (the program fills it), New and
    /// Manage buttons. The controls' events come out as this atom's routed events; the program hides
    /// Manage with ManageButtonVisibility, which the button binds by element name.
    /// </summary>
    public class SelectionAtom : Atom
    {
        /// <summary>
        /// Defaults to Visible, so Manage shows until the program sets another value.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty =
            DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(SelectionAtom), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// All four events bubble, so an ancestor can catch them with AddHandler on these fields
        /// without holding a reference to the atom.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionAtom));
        public static readonly RoutedEvent NewButtonClickEvent =
            EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionAtom));
        public static readonly RoutedEvent ManageButtonClickEvent =
            EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionAtom));
        public static readonly RoutedEvent ComboBoxOpenedEvent =
            EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionAtom));

        /// <summary>
        /// Bindings and styles set the value through ManageButtonVisibilityProperty and bypass this
        /// wrapper, so logic added here would not always run.
        /// </summary>
        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Add and remove go to the element's routed-event store, so handlers added here and
        /// through AddHandler with the field are one list.
        /// </summary>
        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        /// <summary>Raised again as PresetSelectionChanged, so handlers get the added and removed presets.</summary>
        protected void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reusing the SelectionChangedEventArgs keeps AddedItems and RemovedItems for the
            // handlers. Only the routed event changes before it is raised again.
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        protected void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // Same retargeting for the New button's Click arguments.
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
        }

        protected void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
        }

        protected void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            // EventArgs cannot be routed, so new RoutedEventArgs are made with this atom as the
            // source.
            RaiseEvent(new RoutedEventArgs(ComboBoxOpenedEvent, this));
        }
    }
}
