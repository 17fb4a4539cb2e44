using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NovaPDFUtils.PInvokeNetworking;
using ServiceClient;
using WAFramework;

namespace LayoutEditor
{
    /// <summary>
    /// The Layout tab, in plain form: a page (<see cref="PageWidth"/> × <see cref="PageHeight"/>) listing the text
    /// and image watermarks, overlays and signatures of the profile that
    /// <see cref="LayoutEditorData"/> gives. Pointing at one tells its kind and name
    /// (<see cref="AdditionalInfo"/>, <see cref="SecondaryAdditionalInfo"/>). Placing, sizing and
    /// stacking the objects on the page is not built, so the editor never changes a profile. The
    /// static members act on every editor that is open.
    /// </summary>
    public class LayoutEditorControl : UserControl
    {
        private static readonly string[] LayoutSemantics = { Semantics.TEXT_WATERMARK, Semantics.IMAGE_WATERMARK, Semantics.OVERLAY, Semantics.SIGNATURE };
        private static readonly List<WeakReference<LayoutEditorControl>> editors = new List<WeakReference<LayoutEditorControl>>();

        private readonly StackPanel page = new StackPanel { Margin = new Thickness(8) };
        private bool updating;

        /// <summary>The page's size, the unit of the layout objects' relative sizes.</summary>
        public static double PageWidth { get; } = 595;
        public static double PageHeight { get; } = 842;

        public static bool ShowSDKValues { get; set; }
        public static OperationType Operation { get; set; }
        public static LogRegistryMonitor LogMonitor { get; } = new LogRegistryMonitor();

        public static EditorActions ActionsCleaner { get; } = new EditorActions();
        public static EditorActions ListsRefresher => ActionsCleaner;
        public static EditorActions SaveTransformsForLayouts => ActionsCleaner;
        public static EditorActions CheckZIndexesEvent => ActionsCleaner;
        public static EditorActions FinishedUpdateEvent => ActionsCleaner;

        /// <summary>Raised before the editor changes the profile.</summary>
        public event Component.PreModifyEventHandler PreModifyHandler;

        public ILayoutEditorData LayoutEditorData { get; set; }

        /// <summary>How many changes the editor keeps for undoing.</summary>
        public int MaxActionCount { get; set; }

        public string AdditionalInfo { get; private set; } = "";
        public string SecondaryAdditionalInfo { get; private set; } = "";

        public LayoutEditorControl()
        {
            Content = new Viewbox
            {
                Child = new Border
                {
                    Width = PageWidth,
                    Height = PageHeight,
                    Background = Brushes.White,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Child = page
                }
            };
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

        /// <summary>Shows the layout objects of the current profile again.</summary>
        private void Refresh()
        {
            updating = true;
            page.Children.Clear();
            Preset profile = LayoutEditorData?.GetCurrentProfile();
            if (profile != null)
            {
                foreach (string semantic in LayoutSemantics.Where(profile.References.ContainsKey))
                {
                    foreach (Preset layoutObject in profile.References[semantic])
                    {
                        var item = new TextBlock { Text = semantic + ": " + layoutObject.Metadata.Name, Margin = new Thickness(4) };
                        item.MouseEnter += (s, e) => { AdditionalInfo = semantic; SecondaryAdditionalInfo = layoutObject.Metadata.Name; };
                        page.Children.Add(item);
                    }
                }
            }
            updating = false;
        }

        /// <summary>The requests the program makes of all open editors.</summary>
        public class EditorActions
        {
            /// <summary>Forgets the changes kept for undoing; the editor changes nothing, so it keeps none.</summary>
            public void ClearActions()
            {
            }

            /// <summary>Shows the current profiles' layout objects again.</summary>
            public void Refresh()
            {
                foreach (var editor in Editors())
                    editor.Refresh();
            }

            /// <summary>Writes moved or resized objects into their presets before a save; the editor moves none.</summary>
            public void SaveTransforms()
            {
            }

            /// <summary>Puts the objects' stacking order in line with the list; the list is the order.</summary>
            public void CheckZIndexes()
            {
            }

            /// <summary>False while an editor is showing a profile, whose changes are no user's.</summary>
            public bool FinishedUpdate()
            {
                return !Editors().Any(editor => editor.updating);
            }
        }
    }
}
