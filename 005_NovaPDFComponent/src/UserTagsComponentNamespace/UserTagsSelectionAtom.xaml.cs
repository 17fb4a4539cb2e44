/*
 * Code-behind for the preset selector of the user-tags component. It exposes a
 * ManageButtonVisibility dependency property and four bubbling routed events, and its handlers
 * turn the inner combo box and button events into those events. Parents can therefore listen on
 * this atom for preset selection, new, manage and drop-down-opened actions without knowing its
 * inner controls.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WAFramework;

namespace NovaPDFComponent.UserTagsComponentNamespace
{
    /// <summary>
	/// Interaction logic for UserTagsSelectionAtom.xaml
	/// </summary>
	public partial class UserTagsSelectionAtom : Atom
	{
		public UserTagsSelectionAtom()
		{
			this.InitializeComponent();
		}

        #region Properties

        /// <summary>
        /// Defaults to Visible. As a dependency property it can be bound or styled from XAML.
        /// </summary>
        public static readonly DependencyProperty ManageButtonVisibilityProperty = DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(UserTagsSelectionAtom), new PropertyMetadata(Visibility.Visible));

        public Visibility ManageButtonVisibility
        {
            get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
            set { SetValue(ManageButtonVisibilityProperty, value); }
        }

        #endregion

        #region RoutedEvents

        /// <summary>
        /// Bubble routing lets any ancestor element handle the event with a handler attached to
        /// itself.
        /// </summary>
        public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserTagsSelectionAtom));


        public event RoutedEventHandler PresetSelectionChanged
        {
            add { AddHandler(PresetSelectionChangedEvent, value); }
            remove { RemoveHandler(PresetSelectionChangedEvent, value); }
        }

        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserTagsSelectionAtom));


        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserTagsSelectionAtom));


        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        #region ComboBox
        public static readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserTagsSelectionAtom));

        public event RoutedEventHandler ComboBoxOpened
        {
            add { AddHandler(ComboBoxOpenedEvent, value); }
            remove { RemoveHandler(ComboBoxOpenedEvent, value); }
        }

        #endregion
        #endregion

        #region Event Handlers

        private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The incoming args are reused with their RoutedEvent replaced. PresetSelectionChanged
            // handlers therefore receive the original SelectionChangedEventArgs and can cast them
            // to read AddedItems and RemovedItems.
            e.RoutedEvent = PresetSelectionChangedEvent;
            RaiseEvent(e);
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // The click args are reused in the same way, retagged as NewButtonClick before being
            // raised from this atom.
            e.RoutedEvent = NewButtonClickEvent;
            RaiseEvent(e);
		}

        private void ManageButton_Click(object sender, RoutedEventArgs e)
        {
            // Retags the click as ManageButtonClick.
            e.RoutedEvent = ManageButtonClickEvent;
            RaiseEvent(e);
		}

        /// <summary>
        /// DropDownOpened carries plain EventArgs rather than routed args, so new RoutedEventArgs
        /// are built with this atom as Source.
        /// </summary>
        private void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
        {
            RaiseEvent(new RoutedEventArgs() { RoutedEvent = UserTagsSelectionAtom.ComboBoxOpenedEvent, Source = this });
        }
        
        #endregion
    }
}
