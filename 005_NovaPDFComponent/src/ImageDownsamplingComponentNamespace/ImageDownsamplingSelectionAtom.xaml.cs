/*
 * A preset picker Atom that forwards its child controls' activity to its host as four bubbling
 * routed events. These events are preset selection change, New click, Manage click and drop-down
 * opened. It also exposes a dependency property that the XAML can bind to show or hide the Manage
 * button. The selection and click handlers retag the incoming event args and raise them again,
 * while the drop-down handler builds new args because it receives plain EventArgs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.ImageDownsamplingComponentNamespace
{
    public partial class ImageDownsamplingSelectionAtom : Atom
    {
        public ImageDownsamplingSelectionAtom()
            : base()
        {
            InitializeComponent();
        }

        #region DependencyProperties

        /// <summary>
        /// Defaults to Visible, so the Manage button shows unless a host sets this to Collapsed or
        /// Hidden.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty = DependencyProperty.Register(
            "ManageButtonVisibility",
            typeof(Visibility),
            typeof(ImageDownsamplingSelectionAtom),
            new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The CLR wrapper only forwards to GetValue and SetValue, so bindings and styles that
        /// bypass it still behave the same.
        /// </summary>
        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }
        #endregion DependencyProperties



        #region routed events

        /// <summary>
        /// Bubble routing lets any ancestor in the tree handle preset changes without holding a
        /// reference to this atom.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageDownsamplingSelectionAtom));

        // Provide CLR accessors for the event
        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        // This method raises the PresetSelectionChanged event
        void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reuses the combo box's SelectionChangedEventArgs under the new event identity, so
            // handlers can still cast to it and read AddedItems and RemovedItems.
            e.RoutedEvent = ImageDownsamplingSelectionAtom.PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent(
            "NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageDownsamplingSelectionAtom));

        // Provide CLR accessors for the event
        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        // This method raises the NewButtonClick event
        void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // Retags the button's Click args, so ancestors get NewButtonClick rather than a
            // generic Click.
            e.RoutedEvent = ImageDownsamplingSelectionAtom.NewButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent(
            "ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageDownsamplingSelectionAtom));

        // Provide CLR accessors for the event
        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        // This method raises the ManageButtonClick event
        void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            // Same retagging as for the New button, so the host can tell which of the two buttons
            // was pressed by the event it receives.
            e.RoutedEvent = ImageDownsamplingSelectionAtom.ManageButtonClickEvent;
            RaiseEvent(e);
        }


        public static readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent(
            "ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageDownsamplingSelectionAtom));

        // Provide CLR accessors for the event
        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        // This method raises the ComboBoxOpened event
        void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            // DropDownOpened supplies plain EventArgs, which cannot be routed, so new
            // RoutedEventArgs are built with this atom as source.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ImageDownsamplingSelectionAtom.ComboBoxOpenedEvent, this);
            RaiseEvent(newEventArgs);
        }
        #endregion routed events

    }
}
