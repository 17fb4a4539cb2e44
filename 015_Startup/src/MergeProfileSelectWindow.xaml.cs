/*
 * Shows a modal WPF dialog where the user picks how print jobs on one printer are handled: ask for
 * a profile at print time, use default settings with a chosen folder or merged file, or use a
 * stored profile. The constructor binds a SettingsViewModel as DataContext, then GetProfiles fills
 * the profile list, then LoadPrinterData sets the radio buttons and their enabled states. Both
 * methods share the cached printerData field, and whichever runs first fetches it from the
 * service. Changing the selected profile pulls that profile's file name and save-prompt type into
 * the view model. OKButton_Click checks the folder and file name, asks about overwriting existing
 * PDFs, and sets DialogResult to true.
 */
using ServiceClient;
using Microsoft.Win32;
using ServiceClient.WAFService;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telemetry;

namespace Startup
{
    /// <summary>
    /// Interaction logic for PrintingSettingsWindow.xaml
    /// </summary>
    public partial class PrintingSettingsWindow : Window
    {
        /// <summary>
        /// Maps each profile Id, as produced by Guid.ToString (lowercase, hyphenated, no braces),
        /// to its display name. The combo box holds only the names, so code that starts from a
        /// selected name has to search the values to get back to the key.
        /// </summary>
        public Dictionary<string, string> Profiles;
        public string PrinterName;
        public string PrinterGuid;
        /// <summary>
        /// Static, so it is shared by every instance of this window and no shown code resets it.
        /// Once the user accepts the overwrite warning, every later OK click skips the existing-PDF
        /// check.
        /// </summary>
        static bool confirmedOverwriting = false;

        /// <summary>
        /// Null means the data has not been fetched yet or the fetch failed. GetProfiles and
        /// LoadPrinterData each call the service only while this is still null.
        /// </summary>
        private PrinterProfilesData printerData;
        /// <summary>
        /// Used only by MacroButton_Click, which hands the opened macro menu to it.
        /// </summary>
        private ControlsManagement controls;

