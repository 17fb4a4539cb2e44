/*
 * Builds an outgoing message from a preset and sends it through the Gmail API under OAuth 2.0,
 * reporting numeric status codes instead of throwing. GenerateEmail fills the shared MailMessage
 * with recipients, body, subject and attachments, optionally packed into a temp ZIP. SendEmail
 * picks a token source from the process-wide App.mode and the preset's account type: the SOAP
 * service, a local FileDataStore token file, or an interactive sign-in on a worker thread behind a
 * modal wait window. It then converts the message with MimeKit and hands it to TrySendEmail.
 * TrySendEmail retries sends and re-authorizes on a refused refresh token. RequestEmail reads the
 * account's name and picture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Oauth2.v2;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System.Net.Mail;
using System.IO;
using MimeKit;
using Google.Apis.Auth.OAuth2.Responses;
using System.Net;
using ServiceClient;
using ServiceClient.WAFService;
using NovaPDFComponent;
using NovaPDFComponent.EmailOAuthComponentNamespace;
using System.Threading;
using WAFramework;
using CryptUtil;
using System.Windows;
using System.Diagnostics;
using Newtonsoft.Json;
using Ionic.Zip;

namespace OAuthGmail
{
    /// <summary>
    /// One instance carries one message through GenerateEmail and then SendEmail. Fields such as
    /// userCredentials, waitWindow, zipName and expiredTokens keep their values between these calls
    /// and between the UI thread and the authorization thread, so later steps see what earlier
    /// steps left in them.
    /// </summary>
    public class Email
    {
        // Scopes for accessing the Gmail API
        private string[] scopes = { GmailService.Scope.GmailSend,
                                          Google.Apis.Oauth2.v2.Oauth2Service.Scope.UserinfoProfile,
                                          Google.Apis.Oauth2.v2.Oauth2Service.Scope.UserinfoEmail };

        /// <summary>
        /// Passed as ApplicationName to every GmailService created here, including the one rebuilt
        /// after a re-authorization.
        /// </summary>
        private string applicationName = "novaPDF";

        /// <summary>
        /// Written by the send path on the calling thread and by TryAuthorize on the worker thread.
        /// SendEmail reads it only after the modal wait window returns. If it is still null after
        /// every token source was tried, SendEmail returns 17.
        /// </summary>
        private UserCredential userCredentials = null;
        /// <summary>
        /// Full temp path of the ZIP built by GenerateEmail. It stays empty when compression is
        /// off, and then DeleteZip finds no file and does nothing.
        /// </summary>
        private string zipName = string.Empty;

        /// <summary>
        /// Filled by GenerateEmail. SendEmail converts whatever it holds at that moment, so
        /// recipients and attachments come only from an earlier GenerateEmail call on the same
        /// instance.
        /// </summary>
        private MailMessage mail = null;
        private OAuthInfo emailData = null;

        /// <summary>
        /// Holds the most recent modal window shown during authorization. SendEmail and
        /// TrySendEmail check its Canceled flag after ShowDialog returns, and TryAuthorize closes
        /// it from the worker thread.
        /// </summary>
        private WaitWindow waitWindow = null;
        private Thread authThread = null;

        /// <summary>
        /// Set by TrySendEmail once a re-authorization produced new credentials. SendEmail then
        /// stores the new tokens through the service even outside Server mode.
        /// </summary>
        private bool expiredTokens = false;
        /// <summary>
        /// Supplies the OAuth client id and secret, and the host and port that name both the local
        /// token folder and the SOAP service address. It also supplies the user-info endpoint and
        /// the name given to the code receiver.
        /// </summary>
        private ClientData clientData = null;

        public Email(OAuthInfo emailData, ClientData clientData)
        {
            mail = new MailMessage();
            this.emailData = emailData;
            this.clientData = clientData;

            // App.mode is process-wide and is set here only while it is still Undefined. A
            // SameAccount preset runs as Server, with tokens kept by the service, and every other
            // account type runs as Client, with tokens kept in a local file. A mode chosen
            // earlier, such as Auth or Test, is left unchanged.
            if (App.mode == CallMode.Undefined)
                App.mode = emailData.OAuthPreset.AccountType == AccountUsageType.SameAccount ? CallMode.Server : CallMode.Client;

            // Starts false, so the token upload after sending happens only in Server mode unless
            // TrySendEmail re-authorizes.
            expiredTokens = false;
        }

        public string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI. UriBuilder.Path takes its path part, and
                // UnescapeDataString turns escapes such as %20 back into characters before the
                // directory part is taken.
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }


        /// <summary>
        /// Fills mail from the preset and returns 0 on success or a status code. The codes are 12
        /// when MailAddressCollection rejects a recipient, 13 when the PDF to attach is missing, 16
        /// when one of the other files is missing, and 21 for any other exception. The checks run
        /// in this order, so a bad recipient is reported before any attachment problem. An early
        /// return leaves mail partly filled.
        /// </summary>
        public int GenerateEmail()
        {
            try
            {
                // Created on every call, but it is only filled, saved and attached in the Compress
                // branch.
                ZipFile zip = new ZipFile();


                try
                {
                    if (!string.IsNullOrEmpty(emailData.OAuthPreset.ToAddress))
                    {
                        string[] toAddresses = emailData.OAuthPreset.ToAddress.Split(';');
                        for (int i = 0; i < toAddresses.Length; i++)
                        {
                            string adr = toAddresses[i];

                            if (!string.IsNullOrEmpty(adr))
                                mail.To.Add(adr.Trim());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GenerateEmail : invalid recipient address - " + ex.Message.ToString());
                    return 12; // invalid recipient address
                }

                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after setting To address");

                if (!string.IsNullOrEmpty(emailData.OAuthPreset.CCAddress))
                {
                    try
                    {
                        foreach (string adr in emailData.OAuthPreset.CCAddress.Split(';'))
                            if (!string.IsNullOrEmpty(adr.Trim()))
                                mail.CC.Add(adr.Trim());
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GenerateEmail : invalid cc address - " + ex.Message.ToString());
                        return 12; // invalid recipient address
                    }
                }

                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after setting CC address");

                if (!string.IsNullOrEmpty(emailData.OAuthPreset.BCCAddress))
                {
                    try
                    {
                        // Parsed the same way as the CC list. A rejected address also ends the
                        // method with 12.
                        foreach (string adr in emailData.OAuthPreset.BCCAddress.Split(';'))
                            if (!string.IsNullOrEmpty(adr.Trim()))
                                mail.Bcc.Add(adr.Trim());
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GenerateEmail : invalid bcc address - " + ex.Message.ToString());
                        return 12; // invalid recipient address
                    }
                }

                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after setting BCC address");

                // SendAsText true means plain text, so IsBodyHtml is its negation.
                mail.IsBodyHtml = !emailData.OAuthPreset.SendAsText;
                mail.Body = emailData.OAuthPreset.Body;

                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after setting body");

                // With Compress on, the PDF and the other files go into one ZIP in the temp
                // folder, and only that ZIP is attached. Otherwise each file becomes its own
                // attachment from its original path.
                if (emailData.OAuthPreset.Compress)
                {
                    // ZIP

                    if (emailData.OAuthPreset.PasswordProtection)
                        zip.Password = NovaCryptUtil.DecryptString(emailData.OAuthPreset.ZipPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);

                    // Entries added from here on follow the Password set just above when
                    // PasswordProtection is on. The empty second argument to AddFile stores each
                    // file at the archive root without its folder path.
                    if (emailData.OAuthPreset.AttachPDF)
                    {
                        if (File.Exists(emailData.AttachFilePath))
                            zip.AddFile(emailData.AttachFilePath, "");
                        else
                            return 13; // 'file to attach' does not exist on drive
                    }
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after attaching the PDF file");

                    if (emailData.OAuthPreset.AttachOtherFiles && !string.IsNullOrEmpty(emailData.OAuthPreset.OtherFiles))
                    {
                        // The separator is the text \r\n as four characters (backslash, r,
                        // backslash, n), not a real line break. OtherFiles must therefore hold
                        // that escaped sequence between paths for more than one file to be found.
                        // The first missing path returns 16, even after earlier files were added
                        // to the archive.
                        string[] paths = emailData.OAuthPreset.OtherFiles.Split(new string[] { "\\r\\n" }, StringSplitOptions.None);
                        if (paths != null)
                        {
                            foreach (string path in paths)
                                if (File.Exists(path))
                                    zip.AddFile(path, "");
                                else
                                    return 16; // 'other files to attach' -> one or more not existing
                        }
                    }

                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after creating zip with other files");

                    // The ZIP is named after the PDF. For C:\Docs\report.pdf, pos points at the
                    // last backslash, giving report.pdf. That becomes report.zip, or report.dat
                    // when ChangeExtension is on with ExtensionText "dat". Replace changes every
                    // ".pdf" in the name, and a name without ".pdf" keeps its own extension. The
                    // name is taken from AttachFilePath even when AttachPDF is off.
                    int pos = emailData.AttachFilePath.LastIndexOf("\\");
                    zipName = emailData.AttachFilePath.Substring(pos + 1);
                    if (emailData.OAuthPreset.ChangeExtension)
                        zipName = zipName.Replace(".pdf", "." + emailData.OAuthPreset.ExtensionText);
                    else
                        zipName = zipName.Replace(".pdf", ".zip");

                    // GetTempPath ends with a separator, so plain concatenation gives a full file
                    // path inside the user's temp folder.
                    zipName = Path.GetTempPath() + zipName;

                    // A leftover file of the same name is removed first. If that delete fails it
                    // is only logged, and any error from Save then ends the method with 21 through
                    // the outer catch.
                    if (File.Exists(zipName))
                    {
                        try
                        {
                            File.Delete(zipName);
                        }
                        catch (Exception)
                        {
                            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GenerateEmail : zip file " + zipName + " already exists and could not be deleted");
                        }
                    }

                    // Saved even when no entry was added (AttachPDF off and no other files), and
                    // that archive is still attached.
                    zip.Save(zipName);

                    // DeleteZip runs only after a successful Gmail send, so after a failed send
                    // the temp ZIP stays on disk.
                    mail.Attachments.Add(new Attachment(zipName));
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after changing extension and attaching other files");
                }
                else
                {
                    // Without compression nothing temporary is created, and zipName keeps its
                    // previous value.
                    if (emailData.OAuthPreset.AttachPDF)
                    {
                        if (File.Exists(emailData.AttachFilePath))
                            mail.Attachments.Add(new Attachment(emailData.AttachFilePath));
                        else
                            return 13; // 'file to attach' does not exist on drive
                    }
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after attaching the PDF file");

                    if (emailData.OAuthPreset.AttachOtherFiles && !string.IsNullOrEmpty(emailData.OAuthPreset.OtherFiles))
                    {

                        // Uses the same escaped-separator split and the same rule: the first
                        // missing path returns 16 and leaves earlier attachments in mail.
                        string[] paths = emailData.OAuthPreset.OtherFiles.Split(new string[] { "\\r\\n" }, StringSplitOptions.None);
                        if (paths != null)
                        {
                            foreach (string path in paths)
                                if (File.Exists(path))
                                    mail.Attachments.Add(new Attachment(path));
                                else
                                    return 16; // 'other files to attach' -> one or more not existing
                        }
                    }

                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after attaching other files");

                }
                // An empty or null Subject leaves the MailMessage default in place.
                if (!string.IsNullOrEmpty(emailData.OAuthPreset.Subject))
                    mail.Subject = emailData.OAuthPreset.Subject;

                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GenerateEmail : after setting subject");

            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GenerateEmail : error - " + ex.Message);
                return 21; // generate email error
            }

            return 0; // success
        }

        /// <summary>
        /// Removes the temp ZIP after a successful send. Nothing happens when zipName is empty or
        /// the file is already gone, and a failed delete is only logged.
        /// </summary>
        private void DeleteZip()
        {
            if (File.Exists(zipName))
            {
                try
                {
                    File.Delete(zipName);
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "DeleteZip : zip file " + zipName + " could not be deleted");

                }
            }
        }



        /// <summary>
        /// Resolves credentials for the user key chosen by App.mode, sends the message built by
        /// GenerateEmail, and returns 0 or a status code. The codes are 17 when the flow cannot be
        /// built or no credentials result, 20 when the user cancels the wait window, and otherwise
        /// TrySendEmail's code. In Auth mode no mail is sent; the method only authorizes and saves
        /// the account's name and picture.
        /// </summary>
        public int SendEmail(string oemID)
        {
            // Token folder under roaming AppData, separated by OEM id and by service host and
            // port, so different servers never share token files. Example: oemID X, host srv and
            // port 8080 give a folder ending in \X\srv_8080\Tokens.
            string tokensPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Softland\\novaPDF " + App.MajorVersion + "\\" + oemID + "\\" + clientData.Host + "_" + clientData.Port + "\\Tokens";

            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : tokens path is " + tokensPath);

            int result = 0;
            // The Windows user name is only a fallback key; each mode handled below replaces it.
            string user = System.Environment.UserName;

            // Specify the desired access parameters.
            GoogleAuthorizationCodeFlow flow = null;
            bool needToAuthorize = false;
            WAFServiceContractClient client = null;
            bool needToCleanTempToken = false;
            try
            {
                // The flow keeps tokens in a FileDataStore rooted at tokensPath; true means the
                // path is used as given. The store names each file after the TokenResponse type
                // name, a "-" and the user key, which is why later code builds that same file name
                // by hand.
                flow = new GoogleAuthorizationCodeFlow(new SignInFlowInitializer(clientData)
                {
                    ClientSecrets = new ClientSecrets
                    {
                        ClientId = clientData.ClientID,
                        ClientSecret = clientData.ClientSecret,
                    },
                    Scopes = scopes,
                    DataStore = new FileDataStore(tokensPath, true),
                });

                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : after creating GoogleAuthorizationCodeFlow object ");
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SendEmail : credentials error - " + ex.Message.ToString());

                return 17; // credentials error
            }

            // The user key selects the token file. Client uses ProfileGuid_ActionGuid, and Auth
            // without a presetGuid uses the same plus _temp. Server and Test use the preset Id
            // without braces, so {1A2B} becomes 1A2B, and Test later adds _temp to give 1A2B_temp.
            // Auth with a presetGuid uses presetGuid_temp. Because of the suffix, Test mode never
            // reads or overwrites the Server-mode file of the same preset.
            if (App.mode == CallMode.Client || (App.mode == CallMode.Auth && string.IsNullOrEmpty(App.presetGuid)))
            {
                user = emailData.ProfileGuid + "_" + emailData.ActionGuid;
                if (App.mode == CallMode.Auth)
                    user += "_temp";
            }
            else if (App.mode == CallMode.Server || App.mode == CallMode.Test)
            {
                user = emailData.OAuthPreset.Id.ToString().Replace("{", "").Replace("}", "");
            }
            else if (App.mode == CallMode.Auth && !string.IsNullOrEmpty(App.presetGuid))
            {
                user = App.presetGuid + "_temp";
            }

            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : tokens file is " + user);

            // Server mode takes both tokens from the SOAP service at the host and port from
            // clientData. Any failure is only logged and leaves userCredentials null, including a
            // null reply, whose .Value throws. Server mode never authorizes interactively, so the
            // method later returns 17.
            if (App.mode == CallMode.Server)
            {
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : try reading tokens from db");
                try
                {
                    string serviceURL = "http://" + clientData.Host + ":" + clientData.Port + "/novaPDF" + App.MajorVersion + "Service/Soap";
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", serviceURL);
                    // Key carries the access token and Value the refresh token, as the
                    // TokenResponse below maps them.
                    KeyValuePair<string, string>? kp = client.GetPresetTokens(clientData.OemID, emailData.OAuthPreset.Id);

                    TokenResponse userCredentialsTokens = new TokenResponse
                    {
                        AccessToken = kp.Value.Key.ToString(),
                        RefreshToken = kp.Value.Value.ToString()
                    };
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : after reading tokens from db");

                    // Binding the credential to the flow ties any token refresh to the flow's
                    // FileDataStore under this same user key.
                    userCredentials = new UserCredential(flow, user, userCredentialsTokens);

                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : after creating user credentials object");
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SendEmail : error tokens/credentials - " + ex.Message);
                }
            }

            // Test mode tries three sources in order. First a pending temp token file, skipped for
            // the Ask account type. Next, for SameAccount only, the service tokens. Only if both
            // give nothing does it authorize interactively. The service and authorization paths
            // mark the temp file for deletion after sending; a loaded temp file is kept.
            if (App.mode == CallMode.Test)
            {
                user += "_temp";

                if (emailData.OAuthPreset.AccountType != AccountUsageType.DifferentAccountAsk &&
                    File.Exists(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user))
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : in test mode and there is a local temp file, which means user authorized before, but didn't save yet - " + user);

                    // Reads the JSON that FileDataStore wrote and keeps only access_token and
                    // refresh_token; the expiry fields are not carried over.
                    FileStream fileStream = new System.IO.FileStream(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    StreamReader sreader = new System.IO.StreamReader(fileStream);
                    string tokensValues = sreader.ReadToEnd();
                    Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(tokensValues);

                    TokenResponse userCredentialsTokens = new TokenResponse
                    {
                        AccessToken = dict["access_token"],
                        RefreshToken = dict["refresh_token"],
                    };

                    sreader.Close();
                    fileStream.Close();

                    userCredentials = new UserCredential(flow, user, userCredentialsTokens);

                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : after creating credentials based on these temp local file");

                }

                // Only a SameAccount preset falls back to the service tokens. The credential uses
                // the _temp key, so tokens written by the flow land in the temp file, which is
                // deleted after sending.
                if (userCredentials == null && emailData.OAuthPreset.AccountType == AccountUsageType.SameAccount)
                {
                    try
                    {
                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : test mode - try reading tokens from db");
                        string serviceURL = "http://" + clientData.Host + ":" + clientData.Port + "/novaPDF" + App.MajorVersion + "Service/Soap";
                        client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", serviceURL);
                        KeyValuePair<string, string>? kp = client.GetPresetTokens(clientData.OemID, emailData.OAuthPreset.Id);

                        TokenResponse userCredentialsTokens = new TokenResponse
                        {
                            AccessToken = kp.Value.Key.ToString(),
                            RefreshToken = kp.Value.Value.ToString()
                        };

                        userCredentials = new UserCredential(flow, user, userCredentialsTokens);

                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : after creating credentials based on the tokens from db");
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : error reading/creating credentials from db");
                    }

                    // Set whether or not the service read succeeded, so a temp file created by the
                    // authorization that may follow is removed too.
                    needToCleanTempToken = true;
                }

                if (userCredentials == null)
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : in test mode and we need to authenticate");
                    // needToAuthorize starts the worker thread and wait window below. The cleanup
                    // flag also removes the new temp tokens after the test send.
                    needToAuthorize = true;
                    needToCleanTempToken = true;
                }
            }

            // Auth mode always authorizes. Clearing the flag, together with the Auth check before
            // the final delete, keeps the resulting token file on disk.
            if (App.mode == CallMode.Auth)
            {
                needToAuthorize = true;
                needToCleanTempToken = false;
            }

            // Client mode uses a local token file named after ProfileGuid_ActionGuid. How that
            // file is treated depends on whether the preset asks for an account each time (Ask) or
            // reuses the last one (Reuse).
            if (App.mode == CallMode.Client)
            {
                // With Ask, an existing token file for this key is deleted first. The Reuse branch
                // below therefore finds none, and authorization runs on every send.
                if (emailData.OAuthPreset.AccountType == AccountUsageType.DifferentAccountAsk && File.Exists(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user))
                {
                    try
                    {
                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : in client mode - if before it was reuse and now is ask , then the local file remained and we need to delete it");
                        File.Delete(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user);
                    }
                    catch (Exception)
                    {
                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SendEmail : in client mode - error deleting file ");
                    }
                }

                // Reuse loads the saved tokens when the file exists. If the file is missing, and
                // for Ask or any other account type, the else branch requests authorization.
                if (emailData.OAuthPreset.AccountType == AccountUsageType.DifferentAccountReuse &&
                    File.Exists(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user))
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : in client mode - with Reuse - we read locally saved tokens");

                    FileStream fileStream = new System.IO.FileStream(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    StreamReader sreader = new System.IO.StreamReader(fileStream);
                    string tokensValues = sreader.ReadToEnd();
                    Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(tokensValues);

                    TokenResponse userCredentialsTokens = new TokenResponse
                    {
                        AccessToken = dict["access_token"],
                        RefreshToken = dict["refresh_token"],
                    };

                    sreader.Close();
                    fileStream.Close();

                    userCredentials = new UserCredential(flow, user, userCredentialsTokens);

                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : in client mode - with Reuse - after creating credentials based on existing tokens");
                }
                else // no local file with tokens
                {
                    needToAuthorize = true;
                }

                // Ask removes the token file after sending, so nothing persists between sends.
                // Reuse keeps it for the next call.
                if (emailData.OAuthPreset.AccountType == AccountUsageType.DifferentAccountAsk)
                {
                    needToCleanTempToken = true;
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : in client mode - with Ask - we need to delete temp file after send email");
                }
                else if (emailData.OAuthPreset.AccountType == AccountUsageType.DifferentAccountReuse)
                {
                    needToCleanTempToken = false;
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : in client mode - with Reuse - we need to keep temp file after send email");
                }
            }

            // The sign-in runs on a worker thread so the modal WaitWindow keeps the UI responsive
            // while AuthorizeAsync blocks. ShowDialog returns once TryAuthorize closes the window
            // or the user cancels it. The lambda captures user after every suffix was added, so
            // the token file written matches the key used below.
            if (needToAuthorize)
            {
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : starting authentication");

                authThread = new Thread(() => TryAuthorize(user, tokensPath));
                authThread.Start();

                waitWindow = new WaitWindow(authThread, user, tokensPath, clientData);
                waitWindow.ShowDialog();

            }

            // Checked after any authorization. A canceled window stops before any send and before
            // the temp-file cleanup at the end.
            if (waitWindow != null && waitWindow.Canceled)
            {
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : user pressed cancel in waiting window");
                return 20; // authentication canceled
            }
            // Null here means every token source failed or the sign-in produced nothing, which
            // gives 17.
            if (userCredentials != null)
            {
                try
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : before Create Gmail API service.");

                    // The credential serves as the HTTP client initializer, so each Gmail request
                    // carries its access token.
                    var service = new GmailService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = userCredentials,
                        ApplicationName = applicationName,
                    });

                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : after Create Gmail API service.");

                    // Auth mode skips sending and goes straight to reading the account's user
                    // info.
                    if (App.mode != CallMode.Auth)
                    {
                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : before CreateFromMailMessage");

                        // MimeKit converts the System.Net.Mail message, attachments included. The
                        // Gmail raw field then takes the whole message text as UTF-8 in base64url
                        // form.
                        MimeMessage mimeMessage = MimeMessage.CreateFromMailMessage(mail);
                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : after CreateFromMailMessage");

                        Google.Apis.Gmail.v1.Data.Message message = new Google.Apis.Gmail.v1.Data.Message();
                        message.Raw = Base64UrlEncode(mimeMessage.ToString());

                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : before trying to send email");

                        // TrySendEmail may re-authorize, replacing userCredentials and setting
                        // expiredTokens, and it returns 0 on success.
                        result = TrySendEmail(message, service, user, tokensPath);

                        Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : after trying to send email");

                        // After Server mode or a re-authorization, the token JSON in this key's
                        // FileDataStore file is stored through the service with SetPresetTokens.
                        // The local file is then marked for deletion.
                        if ((App.mode == CallMode.Server || expiredTokens))
                        {
                            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : in server mode we save credentials to db");

                            // If the file is missing or the service call throws, the rest of this
                            // block is skipped and the outer catch logs the error. The method
                            // still returns the send result already held in result.
                            StreamReader sreader = new StreamReader(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user);
                            Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(sreader.ReadToEnd());
                            client.SetPresetTokens(clientData.OemID, emailData.OAuthPreset.Id, dict["access_token"], dict["refresh_token"]);
                            sreader.Close();
                            needToCleanTempToken = true;

                            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : in server mode - after we saved credentials to db");
                        }

                    }

                    // The account's display name and picture are saved only in Auth mode and in
                    // Client mode with Reuse, the two cases that keep their token file.
                    if (App.mode == CallMode.Auth || (App.mode == CallMode.Client && emailData.OAuthPreset.AccountType == AccountUsageType.DifferentAccountReuse))
                    {
                        try
                        {
                            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : try reading user info");
                            KeyValuePair<string, string>? pair = RequestEmail();

                            if (pair != null)
                            {
                                // Written as UTF-16 (Encoding.Unicode), with the name on the first
                                // line and the picture URL on the second, in a file named after
                                // the user key. File.Create overwrites any earlier file of that
                                // name.
                                StreamWriter sw = new StreamWriter(File.Create(tokensPath + "\\" + user + ".txt"), Encoding.Unicode);
                                sw.WriteLine(pair.Value.Key);
                                sw.WriteLine(pair.Value.Value);
                                sw.Close();

                                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : after saving user info locally");

                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SendEmail : error getting user info " + ex.Message);
                        }
                    }



                }
                catch (Exception ex)
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SendEmail : error trying to send email - " + ex.Message);
                }
            }
            else
            {
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "Could not generate user credentials");
                return 17; // credentials error
            }

            // Auth mode never deletes here. In the other modes the token file of this key is
            // deleted when a branch above asked for it, and a failed delete is only logged.
            if (App.mode != CallMode.Auth && needToCleanTempToken)
            {
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : we try deleting temp file " + tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user);

                try
                {
                    File.Delete(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user);
                }
                catch (Exception)
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : error deleting temp file " + tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user);
                }
            }

            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : return: " + result.ToString());

            return result;

        }



        /// <summary>
        /// Runs on the worker thread started by SendEmail or TrySendEmail. It moves aside any token
        /// file and user-info file for the key, so AuthorizeAsync finds no stored token and starts
        /// a new sign-in through CustomCodeReceiver. It blocks for the result and stores it in
        /// userCredentials, or null on failure. It then closes the wait window on the UI thread and
        /// deletes the side copies.
        /// </summary>
        public void TryAuthorize(string user, string tokensPath)
        {
            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAuthorize : start ");

            ICodeReceiver codeReceiver = new CustomCodeReceiver(clientData.ClientName);

            // The original is copied first, with copy errors ignored, and then deleted. The copy
            // keeps the same name with a _copy suffix.
            if (File.Exists(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user))
            {
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAuthorize :  there is already a temp wile with tokens which was not saved yet , make a copy and in case the user cancels before authorize, save the copy as temp back ");

                try
                {
                    File.Copy(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user,
                    tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user + "_copy");
                }
                catch { }
                File.Delete(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user);
            }
            // The user-info text file of the key is moved aside the same way, to user_copy.txt.
            if (File.Exists(tokensPath + "\\" + user + ".txt"))
            {
                try
                {
                    File.Copy(tokensPath + "\\" + user + ".txt",
                   tokensPath + "\\" + user + "_copy.txt");
                }
                catch { }
                File.Delete(tokensPath + "\\" + user + ".txt");
            }

            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAuthorize : before calling AuthorizeAsync ");

            // A new initializer is built instead of reusing SendEmail's flow. Its FileDataStore is
            // rooted at the same tokensPath, so the new token lands under the same file name the
            // rest of the class reads.
            var authorization = GoogleWebAuthorizationBroker.AuthorizeAsync(
            new SignInFlowInitializer(clientData) { ClientSecrets = new ClientSecrets
            {
                ClientId = clientData.ClientID,
                ClientSecret = clientData.ClientSecret
            } },
            scopes,
            user,
            CancellationToken.None,
            new FileDataStore(tokensPath, true),
            codeReceiver);

            try
            {
                // Result blocks this worker thread until sign-in finishes or fails. Any failure
                // arrives wrapped by Result and leaves userCredentials null.
                userCredentials = authorization.Result;
            }
            catch (Exception ex)
            {
                userCredentials = null;
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "TryAuthorize : authorization error - " + ex.Message);
            }

            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAuthorize : after calling AuthorizeAsync ");

            // WPF windows may only be used from their own thread, so Close is sent through the
            // application dispatcher. Invoke waits until it has run, and closing the window ends
            // ShowDialog in the caller.
            Application.Current.Dispatcher.Invoke(new Action(() => { waitWindow.Close(); }));

            try
            {
                // The side copies are discarded whatever the outcome, with errors swallowed.
                if (File.Exists(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user + "_copy"))
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAuthorize : delete copy temp file ");

                    File.Delete(tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user + "_copy");
                }
            }
            catch { }

            try
            {
                if (File.Exists(tokensPath + "\\" + user + "_copy.txt"))
                {
                    File.Delete(tokensPath + "\\" + user + "_copy.txt");
                }
            }
            catch { }
        }

        /// <summary>
        /// Makes up to three send attempts. It returns 0 on success, 20 if a re-authorization is
        /// canceled, or otherwise the code of the last failure: 19 for a 401, 18 for another token
        /// failure, 14 for any other error. A 401 also ends the loop at once through the result !=
        /// 19 condition. Example: two 503 replies and then a success give 0, while a 401 on the
        /// first try gives 19 without retrying.
        /// </summary>
        private int TrySendEmail(Google.Apis.Gmail.v1.Data.Message message, GmailService service, string user, string tokensPath)
        {
            int result = 0;

            for (int tryCount = 3; result != 19 && tryCount > 0; tryCount--)
            {
                try
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TrySendEmail : before sending email ");
                    // "me" addresses the mailbox of the signed-in account; the raw message already
                    // holds the recipients and attachments.
                    service.Users.Messages.Send(message, "me").Execute();
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TrySendEmail : after sending email ");
                    // This is the only place the temp ZIP is deleted, after a confirmed send.
                    DeleteZip();
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TrySendEmail : after delete zip. Return no error ");

                    return 0;
                }
                catch (TokenResponseException ex)
                {
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "TrySendEmail : error sending email - " + ex.StatusCode + ". Return " + result.ToString());

                    // invalid_grant means the token endpoint refused the stored grant, so the user
                    // signs in again with the same key and tokens folder. The new credential
                    // replaces the field, and expiredTokens makes SendEmail store the new tokens.
                    // The send then restarts in a nested call with a fresh budget of three
                    // attempts.
                    if (ex.Error.Error == "invalid_grant")
                    {
                        authThread = new Thread(() => TryAuthorize(user, tokensPath));
                        authThread.Start();

                        waitWindow = new WaitWindow(authThread, user, tokensPath, clientData);
                        waitWindow.ShowDialog();

                        if (waitWindow != null && waitWindow.Canceled)
                        {
                            Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SendEmail : user pressed cancel in waiting window");
                            return 20; // authentication canceled
                        }
                        // If the new sign-in produced nothing, control reaches continue and the
                        // next attempt reuses the old service.
                        if (userCredentials != null)
                        {
                            expiredTokens = true;
                            try
                            {
                                var newService = new GmailService(new BaseClientService.Initializer()
                                {
                                    HttpClientInitializer = userCredentials,
                                    ApplicationName = applicationName,
                                });

                                // The nested call handles its own errors and returns a code, so
                                // its result is returned directly.
                                return TrySendEmail(message, newService, user, tokensPath);
                            }
                            catch (Exception e)
                            {
                                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "TrySendEmail : error sending email - " + e?.ToString() + ". Return " + result.ToString());
                            }
                        }
                    }
                    else
                    {
                        result = ex.StatusCode == HttpStatusCode.Unauthorized ? 19 : 18; // 19= the designated Preset account has been disconnected in novaPDF Printer ; 18= authentication error
                    }
                    continue;
                }
                catch (GoogleApiException gae)
                {
                    result = gae.HttpStatusCode == HttpStatusCode.Unauthorized ? 19 : 14; // 19= the designated Preset account has been disconnected in novaPDF Printer ; 14= could not send email
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "TrySendEmail : error sending email - " + gae.HttpStatusCode + ". Return " + result.ToString());

                    continue;
                }
                catch (Exception ex)
                {
                    result = 14;    // could not send email
                    Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "TrySendEmail : error sending email - " + ex.Message.ToString() + ". Return " + result.ToString());

                    continue;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the signed-in account's profile through the OAuth2 user-info API at
        /// clientData.UserInfoUrl, relying on the profile scope requested together with the Gmail
        /// send scope. It returns the name and picture URL as Key and Value. Any failure returns
        /// null, which SendEmail treats as nothing to save.
        /// </summary>
        public KeyValuePair<string, string>? RequestEmail()
        {
            try
            {

                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "RequestEmail : try read user info");
                Oauth2Service auth2Service = new Oauth2Service(new BaseClientService.Initializer() { HttpClientInitializer = userCredentials, BaseUri = clientData.UserInfoUrl });
                // The async call is waited on synchronously; its exceptions arrive wrapped and are
                // caught below.
                Google.Apis.Oauth2.v2.Data.Userinfo userinfoplus = auth2Service.Userinfo.Get().ExecuteAsync().Result;

                return new KeyValuePair<string, string>(userinfoplus.Name, userinfoplus.Picture);

            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.logMonitor.LogModules, App.logMonitor.ModuleID, App.logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "RequestEmail : error gettin user info");
                return null;
            }
        }

        /// <summary>
        /// Gmail's raw field takes base64url. The text is encoded as UTF-8 and standard Base64 is
        /// computed; then + becomes -, / becomes _, and the = padding is dropped. Example: "??&gt;"
        /// gives bytes 3F 3F 3E, Base64 Pz8+, and result Pz8-. "a" gives YQ== and then YQ.
        /// </summary>
        public static string Base64UrlEncode(string input)
        {
            var inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            // Special "url-safe" base64 encode.
            return Convert.ToBase64String(inputBytes)
            .Replace('+', '-')
            .Replace('/', '_')
            .Replace("=", "");
        }
    }
}
