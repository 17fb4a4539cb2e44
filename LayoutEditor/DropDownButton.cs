using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LayoutEditor
{
    /// <summary>
    /// A button that opens a list under it. Clicking it raises <see cref="DropDownButtonClick"/>
    /// (whose handler fills <see cref="ItemsList"/>) and opens the list; choosing an entry raises
    /// <see cref="DropDownListSelectionChanged"/> from the list box (inside a Popup › Border ›
    /// StackPanel › ScrollViewer), whose handler closes it. Under the list, the "New…" and
    /// "Manage…" links (<see cref="SetLinkVsibility"/>) raise <see cref="NewButtonClick"/> and
    /// <see cref="ManageButtonClick"/>.
    /// </summary>
    public class DropDownButton : WAFramework.Atom
    {
        public static readonly RoutedEvent DropDownButtonClickEvent = EventManager.RegisterRoutedEvent(
            nameof(DropDownButtonClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));
        public static readonly RoutedEvent DropDownListSelectionChangedEvent = Selector.SelectionChangedEvent.AddOwner(typeof(DropDownButton));
        public static readonly RoutedEvent NewButtonClickEvent = EventManager.RegisterRoutedEvent(
            nameof(NewButtonClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));
        public static readonly RoutedEvent ManageButtonClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ManageButtonClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        private readonly Button button = new Button();
        private readonly ListBox list = new ListBox { DisplayMemberPath = nameof(DropDownItemTemplate.Name) };
        private readonly StackPanel links = new StackPanel { Visibility = Visibility.Collapsed };
        private readonly Border container;
        private readonly Popup popup;
        private bool centered;

        public DropDownButton()
        {
            var newLink = new Button { Content = "New…" };
            var manageLink = new Button { Content = "Manage…" };
            newLink.Click += (s, e) => { popup.IsOpen = false; RaiseEvent(new RoutedEventArgs(NewButtonClickEvent, this)); };
            manageLink.Click += (s, e) => { popup.IsOpen = false; RaiseEvent(new RoutedEventArgs(ManageButtonClickEvent, this)); };
            links.Children.Add(newLink);
            links.Children.Add(manageLink);
            list.ItemContainerStyle = new Style(typeof(ListBoxItem));
            list.ItemContainerStyle.Setters.Add(new Setter(ToolTipProperty, new System.Windows.Data.Binding(nameof(OverlayItemTemplate.Description))));

            var panel = new StackPanel();
            panel.Children.Add(new ScrollViewer { Content = list, MaxHeight = 300, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            panel.Children.Add(links);
            container = new Border { Child = panel, Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) };
            popup = new Popup { Child = container, PlacementTarget = button, Placement = PlacementMode.Bottom, StaysOpen = false, VerticalOffset = 2 };

            var grid = new Grid();
            grid.Children.Add(button);
            grid.Children.Add(popup);
            Content = grid;
            Loaded += (s, e) => { if (button.Content == null) button.Content = Name; };
            button.Click += (s, e) =>
            {
                RaiseEvent(new RoutedEventArgs(DropDownButtonClickEvent, this));
                list.SelectedIndex = -1;
                if (centered && !double.IsNaN(container.Width))
                    popup.HorizontalOffset = (button.ActualWidth - container.Width) / 2;
                popup.IsOpen = true;
            };
        }

        public event RoutedEventHandler DropDownButtonClick
        {
            add { AddHandler(DropDownButtonClickEvent, value); }
            remove { RemoveHandler(DropDownButtonClickEvent, value); }
        }

        public event SelectionChangedEventHandler DropDownListSelectionChanged
        {
            add { AddHandler(DropDownListSelectionChangedEvent, value); }
            remove { RemoveHandler(DropDownListSelectionChangedEvent, value); }
        }

        public event RoutedEventHandler NewButtonClick
        {
            add { AddHandler(NewButtonClickEvent, value); }
            remove { RemoveHandler(NewButtonClickEvent, value); }
        }

        public event RoutedEventHandler ManageButtonClick
        {
            add { AddHandler(ManageButtonClickEvent, value); }
            remove { RemoveHandler(ManageButtonClickEvent, value); }
        }

        /// <summary>The entries of the list.</summary>
        public Collection<DropDownItemTemplate> ItemsList
        {
            get { return list.ItemsSource as Collection<DropDownItemTemplate>; }
            set { list.ItemsSource = value; }
        }

        /// <summary>The button's text; its Name when none is given.</summary>
        public object Caption
        {
            get { return button.Content; }
            set { button.Content = value; }
        }

        /// <summary>The list's width.</summary>
        public int PopupWidth
        {
            get { return (int)container.Width; }
            set { container.Width = value; }
        }

        /// <summary>Whether the list opens a little below the button (true, the default) or right at it.</summary>
        public bool ChangePopupOffset
        {
            get { return popup.VerticalOffset != 0; }
            set { popup.VerticalOffset = value ? 2 : 0; }
        }

        /// <summary>Shows or hides the New and Manage links.</summary>
        public void SetLinkVsibility(bool visible)
        {
            links.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>Opens the list centred under the button instead of at its left edge.</summary>
        public void SetCenterContainerStyle()
        {
            centered = true;
        }
    }
}
