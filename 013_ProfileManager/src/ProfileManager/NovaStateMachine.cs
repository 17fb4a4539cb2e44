/*
 * Keeps a browser-style navigation history for the main window's management views. Back, Next,
 * Jump and Manage move a cursor through an ordered list of NovaState entries. Each move asks
 * NovaUtil.CheckState about the target component and does nothing on Cancel. Otherwise it sets the
 * current state, refills the preset list through DisplayPresetList, selects the view's tab through
 * SwitchView, and usually syncs the Back/Next buttons and the breadcrumb. Jump and Manage first
 * call MainWindow.CheckForSaving and stop when it returns false. When they open a view that is not
 * already reachable, they drop the entries after the cursor before appending the new one.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// A single shared instance holds the history and cursor, and nothing here resets them once
    /// created.
    /// </summary>
    class NovaStateMachine
    {
        private static NovaStateMachine _instance;
      
        /// <summary>
        /// Must be assigned before any navigation call, because each navigation method reaches the
        /// UI through it.
        /// </summary>
        public MainWindow MainWindow { get; set; }


        private NovaStateMachine()
        {
            // Starts with an empty history and no current state; the first Jump or Manage appends
            // the first entry.
            this._history = new Collection<NovaState>();
            this._currentState = null;
        }

        public static NovaStateMachine Instance
        {
            get
            {
                // Created lazily on first access; the constructor is private, so this getter is
                // the only way to obtain an instance.
                if (_instance == null)
                {
                    _instance = new NovaStateMachine();
                }

                return _instance;
            }
        }


        /// <summary>
        /// Index order is navigation order, and _currentState is one of these elements once
        /// navigation has started, so IndexOf gives the cursor position used by Back, Next and the
        /// nav buttons.
        /// </summary>
        private Collection<NovaState> _history;

        public NovaState CurrentState
        {
            get { return this._currentState; }
        }

        private NovaState _currentState;

        /// <summary>
        /// One history entry: the view and component it opened, the preset selected there, and the
        /// slash-separated semantic path used for the breadcrumb and the list subtitle. A null
        /// Preset makes SwitchView create a default-based one.
        /// </summary>
        public class NovaState
        {
            public NovaView View { get; set; }
            public Guid Component { get; set; }
            public Preset Preset { get; set; }
            
            public string SemanticPath { get; set; }
        }

        public void Back()
        {
            // Back moves the cursor one entry left; at index 0, or -1 when no state is set,
            // nothing happens.
            int index = this._history.IndexOf(this._currentState);

            if (index > 0)
            {
                // The target component is checked before moving; Cancel leaves the current state
                // untouched, and New makes DisplayPresetList create a new preset for that
                // component.
                CheckStateResult result = NovaUtil.CheckState(this._history[index - 1].Component);
                if (result != CheckStateResult.Cancel)
                {
                    this._currentState = this._history[index - 1];

                    this.CheckNavButtons();
                    this.UpdateBreadCrumb(this._currentState.SemanticPath);
                    // The list is refilled before the tab switch, so the view appears with its
                    // list already populated.
                    this.DisplayPresetList(this._currentState.Component, false, result == CheckStateResult.New, this._currentState.SemanticPath);
                    this.SwitchView(this._currentState.View, this._currentState.SemanticPath);
                }
            }
        }

        public void Next()
        {
            int index = this._history.IndexOf(this._currentState);

            // Next mirrors Back: with history [A,B,C] and the cursor on B (index 1), 1 < 2, so the
            // cursor moves to C; on C nothing happens.
            if (index < this._history.Count - 1)
            {
                CheckStateResult result = NovaUtil.CheckState(this._history[index + 1].Component);
                if (result != CheckStateResult.Cancel)
                {
                    this._currentState = this._history[index + 1];

                    this.CheckNavButtons();
                    this.UpdateBreadCrumb(this._currentState.SemanticPath);
                    this.DisplayPresetList(this._currentState.Component, true, result == CheckStateResult.New, this._currentState.SemanticPath);
                    this.SwitchView(this._currentState.View, this._currentState.SemanticPath);
                }
            }
        }

        public void Jump(Guid guid, string semanticPath)
        {
            try
            {
                if (!MainWindow.CheckForSaving(MainWindow.PresetListBox.SelectedItem as Preset, MainWindow.PresetListBox))
                {
                    return;
                }
                // IsAppLoading is forced true for the navigation and its earlier value restored
                // afterwards, so a Jump made during another loading operation keeps the outer
                // flag.
                bool isLoading = MainWindow.IsAppLoading;
                MainWindow.IsAppLoading = true;
                NovaView view = NovaUtil.Instance.Views[guid];
                if (_currentState != null)
                {
                    bool found = false;
                    bool isForward = false;
                    // The history is scanned from the oldest entry, and the first entry showing
                    // the same view object is reused instead of appending a duplicate. isForward
                    // turns true on reaching the current entry, so a match at or after it counts
                    // as forward and one before it as backward.
                    foreach (var value in this._history)
                    {
                        if (value == this._currentState)
                        {
                            isForward = true;
                        }

                        if (value.View == view)
                        {
                            found = true;

                            var result = NovaUtil.CheckState(value.Component);
                            // A cancelled check still leaves found set, so the not-found branch
                            // below is skipped and nothing changes.
                            if (result == CheckStateResult.Cancel)
                            {
                                break;
                            }

                            this._currentState = value;

                            this.DisplayPresetList(this._currentState.Component, isForward, result == CheckStateResult.New, this._currentState.SemanticPath);
                            this.SwitchView(view, this._currentState.SemanticPath);
                            this.CheckNavButtons();


                            break;
                        }
                    }

                    // No entry shows this view yet. If the cursor is not at the end, the later
                    // entries are cut off before the new entry is appended.
                    if (!found)
                    {
                        int index = this._history.IndexOf(this._currentState);
                        if (index != this._history.Count - 1)
                        {
                            if (this._history[index + 1].View != view)
                            {
                                // Removes from the end until only entries up to the cursor remain;
                                // with [A,B,C] and the cursor on A, C and then B are removed,
                                // leaving [A] before the new view is appended.
                                while (this._history.Count != index + 1)
                                {
                                    this._history.RemoveAt(this._history.Count - 1);
                                }

                                CheckStateResult cs = NovaUtil.CheckState(guid);
                                if (cs != CheckStateResult.Cancel)
                                {
                                    // AddHistory stores a null preset here, so SwitchView creates
                                    // a default-based preset for the newly opened view.
                                    this._currentState = AddHistory(guid, null, semanticPath);
                                    this.DisplayPresetList(this._currentState.Component, true, cs == CheckStateResult.New, this._currentState.SemanticPath);
                                    this.SwitchView(view, this._currentState.SemanticPath);
                                    this.CheckNavButtons();
                                }
                            }
                            else
                            {
                                var result = NovaUtil.CheckState(this._history[index + 1].Component);
                                if (result != CheckStateResult.Cancel)
                                {
                                    this._currentState = this._history[index + 1];

                                    this.DisplayPresetList(this._currentState.Component, true, result == CheckStateResult.New, this._currentState.SemanticPath);
                                    this.SwitchView(view, this._currentState.SemanticPath);
                                    this.CheckNavButtons();
                                }
                            }
                        }
                        else
                        {
                            // The cursor is already at the last entry, so the new view is simply
                            // appended.
                            var result = NovaUtil.CheckState(guid);
                            if (result != CheckStateResult.Cancel)
                            {

                                this._currentState = AddHistory(guid, null, semanticPath);
                                this.DisplayPresetList(this._currentState.Component, true, result == CheckStateResult.New, this._currentState.SemanticPath);
                                this.SwitchView(view, this._currentState.SemanticPath);
                                this.CheckNavButtons();
                            }
                        }
                    }
                }
                else
                {
                    // First navigation: with no current state the view is appended directly. Here
                    // the tab is switched before the list is filled, and the nav buttons are not
                    // updated.
                    CheckStateResult result = NovaUtil.CheckState(guid);

                    if (result != CheckStateResult.Cancel)
                    {
                        this._currentState = AddHistory(guid, null, semanticPath);
                        this.SwitchView(view, this._currentState.SemanticPath);

                        this.DisplayPresetList(this._currentState.Component, true, result == CheckStateResult.New, this._currentState.SemanticPath);
                    }
                }

                MainWindow.IsAppLoading = isLoading;
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown. The file name and line come from a StackFrame
                // built here, which carries them only when symbol information is available.
                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "Jump: Error - " + ex.Message.ToString());
            }


        }

        /// <summary>
        /// Opens the view for guid with a given preset, always moving forward from the cursor
        /// instead of searching the history as Jump does. createNew forces a new preset even when
        /// CheckState does not return New, and in that case MainWindow.ScrollUp is called with
        /// selectedPreset.
        /// </summary>
        public void Manage(Guid guid, Preset selectedPreset, bool createNew, string semanticPath)
        {
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "Manage: start");
            if (!MainWindow.CheckForSaving(MainWindow.PresetListBox.SelectedItem as Preset, MainWindow.PresetListBox))
            {
                return;
            }

            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "Manage: before getting view");
            NovaView view = NovaUtil.Instance.Views[guid];
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "Manage: after getting view");

            // With an empty history and no current state, IndexOf gives -1 and Count - 1 is also
            // -1, so the append branch at the end runs.
            int index = this._history.IndexOf(this._currentState);
            if (index != this._history.Count - 1)
            {
                // If the next entry already shows this view, it is reused and its Preset is
                // overwritten with selectedPreset; otherwise the entries after the cursor are
                // dropped and a new one is appended. For example, [A,B,C] with the cursor on A
                // moves to B for a target of B, and gives [A,D] for a target of D.
                if (this._history[index + 1].View != view)
                {
                    while (this._history.Count != index + 1)
                    {
                        this._history.RemoveAt(this._history.Count - 1);
                    }

                    CheckStateResult result = NovaUtil.CheckState(guid);

                    if (result != CheckStateResult.Cancel)
                    {
                        this._currentState = AddHistory(guid, selectedPreset, semanticPath);
                        this.DisplayPresetList(this._currentState.Component, true, result == CheckStateResult.New || createNew, this._currentState.SemanticPath);

                        // semanticPath is passed directly here; it equals the stored path, since
                        // AddHistory has just saved it.
                        this.SwitchView(view, semanticPath);

                        if (result == CheckStateResult.New || createNew)
                        {
                            this.MainWindow.ScrollUp(selectedPreset);
                        }

                        this.CheckNavButtons();
                        this.UpdateBreadCrumb(this._currentState.SemanticPath);
                    }
                }
                else
                {
                    CheckStateResult result = NovaUtil.CheckState(this._history[index + 1].Component);

                    if (result != CheckStateResult.Cancel)
                    {
                        this._currentState = this._history[index + 1];
                        this._currentState.Preset = selectedPreset;
                        this.DisplayPresetList(this._currentState.Component, true, result == CheckStateResult.New || createNew, this._currentState.SemanticPath);
                        this.SwitchView(view, this._currentState.SemanticPath);

                        if (result == CheckStateResult.New || createNew)
                        {
                            this.MainWindow.ScrollUp(selectedPreset);
                        }

                        this.CheckNavButtons();
                        this.UpdateBreadCrumb(this._currentState.SemanticPath);
                    }
                }
            }
            else
            {
                CheckStateResult result = NovaUtil.CheckState(guid);

                if (result != CheckStateResult.Cancel)
                {
                    this._currentState = AddHistory(guid, selectedPreset, semanticPath);
                    this.DisplayPresetList(this._currentState.Component, true, result == CheckStateResult.New || createNew, this._currentState.SemanticPath);
                    this.SwitchView(view, this._currentState.SemanticPath);

                    if (result == CheckStateResult.New || createNew)
                    {
                        this.MainWindow.ScrollUp(selectedPreset);
                    }

                    this.CheckNavButtons();
                    this.UpdateBreadCrumb(this._currentState.SemanticPath);
                }
            }
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "Manage: end");
        }

        /// <summary>
        /// Back is disabled at the first entry and Next at the last, so with a single entry both
        /// are off.
        /// </summary>
        private void CheckNavButtons()
        {
            int index = this._history.IndexOf(this._currentState);

            this.MainWindow.BackButton.IsEnabled = (index != 0);
            this.MainWindow.NextButton.IsEnabled = (index != this._history.Count - 1);

        }

        /// <summary>
        /// Maps each segment of the slash-separated path to a crumb. The first view whose
        /// Crumb.SemanticName matches contributes its Crumb.Name plus a backslash, and a segment
        /// with no match is skipped. For example, two segments matching crumbs named X and Y give
        /// X\Y\ to MainWindow.SelectCrumb.
        /// </summary>
        public void UpdateBreadCrumb(string semanticPath)
        {
            string paths = String.Empty;

            string[] parts = semanticPath.Split('/');
            foreach (string path in parts)
            {
                foreach (var view in NovaUtil.Instance.Views)
                {
                    // Views without a crumb are passed over, and lower-casing both sides makes the
                    // match ignore case.
                    if(view.Value.Crumb != null && view.Value.Crumb.SemanticName.ToLower().Equals(path.ToLower()))
                    {
                        paths += view.Value.Crumb.Name + "\\";
                        break;
                    }
                }
            }

            MainWindow.SelectCrumb(paths);
        }

        /// <summary>
        /// Appends a new entry for guid at the end of the history and returns it; callers truncate
        /// first when the cursor is not at the end.
        /// </summary>
        private NovaState AddHistory(Guid guid, Preset preset, string semanticPath)
        {
            var state = new NovaState()
            {
                View = NovaUtil.Instance.Views[guid],
                Component = guid,
                Preset = preset,
                SemanticPath = semanticPath
            };

            this._history.Add(state);

            return state;
        }



        /// <summary>
        /// Reads _currentState, so callers set the cursor before calling it. When the current entry
        /// has no preset, a new default-based preset for its component is created and handed to the
        /// view's GuiHandler before the tab is selected.
        /// </summary>
        public void SwitchView(NovaView view, string semanticPath)
        {
            try
            {
                if (this._currentState.Preset == null)
                {
                    Preset preset = NovaUtil.CreateNewDefaultBasedPreset(this._currentState.Component);
                    view.GuiHandler.SetPreset(preset, true);
                }

                // The tab is chosen by position, so each NovaView's TabIndex must match its page's
                // index in ManagementTabControl.
                this.MainWindow.ManagementTabControl.SelectedIndex = view.TabIndex;
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SwitchView: Error - " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Checks edit mode, refreshes the view model's preset list for component, and sets the
        /// list title and subtitle. It then picks a selection: a new preset when createNew is set,
        /// otherwise the state's stored preset if it is not temporary, otherwise the first list
        /// item if there is one.
        /// </summary>
        private void DisplayPresetList(Guid component, bool forward, bool createNew, string semanticPath)
        {
            try
            {
                this.MainWindow.CheckEditMode();

                MainWindowViewModel viewModel = this.MainWindow.DataContext as MainWindowViewModel;
                NovaUtil.RefreshPresetCollection(viewModel.PresetList, component, false, semanticPath);

                // This one fixed component gets the AllProfilesLabel title, a hidden subtitle and
                // ShowSelectProfilesCheck shown. Every other component gets a crumb-based title
                // and a question subtitle.
                if (component == Guid.Parse("24A7772A-B55E-4FAC-8DE2-9811DA6D927C"))
                {
                    this.MainWindow.CurrentPresetListTitle.Content = App._resources["AllProfilesLabel"].ToString();
                    this.MainWindow.CurrentPresetListSubTitle.Visibility = Visibility.Hidden;
                    this.MainWindow.ShowSelectProfilesCheck.Visibility = Visibility.Visible;
                }
                else
                {
                    this.MainWindow.CurrentPresetListSubTitle.Visibility = Visibility.Visible;
                    this.MainWindow.ShowSelectProfilesCheck.Visibility = Visibility.Hidden;
                    // The component's view must have a Crumb here, because its Name builds the
                    // title.
                    this.MainWindow.CurrentPresetListTitle.Content = NovaUtil.Instance.Views[component].Crumb.Name + " - " + App._resources["PresetsLabel"].ToString();
                    ResourceDictionary resources = new ResourceDictionary();
                    resources.Source = new System.Uri("pack://application:,,,/WAFramework;component/presetsresources.xaml", UriKind.RelativeOrAbsolute);
                    // The subtitle key is built from the last path segment: each space-separated
                    // word is lower-cased, title-cased and joined, then Question is appended. For
                    // example, settings/my presets gives MyPresetsQuestion.
                    string[] parts = semanticPath.Split('/');
                    string resourceValue = String.Empty;
                    if (parts != null && parts.Length != 0)
                    {
                        string[] pathParts = parts[parts.Length - 1].Split(' ');
                        if (pathParts != null && pathParts.Length != 0)
                        {
                            foreach (string part in pathParts)
                            {
                                resourceValue += CultureInfo.CurrentCulture.TextInfo.ToTitleCase(part.ToLower());
                            }
                        }
                        resourceValue += "Question";
                    }

                    // A key missing from the resource dictionary yields an empty subtitle instead
                    // of an error.
                    this.MainWindow.CurrentPresetListSubTitle.Content = resources[resourceValue] == null ? String.Empty : resources[resourceValue].ToString();
                }

                // createNew takes precedence over any preset stored in the current state.
                if (createNew)
                {
                    this.MainWindow.CreateNewPresetByComponent(component);
                }
                else if (this._currentState.Preset != null && this._currentState.Preset.IsTemporary == false)
                {
                    // The stored preset is looked up in the freshly refreshed collection, and the
                    // result is what gets selected.
                    this.MainWindow.PresetListBox.SelectedItem = WAFramework.Util.SelectPresetInList(viewModel.PresetList, this._currentState.Preset);
                }
                else if (this.MainWindow.PresetListBox.Items.Count > 0)
                {
                    this.MainWindow.PresetListBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DisplayPresetList: Error - " + ex.Message.ToString());
            }

        }
    }
}
