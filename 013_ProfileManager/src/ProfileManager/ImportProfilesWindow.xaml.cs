/*
 * Lets the user pick an exported profile file, works out which format generation it is, and fills
 * a list of importable profiles and presets for the window to show. BrowseImportFileButton_Click
 * stores the chosen path in FileName and calls ReadImportFile, and OkButton is enabled only when
 * that read succeeds. A .nve file is parsed with IniParser, while a .nvd file is read through the
 * WAF service client, which is created on first use and kept for later reads. Each entry read is
 * added to both ProfilesList and PublicProfilesListView, and tokens for presets of one fixed type
 * GUID are gathered in importTokens. The bound properties raise PropertyChanged because the window
 * is its own DataContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using CustomControls;
using Microsoft.Win32;
using ServiceClient;
using ServiceClient.WAFService;
using static ServiceClient.Utils;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for ImportProfilesWindow.xaml
    /// </summary>
    public partial class ImportProfilesWindow : Window, INotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Owning main window; in this code it only supplies the Icon copied in the constructor.
        /// </summary>
        private MainWindow parent;
        /// <summary>
        /// Holds the parse of the last .nve file read; ReadImportFile replaces it each time such a
        /// file is chosen.
        /// </summary>
        private IniParser parser;

        /// <summary>
        /// Every entry read from the import file; the same ImportProfile objects are also added to
        /// PublicProfilesListView, so both hold shared references.
        /// </summary>
        private List<ImportProfile> profilesList;
        private string fileName;
        private bool isAdminMode;
        private bool importAllPresets;
        private bool importAsCurrentUser;
        private Version importingVersion;
        /// <summary>
        /// Static, so it is shared by every instance of the window; the constructor sets it to
        /// true.
        /// </summary>
        public static bool IsOpened;

        /// <summary>
        /// Client for WAF service
        /// </summary>
        private WAFServiceContract client;

        /// <summary>
        /// Contains a map of the modified presets user id per preset guid. It is used
        /// to save modified presets at the end of the import process, in case if the
        /// preset owner (user id) does not exist in the current database.
        /// </summary>
        private Dictionary<Guid, Guid> modifiedPresets;
        private Dictionary<Guid, Guid> saveMergeAssociation;

        /// <summary>
        /// Contains a list of imported tokes to backup.
        /// </summary>
        private Collection<TokenData> importTokens;
        #endregion Variables

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property so bindings refresh; the null check skips
        /// raising when nothing has subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only assigning a new list raises the change notification; ReadImportFile clears and adds
        /// to the existing list without calling this setter, and fills the list view itself.
        /// </summary>
        public List<ImportProfile> ProfilesList
        {
            get { return profilesList; }
            set
            {
                profilesList = value;
                OnPropertyChanged("ProfilesList");
            }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public bool IsAdminMode
        {
            get { return isAdminMode; }
            set
            {
                isAdminMode = value;
                OnPropertyChanged("IsAdminMode");
            }
        }

        /// <summary>
        /// If it is true, after import all private profiles will be imported. If it is false,
        /// only the profiles selected in the profiles list will be imported.
        /// </summary>
        public bool ImportAllPresets
        {
            // Defaults to true, as set in the constructor.
            get { return importAllPresets; }
            set
            {
                importAllPresets = value;
                OnPropertyChanged("ImportAllPresets");
            }
        }

        /// <summary>
        /// If it is true, after import all profiles will be imported as the current user.
        /// If it is false, all profiles will be imported as the owner user.
        /// </summary>
        public bool ImportAsCurrentUser
        {
            // Defaults to true, as set in the constructor.
            get { return importAsCurrentUser; }
            set
            {
                importAsCurrentUser = value;
                OnPropertyChanged("ImportAsCurrentUser");
            }
        }

        /// <summary>
        /// Set by ReadImportFile from the file extension and, for .nvd files, from the database
        /// version the service reports; Version.None marks a file that cannot be imported.
        /// </summary>
        public Version ImportingVersion
        {
            get { return importingVersion; }
            set
            {
                importingVersion = value;
                OnPropertyChanged("ImportingVersion");
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Constructor of ImportProfilesWindow.
        /// </summary>
        public ImportProfilesWindow(MainWindow parent)
        {
            // Must run first, because the lines below touch named controls (PublicProfileButton,
            // PrivateProfileButton) that it creates.
            InitializeComponent();

            // Binding to the window itself is what lets the XAML read ProfilesList, FileName and
            // the other properties, with OnPropertyChanged driving their updates.
            DataContext = this;

            this.parent = parent;

            ProfilesList = new List<ImportProfile>();
            // Admin mode is copied once at construction; later changes to NovaUtil's setting are
            // not picked up by this window.
            IsAdminMode = NovaUtil.Instance.AdminMode;

            PublicProfileButton.IsEnabled = false;
            PrivateProfileButton.IsEnabled = false;

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The resource string is a format pattern, so App.MajorVersion fills its placeholder.
            Title = string.Format(App._resources["ImportProfilesWindowTitle"].ToString(),
                                  App.MajorVersion);

            IsOpened = true;

            ImportAsCurrentUser = true;
            ImportAllPresets = true;

            Icon = parent.Icon;

            // Created here so ReadImportFile can clear and fill it without a null check.
            importTokens = new Collection<TokenData>();
        }
        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// Lets the user choose a file and loads it; any exception from the dialog, from reading
        /// the file or from service calls ends in the generic load-error box below.
        /// </summary>
        private void BrowseImportFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first filter entry accepts both extensions; the other two narrow to one
                // format each.
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Filter =
                        "All versions |*.nve;*.nvd|Versions 5-7 |*.nve|Versions 8-9-10 |*.nvd"
                };

                // ShowDialog returns a nullable bool, so comparing with true also covers the null
                // case as cancelled.
                if (dialog.ShowDialog() == true)
                {
                    WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID,
                        App.LogMonitor.IsEnabled, LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                        new StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: user selected " + dialog.FileName);

                    FileName = dialog.FileName;
                    // ReadImportFile disables OkButton before reading, so the button ends enabled
                    // only after a successful read.
                    if(ReadImportFile())
                    {
                        OkButton.IsEnabled = true;
                    }
                }

                WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID,
                    App.LogMonitor.IsEnabled, LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: end");
            }
            catch (Exception ex)
            {
                // The exception details are not shown; the user sees only the
                // ErrorLoadingImportFile resource text.
                MessageBoxWindow window = new MessageBoxWindow(MessageBoxWindow.MessageType.Error,
                    MessageBoxWindow.BoxType.OK)
                {
                    MessageCaption = Title,
                    MessageText = App._resources["ErrorLoadingImportFile"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = Icon
                };
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Resets all earlier results, identifies the file version, then loads entries either from
        /// INI text (.nve) or through the service (.nvd). It returns true on success, or false
        /// after showing an error box for a missing file, an unknown version or a failed
        /// public-profile fetch.
        /// </summary>
        private bool ReadImportFile()
        {
            WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID,
                    App.LogMonitor.IsEnabled, LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: before ProfilesList.Clear()");

            try
            {
                // Each clear is wrapped separately, so an exception from one still lets the next
                // step run.
                ProfilesList.Clear();
            }
            catch (Exception ex)
            {
                // too minor to deal with
            }

            WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID,
                    App.LogMonitor.IsEnabled, LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: before PublicProfilesListView.Items.Clear()");

            try
            {
                PublicProfilesListView.Items.Clear();
            }
            catch (Exception ex)
            {
                // too minor to deal with
            }

            // Tokens found for a previously read file are dropped so they cannot mix with the new
            // file's tokens.
            importTokens.Clear();

            // Kept disabled for the whole read; only the caller re-enables it, after a true
            // return.
            OkButton.IsEnabled = false;

            if (File.Exists(FileName))
            {
                // EndsWith here is case-sensitive, so only lower-case extensions, as listed in the
                // dialog filter, are matched.
                if (FileName.EndsWith(".nve"))
                {
                    ImportingVersion = Version.Version7;
                }
                else if (FileName.EndsWith(".nvd"))
                {
                    // The client is built once and reused for every later .nvd read from this
                    // window.
                    if (client == null)
                    {
                        // A non-empty App.Port selects the configured App.RemoteAddress endpoint;
                        // otherwise the binding's default address is used.
                        if(App.Port != null && App.Port != string.Empty)
                        {
                            client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", 
                                                                  App.RemoteAddress);
                        }
                        else
                        {
                            client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                        }
                    }

                    // Asks the service for the version stored in the chosen database file.
                    string dbVersion = client.GetDBVersionCustomPath(FileName);

                    // An empty or null answer is taken as version 8, which has no stored version.
                    if (string.IsNullOrEmpty(dbVersion))
                    {
                        ImportingVersion = Version.Version8;
                    }
                    else
                    {
                        // For example "10.1" fails the "9" test and matches "10", giving
                        // Version10, while "11.0" matches neither and gives Version.None.
                        if (dbVersion.StartsWith("9"))
                        {
                            ImportingVersion = Version.Version9;
                        }
                        else if (dbVersion.StartsWith("10"))
                        {
                            ImportingVersion = Version.Version10;
                        }
                        else
                        {
                            ImportingVersion = Version.None;
                        }
                    }
                }

                // check to see if file is an actual Nova import file
                if (ImportingVersion == Version.None)
                {
                    // Reached for a .nvd file whose stored version is neither empty, 9.x nor 10.x.
                    MessageBoxWindow window = new MessageBoxWindow(MessageBoxWindow.MessageType.Error,
                        MessageBoxWindow.BoxType.OK)
                    {
                        MessageCaption = Title,
                        MessageText = string.Format(App._resources["InvalidImportFileError"].ToString(), App.ProductName),
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Icon = Icon
                    };
                    window.ShowDialog();
                    return false;
                }

                // Version 7 files are INI text and need no service calls.
                if (ImportingVersion == Version.Version7)
                {
                    WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID,
                        App.LogMonitor.IsEnabled, LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                        new StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: before IniParser");

                    parser = new IniParser(FileName);

                    // Each group key becomes a profile name; all are selected for import by
                    // default.
                    foreach (var group in parser.profiles)
                    {
                        ImportProfile profile = new ImportProfile {
                            ToBeImported = true,
                            ProfileName = group.Key,
                            IsPublic = group.Value,
                            IsProfile = true
                        };

                        ProfilesList.Add(profile);
                        PublicProfilesListView.Items.Add(profile);

                        // check if profile is shared
                        IniParser.SectionPair sectionPair = new IniParser.SectionPair();
                        // Builds the lookup key (section = profile name, key PublicProfile) into
                        // the parser's keyPairs table.
                        sectionPair.Key = "PublicProfile";
                        sectionPair.Section = profile.ProfileName;

                        // Replaces the IsPublic value taken from group.Value: only the exact text
                        // "1" marks the profile as shared.
                        profile.IsPublic = parser.keyPairs[sectionPair].ToString() == "1" ? true : false;
                    }
                }
                else
                {
                    // Database path. A null result is treated as a service or network failure and
                    // stops the read with an error.
                    Collection<Preset> publicProfiles = client.GetAllPublicProfilesCustomPath(FileName);

                    if (publicProfiles == null)
                    {
                        MessageBoxWindow window = new MessageBoxWindow(MessageBoxWindow.MessageType.Error,
                            MessageBoxWindow.BoxType.OK)
                        {
                            MessageCaption = Title,
                            MessageText = App._resources["ImportFromNetworkError"].ToString(),
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Icon = Icon
                        };
                        window.ShowDialog();
                        return false;
                    }

                    // All tokens are fetched once so each matching preset can be looked up locally
                    // by GetPresetTokens.
                    Collection<TokenData> tokens = client.GetAllTokensCustomPath(FileName);

                    foreach (var profile in publicProfiles)
                    {
                        // Owner details come from the import file's database, so user names and
                        // domains are those stored with the export.
                        User user = client.GetUserCustomPath(profile.Owner, FileName);

                        ImportProfile dbProfile = new ImportProfile
                        {
                            ToBeImported = true,
                            ProfileName = profile.Name,
                            IsPublic = true,
                            ID = profile.Id,
                            IsProfile = true,
                            UserId = profile.Owner,
                            UserName = user.Name,
                            Domain = user.Domain,
                            Data = profile.Data,
                            IsVendor = profile.IsVendor,
                            LastSave = profile.LastSave
                        };

                        // Status compares the export with the current installation for the same
                        // preset ID: New when absent here, otherwise set from the two LastSave
                        // values.
                        if (client.GetPreset(dbProfile.ID, App.OEMID) != null)
                        {
                            long importPresetLastSave = client.GetLastSaveDateCustomPath(dbProfile.ID, FileName);
                            long currentPresetLastSave = client.GetLastSaveDate(dbProfile.ID, App.OEMID);
                            // For example an imported LastSave of 500 against a current 300 gives
                            // Newer, 200 against 300 gives Older, and equal values give Unchanged.
                            if (importPresetLastSave > currentPresetLastSave)
                            {
                                dbProfile.Status = Status.Newer;
                            }
                            else if (importPresetLastSave < currentPresetLastSave)
                            {
                                dbProfile.Status = Status.Older;
                            }
                            else // NOTE: LastSave is not updated for preset type changes of the same preset guid
                            {
                                dbProfile.Status = Status.Unchanged;
                            }
                        }
                        else
                        {
                            dbProfile.Status = Status.New;
                        }

                        ProfilesList.Add(dbProfile);
                        PublicProfilesListView.Items.Add(dbProfile);
                    }

                    // add the public presets
                    publicProfiles = client.GetAllPublicPresetsCustomPath(FileName);

                    // A null result here is not an error; public presets are simply skipped.
                    if (publicProfiles != null)
                    {
                        foreach (var preset in publicProfiles)
                        {
                            // include only user presets, vendor presets are going to be kept from the current installation
                            if (!preset.IsVendor)
                            {
                                User user = client.GetUserCustomPath(preset.Owner, FileName);

                                // Public presets are listed but start unselected, unlike public
                                // profiles.
                                ImportProfile presetProfile = new ImportProfile
                                {
                                    ToBeImported = false,
                                    ProfileName = preset.Name,
                                    IsPublic = true,
                                    ID = preset.Id,
                                    IsProfile = false,
                                    UserId = preset.Owner,
                                    UserName = user.Name,
                                    Domain = user.Domain,
                                    Data = preset.Data,
                                    IsVendor = preset.IsVendor,
                                    LastSave = preset.LastSave
                                };

                                // Same status rule as for profiles: New when absent locally,
                                // otherwise decided by comparing LastSave values.
                                if (client.GetPreset(presetProfile.ID, App.OEMID) != null)
                                {
                                    long importPresetLastSave = client.GetLastSaveDateCustomPath(presetProfile.ID, FileName);
                                    long currentPresetLastSave = client.GetLastSaveDate(presetProfile.ID, App.OEMID);
                                    if (importPresetLastSave > currentPresetLastSave)
                                    {
                                        presetProfile.Status = Status.Newer;
                                    }
                                    else if (importPresetLastSave < currentPresetLastSave)
                                    {
                                        presetProfile.Status = Status.Older;
                                    }
                                    else // NOTE: LastSave is not updated for preset type changes of the same preset guid
                                    {
                                        presetProfile.Status = Status.Unchanged;
                                    }
                                }
                                else
                                {
                                    presetProfile.Status = Status.New;
                                }

                                ProfilesList.Add(presetProfile);
                                PublicProfilesListView.Items.Add(presetProfile);

                                // note: for system tokens, public save path is not unique because there can be only one token
                                // associated with any system color profile, so the profile path is used to look for tokens if
                                // the profile type is system
                                if (preset.TypeGuid.Equals(Guid.Parse("{24B5C884-21B8-4825-A400-F9E3E3C969B0}")))
                                {
                                    // Only presets of this one type GUID collect a token, and at
                                    // most one token per preset is added.
                                    TokenData data = GetPresetTokens(tokens, presetProfile.ID);
                                    if (data != null)
                                    {
                                        importTokens.Add(data);
                                    }
                                }
                            }
                        }
                    }

                    // add the private presets
                    var privatePresets = client.GetAllPrivatePresetsCustomPath(FileName, Guid.Empty);

                    // A null result skips private presets without an error.
                    if (privatePresets != null)
                    {
                        // The private query passes Guid.Empty as the owner argument to the
                        // service.
                        foreach (var preset in privatePresets)
                        {
                            User user = client.GetUserCustomPath(preset.Owner, FileName);

                            ImportProfile presetProfile = new ImportProfile
                            {
                                ToBeImported = false,
                                ProfileName = preset.Name,
                                IsPublic = false,
                                ID = preset.Id,
                                IsProfile = preset.IsProfile,
                                UserId = preset.Owner,
                                UserName = user.Name,
                                Domain = user.Domain,
                                Data = preset.Data,
                                IsVendor = preset.IsVendor,
                                LastSave = preset.LastSave
                            };

                            // Private entries that are profiles start selected; private plain
                            // presets start unselected.
                            if (preset.IsProfile)
                            {
                                presetProfile.ToBeImported = true;
                            }

                            // Same New, Newer, Older or Unchanged rule as for public entries.
                            if (client.GetPreset(presetProfile.ID, App.OEMID) != null)
                            {
                                long importPresetLastSave = client.GetLastSaveDateCustomPath(presetProfile.ID, FileName);
                                long currentPresetLastSave = client.GetLastSaveDate(presetProfile.ID, App.OEMID);
                                if (importPresetLastSave > currentPresetLastSave)
                                {
                                    presetProfile.Status = Status.Newer;
                                }
                                else if (importPresetLastSave < currentPresetLastSave)
                                {
                                    presetProfile.Status = Status.Older;
                                }
                                else // NOTE: LastSave is not updated for preset type changes of the same preset guid
                                {
                                    presetProfile.Status = Status.Unchanged;
                                }
                            }
                            else
                            {
                                presetProfile.Status = Status.New;
                            }

                            ProfilesList.Add(presetProfile);
                            PublicProfilesListView.Items.Add(presetProfile);

                            // note: for system tokens, public save path is not unique because there can be only one token
                            // associated with any system color profile, so the profile path is used to look for tokens if
                            // the profile type is system
                            if (preset.TypeGuid.Equals(Guid.Parse("{24B5C884-21B8-4825-A400-F9E3E3C969B0}")))
                            {
                                // As for public presets, only the fixed type GUID collects a
                                // token, and a null result adds nothing.
                                TokenData data = GetPresetTokens(tokens, presetProfile.ID);
                                if(data != null)
                                {
                                    importTokens.Add(data);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A missing file clears nothing further; the earlier resets have already emptied
                // the lists and tokens.
                MessageBoxWindow window = new MessageBoxWindow(MessageBoxWindow.MessageType.Error,
                    MessageBoxWindow.BoxType.OK)
                {
                    MessageCaption = Title,
                    MessageText = App._resources["FileNotFoundError"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = Icon
                };
                window.ShowDialog();
                OkButton.IsEnabled = false;
                return false;
            }
            // Reached for every existing file that passed the version checks, even if it held no
            // entries.
            return true;
        }

        /// <summary>
        /// Linear scan that returns the first token whose PresetGuid matches, so with duplicates
        /// only the earliest one counts; returns null when none match or the collection is empty.
        /// </summary>
        private TokenData GetPresetTokens(Collection<TokenData> tokens, Guid presetGuid)
        {
            foreach(var token in tokens)
            {
                if(token.PresetGuid == presetGuid)
                {
                    return token;
                }
            }

            return null;
        }
        #endregion Private Methods
    }
}
