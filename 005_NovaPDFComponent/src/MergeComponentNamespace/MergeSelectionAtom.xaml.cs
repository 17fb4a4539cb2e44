/*
 * Preset picker control that turns its inner controls' events into its own bubbling routed events.
 * Parent views can then handle a preset selection change, the New and Manage clicks and the
 * drop-down opening without reaching into the control. ManageButtonVisibility gives hosts a
 * bindable visibility value, and it defaults to Visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.MergeComponentNamespace
{
	/// <summary>
	/// Interaction logic for MergeSelectionAtom.xaml
	/// </summary>
	public partial class MergeSelectionAtom : WAFramework.Atom
	{
        #region Dependency property
        /// <summary>
        /// The metadata default is Visible, so the value stays Visible until a host sets Hidden or
        /// Collapsed.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty =
            DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(MergeSelectionAtom), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Keep this wrapper to GetValue and SetValue only, because bindings and XAML set the
        /// property directly and skip any extra logic here.
        /// </summary>
        public Visibility ManageButtonVisibility
        {
            get
            {
                return (Visibility)this.GetValue(ManageButtonVisibilityProperty);
            }
            set
            {
                this.SetValue(ManageButtonVisibilityProperty, value);
            }
        }
        #endregion

        #region Preset Selection Event
        /// <summary>
        /// Bubble routing lets any ancestor handle this through
        /// MergeSelectionAtom.PresetSelectionChanged.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent =
            EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MergeSelectionAtom));
        /// <summary>
        /// Adding and removing through AddHandler keeps handlers attached in code and in XAML in
        /// one routed-event store.
        /// </summary>
        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }
        /// <summary>
        /// The incoming SelectionChangedEventArgs is reused with only its RoutedEvent swapped.
        /// Handlers can therefore cast the args back to read the added and removed items.
        /// </summary>
        void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.RoutedEvent = MergeSelectionAtom.PresetSelectionChangedEvent;
            base.RaiseEvent(e);
        }
        #endregion

        #region New Button Click Event

        public static readonly RoutedEvent NewButtonClickEvent =
            EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MergeSelectionAtom));
        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        /// <summary>
        /// The Button's own args are reused with their RoutedEvent swapped, the same way as the
        /// selection event.
        /// </summary>
        void NewButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = MergeSelectionAtom.NewButtonClickEvent;
            RaiseEvent(e);
        }
        #endregion

        #region Manage Button Click Event

        public static readonly RoutedEvent ManageButtonClickEvent =
            EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MergeSelectionAtom));
        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            e.RoutedEvent = MergeSelectionAtom.ManageButtonClickEvent;
            RaiseEvent(e);
        }
        #endregion

        #region PresetsBoxList_DropDownOpened

        public static readonly RoutedEvent ComboBoxOpenedEvent =
            EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MergeSelectionAtom));
        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        /// <summary>
        /// DropDownOpened carries plain EventArgs, not routed args, so new RoutedEventArgs are
        /// built here with Source set to this atom.
        /// </summary>
        void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
		{
			RaiseEvent(new RoutedEventArgs() { RoutedEvent=MergeSelectionAtom.ComboBoxOpenedEvent,Source=this});
		}
        #endregion

        public MergeSelectionAtom()
		{
			this.InitializeComponent();
		}
	}
}
