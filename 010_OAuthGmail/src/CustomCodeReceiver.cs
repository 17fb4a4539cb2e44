/*
 * Acts as the OAuth code receiver. The constructor picks a free loopback port and fixes the
 * redirect address from it. ReceiveCodeAsync then listens on that address, opens the sign-in
 * address in the default browser, and turns the first request's query string into the response. It
 * finishes by answering the browser with a short page.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;

namespace OAuthGmail
{
    /// <summary>
    /// Receives the authorization code: opens the sign-in page in the user's browser, which the
    /// sign-in service sends back to a listener on this computer, and answers the browser with a page
    /// that names the client.
    /// </summary>
    public class CustomCodeReceiver : ICodeReceiver
    {
        private readonly string clientName;
        private readonly string redirectUri;

        public CustomCodeReceiver(string clientName)
        {
            this.clientName = clientName;
            // Port 0 makes the system pick a free port. The probe is stopped at once so that the
            // HttpListener can bind that port later.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            redirectUri = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/authorize/";
            probe.Stop();
        }

        public string RedirectUri
        {
            get { return redirectUri; }
        }

        /// <summary>
        /// Starts listening before the browser opens, so the redirect cannot arrive before a
        /// listener is there.
        /// </summary>
        public async Task<AuthorizationCodeResponseUrl> ReceiveCodeAsync(AuthorizationCodeRequestUrl url, CancellationToken taskCancellationToken)
        {
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(redirectUri);
                listener.Start();
                Process.Start(url.Build().AbsoluteUri);

                HttpListenerContext context = await listener.GetContextAsync();
                // Skips null keys, which QueryString gives for items without a '='. ToDictionary
                // would throw on a null key.
                AuthorizationCodeResponseUrl response = new AuthorizationCodeResponseUrl(
                    context.Request.QueryString.AllKeys.Where(key => key != null).ToDictionary(key => key, key => context.Request.QueryString[key]));

                // HtmlEncode makes the client name show as plain text.
                byte[] page = Encoding.UTF8.GetBytes("<html><body><p>" + WebUtility.HtmlEncode(clientName) + ": " +
                    (response.Error == null ? "the account is connected." : "the account was not connected.") + " You can close this window.</p></body></html>");
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(page, 0, page.Length);
                // Closing the response ends the browser's request before the code is returned.
                context.Response.Close();
                return response;
            }
        }
    }
}
