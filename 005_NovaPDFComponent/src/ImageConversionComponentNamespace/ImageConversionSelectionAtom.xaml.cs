/*
 * Image conversion preset picker, built the same way as FontsSelectionAtom. It re-raises the
 * preset combo box's selection change and drop-down opening, and the New and Manage button clicks,
 * as bubbling routed events registered for this type. The parent can then subscribe through
 * PresetSelectionChanged, NewButtonClick, ManageButtonClick and ComboBoxOpened. Selection and
 * click args are passed on after swapping RoutedEvent, while the drop-down case builds fresh
 * routed args.
 */
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.ImageConversionComponentNamespace
{
    /// <summary>
    /// Interaction logic for ImageConversionSelectionAtom.xaml
    /// </summary>
    public partial class ImageConversionSelectionAtom
    {
        public ImageConversionSelectionAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Visible by default; a parent sets Collapsed or Hidden to remove the manage button.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty =
            DependencyProperty.Register("ManageButtonVisibility", typeof(System.Windows.Visibility), typeof(ImageConversionSelectionAtom), new PropertyMetadata(System.Windows.Visibility.Visible));

        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Registered with this class as owner, so it does not clash with the same-named event of
        /// FontsSelectionAtom; Bubble lets ancestors catch it.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageConversionSelectionAtom));

        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The original SelectionChangedEventArgs travels on, so handlers still see the added
            // and removed presets.
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent NewButtonClickEvent =
            EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageConversionSelectionAtom));

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the Click args under this control's event instead of allocating new ones.
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ManageButtonClickEvent =
            EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageConversionSelectionAtom));

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            // Same swap-and-raise pattern as the New button.
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
        }

        public static readonly RoutedEvent ComboBoxOpenedEvent =
            EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageConversionSelectionAtom));

        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        void PresetsBoxList_DropDownOpened(object sender, System.EventArgs e)
        {
            // DropDownOpened gives plain EventArgs, so routed args are created here with this
            // control as Source.
            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = ComboBoxOpenedEvent;
            args.Source = this;

            RaiseEvent(args);
        }
    }


}
