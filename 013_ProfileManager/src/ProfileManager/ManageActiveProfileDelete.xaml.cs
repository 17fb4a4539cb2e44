using CustomControls;
using Microsoft.Win32;
using NovaPDFComponent;
using ServiceClient;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using WAFramework;
using WAFService = ServiceClient.WAFService;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for ActiveProfileDeleteBox.xaml
    /// </summary>
    public partial class ActiveProfileDeleteWindow : Window, INotifyPropertyChanged
    {

        #region members

        /// <summary>
        /// Printers that use the deleted profile. Only the public branch of DeleteOk_Click reads
        /// this list.
        /// </summary>
        private System.Collections.ObjectModel.Collection<string> printers;

        /// <summary>
        /// contine GUID-ul profilului activ
        /// </summary>
        private string activeProfile;

        /// <summary>
        /// contine true daca profilul activ este public, false daca e local
        /// </summary>
        private bool globalActiveProfile;

        /// <summary>
        /// defineste obiectul ce contine profilele publice
        /// </summary>
        private ObservableCollection<WAFService.Preset> _publicProfilesList;

        #endregion

        #region properties

        public ObservableCollection<WAFService.Preset> PublicProfilesList
        {
            get => _publicProfilesList;
            set
            {
                _publicProfilesList = value;
                NotifyPropertyChanged("PublicProfilesList");
            }
        }

        #endregion

        #region constructor
        /// <summary>
        /// defineste constructorul pentru fereastra de selectare a profilelor
        /// primeste colectia continand profilele publice 
        /// </summary>
        /// <param name="publicProfiles"></param>
        public ActiveProfileDeleteWindow(System.Collections.ObjectModel.Collection<string> printers,string activeProfile, ObservableCollection<WAFService.Preset> publicProfiles,ImageSource icon, bool global)
        {
            // The presets are copied into a new collection, so later changes to the caller's
            // collection do not reach the combo box.
            InitializeComponent();
            this.printers = printers;
            this.activeProfile = activeProfile;
            //populeaza combo
            PublicProfilesList = new ObservableCollection<WAFService.Preset>();
            foreach (WAFService.Preset preset in publicProfiles)
            {
                PublicProfilesList.Add(preset);
            }

            publicProfilesComboBox.DataContext = PublicProfilesList;
            publicProfilesComboBox.ItemsSource = PublicProfilesList;

            Title = App._resources["MainWindowTitle"].ToString();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Icon = icon;
            // Decides which branch DeleteOk_Click takes: true updates the public active profile on
            // the printers, false rewrites the current user's registry values.
            globalActiveProfile = global;
        }

        #endregion

        #region events

        #region click
        /// <summary>
        /// defineste evenimentul de click pe butonul Ok
        /// NOTA: se peseteaza Ok numai din doua situatii:
        /// - daca avem Default Settings (in acest caz se seteaza profilul activ ca fiind default)
        /// - daca avem un profil selectat din lista de profile (in acest caz se seteaza profilul activ cu cel ales)
        /// </summary>
        private void DeleteOk_Click(object sender, RoutedEventArgs e)
        {
            //user a decis sa foloseasca profilul default
            if (DefaultSettingsRadioButton.IsChecked.Value)
            {
                //daca profilul pe device e public
                if(globalActiveProfile)
                {
                    // Passing null as the profile id is how the default-settings choice reaches
                    // the printers.
                    NovaUtil.UpdatePrintersPublicActiveProfile(printers, null);
                }
                else //daca profilul pe device e local
                {
                    // In the local case the printers list is not used. The broadcast comes after
                    // the write, so the change is announced only once it is stored.
                    NovaUtil.ReplaceLocalActiveProfile(string.Empty);
                    NovaUtil.Instance.BroadcastChangedActiveMessage();
                }
                
                // Setting DialogResult closes this modal window. The return keeps the later
                // branches from running, so Default Settings wins even if the combo still has a
                // selection.
                DialogResult = true;
                return;
            }
            //user a selectat un profil din lista de profile
            if (publicProfilesComboBox.SelectedItem != null)
            {
                if (globalActiveProfile)
                {
                   NovaUtil.UpdatePrintersPublicActiveProfile(printers, (publicProfilesComboBox.SelectedItem as WAFService.Preset).Id.ToString());
                }
                else
                {
                    // Every subkey under the OEM key whose ActiveProfileGUID points at the deleted
                    // profile is repointed to the chosen one.
                    RegistryKey oemKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Prilaria\novaPDF " + App.MajorVersion + @"\" + App.OEMID);
                    foreach (var subkeyname in oemKey.GetSubKeyNames())
                    {
                        // The key is opened writable so SetValue below can work. A subkey that
                        // fails to open gives null and is skipped through the null-conditional.
                        RegistryKey subKey = oemKey.OpenSubKey(subkeyname, true);
                        object val = subKey?.GetValue("ActiveProfileGUID");
                        // Only the stored value is lowered, so activeProfile must arrive lower
                        // case and without braces. For example, a stored "{AB12…}" becomes
                        // "{ab12…}" and matches only an activeProfile of "ab12…".
                        if (val != null && val.ToString() != string.Empty && val.ToString().ToLower() == "{" + activeProfile + "}")
                        {
                            subKey.SetValue("ActiveProfileGUID", "{" + (publicProfilesComboBox.SelectedItem as WAFService.Preset).Id.ToString() + "}");
                        }
                    }

                    NovaUtil.Instance.BroadcastChangedActiveMessage();
                }

                DialogResult = true;
                return; 
            }
            //userul a prsat butonul ok dar a incercat un profil cu nume gol
            if (publicProfilesComboBox.SelectedItem == null)
            {
                //Singura problema, nu avem un nume valid, atunci semnalam avertisment

                var message = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = this.Title,
                    MessageText = App._resources["ActiveProfileWarning"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = this.Icon
                };

                message.ShowDialog();
            }

            
        }

        #endregion

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// With an empty list this warns and re-checks Default Settings. Because both buttons share
        /// a GroupName, that unchecks Use profile, so the dialog never sits in Use profile with
        /// nothing to pick.
        /// </summary>
        private void UseProfileRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (publicProfilesComboBox.Items.Count == 0)
            {
                var message = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = this.Title,
                    MessageText = App._resources["NoActiveProfilesWarning"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = this.Icon
                };

                message.ShowDialog();
                DefaultSettingsRadioButton.IsChecked = true;
                return;
            }

            // Preselecting the first entry gives OK a selection to apply.
            publicProfilesComboBox.SelectedIndex = 0;
        }
    }
}
