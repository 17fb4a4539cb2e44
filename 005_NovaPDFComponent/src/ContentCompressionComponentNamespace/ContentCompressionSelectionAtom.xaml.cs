/*
 * Wraps a preset picker and republishes its inner events as this control's own bubbling routed
 * events: a selection change in the presets list, clicks on the new and manage buttons, and the
 * list's drop-down opening. Each private handler re-raises its event under the control's matching
 * event, so parents subscribe once here instead of reaching into inner controls. A
 * ManageButtonVisibility dependency property, defaulting to Visible, can be set or bound by the
 * parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace NovaPDFComponent.ContentCompressionComponentNamespace
{
    /// <summary>
    /// Interaction logic for ContentCompressionSelectionAtom.xaml
    /// </summary>
    public partial class ContentCompressionSelectionAtom : WAFramework.Atom
    {
        public static readonly DependencyProperty ManageButtonVisibilityProperty = DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(ContentCompressionSelectionAtom), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Bubble routing lets any ancestor element handle these events, not only code holding a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContentCompressionSelectionAtom));
        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContentCompressionSelectionAtom));
        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContentCompressionSelectionAtom));
        public static readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ContentCompressionSelectionAtom));

        public ContentCompressionSelectionAtom()
        {
            // InitializeComponent loads the markup and creates the inner controls, so it must stay
            // first in the constructor.
            InitializeComponent();
        }
   
        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }      

        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The incoming args are reused with a new RoutedEvent, so handlers can cast them back
            // to SelectionChangedEventArgs to read the added and removed items.
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // This follows the selection handler's pattern: the button's click args are relabeled
            // and raised again from this control.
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

        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {            
            // DropDownOpened supplies plain EventArgs, which cannot be routed, so fresh
            // RoutedEventArgs are built with this control as Source.
            RaiseEvent(new RoutedEventArgs {RoutedEvent = ComboBoxOpenedEvent, Source = this});
        }
    }
}
