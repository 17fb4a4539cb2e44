/*
 * Saves the preset selected in the list and reports through an out flag whether it was saved, so
 * the Save button handler broadcasts and runs the save handler only on success. SavePreset checks
 * the root component of the preset's view, rejects names over 256 characters, and asks for a name
 * when one is required but empty. In admin mode it then aligns privacy: saving a public preset can
 * make its child presets public, while a private preset still contained in a public profile is
 * refused (found by the recursive isUsedByPublicProfile). A newly added profile may then become
 * the active one, using flags kept in a per-printer registry key. Finally it clears the add/change
 * flags and refreshes the list and selection state.
 */
using CustomControls;
using NovaPDFComponent;
using NovaPDFComponent.NovaProfileComponentNamespace;
using ServiceClient.WAFService;
using Newtonsoft.Json;
using System;
using System.Windows.Interop;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Serialization;
using Telemetry;
using WAFramework;
using LayoutEditor;
using CryptUtil;

namespace ProfileManager
{
    public partial class MainWindow : Window, IAppData
    {
        #region Private Methods

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {            
            // The layout editor is switched to save mode and its transforms and z-indexes are
            // settled before SavePreset runs, so these steps happen even when the save is later
            // refused.
            LayoutEditorControl.Operation = OperationType.Save;
            LayoutEditorControl.SaveTransformsForLayouts.SaveTransforms();
            LayoutEditorControl.CheckZIndexesEvent.CheckZIndexes();
            // The `as` cast yields null for a non-Preset selection, and SavePreset reads
            // savedPreset.Component straight away, so a selected preset is a precondition.
            var savedPreset = PresetListBox.SelectedItem as WAFramework.Preset;
            bool saved;
            SavePreset(savedPreset, out saved);
            if (saved)
            {                
                //broadcast save event
                NovaUtil.Instance.BroadcastSaveMessage();
                controlsManagement.SaveHandler.Save(this);
            }
        }

