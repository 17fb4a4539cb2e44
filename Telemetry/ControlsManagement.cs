using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ServiceClient.WAFService;

namespace Telemetry
{
    /// <summary>
    /// Records what the user does in a program's windows (clicks, check boxes, selections, menu
    /// items, dialogs saved or cancelled, the program closed, and what the program does for the
    /// user) as paths
    /// "/program/window/control/action[/additional info…]" with their time, and hands them to the
    /// WAF service's telemetry store of the main window's OEM (AddTelemetryData), from where the
    /// analytics program sends them. Nothing is recorded while sending is off or while the program
    /// itself changes its controls (<see cref="IAppData.IsUserInteraction"/>). Records are handed on
    /// one by one as they come, or, when the program asks for it, all together when it closes;
    /// records the service could not take are handed on with the next ones.
    /// </summary>
    public class ControlsManagement
    {
        private readonly IAppData appData;
        private readonly bool storeEachAction;
        private bool sending;
        private readonly Collection<KeyValuePair<string, DateTime>> pending = new Collection<KeyValuePair<string, DateTime>>();
        private readonly ConditionalWeakTable<object, string> contextMenuInfo = new ConditionalWeakTable<object, string>();
        private object lastEvent;

        /// <param name="mainWindow">The program's main window.</param>
        /// <param name="sendTelemetry">Whether the user lets the program send telemetry.</param>
        /// <param name="storeEachAction">True to hand each record on at once, false to keep them until <see cref="CloseHandler"/>.</param>
        public ControlsManagement(IAppData mainWindow, bool sendTelemetry, bool storeEachAction = true)
        {
            appData = mainWindow;
            sending = sendTelemetry;
            this.storeEachAction = storeEachAction;
            SaveHandler = new SaveEventHandler(this);
            CancelHandler = new CancelEventHandler(this);
            CloseHandler = new CloseEventHandler(this);
        }

        public SaveEventHandler SaveHandler { get; }

        public CancelEventHandler CancelHandler { get; }

        public CloseEventHandler CloseHandler { get; }

        /// <summary>Turns recording on or off; turning it off drops what is not handed on yet.</summary>
        public void SetSendingFlag(bool send)
        {
            sending = send;
            if (!send)
                pending.Clear();
        }

