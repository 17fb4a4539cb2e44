// Stand-in for the activation part of the maker's activation web service (see Program.cs): the
// licence server. It knows no product key, sticker or activation, so it refuses every activation,
// reactivation, change of activation and deactivation, with the code the activation window reads
// (ResponseCode, the window's ActivationResponses), and never returns an activation file.
using System.Xml.Linq;

namespace ActivationWebService
{
    public static partial class Operations
    {
        private const int INVALID_STICKER = 1, STICKER_NOT_FOUND_ACT = 31, STICKER_NOT_FOUND_DEACT = 32, NO_ACTIV_FOUND = 13;

        private static string Refusal(int code)
        {
            return new XElement("ActivationResponse", new XElement("ResponseCode", code)).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Activate(productKey, oemID, hardwareID, quantity, registrationInfo, reactivation): the key is unknown.</summary>
        public static object Activate(string[] args)
        {
            return Refusal(INVALID_STICKER);
        }

        /// <summary>ChangeActivation(stickerCode, productKey, oemID, hardwareID, quantity, registrationInfo): the earlier activation is unknown.</summary>
        public static object ChangeActivation(string[] args)
        {
            return Refusal(STICKER_NOT_FOUND_ACT);
        }

        /// <summary>Deactivate(stickerCode, oemID, hardwareID): there is no such activation to release.</summary>
        public static object Deactivate(string[] args)
        {
            return Refusal(STICKER_NOT_FOUND_DEACT);
        }

        /// <summary>GetActivationInfo(productKey, oemID, hardwareID, installID), the programs' connection test: nothing is activated.</summary>
        public static object GetActivationInfo(string[] args)
        {
            return Refusal(NO_ACTIV_FOUND);
        }
    }
}
