/*
 * Wraps a preset list and New and Manage buttons in an Atom and re-raises their events as its own
 * bubbling routed events. A parent can then handle PresetSelectionChanged, NewButtonClick,
 * ManageButtonClick and ComboBoxOpened without reaching the inner controls. Each handler either
 * relabels the incoming arguments or builds fresh ones, then raises them from this atom.
 * ManageButtonVisibility is a dependency property defaulting to Visible that a host can set or
 * bind.
 */
namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using WAFramework;

    /// <summary>
    /// Interaction logic for ImageWatermarksSelectionAtom.xaml
    /// </summary>
    public partial class ImageWatermarksSelectionAtom : Atom
    {
        public ImageWatermarksSelectionAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property so it can be a binding target; it reads Visible when
        /// no value is set.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty =
          DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(ImageWatermarksSelectionAtom), new PropertyMetadata(Visibility.Visible));

        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        public static readonly RoutedEvent PresetSelectionChangedEvent =
        EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageWatermarksSelectionAtom));

        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        /// <summary>
        /// Reuses the incoming arguments so handlers still see the added and removed items; only
        /// RoutedEvent is changed before the atom raises it again.
        /// </summary>
        private void PresetsBoxList_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent NewButtonClickEvent =
        EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageWatermarksSelectionAtom));

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        /// <summary>
        /// Same pattern as the selection handler: the click arguments are relabelled as
        /// NewButtonClick and raised again, bubbling up from this atom.
        /// </summary>
        private void NewButton_Click(Object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ManageButtonClickEvent =
        EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageWatermarksSelectionAtom));

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        private void ManageButton_Click(Object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ComboBoxOpenedEvent =
        EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageWatermarksSelectionAtom));

        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            // DropDownOpened carries plain EventArgs rather than routed ones, so a new
            // RoutedEventArgs is created with this atom as Source before ComboBoxOpened is raised.
            var pseudoEvent = new RoutedEventArgs();
            pseudoEvent.RoutedEvent = ComboBoxOpenedEvent;
            pseudoEvent.Source = this;
            RaiseEvent(pseudoEvent);
        }
    }
}
