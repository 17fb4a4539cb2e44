/*
 * Provides the overlay selection piece of the component: a value converter that scales a
 * percentage down to a 0–1 opacity, a serializable preset holding the overlay settings, and an
 * Atom that re-raises its combobox and button events as its own bubbling routed events. The preset
 * stores only plain fields with pass-through properties; Default resets them and the copy
 * constructor duplicates another overlay preset. The Atom keeps no state beyond one dependency
 * property for the manage button's visibility. Parent elements subscribe to the four routed events
 * to react to selection, drop-down opening and button presses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NovaPDFUtils;
using System.Windows.Controls.Primitives;
using WAFramework;

namespace NovaPDFComponent.OverlaysComponentNamespace
{
    /// <summary>
    /// One-way converter that turns a percentage into a fraction for opacity bindings.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(Double))]
    public class OpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-null value must be a boxed double or the cast throws; for example 50 becomes
            // 0.5 and 100 becomes 1.0, while null yields 0.
            if (value != null)
                return ((double)value/100);
            else
                return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back is not supported, so a two-way binding leaves its source untouched.
            return DependencyProperty.UnsetValue; 
        }
    }

    /// <summary>
    /// Marked serializable so preset instances can be persisted along with the other Preset data.
    /// </summary>
    [Serializable]
    public class OverlaysPreset : Preset
    {
        NovaUtil.LocationType _location;
        string _overlayFile;

        string _userName;
        string _password;
        string _overlayPassword;

        int _overlayRepeat;

        double _overlayOpacity;

        public OverlaysPreset()
            : base()
        {
            // Both constructors assign this same Guid, which ties the preset to one component
            // identifier.
            Component = Guid.Parse("{19065584-FE21-4478-A84B-4B92F8732E4E}");
        }

        public OverlaysPreset(Preset fromPreset)
            : base(fromPreset)
        {

            Component = Guid.Parse("{19065584-FE21-4478-A84B-4B92F8732E4E}");

            // The source preset must be an OverlaysPreset; otherwise p is null and the first
            // property read throws a NullReferenceException.
            OverlaysPreset p = fromPreset as OverlaysPreset;

            OverlayFile = p.OverlayFile;
            OverlayPassword = p.OverlayPassword;

            OverlayRepeat = p.OverlayRepeat;

            Location = p.Location;
            UserName = p.UserName;
            Password = p.Password;

            OverlayOpacity = p.OverlayOpacity;

        }

        /// <summary>
        /// Resets every overlay setting: Desktop location, empty strings for the file and
        /// credentials, zero repeat and an opacity of 1.
        /// </summary>
        public override void Default()
        {
            Location = NovaUtil.LocationType.Desktop;
            OverlayFile = "";
            UserName = "";
            Password = "";
            OverlayPassword = "";
            OverlayRepeat = 0;
            OverlayOpacity = 1;
        }

        public NovaUtil.LocationType Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public string OverlayFile
        {
            get { return _overlayFile; }
            set { _overlayFile = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string OverlayPassword
        {
            get { return _overlayPassword; }
            set { _overlayPassword = value; }
        }

        public int OverlayRepeat
        {
            get { return _overlayRepeat; }
            set { _overlayRepeat = value; }
        }

        public double OverlayOpacity
        {
            get { return _overlayOpacity; }
            set { _overlayOpacity = value; }
        }
    }
    /// <summary>
    /// Interaction logic for OverlaysSelectionAtom.xaml
    /// </summary>
    public partial class OverlaysSelectionAtom : Atom
    {
        /// <summary>
        /// Registered with a default of Visible, so the manage button shows unless a parent sets
        /// this property.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty = DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(OverlaysSelectionAtom), new PropertyMetadata(Visibility.Visible));
        public OverlaysSelectionAtom()
        {
            InitializeComponent();
        }

        #region visibility properties
        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }
        #endregion

        #region Atom events declarations

        /// <summary>
        /// Bubbling strategy lets any ancestor element handle the selection change without a direct
        /// reference to this Atom.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OverlaysSelectionAtom));

        /// <summary>Occurs when a new  overlay item is selected in the combobox</summary>
        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reuses the combobox's own event args, retagged with this Atom's event, so handlers
            // still receive the added and removed items.
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OverlaysSelectionAtom));

        /// <summary>Occurs when the new button is pressed</summary>
        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        /// <summary>
        /// Same retag-and-raise pattern as the selection handler, so NewButtonClick handlers get
        /// the button's original args.
        /// </summary>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OverlaysSelectionAtom));

        /// <summary>Occurs when the manage button is pressed</summary>
        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        /// <summary>
        /// Retags the manage button's click as ManageButtonClick before raising it.
        /// </summary>
        private void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OverlaysSelectionAtom));

        /// <summary>
        /// Occurs when the combobox is expanded
        /// </summary>
        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        /// <summary>
        /// DropDownOpened supplies plain EventArgs rather than RoutedEventArgs, so new args are
        /// built here with this Atom as the source.
        /// </summary>
        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            RaiseEvent(new RoutedEventArgs { RoutedEvent = ComboBoxOpenedEvent, Source = this });
        }
        #endregion

    }
}
