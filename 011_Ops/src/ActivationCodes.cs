/*
 * Central set of fixed names and numbers for product activation: registration field names, the
 * keys of an activation .ini file with its Activation and Proxy sections, the keys of an
 * activation .desc file, and some numeric and string settings. Classes only read these values by
 * name, so changing a string here changes which key is read or written everywhere it is used.
 */
using System.Windows;

namespace Ops
{
    public class ActivationCodes
    {
        /// <summary>
        /// Unlike the rest of the class this is a mutable static field, not a constant, so code can
        /// reassign it at run time and every later reader then sees the new file name.
        /// </summary>
        public static string INI_FILE_NAME = "activation.ini";
        /// <summary>
        /// The same registration fields have three spellings: the Registration* names here, the
        /// INI_* keys for the .ini file and the DESC_Reg* keys for the .desc file.
        /// </summary>
        public const string FIRST_NAME = "RegistrationFirstName";
        public const string LAST_NAME = "RegistrationLastName";
        public const string EMAIL = "RegistrationEmail";
        public const string COMPANY = "RegistrationCompanyName";
        public const string COMMENTS = "RegistrationComment";
        public const string REG_NAME = "RegistrationName";

        public const string RECCURENT_CHECK = "RecurrentCheck";
        public const string GRACE_PERIOD = "GracePeriod";

        public const string STICKER_CODE = "StickerCode";
        public const string QUANTITY = "Quantity";
        public const string HDW_ID_KEY = "HWIDKey";
        public const string HDW_ID_FIX = "CBFEBFBFF0001067A:";

        /// <summary>
        /// Holds the same text as DESC_ACTIVATION_TAG, but the two are separate constants, so the
        /// .ini and .desc section names can differ.
        /// </summary>
        public const string INI_ACTIVATION_TAG = "Activation";
        public const string INI_PROXY_TAG = "Proxy";
        public const string INI_PRODUCT_KEY = "Key";
        public const string INI_QUANTITY = "Quantity";
        public const string INI_COMMENTS = "Comment";
        public const string INI_FIRST_NAME = "FirstName";
        public const string INI_LAST_NAME = "LastName";
        public const string INI_EMAIL = "Email";
        public const string INI_COMPANY = "Company";
        public const string INI_SECRET = "Secret";
        public const string INI_USE_PROXY = "UseProxy";
        public const string INI_SERVER = "Server";
        public const string INI_PORT = "Port";
        public const string INI_USE_AUTH = "UseProxyAuth";
        public const string INI_USERNAME = "Username";
        public const string INI_PASSWORD = "Password";

        public const string DESC_FILE_NAME = "activation.desc";
        public const string DESC_ACTIVATION_TAG = "Activation";
        public const string DESC_QUANTITY = "RegQuantity";
        public const string DESC_COMMENTS = "RegComment";
        public const string DESC_FIRST_NAME = "RegFirstName";
        public const string DESC_LAST_NAME = "RegLastName";
        public const string DESC_EMAIL = "RegEmail";
        public const string DESC_COMPANY = "RegCompany";
        public const string DESC_ERROR = "ActError";
        public const string DESC_ERROR_MSG = "ActErrorMsg";
        public const string DESC_LAST_ERROR_DATE = "ActLastErrDate";

        /// <summary>
        /// Plain integers; nothing in this class gives their unit.
        /// </summary>
        public const int MANUAL_ACTIVATION_GRACE_PERIOD = 7;
        public const int SECRET_KEY_REC_CHECK = 30;
        public const int SECRET_KEY_GRACE_PERIOD = 15;
        /// <summary>
        /// These are compared as strings, not numbers, so a stored value must match "0" or "2"
        /// exactly.
        /// </summary>
        public const string STRICT_REC_STOP = "0";
        public const string STRICT_REC_IGNORE = "2";
        public const int MAX_REQUEST_LENGTH = 2048;
        public const string ACTIVATE_BEFORE = "ActivateBefore";
    }
}
