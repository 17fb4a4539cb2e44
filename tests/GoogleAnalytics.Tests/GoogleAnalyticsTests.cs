/*
 * Integration tests for GoogleAnalytics.exe. The constructor hosts the WAF service for a
 * per-process oem and starts an analytics collector on a free port that appends each hit to a
 * temporary file. It rewrites the exe's config to use both addresses and writes the oem's
 * encrypted customization file. Each test stores telemetry rows through WafService and runs the
 * program under mono with an empty registry. It then reads the hits file, one line per hit holding
 * a batch number and a query string separated by a tab, and checks which rows are still stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml.Linq;
using CryptUtil;
using WAFServiceNamespace;
using Xunit;

namespace GoogleAnalytics.Tests
{
    /// <summary>
    /// Runs GoogleAnalytics.exe as its callers do, against the WAF service hosted in this process
    /// (as the host opens it) and the analytics collector's stand-in.
    /// </summary>
    public class GoogleAnalyticsTests : IDisposable
    {
        private readonly string exe = Path.Combine(Path.GetDirectoryName(typeof(GoogleAnalyticsTests).Assembly.Location), "GoogleAnalytics.exe");
        private readonly string oem = "GaTest" + Process.GetCurrentProcess().Id;
        private readonly string hitsFile = Path.GetTempFileName();
        /// <summary>
        /// Only a path; the folder is created by the program through MONO_REGISTRY_PATH, so Dispose
        /// deletes it only if it exists.
        /// </summary>
        private readonly string registry = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string customization;
        private readonly global::Tests.Shared.InProcessService service;
        private readonly HttpListener collector;

        public GoogleAnalyticsTests()
        {
            service = new global::Tests.Shared.InProcessService(oem);
            int collectorPort = global::Tests.Shared.InProcessService.FreePort();
            collector = AnalyticsCollector.Program.Start(collectorPort, hitsFile);

            XDocument config = XDocument.Load(exe + ".config");
            config.Descendants("add").Single(e => (string)e.Attribute("key") == "AnalyticsCollectorURL").SetAttributeValue("value", "http://localhost:" + collectorPort + "/batch");
            // The config must have exactly one endpoint element, which is pointed at the hosted
            // service.
            config.Descendants("endpoint").Single().SetAttributeValue("address", service.Address);
            config.Save(exe + ".config");

            // The OEM's customization file (tracking id, product name) in the program's folder:
            // the product folder is named as the service's, with the program's major version.
            string product = Path.GetFileName(Path.GetDirectoryName(service.Databases));
            // The service folder's name is kept up to and including its last space, and the exe's
            // major version is appended: "Product 9" with major 10 gives "Product 10". A name
            // without a space becomes the major version alone.
            product = product.Substring(0, product.LastIndexOf(' ') + 1) + AssemblyName.GetAssemblyName(exe).Version.Major;
            customization = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prilaria", product, oem);
            Directory.CreateDirectory(customization);
            // The file is UTF-16 and holds a fixed header followed by the encrypted settings; the
            // tests expect CTI back as tid and CPN back as an.
            File.WriteAllText(Path.Combine(customization, oem + ".ctm"),
                "NCTM#01" + NovaCryptUtil.EncryptString("CTI=UA-1234-5\r\nCPN=Test App\r\n", NovaCryptUtil.FILE_ENCRYPTION_PASSWORD), Encoding.Unicode);
        }

        public void Dispose()
        {
            service.Dispose();
            collector.Stop();
            File.Delete(hitsFile);
            Directory.Delete(service.Databases, true);
            Directory.Delete(customization, true);
            if (Directory.Exists(registry))
                Directory.Delete(registry, true);
        }

        /// <summary>
        /// Starts the program with its own empty machine registry, so that no installed
        /// ServicePort sends it elsewhere than the address of its configuration.
        /// </summary>
        private void Run(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false };
            // MONO_IOMAP=all lets Mono resolve Windows-style paths, such as those with backslashes
            // or different letter case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Points Mono's registry emulation at the empty temporary folder.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        private List<KeyValuePair<string, DateTime>> AddTelemetry(int count)
        {
            DateTime now = DateTime.Now;
            // The time is cut to whole seconds so that the rows read back can be compared with the
            // rows written.
            DateTime second = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            // Keys Window1 to WindowN, all with the same time.
            List<KeyValuePair<string, DateTime>> rows = Enumerable.Range(1, count)
                .Select(i => new KeyValuePair<string, DateTime>("Window" + i, second)).ToList();
            new WafService().AddTelemetryData(oem, rows);
            return rows;
        }

        [Fact]
        public void StoredTelemetryIsPostedInBatchesThenDeleted()
        {
            AddTelemetry(25);

            Run("/oem=" + oem);

            string[][] hits = File.ReadAllLines(hitsFile).Select(line => line.Split('\t')).ToArray();
            // The first field of each hit is its batch number: 25 rows make 20 hits in batch 1 and
            // 5 in batch 2.
            Assert.Equal(Enumerable.Repeat("1", 20).Concat(Enumerable.Repeat("2", 5)), hits.Select(hit => hit[0]));
            var fields = hits.Select(hit => HttpUtility.ParseQueryString(hit[1])).ToArray();
            // The dp field carries each row's key, in the order the rows were stored.
            Assert.Equal(Enumerable.Range(1, 25).Select(i => "Window" + i), fields.Select(f => f["dp"]));
            Assert.All(fields, f =>
            {
                Assert.Equal("1", f["v"]);
                Assert.Equal("UA-1234-5", f["tid"]);
                Assert.Equal("pageview", f["t"]);
                Assert.Equal(oem, f["aid"]);
                Assert.Equal("Test App", f["an"]);
            });
            // Every row that was posted is deleted from the store.
            Assert.Empty(new WafService().GetTelemetryData(oem));
        }

        [Fact]
        public void RecordsFromAnOversizedHitOnStayStored()
        {
            DateTime now = DateTime.Now;
            DateTime second = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            // The middle key of 8200 characters makes its hit oversized, and it is placed between
            // two ordinary rows.
            List<KeyValuePair<string, DateTime>> rows = new[] { "Window1", new string('x', 8200), "Window3" }
                .Select(key => new KeyValuePair<string, DateTime>(key, second)).ToList();
            new WafService().AddTelemetryData(oem, rows);

            Run("/oem=" + oem);

            // Only Window1 is sent and deleted; the oversized row and every row after it stay
            // stored, in order.
            Assert.Equal(rows.Skip(1), new WafService().GetTelemetryData(oem));
        }

        [Fact]
        public void WithoutOemArgumentNothingIsSentOrDeleted()
        {
            List<KeyValuePair<string, DateTime>> rows = AddTelemetry(3);

            // Without an /oem argument nothing is posted and all three rows remain.
            Run("");

            Assert.Empty(File.ReadAllLines(hitsFile));
            Assert.Equal(rows, new WafService().GetTelemetryData(oem));
        }
    }
}
