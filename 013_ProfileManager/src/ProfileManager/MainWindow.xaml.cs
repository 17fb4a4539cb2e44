/*
 * Manages the preset list of the main window: it deletes the selected preset, moves the selection
 * by mouse and keyboard, loads each newly selected preset into the editor of the current
 * component, and asks whether to save unsaved edits before the selection moves. The mouse and key
 * handlers send every move through CheckForSaving, which can save, discard or cancel, and they
 * change PresetListBox's selection only when it returns true. That change raises
 * PresetList_SelectionChanged, which reloads the preset, hands it to the GuiHandler of the state
 * machine's current component, and puts the window into the selected or read-only state according
 * to the user's rights. The handlers share the _changed and _addedNew flags and the static
 * IsAppLoading flag. Each handler raises IsAppLoading while it runs and then restores the value it
 * found.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Telemetry;
using NovaPDFUtils;
using System.Resources;
using Microsoft.Win32;
using WAFramework;
using CustomControls;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;


namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, IAppData
    {
        #region Button events
        /// <summary>
        /// Deletes the selected preset after checking rights and asking for confirmation. The path
        /// taken depends on the preset: a public root preset that printers use as their active
        /// profile, a root preset that is the local active profile in the registry, or an ordinary
        /// preset that other presets may use. Each successful path removes the preset from
        /// PresetList, broadcasts a save message, shows the component's default preset read-only
        /// and sets refreshPresetList.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click does nothing; with several items selected only
            // SelectedItem, the first of them, is acted on.
            if (PresetListBox.SelectedItems.Count > 0)
            {
                Preset selectedItem = PresetListBox.SelectedItem as Preset;
                // The index is kept from before the removal so that the item sliding into the same
                // slot can be selected afterwards; deleting item 2 of 5 selects the new item 2.
                int index = PresetListBox.SelectedIndex;
                // Set only when a preset was really removed; at the end it gates both the
                // reselection and the cleanup of temporary tokens.
                bool refreshPresetList = false;

                // In vendor mode only the vendor's default preset is protected here; other vendor
                // presets fall through to the normal delete paths.
                if (App.VendorMode == true && selectedItem.Creator == PresetCreator.Vendor && selectedItem.IsDefault == true)
                {
                    //unable to delete vendor default preset
                    MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok)
                    { MessageCaption = App._resources["MainWindowTitle"].ToString(), MessageText = App._resources["DeleteVendorDefault"] as string, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                      Icon = this.Icon };
                    messageBox.ShowDialog();
                }
                else if (NovaUtil.Instance.AdminMode == true && selectedItem.Creator == PresetCreator.Vendor && App.VendorMode == false)
                {
                    //unable to delete vnedor defaults in admin mode
                    MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok)
                    { MessageCaption = App._resources["MainWindowTitle"].ToString(), MessageText = App._resources["DeleteMessageOnDefault"] as string, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                      Icon = this.Icon };
                    messageBox.ShowDialog();
                }
                else
                {
                    // A non-admin may delete only private presets that are not defaults. This
                    // branch returns at once, so SetActiveProfile and the reselection below are
                    // skipped.
                    if (NovaUtil.Instance.AdminMode == false)
                        if (selectedItem.IsDefault == true || selectedItem.IsPrivate == false)
                        {
                            //unable to delete default public preset in normal user (non admin)
                            MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok)
                            { MessageCaption = App._resources["MainWindowTitle"].ToString(), MessageText = App._resources["DeleteMessageOnDefault"] as string, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                              Icon = this.Icon };
                            messageBox.ShowDialog();

                            //done
                            return;
                        }

                    MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
                    // A non-null collection sends a public root preset down the active-profile
                    // path below; a null one sends it on to the local registry check.
                    Collection<string> printers = NovaUtil.GetPrintersWhereActiveProfile(selectedItem.Id.ToString());

                    // Public root preset with printers using it: the printers need a new active
                    // profile before the preset can go.
                    if (selectedItem.IsRoot == true && selectedItem.IsPrivate == false && printers != null)
                    {
                        // When the count from GetProfilesCount is zero, a plain OK/Cancel
                        // confirmation is shown. Otherwise ActiveProfileDeleteWindow lets the user
                        // choose a replacement from the other presets.
                        if (NovaUtil.GetProfilesCount(selectedItem.Id, true) == 0)
                        {
                            if (new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.OkCancel)
                            { MessageCaption = App._resources["MainWindowTitle"].ToString(), MessageText = App._resources["ConfirmDeleteActiveProfileMessage"] as string, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                              Icon = this.Icon }.ShowDialog() == true)
                            {
                                //remove preset
                                NovaUtil.UpdatePrintersPublicActiveProfile(printers, null);
                                // The preset's own id is passed as the replacement, so no other
                                // preset is substituted; the printers were pointed at null on the
                                // line above.
                                NovaUtil.RemoveAndReplacePreset(selectedItem.Id, selectedItem.Id);

                                //remove preset from list
                                viewModel.PresetList.Remove(selectedItem);

                                //reset preset
                                this.StateUnselected();

                                //apply changes
                                NovaUtil.Instance.BroadcastSaveMessage();

                                // With the preset gone, the editor of the current component is
                                // given the default preset for its semantic path and the window
                                // goes read-only, so nothing editable refers to the deleted
                                // preset.
                                string semanticPath = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SemanticPath;
                                NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler
                                    .SetPreset(NovaUtil.GetDefaultContextualPreset(semanticPath), true);
                                this.StateReadOnly();

                                // Actions pending in the layout editor are cleared on every
                                // successful delete path.
                                LayoutEditor.LayoutEditorControl.ActionsCleaner.ClearActions();

                                refreshPresetList = true;
                            }
                        }
                        else
                        {
                            //get a list with available presets
                            ObservableCollection<ServiceClient.WAFService.Preset> availablePresets = new ObservableCollection<ServiceClient.WAFService.Preset>();
                            // The preset being deleted is left out, so it cannot be offered as its
                            // own replacement.
                            foreach (ServiceClient.WAFService.Preset preset in NovaUtil.GetProfiles(true))
                                if (preset.Id != selectedItem.Id)
                                    availablePresets.Add(preset);

                            // show confirmation message
                            ActiveProfileDeleteWindow messageBox =
                                new ActiveProfileDeleteWindow(printers, selectedItem.Id.ToString(), availablePresets, this.Icon, true)
                            { Title = App._resources["MainWindowTitle"].ToString(), Owner = this, Icon = this.Icon, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                            // The dialog is registered with controlsManagement. Each outcome then
                            // has to end with SaveHandler.Save or CancelHandler.Cancel on the same
                            // window, as both branches below do.
                            controlsManagement.AddWindowEventHandlers(messageBox, false);

                            // Only a confirmed dialog removes anything; cancelling leaves the
                            // preset, the list and refreshPresetList unchanged.
                            if (messageBox.ShowDialog() == true)
                            {
                                //remove and replace preset
                                NovaUtil.RemoveAndReplacePreset(selectedItem.Id, selectedItem.Id);

                                //remove preset from list
                                viewModel.PresetList.Remove(selectedItem);

                                //reset preset
                                this.StateUnselected();

                                //apply changes
                                NovaUtil.Instance.BroadcastSaveMessage();

                                string semanticPath = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SemanticPath;
                                NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler
                                    .SetPreset(NovaUtil.GetDefaultContextualPreset(semanticPath), true);
                                this.StateReadOnly();

                                LayoutEditor.LayoutEditorControl.ActionsCleaner.ClearActions();

                                refreshPresetList = true;

                                //done
                                controlsManagement.SaveHandler.Save(messageBox);
                            }
                            else controlsManagement.CancelHandler.Cancel(messageBox);
                        }
                    }
                    else
                    {
                        //get active profile for local printer
                        string profileRegistryPath =
                            String.Format("SOFTWARE\\Prilaria\\novaPDF {0}\\{1}\\{2}", App.MajorVersion, App.OEMID, App.RemotePrinterName.Replace('\\',','));

                        // The key lies under HKEY_CURRENT_USER and its path is built from the
                        // major version, the OEM id and the remote printer name. Backslashes in
                        // the printer name become commas because a backslash would add a registry
                        // level; for example, two leading backslashes before a server name turn
                        // into two commas.
                        RegistryKey profileKey = Registry.CurrentUser.OpenSubKey(profileRegistryPath);
                        // Stays null when the key or its ActiveProfileGUID value is missing. The
                        // empty catch takes the exception from calling ToString on an absent
                        // value.
                        string dummyProfileId = null;
                        try
                        {
                            dummyProfileId = profileKey != null ? profileKey.GetValue("ActiveProfileGUID").ToString() : null;
                        }
                        catch { }

                        //get active profile for all virtual printers
                        if (selectedItem.IsRoot == true && printers == null && !String.IsNullOrEmpty(dummyProfileId) && dummyProfileId.ToLower() == "{" + selectedItem.Id.ToString().ToLower() + "}")
                        {
                            // Reached only for a root preset with no public printers whose id,
                            // wrapped in braces and lower-cased, equals the GUID stored as the
                            // local active profile; "{ABC}" in the registry matches id "abc".
                            // GetProfilesCount is called with false here, the non-public
                            // counterpart of the public branch.
                            if (NovaUtil.GetProfilesCount(selectedItem.Id, false) == 0)
                            {
                                if (new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.OkCancel)
                                { MessageCaption = App._resources["MainWindowTitle"].ToString(), MessageText = App._resources["ConfirmDeleteActiveProfileMessage"] as string, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                  Icon = this.Icon }.ShowDialog() == true)
                                {
                                    //remove and replace preset
                                    NovaUtil.RemoveAndReplacePreset(selectedItem.Id, selectedItem.Id);

                                    //remove preset from list
                                    viewModel.PresetList.Remove(selectedItem);

                                    //reset preset
                                    this.StateUnselected();

                                    //apply changes
                                    //notify all printers that preset was deleted
                                    NovaUtil.Instance.BroadcastSaveMessage();

                                    // Same reset sequence as the public path. Afterwards the
                                    // registry's local active profile is cleared and the change is
                                    // broadcast, so printers stop pointing at the deleted id.
                                    string semanticPath = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SemanticPath;
                                    NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SetPreset(NovaUtil.GetDefaultContextualPreset(semanticPath), true);
                                    this.StateReadOnly();

                                    LayoutEditor.LayoutEditorControl.ActionsCleaner.ClearActions();

                                    //set new active profile in registry
                                    NovaUtil.ReplaceLocalActiveProfile("");

                                    //notify all printers that active profile changed
                                    NovaUtil.Instance.BroadcastChangedActiveMessage();

                                    //done
                                    refreshPresetList = true;
                                }
                            }
                            else
                            {
                                //get a list with available user presets
                                ObservableCollection<ServiceClient.WAFService.Preset> availablePresets = new ObservableCollection<ServiceClient.WAFService.Preset>();
                                // Candidates come from GetProfiles(false) and leave out the preset
                                // being deleted.
                                foreach (ServiceClient.WAFService.Preset preset in NovaUtil.GetProfiles(false))
                                    if (preset.Id != selectedItem.Id)
                                        availablePresets.Add(preset);

                                // show confirmation message
                                ActiveProfileDeleteWindow messageBox =
                                    new ActiveProfileDeleteWindow(printers, selectedItem.Id.ToString(), availablePresets, this.Icon, false)
                                {
                                    Title = App._resources["MainWindowTitle"].ToString(),
                                    Owner = this,
                                    Icon = this.Icon,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                                };
                                // Wired like the public dialog: the confirmed path ends in
                                // SaveHandler.Save and the cancelled one in CancelHandler.Cancel.
                                controlsManagement.AddWindowEventHandlers(messageBox, false);

                                if (messageBox.ShowDialog() == true)
                                {
                                    //remove and replace preset
                                    NovaUtil.RemoveAndReplacePreset(selectedItem.Id, selectedItem.Id);

                                    //remove preset from list
                                    viewModel.PresetList.Remove(selectedItem);

                                    //reset preset
                                    this.StateUnselected();

                                    //apply changes
                                    //notify all printers that preset was deleted
                                    NovaUtil.Instance.BroadcastSaveMessage();

                                    string semanticPath = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SemanticPath;
                                    NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SetPreset(NovaUtil.GetDefaultContextualPreset(semanticPath), true);
                                    this.StateReadOnly();

                                    LayoutEditor.LayoutEditorControl.ActionsCleaner.ClearActions();

                                    refreshPresetList = true;

                                    //done
                                    controlsManagement.SaveHandler.Save(messageBox);
                                }
                                else controlsManagement.CancelHandler.Cancel(messageBox);
                            }
                        }
                        else
                        {
                            // Every other preset goes through DeleteBox. It asks for confirmation
                            // and, when the preset is in use by types that allow it, shows a combo
                            // box for picking a replacement.
                            DeleteBox deleteBox = new DeleteBox(this.Icon) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                            // Becomes true when the preset is used by a public profile. The chosen
                            // replacement is then made public and saved before it takes the
                            // deleted preset's place.
                            bool updatePublicProfiles = false;

                            // A preset in use is treated in one of two ways. The composite types
                            // listed below (watermarks, overlays, signatures, viewer, after-save,
                            // e-mail and FTP/SFTP presets) get a "used preset" note and no
                            // replacement. All other types get a replacement list.
                            if (NovaUtil.IsPresetUsed(selectedItem.Id) == true)
                            {
                                //Can't delete composite presets that are in use
                                if (!(selectedItem is ImageWatermarksPreset) &&
                                    !(selectedItem is TextWatermarksPreset) &&
                                    !(selectedItem is OverlaysPreset) &&
                                    !(selectedItem is SignaturesPreset) &&
                                    !(selectedItem is NovaPDFComponent.OpenViewerComponentNamespace.OpenViewerPreset) &&
                                    !(selectedItem is NovaPDFComponent.AfterSaveActionComponentNamespace.AfterSaveActionPreset) &&
                                    !(selectedItem is NovaPDFComponent.AfterSaveCopyComponentNamespace.AfterSaveCopyPreset) &&
                                    !(selectedItem is NovaPDFComponent.AfterSaveDeleteComponentNamespace.AfterSaveDeletePreset) &&
                                    !(selectedItem is NovaPDFComponent.EmailMapiComponentNamespace.EmailMapiPreset) &&
                                    !(selectedItem is NovaPDFComponent.EmailSmtpComponentNamespace.EmailSmtpPreset) &&
                                    !(selectedItem is NovaPDFComponent.EmailOutlookComponentNamespace.EmailOutlookPreset) &&
                                    !(selectedItem is NovaPDFComponent.EmailOAuthComponentNamespace.EmailOAuthPreset) &&
                                    !(selectedItem is NovaPDFComponent.FTPComponentNamespace.FTPPreset) &&
                                    !(selectedItem is NovaPDFComponent.SFTPComponentNamespace.SFTPPreset))
                                {
                                    //Can't delete diff preset in use by itself
                                    foreach (Preset preset in viewModel.PresetList)
                                    if (preset != selectedItem)
                                        if (preset.Creator != PresetCreator.Vendor || !preset.IsDefault)
                                        {
                                            // The candidates are every other preset in the list
                                            // except vendor defaults; a vendor preset that is not
                                            // a default is still offered.
                                            deleteBox.PresetList.Add(preset);
                                        }

                                    // The warning text is shown so the user knows that a public
                                    // printer profile will change along with the deletion.
                                    if (NovaUtil.IsPresetUsedByPublicProfile(selectedItem.Id))
                                    {
                                        //warn user that one public printer will be updated
                                        deleteBox.WarningPrivatePublicTextBlock.Visibility = Visibility.Visible;
                                        // Read after the dialog closes, when the replacement is
                                        // saved as public.
                                        updatePublicProfiles = true;
                                    }
                                }
                                else
                                {
                                    // The UsedPreset resource text is put in front of the existing
                                    // confirmation text, and the replacement controls are hidden.
                                    deleteBox.ConfirmDeletePresetTextBlock.Text = App._resources["UsedPreset"].ToString() + ". " + deleteBox.ConfirmDeletePresetTextBlock.Text;
                                    deleteBox.ReplaceLabel.Visibility = Visibility.Collapsed;
                                    deleteBox.ReplaceComboBox.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                // A preset nobody uses needs no replacement, so the label and
                                // combo box are hidden.
                                deleteBox.ReplaceLabel.Visibility = Visibility.Collapsed;
                                deleteBox.ReplaceComboBox.Visibility = Visibility.Collapsed;
                            }

                            // Registered before ShowDialog so that the Save or Cancel handler
                            // called below can act on this box.
                            controlsManagement.AddWindowEventHandlers(deleteBox, false);
                            if (deleteBox.ShowDialog() == true)
                            {
                                // The four print task types are removed outright with
                                // RemovePreset, with no replacement step even when in use.
                                if (selectedItem is ImageWatermarksPreset || selectedItem is TextWatermarksPreset || selectedItem is OverlaysPreset || selectedItem is SignaturesPreset)
                                {
                                    //remove print task preset from card and db and files

                                    NovaUtil.RemovePreset(selectedItem.Id);

                                    //remove preset from list
                                    viewModel.PresetList.Remove(selectedItem);
                                }
                                else
                                {
                                    // When no replacement was picked, the deleted preset itself is
                                    // used, so RemoveAndReplacePreset gets the same id twice, as
                                    // on the active profile paths.
                                    Preset value = deleteBox.SelectedPreset != null ? deleteBox.SelectedPreset : selectedItem;
                                    if (updatePublicProfiles)
                                    {
                                        // The replacement is marked public and saved before the
                                        // swap so that public profiles are not switched to a
                                        // private preset.
                                        value.IsPrivate = false;
                                        NovaUtil.Instance.SavePreset(value, true);
                                    }

                                    // Swaps references from the deleted id to value.Id and then
                                    // removes the deleted preset.
                                    NovaUtil.RemoveAndReplacePreset(selectedItem.Id, value.Id);

                                    //remove preset from list
                                    viewModel.PresetList.Remove(selectedItem);
                                }

                                //reset preset
                                this.StateUnselected();

                                //apply changes
                                //notify all printers that preset was deleted
                                NovaUtil.Instance.BroadcastSaveMessage();

                                string semanticPath = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SemanticPath;
                                NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SetPreset(NovaUtil.GetDefaultContextualPreset(semanticPath), true);
                                this.StateReadOnly();

                                LayoutEditor.LayoutEditorControl.ActionsCleaner.ClearActions();

                                refreshPresetList = true;

                                //done
                                controlsManagement.SaveHandler.Save(deleteBox);
                            }
                            else controlsManagement.CancelHandler.Cancel(deleteBox);
                        }
                    }

                    //set active profile
                    SetActiveProfile();
                }

                // Reselects after a real deletion. If the old index is now past the end, the last
                // item is chosen: deleting index 4 of 5 leaves 4 items and selects index 3.
                // Setting SelectedIndex raises SelectionChanged, which loads that preset.
                if (refreshPresetList && PresetListBox.Items.Count > 0)
                {
                    // The index still fits, so the item that moved up into the deleted slot gets
                    // selected.
                    if (PresetListBox.Items.Count > index)
                        PresetListBox.SelectedIndex = index;
                    else
                        PresetListBox.SelectedIndex = PresetListBox.Items.Count - 1;
                }

                // selectedItem still holds the removed preset's id here. Temporary tokens are
                // cleaned only for root presets that were actually deleted.
                if (selectedItem.IsRoot && refreshPresetList)
                {
                    //clean temporary tokens
                    TryDeleteTemporaryTokens(selectedItem.Id);
                }
            }
        }
        #endregion

        #region Keyboard Events
        /// <summary>
        /// Moves the selection on a mouse press by hit-testing at the pointer and walking up the
        /// visual tree to the enclosing ListBoxItem. A press on an item that is not yet selected
        /// first goes through CheckForSaving, and the selection changes only when it returns true.
        /// The event is marked handled so the ListBox does not select the item by itself; the item
        /// still gets focus even if the user cancelled. Presses on the selected item or on empty
        /// space are left to the default handling.
        /// </summary>
        private void PreviewMouseDownHandler(object sender, RoutedEventArgs e)
        {
            // The earlier value is restored at the end instead of a fixed false, so a caller that
            // had already raised the flag keeps it raised.
            bool initialState = MainWindow.IsAppLoading;
            MainWindow.IsAppLoading = true;

            ListBox list = sender as ListBox;
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;

            ListBoxItem clickedListItem = Util.TryFindParentByType(VisualTreeHelper.HitTest(sender as Visual, Mouse.GetPosition(list)).VisualHit, typeof(ListBoxItem)) as ListBoxItem;
            if (clickedListItem != null && !clickedListItem.IsSelected)
            {
                // The container's DataContext is the bound Preset object.
                Preset selectedPreset = (Preset)clickedListItem.DataContext;
                // CheckForSaving may save and refresh the list. The clicked preset is therefore
                // passed through Util.SelectPresetInList together with the current
                // viewModel.PresetList before it is selected.
                if (CheckForSaving(list.SelectedItem as Preset, list))
                    PresetListBox.SelectedItem = Util.SelectPresetInList(viewModel.PresetList, selectedPreset);

                // Focus moves to the clicked item even when the save prompt was cancelled and the
                // selection stayed where it was.
                clickedListItem.Focus();
                e.Handled = true;
            }

            MainWindow.IsAppLoading = initialState;
        }

        /// <summary>
        /// Keyboard navigation for the preset list: Up and Down move by one, Page Up (Key.Prior)
        /// and Page Down (Key.Next) move by ten with clamping, and Home and End jump to the ends.
        /// Every move is gated by CheckForSaving. Each key except Tab is marked handled, so the
        /// ListBox's own key handling never runs.
        /// </summary>
        private void PreviewKeyDownHandler(object sender, RoutedEventArgs e)
        {
            bool initialState = MainWindow.IsAppLoading;
            MainWindow.IsAppLoading = true;

            KeyEventArgs keyDownArgs = e as KeyEventArgs;
            ListBox theList = sender as ListBox;

            switch (keyDownArgs.Key)
            {
                case Key.Up:
                    // At the top of the list there is nothing to move to, so no save prompt
                    // appears.
                    if (theList.SelectedIndex > 0)
                        if (CheckForSaving(theList.SelectedItem as Preset, theList))
                            PresetListBox.SelectedIndex--;
                    break;
                case Key.Prior:
                    // Already at the first item, so Page Up neither prompts nor moves.
                    if (theList.SelectedIndex != 0)
                    {
                        if (CheckForSaving(theList.SelectedItem as Preset, theList))
                        {
                            // Moves ten up when possible and clamps at zero; from index 4, 4 - 10
                            // is below 0, so the selection goes to 0, while from index 14 it goes
                            // to 4.
                            if (theList.SelectedIndex - 10 >= 0)
                                PresetListBox.SelectedIndex -= 10;
                            else
                                PresetListBox.SelectedIndex = 0;
                        }
                    }
                    break;
                case Key.Home:
                    // Home prompts only when the selection is not already first.
                    if (theList.SelectedIndex != 0)
                        if (CheckForSaving(theList.SelectedItem as Preset, theList))
                            PresetListBox.SelectedIndex = 0;
                    break;
                case Key.Down:
                    // At the last item Down does nothing and shows no prompt.
                    if (theList.SelectedIndex < theList.Items.Count - 1)
                        if (CheckForSaving(theList.SelectedItem as Preset, theList))
                            PresetListBox.SelectedIndex++;
                    break;
                case Key.Next:
                    // Already at the last item, so Page Down neither prompts nor moves.
                    if (theList.SelectedIndex != theList.Items.Count - 1)
                    {
                        if (CheckForSaving(theList.SelectedItem as Preset, theList))
                        {
                            // Moves ten down when possible and clamps at the last index; with 20
                            // items, index 15 + 10 would pass 19, so the selection goes to 19,
                            // while index 5 goes to 15.
                            if (theList.SelectedIndex + 10 <= theList.Items.Count - 1)
                                PresetListBox.SelectedIndex += 10;
                            else
                                PresetListBox.SelectedIndex = theList.Items.Count - 1;
                        }
                    }
                    break;
                case Key.End:
                    // End prompts only when the selection is not already last.
                    if (theList.SelectedIndex != theList.Items.Count - 1)
                        if (CheckForSaving(theList.SelectedItem as Preset, theList))
                            PresetListBox.SelectedIndex = theList.Items.Count - 1;
                    break;
                // Tab is left unhandled so focus can leave the list; the flag is restored because
                // this path returns early.
                case Key.Tab:
                    MainWindow.IsAppLoading = initialState;
                    return;
            }

            // Keys without a case are marked handled as well, so they do nothing in the list.
            e.Handled = true;
            MainWindow.IsAppLoading = initialState;
        }
        #endregion

        /// <summary>
        /// Loads the newly selected preset and shows it. An existing preset is reloaded by id,
        /// while a newly added one is used as it is. The preset is handed to the current
        /// component's GuiHandler, the state machine's current preset is set, and the window
        /// becomes selected or read-only. For image presets stored on a server, the image folder is
        /// connected around the load and disconnected afterwards. Exceptions are logged as ERROR
        /// and swallowed.
        /// </summary>
        private void PresetList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool initialState = MainWindow.IsAppLoading;
            MainWindow.IsAppLoading = true;

            try
            {
                if ((sender as ListBox).SelectedItems.Count > 0)
                {
                    // StackFrame(true) supplies the source file name and line for the trace entry
                    // when debug symbols are available.
                    ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules,
                        App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                        "TRACE", "PresetList_SelectionChanged: non zero selected items");

                    Preset item = (sender as ListBox).SelectedItems[0] as Preset;
                    if (item != null)
                    {
                        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules,
                        App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                        "TRACE", "PresetList_SelectionChanged: selected item : " + item.Id.ToString());
                    }
                    else
                    {
                        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules,
                        App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                        "TRACE", "PresetList_SelectionChanged: selected is null");
                    }

                    // For a profile preset the layout and actions refresh flags are cleared before
                    // the profile is shown.
                    if (item is NovaPDFComponent.NovaProfileComponentNamespace.NovaProfilePreset)
                    {
                        MainWindow.LayoutRefreshed = false;
                        MainWindow.ActionsRefreshed = false;
                    }

                    // Shared by the connect and disconnect steps. It stays -1 when no server
                    // folder was connected, which also stops the disconnect below.
                    int slashIndex = -1;
                    if (item is NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset &&
                        (item as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset).Location == NovaPDFUtils.NovaUtil.LocationType.Server)
                    {
                        // The folder is the part of the path before the last backslash; for a file
                        // named wm.png inside a share folder, only the share folder is passed to
                        // ConnectToServer, with the preset's user name and password, before the
                        // preset is loaded.
                        slashIndex = (item as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset).ImageFile.LastIndexOf("\\");
                        if (slashIndex >= 0)
                        {
                            LayoutEditor.LayoutEditorControl.ConnectToServer(
                                (item as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset).ImageFile.Substring(0, slashIndex),
                                (item as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset).UserName,
                                (item as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset).Password);
                        }
                    }

                    // A newly added preset exists only in the list, so only presets that are not
                    // new are read again by id before being shown.
                    if (!_addedNew && (sender as ListBox).SelectedItems.Count > 0)
                        item = NovaUtil.Instance.LoadPreset(item.Id, false, false);

                    ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules,
                        App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                        "TRACE", "PresetList_SelectionChanged: before set preset");

                    // The second argument is passed as true here, as in every other SetPreset call
                    // in this window.
                    NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SetPreset(item, true);

                    ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules,
                        App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                        "TRACE", "PresetList_SelectionChanged: after set preset");
                    // An open Layout tab shows the profile just picked.
                    if (item is NovaPDFComponent.NovaProfileComponentNamespace.NovaProfilePreset)
                        LayoutEditor.LayoutEditorControl.ListsRefresher.Refresh();

                    // Unlike watermarks, the signature folder is connected after SetPreset,
                    // followed by LoadData on the root component.
                    if (item is NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset)
                    {
                        if ((item as NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset).ImageLocation == NovaPDFUtils.NovaUtil.LocationType.Server)
                        {
                            slashIndex = (item as NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset).ImageFileName.LastIndexOf("\\");
                            if (slashIndex >= 0)
                            {
                                LayoutEditor.LayoutEditorControl.ConnectToServer(
                                    (item as NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset).ImageFileName.Substring(0, slashIndex),
                                    (item as NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset).ImageUserName,
                                    (item as NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset).ImagePassword);
                            }
                        }

                        //assure that the signature component is initialized
                        NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.RootComponent.LoadData();
                    }

                    // The state machine's preset is set before the state is chosen, so the state
                    // methods see the new preset.
                    NovaStateMachine.Instance.CurrentState.Preset = item;
                    // The same rules as for deletion: admins get read-only only for vendor presets
                    // outside vendor mode, while other users get read-only for default or public
                    // presets.
                    if (NovaUtil.Instance.AdminMode == true)
                    {
                        if (item.Creator == PresetCreator.Vendor &&  App.VendorMode == false)
                            StateReadOnly();
                        else StateSelected();
                    }
                    else
                    {
                        if (item.IsDefault == true || item.IsPrivate == false)
                            StateReadOnly();
                        else StateSelected();
                    }

                    // Disconnects exactly the folder connected above, and only when a connection
                    // was made (slashIndex >= 0).
                    if (item is NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset &&
                        (item as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset).Location == NovaPDFUtils.NovaUtil.LocationType.Server)
                    {
                        if (slashIndex >= 0)
                        {
                            LayoutEditor.LayoutEditorControl.DisconnectFromServer(
                                (item as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset).ImageFile.Substring(0, slashIndex));
                        }
                    }
                    else if (
                            item is NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset &&
                            (item as NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset).ImageLocation == NovaPDFUtils.NovaUtil.LocationType.Server &&
                            slashIndex >= 0)
                    {
                        LayoutEditor.LayoutEditorControl.DisconnectFromServer(
                            (item as NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset).ImageFileName.Substring(0, slashIndex));
                    }

                    // The General page shows the GUID of the preset that was just loaded.
                    ManageProfilePages.GeneralPage.GUIDSection.GUIDText.Text = item.Id.ToString();

                    //delete action id from singleton when presets are ne reloaded (not on add)
                    if (!item.IsRoot)
                        WAFramework.WafGlobalInformation.Instance.SetValue("action", null);
                }
                else
                {
                    // An empty selection, for example after the selected preset was removed, puts
                    // the window into the unselected state.
                    StateUnselected();
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                // The exception is only logged, so a failed load leaves the previous state in
                // place without a message to the user.
                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules,
                        App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(),
                        "ERROR", "PresetList_SelectionChanged: Error - " + ex.Message);
            }

            // Runs after the catch too, so the flag is restored even when loading threw.
            MainWindow.IsAppLoading = initialState;
        }
        
        /// <summary>
        /// Asks the user about unsaved edits before the selection moves; the caller changes the
        /// selection only when this returns true. With _changed set, a Yes/No/Cancel box appears:
        /// Yes saves the editor's current preset, No discards the edits and drops a newly added
        /// preset, and Cancel returns false. A failed save also returns false. With no edits but an
        /// unsaved new preset, that preset is removed without asking and the method returns true.
        /// </summary>
        public bool CheckForSaving(Preset preset, ListBox listBox)
        {
            //return true if saved OK
            bool result = true;
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;

            if (_changed == true)
            {
                //check preset name
                bool checkForNameInput = false;
                // A name is required for every preset outside vendor mode, and in vendor mode only
                // for presets that are not root; a preset with a null or empty name gets the text
                // box for entering one.
                if (!App.VendorMode)
                {
                    if (NovaUtil.Instance.Views[(PresetListBox.SelectedItem as Preset).Component].GuiHandler.RootComponent.CurrentPreset.Metadata.Name == null ||
                        NovaUtil.Instance.Views[(PresetListBox.SelectedItem as Preset).Component].GuiHandler.RootComponent.CurrentPreset.Metadata.Name == String.Empty)
                        checkForNameInput = true;
                }
                else if (App.VendorMode && !NovaUtil.Instance.Views[(PresetListBox.SelectedItem as Preset).Component].GuiHandler.RootComponent.CurrentPreset.IsRoot)
                {
                    if (NovaUtil.Instance.Views[(PresetListBox.SelectedItem as Preset).Component].GuiHandler.RootComponent.CurrentPreset.Metadata.Name == null ||
                        NovaUtil.Instance.Views[(PresetListBox.SelectedItem as Preset).Component].GuiHandler.RootComponent.CurrentPreset.Metadata.Name == String.Empty)
                        checkForNameInput = true;
                }

                // The SaveState box offers Yes, No and Cancel. When a name is needed, its message
                // asks for the name as well.
                MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.SaveState) 
                    { MessageCaption = App._resources["MainWindowTitle"].ToString(), MessageText = checkForNameInput == true ? App._resources["SaveBeboreClosingWithProfileNameMessage"] as string : App._resources["SaveMessage"] as string };
                if (checkForNameInput == true)
                    messageBox.SetInputTextBoxVisibility(Visibility.Visible);
                messageBox.Owner = this;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.Icon = this.Icon;
                // The choice is read from messageBox.Result, not from the dialog's return value.
                if (messageBox.ShowDialog().HasValue)
                {
                    switch (messageBox.Result)
                    {
                        case MessageBoxWindow.ActualResult.Yes:
                            //we assume that the preset's flags were correctly modified
                            Preset savedPreset = NovaUtil.Instance.Views[preset.Component].GuiHandler.RootComponent.CurrentPreset;
                            // The typed name is written to the editor's preset before saving, so
                            // the saved preset carries it.
                            if (checkForNameInput == true)
                                savedPreset.Metadata.Name = messageBox.Input;

                            bool saved;
                            // SavePreset reports success through saved. A failure keeps both flags
                            // set so the next move prompts again.
                            SavePreset(savedPreset, out saved);

                            if (!saved)
                                result = false;
                            else
                            {
                                //set the preset name in list
                                preset.Metadata.Name = savedPreset.Metadata.Name;

                                //refresh list data (will call the selection changed event that will load the selected preset)
                                if (listBox.SelectedItems.Count > 0)
                                    RefreshPresetList(listBox.SelectedItems[0] as Preset);
                                    
                                // The flags are cleared only after a successful save and after the
                                // list has been refreshed.
                                _changed = false;
                                _addedNew = false;
                            }
                            break;
                        case MessageBoxWindow.ActualResult.No:
                            // No throws away the edits; a preset that was added and never saved is
                            // taken out of the list.
                            if (_addedNew == true)
                                viewModel.PresetList.Remove(preset);

                            _changed = false;
                            _addedNew = false;
                            break;
                        case MessageBoxWindow.ActualResult.Cancel:
                            // Cancel keeps the flags and the selection, so the edits stay pending.
                            result = false;
                            break;
                    }
                }
            }
            else if (_addedNew == true)
            {
                // An unchanged new preset was never saved, so it is removed without asking and the
                // move goes ahead.
                viewModel.PresetList.Remove(preset);
                _addedNew = false;
            }

            return result;
        }


        /// <summary>
        /// Check the default file existence on the server.
        /// It is used when printing from an older version to assign a file on the server in case there is no file in the cache folder.
        /// </summary>
        /// <param name="selectedPreset"></param>
        private void CheckDefaultFile(Preset selectedPreset)
        {
            //for now we use it for wm, overlays, signatures (we still have the resource toresource issues)
            if (selectedPreset is NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset &&
                !(selectedPreset as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset).ImageFile.Contains("\\"))
            {
                (((NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.RootComponent
                    as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksComponent)))
                    .ImageFileView = App.FilesPath + "\\" + App.OEMID + "\\DefaultFiles\\" + (selectedPreset as NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset).ImageFile;
            }
            else if (selectedPreset is NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset)
            {
                (selectedPreset as NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset).ImageFileName = App.FilesPath + "\\" + App.OEMID + "\\DefaultFiles\\" + (selectedPreset as NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset).ImageFileName;
            }
            else if (selectedPreset is NovaPDFComponent.OverlaysComponentNamespace.OverlaysPreset)
            {
                (selectedPreset as NovaPDFComponent.OverlaysComponentNamespace.OverlaysPreset).OverlayFile = App.FilesPath + "\\" + App.OEMID + "\\DefaultFiles\\" + (selectedPreset as NovaPDFComponent.OverlaysComponentNamespace.OverlaysPreset).OverlayFile;
            }
        }
  }
}
