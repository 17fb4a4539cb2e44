using System.Windows;

namespace CustomControls
{
    /// <summary>
    /// Asks whether a newly saved profile becomes the printer's active profile, and whether to stop
    /// asking. Yes sets <see cref="SetActiveProfile"/>; No or closing leaves it false.
    /// </summary>
    public partial class ConfirmationWindow : Window
    {
        public ConfirmationWindow()
        {
            InitializeComponent();
        }

        public bool SetActiveProfile { get; private set; }

        public bool DoNotShowAgain
        {
            get { return DoNotShowAgainCheckBox.IsChecked == true; }
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            SetActiveProfile = true;
            DialogResult = true;
        }
    }
}
