using System.Windows;
using CustomControls;
using Ops;
using ServiceClient.WAFService;

namespace PrintersManager
{
    /// <summary>
    /// Asks for the administrator password the WAF service keeps for the OEM (as its SHA-1 hash);
    /// DialogResult is true once the service accepts it.
    /// </summary>
    public partial class PasswordWindow : Window
    {
        private WAFServiceContract client;

        public PasswordWindow(WAFServiceContract client)
        {
            InitializeComponent();
            Title = MainWindow._resources["PasswordWindowTitle"].ToString();
            PasswordBox.Focus();
            this.client = client;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (client.CheckAdminPassword(Cryptography.SHA1Hash(PasswordBox.Password), MainWindow.OEMID))
            {
                DialogResult = true;
                return;
            }
            new MessageBoxWindow(MessageBoxWindow.MessageType.error, MessageBoxWindow.BoxType.ok)
            {
                MessageCaption = Title,
                MessageText = MainWindow._resources["ChangePasswordWindowErrorMessage"].ToString(),
                Icon = Icon,
                Owner = this
            }.ShowDialog();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
