using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ServiceClient.ActivationWebService
{
    /// <summary>
    /// SOAP (document/literal) client of the maker's activation and announcements web service.
    /// Requests are the operation's element in <see cref="Namespace"/> holding one element per
    /// parameter; replies hold "&lt;operation&gt;Result". The address is the application setting
    /// "ActivationWebServiceUrl"; a caller may also set <c>Url</c>.
    /// </summary>
    [WebServiceBinding(Name = "ActivationAPIServiceBinding", Namespace = Namespace)]
    public class ActivationAPIService : SoapHttpClientProtocol
    {
        public const string Namespace = "urn:ActivationAPI";

        public ActivationAPIService() : this("ActivationWebServiceUrl")
        {
        }

        protected ActivationAPIService(string urlSetting)
        {
            // Setting Url to null throws, so without the setting the caller sets it.
            string url = ConfigurationManager.AppSettings[urlSetting];
            if (url != null)
                Url = url;
        }

        /// <summary>Activates a product key on this machine; returns the activation response.</summary>
        [SoapDocumentMethod(Namespace + "/Activate", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public string Activate(string productKey, string oemID, string hardwareID, int quantity, string[] registrationInfo, bool reactivation)
        {
            return (string)Invoke("Activate", new object[] { productKey, oemID, hardwareID, quantity, registrationInfo, reactivation })[0];
        }

        /// <summary>Moves the activation of an earlier key (its sticker code) to a new key.</summary>
        [SoapDocumentMethod(Namespace + "/ChangeActivation", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public string ChangeActivation(string stickerCode, string productKey, string oemID, string hardwareID, int quantity, string[] registrationInfo)
        {
            return (string)Invoke("ChangeActivation", new object[] { stickerCode, productKey, oemID, hardwareID, quantity, registrationInfo })[0];
        }

        /// <summary>Releases the activation (its sticker code) of this machine; returns the deactivation response.</summary>
        [SoapDocumentMethod(Namespace + "/Deactivate", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public string Deactivate(string stickerCode, string oemID, string hardwareID)
        {
            return (string)Invoke("Deactivate", new object[] { stickerCode, oemID, hardwareID })[0];
        }

        /// <summary>What the service knows of a key's activation (used as the connection test).</summary>
        [SoapDocumentMethod(Namespace + "/GetActivationInfo", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public string GetActivationInfo(string productKey, string oemID, string hardwareID, string installID)
        {
            return (string)Invoke("GetActivationInfo", new object[] { productKey, oemID, hardwareID, installID })[0];
        }

        /// <summary>The announcements of a context for a key and trial day.</summary>
        [SoapDocumentMethod(Namespace + "/GetCtxAnnouncements", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public AnnWsdl[] GetCtxAnnouncements(string context, string productKey, int trialDay, int language, string extra)
        {
            return (AnnWsdl[])Invoke("GetCtxAnnouncements", new object[] { context, productKey, trialDay, language, extra })[0];
        }
    }

    /// <summary>One announcement: its code (the page name), end date, days to show and height.</summary>
    public class AnnWsdl
    {
        public string code;
        public string end_date;
        public int display_days;
        public int min_height;
    }
}