        /// <summary>
        /// Records the clicks, check boxes, menu items and selections inside a window (or a part of
        /// one) from now on, once however often it is asked, and, when asked, that it was opened.
        /// Does nothing while sending is off: the program asks again when the user turns it on.
        /// </summary>
        public void AddWindowEventHandlers(FrameworkElement window, bool recordOpening = false)
        {
            if (!sending)
                return;
            window.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnClick));
            window.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnClick), true);
            window.RemoveHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnClick));
            window.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnClick), true);
            window.RemoveHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectionChanged));
            window.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectionChanged), true);
            if (recordOpening)
                Record(NameOf(window), "", "Open");
        }

        /// <summary>
        /// Records the items clicked in a context menu, which lies outside its window's tree. The
        /// id (a preset's when <paramref name="idOfPreset"/>, else a component's) says what the
        /// menu was opened on; the latest call for a menu sets it.
        /// </summary>
        public void AddContextMenuEventHandler(ContextMenu contextMenu, string id = null, bool idOfPreset = false)
        {
            contextMenuInfo.Remove(contextMenu);
            if (id != null)
                contextMenuInfo.Add(contextMenu, (idOfPreset ? "preset=" : "component=") + id);
            contextMenu.RemoveHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnContextMenuClick));
            contextMenu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnContextMenuClick), true);
        }

        /// <summary>Records a check box's new value under its name, for check boxes the window handlers cannot name (list rows).</summary>
        public void AddControlChange(CheckBox checkBox, string value)
        {
            Record(NameOf(FindWindowParent(checkBox)), checkBox.Name, value);
        }

        /// <summary>Records an action the program does for the user, such as the scheduled update check, as if <paramref name="button"/> had done it.</summary>
        public void AddSpecial(Window window, Button button, string name)
        {
            Record(NameOf(window), NameOf(button), name);
        }

        /// <summary>The window that holds the element, or null while it is in none.</summary>
        public Window FindWindowParent(DependencyObject element)
        {
            return Window.GetWindow(element);
        }

        /// <summary>Adds a record "/program/window/control/action" with what the program adds to it, and hands it on when each record goes at once.</summary>
        internal void Record(string window, string control, string action)
        {
            if (!sending || !appData.IsUserInteraction())
                return;
            string path = "/" + appData.GetAppName() + "/" + window + "/" + (control == "" ? "" : control + "/") + action;
            foreach (string info in new[] { appData.GetAdditionalInfo(), appData.GetSecondAdditionalInfo(), appData.GetPredefinedSelectedValue() })
                if (!string.IsNullOrEmpty(info))
                    path += "/" + info;
            appData.SetEmptyPredefinedSelectedValue();
            pending.Add(new KeyValuePair<string, DateTime>(path, DateTime.Now));
            if (storeEachAction)
                Store();
        }

        /// <summary>Hands the pending records to the service; those it cannot take stay pending.</summary>
        internal void Store()
        {
            if (pending.Count == 0)
                return;
            string address = appData.GetRemoteAddress();
            WAFServiceContractClient client = string.IsNullOrEmpty(address)
                ? new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract")
                : new WAFServiceContractClient(new BasicHttpBinding(), new EndpointAddress(address));
            try
            {
                client.AddTelemetryData(appData.GetOemID(), pending);
                pending.Clear();
                client.Close();
            }
            catch (Exception)
            {
                client.Abort();
            }
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (e == lastEvent)
                return;
            lastEvent = e;
            var toggle = e.OriginalSource as ToggleButton;
            Record(NameOf(sender as FrameworkElement), NameOf(e.OriginalSource as FrameworkElement), toggle == null ? "Click" : (toggle.IsChecked == true ? "true" : "false"));
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e == lastEvent)
                return;
            lastEvent = e;
            var selector = e.OriginalSource as Selector;
            if (selector != null)
                Record(NameOf(sender as FrameworkElement), NameOf(selector), selector.SelectedIndex.ToString());
        }

        private void OnContextMenuClick(object sender, RoutedEventArgs e)
        {
            var menu = (ContextMenu)sender;
            string info;
            contextMenuInfo.TryGetValue(menu, out info);
            Record(NameOf(FindWindowParent(menu.PlacementTarget ?? menu)), NameOf(menu), NameOf(e.OriginalSource as FrameworkElement) + (info == null ? "" : "/" + info));
        }

        /// <summary>An element's name, or its type's when it has none.</summary>
        private static string NameOf(FrameworkElement element)
        {
            if (element == null)
                return "";
            return string.IsNullOrEmpty(element.Name) ? element.GetType().Name : element.Name;
        }

        public class SaveEventHandler
        {
            private readonly ControlsManagement owner;

            internal SaveEventHandler(ControlsManagement owner)
            {
                this.owner = owner;
            }

            /// <summary>Records that the user accepted a dialog.</summary>
            public void Save(Window window)
            {
                owner.Record(NameOf(window), "", "Save");
            }
        }

        public class CancelEventHandler
        {
            private readonly ControlsManagement owner;

            internal CancelEventHandler(ControlsManagement owner)
            {
                this.owner = owner;
            }

            /// <summary>Records that the user cancelled a dialog.</summary>
            public void Cancel(Window window)
            {
                owner.Record(NameOf(window), "", "Cancel");
            }
        }

        public class CloseEventHandler
        {
            private readonly ControlsManagement owner;

            internal CloseEventHandler(ControlsManagement owner)
            {
                this.owner = owner;
            }

            /// <summary>Records that the program closes and hands on everything still pending.</summary>
            public void Close()
            {
                owner.Record("Program", "", "Close");
                owner.Store();
            }
        }
    }
}
