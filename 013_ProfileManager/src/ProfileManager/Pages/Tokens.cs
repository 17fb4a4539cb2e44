using System.Xml.Serialization;

namespace ProfileManager.Pages
{
    /// <summary>
    /// A struct that holds an access token and a refresh token.
    /// </summary>
    public struct Tokens
    {
        /// <summary>
        /// Field names match the lowercase token keys, so they must stay as written for
        /// serialization.
        /// </summary>
        public string access_token;
        public string refresh_token;
    }
}
