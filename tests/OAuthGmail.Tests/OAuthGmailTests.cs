/*
 * Runs the OAuthGmail executable under Mono as a separate process, then checks its exit code and
 * the message it leaves in a drop folder. The constructor creates the service databases for a
 * per-process OEM name and starts the in-process WAF service and a local sign-in listener. It also
 * rewrites the executable's config so that its authorization, token and user-info URLs and its
 * drop folder point at these. Each test stores tokens for the preset through WafService, writes a
 * UTF-16 request file and runs the program with that file and the service port. Dispose stops both
 * listeners and deletes the files, databases and token folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using CryptUtil;
using Ionic.Zip;
using MimeKit;
using WAFServiceNamespace;
using Xunit;

namespace OAuthGmail.Tests
{
    /// <summary>
    /// Runs OAuthGmail.exe as its callers do, with a request file written as the e-mail settings
    /// area writes it, against the WAF service hosted in this process (as the host opens it), the
    /// sign-in service's stand-in and the Gmail stand-in's drop folder.
    /// </summary>
    public class OAuthGmailTests : IDisposable
    {
        private readonly string exe = Path.Combine(Path.GetDirectoryName(typeof(OAuthGmailTests).Assembly.Location), "OAuthGmail.exe");
        /// <summary>
        /// The process id keeps the OEM name, and with it the databases and token folder, distinct
        /// across test processes running at the same time.
        /// </summary>
        private readonly string oem = "GmailTest" + Process.GetCurrentProcess().Id;
        private readonly Guid preset = Guid.NewGuid();
        private readonly string files = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string drop;
        private readonly string tokens;
        private readonly global::Tests.Shared.InProcessService service;
        private readonly HttpListener signIn;

        public OAuthGmailTests()
        {
            drop = Path.Combine(files, "drop");
            Directory.CreateDirectory(files);
            File.WriteAllText(Path.Combine(files, "sample.pdf"), "%PDF-1.4 sample");
            File.WriteAllText(Path.Combine(files, "notes.txt"), "notes");
            File.WriteAllText(Path.Combine(files, "terms.txt"), "terms");

            // The service answers at the address the program builds: its product name (that of the
            // service's data folder) and the program's major version.
            string product = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(CreateDatabases.Program.Create(oem))));
            // The data folder's name ends in a space and a version, so cutting at the last space
            // leaves the product name. "10Service" and " 10" are then appended to it to build the
            // service and token folder names.
            product = product.Substring(0, product.LastIndexOf(' '));
            service = new global::Tests.Shared.InProcessService(oem, product + "10Service");
            // This is the per-OEM folder under roaming application data where the program keeps
            // its tokens. Dispose removes it only if it exists.
            tokens = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Softland", product + " 10", oem);

            int signInPort = global::Tests.Shared.InProcessService.FreePort();
            // The port is asked for free first, so the listener and the config entries below agree
            // on it. The returned HttpListener is stopped in Dispose.
            signIn = GoogleSignIn.Program.Start(signInPort, "Ann", "http://localhost/ann.png");
            // The config beside the executable is edited and saved in place, so it keeps these
            // local addresses after the run. Each construction rewrites them with the current
            // port.
            XDocument config = XDocument.Load(exe + ".config");
            // ToDictionary throws on a duplicate key. A key missing from the config makes the
            // indexers below throw KeyNotFoundException.
            var settings = config.Descendants("add").ToDictionary(e => (string)e.Attribute("key"));
            settings["AuthorizationUrl"].SetAttributeValue("value", "http://localhost:" + signInPort + "/auth");
            settings["TokenUrl"].SetAttributeValue("value", "http://localhost:" + signInPort + "/token");
            settings["UserInfoUrl"].SetAttributeValue("value", "http://localhost:" + signInPort + "/");
            settings["GmailDropFolder"].SetAttributeValue("value", drop);
            config.Save(exe + ".config");
        }

        public void Dispose()
        {
            service.Dispose();
            signIn.Stop();
            Directory.Delete(files, true);
            Directory.Delete(service.Databases, true);
            if (Directory.Exists(tokens))
                Directory.Delete(tokens, true);
        }

        /// <summary>
        /// The request as AccountAtom.TestEmailButton_Click writes it, for the designated account
        /// (0): the PDF's folder ends with a backslash, as the settings area writes it.
        /// </summary>
        private string Request(string recipients, string otherFiles, bool compress = false, string zipPassword = "")
        {
            // The same file is overwritten on every call and written as UTF-16, one field per
            // line.
            string file = Path.Combine(files, "request.tmp");
            using (StreamWriter writer = new StreamWriter(file, false, Encoding.Unicode))
            {
                // The flags after the attachments mark whether other files exist, whether to
                // compress, the archive extension ("zzz"), and whether a zip password follows in
                // encrypted form. In the recipient line, backslashes separate To, Cc and Bcc, and
                // semicolons separate the addresses within each group.
                foreach (string line in new[] { "", preset.ToString(), "", files + @"\sample.pdf", "0", "0",
                    "BEGIN EMAIL", "BEGIN TEMPLATE", "BEGIN SUBJECT", "Invoice 12", "END SUBJECT", "BEGIN BODY", "Hello,", "the invoice.", "END BODY",
                    "BEGIN OTHER", otherFiles, "END OTHER",
                    "1", otherFiles == "" ? "0" : "1", compress ? "1" : "0", "zzz", zipPassword == "" ? "0" : "1",
                    NovaCryptUtil.EncryptString(zipPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD), compress ? "1" : "0", "1",
                    "END TEMPLATE", "BEGIN RECIPIENTS", recipients, "END RECIPIENTS", "END EMAIL" })
                    writer.WriteLine(line);
            }
            return file;
        }

        private int Run(string request)
        {
            // MONO_IOMAP=all lets Mono resolve backslash paths such as the request's "\sample.pdf"
            // and match paths without regard to case.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" *file=" + request + " *oem=" + oem + " *port=" + service.Port + " *printer=PDF Printer *toolCall") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Waits at most 60 seconds, so a hanging program fails the test instead of
                // blocking the run.
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        private MimeMessage Delivered()
        {
            // Single throws unless exactly one .eml file is in the drop folder, so each sending
            // test must deliver exactly one message.
            return MimeMessage.Load(Directory.GetFiles(drop, "*.eml").Single());
        }

        /// <summary>
        /// The stored access token "expired" makes the program refresh through the token URL. The
        /// new access token is stored back, while the refresh token stays "refresh-1". Two
        /// addresses before the first backslash go to To and one goes to Cc. Attachments keep their
        /// order: the PDF first, then the other files.
        /// </summary>
        [Fact]
        public void DesignatedAccountSendsWithTheServiceTokensAndStoresTheRefreshedOnes()
        {
            new WafService().SetPresetTokens(oem, preset, "expired", "refresh-1");

            int result = Run(Request("ann@example.com; bob@example.com\\carl@example.com\\", files + "/notes.txt\n" + files + "/terms.txt"));

            Assert.Equal(0, result);
            MimeMessage message = Delivered();
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, message.To.Mailboxes.Select(m => m.Address));
            Assert.Equal(new[] { "carl@example.com" }, message.Cc.Mailboxes.Select(m => m.Address));
            Assert.Equal("Invoice 12", message.Subject);
            Assert.Equal("Hello,\nthe invoice.", message.TextBody.Replace("\r\n", "\n").TrimEnd());
            Assert.Equal(new[] { "sample.pdf", "notes.txt", "terms.txt" }, message.Attachments.Select(a => ((MimePart)a).FileName));
            KeyValuePair<string, string>? stored = new WafService().GetPresetTokens(oem, preset);
            Assert.NotEqual("expired", stored.Value.Key);
            Assert.Equal("refresh-1", stored.Value.Value);
        }

        /// <summary>
        /// With compression on, the PDF and the other files go into one archive named after the PDF
        /// with the request's extension, so "zzz" gives sample.zzz. Entry order is not fixed, so
        /// the names are sorted before comparing.
        /// </summary>
        [Fact]
        public void CompressedAttachmentsGoInOneZipWithThePasswordAndExtension()
        {
            new WafService().SetPresetTokens(oem, preset, "expired", "refresh-1");

            Assert.Equal(0, Run(Request("ann@example.com\\\\", files + "/notes.txt", true, "s3cret")));

            MimePart attachment = (MimePart)Delivered().Attachments.Single();
            Assert.Equal("sample.zzz", attachment.FileName);
            MemoryStream content = new MemoryStream();
            attachment.Content.DecodeTo(content);
            content.Position = 0;
            using (ZipFile zip = ZipFile.Read(content))
            {
                Assert.Equal(new[] { "notes.txt", "sample.pdf" }, zip.EntryFileNames.OrderBy(n => n));
                Assert.True(zip["sample.pdf"].UsesEncryption);
                MemoryStream pdf = new MemoryStream();
                zip["sample.pdf"].ExtractWithPassword(pdf, "s3cret");
                Assert.Equal("%PDF-1.4 sample", Encoding.UTF8.GetString(pdf.ToArray()));
            }
        }

        /// <summary>
        /// One To address is followed by two Cc and two Bcc addresses, and a space after a
        /// semicolon is optional.
        /// </summary>
        [Fact]
        public void SeveralCcAndBccAddressesAreAllSent()
        {
            new WafService().SetPresetTokens(oem, preset, "expired", "refresh-1");

            Assert.Equal(0, Run(Request("ann@example.com\\carl@example.com; dora@example.com\\eve@example.com;finn@example.com", "")));

            MimeMessage message = Delivered();
            Assert.Equal(new[] { "carl@example.com", "dora@example.com" }, message.Cc.Mailboxes.Select(m => m.Address));
            Assert.Equal(new[] { "eve@example.com", "finn@example.com" }, message.Bcc.Mailboxes.Select(m => m.Address));
        }

        /// <summary>
        /// No tokens are stored here; the checks end the run first. Exit code 12 means a bad
        /// address, 16 a missing extra file and 13 a missing PDF. The absent drop folder shows that
        /// none of the three runs sent anything.
        /// </summary>
        [Fact]
        public void BadAddressOrMissingFileStopsBeforeSending()
        {
            Assert.Equal(12, Run(Request("ann@example.com;not an address\\\\", "")));
            Assert.Equal(16, Run(Request("ann@example.com\\\\", files + "/missing.txt")));
            File.Delete(Path.Combine(files, "sample.pdf"));
            Assert.Equal(13, Run(Request("ann@example.com\\\\", "")));
            Assert.False(Directory.Exists(drop));
        }
    }
}
