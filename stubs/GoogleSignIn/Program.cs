// Stand-in for the Google sign-in service (OAuth 2.0), which can't be used from here; a sign-in
// service is not rebuilt, so it signs in no one: every authorization is granted at once for the one
// account it was started with. It listens on localhost only:
//   GET  /auth?redirect_uri=..&state=..  sends the browser back to redirect_uri with a new code;
//   POST /token  exchanges a code it gave out (once) for an access and a refresh token, or any
//                refresh token for a new access token (it keeps no accounts between runs); else
//                400 invalid_grant;
//   GET  /oauth2/v2/userinfo  the account's name and picture, for an access token it gave out.
// Its tokens last an hour. OAuthGmail.exe.config points the program at it (AuthorizationUrl,
// TokenUrl, UserInfoUrl).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace GoogleSignIn
{
    public static class Program
    {
        /// <summary>Usage: GoogleSignIn &lt;port&gt; &lt;account name&gt; &lt;picture URL&gt;. Runs until killed.</summary>
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: GoogleSignIn <port> <account name> <picture URL>");
                return;
            }
            Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Signing in " + args[1] + " at http://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering on http://localhost:&lt;port&gt;/; Stop the listener to end.</summary>
        public static HttpListener Start(int port, string name, string picture)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() => Serve(listener, name, picture)) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(HttpListener listener, string name, string picture)
        {
            HashSet<string> codes = new HashSet<string>();
            HashSet<string> accessTokens = new HashSet<string>();
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                HttpListenerRequest request = context.Request;
                HttpListenerResponse response = context.Response;
                string path = request.Url.AbsolutePath;
                object answer = null;
                if (path == "/auth" && request.QueryString["redirect_uri"] != null)
                {
                    string code = NewToken();
                    codes.Add(code);
                    response.Redirect(request.QueryString["redirect_uri"] + "?code=" + code + "&state=" + HttpUtility.UrlEncode(request.QueryString["state"] ?? ""));
                }
                else if (path == "/token" && request.HttpMethod == "POST")
                {
                    NameValueCollection form;
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                    string accessToken = NewToken();
                    if (form["grant_type"] == "authorization_code" && form["code"] != null && codes.Remove(form["code"]))
                        answer = new { access_token = accessToken, refresh_token = NewToken(), expires_in = 3600, token_type = "Bearer" };
                    else if (form["grant_type"] == "refresh_token" && !string.IsNullOrEmpty(form["refresh_token"]))
                        answer = new { access_token = accessToken, expires_in = 3600, token_type = "Bearer" };
                    else
                    {
                        response.StatusCode = 400;
                        answer = new { error = "invalid_grant", error_description = "Bad Request" };
                    }
                    if (response.StatusCode == 200)
                        accessTokens.Add(accessToken);
                }
                else if (path == "/oauth2/v2/userinfo")
                {
                    string authorization = request.Headers["Authorization"] ?? "";
                    if (authorization.StartsWith("Bearer ") && accessTokens.Contains(authorization.Substring(7)))
                        answer = new { id = "1", name = name, picture = picture };
                    else
                        response.StatusCode = 401;
                }
                else
                    response.StatusCode = 404;
                if (answer != null)
                {
                    byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                    response.ContentType = "application/json";
                    response.OutputStream.Write(json, 0, json.Length);
                }
                response.Close();
            }
        }

        static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
