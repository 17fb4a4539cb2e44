using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CryptUtil;
using Ops;
using Xunit;

namespace UpdateApplication.Tests
{
    /// <summary>
    /// The update check (MainWindow.LoadXML) and the check schedule (App.Application_Startup) live in
    /// WPF classes, which cannot run under Mono; this covers the part of the check that runs without
    /// them: the changelog address from the customization file, and the changelog's CRC, which decides
    /// whether the stored copy is replaced and parsed again.
    /// </summary>
    public class UpdateCheckTests
    {
        private const string Oem = "upd_test";

        [Fact]
        public void ChangelogIsReadAtTheCustomizationAddressAndItsCrcChangesOnlyWithTheData()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string data = Path.Combine(folder, "served.xml");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(UpdateCheckTests).Assembly.Location), "changelog.xml"), data);

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = UpdateServer.Program.Start(port, data);
            try
            {
                // The customization file as the update program reads it: UTF-16 "NCTM#01" + the encrypted lines.
                string lines = "CPN=Test\nCCU=1\nCCL=http://localhost:" + port + "/changelog/?key={0}&ver={1}\n";
                File.WriteAllText(Path.Combine(folder, Oem + ".ctm"),
                    "NCTM#01" + NovaCryptUtil.EncryptString(lines, NovaCryptUtil.FILE_ENCRYPTION_PASSWORD), Encoding.Unicode);

                // The address as LoadXML makes it: the sticker code (none without a licence) and the version.
                string url = string.Format(UtilOps.GetKey(Oem, "CCL", FileType.CTM, folder),
                    UtilOps.GetKey(Oem, "KLK", FileType.Blob, folder, false), "10_0_0");
                byte[] first = new WebClient().DownloadData(url);
                Assert.Equal(File.ReadAllBytes(data), first);

                // Unchanged data: the same CRC, so the stored copy is kept and not parsed again.
                Assert.Equal(UtilOps.ComputeCRC32(first), UtilOps.ComputeCRC32(new WebClient().DownloadData(url)));

                // A newer build added: another CRC, so the copy is replaced.
                File.WriteAllText(data, File.ReadAllText(data).Replace("<BUILDS>",
                    "<BUILDS><VERSION><DATE>01-06-2026</DATE><MAJORVER>10</MAJORVER><MINORVER>2</MINORVER><BUILD>1</BUILD></VERSION>"));
                Assert.NotEqual(UtilOps.ComputeCRC32(first), UtilOps.ComputeCRC32(new WebClient().DownloadData(url)));
            }
            finally
            {
                server.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
