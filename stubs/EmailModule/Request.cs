// Part of the stand-ins for the printer driver's e-mail module (stubs/EmailModule) and for the
// Outlook host (stubs/OutlookEmail): reads the request file that the e-mail settings areas write
// for them (UTF-16, a value a line, "<null>" for an empty one) into the message they send. Line 0
// is the PDF; the template holds BEGIN SUBJECT…END SUBJECT, BEGIN BODY…END BODY (a line of the body
// a line), BEGIN OTHER…END OTHER (one file a line), then flags after END OTHER, from the one
// given: attach the PDF, attach the other files, change the extension, the extension, password
// protection, the password (encrypted with NovaCryptUtil), compress (one ZIP of all the files,
// named after the PDF), send as text; BEGIN RECIPIENTS is followed by from\to\cc\bcc (several
// addresses separated by ";").
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using CryptUtil;
using Ionic.Zip;
using MimeKit;

namespace EmailStandIn
{
    public static class Request
    {
        public static List<string> Read(string file)
        {
            return File.ReadAllLines(file, Encoding.Unicode).ToList();
        }

        /// <summary>The message of the request; attachPdf is the attach-PDF flag's distance from END OTHER.</summary>
        public static MailMessage Message(List<string> lines, int attachPdf)
        {
            int flags = lines.IndexOf("END OTHER") + attachPdf;
            string[] recipients = lines[lines.IndexOf("BEGIN RECIPIENTS") + 1].Split('\\');
            MailMessage message = new MailMessage
            {
                Subject = string.Join(" ", Section(lines, "SUBJECT")),
                Body = string.Join("\r\n", Section(lines, "BODY")),
                IsBodyHtml = lines[flags + 7] != "1"
            };
            if (Value(recipients[0]) != "")
                message.From = new MailAddress(recipients[0]);
            Add(message.To, recipients[1]);
            Add(message.CC, recipients.Length > 2 ? recipients[2] : "");
            Add(message.Bcc, recipients.Length > 3 ? recipients[3] : "");

            List<string> files = new List<string>();
            if (lines[flags] == "1")
                files.Add(lines[0]);
            if (lines[flags + 1] == "1")
                files.AddRange(Section(lines, "OTHER").Where(file => file != ""));
            if (lines[flags + 6] != "1")
                foreach (string file in files)
                    message.Attachments.Add(new Attachment(Local(file)) { Name = Name(file) });
            else
            {
                ZipFile zip = new ZipFile();
                if (lines[flags + 4] == "1")
                    zip.Password = NovaCryptUtil.DecryptString(lines[flags + 5], NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                foreach (string file in files)
                    zip.AddFile(Local(file), "");
                MemoryStream content = new MemoryStream();
                zip.Save(content);
                content.Position = 0;
                message.Attachments.Add(new Attachment(content, Path.ChangeExtension(Name(lines[0]), lines[flags + 2] == "1" ? lines[flags + 3] : "zip")));
            }
            // Each attachment has a Content-ID, as .NET Framework gives one on request; SMTP
            // receivers that map the message back to a MailMessage under Mono need it.
            foreach (Attachment attachment in message.Attachments)
                attachment.ContentId = Guid.NewGuid().ToString();
            return message;
        }

        /// <summary>Puts the message as an .eml file into the drop folder of the given setting, else &lt;temp&gt;/folder.</summary>
        public static void Drop(MailMessage message, string setting, string folder)
        {
            string drop = ConfigurationManager.AppSettings[setting];
            drop = string.IsNullOrEmpty(drop) ? Path.Combine(Path.GetTempPath(), folder) : drop;
            Directory.CreateDirectory(drop);
            MimeMessage.CreateFromMailMessage(message).WriteTo(Path.Combine(drop, Guid.NewGuid() + ".eml"));
        }

        public static string Value(string line)
        {
            return line == "<null>" ? "" : line.Trim();
        }

        private static IEnumerable<string> Section(List<string> lines, string name)
        {
            int begin = lines.IndexOf("BEGIN " + name) + 1;
            return lines.GetRange(begin, lines.IndexOf("END " + name) - begin).Select(Value);
        }

        private static void Add(MailAddressCollection addresses, string line)
        {
            string value = Value(line).Replace(';', ',').Trim(',', ' ');
            if (value != "")
                addresses.Add(value);
        }

        private static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string Name(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
    }
}
