/*
 * Collects a test e-mail's sender and recipients through a dialog bound to a change-notifying view
 * model. The constructor sets a fresh EmailDataViewModel as DataContext, so the caller reads the
 * entered addresses back from DataContext once the dialog returns true. The Send handler closes
 * with true only when a To address is present, if the window was built to require one.
 */
using System.ComponentModel;
using System.Windows;

namespace NovaPDFUtils.NovaUtil
{
    /// <summary>Asks for the recipients of a test e-mail; DataContext is an EmailDataViewModel.</summary>
    public partial class EmailDataWindow : Window
    {
        private readonly bool _toAddressRequired;

        /// <param name="toAddressRequired">the message is sent at once, so it needs a recipient</param>
        public EmailDataWindow(bool toAddressRequired)
        {
            InitializeComponent();
            _toAddressRequired = toAddressRequired;
            DataContext = new EmailDataViewModel();
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text counts as empty; focus moves to the box and DialogResult stays
            // unset, so the dialog remains open. The cast expects DataContext to still be the view
            // model set in the constructor.
            if (_toAddressRequired && string.IsNullOrWhiteSpace((DataContext as EmailDataViewModel).ToAddress))
            {
                ToAddressBox.Focus();
                return;
            }
            DialogResult = true;
        }
    }

    public class EmailDataViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only _sendEmailLabel gets an initial value here; the four address fields start as null.
        /// </summary>
        private string _fromAddress, _toAddress, _ccAddress, _bccAddress, _sendEmailLabel = "Send";
        private string _recipientsLabel = "Recipients of the test e-mail of \"{0}\"";
        private bool _enableFromAddress = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FromAddress { get { return _fromAddress; } set { _fromAddress = value; Notify("FromAddress"); } }
        public string ToAddress { get { return _toAddress; } set { _toAddress = value; Notify("ToAddress"); } }
        public string CCAddress { get { return _ccAddress; } set { _ccAddress = value; Notify("CCAddress"); } }
        public string BCCAddress { get { return _bccAddress; } set { _bccAddress = value; Notify("BCCAddress"); } }
        public bool EnableFromAddress { get { return _enableFromAddress; } set { _enableFromAddress = value; Notify("EnableFromAddress"); } }
        /// <summary>Format string; {0} is the preset name.</summary>
        public string RecipientsLabel { get { return _recipientsLabel; } set { _recipientsLabel = value; Notify("RecipientsLabel"); } }
        public string SendEmailLabel { get { return _sendEmailLabel; } set { _sendEmailLabel = value; Notify("SendEmailLabel"); } }

        private void Notify(string name)
        {
            // Each setter raises the event even when the value is unchanged; with no subscribers
            // the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
