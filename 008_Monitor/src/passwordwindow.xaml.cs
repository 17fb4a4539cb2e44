/*
 * Asks for the administrator password and checks it against the service before letting the caller
 * continue. OK passes the typed text through Cryptography.SHA1Hash and sends the result with
 * MainWindow.OEMID to CheckAdminPassword. A true reply sets DialogResult to true, while a false
 * one shows an error box and leaves the prompt open for another try. Exit sets DialogResult to
 * false.
 */
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using ServiceClient.WAFService;
using CustomControls;
using Ops;
using Monitor.Properties;

namespace Monitor
{
    /// <summary>
    /// Interaction logic for PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow : Window
    {
        private WAFServiceContract client;

        public PasswordWindow(WAFServiceContract client)
        {
            InitializeComponent();
            this.Title = App._resources["PasswordWindowTitle"].ToString();
            this.PasswordBox.Focus();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.client = client;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (CheckPassword(this.PasswordBox.Password))
            {
                this.DialogResult = true;
            }
            else
            {
                MessageBoxWindow msgWin = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.Ok)
                {
                    MessageCaption = App._resources["PasswordWindowTitle"].ToString(),
                    MessageText = App._resources["ChangePasswordWindowErrorMessage"].ToString(),
                    Icon = this.Icon,
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                msgWin.ShowDialog();
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private bool CheckPassword(string password)
        {
            // The plain password is not sent here; the service receives the hash and the OEMID and
            // decides the result.
            return client.CheckAdminPassword(Cryptography.SHA1Hash(password), MainWindow.OEMID);
        }
    }
}
