/*
 * Bundles an SMTP server name, port number and integer security value, all set by the constructor.
 */
namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    public class PredefinedSMTP
    {
        public string Server;
        public int Port;
        public int Security;
        public PredefinedSMTP(string server, int port, int security)
        {
            Server = server;
            Port = port;
            Security = security;
        }
    }
}
