/*
 * Dialog that changes an administrator password through the WAF service client. OK first checks
 * that the new password and its retyped copy match, then sends SHA-1 hashes of the old and new
 * passwords with the OEM id. An empty reply means success and closes the dialog with a true
 * result; any other reply shows an error and leaves the dialog open. The public client field
 * starts null and is used by SetAdminPassword, so the caller must assign it before OK is clicked.
 * Help opens a topic in the OEM's compiled help file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ServiceClient.WAFService;
using CustomControls;
using Microsoft.Win32;
using System.Reflection;

namespace Ops
{
    public partial class ChangePasswordWindow : Window
    {
        public WAFServiceContract client = null;
        private ResourceDictionary resources;
        string oemID, productName;

        public ChangePasswordWindow(ImageSource icon, string oemID, string productName = "novaPDF")
        {
            InitializeComponent();
            resources = new ResourceDictionary();
            // Titles and messages are looked up by key in the Resources.xaml dictionary of the Ops
            // assembly.
            resources.Source = new Uri("pack://application:,,,/Ops;component/Resources.xaml");
            this.Title = resources["ChangePasswordTitle"].ToString();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Icon = icon;
            this.oemID = oemID;
            this.productName = productName;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // A mismatch shows an error and returns before the service is called, so the dialog
            // stays open.
            if (NewPasswordBox.Password != ReNewPasswordBox.Password)
            {
                (new MessageBoxWindow(MessageBoxWindow.MessageType.Error , MessageBoxWindow.BoxType.OK) 
                { MessageCaption = resources["ChangePasswordTitle"].ToString(), 
                    MessageText = resources["ErrorMatch"] as string, 
                    Owner = this, Icon= this.Icon, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner }).ShowDialog();
                return;
            }

            if (SetAdminPassword(OldPasswordBox.Password, NewPasswordBox.Password))
            {
                // Setting DialogResult closes a window that was opened with ShowDialog.
                this.DialogResult = true;
            }
            else
            {
                (new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK)
                {
                    MessageCaption = resources["ChangePasswordTitle"].ToString(),
                    MessageText = resources["ErrorOld"] as string,
                    Owner = this,
                    Icon = this.Icon,
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                }).ShowDialog();
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public bool SetAdminPassword(string oldPass, string newPass)
        {
            // Only hashes leave this window. Any non-empty reply string counts as failure, and its
            // text is not shown; the caller sees only the ErrorOld message.
            string resultSetPassword = client.SetAdminPassword(new PasswordPair() { OldPassword = Cryptography.SHA1Hash(oldPass), NewPassword = Cryptography.SHA1Hash(newPass) }, oemID);
            if (resultSetPassword.Length == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp();
        }

        private void OpenHelp()
        {
            // The help path is CommonApplicationData, a vendor folder, "<productName> <major
            // version>", then the OEM folder and "<oemID>.chm".
            string hlpFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) +
                @"\Prilaria\" + productName + " " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + @"\" + oemID + @"\" + oemID + ".chm";
            int helpTopic = 1610;
            System.Windows.Forms.Help.ShowHelp(null, hlpFile, System.Windows.Forms.HelpNavigator.TopicId, helpTopic.ToString());
        }
    }
}
