using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFUtils.PInvokeNetworking;
using ServiceClient;
using WAFramework;

namespace LayoutEditor
{
    /// <summary>
    /// The Layout tab: a page (<see cref="PageWidth"/> × <see cref="PageHeight"/>) showing the
    /// text and image watermarks, overlays, signatures and content of the profile that
    /// <see cref="LayoutEditorData"/> gives, where their layouts put them, in their stacking order.
    /// A button per kind adds an object from its area's presets (or opens the area's page for a new
    /// one) where the licence allows it; the selected object is restacked, removed, or placed in the
    /// placement panel (005's LayoutComponent and its atoms). What it does to the profile is
    /// <see cref="ProfileLayout"/>'s. Pointing at an object tells its kind and name
    /// (<see cref="AdditionalInfo"/>, <see cref="SecondaryAdditionalInfo"/>). The static members act
    /// on every editor that is open.
    /// </summary>
    public class LayoutEditorControl : UserControl
    {
        private static readonly List<WeakReference<LayoutEditorControl>> editors = new List<WeakReference<LayoutEditorControl>>();

        private readonly ProfileLayout layout = new ProfileLayout();
        private readonly Canvas page = new Canvas { Width = PageWidth, Height = PageHeight, Background = Brushes.White, ClipToBounds = true };
        private readonly ListBox objectsList = new ListBox { MinWidth = 160 };
        private readonly StackPanel placement = new StackPanel { Margin = new Thickness(8), IsEnabled = false };
        private readonly Dictionary<LayoutKind, DropDownButton> addButtons = new Dictionary<LayoutKind, DropDownButton>();
        private readonly Button forwardButton = new Button { Content = "Bring forward", Margin = new Thickness(2) };
        private readonly Button backwardButton = new Button { Content = "Send backward", Margin = new Thickness(2) };
        private readonly Button removeButton = new Button { Content = "Remove", Margin = new Thickness(2) };
        private Collection<Preset> offered = new Collection<Preset>();
        private bool updating;

        /// <summary>The page's size, the unit of the layout objects' relative sizes.</summary>
        public static double PageWidth { get; } = ProfileLayout.PageWidth;
        public static double PageHeight { get; } = ProfileLayout.PageHeight;

        public static bool ShowSDKValues { get; set; }
        public static OperationType Operation { get; set; }
        public static LogRegistryMonitor LogMonitor { get; } = new LogRegistryMonitor();

        public static EditorActions ActionsCleaner { get; } = new EditorActions();
        public static EditorActions ListsRefresher => ActionsCleaner;
        public static EditorActions SaveTransformsForLayouts => ActionsCleaner;
        public static EditorActions CheckZIndexesEvent => ActionsCleaner;
        public static EditorActions FinishedUpdateEvent => ActionsCleaner;

        /// <summary>Raised before the editor changes the profile (also by the placement panel's edits).</summary>
        public event Component.PreModifyEventHandler PreModifyHandler
        {
            add { layout.PreModify += value; }
            remove { layout.PreModify -= value; }
        }

        public ILayoutEditorData LayoutEditorData
        {
            get { return layout.Data; }
            set { layout.Data = value; }
        }

        /// <summary>How many changes the editor keeps for undoing.</summary>
        public int MaxActionCount { get; set; }

        public string AdditionalInfo { get; private set; } = "";
        public string SecondaryAdditionalInfo { get; private set; } = "";

        private LayoutObject Selected => objectsList.SelectedItem as LayoutObject;

