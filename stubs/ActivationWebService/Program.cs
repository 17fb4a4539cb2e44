// Stand-in for the maker's activation web service (the SOAP service that
// ServiceClient.ActivationWebService.ActivationAPIService calls), which can't be used from here.
// A small SOAP 1.1 server on localhost only: the first element of a request's body names the
// operation, and the public static method of that name in class Operations answers it, taking
// the values of that element's children in order. Each part of the service adds its operations
// to Operations in a file of its own (Announcements.cs: GetCtxAnnouncements).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace ActivationWebService
{
    public static class Program
    {
        /// <summary>Usage: ActivationWebService &lt;port&gt; &lt;announcements file&gt;. Runs until killed.</summary>
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ActivationWebService <port> <announcements file>");
                return;
            }
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Answering at http://localhost:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering on http://localhost:&lt;port&gt;/ (any path); Stop the listener to end.</summary>
        public static HttpListener Start(int port, string announcementsFile)
        {
            Operations.AnnouncementsFile = announcementsFile;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
                XElement answer;
                try
                {
                    XDocument request = XDocument.Load(context.Request.InputStream);
                    soap = request.Root.Name.Namespace;
                    XElement call = request.Root.Elements(soap + "Body").Elements().First();
                    MethodInfo operation = typeof(Operations).GetMethod(call.Name.LocalName, BindingFlags.Public | BindingFlags.Static);
                    if (operation == null)
                        throw new InvalidOperationException("Unknown operation " + call.Name.LocalName);
                    object result = operation.Invoke(null, new object[] { call.Elements().Select(e => e.Value).ToArray() });
                    XElement resultElement = new XElement(call.Name.LocalName + "Result", result);
                    foreach (XElement element in resultElement.DescendantsAndSelf())
                        element.Name = call.Name.Namespace + element.Name.LocalName;
                    answer = new XElement(call.Name.Namespace + (call.Name.LocalName + "Response"), resultElement);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    answer = new XElement(soap + "Fault",
                        new XElement("faultcode", "soap:Server"),
                        new XElement("faultstring", (ex.InnerException ?? ex).Message));
                }
                context.Response.ContentType = "text/xml; charset=utf-8";
                XElement envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", answer));
                using (XmlWriter writer = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    envelope.Save(writer);
                context.Response.Close();
            }
        }
    }
}
