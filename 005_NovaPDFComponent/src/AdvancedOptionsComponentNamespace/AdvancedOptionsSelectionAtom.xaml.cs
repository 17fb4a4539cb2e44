/*
 * Presents the preset selector for advanced options and turns its inner control events into
 * bubbling routed events that the atom itself raises. Selection changes, clicks on the New and
 * Manage buttons and opening of the drop-down are each re-raised as PresetSelectionChanged,
 * NewButtonClick, ManageButtonClick and ComboBoxOpened. Parent elements can subscribe to these
 * without reaching inside the atom. ManageButtonVisibility is a dependency property that lets a
 * host show or hide the Manage button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for AdvancedOptionsSelectionAtom.xaml
    /// </summary>
    public partial class AdvancedOptionsSelectionAtom : Atom
    {
        /// <summary>
        /// Defaults to Visible, so the Manage button is shown unless a host sets this property.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty =
            DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(AdvancedOptionsSelectionAtom), new PropertyMetadata(Visibility.Visible));

        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        //attach an event to preset selecting
        public static readonly RoutedEvent PresetSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvancedOptionsSelectionAtom));

        /// <summary>
        /// The add and remove accessors go through WPF's handler store instead of a delegate field,
        /// which lets handlers set in XAML and in code attach the same way.
        /// </summary>
        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        /// <summary>
        /// Reuses the incoming selection args and only swaps their RoutedEvent, so bubbling
        /// handlers can still read the added and removed items.
        /// </summary>
        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.RoutedEvent = PresetSelectionChangedEvent;
            this.RaiseEvent(e);
        }

        //attach an event for new button click
        public static readonly RoutedEvent NewButtonClickEvent =
            EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvancedOptionsSelectionAtom));

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        /// <summary>
        /// Retags the button's click args as NewButtonClick and raises them from the atom, so they
        /// bubble up from here.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = NewButtonClickEvent;
            this.RaiseEvent(e);
        }

        //attach an event for manage button click
        public static readonly RoutedEvent ManageButtonClickEvent =
            EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvancedOptionsSelectionAtom));

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        /// <summary>
        /// Same retagging as the New button, raising ManageButtonClick from the atom.
        /// </summary>
        private void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = ManageButtonClickEvent;
            this.RaiseEvent(e);
        }

        //attach an event for opening the presets drop-down
        public static readonly RoutedEvent ComboBoxOpenedEvent =
            EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvancedOptionsSelectionAtom));

        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        public AdvancedOptionsSelectionAtom()
        {
            InitializeComponent();
        }


        /// <summary>
        /// DropDownOpened supplies plain EventArgs, which cannot be routed, so new RoutedEventArgs
        /// are built with the atom as Source.
        /// </summary>
        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ComboBoxOpenedEvent,
                Source = this
            });
        }
    }
}
