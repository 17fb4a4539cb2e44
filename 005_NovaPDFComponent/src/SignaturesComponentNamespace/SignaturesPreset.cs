/*
 * Holds the settings of a digital signature: which certificate to use, from the user's system
 * store or from a file, and what the visible signature shows and how it looks. The parameterless
 * constructor creates empty certificate holders, and Default fills every setting. The copy
 * constructor duplicates another SignaturesPreset field by field. It rebuilds the two certificate
 * objects instead of sharing them, so editing one preset's certificate never changes another's.
 */
using System;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
    /// <summary>A certificate of the user's system store, found again by its names.</summary>
    [Serializable]
    public class SystemCertificate
    {
        public string SubjectName { get; set; }
        public string Subject { get; set; }
        public string FriendlyName { get; set; }
        public string IssuedBy { get; set; }
        public string IssuedTo { get; set; }
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Empties the record in place; DateTime cannot be null, so MinValue stands for no date.
        /// </summary>
        public void Clear()
        {
            SubjectName = Subject = FriendlyName = IssuedBy = IssuedTo = "";
            ExpirationDate = DateTime.MinValue;
        }
    }

    /// <summary>A certificate file (.pfx) and the credentials of its folder; passwords encrypted.</summary>
    [Serializable]
    public class FileCertificateData
    {
        public LocationType Location { get; set; }
        public string CertificateFile { get; set; }
        public string CertificatePassword { get; set; }
        public string FolderUserName { get; set; }
        public string FolderPassword { get; set; }
    }

    /// <summary>Digital signature: the certificate, the visible signature's content and look.</summary>
    [Serializable]
    public class SignaturesPreset : Preset
    {
        /// <summary>
        /// Both certificate holders exist from construction on; Default relies on
        /// SystemCertificateData being set, because it clears that object instead of replacing it.
        /// </summary>
        public SignaturesPreset()
        {
            // Must equal the GUID set in the SignaturesComponent constructor.
            Component = new Guid("{B031158D-12E7-4A54-82D5-95420E73A321}");
            SystemCertificateData = new SystemCertificate();
            FileCertificateData = new FileCertificateData();
        }

        /// <summary>
        /// fromPreset must be a SignaturesPreset with both certificate objects set.
        /// </summary>
        public SignaturesPreset(Preset fromPreset) : base(fromPreset)
        {
            // The same GUID as the parameterless constructor, so copies stay tied to the
            // signatures page.
            Component = new Guid("{B031158D-12E7-4A54-82D5-95420E73A321}");
            SignaturesPreset p = fromPreset as SignaturesPreset;
            CertificateType = p.CertificateType;
            // A new SystemCertificate with every field taken over, so the two presets do not share
            // one instance.
            SystemCertificateData = new SystemCertificate
            {
                SubjectName = p.SystemCertificateData.SubjectName, Subject = p.SystemCertificateData.Subject,
                FriendlyName = p.SystemCertificateData.FriendlyName, IssuedBy = p.SystemCertificateData.IssuedBy,
                IssuedTo = p.SystemCertificateData.IssuedTo, ExpirationDate = p.SystemCertificateData.ExpirationDate
            };
            // The two passwords are copied as the strings stored, without decrypting or
            // re-encrypting them.
            FileCertificateData = new FileCertificateData
            {
                Location = p.FileCertificateData.Location, CertificateFile = p.FileCertificateData.CertificateFile,
                CertificatePassword = p.FileCertificateData.CertificatePassword, FolderUserName = p.FileCertificateData.FolderUserName,
                FolderPassword = p.FileCertificateData.FolderPassword
            };
            // Every remaining setting is a value or a string, so plain assignment gives an
            // independent copy.
            ShowGraphicalName = p.ShowGraphicalName;
            ShowGraphicalImage = p.ShowGraphicalImage;
            KeepAspectRatio = p.KeepAspectRatio;
            ShowCertificateName = p.ShowCertificateName;
            ShowSigningDate = p.ShowSigningDate;
            ShowContactInfo = p.ShowContactInfo;
            ShowSigningReason = p.ShowSigningReason;
            ShowSigningLocation = p.ShowSigningLocation;
            ShowCertificateDetails = p.ShowCertificateDetails;
            ShowCertificateLabels = p.ShowCertificateLabels;
            FontName = p.FontName;
            FontType = p.FontType;
            CustomFontSize = p.CustomFontSize;
            UseCustomFontSize = p.UseCustomFontSize;
            NameColor = p.NameColor;
            NameOpacity = p.NameOpacity;
            ImageLocation = p.ImageLocation;
            ImageFileName = p.ImageFileName;
            ImageUserName = p.ImageUserName;
            ImagePassword = p.ImagePassword;
            ImageOpacity = p.ImageOpacity;
            ContactInfo = p.ContactInfo;
            Reason = p.Reason;
            Location = p.Location;
            View = p.View;
            Print = p.Print;
            Export = p.Export;
        }

        /// <summary>The same values the page shows before a preset is loaded (InternalInitView).</summary>
        public override void Default()
        {
            CertificateType = CertificateType.User;
            // Cleared in place, while FileCertificateData is replaced by a new object with every
            // text empty and the desktop as location.
            SystemCertificateData.Clear();
            FileCertificateData = new FileCertificateData { Location = LocationType.Desktop, CertificateFile = "", CertificatePassword = "", FolderUserName = "", FolderPassword = "" };
            // By default the name, certificate name, signing date, reason, location and labels
            // show, while the image, contact info and certificate details stay hidden.
            ShowGraphicalName = true;
            ShowGraphicalImage = false;
            KeepAspectRatio = true;
            ShowCertificateName = true;
            ShowSigningDate = true;
            ShowContactInfo = false;
            ShowSigningReason = true;
            ShowSigningLocation = true;
            ShowCertificateDetails = false;
            ShowCertificateLabels = true;
            FontName = "Arial";
            FontType = FontType.Normal;
            CustomFontSize = 10;
            UseCustomFontSize = false;
            // Opaque black in #AARRGGBB form: alpha FF, then zero red, green and blue.
            NameColor = "#FF000000";
            NameOpacity = 100;
            ImageLocation = LocationType.Desktop;
            ImageFileName = "default.png";
            ImageUserName = "";
            ImagePassword = "";
            ImageOpacity = 100;
            ContactInfo = "";
            Reason = "";
            Location = "";
            View = true;
            Print = true;
            Export = true;
        }

        /// <summary>
        /// Default sets User; the copy constructor takes it over unchanged.
        /// </summary>
        public CertificateType CertificateType { get; set; }
        public SystemCertificate SystemCertificateData { get; set; }
        public FileCertificateData FileCertificateData { get; set; }
        public bool ShowGraphicalName { get; set; }
        public bool ShowGraphicalImage { get; set; }
        public bool KeepAspectRatio { get; set; }
        public bool ShowCertificateName { get; set; }
        public bool ShowSigningDate { get; set; }
        public bool ShowContactInfo { get; set; }
        public bool ShowSigningReason { get; set; }
        public bool ShowSigningLocation { get; set; }
        public bool ShowCertificateDetails { get; set; }
        public bool ShowCertificateLabels { get; set; }
        public string FontName { get; set; }
        public FontType FontType { get; set; }
        /// <summary>
        /// A double, so fractional point sizes can be stored; Default sets 10 with
        /// UseCustomFontSize off.
        /// </summary>
        public double CustomFontSize { get; set; }
        public bool UseCustomFontSize { get; set; }
        public string NameColor { get; set; }
        /// <summary>
        /// Default sets both this and ImageOpacity to 100.
        /// </summary>
        public int NameOpacity { get; set; }
        public LocationType ImageLocation { get; set; }
        public string ImageFileName { get; set; }
        public string ImageUserName { get; set; }
        /// <summary>
        /// Copied verbatim by the copy constructor, like the other credentials of this preset.
        /// </summary>
        public string ImagePassword { get; set; }
        public int ImageOpacity { get; set; }
        public string ContactInfo { get; set; }
        public string Reason { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Default turns all three of View, Print and Export on.
        /// </summary>
        public bool View { get; set; }
        public bool Print { get; set; }
        public bool Export { get; set; }
    }
}
