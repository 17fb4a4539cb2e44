/*
 * Supports the security UI with a bool converter for AES levels and the SecuritySelectionAtom
 * control. The atom forwards its preset combo box's selection-changed and drop-down-opened events,
 * and its New and Manage button clicks, as its own bubbling routed events, so parent elements can
 * handle them by name without reaching into the control. A dependency property lets the parent
 * hide the Manage button.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NovaPDFUtils;
using WAFramework;


namespace NovaPDFComponent.SecurityComponentNamespace
{
    /// <summary>
    /// Returns true when the selected ComboData has Index 2 or 3, the two AES entries built in
    /// SecurityComponent. It returns false for null or any other index.
    /// </summary>
    public class AESConverter : IValueConverter
    {
        public object Convert(
           object value,
           Type targetType,
           object parameter,
           CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value that is not a NovaUtil.ComboData throws InvalidCastException
                // here.
                var data = (NovaUtil.ComboData)value;
                if (data.Index == 2 || data.Index == 3) //AES128 or AES256
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
    
    /// <summary>
    /// Interaction logic for SecuritySelectionAtom.xaml
    /// </summary>
    public partial class SecuritySelectionAtom : Atom
    {
        /// <summary>
        /// Defaults to Visible, so the Manage button shows unless a parent sets this property.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty =
            DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(SecuritySelectionAtom),
            new PropertyMetadata(Visibility.Visible));

        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        public SecuritySelectionAtom()
        {
            InitializeComponent();
        }

        #region Preset box management

        //custom event for selection change
        public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent(
        "PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
        typeof(SecuritySelectionAtom));

        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        /// <summary>
        /// Reuses the SelectionChangedEventArgs and swaps its RoutedEvent, so handlers of
        /// PresetSelectionChanged still receive the added and removed items.
        /// </summary>
        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        //new preset management
        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent(
        "NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
        typeof(SecuritySelectionAtom));

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        /// <summary>
        /// Re-raises the click's own args under NewButtonClickEvent, so it bubbles up from this
        /// atom.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
        }

        //manage preset management
        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent(
        "ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
        typeof(SecuritySelectionAtom));

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }
        /// <summary>
        /// Same forwarding pattern as NewButton_Click, using ManageButtonClickEvent.
        /// </summary>
        private void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent(
        "ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
        typeof(SecuritySelectionAtom));

        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }
        /// <summary>
        /// DropDownOpened supplies plain EventArgs, not routed args, so new RoutedEventArgs are
        /// built with this atom as the Source.
        /// </summary>
        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            base.RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ComboBoxOpenedEvent,
                Source = this,
            });
        }

        #endregion
    }
}
