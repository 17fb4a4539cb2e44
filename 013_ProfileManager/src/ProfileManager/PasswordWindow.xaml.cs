/*
 * Modal password prompt. OK sets DialogResult to true only when NovaUtil.CheckPassword accepts the
 * typed password; otherwise it shows a warning box owned by this window and stays open. Exit sets
 * DialogResult to false.
 */
using System.Windows;
using System.Windows.Controls;
using CustomControls;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow : Window
    {
        public PasswordWindow()
        {
            InitializeComponent();
          this.Title = App._resources["PasswordWindowTitle"].ToString();
            // Focus is requested in the constructor, so typing goes straight to the password box
            // once the window is shown.
            this.PasswordTextBox.Focus();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (NovaUtil.CheckPassword(this.PasswordTextBox.Password))
            {
                // In WPF, assigning DialogResult closes a window opened with ShowDialog and makes
                // that call return the assigned value.
                this.DialogResult = true;
            }
            else
            {
                var window = new MessageBoxWindow(MessageBoxWindow.MessageType.WARNING, MessageBoxWindow.BoxType.OK)
                {
                    MessageCaption = this.Title,
                    MessageText = App._resources["ChangePasswordWindowErrorMessage"].ToString(),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = this.Icon
                };
                window.ShowDialog();
            }

        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