        public LayoutEditorControl()
        {
            var tools = new WrapPanel();
            foreach (LayoutKind kind in ProfileLayout.Kinds.Where(k => k.Feature != null))
            {
                var button = new DropDownButton { Caption = "Add " + kind.Label.ToLower(), Margin = new Thickness(2), PopupWidth = 220 };
                button.DropDownButtonClick += (s, e) => FillOffered(button, kind);
                button.DropDownListSelectionChanged += (s, e) => AddOffered(e, kind);
                button.NewButtonClick += (s, e) => LayoutEditorData.SendObjectRequest(kind.Component, null, true, Semantics.PROFILE + "/" + kind.Semantic);
                button.ManageButtonClick += (s, e) => LayoutEditorData.SendObjectRequest(kind.Component, null, false, Semantics.PROFILE + "/" + kind.Semantic);
                addButtons.Add(kind, button);
                tools.Children.Add(button);
            }
            forwardButton.Click += (s, e) => Restack(true);
            backwardButton.Click += (s, e) => Restack(false);
            removeButton.Click += (s, e) => RemoveSelected();
            tools.Children.Add(forwardButton);
            tools.Children.Add(backwardButton);
            tools.Children.Add(removeButton);
            objectsList.SelectionChanged += (s, e) => { e.Handled = true; ShowSelected(); };

            placement.Children.Add(new NameAtom());
            placement.Children.Add(new AnchorsAtom());
            placement.Children.Add(new SizeAtom());
            placement.Children.Add(new RotationAtom());
            placement.Children.Add(new MeasurementUnitAtom());
            placement.Children.Add(new StretchingAtom());
            placement.Children.Add(new PagesAtom());
            placement.Children.Add(new BordersAtom());

            var root = new DockPanel();
            DockPanel.SetDock(tools, Dock.Top);
            DockPanel.SetDock(objectsList, Dock.Left);
            var placementView = new ScrollViewer { Content = placement, Width = 260, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            DockPanel.SetDock(placementView, Dock.Right);
            root.Children.Add(tools);
            root.Children.Add(objectsList);
            root.Children.Add(placementView);
            root.Children.Add(new Viewbox { Child = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = page }, Margin = new Thickness(8) });
            Content = root;
            lock (editors)
                editors.Add(new WeakReference<LayoutEditorControl>(this));
            Loaded += (s, e) => Refresh();
        }

        /// <summary>Connects to the network share that holds a layout object's image.</summary>
        public static void ConnectToServer(string share, string user, string password)
        {
            PinvokeWindowsNetworking.connectToRemote(share, user, password);
        }

