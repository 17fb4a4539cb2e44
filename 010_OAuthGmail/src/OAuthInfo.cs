using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using NovaPDFComponent.EmailOAuthComponentNamespace;

namespace OAuthGmail
{
    /// <summary>
    /// One e-mail to send: the OAuth e-mail settings it is written from, the PDF to attach and the
    /// profile and action it belongs to (in Client mode they name the user's local tokens).
    /// </summary>
    public class OAuthInfo
    {
        public EmailOAuthPreset OAuthPreset { get; set; }
        public string AttachFilePath { get; set; }
        public string ProfileGuid { get; set; }
        public string ActionGuid { get; set; }
    }

    /// <summary>
    /// Where the program works: the OEM and the WAF service's host and port (they also name the
    /// local tokens folder), and the installation's OAuth client at the sign-in service: its id,
    /// secret and name, and the service's authorization, token and user-info addresses.
    /// </summary>
    public class ClientData
    {
        public string OemID { get; set; }
        public string Host { get; set; }
        public string Port { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string ClientName { get; set; }
        public string AuthorizationUrl { get; set; }
        public string TokenUrl { get; set; }
        public string UserInfoUrl { get; set; }
    }

    /// <summary>
    /// The sign-in flow's settings with the sign-in service's addresses the installation gives.
    /// </summary>
    public class SignInFlowInitializer : GoogleAuthorizationCodeFlow.Initializer
    {
        public SignInFlowInitializer(ClientData clientData)
            : base(clientData.AuthorizationUrl, clientData.TokenUrl, GoogleAuthConsts.RevokeTokenUrl)
        {
        }
    }
}
