namespace DeactivationClientLibrary
{
    /// <summary>The keys read from an OEM's licence (.lic) and activation (.act) files with UtilOps.GetKey.</summary>
    public static class ActivationKeyType
    {
        public const string KAU = "KAU";
        public const string KBD = "KBD";
        public const string KBU = "KBU";
        public const string KCA = "KCA";
        public const string KLK = "KLK";
        public const string KLT = "KLT";
        public const string KOV = "KOV";
        public const string KTR = "KTR";
        public const string StickerCode = "StickerCode";
    }

    /// <summary>The licence type, the number the KLT key holds. SERVER and Server are one type.</summary>
    public enum LicenseType
    {
        ONEDEVICE = 0,
        SERVER = 1,
        Server = SERVER,
        USERPACK = 2,
        Site = 3,
        SiteAnnual = 4
    }

    /// <summary>The registration values UtilOps.GetRegInfoFromRegistry reads.</summary>
    public static class RegistrationRegInfo
    {
        public const string InstallationStart = "InstallationStart";
        public const string Prolongations = "Prolongations";
    }
}
