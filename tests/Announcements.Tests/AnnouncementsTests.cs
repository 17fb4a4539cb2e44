/*
 * Integration tests that run Announcements.exe under mono against an activation web service hosted
 * in this process, then read back the registry value the program writes. The constructor gets a
 * free loopback port, starts the service on it with a temporary data file, and points the exe's
 * config at that port. It also reads the context string from the program's only public static
 * field. Each test writes data lines, runs the program and reads the value from the oem's key.
 * Dispose stops the service, deletes the data file and removes the oem subkey under every product
 * key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using CryptUtil;
using Microsoft.Win32;
using Xunit;

namespace Announcements.Tests
{
    /// <summary>
    /// Runs Announcements.exe as its callers do, against the activation web service's stand-in
    /// started in this process, and reads what it stored in the registry.
    /// </summary>
    public class AnnouncementsTests : IDisposable
    {
        /// <summary>
        /// The program is expected next to the test assembly, and its .config beside it is
        /// rewritten in place.
        /// </summary>
        private readonly string exe = Path.Combine(Path.GetDirectoryName(typeof(AnnouncementsTests).Assembly.Location), "Announcements.exe");
        private readonly string dataFile = Path.GetTempFileName();
        /// <summary>
        /// The process id in the oem name keeps test runs in separate processes from sharing
        /// registry keys.
        /// </summary>
        private readonly string oem = "AnnTest" + Process.GetCurrentProcess().Id;
        private readonly HttpListener service;
        // The save dialog's context, as the program names it.
        private readonly string context;

        public AnnouncementsTests()
        {
            // Binding to port 0 lets the operating system choose a free port, and the probe is
            // stopped so that the service can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            service = ActivationWebService.Program.Start(port, dataFile);

            XDocument config = XDocument.Load(exe + ".config");
            // Single throws unless exactly one ActivationWebServiceUrl entry exists, so a changed
            // config fails here rather than at run time.
            config.Descendants("add").Single(e => (string)e.Attribute("key") == "ActivationWebServiceUrl").SetAttributeValue("value", "http://localhost:" + port + "/");
            config.Save(exe + ".config");

            Type announcements = Assembly.LoadFrom(exe).GetType("Announcements.Announcements");
            // Single requires the type to have exactly one public static field.
            context = (string)announcements.GetFields(BindingFlags.Public | BindingFlags.Static).Single().GetValue(null);
        }

        public void Dispose()
        {
            service.Stop();
            File.Delete(dataFile);
            RegistryKey company = Registry.CurrentUser.OpenSubKey(@"Software\Prilaria", true);
            // With no company key nothing is deleted, and DeleteSubKeyTree with false does not
            // throw for products that lack the oem key.
            foreach (string product in company?.GetSubKeyNames() ?? new string[0])
                company.OpenSubKey(product, true).DeleteSubKeyTree(oem, false);
        }

        private void Run()
        {
            // All settings travel as one quoted argument, with the fields separated by " * ".
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" \"oem=" + oem + " * key=KEY-1234 * link=http://localhost/announcements\"") { UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                // The test fails if the program runs longer than 60 seconds or exits with a
                // nonzero code.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>The registry value Announcement of HKCU Software\Prilaria\&lt;product&gt; &lt;major&gt;\&lt;oem&gt;.</summary>
        private string StoredValue()
        {
            // Product key names end with a space and the exe's major version, so with major 3 this
            // matches names ending in " 3".
            string major = " " + AssemblyName.GetAssemblyName(exe).Version.Major;
            RegistryKey company = Registry.CurrentUser.OpenSubKey(@"Software\Prilaria");
            // Exactly one product key of this major version may hold the oem's key; none or
            // several fail the test.
            string product = company.GetSubKeyNames().Single(name => name.EndsWith(major) && company.OpenSubKey(name + @"\" + oem) != null);
            return (string)company.OpenSubKey(product + @"\" + oem).GetValue("Announcement");
        }

        [Fact]
        public void AnnouncementsOfTheContextAreStoredEncrypted()
        {
            // Each line is context|id|date|two numbers, and the line of another context lies
            // between the two lines that are expected back.
            File.WriteAllLines(dataFile, new[]
            {
                context + "|A1|2030-01-31T00:00:00|5|300",
                "other-context|X9|2030-01-31T00:00:00|5|300",
                context + "|B2|2031-06-30T12:00:00|7|250",
            });

            Run();

            string stored = StoredValue();
            // Only this context's ids come back, in file order and joined by commas, each with its
            // date as a UTC file time; X9 is left out.
            Assert.Equal("A1|" + new DateTime(2030, 1, 31).ToFileTimeUtc() + ",B2|" + new DateTime(2031, 6, 30, 12, 0, 0).ToFileTimeUtc(),
                NovaCryptUtil.DecryptString(stored, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD));
        }

        [Fact]
        public void NoAnnouncementsEmptiesTheStoredValue()
        {
            File.WriteAllLines(dataFile, new[] { context + "|A1|2030-01-31T00:00:00|5|300" });
            Run();
            // After the first run stored A1, the data no longer holds any line of this context.
            File.WriteAllLines(dataFile, new[] { "other-context|X9|2030-01-31T00:00:00|5|300" });

            Run();

            // The value stays present but empty, so a run with nothing to store overwrites the
            // earlier announcements rather than keeping them.
            Assert.Equal("", StoredValue());
        }
    }
}
