/*
 * Code-behind for a preset selector atom and a zoom atom. ViewerOptionsSelectionAtom re-raises
 * events from its preset combo box and its New and Manage buttons as its own bubbling routed
 * events. A parent element can then handle them under the atom's event names instead of the inner
 * controls' events. It also exposes a ManageButtonVisibility dependency property, which defaults
 * to Visible. ZoomAtom only loads its markup.
 */
namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    using System;
    using System.Windows.Controls;
    using System.Windows;

    using WAFramework;
    using CustomControls;
    using NovaPDFUtils;

    public partial class ViewerOptionsSelectionAtom : Atom
    {
        public ViewerOptionsSelectionAtom()
        {
            InitializeComponent();
        }

        #region "========= custom events ========="
        /// <summary>
        /// Registered on this atom with a default of Visible. The ManageButtonVisibility wrapper
        /// below only calls GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty = DependencyProperty.Register("ManageButtonVisibility", typeof(System.Windows.Visibility), typeof(ViewerOptionsSelectionAtom), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// All four events bubble and use RoutedEventHandler, so handlers on any ancestor element
        /// can receive them.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewerOptionsSelectionAtom));
        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewerOptionsSelectionAtom));
        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewerOptionsSelectionAtom));
        public static readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewerOptionsSelectionAtom));

        #region Visibility
        /// <summary>
        /// Return the ManageButtonVisibility property 
        /// </summary>
        public System.Windows.Visibility ManageButtonVisibility
        {
            get { return (System.Windows.Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        #endregion

        #region PresetsBoxList_SelectionChanged

        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The incoming event args object is reused with its RoutedEvent swapped. Handlers of
            // PresetSelectionChanged can cast it back to SelectionChangedEventArgs to read the
            // added and removed items.
            e.RoutedEvent = ViewerOptionsSelectionAtom.PresetSelectionChangedEvent;
            this.RaiseEvent(e);
        }

        #endregion

        #region Click

        //Raise a Click event
        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the button's click args under this atom's own event, as the selection handler
            // does.
            e.RoutedEvent = ViewerOptionsSelectionAtom.NewButtonClickEvent;
            this.RaiseEvent(e);
        }

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = ManageButtonClickEvent;
            this.RaiseEvent(e);
        }

        #endregion

        #region ComboBox drop down

        //Raise a ComboBoxOpened event
        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        /// <summary>
        /// DropDownOpened supplies plain EventArgs, so a new RoutedEventArgs is built with this
        /// atom as its Source.
        /// </summary>
        void PresetsBoxList_DropDownOpened(object sender, System.EventArgs e)
        {
            RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ViewerOptionsSelectionAtom.ComboBoxOpenedEvent,
                Source = this
            });
        }

        #endregion

        #endregion
    }

    
    public partial class ZoomAtom : Atom
    {
        public ZoomAtom()
        {
            InitializeComponent();
        }
    }

    
}
