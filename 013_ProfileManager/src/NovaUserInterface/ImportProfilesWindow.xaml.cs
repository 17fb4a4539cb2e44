/*
 * Lets the user pick a profile export file, lists the profiles an IniParser finds in it, and
 * imports the checked ones into the parent MainWindow. The parser holds the shared state. Its
 * profiles map decides what gets imported, and its keyPairs entries under the PublicProfile key
 * hold each profile's public flag as "1" or "0". Until a file is browsed, parser stays null.
 * Outside admin mode, public profiles are dropped on OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace NovaUserInterface
{
    /// <summary>
    /// Interaction logic for ImportProfilesWindow.xaml
    /// </summary>
    public partial class ImportProfilesWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the property setters below so bindings to ProfilesList, FileName and
        /// IsAdminMode refresh; nothing is raised when there are no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        private MainWindow parent;
        private IniParser parser;
        private List<ImportProfile> profilesList;
        private string fileName;
        private bool isAdminMode;
        /// <summary>
        /// Static flag set on construction and cleared when the window closes, so other code can
        /// tell whether an import window is open.
        /// </summary>
        public static bool IsOpened = false;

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

        public ImportProfilesWindow(MainWindow parent)
        {
            InitializeComponent();

            this.parent = parent;
            this.ProfilesList = new List<ImportProfile>();
            this.IsAdminMode = NovaUtil.Instance.AdminMode;
            // Both toggle buttons start disabled; the selection handler enables exactly one of
            // them once a profile is selected in admin mode.
            this.PublicProfileButton.IsEnabled = false;
            this.PrivateProfileButton.IsEnabled = false;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Title = App._resources["ImportProfilesWindowTitle"].ToString();
            ImportProfilesWindow.IsOpened = true;
            
        }

        private void BrowseImportFileButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Text Files (.nve)|*.nve|All Files (*.*)|*.*";
            bool? result = openFileDialog.ShowDialog();

            var selectedPreset = this.parent.PresetListBox.SelectedItem;
            if (result == true)
            {
                this.FileName = openFileDialog.FileName;
                // A new parser replaces any earlier one, and both ProfilesList and the list view
                // are cleared so profiles from a previously browsed file do not remain.
                parser = new IniParser(this.FileName);
                ProfilesList.Clear();

                PublicProfilesListView.Items.Clear();

                foreach (KeyValuePair<string, bool> entry in parser.profiles)
                {
                    ImportProfile newProfile = new ImportProfile();
                    newProfile.ToBeImported = true;
                    newProfile.ProfileName = entry.Key;
                    // This first value comes from the profiles map, but it is replaced just below
                    // by the stored PublicProfile value for the same section: "1" gives true,
                    // anything else false.
                    newProfile.IsPublic = entry.Value;

                    ProfilesList.Add(newProfile);
                    this.PublicProfilesListView.Items.Add(newProfile);

                    IniParser.SectionPair section = new IniParser.SectionPair();
                    section.Key = "PublicProfile";
                    section.Section = newProfile.ProfileName;

                    if (parser.keyPairs[section].ToString() == "1")
                        newProfile.IsPublic = true;
                    else
                        newProfile.IsPublic = false;

                }
            }

            this.DataContext = this;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a browsed file there is nothing to import and the window just closes.
            if (parser != null)
            {
                var selectedPreset = this.parent.PresetListBox.SelectedItem as WAFramework.Preset;

                int countPublic = 0;

                foreach (ImportProfile profileEntry in ProfilesList)
                {
                    // Unchecked profiles are removed from the parser so ReadProfiles never sees
                    // them. Checked ones whose PublicProfile value is "1" are also removed in a
                    // non-admin session. For example, checked A (public) and B (private) imported
                    // by a non-admin leave only B.
                    if (!profileEntry.ToBeImported)
                    {
                        parser.profiles.Remove(profileEntry.ProfileName);
                    }
                    else
                    {
                        IniParser.SectionPair section = new IniParser.SectionPair();
                        section.Key = "PublicProfile";
                        section.Section = profileEntry.ProfileName;
                        if (parser.keyPairs[section].ToString() == "1")
                    {
                        countPublic++;

                        if (!IsAdminMode)
                        {
                            parser.profiles.Remove(profileEntry.ProfileName);
                        }
                    }
                    }
                }

                // The parent consumes the filtered parser, then the preset list is refreshed with
                // the selection captured before the import.
                this.parent.ReadProfiles(parser, this);
                this.parent.RefreshPresetList(selectedPreset);
            }

            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PublicProfilesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Outside admin mode the whole public/private button container is disabled and nothing
            // else runs.
            if (!IsAdminMode)
            {
                PublicPrivateButtons.IsEnabled = false;
                return;
            }

            ListView listView = (ListView)sender;

            ImportProfile selectedProfile = listView.SelectedItem as ImportProfile;
            if (selectedProfile == null)
            {
                this.PublicProfileButton.IsEnabled = false;
                this.PrivateProfileButton.IsEnabled = false;
                return;
            }

            IniParser.SectionPair section = new IniParser.SectionPair();
            section.Key = "PublicProfile";
            section.Section = selectedProfile.ProfileName;

            string state = parser.keyPairs[section].ToString();

            // Only "0" counts as private and enables the Public button; any other stored value is
            // treated as public.
            if (state == "0")
            {
                this.PublicProfileButton.IsEnabled = true;
                this.PrivateProfileButton.IsEnabled = false;
            }
            else
            {
                this.PublicProfileButton.IsEnabled = false;
                this.PrivateProfileButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Marks the selected profile public by writing "1" into the parser, which OK later reads,
        /// and mirrors it on the matching ProfilesList item; the buttons swap so only Private is
        /// enabled.
        /// </summary>
        private void PublicProfileButton_Click(object sender, RoutedEventArgs e)
        {
            IniParser.SectionPair section = new IniParser.SectionPair();
            section.Key = "PublicProfile";
            section.Section = ((ImportProfile)this.PublicProfilesListView.SelectedItem).ProfileName;

            parser.keyPairs[section] = "1";
            ProfilesList[getProfile(section.Section)].IsPublic = true;

            this.PublicProfileButton.IsEnabled = false;
            this.PrivateProfileButton.IsEnabled = true;
        }

        /// <summary>
        /// Mirror of the Public handler: writes "0", clears IsPublic and enables only the Public
        /// button.
        /// </summary>
        private void PrivateProfileButton_Click(object sender, RoutedEventArgs e)
        {
            IniParser.SectionPair section = new IniParser.SectionPair();
            section.Key = "PublicProfile";
            section.Section = ((ImportProfile)this.PublicProfilesListView.SelectedItem).ProfileName;

            parser.keyPairs[section] = "0";
            ProfilesList[getProfile(section.Section)].IsPublic = false;

            this.PublicProfileButton.IsEnabled = true;
            this.PrivateProfileButton.IsEnabled = false;
        }

        /// <summary>
        /// Linear search returning the index of the first profile whose name matches exactly
        /// (ordinal, case-sensitive), or -1 when none does.
        /// </summary>
        public int getProfile(string name)
        {
            for (int i = 0; i < ProfilesList.Count; i++)
                if (ProfilesList[i].ProfileName.Equals(name))
                    return i;
            return -1;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ImportProfilesWindow.IsOpened = false;
        }
    }
}
