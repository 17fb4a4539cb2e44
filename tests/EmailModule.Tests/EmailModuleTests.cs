/*
 * Runs novaem10.exe under mono on a request file and checks the message that reaches netDumbster's
 * SMTP receiver. The constructor creates a temporary folder for the PDF and the request, while the
 * receiver starts with the field initializers. The test writes both files, runs the program and
 * parses the one received message with MimeKit to check the sender, recipients, subject and
 * attachment bytes. Dispose stops the receiver and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using CryptUtil;
using MimeKit;
using netDumbster.smtp;
using Xunit;

namespace EmailModule.Tests
{
    /// <summary>
    /// Runs the e-mail module's stand-in as the SMTP settings area's "Send test e-mail" does, on a
    /// request written as SMTPServerAtom writes it, against netDumbster's SMTP receiver.
    /// </summary>
    public class EmailModuleTests : IDisposable
    {
        private readonly string exe = Path.Combine(Path.GetDirectoryName(typeof(EmailModuleTests).Assembly.Location), "novaem10.exe");
        /// <summary>
        /// A random name under the temp folder, created in the constructor and deleted with its
        /// contents in Dispose.
        /// </summary>
        private readonly string files = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The receiver's listening port is read from its Configuration and written into the
        /// request's SMTP section.
        /// </summary>
        private readonly SimpleSmtpServer receiver = SimpleSmtpServer.Start();

        public EmailModuleTests()
        {
            Directory.CreateDirectory(files);
        }

        public void Dispose()
        {
            receiver.Stop();
            Directory.Delete(files, true);
        }

        [Fact]
        public void SmtpRequestIsSentToTheServerItNamesWithThePdf()
        {
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4 sample");
            File.WriteAllBytes(Path.Combine(files, "sample.pdf"), pdf);
            // The password field holds the encrypted form of an empty password; "<null>" is
            // written in its place when that form is empty.
            string password = NovaCryptUtil.EncryptString("", NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            string request = Path.Combine(files, "request.tmp");
            // Each value has a fixed position, "<null>" marks an empty field, and the file is
            // UTF-16. In the recipients line, fields are separated by backslashes: the first holds
            // the sender and the second the "; "-separated recipients.
            File.WriteAllLines(request, new[] { files + @"\sample.pdf", "PC", "DOMAIN", "ann", "Profile", "Title", "Subject", "Author", "PDF Printer", "Application", "1", "<null>", "<null>", "1", "sample.pdf",
                "BEGIN EMAIL", "2", "1", "BEGIN TEMPLATE", "BEGIN SUBJECT", "Test e-mail", "END SUBJECT", "BEGIN BODY", "Hello,", "<null>", "the test.", "END BODY",
                "BEGIN OTHER", "<null>", "END OTHER", "0", "0", "1", "0", "0", "<null>", "0", password == "" ? "<null>" : password, "0", "1", "END TEMPLATE",
                "BEGIN SMTP", "localhost", receiver.Configuration.Port.ToString(), "0", "<null>", "<null>", "0", "0", "END SMTP",
                "BEGIN RECIPIENTS", @"me@example.com\ann@example.com; bob@example.com\<null>\<null>", "END RECIPIENTS", "END EMAIL" }, Encoding.Unicode);

            // The exe path and the request path are each quoted as single arguments.
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + request + "\"") { UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }

            // Single fails unless exactly one message arrived; its raw text is parsed back into a
            // MimeMessage.
            MimeMessage message = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(receiver.ReceivedEmail.Single().Data)));
            Assert.Equal("me@example.com", message.From.Mailboxes.Single().Address);
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, message.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("Test e-mail", message.Subject);
            MimePart attachment = (MimePart)message.Attachments.Single();
            Assert.Equal("sample.pdf", attachment.FileName);
            MemoryStream content = new MemoryStream();
            // DecodeTo undoes the transfer encoding, so the bytes can be compared with the file
            // that was written.
            attachment.Content.DecodeTo(content);
            Assert.Equal(pdf, content.ToArray());
        }
    }
}
