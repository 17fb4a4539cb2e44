// Stand-in for the printer driver's e-mail module, which the SMTP and MAPI e-mail settings areas
// start to send their test e-mail: <system>\spool\drivers\<x64|w32x86>\3\novaem<major>.exe, then
// novaemex<major>.exe when the first fails (this build makes both, the same program). Its one
// argument is the request file (Request). With a BEGIN SMTP block (server, port, authentication,
// account, password, SSL, TLS) the message goes through .NET's mail client to the SMTP server the
// request names. Without one it is a MAPI request, which the module hands to the mail client: this
// stand-in puts the message as an .eml file into the drop folder, appSettings "MapiDropFolder" of
// the program's .config, else <temp>/MapiDrop. Exit code 0 sent, 1 the request could not be read
// (a file to attach is missing), 2 the message could not be sent.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using EmailStandIn;

namespace EmailModuleStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            MailMessage message;
            SmtpClient smtp = null;
            try
            {
                List<string> lines = Request.Read(args[0]);
                message = Request.Message(lines, 3);
                int server = lines.IndexOf("BEGIN SMTP");
                if (server >= 0)
                {
                    smtp = new SmtpClient(Request.Value(lines[server + 1]), int.Parse(lines[server + 2]))
                    {
                        EnableSsl = lines[server + 6] == "1" || lines[server + 7] == "1"
                    };
                    if (lines[server + 3] == "1")
                        smtp.Credentials = new NetworkCredential(Request.Value(lines[server + 4]), Request.Value(lines[server + 5]));
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The request could not be read: " + ex.GetBaseException().Message);
                return 1;
            }
            try
            {
                using (message)
                {
                    if (smtp == null)
                        Request.Drop(message, "MapiDropFolder", "MapiDrop");
                    else
                        smtp.Send(message);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The message could not be sent: " + ex.GetBaseException().Message);
                return 2;
            }
        }
    }
}
