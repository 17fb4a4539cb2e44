/*
 * Base WPF control for one group of preset settings. Its Component (RootComponent) holds the
 * current preset that the bound atoms show, and it can host nested child groups of the same base
 * type inside named stack panels described by _childrenData. SetPreset pushes a preset into
 * RootComponent and, when recursive, grows, hides and fills the child panels so each child shows
 * one entry of the preset's References list. The add, remove and selection handlers edit both a
 * child panel and the matching References list by position, so panel order and list order must
 * stay in step. IsAppChanging is raised while code changes presets so the selection handler can
 * ignore those changes, and ApplyRestrictions hides or disables atoms using the semantic node
 * found by SemanticPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace ProfileManager {
/// <summary>
/// Groups built by CreateGroup report edits upward through ChildChangedEvent, and the parent then
/// writes the child's selected preset back into its own References.
/// </summary>
public class NovaWork : Atom {
    public delegate void ChildChangedHandler(object sender);
    /// <summary>
    /// Raised by OnChildChanged; CreateGroup subscribes the parent's ChildChangedEventHandler on
    /// each child it builds.
    /// </summary>
    public event ChildChangedHandler ChildChangedEvent;
    /// <summary>
    /// Name of the StackPanel that holds this group's own atoms. ApplyComponent, FocusName and
    /// GroupHeader_Expand look it up, and ApplyRestrictions uses it when no group name is passed.
    /// </summary>
    protected string _localPanelName;
    /// <summary>
    /// Keyed by reference name, the same key used in Preset.References; each entry gives a child
    /// group type and the name of the StackPanel that hosts instances of it. It starts empty, so
    /// until entries are added the recursive pass of SetPreset matches no reference and the add and
    /// remove handlers find no group data.
    /// </summary>
    protected Dictionary<string, SubGroupData> _childrenData;
    public NovaWork() {
        IsAppChanging = false;
        _childrenData = new Dictionary<string, SubGroupData>();
        _localPanelName = "LocalPanel";
        // A new instance counts as a top-level group; CreateGroup sets this to false on children,
        // which is what turns on the copy-on-edit path in PostModifyValue.
        RootLevelGroup = true;
    }

    /// <summary>
    /// Hook for derived groups to build their controls; CreateGroup calls it with true after the
    /// path, restrictions and handlers are set and before ApplyComponent binds the atoms.
    /// </summary>
    public virtual void InitComponents(bool enableManagement) {
    }

    public virtual void ShowAdminTools() {
        // FindName searches this control's name scope; if no element has that name, or it is not
        // an Atom, nothing changes.
        Atom adminAtom = FindName("AdminToolsAtom") as Atom;
        if(adminAtom != null) {
            adminAtom.Visibility = Visibility.Visible;
        }
    }

    public virtual void ShowAdminDefault() {
        Atom adminAtom = FindName("AdminDefaultAtom") as Atom;
        if(adminAtom != null) {
            adminAtom.Visibility = Visibility.Visible;
        }
    }

    public virtual void HideAdminDefault() {
        Atom adminAtom = FindName("AdminDefaultAtom") as Atom;
        if(adminAtom != null) {
            adminAtom.Visibility = Visibility.Collapsed;
        }
    }

    public virtual void DelayedLink() {
    }

    /// <summary>
    /// Apply restrictions in order to know which atoms for this 
    /// ProfileManager are visible/enabled and which are not.
    /// </summary>
    public virtual void ApplyRestrictions(string groupName) {
        // A null groupName falls back to the local panel. If the panel is not found, or no
        // semantic node exists for SemanticPath, no restriction is applied.
        StackPanel localPanel = FindName(groupName ?? _localPanelName) as StackPanel;
        if(localPanel != null) {
            CTLUtil.ContentType node = NovaUtil.Instance.GetSemanticNode(SemanticPath);
            if(node != null) {
                // The group itself, then its header and separator below, follow the node's Hidden
                // and Disabled flags.
                this.Behavior.IsVisible = !node.Hidden;
                this.Behavior.IsAvailable = !node.Disabled;
                this.Show(!node.Hidden);
                localPanel.IsEnabled = !node.Disabled;

                GroupHeader gh = this.FindName("GroupHeader") as GroupHeader;
                if(gh != null) {
                    gh.Visibility = node.Hidden ? Visibility.Collapsed : Visibility.Visible;
                    gh.IsEnabled = !node.Disabled;
                }
                SeparatorAtom separatorHeader = this.FindName("SeparatorAtom") as SeparatorAtom;
                if(separatorHeader != null) {
                    separatorHeader.Visibility = node.Hidden ? Visibility.Collapsed : Visibility.Visible;
                    separatorHeader.IsEnabled = !node.Disabled;
                }

                // Each Atom child is matched by Name against the node's ContentNode entries. A
                // hidden or disabled node forces the atom hidden or disabled whatever its entry
                // says; otherwise the entry's own flags decide. Atoms with no matching entry are
                // left as they are.
                foreach(UIElement element in localPanel.Children) {
                    if(element as FrameworkElement is Atom) {
                        Atom atom = element as Atom;
                        foreach(CTLUtil.ContentType type in node.ContentNode) {
                            if(type.Name == atom.Name) {
                                if(node.Hidden) {
                                    atom.Behavior.IsVisible = false;
                                    atom.Show(false);
                                } else {
                                    atom.Behavior.IsVisible = !type.Hidden;
                                    atom.Show(!type.Hidden);
                                }
                                if(node.Disabled) {
                                    atom.Behavior.IsAvailable = false;
                                    atom.Enable(false);
                                } else {
                                    atom.Behavior.IsAvailable = !type.Disabled;
                                    atom.Enable(!type.Disabled);
                                }
                                atom.Behavior.IsCollapsable = type.Collapsible;
                                // Every matched atom is collapsed after its Collapsible flag is
                                // stored, whatever that flag is.
                                atom.Collapse(true);
                                // Only the first entry with a matching name is used.
                                break;
                            }
                        }
                    } else if(element as FrameworkElement is StackPanel) {
                        StackPanel panel = element as StackPanel;
                        if(node.Hidden) {
                            panel.Visibility = Visibility.Collapsed;
                        } else if(node.Disabled) {
                            panel.IsEnabled = false;
                        } else {
                            foreach(UIElement child in panel.Children) {
                                if(child as FrameworkElement is NovaWork) {
                                    (child as NovaWork).ApplyRestrictions(null);
                                }
                            }

                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one child group for the reference named semantic, and the order of steps matters.
    /// SemanticPath is set first so ApplyRestrictions can find the node. Handlers are copied before
    /// InitComponents builds controls, and ApplyComponent binds the atoms only after they exist.
    /// The child is given this parent's selection, add and remove handlers, so clicks inside it run
    /// the parent's methods.
    /// </summary>
    protected virtual NovaWork CreateGroup(string semantic, SubGroupData groupData) {
        // GroupType must be a NovaWork type that can be built with no arguments; otherwise
        // creation fails here or the null result throws on the next line.
        NovaWork groupInstance = Activator.CreateInstance(groupData.GroupType) as NovaWork;
        // Example: a parent at "A/B" creating reference "C" gives the child the path "A/B/C".
        groupInstance.SemanticPath = SemanticPath + "/" + semantic;
        groupInstance.ApplyRestrictions(null);
        groupInstance.PreModifyHandler = this.PreModifyHandler;
        groupInstance.ChangedValueHandler = this.ChangedValueHandler;
        groupInstance.RootLevelGroup = false;
        groupInstance.InitComponents(true);
        groupInstance.ApplyComponent();
        // Lets the child report edits made by PostModifyValue, which ChildChangedEventHandler then
        // writes into this group's References.
        groupInstance.ChildChangedEvent += ChildChangedEventHandler;
        groupInstance.SetEventHandlers(PresetSelectionChanged, AddButton_Click, RemoveButton_Click);
        GroupHeader gpHeader = groupInstance.FindName("GroupHeader") as GroupHeader;
        if(gpHeader != null) {
            // The first header shows the configured group name; the second header is hidden only
            // when the group data asks for it.
            gpHeader.GroupTitle = groupData.GroupName;
        }
        gpHeader = groupInstance.FindName("SecondGroupHeader") as GroupHeader;
        if(gpHeader != null && groupData.HideSecondGroupHeader) {
            gpHeader.Visibility = Visibility.Collapsed;
        }
        MainWindow.controlsManagement.AddWindowEventHandlers(this, true);
        return groupInstance;
    }

    /// <summary>
    /// Makes preset both the current preset and the only entry in RootComponent's list, turns
    /// vendor resource keys into display text, selects the preset in the combo and, if recursive,
    /// mirrors preset.References into the child panels. IsAppChanging stays true for the whole
    /// method so PresetSelectionChanged ignores the selection changes this causes. preset must not
    /// be null, since its Id is read in the first log call.
    /// </summary>
    public virtual void SetPreset(Preset preset, bool recursive) {
        // Each trace call logs its own source file name and line number, taken from a new stack
        // frame, together with the module and enable settings from App.LogMonitor.
        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: start for preset with id: " + preset.Id.ToString() + " and recursive: " + recursive.ToString());
        IsAppChanging = true;

        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: after set isAppChanging");

        // A null RootComponent is only logged here; no branch skips the steps that follow.
        if(RootComponent == null) {
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: rootcomponent is null");

        } else {
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: rootcomponent has id " + RootComponent.GUID.ToString());
        }

        try {
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: before setting current preset");
            // Set current preset
            RootComponent.CurrentPreset = preset;

            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: after setting current preset");
        } catch(Exception ex) {
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "SetPreset: exception setting current preset - " + ex.Message);
        }
        // After these two calls the list holds exactly this one preset. ComboBox_Expanded
        // refreshes the combo contents when the combo is opened.
        RootComponent.Presets.Clear();
        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: after clearing presets list");
        RootComponent.Presets.Add(preset);
        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: after adding new preset");

        try {
            // Outside vendor mode, a non-root vendor preset has its name and description treated
            // as resource keys. When a key exists, the translated text replaces it, and the
            // untranslated name is kept in VendorName, which PresetSelectionChanged later copies
            // into PredefinedSelectedValue. Values that are not resource keys are left unchanged.
            if(!App.VendorMode && preset.Creator == PresetCreator.Vendor && !preset.IsRoot) {
                if(App._resources.Contains(preset.Metadata.Name)) {
                    preset.VendorName = preset.Metadata.Name;
                    preset.Metadata.Name = App._resources[preset.Metadata.Name] as string;
                }
                if(App._resources.Contains(preset.Metadata.Description)) {
                    preset.Metadata.Description = App._resources[preset.Metadata.Description] as string;
                }
            }

            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: after searching for translations ");
        } catch(Exception ex) {
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "SetPreset: error searching for translations - " + ex.Message);
        }
        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: before SelectCurrentPreset()");
        // Update combox selected index
        SelectCurrentPreset();

        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: after SelectCurrentPreset()");
        // For each reference with child group data, the host panel is resized to the number of
        // referenced presets. Missing groups are created, and surplus ones are collapsed rather
        // than removed so AddButton_Click can reuse them. Example: 2 children and 3 references
        // creates one group; 4 children and 1 reference collapses indices 3, 2 and 1.
        if(recursive) {
            try {
                // Reference names with no entry in _childrenData are skipped.
                foreach(string refName in preset.References.Keys) {
                    if(_childrenData.ContainsKey(refName)) {
                        // If the panel is not found, pnl is null and the next access throws; the
                        // catch below then ends the loop, so the remaining references are not
                        // loaded.
                        StackPanel pnl = FindName(_childrenData[refName].StackPanelName) as StackPanel;
                        int presetNumber = preset.References[refName].Count;
                        if(pnl.Children.Count < presetNumber) {
                            while(pnl.Children.Count < presetNumber) {
                                pnl.Children.Add(CreateGroup(refName, _childrenData[refName]));
                            }

                        } else if(pnl.Children.Count > presetNumber) {
                            // Collapsing runs from the last child down to index presetNumber,
                            // leaving the first presetNumber children to the loop below.
                            for(int i = pnl.Children.Count - 1; i >= presetNumber; i--) {
                                (pnl.Children[i] as NovaWork).Visibility = Visibility.Collapsed;
                            }
                        }
                        // Children are filled by position, so child j shows
                        // References[refName][j]. A child collapsed earlier is made visible again,
                        // and each child recurses into its own references.
                        for(int j = 0; j < presetNumber; j++) {
                            NovaWork group = pnl.Children[j] as NovaWork;
                            group.Visibility = Visibility.Visible;
                            group.SetPreset(preset.References[refName][j], recursive);
                        }
                        // This runs after the loop above shows the first presetNumber children.
                        // Visibility here reflects the state after they are made visible.
                        UpdateRemoveButtons(pnl);
                    }
                }
            } catch(Exception) {
                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "SetPreset: error loading controls");
            }
        }
        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SetPreset: ending");
        // Reset only after every nested SetPreset call has finished; each of those resets its own
        // flag.
        IsAppChanging = false;
    }

    /// <summary>
    /// Gives focus to the atom named PresetMetadataAtom in the local panel; if the panel or the
    /// atom is not there, nothing happens.
    /// </summary>
    public void FocusName() {
        StackPanel localPanel = FindName(_localPanelName) as StackPanel;
        if(localPanel != null) {
            foreach(UIElement element in localPanel.Children) {
                if((element as FrameworkElement).Name == "PresetMetadataAtom") {
                    (element as Atom).FocusDefault();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Binds every child of the local panel to RootComponent, so the atoms show the preset the
    /// component currently holds. CreateGroup calls this after InitComponents.
    /// </summary>
    public virtual void ApplyComponent() {
        StackPanel localPanel = FindName(_localPanelName) as StackPanel;
        if(localPanel != null) {
            foreach(UIElement element in localPanel.Children) {
                (element as FrameworkElement).DataContext = RootComponent;
            }
        }
    }

    /// <summary>
    /// Hook for derived groups to attach the handlers; CreateGroup passes its own
    /// PresetSelectionChanged, AddButton_Click and RemoveButton_Click.
    /// </summary>
    public virtual void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove) {
    }

    public void RefreshComboLists() {
        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshComboLists: before RefreshComboBoxContent()");
        NovaUtil.RefreshComboBoxContent(RootComponent);
        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RefreshComboLists: after RefreshComboBoxContent()");
    }

    /// <summary>
    /// The selection is computed by Util.SelectPresetInList from Presets and CurrentPreset, and
    /// StoreEnabled is off only while SelectedPreset is assigned. PostModifyValue switches
    /// StoreEnabled the same way around its own selection.
    /// </summary>
    public void SelectCurrentPreset() {
        RootComponent.StoreEnabled = false;
        RootComponent.SelectedPreset = Util.SelectPresetInList(RootComponent.Presets, RootComponent.CurrentPreset);
        RootComponent.StoreEnabled = true;
    }

    /// <summary>
    /// Copied from parent to child in CreateGroup, so nested groups share the same modification
    /// callbacks.
    /// </summary>
    public Component.PreModifyEventHandler PreModifyHandler {
        get;
        set;
    }

    public Component.ChangedValueEventHandler ChangedValueHandler {
        get;
        set;
    }

    public Component RootComponent {
        get;
        set;
    }

    /// <summary>
    /// False only for groups built by CreateGroup; PostModifyValue skips its copy-on-edit path for
    /// root-level groups.
    /// </summary>
    public bool RootLevelGroup {
        get;
        set;
    }

    /// <summary>
    /// True while SetPreset or PostModifyValue changes presets. PresetSelectionChanged reads it on
    /// the group that owns the combo so it can ignore those changes.
    /// </summary>
    public bool IsAppChanging {
        get;
        set;
    }

    // Using a DependencyProperty as the backing store for SemanticPath.  This enables animation, styling, binding, etc...
    public static DependencyProperty SemanticPathProperty = DependencyProperty.Register("SemanticPath", typeof(string), typeof(NovaWork), new PropertyMetadata(""));

    /// <summary>
    /// Slash-separated path of this group's semantic node, empty by default; CreateGroup extends
    /// the parent's path for each child. ApplyRestrictions and CheckViewAvailability look nodes up
    /// with it.
    /// </summary>
    public string SemanticPath {
        get {
            return GetValue(SemanticPathProperty) as string;
        }
        set {
            SetValue(SemanticPathProperty, value);
        }
    }

    /// <summary>
    /// Reloads the combo contents, then selects the current preset again, so the open list matches
    /// CurrentPreset.
    /// </summary>
    protected void ComboBox_Expanded(object sender, RoutedEventArgs args) {
        RefreshComboLists();
        SelectCurrentPreset();
    }

    /// <summary>
    /// Only the last path segment is looked up: "A/B/C" gives "C", and a path with no slash is used
    /// whole because LastIndexOf returns -1. A hidden node shows a message chosen by isNew and
    /// returns false.
    /// </summary>
    private bool CheckViewAvailability(string semanticPath, bool isNew) {
        string view = semanticPath.Substring(semanticPath.LastIndexOf('/') + 1);
        if(NovaUtil.Instance.GetSemanticNode(view).Hidden) {
            if(isNew) {
                MessageBox.Show(App._resources["SelectionNewClick"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
            } else {
                MessageBox.Show(App._resources["SelectionManageClick"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// The sender's nearest NovaWork ancestor supplies the component, selected preset and path
    /// passed to the state machine, with true marking a new preset. MainWindow.IsAppLoading is
    /// cleared whether or not the action ran.
    /// </summary>
    protected void PresetNew_Click(object sender, RoutedEventArgs args) {
        NovaWork parentMgr = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;
        if(parentMgr != null && CheckViewAvailability(parentMgr.SemanticPath, true)) {
            NovaStateMachine.Instance.Manage(parentMgr.RootComponent.GUID, parentMgr.RootComponent.SelectedPreset, true, parentMgr.SemanticPath);
        }
        MainWindow.IsAppLoading = false;
    }

    /// <summary>
    /// Same flow as PresetNew_Click, but it passes false, the same flag CheckViewAvailability
    /// receives as isNew.
    /// </summary>
    protected void PresetManage_Click(object sender, RoutedEventArgs args) {
        NovaWork parentMgr = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;
        if(parentMgr != null && CheckViewAvailability(parentMgr.SemanticPath, false)) {
            NovaStateMachine.Instance.Manage(parentMgr.RootComponent.GUID, parentMgr.RootComponent.SelectedPreset, false, parentMgr.SemanticPath);
        }
        MainWindow.IsAppLoading = false;
    }

    /// <summary>
    /// Expands or collapses every Atom in the local panel together, then marks the event handled.
    /// </summary>
    protected void GroupHeader_Expand(object sender, ExpandClickEventArgs e) {
        StackPanel localPanel = FindName(_localPanelName) as StackPanel; ;
        foreach(UIElement element in localPanel.Children) {
            if(element as FrameworkElement is Atom) {
                (element as Atom).Collapse(!e.IsExpanded);
            }
        }
        e.Handled = true;
    }

    /// <summary>
    /// Works like GroupHeader_Expand, but on the panel named ProfileLocalPanel. AdminDefaultAtom is
    /// expanded or collapsed only in admin or vendor mode; otherwise it keeps its current state.
    /// </summary>
    protected void GeneralHeader_Expand(object sender, ExpandClickEventArgs e) {
        StackPanel localPanel = FindName("ProfileLocalPanel") as StackPanel; ;
        foreach(UIElement element in localPanel.Children) {
            if(element as FrameworkElement is Atom) {
                if(!(element as Atom).Name.Equals("AdminDefaultAtom") ||
                   (((element as Atom).Name.Equals("AdminDefaultAtom") &&
                    (NovaUtil.Instance.AdminMode || App.VendorMode)))) {
                    (element as Atom).Collapse(!e.IsExpanded);
                }
            }
        }
        e.Handled = true;
    }

    /// <summary>
    /// Runs after a value edit. In a nested group, editing a non-temporary preset creates a fork. A
    /// temporary user copy becomes current and selected, the original's list entry is replaced by
    /// what NovaUtil.Instance.GetPreset returns for its Id, and the parent is told through
    /// ChildChangedEvent so its References point at the copy. A preset that is already temporary is
    /// edited in place.
    /// </summary>
    protected void PostModifyValue() {
        MainWindow.PredefinedSelectedValue = RootComponent.PredefinedSelectedValue;
        if(!RootLevelGroup) {
            IsAppChanging = true;
            Preset original = RootComponent.CurrentPreset;
            if(!original.IsTemporary) {
                // Activator calls the constructor of the preset's own type that takes a preset, so
                // each subtype needs one. The copy then gets a new Id so it never matches the
                // original.
                Preset newPreset = Activator.CreateInstance(RootComponent.CurrentPreset.GetType(), RootComponent.CurrentPreset) as Preset;
                newPreset.Id = Guid.NewGuid();
                newPreset.Metadata.Name = App._resources["CustomPresetName"] as string;
                newPreset.Creator = PresetCreator.User;
                if(App._resources.Contains("*CUSTOM-DESCRIPTION")) {
                    newPreset.Metadata.Description = App._resources["*CUSTOM-DESCRIPTION"] as string;
                }
                newPreset.IsDefault = false;
                newPreset.IsTemporary = true; // Only new profiles can be temporary
                // References are copied from the original, so the fork keeps the same child
                // presets.
                newPreset.CopyReferences(original.References);
                RootComponent.Presets.Add(newPreset);
                RootComponent.CurrentPreset = newPreset;
                RootComponent.StoreEnabled = false;
                RootComponent.SelectedPreset = Util.SelectPresetInList(RootComponent.Presets, newPreset);
                RootComponent.StoreEnabled = true;
                Preset originalCopy = NovaUtil.Instance.GetPreset(original.Id);
                // Finds the list entry that has the original's Id.
                foreach(Preset item in RootComponent.Presets) {
                    if(item.Id == original.Id) {
                        original = item;
                        break;
                    }
                }
                // Inserting at the original's index before removing it keeps the rest of the list
                // in the same order.
                if(RootComponent.Presets.Contains(original)) {
                    RootComponent.Presets.Insert(RootComponent.Presets.IndexOf(original), originalCopy); // Insert original copy
                    RootComponent.Presets.Remove(original); // Remove temporary because its metadata and references can be outdated.
                }
                OnChildChanged();
            }
            IsAppChanging = false;
        }
    }

    /// <summary>
    /// Linear search of _childrenData by group type, where the first match wins. With no match the
    /// pair ("", null) is returned, so callers must expect a null Value.
    /// </summary>
    protected KeyValuePair<string, SubGroupData> GetGroupData(Type groupType) {
        foreach(KeyValuePair<string, SubGroupData> groupData in _childrenData) {
            if(groupData.Value.GroupType == groupType) {
                return groupData;
            }
        }
        return new KeyValuePair<string, SubGroupData>("", null);
    }

    /// <summary>
    /// Same search, keyed by the name of the host panel.
    /// </summary>
    protected KeyValuePair<string, SubGroupData> GetGroupData(string stackPanelName) {
        foreach(KeyValuePair<string, SubGroupData> groupData in _childrenData) {
            if(groupData.Value.StackPanelName == stackPanelName) {
                return groupData;
            }
        }
        return new KeyValuePair<string, SubGroupData>("", null);
    }

    /// <summary>
    /// Adds a child group right after the clicked one, keeping the panel and References[refName] in
    /// the same order. A collapsed group is reused if one exists: it is moved to just after the
    /// clicked group, and the new preset is inserted at the same index. Otherwise a new group and
    /// reference are added at the end. Either way the new group loads the default contextual preset
    /// for the clicked group's path.
    /// </summary>
    public void AddButton_Click(object sender, RoutedEventArgs e) {
        NovaWork parentGroup = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;
        KeyValuePair<string, SubGroupData> groupData = GetGroupData(parentGroup.GetType());
        StackPanel stackPanel = FindName(groupData.Value.StackPanelName) as StackPanel;
        string refName = groupData.Key;
        NovaWork oldGroup = null;
        Preset refPreset = NovaUtil.GetDefaultContextualPreset(parentGroup.SemanticPath);

        foreach(UIElement ctrl in stackPanel.Children) {
            if(ctrl.Visibility == Visibility.Collapsed) {
                oldGroup = ctrl as NovaWork;
                break;
            }
        }
        if(oldGroup != null) {
            // Reuse old hidden group
            oldGroup.Visibility = Visibility.Visible;
            stackPanel.Children.Remove(oldGroup);
            // The index is read after the reused group is taken out, so it is the clicked group's
            // current position. Example: clicked group at 0 gives an insert at 1 in both the panel
            // and the list.
            int currIndex = stackPanel.Children.IndexOf(parentGroup);
            stackPanel.Children.Insert(currIndex + 1, oldGroup);
            RootComponent.CurrentPreset.References[refName].Insert(currIndex + 1, refPreset);
        } else {
            // Create and append new group
            NovaWork newGroup = CreateGroup(refName, _childrenData[refName]);
            stackPanel.Children.Add(newGroup);
            RootComponent.CurrentPreset.References[refName].Add(refPreset);
        }
        // Init new preset
        (oldGroup ?? stackPanel.Children[stackPanel.Children.Count - 1] as NovaWork).SetPreset(refPreset, true);
        // Recomputes which remove buttons show now that one more group is visible, then notifies
        // the component of the change.
        UpdateRemoveButtons(stackPanel);
        RootComponent.OnPreModify();
    }

    /// <summary>
    /// Removes the clicked child group. The index is read before the group is moved, so the
    /// References entry removed is the one at the group's old position. The visible groups after it
    /// shift down along with their entries, which keeps panel and list aligned.
    /// </summary>
    public void RemoveButton_Click(object sender, RoutedEventArgs e) {
        NovaWork parentGroup = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;
        KeyValuePair<string, SubGroupData> groupData = GetGroupData(parentGroup.GetType());
        StackPanel stackPanel = FindName(groupData.Value.StackPanelName) as StackPanel;
        string refName = groupData.Key;
        int index = stackPanel.Children.IndexOf(parentGroup);

        // This group is removed by hiding it and appending it to the end of the panel
        // in order to reuse it if someone clicks on the add button.
        stackPanel.Children.Remove(parentGroup);
        parentGroup.Visibility = Visibility.Collapsed;
        stackPanel.Children.Add(parentGroup);

        RootComponent.CurrentPreset.References[refName].RemoveAt(index);
        UpdateRemoveButtons(stackPanel);
        RootComponent.OnPreModify();
    }

    /// <summary>
    /// Counts visible children. With exactly one, only the first child's remove button is hidden,
    /// because SetPreset and the add and remove handlers keep visible groups ahead of collapsed
    /// ones. With two or more, every child's button is shown, collapsed children included. With
    /// none, nothing changes.
    /// </summary>
    private void UpdateRemoveButtons(StackPanel panel) {
        int visibleCount = panel.Children.OfType<UIElement>().Where(c => c.Visibility == Visibility.Visible).Count();
        if(visibleCount > 0) {
            if(visibleCount == 1) {
                // Only one visilbe group remains so remove button must be hidden
                GroupHeader prpHeader = (panel.Children[0] as NovaWork).FindName("GroupHeader") as GroupHeader;
                if(prpHeader != null) {
                    prpHeader.RemoveButtonVisibility = Visibility.Collapsed;
                }
            } else if(visibleCount > 1) {
                // Make sure all remove buttons are visible
                foreach(UIElement child in panel.Children) {
                    GroupHeader prpHeader = (child as NovaWork).FindName("GroupHeader") as GroupHeader;
                    if(prpHeader != null) {
                        prpHeader.RemoveButtonVisibility = Visibility.Visible;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles a combo selection inside a child group. Events that are not
    /// SelectionChangedEventArgs, or that removed no item, such as a first selection, are ignored.
    /// On a user pick, a temporary preset being left is dropped from the list. The new preset takes
    /// over the old slot's references and replaces References[refName][index], then loads into the
    /// child without recursion.
    /// </summary>
    public void PresetSelectionChanged(object sender, RoutedEventArgs args) {
        if(args is SelectionChangedEventArgs) {
            // Prevents this event from beeing raised because of app is changing instead of user, 
            // for example when combobox control width changes because of a new selection which is longer in length...
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "PresetSelectionChanged: start");

            SelectionChangedEventArgs arg = args as SelectionChangedEventArgs;
            if(arg.RemovedItems.Count == 0) {
                return;
            }
            
            NovaWork parentGroup = Util.TryFindParentByBase(sender as DependencyObject, typeof(NovaWork)) as NovaWork;

            // IsAppChanging is read on the group that owns the combo, because it is that group's
            // SetPreset that changes the selection.
            if(parentGroup != null && !parentGroup.IsAppChanging) {
                // Only the first removed item is checked, and only a temporary one is dropped,
                // which discards the fork made by PostModifyValue.
                Preset removed = arg.RemovedItems[0] as Preset;
                if(removed != null && removed.IsTemporary) {
                    // Remove unused profile
                    parentGroup.RootComponent.Presets.Remove(removed);
                }
                KeyValuePair<string, SubGroupData> groupData = GetGroupData(parentGroup.GetType());
                StackPanel stackPanel = FindName(groupData.Value.StackPanelName) as StackPanel;
                string refName = groupData.Key;
                int index = stackPanel.Children.IndexOf(parentGroup);
                
                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "PresetSelectionChanged: before setting new preset");
                // For a vendor preset, its VendorName (the untranslated name saved by SetPreset)
                // becomes the predefined value; for any other preset the value is cleared.
                if(parentGroup.RootComponent.SelectedPreset != null) {
                    if(parentGroup.RootComponent.SelectedPreset.Creator == PresetCreator.Vendor) {
                        RootComponent.PredefinedSelectedValue = parentGroup.RootComponent.SelectedPreset.VendorName;
                    } else {
                        RootComponent.PredefinedSelectedValue = String.Empty;
                    }
                    MainWindow.PredefinedSelectedValue = RootComponent.PredefinedSelectedValue;

                    // Update new preset references before replace
                    parentGroup.RootComponent.SelectedPreset.CopyReferences(RootComponent.CurrentPreset.References[refName][index].References);
                    // Update current preset references
                    RootComponent.CurrentPreset.References[refName][index] = parentGroup.RootComponent.SelectedPreset;
                    // Apply changes and update controls
                    parentGroup.SetPreset(parentGroup.RootComponent.SelectedPreset, false);
                    // The component is told of the change only after References and the child
                    // group are updated.
                    RootComponent.OnPreModify();
                }
                
                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "PresetSelectionChanged: after setting new preset");
            }
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "PresetSelectionChanged: end");
        }
    }

    /// <summary>
    /// Notifies the parent that this group's selection changed; in the shown code, only groups
    /// built by CreateGroup get a subscriber.
    /// </summary>
    public void OnChildChanged() {
        if(ChildChangedEvent != null) {
            ChildChangedEvent(this);
        }
    }

    /// <summary>
    /// Writes the child's selected preset into this group's References at the child's panel
    /// position, which matches the reference index kept by SetPreset and the add and remove
    /// handlers. A null selection leaves the reference unchanged.
    /// </summary>
    public void ChildChangedEventHandler(object sender) {
        NovaWork childMgr = sender as NovaWork;
        KeyValuePair<string, SubGroupData> groupData = GetGroupData(childMgr.GetType());
        StackPanel stackPanel = FindName(groupData.Value.StackPanelName) as StackPanel;
        string refName = groupData.Key;
        int index = stackPanel.Children.IndexOf(childMgr);
        if(childMgr.RootComponent.SelectedPreset != null) {
            RootComponent.CurrentPreset.References[refName][index] = childMgr.RootComponent.SelectedPreset;
        }
    }

    /// <summary>
    /// Bubbling routed event registered with ActionsPage as its owner type; the accessors below
    /// attach and detach handlers on this element.
    /// </summary>
    public static readonly RoutedEvent NewActionAddedEvent = EventManager.RegisterRoutedEvent(
        "NewActionAdded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProfileManager.Pages.ActionsPage));

    // Provide CLR accessors for the event
    public event RoutedEventHandler NewActionAdded {
        add {
            AddHandler(NewActionAddedEvent, value);
        }
        remove {
            RemoveHandler(NewActionAddedEvent, value);
        }
    }

    // This method raises the NewActionAdded event
    private void PresetsBoxList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        // The incoming selection args are retargeted to NewActionAddedEvent and raised again from
        // this element, so listeners receive the same selection details under the new event.
        e.RoutedEvent = NewActionAddedEvent;
        RaiseEvent(e);
    }
}
}
