/*
 * Handles the OK click of the profile import window by copying the rows the user chose from an
 * import file into the local profile store. It first copies the .prf file to Temp.prf and then
 * branches on ImportingVersion. Version7 filters the INI parser and calls ReadProfiles. Version10,
 * Version9 and Version8 each check the selection, classify the rows to choose a confirmation
 * prompt, then load every chosen row's preset tree from FileName, reassign its owner and vendor
 * Ids, and save it through client. Afterwards they repoint links through the shared
 * modifiedPresets map, refresh the parent list and close. Any exception restores the Temp.prf copy
 * and shows an error, and SaveHandler.Save runs on both paths.
 */
using CustomControls;
using NovaPDFComponent;
using NovaPDFComponent.AfterSaveDeleteComponentNamespace;
using NovaPDFComponent.ActionComponentNamespace;
using NovaPDFComponent.EmailMapiComponentNamespace;
using NovaPDFComponent.EmailSmtpComponentNamespace;
using NovaPDFComponent.MergeComponentNamespace;
using ServiceClient;
using ServiceClient.WAFService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telemetry;
using WAFramework;
using Preset = WAFramework.Preset;

namespace ProfileManager
{
    /// <summary>
    /// Represents Profile import window
    /// </summary>
    public partial class ImportProfilesWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// handler for okButton Click event
        /// </summary>
        /// <param name="sender">the calling object</param>
        /// <param name="e">routed event args</param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Base path with no extension. The .prf and Temp.prf names below are built by
            // appending to it, and the catch block reuses it to restore the copy, so both paths
            // must agree on it.
            string sInstallationFolder;
            if (App.Remote)
            {
                // For a remote session the path is FilesPath, a backslash and OEMID. For example
                // C:\P and ab give C:\P\ab, so the file used is C:\P\ab.prf.
                sInstallationFolder = App.FilesPath + @"\" + App.OEMID;
            }
            else
            {
                // The service's database folder: FilesPath with the service's vendor folder.
                // C:\P\ and ab give the path C:\P\ab\ab.
                sInstallationFolder = App.FilesPath.Replace(@"\Prilaria\", @"\Softland\") + App.OEMID + @"\" + App.OEMID;
            }
            // Copies the .prf file to Temp.prf before anything is imported, overwriting any
            // earlier copy. Failures here, such as a missing .prf, are ignored and the import
            // still goes ahead; the restore in the catch block then finds no copy and also fails
            // silently.
            try
            {
                File.Copy(sInstallationFolder + ".prf", sInstallationFolder + "Temp.prf", true);
            }
            catch
            {
            }

            // Every import branch runs inside this try, so an exception from a client call, a
            // dialog or a Convert call reaches the catch below, which puts the .prf copy back.
            try
            {
                // The preset selected in the parent list before the import. Each successful branch
                // hands it to parent.RefreshPresetList after saving.
                Preset oldCompositePreset = parent.PresetListBox.SelectedItem as Preset;
                int publicProfilesCount = 0;
                // Assigned only in the Version10, Version9 and Version8 branches, and each of them
                // first sets it to No before any prompt can change it.
                CustomControls.MessageBoxWindow.ActualResult result;
                // Version7 imports go through the INI parser rather than the service client. If
                // ImportingVersion is Version7 but parser is null, none of the branches below
                // match, so nothing is imported, no message is shown and only BroadcastSaveMessage
                // runs.
                if (ImportingVersion == ProfileManager.Version.Version7 && parser != null)
                {
                    // Every row is visited, checked or not, because unchecked rows must be taken
                    // out of the parser explicitly.
                    foreach (ImportProfile preset in ProfilesList)
                    {
                        // Rows left unchecked are removed from parser.profiles by name, so
                        // ReadProfiles never sees them.
                        if (!preset.ToBeImported)
                        {
                            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OkButton_Click: Do not import profile " + preset.ProfileName);
                            parser.profiles.Remove(preset.ProfileName);
                            continue;
                        }
                        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OkButton_Click: Import profile " + preset.ProfileName);
                        // Looks up the PublicProfile key in the INI section named after the
                        // profile. Only the exact text 1 counts as public.
                        IniParser.SectionPair pp = new IniParser.SectionPair();
                        pp.Key = "PublicProfile";
                        pp.Section = preset.ProfileName;
                        if (parser.keyPairs[pp].ToString() == "1")
                        {
                            publicProfilesCount++;
                            // Outside admin mode a public profile is removed from the parser even
                            // though the user checked it, so only admin mode imports public
                            // profiles.
                            if (!IsAdminMode)
                            {
                                parser.profiles.Remove(preset.ProfileName);
                            }
                        }
                        // Logs the PublicProfile value for every checked row, including those just
                        // removed as public outside admin mode.
                        ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OkButton_Click: Public Profile - " + parser.keyPairs[pp].ToString());
                    }
                    ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OkButton_Click: Before reading profiles");

                    // Runs only after all removals. At this point parser.profiles holds just the
                    // checked rows, without the public ones when not in admin mode.
                    ReadProfiles();
                    parent.RefreshPresetList(oldCompositePreset);
                    // Close does not end this method: BroadcastSaveMessage and the SaveHandler
                    // call below still run after the window closes.
                    Close();
                }
                else if (ImportingVersion == ProfileManager.Version.Version10)
                {
                    // Shows the nothing-to-import message when the list is null or empty, or when
                    // no profile row is checked and the import-all option cannot supply a preset.
                    // The ImportAllPresets part reduces to: option off, or no row that is neither
                    // a profile nor vendor. For example, with the option on, one unchecked profile
                    // and one vendor preset, both counts are 0, so the message shows and nothing
                    // is saved.
                    if (ProfilesList == null || ProfilesList.Count == 0 ||
                    ((ProfilesList.Count(preset => preset.IsProfile && preset.ToBeImported) == 0) &&
                    (!ImportAllPresets || (ImportAllPresets && ProfilesList.Count(preset => !preset.IsProfile && !preset.IsVendor) == 0))))
                    {
                        // This message leaves the window open with the selection unchanged; only a
                        // completed import calls Close.
                        MessageBoxWindow msbox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                        {
                            MessageCaption = Title,
                            MessageText = App._resources["NothingToBeImportedMessage"].ToString(),
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Icon = this.Icon
                        }; msbox.ShowDialog();
                    }
                    else
                    {
                        // Non-profile rows whose Status is neither Unchanged nor New, such as
                        // Older, keyed by ID so a preset listed more than once is counted once.
                        // Only whether this ends up empty affects the prompts.
                        Dictionary<Guid, string> presetNames = new Dictionary<Guid, string>();
                        // Set when any considered profile row has Status Unchanged or Older. It
                        // selects one of the two profile overwrite prompts below.
                        bool hasModifiedProfiles = false;
                        bool isCreateNewUser = false;

                        // First pass: it only classifies rows, and nothing is loaded or saved
                        // until the prompt is answered.
                        foreach (ImportProfile preset in ProfilesList)
                        {
                            // Same row test as the save loop below: a checked row, or a
                            // non-profile row when ImportAllPresets is on. Vendor presets pass
                            // this test, unlike in the empty-selection check above.
                            if (preset.ToBeImported || (ImportAllPresets && !preset.IsProfile))
                            {
                                if (!hasModifiedProfiles && preset.IsProfile)
                                {
                                    // Once set, the flag stays set, so a single Unchanged or Older
                                    // profile is enough to trigger a profile overwrite prompt.
                                    if (preset.Status == Status.Unchanged || preset.Status == Status.Older)
                                        hasModifiedProfiles = true;
                                }
                                // Set when any selected profile is new or belongs to a different
                                // user, or a selected preset is new. When nothing is overwritten,
                                // that is enough to import without a prompt.
                                if (!isCreateNewUser && (preset.IsProfile || preset.Status == Status.New))
                                {
                                    if (preset.Status == Status.New || IsDifferentUser(preset))
                                        isCreateNewUser = true;
                                }
                                // Profiles never enter presetNames. Preset rows with Status New or
                                // Unchanged do not either, so they never trigger the preset
                                // overwrite prompt.
                                if (!preset.IsProfile && preset.Status != Status.Unchanged && preset.Status != Status.New && !presetNames.Keys.Contains(preset.ID))
                                {
                                    presetNames.Add(preset.ID, preset.ProfileName);
                                }
                            }
                        }
                        // Joins the collected names with semicolons and no trailing separator. For
                        // example A, B and C give A;B;C, and a single name gives just that name.
                        // Below it is only compared with the empty string, so it is empty exactly
                        // when presetNames is.
                        string separator = string.Empty;

                        if (presetNames.Count > 0)
                        {
                            for (int i = 0; i < presetNames.Count - 1; i++)
                            {
                                separator = separator + presetNames.ElementAt(i).Value + ";";
                            }
                            separator = separator + presetNames.ElementAt(presetNames.Count - 1).Value;
                        }

                        // Defaults to No so that when none of the three prompts below is shown,
                        // the import runs only because isCreateNewUser is set. If no prompt is
                        // shown and isCreateNewUser is false, or the user answers No, the
                        // "nothing to import" message appears instead.
                        result = CustomControls.MessageBoxWindow.ActualResult.No;

                        // Picks the prompt from two flags. Preset names without profile overwrites
                        // gives the presets prompt, both gives the combined prompt, and profile
                        // overwrites alone gives the profiles prompt. With neither, no prompt is
                        // shown.
                        if (!hasModifiedProfiles && separator != string.Empty)
                        {
                            CustomControls.MessageBoxWindow msbox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YESNO)
                            {
                                MessageCaption = Title,
                                MessageText = App._resources["ConfirmOverwiteImportedPresets"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }; msbox.ShowDialog();
                            // Only a Yes result lets the import run; any other result leads to the
                            // nothing-to-import message below.
                            result = msbox.Result;
                        }
                        else if (hasModifiedProfiles && separator != string.Empty)
                        {
                            CustomControls.MessageBoxWindow msbox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YESNO)
                            {
                                MessageCaption = Title,
                                MessageText = App._resources["ConfirmOverwiteImportedProfilesPresets"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }; msbox.ShowDialog();
                            result = msbox.Result;
                        }
                        else if (hasModifiedProfiles && separator == string.Empty)
                        {
                            CustomControls.MessageBoxWindow msbox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YESNO)
                            {
                                MessageCaption = Title,
                                MessageText = App._resources["ConfirmOverwiteImportedProfiles"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }; msbox.ShowDialog();
                            result = msbox.Result;
                        }
                        // The import goes ahead when the user answered Yes, or when no prompt was
                        // shown and a profile is new or belongs to another user, or a preset is
                        // new. A No answer imports nothing.
                        if (result == CustomControls.MessageBoxWindow.ActualResult.Yes || (isCreateNewUser && !hasModifiedProfiles && separator == string.Empty))
                        {
                            // Created fresh on each confirmed import, so mappings from an earlier
                            // click are not passed again to UpdateLinksModifiedPresets. Only
                            // vendor rows add entries.
                            modifiedPresets = new Dictionary<Guid, Guid>();
                            // Second pass over the same rows, in list order. Each considered row
                            // is loaded from the import file and saved to the service under
                            // App.OEMID.
                            foreach (ImportProfile preset in ProfilesList)
                            {
                                if (preset.ToBeImported || (ImportAllPresets && !preset.IsProfile))
                                {
                                    // Skips a row only when it is both Unchanged and vendor. An
                                    // Unchanged non-vendor row, or a changed vendor row, is still
                                    // loaded and saved.
                                    if (preset.Status != Status.Unchanged || !preset.IsVendor)
                                    {
                                        // Loads the row's preset together with the presets and
                                        // links below it from the file named by FileName, not from
                                        // the local store.
                                        PresetTreeData importedPresetsTree = client.LoadPresetTreeCustomPath(preset.ID, FileName);
                                        // With ImportAsCurrentUser the tree is owned by the
                                        // signed-in Windows account under a new random Id. A new
                                        // Id is made for each row, so two rows imported together
                                        // get different owner Ids for the same account.
                                        if (ImportAsCurrentUser)
                                        {
                                            importedPresetsTree.User = new User() { Domain = Environment.UserDomainName, Name = Environment.UserName, Id = Guid.NewGuid() };
                                        }
                                        else
                                        {
                                            // Otherwise the owner recorded for preset.UserId is
                                            // read through GetUserCustomPath, which is also given
                                            // FileName. Its domain, name and Id are copied into a
                                            // new User object.
                                            User user = client.GetUserCustomPath(preset.UserId, FileName);
                                            importedPresetsTree.User = new User() { Domain = user.Domain, Name = user.Name, Id = user.Id };
                                        }
                                        // A vendor row becomes a user copy. The row's own flag is
                                        // cleared in ProfilesList, and every vendor preset in its
                                        // tree loses IsVendor and gets a new Id before saving.
                                        if (preset.IsVendor)
                                        {
                                            preset.IsVendor = false;

                                            foreach (ServiceClient.WAFService.Preset importedPreset in importedPresetsTree.Presets)
                                            {
                                                if (importedPreset.IsVendor)
                                                {
                                                    importedPreset.IsVendor = false;
                                                    Guid modified = importedPreset.Id;
                                                    // In this branch every row makes a new Id, even for
                                                    // a vendor preset an earlier row already copied, so
                                                    // a vendor preset shared by two trees is saved under
                                                    // two different new Ids.
                                                    importedPreset.Id = Guid.NewGuid();
                                                    // Repoints every link inside this tree that used the
                                                    // old Id as parent or child. A link with the old Id
                                                    // at both ends gets both ends updated.
                                                    foreach (Link importedLink in importedPresetsTree.Links)
                                                    {
                                                        if (importedLink.ParentId == modified)
                                                        {
                                                            importedLink.ParentId = importedPreset.Id;
                                                        }
                                                        if (importedLink.ChildId == modified)
                                                        {
                                                            importedLink.ChildId = importedPreset.Id;
                                                        }
                                                    }
                                                    // Record old Id to new Id so
                                                    // UpdateLinksModifiedPresets can repoint links
                                                    // outside this tree after all rows are processed.
                                                    // As in the Version8 branch, only the first row
                                                    // that copies a vendor preset records it.
                                                    if (!modifiedPresets.Keys.Contains(modified))
                                                    {
                                                        modifiedPresets.Add(modified, importedPreset.Id);
                                                    }
                                                }
                                            }
                                        }
                                        // Profile rows get default references added from the
                                        // default composite preset, which is looked up on the
                                        // service by the type Guid parsed below, before the tree
                                        // is saved.
                                        if (preset.IsProfile)
                                        {
                                            Guid defaultProfileGuid;
                                            // The Guid constant is parsed into defaultProfileGuid
                                            // and then used as the type key for
                                            // GetDefaultPresetByTypeGuid.
                                            Guid.TryParse("24A7772A-B55E-4FAC-8DE2-9811DA6D927C", out defaultProfileGuid);
                                            // Loaded again for every profile row in this branch,
                                            // while the Version8 branch loads it once before its
                                            // loop.
                                            Preset defaultCompositePreset = NovaUtil.Instance.LoadPreset(client.GetDefaultPresetByTypeGuid(defaultProfileGuid, App.OEMID).Id, false, false);
                                            AddDefaultReferences(defaultCompositePreset, importedPresetsTree, preset);
                                        }
                                        // Saves the whole tree, with its new owner and any
                                        // rewritten Ids and links, to the service under App.OEMID.
                                        client.SaveCompletePresetTree(importedPresetsTree, App.OEMID);
                                    }
                                }
                            }
                            // Called once after every tree has been saved, even when no vendor row
                            // was imported and the map is empty.
                            client.UpdateLinksModifiedPresets(modifiedPresets, App.OEMID);
                            // Only this branch saves importTokens, and only when the collection
                            // has entries.
                            if (importTokens.Count > 0)
                            {
                                client.SaveTokens(App.OEMID, importTokens);
                            }
                            // The parent is refreshed only after all trees, link updates and
                            // tokens are saved.
                            parent.RefreshPresetList(oldCompositePreset);
                            Close();
                        }
                        else
                        {
                            // The window stays open here; only the import path calls Close.
                            MessageBoxWindow msbox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                            {
                                MessageCaption = Title,
                                MessageText = App._resources["NothingToBeImportedMessage"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = this.Icon
                            }; msbox.ShowDialog();
                        }
                    }
                }
                else if (ImportingVersion == ProfileManager.Version.Version9)
                {
                    // Same selection check, classification pass and three prompts as the Version10
                    // branch. Its save loop differs only by rewriting layout data and saving no
                    // importTokens.
                    if (ProfilesList == null || ProfilesList.Count == 0 ||
                     ((ProfilesList.Count(preset => preset.IsProfile && preset.ToBeImported) == 0) &&
                     (!ImportAllPresets || (ImportAllPresets && ProfilesList.Count(preset => !preset.IsProfile && !preset.IsVendor) == 0))))
                    {
                        MessageBoxWindow msbox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                        {
                            MessageCaption = Title,
                            MessageText = App._resources["NothingToBeImportedMessage"].ToString(),
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Icon = this.Icon
                        }; msbox.ShowDialog();
                    }
                    else
                    {
                        Dictionary<Guid, string> presetNames = new Dictionary<Guid, string>();
                        bool hasModifiedProfiles = false;
                        bool isCreateNewUser = false;

                        // Classification pass identical to the Version10 branch, filling the same
                        // three values that drive the prompt choice.
                        foreach (ImportProfile preset in ProfilesList)
                        {
                            if (preset.ToBeImported || (ImportAllPresets && !preset.IsProfile))
                            {
                                if (!hasModifiedProfiles && preset.IsProfile)
                                {
                                    if (preset.Status == Status.Unchanged || preset.Status == Status.Older)
                                        hasModifiedProfiles = true;
                                }
                                if (!isCreateNewUser && (preset.IsProfile || preset.Status == Status.New))
                                {
                                    if (preset.Status == Status.New || IsDifferentUser(preset))
                                        isCreateNewUser = true;
                                }
                                if (!preset.IsProfile && preset.Status != Status.Unchanged && preset.Status != Status.New && !presetNames.Keys.Contains(preset.ID))
                                {
                                    presetNames.Add(preset.ID, preset.ProfileName);
                                }
                            }
                        }
                        {
                            // Same semicolon join as in the Version10 branch. Here too, only
                            // whether the result is empty matters.
                            string separator = string.Empty;

                            if (presetNames.Count > 0)
                            {
                                for (int i = 0; i < presetNames.Count - 1; i++)
                                {
                                    separator = separator + presetNames.ElementAt(i).Value + ";";
                                }
                                separator = separator + presetNames.ElementAt(presetNames.Count - 1).Value;
                            }
                            {
                                result = CustomControls.MessageBoxWindow.ActualResult.No;

                                if (!hasModifiedProfiles && separator != string.Empty)
                                {
                                    CustomControls.MessageBoxWindow msbox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YESNO)
                                    {
                                        MessageCaption = Title,
                                        MessageText = App._resources["ConfirmOverwiteImportedPresets"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }; msbox.ShowDialog();
                                    result = msbox.Result;
                                }
                                else if (hasModifiedProfiles && separator != string.Empty)
                                {
                                    CustomControls.MessageBoxWindow msbox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YESNO)
                                    {
                                        MessageCaption = Title,
                                        MessageText = App._resources["ConfirmOverwiteImportedProfilesPresets"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }; msbox.ShowDialog();
                                    result = msbox.Result;
                                }
                                else if (hasModifiedProfiles && separator == string.Empty)
                                {
                                    CustomControls.MessageBoxWindow msbox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YESNO)
                                    {
                                        MessageCaption = Title,
                                        MessageText = App._resources["ConfirmOverwiteImportedProfiles"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }; msbox.ShowDialog();
                                    result = msbox.Result;
                                }
                                // Same go-ahead test as the Version10 branch: Yes, or no prompt
                                // shown while isCreateNewUser is set.
                                if (result == CustomControls.MessageBoxWindow.ActualResult.Yes || (isCreateNewUser && !hasModifiedProfiles && separator == string.Empty))
                                {
                                    // Reset per confirmed import, as in the Version10 branch.
                                    modifiedPresets = new Dictionary<Guid, Guid>();
                                    foreach (ImportProfile preset in ProfilesList)
                                    {
                                        if (preset.ToBeImported || (ImportAllPresets && !preset.IsProfile))
                                        {
                                            // Same skip rule as the Version10 branch: a row is
                                            // left out only when it is both Unchanged and vendor.
                                            if (preset.Status != Status.Unchanged || !preset.IsVendor)
                                            {
                                                PresetTreeData importedPresetsTree = client.LoadPresetTreeCustomPath(preset.ID, FileName);
                                                // Owner assignment works as in the Version10 branch,
                                                // with a new random Id per row when importing as the
                                                // current user.
                                                if (ImportAsCurrentUser)
                                                {
                                                    importedPresetsTree.User = new User() { Domain = Environment.UserDomainName, Name = Environment.UserName, Id = Guid.NewGuid() };
                                                }
                                                else
                                                {
                                                    User user = client.GetUserCustomPath(preset.UserId, FileName);
                                                    importedPresetsTree.User = new User() { Domain = user.Domain, Name = user.Name, Id = user.Id };
                                                }
                                                if (preset.IsVendor)
                                                {
                                                    // Vendor handling matches the Version10 branch:
                                                    // every row gives its vendor presets new Ids, even
                                                    // when an earlier row already copied them.
                                                    preset.IsVendor = false;
                                                    foreach (ServiceClient.WAFService.Preset importedPreset in importedPresetsTree.Presets)
                                                    {
                                                        if (importedPreset.IsVendor)
                                                        {
                                                            importedPreset.IsVendor = false;
                                                            Guid modified = importedPreset.Id;
                                                            importedPreset.Id = Guid.NewGuid();
                                                            foreach (Link importedLink in importedPresetsTree.Links)
                                                            {
                                                                if (importedLink.ParentId == modified)
                                                                {
                                                                    importedLink.ParentId = importedPreset.Id;
                                                                }
                                                                if (importedLink.ChildId == modified)
                                                                {
                                                                    importedLink.ChildId = importedPreset.Id;
                                                                }
                                                            }
                                                            // Same old-to-new mapping as in the Version10
                                                            // branch, recorded by the first row only.
                                                            if (!modifiedPresets.Keys.Contains(modified))
                                                            {
                                                                modifiedPresets.Add(modified, importedPreset.Id);
                                                            }
                                                        }
                                                    }
                                                }
                                                // The default composite preset is looked up again
                                                // for each profile row, as in the Version10 branch.
                                                if (preset.IsProfile)
                                                {
                                                    Guid defaultProfileGuid;
                                                    Guid.TryParse("24A7772A-B55E-4FAC-8DE2-9811DA6D927C", out defaultProfileGuid);
                                                    Preset defaultCompositePreset = NovaUtil.Instance.LoadPreset(client.GetDefaultPresetByTypeGuid(defaultProfileGuid, App.OEMID).Id, false, false);
                                                    AddDefaultReferences(defaultCompositePreset, importedPresetsTree, preset);
                                                }
                                                // Before saving, every preset in the tree whose XML
                                                // data contains the text <LayoutsPreset is passed
                                                // through UpdateLayoutPresetXMLData, vendor copies
                                                // included. The Version10 branch saves layout data
                                                // unchanged.
                                                foreach (ServiceClient.WAFService.Preset pr in importedPresetsTree.Presets)
                                                {
                                                    if (pr.Data.Contains("<LayoutsPreset"))
                                                    {
                                                        pr.Data = UpdateLayoutPresetXMLData(pr.Data);
                                                    }
                                                }
                                                // Saved only after the layout rewrite, so the stored
                                                // tree holds the converted layout data.
                                                client.SaveCompletePresetTree(importedPresetsTree, App.OEMID);
                                            }
                                        }
                                    }
                                    // Unlike the Version10 branch, no importTokens are saved
                                    // before refreshing and closing.
                                    client.UpdateLinksModifiedPresets(modifiedPresets, App.OEMID);
                                    parent.RefreshPresetList(oldCompositePreset);
                                    Close();
                                }
                                else
                                {
                                    // As elsewhere, a No answer, or no prompt with nothing new,
                                    // leaves the window open with this message.
                                    MessageBoxWindow msbox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                                    {
                                        MessageCaption = Title,
                                        MessageText = App._resources["NothingToBeImportedMessage"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }; msbox.ShowDialog();
                                }
                            }
                        }
                    }
                }
                else if (ImportingVersion == ProfileManager.Version.Version8)
                {
                    // Version8 uses the same selection check, classification and prompts. Its save
                    // loop also rewrites each tree's XML, builds email, action and merge presets,
                    // and sets the action execution order before saving.
                    if (ProfilesList == null || ProfilesList.Count == 0 ||
                    ((ProfilesList.Count(preset => preset.IsProfile && preset.ToBeImported) == 0) &&
                    (!ImportAllPresets || (ImportAllPresets && ProfilesList.Count(preset => !preset.IsProfile && !preset.IsVendor) == 0))))
                    {
                        MessageBoxWindow msbox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                        {
                            MessageCaption = Title,
                            MessageText = App._resources["NothingToBeImportedMessage"].ToString(),
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Icon = this.Icon
                        }; msbox.ShowDialog();
                    }
                    else
                    {
                        Dictionary<Guid, string> presetNames = new Dictionary<Guid, string>();
                        // Maps the ID of a non-profile save-options row to the MergePreset created
                        // for it. It is reset on each click, so within one click a row gets at
                        // most one MergePreset.
                        saveMergeAssociation = new Dictionary<Guid, Guid>();

                        bool hasModifiedProfiles = false;
                        bool isCreateNewUser = false;

                        // Classification pass identical to the Version10 branch.
                        foreach (ImportProfile preset in ProfilesList)
                        {
                            if (preset.ToBeImported || (ImportAllPresets && !preset.IsProfile))
                            {
                                if (!hasModifiedProfiles && preset.IsProfile)
                                {
                                    if (preset.Status == Status.Unchanged || preset.Status == Status.Older)
                                        hasModifiedProfiles = true;
                                }
                                if (!isCreateNewUser && (preset.IsProfile || preset.Status == Status.New))
                                {
                                    if (preset.Status == Status.New || IsDifferentUser(preset))
                                        isCreateNewUser = true;
                                }
                                if (!preset.IsProfile && preset.Status != Status.Unchanged && preset.Status != Status.New && !presetNames.Keys.Contains(preset.ID))
                                {
                                    presetNames.Add(preset.ID, preset.ProfileName);
                                }
                            }
                        }
                        {
                            // Same semicolon join as the other branches. Only whether it is empty
                            // is tested.
                            string separator = string.Empty;

                            if (presetNames.Count > 0)
                            {
                                for (int i = 0; i < presetNames.Count - 1; i++)
                                {
                                    separator = separator + presetNames.ElementAt(i).Value + ";";
                                }
                                separator = separator + presetNames.ElementAt(presetNames.Count - 1).Value;
                            }
                            {
                                result = CustomControls.MessageBoxWindow.ActualResult.No;

                                if (!hasModifiedProfiles && separator != string.Empty)
                                {
                                    CustomControls.MessageBoxWindow msbox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YESNO)
                                    {
                                        MessageCaption = Title,
                                        MessageText = App._resources["ConfirmOverwiteImportedPresets"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }; msbox.ShowDialog();
                                    result = msbox.Result;
                                }
                                else if (hasModifiedProfiles && separator != string.Empty)
                                {
                                    CustomControls.MessageBoxWindow msbox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YESNO)
                                    {
                                        MessageCaption = Title,
                                        MessageText = App._resources["ConfirmOverwiteImportedProfilesPresets"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }; msbox.ShowDialog();
                                    result = msbox.Result;
                                }
                                else if (hasModifiedProfiles && separator == string.Empty)
                                {
                                    CustomControls.MessageBoxWindow msbox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Question, CustomControls.MessageBoxWindow.BoxType.YESNO)
                                    {
                                        MessageCaption = Title,
                                        MessageText = App._resources["ConfirmOverwiteImportedProfiles"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }; msbox.ShowDialog();
                                    result = msbox.Result;
                                }
                                // Same go-ahead test as the other branches; everything below runs
                                // only after Yes or an unprompted new import.
                                if (result == CustomControls.MessageBoxWindow.ActualResult.Yes || (isCreateNewUser && !hasModifiedProfiles && separator == string.Empty))
                                {
                                    modifiedPresets = new Dictionary<Guid, Guid>();
                                    // Loaded once for the whole loop and reused for every profile
                                    // row, both by AddDefaultReferences and by the reference
                                    // fix-up after the tree is saved.
                                    Guid defaultProfileGuid;
                                    Guid.TryParse("24A7772A-B55E-4FAC-8DE2-9811DA6D927C", out defaultProfileGuid);
                                    Preset defaultCompositePreset = NovaUtil.Instance.LoadPreset(client.GetDefaultPresetByTypeGuid(defaultProfileGuid, App.OEMID).Id, false, false);
                                    foreach (ImportProfile preset in ProfilesList)
                                    {
                                        if (preset.ToBeImported || (ImportAllPresets && !preset.IsProfile))
                                        {
                                            // Same skip rule as the other branches: only rows that
                                            // are both Unchanged and vendor are left out.
                                            if (preset.Status != Status.Unchanged || !preset.IsVendor)
                                            {
                                                PresetTreeData importedPresetsTree = client.LoadPresetTreeCustomPath(preset.ID, FileName);
                                                // Owner assignment as in the other branches. The
                                                // owner set here is later passed to
                                                // SavePresetOldDateTime for profile rows.
                                                if (ImportAsCurrentUser)
                                                {
                                                    importedPresetsTree.User = new User() { Domain = Environment.UserDomainName, Name = Environment.UserName, Id = Guid.NewGuid() };
                                                }
                                                else
                                                {
                                                    User user = client.GetUserCustomPath(preset.UserId, FileName);
                                                    importedPresetsTree.User = new User() { Domain = user.Domain, Name = user.Name, Id = user.Id };
                                                }

                                                // Every preset's XML gets LastSaved from its
                                                // LastSave in the sortable yyyy-MM-ddTHH:mm:ss form
                                                // and Creator set to User. This happens before the
                                                // vendor block below, so vendor presets are marked
                                                // User in their data too.
                                                foreach (ServiceClient.WAFService.Preset p in importedPresetsTree.Presets)
                                                {
                                                    p.Data = UpdatePresetXmlData(p.Data, "LastSaved", string.Format("{0:s}", p.LastSave));
                                                    p.Data = UpdatePresetXmlData(p.Data, "Creator", "User");
                                                    // Layout data is converted here as in the Version9
                                                    // branch, but before the vendor Id changes rather
                                                    // than just before saving.
                                                    if (p.Data.Contains("<LayoutsPreset"))
                                                    {
                                                        p.Data = UpdateLayoutPresetXMLData(p.Data);
                                                    }
                                                }
                                                if (preset.IsVendor)
                                                {
                                                    preset.IsVendor = false;

                                                    foreach (ServiceClient.WAFService.Preset importedPreset in importedPresetsTree.Presets)
                                                    {
                                                        if (importedPreset.IsVendor)
                                                        {
                                                            importedPreset.IsVendor = false;
                                                            Guid modified = importedPreset.Id;
                                                            // Unlike the Version10 and Version9 branches, a
                                                            // vendor preset already copied for an earlier row
                                                            // reuses the Id recorded then, so a vendor preset
                                                            // shared by several trees gets one copy Id instead
                                                            // of one per tree. Indexing with importedPreset.Id
                                                            // is the same as indexing with modified, since the
                                                            // Id has not been changed yet.
                                                            if (!modifiedPresets.Keys.Contains(modified))
                                                            {
                                                                importedPreset.Id = Guid.NewGuid();
                                                            }
                                                            else
                                                            {
                                                                importedPreset.Id = modifiedPresets[importedPreset.Id];
                                                            }
                                                            // Repoints links inside this tree from the old Id to
                                                            // whichever Id was chosen above.
                                                            foreach (Link importedLink in importedPresetsTree.Links)
                                                            {
                                                                if (importedLink.ParentId == modified)
                                                                {
                                                                    importedLink.ParentId = importedPreset.Id;
                                                                }
                                                                if (importedLink.ChildId == modified)
                                                                {
                                                                    importedLink.ChildId = importedPreset.Id;
                                                                }
                                                            }
                                                            // Records the mapping only on first sight; later
                                                            // rows read it back through the lookup above.
                                                            if (!modifiedPresets.Keys.Contains(modified))
                                                            {
                                                                modifiedPresets.Add(modified, importedPreset.Id);
                                                            }
                                                            // Writes the new Id into the preset's XML in the
                                                            // hyphenated D form, 8-4-4-4-12 hex digits, so the
                                                            // data matches the Id property.
                                                            importedPreset.Data = UpdatePresetXmlData(importedPreset.Data, "Id", importedPreset.Id.ToString("D"));
                                                        }
                                                    }
                                                }
                                                // Profile rows read their settings from the row's
                                                // own XML (preset.Data), not from the tree.
                                                // RunApplication set to false drops the run link,
                                                // and EnableSendEmails decides what happens to the
                                                // email links.
                                                if (preset.IsProfile)
                                                {
                                                    string sendEmail = GetPresetXmlData(preset.Data, "RunApplication");
                                                    // Convert.ToBoolean accepts True or False in any
                                                    // letter case and throws FormatException on other
                                                    // text, which would reach the catch that restores
                                                    // the .prf copy. A null value skips the test and
                                                    // keeps the run link.
                                                    if (sendEmail != null && Convert.ToBoolean(sendEmail) == false)
                                                    {
                                                        RemoveLinkPreset(importedPresetsTree, Semantics.RUN);
                                                    }
                                                    // The sendEmail variable is reused here and now
                                                    // holds EnableSendEmails. A null value matches
                                                    // neither test, so the email links stay as loaded.
                                                    sendEmail = GetPresetXmlData(preset.Data, "EnableSendEmails");
                                                    if (sendEmail != null && Convert.ToBoolean(sendEmail) == false)
                                                    {
                                                        // With sending off, the recipient, template, smtp
                                                        // and send email links are removed and nothing
                                                        // replaces them.
                                                        RemoveLinkPreset(importedPresetsTree, "email recipient");
                                                        RemoveLinkPreset(importedPresetsTree, "email template");
                                                        RemoveLinkPreset(importedPresetsTree, "smtp");
                                                        RemoveLinkPreset(importedPresetsTree, "send email");
                                                    }
                                                    else if (sendEmail != null && Convert.ToBoolean(sendEmail) == true)
                                                    {
                                                        // New email presets are generated before the four
                                                        // link kinds are removed, so GenerateNewEmailPreset
                                                        // gets the tree with the old email links still in
                                                        // it. After the removal, only the generated presets
                                                        // and their links remain.
                                                        List<NewEmailData> newEmails = GenerateNewEmailPreset(importedPresetsTree, preset.ProfileName);
                                                        RemoveLinkPreset(importedPresetsTree, "email recipient");
                                                        RemoveLinkPreset(importedPresetsTree, "email template");
                                                        RemoveLinkPreset(importedPresetsTree, "smtp");
                                                        RemoveLinkPreset(importedPresetsTree, "send email");
                                                        foreach (var email in newEmails)
                                                        {
                                                            // Each generated preset takes the row's LastSave in
                                                            // both its property and its XML. IsVendor comes from
                                                            // the row and is false at this point in every case,
                                                            // because the vendor block above clears it on vendor
                                                            // rows.
                                                            email.EmailPreset.LastSave = preset.LastSave;
                                                            email.EmailPreset.IsVendor = preset.IsVendor;
                                                            email.EmailPreset.Data = UpdatePresetXmlData(email.EmailPreset.Data, "LastSaved", string.Format("{0:s}", preset.LastSave));
                                                            importedPresetsTree.Presets.Add(email.EmailPreset);
                                                            // Links the email preset under the profile, with the
                                                            // profile as context and the semantic supplied by
                                                            // the generated data. Its LinkId is kept so the
                                                            // action link below can name it.
                                                            Link l = new Link()
                                                            {
                                                                ChildId = email.EmailPreset.Id,
                                                                Context = preset.ID,
                                                                LinkId = Guid.NewGuid(),
                                                                ParentId = preset.ID,
                                                                Semantic = email.Semantic
                                                            };
                                                            importedPresetsTree.Links.Add(l);
                                                            // Each email preset gets its own action preset,
                                                            // linked below it with ACTION semantics and chained
                                                            // to the email link through ParentLinkId.
                                                            ServiceClient.WAFService.Preset actionPreset = AddActionPreset(email.EmailPreset, email.Creator);
                                                            actionPreset.LastSave = preset.LastSave;
                                                            actionPreset.IsVendor = preset.IsVendor;
                                                            actionPreset.Data = UpdatePresetXmlData(actionPreset.Data, "LastSaved", string.Format("{0:s}", preset.LastSave));
                                                            importedPresetsTree.Presets.Add(actionPreset);
                                                            importedPresetsTree.Links.Add(new Link()
                                                            {
                                                                ChildId = actionPreset.Id,
                                                                Context = preset.ID,
                                                                LinkId = Guid.NewGuid(),
                                                                ParentId = email.EmailPreset.Id,
                                                                ParentLinkId = l.LinkId,
                                                                Semantic = Semantics.ACTION
                                                            });

                                                            // When the generated data includes a delete preset,
                                                            // it is added the same way. Its link hangs directly
                                                            // off the profile with DELETE semantics, again with
                                                            // its own action below it and dated with the row's
                                                            // LastSave.
                                                            if (email.DeletePreset != null)
                                                            {
                                                                email.DeletePreset.LastSave = preset.LastSave;
                                                                email.DeletePreset.IsVendor = preset.IsVendor;
                                                                email.DeletePreset.Data = UpdatePresetXmlData(email.DeletePreset.Data, "LastSaved", string.Format("{0:s}", preset.LastSave));
                                                                importedPresetsTree.Presets.Add(email.DeletePreset);
                                                                Link deleteLink = new Link()
                                                                {
                                                                    ChildId = email.DeletePreset.Id,
                                                                    Context = preset.ID,
                                                                    LinkId = Guid.NewGuid(),
                                                                    ParentId = preset.ID,
                                                                    Semantic = Semantics.DELETE
                                                                };
                                                                importedPresetsTree.Links.Add(deleteLink);
                                                                ServiceClient.WAFService.Preset deleteActionPreset = AddActionPreset(email.DeletePreset, email.Creator);
                                                                deleteActionPreset.LastSave = preset.LastSave;
                                                                deleteActionPreset.IsVendor = preset.IsVendor;
                                                                deleteActionPreset.Data = UpdatePresetXmlData(deleteActionPreset.Data, "LastSaved", string.Format("{0:s}", preset.LastSave));
                                                                importedPresetsTree.Presets.Add(deleteActionPreset);
                                                                importedPresetsTree.Links.Add(new Link()
                                                                {
                                                                    ChildId = deleteActionPreset.Id,
                                                                    Context = preset.ID,
                                                                    LinkId = Guid.NewGuid(),
                                                                    ParentId = email.DeletePreset.Id,
                                                                    ParentLinkId = deleteLink.LinkId,
                                                                    Semantic = Semantics.ACTION
                                                                });
                                                            }
                                                        }
                                                    }
                                                    // Merge options and default references are added
                                                    // after the email presets, so both calls receive the
                                                    // tree with the new email and action presets already
                                                    // in it.
                                                    TryAddingMergeOptions(importedPresetsTree);
                                                    AddDefaultReferences(defaultCompositePreset, importedPresetsTree, preset);
                                                }
                                                else if (preset.Data.Contains("<SaveOptionsPreset"))
                                                {
                                                    if (!saveMergeAssociation.ContainsKey(preset.ID))
                                                    {
                                                        string sfileExistsAction = GetPresetXmlData(preset.Data, "FileExistsAction");
                                                        if (sfileExistsAction == "AppendToExisting" || sfileExistsAction == "InsertBefore")
                                                        {
                                                            string screator = GetPresetXmlData(preset.Data, "Creator");
                                                            PresetCreator creator;
                                                            // Creator text Vendor or Administrator maps to the
                                                            // matching value. Any other text, including a
                                                            // missing value, gives User.
                                                            if (screator == PresetCreator.Vendor.ToString())
                                                            {
                                                                creator = PresetCreator.Vendor;
                                                            }
                                                            else if (screator == PresetCreator.Administrator.ToString())
                                                            {
                                                                creator = PresetCreator.Administrator;
                                                            }
                                                            else
                                                            {
                                                                creator = PresetCreator.User;
                                                            }
                                                            // IsTemporary comes from the XML, where
                                                            // Convert.ToBoolean turns a null string into false.
                                                            // IsPrivate is the inverse of the row's IsPublic.
                                                            // Default() is called after these values are set.
                                                            MergePreset p = new MergePreset()
                                                            {
                                                                IsDefault = false,
                                                                IsRoot = false,
                                                                IsPrivate = !preset.IsPublic,
                                                                Creator = creator,
                                                                Id = Guid.NewGuid(),
                                                                IsTemporary = Convert.ToBoolean(GetPresetXmlData(preset.Data, "IsTemporary"))
                                                            };
                                                            ((Preset)p).Default();
                                                            // AppendToExisting gives AppendAtTheEnd. The only
                                                            // other value that can reach here, InsertBefore,
                                                            // gives InsertAtTheBeginning.
                                                            if (sfileExistsAction == "AppendToExisting")
                                                            {
                                                                p.MergeType = MergeType.AppendAtTheEnd;
                                                            }
                                                            else
                                                            {
                                                                p.MergeType = MergeType.InsertAtTheBeginning;
                                                            }
                                                            p.PDFPassword = GetPresetXmlData(preset.Data, "PDFPassword");
                                                            // Saved on its own through NovaUtil rather than as
                                                            // part of a tree. The association is recorded only
                                                            // after the save returns, so a failed save leaves no
                                                            // entry.
                                                            NovaUtil.Instance.SavePreset(p, false);
                                                            saveMergeAssociation.Add(preset.ID, p.Id);
                                                        }
                                                    }
                                                }

                                                // Rows holding email presets (SendEmails, SMTP,
                                                // EmailRecipients or Emails in their XML) are not
                                                // saved by this loop at all. Every other row's tree
                                                // is filtered and saved here.
                                                if (!preset.Data.Contains("<SendEmailsPreset") && !preset.Data.Contains("<SMTPPreset") && !preset.Data.Contains("<EmailRecipientsPreset") && !preset.Data.Contains("<EmailsPreset"))
                                                {
                                                    Collection<ServiceClient.WAFService.Preset> presetsToKeep = new Collection<ServiceClient.WAFService.Preset>();
                                                    foreach (ServiceClient.WAFService.Preset importedTreePreset in importedPresetsTree.Presets)
                                                    {
                                                        // Keeps non-vendor presets and vendor content or
                                                        // layout presets, and drops the other vendor
                                                        // presets. A vendor row's presets were already made
                                                        // non-vendor above, so only trees of rows that were
                                                        // not vendor rows can lose presets here.
                                                        if (!importedTreePreset.IsVendor || importedTreePreset.Data.Contains("<ContentPreset") || importedTreePreset.Data.Contains("<LayoutsPreset"))
                                                        {
                                                            presetsToKeep.Add(importedTreePreset);
                                                        }
                                                        // Save options set to append or insert are stored as
                                                        // Overwrite. For a standalone save-options row, the
                                                        // append or insert choice is kept in the MergePreset
                                                        // created above. The rewrite also touches presets
                                                        // that are being dropped.
                                                        if (importedTreePreset.Data.Contains("<SaveOptionsPreset"))
                                                        {
                                                            string sFileExistsAction = GetPresetXmlData(importedTreePreset.Data, "FileExistsAction");
                                                            if (sFileExistsAction == "AppendToExisting" || sFileExistsAction == "InsertBefore")
                                                            {
                                                                importedTreePreset.Data = UpdatePresetXmlData(importedTreePreset.Data, "FileExistsAction", "Overwrite");
                                                            }
                                                        }
                                                    }
                                                    // Clearing and refilling keeps the same Presets
                                                    // collection object while replacing its contents
                                                    // with the kept presets, in their original order.
                                                    importedPresetsTree.Presets.Clear();
                                                    foreach (ServiceClient.WAFService.Preset toAdd in presetsToKeep)
                                                    {
                                                        importedPresetsTree.Presets.Add(toAdd);
                                                    }
                                                    // The tree is saved before the profile fix-up below,
                                                    // which reloads the profile from the store.
                                                    client.SaveCompletePresetTree(importedPresetsTree, App.OEMID);
                                                }
                                                // After the tree is saved, the profile is reloaded,
                                                // its references are corrected and numbered, and it
                                                // is saved again with the row's LastSave.
                                                if (preset.IsProfile)
                                                {
                                                    // Execution order counter. Actions are numbered from
                                                    // 0 in the fixed order generate, open, run, each
                                                    // MAPI, each SMTP, each delete. For example, a
                                                    // profile with generate, open and two SMTP presets
                                                    // gets 0, 1, 2 and 3.
                                                    int execindex = 0;

                                                    // Loads the profile by the row's ID through
                                                    // NovaUtil, so it reflects the tree saved just above
                                                    // when that save ran.
                                                    Preset presetTosave = NovaUtil.Instance.LoadPreset(preset.ID, false, false);
                                                    presetTosave.LastSaved = preset.LastSave;
                                                    // A reference whose first preset was created by the
                                                    // vendor is replaced by the default preset's first
                                                    // entry for the same key. Only index 0 of each list
                                                    // is checked and replaced.
                                                    foreach (KeyValuePair<string, List<Preset>> presetRef in presetTosave.References)
                                                    {
                                                        if (defaultCompositePreset.References.ContainsKey(presetRef.Key) && presetRef.Value[0].Creator == PresetCreator.Vendor)
                                                        {
                                                            presetTosave.References[presetRef.Key][0] = defaultCompositePreset.References[presetRef.Key][0];
                                                        }
                                                    }
                                                    // Adds each default reference the profile lacks,
                                                    // loading every preset through LoadPresetForImport
                                                    // with the row's LastSave. In the OEM version an
                                                    // existing RUN reference is also removed first and
                                                    // replaced by the default's run presets.
                                                    foreach (KeyValuePair<string, List<Preset>> presetRef in defaultCompositePreset.References)
                                                    {
                                                        if (!presetTosave.References.ContainsKey(presetRef.Key) || (presetRef.Key == Semantics.RUN && presetTosave.References.ContainsKey(presetRef.Key) && App.IsOEMVersion))
                                                        {
                                                            if (presetRef.Key == Semantics.RUN && presetTosave.References.ContainsKey(presetRef.Key) && App.IsOEMVersion)
                                                            {
                                                                presetTosave.References.Remove(Semantics.RUN);
                                                            }
                                                            foreach (Preset p in presetRef.Value)
                                                            {
                                                                Preset loaded = NovaUtil.Instance.LoadPresetForImport(p.Id, client, true);
                                                                loaded.LastSaved = preset.LastSave;
                                                                presetTosave.AddReference(presetRef.Key, loaded);
                                                            }
                                                        }
                                                    }
                                                    if (presetTosave.References.ContainsKey(Semantics.GENERATE))
                                                    {
                                                        (presetTosave.References[Semantics.GENERATE][0].References[Semantics.ACTION][0] as ActionPreset).ExecutionIndex = execindex;
                                                        execindex = execindex + 1;
                                                    }
                                                    // OpenDefaultViewer set to false in the row's XML
                                                    // keeps the open action but marks it not to execute.
                                                    // It still takes an execution index.
                                                    if (presetTosave.References.ContainsKey(Semantics.OPEN))
                                                    {
                                                        string sopenViewer = GetPresetXmlData(preset.Data, "OpenDefaultViewer");
                                                        if (sopenViewer != null && Convert.ToBoolean(sopenViewer) == false)
                                                        {
                                                            (presetTosave.References[Semantics.OPEN][0].References[Semantics.ACTION][0] as ActionPreset).Execute = false;
                                                        }
                                                        (presetTosave.References[Semantics.OPEN][0].References[Semantics.ACTION][0] as ActionPreset).ExecutionIndex = execindex;
                                                        execindex = execindex + 1;
                                                    }
                                                    if (presetTosave.References.ContainsKey(Semantics.RUN))
                                                    {
                                                        // A run preset with no references at all gets a new
                                                        // action preset, named after the run preset, that
                                                        // continues on failure and copies the run preset's
                                                        // privacy and creator, so the index assignment below
                                                        // has an action to write to.
                                                        if (presetTosave.References[Semantics.RUN][0].References.Count == 0)
                                                        {
                                                            ActionPreset action = NovaUtil.CreateNewContextualPreset(Semantics.PROFILE + "/" + Semantics.GENERATE + "/" + Semantics.ACTION) as ActionPreset;
                                                            action.ActionName = presetTosave.References[Semantics.RUN][0].Metadata.Name;
                                                            action.FailAction = FailActionType.Continue;
                                                            action.IsDefault = false;
                                                            action.IsTemporary = true;
                                                            action.AllowRemoval = true;
                                                            action.IsPrivate = presetTosave.References[Semantics.RUN][0].IsPrivate;
                                                            action.Creator = presetTosave.References[Semantics.RUN][0].Creator;
                                                            action.Id = Guid.NewGuid();
                                                            action.LastSaved = preset.LastSave;

                                                            presetTosave.References[Semantics.RUN][0].AddReference(Semantics.ACTION, action);
                                                        }
                                                        (presetTosave.References[Semantics.RUN][0].References[Semantics.ACTION][0] as ActionPreset).ExecutionIndex = execindex;
                                                        execindex = execindex + 1;
                                                    }
                                                    if (presetTosave.References.ContainsKey(Semantics.MAPI))
                                                    {
                                                        // Each MAPI, SMTP and delete preset takes the next
                                                        // index, in list order within its key, after
                                                        // generate, open and run.
                                                        foreach (EmailMapiPreset mapi in presetTosave.References[Semantics.MAPI])
                                                        {
                                                            (mapi.References[Semantics.ACTION][0] as ActionPreset).ExecutionIndex = execindex;
                                                            execindex = execindex + 1;
                                                        }
                                                    }
                                                    if (presetTosave.References.ContainsKey(Semantics.SMTP))
                                                    {
                                                        foreach (EmailSmtpPreset smtp in presetTosave.References[Semantics.SMTP])
                                                        {
                                                            (smtp.References[Semantics.ACTION][0] as ActionPreset).ExecutionIndex = execindex;
                                                            execindex = execindex + 1;
                                                        }
                                                    }
                                                    if (presetTosave.References.ContainsKey(Semantics.DELETE))
                                                    {
                                                        foreach (AfterSaveDeletePreset delete in presetTosave.References[Semantics.DELETE])
                                                        {
                                                            (delete.References[Semantics.ACTION][0] as ActionPreset).ExecutionIndex = execindex;
                                                            execindex = execindex + 1;
                                                        }
                                                    }
                                                    // Saves the corrected profile, passing the tree's
                                                    // owner and the row's LastSave to
                                                    // SavePresetOldDateTime.
                                                    NovaUtil.Instance.SavePresetOldDateTime(presetTosave, client, importedPresetsTree.User, false, preset.LastSave);
                                                }
                                            }
                                        }
                                    }
                                    // Same link update as the other branches, run once after every
                                    // row has been processed.
                                    client.UpdateLinksModifiedPresets(modifiedPresets, App.OEMID);
                                    parent.RefreshPresetList(oldCompositePreset);
                                    Close();
                                }
                                else
                                {
                                    MessageBoxWindow msbox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                                    {
                                        MessageCaption = Title,
                                        MessageText = App._resources["NothingToBeImportedMessage"].ToString(),
                                        Owner = this,
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Icon = this.Icon
                                    }; msbox.ShowDialog();
                                }
                            }
                        }
                    }
                }
                // Runs after any branch that did not throw, including those that only showed the
                // nothing-to-import message and the Version7 case with a null parser.
                NovaUtil.Instance.BroadcastSaveMessage();
            }
            catch (Exception)
            {
                // Any exception in the import copies Temp.prf back over .prf and deletes the copy.
                // Errors from this restore are ignored, so the error dialog below still appears.
                try
                {
                    File.Copy(sInstallationFolder + "Temp.prf", sInstallationFolder + ".prf", true);
                    File.Delete(sInstallationFolder + "Temp.prf");
                }
                catch
                {
                }
                // Shown as a modal dialog owned by this window, which stays open so the user can
                // retry.
                new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK)
                {
                    MessageCaption = Title,
                    MessageText = App._resources["ErrorImportButton"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = this.Icon
                }.ShowDialog();
            }
            // Runs after both the success path and the failure path, including when the window has
            // already been closed.
            MainWindow.controlsManagement.SaveHandler.Save(this);
        }
    }
}