        private void SavePreset(WAFramework.Preset savedPreset, out bool saved)
        {
            // saved starts true and each refusing branch sets it back to false before returning or
            // skipping the save.
            saved = true;
            bool nameIsOK = true;
            // All later checks and the save itself use this root component's CurrentPreset, not
            // the list item passed in.
            var component = NovaUtil.Instance.Views[savedPreset.Component].GuiHandler.RootComponent;
            // If validation fails the method stops here, before any dialog or name check.
            if (!ValidateSavePreset(component)) { saved = false; return; }
            // Names over 256 characters are rejected before the empty-name check. A null Name is
            // left to the empty-name checks that come later.
            if (component.CurrentPreset.Metadata.Name != null && component.CurrentPreset.Metadata.Name.Length > 256)
            {
                var msgBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = App._resources[@"MainWindowTitle"].ToString(),
                    MessageText = App._resources[@"NameTooLongError"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = Icon,
                };
                msgBox.ShowDialog();
                saved = false;
                return;
            }
            // Outside vendor mode every preset needs a name.
            if (!App.VendorMode)
            {
                if (component.CurrentPreset.Metadata.Name == null || component.CurrentPreset.Metadata.Name == String.Empty)
                {
                    nameIsOK = false;
                }
            }

            // In vendor mode only non-root presets need a name, so a root preset with a null or
            // empty name passes and is saved unnamed.
            if (App.VendorMode && !component.CurrentPreset.IsRoot)
            {
                if (component.CurrentPreset.Metadata.Name == null || component.CurrentPreset.Metadata.Name == String.Empty)
                {
                    nameIsOK = false;
                }
            }

            if (!nameIsOK)
            {
                // The prompt reuses the message box as an input dialog: Yes is relabelled as Save,
                // No is hidden and a text box is shown.
                var msgBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.YesNo)
                {
                    MessageCaption = App._resources[@"MainWindowTitle"].ToString(),
                    MessageText = App._resources[@"EmptyNamePreset"].ToString(),
                };
                msgBox.Owner = this;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                msgBox.Icon = Icon;
                msgBox.SetYesButtonContent(App._resources[@"MainSaveButton"].ToString());
                msgBox.SetNoButtonVisibility(Visibility.Hidden);
                msgBox.SetInputTextBoxVisibility(Visibility.Visible);
                msgBox.ShowDialog();
                // An empty answer sets saved to false while nameIsOK stays false, so the block
                // below is skipped and the method ends without saving.
                if (String.IsNullOrEmpty(msgBox.Input))
                {
                    saved = false;
                }
                else
                {
                    nameIsOK = true;
                    // The typed name is written through the view looked up again from the current
                    // list selection.
                    NovaUtil.Instance.Views[(PresetListBox.SelectedItem as WAFramework.Preset).Component].GuiHandler.RootComponent.CurrentPreset.Metadata.Name = msgBox.Input;
                }
            }
            if (nameIsOK)
            {
                // For a public preset, GetSemanticPaths fills presetPaths and children. Temporary
                // children are made public silently and counted; the dialog appears only if some
                // child is not temporary. Example: 3 children with 1 temporary gives count 1 < 3,
                // so the paths are shown.
                if (NovaUtil.Instance.AdminMode && !component.CurrentPreset.IsPrivate)
                {
                    ObservableCollection<string> presetPaths = new ObservableCollection<string>();
                    ObservableCollection<WAFramework.Preset> children = new ObservableCollection<WAFramework.Preset>();
                    NovaUtil.Instance.GetSemanticPaths(component.CurrentPreset, presetPaths, children, App._resources[@"NovaProfile"].ToString());
                    if (children.Count > 0)
                    {
                        int count = 0;
                        foreach (WAFramework.Preset child in children)
                        {
                            if (child.IsTemporary)
                            {
                                child.IsPrivate = false;
                                count++;
                            }
                        }
                        if (count < children.Count)
                        {
                            PrivatePresets window = new PrivatePresets(Icon);
                            window.PresetPaths = presetPaths;
                            window.Owner = this;
                            controlsManagement.AddWindowEventHandlers(window, false);
                            // On confirm, each non-temporary child is made public and saved with
                            // false. On cancel, the cancel handler runs and the method returns
                            // before the parent preset is saved.
                            if (window.ShowDialog() == true)
                            {
                                foreach (WAFramework.Preset child in children)
                                {
                                    if (child.IsTemporary)
                                        continue;
                                    child.IsPrivate = false;
                                    NovaUtil.Instance.SavePreset(child, false);
                                }
                                controlsManagement.SaveHandler.Save(window);
                            }
                            else
                            {
                                saved = false;
                                controlsManagement.CancelHandler.Cancel(this);
                                return;
                            }
                        }
                    }
                }
                else if (NovaUtil.Instance.AdminMode && component.CurrentPreset.IsPrivate)
                {
                    // count accumulates across all profiles from GetProfiles(true), and the save
                    // is refused as soon as any of them contains this private preset.
                    int count = 0;
                    foreach (var profile in NovaUtil.GetProfiles(true))
                    {
                        isUsedByPublicProfile(profile, component.CurrentPreset, ref count);
                        if (count > 0)
                        {
                            var msgBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                            {
                                MessageCaption = App._resources[@"MainWindowTitle"].ToString(),
                                MessageText = App._resources[@"PrivatePresetErrorMessage"].ToString(),
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Icon = Icon,
                            };
                            msgBox.ShowDialog();
                            saved = false;
                            return;
                        }
                    }
                }
                // The edited preset itself is saved with true, unlike the children saved above
                // with false.
                NovaUtil.Instance.SavePreset(component.CurrentPreset, true);
                // Only a newly added profile is considered for activation. If it is the only
                // preset in the list it is activated directly; with more, only when the printer
                // has no active profile recorded.
                if (component is NovaProfileComponent && _addedNew)
                {
                    if ((this.DataContext as MainWindowViewModel).PresetList.Count() == 1)
                    {
                        ActiveButton_Click(null, null);
                    }
                    else if ((this.DataContext as MainWindowViewModel).PresetList.Count() > 1)
                    {
                        var printerProfile = NovaUtil.GetPrinterActiveProfileData(App.PrinterGUID);
                        if (printerProfile == null || (printerProfile != null && string.IsNullOrEmpty(printerProfile.ActiveProfile)))
                        {
                            string keyPath = null;

                            // Backslashes in the printer name are replaced with commas because the
                            // backslash is the registry path separator, and the name must form a
                            // single key.
                            keyPath = @"SOFTWARE\Prilaria\novaPDF " + App.MajorVersion + @"\" + App.OEMID + @"\" + App.RemotePrinterName.Replace('\\', ',');

                            // The key is opened writable because the choices below may be stored.
                            // If the key is missing, no prompt is shown and nothing is activated.
                            var printerPropertiesKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath, true);
                            if (printerPropertiesKey != null)
                            {
                                string showWarningKey = null;
                                try
                                {
                                    // GetValue returns null for a missing value, so ToString
                                    // throws; the empty catch leaves showWarningKey null, which is
                                    // then handled like "0".
                                    showWarningKey = printerPropertiesKey.GetValue(@"ActiveProfileDoNotShowWarning").ToString();
                                }
                                catch { }
                                // A missing, empty or "0" flag shows the confirmation. "1"
                                // silently repeats the stored SetActiveProfile choice, and any
                                // other value does nothing.
                                if (String.IsNullOrEmpty(showWarningKey) || showWarningKey.ToString() == "0")
                                {
                                    ConfirmationWindow window = new ConfirmationWindow();
                                    window.Icon = Icon;
                                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    window.Owner = this;
                                    window.Title = App._resources[@"ConfirmationWindowTitle"].ToString();
                                    controlsManagement.AddWindowEventHandlers(window, false);
                                    window.ShowDialog();
                                    // Both values are stored only when the user ticks the box, so
                                    // later saves take the "1" branch. The integer 1 reads back as
                                    // "1" through ToString.
                                    if (window.DoNotShowAgain)
                                    {
                                        printerPropertiesKey.SetValue(@"ActiveProfileDoNotShowWarning", 1);
                                        printerPropertiesKey.SetValue(@"SetActiveProfile", window.SetActiveProfile ? "1" : "0");
                                    }
                                    if (window.SetActiveProfile)
                                    {
                                        // The preset id is wrapped in braces before being recorded
                                        // as the local active profile. The change is then
                                        // broadcast and the Active button disabled because the
                                        // preset is already active.
                                        NovaUtil.ReplaceLocalActiveProfile(@"{" + (PresetListBox.SelectedItem as WAFramework.Preset).Id.ToString() + @"}");

                                        SetActiveProfile();
                                        NovaUtil.Instance.BroadcastChangedActiveMessage();
                                        ActiveButton.IsEnabled = false;
                                    }
                                    controlsManagement.SaveHandler.Save(window);
                                }
                                else if (showWarningKey.ToString() == @"1")
                                {
                                    string setActiveProfile = null;
                                    try
                                    {
                                        setActiveProfile = printerPropertiesKey.GetValue(@"SetActiveProfile").ToString();
                                    }
                                    catch { }
                                    // Anything other than an explicit "1", including a missing
                                    // value, leaves the active profile unchanged.
                                    if (!String.IsNullOrEmpty(setActiveProfile) && setActiveProfile == @"1")
                                    {
                                        NovaUtil.ReplaceLocalActiveProfile(@"{" + (PresetListBox.SelectedItem as WAFramework.Preset).Id.ToString() + @"}");

                                        SetActiveProfile();
                                        NovaUtil.Instance.BroadcastChangedActiveMessage();
                                        ActiveButton.IsEnabled = false;
                                    }
                                }
                                // The key is closed only after both branches have finished reading
                                // or writing it.
                                printerPropertiesKey.Close();
                            }
                        }
                    }
                }
                // Only a successful save reaches this point; it clears both flags, reselects the
                // saved preset in the refreshed list and then calls
                // TryDeleteTemporaryTokens(true).
                _addedNew = false;
                _changed = false;

                RefreshPresetList(component.CurrentPreset);
                StateSelected();
                TryDeleteTemporaryTokens(true);
            }
        }
        /// <summary>
        /// Walks the profile's child tree depth-first and increments count when a child's id equals
        /// the preset's id. It descends into a child only while count is still 0, so the search
        /// below stops after the first match. Sibling loops still finish, and the caller only tests
        /// count &gt; 0.
        /// </summary>
        private void isUsedByPublicProfile(ServiceClient.WAFService.Preset profile, WAFramework.Preset preset, ref int count)
        {
            foreach (var profileChild in NovaUtil.GetAllChildren(profile.Id))
            {
                if (profileChild.Id == preset.Id)
                {
                    count++;
                }
                if (count == 0)
                {
                    isUsedByPublicProfile(profileChild, preset, ref count);
                }
            }
        }
        #endregion

    }
}
