/*
 * Code-behind for a WPF view that lets the user pick a certificate from the current user's
 * personal store and view it later. Selecting copies the certificate's expiry, issuer and subject
 * into the SignaturesComponent's SelectedSystemCertificateView, derives a display name, enables
 * the view button and has the component refresh its details. Viewing keeps no certificate object:
 * it searches the store again by the stored issuer and subject names, so it depends on a prior
 * selection having filled them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
	/// <summary>
	/// Interaction logic for SystemCertificateAtom.xaml
	/// </summary>
	public partial class SystemCertificateAtom : WAFramework.Atom
	{
		#region constructors
		public SystemCertificateAtom()
        {
            this.InitializeComponent();
		}
		#endregion
		#region event handlers
        public void SelectCertificateButton_Click(object sender, RoutedEventArgs e)
        {
            X509Store storeCerts = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            storeCerts.Open(OpenFlags.ReadWrite);
            // The platform dialog lists the store's certificates with title and prompt text from
            // the component's resources; an empty result skips all updates.
            X509Certificate2Collection certCollection =
                X509Certificate2UI.SelectFromCollection(storeCerts.Certificates,
                (((DataContext as SignaturesComponent)._resources)["SelectCertificateMessage"]) as String,
                (((DataContext as SignaturesComponent)._resources)["SelectCertificateReason"]) as String,
                X509SelectionFlag.SingleSelection);
            if (certCollection.Count > 0)
            {
                X509Certificate2 x509Cert = certCollection[0];
                if (DataContext != null)
                {
                    SignaturesComponent sc = DataContext as SignaturesComponent;
                    // The platform formats the expiry as a local-time string in the current
                    // culture, which is parsed back here into a DateTime.
                    sc.SelectedSystemCertificateView.ExpirationDate = DateTime.Parse(x509Cert.GetExpirationDateString());
                    sc.SelectedSystemCertificateView.IssuedBy = x509Cert.Issuer;
                    sc.SelectedSystemCertificateView.IssuedTo = x509Cert.SubjectName.Name;
                    sc.SelectedSystemCertificateView.Subject = x509Cert.Subject;
                    sc.SelectedSystemCertificateView.SubjectName = x509Cert.SubjectName.Name;
                    if (x509Cert.FriendlyName != "")
                    {
                        sc.SelectedSystemCertificateView.FriendlyName = x509Cert.FriendlyName;
                    }
                    else
                    {
                        // Without a friendly name, the CN attribute is used; matching runs on an
                        // upper-cased copy, and CN counts only at the start or after a comma and
                        // space.
                        string upperSubject = sc.SelectedSystemCertificateView.SubjectName.ToUpper();
                        int cnIndex = upperSubject.StartsWith("CN=") ? 0 : upperSubject.IndexOf(", CN="); //position of the CN string
                        if (cnIndex == -1)
                        {
                            // Without a CN, the platform's simple name of the subject is shown.
                            sc.SelectedSystemCertificateView.FriendlyName = x509Cert.GetNameInfo(X509NameType.SimpleName, false);
                        }
                        else
                        {
                            int equalIndex = sc.SelectedSystemCertificateView.SubjectName.IndexOf("=", cnIndex); //position of the equal after CN
                            int commaIndex = sc.SelectedSystemCertificateView.SubjectName.IndexOf(',', equalIndex); //position of the comma after equal
                            // When CN is the last attribute no comma follows, so the name runs to
                            // the end.
                            if (commaIndex == -1)
                            {
                                commaIndex = sc.SelectedSystemCertificateView.SubjectName.Length;
                            }
                            // For "CN=Test User, O=Org" the equals sign is at 2 and the comma at
                            // 12, so Substring(3, 9) gives "Test User".
                            sc.SelectedSystemCertificateView.FriendlyName = sc.SelectedSystemCertificateView.SubjectName.Substring(equalIndex + 1, commaIndex - equalIndex - 1).Trim();
                        }
                    }
                    if (ViewCertificateButton.IsEnabled == false)
                    {
                        ViewCertificateButton.IsEnabled = true;
                    }
                }
                // The component refreshes its details only after all view fields are set.
                if (DataContext != null)
                {
                    (DataContext as SignaturesComponent).UpdateSystemDetails();
                }
            }
            // The store is closed whether or not a certificate was chosen.
            storeCerts.Close();
        }

        private void ViewCertificateButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                SignaturesComponent sc = DataContext as SignaturesComponent;
                X509Store storeCerts = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                storeCerts.Open(OpenFlags.ReadWrite);
                // The certificate is found by issuer name, then narrowed by subject name; false
                // lets certificates that fail validation match too, and the first match is shown.
                X509Certificate2Collection foundCertificates =
                    storeCerts.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, sc.SelectedSystemCertificateView.IssuedBy, false);
                foundCertificates = foundCertificates.Find(X509FindType.FindBySubjectDistinguishedName,
                                        sc.SelectedSystemCertificateView.SubjectName, false);
                if (foundCertificates.Count > 0)
                {
                    X509Certificate2UI.DisplayCertificate(foundCertificates[0]);
                }
                storeCerts.Close();
            }
        }
		#endregion
    }
}
