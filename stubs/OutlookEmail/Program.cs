// Stand-in for OutlookEmail.exe, the host that hands the Outlook e-mail settings area's test
// e-mail to Outlook, started from the program's folder (guiPath) as
// "*file=<request> *oem=<oem> *port=<port> *printer=<printer>". Its request (Request) has the
// window flag after BEGIN EMAIL and, after the template's flags, Outlook's own options (category,
// importance, sensitivity, signature, receipts, no forward/reply, delete after send), which only
// Outlook applies. There is no Outlook here: the message it would hand over is put as an .eml file
// into the drop folder, appSettings "OutlookDropFolder" of the program's .config, else
// <temp>/OutlookDrop. Exit code 0 handed over, 1 the request could not be read (a file to attach
// is missing), 2 the message could not be handed over.
using System;
using System.Linq;
using System.Net.Mail;
using EmailStandIn;

namespace OutlookEmailStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            MailMessage message;
            try
            {
                string file = string.Join(" ", args).Split('*').Select(a => a.Trim()).First(a => a.StartsWith("file=")).Substring(5);
                message = Request.Message(Request.Read(file), 2);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The request could not be read: " + ex.GetBaseException().Message);
                return 1;
            }
            try
            {
                using (message)
                    Request.Drop(message, "OutlookDropFolder", "OutlookDrop");
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The message could not be handed over: " + ex.GetBaseException().Message);
                return 2;
            }
        }
    }
}
