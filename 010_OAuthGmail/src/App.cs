using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Google.Apis.Auth.OAuth2;
using NovaPDFComponent.EmailOAuthComponentNamespace;
using ServiceClient;

namespace OAuthGmail
{
    /// <summary>
    /// How the program was asked to work: Test and Auth are given by the e-mail settings area
    /// (*mode=); Undefined is set by Email to Server (the preset's designated account, whose tokens
    /// the WAF service keeps) or Client (an account of the user's own).
    /// </summary>
    public enum CallMode
    {
        Undefined,
        Server,
        Client,
        Test,
        Auth
    }

    /// <summary>
    /// The program's start. Its callers pass "*file=&lt;request file&gt; *oem= *port= *printer=
    /// [*mode=Test|Auth] [*preset=&lt;guid&gt;] *toolCall"; the exit code is Email's result (0 sent).
    /// Not a WPF Application: Email reads these statics, and the WPF application is made only by the
    /// sign-in's WaitWindow.
    /// </summary>
    public static class App
    {
        public static CallMode mode = CallMode.Undefined;
        public static LogRegistryMonitor logMonitor;
        public static string MajorVersion;
        public static string presetGuid;

        [STAThread]
        public static int Main(string[] args)
        {
            logMonitor = new LogRegistryMonitor();
            MajorVersion = Assembly.GetEntryAssembly().GetName().Version.Major.ToString();

            // Joined and split on '*', so that paths and printer names may hold spaces.
            Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string argument in string.Join(" ", args).Split('*'))
            {
                int equals = argument.IndexOf('=');
                if (equals > 0)
                    parameters[argument.Substring(0, equals).Trim()] = argument.Substring(equals + 1).Trim();
            }

            string value;
            if (parameters.TryGetValue("mode", out value))
                mode = (CallMode)Enum.Parse(typeof(CallMode), value, true);
            parameters.TryGetValue("preset", out presetGuid);

            // A printer of another computer is named \\host\printer: its WAF service answers there.
            string printer;
            parameters.TryGetValue("printer", out printer);
            string host = "localhost";
            if (printer != null && printer.StartsWith("\\\\") && printer.IndexOf('\\', 2) > 2)
                host = printer.Substring(2, printer.IndexOf('\\', 2) - 2);

            ClientData clientData = new ClientData
            {
                OemID = parameters.TryGetValue("oem", out value) ? value : "",
                Host = host,
                Port = parameters.TryGetValue("port", out value) ? value : "",
                ClientID = ConfigurationManager.AppSettings["ClientID"],
                ClientSecret = ConfigurationManager.AppSettings["ClientSecret"],
                ClientName = ConfigurationManager.AppSettings["ClientName"],
                AuthorizationUrl = Setting("AuthorizationUrl", GoogleAuthConsts.OidcAuthorizationUrl),
                TokenUrl = Setting("TokenUrl", GoogleAuthConsts.OidcTokenUrl),
                UserInfoUrl = Setting("UserInfoUrl", null)
            };

            OAuthInfo emailData;
            try
            {
                emailData = parameters.TryGetValue("file", out value) ? ReadRequest(value) : new OAuthInfo { OAuthPreset = new EmailOAuthPreset() };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "Main : request file could not be read - " + ex.Message);
                return 21; // generate email error
            }

            Email email = new Email(emailData, clientData);
            int result = email.GenerateEmail();
            if (result == 0)
                result = email.SendEmail(clientData.OemID);

            Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "Main : exit code " + result);
            logMonitor.StopRegistryMonitoring();
            return result;
        }

        private static string Setting(string key, string otherwise)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? otherwise : value;
        }

        /// <summary>
        /// Reads the request as the e-mail settings area writes it (UTF-16, by line): the profile's
        /// id, the preset's id, the action's id, the PDF to attach, the e-mail type, the account
        /// usage, then BEGIN EMAIL: the template (subject, body, other files one a line, the
        /// attach/extension/password/compress/text flags) and the recipients line to\cc\bcc.
        /// </summary>
        public static OAuthInfo ReadRequest(string file)
        {
            List<string> lines = File.ReadAllLines(file, Encoding.Unicode).ToList();
            EmailOAuthPreset preset = new EmailOAuthPreset
            {
                Id = new Guid(lines[1]),
                OAuthEmail = (OAuthEmailType)int.Parse(lines[4]),
                AccountType = (AccountUsageType)int.Parse(lines[5]),
                Subject = Section(lines, "SUBJECT", "\r\n"),
                Body = Section(lines, "BODY", "\r\n"),
                // Email splits them at the characters \r\n.
                OtherFiles = Section(lines, "OTHER", "\\r\\n")
            };
            int flags = lines.IndexOf("END OTHER") + 1;
            preset.AttachPDF = lines[flags] == "1";
            preset.AttachOtherFiles = lines[flags + 1] == "1";
            preset.ChangeExtension = lines[flags + 2] == "1";
            preset.ExtensionText = lines[flags + 3];
            preset.PasswordProtection = lines[flags + 4] == "1";
            preset.ZipPassword = lines[flags + 5];
            preset.Compress = lines[flags + 6] == "1";
            preset.SendAsText = lines[flags + 7] == "1";

            string[] recipients = lines[lines.IndexOf("BEGIN RECIPIENTS") + 1].Split('\\');
            preset.ToAddress = recipients[0];
            preset.CCAddress = recipients.Length > 1 ? recipients[1] : "";
            preset.BCCAddress = recipients.Length > 2 ? recipients[2] : "";

            return new OAuthInfo { ProfileGuid = lines[0], OAuthPreset = preset, ActionGuid = lines[2], AttachFilePath = lines[3] };
        }

        private static string Section(List<string> lines, string name, string separator)
        {
            int begin = lines.IndexOf("BEGIN " + name) + 1;
            return string.Join(separator, lines.GetRange(begin, lines.IndexOf("END " + name) - begin));
        }
    }
}
