/*
 * Wraps a preset list and two buttons in a WPF control and re-raises their events as the control's
 * own bubbling routed events, so containing elements can react without touching its children. The
 * selection-changed and click handlers reuse the incoming event args and only retag them, while
 * the drop-down handler builds new args. Manage-button visibility is a dependency property, so it
 * can be styled or bound.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
	/// <summary>
	/// Interaction logic for DocumentInfoSelectionAtom.xaml
	/// </summary>
	public partial class DocumentInfoSelectionAtom
	{
		/// <summary>
		/// Unless a caller sets or binds it, the value is Visibility.Visible.
		/// </summary>
		public static readonly DependencyProperty ManageButtonVisibilityProperty = DependencyProperty.Register("ManageButtonVisibility", typeof(Visibility), typeof(DocumentInfoSelectionAtom), new PropertyMetadata(Visibility.Visible));

		public Visibility ManageButtonVisibility
		{
			get { return (Visibility)GetValue(ManageButtonVisibilityProperty); }
			set { SetValue(ManageButtonVisibilityProperty, value); }
		}


		/// <summary>
		/// Bubble routing sends the event from this control up through its ancestors, so any
		/// container can handle it with one handler.
		/// </summary>
		public static readonly RoutedEvent PresetSelectionChangedEvent = EventManager.RegisterRoutedEvent("PresetSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DocumentInfoSelectionAtom));
		public event RoutedEventHandler PresetSelectionChanged
		{
			add { AddHandler(PresetSelectionChangedEvent, value); }
			remove { RemoveHandler(PresetSelectionChangedEvent, value); }
		}

		void PresetsBoxList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
 			// Reusing the args keeps the selection data, so handlers can cast them back to
 			// SelectionChangedEventArgs to read the added and removed items.
 			e.RoutedEvent = PresetSelectionChangedEvent;
			RaiseEvent(e);
		}

		public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent("NewButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DocumentInfoSelectionAtom));
		public event RoutedEventHandler NewButtonClick
		{
			add { AddHandler(NewButtonClickEvent, value); }
			remove { RemoveHandler(NewButtonClickEvent, value); }
		}

		void NewButton_Click(object sender, RoutedEventArgs e)
		{
			e.RoutedEvent = NewButtonClickEvent;
			RaiseEvent(e);
		}

		public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent("ManageButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DocumentInfoSelectionAtom));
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

		public static readonly RoutedEvent ComboBoxOpenedEvent = EventManager.RegisterRoutedEvent("ComboBoxOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DocumentInfoSelectionAtom));
		public event RoutedEventHandler ComboBoxOpened
		{
			add { AddHandler(ComboBoxOpenedEvent, value); }
			remove { RemoveHandler(ComboBoxOpenedEvent, value); }
		}

		public DocumentInfoSelectionAtom()
		{
			// Loads the markup-defined content; child elements do not exist before this call.
			this.InitializeComponent();
		}
		void PresetsBoxList_DropDownOpened(object sender, EventArgs e)
		{
			// DropDownOpened supplies plain EventArgs, which cannot be routed, so new routed args
			// are created with this control as the source.
			RaiseEvent(new RoutedEventArgs() { RoutedEvent = ComboBoxOpenedEvent, Source = this });
		}
	}
}
