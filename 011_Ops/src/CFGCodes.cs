/*
 * Constant strings for configuration data: a start marker, a numbered form of it, and OEM and SDK
 * application and company key names.
 */
namespace Ops
{
    public class CFGCodes
    {
        public const string CFG_START = "NCFG#";
        public const string CFG_START_NUMBER = "NCFG#01";
        public const string OEM_APPLICATION = "OEMApplication";
        public const string OEM_COMPANY = "OEMCompany";

        public const string SDK_APPLICATION = "SDKApplication";
        public const string SDK_COMPANY = "SDKCompany";
    }
}
