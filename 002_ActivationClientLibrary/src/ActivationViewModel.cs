using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using CryptUtil;
using DeactivationClientLibrary;
using Ops;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace ActivationClientLibrary
{
    /// <summary>
    /// The activation window's data (its DataContext): the OEM, the licence state CheckState works
    /// out, what the licence and activation files say, and what the user enters on the activation
    /// pages. The addresses come from the application settings: ActivationWebServiceUrl (the
    /// activation web service) and ManualActivationEmail (where offline requests are mailed).
    /// </summary>
    public class ActivationViewModel : INotifyPropertyChanged
    {
        private string headerTitle = string.Empty, firstPageLabel = string.Empty, trialPageTitle = string.Empty, trialPageDescription = string.Empty;
        private string productKey = string.Empty, firstName = string.Empty, lastName = string.Empty, email = string.Empty, company = string.Empty, comments = string.Empty;
        private string licenseFilePath = string.Empty, activationFilePath = string.Empty;
        private int quantity = 1, selectedServerQuantity;
        private bool useHttpConnection;

        public event PropertyChangedEventHandler PropertyChanged;

        public ActivationViewModel()
        {
            WebServiceURL = ConfigurationManager.AppSettings["ActivationWebServiceUrl"];
            ManualActivationEmail = ConfigurationManager.AppSettings["ManualActivationEmail"] ?? string.Empty;
        }

        public string Oem { get; set; } = string.Empty;
        public States State { get; set; }

        /// <summary>The product's name (CPN of the OEM's customization file).</summary>
        public string ProductName { get; private set; } = string.Empty;
        /// <summary>The address the announcement pages are read from (CAU of the customization file).</summary>
        public string AnnouncementsLink { get; private set; } = string.Empty;

        public bool ManualActivationStarted { get; set; }
        public bool IsLiteMagEdition { get; set; }
        public bool KeyBasedOnlineActivation { get; set; }
        public bool FirstActivation { get; set; }
        public string Edition { get; set; } = string.Empty;
        public bool HasActivation { get; set; }
        public LicenseType LicenseType { get; set; }
        public int LicenseQuantity { get; set; }
        public string LicenseProductName { get; set; }
        public string InstallId { get; set; }
        public ProductEdition ProductEdition { get; set; }
        public LicenseEdition LicenseEdition { get; set; }
        public DateTime ExpirationDate { get; set; }
        public bool Expired { get; set; }
        public string HdwIDKey { get; set; }
        public DateTime ReccurentCheck { get; set; }
        public int GracePeriod { get; set; }
        public LicenseQuantityType MaxQuantityType { get; set; }
        public LicenseQuantityType SelectedQuantity { get; set; }
        public string ManualActivationEmail { get; set; }
        public string WebServiceURL { get; set; }

        public string HeaderTitle { get { return headerTitle; } set { Set(ref headerTitle, value); } }
        public string FirstPageLabel { get { return firstPageLabel; } set { Set(ref firstPageLabel, value); } }
        public string TrialPageTitle { get { return trialPageTitle; } set { Set(ref trialPageTitle, value); } }
        public string TrialPageDescription { get { return trialPageDescription; } set { Set(ref trialPageDescription, value); } }
        public string ProductKey { get { return productKey; } set { Set(ref productKey, value ?? string.Empty); } }
        public int Quantity { get { return quantity; } set { Set(ref quantity, value); } }
        public int SelectedServerQuantity { get { return selectedServerQuantity; } set { Set(ref selectedServerQuantity, value); } }
        public string FirstName { get { return firstName; } set { Set(ref firstName, value ?? string.Empty); } }
        public string LastName { get { return lastName; } set { Set(ref lastName, value ?? string.Empty); } }
        public string Email { get { return email; } set { Set(ref email, value ?? string.Empty); } }
        public string Company { get { return company; } set { Set(ref company, value ?? string.Empty); } }
        public string Comments { get { return comments; } set { Set(ref comments, value ?? string.Empty); } }
        public bool UseHttpConnection { get { return useHttpConnection; } set { Set(ref useHttpConnection, value); } }
        public string LicenseFilePath { get { return licenseFilePath; } set { Set(ref licenseFilePath, value ?? string.Empty); } }
        public string ActivationFilePath { get { return activationFilePath; } set { Set(ref activationFilePath, value ?? string.Empty); } }

        /// <summary>
        /// Reads the OEM's customization file (UTF-16 "NCTM#01" + its encrypted "key=value" lines):
        /// the product name (CPN) and the announcements address (CAU). ctm is the file's path or the
        /// OEM id, whose file in the OEM's data folder is read. False when the file is missing or
        /// not of that form.
        /// </summary>
        public bool LoadCTMData(string ctm)
        {
            string path = File.Exists(ctm) ? ctm : UtilOps.GetFilePath(ctm, FileType.CTM);
            if (path == null || !File.Exists(path))
                return false;
            string content = File.ReadAllText(path, Encoding.Unicode);
            if (!content.StartsWith(UtilOps.CTM_START_NUMBER))
                return false;
            foreach (string entry in NovaCryptUtil.DecryptString(content.Substring(UtilOps.CTM_START_NUMBER.Length), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD).Split('\n'))
            {
                int equalIndex = entry.IndexOf('=');
                if (equalIndex < 0)
                    continue;
                string value = entry.Substring(equalIndex + 1).Trim();
                switch (entry.Substring(0, equalIndex).Trim())
                {
                    case "CPN":
                        ProductName = value;
                        break;
                    case "CAU":
                        AnnouncementsLink = value;
                        break;
                }
            }
            return true;
        }

        /// <summary>The signed activation file ("SLIC#01" + Base64 body) of the last activation response read.</summary>
        public string ActivationFile { get; private set; }
        /// <summary>Its SHA1withRSA signature (Base64).</summary>
        public string ActivationSignature { get; private set; }

        /// <summary>
        /// Reads an activation server's response (XML: ResponseCode, and for code 0 the Activation
        /// element's File and Signature). Returns the code (an ActivationResponses value), or -1
        /// when the text is no such response.
        /// </summary>
        public int ReadActivationResponse(string response)
        {
            ActivationFile = ActivationSignature = null;
            try
            {
                XmlDocument document = new XmlDocument { XmlResolver = null };
                document.LoadXml(response);
                int code = Convert.ToInt32(document.GetElementsByTagName("ResponseCode")[0].InnerText);
                ActivationFile = document.GetElementsByTagName("File")[0]?.InnerText;
                ActivationSignature = document.GetElementsByTagName("Signature")[0]?.InnerText;
                return code;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>The activation file read last is signed with the maker's key (Cryptography.DecodeRSAPublicKey).</summary>
        public bool ActivationFileVerifies()
        {
            RsaKeyParameters publicKey = Cryptography.DecodeRSAPublicKey();
            if (publicKey == null || ActivationSignature == null || ActivationFile == null || !ActivationFile.StartsWith(UtilOps.SIGNED_START_NUMBER))
                return false;
            try
            {
                byte[] body = Convert.FromBase64String(ActivationFile.Substring(UtilOps.SIGNED_START_NUMBER.Length));
                ISigner signer = SignerUtilities.GetSigner("Sha1WithRSAEncryption");
                signer.Init(false, publicKey);
                signer.BlockUpdate(body, 0, body.Length);
                return signer.VerifySignature(Convert.FromBase64String(ActivationSignature));
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
