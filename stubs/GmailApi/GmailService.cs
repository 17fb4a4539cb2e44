// Stand-in for the Gmail API client library (Google.Apis.Gmail.v1), which no registry serves, and
// for the Gmail service behind it. Only what OAuthGmail calls: GmailService, its send scope,
// Users.Messages.Send(message, "me").Execute() and Message.Raw. Sending takes the access token from
// the service's credential as a real request would (a stale token is refreshed at the sign-in
// service first) and delivers the raw message, decoded, as <id>.eml into a local mail drop folder:
// the appSettings value "GmailDropFolder" of the program's .config, else <temp>/GmailDrop.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;

namespace Google.Apis.Gmail.v1
{
    public class GmailService
    {
        public class Scope
        {
            public const string GmailSend = "https://www.googleapis.com/auth/gmail.send";
        }

        public GmailService(BaseClientService.Initializer initializer)
        {
            Initializer = initializer;
            Users = new UsersResource(this);
        }

        public BaseClientService.Initializer Initializer { get; private set; }

        public UsersResource Users { get; private set; }

        public static string DropFolder
        {
            get { return ConfigurationManager.AppSettings["GmailDropFolder"] ?? Path.Combine(Path.GetTempPath(), "GmailDrop"); }
        }
    }

    public class UsersResource
    {
        public UsersResource(GmailService service)
        {
            Messages = new MessagesResource(service);
        }

        public MessagesResource Messages { get; private set; }

        public class MessagesResource
        {
            private readonly GmailService service;

            public MessagesResource(GmailService service)
            {
                this.service = service;
            }

            public SendRequest Send(Data.Message body, string userId)
            {
                return new SendRequest(service, body);
            }

            public class SendRequest
            {
                private readonly GmailService service;
                private readonly Data.Message body;

                public SendRequest(GmailService service, Data.Message body)
                {
                    this.service = service;
                    this.body = body;
                }

                public Data.Message Execute()
                {
                    ITokenAccess credential = service.Initializer.HttpClientInitializer as ITokenAccess;
                    string accessToken = credential == null ? null : credential.GetAccessTokenForRequestAsync().GetAwaiter().GetResult();
                    if (string.IsNullOrEmpty(accessToken))
                        throw new GoogleApiException("gmail", "Login Required.") { HttpStatusCode = HttpStatusCode.Unauthorized };

                    string raw = body.Raw.Replace('-', '+').Replace('_', '/');
                    raw = raw.PadRight(raw.Length + (4 - raw.Length % 4) % 4, '=');
                    string id = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(GmailService.DropFolder);
                    File.WriteAllBytes(Path.Combine(GmailService.DropFolder, id + ".eml"), Convert.FromBase64String(raw));
                    return body;
                }
            }
        }
    }
}

namespace Google.Apis.Gmail.v1.Data
{
    public class Message
    {
        public string Raw { get; set; }
    }
}
