/*
 * Backs a modal WPF window where the user chooses, for one printer, between asking for a profile
 * at print time, using default settings, or using a saved profile, and picks the output folder or
 * merged file name. The constructor binds the SettingsViewModel, then GetProfiles fills the
 * Profiles map and combo box from the service, and only after that does LoadPrinterData apply the
 * printer's service-side policy and the user's per-printer registry choice, enabling radio buttons
 * to match. Both loaders share the cached printerData, so the service is queried for it once when
 * that first fetch succeeds. Selecting a profile copies its file-name details from the service
 * into the view model, and OK validates paths only in default-settings mode before closing with a
 * true dialog result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using ServiceClient;
using ServiceClient.WAFService;
using System.Windows.Controls;
using CustomControls;
using System.Diagnostics;
using Microsoft.Win32;
using System.Linq;
using System.Windows.Media;
using System.IO;
using Telemetry;
using NovaPDFUtils.NovaUtil;

namespace Startup
{
    /// <summary>
    /// Interaction logic for PrintingSettingsWindow.xaml
    /// </summary>
    public partial class PrintingSettingsWindow : Window
    {
        /// <summary>
        /// Printer data from the service, cached here so GetProfiles and LoadPrinterData share one
        /// fetch; it stays null if the service call fails, and both loaders then treat the printer
        /// as having no policy.
        /// </summary>
        private PrinterProfilesData printerData = null;
        /// <summary>
        /// Maps each visible profile's id string to its display name; the combo box holds only the
        /// names, so every lookup from a selected item back to an id goes through this map's
        /// values.
        /// </summary>
        public Dictionary<string, string> Profiles;
        /// <summary>
        /// Used both for the service calls and, with backslashes turned into commas, as the last
        /// part of the per-user registry key read by LoadPrinterData.
        /// </summary>
        public string PrinterName;
        public string PrinterGuid;
        
        /// <summary>
        /// Static, so once the user agrees to write into a folder that already holds PDF files, the
        /// prompt is skipped for every later window in the same process, not only this one.
        /// </summary>
        private static bool confirmedOverwriting = false;
        private ControlsManagement controls;

        /// <summary>
        /// Order matters here: the DataContext must be set before GetProfiles, which reads
        /// SelectedProfileGuid from it, and GetProfiles must fill Profiles before LoadPrinterData
        /// tries to select the active profile by id.
        /// </summary>
        public PrintingSettingsWindow(string printerName, string printerGuid, ImageSource icon, SettingsViewModel viewModel, ControlsManagement controls)
        {
            // Each log call builds a StackFrame with file information to record the source file
            // and line; without debug symbols those values come back empty or zero, but the
            // message text is still written.
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "PrintingSettingsWindow : Start creating the PrintingSettingsWindow for printerName: " + printerName + ", printerGuid: " + printerGuid);
            InitializeComponent();

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                "PrintingSettingsWindow : After initializing components");
            this.DataContext = viewModel;
            Profiles = new Dictionary<string, string>();
            PrinterName = printerName;
            PrinterGuid = printerGuid;

            GetProfiles();

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                "PrintingSettingsWindow : After reading profiles");

            this.Icon = icon;
            this.controls = controls;

            LoadPrinterData();

            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                "PrintingSettingsWindow : After loading printer data components");
        }

        /// <summary>
        /// Resets the three mode flags and locks every mode control first, then unlocks only what
        /// the printer's policy allows, so a choice left from an earlier state cannot survive a
        /// stricter policy.
        /// </summary>
        private void LoadPrinterData()
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                "LoadPrinterData : Start ");

                (this.DataContext as SettingsViewModel).ShowSelectProfile = false;
                (this.DataContext as SettingsViewModel).UseDefaultSettings = false;
                (this.DataContext as SettingsViewModel).UseProfile = false;
                (this.DataContext as SettingsViewModel).LoadPrinterChoice(MainWindow.OemID, PrinterName);
                // All mode controls start disabled; the branches below enable exactly the ones the
                // current policy permits.
                showSelectProfileRadioButton.IsEnabled = false;
                defaultSettingsRadioButton.IsEnabled = false;
                profileSettingsRadioButton.IsEnabled = false;
                profilesComboBox.IsEnabled = false;
                HintLabel.Visibility = Visibility.Hidden;

                // GetProfiles normally fills printerData already; this second attempt only runs
                // when that earlier fetch failed or returned null.
                if (printerData == null)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                     System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                     "LoadPrinterData : Printer data is null so we read it from the service ");
                    // A failed fetch is logged and swallowed, leaving printerData null, which
                    // routes the code into the last branch where the user may choose freely.
                    try
                    {
                        printerData = MainWindow.Client.GetPrinterData(PrinterGuid, MainWindow.OemID);
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                           System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "LoadPrinterData : Error reading printer data from the service: " + ex.Message);
                    }
                }

                // First case: the printer has an enforced active profile, so profile mode is
                // forced and only the profile radio button is enabled, while the combo box stays
                // disabled to show that profile.
                if (printerData != null && !string.IsNullOrEmpty(printerData.ActiveProfile))
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "LoadPrinterData : Printer has active profile");
                    (this.DataContext as SettingsViewModel).UseProfile = true;
                    profileSettingsRadioButton.IsEnabled = true;
                    // The active profile id is looked up as it comes from the service, with no
                    // brace stripping or lowercasing, so it only matches when it has the same form
                    // as the Profiles keys.
                    if (Profiles.ContainsKey(printerData.ActiveProfile))
                    {
                        profilesComboBox.SelectedItem = Profiles[printerData.ActiveProfile];
                    }
                    else
                    {
                        // An unknown active profile leaves nothing selected here; the fallback at
                        // the end of the method then picks the first entry when any exist.
                        profilesComboBox.SelectedIndex = -1;
                    }

                    HintLabel.Visibility = Visibility.Visible;
                    (this.DataContext as SettingsViewModel).ConvertEachDoc = true;
                    // With an enforced profile each document is converted separately, and merging
                    // is locked off.
                    mergeAllDocsRadioButton.IsEnabled = false;
                }
                else if (printerData != null && printerData.ShowSelectProfile == true && printerData.AllowHideDialog == false)
                {
                    // Second case: the printer demands the profile prompt and does not let the
                    // user hide it, so select-profile mode is forced and is the only enabled
                    // choice.
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                       System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "LoadPrinterData : Show select profile is set for this printer and Allow Hide Dialog is false");
                    (this.DataContext as SettingsViewModel).ShowSelectProfile = true;
                    showSelectProfileRadioButton.IsEnabled = true;
                    HintLabel.Visibility = Visibility.Visible;
                }
                else if (printerData == null || (printerData.ShowSelectProfile == true && printerData.AllowHideDialog == true) || printerData.ShowSelectProfile == false)
                {
                    // Third case covers no printer data at all, or a policy that leaves the choice
                    // to the user; every mode control is enabled and the user's saved choice is
                    // read from the registry.
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "LoadPrinterData : either show select profile is false or allow hide dialog is true");
                    showSelectProfileRadioButton.IsEnabled = true;
                    defaultSettingsRadioButton.IsEnabled = true;
                    profileSettingsRadioButton.IsEnabled = true;
                    profilesComboBox.IsEnabled = true;

                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "LoadPrinterData : try reading user setting from registry");
                    // Backslashes in the printer name are replaced with commas because a backslash
                    // separates registry key levels; for example a printer named \\srv\p1 becomes
                    // the subkey ,,srv,p1.
                    string regKey = "SOFTWARE\\Prilaria\\novaPDF " + App.MajorVersion + "\\" + MainWindow.OemID + "\\" + PrinterName.Replace('\\', ',');
                    // OpenSubKey returns null when the key is missing; the GetValue calls below
                    // then throw inside their try blocks, are logged, and the code falls through
                    // to default settings.
                    RegistryKey oRegKey = Registry.CurrentUser.OpenSubKey(regKey);
                    string value = null;
                    try
                    {
                        value = oRegKey.GetValue("ShowSelectProfileDialog").ToString();
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                            System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "LoadPrinterData : error reading show select profile option from registry: " + ex.Message);
                    }
                    // Only the exact string "1" turns on the select-profile mode; any other value,
                    // or a missing one, goes on to check for a saved profile id.
                    if (!string.IsNullOrEmpty(value) && value == "1")
                    {
                        (this.DataContext as SettingsViewModel).ShowSelectProfile = true;
                    }
                    else
                    {
                        value = null;
                        try
                        { 
                            value = oRegKey.GetValue("ActiveProfileGUID").ToString();
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                            System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                            "LoadPrinterData : error reading active profile key from registry: " + ex.Message);
                        }

                        // No saved profile id means the user's stored choice is default settings.
                        if (string.IsNullOrEmpty(value))
                        {
                            (this.DataContext as SettingsViewModel).UseDefaultSettings = true;
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                            System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                            "LoadPrinterData : use default settings is true ");
                        }
                        else
                        {
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                            System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                            "LoadPrinterData : use profile setting is true ");
                            (this.DataContext as SettingsViewModel).UseProfile = true;
                            // The saved id is stripped of braces and lowercased before lookup, so
                            // "{AB-12}" is looked up as "ab-12"; it only matches keys stored in
                            // that lowercase, brace-free form.
                            value = value.Replace("{", "").Replace("}", "");
                            if (Profiles.ContainsKey(value.ToLower()))
                            {
                                profilesComboBox.SelectedItem = Profiles[value.ToLower()];
                            }
                            else
                            {
                                profilesComboBox.SelectedIndex = -1;
                            }
                        }
                    }

                    try
                    {
                        // Close is wrapped because oRegKey may be null here; the exception from
                        // that is ignored on purpose since nothing was opened.
                        oRegKey.Close();
                    }
                    catch
                    { }
                }

                // Select-profile mode picks the output layout at print time, so both output mode
                // buttons are locked whichever branch set the flag.
                if ((this.DataContext as SettingsViewModel).ShowSelectProfile)
                {
                    mergeAllDocsRadioButton.IsEnabled = false;
                    convertEachDocRadioButton.IsEnabled = false;
                }

                // Whatever branch ran, the combo box ends with the first profile selected when it
                // holds any profile and nothing was matched, which in turn fires SelectionChanged
                // and loads that profile's details.
                if (profilesComboBox.SelectedIndex == -1 && Profiles != null && Profiles.Count > 0)
                {
                    profilesComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                "LoadPrinterData : Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs both for user picks and for programmatic selection from the loaders; it ignores
        /// sender and event args, so ProfileManagerButton_Click can call it with nulls.
        /// </summary>
        private void profilesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (profilesComboBox.SelectedItem != null)
            {
                try
                {
                var viewModel = this.DataContext as SettingsViewModel;
                // Maps the selected name back to its id; if two profiles share a name, the first
                // key found in the dictionary wins.
                viewModel.SelectedProfileGuid = Profiles.FirstOrDefault(x => x.Value == profilesComboBox.SelectedItem.ToString()).Key;
                // Fetches the child presets of the selected profile for a fixed component id; only
                // the first returned preset is used, and an empty result throws and is logged by
                // the catch below.
                Collection<Preset> presets = MainWindow.Client.GetChildByComponent(Guid.Parse(viewModel.SelectedProfileGuid),
                Guid.Parse("AE0E11BD-7E16-42aa-94DE-CC8D98B547D9"), MainWindow.OemID);
                string curveData = presets[0].Data;
                // The offset 10 is the length of the opening <FileName> tag; for data
                // "<FileName>out</FileName>" start is 10, end is 13, and the substring is "out"; a
                // missing tag makes the offsets wrong and the Substring call throws into the
                // catch.
                int start = curveData.IndexOf("<FileName>") + 10;
                int end = curveData.IndexOf("</FileName");
               
                viewModel.FileNameView = curveData.Substring(start, end - start);

                // The offset 16 is the length of the opening <PromptSaveType> tag, read the same
                // way as the file name above.
                start = curveData.IndexOf("<PromptSaveType>") + 16;
                end = curveData.IndexOf("</PromptSaveType>");

                // ShowName is true only when the prompt type text, trimmed and lowercased, is
                // exactly "none"; any other value, such as an empty tag, gives false.
                viewModel.ShowName = curveData.Substring(start, end - start).Trim().ToLower().Equals("none");
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                    "profilesComboBox_SelectionChanged : Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds Profiles and the combo box from scratch; it is called from the constructor and
        /// again after the external profile manager closes, so it must tolerate being run more than
        /// once.
        /// </summary>
        private void GetProfiles()
        {
            try
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                "GetProfiles : Begin reading profiles");
                Collection<Preset> result = new Collection<Preset>();
                try
                {
                    // On the first call from the constructor printerData is still null, so this is
                    // where the shared printer data is normally fetched.
                    if (printerData == null)
                    {
                        printerData = MainWindow.Client.GetPrinterData(PrinterGuid, MainWindow.OemID);
                    }
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "GetProfiles : After getting printer data from the service");
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                    "GetProfiles : Error getting printer data from the service: " + ex.Message);
                }

                // Private profiles are filtered out only when printer data was loaded and
                // explicitly forbids them; with no printer data they are allowed.
                bool doNotAllowPrivateProfiles = false;
                if (printerData != null && printerData.AllowPrivateProfiles == false)
                {
                    doNotAllowPrivateProfiles = true;
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "GetProfiles : Do not allow private profiles is set");
                }
                else
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "GetProfiles : allow private profiles is set");
                }

                try
                {
                    // Requests the presets of a fixed component for the current Windows user,
                    // identified by domain and user name; a failure is logged and leaves result as
                    // the empty collection created above.
                    result = MainWindow.Client.GetPresetsByComponent(new PresetsByUserRequest()
                                        {
                                            ComponentId = Guid.Parse("24A7772A-B55E-4FAC-8DE2-9811DA6D927C"),
                                            User = new ServiceClient.WAFService.User()
                                            {
                                                Domain = Environment.UserDomainName, 
                                                Name = Environment.UserName
                                            }
                                        }, MainWindow.OemID, false, null, false);
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "GetProfiles : After getting profiles from service");
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                    "GetProfiles : Error getting profiles from the service: " + ex.Message);
                }

                // Clearing happens before the public-info call, which has no own try block; if
                // that call throws, the outer catch logs it and the map and combo box keep
                // whatever state they had reached.
                Profiles.Clear();
                Collection<PrinterInfo> data = MainWindow.Client.GetPrinterPublicProfilesInfo(PrinterGuid, MainWindow.OemID);
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "GetProfiles : After getting public profiles info from service for this printer guid");
                if (result != null)
                {
                    foreach (Preset item in result)
                    {
                        // A profile is kept when the printer does not hide it and it is either
                        // public or private profiles are allowed; a repeated id would make Add
                        // throw and stop the refill in the outer catch.
                        if (IsVisibleProfile(item.Id.ToString(), data) && ((!doNotAllowPrivateProfiles) || (doNotAllowPrivateProfiles && !item.IsPrivate)))
                        {
                            Profiles.Add(item.Id.ToString(), item.Name);
                        }
                    }
                }

                // Items are added by hand rather than bound, so the old list is cleared first to
                // avoid duplicates on a refresh.
                profilesComboBox.DataContext = this;
                profilesComboBox.Items.Clear();
                if (Profiles.Count > 0)
                {
                    foreach (string profileName in Profiles.Values)
                    {
                        profilesComboBox.Items.Add(profileName);
                    }

                    // Restores the profile already chosen in the view model when it survived the
                    // refresh; setting SelectedItem raises SelectionChanged and reloads that
                    // profile's details.
                    if ((DataContext as SettingsViewModel).SelectedProfileGuid != null && Profiles.ContainsKey((DataContext as SettingsViewModel).SelectedProfileGuid))
                    {
                        profilesComboBox.SelectedItem = Profiles[(DataContext as SettingsViewModel).SelectedProfileGuid];
                    }

                    // Falls back to the first profile so the combo box never stays empty when
                    // profiles exist.
                    if (profilesComboBox.SelectedIndex == -1)
                    {
                        profilesComboBox.SelectedIndex = 0;
                    }
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "GetProfiles : After adding profiles to the list");
                }
                else
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                    "GetProfiles : no profile was found");
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                "GetProfiles : Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Treats a profile as visible unless the printer info lists the same id with IsVisible
        /// false; ids absent from the list count as visible, and a null list throws inside the try
        /// and also yields true.
        /// </summary>
        private bool IsVisibleProfile(string guid, Collection<PrinterInfo> data)
        {
            try
            {
                foreach (PrinterInfo item in data)
                {
                    // Ids are compared as plain, case-sensitive strings, so both sides must use
                    // the same text form to match.
                    if (item.ProfileGuid == guid && !item.IsVisible)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                "IsVisibleProfile : Error: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Launches the external profile manager and blocks until it exits, then reloads the
        /// profile list because profiles may have been added, renamed or removed meanwhile.
        /// </summary>
        private void ProfileManagerButton_Click(object sender, RoutedEventArgs e)
        {
            // The selected name is saved before the reload so the same profile can be reselected
            // if it still exists.
            object selectedProfile = profilesComboBox.SelectedItem;
            string regKey = "SOFTWARE\\Prilaria\\novaPDF " + App.MajorVersion;
            // The install folder comes from the machine-wide key; when that key is missing nothing
            // is launched, but the profile list is still refreshed.
            RegistryKey oRegKey = Registry.LocalMachine.OpenSubKey(regKey);
            if (oRegKey != null)
            {
                string installDir = oRegKey.GetValue("GUIPath").ToString();
                // With an OEM id and a port of zero or more, the oem id, port, admin mode and
                // printer are passed, and the layout switch is added only for one specific OEM id;
                // otherwise only admin mode is passed.
                var processStart = new ProcessStartInfo
                {
                    FileName = installDir + "\\ProfileManager.exe",
                    WorkingDirectory = installDir,
                    Arguments = MainWindow.OemID != null && Convert.ToInt32(MainWindow.Port) > -1 ? "*oemid=" + MainWindow.OemID + " *port=" + MainWindow.Port + " *mode=adm" + "*printer=" + PrinterName + (MainWindow.OemID == "nPdfSdk" + App.MajorVersion + "_Prilaria" ? " *layout" : "") : "*mode=adm",
                };
                var process = Process.Start(processStart);
                // WaitForExit runs on the UI thread, so this window does not respond until the
                // profile manager closes.
                process.WaitForExit();
            }

            GetProfiles();

            // With no profiles left, GetProfiles has already emptied the combo box and there is
            // nothing to select.
            if (Profiles.Count > 0)
            {
                if (selectedProfile != null && Profiles.Values.Contains(selectedProfile))
                {
                    profilesComboBox.SelectedItem = selectedProfile;
                }
                else
                {
                    selectedProfile = profilesComboBox.SelectedItem;
                    // The old profile is gone, so the handler is called directly to load the
                    // details of whatever GetProfiles selected; it ignores its arguments, so the
                    // nulls are accepted.
                    profilesComboBox_SelectionChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Merging into one file with default settings needs a full file path, so a file dialog is
        /// shown; every other case only needs a folder.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as SettingsViewModel;
            if (viewModel.MergeAllDocs && viewModel.UseDefaultSettings)
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Multiselect = false;
                dlg.Filter = "(*.pdf)|*.pdf";
                dlg.CheckFileExists = false;
                if (dlg.ShowDialog() == true)
                {
                    // Splits the chosen path at the last backslash; for C:\Out\report.pdf the
                    // index is 6, the folder is C:\Out and, with the dot at 13, the name is the 6
                    // characters "report".
                    int index = dlg.FileName.LastIndexOf(@"\");
                    viewModel.FolderName = dlg.FileName.Substring(0, index);
                    viewModel.FileName = dlg.FileName.Substring(index + 1, dlg.FileName.LastIndexOf(".") - index - 1);
                    // The text box shows the full path, which OKButton_Click later splits again
                    // into folder and name.
                    FolderFileNameTextBox.Text = dlg.FileName;
                }
            }
            else
            {
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.ShowNewFolderButton = true;

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    viewModel.FolderName = dlg.SelectedPath;
                    FolderFileNameTextBox.Text = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Only default-settings mode is validated; in profile or select-profile mode the window
        /// closes with a true result straight away.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewModel = this.DataContext as SettingsViewModel;
                bool hasError = false;
                if (viewModel.UseDefaultSettings)
                {
                    // The text box wins over values set by BrowseButton_Click, since the user may
                    // have typed or added macros after browsing; an empty box keeps the earlier
                    // view model values.
                    if (FolderFileNameTextBox.Text != null && FolderFileNameTextBox.Text != string.Empty)
                    {
                        if (viewModel.MergeAllDocs)
                        {
                            viewModel.FileName = FolderFileNameTextBox.Text;

                            // An index of zero or less (no backslash, or one only at the start)
                            // leaves the whole text as the file name and keeps the previous
                            // FolderName.
                            int index = viewModel.FileName.LastIndexOf(@"\");
                            if (index > 0)
                            {
                                viewModel.FolderName = viewModel.FileName.Substring(0, index);
                                // The dot must come after the last backslash to count as an
                                // extension; for C:\a.b\file the dot at 4 is before the backslash
                                // at 6, so the name is the whole tail "file".
                                if (viewModel.FileName.LastIndexOf(".") > index)
                                {
                                    viewModel.FileName = viewModel.FileName.Substring(index + 1, viewModel.FileName.LastIndexOf(".") - index - 1);
                                }
                                else
                                {
                                    viewModel.FileName = viewModel.FileName.Substring(index + 1, viewModel.FileName.Length - index - 1);
                                }
                            }

                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                                "OKButton_Click : File name for the merged doc is set to :" + viewModel.FileName);
                        }
                        else if (viewModel.ConvertEachDoc)
                        {
                            viewModel.FolderName = FolderFileNameTextBox.Text;
                            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                           System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO",
                                "OKButton_Click : Convert each doc into folder :" + viewModel.FolderName);
                        }
                    }

                    if (!hasError)
                    {
                        // A missing folder blocks closing whatever the output mode, with the
                        // message built from shared resource strings.
                        if (viewModel.FolderName == null || viewModel.FolderName == string.Empty)
                        {
                            hasError = true;
                            MessageBoxWindow Msg = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK);
                            Msg.MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion);
                            Msg.MessageText = MainWindow._resources["EmptyFolderNameMessage"].ToString();
                            Msg.Icon = Icon;
                            Msg.Owner = this;
                            Msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            Msg.ShowDialog();
                        }
                        else if (!confirmedOverwriting && !viewModel.FolderName.Contains("[") && !viewModel.FolderName.Contains("]") && Directory.Exists(viewModel.FolderName) && new DirectoryInfo(viewModel.FolderName).GetFiles("*.pdf", SearchOption.TopDirectoryOnly).Count() > 0)
                        {
                            MessageBoxWindow overWriteMsg = new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.YesNo);
                            overWriteMsg.MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion);
                            overWriteMsg.MessageText = MainWindow._resources["OverwriteMessage"].ToString();
                            overWriteMsg.Icon = Icon;
                            overWriteMsg.Owner = this;
                            overWriteMsg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            overWriteMsg.ShowDialog();
                          
                            // Anything other than Yes keeps the window open; Yes is remembered in
                            // the static flag for later windows.
                            if (overWriteMsg.Result != MessageBoxWindow.ActualResult.Yes)
                            {
                                hasError = true;
                            }
                            else
                            {
                                confirmedOverwriting = true;
                            }
                        }

                        // Merge mode also needs a file name, checked even after a folder error so
                        // both problems are reported.
                        if (viewModel.MergeAllDocs && (viewModel.FileName == null || viewModel.FileName == string.Empty))
                        {
                            MessageBoxWindow Msg = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK);
                            Msg.MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion);
                            Msg.MessageText = MainWindow._resources["EmptyFileNameMessage"].ToString();
                            Msg.Icon = Icon;
                            Msg.Owner = this;
                            Msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            Msg.ShowDialog();
                            hasError = true;
                        }
                    }
                }

                if (!hasError)
                {
                    // Setting DialogResult on a window shown with ShowDialog closes it, and the
                    // caller reads true as confirmation.
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the window stays open, since DialogResult was never
                // set.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                       System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                       "OKButton_Click : Error : " + ex.Message);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, so the caller
            // keeps its previous settings.
            this.Close();
        }

        /// <summary>
        /// The text box holds a file path in merge mode and a folder path otherwise, so switching
        /// to merge clears it to avoid reusing the wrong kind of path.
        /// </summary>
        private void mergeAllDocsRadioButton_Click(object sender, RoutedEventArgs e)
        {
            FolderFileNameTextBox.Text = string.Empty;
        }

        /// <summary>
        /// Builds the macro menu once and keeps it on the button, so the click handlers below are
        /// attached only once however often the button is pressed.
        /// </summary>
        private void MacroButton_Click(object sender, RoutedEventArgs e)
        {
            if (MacroButton.ContextMenu == null)
            {
                var viewModel = this.DataContext as SettingsViewModel;
                // The visibility flags choose which macros are offered; per-page and
                // document-property macros are hidden, leaving document name, date and time parts,
                // counter, machine, user, application, printer and profile.
                MacroContextMenu macroContextMenu = new MacroContextMenu()
                {
                    PageIndexVisibility = Visibility.Hidden,
                    PageCountVisibility = Visibility.Hidden,
                    DocumentNameVisibility = Visibility.Visible,
                    DocumentTitleVisibility = Visibility.Hidden,
                    DocumentSubjectVisibility = Visibility.Hidden,
                    DocumentAuthorVisibility = Visibility.Hidden,
                    DateVisibility = Visibility.Visible,
                    YearVisibility = Visibility.Visible,
                    MonthVisibility = Visibility.Visible,
                    DayVisibility = Visibility.Visible,
                    TimeVisibility = Visibility.Visible,
                    HourVisibility = Visibility.Visible,
                    MinuteVisibility = Visibility.Visible,
                    SecondVisibility = Visibility.Visible,
                    CounterVisibility = Visibility.Visible,
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,
                    PDFFileNameVisibility = Visibility.Hidden,
                    ApplicationNameVisibility = Visibility.Visible,
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible,
                };

                // Custom macro delimiters are applied only when both start and end are configured;
                // otherwise the menu keeps its own defaults.
                if (viewModel.Macros != null && viewModel.Macros.ContainsKey("macroStart") && viewModel.Macros.ContainsKey("macroEnd"))
                {
                    macroContextMenu.MacroStart = viewModel.Macros["macroStart"].ToString();
                    macroContextMenu.MacroEnd = viewModel.Macros["macroEnd"].ToString();
                }

                MacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as ContextMenu;
                // The menu's DataContext is the MacroContextMenu object, so its visibility flags
                // and delimiters drive the bound menu items.
                MacroButton.ContextMenu.DataContext = macroContextMenu;
                foreach (UIElement item in MacroButton.ContextMenu.Items)
                {
                    // Only MenuItem entries get the handler; separators and other elements in the
                    // menu are skipped.
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
            }

            if (MacroButton.ContextMenu != null)
            {
                // The menu is opened by code on each click, placed at the button rather than at
                // the mouse.
                MacroButton.ContextMenu.PlacementTarget = MacroButton;
                MacroButton.ContextMenu.IsOpen = true;
                controls.AddContextMenuEventHandler(MacroButton.ContextMenu);
            }
        }

        /// <summary>
        /// Each menu item's Tag holds the macro text with square brackets as placeholders for the
        /// configured delimiters.
        /// </summary>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                var viewModel = this.DataContext as SettingsViewModel;
                string macro = menuItem.Tag.ToString();
                if (viewModel.Macros != null && viewModel.Macros.ContainsKey("macroStart") && viewModel.Macros.ContainsKey("macroEnd"))
                {
                    // Every bracket is replaced; for example a Tag "[X]" with start "{" and end
                    // "}" becomes "{X}".
                    macro = macro.Replace("[", viewModel.Macros["macroStart"].ToString());
                    macro = macro.Replace("]", viewModel.Macros["macroEnd"].ToString());
                }

                int selectionPosition = FolderFileNameTextBox.CaretIndex;
                // The macro goes in at the caret, not at the end; text "ab" with the caret at 1
                // becomes "a{X}b".
                FolderFileNameTextBox.Text = FolderFileNameTextBox.Text.Insert(selectionPosition, macro);
                // The caret moves past the inserted text, here to 1 plus 3 = 4, so several macros
                // can be added in a row.
                FolderFileNameTextBox.CaretIndex = selectionPosition + macro.Length;
            }
        }

        /// <summary>
        /// The output mode is chosen at print time in select-profile mode, so both output mode
        /// buttons are locked while it is checked.
        /// </summary>
        private void showSelectProfileRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).IsChecked == true)
            {
                mergeAllDocsRadioButton.IsEnabled = false;
                convertEachDocRadioButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Undoes the lock set by the select-profile handler; the check avoids setting the buttons
        /// again when they are already enabled.
        /// </summary>
        private void defaultSettingsRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (!mergeAllDocsRadioButton.IsEnabled)
            {
                mergeAllDocsRadioButton.IsEnabled = true;
                convertEachDocRadioButton.IsEnabled = true;
            }
        }
    }
}
