/*
 * Fills the About page's text blocks from the OEM's installation files, using format strings from
 * the Ops resource dictionary. LoadAboutData does all the work in one pass and is meant to be
 * called once the control exists. It records the edition flags first. It then stops with false,
 * leaving the text blocks untouched, when the customization file gives no CPN key. For a remote
 * client every read goes to filesPath instead of the OEM's data folder. A block whose data is
 * absent is set to an empty string, so it shows nothing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Ops
{
    /// <summary>The About page: product, version, licence and registration, an OEM or SDK edition's application and company, the server of a remote client.</summary>
    public partial class AboutControl : UserControl
    {
        /// <summary>Set by the program while its About window is open (it picks the help topic).</summary>
        public static bool IsOpened { get; set; }

        public bool IsOEMVersion { get; private set; }
        public bool IsSDKVersion { get; private set; }

        public AboutControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the page from the OEM's files (those in filesPath for a remote client). False when
        /// the customization file cannot be read.
        /// </summary>
        public bool LoadAboutData(string oemID, bool isOEMVersion, bool isSDKVersion, bool rebranded, bool isTrial, string productName,
            bool remote, string host, int port, string filesPath)
        {
            IsOEMVersion = isOEMVersion;
            IsSDKVersion = isSDKVersion;
            // A null folder makes UtilOps.GetKey fall back to the OEM's data folder.
            string folder = remote ? filesPath : null;
            // UtilOps.GetKey returns "" when the key is not found. An empty CPN is therefore taken
            // as an unreadable customization file.
            if (UtilOps.GetKey(oemID, "CPN", FileType.CTM, folder) == string.Empty)
                return false;

            ResourceDictionary resources = new ResourceDictionary { Source = new Uri("pack://application:,,,/Ops;component/Resources.xaml") };
            ProductTextBlock.Text = (productName + " " + UtilOps.GetKey(oemID, "KEN", FileType.License, folder)).Trim();
            VersionTextBlock.Text = string.Format(resources["AboutVersion"].ToString(), UtilOps.GetProductVersion());
            string key = UtilOps.GetKey(oemID, "KLK", FileType.License, folder);
            // A trial always shows the trial text, even when a key exists. Without a trial or a
            // key, the line is blank.
            LicenceTextBlock.Text = isTrial ? resources["AboutTrial"].ToString() : key.Length > 0 ? string.Format(resources["AboutKey"].ToString(), key) : string.Empty;
            string registered = string.Join(", ", new[]
            {
                (UtilOps.GetKey(oemID, ActivationCodes.FIRST_NAME, FileType.Activation, folder) + " " + UtilOps.GetKey(oemID, ActivationCodes.LAST_NAME, FileType.Activation, folder)).Trim(),
                UtilOps.GetKey(oemID, ActivationCodes.COMPANY, FileType.Activation, folder)
            });
            // Trimming removes the joining ", " when one part is empty. For example, no name and
            // company C gives ", C", which trims to "C". With both parts empty, ", " trims to ""
            // and the block stays blank.
            RegistrationTextBlock.Text = registered.Trim(',', ' ').Length > 0 ? string.Format(resources["AboutLicensedTo"].ToString(), registered.Trim(',', ' ')) : string.Empty;

            ApplicationTextBlock.Text = CompanyTextBlock.Text = string.Empty;
            if (isOEMVersion || isSDKVersion)
            {
                // When there is no remote folder and no OEM folder, the path is just "<oem>.cfg".
                // ReadKeys returns no keys when that file is missing, so both blocks stay empty.
                var edition = UtilOps.ReadKeys(Path.Combine(folder ?? UtilOps.GetOemFolder(oemID) ?? string.Empty, oemID + ".cfg"), CFGCodes.CFG_START_NUMBER);
                string application, company;
                edition.TryGetValue(isOEMVersion ? CFGCodes.OEM_APPLICATION : CFGCodes.SDK_APPLICATION, out application);
                edition.TryGetValue(isOEMVersion ? CFGCodes.OEM_COMPANY : CFGCodes.SDK_COMPANY, out company);
                if (!string.IsNullOrEmpty(application))
                    ApplicationTextBlock.Text = resources["LicenceType1"] + " " + application;
                if (!string.IsNullOrEmpty(company))
                    CompanyTextBlock.Text = resources["LicenceType2"] + " " + company;
            }
            ServerTextBlock.Text = remote ? string.Format(resources["AboutServer"].ToString(), host, port) : string.Empty;
            AssemblyCompanyAttribute maker = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetCustomAttribute<AssemblyCompanyAttribute>();
            CopyrightTextBlock.Text = rebranded || maker == null ? string.Empty : "© " + maker.Company;
            return true;
        }
    }
}
