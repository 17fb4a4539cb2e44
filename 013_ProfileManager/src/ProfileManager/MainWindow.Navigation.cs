/*
 * Handles the window's navigation and edit flow between preset components: the back, next and
 * breadcrumb controls move the shared state machine, while cancel and reset-default reload or
 * discard the preset being edited. The fields _addedNew and _changed track whether the selected
 * preset is new or modified, and IsAppLoading is raised around programmatic changes and then
 * restored. SetGuiHandlers must run before the handlers here, because they reach each component's
 * page through NovaUtil.Instance.Views[...].GuiHandler for the current state's component. OAuth
 * token files in a per-user Tokens folder are saved into a preset or deleted when an edit ends,
 * and HideUnnecessaryTabs hides profile tabs whose features are all unlicensed or hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using WAFramework;
using NovaUtils = ServiceClient.Utils;
using ProfileManager.Pages;
using NovaPDFComponent;
using CustomControls;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.LinksComponentNamespace;
using NovaPDFComponent.EmailMapiComponentNamespace;
using NovaPDFComponent.EmailOutlookComponentNamespace;
using NovaPDFComponent.EmailOAuthComponentNamespace;
using NovaPDFComponent.EmailSmtpComponentNamespace;
using NovaPDFComponent.AdvancedOptionsComponentNamespace;
using NovaPDFComponent.AfterSaveActionComponentNamespace;
using NovaPDFComponent.AfterSaveCopyComponentNamespace;
using NovaPDFComponent.AfterSaveDeleteComponentNamespace;
using NovaPDFComponent.OpenViewerComponentNamespace;
using NovaPDFComponent.FTPComponentNamespace;
using NovaPDFComponent.SFTPComponentNamespace;
using NovaPDFComponent.BookmarksComponentNamespace;
using NovaPDFComponent.ContentCompressionComponentNamespace;
using NovaPDFComponent.DocumentInfoComponentNamespace;
using NovaPDFComponent.FontsComponentNamespace;
using NovaPDFComponent.ImageConversionComponentNamespace;
using NovaPDFComponent.ImageDownsamplingComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SaveOptionsComponentNamespace;
using NovaPDFComponent.SecurityComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFComponent.ViewerOptionsComponentNamespace;
using NovaPDFComponent.DocumentRightsComponentNamespace;
using NovaPDFComponent.MergeComponentNamespace;
using NovaPDFComponent.MetadataComponentNamespace;
using NovaPDFComponent.SaveRulesComponentNamespace;
using NovaPDFComponent.UserTagsComponentNamespace;
using LayoutEditor;
using NovaPDFUtils.BreadcrumbDefinition;
using Telemetry;
using NovaPDFUtils;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        #region Event Handlers

        /// <summary>
        /// Handler for Cancel Button Click, it cancels the action and resets button states
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears any pending layout-editor operation first, so the reload below does not run
            // in the middle of a half-finished drag or edit.
            LayoutEditor.LayoutEditorControl.Operation = OperationType.None;
            // Only the first selected item is used; tempPreset is null when nothing is selected.
            Preset tempPreset = PresetListBox.SelectedItems.Count > 0 ? PresetListBox.SelectedItems[0] as Preset : null;
            MainWindowViewModel model = this.DataContext as MainWindowViewModel;

            // An existing preset is reverted by reloading it from storage, while a newly added one
            // that was never saved is dropped from the list.
            if (!_addedNew)
            {
                if (PresetListBox.SelectedItems.Count > 0)
                {
                    // Removing the edited instance and adding the freshly loaded one replaces the
                    // in-memory copy that holds the unsaved edits, so the list and the page show
                    // stored values again.
                    model.PresetList.Remove(tempPreset);
                    // LoadPreset reads the preset again by its Id; the two false flags are passed
                    // through unchanged to NovaUtil.
                    tempPreset = NovaUtil.Instance.LoadPreset(tempPreset.Id, false, false);
                    model.PresetList.Add(tempPreset);
                    PresetListBox.SelectedItem = tempPreset;
                    // Pushes the reloaded preset into the page of the component the state machine
                    // is on, so the controls show the reverted values.
                    NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SetPreset(tempPreset, true);
                    // StateSelected runs only after the page holds the reloaded preset, so the
                    // selected-state buttons apply to stored data.
                    StateSelected();
                    _addedNew = false;
                    _changed = false;
                }
            }
            else
            {
                // Both flags are cleared before UnselectAll, so any selection-change handling it
                // triggers does not see the unsaved preset as still pending.
                _changed = false;
                _addedNew = false;
                PresetListBox.UnselectAll();
                // Removes the unsaved new preset; this relies on tempPreset still being the item
                // that was selected when the handler started.
                model.PresetList.Remove(tempPreset);

                // The page's SemanticPath picks which default preset fits the current context, so
                // the page shows defaults instead of a deleted preset.
                string path = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SemanticPath;
                NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SetPreset(NovaUtil.GetDefaultContextualPreset(path), true);
                StateReadOnly();
                // The layout editor and actions page lists are refreshed because they may still
                // show entries from the discarded preset.
                LayoutEditor.LayoutEditorControl.ListsRefresher.Refresh();
                ActionsPage.ListsRefresher.Refresh();
                StateUnselected();
                _addedNew = false;
                _changed = false;
            }

            // Runs for both branches, after the preset list and the page have already been
            // reverted.
            controlsManagement.CancelHandler.Cancel(this);

            // false means temporary token files are only deleted and never saved into a preset,
            // because the edit is being discarded.
            TryDeleteTemporaryTokens(false);

            _changed = false;

            // Pending layout-editor actions are cleared last, after the page has already been
            // switched to the reverted or default preset.
            LayoutEditor.LayoutEditorControl.ActionsCleaner.ClearActions();
        }

        /// <summary>
        /// Tries to delete the files for the temporary tokens
        /// </summary>
        private void TryDeleteTemporaryTokens(bool save)
        {
            // Builds the Tokens folder under the user's roaming application-data folder, split by
            // major version, OEM id and the host_port pair, so each server connection keeps its
            // own token files.
            string guidPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Softland\novaPDF " + App.MajorVersion + @"\" + App.OEMID + @"\" + App.Host + "_" + App.Port + @"\Tokens\";
            if (Directory.Exists(guidPath))
            {
                // Directory.GetFiles returns full paths, so each token below is a full file path
                // and the string searches run on the whole path.
                foreach (string token in Directory.GetFiles(guidPath))
                {
                    // Each file is handled in its own try, so one unreadable or badly named file
                    // does not stop the cleanup of the rest.
                    try
                    {
                        // Only temporary OAuth2 token-response files are handled here: the name
                        // holds the TokenResponse- prefix and ends in _temp.
                        if (token.Contains("Google.Apis.Auth.OAuth2.Responses.TokenResponse-") && token.EndsWith("_temp"))
                        {
                            // 14 is the length of "TokenResponse-", so the guid is the text
                            // between that prefix and "_temp". Example: prefix at index 40 gives a
                            // start of 54; "_temp" at 90 gives a length of 36, one GUID in D
                            // format.
                            string guid = token.Substring(token.IndexOf("TokenResponse-") + 14, token.LastIndexOf("_temp") - token.IndexOf("TokenResponse-") - 14);
                            // Removes the companion text file named after the same guid with a
                            // _temp.txt suffix, if it is there.
                            if (File.Exists(guidPath + guid + "_temp.txt"))
                            {
                                File.Delete(guidPath + guid + "_temp.txt");
                            }

                            // When saving, the temporary token is copied into permanent storage
                            // for the preset before the file is removed.
                            if (save)
                            {
                                StreamReader reader = new StreamReader(token);
                                // The token file is read as a flat JSON object of string keys and
                                // values; the access_token and refresh_token entries must both be
                                // present.
                                var body = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
                                // Guid.Parse throws if the extracted text is not a GUID; the catch
                                // then skips this file, and the File.Delete below is not reached.
                                NovaUtil.Instance.SavePresetTokens(Guid.Parse(guid), body["access_token"], body["refresh_token"]);
                                reader.Close();
                            }

                            // The temporary token file is removed whether or not it was saved,
                            // unless an earlier step in this block threw.
                            File.Delete(token);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Tries to delete the files for the temporary tokens
        /// </summary>
        /// <param name="profileGuid">The profile guid</param>
        private void TryDeleteTemporaryTokens(Guid profileGuid)
        {
            // Same per-connection Tokens folder as the overload above; this overload removes every
            // token file of one profile instead of temporary ones.
            string guidPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Softland\novaPDF " + App.MajorVersion + @"\" + App.OEMID + @"\" + App.Host + "_" + App.Port + @"\Tokens\";
            if (Directory.Exists(guidPath))
            {
                foreach (string token in Directory.GetFiles(guidPath))
                {
                    try
                    {
                        // Matches both temporary and saved token-response files, because no _temp
                        // suffix is required here.
                        if (token.Contains("Google.Apis.Auth.OAuth2.Responses.TokenResponse-"))
                        {
                            // Takes everything after "TokenResponse-" (14 characters) to the end
                            // of the path, so a temporary file yields "<guid>_temp" and a saved
                            // one just "<guid>".
                            string guid = token.Substring(token.IndexOf("TokenResponse-") + 14, token.Length - token.IndexOf("TokenResponse-") - 14);
                            // StartsWith lets both "<guid>" and "<guid>_temp" match the profile
                            // guid, which is formatted in D form (hyphens, no braces).
                            if (guid.StartsWith(profileGuid.ToString("D").Replace("{", "").Replace("}", "")))
                            {
                                // The companion file name is the extracted text plus .txt, so a
                                // temporary token removes "<guid>_temp.txt" and a saved one
                                // "<guid>.txt".
                                if (File.Exists(guidPath + guid + ".txt"))
                                {
                                    File.Delete(guidPath + guid + ".txt");
                                }

                                // Deleted inside the try, so a locked file is skipped silently and
                                // the loop moves on to the next one.
                                File.Delete(token);
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Handler for Back Button Click
        /// </summary>
        /// <param name="sender">Object which triggered the event</param>
        /// <param name="e">Arguments about the event</param>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // IsAppLoading is raised while the save check and the state change run, and is then
            // set to false rather than restored to its earlier value.
            IsAppLoading = true;
            // CheckForSaving decides whether leaving the current preset may go ahead; when it
            // returns false the state machine is not moved.
            if (CheckForSaving(PresetListBox.SelectedItem as Preset, PresetListBox))
            {
                NovaStateMachine.Instance.Back();
            }
            IsAppLoading = false;
        }

        /// <summary>
        /// Handler for Next Button Click
        /// </summary>
        /// <param name="sender">Object which triggered the event</param>
        /// <param name="e">Arguments about the event</param>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as BackButton_Click, but it moves the state machine forward.
            IsAppLoading = true;
            if (CheckForSaving(PresetListBox.SelectedItem as Preset, PresetListBox))
            {
                NovaStateMachine.Instance.Next();
            }
            IsAppLoading = false;
        }

        /// <summary>
        /// Handler for selected Bread Crumb Change, it moves to a new state
        /// </summary>
        /// <param name="sender">Object which triggered the event</param>
        /// <param name="e">Arguments about the event</param>
        private void breadcrumb_SelectedBreadcrumbChanged(object sender, RoutedEventArgs e)
        {
            // Any exception during the jump is only logged, so a bad breadcrumb selection leaves
            // the window on its current state.
            try
            {
                // The crumb's Data is the NovaCrumb that carries the component to jump to.
                NovaCrumb selectedCrumb = (sender as BreadcrumbBar).SelectedBreadcrumb.Data as NovaCrumb;

                // _shouldJump is false only right after SelectCrumb changes the path in code; that
                // change then updates the bar without jumping.
                if (_shouldJump)
                {
                    BreadcrumbItem currentBreadcrumb = (sender as BreadcrumbBar).SelectedBreadcrumb;
                    string path = string.Empty;

                    // Walks from the selected crumb up to the root and builds the semantic path
                    // from the root down, prepending one segment per level.
                    while (currentBreadcrumb != null)
                    {
                        foreach (KeyValuePair<Guid, NovaView> pair in NovaUtil.Instance.Views)
                        {
                            // A crumb maps to the first view whose crumb name equals its
                            // TraceValue, ignoring case; a level with no matching view adds no
                            // segment.
                            if (pair.Value.Crumb != null && pair.Value.Crumb.Name.ToLower().Equals(currentBreadcrumb.TraceValue.ToLower()))
                            {
                                // Prepending means a child selected under the root gives "/<root
                                // semantic name>/<child semantic name>".
                                path = @"/" + pair.Value.Crumb.SemanticName + path;
                                break;
                            }
                        }

                        currentBreadcrumb = currentBreadcrumb.ParentBreadcrumbItem;
                    }

                    // Paths under the Content node are redirected to the root profile page unless
                    // they are under ContentCompression, which is jumped to directly.
                    if (!path.Contains(App._resources["Content"].ToString()) || path.Contains(App._resources["ContentCompression"] as String))
                    {
                        // Substring(1) drops the leading "/" before passing the semantic path to
                        // the state machine.
                        NovaStateMachine.Instance.Jump(selectedCrumb.Component, path.Substring(1));
                    }
                    else
                    {
                        // Jumps to the root crumb's component with the Profile path and selects
                        // the matching crumb without starting another jump.
                        NovaStateMachine.Instance.Jump((((sender as BreadcrumbBar).RootItem.Data as NovaCrumb).Component), @"Profile\");
                        SelectCrumb(@"Profile\");
                    }

                    // The empty-list hint reads "create new profile" only when the built path is
                    // exactly "/profile"; every other path shows the preset wording.
                    if (path.Equals("/profile"))
                        EmptyPresetListLabel.Content = App._resources["CreateNewProfile"].ToString();
                    else
                        EmptyPresetListLabel.Content = App._resources["CreateNewPreset"].ToString();
                }

                // Set back to true even after a suppressed jump, so the next user selection jumps
                // again.
                _shouldJump = true;
                // Marks the event as handled so it does not travel any further.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Errors are written to the client log with this file's name and line number,
                // taken from a new StackFrame.
                NovaUtils.WriteLog(
                    App.LogMonitor.LogModules,
                    App.LogMonitor.ModuleID,
                    App.LogMonitor.IsEnabled,
                    NovaUtils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(),
                    @"ERROR", @"breadcrumb_SelectedBreadcrumbChanged: Error - " + ex.Message);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Scroll the current preset page up.
        /// </summary>
        /// <param name="preset">The current preset.</param>
        public void ScrollUp(Preset preset)
        {
            // Saves the loading flag so it can be put back as it was; raising it pauses bindings
            // while tabs are switched in code.
            bool oldValue = IsAppLoading;
            IsAppLoading = true;

            ScrollViewer scroller = null;

            // Remains -1 when the selected management tab has no inner tab control, so there is no
            // inner tab to restore afterwards.
            int selectedTab = -1;
            // A management tab holds either a Border wrapping a ScrollViewer, or a ProfilePages
            // control with its own inner tab control.
            if ((ManagementTabControl.SelectedItem as TabItem).Content is Border)
            {
                scroller = ((ManagementTabControl.SelectedItem as TabItem).Content as Border).Child as ScrollViewer;
            }
            else
            {
                TabControl pageTabControl = ((ManagementTabControl.SelectedItem as TabItem).Content as ProfilePages).ProfileTabControl;
                selectedTab = pageTabControl.SelectedIndex;
                // The first inner tab is selected so that its ScrollViewer can be reached; the
                // earlier index is kept for restoring.
                pageTabControl.SelectedIndex = 0;

                scroller = (pageTabControl.SelectedItem as TabItem).Content as ScrollViewer;
            }

            if (scroller != null)
            {
                // Scrolls to the top and then focuses the name box with its text selected, so the
                // name can be typed at once.
                scroller.ScrollToHome();

                // Searches the scroller's visual children for the element named "NameBox"; when
                // none is found nothing is focused.
                DependencyObject nameBox = Util.TryFindFirstChildByName(scroller, "NameBox");

                if (nameBox != null)
                {
                    (nameBox as TextBox).SelectAll();
                    (nameBox as FrameworkElement).Focus();
                }
            }

            // The inner tab is restored only when it was past the first one and the preset is not
            // a profile preset; profile presets stay on the first tab.
            if (selectedTab > 0 && !(preset is NovaProfilePreset))
            {
                ((ManagementTabControl.SelectedItem as TabItem).Content as ProfilePages).ProfileTabControl.SelectedIndex = selectedTab;
            }

            // Restores the caller's loading state instead of forcing it to false, so calls nested
            // inside another loading section keep bindings paused.
            IsAppLoading = oldValue;
        }


        /// <summary>
        /// Refreshes the preset list
        /// </summary>
        /// <param name="selectedPreset">Preset to select after refresh</param>
        public void RefreshPresetList(Preset selectedPreset)
        {
            // Same save-and-restore of IsAppLoading as ScrollUp; the restore comes after the
            // catch, so it also runs when the refresh fails.
            bool oldValue = IsAppLoading;
            IsAppLoading = true;
            try
            {
                MainWindowViewModel model = this.DataContext as MainWindowViewModel;

                // The refresh is logged before and after, so its duration and any hang can be seen
                // in the client log.
                NovaUtils.WriteLog(
                App.LogMonitor.LogModules,
                App.LogMonitor.ModuleID,
                App.LogMonitor.IsEnabled,
                NovaUtils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()),
                new StackFrame(true).GetFileLineNumber(),
                @"INFO", @"RefreshPresetList: before refreshing all presets");

                // get presets
                NovaUtil.RefreshPresetCollection(model.PresetList, NovaStateMachine.Instance.CurrentState.Component, false, null);

                // Logged only after RefreshPresetCollection has returned without throwing.
                NovaUtils.WriteLog(
                App.LogMonitor.LogModules,
                App.LogMonitor.ModuleID,
                App.LogMonitor.IsEnabled,
                NovaUtils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()),
                new StackFrame(true).GetFileLineNumber(),
                @"INFO", @"RefreshPresetList: after refreshing all presets");

                // The collection now holds new instances, so the matching item is looked up with
                // Util.SelectPresetInList rather than selecting the old object.
                if (selectedPreset != null)
                {
                    PresetListBox.SelectedItem = Util.SelectPresetInList(model.PresetList, selectedPreset);
                }

                // Runs after the list and selection are rebuilt; it is skipped if anything above
                // throws.
                SetActiveProfile();
            }
            catch (Exception e)
            {
                // Refresh failures are logged and not rethrown, so the window stays open with
                // whatever the list holds.
                NovaUtils.WriteLog(
                    App.LogMonitor.LogModules,
                    App.LogMonitor.ModuleID,
                    App.LogMonitor.IsEnabled,
                    NovaUtils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(),
                    @"ERROR", @"RefreshPresetList: Error - " + e.Message);
            }

            IsAppLoading = oldValue;
        }

        /// <summary>
        /// Sets all the gui handlers to the views
        /// </summary>
        public void SetGuiHandlers()
        {
            // Links each component's view, found through the component type's guid, to the page
            // control that edits its presets.
            NovaUtil novaUtil = NovaUtil.Instance;

            // set component gui handlers
            novaUtil.Views[novaUtil.ComponentGuids[typeof(NovaProfileComponent)]].GuiHandler = ManageProfilePages;
            // Every lookup uses the ComponentGuids and Views indexers, so a component type with no
            // registered guid or view makes this method throw at that line.
            novaUtil.Views[novaUtil.ComponentGuids[typeof(BordersComponent)]].GuiHandler = ManagementBordersPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(LinksComponent)]].GuiHandler = ManagementLinksPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(EmailMapiComponent)]].GuiHandler = ManagementEmailMapiPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(EmailSmtpComponent)]].GuiHandler = ManagementEmailSmtpPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(AdvancedOptionsComponent)]].GuiHandler = ManagementAdvancedOptionsPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(AfterSaveActionComponent)]].GuiHandler = ManagementAfterSaveActionPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(AfterSaveCopyComponent)]].GuiHandler = ManagementAfterSaveCopyPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(AfterSaveDeleteComponent)]].GuiHandler = ManagementAfterSaveDeletePage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(OpenViewerComponent)]].GuiHandler = ManagementOpenViewerPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(FTPComponent)]].GuiHandler = ManagementFTPPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(SFTPComponent)]].GuiHandler = ManagementSFTPPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(BookmarksComponent)]].GuiHandler = ManagementBookmarksPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(ContentCompressionComponent)]].GuiHandler = ManagementContentCompressionPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(DocumentInfoComponent)]].GuiHandler = ManagementDocumentInfoPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(FontsComponent)]].GuiHandler = ManagementFontsPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(ImageConversionComponent)]].GuiHandler = ManagementImageConversionPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(ImageDownsamplingComponent)]].GuiHandler = ManagementImageDownsamplingPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(ImageWatermarksComponent)]].GuiHandler = ManagementImageWatermarksPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(OverlaysComponent)]].GuiHandler = ManagementOverlaysPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(SaveOptionsComponent)]].GuiHandler = ManagementSaveOptionsPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(SecurityComponent)]].GuiHandler = ManagementSecurityPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(SignaturesComponent)]].GuiHandler = ManagementSignaturesPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(TextWatermarksComponent)]].GuiHandler = ManagementTextWatermarksPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(ViewerOptionsComponent)]].GuiHandler = ManagementViewerOptionsPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(DocumentRightsComponent)]].GuiHandler = ManagementDocumentRightsPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(MergeComponent)]].GuiHandler = ManagementMergePage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(MetadataComponent)]].GuiHandler = ManagementMetadataPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(SaveRulesComponent)]].GuiHandler = ManagementSaveRulesPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(UserTagsComponent)]].GuiHandler = ManagementUserTagsPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(EmailOutlookComponent)]].GuiHandler = ManagementEmailOutlookPage;
            novaUtil.Views[novaUtil.ComponentGuids[typeof(EmailOAuthComponent)]].GuiHandler = ManagementEmailOAuthPage;

            // The state machine gets this window, which it needs when Back, Next and Jump are
            // called from the handlers above.
            NovaStateMachine.Instance.MainWindow = this;

            // Changes on the actions page are routed to AddContextMenuHandler.
            ManageProfilePages.ActionsPage.ChangedValueHandler = AddContextMenuHandler;
        }

        /// <summary>
        /// Check if his is on edit mode or not
        /// </summary>
        public void CheckEditMode()
        {
            // A new or modified preset clears the list selection.
            if (_addedNew || _changed)
            {
                PresetListBox.UnselectAll();
            }
        }

        /// <summary>
        /// Checks if the binding to the current component changed the preset requiering a save
        /// </summary>
        public void ModifyChanged()
        {
            // Any binding change marks the preset as changed and moves the window into the
            // edit-existing state.
            _changed = true;
            StateEditExisting();

            // removing loading screen if it hides 
            if (IsAppLoading)
                IsAppLoading = false;
        }

        private void ResetDefaultOption_Click(object sender, RoutedEventArgs e)
        {
            // Saves the loading flag in pauseBindings and restores it at the end, so bindings stay
            // paused while the dialog and reset run.
            bool pauseBindings = IsAppLoading;
            IsAppLoading = true;

            // null means the current user has no presets; a non-empty collection lists presets
            // that other users also use.
            Collection<String> presetsNotOwned = NovaUtil.GetPresetsUsedByOtherUsers();
            if (presetsNotOwned == null)
            {
                // With no presets for the current user there is nothing to reset, so only a notice
                // is shown, with no buttons.
                MessageBoxWindow messageBoxNoProfile = new MessageBoxWindow(MessageBoxWindow.MessageType.InformationMessage, MessageBoxWindow.BoxType.ResizableNoButtons)
                {
                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                    MessageText = App._resources["NoPresetsCurrentUser"] as String,
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = this.Icon
                };

                messageBoxNoProfile.ShowDialog();
            }
            else
            {
                MessageBoxWindow messageBox;
                // The confirmation text warns when presets used by other users exist, and uses the
                // plain question otherwise.
                if (presetsNotOwned != null && presetsNotOwned.Count > 0)
                {
                    messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.InformationMessage, MessageBoxWindow.BoxType.ResizableYesNo)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["RemoveDefaultQuestionWithWarning"] as String
                    };
                }
                else
                {
                    messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.InformationMessage, MessageBoxWindow.BoxType.ResizableYesNo)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["RemoveDefaultQuestion"] as String
                    };
                }

                // The dialog is owned by this window and centred on it, sharing its icon,
                // whichever message was chosen.
                messageBox.Owner = this;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.Icon = this.Icon;

                messageBox.ShowDialog();

                // Defaults are reset only on an explicit Yes; closing the dialog any other way
                // leaves everything as it was.
                if (messageBox.Result == MessageBoxWindow.ActualResult.Yes)
                {
                    // The collection of presets used by others is passed on so that ResetDefaults
                    // can take them into account.
                    NovaUtil.ResetDefaults(presetsNotOwned);
                    // A selected preset is reloaded through the cancel path, so the page shows
                    // values after the reset and not stale ones.
                    if (PresetListBox.SelectedItems.Count > 0)
                    {
                        try
                        {
                            // CancelButton_Click ignores its arguments, so null sender and args
                            // are passed; its exceptions are swallowed here.
                            CancelButton_Click(null, null);
                        }
                        catch { }
                    }
                }
            }

            // Puts the loading flag back as it was before the dialog, in every branch.
            IsAppLoading = pauseBindings;
        }

        /// <summary>
        /// Selects the specified crumb without jumping to it.
        /// </summary>
        /// <param name="crumb">The crumb to select.</param>
        public void SelectCrumb(string crumb)
        {
            // Clearing _shouldJump before setting Path makes the breadcrumb handler skip the jump
            // once, then re-arm itself.
            _shouldJump = false;
            breadcrumb.Path = crumb;
        }

        /// <summary>
        /// Hides the tabs whose features are not licensed or are hidden
        /// </summary>
        public void HideUnnecessaryTabs()
        {
            //LicenseCheck
            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfBookmarks"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.BOOKMARKS).Hidden)
            {
                ((UIElement)ManageProfilePages.BookmarksPage).Visibility = Visibility.Hidden;
                // A tab is hidden by hiding its page and collapsing its tab header, so it takes no
                // space in the tab strip.
                ManageProfilePages.Bookmarks.Visibility = Visibility.Collapsed;
            }

            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfBookmarks"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.DOCUMENT_INFO).Hidden)
            {
                if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfXMPMetadata"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.METADATA).Hidden)
                {
                    if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfXMPMetadata"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.COPYRIGHT).Hidden)
                    {
                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfViewerOptions"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.VIEWER_OPTION).Hidden)
                        {
                            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfExtraViewerOptions"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.VIEWER_OPTION).Hidden)
                            {
                                ((UIElement)ManageProfilePages.DocumentPage).Visibility = Visibility.Hidden;
                                // Reached only when every nested condition above is true, so any
                                // one licensed and visible feature keeps the Document tab.
                                ManageProfilePages.Document.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }

            // Each feature is off when its license flag is false or its semantic node under the
            // profile is marked hidden.
            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfFonts"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.FONT).Hidden)
            {
                ((UIElement)ManageProfilePages.FontsPage).Visibility = Visibility.Hidden;
                ManageProfilePages.Fonts.Visibility = Visibility.Collapsed;
            }

            // The Graphics tab is hidden only when image conversion, downsampling and content
            // compression are all off.
            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfConvertGraphics"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.IMAGE_CONVERSION).Hidden)
            {
                if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfDownsampleGraphics"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.IMAGE_DOWNSAMPLING).Hidden)
                {
                    if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfCompressGraphics"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.CONTENT_COMPRESSION).Hidden)
                    {
                        ((UIElement)ManageProfilePages.GraphicsPage).Visibility = Visibility.Hidden;
                        ManageProfilePages.Graphics.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // The Other tab is hidden only when links, user tags, save rules and advanced options
            // are all off.
            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfLinks"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.LINK).Hidden)
            {
                if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfUserTokens"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.USER_TAGS).Hidden)
                {
                    if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSaveRules"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.SAVE_RULES).Hidden)
                    {
                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAdvanced"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.ADVANCED_OPTION).Hidden)
                        {
                            ((UIElement)ManageProfilePages.OtherPage).Visibility = Visibility.Hidden;
                            ManageProfilePages.Other.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }

            // The Security tab depends on a single feature, so it needs no nesting.
            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSecurity"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.SECURITY).Hidden)
            {
                ((UIElement)ManageProfilePages.SecurityPage).Visibility = Visibility.Hidden;
                ManageProfilePages.Security.Visibility = Visibility.Collapsed;
            }

            // The OAuth license entry may be missing; in that case it counts as licensed, and only
            // the email license and the OAuth node decide.
            bool pdfEmailOAUTH = true;
            if (NovaUtil.Instance.LicenseFeatures.ContainsKey(NovaUtil.Instance.Codes.featuresCodes["pdfEmailOAUTH"]))
            {
                pdfEmailOAUTH = NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmailOAUTH"]];
            }

            // The Actions tab is hidden only when every after-save action, email method, FTP and
            // SFTP is off; email methods also need the general pdfEmail license.
            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveAction"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.OPEN).Hidden)
            {
                if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveActionExtra"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.RUN).Hidden)
                {
                    if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveCommand"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.COPY).Hidden)
                    {
                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfAfterSaveCommand"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.DELETE).Hidden)
                        {
                            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSendEmailMapi"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.MAPI).Hidden)
                            {
                                if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSmtp"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.SMTP).Hidden)
                                {
                                    if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmailOutlook"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.OUTLOOK).Hidden)
                                    {
                                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfEmail"]] || !pdfEmailOAUTH || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.OAUTH).Hidden)
                                        {
                                            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfFTP"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.FTP).Hidden)
                                            {
                                                if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSFTP"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.SFTP).Hidden)
                                                {
                                                    ((UIElement)ManageProfilePages.ActionsPage).Visibility = Visibility.Hidden;
                                                    ManageProfilePages.Actions.Visibility = Visibility.Collapsed;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The Layout tab is hidden only when text watermarks, image watermarks, overlays and
            // signatures are all off.
            if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfTextWatermarks"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.TEXT_WATERMARK).Hidden)
            {
                if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfImageWatermarks"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.IMAGE_WATERMARK).Hidden)
                {
                    if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfOverlay"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.OVERLAY).Hidden)
                    {
                        if (!NovaUtil.Instance.LicenseFeatures[NovaUtil.Instance.Codes.featuresCodes["pdfSignatures"]] || NovaUtil.Instance.GetSemanticNode(Semantics.PROFILE + "/" + Semantics.SIGNATURE).Hidden)
                        {
                            ((UIElement)ManageProfilePages.LayoutEditor).Visibility = Visibility.Hidden;
                            ManageProfilePages.Layout.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
