/*
 * Builds the profile editor: tab pages of grouped panels all bound to one profile component, plus
 * the data provider that the layout editor and actions page call back into. The constructor sets
 * edition-based headers and hands this instance to the layout editor and the actions page. The
 * host then calls InitComponents, which fills the subgroup map, creates the root component, wires
 * its events and registers every sub-page panel by name. DelayedLink hooks the save options and
 * fonts sub-components, and ApplyComponent binds the panels to the root. RootComponent_Refresh
 * then keeps related options consistent through dialogs, using IsAppChanging as a guard so that
 * its own corrections do not prompt again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Configuration;
using System.Drawing;

using WAFramework;
using CTLUtil;
using NovaPDFUtils;
using CustomControls;
using ServiceClient;

using NovaPDFComponent.SaveOptionsComponentNamespace;
using NovaPDFComponent.FontsComponentNamespace;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFUtils.NovaUtil;
using LayoutEditor;
using Ops;

namespace ProfileManager.Pages
{
    /// <summary>
    /// Interaction logic for ProfilePages.xaml
    /// </summary>
    public partial class ProfilePages:NovaWork,ILayoutEditorData,IAfterSaveActionsData
    {
        /// <summary>
        /// Static, so every instance shares it and the most recent SetHeaders call decides the
        /// value; GetEdition returns it to the layout editor and actions page, and until SetHeaders
        /// runs it holds the enum's default value.
        /// </summary>
        public static EditionType edition;

        public ProfilePages()
            : base()
        {
            // Must run before SetHeaders, because the Layout and Actions tab items whose headers
            // are set there are created by the XAML.
            InitializeComponent();
            SetHeaders();
            // Every trace call builds a StackFrame with file info twice, once for the file name
            // and once for the line number, so the log shows where the call was made.
            Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ProfilePages: setting layout editor data");
            // This null check only chooses which trace line to write; the assignment below still
            // runs, and with a null editor it throws inside the try and is logged by the catch.
            if (LayoutEditor == null)
                Utils.WriteLog(App.LogMonitor.LogModules,
                    App.LogMonitor.ModuleID,
                    App.LogMonitor.IsEnabled,
                    Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ProfilePages: layout editor is null");
            else
                Utils.WriteLog(App.LogMonitor.LogModules,
                    App.LogMonitor.ModuleID,
                    App.LogMonitor.IsEnabled,
                    Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ProfilePages: layout editor is NOT null");
            try
            {
                
                // The layout editor calls back into this page through ILayoutEditorData for
                // presets, restrictions, edition and paths, so it must be set before the editor
                // asks for any of them.
                LayoutEditor.LayoutEditorData = this;
                // A missing MaxActionsCount key gives a null string, which Convert.ToInt32 turns
                // into 0; a non-numeric value throws FormatException, which the catch logs after
                // LayoutEditorData has already been assigned.
                LayoutEditor.MaxActionCount = Convert.ToInt32(ConfigurationManager.AppSettings["MaxActionsCount"]);
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ProfilePages: after setting layout editor data");
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules,
                    App.LogMonitor.ModuleID,
                    App.LogMonitor.IsEnabled,
                    Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "RegisterComponentToGlobal: error - " + ex.Message);
            }

            //action data
            try
            {
                // A separate try block means a failure in the layout editor step above does not
                // stop the actions page from getting its data provider.
                ActionsPage.ActionsData = this;
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ProfilePages: after setting actions data");
            }
            catch (Exception e)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ProfilePages: error setting action data - " + e.Message);
            }
        }

        /// <summary>
        /// Reads the edition key for PDF and sets the tab headers and the static edition to match;
        /// the local variable shadows the static field, so the field is written with its class
        /// name.
        /// </summary>
        public void SetHeaders()
        {
            // The files path is passed only for a remote app; locally null is passed in its place.
            string edition= UtilOps.GetKey(App.OEMID, "KEN", FileType.PDF, App.Remote ? App.FilesPath : null, false);
            // Only the exact strings Lite and Standard are matched; any other value, including
            // null or empty, falls to the Professional branch.
            if (edition == "Lite")
            {
                Layout.Header = App._resources["LayoutLite"].ToString();
                Actions.Header = App._resources["ActionsLiteHeader"].ToString();
                ProfilePages.edition = EditionType.LITE;
            }
            else if (edition == "Standard")
            {
                Layout.Header = App._resources["LayoutStandard"].ToString();                
                // Standard shares the Lite actions header resource; only the layout header differs
                // from the Lite branch.
                Actions.Header = App._resources["ActionsLiteHeader"].ToString();
                ProfilePages.edition = EditionType.STANDARD;
            }
            else
            {
                Layout.Header = App._resources["LayoutProfessional"].ToString();
                Actions.Header = App._resources["ActionsProfessionalHeader"].ToString();
                ProfilePages.edition = EditionType.PROFESSIONAL;
            }
        }

        /// <summary>
        /// Subscribes a component to the global values event and then triggers that event, logging
        /// whether the component is null beforehand.
        /// </summary>
        public void RegisterComponentToGlobal(Component component)
        {
            // The null check only picks a log line; with a null component, making a delegate from
            // its instance method throws, and the catch below logs it, so nothing is subscribed.
            if (component == null)
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "RegisterComponentToGlobal: component to register is null - ");
            else Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "RegisterComponentToGlobal: component to register is NOT null - ");
            
            try
            {
                // The subscription comes before OnValuesUpdated, so the component is already
                // listening when that call runs.
                WafGlobalInformation.Instance.ValuesUpdated += new WafGlobalEventHandler(component.GlobalInformationUpdated);
                WafGlobalInformation.Instance.OnValuesUpdated();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "RegisterComponentToGlobal: error is - " + ex.Message);
            }
        }

        /// <summary>
        /// Hands the layout editor the preset currently loaded in the root component.
        /// </summary>
        public Preset GetCurrentProfile()
        {
            // These checks only log; the return below still dereferences RootComponent, so a null
            // root throws NullReferenceException to the caller, while a null CurrentPreset is
            // returned as null.
            if (RootComponent == null)
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "GetCurrentProfile: null root component");
            else if (RootComponent.CurrentPreset == null)
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "GetCurrentProfile: null current preset of root component is null");

            return RootComponent.CurrentPreset;
        }

        public System.Collections.ObjectModel.Collection<Preset> GetPresetsForComponent(Guid guid)
        {
            // A new collection on each call, filled in place by RefreshPresetCollection for the
            // given component guid, so callers get their own list.
            System.Collections.ObjectModel.Collection<Preset> _presets = new System.Collections.ObjectModel.Collection<Preset>();
            NovaUtil.RefreshPresetCollection(_presets, guid, false, null);
            return _presets;
        }

        public void SendObjectRequest(Guid component, Preset preset, bool createNew, string semanticPath)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, 
                App.LogMonitor.ModuleID, 
                App.LogMonitor.IsEnabled, 
                Utils.LogClient, 
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                "TRACE", "SendObjectRequest: start");



            // Forwards the request unchanged to the state machine singleton; the two trace lines
            // around it mark start and end so a hang inside Manage shows up as a missing end line.
            NovaStateMachine.Instance.Manage(component, preset, createNew, semanticPath);

            Utils.WriteLog(App.LogMonitor.LogModules, 
                App.LogMonitor.ModuleID, 
                App.LogMonitor.IsEnabled, 
                Utils.LogClient, 
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                "TRACE", "SendObjectRequest: end");
        }

        public Preset RequestNewContextualPreset(string semanticPath)
        {
            // Delegates creation of a preset for the given semantic path to NovaUtil.
            return NovaUtil.CreateNewContextualPreset(semanticPath);
        }

        public Preset LoadPresetById(Guid id)
        {
            // Loads one preset by its id through the NovaUtil instance, with both flags passed as
            // false.
            return NovaUtil.Instance.LoadPreset(id, false, false);
        }

        /// <summary>
        /// Turns the child nodes of one semantic node into a map from node name to UI behavior for
        /// the layout editor.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, AtomBehavior> GetRestrictions(string semanticPath)
        {
            ContentType content = NovaUtil.Instance.GetSemanticNode(semanticPath);
            System.Collections.Generic.Dictionary<string, AtomBehavior> ab = new System.Collections.Generic.Dictionary<string, AtomBehavior>();
            // Only direct children of the node are read; a null node from GetSemanticNode throws
            // here.
            foreach (ContentType ct in content.ContentNode)
            {
                // The flags are inverted where names differ: a node with Disabled true,
                // Collapsible false and Hidden false gives IsAvailable false, IsCollapsable false
                // and IsVisible true.
                AtomBehavior atomBehavior = new AtomBehavior();
                atomBehavior.IsAvailable = !ct.Disabled;
                atomBehavior.IsCollapsable = ct.Collapsible;
                atomBehavior.IsVisible = !ct.Hidden;
                // Dictionary.Add throws ArgumentException if two children share a name, so child
                // names must be unique.
                ab.Add(ct.Name, atomBehavior);
            }

            return ab;
        }

        public string GetPrinterName()
        {
            // Returns the remote printer name whether or not the app runs remotely.
            return App.RemotePrinterName;
        }

        public string GetOEMID()
        {
            return App.OEMID;
        }

        public string GetFilesPath()
        {
            return App.FilesPath;
        }

        /// <summary>
        /// Returns the static value set by SetHeaders, so it reflects the edition key read at the
        /// last construction.
        /// </summary>
        public NovaPDFUtils.NovaUtil.EditionType GetEdition()
        {
            return ProfilePages.edition;
        }

        public NovaPDFUtils.NovaUtil.LocationType GetServiceLocation()
        {
            // Remote mode maps to Server and every other case to Desktop.
            if (!App.Remote) return LocationType.Desktop;
            return LocationType.Server;
        }

        /// <summary>
        /// Returns the dictionary itself, not a copy, so callers see the entries InitComponents
        /// added and any later change to it.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, SubGroupData> GetChildrenData()
        {
            return _childrenData;
        }

        public void SetPredefinedSelectedValue(string value)
        {
            // Stores the value on MainWindow, where it is shared with other code that reads it.
            MainWindow.PredefinedSelectedValue = value;
        }

        public void SetUserInteractionValue(bool isUserInteraction)
        {
            // The flag is inverted: user interaction true sets IsAppLoading false, and false marks
            // the app as loading.
            MainWindow.IsAppLoading = !isUserInteraction;
        }

        /// <summary>
        /// Maps each license feature to its PDF license key and returns that key's value; unlike
        /// SetHeaders, the files path is always passed as null here.
        /// </summary>
        public string GetLicFeature(LicFeatureType featureType)
        {
            switch (featureType)
            {
                case LicFeatureType.IMAGE_WATERMARKS:
                    return UtilOps.GetKey(App.OEMID, "pdfImageWatermarks", FileType.PDF, null, false);                    
                case LicFeatureType.TEXT_WATERMARKS:
                    return UtilOps.GetKey(App.OEMID, "pdfTextWatermarks", FileType.PDF, null, false);
                case LicFeatureType.OVERLAY:
                    return UtilOps.GetKey(App.OEMID, "pdfOverlay", FileType.PDF, null, false);
                case LicFeatureType.SIGNATURE:
                    return UtilOps.GetKey(App.OEMID, "pdfSignatures", FileType.PDF, null, false);
                case LicFeatureType.FILE_CERTIFICATE:
                    return UtilOps.GetKey(App.OEMID, "pdfFileCertificate", FileType.PDF, null, false);
                case LicFeatureType.SYSTEM_CERTIFICATE:
                    return UtilOps.GetKey(App.OEMID, "pdfSystemCertificate", FileType.PDF, null, false);

            }
            // Feature types without a case fall through the switch and get an empty string.
            return string.Empty;
        }
   
        /// <summary>
        /// Runs once to build the page; IsAppChanging stays true for the whole setup so Refresh
        /// events raised while wiring return early in RootComponent_Refresh, and it stays true if
        /// anything here throws.
        /// </summary>
        public override void InitComponents(bool enableManagement)
        {
            IsAppChanging = true;
            // Each entry maps a semantic key to the group type, the panel name and the display
            // name from resources; a second call would throw on the duplicate keys of
            // Dictionary.Add.
            _childrenData.Add(Semantics.LINK, new SubGroupData {GroupType = typeof(Groups.LinksGroup), StackPanelName = "LinksPanel",
                GroupName = App._resources["LinkName"].ToString(), HideSecondGroupHeader = true } );
            // Each StackPanelName here matches the element name of a panel registered below, for
            // example ViewerOptionsPanel on DocumentPage.
            _childrenData.Add(Semantics.VIEWER_OPTION, new SubGroupData {GroupType = typeof(Groups.ViewerOptionsGroup), StackPanelName = "ViewerOptionsPanel",
                GroupName = App._resources["ViewerOptionName"].ToString(), HideSecondGroupHeader = true});
            _childrenData.Add(Semantics.ADVANCED_OPTION, new SubGroupData { GroupType = typeof(Groups.AdvancedOptionsGroup), StackPanelName = "AdvancedOptionsPanel",
                GroupName = App._resources["AdvancedOptionName"].ToString(), HideSecondGroupHeader = true});
            _childrenData.Add(Semantics.CONTENT_COMPRESSION, new SubGroupData {GroupType = typeof(Groups.ContentCompressionGroup), StackPanelName = "ContentCompressionPanel",
                GroupName = App._resources["ContentCompressionName"].ToString(), HideSecondGroupHeader = true});
            _childrenData.Add(Semantics.DOCUMENT_INFO, new SubGroupData { GroupType = typeof(Groups.DocumentInfoGroup), StackPanelName = "DocumentInfoPanel",
                GroupName = App._resources["DocumentInfoName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.METADATA, new SubGroupData {GroupType = typeof(Groups.MetadataGroup), StackPanelName = "MetadataPanel",
                GroupName = App._resources["MetadataName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.COPYRIGHT, new SubGroupData { GroupType = typeof(Groups.DocumentRightsGroup), StackPanelName = "DocumentRightsPanel",
                GroupName = App._resources["DocumentRightsName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.IMAGE_CONVERSION, new SubGroupData { GroupType = typeof(Groups.ImageConversionGroup), StackPanelName = "ImageConversionPanel",
                GroupName = App._resources["ImageConversionName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.IMAGE_DOWNSAMPLING, new SubGroupData { GroupType = typeof(Groups.ImageDownsamplingGroup), StackPanelName = "ImageDownsamplingPanel",
                GroupName = App._resources["ImageDownsamplingName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.SAVE, new SubGroupData {GroupType = typeof(Groups.SaveOptionsGroup), StackPanelName = "SaveOptionsPanel",
                GroupName = App._resources["SaveOptionsName"].ToString(), HideSecondGroupHeader = true});
            _childrenData.Add(Semantics.MERGE, new SubGroupData {GroupType = typeof(Groups.MergeGroup), StackPanelName = "MergePanel",
                GroupName = App._resources["MergeOptions"].ToString(), HideSecondGroupHeader = true});
            _childrenData.Add(Semantics.SECURITY, new SubGroupData {GroupType = typeof(Groups.SecurityGroup), StackPanelName = "SecurityPanel",
                 GroupName = App._resources["SecurityName"].ToString(), HideSecondGroupHeader = true});
            _childrenData.Add(Semantics.FONT, new SubGroupData { GroupType = typeof(Groups.FontsGroup), StackPanelName = "FontsPanel",
                GroupName = App._resources["FontsName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.BOOKMARKS, new SubGroupData { GroupType = typeof(Groups.BookmarksGroup), StackPanelName = "BookmarksPanel",
                GroupName = App._resources["BookmarksName"].ToString(), HideSecondGroupHeader = true });
            _childrenData.Add(Semantics.SAVE_RULES, new SubGroupData{GroupType = typeof(Groups.SaveRulesGroup), StackPanelName="SaveRulesPanel",
                GroupName=App._resources["SaveRulesName"].ToString(),HideSecondGroupHeader=true});
            // The user tags group is the last of the entries, and every entry sets
            // HideSecondGroupHeader to true.
            _childrenData.Add(Semantics.USER_TAGS, new SubGroupData { GroupType = typeof(Groups.UserTagsGroup), StackPanelName="UserTagsPanel",
                GroupName=App._resources["UserTagsName"].ToString(),HideSecondGroupHeader=true});

            // Names the panel on GeneralPage that holds this page's own local atoms;
            // GeneralPage.ApplyRestrictions is given the same name.
            _localPanelName = "ProfileLocalPanel";

            // The root component is created and its view initialised before any handler is
            // attached.
            RootComponent = new NovaProfileComponent();
            RootComponent.InitView();
            // The layout editor and the actions page send their pre-modify events to the same
            // handler as the root component.
            RootComponent.PreModifyEvent += new Component.PreModifyEventHandler(PreModifyHandler);
            RootComponent.PostModifyEvent += new Component.PostModifyEventHandler(PostModifyValue);
            LayoutEditor.PreModifyHandler += new Component.PreModifyEventHandler(PreModifyHandler);
            ActionsPage.PreModifyHandler += new Component.PreModifyEventHandler(PreModifyHandler);
            RootComponent.ChangedValueEvent += new Component.ChangedValueEventHandler(ChangedValueHandler);
            // Refresh reports a changed view property by name; RootComponent_Refresh uses that
            // name to decide which consistency check to run.
            RootComponent.Refresh += new Component.RefreshHandler(RootComponent_Refresh);
            // The root subscribes to global values directly rather than through
            // RegisterComponentToGlobal, so no OnValuesUpdated call is made for it here.
            WafGlobalInformation.Instance.ValuesUpdated += new WafGlobalEventHandler(RootComponent.GlobalInformationUpdated);

            // Registering the sub-page panels in this page's name scope lets them be found by name
            // from here; registering a name twice throws, which is one more reason InitComponents
            // runs only once.
            RegisterName(GeneralPage.ProfileLocalPanel.Name, GeneralPage.ProfileLocalPanel);
            RegisterName(GeneralPage.SaveOptionsPanel.Name, GeneralPage.SaveOptionsPanel);
            RegisterName(GeneralPage.MergePanel.Name, GeneralPage.MergePanel);
            RegisterName(DocumentPage.DocumentInfoPanel.Name, DocumentPage.DocumentInfoPanel);
            RegisterName(DocumentPage.MetadataPanel.Name, DocumentPage.MetadataPanel);
            RegisterName(DocumentPage.DocumentRightsPanel.Name, DocumentPage.DocumentRightsPanel);
            RegisterName(DocumentPage.ViewerOptionsPanel.Name, DocumentPage.ViewerOptionsPanel);
            RegisterName(FontsPage.FontsPanel.Name, FontsPage.FontsPanel);
            RegisterName(GraphicsPage.ContentCompressionPanel.Name,GraphicsPage.ContentCompressionPanel);
            RegisterName(GraphicsPage.ImageConversionPanel.Name, GraphicsPage.ImageConversionPanel);
            RegisterName(GraphicsPage.ImageDownsamplingPanel.Name, GraphicsPage.ImageDownsamplingPanel);
            RegisterName(BookmarksPage.BookmarksPanel.Name, BookmarksPage.BookmarksPanel);
            RegisterName(SecurityPage.SecurityPanel.Name, SecurityPage.SecurityPanel);
            RegisterName(OtherPage.LinksPanel.Name, OtherPage.LinksPanel);
            RegisterName(OtherPage.AdvancedOptionsPanel.Name, OtherPage.AdvancedOptionsPanel);
            RegisterName(OtherPage.SaveRulesPanel.Name, OtherPage.SaveRulesPanel);
            RegisterName(OtherPage.UserTagsPanel.Name, OtherPage.UserTagsPanel);
            RegisterName(ActionsPage.OpenViewerPanel.Name, ActionsPage.OpenViewerPanel);
            RegisterName(ActionsPage.AfterSaveRunPanel.Name, ActionsPage.AfterSaveRunPanel);
            RegisterName(ActionsPage.AfterSaveCopyPanel.Name, ActionsPage.AfterSaveCopyPanel);
            RegisterName(ActionsPage.AfterSaveDeletePanel.Name, ActionsPage.AfterSaveDeletePanel);
            RegisterName(ActionsPage.EmailMAPIPanel.Name, ActionsPage.EmailMAPIPanel);
            RegisterName(ActionsPage.EmailSMTPPanel.Name, ActionsPage.EmailSMTPPanel);
            RegisterName(ActionsPage.FTPPanel.Name, ActionsPage.FTPPanel);
            RegisterName(ActionsPage.SFTPPanel.Name, ActionsPage.SFTPPanel);

            // Each action has two registered panels, the container panel above and the action
            // panel here; both sets are needed.
            RegisterName(ActionsPage.OpenViewerActionPanel.Name, ActionsPage.OpenViewerActionPanel);
            RegisterName(ActionsPage.AfterSaveRunActionPanel.Name, ActionsPage.AfterSaveRunActionPanel);
            RegisterName(ActionsPage.AfterSaveCopyActionPanel.Name, ActionsPage.AfterSaveCopyActionPanel);
            RegisterName(ActionsPage.AfterSaveDeleteActionPanel.Name, ActionsPage.AfterSaveDeleteActionPanel);
            RegisterName(ActionsPage.EmailMAPIActionPanel.Name, ActionsPage.EmailMAPIActionPanel);
            RegisterName(ActionsPage.EmailSMTPActionPanel.Name, ActionsPage.EmailSMTPActionPanel);
            RegisterName(ActionsPage.FTPActionPanel.Name, ActionsPage.FTPActionPanel);
            RegisterName(ActionsPage.SFTPActionPanel.Name, ActionsPage.SFTPActionPanel);

            // Setup is complete, so view changes from here on go through the checks in
            // RootComponent_Refresh.
            IsAppChanging = false;
        }

        /// <summary>
        /// Keeps dependent options consistent when a view property changes; sender is the component
        /// and info is the property name, and the regions form one else-if chain, so each call runs
        /// at most one branch.
        /// </summary>
        private void RootComponent_Refresh(object sender, string info)
        {
            // While IsAppChanging is true this returns at once; the code below sets the flag
            // around its own assignments so its corrections do not open a second prompt.
            if (IsAppChanging == true)     return;

            #region save options referemces

			// Non-OEM builds only: runs when the private view flag of the profile changes.
			if (sender is NovaProfileComponent && info == "PresetPrivateView" && !App.IsOEMVersion)
			{
				// Expects the first child of the save options panel to be a NovaWork whose root is
				// a SaveOptionsComponent; that link is made in DelayedLink.
				SaveOptionsComponent optionsComponent = ((GeneralPage.SaveOptionsPanel.Children[0] as NovaWork).RootComponent as SaveOptionsComponent);
				// Asks only when the private view is turned off while the save options still
				// prompt for the basic view; answering NO sets PromptSaveOsView to true, and YES
				// leaves both options as they are.
				if ((sender as NovaProfileComponent).PresetPrivateView == false && optionsComponent.PromptSaveBasicView == true)
				{
					// The dialog is owned by the main window found in GlobalValues, so it stays
					// centred on it and takes its icon.
					MessageBoxWindow msg = new MessageBoxWindow(MessageBoxWindow.MessageType.MSG_QUESTION_ICON, MessageBoxWindow.BoxType.YES_NO)
					{
						MessageCaption = App._resources["MainWindowTitle"].ToString(),
						MessageText = App._resources["AskSaveOptions"].ToString(),
						Owner = ((sender as NovaProfileComponent).GlobalValues["MainWindow"]) as Window,
						Icon = ((sender as NovaProfileComponent).GlobalValues["MainWindow"] as Window).Icon,
						WindowStartupLocation = WindowStartupLocation.CenterOwner
					};
					msg.ShowDialog();
					// This assignment is not wrapped in IsAppChanging, so any Refresh it raises
					// goes through this handler.
					if (msg.Result == MessageBoxWindow.ActualResult.NO)
					{
						optionsComponent.PromptSaveOsView = true;
					}
				}
			}

            #endregion

            #region fonts references

            else if (sender is NovaProfileComponent && info == "PDFARGBView" && (sender as NovaProfileComponent).PDFARGBView == true)
            {
                // Runs when PDFARGBView is turned on; it expects PDF version index 1, security
                // turned off and all used fonts embedded, and asks the user when any of the three
                // does not hold.
                FontsComponent fontsComponent = ((FontsPage.FontsPanel.Children[0] as NovaWork).RootComponent as FontsComponent);
                // Example: with version index 0, security off and fonts embedded, only the first
                // test holds, so the dialog opens and YES changes just the PDF version.
                if ((sender as NovaProfileComponent).PDFVersionView.Index != 1 ||
                    (sender as NovaProfileComponent).EnableSecurityView == true ||
                    fontsComponent.EmbedAllUsedFontsView == false)
                {
                    MessageBoxWindow msg = new MessageBoxWindow(MessageBoxWindow.MessageType.MSG_INFORMATION_ICON, MessageBoxWindow.BoxType.YES_NO)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["PDFVersionQuestion"] as string,
                        Owner = ((sender as NovaProfileComponent).GlobalValues["MainWindow"]) as Window,
                        Icon = ((sender as NovaProfileComponent).GlobalValues["MainWindow"] as Window).Icon,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    msg.ShowDialog();

                    // YES corrects only the settings that were out of line, each one inside its
                    // own IsAppChanging block.
                    if (msg.Result == MessageBoxWindow.ActualResult.YES)
                    {
                        if ((sender as NovaProfileComponent).EnableSecurityView == true)
                        {
                            // The guard makes any Refresh raised by this assignment return early
                            // instead of starting the EnableSecurityView branch.
                            IsAppChanging = true;
                            (sender as NovaProfileComponent).EnableSecurityView = false;
                            IsAppChanging = false;
                        }

                        if ((sender as NovaProfileComponent).PDFVersionView.Index != 1)
                        {
                            IsAppChanging = true;
                            (sender as NovaProfileComponent).PDFVersionView = (sender as NovaProfileComponent).PDFVersionListView[1];
                            IsAppChanging = false;
                        }

                        if (fontsComponent.EmbedAllUsedFontsView == false)
                        {
                            IsAppChanging = true;
                            // Writes the FontsComponent found through the fonts panel, so the
                            // change is also guarded against the EmbedAllUsedFontsView branch.
                            fontsComponent.EmbedAllUsedFontsView = true;
                            IsAppChanging = false;
                        }
                    }
                    else 
                    {
                        // NO undoes the change that started this branch by switching PDFARGBView
                        // off again.
                        IsAppChanging = true;
                        (sender as NovaProfileComponent).PDFARGBView = false;
                        IsAppChanging = false;
                        return;
                    }
                }

            }

            else if (sender is NovaProfileComponent && info == "EnableSecurityView" &&
                (sender as NovaProfileComponent).EnableSecurityView == true && (sender as NovaProfileComponent).PDFARGBView == true)
            {
                    // Security and PDFARGBView on at once are not allowed: YES keeps security and
                    // switches PDFARGBView off, and NO switches security off.
                    if ((sender as NovaProfileComponent).PDFARGBView == true &&
                        (sender as NovaProfileComponent).EnableSecurityView == true)
                    {
                        MessageBoxWindow msg = new MessageBoxWindow(MessageBoxWindow.MessageType.MSG_INFORMATION_ICON, MessageBoxWindow.BoxType.YES_NO)
                        {
                            MessageCaption = App._resources["MainWindowTitle"].ToString(),
                            MessageText = App._resources["SecurityEnableQuestion"].ToString(),
                            Owner = ((sender as NovaProfileComponent).GlobalValues["MainWindow"]) as Window,
                            Icon = ((sender as NovaProfileComponent).GlobalValues["MainWindow"] as Window).Icon,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        msg.ShowDialog();

                        // Either answer clears exactly one of the two flags, so they do not both
                        // stay on.
                        if (msg.Result == MessageBoxWindow.ActualResult.YES)
                        {
                            IsAppChanging = true;
                            (sender as NovaProfileComponent).PDFARGBView = false;
                            IsAppChanging = false;
                        }
                        else
                        {
                            IsAppChanging = true;
                            (sender as NovaProfileComponent).EnableSecurityView = false;
                            IsAppChanging = false;
                        }
                    }
            }
            else if (sender is FontsComponent && info == "EmbedAllUsedFontsView" && ((sender as FontsComponent).EmbedAllUsedFontsView == false))
            {
                // Embedding all fonts was turned off; this matters only while PDFARGBView is on.
                if ((RootComponent as NovaProfileComponent).PDFARGBView == true)
                {
                    MessageBoxWindow msg = new MessageBoxWindow(MessageBoxWindow.MessageType.MSG_INFORMATION_ICON, MessageBoxWindow.BoxType.YES_NO)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["FontsDisableQuestion"].ToString(),
                        Owner = ((RootComponent as NovaProfileComponent).GlobalValues["MainWindow"]) as Window,
                        Icon = ((RootComponent as NovaProfileComponent).GlobalValues["MainWindow"] as Window).Icon,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    msg.ShowDialog();

                    // YES gives up PDFARGBView; any other answer turns embedding back on, so the
                    // fonts rule holds either way.
                    if (msg.Result == MessageBoxWindow.ActualResult.YES)
                    {
                        IsAppChanging = true;
                        (RootComponent as NovaProfileComponent).PDFARGBView = false;
                        IsAppChanging = false;
                    }
                    else 
                    {
                        IsAppChanging = true;
                        (sender as FontsComponent).EmbedAllUsedFontsView = true;
                        IsAppChanging = false;
                    }
                }
            }

            #endregion

            #region after save actions references

            else if (sender is SaveOptionsComponent && info.StartsWith("LocationView") && (sender as SaveOptionsComponent).LocationView.Index == 1 && SaveOptionsComponent.changeBack == false)
            {
                // Runs when a LocationView change on the save options leaves index 1 selected and
                // the static changeBack is false; the actions page then updates its references to
                // the save location.
                ActionsPage.UpdateReferences.UpdateActionsReferences();
            }

            #endregion
        }

        /// <summary>
        /// Hooks the Refresh events of the save options and fonts sub-components into the same
        /// handler, so the branches that test for those sender types can run.
        /// </summary>
        public override void DelayedLink()
        {
            // The base call runs first; the children of the two panels must exist before their
            // root components can be reached here.
            base.DelayedLink();

            (GeneralPage.SaveOptionsPanel.Children[0] as NovaWork).RootComponent.Refresh += new Component.RefreshHandler(RootComponent_Refresh);
            (FontsPage.FontsPanel.Children[0] as NovaWork).RootComponent.Refresh += new Component.RefreshHandler(RootComponent_Refresh);
        }

        /// <summary>
        /// Has no body and is not subscribed in this class.
        /// </summary>
        private void saveOptionsComponent_Refresh(object sender, string info)
        {
        }

        /// <summary>
        /// Binds every profile panel and enable atom to the root component, then sets up the layout
        /// editor data again.
        /// </summary>
        public override void ApplyComponent()
        {
            // Base ApplyComponent runs before the DataContext assignments.
            base.ApplyComponent();
            // Setting each DataContext to RootComponent makes the bindings in these panels resolve
            // against the profile component; a panel left out here would bind against whatever
            // DataContext it inherits.
            GeneralPage.SaveOptionsPanel.DataContext = RootComponent;
            GeneralPage.EnableMergeAtom.DataContext = RootComponent;
            GeneralPage.ShowMergeDlgAtom.DataContext = RootComponent;
            GeneralPage.MergePanel.DataContext = RootComponent;
            DocumentPage.EnableDocumentInfoAtom.DataContext = RootComponent;
            DocumentPage.DocumentInfoPanel.DataContext = RootComponent;
            DocumentPage.AddCustomPropertiesAtom.DataContext = RootComponent;
            DocumentPage.MetadataPanel.DataContext = RootComponent;
            DocumentPage.AddXMPMetadataAtom.DataContext = RootComponent;
            DocumentPage.DocumentRightsPanel.DataContext = RootComponent;
            DocumentPage.EnableViewerOptionsAtom.DataContext = RootComponent;
            DocumentPage.ViewerOptionsPanel.DataContext = RootComponent;
            DocumentPage.ShowDocumentInfoDlgAtom.DataContext = RootComponent;
            FontsPage.FontsPanel.DataContext = RootComponent;
            GraphicsPage.EnableContentCompressionAtom.DataContext = RootComponent;
            GraphicsPage.ContentCompressionPanel.DataContext = RootComponent;
            GraphicsPage.EnableImageConversionAtom.DataContext = RootComponent;
            GraphicsPage.ImageConversionPanel.DataContext = RootComponent;
            GraphicsPage.EnableImageDownsamplingAtom.DataContext = RootComponent;
            GraphicsPage.ImageDownsamplingPanel.DataContext = RootComponent;
            BookmarksPage.EnableBookmarksAtom.DataContext = RootComponent;
            BookmarksPage.BookmarksPanel.DataContext = RootComponent;
            SecurityPage.EnableSecurityAtom.DataContext = RootComponent;
            SecurityPage.SecurityPanel.DataContext = RootComponent;
            SecurityPage.ShowSecurityDlgAtom.DataContext = RootComponent;
            OtherPage.EnableLinksDetectionAtom.DataContext = RootComponent;
            OtherPage.LinksPanel.DataContext = RootComponent;
            OtherPage.AdvancedOptionsPanel.DataContext = RootComponent;
            OtherPage.AddSaveRulesAtom.DataContext = RootComponent;
            OtherPage.SaveRulesPanel.DataContext = RootComponent;
            OtherPage.AddUserTagsAtom.DataContext = RootComponent;
            OtherPage.UserTagsPanel.DataContext = RootComponent;
            Utils.WriteLog(App.LogMonitor.LogModules, 
                App.LogMonitor.ModuleID, 
                App.LogMonitor.IsEnabled, 
                Utils.LogClient, 
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                "TRACE", "ApplyComponent: setting layout editor data");
            if (LayoutEditor == null)
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ApplyComponent: setting layout editor is null");
            else
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ApplyComponent: setting layout editor is NOT null");
            // Repeats the layout editor setup from the constructor, so the editor points to this
            // page after the component has been applied; the same catch and MaxActionsCount rules
            // apply.
            try
            {                
                LayoutEditor.LayoutEditorData = this;
                LayoutEditor.MaxActionCount = Convert.ToInt32(ConfigurationManager.AppSettings["MaxActionsCount"]);
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ApplyComponent: after setting layout editor data");
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, 
                    App.LogMonitor.ModuleID, 
                    App.LogMonitor.IsEnabled, 
                    Utils.LogClient, 
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "ApplyComponent: error - " + ex.Message);
            }
        }

        /// <summary>
        /// if conditions are true shows the tools panel
        /// </summary>
        public override void ShowAdminTools()
        {
            // Shows both the admin tools atom and the GUID section; no condition is checked in
            // this method.
            GeneralPage.AdminToolsAtom.Visibility = Visibility.Visible;
            GeneralPage.GUIDSection.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows only the default atom; the tools atom and the GUID section are left to
        /// ShowAdminTools.
        /// </summary>
        public override void ShowAdminDefault()
        {
            // This is the counterpart of HideAdminDefault and makes the atom visible.
            GeneralPage.AdminDefaultAtom.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// if conditions are true hides the default panel
        /// </summary>
        public override void HideAdminDefault()
        {
            // Collapsed also removes the atom from layout, unlike Hidden, which would keep its
            // space.
            GeneralPage.AdminDefaultAtom.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The groupName argument is not used: base and every page get null, except GeneralPage,
        /// which is given its local panel name.
        /// </summary>
        public override void ApplyRestrictions(string groupName)
        {
            base.ApplyRestrictions(null);
            GeneralPage.ApplyRestrictions("ProfileLocalPanel");
            DocumentPage.ApplyRestrictions(null);
            FontsPage.ApplyRestrictions(null);
            GraphicsPage.ApplyRestrictions(null);
            BookmarksPage.ApplyRestrictions(null);
            SecurityPage.ApplyRestrictions(null);
            OtherPage.ApplyRestrictions(null);
            // The actions page is included, so its restrictions are applied along with the option
            // pages.
            ActionsPage.ApplyRestrictions(null);
        }

        /// <summary>
        /// Enables or disables the local panel of each page as one unit, along with the layout
        /// editor and the actions page.
        /// </summary>
        public override void Enable(bool enabled)
        {
            // GeneralPage is reached through ProfileLocalPanel, while the other pages use their
            // LocalPanel.
            GeneralPage.ProfileLocalPanel.IsEnabled = enabled;
            DocumentPage.LocalPanel.IsEnabled = enabled;
            FontsPage.LocalPanel.IsEnabled = enabled;
            GraphicsPage.LocalPanel.IsEnabled = enabled;
            BookmarksPage.LocalPanel.IsEnabled = enabled;
            SecurityPage.LocalPanel.IsEnabled = enabled;
            OtherPage.LocalPanel.IsEnabled = enabled;
            LayoutEditor.IsEnabled = enabled;
            ActionsPage.IsEnabled = enabled;
        }

        /// <summary>
        /// Converts a length in two steps, first into pixels and then into the target unit, at 96
        /// pixels per inch; Inch, Millimeter, Point and Pixel are handled and any other unit
        /// throws.
        /// </summary>
        private float ConvertUnits(float value, GraphicsUnit from_unit, GraphicsUnit to_unit)
        {
            // Do nothing if the units are the same.
            if (from_unit == to_unit) return value;

            // Convert into pixels.
            switch (from_unit) {
                // Each input case scales to pixels and then jumps to the Pixel case, which runs
                // the second switch; for example, 1 inch becomes 96 pixels.
                case GraphicsUnit.Inch: value *= 96;  goto case GraphicsUnit.Pixel; 
                // 96 divided by 25.4 is about 3.78 pixels per millimetre, so 10 mm becomes about
                // 37.8 pixels.
                case GraphicsUnit.Millimeter: value *= (96 / 25.4F); goto case GraphicsUnit.Pixel;
                // 96 / 96 is integer division equal to 1, so a point is taken as one pixel.
                case GraphicsUnit.Point: value *= (96 / 96); goto case GraphicsUnit.Pixel; 
                default:
                    throw new Exception("Unknown input unit " +
                        from_unit.ToString() +
                        " in FontInfo.ConvertUnits");

                // The Pixel case is reached directly when the input is already in pixels, or by
                // goto from the input cases above.
                case GraphicsUnit.Pixel:
                    // See how big we are.
                    switch (to_unit) {
                        // Converting back from pixels: 96 pixels to inches gives 1, and to
                        // millimetres gives 96 / 3.78, which is 25.4.
                        case GraphicsUnit.Inch: value /= 96; goto case GraphicsUnit.Pixel;
                        case GraphicsUnit.Millimeter: value /= (96 / 25.4F); goto case GraphicsUnit.Pixel; 
                        case GraphicsUnit.Point: value /= (96 / 96); goto case GraphicsUnit.Pixel; 
                        default:
                            throw new Exception("Unknown output unit " +
                                to_unit.ToString() +
                                " in FontInfo.ConvertUnits");
                        // Every output case jumps here, so this is the single exit that returns
                        // the converted value.
                        case GraphicsUnit.Pixel:
                            // Occupy the same pixel width as the display.                    
                            return value;
                    }
            }
        }
        /// <summary>
        /// Sets up the Layout or Actions tab the first time each is selected, using flags on
        /// MainWindow so it runs once per flag; sender is the TabControl the handler is attached
        /// to, and its selected item is expected to be a TabItem.
        /// </summary>
        private void ProfileTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((sender as TabControl).SelectedItem as TabItem).Name == "Layout" && MainWindow.LayoutRefreshed == false)
            {
                // The flag is set before the try, so a failed setup is not tried again on later
                // selections.
                MainWindow.LayoutRefreshed = true;
                Utils.WriteLog(App.LogMonitor.LogModules,
                    App.LogMonitor.ModuleID,
                    App.LogMonitor.IsEnabled,
                    Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                    "TRACE", "TabItem_Loaded: setting layout editor data");
                try
                {
                    // The data is set only when it is still missing, for example after an earlier
                    // failure in the constructor.
                    if (LayoutEditor.LayoutEditorData == null)
                    {
                        LayoutEditor.LayoutEditorData = this;
                        LayoutEditor.MaxActionCount = Convert.ToInt32(ConfigurationManager.AppSettings["MaxActionsCount"]);
                        Utils.WriteLog(App.LogMonitor.LogModules,
                            App.LogMonitor.ModuleID,
                            App.LogMonitor.IsEnabled,
                            Utils.LogClient,
                            System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                            new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                            "TRACE", "TabItem_Loaded: after setting layout editor data");
                    }
                    else
                    {
                        Utils.WriteLog(App.LogMonitor.LogModules,
                                App.LogMonitor.ModuleID,
                                App.LogMonitor.IsEnabled,
                                Utils.LogClient,
                                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                                new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                                "TRACE", "TabItem_Loaded: layout editor data is already set");
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules,
                        App.LogMonitor.ModuleID,
                        App.LogMonitor.IsEnabled,
                        Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                        "TRACE", "TabItem_Loaded: error - " + ex.Message);
                }
                // The lists are refreshed even when the setup above threw, since this call sits
                // after the catch.
                LayoutEditorControl.ListsRefresher.Refresh();
            }
            else if (((sender as TabControl).SelectedItem as TabItem).Name == "Actions" && MainWindow.ActionsRefreshed == false)
            {
                // Same pattern as the Layout tab: set the flag first, fill in ActionsData only if
                // it is missing, then refresh the lists.
                MainWindow.ActionsRefreshed = true;
                try
                {
                    if (ActionsPage.ActionsData == null)
                    {
                        ActionsPage.ActionsData = this;
                        Utils.WriteLog(App.LogMonitor.LogModules,
                            App.LogMonitor.ModuleID,
                            App.LogMonitor.IsEnabled,
                            Utils.LogClient,
                            System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                            new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                            "TRACE", "ActionsTabItem_Loaded: after setting actions data");                                          
                    }
                    else
                    {
                        Utils.WriteLog(App.LogMonitor.LogModules,
                                App.LogMonitor.ModuleID,
                                App.LogMonitor.IsEnabled,
                                Utils.LogClient,
                                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                                new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                                "TRACE", "ActionsTabItem_Loaded: actions data was already set");
                         
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules,
                        App.LogMonitor.ModuleID,
                        App.LogMonitor.IsEnabled,
                        Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                        "TRACE", "ActionsTabItem_Loaded: error setting action data - " + ex.Message);
                }
                // Runs once, on the first selection of the Actions tab, whether or not the data
                // step above succeeded.
                ActionsPage.ListsRefresher.Refresh();
            }
        }
    }
}
