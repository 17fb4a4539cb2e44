// Stand-in for the analytics collector's batch endpoint (measurement protocol v1, the URL named
// in 007's Protocol.cs), which can't be used from here. It listens on localhost only, takes the
// POSTed batches (one hit per line, at most 20 hits and 16 KB a batch, as the real endpoint
// allows) and appends each hit to a file as "<batch number><TAB><hit>".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace AnalyticsCollector
{
    public static class Program
    {
        const int MaxHits = 20;
        const int MaxBatchBytes = 16384;

        /// <summary>Usage: AnalyticsCollector &lt;port&gt; &lt;hits file&gt;. Runs until killed.</summary>
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: AnalyticsCollector <port> <hits file>");
                return;
            }
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Collecting at http://localhost:" + args[0] + "/batch into " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering on http://localhost:&lt;port&gt;/; Stop the listener to end.</summary>
        public static HttpListener Start(int port, string hitsFile)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() => Serve(listener, hitsFile)) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(HttpListener listener, string hitsFile)
        {
            int batch = 0;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                string[] hits = body.Split('\n').Select(line => line.TrimEnd('\r')).Where(line => line.Length > 0).ToArray();
                if (context.Request.HttpMethod != "POST")
                    context.Response.StatusCode = 405;
                else if (hits.Length == 0 || hits.Length > MaxHits || Encoding.UTF8.GetByteCount(body) > MaxBatchBytes)
                    context.Response.StatusCode = 400;
                else
                {
                    batch++;
                    File.AppendAllLines(hitsFile, hits.Select(hit => batch + "\t" + hit));
                }
                context.Response.Close();
            }
        }
    }
}
