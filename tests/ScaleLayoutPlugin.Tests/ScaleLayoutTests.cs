using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using ServiceClient.WAFService;
using Xunit;

namespace ScaleLayoutPlugin.Tests
{
    /// <summary>
    /// The WAF host run as installed (mono-service, from its build folder with its Plugins
    /// folder), with its own machine registry that gives it a free port, on an OEM's fresh
    /// databases; called over SOAP as the Profile Manager calls it.
    /// </summary>
    public class ScaleLayoutTests : IDisposable
    {
        private static readonly string testFolder = Path.GetDirectoryName(typeof(ScaleLayoutTests).Assembly.Location);
        // tests/<project>/bin/<configuration> → 006_WAFHost/bin/<configuration>
        private static readonly string hostFolder = Path.GetFullPath(Path.Combine(testFolder, "..", "..", "..", "..", "006_WAFHost", "bin", Path.GetFileName(testFolder)));
        private readonly string oem = "ScaleTest" + Process.GetCurrentProcess().Id;
        private readonly string registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string databases;
        private readonly Process host;
        private readonly WAFServiceContractClient client;

        public ScaleLayoutTests()
        {
            // The databases of the host's major version: the installer's program makes them.
            databases = Path.GetDirectoryName(Run("mono", "\"" + Path.Combine(testFolder, "CreateDatabases.exe") + "\" " + oem).Trim());
            string product = Path.GetFileName(Path.GetDirectoryName(databases));

            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Mono writes a key's values to its files when the key is closed.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Prilaria\" + product))
                key.SetValue("ServicePort", port.ToString());

            ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + registry + ".lock -d:\"" + hostFolder + "\" WAFHost.exe") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            host = Process.Start(start);
            client = new WAFServiceContractClient(new BasicHttpBinding(), new EndpointAddress("http://localhost:" + port + "/" + product.Replace(" ", "") + "Service/Soap"));
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    client.GetDBVersion(oem);
                    break;
                }
                catch (CommunicationException) when (attempt < 120)
                {
                    Thread.Sleep(500);
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }
        }

        public void Dispose()
        {
            host.Kill();
            host.WaitForExit();
            host.Dispose();
            Directory.Delete(databases, true);
            Directory.Delete(registry, true);
            File.Delete(registry + ".lock");
        }

        private static string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void SavedImageWatermarkGoesThroughScaleLayoutAndStaysAsSaved()
        {
            // What NovaUtil.SavePreset sends for an image watermark, then its special operation.
            Preset watermark = new Preset
            {
                Id = Guid.NewGuid(), TypeGuid = new Guid("{6A75C3BA-38B0-4ed4-97B1-8610CFE74BAC}"), Name = "Logo",
                Data = "<ImageWatermarksPreset><ImageFile>logo.png</ImageFile><Opacity>80</Opacity></ImageWatermarksPreset>",
                LastSave = DateTime.UtcNow
            };
            PresetTreeData tree = new PresetTreeData
            {
                User = new User { Domain = "office", Name = "ann", Id = Guid.NewGuid() },
                Presets = new ObservableCollection<Preset> { watermark },
                Links = new ObservableCollection<Link>()
            };
            Assert.Equal("", client.SavePresetTree(tree, oem));

            client.ExecuteSpecialOp(new SpecialOpInput { OperationName = "ScaleLayout", OperationParameters = watermark.Id.ToString("N") + ";" + oem });

            Preset stored = client.GetPreset(watermark.Id, oem);
            Assert.Equal(watermark.Data, stored.Data);
            Assert.Equal("Logo", stored.Name);
            Assert.Equal(watermark.TypeGuid, stored.TypeGuid);
        }
    }
}
