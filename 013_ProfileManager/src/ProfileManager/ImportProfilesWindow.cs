/*
 * Converts each profile section held by the window's INI parser into a new root profile preset and
 * a set of component presets, and stores them through NovaUtil.Instance. For every section,
 * ReadProfiles builds presets from Default() values and overwrites their fields from
 * parser.GetSetting. It links them with AddReference under WAFramework.Semantics keys and saves
 * the parts before the profile. It then reloads the saved profile, fills the semantic slots it
 * lacks from a default template preset, numbers the post-save actions in a fixed order and saves
 * it again. Flag settings follow one rule throughout: any text other than "0" reads as true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NovaPDFUtils;
using ServiceClient;
using ActionComponent = NovaPDFComponent.ActionComponentNamespace;
using AdvancedOptionsComponent = NovaPDFComponent.AdvancedOptionsComponentNamespace;
using AfterSaveActionComponent = NovaPDFComponent.AfterSaveActionComponentNamespace;
using AfterSaveDeleteComponent = NovaPDFComponent.AfterSaveDeleteComponentNamespace;
using BookmarksComponent = NovaPDFComponent.BookmarksComponentNamespace;
using BordersComponent = NovaPDFComponent.BordersComponentNamespace;
using ContentComponent = NovaPDFComponent.ContentComponentNamespace;
using ContentCompressionComponent = NovaPDFComponent.ContentCompressionComponentNamespace;
using DocumentInfoComponent = NovaPDFComponent.DocumentInfoComponentNamespace;
using EmailMapiComponent = NovaPDFComponent.EmailMapiComponentNamespace;
using EmailSmtpComponent = NovaPDFComponent.EmailSmtpComponentNamespace;
using FontsComponent = NovaPDFComponent.FontsComponentNamespace;
using ImageConversionComponent = NovaPDFComponent.ImageConversionComponentNamespace;
using ImageDownsamplingComponent = NovaPDFComponent.ImageDownsamplingComponentNamespace;
using ImageWatermarksComponent = NovaPDFComponent.ImageWatermarksComponentNamespace;
using LayoutComponent = NovaPDFComponent.LayoutComponentNamespace;
using LinksComponent = NovaPDFComponent.LinksComponentNamespace;
using MergeComponent = NovaPDFComponent.MergeComponentNamespace;
using NovaProfileComponent = NovaPDFComponent.NovaProfileComponentNamespace;
using OverlaysComponent = NovaPDFComponent.OverlaysComponentNamespace;
using SaveOptionsComponent = NovaPDFComponent.SaveOptionsComponentNamespace;
using SecurityComponent = NovaPDFComponent.SecurityComponentNamespace;
using SignaturesComponent = NovaPDFComponent.SignaturesComponentNamespace;
using TextWatermarksComponent = NovaPDFComponent.TextWatermarksComponentNamespace;
using ViewerOptionsComponent = NovaPDFComponent.ViewerOptionsComponentNamespace;

namespace ProfileManager
{
    public partial class ImportProfilesWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Takes no arguments and returns nothing; its only results are the presets written through
        /// NovaUtil.Instance and the log entries. It needs this.parser to have loaded its profiles,
        /// and ProfilesList to hold an entry for each section name, because the privacy flag is
        /// read from there. Presets are built in memory and written in groups, so a failure
        /// part-way through a profile can leave some of its component presets saved without the
        /// profile that would refer to them.
        /// </summary>
        public void ReadProfiles()
        {
            // One try block spans the loop over all profiles rather than each profile. Any
            // exception is logged at ERROR level with its message and ends the import, so profiles
            // after the failing one are not read at all. One such exception is a FormatException
            // raised when a numeric setting holds non-numeric text.
            try
            {
                // These locals are declared once and reassigned for every profile. The optional
                // presets are set back to null at the start of their sections inside the loop:
                // merge, run, action, the two email presets, delete and autoDeleteAction. This
                // keeps a preset made for one profile from being attached to the next when the
                // later profile does not enable that feature.
                NovaProfileComponent.NovaProfilePreset profile = null;
                BordersComponent.BordersPreset borders = null;
                LinksComponent.LinksPreset links = null;
                AdvancedOptionsComponent.AdvancedOptionsPreset advancedOptions = null;
                BookmarksComponent.BookmarksPreset bookmarks = null;
                ContentCompressionComponent.ContentCompressionPreset imageCompression = null;
                DocumentInfoComponent.DocumentInfoPreset docInfo = null;
                FontsComponent.FontsPreset fonts = null;
                ImageConversionComponent.ImageConversionPreset imageConversion = null;
                ImageDownsamplingComponent.ImageDownsamplingPreset imageDownsampling = null;
                ImageWatermarksComponent.ImageWatermarksPreset imageWatermarks = null;
                OverlaysComponent.OverlaysPreset overlay = null;
                SaveOptionsComponent.SaveOptionsPreset saveOptions = null;
                SecurityComponent.SecurityPreset security = null;
                SignaturesComponent.SignaturesPreset signature = null;
                TextWatermarksComponent.TextWatermarksPreset textWatermarks = null;
                ViewerOptionsComponent.ViewerOptionsPreset viewerOptions = null;
                ContentComponent.ContentPreset content = null;
                LayoutComponent.LayoutsPreset layout = null;
                BordersComponent.BordersPreset layoutBorders = null;
                AfterSaveActionComponent.AfterSaveActionPreset run = null;
                ActionComponent.ActionPreset action = null;
                EmailMapiComponent.EmailMapiPreset emailMAPI = null;
                EmailSmtpComponent.EmailSmtpPreset emailSmtp = null;
                ActionComponent.ActionPreset actionEmail = null;
                MergeComponent.MergePreset merge = null;
                AfterSaveDeleteComponent.AfterSaveDeletePreset delete = null;
                ActionComponent.ActionPreset autoDeleteAction = null;

                // Stacking order given to the overlay, text watermark and image watermark layouts.
                // It starts at 5 and rises by 5 for each layout placed. It is declared before the
                // profile loop, so the count carries on across profiles: if the first profile
                // places an overlay and one text watermark (5 and 10), the next profile's first
                // layered item gets 15.
                int zIndex = 5;

                // Each log call passes the current source file name and line taken from a new
                // StackFrame built with file information. When debug symbols are absent,
                // StackFrame.GetFileName returns null and Path.GetFileName passes that null
                // through, so the entries then carry no file name and a line of 0.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Start reading each profile");

                // Loaded once, before the loop, as the default preset of the component with this
                // Guid. After each profile is saved, its References map supplies every semantic
                // slot the imported profile lacks. It also supplies the replacement RUN presets
                // when App.IsOEMVersion is set.
                WAFramework.Preset generateTemplate = NovaUtil.GetDefaultPresetByComponent(new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"));

                // Each Key is an INI section name. It names the profile, and together with the
                // pair itself it selects every value read through parser.GetSetting below.
                // Profiles are handled in the order parser.profiles enumerates them.
                foreach (KeyValuePair<String, bool> profileName in this.parser.profiles)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Reading profile " + profileName.Key);
                    // The profile is a root preset with a fresh Guid and IsDefault false. Like
                    // every preset below, it is created with its flags, filled by Default(), then
                    // overwritten field by field, so anything the import does not set keeps the
                    // value Default() gave it.
                    profile = new NovaProfileComponent.NovaProfilePreset() { IsDefault = false, IsRoot = true, Id = Guid.NewGuid() };
                    profile.Default();
                    profile.Metadata.Name = profileName.Key;
                    IniParser.SectionPair privateProfileStruct = new IniParser.SectionPair();
                    privateProfileStruct.Key = "PublicProfile";
                    privateProfileStruct.Section = profileName.Key;
                    // The section name is used to find the matching entry in ProfilesList through
                    // getProfile; the profile is private exactly when that entry is not public.
                    // Every component preset copies IsPrivate and Creator from the profile, so the
                    // whole set shares one visibility and one owner.
                    profile.IsPrivate = !this.ProfilesList[this.getProfile(privateProfileStruct.Section)].IsPublic;
                    // Creator is Administrator when NovaUtil.Instance.AdminMode is set at import
                    // time and User otherwise. It is read once per profile and then copied onto
                    // each part.
                    profile.Creator = NovaUtil.Instance.AdminMode ? WAFramework.PresetCreator.Administrator : WAFramework.PresetCreator.User;
                    // Most component presets are created with IsTemporary = true. There are
                    // exceptions to keep in mind when adding parts: the overlay, signature and
                    // watermark presets leave IsTemporary unset, and the run, email and delete
                    // presets set it to false explicitly.
                    borders = new BordersComponent.BordersPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    borders.Default();
                    links = new LinksComponent.LinksPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    links.Default();
                    advancedOptions = new AdvancedOptionsComponent.AdvancedOptionsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    advancedOptions.Default();
                    bookmarks = new BookmarksComponent.BookmarksPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    bookmarks.Default();
                    // The compression preset is the only component preset here created with
                    // IsDefault = true; every other one uses false.
                    imageCompression = new ContentCompressionComponent.ContentCompressionPreset() { IsDefault = true, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    imageCompression.Default();
                    docInfo = new DocumentInfoComponent.DocumentInfoPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    docInfo.Default();
                    fonts = new FontsComponent.FontsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    fonts.Default();
                    imageConversion = new ImageConversionComponent.ImageConversionPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    imageConversion.Default();
                    imageDownsampling = new ImageDownsamplingComponent.ImageDownsamplingPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    imageDownsampling.Default();
                    overlay = new OverlaysComponent.OverlaysPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    overlay.Default();
                    saveOptions = new SaveOptionsComponent.SaveOptionsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    saveOptions.Default();
                    security = new SecurityComponent.SecurityPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    security.Default();
                    signature = new SignaturesComponent.SignaturesPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    signature.Default();
                    textWatermarks = new TextWatermarksComponent.TextWatermarksPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    textWatermarks.Default();
                    viewerOptions = new ViewerOptionsComponent.ViewerOptionsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    viewerOptions.Default();
                    content = new ContentComponent.ContentPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true };
                    content.Default();

                    // The content layout gets a localized name from App._resources and takes its
                    // page size from the section. Width and Height of 1, zero left and top offsets
                    // and no stretching make it span the whole form. The other layouts in this
                    // method express size as a fraction of FormWidth and FormHeight in the same
                    // way.
                    layout = new LayoutComponent.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true };
                    layout.Default();
                    layout.Metadata.Name = App._resources["ContentVersion7Name"].ToString();
                    layout.FormWidth = Convert.ToDouble(parser.GetSetting(profileName, "Page Width"));
                    layout.FormHeight = Convert.ToDouble(parser.GetSetting(profileName, "Page Height"));
                    layout.Width = layout.OriginalWidth = layout.BoundingWidth = 1;
                    layout.Height = layout.OriginalHeight = layout.BoundingHeight = 1;
                    layout.LeftAnchor.Offset = 0;
                    layout.TopAnchor.Offset = 0;
                    layout.XStretching = 1.0;
                    layout.YStretching = 1.0;
                    layout.AllowStretching = false;
                    layout.RotationXStretching = 1.0;
                    layout.RotationYStretching = 1.0;

                    // A separate border preset for the content layout, distinct from the borders
                    // preset attached to links. It is filled from the BorderStyle, BorderWidth and
                    // BorderColor settings further down and linked to the layout near the end of
                    // the loop.
                    layoutBorders = new BordersComponent.BordersPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                    layoutBorders.Default();

                    // One location serves the whole profile: a "Save Local" value of 0 means
                    // Server, and anything else, including 1, means Desktop. The same value is
                    // later applied to the save options, overlay, signature image and image
                    // watermarks.
                    NovaPDFUtils.NovaUtil.LocationType locationType = NovaPDFUtils.NovaUtil.LocationType.Desktop;
                    if (Convert.ToInt32(parser.GetSetting(profileName, "Save Local")) == 0)
                    {
                        locationType = NovaPDFUtils.NovaUtil.LocationType.Server;
                    }

                    // Author, creator and title treat the literal text "<Default>" as a request
                    // for the document-name macro, and put App.MacroStart, the DocumentName
                    // template and App.MacroStop together in its place. Keywords and subject are
                    // copied as they are, with no such substitution.
                    docInfo.DocumentAuthor = parser.GetSetting(profileName, "Document Author");
                    if (docInfo.DocumentAuthor.Equals("<Default>"))
                    {
                        docInfo.DocumentAuthor = App.MacroStart + NovaPDFUtils.NovaUtil.MacroTemplates.DocumentName + App.MacroStop;
                    }
                    docInfo.DocumentCreator = parser.GetSetting(profileName, "Document Creator");
                    if (docInfo.DocumentCreator.Equals("<Default>"))
                    {
                        docInfo.DocumentCreator = App.MacroStart + NovaPDFUtils.NovaUtil.MacroTemplates.DocumentName + App.MacroStop;
                    }
                    docInfo.DocumentKeywords = parser.GetSetting(profileName, "Document Keywords");
                    docInfo.DocumentSubject = parser.GetSetting(profileName, "Document Subject");
                    docInfo.DocumentTitle = parser.GetSetting(profileName, "Document Title");
                    if (docInfo.DocumentTitle.Equals("<Default>"))
                    {
                        docInfo.DocumentTitle = App.MacroStart + NovaPDFUtils.NovaUtil.MacroTemplates.DocumentName + App.MacroStop;
                    }

                    // Page layout codes 0 to 3 map to single page, single page scrolling, two-page
                    // left and two-page right. Any other code leaves the layout chosen by
                    // viewerOptions.Default(). The scaling, mode and magnification switches that
                    // follow fall through the same way.
                    int value = Convert.ToInt32(parser.GetSetting(profileName, "Document Page Layout"));
                    switch (value)
                    {
                        case 0:
                            viewerOptions.PageLayout = ViewerOptionsComponent.PageLayoutType.SinglePageView;
                            break;
                        case 1:
                            viewerOptions.PageLayout = ViewerOptionsComponent.PageLayoutType.SinglePageScrolling;
                            break;
                        case 2:
                            viewerOptions.PageLayout = ViewerOptionsComponent.PageLayoutType.TwoPageViewLeft;
                            break;
                        case 3:
                            viewerOptions.PageLayout = ViewerOptionsComponent.PageLayoutType.TwoPageViewRight;
                            break;
                    }

                    // Only codes 0 and 1 are recognised for page scaling: 0 keeps the viewer's
                    // default scaling and 1 turns scaling off.
                    value = Convert.ToInt32(parser.GetSetting(profileName, "Document Page Scaling"));
                    switch (value)
                    {
                        case 0:
                            viewerOptions.PageScaling = ViewerOptionsComponent.PageScalingType.ViewerDefault;
                            break;
                        case 1:
                            viewerOptions.PageScaling = ViewerOptionsComponent.PageScalingType.None;
                            break;
                    }

                    // Page mode codes 0, 1, 2 and 5 are mapped; 3, 4 and any other value leave the
                    // Default() page mode in place.
                    value = Convert.ToInt32(parser.GetSetting(profileName, "Document Page Mode"));
                    switch (value)
                    {
                        case 0:
                            viewerOptions.PageMode = ViewerOptionsComponent.PageModeType.ShowNone;
                            break;
                        case 1:
                            viewerOptions.PageMode = ViewerOptionsComponent.PageModeType.ShowBookmarks;
                            break;
                        case 2:
                            viewerOptions.PageMode = ViewerOptionsComponent.PageModeType.ShowPageThumbnails;
                            break;
                        case 5:
                            viewerOptions.PageMode = ViewerOptionsComponent.PageModeType.FullScreenMode;
                            break;
                    }

                    // StartPage is true for any text but "0". PageNumber is read whether or not
                    // StartPage is set, so a page number is stored even when the viewer is not
                    // told to use it.
                    viewerOptions.StartPage = parser.GetSetting(profileName, "Document Use Page Number") == "0" ? false : true;
                    viewerOptions.PageNumber = Convert.ToInt32(parser.GetSetting(profileName, "Document Page Number"));

                    // Magnification codes 0 to 3 are the fit modes. Code 4 switches to a fixed
                    // percentage read from a second setting, which must be 25, 50, 75, 100, 150,
                    // 200, 300 or 400. A value such as 120 matches no case and leaves the
                    // Default() zoom, as does any magnification code above 4.
                    value = Convert.ToInt32(parser.GetSetting(profileName, "Document Page Magnification"));
                    switch (value)
                    {
                        case 0:
                            viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.ActualSize;
                            break;
                        case 1:
                            viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.FitHeight;
                            break;
                        case 2:
                            viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.FitWidth;
                            break;
                        case 3:
                            viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.FitPage;
                            break;
                        case 4:
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Document Magnification Percent"));
                            switch (value)
                            {
                                case 25:
                                    viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.Percent25;
                                    break;
                                case 50:
                                    viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.Percent50;
                                    break;
                                case 75:
                                    viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.Percent75;
                                    break;
                                case 100:
                                    viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.Percent100;
                                    break;
                                case 150:
                                    viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.Percent150;
                                    break;
                                case 200:
                                    viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.Percent200;
                                    break;
                                case 300:
                                    viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.Percent300;
                                    break;
                                case 400:
                                    viewerOptions.Zoom = ViewerOptionsComponent.ZoomType.Percent400;
                                    break;
                            }
                            break;
                    }

                    // The two flags combine into the prompt type. Prompt 1 with dialog 1 gives
                    // Extended, prompt 1 with dialog 0 gives Basic, and prompt 0 gives None
                    // whatever the dialog flag holds. Any other pairing, such as a prompt flag of
                    // 2, matches no branch and keeps the Default() prompt type, which then decides
                    // the save branch below.
                    int openInReader = Convert.ToInt32(parser.GetSetting(profileName, "Prompt Save Dialog"));
                    int advSaveDlg = Convert.ToInt32(parser.GetSetting(profileName, "Save Use Advanced Dialog"));
                    if (openInReader == 1 && advSaveDlg == 1)
                    {
                        saveOptions.PromptSaveType = SaveOptionsComponent.PromptSaveDialogTypes.Extended;
                    }
                    else if (openInReader == 1 && advSaveDlg == 0)
                    {
                        saveOptions.PromptSaveType = SaveOptionsComponent.PromptSaveDialogTypes.Basic;
                    }
                    else if (openInReader == 0)
                    {
                        saveOptions.PromptSaveType = SaveOptionsComponent.PromptSaveDialogTypes.None;
                    }

                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Save type for profile " + profileName.Key + " is " + saveOptions.PromptSaveType.ToString());

                    // merge is reset for each profile because it is only created for conflict
                    // strategies 5 and 6. Without the reset, a later profile would inherit the
                    // previous profile's merge preset.
                    merge = null;
                    // The None and Basic prompt types take the file name and folder from the plain
                    // save settings and apply the conflict strategy. Every other prompt type,
                    // including Extended, reads the "Ask" variants instead and leaves
                    // FileExistsAction at its default.
                    if (saveOptions.PromptSaveType == SaveOptionsComponent.PromptSaveDialogTypes.None || saveOptions.PromptSaveType == SaveOptionsComponent.PromptSaveDialogTypes.Basic)
                    {
                        // Strategy codes 0 to 4 and 7 map directly to a FileExistsAction, and
                        // codes above 7 leave the default action. Codes 5 and 6 leave
                        // FileExistsAction untouched and instead create a merge preset that
                        // appends to (5) or inserts before (6) an existing file. That preset is
                        // attached to the profile and turns merging on near the end of the loop.
                        value = Convert.ToInt32(parser.GetSetting(profileName, "File Conflict Strategy"));
                        if (value == 0)
                        {
                            saveOptions.FileExistsAction = SaveOptionsComponent.FileExistsActionTypes.Overwrite;
                        }
                        else if (value == 1)
                        {
                            saveOptions.FileExistsAction = SaveOptionsComponent.FileExistsActionTypes.AppendDate;
                        }
                        else if (value == 2)
                        {
                            saveOptions.FileExistsAction = SaveOptionsComponent.FileExistsActionTypes.PromptSave;
                        }
                        else if (value == 3)
                        {
                            saveOptions.FileExistsAction = SaveOptionsComponent.FileExistsActionTypes.AutoNumberNew;
                        }
                        else if (value == 4)
                        {
                            saveOptions.FileExistsAction = SaveOptionsComponent.FileExistsActionTypes.DoNotSave;
                        }
                        else if (value == 5 || value == 6)
                        {
                            // The merge preset copies the profile's privacy and creator like the
                            // others and gets MergeWithExistingFile set before its direction is
                            // chosen.
                            merge = new MergeComponent.MergePreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                            merge.Default();
                            merge.MergeWithExistingFile = true;
                            if (value == 5)
                            {
                                merge.MergeType = MergeComponent.MergeType.AppendAtTheEnd;
                            }
                            else
                            {
                                merge.MergeType = MergeComponent.MergeType.InsertAtTheBeginning;
                            }
                            merge.PDFPassword = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                        }
                        else if (value == 7)
                        {
                            saveOptions.FileExistsAction = SaveOptionsComponent.FileExistsActionTypes.AutoNumberExisting;
                        }

                        saveOptions.FileName = parser.GetSetting(profileName, "Save File");
                        saveOptions.SelectedFolder = parser.GetSetting(profileName, "Save Folder");
                        // The folder type is fixed at 3 for the non-prompting branch instead of
                        // being read from the section.
                        saveOptions.SelectedFolderType = 3;
                    }
                    else
                    {
                        saveOptions.FileName = parser.GetSetting(profileName, "Save File Ask");
                        saveOptions.SelectedFolder = parser.GetSetting(profileName, "Save Folder Ask");

                        // Reading the folder type is wrapped on its own, so a non-numeric value
                        // skips only this one field instead of ending the whole import through the
                        // outer catch. A value of 4 is stored as 0: "4" becomes 0, while "2" is
                        // kept as 2.
                        try
                        {
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Save Use Folder Ask"));
                            if (value == 4)
                            {
                                value = 0;
                            }
                            saveOptions.SelectedFolderType = value;
                        }
                        catch { }

                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Save File Password");
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting Save File Password");
                        // The network user name for the save folder is read only in the prompting
                        // branch; the non-prompting branch leaves UserName at its default.
                        saveOptions.UserName = parser.GetSetting(profileName, "Save Net User Name");
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Save Net Password");
                        saveOptions.Password = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting Save Net Password");
                    }

                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Location for profile " + profileName.Key + " is " + locationType.ToString());
                    // Location is set after both branches, so it applies whichever save path was
                    // taken.
                    saveOptions.Location = locationType;

                    // Actions

                    value = Convert.ToInt32(parser.GetSetting(profileName, "Post Save Open"));
                    // useDefault records whether the section asks to open the result in the
                    // default viewer. It stays false unless "Post Save Open" is 1 and "Use Default
                    // Viewer" is not "0". It is read again after the profile is reloaded, to
                    // decide whether the template's OPEN action executes.
                    bool useDefault = false;
                    // run and action are reset for each profile because they are only created when
                    // opening is requested without the default viewer.
                    run = null;
                    action = null;
                    if (value == 1)
                    {
                        useDefault = parser.GetSetting(profileName, "Use Default Viewer") == "0" ? false : true;
                        if (!useDefault)
                        {
                            // A custom viewer is modelled as a run-after-save preset named from
                            // the profile name plus a localized suffix. It carries the application
                            // path, command-line arguments and network user name from the section,
                            // with RunAs fixed to Normal.
                            run = new AfterSaveActionComponent.AfterSaveActionPreset() { IsDefault = false, IsTemporary = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                            run.Default();
                            run.Metadata.Name = profile.Metadata.Name + " " + App._resources["ImportFrom7RunName"].ToString();

                            run.ApplicationFile = parser.GetSetting(profileName, "Action Application");
                            run.CommandLineParameters = parser.GetSetting(profileName, "Action Arguments");
                            run.UserName = parser.GetSetting(profileName, "Action Net User Name");
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Action Net Password");
                            run.Password = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                            run.RunAs = AfterSaveActionComponent.RunType.Normal;
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Action Net Password");

                            // The action preset is created with Execute = true and takes its
                            // ActionName from the run preset's name. Linking it under the ACTION
                            // key gives the run preset the entry that the execution-order step
                            // later reads at References[ACTION][0].
                            action = new ActionComponent.ActionPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), Execute = true };
                            action.Default();
                            action.ActionName = run.Metadata.Name;
                            action.Metadata = action.Metadata;

                            run.AddReference(WAFramework.Semantics.ACTION, action);
                        }
                    }

                    // Advanced Options
                    advancedOptions.OptimizeImageSequences = parser.GetSetting(profileName, "Image Optimization") == "0" ? false : true;
                    // The advanced options are plain flags, each false only when its setting is
                    // exactly "0". A null or empty value therefore turns the option on.
                    advancedOptions.CorrectLineWidth = parser.GetSetting(profileName, "Correct Line Widths") == "0" ? false : true;
                    advancedOptions.CorrectFillColors = parser.GetSetting(profileName, "Correct Fill Colors") == "0" ? false : true;
                    advancedOptions.IgnoreEmptyPages = parser.GetSetting(profileName, "Ignore Empty Pages") == "0" ? false : true;
                    advancedOptions.OptimizeText = parser.GetSetting(profileName, "Optimize Text") == "0" ? false : true;

                    // Fonts
                    fonts.EmbedAllUsedFonts = parser.GetSetting(profileName, "Embed All Fonts") == "0" ? false : true;
                    // The font embedding flags follow the same "0"-means-false rule as the
                    // advanced options.
                    fonts.EmbedFontSubsets = parser.GetSetting(profileName, "Embed Font Subset") == "0" ? false : true;
                    fonts.ForceEmbeddingOfProtectedFonts = parser.GetSetting(profileName, "Force Embed Protected") == "0" ? false : true;

                    // The always-embed list is read only when its switch is exactly "1". Names are
                    // separated by semicolons, so "Arial;Verdana" adds two FontInfo entries marked
                    // AlwaysEmbedFont. String.Split keeps empty pieces, so "Arial;" also adds an
                    // entry with an empty name.
                    if (parser.GetSetting(profileName, "Use Embed Fonts List") == "1")
                    {
                        string embedFonts = parser.GetSetting(profileName, "Always Embed Fonts List");
                        if (embedFonts != null && embedFonts != String.Empty)
                        {
                            String[] fontsList = embedFonts.Split(';');
                            foreach (String font in fontsList)
                            {
                                fonts.FontInfoList.Add(new FontsComponent.FontInfo() { FontName = font, AlwaysEmbedFont = true, NeverEmbedFont = false });
                            }
                        }
                    }

                    // The never-embed list works the same way and appends to the same
                    // FontInfoList. A font named in both lists ends up with two entries, one
                    // marked always and one marked never.
                    if (parser.GetSetting(profileName, "Use Never Embed Fonts List") == "1")
                    {
                        string embedFonts = parser.GetSetting(profileName, "Never Embed Fonts List");
                        if (embedFonts != null && embedFonts != String.Empty)
                        {
                            String[] fontsList = embedFonts.Split(';');
                            foreach (String font in fontsList)
                            {
                                fonts.FontInfoList.Add(new FontsComponent.FontInfo() { FontName = font, AlwaysEmbedFont = false, NeverEmbedFont = true });
                            }
                        }
                    }

                    // Image Downsampling and Compression
                    int gfxConfig = Convert.ToInt32(parser.GetSetting(profileName, "Graphics Configuration"));
                    // The graphics configuration code drives three independent blocks. Codes 0 to
                    // 3 switch on all four compression targets, with methods read from the
                    // section. Code 1 also enables downsampling, and codes 2 and 3 also enable
                    // conversion. Code 5 reads each target's own switch. Code 4, and any value
                    // outside 0 to 3 and 5, turns compression, downsampling and conversion off.
                    // For example, code 2 gives compression and conversion but no downsampling.
                    if (gfxConfig >= 0 && gfxConfig <= 3)
                    {
                        profile.EnableContentCompression = true;

                        imageCompression.CompressTG = true;
                        // For text and graphics, the method code picks ZIP (0) or JPEG (1), and
                        // the level is bucketed around a middle value. For ZIP, level 5 is Medium,
                        // below 5 is Minimum and above 5 is Maximum; JPEG uses 77 as its middle.
                        // So ZIP level 9 gives Maximum and JPEG level 60 gives Minimum. A method
                        // code other than 0 or 1 leaves the type and level from Default().
                        value = Convert.ToInt32(parser.GetSetting(profileName, "Text Compression Method"));
                        if (value == 0)
                        {
                            imageCompression.CompressTypeTG = ContentCompressionComponent.CompressType.ZIP;
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Text Compression Level"));
                            if (value == 5)
                            {
                                imageCompression.CompressLevelTG = ContentCompressionComponent.CompressLevel.Medium;
                            }
                            else
                            {
                                imageCompression.CompressLevelTG = value < 5 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                            }
                        }
                        else if (value == 1)
                        {
                            imageCompression.CompressTypeTG = ContentCompressionComponent.CompressType.JPEG;
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Text Compression Level"));
                            if (value == 77)
                            {
                                imageCompression.CompressLevelTG = ContentCompressionComponent.CompressLevel.Medium;
                            }
                            else
                            {
                                imageCompression.CompressLevelTG = value < 77 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                            }
                        }

                        // High-colour images use the same ZIP/JPEG bucketing as text, read from
                        // the image compression method and level settings.
                        imageCompression.CompressHC = true;
                        value = Convert.ToInt32(parser.GetSetting(profileName, "Image Compression Method"));
                        if (value == 0)
                        {
                            imageCompression.CompressTypeHC = ContentCompressionComponent.CompressType.ZIP;
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Image Compression Level"));
                            if (value == 5)
                            {
                                imageCompression.CompressLevelHC = ContentCompressionComponent.CompressLevel.Medium;
                            }
                            else
                            {
                                imageCompression.CompressLevelHC = value < 5 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                            }
                        }
                        else if (value == 1)
                        {
                            imageCompression.CompressTypeHC = ContentCompressionComponent.CompressType.JPEG;
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Image Compression Level"));
                            if (value == 77)
                            {
                                imageCompression.CompressLevelHC = ContentCompressionComponent.CompressLevel.Medium;
                            }
                            else
                            {
                                imageCompression.CompressLevelHC = value < 77 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                            }
                        }

                        // Indexed images repeat the bucketing with their own method and level
                        // settings; a JPEG level of exactly 77 is Medium, 76 is Minimum and 78 is
                        // Maximum.
                        imageCompression.CompressI = true;
                        value = Convert.ToInt32(parser.GetSetting(profileName, "Indexed Compression Method"));
                        if (value == 0)
                        {
                            imageCompression.CompressTypeI = ContentCompressionComponent.CompressType.ZIP;
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Indexed Compression Level"));
                            if (value == 5)
                            {
                                imageCompression.CompressLevelI = ContentCompressionComponent.CompressLevel.Medium;
                            }
                            else
                            {
                                imageCompression.CompressLevelI = value < 5 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                            }
                        }
                        else if (value == 1)
                        {
                            imageCompression.CompressTypeI = ContentCompressionComponent.CompressType.JPEG;
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Indexed Compression Level"));
                            if (value == 77)
                            {
                                imageCompression.CompressLevelI = ContentCompressionComponent.CompressLevel.Medium;
                            }
                            else
                            {
                                imageCompression.CompressLevelI = value < 77 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                            }
                        }

                        // Monochrome images complete the four targets. In this branch all four
                        // Compress flags are forced true, whatever the section's individual use
                        // switches say.
                        imageCompression.CompressM = true;
                        value = Convert.ToInt32(parser.GetSetting(profileName, "Monochrome Compression Method"));
                        if (value == 0)
                        {
                            imageCompression.CompressTypeM = ContentCompressionComponent.CompressType.ZIP;
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Monochrome Compression Level"));
                            if (value == 5)
                            {
                                imageCompression.CompressLevelM = ContentCompressionComponent.CompressLevel.Medium;
                            }
                            else
                            {
                                imageCompression.CompressLevelM = value < 5 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                            }
                        }
                        else if (value == 1)
                        {
                            imageCompression.CompressTypeM = ContentCompressionComponent.CompressType.JPEG;
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Monochrome Compression Level"));
                            if (value == 77)
                            {
                                imageCompression.CompressLevelM = ContentCompressionComponent.CompressLevel.Medium;
                            }
                            else
                            {
                                imageCompression.CompressLevelM = value < 77 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                            }
                        }
                    }
                    else
                    {
                        // Outside codes 0 to 3, every compression target is turned off first. Code
                        // 5 then re-reads each switch below, so this reset is what leaves
                        // compression off for code 4 and for codes above 5.
                        imageCompression.CompressTG = false;
                        imageCompression.CompressHC = false;
                        imageCompression.CompressI = false;
                        imageCompression.CompressM = false;
                        profile.EnableContentCompression = false;
                    }

                    // Code 1 enables downsampling for all three image kinds, with the resolution
                    // and method read from the section. The method number is cast straight to
                    // DownsampleType, so a number with no named member becomes an unnamed enum
                    // value instead of an error.
                    if (gfxConfig == 1)
                    {
                        profile.EnableImageDownsampling = true;
                        imageDownsampling.DownsampleHC = true;
                        imageDownsampling.ResolutionHC = Convert.ToInt32(parser.GetSetting(profileName, "Downsample High Color Img DPI"));
                        imageDownsampling.DownsampleTypeHC = (ImageDownsamplingComponent.DownsampleType)Convert.ToInt64(parser.GetSetting(profileName, "Downsample High Color Img Type"));

                        imageDownsampling.DownsampleI = true;
                        imageDownsampling.ResolutionI = Convert.ToInt32(parser.GetSetting(profileName, "Downsample Indexed Img DPI"));
                        imageDownsampling.DownsampleTypeI = (ImageDownsamplingComponent.DownsampleType)Convert.ToInt64(parser.GetSetting(profileName, "Downsample Indexed Img Type"));

                        imageDownsampling.DownsampleM = true;
                        imageDownsampling.ResolutionM = Convert.ToInt32(parser.GetSetting(profileName, "Downsample Monochrome Img DPI"));
                        imageDownsampling.DownsampleTypeM = (ImageDownsamplingComponent.DownsampleType)Convert.ToInt32(parser.GetSetting(profileName, "Downsample Monochrome Img Type"));
                    }
                    else
                    {
                        // Any other code clears the three downsampling flags and the profile
                        // switch; code 5 may set them again below.
                        profile.EnableImageDownsampling = false;
                        imageDownsampling.DownsampleHC = false;
                        imageDownsampling.DownsampleI = false;
                        imageDownsampling.DownsampleM = false;
                    }

                    // Codes 2 and 3 enable conversion for high-colour, indexed and text/graphics
                    // content alike. Target type and threshold are read for each, and dithering
                    // for the two image kinds only; text and graphics take no dithering settings.
                    if (gfxConfig == 2 || gfxConfig == 3)
                    {
                        profile.EnableImageConversion = true;
                        imageConversion.ConvertHC = true;
                        imageConversion.ConvertTypeHC = Convert.ToInt32(parser.GetSetting(profileName, "Convert High Color Img Type"));
                        imageConversion.DitherHC = parser.GetSetting(profileName, "Dither High Color Img") == "0" ? false : true;
                        imageConversion.DitherTypeHC = (ImageConversionComponent.DitherType)Convert.ToInt32(parser.GetSetting(profileName, "Dither High Color Img Method"));
                        imageConversion.TresholdHC = Convert.ToInt32(parser.GetSetting(profileName, "Convert High Color Img Trashold"));

                        imageConversion.ConvertI = true;
                        imageConversion.ConvertTypeI = Convert.ToInt32(parser.GetSetting(profileName, "Convert Indexed Img Type"));
                        imageConversion.DitherI = parser.GetSetting(profileName, "Dither Indexed Img") == "0" ? false : true;
                        imageConversion.DitherTypeI = (ImageConversionComponent.DitherType)Convert.ToInt32(parser.GetSetting(profileName, "Dither Indexed Img Method"));
                        imageConversion.TresholdI = Convert.ToInt32(parser.GetSetting(profileName, "Convert Indexed Img Trashold"));

                        imageConversion.ConvertTG = true;
                        imageConversion.ConvertTypeTG = Convert.ToInt32(parser.GetSetting(profileName, "Convert Text and Graphics Type"));
                        imageConversion.TresholdTG = Convert.ToInt32(parser.GetSetting(profileName, "Convert Monochrome Text Trashold"));
                    }
                    else
                    {
                        profile.EnableImageConversion = false;
                        imageConversion.ConvertHC = false;
                        imageConversion.ConvertI = false;
                        imageConversion.ConvertTG = false;
                    }

                    // Code 5 is the custom mode. Each target has its own use switch, and its
                    // method and level are read only when that switch is on. A target that is off
                    // keeps whatever the reset above left in its type and level.
                    if (gfxConfig == 5)
                    {
                        imageCompression.CompressTG = parser.GetSetting(profileName, "Use Text Compression") == "0" ? false : true;
                        if (imageCompression.CompressTG)
                        {
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Text Compression Method"));
                            if (value == 0)
                            {
                                imageCompression.CompressTypeTG = ContentCompressionComponent.CompressType.ZIP;
                                value = Convert.ToInt32(parser.GetSetting(profileName, "Text Compression Level"));
                                if (value == 5)
                                {
                                    imageCompression.CompressLevelTG = ContentCompressionComponent.CompressLevel.Medium;
                                }
                                else
                                {
                                    imageCompression.CompressLevelTG = value < 5 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                                }
                            }
                            else if (value == 1)
                            {
                                imageCompression.CompressTypeTG = ContentCompressionComponent.CompressType.JPEG;
                                value = Convert.ToInt32(parser.GetSetting(profileName, "Text Compression Level"));
                                if (value == 77)
                                {
                                    imageCompression.CompressLevelTG = ContentCompressionComponent.CompressLevel.Medium;
                                }
                                else
                                {
                                    imageCompression.CompressLevelTG = value < 77 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                                }
                            }
                        }

                        imageCompression.CompressHC = parser.GetSetting(profileName, "Use Image Compression") == "0" ? false : true;
                        if (imageCompression.CompressHC)
                        {
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Image Compression Method"));
                            if (value == 0)
                            {
                                imageCompression.CompressTypeHC = ContentCompressionComponent.CompressType.ZIP;
                                value = Convert.ToInt32(parser.GetSetting(profileName, "Image Compression Level"));
                                if (value == 5)
                                {
                                    imageCompression.CompressLevelHC = ContentCompressionComponent.CompressLevel.Medium;
                                }
                                else
                                {
                                    imageCompression.CompressLevelHC = value < 5 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                                }
                            }
                            else if (value == 1)
                            {
                                imageCompression.CompressTypeHC = ContentCompressionComponent.CompressType.JPEG;
                                value = Convert.ToInt32(parser.GetSetting(profileName, "Image Compression Level"));
                                if (value == 77)
                                {
                                    imageCompression.CompressLevelHC = ContentCompressionComponent.CompressLevel.Medium;
                                }
                                else
                                {
                                    imageCompression.CompressLevelHC = value < 77 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                                }
                            }
                        }

                        imageCompression.CompressI = parser.GetSetting(profileName, "Use Indexed Image Compression") == "0" ? false : true;
                        if (imageCompression.CompressI)
                        {
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Indexed Compression Method"));
                            if (value == 0)
                            {
                                imageCompression.CompressTypeI = ContentCompressionComponent.CompressType.ZIP;
                                value = Convert.ToInt32(parser.GetSetting(profileName, "Indexed Compression Level"));
                                if (value == 5)
                                {
                                    imageCompression.CompressLevelI = ContentCompressionComponent.CompressLevel.Medium;
                                }
                                else
                                {
                                    imageCompression.CompressLevelI = value < 5 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                                }
                            }
                            else if (value == 1)
                            {
                                imageCompression.CompressTypeI = ContentCompressionComponent.CompressType.JPEG;
                                value = Convert.ToInt32(parser.GetSetting(profileName, "Indexed Compression Level"));
                                if (value == 77)
                                {
                                    imageCompression.CompressLevelI = ContentCompressionComponent.CompressLevel.Medium;
                                }
                                else
                                {
                                    imageCompression.CompressLevelI = value < 77 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                                }
                            }
                        }

                        imageCompression.CompressM = parser.GetSetting(profileName, "Use Monochrome Image Compression") == "0" ? false : true;
                        if (imageCompression.CompressM)
                        {
                            value = Convert.ToInt32(parser.GetSetting(profileName, "Monochrome Compression Method"));
                            if (value == 0)
                            {
                                imageCompression.CompressTypeM = ContentCompressionComponent.CompressType.ZIP;
                                value = Convert.ToInt32(parser.GetSetting(profileName, "Monochrome Compression Level"));
                                if (value == 5)
                                {
                                    imageCompression.CompressLevelM = ContentCompressionComponent.CompressLevel.Medium;
                                }
                                else
                                {
                                    imageCompression.CompressLevelM = value < 5 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                                }
                            }
                            else if (value == 1)
                            {
                                imageCompression.CompressTypeM = ContentCompressionComponent.CompressType.JPEG;
                                value = Convert.ToInt32(parser.GetSetting(profileName, "Monochrome Compression Level"));
                                if (value == 77)
                                {
                                    imageCompression.CompressLevelM = ContentCompressionComponent.CompressLevel.Medium;
                                }
                                else
                                {
                                    imageCompression.CompressLevelM = value < 77 ? ContentCompressionComponent.CompressLevel.Minimum : ContentCompressionComponent.CompressLevel.Maximum;
                                }
                            }
                        }

                        // In custom mode the profile's compression switch is derived instead of
                        // read: it is on if at least one of the four targets ended up enabled.
                        // Downsampling and conversion are summarised the same way below.
                        if (imageCompression.CompressTG || imageCompression.CompressI || imageCompression.CompressM || imageCompression.CompressHC)
                        {
                            profile.EnableContentCompression = true;
                        }
                        else
                        {
                            profile.EnableContentCompression = false;
                        }

                        // Custom downsampling reads resolution and method only for the enabled
                        // kinds. For example, "Downsample Indexed Img" = "0" leaves ResolutionI
                        // and DownsampleTypeI at their defaults.
                        imageDownsampling.DownsampleHC = parser.GetSetting(profileName, "Downsample High Color Img") == "0" ? false : true;
                        if (imageDownsampling.DownsampleHC)
                        {
                            imageDownsampling.ResolutionHC = Convert.ToInt32(parser.GetSetting(profileName, "Downsample High Color Img DPI"));
                            imageDownsampling.DownsampleTypeHC = (ImageDownsamplingComponent.DownsampleType)Convert.ToInt64(parser.GetSetting(profileName, "Downsample High Color Img Type"));
                        }

                        imageDownsampling.DownsampleI = parser.GetSetting(profileName, "Downsample Indexed Img") == "0" ? false : true;
                        if (imageDownsampling.DownsampleI)
                        {
                            imageDownsampling.ResolutionI = Convert.ToInt32(parser.GetSetting(profileName, "Downsample Indexed Img DPI"));
                            imageDownsampling.DownsampleTypeI = (ImageDownsamplingComponent.DownsampleType)Convert.ToInt64(parser.GetSetting(profileName, "Downsample Indexed Img Type"));
                        }

                        imageDownsampling.DownsampleM = parser.GetSetting(profileName, "Downsample Monochrome Img") == "0" ? false : true;
                        if (imageDownsampling.DownsampleM)
                        {
                            imageDownsampling.ResolutionM = Convert.ToInt32(parser.GetSetting(profileName, "Downsample Monochrome Img DPI"));
                            imageDownsampling.DownsampleTypeM = (ImageDownsamplingComponent.DownsampleType)Convert.ToInt32(parser.GetSetting(profileName, "Downsample Monochrome Img Type"));
                        }

                        if (imageDownsampling.DownsampleHC || imageDownsampling.DownsampleI || imageDownsampling.DownsampleM)
                        {
                            profile.EnableImageDownsampling = true;
                        }
                        else
                        {
                            profile.EnableImageDownsampling = false;
                        }

                        // Custom conversion follows the same pattern: type, dithering and
                        // threshold are read only for targets whose convert switch is on.
                        imageConversion.ConvertHC = parser.GetSetting(profileName, "Convert High Color Img") == "0" ? false : true;
                        if (imageConversion.ConvertHC)
                        {
                            imageConversion.ConvertTypeHC = Convert.ToInt32(parser.GetSetting(profileName, "Convert High Color Img Type"));
                            imageConversion.DitherHC = parser.GetSetting(profileName, "Dither High Color Img") == "0" ? false : true;
                            imageConversion.DitherTypeHC = (ImageConversionComponent.DitherType)Convert.ToInt32(parser.GetSetting(profileName, "Dither High Color Img Method"));
                            imageConversion.TresholdHC = Convert.ToInt32(parser.GetSetting(profileName, "Convert High Color Img Trashold"));
                        }

                        imageConversion.ConvertI = parser.GetSetting(profileName, "Convert Indexed Img") == "0" ? false : true;
                        if (imageConversion.ConvertI)
                        {
                            imageConversion.ConvertTypeI = Convert.ToInt32(parser.GetSetting(profileName, "Convert Indexed Img Type"));
                            imageConversion.DitherI = parser.GetSetting(profileName, "Dither Indexed Img") == "0" ? false : true;
                            imageConversion.DitherTypeI = (ImageConversionComponent.DitherType)Convert.ToInt32(parser.GetSetting(profileName, "Dither Indexed Img Method"));
                            imageConversion.TresholdI = Convert.ToInt32(parser.GetSetting(profileName, "Convert Indexed Img Trashold"));
                        }

                        imageConversion.ConvertTG = parser.GetSetting(profileName, "Convert Text and Graphics") == "0" ? false : true;
                        if (imageConversion.ConvertTG)
                        {
                            imageConversion.ConvertTypeTG = Convert.ToInt32(parser.GetSetting(profileName, "Convert Text and Graphics Type"));
                            imageConversion.TresholdTG = Convert.ToInt32(parser.GetSetting(profileName, "Convert Monochrome Text Trashold"));
                        }

                        if (imageConversion.ConvertHC || imageConversion.ConvertI || imageConversion.ConvertTG)
                        {
                            profile.EnableImageConversion = true;
                        }
                        else
                        {
                            profile.EnableImageConversion = false;
                        }
                    }

                    // Links
                    profile.EnableLinksDetection = parser.GetSetting(profileName, "AnalyzeUrl") == "0" ? false : true;
                    // Link detection details are read only when "AnalyzeUrl" is not "0". Border
                    // types 1 and 2 both mean underlined links; any other border type, including
                    // 0, clears Underline.
                    if (profile.EnableLinksDetection)
                    {
                        links.DetectFileNames = parser.GetSetting(profileName, "DetectFiles") == "0" ? false : true;
                        links.CheckFileExists = parser.GetSetting(profileName, "CheckFileExists") == "0" ? false : true;
                        value = Convert.ToInt32(parser.GetSetting(profileName, "BorderType"));
                        if (value == 1 || value == 2)
                        {
                            links.Underline = true;
                        }
                        else
                        {
                            links.Underline = false;
                        }
                    }

                    // The link colour override and the layout border values are read whether or
                    // not link detection is on, because the border settings also feed the content
                    // layout's border preset.
                    links.OverwriteColor = parser.GetSetting(profileName, "UseLinkColor") == "0" ? false : true;
                    layoutBorders.BorderStyle = (BordersComponent.BorderStyle)Convert.ToInt32(parser.GetSetting(profileName, "BorderStyle"));
                    layoutBorders.BorderWidth = Convert.ToDouble(parser.GetSetting(profileName, "BorderWidth"));
                    // ColorTranslator.FromWin32 reads the integer as a Win32 colour with red in
                    // the low byte, and the channels are then written as an opaque #AARRGGBB
                    // string. For example, 255 gives "#FFFF0000" and 16711680 gives "#FF0000FF".
                    // The same conversion is used for the bookmark, signature and watermark
                    // colours.
                    System.Drawing.Color color = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(profileName, "BorderColor")));
                    layoutBorders.BorderColor = "#FF" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
                    // When the override is on, links use exactly the border colour just computed,
                    // so both presets carry the same string.
                    if (links.OverwriteColor)
                    {
                        links.LinkBorderColor = layoutBorders.BorderColor;
                    }

                    // Bookmarks
                    profile.EnableBookmarks = parser.GetSetting(profileName, "Bookmarks Detection Enabled") == "0" ? false : true;
                    // Bookmark matching options are read only when detection is enabled, but the
                    // root bookmark and the heading definitions below are read either way.
                    if (profile.EnableBookmarks)
                    {
                        bookmarks.AllowMultilineBookmarks = parser.GetSetting(profileName, "Bookmarks Allow Multi-Line") == "0" ? false : true;
                        bookmarks.MatchBookmarksRegardlessOfLevel = parser.GetSetting(profileName, "Bookmarks Match Nodes Regardless of Level") == "0" ? false : true;
                        bookmarks.UseLevels = Convert.ToInt32(parser.GetSetting(profileName, "Bookmarks Number of Levels to Consider"));
                        bookmarks.OpenToLevel = Convert.ToInt32(parser.GetSetting(profileName, "Bookmarks Open up to Level"));
                    }

                    // The root bookmark is enabled only for an exact "1". Its name, italic and
                    // bold flags and colour are then taken from the section, using the same
                    // Win32-to-hex colour conversion.
                    if (parser.GetSetting(profileName, "Bookmarks Add Root") == "1")
                    {
                        bookmarks.RootBookmark.Enabled = true;
                        bookmarks.RootBookmark.Name = parser.GetSetting(profileName, "Bookmarks Root Name");
                        bookmarks.RootBookmark.Italic = parser.GetSetting(profileName, "Bookmarks Display Root Italic") == "0" ? false : true;
                        bookmarks.RootBookmark.Bold = parser.GetSetting(profileName, "Bookmarks Display Root Bold") == "0" ? false : true;
                        color = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(profileName, "Bookmarks Display Root Color")));
                        bookmarks.RootBookmark.Color = "#FF" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
                    }

                    // The heading list is cleared before filling, so Default() entries do not mix
                    // with imported ones. Headings are numbered from 1 in the setting keys
                    // ("Heading1_..."), and each has its own count of sub-level definitions, also
                    // numbered from 1.
                    value = Convert.ToInt32(parser.GetSetting(profileName, "Bookmark Items Number"));
                    bookmarks.HeadingDefinitionList.Clear();
                    int index = 1;
                    for (int i = 0; i < value; i++)
                    {
                        int definitionCount = Convert.ToInt32(parser.GetSetting(profileName, "Heading" + (i + 1) + "_Bookmarks Number of Sub-Levels"));

                        for (int j = 1; j <= definitionCount; j++)
                        {
                            BookmarksComponent.HeadingDefinitionData bdData = new BookmarksComponent.HeadingDefinitionData();
                            // index counts definitions across all headings, so names continue
                            // instead of restarting. A first heading with three definitions yields
                            // Definition01 to Definition03, and the second heading's first
                            // definition is Definition04. The zero pad is chosen by j, the
                            // position within the current heading.
                            bdData.Name = j < 10 ? "Definition0" + index : "Definition" + index;
                            index++;
                            bdData.Enabled = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Definition Enabled") == "0" ? false : true;
                            // HeadingLevel is zero-based while the setting keys are one-based:
                            // definitions under "Heading1_" get level 0.
                            bdData.HeadingLevel = i;

                            BookmarksComponent.HeadingDefinitionDetectionOptionsData bdDetection = new BookmarksComponent.HeadingDefinitionDetectionOptionsData();
                            bdDetection.DetectFont = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Use Detection Font") == "0" ? false : true;
                            if (bdDetection.DetectFont)
                            {
                                bdDetection.FontName = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Detection Font");
                            };

                            bdDetection.DetectStyle = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Use Detection Style") == "0" ? false : true;
                            if (bdDetection.DetectStyle)
                            {
                                bdDetection.DetectBold = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Detection Style Bold") == "0" ? false : true;
                                bdDetection.DetectItalic = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Detection Style Italic") == "0" ? false : true;
                            }

                            bdDetection.DetectSize = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Use Detection Size") == "0" ? false : true;
                            if (bdDetection.DetectSize)
                            {
                                // Size and margin are stored in the section in thousandths and
                                // divided by 1000, so a stored 12000 becomes 12 and a stored 500
                                // becomes 0.5.
                                bdDetection.DetectionSize = Convert.ToDouble(parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Detection Size Value")) / 1000;
                                bdDetection.DetectionSizeMargin = Convert.ToDouble(parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Detection Size Pt")) / 1000;
                            }

                            bdDetection.DetectColor = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Use Detection Color") == "0" ? false : true;
                            if (bdDetection.DetectColor)
                            {
                                color = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Detection Color")));
                                bdDetection.DetectionColor = "#FF" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
                            }
                            bdData.DetectionOptions = bdDetection;

                            BookmarksComponent.HeadingDefinitionDisplayOptionsData bdDisplay = new BookmarksComponent.HeadingDefinitionDisplayOptionsData();
                            // Display style is read for every definition, unlike the detection
                            // fields, which depend on their use switches.
                            bdDisplay.Bold = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Display Bold") == "0" ? false : true;
                            bdDisplay.Italic = parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Display Italic") == "0" ? false : true;

                            color = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(profileName, "Heading" + (i + 1) + "_Definition" + j + "_Bookmarks Display Color")));
                            bdDisplay.Color = "#FF" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");

                            bdData.DisplayOptions = bdDisplay;

                            bookmarks.HeadingDefinitionList.Add(bdData);
                        }
                    }

                    // Security
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string User Password");
                    security.UserPassword = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string User Password");
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Owner Password");
                    security.OwnerPassword = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Owner Password");
                    // Each permission is a flag, and only an exact "0" denies it.
                    security.ModifyAnnotations = parser.GetSetting(profileName, "AllowAnnotForms") == "0" ? false : true;
                    security.ExtractText = parser.GetSetting(profileName, "AllowCopyExtract") == "0" ? false : true;
                    security.AdvancedExtract = parser.GetSetting(profileName, "AllowExtractRev3") == "0" ? false : true;
                    security.AdvancedFill = parser.GetSetting(profileName, "AllowFillFormsRev3") == "0" ? false : true;
                    security.ModifyDocument = parser.GetSetting(profileName, "AllowModify") == "0" ? false : true;
                    security.AssembleDocument = parser.GetSetting(profileName, "AllowModPagesRev3") == "0" ? false : true;
                    security.PrintDocument = parser.GetSetting(profileName, "AllowPrint") == "0" ? false : true;
                    security.PrintHighResolution = parser.GetSetting(profileName, "AllowPrintRev3") == "0" ? false : true;
                    // The encryption level decides whether security is on. 1 selects HighLevel and
                    // 2 selects AES128. 0 or any other value disables security for the profile,
                    // while the permissions set above are still stored.
                    value = Convert.ToInt32(parser.GetSetting(profileName, "Level"));
                    if (value == 1)
                    {
                        security.SelectedEncryptionLevel = SecurityComponent.EncryptionLevel.HighLevel;
                        profile.EnableSecurity = true;
                    }
                    else if (value == 2)
                    {
                        security.SelectedEncryptionLevel = SecurityComponent.EncryptionLevel.AES128;
                        profile.EnableSecurity = true;
                    }
                    else
                    {
                        profile.EnableSecurity = false;
                    }

                    // Send Email
                    emailMAPI = null;
                    emailSmtp = null;
                    actionEmail = null;
                    delete = null;
                    autoDeleteAction = null;

                    if (parser.GetSetting(profileName, "Send Email") == "1")
                    {
                        // One action preset is made before the email type is known. It is later
                        // linked to whichever email preset is created and takes that preset's
                        // metadata and name.
                        actionEmail = new ActionComponent.ActionPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                        actionEmail.Default();
                        // Email type 0 opens the default mail client and type 1 sends through it,
                        // both as MAPI presets; type 2 creates an SMTP preset. Each is named from
                        // the profile name plus a localized suffix.
                        value = Convert.ToInt32(parser.GetSetting(profileName, "Email Type"));
                        switch (value)
                        {
                            case 0:
                                emailMAPI = new EmailMapiComponent.EmailMapiPreset() { IsDefault = false, IsTemporary = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                                emailMAPI.Default();
                                emailMAPI.SendAction = EmailMapiComponent.SendEmailAction.OpenDefaultClient;
                                emailMAPI.Metadata.Name = profile.Metadata.Name + " " + App._resources["ImportFrom7MapiName"].ToString();
                                break;
                            case 1:
                                emailMAPI = new EmailMapiComponent.EmailMapiPreset() { IsDefault = false, IsTemporary = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                                emailMAPI.Default();
                                emailMAPI.SendAction = EmailMapiComponent.SendEmailAction.SendDefaultClient;
                                emailMAPI.Metadata.Name = profile.Metadata.Name + " " + App._resources["ImportFrom7MapiName"].ToString();
                                break;
                            case 2:
                                emailSmtp = new EmailSmtpComponent.EmailSmtpPreset() { IsDefault = false, IsTemporary = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                                emailSmtp.Default();
                                emailSmtp.Metadata.Name = profile.Metadata.Name + " " + App._resources["ImportFrom7SmtpName"].ToString();
                                break;
                        }

                        // The MAPI and SMTP branches read the same address, subject, body and
                        // attachment fields. Only SMTP adds the server, port, account,
                        // authentication and SSL settings, and the MAPI branch is taken for types
                        // 0 and 1.
                        if (emailMAPI != null)
                        {
                            emailMAPI.Compress = parser.GetSetting(profileName, "Email Compress PDF") == "0" ? false : true;
                            emailMAPI.ToAddress = parser.GetSetting(profileName, "Email To Address");
                            emailMAPI.FromAddress = parser.GetSetting(profileName, "Email From Address");
                            emailMAPI.CCAddress = parser.GetSetting(profileName, "Email CC Address");
                            emailMAPI.BCCAddress = parser.GetSetting(profileName, "Email BCC Address");
                            emailMAPI.Subject = parser.GetSetting(profileName, "Email Subject");
                            emailMAPI.Body = parser.GetSetting(profileName, "Email Body");
                            emailMAPI.LookupAddress = parser.GetSetting(profileName, "Email Lookup Address") == "0" ? false : true;
                            emailMAPI.AttachPDF = parser.GetSetting(profileName, "Email Attach PDF") == "0" ? false : true;
                            emailMAPI.AttachOtherFiles = parser.GetSetting(profileName, "Email Attach Other") == "0" ? false : true;
                            // A null "Email Change Zip Extension" is handled explicitly: renaming
                            // is off and the replacement text is empty. Any non-null value other
                            // than "0" turns renaming on and reads the new extension.
                            string zipExt = parser.GetSetting(profileName, "Email Change Zip Extension");
                            if (zipExt == null)
                            {
                                emailMAPI.ChangeExtension = false;
                                emailMAPI.ExtensionText = String.Empty;
                            }
                            else
                            {
                                emailMAPI.ChangeExtension = zipExt == "0" ? false : true;
                                emailMAPI.ExtensionText = parser.GetSetting(profileName, "Email Change To Extension");
                            }
                            emailMAPI.OtherFiles = parser.GetSetting(profileName, "Email Other Attachment");

                            // The action preset takes the email preset's Metadata and name, then
                            // is linked under ACTION. After the reload, the ordering step sets the
                            // ExecutionIndex of this first ACTION entry.
                            actionEmail.Metadata = emailMAPI.Metadata;
                            actionEmail.ActionName = emailMAPI.Metadata.Name;

                            emailMAPI.AddReference(WAFramework.Semantics.ACTION, actionEmail);

                        }
                        else
                        {
                            emailSmtp.Compress = parser.GetSetting(profileName, "Email Compress PDF") == "0" ? false : true;
                            emailSmtp.ToAddress = parser.GetSetting(profileName, "Email To Address");
                            emailSmtp.FromAddress = parser.GetSetting(profileName, "Email From Address");
                            emailSmtp.CCAddress = parser.GetSetting(profileName, "Email CC Address");
                            emailSmtp.BCCAddress = parser.GetSetting(profileName, "Email BCC Address");
                            emailSmtp.Subject = parser.GetSetting(profileName, "Email Subject");
                            emailSmtp.Body = parser.GetSetting(profileName, "Email Body");
                            emailSmtp.Server = parser.GetSetting(profileName, "Email SMTP Server");
                            // The SMTP port is parsed as a whole number. A null setting gives port
                            // 0, and non-numeric text ends the import through the outer catch.
                            emailSmtp.Port = Convert.ToInt32(parser.GetSetting(profileName, "Email SMTP Port"));
                            emailSmtp.Account = parser.GetSetting(profileName, "Email SMTP User");
                            emailSmtp.AuthenticationRequired = parser.GetSetting(profileName, "Email SMTP Authentification") == "0" ? false : true;
                            emailSmtp.RequiresSSL = parser.GetSetting(profileName, "Email SMTP SSL") == "0" ? false : true;
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Email SMTP Password");
                            emailSmtp.Password = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Email SMTP Password");
                            emailSmtp.LookupAddress = parser.GetSetting(profileName, "Email Lookup Address") == "0" ? false : true;
                            emailSmtp.AttachPDF = parser.GetSetting(profileName, "Email Attach PDF") == "0" ? false : true;
                            emailSmtp.AttachOtherFiles = parser.GetSetting(profileName, "Email Attach Other") == "0" ? false : true;
                            string zipExt = parser.GetSetting(profileName, "Email Change Zip Extension");
                            if (zipExt == null)
                            {
                                emailSmtp.ChangeExtension = false;
                                emailSmtp.ExtensionText = String.Empty;
                            }
                            else
                            {
                                emailSmtp.ChangeExtension = zipExt == "0" ? false : true;
                                emailSmtp.ExtensionText = parser.GetSetting(profileName, "Email Change To Extension");
                            }
                            emailSmtp.OtherFiles = parser.GetSetting(profileName, "Email Other Attachment");

                            actionEmail.Metadata = emailSmtp.Metadata;
                            actionEmail.ActionName = emailSmtp.Metadata.Name;

                            emailSmtp.AddReference(WAFramework.Semantics.ACTION, actionEmail);
                        }

                        // Deleting the source after emailing is modelled as an after-save delete
                        // preset with DeleteOriginalSourceFile set. It has its own action preset,
                        // linked under ACTION in the same way as the email action.
                        if (parser.GetSetting(profileName, "Email Delete PDF") == "1")
                        {
                            delete = new AfterSaveDeleteComponent.AfterSaveDeletePreset() { IsDefault = false, IsTemporary = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                            delete.Default();
                            delete.DeleteOriginalSourceFile = true;
                            delete.Metadata.Name = profile.Metadata.Name + " " + App._resources["ImportFrom7DeleteName"].ToString();

                            autoDeleteAction = new ActionComponent.ActionPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                            autoDeleteAction.Default();

                            autoDeleteAction.Metadata = delete.Metadata;
                            autoDeleteAction.ActionName = delete.Metadata.Name;

                            delete.AddReference(WAFramework.Semantics.ACTION, autoDeleteAction);
                        }
                    }

                    // Overlays
                    overlay.OverlayFile = parser.GetSetting(profileName, "Overlay File Name");
                    // The overlay file, location, user name and repeat type are filled for every
                    // profile, but the overlay is only saved and attached when "Enable Overlay" is
                    // exactly "1".
                    overlay.Location = locationType;
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Overlay Password");
                    overlay.OverlayPassword = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Overlay Password");
                    overlay.UserName = parser.GetSetting(profileName, "Overlay Net User Name");
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Overlay Net Password");
                    overlay.Password = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Overlay Net Password");
                    // OverlayRepeat stores the section's repeat code as a number, without mapping.
                    overlay.OverlayRepeat = Convert.ToInt32(parser.GetSetting(profileName, "Overlay Repeat Type"));
                    if (parser.GetSetting(profileName, "Enable Overlay") == "1")
                    {
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving Overlay layout defaultProfile");
                        // The overlay preset is saved here, before its layout is built and linked
                        // to it.
                        NovaUtil.Instance.SavePreset(overlay, false);

                        // The overlay layout spans the page. The left, right and top anchors are
                        // used with zero offsets, the bottom, horizontal and vertical anchors are
                        // not, and stretching is disabled.
                        LayoutComponent.LayoutsPreset overlayLayout = new LayoutComponent.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true };
                        overlayLayout.Default();
                        overlayLayout.Metadata.Name = App._resources["OverlayVersion7Name"].ToString();
                        overlayLayout.FormWidth = Convert.ToDouble(parser.GetSetting(profileName, "Page Width"));
                        overlayLayout.FormHeight = Convert.ToDouble(parser.GetSetting(profileName, "Page Height"));
                        overlayLayout.LeftAnchor.IsUsed = true;
                        overlayLayout.RightAnchor.IsUsed = true;
                        overlayLayout.TopAnchor.IsUsed = true;
                        overlayLayout.BottomAnchor.IsUsed = false;
                        overlayLayout.HorizontalAnchor.IsUsed = false;
                        overlayLayout.VerticalAnchor.IsUsed = false;
                        overlayLayout.LeftAnchor.Offset = 0;
                        overlayLayout.RightAnchor.Offset = 0;
                        overlayLayout.TopAnchor.Offset = 0;
                        overlayLayout.XStretching = 1.0;
                        overlayLayout.YStretching = 1.0;
                        overlayLayout.AllowStretching = false;
                        overlayLayout.RotationXStretching = 1.0;
                        overlayLayout.RotationYStretching = 1.0;
                        // The overlay takes the current stacking value and advances it by 5 before
                        // any text or image watermark of this profile is placed, so an enabled
                        // overlay gets a lower ZIndex than those watermarks.
                        overlayLayout.ZIndex = zIndex;
                        zIndex += 5;

                        // A profile can hold several presets under one semantic key. The first is
                        // added with AddReference, which creates the key, and later ones are
                        // appended to the existing list. Text and image watermarks rely on this
                        // when more than one is visible.
                        if (!profile.References.ContainsKey(WAFramework.Semantics.OVERLAY))
                        {
                            profile.AddReference(WAFramework.Semantics.OVERLAY, overlay);
                        }
                        else
                        {
                            profile.References[WAFramework.Semantics.OVERLAY].Add(overlay);
                        }

                        overlay.AddReference(WAFramework.Semantics.LAYOUT, overlayLayout);
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after saving Overlay layout preset");

                    }

                    // Signatures
                    if (Convert.ToInt32(parser.GetSetting(profileName, "Signature Certificate Type")) == 1)
                    {
                        // Certificate type 1 selects a file certificate; 0 and any other value
                        // select a system certificate. The system and file certificate fields are
                        // both filled, whichever type is chosen.
                        signature.CertificateType = SignaturesComponent.CertificateType.File;

                    }
                    else
                    {
                        signature.CertificateType = SignaturesComponent.CertificateType.System;
                    }

                    signature.SystemCertificateData.IssuedBy = parser.GetSetting(profileName, "Signature Cert IssuedBy");
                    signature.SystemCertificateData.IssuedTo = parser.GetSetting(profileName, "Signature Cert IssuedTo");
                    signature.SystemCertificateData.Subject = parser.GetSetting(profileName, "Signature Cert Subject");
                    // The expiry is built from five separate settings, with seconds fixed at 0.
                    // Out-of-range parts make the DateTime constructor throw, and non-numeric text
                    // makes Convert throw. The empty catch then leaves ExpirationDate as Default()
                    // set it, without ending the import; for example, a month of 0 is skipped this
                    // way.
                    try
                    {
                        signature.SystemCertificateData.ExpirationDate = new DateTime(Convert.ToInt32(parser.GetSetting(profileName, "Signature Cert Expire Year")), Convert.ToInt32(parser.GetSetting(profileName, "Signature Cert Expire Month")), Convert.ToInt32(parser.GetSetting(profileName, "Signature Cert Expire Day")), Convert.ToInt32(parser.GetSetting(profileName, "Signature Cert Expire Hour")), Convert.ToInt32(parser.GetSetting(profileName, "Signature Cert Expire Minute")), 0);
                    }
                    catch { }
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Signature Cert Password");
                    signature.FileCertificateData.CertificatePassword = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting Signature Cert Password");
                    signature.FileCertificateData.FolderUserName = parser.GetSetting(profileName, "Signature Cert Net User");
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Signature Cert Net Password");
                    signature.FileCertificateData.FolderPassword = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Signature Cert Net Password");
                    signature.FileCertificateData.CertificateFile = parser.GetSetting(profileName, "Signature File Name");
                    // Location first receives the name of the save location value, such as
                    // "Desktop" or "Server". It is replaced by the section's own text when
                    // ShowSigningLocation is on.
                    signature.Location = locationType.ToString();
                    signature.ShowGraphicalName = parser.GetSetting(profileName, "Signature Show Graphic Name") == "0" ? false : true;
                    signature.ShowGraphicalImage = parser.GetSetting(profileName, "Signature Show Graphic Image") == "0" ? false : true;
                    // The friendly name is cut from the certificate subject: the text after the
                    // first '=' up to the next comma. A subject of "CN=Sample Signer, O=Example"
                    // yields "Sample Signer". A subject with no '=' makes the index throw, and the
                    // empty catch keeps the default name.
                    if (signature.ShowGraphicalName)
                    {
                        try
                        {
                            signature.SystemCertificateData.FriendlyName = signature.SystemCertificateData.Subject.Split('=')[1].Split(',')[0];
                        }
                        catch { }
                    }

                    signature.ImageFileName = parser.GetSetting(profileName, "Signature Image File Name");
                    signature.ImageLocation = locationType;
                    signature.ImageUserName = parser.GetSetting(profileName, "Signature Image Net User");
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Signature Image Net Password");
                    signature.ImagePassword = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Signature Image Net Password");
                    signature.KeepAspectRatio = parser.GetSetting(profileName, "Signature Image Keep Ratio") == "0" ? false : true;
                    // The opacity values are stored as given, with no range check or scaling.
                    signature.ImageOpacity = Convert.ToInt32(parser.GetSetting(profileName, "Signature Image Opacity"));
                    signature.NameOpacity = Convert.ToInt32(parser.GetSetting(profileName, "Signature Name Opacity"));
                    color = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(profileName, "Signature Font Color")));
                    signature.NameColor = "#FF" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
                    signature.ShowCertificateName = parser.GetSetting(profileName, "Signature Show Name") == "0" ? false : true;
                    signature.ShowSigningDate = parser.GetSetting(profileName, "Signature Show Date") == "0" ? false : true;
                    signature.ShowSigningLocation = parser.GetSetting(profileName, "Signature Show Location") == "0" ? false : true;
                    if (signature.ShowSigningLocation)
                    {
                        signature.Location = parser.GetSetting(profileName, "Signature Location");
                    }

                    signature.ShowSigningReason = parser.GetSetting(profileName, "Signature Show Reason") == "0" ? false : true;
                    if (signature.ShowSigningReason)
                    {
                        signature.Reason = parser.GetSetting(profileName, "Signature Reason");
                    }
                    signature.ShowCertificateLabels = parser.GetSetting(profileName, "Signature Show Label") == "0" ? false : true;
                    signature.ShowCertificateDetails = parser.GetSetting(profileName, "Signature Show Dist Name") == "0" ? false : true;
                    signature.ShowContactInfo = parser.GetSetting(profileName, "Signature Show Contact Info") == "0" ? false : true;
                    if (signature.ShowContactInfo)
                    {
                        signature.ContactInfo = parser.GetSetting(profileName, "Signature Contact Info");
                    }

                    // The font size is read only when the custom size flag is on; otherwise
                    // Default()'s size is kept.
                    signature.UseCustomFontSize = parser.GetSetting(profileName, "Signature Use Font Size") == "0" ? false : true;
                    if (signature.UseCustomFontSize)
                    {
                        signature.CustomFontSize = Convert.ToDouble(parser.GetSetting(profileName, "Signature Font Size"));
                    }
                    signature.View = parser.GetSetting(profileName, "Signature Visible View") == "0" ? false : true;
                    signature.Print = parser.GetSetting(profileName, "Signature Visible Print") == "0" ? false : true;
                    signature.Export = parser.GetSetting(profileName, "Signature Visible Export") == "0" ? false : true;

                    // As with the overlay, the signature fields are always filled, but the preset
                    // is saved and attached only when "Enable Signatures" is exactly "1".
                    if (parser.GetSetting(profileName, "Enable Signatures") == "1")
                    {
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving Signature layout preset");
                        NovaUtil.Instance.SavePreset(signature, false);

                        LayoutComponent.LayoutsPreset signatureLayout = new LayoutComponent.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true };
                        signatureLayout.Default();
                        signatureLayout.Metadata.Name = App._resources["SignatureVersion7Name"].ToString();
                        signatureLayout.FormWidth = Convert.ToDouble(parser.GetSetting(profileName, "Page Width"));
                        signatureLayout.FormHeight = Convert.ToDouble(parser.GetSetting(profileName, "Page Height"));
                        // The signature size becomes a fraction of the page: the stored width and
                        // height are divided by the page width and height. A width of 50 on a page
                        // width of 200 gives 0.25. The int-by-double division keeps the fraction,
                        // and a page width of 0 gives infinity instead of an exception.
                        signatureLayout.Width = signatureLayout.OriginalWidth = signatureLayout.BoundingWidth = Convert.ToInt32(parser.GetSetting(profileName, "Signature Width")) / signatureLayout.FormWidth;
                        signatureLayout.Height = signatureLayout.OriginalHeight = signatureLayout.BoundingHeight = Convert.ToInt32(parser.GetSetting(profileName, "Signature Height")) / signatureLayout.FormHeight;
                        signatureLayout.LeftAnchor.IsUsed = true;
                        signatureLayout.RightAnchor.IsUsed = false;
                        signatureLayout.TopAnchor.IsUsed = true;
                        signatureLayout.BottomAnchor.IsUsed = false;
                        signatureLayout.HorizontalAnchor.IsUsed = false;
                        signatureLayout.VerticalAnchor.IsUsed = false;
                        signatureLayout.LeftAnchor.Offset = 0;
                        signatureLayout.RightAnchor.Offset = 0;
                        signatureLayout.TopAnchor.Offset = 0;
                        signatureLayout.XStretching = 1.0;
                        signatureLayout.YStretching = 1.0;
                        signatureLayout.AllowStretching = false;
                        signatureLayout.RotationXStretching = 1.0;
                        signatureLayout.RotationYStretching = 1.0;

                        // Sign-on codes 1 and 2 map to Pages values 1 and 2, and code 2 also takes
                        // a page range string from the section. Every other code stores Pages = 0.
                        int onPage = Convert.ToInt32(parser.GetSetting(profileName, "Signature Sign On"));
                        if (onPage == 1)
                        {
                            signatureLayout.Pages = 1;
                        }
                        else if (onPage == 2)
                        {
                            signatureLayout.Pages = 2;
                            signatureLayout.RangePages = parser.GetSetting(profileName, "Signature Sign Page");
                        }
                        else
                        {
                            signatureLayout.Pages = 0;
                        }

                        if (!profile.References.ContainsKey(WAFramework.Semantics.SIGNATURE))
                        {
                            profile.AddReference(WAFramework.Semantics.SIGNATURE, signature);
                        }
                        else
                        {
                            profile.References[WAFramework.Semantics.SIGNATURE].Add(signature);
                        }

                        signature.AddReference(WAFramework.Semantics.LAYOUT, signatureLayout);

                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after saving Signature layout preset");
                    }

                    // General Options
                    profile.PDFVersion = (NovaProfileComponent.PDFVersionListIndex)(Convert.ToInt32(parser.GetSetting(profileName, "PDFVersion")) - 3);
                    // The PDF/A flag can only switch the version on; when it is off, PDFAVersion
                    // keeps its default.
                    profile.PDFARGB = parser.GetSetting(profileName, "PDFA1BCompliant") == "0" ? false : true;
                    if (profile.PDFARGB)
                    {
                        profile.PDFAVersion = NovaProfileComponent.PDFAVersion.PDFA1b;
                    }

                    // SilentPrint belongs to the advanced options preset even though it is read
                    // among the general options, and it follows the "0"-means-false rule.
                    advancedOptions.SilentPrint = parser.GetSetting(profileName, "SilentPrint") == "0" ? false : true;

                    // Text Watermarks
                    value = Convert.ToInt32(parser.GetSetting(profileName, "Number of Text Watermarks"));
                    // Text watermark keys are zero-based ("TextWM0_Name" for the first), unlike
                    // the one-based heading keys above. A fresh preset is built for every index,
                    // replacing the one created at the top of the loop.
                    for (int i = 0; i < value; i++)
                    {
                        textWatermarks = new TextWatermarksComponent.TextWatermarksPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                        textWatermarks.Default();
                        textWatermarks.Metadata.Name = parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Name");
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Reading text watermark defaultProfile with name " + textWatermarks.Metadata.Name);
                        textWatermarks.WatermarkText = parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Text");
                        textWatermarks.FontName = parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Font");
                        // The font size is held in thousandths and divided by 1000, so 24000
                        // becomes 24. FontType casts the stored number straight to
                        // NovaUtil.FontType.
                        textWatermarks.FontSize = Convert.ToDouble(parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Size")) / 1000;
                        textWatermarks.FontType = (NovaPDFUtils.NovaUtil.FontType)Convert.ToInt32(parser.GetSetting(profileName, "TextWM" + i.ToString() + "_FontType"));

                        textWatermarks.Bold = parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Bold") == "0" ? false : true;
                        textWatermarks.Italic = parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Italic") == "0" ? false : true;
                        textWatermarks.Outline = parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Outline") == "0" ? false : true;
                        textWatermarks.Opacity = Convert.ToInt32(parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Opacity"));
                        color = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Color")));
                        textWatermarks.Color = "#FF" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");

                        textWatermarks.View = parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Watermark Visible View") == "0" ? false : true;
                        textWatermarks.Print = parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Watermark Visible Print") == "0" ? false : true;
                        textWatermarks.Export = parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Watermark Visible Export") == "0" ? false : true;

                        // A watermark is kept only when its own visible flag and the section-wide
                        // "Enable Watermarks" are both exactly "1". Otherwise the preset built for
                        // this index is neither saved nor referenced, and it is dropped when the
                        // next index replaces it.
                        if (parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Visible") == "1" && parser.GetSetting(profileName, "Enable Watermarks") == "1")
                        {
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving text watermark preset with name " + textWatermarks.Metadata.Name);
                            NovaUtil.Instance.SavePreset(textWatermarks, false);

                            LayoutComponent.LayoutsPreset tWMLayout = new LayoutComponent.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true };
                            tWMLayout.Default();
                            tWMLayout.Metadata.Name = textWatermarks.Metadata.Name;
                            tWMLayout.FormWidth = Convert.ToDouble(parser.GetSetting(profileName, "Page Width"));
                            tWMLayout.FormHeight = Convert.ToDouble(parser.GetSetting(profileName, "Page Height"));
                            // Rotation is stored in degrees and converted to radians: 90 becomes
                            // π/2, about 1.5708, and 45 becomes about 0.7854.
                            tWMLayout.Rotation = Convert.ToDouble(parser.GetSetting(profileName, "TextWM" + i.ToString() + "_Rotation")) * Math.PI / 180;
                            tWMLayout.LeftAnchor.IsUsed = true;
                            tWMLayout.RightAnchor.IsUsed = false;
                            tWMLayout.TopAnchor.IsUsed = true;
                            tWMLayout.BottomAnchor.IsUsed = false;
                            tWMLayout.HorizontalAnchor.IsUsed = false;
                            tWMLayout.VerticalAnchor.IsUsed = false;
                            tWMLayout.LeftAnchor.Offset = 0;
                            tWMLayout.RightAnchor.Offset = 0;
                            tWMLayout.TopAnchor.Offset = 0;
                            tWMLayout.XStretching = 1.0;
                            tWMLayout.YStretching = 1.0;
                            tWMLayout.AllowStretching = false;
                            tWMLayout.RotationXStretching = 1.0;
                            tWMLayout.RotationYStretching = 1.0;
                            // Text watermarks take the stacking values after the overlay, in index
                            // order, and image watermarks take the values after them.
                            tWMLayout.ZIndex = zIndex;
                            zIndex += 5;
                            
                            if (!profile.References.ContainsKey(WAFramework.Semantics.TEXT_WATERMARK))
                            {
                                profile.AddReference(WAFramework.Semantics.TEXT_WATERMARK, textWatermarks);
                            }
                            else
                            {
                                profile.References[WAFramework.Semantics.TEXT_WATERMARK].Add(textWatermarks);
                            }
                            
                            textWatermarks.AddReference(WAFramework.Semantics.LAYOUT, tWMLayout);
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after saving text watermark preset with name " + textWatermarks.Metadata.Name);
                        }
                    }

                    // Image Watermarks
                    value = Convert.ToInt32(parser.GetSetting(profileName, "Number of Image Watermarks"));
                    // Image watermarks use zero-based "ImageWM" keys and the same keep rule as
                    // text watermarks. Each one also takes the profile's location and a network
                    // user name for reaching the image file.
                    for (int i = 0; i < value; i++)
                    {
                        imageWatermarks = new ImageWatermarksComponent.ImageWatermarksPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                        imageWatermarks.Default();
                        imageWatermarks.Metadata.Name = parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Name");
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Reading image watermark preset with name " + imageWatermarks.Metadata.Name);
                        imageWatermarks.ImageFile = parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_File");
                        imageWatermarks.Location = locationType;
                        imageWatermarks.UserName = parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Net User Name");
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string ImageWM" + i.ToString() + "_Password");
                        imageWatermarks.Password = CryptUtil.NovaCryptUtil.EncryptString(String.Empty, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string ImageWM" + i.ToString() + "_Password");

                        // The transparent colour is read only when transparency is on; the colour
                        // variation and opacity after it are read in every case.
                        imageWatermarks.Transparency = parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Enable Transparent Color") == "0" ? false : true;
                        if (imageWatermarks.Transparency)
                        {
                            color = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Color")));
                            imageWatermarks.TransparentColor = "#FF" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
                        }

                        imageWatermarks.ColorVariation = Convert.ToInt32(parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Color variation"));
                        imageWatermarks.Opacity = Convert.ToInt32(parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Opacity"));
                        imageWatermarks.View = parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Watermark Visible View") == "0" ? false : true;
                        imageWatermarks.Print = parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Watermark Visible Print") == "0" ? false : true;
                        imageWatermarks.Export = parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Watermark Visible Export") == "0" ? false : true;

                        if (parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Visible") == "1" && parser.GetSetting(profileName, "Enable Watermarks") == "1")
                        {
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving image watermark preset with name " + imageWatermarks.Metadata.Name);
                            NovaUtil.Instance.SavePreset(imageWatermarks, false);

                            LayoutComponent.LayoutsPreset iWMLayout = new LayoutComponent.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true };
                            iWMLayout.Default();
                            iWMLayout.Metadata.Name = imageWatermarks.Metadata.Name;
                            // The form size is copied into both FormWidth/FormHeight and the
                            // Initial values. The stored width and height become fractions of the
                            // page, the same way as the signature size.
                            iWMLayout.FormWidth = iWMLayout.InitialFormWidth = Convert.ToDouble(parser.GetSetting(profileName, "Page Width"));
                            iWMLayout.FormHeight = iWMLayout.InitialFormHeight = Convert.ToDouble(parser.GetSetting(profileName, "Page Height"));
                            iWMLayout.Width = Convert.ToInt32(parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Width")) / iWMLayout.FormWidth;
                            iWMLayout.Height = Convert.ToInt32(parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Height")) / iWMLayout.FormHeight;
                            iWMLayout.Rotation = Convert.ToDouble(parser.GetSetting(profileName, "ImageWM" + i.ToString() + "_Rotation")) * Math.PI / 180;
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before getting image watermark size");
                            // GetImageWatermark supplies an Image for this preset. Its Width and
                            // Height are converted from device-independent pixels to millimetres
                            // and multiplied by 1000 to give OriginalWidth and OriginalHeight.
                            System.Windows.Controls.Image imgSource = GetImageWatermark(imageWatermarks);
                            iWMLayout.OriginalHeight = 1000 * LayoutComponent.Convertors.DIPToMillimeters(imgSource.Height);
                            iWMLayout.OriginalWidth = 1000 * LayoutComponent.Convertors.DIPToMillimeters(imgSource.Width);
                            // The scale factors compare the placed size with the image's original
                            // size. With Width 0.25, FormWidth 200 and OriginalWidth 100,
                            // ScaleValues[0] is 0.25 × 200 / 100 = 0.5. Index 0 is computed from
                            // widths and index 3 from heights, and the other entries keep what
                            // Default() set.
                            iWMLayout.ScaleValues[0] = iWMLayout.Width * iWMLayout.FormWidth / iWMLayout.OriginalWidth;
                            iWMLayout.ScaleValues[3] = iWMLayout.Height * iWMLayout.FormHeight / iWMLayout.OriginalHeight;
                            iWMLayout.LeftAnchor.IsUsed = true;
                            iWMLayout.RightAnchor.IsUsed = false;
                            iWMLayout.TopAnchor.IsUsed = true;
                            iWMLayout.BottomAnchor.IsUsed = false;
                            iWMLayout.HorizontalAnchor.IsUsed = false;
                            iWMLayout.VerticalAnchor.IsUsed = false;
                            iWMLayout.LeftAnchor.Offset = 0;
                            iWMLayout.RightAnchor.Offset = 0;
                            iWMLayout.TopAnchor.Offset = 0;
                            // The bounding box is the axis-aligned box around the rotated
                            // rectangle. It is measured on the editor's PageWidth and PageHeight
                            // and then expressed again as page fractions. With no rotation it
                            // equals Width and Height. At 90 degrees cos is 0 and sin is 1, so
                            // BoundingWidth becomes Height × PageHeight / PageWidth and the sides
                            // swap. Math.Abs keeps both terms positive for angles in any quadrant.
                            iWMLayout.BoundingWidth = (Math.Abs(Math.Cos(iWMLayout.Rotation)) * iWMLayout.Width * LayoutEditor.LayoutEditorControl.PageWidth + Math.Abs(Math.Sin(iWMLayout.Rotation)) * iWMLayout.Height * LayoutEditor.LayoutEditorControl.PageHeight) / LayoutEditor.LayoutEditorControl.PageWidth;
                            iWMLayout.BoundingHeight = (Math.Abs(Math.Sin(iWMLayout.Rotation)) * iWMLayout.Width * LayoutEditor.LayoutEditorControl.PageWidth + Math.Abs(Math.Cos(iWMLayout.Rotation)) * iWMLayout.Height * LayoutEditor.LayoutEditorControl.PageHeight) / LayoutEditor.LayoutEditorControl.PageHeight;
                            // The initial bounding size maps the original image size onto the
                            // editor page by the ratio of editor page size to form size, and the
                            // temporary copies start equal to it.
                            iWMLayout.InitialBoundingHeight = iWMLayout.TempInitialBoundingHeight = iWMLayout.OriginalHeight * LayoutEditor.LayoutEditorControl.PageHeight / iWMLayout.FormHeight;
                            iWMLayout.InitialBoundingWidth = iWMLayout.TempInitialBoundingWidth = iWMLayout.OriginalWidth * LayoutEditor.LayoutEditorControl.PageWidth / iWMLayout.FormWidth;
                            iWMLayout.XStretching = 1.0;
                            iWMLayout.YStretching = 1.0;
                            iWMLayout.AllowStretching = false;
                            iWMLayout.RotationXStretching = 1.0;
                            iWMLayout.RotationYStretching = 1.0;
                            iWMLayout.ZIndex = zIndex;
                            zIndex += 5;

                            if (!profile.References.ContainsKey(WAFramework.Semantics.IMAGE_WATERMARK))
                            {
                                profile.AddReference(WAFramework.Semantics.IMAGE_WATERMARK, imageWatermarks);
                            }
                            else
                            {
                                profile.References[WAFramework.Semantics.IMAGE_WATERMARK].Add(imageWatermarks);
                            }
                            
                            imageWatermarks.AddReference(WAFramework.Semantics.LAYOUT, iWMLayout);
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after saving image watermark preset with name " + imageWatermarks.Metadata.Name);
                        }
                    }

                    // Once every section is read, the fixed parts are linked. Borders hang under
                    // links, the content layout under content and the layout borders under the
                    // layout, while the rest go directly on the profile. These links exist only in
                    // memory until the saves below.
                    links.AddReference(WAFramework.Semantics.BORDER, borders);
                    profile.AddReference(WAFramework.Semantics.LINK, links);
                    profile.AddReference(WAFramework.Semantics.VIEWER_OPTION, viewerOptions);
                    profile.AddReference(WAFramework.Semantics.ADVANCED_OPTION, advancedOptions);
                    profile.AddReference(WAFramework.Semantics.CONTENT_COMPRESSION, imageCompression);
                    profile.AddReference(WAFramework.Semantics.DOCUMENT_INFO, docInfo);
                    profile.AddReference(WAFramework.Semantics.IMAGE_CONVERSION, imageConversion);
                    profile.AddReference(WAFramework.Semantics.IMAGE_DOWNSAMPLING, imageDownsampling);
                    profile.AddReference(WAFramework.Semantics.SAVE, saveOptions);
                    profile.AddReference(WAFramework.Semantics.SECURITY, security);
                    profile.AddReference(WAFramework.Semantics.FONT, fonts);
                    profile.AddReference(WAFramework.Semantics.BOOKMARKS, bookmarks);
                    profile.AddReference(WAFramework.Semantics.CONTENT, content);
                    content.AddReference(WAFramework.Semantics.LAYOUT, layout);
                    layout.AddReference(WAFramework.Semantics.BORDER, layoutBorders);
                    // Only one email preset can exist per profile, so MAPI and SMTP are exclusive
                    // here. Each optional preset is saved at the point where it is attached.
                    if (emailMAPI != null)
                    {
                        profile.AddReference(WAFramework.Semantics.MAPI, emailMAPI);
                        NovaUtil.Instance.SavePreset(emailMAPI, true);
                    }
                    else if (emailSmtp != null)
                    {
                        profile.AddReference(WAFramework.Semantics.SMTP, emailSmtp);
                        NovaUtil.Instance.SavePreset(emailSmtp, true);
                    }

                    if (delete != null)
                    {
                        profile.AddReference(WAFramework.Semantics.DELETE, delete);
                        NovaUtil.Instance.SavePreset(delete, true);
                    }

                    if (run != null)
                    {
                        profile.AddReference(WAFramework.Semantics.RUN, run);
                        NovaUtil.Instance.SavePreset(run, true);
                    }

                    // A merge preset exists only for conflict strategies 5 and 6, and attaching it
                    // is also what turns EnableMerge on; nothing else in this method sets
                    // EnableMerge.
                    if (merge != null)
                    {
                        profile.AddReference(WAFramework.Semantics.MERGE, merge);
                        profile.EnableMerge = true;
                        NovaUtil.Instance.SavePreset(merge, true);
                    }

                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving all presets for profile " + profileName.Key);

                    // The component presets are written here, before the profile that refers to
                    // them, and the profile is saved last in this group.
                    NovaUtil.Instance.SavePreset(borders, false);
                    NovaUtil.Instance.SavePreset(links, true);
                    NovaUtil.Instance.SavePreset(viewerOptions, false);
                    NovaUtil.Instance.SavePreset(advancedOptions, false);
                    NovaUtil.Instance.SavePreset(imageCompression, false);
                    NovaUtil.Instance.SavePreset(docInfo, false);
                    NovaUtil.Instance.SavePreset(imageConversion, false);
                    NovaUtil.Instance.SavePreset(imageDownsampling, false);
                    NovaUtil.Instance.SavePreset(saveOptions, false);
                    NovaUtil.Instance.SavePreset(security, false);
                    NovaUtil.Instance.SavePreset(fonts, false);
                    NovaUtil.Instance.SavePreset(bookmarks, false);
                    NovaUtil.Instance.SavePreset(layoutBorders, false);
                    NovaUtil.Instance.SavePreset(profile, true);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving all presets and profile " + profileName.Key);

                    // executionOrder numbers this profile's post-save actions from 0 in a fixed
                    // sequence: generate, open, run, then every MAPI, SMTP and delete action. For
                    // a profile with generate, open and one SMTP email, those actions get 0, 1 and
                    // 2. A slot that is absent takes no number.
                    int executionOrder = 0;
                    // put order
                    WAFramework.Preset importProfile = NovaUtil.Instance.LoadPreset(profile.Id, false, false);
                    // Each semantic key present on the default template but missing from the
                    // import is filled with copies loaded through LoadPresetForImport. The
                    // imported profile thus gains the template's slots alongside its own.
                    foreach (KeyValuePair<String, List<WAFramework.Preset>> pair in generateTemplate.References)
                    {
                        // When App.IsOEMVersion is set, the RUN slot is the one exception to the
                        // missing-key rule. An imported RUN entry is removed and replaced by the
                        // template's RUN presets, so a custom viewer read from the section does
                        // not survive.
                        if (!importProfile.References.ContainsKey(pair.Key) || (pair.Key == WAFramework.Semantics.RUN && importProfile.References.ContainsKey(pair.Key) && App.IsOEMVersion))
                        {
                            if (pair.Key == WAFramework.Semantics.RUN && importProfile.References.ContainsKey(pair.Key) && App.IsOEMVersion)
                            {
                                importProfile.References.Remove(WAFramework.Semantics.RUN);
                            }
                            foreach (WAFramework.Preset member in pair.Value)
                            {
                                WAFramework.Preset presetTarget = NovaUtil.Instance.LoadPresetForImport(member.Id, null, true);
                                importProfile.AddReference(pair.Key, presetTarget);
                            }
                        }
                    }

                    // The generate action, when present, is numbered first and takes index 0. Only
                    // the first preset under GENERATE and its first ACTION reference are numbered.
                    if (importProfile.References.ContainsKey(WAFramework.Semantics.GENERATE))
                    {
                        (importProfile.References[WAFramework.Semantics.GENERATE][0].References[WAFramework.Semantics.ACTION][0] as ActionComponent.ActionPreset).ExecutionIndex = executionOrder++;
                    }

                    // The open action is disabled whenever useDefault is false. That covers both a
                    // section with no post-save open and one that opens with a custom application
                    // through RUN. The action still receives an index in either case.
                    if (importProfile.References.ContainsKey(WAFramework.Semantics.OPEN))
                    {
                        if (!useDefault)
                        {
                            (importProfile.References[WAFramework.Semantics.OPEN][0].References[WAFramework.Semantics.ACTION][0] as ActionComponent.ActionPreset).Execute = false;
                        }
                        (importProfile.References[WAFramework.Semantics.OPEN][0].References[WAFramework.Semantics.ACTION][0] as ActionComponent.ActionPreset).ExecutionIndex = executionOrder++;
                    }

                    if (importProfile.References.ContainsKey(WAFramework.Semantics.RUN))
                    {
                        // A RUN preset with no references at all gets a new contextual action
                        // preset made for the profile/generate/action path. The new action takes
                        // its name and metadata from the run preset, continues on failure and
                        // shares the run preset's privacy and creator. This provides the ACTION
                        // entry that the index assignment below reads.
                        if (importProfile.References[WAFramework.Semantics.RUN][0].References.Count == 0)
                        {
                            ActionComponent.ActionPreset newAction = NovaUtil.CreateNewContextualPreset(WAFramework.Semantics.PROFILE + "/" + WAFramework.Semantics.GENERATE + "/" + WAFramework.Semantics.ACTION) as ActionComponent.ActionPreset;
                            newAction.ActionName = importProfile.References[WAFramework.Semantics.RUN][0].Metadata.Name;
                            newAction.Metadata = importProfile.References[WAFramework.Semantics.RUN][0].Metadata;
                            newAction.FailAction = ActionComponent.FailActionType.Continue;
                            newAction.IsDefault = false;
                            newAction.IsTemporary = true;
                            newAction.IsPrivate = importProfile.References[WAFramework.Semantics.RUN][0].IsPrivate;
                            newAction.Creator = importProfile.References[WAFramework.Semantics.RUN][0].Creator;
                            newAction.Id = Guid.NewGuid();

                            importProfile.References[WAFramework.Semantics.RUN][0].AddReference(WAFramework.Semantics.ACTION, newAction);
                        }
                        (importProfile.References[WAFramework.Semantics.RUN][0].References[WAFramework.Semantics.ACTION][0] as ActionComponent.ActionPreset).ExecutionIndex = executionOrder++;
                    }


                    // Each MAPI preset, then each SMTP preset, then each delete preset gets the
                    // next index through its first ACTION reference.
                    if (importProfile.References.ContainsKey(WAFramework.Semantics.MAPI))
                    {
                        foreach (WAFramework.Preset preset in importProfile.References[WAFramework.Semantics.MAPI])
                        {
                            (((preset as EmailMapiComponent.EmailMapiPreset).References[WAFramework.Semantics.ACTION][0] as ActionComponent.ActionPreset)).ExecutionIndex = executionOrder++;
                        }
                    }

                    if (importProfile.References.ContainsKey(WAFramework.Semantics.SMTP))
                    {
                        foreach (WAFramework.Preset preset in importProfile.References[WAFramework.Semantics.SMTP])
                        {
                            (((preset as EmailSmtpComponent.EmailSmtpPreset).References[WAFramework.Semantics.ACTION][0] as ActionComponent.ActionPreset)).ExecutionIndex = executionOrder++;
                        }
                    }

                    if (importProfile.References.ContainsKey(WAFramework.Semantics.DELETE))
                    {
                        foreach (WAFramework.Preset preset in importProfile.References[WAFramework.Semantics.DELETE])
                        {
                            (((preset as AfterSaveDeleteComponent.AfterSaveDeletePreset).References[WAFramework.Semantics.ACTION][0] as ActionComponent.ActionPreset)).ExecutionIndex = executionOrder++;
                        }
                    }

                    // The numbered profile is saved through SavePresetOldDateTime with
                    // DateTime.MinValue, which ends the work for this section before the loop
                    // moves to the next.
                    NovaUtil.Instance.SavePresetOldDateTime(importProfile, null, null, true, DateTime.MinValue);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the stack trace and the profile being read
                // at the time are not, and the method then returns normally.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ReadProfiles: Error - " + ex.Message);
            }
        }
    }
}
