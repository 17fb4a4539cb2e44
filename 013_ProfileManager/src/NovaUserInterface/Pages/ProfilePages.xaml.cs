/*
 * Builds the profile settings page: it picks a layout header and edition from the product's
 * edition key, registers option groups and their panels, and binds every page's panels to one
 * NovaProfileComponent. The constructor runs InitComponents' prerequisites (XAML and header). The
 * framework then drives InitComponents, ApplyComponent, DelayedLink, ApplyRestrictions and Enable,
 * which all act on the same RootComponent and child pages. The class also implements the layout
 * editor's data interface by forwarding to App settings, NovaUtil and the state machine, and hands
 * itself to the editor when the tab loads. A small converter pads non-empty text with spaces for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NovaPDFComponent.NovaProfileComponentNamespace;
using System.Collections.ObjectModel;
using NovaUserInterface.Groups;
using WAFramework;
using NovaUserInterface.Atoms;
using Ops;
using System.Configuration;
using LayoutEditor;
using System.Drawing;
using CTLUtil;
using NovaPDFUtils;

namespace NovaUserInterface.Pages
{
    /// <summary>
    /// Interaction logic for ProfilePages.xaml
    /// </summary>
    public partial class ProfilePages : NovaWork, ILayoutEditorData
    {
        public ProfilePages()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it writes to the Layout element that the
            // XAML creates.
            SetLayoutHeader();
        }

        /// <summary>
        /// Set only by SetLayoutHeader during construction and returned unchanged by GetEdition, so
        /// the edition is fixed for the page's lifetime.
        /// </summary>
        private EditionType edition;

        private void SetLayoutHeader()
        {
            // The string comparisons below are exact and case-sensitive. Any value other than
            // "Lite" or "Standard", including null or "lite", falls through to the Professional
            // header and edition.
            string app_edition = UtilOps.GetKey(App.OEMID, "KEN", FileType.Edition);
            if (app_edition == "Lite")
            {
                Layout.Header = App._resources["LayoutLite"].ToString();
                edition = EditionType.LITE;
            }
            else
                if (app_edition == "Standard")
                {
                    Layout.Header = App._resources["LayoutStandard"].ToString();
                    edition = EditionType.STANDARD;
                }
                else
                {
                    Layout.Header = App._resources["LayoutProfessional"].ToString();
                    edition = EditionType.PROFESSIONAL;
                }
        }

        public void RegisterComponentToGlobal(Component component)
        {
            // Subscribing first and then raising OnValuesUpdated gives the new component the
            // current global values at once. The raise also notifies every earlier subscriber.
            // Calling this twice for one component subscribes its handler twice.
            WafGlobalInformation.Instance.ValuesUpdated += new WafGlobalEventHandler(component.GlobalInformationUpdated);
            WafGlobalInformation.Instance.OnValuesUpdated();
        }

        #region ILayoutData
        public Preset GetCurrentProfile()
        {
            return RootComponent.CurrentPreset;
        }

        public Collection<Preset> GetPresetsForComponent(System.Guid guid)
        {
            // A new collection is built on each call, so callers never share or see later changes
            // to a previous result.
            Collection<Preset> col = new Collection<Preset>();

            NovaUtil.RefreshPresetCollection(col, guid, false);

            return col;
        }

        public void SendObjectRequest(Guid component, Preset preset, bool createNew, string semanticPath)
        {
            NovaStateMachine.Instance.Manage(component, preset, createNew, semanticPath);
        }

        public Preset RequestNewContextualPreset(string semanticPath)
        {
            return NovaUtil.CreateNewContextualPreset(semanticPath);
        }

        public Preset LoadPresetById(Guid id)
        {
            return NovaUtil.Instance.LoadPreset(id, false);
        }

        public Dictionary<string, WAFramework.AtomBehavior> LayoutEditorRestriction(string semanticPath)
        {
            // Turns the semantic node's children into per-atom flags keyed by node name. For
            // example, a node with Disabled=true and Hidden=false becomes IsAvailable=false and
            // IsVisible=true.
            CTLUtil.ContentType contentType = NovaUtil.Instance.GetSemanticNode(semanticPath);

            Dictionary<string, WAFramework.AtomBehavior> dic = new Dictionary<string, WAFramework.AtomBehavior>();

            WAFramework.AtomBehavior atom_behavior;

            foreach (CTLUtil.ContentType node in contentType.ContentNode)
            {
                atom_behavior = new WAFramework.AtomBehavior();
                atom_behavior.IsAvailable = !node.Disabled;
                atom_behavior.IsCollapsable = node.Collapsible;
                atom_behavior.IsVisible = !node.Hidden;

                // Dictionary.Add throws ArgumentException if two child nodes share a name.
                dic.Add(node.Name, atom_behavior);
            }

            return dic;
        }

        public string GetPrinterName()
        {
            return App.PrinterName;
        }

        public string GetOEMID()
        {
            return App.OEMID;
        }

        public string GetFilesPath()
        {
            return App.FilesPath;
        }

        public EditionType GetEdition()
        {
            return edition;
        }

        public NovaUtil.LocationType GetServiceLocation()
        {
            // App.Remote chooses the service location: false gives local and true gives remote.
            if (!App.Remote)
                return NovaUtil.LocationType.local;
            return NovaUtil.LocationType.remote;

        }
        #endregion

        public override void InitComponents(bool enableManagement)
        {
            // The flag stays raised while groups, handlers and names are wired up below and is
            // cleared at the end.
            IsAppChanging = true;

            // Each entry maps a key to the group type to create, the panel that will host it and
            // its localized caption. The StackPanelName strings match the panel names registered
            // further down.
            _childrenData.Add("send email", new SubGroupData() { GroupType = typeof(SendEmailsGroup), StackPanelName = "SendEmailsPanel", GroupName = App._resources["SendEmailName"].ToString() });
            _childrenData.Add("link", new SubGroupData() { GroupType = typeof(LinksGroup), StackPanelName = "LinksPanel", GroupName = App._resources["LinkName"].ToString() });
            _childrenData.Add("viewer option", new SubGroupData() { GroupType = typeof(ViewerOptionsGroup), StackPanelName = "ViewerOptionsPanel", GroupName = App._resources["ViewerOptionName"].ToString() });
            _childrenData.Add("after save action", new SubGroupData() { GroupType = typeof(AfterSaveActionGroup), StackPanelName = "AfterSaveActionPanel", GroupName = App._resources["AfterSaveActionName"].ToString() });
            _childrenData.Add("advanced option", new SubGroupData() { GroupType = typeof(AdvancedOptionsGroup), StackPanelName = "AdvancedOptionsPanel", GroupName = App._resources["AdvancedOptionName"].ToString() });
            _childrenData.Add("content compression", new SubGroupData() { GroupType = typeof(ContentCompressionGroup), StackPanelName = "ContentCompressionPanel", GroupName = App._resources["ContentCompressionName"].ToString() });
            _childrenData.Add("document info", new SubGroupData() { GroupType = typeof(DocumentInfoGroup), StackPanelName = "DocumentInfoPanel", GroupName = App._resources["DocumentInfoName"].ToString() });
            _childrenData.Add("image conversion", new SubGroupData() { GroupType = typeof(ImageConversionGroup), StackPanelName = "ImageConversionPanel", GroupName = App._resources["ImageConversionName"].ToString() });
            _childrenData.Add("image downsampling", new SubGroupData() { GroupType = typeof(ImageDownsamplingGroup), StackPanelName = "ImageDownsamplingPanel", GroupName = App._resources["ImageDownsamplingName"].ToString() });
            _childrenData.Add("save option", new SubGroupData() { GroupType = typeof(SaveOptionsGroup), StackPanelName = "SaveOptionsPanel", GroupName = App._resources["SaveOptionsName"].ToString() });
            _childrenData.Add("security", new SubGroupData() { GroupType = typeof(SecurityGroup), StackPanelName = "SecurityPanel", GroupName = App._resources["SecurityName"].ToString() });
            _childrenData.Add("font", new SubGroupData() { GroupType = typeof(FontsGroup), StackPanelName = "FontsPanel", GroupName = App._resources["FontsName"].ToString() });
            _childrenData.Add("bookmark", new SubGroupData() { GroupType = typeof(BookmarksGroup), StackPanelName = "BookmarksPanel", GroupName = App._resources["BookmarksName"].ToString() });


            // Names the General page's ProfileLocalPanel as this page's own local panel.
            // ApplyRestrictions and Enable address that same panel.
            _localPanelName = "ProfileLocalPanel";

            RootComponent = new NovaProfileComponent();
            RootComponent.InitView();
            // The same PreModifyHandler serves both the profile component and the layout editor,
            // so edits from either path go through one pre-modify step.
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            LayoutEditor.PreModifyHandler += PreModifyHandler;
            
            // Each panel lives inside a child page. Registering it under its own Name in this
            // page's name scope lets name lookups on this page reach it.
            RegisterName(GeneralPage.ProfileLocalPanel.Name, GeneralPage.ProfileLocalPanel);
            RegisterName(GeneralPage.SaveOptionsPanel.Name, GeneralPage.SaveOptionsPanel);
            RegisterName(GeneralPage.AfterSaveActionPanel.Name, GeneralPage.AfterSaveActionPanel);
            RegisterName(DocumentPage.DocumentInfoPanel.Name, DocumentPage.DocumentInfoPanel);
            RegisterName(DocumentPage.ViewerOptionsPanel.Name, DocumentPage.ViewerOptionsPanel);
            RegisterName(FontsPage.FontsPanel.Name, FontsPage.FontsPanel);
            RegisterName(GraphicsPage.ContentCompressionPanel.Name, GraphicsPage.ContentCompressionPanel);
            RegisterName(GraphicsPage.ImageConversionPanel.Name, GraphicsPage.ImageConversionPanel);
            RegisterName(GraphicsPage.ImageDownsamplingPanel.Name, GraphicsPage.ImageDownsamplingPanel);
            RegisterName(BookmarksPage.BookmarksPanel.Name, BookmarksPage.BookmarksPanel);
            RegisterName(SecurityPage.SecurityPanel.Name, SecurityPage.SecurityPanel);
            RegisterName(EmailsPage.SendEmailsPanel.Name, EmailsPage.SendEmailsPanel);
            RegisterName(OtherPage.LinksPanel.Name, OtherPage.LinksPanel);
            RegisterName(OtherPage.AdvancedOptionsPanel.Name, OtherPage.AdvancedOptionsPanel);

            IsAppChanging = false;
        }

        public override void DelayedLink()
        {
            base.DelayedLink();

            // Takes the first child of the save-options panel and casts it with as. If that panel
            // is empty, Children[0] throws. If the child is not a NovaWork, the cast gives null
            // and the RootComponent access throws. Both this lookup and the after-save one below
            // therefore rely on the groups already being in their panels.
            Component comp = (GeneralPage.SaveOptionsPanel.Children[0] as NovaWork).RootComponent;

            // The destination atom binds to the save-options group's component, not to the
            // profile's RootComponent.
            GeneralPage.DestinationAtom.DataContext = comp;

            LocationAtom atom = (GeneralPage.AfterSaveActionPanel.Children[0] as AfterSaveActionGroup).LocationAtom;

            // When the save-options component raises Refresh, the after-save location atom
            // refreshes too, which keeps the two in step.
            comp.Refresh += atom.RefreshHandlerImpl;
        }

        public override void ApplyComponent()
        {
            // After the base work, each panel and its Enable…Atom toggle is given RootComponent as
            // its DataContext, so their bindings resolve against the one shared profile.
            base.ApplyComponent();

            this.GeneralPage.SaveOptionsPanel.DataContext = this.RootComponent;
            this.GeneralPage.AfterSaveActionPanel.DataContext = this.RootComponent;
            this.DocumentPage.EnableDocumentInfoAtom.DataContext = this.RootComponent;
            this.DocumentPage.DocumentInfoPanel.DataContext = this.RootComponent;
            this.DocumentPage.EnableViewerOptionsAtom.DataContext = this.RootComponent;
            this.DocumentPage.ViewerOptionsPanel.DataContext = this.RootComponent;
            this.FontsPage.FontsPanel.DataContext = this.RootComponent;
            this.GraphicsPage.EnableContentCompressionAtom.DataContext = this.RootComponent;
            this.GraphicsPage.ContentCompressionPanel.DataContext = this.RootComponent;
            this.GraphicsPage.EnableImageConversionAtom.DataContext = this.RootComponent;
            this.GraphicsPage.ImageConversionPanel.DataContext = this.RootComponent;
            this.GraphicsPage.EnableImageDownsamplingAtom.DataContext = this.RootComponent;
            this.GraphicsPage.ImageDownsamplingPanel.DataContext = this.RootComponent;
            this.BookmarksPage.EnableBookmarksAtom.DataContext = this.RootComponent;
            this.BookmarksPage.BookmarksPanel.DataContext = this.RootComponent;
            this.SecurityPage.EnableSecurityAtom.DataContext = this.RootComponent;
            this.SecurityPage.SecurityPanel.DataContext = this.RootComponent;
            this.EmailsPage.EnableSendEmailsAtom.DataContext = this.RootComponent;
            this.EmailsPage.SendEmailsPanel.DataContext = this.RootComponent;
            this.OtherPage.EnableLinksDetectionAtom.DataContext = this.RootComponent;
            this.OtherPage.LinksPanel.DataContext = this.RootComponent;
            this.OtherPage.AdvancedOptionsPanel.DataContext = this.RootComponent;
        }

        public override void ShowAdminTools()
        {
            // Shows both the admin tools atom and the GUID section together. Nothing in this class
            // collapses them again.
            this.GeneralPage.AdminToolsAtom.Visibility = System.Windows.Visibility.Visible;
            this.GeneralPage.GUIDSection.Visibility = System.Windows.Visibility.Visible;
        }

        public override void ShowAdminDefault()
        {
            // This method and HideAdminDefault switch only AdminDefaultAtom, using Collapsed so
            // that no layout space stays reserved for it.
            this.GeneralPage.AdminDefaultAtom.Visibility = System.Windows.Visibility.Visible;
        }

        public override void HideAdminDefault()
        {
            this.GeneralPage.AdminDefaultAtom.Visibility = System.Windows.Visibility.Collapsed;
        }

        public override void ApplyRestrictions(string groupName)
        {
            base.ApplyRestrictions(null);
            
            // Only the General page gets a panel name and is limited to the profile's local panel.
            // Every other page gets null.
            GeneralPage.ApplyRestrictions("ProfileLocalPanel");
            DocumentPage.ApplyRestrictions(null);
            FontsPage.ApplyRestrictions(null);
            GraphicsPage.ApplyRestrictions(null);
            BookmarksPage.ApplyRestrictions(null);
            SecurityPage.ApplyRestrictions(null);
            EmailsPage.ApplyRestrictions(null);
            OtherPage.ApplyRestrictions(null);
        }

        public override void Enable(bool enabled)
        {
            // The General page exposes ProfileLocalPanel rather than LocalPanel. The layout editor
            // is switched along with the pages, so one call locks or unlocks every editable area.
            GeneralPage.ProfileLocalPanel.IsEnabled = enabled;
            DocumentPage.LocalPanel.IsEnabled = enabled;
            FontsPage.LocalPanel.IsEnabled = enabled;
            GraphicsPage.LocalPanel.IsEnabled = enabled;
            BookmarksPage.LocalPanel.IsEnabled = enabled;
            SecurityPage.LocalPanel.IsEnabled = enabled;
            EmailsPage.LocalPanel.IsEnabled = enabled;
            OtherPage.LocalPanel.IsEnabled = enabled;
            LayoutEditor.IsEnabled = enabled;
        }

        private float ConvertUnits(float value, GraphicsUnit from_unit, GraphicsUnit to_unit)
        {
            // Shortcut.
            if (from_unit == to_unit) return value;

            // Convert to pixels.
            switch (from_unit)
            {
                case GraphicsUnit.Inch:
                    value *= 96f;
                    break;
                case GraphicsUnit.Millimeter:
                    value *= 3.7795277f;
                    break;
                case GraphicsUnit.Pixel:
                    value *= 1;
                    break;
                case GraphicsUnit.Point:
                    value *= 1f;
                    break;
                default:
                    throw new Exception("Unknown input unit " + from_unit + " in FontInfo.ConvertUnits");
            }
            // Convert from pixels.
            switch (to_unit)
            {
                case GraphicsUnit.Inch:
                    value /= 96f;
                    break;
                case GraphicsUnit.Millimeter:
                    value /= 3.7795277f;
                    break;
                case GraphicsUnit.Pixel:
                    value *= 1;
                    break;
                case GraphicsUnit.Point:
                    value /= 1f;
                    break;
                default:
                    throw new Exception("Unknown output unit " + to_unit + " in FontInfo.ConvertUnits");
            }
            // Done.
            return value;
        }

        private void TabItem_Loaded(object sender, RoutedEventArgs e)
        {
                // Hands this page to the editor as its ILayoutEditorData source, which the editor
                // uses to query presets, restrictions, edition and paths.
                this.LayoutEditor.LayoutEditorData = this;
                // If the MaxActionsCount key is missing, AppSettings returns null and
                // Convert.ToInt32 yields 0. A non-numeric value throws FormatException.
                this.LayoutEditor.MaxActionCount = Convert.ToInt32(ConfigurationManager.AppSettings["MaxActionsCount"]);
        }
    }

    /// <summary>
    /// Used in bindings to pad text for display. It converts one way only.
    /// </summary>
    public class AddSpacesConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Null and empty strings both give an empty string. Any other value is turned into
            // text and padded, so "Fonts" becomes "  Fonts  " and the integer 5 becomes "  5  ".
            if ((value != null) && (value as string != string.Empty))
                return "  " + value + "  ";

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning UnsetValue tells the WPF binding engine to write nothing back to the
            // source.
            return DependencyProperty.UnsetValue;
        }

    }
}
