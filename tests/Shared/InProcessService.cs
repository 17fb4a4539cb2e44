using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>
    /// Runs the WAF service in the test process for an OEM whose databases it creates, opened as the
    /// host opens it (BasicHttpBinding endpoint "Soap") on a free localhost port. Mono's ServiceHost
    /// leaves a transaction current on the thread that opens or closes it, after which SQLite opens
    /// on that thread fail, so both happen on a thread of their own.
    /// </summary>
    public class InProcessService : IDisposable
    {
        public readonly ServiceHost Host;
        public readonly string Address;

        public InProcessService(string oemID)
        {
            CreateDatabases.Program.Create(oemID);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri baseAddress = new Uri("http://localhost:" + port + "/TestService");
            Host = new ServiceHost(typeof(WAFServiceNamespace.WafService), baseAddress);
            Host.AddServiceEndpoint(typeof(WAFServiceNamespace.WAFServiceContract), new BasicHttpBinding(), "Soap");
            OnOwnThread(Host.Open);
            Address = baseAddress + "/Soap";
        }

        public void Dispose()
        {
            OnOwnThread(Host.Close);
        }

        private static void OnOwnThread(ThreadStart action)
        {
            Thread thread = new Thread(action);
            thread.Start();
            thread.Join();
        }
    }
}
