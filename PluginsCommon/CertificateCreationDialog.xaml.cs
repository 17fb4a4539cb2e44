/*
 * Turns the dialog's fields into a self-signed RSA certificate and writes it, private key
 * included, to a password-protected PFX file. CreateButton_Click checks the input, has CreatePfx
 * build the bytes and writes them. Only after the write succeeds does it push FileBox and
 * PasswordBox to their bound sources and close the dialog with DialogResult true.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;

namespace PluginsCommon
{
    /// <summary>Creates a self-signed signing certificate and saves it with its key as a .pfx file.</summary>
    public partial class CertificateCreationDialog : Window
    {
        public CertificateCreationDialog()
        {
            InitializeComponent();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog { Filter = "PFX (*.pfx)|*.pfx", DefaultExt = ".pfx" };
            if (dialog.ShowDialog(this) == true)
                FileBox.Text = dialog.FileName;
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            int years;
            // int.TryParse accepts surrounding spaces, so " 2" means two years; zero, negative or
            // non-numeric years are refused.
            if (NameBox.Text.Trim() == "" || FileBox.Text.Trim() == "" || !int.TryParse(YearsBox.Text, out years) || years < 1)
            {
                ErrorText.Text = "Name, file and years are required.";
                return;
            }
            try
            {
                File.WriteAllBytes(FileBox.Text, CreatePfx(years));
            }
            catch (Exception ex)
            {
                // A failed write shows the exception's message and leaves the dialog open with its
                // bindings untouched.
                ErrorText.Text = ex.Message;
                return;
            }
            FileBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            PasswordBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            DialogResult = true;
        }

        private byte[] CreatePfx(int years)
        {
            // Each value is trimmed and quoted, so a name "Test, Inc" gives CN="Test, Inc" as one
            // value instead of being split at the comma.
            string subject = "CN=" + Quote(NameBox.Text);
            if (CompanyBox.Text.Trim() != "") subject += ", O=" + Quote(CompanyBox.Text);
            if (LocationBox.Text.Trim() != "") subject += ", L=" + Quote(LocationBox.Text);
            if (CountryBox.Text.Trim() != "") subject += ", C=" + Quote(CountryBox.Text);
            if (EmailBox.Text.Trim() != "") subject += ", E=" + Quote(EmailBox.Text);
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest(new X500DistinguishedName(subject), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // The key usage extension is marked critical and limits the certificate to digital
                // signature and non-repudiation.
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
                // The certificate is valid from now for whole years, e.g. 2 years ends on the same
                // calendar date two years later. PasswordBox.Text protects the exported PFX.
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(years)))
                    return certificate.Export(X509ContentType.Pfx, PasswordBox.Text);
            }
        }

        private static string Quote(string value)
        {
            // Inner quotes are doubled, so a"b becomes "a""b".
            return "\"" + value.Trim().Replace("\"", "\"\"") + "\"";
        }
    }
}
