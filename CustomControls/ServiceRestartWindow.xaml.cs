using System.Reflection;
using System.Windows;

namespace CustomControls
{
    /// <summary>
    /// Tells that the suite's service does not answer and asks whether to restart it: Restart closes
    /// with DialogResult true, Cancel or closing with false. The caller restarts the service.
    /// </summary>
    public partial class ServiceRestartWindow : Window
    {
        /// <param name="serviceName">The service's name; "{0}" in it stands for the program's major version.</param>
        public ServiceRestartWindow(string serviceName)
        {
            InitializeComponent();
            var name = string.Format(serviceName, Assembly.GetEntryAssembly().GetName().Version.Major).Trim();
            Title = name;
            MessageTextBlock.Text = "The " + name + " service does not answer. Restart it now?";
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
