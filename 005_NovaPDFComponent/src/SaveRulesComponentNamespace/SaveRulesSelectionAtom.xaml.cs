/*
 * A preset picker control that forwards its inner events outward. Each private handler re-raises a
 * combo-box selection change, a New or Manage button click, or a drop-down opening as one of four
 * bubbling routed events registered on this class. Parent elements handle these by subscribing to
 * the matching public CLR events. ManageButtonVisibility is a dependency property that can be set
 * from outside.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WAFramework;

namespace NovaPDFComponent.SaveRulesComponentNamespace
{
    /// <summary>
    /// Interaction logic for SaveRulesSelectionAtom.xaml
    /// </summary>
    public partial class SaveRulesSelectionAtom : Atom
    {
        #region Dependency Properties

        /// <summary>
        /// The default is Visible when no value is set.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty = DependencyProperty.Register("ManageButtonVisibility",
typeof(Visibility), typeof(SaveRulesSelectionAtom), new PropertyMetadata(Visibility.Visible));

        #endregion

        #region Routed Events

        /// <summary>
        /// Bubble routing lets an ancestor element catch these events with a handler on itself, not
        /// only on this control.
        /// </summary>
        public static new readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent(
        "PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
        typeof(SaveRulesSelectionAtom));
        
        public static new readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent(
        "NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
        typeof(SaveRulesSelectionAtom));

        public static new readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent(
        "ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
        typeof(SaveRulesSelectionAtom));

        public static new readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent(
        "ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
        typeof(SaveRulesSelectionAtom));

        #endregion

        #region Properties

        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        #endregion

        public SaveRulesSelectionAtom()
        {
            InitializeComponent();
        }

        #region External Events

        /// <summary>
        /// The CLR event wraps AddHandler and RemoveHandler, so subscribing through it or directly
        /// through the routed event has the same effect.
        /// </summary>
        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The incoming args object is re-raised under this control's event, so listeners
            // receive the SelectionChangedEventArgs with its added and removed items.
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

        /// <summary>
        /// DropDownOpened supplies plain EventArgs, not routed args, so a new RoutedEventArgs is
        /// built and its Source is set to this control.
        /// </summary>
        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            RoutedEventArgs arg = new RoutedEventArgs();
            arg.RoutedEvent = ComboBoxOpenedEvent;
            arg.Source = this;
            RaiseEvent(arg);
        }

        #endregion
    }
}
