/*
 * Wraps a preset picker and its New and Manage buttons in a reusable WPF control. It re-raises the
 * inner controls' events as its own bubbling routed events, so a parent element can handle the
 * picker's selection change, the button clicks and the drop-down opening without reaching into the
 * control's children. A dependency property lets a parent hide the Manage button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public partial class BookmarksSelectionAtom : Atom
    {
        public BookmarksSelectionAtom()
        {
            InitializeComponent();
        }

        #region Hide Manage Button Dependency Property
        /// <summary>
        /// Registered with a default of Visible, so the Manage button shows unless a parent sets
        /// this property.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty = DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(BookmarksSelectionAtom), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Reads and writes go through the dependency property system, so bindings and styles on
        /// this property take effect.
        /// </summary>
        public Visibility ManageButtonVisibility
        {
        
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }
        #endregion

        #region PresetSelectionChanged event handling

        /// <summary>
        /// Bubble routing sends the event from this control up through its ancestors, so any parent
        /// can attach a handler.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BookmarksSelectionAtom));

        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        /// <summary>
        /// Reuses the selection args, keeping the added and removed items, and renames them to this
        /// control's event so listeners see PresetSelectionChanged rather than the inner
        /// SelectionChanged.
        /// </summary>
        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        #endregion

        #region NewButtonClick event handling

        public static readonly RoutedEvent NewButtonClickEvent =
            EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BookmarksSelectionAtom));

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        /// <summary>
        /// Reuses the click args with the event swapped, so the click continues upward as
        /// NewButtonClick.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
        }
        #endregion

        #region ManageButtonClick event handling

        public static readonly RoutedEvent ManageButtonClickEvent =
            EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BookmarksSelectionAtom));

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        /// <summary>
        /// Same re-tagging as the New button, raised as ManageButtonClick.
        /// </summary>
        private void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
        }
        #endregion

        #region ComboBoxOpened event handling

        public static readonly RoutedEvent ComboBoxOpenedEvent =
            EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BookmarksSelectionAtom));

        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        /// <summary>
        /// DropDownOpened passes plain EventArgs, which cannot be routed, so a new RoutedEventArgs
        /// is built instead. Its Source is set to this control so handlers see the picker as the
        /// sender, not its inner combo box.
        /// </summary>
        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = ComboBoxOpenedEvent;
            args.Source = this;
            RaiseEvent(args);        
        }
        #endregion
    }
}
