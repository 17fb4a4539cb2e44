/*
 * Manages the profile's list of post-save actions. Each row pairs an ActionComponent, which holds
 * the action's own preset with its execution index, name and Execute flag, with a typed component
 * bound to the object preset the action uses: viewer, run, copy, delete, the e-mail kinds, FTP or
 * SFTP. RefreshPresetsLists fills one shared catalog component per action type from ActionsData
 * and applies restrictions. RefreshActionPresets then rebuilds the rows from the current profile's
 * references, ordered by execution index. Picking a drop-down preset links the object preset to
 * the profile and a new action preset to that object preset; deleting and reordering undo those
 * links or swap the indexes. selectedSemantic and selectedActionSemantic are set as side effects
 * of GetObjectStackPanel and GetActionStackPanel, so those calls must come before any group is
 * created for a row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WAFramework;
using CustomControls;
using LayoutEditor;
using NovaPDFComponent;
using NovaPDFComponent.ActionComponentNamespace;
using NovaPDFComponent.AfterSaveActionComponentNamespace;
using NovaPDFComponent.AfterSaveCopyComponentNamespace;
using NovaPDFComponent.AfterSaveDeleteComponentNamespace;
using NovaPDFComponent.EmailMapiComponentNamespace;
using NovaPDFComponent.EmailOAuthComponentNamespace;
using NovaPDFComponent.EmailOutlookComponentNamespace;
using NovaPDFComponent.EmailSmtpComponentNamespace;
using NovaPDFComponent.FTPComponentNamespace;
using NovaPDFComponent.GeneratePDFComponent;
using NovaPDFComponent.OpenViewerComponentNamespace;
using NovaPDFComponent.SFTPComponentNamespace;
using NovaPDFComponent.SaveOptionsComponentNamespace;
using NovaPDFUtils;
using ProfileManager.Groups;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Component = WAFramework.Component;

namespace ProfileManager.Pages
{
    /// <summary>
    /// Interaction logic for ActionsPage.xaml
    /// </summary>
    public partial class ActionsPage : NovaWork, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared catalog components, one per action type, created on the first RefreshPresetsLists
        /// call. Their Presets lists feed the drop-down buttons and are the lists ReloadPreset
        /// restores. Each row gets its own separate component instance, built when the row is
        /// created.
        /// </summary>
        public AfterSaveActionComponent RunApplicationComponent { get; set; }
        public AfterSaveCopyComponent AfterSaveCopyComponent { get; set; }
        public AfterSaveDeleteComponent AfterSaveDeleteComponent { get; set; }
        public EmailMapiComponent EmailMapiComponent { get; set; }
        public EmailSmtpComponent EmailSmtpComponent { get; set; }
        public EmailOutlookComponent EmailOutlookComponent { get; set; }
        public EmailOAuthComponent EmailOAuthComponent { get; set; }
        public GeneratePDFComponent GeneratePDFComponent { get; set; }
        public OpenViewerComponent OpenViewerComponent { get; set; }
        public FTPComponent FTPComponent { get; set; }
        public SFTPComponent SFTPComponent { get; set; }
        /// <summary>
        /// Entries of the drop-down opened last, rebuilt on every drop-down click in the same order
        /// as selectedComponent.Presets, so the list index picked in ComboBoxListSelectionChanged
        /// addresses the matching preset directly.
        /// </summary>
        public Collection<DropDownItemTemplate> ListBoxPresets { get; set; }
        private Preset _currentProfile;
        /// <summary>
        /// Profile whose references every add, delete and edit on this page reads and changes;
        /// replaced from ActionsData on each RefreshPresetsLists, and the setter raises
        /// PropertyChanged so bindings follow the new profile.
        /// </summary>
        public Preset CurrentProfile
        {
            get { return _currentProfile; }
            set { _currentProfile = value; OnPropertyChanged("CurrentProfile"); }
        }
        /// <summary>
        /// Data source that supplies the profile, edition, catalog presets, restrictions and new
        /// action presets, and that receives new and manage requests; it has to be assigned before
        /// any refresh or add runs on this page.
        /// </summary>
        public IAfterSaveActionsData ActionsData { get; set; }
        public NovaPDFUtils.NovaUtil.EditionType Edition { get; set; }
        /// <summary>
        /// Handler attached to the PreModifyEvent of every row component and action component built
        /// here; subscribing while it is still null adds nothing, so it has to be set before rows
        /// are created.
        /// </summary>
        public Component.PreModifyEventHandler PreModifyHandler { get; set; }

        private ObservableCollection<ActionItemTemplate> _actionComponentsList;
        /// <summary>
        /// Rows of the action list in display order, kept in step with each row's execution index
        /// by the insert, move and delete code; RefreshActionPresets replaces the whole collection,
        /// and the setter raises PropertyChanged.
        /// </summary>
        public ObservableCollection<ActionItemTemplate> ActionComponentsList
        {
            get { return _actionComponentsList; }
            set { _actionComponentsList = value; OnPropertyChanged("ActionComponentsList"); }
        }

        /// <summary>
        /// Short label for the selected row's action type, taken from GetAdditionalInfo on each
        /// selection; the delete button copies it into SecondaryAdditionalInfo before the row is
        /// removed.
        /// </summary>
        public string AdditionalInfo;
        public string SecondaryAdditionalInfo;

        /// <summary>
        /// Offset added to the current row count when AddNewActionComponent computes the execution
        /// index for a newly added action.
        /// </summary>
        private int hiddenExecutionIndexCount;

        /// <summary>
        /// Catalog component of the drop-down opened last; the new, manage and add paths all read
        /// it, so it stays null until a drop-down button has been clicked.
        /// </summary>
        private Component selectedComponent;

        /// <summary>
        /// Semantic key of the action type in focus, set by drop-down clicks and by
        /// GetObjectStackPanel; it selects the SubGroupData entry in _childrenData and the profile
        /// reference list that edits change.
        /// </summary>
        private string selectedSemantic = string.Empty;
        /// <summary>
        /// Key of the action-settings group, built by GetActionStackPanel as selectedSemantic plus
        /// "/" plus the action semantic, the same form as the second set of keys registered in
        /// InitComponents.
        /// </summary>
        private string selectedActionSemantic = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the bound properties; with no subscriber nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Index of the row last shown with a matching settings panel, or -1; RefreshActionPresets
        /// selects this index again after it has rebuilt the list.
        /// </summary>
        private int selectedAction;

        /// <summary>
        /// Static event hubs that each constructor reassigns, so code raising them through these
        /// fields reaches the handlers of the page constructed most recently.
        /// </summary>
        public static RefreshListsEventDef ListsRefresher;
        public static AddLayoutEventDef AddLayoutEv;
        public static UpdateActionsReferencesEventDef UpdateReferences;

        /// <summary>
        /// Availability and visibility rules per semantic, fetched from ActionsData and replaced on
        /// every ApplyRestrictions call.
        /// </summary>
        private Dictionary<string, AtomBehavior> _actionsBehaviors;

        /// <summary>
        /// Builds the UI, gives the ten drop-down buttons their centered style and binds the page
        /// as data context. It then wires the static hubs to this instance and registers the
        /// subgroup layout before any refresh can run. RootLevelGroup is set false so
        /// PostModifyCustomValue processes edits.
        /// </summary>
        public ActionsPage()
        {
            InitializeComponent();
            ActionComponentsList = new ObservableCollection<ActionItemTemplate>();
            OpenViewerButton.SetCenterContainerStyle();
            RunAppButton.SetCenterContainerStyle();
            CopyActionButton.SetCenterContainerStyle();
            DeleteActionButton.SetCenterContainerStyle();
            EmailMapiButton.SetCenterContainerStyle();
            EmailSmtpButton.SetCenterContainerStyle();
            EmailOutlookButton.SetCenterContainerStyle();
            EmailOAuthButton.SetCenterContainerStyle();
            FTPButton.SetCenterContainerStyle();
            SFTPButton.SetCenterContainerStyle();
            DataContext = this;
            
            // Each hub is created fresh here, so handlers attached to an earlier page's hub no
            // longer receive events raised through the static field.
            ListsRefresher = new RefreshListsEventDef();
            ListsRefresher.RefreshListEvent += new RefreshListsEventDef.RefreshListsDelegate(ActionsManager_RefreshListEvent);

            UpdateReferences = new UpdateActionsReferencesEventDef();
            UpdateReferences.UpdateActionsReferencesEvent += new UpdateActionsReferencesEventDef.UpdateActionsReferencesDelegate(UpdateReferences_UpdateActionsReferencesEvent);

            AddLayoutEv = new AddLayoutEventDef();
            AddLayoutEv.AddLayoutEvent += new AddLayoutEventDef.AddLayoutDelegate(AddActionEv_AddActionEvent);
            DropDownButtons.DataContext = this;

            // The subgroup layout must be registered before the first row is selected, because
            // selection and AddEssentials look groups up by semantic in _childrenData.
            InitComponents(true);
            RootLevelGroup = false;
            // A value of -1 means there is no row to reselect after the next rebuild.
            selectedAction = -1;
        }

        /// <summary>
        /// Turns off the Execute flag of each viewer row and each MAPI e-mail row that has it on;
        /// rows of every other type keep their current state.
        /// </summary>
        private void UpdateReferences_UpdateActionsReferencesEvent(object sender, EventArgs e)
        {
            foreach (ActionItemTemplate item in ActionComponentsList)
            {
                if (item.ActualComponent is OpenViewerComponent && item.ActionComponent.ExecuteView)
                    item.ActionComponent.ExecuteView = false;
                else if (item.ActualComponent is EmailMapiComponent && item.ActionComponent.ExecuteView)
                    item.ActionComponent.ExecuteView = false;
            }
        }

        /// <summary>
        /// Registers layout data twice for each action type. The semantic key gets the object
        /// settings group, its panel name, a localized title and a hidden second header. The
        /// semantic/ACTION key gets the ActionGroup in the matching action panel. CreateGroup uses
        /// these entries, keyed by selectedSemantic and selectedActionSemantic, when a row's panel
        /// is first filled.
        /// </summary>
        public override void InitComponents(bool enableManagement)
        {
            // Titles come from the application's resource dictionary, so each of these keys has to
            // exist there when the page starts.
            _childrenData.Add(Semantics.OPEN, new SubGroupData(){GroupType = typeof (OpenViewerGroup), StackPanelName = "OpenViewerPanel", GroupName = App._resources["OpenViewerName"].ToString(), HideSecondGroupHeader = true}); 
            _childrenData.Add(Semantics.RUN, new SubGroupData() { GroupType = typeof(AfterSaveActionGroup), StackPanelName = "AfterSaveRunPanel", GroupName = App._resources["AfterSaveRunName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.COPY, new SubGroupData() { GroupType = typeof(AfterSaveCopyGroup), StackPanelName = "AfterSaveCopyPanel", GroupName = App._resources["AfterSaveCopyName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.DELETE, new SubGroupData() { GroupType = typeof(AfterSaveDeleteGroup), StackPanelName = "AfterSaveDeletePanel", GroupName = App._resources["AfterSaveDeleteName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.MAPI, new SubGroupData() { GroupType = typeof(EmailMapiGroup), StackPanelName = "EmailMAPIPanel", GroupName = App._resources["EmailMAPIName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.SMTP, new SubGroupData() { GroupType = typeof(EmailSmtpGroup), StackPanelName = "EmailSMTPPanel", GroupName = App._resources["EmailSMTPName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.OUTLOOK, new SubGroupData() { GroupType = typeof(EmailOutlookGroup), StackPanelName = "EmailOutlookPanel", GroupName = App._resources["EmailOutlookName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.OAUTH, new SubGroupData() { GroupType = typeof(EmailOAuthGroup), StackPanelName = "EmailOAuthPanel", GroupName = App._resources["EmailOAuthName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.FTP, new SubGroupData() { GroupType = typeof(FTPGroup), StackPanelName = "FTPPanel", GroupName = App._resources["FTPName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.SFTP, new SubGroupData() { GroupType = typeof(SFTPGroup), StackPanelName = "SFTPPanel", GroupName = App._resources["SFTPName"].ToString(), HideSecondGroupHeader = true });
            
            // Action-group keys: GetActionStackPanel builds selectedActionSemantic in exactly this
            // form, so a change to the key format here has to be matched there.
            _childrenData.Add(Semantics.OPEN + "/" + Semantics.ACTION, new SubGroupData() {GroupType = typeof (ActionGroup), StackPanelName = "OpenViewerActionPanel"});
            _childrenData.Add(Semantics.RUN + "/" + Semantics.ACTION, new SubGroupData() { GroupType = typeof(ActionGroup), StackPanelName = "AfterSaveRunActionPanel"});
            _childrenData.Add(Semantics.COPY + "/" + Semantics.ACTION, new SubGroupData() { GroupType = typeof(ActionGroup), StackPanelName = "AfterSaveCopyActionPanel" });
            _childrenData.Add(Semantics.DELETE + "/" + Semantics.ACTION, new SubGroupData() { GroupType = typeof(ActionGroup), StackPanelName = "AfterSaveDeleteActionPanel" });
            _childrenData.Add(Semantics.MAPI + "/" + Semantics.ACTION, new SubGroupData() { GroupType = typeof(ActionGroup), StackPanelName = "EmailMAPIActionPanel" });
            _childrenData.Add(Semantics.SMTP + "/" + Semantics.ACTION, new SubGroupData() { GroupType = typeof(ActionGroup), StackPanelName = "EmailSMTPActionPanel" });
            _childrenData.Add(Semantics.OUTLOOK + "/" + Semantics.ACTION, new SubGroupData() { GroupType = typeof(ActionGroup), StackPanelName = "EmailOutlookActionPanel" });
            _childrenData.Add(Semantics.OAUTH + "/" + Semantics.ACTION, new SubGroupData() { GroupType = typeof(ActionGroup), StackPanelName = "EmailOAuthActionPanel" });
            _childrenData.Add(Semantics.FTP + "/" + Semantics.ACTION, new SubGroupData() { GroupType = typeof(ActionGroup), StackPanelName = "FTPActionPanel" });
            _childrenData.Add(Semantics.SFTP + "/" + Semantics.ACTION, new SubGroupData() { GroupType = typeof(ActionGroup), StackPanelName = "SFTPActionPanel" });
           
        }

        /// <summary>
        /// The catalog and profile are reloaded first and the rows only afterwards, because the row
        /// rebuild reads the CurrentProfile that the first call sets.
        /// </summary>
        public void ActionsManager_RefreshListEvent(object sender, EventArgs e)
        {
            RefreshPresetsLists();
            RefreshActionPresets();
        }

        /// <summary>
        /// Maps the added preset's runtime type to its semantic and adds it as a new action; a
        /// preset of any other type leaves the semantic empty, and then nothing is added.
        /// </summary>
        private void AddActionEv_AddActionEvent(object sender, Preset objectPreset)
        {
            string semantic = string.Empty;

            if (objectPreset is OpenViewerPreset)
                semantic = Semantics.OPEN;

            if (objectPreset is AfterSaveActionPreset)
                semantic = Semantics.RUN;
            else if (objectPreset is AfterSaveCopyPreset)
                semantic = Semantics.COPY;
            else if (objectPreset is AfterSaveDeletePreset)
                semantic = Semantics.DELETE;
            else if (objectPreset is EmailMapiPreset)
                semantic = Semantics.MAPI;
            else if (objectPreset is EmailSmtpPreset)
                semantic = Semantics.SMTP;
            else if (objectPreset is EmailOutlookPreset)
                semantic = Semantics.OUTLOOK;
            else if (objectPreset is EmailOAuthPreset)
                semantic = Semantics.OAUTH;
            else if (objectPreset is FTPPreset)
                semantic = Semantics.FTP;
            else if (objectPreset is SFTPPreset)
                semantic = Semantics.SFTP;

            if (semantic != string.Empty)
                AddAction(objectPreset, semantic);
        }

        /// <summary>
        /// Adds the object preset to the profile under its semantic only when no row already uses a
        /// preset with the same Id, so several rows can share one profile reference. It then
        /// creates the row and appends the row's action preset to the ACTION references of each
        /// profile entry under the semantic whose Id matches. For example, adding an FTP preset
        /// that one row already uses counts 1, skips AddReference, and puts a second action beside
        /// the first.
        /// </summary>
        public Component AddAction(Preset selectedPreset, string semantic)
        {
            if (GetNumberOfOccurencesById(selectedPreset, ActionComponentsList) == 0)
                CurrentProfile.AddReference(semantic, selectedPreset);
            
            var newActionItem = AddNewActionComponent(selectedPreset);

            foreach (Preset p in CurrentProfile.References[semantic])
            {
                if (p.Id == selectedPreset.Id)
                    p.AddReference(Semantics.ACTION, newActionItem.ActionComponent.CurrentPreset);
            }

            // The row's typed component is returned so the caller can bind the object settings
            // panel to it.
            return newActionItem.ActualComponent;
        }

        /// <summary>
        /// Counts rows whose object preset has the given Id. Delete treats a count of 1 as meaning
        /// the row being removed is the last user of that profile reference; AddAction treats 0 as
        /// meaning the preset is not yet referenced.
        /// </summary>
        private int GetNumberOfOccurencesById(Preset preset, Collection<ActionItemTemplate> presets)
        {
            int count = 0;

            foreach (ActionItemTemplate p in presets)
            {
                if (p.ActualPreset.Id.Equals(preset.Id))
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Builds a row for an object preset: a new temporary action preset from ActionsData, an
        /// ActionComponent that shows it, and a typed component for the object preset chosen by its
        /// runtime type. The row is then appended and selected. Event wiring on both components
        /// routes later edits back to this page.
        /// </summary>
        private ActionItemTemplate AddNewActionComponent(Preset preset)
        {
            var actionComponent = new ActionComponent();
            actionComponent.InitView();

            // The action preset is requested for the profile/generate/action path; every field
            // that matters for the row is overwritten below with this row's values.
            var newPreset = ActionsData.RequestNewContextualPreset(Semantics.PROFILE + "/" + Semantics.GENERATE + "/" + Semantics.ACTION) as ActionPreset;

            #region CHANGE

            // Defaults for the new action: named after the object preset, continue on failure,
            // temporary and user customized, a fresh Guid so it does not collide with existing
            // actions, executed, no settings dialog, removable.
            newPreset.ActionName = preset.Metadata.Name;
            newPreset.FailAction = FailActionType.Continue;

            newPreset.IsDefault = false;
            newPreset.IsTemporary = true;
            newPreset.IsPrivate = false;
            newPreset.Creator = PresetCreator.UserCustomized;

            newPreset.Id = Guid.NewGuid();

            newPreset.ShowSettingsDlg = false;
            newPreset.Execute = true;
            newPreset.AllowRemoval = true;

            actionComponent.Presets.Add(newPreset);

            #endregion CHANGE

            // The view properties mirror the preset values just set, so the list shows them before
            // the user edits anything.
            actionComponent.ActionNameView = preset.Metadata.Name;
            actionComponent.FailActionView = FailActionType.Continue;
            actionComponent.CurrentPreset = newPreset;

            // New rows go at the end: with an offset of 0 and three rows already listed, the new
            // action gets index 3, which is its position once the Add below runs.
            actionComponent.ExecutionIndexView = hiddenExecutionIndexCount + ActionComponentsList.Count;

            actionComponent.PresetNameView = preset.Metadata.Name;
            actionComponent.Name = preset.Metadata.Name;
            actionComponent.ShowSettingsDlgView = false;
            actionComponent.ExecuteView = true;

            // A plain Component is the fallback when the preset matches none of the known types;
            // the viewer test is separate from the else-if chain that follows it.
            Component actualComp = new Component();

            if (preset is OpenViewerPreset)
                actualComp = new OpenViewerComponent();
            if (preset is AfterSaveActionPreset)
                actualComp = new AfterSaveActionComponent();
            else if (preset is AfterSaveCopyPreset)
               actualComp = new AfterSaveCopyComponent();
            else if (preset is AfterSaveDeletePreset)
               actualComp = new AfterSaveDeleteComponent();
            else if (preset is EmailMapiPreset)
               actualComp = new EmailMapiComponent();
            else if (preset is EmailSmtpPreset)
               actualComp = new EmailSmtpComponent();
            else if (preset is EmailOutlookPreset)
                actualComp = new EmailOutlookComponent();
            else if (preset is EmailOAuthPreset)
                actualComp = new EmailOAuthComponent();
            else if (preset is FTPPreset)
                actualComp = new FTPComponent();
            else if (preset is SFTPPreset)
                actualComp = new SFTPComponent();

            // Subscribing to the global-information update and raising it at once pushes the
            // current global values into the new component before it is shown.
            actualComp.InitView();
            WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
            WafGlobalInformation.Instance.OnValuesUpdated();

            // The row's component holds only this one preset, so its current and selected preset
            // are both the object preset itself.
            actualComp.Presets.Add(preset);
            actualComp.CurrentPreset = preset;
            actualComp.SelectedPreset = preset;
            // Edits in the row's object settings reach PostModifyCustomValue together with this
            // component, which decides whether the stored preset has to be replaced by a temporary
            // copy.
            actualComp.PreModifyEvent += PreModifyHandler;
            actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);
            actualComp.ChangedValueEvent += ChangedValueHandler;

            // The template ties the object preset, the action component and the typed component
            // into the one row that delete, move and edit code address by list index.
            var newActionItemTemplate = new ActionItemTemplate
            {
                ActualPreset = preset,
                ActionComponent = actionComponent,
                Name = newPreset.Metadata.Name,
                ActualComponent = actualComp
            };

            ActionComponentsList.Add(newActionItemTemplate);
            // Selecting the new last row raises the list's SelectionChanged, which builds and
            // binds the settings panels for it.
            selectedActionsObjects.SelectedIndex = ActionComponentsList.Count - 1;

            // The pre-modify handler is attached before OnPreModify is called, so the addition
            // itself is reported to PreModifyHandler.
            actionComponent.PreModifyEvent += PreModifyHandler;
            actionComponent.OnPreModify();
            actionComponent.ChangedValueEvent += ChangedValueHandler;

            return newActionItemTemplate;
        }

        /// <summary>
        /// Moves the selected row one place up by swapping its execution index with the row above
        /// and reinserting it one position earlier; row 0 or no selection does nothing. For
        /// example, rows 1 and 2 with indexes 3 and 5 end with the moved row at position 1 holding
        /// 3 and the other at position 2 holding 5. It reads only list state, so it is also called
        /// with null arguments.
        /// </summary>
        private void upButton_Click(object sender, RoutedEventArgs e)
        {
            var index = selectedActionsObjects.SelectedIndex;

            if (index > 0 && selectedActionsObjects.SelectedItem != null)
            {
                var currentItemTemplateSelected = ActionComponentsList[index].ActionComponent;
                var actualComponent = ActionComponentsList[index].ActualComponent;
                
                int oldHighIndex = ActionComponentsList[index].ActionComponent.ExecutionIndexView;
                int oldLowIndex = ActionComponentsList[index - 1].ActionComponent.ExecutionIndexView;

                ActionComponentsList[index].ActionComponent.ExecutionIndexView = oldLowIndex;
                ActionComponentsList[index - 1].ActionComponent.ExecutionIndexView = oldHighIndex;

                var selectedActionSelected = ActionComponentsList[index].ActualPreset;
              
                // The row is recreated as a new template holding the same components and preset,
                // with Name taken from PresetNameView; selecting index - 1 afterwards keeps the
                // moved row selected.
                ActionComponentsList.RemoveAt(index);
                ActionComponentsList.Insert(index - 1,
                    new ActionItemTemplate
                        {
                            ActualPreset = selectedActionSelected,
                            ActualComponent = actualComponent,
                            ActionComponent = currentItemTemplateSelected,
                            Name = currentItemTemplateSelected.PresetNameView
                        });

                selectedActionsObjects.SelectedIndex = index - 1;
            }
        }

        /// <summary>
        /// Mirror of the up move: swaps execution indexes with the row below and reinserts the row
        /// one position later; the last row or no selection does nothing. For example, rows 0 and 1
        /// with indexes 0 and 4 end with the moved row at position 1 holding 4.
        /// </summary>
        private void downButton_Click(object sender, RoutedEventArgs e)
        {
            var index = selectedActionsObjects.SelectedIndex;

            if (index >= 0 && index < selectedActionsObjects.Items.Count - 1 && selectedActionsObjects.SelectedItem != null)
            {
                var currentItemTemplateSelected = ActionComponentsList[index].ActionComponent;
                var actualComponent = ActionComponentsList[index].ActualComponent;

                int oldLowIndex = ActionComponentsList[index].ActionComponent.ExecutionIndexView;
                int oldHighIndex = ActionComponentsList[index + 1].ActionComponent.ExecutionIndexView;

                ActionComponentsList[index].ActionComponent.ExecutionIndexView = oldHighIndex;
                ActionComponentsList[index + 1].ActionComponent.ExecutionIndexView = oldLowIndex;

                var selectedActionSelected = ActionComponentsList[index].ActualPreset;

                ActionComponentsList.RemoveAt(index);
                ActionComponentsList.Insert(index + 1, 
                    new ActionItemTemplate
                        {
                            ActualPreset = selectedActionSelected,
                            ActualComponent = actualComponent,
                            ActionComponent = currentItemTemplateSelected,
                            Name = currentItemTemplateSelected.PresetNameView
                        });
              
                selectedActionsObjects.SelectedIndex = index + 1;
            }
        }

        /// <summary>
        /// Binds the settings area to a newly added action. GetObjectStackPanel finds the object
        /// panel by preset type and also sets selectedSemantic; the group is built once, bound to
        /// the row's component and shown. The matching action panel is shown next.
        /// GetObjectStackPanel must run first because GetActionStackPanel derives
        /// selectedActionSemantic from selectedSemantic.
        /// </summary>
        public void AddEssentials(Preset objectPreset, Component actualComponent)
        {
            var selectedPanel = GetObjectStackPanel(objectPreset);
            if (selectedPanel.Children.Count == 0)
            {
                var objectGroup = CreateGroup(selectedSemantic, _childrenData[selectedSemantic]);
                selectedPanel.Children.Add(objectGroup);
            }
            selectedPanel.DataContext = actualComponent;
            SetPanelsVisibility(selectedPanel);

            var selectedActionPanel = GetActionStackPanel(objectPreset);
            SetActionAtomsVisibility(selectedActionPanel);
        }

        /// <summary>
        /// Shows the given object panel among LocalPanel's stack panels only when the selected
        /// row's action allows removal; every other panel, or all of them when the flag is off or
        /// the panel is null, is collapsed.
        /// </summary>
        private void SetPanelsVisibility(StackPanel selectedPanel)
        {
            foreach (var child in LocalPanel.Children)
            {
                if (child is StackPanel)
                {
                    if (child == selectedPanel && (selectedActionsObjects.SelectedItem as ActionItemTemplate).ActionComponent.AllowRemovalView)
                        (child as StackPanel).Visibility = Visibility.Visible;
                    else (child as StackPanel).Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Shows the given action panel and collapses every other stack panel in ActionAtomsPanel;
        /// a null panel collapses all of them.
        /// </summary>
        private void SetActionAtomsVisibility(StackPanel selectedPanel)
        {
            foreach (var child in ActionAtomsPanel.Children)
            {
                if (child is StackPanel)
                {
                    if (child == selectedPanel)
                        (child as StackPanel).Visibility = Visibility.Visible;
                    else (child as StackPanel).Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Removes the selected row. For the row's object type it finds the profile entries with
        /// the row's preset Id and removes the row's action preset from their ACTION list. It then
        /// drops the object preset from the profile when this row was its only user. Afterwards it
        /// raises the pre-modify notification, selects a neighbour, removes the row and shifts
        /// later execution indexes down by one.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            SecondaryAdditionalInfo = AdditionalInfo;
            var index = selectedActionsObjects.SelectedIndex;

            if (index >= 0 && index <= selectedActionsObjects.Items.Count - 1)
            {
                // Each branch below repeats the same unlink for one object type, so a new action
                // type needs its own branch here as well as in the other type switches of this
                // page.
                if (ActionComponentsList[index].ActualPreset is OpenViewerPreset)
                {
                    foreach (OpenViewerPreset o in CurrentProfile.References[Semantics.OPEN])
                    {
                        if (o.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach (ActionPreset ap in o.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    o.RemoveReference(Semantics.ACTION, ap);
                                    // The break ends the scan once the action is removed, so the
                                    // List being enumerated is not advanced after it has changed.
                                    break;
                                }
                            }
                        }
                    }
                    // A count of 1 means this row is the last one using the object preset, so the
                    // profile reference is removed too; when two rows share it, the reference
                    // stays for the other row.
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.OPEN, ActionComponentsList[index].ActualPreset);
                }

                // Same unlink for run actions; the chain of else-if branches from here on covers
                // the remaining object types one by one.
                if (ActionComponentsList[index].ActualPreset is AfterSaveActionPreset)
                {
                    foreach (AfterSaveActionPreset asa in CurrentProfile.References[Semantics.RUN])
                    {
                        if (asa.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach(ActionPreset ap in asa.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    asa.RemoveReference(Semantics.ACTION, ap);
                                    break;
                                }
                            }
                        }
                    }
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.RUN, ActionComponentsList[index].ActualPreset);
                }
                else if (ActionComponentsList[index].ActualPreset is AfterSaveCopyPreset)
                {
                    foreach (AfterSaveCopyPreset asc in CurrentProfile.References[Semantics.COPY])
                    {
                        if (asc.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach (ActionPreset ap in asc.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    asc.RemoveReference(Semantics.ACTION, ap);
                                    break;
                                }
                            }
                        }
                    }
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.COPY, ActionComponentsList[index].ActualPreset);
                }
                else if (ActionComponentsList[index].ActualPreset is AfterSaveDeletePreset)
                {
                    foreach (AfterSaveDeletePreset asd in CurrentProfile.References[Semantics.DELETE])
                    {
                        if (asd.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach (ActionPreset ap in asd.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    asd.RemoveReference(Semantics.ACTION, ap);
                                    break;
                                }
                            }
                        }
                    }
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.DELETE, ActionComponentsList[index].ActualPreset);
                }

                else if (ActionComponentsList[index].ActualPreset is EmailMapiPreset)
                {
                    foreach (EmailMapiPreset em in CurrentProfile.References[Semantics.MAPI])
                    {
                        if (em.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach (ActionPreset ap in em.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    em.RemoveReference(Semantics.ACTION, ap);
                                    break;
                                }
                            }
                        }
                    }
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.MAPI, ActionComponentsList[index].ActualPreset);
                }
                else if (ActionComponentsList[index].ActualPreset is EmailSmtpPreset)
                {
                    foreach (EmailSmtpPreset em in CurrentProfile.References[Semantics.SMTP])
                    {
                        if (em.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach (ActionPreset ap in em.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    em.RemoveReference(Semantics.ACTION, ap);
                                    break;
                                }
                            }
                        }
                    }
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.SMTP, ActionComponentsList[index].ActualPreset);
                }
                else if (ActionComponentsList[index].ActualPreset is EmailOutlookPreset)
                {
                    foreach (EmailOutlookPreset eo in CurrentProfile.References[Semantics.OUTLOOK])
                    {
                        if (eo.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach (ActionPreset ap in eo.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    eo.RemoveReference(Semantics.ACTION, ap);
                                    break;
                                }
                            }
                        }
                    }
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.OUTLOOK, ActionComponentsList[index].ActualPreset);
                }
                else if (ActionComponentsList[index].ActualPreset is EmailOAuthPreset)
                {
                    foreach (EmailOAuthPreset eoa in CurrentProfile.References[Semantics.OAUTH])
                    {
                        if (eoa.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach (ActionPreset ap in eoa.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    eoa.RemoveReference(Semantics.ACTION, ap);
                                    break;
                                }
                            }
                        }
                    }
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.OAUTH, ActionComponentsList[index].ActualPreset);
                }
                else if (ActionComponentsList[index].ActualPreset is FTPPreset)
                {
                    foreach (FTPPreset ftp in CurrentProfile.References[Semantics.FTP])
                    {
                        if (ftp.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach (ActionPreset ap in ftp.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    ftp.RemoveReference(Semantics.ACTION, ap);
                                    break;
                                }
                            }
                        }
                    }
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.FTP, ActionComponentsList[index].ActualPreset);
                }
                else if (ActionComponentsList[index].ActualPreset is SFTPPreset)
                {
                    foreach (SFTPPreset sftp in CurrentProfile.References[Semantics.SFTP])
                    {
                        if (sftp.Id == ActionComponentsList[index].ActualPreset.Id)
                        {
                            foreach (ActionPreset ap in sftp.References[Semantics.ACTION])
                            {
                                if (ap.Id == ActionComponentsList[index].ActionComponent.CurrentPreset.Id)
                                {
                                    sftp.RemoveReference(Semantics.ACTION, ap);
                                    break;
                                }
                            }
                        }
                    }
                    if (GetNumberOfOccurencesById(ActionComponentsList[index].ActualPreset, ActionComponentsList) == 1)
                        CurrentProfile.RemoveReference(Semantics.SFTP, ActionComponentsList[index].ActualPreset);
                }

                // The pre-modify notification is raised while the row is still in the list, before
                // any selection change or removal.
                ActionComponentsList[index].ActionComponent.OnPreModify();

                // A neighbour is selected before the removal so the selection stays valid: the row
                // above when one exists, otherwise the row below, which becomes row 0 once this
                // row is gone.
                if (index - 1 >= 0)
                {
                    selectedActionsObjects.SelectedIndex = index - 1;
                    selectedActionsObjects.SelectedItem = ActionComponentsList[index - 1];
                }
                else if (index + 1 <= selectedActionsObjects.Items.Count - 1)
                {
                    selectedActionsObjects.SelectedIndex = index + 1;
                    selectedActionsObjects.SelectedItem = ActionComponentsList[index + 1];
                }

                    ActionComponentsList.RemoveAt(index);

                    // Later rows move up one position, so their execution indexes drop by one:
                    // indexes 0, 1, 2, 3 with row 1 deleted leave 0, 1, 2.
                    for (int i = index; i < ActionComponentsList.Count; i++)
                        ActionComponentsList[i].ActionComponent.ExecutionIndexView--;
            }
        }

        /// <summary>
        /// Sends a request to ActionsData for the drop-down's component and semantic with the flag
        /// set to true; the manage button below sends the same request with false.
        /// </summary>
        private void Action_NewButtonClick(object sender, RoutedEventArgs e)
        {
            ActionsData.SendObjectRequest(selectedComponent.GUID, null, true, selectedSemantic);
        }

        private void Action_ManageButtonClick(object sender, RoutedEventArgs e)
        {
                ActionsData.SendObjectRequest(selectedComponent.GUID, null, false, selectedSemantic);
        }

        /// <summary>
        /// Prepares a drop-down when it opens. The event is marked handled, the catalog component
        /// and semantic are picked by the button's name, and ListBoxPresets gets one entry per
        /// preset of that component. Without a current profile nothing happens.
        /// </summary>
        private void DropDownButtonClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if (CurrentProfile != null)
            {
                (sender as DropDownButton).SetLinkVsibility(true);

                // An existing collection is cleared and reused rather than replaced; only the
                // first click creates it.
                if (ListBoxPresets == null)
                    ListBoxPresets = new ObservableCollection<DropDownItemTemplate>();
                else
                    ListBoxPresets.Clear();

                switch ((e.Source as DropDownButton).Name)
                {
                    case "OpenViewerButton":
                        selectedComponent = OpenViewerComponent;
                        selectedSemantic = Semantics.OPEN;
                        break;
                    case "RunAppButton":
                        selectedComponent = RunApplicationComponent;
                        selectedSemantic = Semantics.RUN;
                        break;
                    case "CopyActionButton":
                        selectedComponent = AfterSaveCopyComponent;
                        selectedSemantic = Semantics.COPY;
                        break;
                    case "DeleteActionButton":
                        selectedComponent = AfterSaveDeleteComponent;
                        selectedSemantic = Semantics.DELETE;
                        break;
                    case "EmailMapiButton":
                        selectedComponent = EmailMapiComponent;
                        selectedSemantic = Semantics.MAPI;
                        break;
                    case "EmailSmtpButton":
                        selectedComponent = EmailSmtpComponent;
                        selectedSemantic = Semantics.SMTP;
                        break;
                    case "EmailOutlookButton":
                        selectedComponent = EmailOutlookComponent;
                        selectedSemantic = Semantics.OUTLOOK;
                        break;
                    case "EmailOAuthButton":
                        selectedComponent = EmailOAuthComponent;
                        selectedSemantic = Semantics.OAUTH;
                        break;
                    case "FTPButton":
                        selectedComponent = FTPComponent;
                        selectedSemantic = Semantics.FTP;
                        break;
                    case "SFTPButton":
                        selectedComponent = SFTPComponent;
                        selectedSemantic = Semantics.SFTP;
                        break;
                }

                // When the component or its list is null the drop-down gets an empty list.
                if (selectedComponent != null && selectedComponent.Presets != null)
                    foreach (Preset pr in selectedComponent.Presets)
                    {
                        string presetName;
                        // Names shared by more than one preset get the author appended, so two
                        // presets named Archive show as Archive(author) each, while a unique name
                        // stays bare.
                        if (GetNumberOfOccurencesByName(pr, selectedComponent.Presets) > 1)
                            presetName = pr.Metadata.Name.ToString() + "(" + pr.Metadata.Author.ToString() + ")";
                        else
                            presetName = pr.Metadata.Name.ToString();

                        ListBoxPresets.Add(new OverlayItemTemplate
                        {
                            Name = presetName,
                            Description = pr.Metadata.Description
                        });
                    }
                

                (sender as DropDownButton).ItemsList = ListBoxPresets;
            }
        }

        /// <summary>
        /// Counts presets whose name equals the given preset's name, including the given preset
        /// when it is in the list, so any result above 1 marks a duplicate name.
        /// </summary>
        private int GetNumberOfOccurencesByName(Preset givenPreset, Collection<Preset> presets)
        {
            int count = 0;

            foreach (Preset pr in presets)
            {
                if (pr.Metadata.Name == givenPreset.Metadata.Name)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Adds the preset picked in the open drop-down as a new action. The profile's first
        /// save-options reference decides the location. With a server location the viewer and MAPI
        /// e-mail components are refused with an error box; every other combination goes ahead.
        /// </summary>
        private void ComboBoxListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentProfile != null && (e.OriginalSource as ListBox).SelectedIndex > -1)
            {
                // Reads the first reference under the save semantic as save options, so the
                // profile has to hold one there.
                var serverLocation = CurrentProfile.References[Semantics.SAVE][0] as SaveOptionsPreset;

                if (serverLocation.Location != NovaPDFUtils.NovaUtil.LocationType.Server ||
                   (serverLocation.Location == NovaPDFUtils.NovaUtil.LocationType.Server &&
                        selectedComponent != OpenViewerComponent &&
                        selectedComponent != EmailMapiComponent))
                {
                    var presetIndex = (e.OriginalSource as ListBox).SelectedIndex;
                    var item = (e.OriginalSource as ListBox).SelectedItem;
                    Preset selectedPreset = null;
                    if (item != null)
                    {
                        // The list index is used directly on selectedComponent.Presets, which
                        // holds because ListBoxPresets was built from that list in the same order.
                        selectedPreset = selectedComponent.Presets[presetIndex];

                        // AddAction creates the row and the profile links; AddEssentials then
                        // binds and shows the row's settings panels.
                        var actionComponent = AddAction(selectedPreset, selectedSemantic);
                        AddEssentials(selectedPreset, actionComponent);
                    }
                    // The ListView is pointed at ActionComponentsList again because
                    // RefreshActionPresets may have replaced the collection object.
                    selectedActionsObjects.ItemsSource = ActionComponentsList;
                    selectedActionsObjects.DataContext = ActionComponentsList;

                    //Close Action Window after adding
                    (((((e.OriginalSource as ListBox).Parent as ScrollViewer).Parent as StackPanel).Parent as Border).Parent as System.Windows.Controls.Primitives.Popup).IsOpen = false;
                    // Selects the newly appended row after the drop-down has closed.
                    selectedActionsObjects.SelectedIndex = ActionComponentsList.Count - 1;

                    // In the OEM build a delete action stays last: when the row before the new one
                    // is a delete action, the new row is moved up one place, so rows [A, delete,
                    // new] become [A, new, delete].
                    if (App.IsOEMVersion && ActionComponentsList.Count >= 2)
                    {
                        if (ActionComponentsList[ActionComponentsList.Count - 2].ActualPreset is AfterSaveDeletePreset)
                            upButton_Click(null, null);
                    }

                    // Vendor presets publish their vendor name through
                    // MainWindow.PredefinedSelectedValue; presets from any other creator clear it.
                    if (selectedPreset.Creator == PresetCreator.Vendor)
                    {
                        MainWindow.PredefinedSelectedValue = selectedPreset.VendorName;
                    }
                    else MainWindow.PredefinedSelectedValue = string.Empty;
                }

                else
                {
                    // Server location with a viewer or MAPI action: an error box is shown and
                    // nothing is added.
                    var msgBoxMainWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.ERROR, MessageBoxWindow.BoxType.OK)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["ServerLocationActionsError"].ToString()
                    };

                    msgBoxMainWindow.ShowDialog();
                }
            }
        }

        #region Refresh Lists

        /// <summary>
        /// Loads the catalog side. The first call, detected by RunApplicationComponent being null,
        /// creates and initialises the shared per-type components; later calls empty their preset
        /// lists. The profile and edition are then read, each type's presets are copied into its
        /// component by a fixed component identifier, and restrictions are applied.
        /// </summary>
        public void RefreshPresetsLists()
        {
            if (RunApplicationComponent == null)
            {
                // Each component is created and then initialised before any presets are copied
                // into it.
                OpenViewerComponent = new OpenViewerComponent();
                RunApplicationComponent = new AfterSaveActionComponent();
                AfterSaveCopyComponent = new AfterSaveCopyComponent();
                AfterSaveDeleteComponent = new AfterSaveDeleteComponent();
                EmailMapiComponent = new EmailMapiComponent();
                EmailSmtpComponent = new EmailSmtpComponent();
                EmailOutlookComponent = new EmailOutlookComponent();
                EmailOAuthComponent = new EmailOAuthComponent();
                GeneratePDFComponent = new GeneratePDFComponent();
                FTPComponent = new FTPComponent();
                SFTPComponent = new SFTPComponent();

                OpenViewerComponent.InitView();
                RunApplicationComponent.InitView();
                AfterSaveCopyComponent.InitView();
                AfterSaveDeleteComponent.InitView();
                EmailMapiComponent.InitView();
                EmailSmtpComponent.InitView();
                EmailOutlookComponent.InitView();
                EmailOAuthComponent.InitView();
                GeneratePDFComponent.InitView();
                FTPComponent.InitView();
                SFTPComponent.InitView();
            }

            else
            {
                // Failures while emptying the lists are ignored, so the refresh goes on to load
                // fresh presets in every case.
                try
                {
                    OpenViewerComponent.Presets.Clear();
                    RunApplicationComponent.Presets.Clear();
                    AfterSaveCopyComponent.Presets.Clear();
                    AfterSaveDeleteComponent.Presets.Clear();
                    EmailMapiComponent.Presets.Clear();
                    EmailSmtpComponent.Presets.Clear();
                    EmailOutlookComponent.Presets.Clear();
                    EmailOAuthComponent.Presets.Clear();
                    GeneratePDFComponent.Presets.Clear();
                    FTPComponent.Presets.Clear();
                    SFTPComponent.Presets.Clear();
                }
                catch
                {
                }
            }

            // CurrentProfile is replaced here, and the refresh handler reads it right afterwards
            // when it rebuilds the rows.
            CurrentProfile = ActionsData.GetCurrentProfile();
            Edition = ActionsData.GetEdition();

            // Run Application
            var runPresets = ActionsData.GetPresetsForComponent(Guid.Parse("8c373efd5fd64df6ba795c1861059bf6"));
            // Each list is copied with ignoreDefaults false, so default presets appear in the
            // drop-down as well.
            CopyPresetsInComponent(runPresets, RunApplicationComponent, false);

            // Open Viewer
            var viewerPresets = ActionsData.GetPresetsForComponent(Guid.Parse("5891437e57c04065bd4d6e86b034df23"));
            CopyPresetsInComponent(viewerPresets, OpenViewerComponent, false);

            // After Save Copy
            var copyPresets = ActionsData.GetPresetsForComponent(Guid.Parse("9f680557c7a044108e03b2d41d5e00fc"));
            CopyPresetsInComponent(copyPresets, AfterSaveCopyComponent, false);

            // After Save Delete
            var deletePresets = ActionsData.GetPresetsForComponent(Guid.Parse("b016d61f5b5542328792714b88414cac"));
            CopyPresetsInComponent(deletePresets, AfterSaveDeleteComponent, false);

            // Email MAPI
            var mapiPresets = ActionsData.GetPresetsForComponent(Guid.Parse("dc0a340984c74a02bad612d522ada14e"));
            CopyPresetsInComponent(mapiPresets, EmailMapiComponent, false);

            // Email SMTP
            var smtpPresets = ActionsData.GetPresetsForComponent(Guid.Parse("c3550d3ea6364bb8b1a79043723c1ca9"));
            CopyPresetsInComponent(smtpPresets, EmailSmtpComponent, false);

            // Email Outlook
            var outlookPresets = ActionsData.GetPresetsForComponent(Guid.Parse("d5e81884b4de4bf695213810a9b341f5"));
            CopyPresetsInComponent(outlookPresets, EmailOutlookComponent, false);
            // An empty Outlook list turns off the popup offset change for that button.
            if (outlookPresets.Count == 0)
            {
                EmailOutlookButton.ChangePopupOffset = false;
            }

            // Email OAuth
            var oauthPresets = ActionsData.GetPresetsForComponent(Guid.Parse("24b5c88421b84825a400f9e3e3c969b0"));
            CopyPresetsInComponent(oauthPresets, EmailOAuthComponent, false);
            if (oauthPresets.Count == 0)
            {
                EmailOutlookButton.ChangePopupOffset = false;
            }

            // FTP
            var ftpPresets = ActionsData.GetPresetsForComponent(Guid.Parse("e3368b0b0e4a456caf98b8511b96dd19"));
            CopyPresetsInComponent(ftpPresets, FTPComponent, false);
            // An empty FTP list gives that button's popup a fixed width of 96; SFTP below does the
            // same for its button.
            if (ftpPresets.Count == 0)
            {
                FTPButton.PopupWidth = 96;
            }

            //SFTP
            var sftpPresets = ActionsData.GetPresetsForComponent(Guid.Parse("aa1828a2b2a2493f91b6d366d2e7d2d0"));
            CopyPresetsInComponent(sftpPresets, SFTPComponent, false);
            if (sftpPresets.Count == 0)
            {
                SFTPButton.PopupWidth = 96;
            }

            // Restrictions run last, so button visibility reflects the behaviors loaded for the
            // fresh profile.
            ApplyRestrictions();
        }

        /// <summary>
        /// Appends presets to a catalog component. With ignoreDefaults true, default presets are
        /// skipped unless the list holds at most one preset, so a lone default still appears. A
        /// null list adds nothing. The changed-value handler is subscribed whether or not presets
        /// were added.
        /// </summary>
        private void CopyPresetsInComponent(Collection<Preset> presets, Component component, bool ignoreDefaults)
        {
            if (presets != null)
            {
                foreach (Preset p in presets)
                {
                    if (ignoreDefaults)
                    {
                        if (!p.IsDefault || presets.Count <= 1)
                            component.Presets.Add(p);
                    }
                    else
                    {
                        component.Presets.Add(p);
                    }
                }
            }
                component.ChangedValueEvent += ChangedValueHandler;
        }

        #endregion

        #region Apply Restrictions

        /// <summary>
        /// Fetches per-semantic behaviors for the profile and applies them to each drop-down
        /// button. It then overrides the OAuth button from catalog and license data. Finally it
        /// collapses a section's label and separator when every button in that section is
        /// collapsed.
        /// </summary>
        private void ApplyRestrictions()
        {
            if (_actionsBehaviors == null)
                _actionsBehaviors = new Dictionary<string, AtomBehavior>();
            else
                _actionsBehaviors.Clear();

            // The dictionary returned here replaces the one created or cleared just above.
            _actionsBehaviors = ActionsData.GetRestrictions(Semantics.PROFILE);

            ApplyAtomRestriction(_actionsBehaviors, RunAppButton, Semantics.RUN);
            ApplyAtomRestriction(_actionsBehaviors, CopyActionButton, Semantics.COPY);
            ApplyAtomRestriction(_actionsBehaviors, DeleteActionButton, Semantics.DELETE);
            ApplyAtomRestriction(_actionsBehaviors, EmailMapiButton, Semantics.MAPI);
            ApplyAtomRestriction(_actionsBehaviors, EmailSmtpButton, Semantics.SMTP);
            ApplyAtomRestriction(_actionsBehaviors, EmailOutlookButton, Semantics.OUTLOOK);
            ApplyAtomRestriction(_actionsBehaviors, EmailOAuthButton, Semantics.OAUTH);

            // if the EmailOAuthButton does not have the semantic added on the catalog
            if (NovaUtil.Instance.GetSemanticNode(Semantics.OAUTH) == null)
            {
                EmailOAuthButton.Visibility = Visibility.Collapsed;
            }
            // if the license does not have the required feature
            else if (!NovaUtil.Instance.LicenseFeatures.ContainsKey(NovaUtil.Instance.Codes.featuresCodes["pdfEmailOAUTH"]))
            {
                // This branch runs only when the license has no OAuth entry at all, and then the
                // button follows the general e-mail feature; with an OAuth entry present, the
                // visibility set by ApplyAtomRestriction above stays.
                EmailOAuthButton.Visibility =
                    NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]]
                        ? Visibility.Visible
                        : Visibility.Collapsed;
            }

            // The viewer, FTP and SFTP buttons are restricted after the OAuth override; each call
            // touches only its own button, so this order has no effect on the others.
            ApplyAtomRestriction(_actionsBehaviors, OpenViewerButton, Semantics.OPEN);
            ApplyAtomRestriction(_actionsBehaviors, FTPButton, Semantics.FTP);
            ApplyAtomRestriction(_actionsBehaviors, SFTPButton, Semantics.SFTP);

            // The local section's label and separator collapse only when the viewer, delete, copy
            // and run buttons are all collapsed.
            if (OpenViewerButton.Visibility == Visibility.Collapsed && 
                DeleteActionButton.Visibility == Visibility.Collapsed && 
                CopyActionButton.Visibility == Visibility.Collapsed && 
                RunAppButton.Visibility == Visibility.Collapsed)
            {
                LocalGroupLabel.Visibility = Visibility.Collapsed;
                LocalGroupSeparator.Visibility = Visibility.Collapsed;
            }

            // The e-mail section collapses only when all four e-mail buttons, OAuth included after
            // its override above, are collapsed.
            if (EmailMapiButton.Visibility == Visibility.Collapsed && 
                EmailSmtpButton.Visibility == Visibility.Collapsed && 
                EmailOutlookButton.Visibility == Visibility.Collapsed &&
                EmailOAuthButton.Visibility == Visibility.Collapsed)
            {
                EmailGroupLabel.Visibility = Visibility.Collapsed;
                EmailGroupSeparator.Visibility = Visibility.Collapsed;
            }

            // The upload section has only a label to hide, and it hides only when both FTP and
            // SFTP are collapsed.
            if (FTPButton.Visibility == Visibility.Collapsed && 
                SFTPButton.Visibility == Visibility.Collapsed)
            {
                UploadGroupLabel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Applies the behavior stored under the button's semantic: enabled state from IsAvailable
        /// and visibility from IsVisible, with an invisible button collapsed so it takes no space.
        /// A semantic missing from the dictionary leaves the button as it was.
        /// </summary>
        private void ApplyAtomRestriction(Dictionary<string, AtomBehavior> behaviors, Atom atom, string semantic)
        {
            foreach (KeyValuePair<string, AtomBehavior> pair in behaviors)
            {
                if (pair.Key == semantic)
                {
                    atom.Behavior = pair.Value;
                    atom.Enable(atom.Behavior.IsAvailable);

                    atom.Visibility = atom.Behavior.IsVisible ? Visibility.Visible : Visibility.Hidden;

                    if (atom.Visibility == Visibility.Hidden)
                    {
                        atom.Visibility = Visibility.Collapsed;
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds every row from the profile. The generate preset's actions come first, then each
        /// action type in turn; every action preset in an object preset's ACTION references becomes
        /// one row with a new ActionComponent and a new typed component. Rows are inserted at
        /// GetInsertIndex so the list follows execution index whatever the reading order. Execute
        /// is switched off where the license lacks the feature, and all settings panels are emptied
        /// so groups are rebuilt on the next selection.
        /// </summary>
        public void RefreshActionPresets()
        {
            try
            {
                // Emptying the old collection is attempted first; an error while doing so is
                // ignored.
                ActionComponentsList.Clear();
            }
            catch
            {
            }

            // A new collection replaces the old one, and the ListView is pointed at it near the
            // end of this method.
            ActionComponentsList = new ObservableCollection<ActionItemTemplate>();
            // Running total used only by OEM delete rows. The generate loop adds 1 per action;
            // every other loop adds the number of presets under its semantic for each action it
            // reads.
            int totalHiddenItemCount = 0;

            if (CurrentProfile != null)
            {
                List<Preset> presets;
                if (CurrentProfile.References.ContainsKey(Semantics.GENERATE))
                {
                    presets = CurrentProfile.References[Semantics.GENERATE];
                    if (presets != null && presets.Count > 0)
                    {
                        // Only the first generate preset is read; its actions become rows whose
                        // typed component is a GeneratePDFComponent holding that preset.
                        Preset generatePreset = presets[0];
                        if (generatePreset.References.ContainsKey(Semantics.ACTION))
                            if (generatePreset.References[Semantics.ACTION].Count > 0)
                            {
                                foreach (ActionPreset ap in generatePreset.References[Semantics.ACTION])
                                {
                                    totalHiddenItemCount++;
                                    // The position is computed before the insert, from the rows
                                    // already listed, so the new row lands in execution-index
                                    // order; see GetInsertIndex.
                                    int insertIndex = GetInsertIndex(ap as ActionPreset);

                                    ActionComponent actionComponent = new ActionComponent();
                                    actionComponent.InitView();
                                    // The action component holds only this action preset, and
                                    // ExecutionIndexView starts from the index stored in it.
                                    actionComponent.CurrentPreset = ap as ActionPreset;
                                    actionComponent.Presets.Add(ap as ActionPreset);
                                    actionComponent.ExecutionIndexView = (ap as ActionPreset).ExecutionIndex;
                                    actionComponent.ActionNameView = ap.Metadata.Name;

                                    GeneratePDFComponent actualComp = new GeneratePDFComponent();
                                    actualComp.InitView();
                                    actualComp.Presets.Add(generatePreset);
                                    actualComp.CurrentPreset = generatePreset;
                                    // The description shown for a generate row comes from the
                                    // action preset rather than from the generate preset.
                                    actualComp.PresetDescriptionView = ap.Metadata.Description;
                                    actualComp.PreModifyEvent += PreModifyHandler;
                                    // Each closure captures the actualComp declared inside this
                                    // iteration, so edits reach that row's own component.
                                    actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                    ActionComponentsList.Insert(insertIndex, 
                                                                new ActionItemTemplate
                                                                { 
                                                                    ActualPreset = generatePreset, 
                                                                    ActualComponent = actualComp, 
                                                                    ActionComponent = actionComponent, 
                                                                    Name = ap.Metadata.Name
                                                                });

                                    actionComponent.PreModifyEvent += PreModifyHandler;
                                    actionComponent.ChangedValueEvent += ChangedValueHandler;
                                    actualComp.ChangedValueEvent += ChangedValueHandler;
                                }
                            }
                    }
                }

                // Viewer actions: each viewer preset in the profile with action links gives one
                // row per linked action preset, bound to a new OpenViewerComponent that holds the
                // viewer preset.
                if (CurrentProfile.References.ContainsKey(Semantics.OPEN))
                {
                    presets = CurrentProfile.References[Semantics.OPEN];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset p in presets)
                        {
                            if (p.References.ContainsKey(Semantics.ACTION))
                                if (p.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset ap in p.References[Semantics.ACTION])
                                    {
                                        // The count grows by the number of viewer presets for each
                                        // action read, not by one.
                                        totalHiddenItemCount += presets.Count;
                                        int insertIndex = GetInsertIndex(ap as ActionPreset);

                                        ActionComponent actionComponent = new ActionComponent();
                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = ap as ActionPreset;
                                        actionComponent.Presets.Add(ap as ActionPreset);
                                        actionComponent.ExecutionIndexView = (ap as ActionPreset).ExecutionIndex;
                                        actionComponent.ActionNameView = p.Metadata.Name;

                                        // Without the "pdfAfterSaveAction" license feature, a
                                        // viewer action's Execute flag is turned off as it loads.
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveAction"]])
                                        {
                                            if (actionComponent.ExecuteView)
                                                actionComponent.ExecuteView = false;
                                        }

                                        OpenViewerComponent actualComp = new OpenViewerComponent();
                                        actualComp.InitView();
                                        actualComp.Presets.Add(p);
                                        actualComp.CurrentPreset = p;
                                        actualComp.PreModifyEvent += PreModifyHandler;
                                        actualComp.SelectedPreset = p;
                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        // The viewer component receives current global values
                                        // right after it subscribes to updates.
                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();

                                        ActionComponentsList.Insert(insertIndex, 
                                                                    new ActionItemTemplate
                                                                    {
                                                                        ActualPreset = p, 
                                                                        ActionComponent = actionComponent, 
                                                                        Name = ap.Metadata.Name,
                                                                        ActualComponent = actualComp
                                                                    });

                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }                
                }

                // Run actions follow the same pattern, with AfterSaveActionComponent rows.
                if (CurrentProfile.References.ContainsKey(Semantics.RUN))
                {
                    presets = CurrentProfile.References[Semantics.RUN];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset arp in presets)
                        {
                            if (arp.References.ContainsKey(Semantics.ACTION))
                                if (arp.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset arap in arp.References[Semantics.ACTION])
                                    {
                                        totalHiddenItemCount += presets.Count;
                                        int insertIndex = GetInsertIndex(arap as ActionPreset);

                                        ActionComponent actionComponent = new ActionComponent();

                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = arap;
                                        actionComponent.Presets.Add(arap as ActionPreset);
                                        actionComponent.ExecutionIndexView = (arap as ActionPreset).ExecutionIndex;

                                        // In the OEM build a vendor-created run preset shows a
                                        // fixed localized name instead of its own name.
                                        if (arp.Creator == PresetCreator.Vendor && App.IsOEMVersion)
                                            actionComponent.ActionNameView = App._resources["RunAppAction"].ToString();
                                        else
                                            actionComponent.ActionNameView = arp.Metadata.Name;

                                        // A missing "pdfAfterSaveActionExtra" feature turns
                                        // Execute off, except in the OEM build, where the stored
                                        // flag is kept.
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveActionExtra"]])
                                            if (actionComponent.ExecuteView && !App.IsOEMVersion)
                                                actionComponent.ExecuteView = false;

                                        AfterSaveActionComponent actualComp = new AfterSaveActionComponent();

                                        actualComp.InitView();
                                        actualComp.Presets.Add(arp);
                                        actualComp.CurrentPreset = arp;
                                        actualComp.PreModifyEvent += PreModifyHandler;
                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        ActionComponentsList.Insert(insertIndex, 
                                                                    new ActionItemTemplate
                                                                    {
                                                                        ActualPreset = arp, 
                                                                        ActualComponent = actualComp, 
                                                                        ActionComponent = actionComponent, 
                                                                        Name = arap.Metadata.Name
                                                                    });

                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }                
                }

                // Copy actions follow the same pattern, with AfterSaveCopyComponent rows.
                if (CurrentProfile.References.ContainsKey(Semantics.COPY))
                {
                    presets = CurrentProfile.References[Semantics.COPY];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset acp in presets)
                        {
                            if (acp.References.ContainsKey(Semantics.ACTION))
                                if (acp.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset acap in acp.References[Semantics.ACTION])
                                    {
                                        totalHiddenItemCount += presets.Count;
                                        int insertIndex = GetInsertIndex(acap as ActionPreset);

                                        ActionComponent actionComponent = new ActionComponent();

                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = acap;
                                        actionComponent.Presets.Add(acap as ActionPreset);
                                        actionComponent.ExecutionIndexView = (acap as ActionPreset).ExecutionIndex;
                                        actionComponent.ActionNameView = acp.Metadata.Name;

                                        // A missing "pdfAfterSaveCommand" feature turns a copy
                                        // action's Execute flag off.
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveCommand"]])
                                            if (actionComponent.ExecuteView)
                                                actionComponent.ExecuteView = false;

                                        AfterSaveCopyComponent actualComp = new AfterSaveCopyComponent();

                                        actualComp.InitView();
                                        actualComp.Presets.Add(acp);
                                        actualComp.CurrentPreset = acp;
                                        actualComp.PreModifyEvent += PreModifyHandler;
                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        ActionComponentsList.Insert(insertIndex, 
                                                                    new ActionItemTemplate
                                                                    {
                                                                        ActualPreset = acp, 
                                                                        ActualComponent = actualComp, 
                                                                        ActionComponent = actionComponent, 
                                                                        Name = acap.Metadata.Name
                                                                    });

                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }
                }

                // ADD EMAILS

                if (CurrentProfile.References.ContainsKey(Semantics.MAPI))
                {
                    // MAPI e-mail actions follow the same pattern, with EmailMapiComponent rows.
                    presets = CurrentProfile.References[Semantics.MAPI];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset m in presets)
                        {
                            if (m.References.ContainsKey(Semantics.ACTION))
                                if (m.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset am in m.References[Semantics.ACTION])
                                    {
                                        totalHiddenItemCount += presets.Count;
                                        int insertIndex = GetInsertIndex(am as ActionPreset);

                                        ActionComponent actionComponent = new ActionComponent();

                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = am;
                                        actionComponent.Presets.Add(am as ActionPreset);
                                        actionComponent.ExecutionIndexView = (am as ActionPreset).ExecutionIndex;
                                        actionComponent.ActionNameView = m.Metadata.Name;

                                        // MAPI rows keep Execute on only when both the general
                                        // e-mail feature and the MAPI feature are licensed.
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSendEmailMapi"]])
                                            if (actionComponent.ExecuteView)
                                                actionComponent.ExecuteView = false;

                                        EmailMapiComponent actualComp = new EmailMapiComponent();

                                        actualComp.InitView();
                                        actualComp.Presets.Add(m);
                                        actualComp.CurrentPreset = m;
                                        actualComp.PreModifyEvent += PreModifyHandler;
                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();

                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        ActionComponentsList.Insert(insertIndex, 
                                                                    new ActionItemTemplate
                                                                    {
                                                                        ActualPreset = m, 
                                                                        ActualComponent = actualComp, 
                                                                        ActionComponent = actionComponent, 
                                                                        Name = am.Metadata.Name
                                                                    });

                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }
                }

                if (CurrentProfile.References.ContainsKey(Semantics.SMTP))
                {
                    // SMTP e-mail actions follow the same pattern, with EmailSmtpComponent rows.
                    presets = CurrentProfile.References[Semantics.SMTP];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset a in presets)
                        {
                            if (a.References.ContainsKey(Semantics.ACTION))
                                if (a.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset aa in a.References[Semantics.ACTION])
                                    {
                                        totalHiddenItemCount += presets.Count;
                                        int insertIndex = GetInsertIndex(aa as ActionPreset);

                                        ActionComponent actionComponent = new ActionComponent();

                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = aa;
                                        actionComponent.Presets.Add(aa as ActionPreset);
                                        actionComponent.ExecutionIndexView = (aa as ActionPreset).ExecutionIndex;
                                        actionComponent.ActionNameView = a.Metadata.Name;

                                        // SMTP rows need both the general e-mail feature and the
                                        // SMTP feature to keep Execute on.
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSmtp"]])
                                            if (actionComponent.ExecuteView)
                                                actionComponent.ExecuteView = false;

                                        EmailSmtpComponent actualComp = new EmailSmtpComponent();
                                        actualComp.InitView();
                                        actualComp.Presets.Add(a);
                                        actualComp.CurrentPreset = a;
                                        actualComp.PreModifyEvent += PreModifyHandler;

                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        ActionComponentsList.Insert(insertIndex, 
                                                                    new ActionItemTemplate
                                                                    {
                                                                        ActualPreset = a,
                                                                        ActualComponent = actualComp, 
                                                                        ActionComponent = actionComponent, 
                                                                        Name = aa.Metadata.Name
                                                                    });

                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }
                  
                }

                if (CurrentProfile.References.ContainsKey(Semantics.OUTLOOK))
                {
                    // Outlook e-mail actions follow the same pattern, with EmailOutlookComponent
                    // rows.
                    presets = CurrentProfile.References[Semantics.OUTLOOK];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset a in presets)
                        {
                            if (a.References.ContainsKey(Semantics.ACTION))
                                if (a.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset aa in a.References[Semantics.ACTION])
                                    {
                                        totalHiddenItemCount += presets.Count;
                                        int insertIndex = GetInsertIndex(aa as ActionPreset);

                                        ActionComponent actionComponent = new ActionComponent();

                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = aa;
                                        actionComponent.Presets.Add(aa as ActionPreset);
                                        actionComponent.ExecutionIndexView = (aa as ActionPreset).ExecutionIndex;
                                        actionComponent.ActionNameView = a.Metadata.Name;

                                        // Outlook rows need both the general e-mail feature and
                                        // the Outlook feature to keep Execute on.
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmailOutlook"]])
                                            if (actionComponent.ExecuteView)
                                                actionComponent.ExecuteView = false;

                                        EmailOutlookComponent actualComp = new EmailOutlookComponent();
                                        actualComp.InitView();
                                        actualComp.Presets.Add(a);
                                        actualComp.CurrentPreset = a;
                                        actualComp.PreModifyEvent += PreModifyHandler;

                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        ActionComponentsList.Insert(insertIndex, 
                                                                    new ActionItemTemplate
                                                                    {
                                                                        ActualPreset = a, 
                                                                        ActualComponent = actualComp, 
                                                                        ActionComponent = actionComponent, 
                                                                        Name = aa.Metadata.Name
                                                                    });

                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }
                 
                }

                if (CurrentProfile.References.ContainsKey(Semantics.OAUTH))
                {
                    // OAuth e-mail actions follow the same pattern, with EmailOAuthComponent rows.
                    presets = CurrentProfile.References[Semantics.OAUTH];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset a in presets)
                        {
                            if (a.References.ContainsKey(Semantics.ACTION))
                                if (a.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset aa in a.References[Semantics.ACTION])
                                    {
                                        totalHiddenItemCount += presets.Count;
                                        int insertIndex = GetInsertIndex(aa as ActionPreset);

                                        ActionComponent actionComponent = new ActionComponent();

                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = aa;
                                        actionComponent.Presets.Add(aa as ActionPreset);
                                        actionComponent.ExecutionIndexView = (aa as ActionPreset).ExecutionIndex;
                                        actionComponent.ActionNameView = a.Metadata.Name;

                                        // A license without an OAuth entry counts as licensed for
                                        // OAuth, so only the general e-mail feature then decides;
                                        // an entry that is present is used as it stands.
                                        var OAuthLicensed = true;
                                        if (NovaUtil.Instance.LicenseFeatures.ContainsKey(NovaUtil.Instance.Codes.featuresCodes["pdfEmailOAUTH"]))
                                        {
                                            OAuthLicensed = NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmailOAUTH"]];
                                        }


                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !OAuthLicensed)
                                            if (actionComponent.ExecuteView)
                                                actionComponent.ExecuteView = false;

                                        EmailOAuthComponent actualComp = new EmailOAuthComponent();
                                        actualComp.InitView();
                                        actualComp.Presets.Add(a);
                                        actualComp.CurrentPreset = a;
                                        actualComp.PreModifyEvent += PreModifyHandler;

                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        ActionComponentsList.Insert(insertIndex,
                                                                    new ActionItemTemplate
                                                                    {
                                                                        ActualPreset = a,
                                                                        ActualComponent = actualComp,
                                                                        ActionComponent = actionComponent,
                                                                        Name = aa.Metadata.Name
                                                                    });

                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }

                }

                // ADD FTP

                if (CurrentProfile.References.ContainsKey(Semantics.FTP))
                {
                    // FTP actions follow the same pattern, with FTPComponent rows.
                    presets = CurrentProfile.References[Semantics.FTP];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset ftp in presets)
                        {
                            if (ftp.References.ContainsKey(Semantics.ACTION))
                                if (ftp.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset ap in ftp.References[Semantics.ACTION])
                                    {
                                        totalHiddenItemCount += presets.Count;
                                        int insertIndex = GetInsertIndex(ap as ActionPreset);

                                        ActionComponent actionComponent = new ActionComponent();

                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = ap;
                                        actionComponent.Presets.Add(ap as ActionPreset);
                                        actionComponent.ExecutionIndexView = (ap as ActionPreset).ExecutionIndex;
                                        actionComponent.ActionNameView = ftp.Metadata.Name;

                                        // A missing "pdfFTP" feature turns an FTP action's Execute
                                        // flag off.
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfFTP"]])
                                            if (actionComponent.ExecuteView)
                                                actionComponent.ExecuteView = false;

                                        FTPComponent actualComp = new FTPComponent();
                                        actualComp.InitView();
                                        actualComp.Presets.Add(ftp);
                                        actualComp.CurrentPreset = ftp;
                                        actualComp.PreModifyEvent += PreModifyHandler;

                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        ActionComponentsList.Insert(insertIndex, 
                                                                    new ActionItemTemplate
                                                                    {
                                                                        ActualPreset = ftp,
                                                                        ActualComponent = actualComp,
                                                                        ActionComponent = actionComponent,
                                                                        Name = ap.Metadata.Name
                                                                    });

                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }

                }

                // ADD SFTP
                if (CurrentProfile.References.ContainsKey(Semantics.SFTP))
                {
                    // SFTP actions follow the same pattern, with SFTPComponent rows.
                    presets = CurrentProfile.References[Semantics.SFTP];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset sftp in presets)
                        {
                            if (sftp.References.ContainsKey(Semantics.ACTION))
                                if (sftp.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset ap in sftp.References[Semantics.ACTION])
                                    {
                                        totalHiddenItemCount += presets.Count;
                                        int insertIndex = GetInsertIndex(ap as ActionPreset);

                                        ActionComponent actionComponent = new ActionComponent();

                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = ap;
                                        actionComponent.Presets.Add(ap as ActionPreset);
                                        actionComponent.ExecutionIndexView = (ap as ActionPreset).ExecutionIndex;
                                        actionComponent.ActionNameView = sftp.Metadata.Name;

                                        // A missing "pdfSFTP" feature turns an SFTP action's
                                        // Execute flag off.
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSFTP"]])
                                            if (actionComponent.ExecuteView)
                                                actionComponent.ExecuteView = false;

                                        SFTPComponent actualComp = new SFTPComponent();
                                        actualComp.InitView();
                                        actualComp.Presets.Add(sftp);
                                        actualComp.CurrentPreset = sftp;
                                        actualComp.PreModifyEvent += PreModifyHandler;

                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        ActionComponentsList.Insert(insertIndex, 
                                                                    new ActionItemTemplate
                                                                    {
                                                                        ActualPreset = sftp, 
                                                                        ActualComponent = actualComp, 
                                                                        ActionComponent = actionComponent, 
                                                                        Name = ap.Metadata.Name
                                                                    });

                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }

                }

                // Delete actions are read last. In the OEM build they are appended after all other
                // rows; in any other build they are placed by execution index like the rest. This
                // loop does not add to totalHiddenItemCount.
                if (CurrentProfile.References.ContainsKey(Semantics.DELETE))
                {
                    presets = CurrentProfile.References[Semantics.DELETE];
                    if (presets != null && presets.Count > 0)
                        foreach (Preset acdp in presets)
                        {
                            if (acdp.References.ContainsKey(Semantics.ACTION))
                                if (acdp.References[Semantics.ACTION].Count > 0)
                                {
                                    foreach (ActionPreset ap in acdp.References[Semantics.ACTION])
                                    {
                                        ActionComponent actionComponent = new ActionComponent();

                                        actionComponent.InitView();
                                        actionComponent.CurrentPreset = ap;
                                        actionComponent.Presets.Add(ap as ActionPreset);
                                        actionComponent.ExecutionIndexView = (ap as ActionPreset).ExecutionIndex;

                                        // In the OEM build a vendor-created delete preset shows a
                                        // fixed localized name instead of its own name.
                                        if (acdp.Creator == PresetCreator.Vendor && App.IsOEMVersion)
                                            actionComponent.ActionNameView = App._resources["DeleteAction"].ToString();
                                        else
                                            actionComponent.ActionNameView = acdp.Metadata.Name;

                                        // A missing "pdfAfterSaveCommand" feature turns Execute
                                        // off, except in the OEM build, where the stored flag is
                                        // kept.
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveCommand"]])
                                            if (actionComponent.ExecuteView && !App.IsOEMVersion)
                                                actionComponent.ExecuteView = false;

                                        AfterSaveDeleteComponent actualComp = new AfterSaveDeleteComponent();
                                        actualComp.InitView();
                                        actualComp.Presets.Add(acdp);
                                        actualComp.CurrentPreset = acdp;
                                        actualComp.PreModifyEvent += PreModifyHandler;

                                        WafGlobalInformation.Instance.ValuesUpdated += actualComp.GlobalInformationUpdated;
                                        WafGlobalInformation.Instance.OnValuesUpdated();
                                        actualComp.PostModifyCustomEvent += (object sender) => PostModifyCustomValue(sender, actualComp);

                                        if (App.IsOEMVersion)
                                        {
                                            ActionComponentsList.Add(new ActionItemTemplate
                                            { 
                                                ActualPreset = acdp, 
                                                ActualComponent = actualComp, 
                                                ActionComponent = actionComponent,
                                                Name = ap.Metadata.Name
                                            });

                                            // The OEM delete row's index is overwritten with the
                                            // running total; for example, one generate action and
                                            // two run presets with one action each give 1 + 2 + 2
                                            // = 5.
                                            actionComponent.ExecutionIndexView = totalHiddenItemCount;
                                        }
                                        else
                                        {
                                            int insertIndex = GetInsertIndex(ap as ActionPreset);
                                            ActionComponentsList.Insert(insertIndex, 
                                                                        new ActionItemTemplate
                                                                        {
                                                                            ActualPreset = acdp, 
                                                                            ActualComponent = actualComp,
                                                                            ActionComponent = actionComponent, 
                                                                            Name = ap.Metadata.Name
                                                                        });

                                        }
                                        actionComponent.PreModifyEvent += PreModifyHandler;
                                        actionComponent.ChangedValueEvent += ChangedValueHandler;
                                        actualComp.ChangedValueEvent += ChangedValueHandler;
                                    }
                                }
                        }
                }

                // Pointing the ListView at the new collection makes it show the rebuilt rows.
                selectedActionsObjects.ItemsSource = ActionComponentsList;
                selectedActionsObjects.DataContext = ActionComponentsList;

                // Panels are emptied so the next selection builds fresh groups bound to the new
                // components; any error while emptying them is ignored.
                try
                {
                    OpenViewerPanel.Children.Clear();
                    AfterSaveRunPanel.Children.Clear();
                    AfterSaveCopyPanel.Children.Clear();
                    AfterSaveDeletePanel.Children.Clear();
                    EmailMAPIPanel.Children.Clear();
                    EmailSMTPPanel.Children.Clear();
                    EmailOutlookPanel.Children.Clear();
                    EmailOAuthPanel.Children.Clear();
                    FTPPanel.Children.Clear();
                    SFTPPanel.Children.Clear();

                    OpenViewerActionPanel.Children.Clear();
                    AfterSaveRunActionPanel.Children.Clear();
                    AfterSaveCopyActionPanel.Children.Clear();
                    AfterSaveDeleteActionPanel.Children.Clear();
                    EmailMAPIActionPanel.Children.Clear();
                    EmailSMTPActionPanel.Children.Clear();
                    EmailOutlookActionPanel.Children.Clear();
                    EmailOAuthActionPanel.Children.Clear();
                    FTPActionPanel.Children.Clear();
                    SFTPActionPanel.Children.Clear();
                }
                catch (Exception ex)
                {
                    string errorMessage = ex.Message;
                }
                
                // A disabled page drops its selection here, though a remembered row index below
                // selects a row again.
                if (!this.IsEnabled)
                    selectedActionsObjects.SelectedIndex = -1;

                // Reselecting the remembered index raises SelectionChanged, which rebuilds and
                // binds that row's panels.
                if (selectedAction > -1)
                {
                        selectedActionsObjects.SelectedIndex = selectedAction;
                }
            }
        }

        /// <summary>
        /// Enables the up and down buttons for the selected index. Up is disabled on the first row,
        /// down on the last row, and both when only one row exists. With four rows, index 0 gets
        /// only down, index 3 only up, and indexes 1 and 2 get both.
        /// </summary>
        public void EnableSideButtons(int index)
        {
            upButton.IsEnabled = true;
            downButton.IsEnabled = true;

            if (ActionComponentsList.Count == 1)
            {
                upButton.IsEnabled = false;
                downButton.IsEnabled = false;
            }
            else if (index == 0)
                upButton.IsEnabled = false;
            else if (index == ActionComponentsList.Count - 1)
                    downButton.IsEnabled = false;          

            // In the OEM build a trailing delete row is pinned: it cannot move, and the row just
            // above it cannot move down. Row 1 cannot move up and row 0 cannot move down, so rows
            // 0 and 1 never change places.
            if (App.IsOEMVersion)
            {
                if (ActionComponentsList[ActionComponentsList.Count - 1].ActualPreset is AfterSaveDeletePreset)
                {
                    if (ActionComponentsList.Count - 1 == index)
                    {
                        upButton.IsEnabled = false;
                        downButton.IsEnabled = false;
                    }
                    else if (ActionComponentsList.Count >= 2 && index == ActionComponentsList.Count - 2)
                        downButton.IsEnabled = false;
                }

                if (index == 1)
                    upButton.IsEnabled = false;
                if (index == 0)
                    downButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns the position that keeps rows sorted by execution index: the end when the
        /// preset's index is at least the last row's, otherwise the first row whose index is not
        /// lower. With row indexes 0, 2, 5, a new index 3 goes to position 2, 7 goes to 3, and an
        /// empty list gives 0. Any exception leaves the result at 0.
        /// </summary>
        private int GetInsertIndex(ActionPreset preset)
        {
            int insertIndex = 0;
            try
            {
                if (ActionComponentsList != null && ActionComponentsList.Count != 0)
                {
                    // The last row is checked first, so the in-order case, where actions arrive
                    // sorted, goes straight to the end.
                    if (preset.ExecutionIndex >= (ActionComponentsList[ActionComponentsList.Count - 1].ActionComponent.CurrentPreset as ActionPreset).ExecutionIndex)
                        insertIndex = ActionComponentsList.Count;
                    else
                    {
                        int index = 0;
                        // The scan stops at the first row whose index is not lower, so an equal
                        // index goes before the existing row: index 2 into rows 0, 2, 5 lands at
                        // position 1.
                        while ((preset.ExecutionIndex > (ActionComponentsList[index].ActionComponent.CurrentPreset as ActionPreset).ExecutionIndex)
                            && index < ActionComponentsList.Count)
                        {
                            index++;
                        }
                        insertIndex = index;
                    }
                }
            }
            catch
            {
            }
            return insertIndex;
        }

        /// <summary>
        /// Handles a row selection. The move buttons are updated, and the object panel for the
        /// row's preset type is found, which also sets selectedSemantic. Its group is built once
        /// and bound to the row's component, and the same is done for the action panel bound to the
        /// row's ActionComponent. A row without a matching object panel empties every action panel
        /// instead.
        /// </summary>
        private void selectedActionsObjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListView).SelectedIndex > -1)
            {
                EnableSideButtons((sender as ListView).SelectedIndex);

                StackPanel objectPanel = GetObjectStackPanel(ActionComponentsList[(sender as ListView).SelectedIndex].ActualPreset);
                // This has to follow GetObjectStackPanel, which sets the selectedSemantic the
                // label is taken from.
                AdditionalInfo = GetAdditionalInfo(selectedSemantic);

                if (objectPanel != null)
                {
                    objectPanel.DataContext = null;

                    // The group is created only the first time the panel is used; later selections
                    // reuse it and only change the data context.
                    if (objectPanel.Children.Count == 0)
                    {
                        var objectGroup = CreateGroup(selectedSemantic, _childrenData[selectedSemantic]);
                        objectPanel.Children.Add(objectGroup);
                    }
                    objectPanel.DataContext = ActionComponentsList[(sender as ListView).SelectedIndex].ActualComponent;

                    objectPanel.IsEnabled = true;
                    // Remembered so RefreshActionPresets can select this row again after a
                    // rebuild.
                    selectedAction = (sender as ListView).SelectedIndex;

                    // GetActionStackPanel also sets selectedActionSemantic from the
                    // selectedSemantic just set, and that key picks the group created below.
                    StackPanel selectedActionPanel = GetActionStackPanel(ActionComponentsList[(sender as ListView).SelectedIndex].ActualPreset);
                    if (selectedActionPanel.Children.Count == 0)
                    {
                        var objectGroup = CreateGroup(selectedActionSemantic, _childrenData[selectedActionSemantic]);
                        selectedActionPanel.Children.Add(objectGroup);
                    }
                    selectedActionPanel.DataContext = ActionComponentsList[(sender as ListView).SelectedIndex].ActionComponent;
                    SetActionAtomsVisibility(selectedActionPanel);
                }

                else
                {
                    try
                    {
                        OpenViewerActionPanel.Children.Clear();
                        AfterSaveRunActionPanel.Children.Clear();
                        AfterSaveCopyActionPanel.Children.Clear();
                        AfterSaveDeleteActionPanel.Children.Clear();
                        EmailMAPIActionPanel.Children.Clear();
                        EmailSMTPActionPanel.Children.Clear();
                        EmailOutlookActionPanel.Children.Clear();
                        EmailOAuthActionPanel.Children.Clear();
                        FTPActionPanel.Children.Clear();
                        SFTPActionPanel.Children.Clear();
                    }
                    catch
                    {
                    }
                }
                // With a null object panel every object panel is collapsed.
                SetPanelsVisibility(objectPanel);
                // Publishes the selected action preset's Id under the key "action" in the global
                // information.
                WafGlobalInformation.Instance.SetValue("action", ActionComponentsList[(sender as ListView).SelectedIndex].ActionComponent.CurrentPreset.Id);
            }
        }

        /// <summary>
        /// Maps a semantic to a short fixed label; an unknown or empty semantic gives an empty
        /// string.
        /// </summary>
        private string GetAdditionalInfo(string semantic)
        {
            if (semantic == Semantics.OPEN)
                return "Open";
            else if (semantic == Semantics.RUN)
                return "Run";
            else if (semantic == Semantics.COPY)
                return "Copy";
            else if (semantic == Semantics.DELETE)
                return "Delete";
            else if (semantic == Semantics.MAPI)
                return "MAPI";
            else if (semantic == Semantics.SMTP)
                return "SMTP";
            else if (semantic == Semantics.OUTLOOK)
                return "Outlook";
            else if (semantic == Semantics.OAUTH)
                return "OAuth";
            else if (semantic == Semantics.FTP)
                return "FTP";
            else if (semantic == Semantics.SFTP)
                return "SFTP";
            
            return string.Empty;
        }

        /// <summary>
        /// Returns the object settings panel for the preset's type and sets selectedSemantic as a
        /// side effect; any other preset type returns null and leaves selectedSemantic unchanged.
        /// </summary>
        private StackPanel GetObjectStackPanel(Preset objectPreset)
        {
            // view, run, copy, delete, mapi, smtp, outlook, oauth, ftp, sftp
            if (objectPreset is OpenViewerPreset)
            {
                selectedSemantic = Semantics.OPEN;
                return OpenViewerPanel;
            }

            if (objectPreset is AfterSaveActionPreset)
            {
                selectedSemantic = Semantics.RUN;
                return AfterSaveRunPanel;
            }
            
            else if (objectPreset is AfterSaveCopyPreset)
            {
                selectedSemantic = Semantics.COPY;
                return AfterSaveCopyPanel;
            }
            
            else if (objectPreset is AfterSaveDeletePreset)
            {
                selectedSemantic = Semantics.DELETE;
                return AfterSaveDeletePanel;
            }
            
            else if (objectPreset is EmailMapiPreset)
            {
                selectedSemantic = Semantics.MAPI;
                return EmailMAPIPanel;
            }
            
            else if (objectPreset is EmailSmtpPreset)
            {
                selectedSemantic = Semantics.SMTP;
                return EmailSMTPPanel;
            }
            
            else if (objectPreset is EmailOutlookPreset)
            {
                selectedSemantic = Semantics.OUTLOOK;
                return EmailOutlookPanel;
            }
            else if (objectPreset is EmailOAuthPreset)
            {
                selectedSemantic = Semantics.OAUTH;
                return EmailOAuthPanel;
            }
           
            else if (objectPreset is FTPPreset)
            {
                selectedSemantic = Semantics.FTP;
                return FTPPanel;
            }

            else if (objectPreset is SFTPPreset)
            {
                selectedSemantic = Semantics.SFTP;
                return SFTPPanel;
            }

            return null;
        }

        /// <summary>
        /// Returns the action settings panel for the preset's type. selectedActionSemantic is
        /// rebuilt from the current selectedSemantic on every call, even when null is returned, so
        /// GetObjectStackPanel has to run first for the same preset.
        /// </summary>
        private StackPanel GetActionStackPanel(Preset objectPreset)
        {
            selectedActionSemantic = selectedSemantic + "/" + Semantics.ACTION;

            if (objectPreset is OpenViewerPreset)
            {
                return OpenViewerActionPanel;
            }

            if (objectPreset is AfterSaveActionPreset)
            {
                return AfterSaveRunActionPanel;
            }

            else if (objectPreset is AfterSaveCopyPreset)
            {
                return AfterSaveCopyActionPanel;
            }

            else if (objectPreset is AfterSaveDeletePreset)
            {
                return AfterSaveDeleteActionPanel;
            }

            else if (objectPreset is EmailMapiPreset)
            {
                return EmailMAPIActionPanel;
            }

            else if (objectPreset is EmailSmtpPreset)
            {
                return EmailSMTPActionPanel;
            }

            else if (objectPreset is EmailOutlookPreset)
            {
                return EmailOutlookActionPanel;
            }

            else if (objectPreset is EmailOAuthPreset)
            {
                return EmailOAuthActionPanel;
            }

            else if (objectPreset is FTPPreset)
            {
                return FTPActionPanel;
            }

            else if (objectPreset is SFTPPreset)
            {
                return SFTPActionPanel;
            }

            return null;
        }

        /// <summary>
        /// Runs after a row's object settings change, except on a root-level page. A temporary
        /// preset is edited in place. A stored preset is reloaded in the catalog and replaced in
        /// the profile by a temporary user-customized copy with a new Id. The row's action is
        /// detached from the old preset, which leaves the profile once no actions refer to it, and
        /// the copy is added with only this action attached. The row's component and ActualPreset
        /// then point at the copy.
        /// </summary>
        protected void PostModifyCustomValue(object sender, Component actualComponent)
        {
            Component component = sender as Component;

            if (!this.RootLevelGroup)
            {
                // IsAppChanging and the row's UpdateInfo flag stay set for the whole update and
                // are cleared again at its end.
                IsAppChanging = true;
                (this.selectedActionsObjects.SelectedItem as ActionItemTemplate).UpdateInfo = true;

                Preset currentPreset = actualComponent.CurrentPreset;
                if (currentPreset.IsTemporary == false)
                {
                    // Reloading puts the stored version back into the shared catalog list, so the
                    // drop-down does not show the edited object.
                    ReloadPreset(component, currentPreset.Id);

                    // The copy is built through the preset type's constructor that takes a preset,
                    // so it carries the edited values; it then gets a new Id and is marked
                    // temporary and user customized.
                    Preset newPreset = Activator.CreateInstance(currentPreset.GetType(), new object[] { currentPreset }) as Preset;
                    newPreset.Id = Guid.NewGuid();
                    newPreset.Creator = PresetCreator.UserCustomized;
                    newPreset.IsDefault = false;
                    newPreset.IsTemporary = true;

                    // selectedSemantic is set again from the edited preset, since a dropdown
                    // click may have changed it since this row was selected.
                    GetObjectStackPanel(currentPreset);

                    // and remove the associated action
                    for (int i = 0; i < CurrentProfile.References[selectedSemantic].Count; i++)
                    {
                        // if it is the preset reference
                        if (CurrentProfile.References[selectedSemantic][i].Id == currentPreset.Id)
                        {
                            // and if it contains a reference to the action
                            foreach (ActionPreset ap in CurrentProfile.References[selectedSemantic][i].References[Semantics.ACTION])
                            {
                                // The match is on the selected row's action preset Id, so only the
                                // link for this row is removed from the old preset.
                                if (ap.Id == ((this.selectedActionsObjects.SelectedItem as ActionItemTemplate).ActionComponent.CurrentPreset.Id))
                                {
                                    // remove the reference
                                    CurrentProfile.References[selectedSemantic][i].RemoveReference(Semantics.ACTION, ap);

                                    // if the preset has no action references left, remove it from the profile
                                    if (CurrentProfile.References[selectedSemantic][i].References[Semantics.ACTION].Count == 0)
                                    {
                                        // The whole object preset is removed once its ACTION list
                                        // is empty; the break then stops the scan because the list
                                        // being enumerated has changed.
                                        CurrentProfile.RemoveReference(selectedSemantic, CurrentProfile.References[selectedSemantic][i]);
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // add a new entry in the table for the new preset
                    CurrentProfile.References[selectedSemantic].Add(newPreset);

                    // make sure the new preset has no reference in the table
                    if (newPreset.References.ContainsKey(Semantics.ACTION))
                    {
                        if (newPreset.References[Semantics.ACTION].Count > 0)
                        {
                            newPreset.References[Semantics.ACTION].Clear();
                        }
                    }

                    // and add a reference for the currently edited action
                    newPreset.AddReference(Semantics.ACTION, (this.selectedActionsObjects.SelectedItem as ActionItemTemplate).ActionComponent.CurrentPreset);


                    // The row component is left holding only the copy, selected through
                    // SelectPresetInList with StoreEnabled switched off only around that
                    // assignment.
                    actualComponent.Presets.Clear();
                    actualComponent.Presets.Add(newPreset);
                    actualComponent.CurrentPreset = newPreset;
                    actualComponent.StoreEnabled = false;
                    actualComponent.SelectedPreset = WAFramework.Util.SelectPresetInList(actualComponent.Presets, newPreset);
                    actualComponent.StoreEnabled = true;

                    // The row now refers to the copy, so later deletes and edits match on the
                    // copy's Id.
                    ActionComponentsList[this.selectedActionsObjects.SelectedIndex].ActualPreset = newPreset;

                    // For OAuth e-mail with the same-account setting, the old preset's tokens are
                    // saved as temporary files under the copy's Id; with any other setting, the
                    // account name and image are blanked in the copy and its view.
                    if (newPreset is EmailOAuthPreset)
                    {
                        if ((newPreset as EmailOAuthPreset).AccountType == AccountUsageType.SameAccount)
                        {
                            // Tokens are looked up by the old preset's Id; nothing is written when
                            // none are found.
                            KeyValuePair<string, string>? tokens = NovaUtil.Instance.GetPresetTokens(currentPreset.Id);
                            if (tokens != null)
                            {
                                SaveTempTokens(tokens, newPreset);
                            }
                        }
                        else
                        {
                            (newPreset as EmailOAuthPreset).AccountName = String.Empty;
                            (newPreset as EmailOAuthPreset).AccountImageURL = String.Empty;
                            (actualComponent as EmailOAuthComponent).AccountNameView = String.Empty;
                            (actualComponent as EmailOAuthComponent).AccountImageURLView = String.Empty;
                        }
                    }

                }

                (this.selectedActionsObjects.SelectedItem as ActionItemTemplate).UpdateInfo = false;
                // Cleared only after the whole swap, so handlers checking it during the update see
                // the change in progress.
                IsAppChanging = false;
            }
        }

        /// <summary>
        /// Replaces the catalog preset with the given Id, in the shared component of the sender's
        /// type, by a freshly loaded one. It stops at the first match and does nothing when the
        /// type is unknown or no preset matches.
        /// </summary>
        private void ReloadPreset(Component sender, Guid id)
        {
            Component component = GetComponentByType(sender);
            if (component != null)
            {
                if ((component.Presets != null) && (component.Presets.Count > 0))
                {
                    for (int i = 0; i <= component.Presets.Count - 1; i++)
                    {
                        if (component.Presets[i].Id == id)
                        {
                            component.Presets[i] = NovaUtil.Instance.LoadPreset(id, false, false);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the original component of a given child.
        /// </summary>
        /// <param name="component">The component currently being edited</param>
        /// <returns>The original instance of the given component class</returns>
        private Component GetComponentByType(Component component)
        {
            // A component of none of these types yields null, which makes ReloadPreset do nothing.
            if (component is OpenViewerComponent) { return OpenViewerComponent; }
            if (component is AfterSaveActionComponent) { return RunApplicationComponent; }
            if (component is AfterSaveCopyComponent) { return AfterSaveCopyComponent; }
            if (component is AfterSaveDeleteComponent) { return AfterSaveDeleteComponent; }
            if (component is EmailMapiComponent) { return EmailMapiComponent; }
            if (component is EmailSmtpComponent) { return EmailSmtpComponent; }
            if (component is EmailOutlookComponent) { return EmailOutlookComponent; }
            if (component is EmailOAuthComponent) { return EmailOAuthComponent; }
            if (component is FTPComponent) { return FTPComponent; }
            if (component is SFTPComponent) { return SFTPComponent; }
            return null;
        }


        /// <summary>
        /// Writes OAuth tokens for the preset into a Tokens folder under the user's
        /// application-data directory, in a subfolder built from the major version, OEM id, host
        /// and port, and creates that folder when missing. Two files are named from the preset Id
        /// with a _temp suffix: a JSON file holding the access and refresh tokens, and a text file
        /// holding the account name and image URL. Errors while writing the files are ignored.
        /// </summary>
        private void SaveTempTokens(KeyValuePair<string, string>? tokens, Preset preset)
        {
            string appFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                + @"\Softland\novaPDF " + App.MajorVersion + @"\" + App.OEMID + @"\" + App.Host + "_" + App.Port + @"\Tokens\";

            if (!Directory.Exists(appFolder))
                Directory.CreateDirectory(appFolder);

            if (Directory.Exists(appFolder))
            {
                try
                {
                    // The JSON file name ends with the preset Id in hyphenated form followed by
                    // _temp.
                    FileStream fs = File.Create(appFolder + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + preset.Id.ToString("D").Replace("{", "").Replace("}", "") + "_temp");
                    // The pair's key becomes the access token and its value the refresh token.
                    string jsonTokenInfo = JsonConvert.SerializeObject(new Tokens { access_token = tokens.Value.Key, refresh_token = tokens.Value.Value.ToString() });

                    Byte[] jsonTokenInfoBytes = new UTF8Encoding(true).GetBytes(jsonTokenInfo);

                    fs.Write(jsonTokenInfoBytes, 0, jsonTokenInfoBytes.Length);
                    fs.Close();

                    // Opening with append set to false overwrites any earlier account file for
                    // this preset.
                    StreamWriter streamWriter = new StreamWriter(appFolder + preset.Id.ToString("D").Replace("{", "").Replace("}", "") + "_temp.txt", false);
                    streamWriter.WriteLine((preset as EmailOAuthPreset).AccountName);
                    streamWriter.WriteLine((preset as EmailOAuthPreset).AccountImageURL);
                    streamWriter.Close();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Creates a settings group of the registered type through reflection. It gives the group a
        /// semantic path under this page, applies restrictions, marks it non-root and initialises
        /// it. The header title is set, and the second header is hidden when the layout data asks
        /// for it. The group's changed values go to the main window's context-menu handler when
        /// this page sits inside a main window.
        /// </summary>
        protected override NovaWork CreateGroup(string semantic, SubGroupData groupData)
        {
            var group = Activator.CreateInstance(groupData.GroupType) as NovaWork;
            group.SemanticPath = SemanticPath + "/" + semantic;
            group.ApplyRestrictions(null);
            group.RootLevelGroup = false;
            group.InitComponents(true);

            GroupHeader header = group.FindName("GroupHeader") as GroupHeader;
            if (header != null)
                header.GroupTitle = groupData.GroupName;

            header = group.FindName("SecondGroupHeader") as GroupHeader;
            if (header != null && groupData.HideSecondGroupHeader)
                header.Visibility = Visibility.Collapsed;

            // Window event handlers for this page are registered each time a group is created.
            MainWindow.controlsManagement.AddWindowEventHandlers(this, true);

            var mw = MainWindow.controlsManagement.FindWindowParent(this) as MainWindow;
            if (mw != null)
                group.ChangedValueHandler = new Component.ChangedValueEventHandler(mw.AddContextMenuHandler);

            return group;
        }

        /// <summary>
        /// Handles a row's Execute check box: it finds and selects the row, names the box by
        /// creator and row for change tracking and records the new value, then enforces rules.
        /// Unchecking is refused for the generate row and, in an untrusted OEM build, for run and
        /// delete rows. Checking is refused for viewer and MAPI rows when saving to a server
        /// location and for any type whose license feature is missing. Each refusal resets the box
        /// after an error message.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentProfile != null)
            {
                DependencyObject dependencyObject = sender as DependencyObject;

                // Walks up the visual tree from the check box until it reaches the row's
                // ListViewItem, stopping at a Selector as well.
                while (dependencyObject != null)
                {
                    if (dependencyObject is Selector)
                    {
                        break;
                    }
                    else if (dependencyObject is ListViewItem)
                    {
                        break;
                    }
                    else
                    {
                        dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                    }
                }

                // The row index comes from the container's position in its ListView.
                var rowIndex = ((ItemsControl.ItemsControlFromItemContainer(dependencyObject) as ListView)).ItemContainerGenerator.IndexFromContainer(dependencyObject);
                var checkValue = (sender as CheckBox).IsChecked == true ? "true" : "false";

                selectedActionsObjects.SelectedIndex = rowIndex;

                (sender as CheckBox).Name = (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualPreset.Creator == PresetCreator.Vendor ? "VendorPreset" : "CustomPreset";
                (sender as CheckBox).Name += "ExecuteCheckBox" + rowIndex.ToString();
                // The control name, such as CustomPresetExecuteCheckBox2 for a user preset on row
                // 2, identifies this change to the change manager.
                MainWindow.controlsManagement.AddControlChange(sender as CheckBox, checkValue);

                if ((sender as CheckBox).IsChecked == false)
                {
                    // An untrusted OEM build refuses to turn off run and delete actions, and the
                    // box is checked again after the error box.
                    if (App.IsOEMVersion && !App.OemTrusted)
                    {
                        if ((selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is AfterSaveActionComponent ||
                            (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is AfterSaveDeleteComponent)
                        {
                            var msgBoxMainWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.ERROR, MessageBoxWindow.BoxType.OK)
                            {
                                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                                MessageText = App._resources["MissingFeatureError"].ToString()
                            };

                            msgBoxMainWindow.ShowDialog();

                            (sender as CheckBox).IsChecked = true;
                        }
                    }

                    // The generate row cannot be unchecked; the box is checked again after the
                    // message.
                    if ((selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is GeneratePDFComponent)
                    {
                        MessageBox.Show(App._resources["UncheckGenerateError"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        (sender as CheckBox).IsChecked = true;
                    }
                }

                else
                {

                    // The profile's first save-options reference decides the server location, as
                    // in ComboBoxListSelectionChanged.
                    var serverLocation = (CurrentProfile.References[Semantics.SAVE][0] as SaveOptionsPreset).Location == NovaPDFUtils.NovaUtil.LocationType.Server;

                    if (serverLocation && ((selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is OpenViewerComponent ||
                                           (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is EmailMapiComponent))
                    {
                        MessageBox.Show(App._resources["ServerLocationActionsError"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        (sender as CheckBox).IsChecked = false;
                        // Returns early so the license check does not run on a box that has
                        // already been reset.
                        return;
                    }

                    // Same OAuth rule as when rows load: a license without an OAuth entry counts
                    // as licensed.
                    bool OAuthLicensed = true;
                    if (NovaUtil.Instance.LicenseFeatures.ContainsKey(NovaUtil.Instance.Codes.featuresCodes["pdfEmailOAUTH"]))
                        OAuthLicensed = NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmailOAUTH"]];

                    // Each row type is checked against the same license feature codes that switch
                    // Execute off when rows load.
                    if ((selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is OpenViewerComponent && !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveAction"]] ||
                        (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is AfterSaveActionComponent && !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveActionExtra"]] ||
                        (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is AfterSaveCopyComponent && !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveCommand"]] ||
                        (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is AfterSaveDeleteComponent && !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveCommand"]] ||
                        (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is FTPComponent && !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfFTP"]] ||
                        (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is SFTPComponent && !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSFTP"]] ||
                        (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is EmailMapiComponent && (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSendEmailMapi"]]) ||
                        (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is EmailSmtpComponent && (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSmtp"]]) ||
                        (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is EmailOutlookComponent && (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmailOutlook"]]) ||
                        (selectedActionsObjects.Items[rowIndex] as ActionItemTemplate).ActualComponent is EmailOAuthComponent && (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !OAuthLicensed))
                    {
                        MessageBox.Show(App._resources["MissingFeatureError"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Error);

                        (sender as CheckBox).IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Records a change of a row's stop check box. It finds the row through the visual tree and
        /// selects it, then names the box by creator, "StopCheckBox" and row index. Its value is
        /// passed to the change manager, and no rule is enforced here.
        /// </summary>
        private void StopCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentProfile != null)
            {
                DependencyObject dependencyObject = sender as DependencyObject;

                while (dependencyObject != null && !(dependencyObject is ListViewItem))
                {
                    if (dependencyObject is Selector)
                        break;

                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }

                var rowIndex = (ItemsControl.ItemsControlFromItemContainer(dependencyObject) as ListView).ItemContainerGenerator.IndexFromContainer(dependencyObject);
                var checkValue = (sender as CheckBox).IsChecked == true ? "true" : "false";

                selectedActionsObjects.SelectedIndex = rowIndex;

                // The creator of the row's object preset decides the VendorPreset or CustomPreset
                // prefix of the name, as for the Execute box.
                var item = selectedActionsObjects.Items[rowIndex] as ActionItemTemplate;
                (sender as CheckBox).Name = item.ActualPreset.Creator == PresetCreator.Vendor ? "VendorPreset" : "CustomPreset";
                (sender as CheckBox).Name += "StopCheckBox" + rowIndex.ToString();
                MainWindow.controlsManagement.AddControlChange(sender as CheckBox, checkValue);
            }
        }
    }
}