        /// <summary>
        /// The order of the steps below matters. The DataContext must be set before GetProfiles,
        /// which reads SelectedProfileGuid from it. GetProfiles must run before LoadPrinterData,
        /// which looks up active and stored profiles in Profiles.
        /// </summary>
        public PrintingSettingsWindow(string printerName, string printerGuid, ImageSource icon, SettingsViewModel viewModel, ControlsManagement controls)
        {
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "PrintingSettingsWindow : Start creating the PrintingSettingsWindow for printerName: " + printerName + ", printerGuid: " + printerGuid);
            InitializeComponent();
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "PrintingSettingsWindow : After initializing components");
            // Both GetProfiles and LoadPrinterData cast DataContext to SettingsViewModel and use
            // it right away, so it has to be in place first.
            this.DataContext = viewModel;
            // Must exist before GetProfiles, which clears it and then adds to it.
            Profiles = new Dictionary<string, string>();
            PrinterName = printerName;
            PrinterGuid = printerGuid;
            // Also fills printerData when the service answers, so LoadPrinterData normally reuses
            // it instead of calling the service again.
            GetProfiles();
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "PrintingSettingsWindow : After reading profiles");
            this.Icon = icon;
            this.controls = controls;
            LoadPrinterData();
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "PrintingSettingsWindow : After loading printer data components");
        }
        /// <summary>
        /// Initializes the UI 
        /// Reads printer status 
        /// Reads user's last setting for this printer from the registry
        /// sets the corect radio buttons 
        /// </summary>
        private void LoadPrinterData()
        {
            // Any exception here is logged and swallowed, so the controls keep whatever enabled
            // state they had reached when it was thrown.
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "LoadPrinterData : Start ");
                (this.DataContext as SettingsViewModel).ShowSelectProfile = false;
                (this.DataContext as SettingsViewModel).UseDefaultSettings = false;
                (this.DataContext as SettingsViewModel).UseProfile = false;
                // Every choice starts disabled and hidden, and each branch below enables only the
                // options the printer's policy allows.
                showSelectProfileRadioButton.IsEnabled = false;
                defaultSettingsRadioButton.IsEnabled = false;
                profileSettingsRadioButton.IsEnabled = false;
                profilesComboBox.IsEnabled = false;
                HintLabel.Visibility = Visibility.Hidden;
                // Reached only when the fetch in GetProfiles failed; a second failure is logged
                // and the null checks below treat the printer as having no policy.
                if (printerData == null)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "LoadPrinterData : Printer data is null so we read it from the service ");
                    try
                    {
                        printerData = MainWindow.Client.GetPrinterData(PrinterGuid, MainWindow.OemID);
                    }
                    catch(Exception ex) { Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadPrinterData : Error reading printer data from the service: " + ex.Message); }
                }

                // An active profile set on the printer takes priority. It forces UseProfile and
                // enables only the profile radio button, while the combo box stays disabled. It
                // also forces ConvertEachDoc and disables the merge option.
                if (printerData != null && !String.IsNullOrEmpty(printerData.ActiveProfile))
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "LoadPrinterData : Printer has active profile");
                    (this.DataContext as SettingsViewModel).UseProfile = true;
                    profileSettingsRadioButton.IsEnabled = true;
                    // ActiveProfile is used as the key as it stands, so it must be in the same
                    // format as the Profiles keys. If it is missing or was filtered out, the -1
                    // here is replaced by the first-item fallback at the end of the method.
                    if (Profiles.ContainsKey(printerData.ActiveProfile))
                        profilesComboBox.SelectedItem = Profiles[printerData.ActiveProfile];
                    else
                        profilesComboBox.SelectedIndex = -1;

                    // Shown whenever a policy fixes the choice, both here and in the
                    // ask-at-print-time branch.
                    HintLabel.Visibility = Visibility.Visible;
                    (this.DataContext as SettingsViewModel).ConvertEachDoc = true;
                    mergeAllDocsRadioButton.IsEnabled = false;
                }
                else
                {
                    // The policy forces asking for a profile at print time and does not let the
                    // user hide that dialog. Only that option is enabled and checked.
                    if (printerData != null && printerData.ShowSelectProfile == true && printerData.AllowHideDialog == false)
                    {
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "LoadPrinterData : Show select profile is set for this printer and Allow Hide Dialog is false");
                        (this.DataContext as SettingsViewModel).ShowSelectProfile = true;
                        showSelectProfileRadioButton.IsEnabled = true;
                        HintLabel.Visibility = Visibility.Visible;
                    }
                    else if (printerData == null || printerData.ShowSelectProfile == false || (printerData.ShowSelectProfile == true & printerData.AllowHideDialog == true))
                    {
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "LoadPrinterData : either show select profile is false or allow hide dialog is true");
                        showSelectProfileRadioButton.IsEnabled = true;
                        defaultSettingsRadioButton.IsEnabled = true;
                        profileSettingsRadioButton.IsEnabled = true;
                        profilesComboBox.IsEnabled = true;

                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "LoadPrinterData : try reading user setting from registry");
                        // A backslash separates registry keys, so the printer name has them
                        // replaced by commas. For example, the printer "\\srv\PDF" becomes
                        // ",,srv,PDF". The key is scoped by product major version and OEM id.
                        string path = "SOFTWARE\\Prilaria\\novaPDF " + App.MajorVersion + "\\" + MainWindow.OemID + "\\" + PrinterName.Replace('\\', ',');
                        // OpenSubKey returns null when the key is missing. The GetValue calls
                        // below then throw, the catches log it, both reads leave val null, and the
                        // user falls through to default settings.
                        RegistryKey rkResult = Registry.CurrentUser.OpenSubKey(path);
                        string val = null;
                        try
                        {
                            // GetValue returns null for a missing value, so ToString throws. The
                            // catch logs it and val stays null.
                            val = rkResult.GetValue("ShowSelectProfileDialog").ToString();
                        }
                        catch(Exception ex) { Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadPrinterData : error reading show select profile option from registry: " + ex.Message); }
                        // Only the exact string "1" restores ask-at-print-time. Any other value,
                        // or none, moves on to the stored profile check.
                        if (!string.IsNullOrEmpty(val) && val == "1")
                        {
                            (this.DataContext as SettingsViewModel).ShowSelectProfile = true;
                        }
                        else
                        {
                            // Cleared so that a failed second read cannot leave the first value in
                            // val.
                            val = null;
                            try
                            {
                                val = rkResult.GetValue("ActiveProfileGUID").ToString();
                            }
                            catch(Exception ex) { Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadPrinterData : error reading active profile key from registry: " + ex.Message); }
                            // With no stored profile Id, default settings are selected.
                            if (string.IsNullOrEmpty(val))
                            {
                                (this.DataContext as SettingsViewModel).UseDefaultSettings = true;
                                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadPrinterData : use default settings is true ");
                            }
                            else
                            {
                                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadPrinterData : use profile setting is true ");
                                (this.DataContext as SettingsViewModel).UseProfile = true;
                                // The stored Id may carry braces. For example, "{AB-CD}" becomes
                                // "AB-CD" here and "ab-cd" after ToLower below, which matches the
                                // Guid.ToString format of the Profiles keys.
                                val = val.Replace("{", "").Replace("}", "");
                                if (Profiles.ContainsKey(val.ToLower().ToString()))
                                    profilesComboBox.SelectedItem = Profiles[val.ToLower().ToString()];
                                else
                                    profilesComboBox.SelectedIndex = -1;
                            }
                        }
                        // Wrapped because rkResult is null when the key did not exist.
                        try
                        {
                            rkResult.Close();
                        }
                        catch { }
                    }
                }

                // Whichever branch set ask-at-print-time, the two output modes do not apply then,
                // so both are disabled.
                if ((this.DataContext as SettingsViewModel).ShowSelectProfile)
                {
                    mergeAllDocsRadioButton.IsEnabled = false;
                    convertEachDocRadioButton.IsEnabled = false;
                }

                // Whenever profiles exist, one is always selected. Setting SelectedIndex also
                // raises SelectionChanged, which loads that profile's preview fields.
                if (profilesComboBox.SelectedIndex == -1 && Profiles != null && Profiles.Count > 0)
                    profilesComboBox.SelectedIndex = 0;
            }
            catch(Exception ex) { Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "LoadPrinterData : Error: " + ex.Message); }
        }
        /// <summary>
        /// Updates the preview fields defining actual profile
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void profilesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while GetProfiles clears the list, and that event is ignored
            // here.
            if (profilesComboBox.SelectedItem != null)
            {
                try
                {
                SettingsViewModel viewModel = (this.DataContext as SettingsViewModel);
                // Finds the Id by its display name. If two profiles share a name, the first in
                // dictionary order wins. If none matches, Key is null, Guid.Parse throws, and the
                // catch logs it.
                viewModel.SelectedProfileGuid = Profiles.FirstOrDefault(x => x.Value == profilesComboBox.SelectedItem.ToString()).Key;
                // Takes the first child returned for the profile under a fixed component id. An
                // empty result throws, and the catch logs it. The view model then keeps the
                // preview values from the previous selection.
                string profileData =
                    MainWindow.Client.GetChildByComponent(Guid.Parse(viewModel.SelectedProfileGuid), Guid.Parse("AE0E11BD-7E16-42aa-94DE-CC8D98B547D9"), MainWindow.OemID)[0].Data;
                // The data is scanned as plain text, not parsed as XML. For
                // "<FileName>out</FileName>", startPos is -1+... no: IndexOf gives 0, plus 10 for
                // the tag length, so startPos is 10; endPos is 13, and Substring(10, 3) gives
                // "out". A missing tag gives a negative length, which throws and is logged.
                int startPos = profileData.IndexOf("<FileName>") + "<FileName>".Length;
                // Searching without the closing '>' still matches the first "</FileName>" tag.
                int endPos = profileData.IndexOf("</FileName");
                viewModel.FileNameView = profileData.Substring(startPos, endPos - startPos);

                startPos = profileData.IndexOf("<PromptSaveType>") + "<PromptSaveType>".Length;
                endPos = profileData.IndexOf("</PromptSaveType>");
                // ShowName is true only when the trimmed, lowercased PromptSaveType text equals
                // "none". For example, " None " gives true and "Always" gives false.
                viewModel.ShowName = profileData.Substring(startPos, endPos - startPos).Trim().ToLower().Equals("none");
                }
                catch(Exception ex) { Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "profilesComboBox_SelectionChanged : Error: " + ex.Message); }
            }
        }

        /// <summary>
        /// Rebuilds Profiles and the combo box from the presets the service returns for the current
        /// user, dropping profiles hidden for this printer and, when policy forbids them, private
        /// ones. Runs from the constructor and again after the profile manager exits.
        /// </summary>
        private void GetProfiles()
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GetProfiles : Begin reading profiles");
                //Read the printer and priinter group policies to see if there are any profiles to only use the public ones
                try
                {
                    // A failure is logged and the method carries on with printerData null, which
                    // means no restriction on private profiles.
                    if (printerData == null)
                        printerData = MainWindow.Client.GetPrinterData(PrinterGuid, MainWindow.OemID);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GetProfiles : After getting printer data from the service");
                }
                catch(Exception ex)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetProfiles : Error getting printer data from the service: " + ex.Message);
                }
                    bool restrictPrivateProfiles = false;
                    // Only an explicit false from a fetched policy restricts private profiles.
                    if (printerData != null && printerData.AllowPrivateProfiles == false)
                    {
                        restrictPrivateProfiles = true;
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GetProfiles : Do not allow private profiles is set");
                    }
                    else
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GetProfiles : allow private profiles is set");
                // Starts empty so that a failed service call below leaves no profiles instead of a
                // null list.
                Collection<Preset> result = new Collection<Preset>();
                try
                {
                    // Asks for the presets of a fixed component on behalf of the logged-on Windows
                    // user, identified by domain and user name.
                    result = MainWindow.Client.GetPresetsByComponent(new PresetsByUserRequest()
                    {
                        ComponentId = new Guid("24A7772A-B55E-4FAC-8DE2-9811DA6D927C"),
                        User = new User() { Domain = Environment.UserDomainName, Name = Environment.UserName }
                    }, MainWindow.OemID);
                   Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GetProfiles : After getting profiles from service");
                }
                catch (Exception ex) { Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetProfiles : Error getting profiles from the service: " + ex.Message); }

                // Cleared before refilling, so a repeat call after the profile manager does not
                // throw on duplicate keys in Add.
                Profiles.Clear();
                    // This call is outside the inner try blocks. If it throws, the outer catch
                    // logs it, Profiles stays empty, and the combo box keeps its old items.
                    Collection<PrinterInfo> allowedProfiles = MainWindow.Client.GetPrinterPublicProfilesInfo(PrinterGuid, MainWindow.OemID);
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GetProfiles : After getting public profiles info from service for this printer guid");
                if (result != null)
                    foreach (Preset profile in result)
                    {
                        // The Id string is compared as it stands with the ProfileGuid strings, so
                        // a profile is dropped only when both use the same text format.
                        if (IsVisibleProfile(profile.Id.ToString(), allowedProfiles))
                        {
                            // The condition reduces to: add the profile unless private profiles
                            // are restricted and this one is private.
                            if (!restrictPrivateProfiles || (restrictPrivateProfiles && profile.IsPrivate == false))
                                Profiles.Add(profile.Id.ToString(), profile.Name);
                        }
                    }
                

                // Gives the combo box this window as its own DataContext, replacing the inherited
                // view model. Its items are filled by hand below, not through binding.
                profilesComboBox.DataContext = this;
                // Clearing the items may raise SelectionChanged with no selection, which the
                // handler ignores.
                profilesComboBox.Items.Clear();
                
                if (Profiles.Count > 0)
                {
                    // The names appear in the order the dictionary enumerates its entries.
                    foreach (string pName in Profiles.Values)
                        profilesComboBox.Items.Add(pName);
                    // Selects the view model's current profile again if it survived the filtering;
                    // otherwise the first profile is selected below. Either selection runs the
                    // SelectionChanged handler.
                    if ((this.DataContext as SettingsViewModel).SelectedProfileGuid != null && Profiles.ContainsKey((this.DataContext as SettingsViewModel).SelectedProfileGuid))
                    {
                        profilesComboBox.SelectedItem = Profiles[(this.DataContext as SettingsViewModel).SelectedProfileGuid];
                    }
                    if (profilesComboBox.SelectedIndex == -1)
                        profilesComboBox.SelectedIndex = 0;
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GetProfiles : After adding profiles to the list");
                }
                else
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GetProfiles : no profile was found");
            }
            catch(Exception ex) { Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetProfiles : Error : " + ex.Message); }
        }
        /// <summary>
        /// Verifies if the profile is not ignored for the printer or group
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool IsVisibleProfile(String guid, Collection<PrinterInfo> data)
        {
            // If data is null, the foreach throws, the catch logs it, and the profile counts as
            // visible.
            try
            {
                foreach (PrinterInfo pd in data)
                    if (pd.ProfileGuid == guid && !pd.IsVisible)
                    {
                        return false;
                    }
            }
            catch(Exception ex) { Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "IsVisibleProfile : Error: " + ex.Message); }
            // A profile is visible unless some entry for this printer names it and has IsVisible
            // set to false.
            return true;
        }

        private void ProfileManagerButton_Click(object sender, RoutedEventArgs e)
        {
            // remember profile selection manually in variables because Selectionged event on combobox will get called multiple times
            object profileSelection = profilesComboBox.SelectedItem;

            #region Read install path from registry and calls profile manager with * mode=* parameter so we can choose to show the printers single or tabbed view

            string openKeyAsSubPath = "SOFTWARE\\Prilaria\\novaPDF "+App.MajorVersion;
            // Read from the local machine hive. If the key is missing, no manager is started, but
            // the profile list below is still reloaded.
            RegistryKey rkResult = Registry.LocalMachine.OpenSubKey(openKeyAsSubPath);
            if (rkResult != null)
            {
                // GUIPath holds the folder of the installed GUI tools, and it is used both as the
                // program folder and as the working directory.
                string keyValueAsString = rkResult.GetValue("GUIPath").ToString();

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = keyValueAsString + "\\ProfileManager.exe";
                startInfo.WorkingDirectory = keyValueAsString;
                // For example, with OemID "X", Port "5000" and printer "PDF" this gives "*oemid=X
                // *port=5000 *mode=adm*printer=PDF", and " *layout" is added only for one specific
                // OEM id. Without an OEM id, or with a negative port, only "*mode=adm" is passed.
                startInfo.Arguments = MainWindow.OemID != null && Convert.ToInt32(MainWindow.Port) > -1 ? "*oemid=" + MainWindow.OemID + " *port=" + MainWindow.Port +
                    " *mode=adm*printer=" + PrinterName +
                    (MainWindow.OemID == "nPdfSdk" + App.MajorVersion + "_Prilaria" ? " *layout" : "") : "*mode=adm";

                Process p = Process.Start(startInfo);
                // Blocks the UI thread until the manager closes, so the reload below sees every
                // profile change made there.
                p.WaitForExit();
            }
            #endregion

            // GetProfiles clears the combo box, which is why the selection was saved beforehand.
            GetProfiles();

            if (Profiles.Count > 0)
            {
                // If the profile selected before is still listed under the same name, it is
                // selected again and the method returns, leaving the SelectionChanged event to
                // refresh the preview.
                if (profileSelection != null && Profiles.Values.Contains(profileSelection))
                {
                    profilesComboBox.SelectedItem = profileSelection;
                    return;
                }

                profileSelection = profilesComboBox.SelectedItem;
                // Otherwise the selection GetProfiles chose is kept, and the handler is called
                // directly to refresh the preview fields for it.
                profilesComboBox_SelectionChanged(null, null);
            }
        }


        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsViewModel model = (this.DataContext as SettingsViewModel);
            // Merging under default settings needs a target PDF file; every other case needs only
            // a folder.
            if (model.MergeAllDocs && model.UseDefaultSettings)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Multiselect = false;
                openFileDialog.Filter = "(*.pdf)|*.pdf";
                // Lets the user type the name of a PDF that does not exist yet.
                openFileDialog.CheckFileExists = false;
                if (openFileDialog.ShowDialog() == true)
                {
                    // Splits the full path into folder and name. For example, "C:\out\report.pdf"
                    // gives lastIndex 6 and a dot at 13, so FolderName is "C:\out" and FileName is
                    // Substring(7, 6), which is "report".
                    int lastIndex = openFileDialog.FileName.LastIndexOf("\\");
                    model.FolderName = openFileDialog.FileName.Substring(0, lastIndex);
                    model.FileName = openFileDialog.FileName.Substring(lastIndex + 1, openFileDialog.FileName.LastIndexOf(".") - lastIndex - 1);
                    // The text box shows the full path, and OKButton_Click splits it again from
                    // the text box.
                    FolderFileNameTextBox.Text = openFileDialog.FileName;
                }
            }
            else
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    model.FolderName = dialog.SelectedPath;
                    FolderFileNameTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Validation applies only to default settings. Ask-at-print-time and profile mode close
        /// right away with DialogResult true.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SettingsViewModel model = (this.DataContext as SettingsViewModel);
                bool cancelAction = false;
                if (model.UseDefaultSettings)
                {
                    // The text box value overrides what Browse stored, so typed paths and inserted
                    // macros are what count.
                    if (FolderFileNameTextBox.Text != null && FolderFileNameTextBox.Text != string.Empty)
                    {
                        if (model.MergeAllDocs)
                        {
                            model.FileName = FolderFileNameTextBox.Text;
                            // set folder and file name out of this
                            int lastIndex = model.FileName.LastIndexOf("\\");
                            // Applied only when a backslash follows the first character. A bare
                            // name stays whole in FileName, and FolderName keeps its earlier
                            // value.
                            if (lastIndex > 0)
                            {
                                model.FolderName = model.FileName.Substring(0, lastIndex);
                                // The extension is cut at the last dot. For example,
                                // "D:\pdf\merged.pdf" gives FolderName "D:\pdf" and FileName
                                // "merged", and "D:\pdf\merged" gives "merged" too.
                                if (model.FileName.Contains("."))
                                    model.FileName = model.FileName.Substring(lastIndex + 1, model.FileName.LastIndexOf(".") - lastIndex - 1);
                                else
                                    model.FileName = model.FileName.Substring(lastIndex + 1, model.FileName.Length - lastIndex - 1);
                            }
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "OKButton_Click : File name for the merged doc is set to :" + model.FileName);
                        }
                        else if (model.ConvertEachDoc)
                        {
                            // In per-document mode the whole text is the output folder.
                            model.FolderName = FolderFileNameTextBox.Text;
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "OKButton_Click : Convert each doc into folder :" + model.FolderName);
                        }
                    }
                    if (!cancelAction)
                    {
                        // With no folder the dialog stays open and shows an information message.
                        if (model.FolderName == null || model.FolderName == string.Empty)
                        {
                            cancelAction = true;
                            new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Information, CustomControls.MessageBoxWindow.BoxType.OK)
                            {
                                MessageCaption = String.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                                MessageText = MainWindow._resources["EmptyFolderNameMessage"].ToString(),
                                Icon = this.Icon,
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            }.ShowDialog();
                        }
                        // if the folder already holds PDF files, ask about overwriting
                        else if (!confirmedOverwriting && !model.FolderName.Contains("[") && !model.FolderName.Contains("]") && Directory.Exists(model.FolderName) && new DirectoryInfo(model.FolderName).GetFiles("*.pdf", SearchOption.TopDirectoryOnly).Count() > 0)
                        {
                            // Reached only when overwriting is not yet confirmed, the path
                            // contains no square brackets (the default macro delimiters used in
                            // MacroMenuItem_Click), and the existing directory holds at least one
                            // top-level PDF.
                            var overwriteMessage = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Warning, CustomControls.MessageBoxWindow.BoxType.OKCancel)
                            {
                                MessageCaption = String.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                                MessageText = MainWindow._resources["OverwriteMessage"].ToString(),
                                Icon = this.Icon,
                                Owner = this,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                            };
                            overwriteMessage.ShowDialog();
                            // Anything but OK keeps the dialog open and leaves the flag unset, so
                            // the next OK click asks again.
                            if (overwriteMessage.Result != CustomControls.MessageBoxWindow.ActualResult.OK)
                                cancelAction = true;
                            else
                                confirmedOverwriting = true;
                        }


                        // This check runs even when the folder was just found empty, so a single
                        // click can show both messages.
                        if (model.MergeAllDocs)
                        {
                            if (model.FileName == null || model.FileName == string.Empty)
                            {
                                new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Information, CustomControls.MessageBoxWindow.BoxType.OK)
                                {
                                    MessageCaption = String.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                                    MessageText = MainWindow._resources["EmptyFileNameMessage"].ToString(),
                                    Icon = this.Icon,
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                                }.ShowDialog();
                                cancelAction = true;
                            }
                        }
                    }
                    
                }
                // Setting DialogResult closes the modal window and returns true to the ShowDialog
                // caller.
                if (!cancelAction)
                    this.DialogResult = true;
            }
            catch(Exception ex) { Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "OKButton_Click : Error : " + ex.Message); }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false to the caller.
            this.Close();
        }

        private void mergeAllDocsRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Cleared so that a folder path typed for per-document mode is not read as the merged
            // file path in OKButton_Click.
            FolderFileNameTextBox.Text = string.Empty;
        }

        private void MacroButton_Click(object sender, RoutedEventArgs e)
        {
            // The macro menu is built only on the first click and then reused.
            if (MacroButton.ContextMenu == null)
            {
                SettingsViewModel model = (this.DataContext as SettingsViewModel);
                NovaPDFUtils.NovaUtil.MacroContextMenu menu = new NovaPDFUtils.NovaUtil.MacroContextMenu();

                // Only the macros that can make sense in a folder or file name are shown; page,
                // document metadata and PDF file name entries are hidden.
                menu.PageIndexVisibility = Visibility.Hidden;
                menu.PageCountVisibility = Visibility.Hidden;
                menu.DocumentNameVisibility = Visibility.Visible;
                menu.DocumentTitleVisibility = Visibility.Hidden;
                menu.DocumentSubjectVisibility = Visibility.Hidden;
                menu.DocumentAuthorVisibility = Visibility.Hidden;
                menu.DateVisibility = Visibility.Visible;
                menu.YearVisibility = Visibility.Visible;
                menu.MonthVisibility = Visibility.Visible;
                menu.DayVisibility =  Visibility.Visible;

                menu.TimeVisibility = Visibility.Visible;
                menu.HourVisibility = Visibility.Visible;
                menu.MinuteVisibility = Visibility.Visible;
                menu.SecondVisibility = Visibility.Visible;
                menu.CounterVisibility = Visibility.Visible;

                menu.WorkstationVisibility = Visibility.Visible;
                menu.UserNameVisibility = Visibility.Visible;
                menu.DomainVisibility = Visibility.Visible;

                menu.PDFFileNameVisibility = Visibility.Hidden;
                menu.ApplicationNameVisibility = Visibility.Visible;
                menu.PrinterNameVisibility = Visibility.Visible;

                menu.ProfileNameVisibility = Visibility.Visible;
                // The custom delimiters are used only when both are configured. Otherwise the menu
                // keeps its own defaults.
                if (model.Macros != null && model.Macros.ContainsKey("macroStart") && model.Macros.ContainsKey("macroEnd"))
                {
                    menu.MacroStart = model.Macros["macroStart"].ToString();
                    menu.MacroEnd = model.Macros["macroEnd"].ToString();
                }

                // The menu's bindings read the visibility and delimiter properties of the menu
                // object, which is why it becomes the DataContext.
                MacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                MacroButton.ContextMenu.DataContext = menu;

                if (MacroButton.ContextMenu.Items != null)
                {
                    // Only top-level MenuItem entries get the Click handler; other kinds of items
                    // are skipped.
                    foreach (var item in MacroButton.ContextMenu.Items)
                    {
                        if (item is MenuItem)
                            (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }
            if (MacroButton.ContextMenu != null)
            {
                // The menu is opened in code, anchored to the button, so a normal left click shows
                // it.
                MacroButton.ContextMenu.PlacementTarget = MacroButton;
                MacroButton.ContextMenu.IsOpen = true;
                controls.AddContextMenuEventHandler(MacroButton.ContextMenu, null, false);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                SettingsViewModel model = (this.DataContext as SettingsViewModel);
                // Tag holds the macro code written with square brackets. These are swapped for the
                // configured delimiters, so "[X]" with start "<" and end ">" becomes "<X>".
                string code = item.Tag.ToString();
                if (model.Macros != null && model.Macros.ContainsKey("macroStart") && model.Macros.ContainsKey("macroEnd"))
                {
                    code = code.Replace("[", model.Macros["macroStart"].ToString());
                    code = code.Replace("]", model.Macros["macroEnd"].ToString());
                }
                // Inserts at the caret and moves the caret past the inserted code. For example,
                // text "ab" with caret 1 and code "[X]" gives "a[X]b" with the caret at 4.
                int caretIndex = FolderFileNameTextBox.CaretIndex;
                FolderFileNameTextBox.Text = FolderFileNameTextBox.Text.Insert(caretIndex, code);
                FolderFileNameTextBox.CaretIndex = caretIndex + code.Length;
            }
        }

        private void showSelectProfileRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // The output modes do not apply when a profile is chosen at print time, so both are
            // disabled.
            if ((sender as RadioButton).IsChecked == true)
            {
                mergeAllDocsRadioButton.IsEnabled = false;
                convertEachDocRadioButton.IsEnabled = false;
            }
        }

        private void defaultSettingsRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Enables both output modes again, undoing the ask-at-print-time handler or the
            // disabling done in LoadPrinterData.
            if (!mergeAllDocsRadioButton.IsEnabled)
            {
                mergeAllDocsRadioButton.IsEnabled = true;
                convertEachDocRadioButton.IsEnabled = true;
            }
        }

    }
}
