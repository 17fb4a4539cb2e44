namespace ActivationClientLibrary
{
    /// <summary>
    /// The numeric values are set explicitly, so existing members keep their numbers when new ones
    /// are added.
    /// </summary>
    public enum States
    {
        None = 0,      // not defined yet
        Unknown = 1,
        ExpiredOldTrial = 2,
        BlockedHDWID = 3,
        BlockedKey = 4,
        ActiveTrial = 5,
        ExpiredCurrentTrial = 6,
        ExpiredLicense = 7,
        BlacklistedLicense = 8,
        ActiveLicense = 9,
        LicenseIncomplete = 10,
        GraceExpiredLicenseIncomplete = 11,
        GracePeriodLicense = 12,
        MustReactivateLicense = 13,
        ErrorLicense = 14,
        ValidLicense = 15,
        UnlicensedMagazine = 16,
        MagazineWithOtherActiveTrial = 17,
        ActiveLicenseMagazine = 18,
    }


    public enum StatusType
    {
        Limited = 0,
        Unlimited = 1,
        Error = 2
    }

    // returned values by server after activation
    public enum ActivationResponses
    {
        /// <summary>
        /// These codes are not in numeric order. Values such as 31–37, 40, 41 and 51 sit apart from
        /// 1–9 and 13, so a new member needs a number that is not already used.
        /// </summary>
        SUCCESS = 0, // everything OK
        INVALID_STICKER = 1, // activation sticker doesn't exist.
        INVALID_HWID = 2, // HWID is invalid (not a valid hexadecimal)
        STICKER_NOT_FOUND_ACT = 31, // activation sticker not found
        STICKER_NOT_FOUND_DEACT = 32, // deactivation sticker not found
        INVALID_KEY_FOR_OEM = 33,
        BLACKLIST = 4, // HWID or License Key blacklisted
        ALREADY_ACTIVATED = 5, // software already activated
        ALREADY_ACTIVATED_CAMPAIGN = 51,  //activation key already used for that product
        INV_REQUEST = 6, // invalid request
        REACTIV_MORE = 7, // product reactivation more than 2 times per year
        EXPIRED_KEY =8, // product registration key expired
        OLD_KEY = 9, //product registration key too old and can't be used
        UPGRADED = 34, //product registration provided upgraded registration key
        DOWNGRADED = 35,//product registration provided downgraded registration key
        NO_ACTIV_FOUND = 13,
        BLOCK_HWID_KEY = 36,
        BLOCK_ROTATION = 37,        // block activation with same activation key on different HWIDs - rotation of hwids
        BLOCK_HWID = 40,        // block activation on a new HWID used with the same volume license activation key/HWIToken and activation on a HWID used for that key with old key
        HAS_SECRET_KEY = 41, //hardware token used with a different activation key
    }

    public enum LicenseEdition
    {
        ComputerFixed = 0,
        ComputerFloating = 1,
        UserFixed = 2,
        UserFloating = 3
    }

    public enum ProductEdition
    {
        Professional = 0,
        Standard = 1,
        Lite = 2,
        Security = 3,
        Free = 4,
        Client = 5
    }

    public enum LicenseQuantityType
    {
        Desktop = 0,
        Server = 1,
        Unlimited = 2
    }

    /// <summary>
    /// Success means the proxy settings, or the direct link when no proxy is used, worked.
    /// NoProxySuccessfulConnection means only the direct retry worked. The two UnSuccessful values
    /// tell apart a failure with the proxy enabled from a failure without it.
    /// </summary>
    public enum ResponseType
    {
        Success,
        NoProxySuccessfulConnection,
        NoProxyUnSuccessfulSetConnection,
        NoProxyUnSuccessfulCheckConnection
    }

    /// <summary>
    /// These values are used as numeric help identifiers and do not follow a sequence, so each one
    /// must be kept as it is.
    /// </summary>
    public enum HelpConstants
    {
        activate = 52,
        trial = 1472,
        online_activation = 1473,
        manual_activation = 1474,
        features_matrix = 31,
        license_types = 1809,
        proxy_settings = 1837,
        activation_key = 1836
    }


    internal enum OperationType
    {
        Activation=0,
        Deactivation=1,
        Trial=2
    }
}
