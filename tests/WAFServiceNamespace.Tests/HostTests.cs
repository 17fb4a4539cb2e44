using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using CryptUtil;
using Xunit;

namespace WAFServiceNamespace.Tests
{
    /// <summary>The service as clients reach it: hosted like WAFHost does and called over SOAP.</summary>
    public class HostTests : IDisposable
    {
        private readonly string Oem = Installation.Fresh("Host");
        private readonly ServiceHost host;
        private readonly ChannelFactory<WAFServiceContract> factory;

        public HostTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Uri baseAddress = new Uri("http://localhost:" + port + "/Service");
            // The endpoints and quotas of WafHost.OnStart, on a free port.
            XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas { MaxArrayLength = int.MaxValue, MaxBytesPerRead = int.MaxValue, MaxDepth = int.MaxValue, MaxNameTableCharCount = int.MaxValue, MaxStringContentLength = int.MaxValue };
            BasicHttpBinding binding = new BasicHttpBinding { MaxBufferSize = int.MaxValue, MaxBufferPoolSize = int.MaxValue, MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = quotas };
            host = new ServiceHost(typeof(WafService), baseAddress);
            host.Description.Behaviors.Add(new System.ServiceModel.Description.ServiceMetadataBehavior { HttpGetEnabled = true, HttpGetUrl = baseAddress });
            host.AddServiceEndpoint(typeof(WAFServiceContract), binding, "Soap");
            host.AddServiceEndpoint(typeof(System.ServiceModel.Description.IMetadataExchange), System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpBinding(), "Mex");
            OnOwnThread(host.Open);
            factory = new ChannelFactory<WAFServiceContract>(binding, new EndpointAddress(baseAddress + "/Soap"));
        }

        public void Dispose()
        {
            factory.Close();
            OnOwnThread(host.Close);
        }

        /// <summary>
        /// Mono's channel listener makes a transaction current on the thread that opens the host and
        /// completes it on Close, after which every SQLite open on that thread fails; the host is
        /// opened and closed away from the tests' thread.
        /// </summary>
        private static void OnOwnThread(ThreadStart action)
        {
            Thread thread = new Thread(action);
            thread.Start();
            thread.Join();
        }

        [Fact]
        public void ProfileTreeCompilesInSemanticsOrder()
        {
            WAFServiceContract client = factory.CreateChannel();
            PresetTreeData tree = PresetTests.NewTree(new User { Name = "ann", Domain = "office" });
            Assert.Equal("", client.SavePresetTree(tree, Oem));

            string compiled = client.CompilePreset(tree.Presets[0].Id, Oem);

            Assert.StartsWith("NPRF#01", compiled);
            string[] lines = NovaCryptUtil.DecryptString(compiled.Substring(7), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // No licence: the profile carries the empty expiry date. The action is merged into the
            // e-mail preset first, which then goes into the profile with the e-mail indent.
            Assert.Equal(new[]
            {
                "<NovaProfilePreset>", "  <Name>Office</Name>", "  <ExpirationDate>" + DateTime.MinValue.ToString("o") + "</ExpirationDate>",
                "<IsRoot>true</IsRoot>", "      <To>a@b.c</To>", "        <Index>1</Index>", "      </ActionPreset>", "    </EmailSmtpPreset>", "</NovaProfilePreset>"
            }, lines);
        }

        [Fact]
        public void MissingPluginFailsOnlyItsOwnCall()
        {
            WAFServiceContract client = factory.CreateChannel();

            Assert.ThrowsAny<FaultException>(() => client.ExecuteSpecialOp(new SpecialOpInput { OperationName = "Export" }));
            Assert.Equal("10.0", client.GetDBVersion(Oem));
        }
    }
}
