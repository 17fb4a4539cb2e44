/*
 * A confirmation window whose two buttons close it with DialogResult true or false, which
 * ShowDialog returns to the caller.
 */
using System.Windows;

namespace PrintersManager
{
    /// <summary>
    /// Interaction logic for RestartWidow.xaml
    /// </summary>
    public partial class RestartWidow : Window
    {
        public RestartWidow()
        {
            InitializeComponent();



    }
        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            // True marks the restart choice for the code that opened the dialog.
            this.DialogResult = true;
            Close();
        }

        private void CancelTaskButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
