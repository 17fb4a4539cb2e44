// Stand-in for the maker's update server, which the update program asks for the product's changelog
// at the address the customization setting CCL gives ("...{0}...{1}": the licence's sticker code and
// the installed version "major_minor_build"). This one listens on localhost and answers a GET of
// /changelog/ (any query) with the bytes of the changelog XML file it is given (DOWNLOAD, BUILDS,
// NEWSLIST, MAJORVERSION nodes), read again at each request, so editing the file changes the next
// answer. It serves no installers: a download link in the file gets "not found".
//     UpdateServer.exe <port> <changelog.xml>
// with CCL=http://localhost:<port>/changelog/?key={0}&ver={1} in the customization file.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <port> <changelog.xml>");
                Environment.Exit(2);
            }
            HttpListener listener = Start(int.Parse(args[0]), Path.GetFullPath(args[1]));
            Console.WriteLine("Serving " + args[1] + " at " + string.Join(" ", listener.Prefixes));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering at http://localhost:port/changelog/ on a background thread; Stop the listener to end.</summary>
        public static HttpListener Start(int port, string dataFile)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/changelog/");
            listener.Start();
            new Thread(() => Serve(listener, dataFile)) { IsBackground = true }.Start();
            return listener;
        }

        private static void Serve(HttpListener listener, string dataFile)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                using (HttpListenerResponse response = context.Response)
                {
                    Console.WriteLine(DateTime.Now + " " + context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                    if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != "/changelog/" || !File.Exists(dataFile))
                    {
                        response.StatusCode = (int)HttpStatusCode.NotFound;
                        continue;
                    }
                    byte[] body = File.ReadAllBytes(dataFile);
                    response.ContentType = "text/xml";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }
    }
}
