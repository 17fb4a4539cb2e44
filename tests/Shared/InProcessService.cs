using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>
    /// Runs the WAF service in the test process for an OEM whose databases it creates, opened as the
    /// host opens it (BasicHttpBinding endpoint "Soap") on a free localhost port, under the path given
    /// (the programs build it from the product name and their major version). Mono's ServiceHost
    /// leaves a transaction current on the thread that opens or closes it, after which SQLite opens
    /// on that thread fail, so both happen on a thread of their own.
    /// </summary>
    public class InProcessService : IDisposable
    {
        public readonly ServiceHost Host;
        public readonly string Address;
        public readonly int Port = FreePort();
        /// <summary>The folder of the OEM's databases.</summary>
        public readonly string Databases;

        public InProcessService(string oemID, string path = "TestService")
        {
            Databases = Path.GetDirectoryName(CreateDatabases.Program.Create(oemID));
            Uri baseAddress = new Uri("http://localhost:" + Port + "/" + path);
            Host = new ServiceHost(typeof(WAFServiceNamespace.WafService), baseAddress);
            Host.AddServiceEndpoint(typeof(WAFServiceNamespace.WAFServiceContract), new BasicHttpBinding(), "Soap");
            OnOwnThread(Host.Open);
            Address = baseAddress + "/Soap";
        }

        public void Dispose()
        {
            OnOwnThread(Host.Close);
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void OnOwnThread(ThreadStart action)
        {
            Thread thread = new Thread(action);
            thread.Start();
            thread.Join();
        }
    }
}
