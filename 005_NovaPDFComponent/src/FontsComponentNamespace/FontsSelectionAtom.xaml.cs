/*
 * Preset picker control that turns its inner controls' events into its own bubbling routed events
 * (PresetSelectionChanged, NewButtonClick, ManageButtonClick and ComboBoxOpened), so a parent can
 * handle them by these names. The selection and click handlers reuse the incoming args after
 * swapping RoutedEvent. The drop-down handler receives plain EventArgs and builds new routed args.
 * ManageButtonVisibility lets the parent hide the manage button.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.FontsComponentNamespace
{
    /// <summary>
    /// Interaction logic for FontsSelectionAtom.xaml
    /// </summary>
    public partial class FontsSelectionAtom
    {
        public FontsSelectionAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to Visible, so the manage button shows unless a parent sets it otherwise.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty =
            DependencyProperty.Register("ManageButtonVisibility", typeof(System.Windows.Visibility), typeof(FontsSelectionAtom), new PropertyMetadata(System.Windows.Visibility.Visible));

        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Bubble strategy lets any ancestor element handle the event; the name is registered
        /// against this owner type, so ImageConversionSelectionAtom can register the same name for
        /// itself.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FontsSelectionAtom));

        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reusing e keeps AddedItems and RemovedItems, so handlers can cast the args back to
            // SelectionChangedEventArgs.
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent NewButtonClickEvent =
            EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FontsSelectionAtom));

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // Raises the button's Click args themselves, now tagged as NewButtonClick, so no new
            // args object is made.
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ManageButtonClickEvent =
            EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FontsSelectionAtom));

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ComboBoxOpenedEvent =
            EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FontsSelectionAtom));

        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            // DropDownOpened supplies plain EventArgs, which RaiseEvent cannot take, so new routed
            // args are built with this control as Source.
            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = ComboBoxOpenedEvent;
            args.Source = this;

            RaiseEvent(args);
        }
    }
}
