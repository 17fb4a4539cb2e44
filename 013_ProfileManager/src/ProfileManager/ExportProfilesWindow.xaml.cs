/*
 * Exports users' profiles and presets from a source database into a .nvd file through the WAF
 * service client. Choosing a source, by browsing or with the default radio button, sets FileName
 * and calls LoadPresets, which creates the client on first use and fills UsersList and the
 * ListView. On OK the window validates the choices, copies the source into a temp file, strips
 * factory and licensing data from that copy, and saves each chosen tree from the source into it.
 * The copy reaches ExportToFileName only when no error was flagged; the temp file is deleted
 * either way.
 */
using Microsoft.Win32;
using NovaPDFComponent;
using ServiceClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Serialization;
using WAFramework;
using WAFService = ServiceClient.WAFService;
using CustomControls;
using System.IO;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for ExportProfilesWindow.xaml
    /// </summary>
    public partial class ExportProfilesWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the bound properties below; each setter raises PropertyChanged with
        /// its property's name.
        /// </summary>
        private bool exportDefault;
        private string fileName;
        private string exportToFileName;
        private bool exportPublic;
        private bool exportPrivate;
        /// <summary>
        /// Users read from the source that pass IsUserValid; the same objects are added to
        /// UsersListView, so ticking ToBeExported on a row changes the entry that OkButton_Click
        /// reads.
        /// </summary>
        private List<ExportProfile> usersList;

        /// <summary>
        /// Static flag set in the constructor and cleared in Window_Closing, so other code can tell
        /// whether an export window is open.
        /// </summary>
        public static Boolean IsOpened;
        /// <summary>
        /// Created on the first LoadPresets call and reused afterwards; OkButton_Click uses it
        /// directly, so a source must have been loaded before OK reaches the export step.
        /// </summary>
        private WAFService.WAFServiceContract client;

        #region Properties

        public bool ExportDefault
        {
            get
            {
                return exportDefault;
            }
            set
            {
                exportDefault = value;
                OnPropertyChanged("ExportDefault");
            }
        }

        /// <summary>
        /// Source database path; both the browse handler and the default radio button set it and
        /// then call LoadPresets.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Target path; OkButton_Click appends .nvd when it does not already end with it.
        /// </summary>
        public string ExportToFileName
        {
            get
            {
                return exportToFileName;
            }
            set
            {
                exportToFileName = value;
                OnPropertyChanged("ExportToFileName");
            }
        }

        /// <summary>
        /// ExportPublic and ExportPrivate choose which groups OkButton_Click writes; with both
        /// false it reports that nothing is to be exported.
        /// </summary>
        public bool ExportPublic
        {
            get
            {
                return exportPublic;
            }
            set
            {
                exportPublic = value;
                OnPropertyChanged("ExportPublic");
            }
        }

        public bool ExportPrivate
        {
            get
            {
                return exportPrivate;
            }
            set
            {
                exportPrivate = value;
                OnPropertyChanged("ExportPrivate");
            }
        }

        /// <summary>
        /// Replacing the list raises PropertyChanged, but Add and Clear on a List raise no
        /// collection events, so LoadPresets fills UsersListView.Items as well.
        /// </summary>
        public List<ExportProfile> UsersList
        {
            get
            {
                return usersList;
            }
            set
            {
                usersList = value;
                OnPropertyChanged("UsersList");
            }
        }

        #endregion

        public ExportProfilesWindow(ImageSource icon)
        {
            InitializeComponent();
            // Binding to the window itself lets XAML bindings resolve against these properties;
            // all three export flags then start true.
            this.DataContext = this;
            IsOpened = true;
            UsersList = new List<ExportProfile>();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Title = App._resources["ExportProfilesWindowTitle"].ToString();
            ExportDefault = true;
            ExportPublic = true;
            ExportPrivate = true;
            Icon = icon;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// CheckFileExists is false, so a name not yet on disk is accepted. Any exception from the
        /// dialog or from LoadPresets, such as a failed service call, is shown as an export-file
        /// error.
        /// </summary>
        private void BrowseExportFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.CheckFileExists = false;
                dlg.Filter = "Database Files |*.db";
                if (dlg.ShowDialog() == true)
                {
                    FileName = dlg.FileName;
                    LoadPresets();
                }
            }
            catch (Exception)
            {
                var message = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = this.Title,
                    MessageText = App._resources["ErrorExportFile"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = this.Icon
                };

                message.ShowDialog();
            }
        }

        /// <summary>
        /// Rebuilds the user list from FileName. It clears both the list and the ListView, creates
        /// the client if needed, then adds one pre-ticked ExportProfile per user that passes
        /// IsUserValid.
        /// </summary>
        private void LoadPresets()
        {
            UsersList.Clear();
            try
            {
                // Items.Clear throws InvalidOperationException while an ItemsSource is in use; the
                // empty catch lets loading continue in that case.
                UsersListView.Items.Clear();
            }
            catch
            {

            }

            //incarc datele din WAFS
            if (client == null)
            {
                // With a port configured, the client targets App.RemoteAddress; otherwise the
                // address from the named endpoint configuration is used.
                if (App.Port != null && App.Port != string.Empty)
                {
                    client = new WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    client = new WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
            }

            // Exceptions here propagate: the browse handler shows them in a message box, while
            // exportDefaultRadioButton_Checked does not catch them.
            foreach (var user in client.GetAllUsers(FileName))
            {
                if (IsUserValid(user))
                {
                    var userToImport = new ExportProfile() { ToBeExported = true, UserId = user.Id, UserName = user.Name, Domain = user.Domain };
                    UsersList.Add(userToImport);
                    UsersListView.Items.Add(userToImport);
                }
            }

            this.DataContext = this;
        }

        /// <summary>
        /// Hides one fixed user and domain pair unless the current Windows user name and domain
        /// both match that pair. Every other user passes, so that account is listed only when
        /// running as it.
        /// </summary>
        private bool IsUserValid(WAFService.User user)
        {
            return !((user.Name == "Admin" && user.Domain == "WS-25") && (Environment.UserName != "Admin" || Environment.UserDomainName != "WS-25"));
        }

        /// <summary>
        /// The error flag gates both writing the target and closing the window.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The first check rejects a missing or nonexistent source, an empty target, or a
            // target that contains a dot but does not end in .nvd. For example, "out.txt" fails
            // while "out" and "out.nvd" pass.
            bool error = false;
            //general validations regarding the file names
            if (FileName == null || FileName == string.Empty || !System.IO.File.Exists(FileName) || ExportToFileName == null || ExportToFileName == string.Empty 
                || (ExportToFileName.Contains('.') && !ExportToFileName.EndsWith(".nvd")))
            {
                var message = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = this.Title,
                    MessageText = App._resources["ExportFilesErrorMessage"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = this.Icon
                };

                message.ShowDialog();
                error = true;
                return;
            }

            // Nothing is exported when both groups are off, or when only private is on and no user
            // is ticked; the window then stays open.
            if (!ExportPublic && !ExportPrivate || (!ExportPublic && ExportPrivate && (UsersList == null || UsersList.Count == 0 || UsersList.Count(user => user.ToBeExported) == 0)))
            {
                var message = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = this.Title,
                    MessageText = App._resources["NothingToBeExportedMessage"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = this.Icon
                };

                message.ShowDialog();
                error = true;
            }
            else
            {
                // Example: "C:\x\out" becomes "C:\x\out.nvd".
                if (!ExportToFileName.EndsWith(".nvd"))
                {
                    ExportToFileName += ".nvd";
                }

                // The export is built in a local temp file and copied to the target at the end.
                string destionationFileName = Path.GetTempFileName();
                // The temp path starts as an empty file and is overwritten with the whole source,
                // so the service calls below change only the copy.
                File.Create(destionationFileName).Close();
                File.Copy(FileName, destionationFileName, true);


                //remove active profile, factory and serials from destionation file
                client.ResetFactoryCustomPath(destionationFileName, false);
                client.RemoveLicensingDataCustomPath(destionationFileName);

                if (ExportPublic)
                {
                    // Public lists are read from the source file, while every save below writes
                    // into the temp copy.
                    var targetPublicProfiles = client.GetAllPublicProfilesCustomPath(FileName);
                    var targetPublicPresets = client.GetAllPublicPresetsCustomPath(FileName);
                    if (targetPublicProfiles == null || targetPublicProfiles.Count == 0)
                    {
                        if (targetPublicPresets == null || targetPublicPresets.Count == 0)
                        {
                            // With no public profiles or presets, this is an error only if private
                            // export is off or no user is ticked.
                            if (!ExportPrivate || (ExportPrivate && (UsersList == null || UsersList.Count == 0 || UsersList.Count(user => user.ToBeExported) == 0)))
                            {
                                var message = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                                {
                                    MessageCaption = this.Title,
                                    MessageText = App._resources["NothingToBeExportedMessage"].ToString(),
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Icon = this.Icon
                                };

                                message.ShowDialog();
                                error = true;
                            }
                        }
                    }

                    if (!error)
                    {
                        // Each tree is reloaded in full from the source, and its owner is looked
                        // up there. When no owner is found, only vendor trees get the fixed vendor
                        // user; otherwise the loaded User is left as it is.
                        if (targetPublicProfiles != null)
                        foreach (var tree in targetPublicProfiles)
                        {
                            var preset = client.LoadPresetTreeCustomPath(tree.Id, FileName);
                            var user = client.GetUserCustomPath(tree.Owner, FileName);
                            if (user != null)
                            {
                                preset.User = new WAFService.User() { Domain = user.Domain, Name = user.Name, Id = user.Id };
                            }
                            else
                            {
                                if (tree.IsVendor)
                                {
                                    preset.User = new WAFService.User() { Domain = "Prilaria", Name = "Vendor", Id = new Guid("e631aa7dd6bb489c8f25cfdb1b4fd367") };
                                }
                            }

                            client.SavePresetTreeCustomPath(preset, destionationFileName);
                        }

                        // Public presets get the same owner handling as public profiles.
                        if (targetPublicPresets != null)
                        foreach (var tree in targetPublicPresets)
                        {
                            var preset = client.LoadPresetTreeCustomPath(tree.Id, FileName);
                            var user = client.GetUserCustomPath(tree.Owner, FileName);
                            if (user != null)
                            {
                                preset.User = new WAFService.User() { Domain = user.Domain, Name = user.Name, Id = user.Id };
                            }
                            else
                            {
                                if (tree.IsVendor)
                                {
                                    preset.User = new WAFService.User() { Domain = "Prilaria", Name = "Vendor", Id = new Guid("e631aa7dd6bb489c8f25cfdb1b4fd367") };
                                }
                            }

                            client.SavePresetTreeCustomPath(preset, destionationFileName);
                        }
                    }
                }

                // Private export still runs after a public-side error, but that error keeps the
                // temp copy from reaching the target.
                if (ExportPrivate)
                {
                    foreach (var user in UsersList)
                    {
                        if (user.ToBeExported)
                        {
                            // Only ticked users are read; their private presets are fetched from
                            // the source by user id.
                            var targetPrivatePresets = client.GetAllPrivatePresetsCustomPath(FileName, user.UserId);
                            if (targetPrivatePresets != null)
                            foreach (var tree in targetPrivatePresets)
                            {
                                var preset = client.LoadPresetTreeCustomPath(tree.Id, FileName);
                                var userOwner = client.GetUserCustomPath(tree.Owner, FileName);
                                if (userOwner != null)
                                {
                                    preset.User = new WAFService.User() { Domain = userOwner.Domain, Name = userOwner.Name, Id = userOwner.Id };
                                }
                                else
                                {
                                    if (tree.IsVendor)
                                    {
                                        preset.User = new WAFService.User() { Domain = "Prilaria", Name = "Vendor", Id = new Guid("e631aa7dd6bb489c8f25cfdb1b4fd367") };
                                    }
                                }

                                client.SavePresetTreeCustomPath(preset, destionationFileName);

                                //Also save the indirectly associated global presets
                                foreach (WAFService.Preset ass in preset.Presets)
                                {
                                    // Non-private presets attached to a private preset are loaded
                                    // from the source and saved with the same owner fallback. A
                                    // global preset referenced by several private presets is saved
                                    // once per reference.
                                    if (!ass.IsPrivate)
                                    {
                                        var globalTree = client.LoadPresetTreeCustomPath(ass.Id, FileName);
                                        var globalUser = client.GetUserCustomPath(ass.Owner, FileName);
                                        if (globalUser != null)
                                        {
                                            globalTree.User = new WAFService.User() { Domain = globalUser.Domain, Name = globalUser.Name, Id = globalUser.Id };
                                        }
                                        else
                                        {
                                            if (ass.IsVendor)
                                            {
                                                globalTree.User = new WAFService.User() { Domain = "Prilaria", Name = "Vendor", Id = new Guid("e631aa7dd6bb489c8f25cfdb1b4fd367") };
                                            }
                                        }

                                        client.SavePresetTreeCustomPath(globalTree, destionationFileName);
                                    }
                                    
                                }
                            }
                        }
                    }
                }

                // The temp copy replaces the target and is then deleted.
                if (!error)
                {
                    // File.Create creates or truncates the target, then Copy with overwrite true
                    // replaces its content with the temp copy.
                    File.Create(ExportToFileName).Close();
                    File.Copy(destionationFileName, ExportToFileName, true);
                }
                // Runs even when error is set, so no temp file is left behind after a failed
                // export.
                File.Delete(destionationFileName);
            }

            // After an error the window stays open so the user can change the choices and try
            // again.
            if (!error)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Clears the static flag that the constructor set.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IsOpened = false;
        }

        private void SelectAllUsersButton_Click(object sender, RoutedEventArgs e)
        {
            // The HasItems guard skips the call when no users are loaded.
            if (UsersListView.HasItems)
            {
                UsersListView.SelectAll();
            }
        }

        private void UnselectAllUsersButton_Click(object sender, RoutedEventArgs e)
        {
            if (UsersListView.HasItems)
            {
                UsersListView.UnselectAll();
            }
        }

        /// <summary>
        /// Picks the .nvd target; CheckFileExists is false, so a new file name can be typed.
        /// </summary>
        private void ExportToBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = false;
            dlg.Filter = "Database Files |*.nvd";
            if (dlg.ShowDialog() == true)
            {
                ExportToFileName = dlg.FileName;
            }
        }

        private void exportDefaultRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Builds the default source path under the common application data folder from
            // App.MajorVersion and App.OEMID, ending in a .prf file named after the OEM id, then
            // reloads users from it.
            FileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Softland\novaPDF " + App.MajorVersion + @"\" + App.OEMID + @"\" + App.OEMID + ".prf";
            LoadPresets();
        }
    }

    /// <summary>
    /// One row of the user list, holding identity fields copied from the service's User plus the
    /// ToBeExported choice. Each setter raises PropertyChanged so bound controls stay in step.
    /// </summary>
    public class ExportProfile : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string userName;
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }

        private string domain;
        public string Domain
        {
            get
            {
                return domain;
            }
            set
            {
                domain = value;
                OnPropertyChanged("Domain");
            }
        }

        private bool toBeExported;
        public bool ToBeExported
        {
            get
            {
                return toBeExported;
            }
            set
            {
                toBeExported = value;
                OnPropertyChanged("ToBeExported");
            }
        }

        /// <summary>
        /// Passed to GetAllPrivatePresetsCustomPath when this user is ticked for export.
        /// </summary>
        private Guid userId;
        public Guid UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
                OnPropertyChanged("UserId");
            }
        }
    }
}