        public static void DisconnectFromServer(string share)
        {
            WNetCancelConnection2(share, 0, true);
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        private static IEnumerable<LayoutEditorControl> Editors()
        {
            lock (editors)
            {
                editors.RemoveAll(editor => !editor.TryGetTarget(out _));
                return editors.Select(editor => { editor.TryGetTarget(out var target); return target; }).Where(target => target != null).ToList();
            }
        }

        /// <summary>Shows the current profile's objects again, with panels of their own.</summary>
        private void Refresh()
        {
            updating = true;
            layout.Load();
            foreach (var button in addButtons)
                button.Value.IsEnabled = layout.CanAdd(button.Key);
            ShowObjects(null);
            updating = false;
        }

        /// <summary>Shows the current profile again when another one was selected meanwhile (false then).</summary>
        private bool ShowsCurrentProfile()
        {
            if (layout.Profile == LayoutEditorData?.GetCurrentProfile())
                return true;
            Refresh();
            return false;
        }

        /// <summary>Lists the objects and draws the page, with the given object selected.</summary>
        private void ShowObjects(LayoutObject selected)
        {
            objectsList.ItemsSource = null;
            objectsList.ItemsSource = layout.Objects.ToList();
            objectsList.SelectedItem = selected;
            ShowSelected();
        }

        /// <summary>Binds the placement panel to the selected object (making it on first use) and draws the page.</summary>
        private void ShowSelected()
        {
            LayoutObject selected = Selected;
            if (selected != null && selected.Panel == null)
            {
                var panel = new LayoutComponent();
                LayoutEditorData.RegisterComponentToGlobal(panel);
                panel.InitView();
                // The panel measures the page in DIPs of the layout's form.
                panel.PageWidthView = Convertors.MillimetersToDIP(selected.Layout.FormWidth / 1000);
                panel.PageHeightView = Convertors.MillimetersToDIP(selected.Layout.FormHeight / 1000);
                panel.CurrentPreset = selected.Layout;
                panel.LoadedEnded = true;
                panel.PostModifyEvent += DrawPage;
                layout.Attach(selected, panel);
            }
            placement.DataContext = selected?.Panel;
            placement.IsEnabled = selected != null;
            forwardButton.IsEnabled = backwardButton.IsEnabled = selected != null;
            removeButton.IsEnabled = selected != null && selected.Kind.Feature != null;
            DrawPage();
        }

        /// <summary>Draws each object's box where its layout puts it, the later ones in front.</summary>
        private void DrawPage()
        {
            page.Children.Clear();
            for (int i = 0; i < layout.Objects.Count; i++)
            {
                LayoutObject shown = layout.Objects[i];
                double[] bounds = ProfileLayout.PageBounds(shown.Layout);
                var box = new Border
                {
                    Width = bounds[2],
                    Height = bounds[3],
                    BorderBrush = shown == Selected ? Brushes.Red : Brushes.SteelBlue,
                    BorderThickness = new Thickness(shown == Selected ? 2 : 1),
                    Background = new SolidColorBrush(Color.FromArgb(48, 70, 130, 180)),
                    RenderTransformOrigin = new Point(0.5, 0.5),
                    RenderTransform = new RotateTransform(-bounds[4]),
                    Child = new TextBlock { Text = shown.ToString(), Margin = new Thickness(2), TextTrimming = TextTrimming.CharacterEllipsis }
                };
                Canvas.SetLeft(box, bounds[0]);
                Canvas.SetTop(box, bounds[1]);
                Panel.SetZIndex(box, i);
                box.MouseEnter += (s, e) => { AdditionalInfo = shown.Kind.Semantic; SecondaryAdditionalInfo = shown.Preset.Metadata.Name; };
                box.MouseLeftButtonDown += (s, e) => objectsList.SelectedItem = shown;
                page.Children.Add(box);
            }
        }

        /// <summary>Fills the kind's drop-down with its area's presets (a repeated name gets its author).</summary>
        private void FillOffered(DropDownButton button, LayoutKind kind)
        {
            ShowsCurrentProfile();
            offered = layout.PresetsOf(kind);
            button.SetLinkVsibility(true);
            button.ItemsList = new ObservableCollection<DropDownItemTemplate>(offered.Select(p => (DropDownItemTemplate)new OverlayItemTemplate
            {
                Name = offered.Count(o => o.Metadata.Name == p.Metadata.Name) > 1 ? p.Metadata.Name + "(" + p.Metadata.Author + ")" : p.Metadata.Name,
                Description = p.Metadata.Description
            }));
        }

        private void AddOffered(SelectionChangedEventArgs e, LayoutKind kind)
        {
            e.Handled = true;
            var list = e.OriginalSource as ListBox;
            if (list == null || list.SelectedIndex < 0 || list.SelectedIndex >= offered.Count)
                return;
            LayoutObject added = layout.Add(kind, offered[list.SelectedIndex]);
            // The list sits in the drop-down's Popup › Border › StackPanel › ScrollViewer.
            ((Popup)((Border)((StackPanel)((ScrollViewer)list.Parent).Parent).Parent).Parent).IsOpen = false;
            if (added != null)
                ShowObjects(added);
        }

        private void Restack(bool forward)
        {
            LayoutObject selected = Selected;
            if (selected == null || !ShowsCurrentProfile())
                return;
            layout.Move(selected, forward);
            ShowObjects(selected);
        }

        private void RemoveSelected()
        {
            LayoutObject selected = Selected;
            if (selected == null || !ShowsCurrentProfile())
                return;
            layout.Remove(selected);
            ShowObjects(null);
        }

        /// <summary>The requests the program makes of all open editors.</summary>
        public class EditorActions
        {
            /// <summary>Forgets the panels that hold the changes made (no undo is kept) and shows the current profile again.</summary>
            public void ClearActions()
            {
                Refresh();
            }

            /// <summary>Shows the current profiles' layout objects again.</summary>
            public void Refresh()
            {
                foreach (var editor in Editors())
                    editor.Refresh();
            }

            /// <summary>Stores each object's placement panel into its LayoutsPreset, before a save.</summary>
            public void SaveTransforms()
            {
                foreach (var editor in Editors())
                    editor.layout.SaveTransforms();
            }

            /// <summary>Sets the layouts' ZIndex from the stacking order, before a save.</summary>
            public void CheckZIndexes()
            {
                foreach (var editor in Editors())
                    editor.layout.CheckZIndexes();
            }

            /// <summary>False while an editor is showing a profile, whose changes are no user's.</summary>
            public bool FinishedUpdate()
            {
                return !Editors().Any(editor => editor.updating);
            }
        }
    }
}
