using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace NovaPDFUtils.BreadcrumbDefinition
{
    /// <summary>The events of a <see cref="BreadcrumbBar"/> that concern one of its items.</summary>
    public static class BreadcrumbDefinition
    {
        public class BreadcrumbItemEventArgs : RoutedEventArgs
        {
            public BreadcrumbItemEventArgs(BreadcrumbItem item)
            {
                Item = item;
            }

            public BreadcrumbItem Item { get; private set; }
        }

        public delegate void BreadcrumbItemEventHandler(object sender, BreadcrumbItemEventArgs e);
    }

    /// <summary>One step of the path a <see cref="BreadcrumbBar"/> shows: a node of its tree.</summary>
    public class BreadcrumbItem
    {
        public object Data { get; internal set; }

        /// <summary>The node's text (its ToString()), which names it in the bar's Path.</summary>
        public string TraceValue { get; internal set; }

        public BreadcrumbItem ParentBreadcrumbItem { get; internal set; }
    }

    /// <summary>
    /// The button of one step. A click asks the bar's ButtonSelectionChanging handlers first (the
    /// event's OriginalSource is the part of the button clicked); they go on with the selection by
    /// running <see cref="SelectCommand"/> on the button.
    /// </summary>
    public class BreadcrumbButton : Button
    {
        public static readonly RoutedCommand SelectCommand = new RoutedCommand("Select", typeof(BreadcrumbButton));

        static BreadcrumbButton()
        {
            CommandManager.RegisterClassCommandBinding(typeof(BreadcrumbButton), new CommandBinding(SelectCommand,
                (sender, e) => { BreadcrumbButton button = (BreadcrumbButton)sender; button.Bar.Select(button.Item); }));
        }

        internal BreadcrumbBar Bar { get; set; }

        internal BreadcrumbItem Item { get; set; }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(BreadcrumbBar.ButtonSelectionChangingEvent, e.OriginalSource));
        }
    }

    /// <summary>
    /// A path through a tree of nodes: a button per step from the root to the selected node, and
    /// beside each a drop-down of the node's children. Root is the tree's top node; a node's
    /// children are the collection its <see cref="ItemsMemberPath"/> property holds, its text its
    /// ToString(), and a node whose <see cref="ClickableMemberPath"/> property is false is listed
    /// but can't be picked. Path selects a node by those texts, each followed by '\' ("Root\Child\").
    /// </summary>
    public class BreadcrumbBar : Control
    {
        public static readonly RoutedEvent ButtonSelectionChangingEvent = EventManager.RegisterRoutedEvent(
            "ButtonSelectionChanging", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BreadcrumbBar));

        public static readonly RoutedEvent MenuSelectionChangingEvent = EventManager.RegisterRoutedEvent(
            "MenuSelectionChanging", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BreadcrumbBar));

        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
        private object root;

        public BreadcrumbBar()
        {
            AddVisualChild(panel);
        }

        /// <summary>A button of the bar was clicked; OriginalSource is the part of the button clicked.</summary>
        public event RoutedEventHandler ButtonSelectionChanging
        {
            add { AddHandler(ButtonSelectionChangingEvent, value); }
            remove { RemoveHandler(ButtonSelectionChangingEvent, value); }
        }

        /// <summary>A child was picked in a drop-down; OriginalSource is its MenuItem, whose Click selects it.</summary>
        public event RoutedEventHandler MenuSelectionChanging
        {
            add { AddHandler(MenuSelectionChangingEvent, value); }
            remove { RemoveHandler(MenuSelectionChangingEvent, value); }
        }

        public event RoutedEventHandler SelectedBreadcrumbChanged;

        public event BreadcrumbDefinition.BreadcrumbItemEventHandler BreadcrumbItemDropDownOpened;

        public event BreadcrumbDefinition.BreadcrumbItemEventHandler BreadcrumbItemDropDownClosed;

        public string ItemsMemberPath { get; set; }

        public string ClickableMemberPath { get; set; }

        public object Root
        {
            get { return root; }
            set
            {
                root = value;
                RootItem = value == null ? null : new BreadcrumbItem { Data = value, TraceValue = value.ToString() };
                Select(RootItem);
            }
        }

        public BreadcrumbItem RootItem { get; private set; }

        public BreadcrumbItem SelectedBreadcrumb { get; private set; }

        /// <summary>The texts of the selected node and its parents, each followed by '\'.</summary>
        public string Path
        {
            get
            {
                string path = string.Empty;
                for (BreadcrumbItem item = SelectedBreadcrumb; item != null; item = item.ParentBreadcrumbItem)
                {
                    path = item.TraceValue + "\\" + path;
                }
                return path;
            }
            set
            {
                // The deepest node the texts reach is selected.
                string[] traces = (value ?? string.Empty).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                BreadcrumbItem item = RootItem;
                if (item == null || traces.Length == 0 || !string.Equals(traces[0], item.TraceValue, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                for (int i = 1; i < traces.Length; i++)
                {
                    BreadcrumbItem child = null;
                    foreach (BreadcrumbItem candidate in Children(item))
                    {
                        if (string.Equals(traces[i], candidate.TraceValue, StringComparison.OrdinalIgnoreCase))
                        {
                            child = candidate;
                            break;
                        }
                    }
                    if (child == null)
                    {
                        break;
                    }
                    item = child;
                }
                Select(item);
            }
        }

        /// <summary>Selects a node and shows the path to it.</summary>
        internal void Select(BreadcrumbItem item)
        {
            SelectedBreadcrumb = item;
            panel.Children.Clear();
            List<BreadcrumbItem> steps = new List<BreadcrumbItem>();
            for (BreadcrumbItem step = item; step != null; step = step.ParentBreadcrumbItem)
            {
                steps.Insert(0, step);
            }
            foreach (BreadcrumbItem step in steps)
            {
                panel.Children.Add(new BreadcrumbButton { Bar = this, Item = step, Content = step.TraceValue, Padding = new Thickness(4, 1, 4, 1) });
                ToggleButton dropDown = new ToggleButton { Content = "\u203A", Padding = new Thickness(3, 1, 3, 1) };
                BreadcrumbItem owner = step;
                dropDown.Click += (sender, e) => OpenDropDown(dropDown, owner);
                panel.Children.Add(dropDown);
            }
            InvalidateMeasure();
            if (item != null && SelectedBreadcrumbChanged != null)
            {
                SelectedBreadcrumbChanged(this, new RoutedEventArgs());
            }
        }

        private void OpenDropDown(ToggleButton dropDown, BreadcrumbItem item)
        {
            // The handlers may change the children before they are listed.
            if (BreadcrumbItemDropDownOpened != null)
            {
                BreadcrumbItemDropDownOpened(this, new BreadcrumbDefinition.BreadcrumbItemEventArgs(item));
            }
            ContextMenu menu = new ContextMenu { PlacementTarget = dropDown, Placement = PlacementMode.Bottom };
            foreach (BreadcrumbItem child in Children(item))
            {
                MenuItem menuItem = new MenuItem { Header = child.TraceValue, IsEnabled = !false.Equals(Member(child.Data, ClickableMemberPath)) };
                BreadcrumbItem target = child;
                // A pick is announced first; the MenuSelectionChanging handlers raise the item's
                // Click to select it.
                menuItem.PreviewMouseLeftButtonUp += (sender, e) =>
                {
                    e.Handled = true;
                    RaiseEvent(new RoutedEventArgs(MenuSelectionChangingEvent, menuItem));
                };
                menuItem.Click += (sender, e) => { menu.IsOpen = false; Select(target); };
                menu.Items.Add(menuItem);
            }
            menu.Closed += (sender, e) =>
            {
                dropDown.IsChecked = false;
                if (BreadcrumbItemDropDownClosed != null)
                {
                    BreadcrumbItemDropDownClosed(this, new BreadcrumbDefinition.BreadcrumbItemEventArgs(item));
                }
            };
            menu.IsOpen = true;
        }

        private IEnumerable<BreadcrumbItem> Children(BreadcrumbItem item)
        {
            IEnumerable children = Member(item.Data, ItemsMemberPath) as IEnumerable;
            if (children != null)
            {
                foreach (object child in children)
                {
                    yield return new BreadcrumbItem { Data = child, TraceValue = child.ToString(), ParentBreadcrumbItem = item };
                }
            }
        }

        private static object Member(object data, string name)
        {
            System.Reflection.PropertyInfo property = name == null ? null : data.GetType().GetProperty(name);
            return property == null ? null : property.GetValue(data, null);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return panel;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            panel.Measure(constraint);
            return panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            panel.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
