/*
 * Modal password prompt. OK checks the entry with NovaUtil.CheckPassword and closes with a true
 * result only on a match; Exit closes with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace NovaUserInterface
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
			PasswordBox.Focus();
			
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
			// Setting DialogResult closes a window shown with ShowDialog; a wrong password shows
			// an error and leaves the window open for another try.
			if (NovaUtil.CheckPassword(PasswordBox.Password))
			{
				this.DialogResult = true;
			}
			else
			{
				MessageBox.Show(App._resources["ChangePasswordWindowErrorMessage"] as string, App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
			}
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
