using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CryptUtil;
using Microsoft.Win32;
using Ops;
using Xunit;

namespace UpdateApplication.Tests
{
    /// <summary>
    /// The update check (MainWindow.LoadXML) and the check schedule (App.Application_Startup) live in
    /// WPF classes, which cannot run under Mono; this covers the part of the check that runs without
    /// them: the changelog address from the customization file, the changelog's CRC, which decides
    /// whether the stored copy is replaced and parsed again, and the key of the last check's date.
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

        [Fact]
        public void DateOfACheckIsReadBackUnderTheKeyOfTheOemsProduct()
        {
            // LoadXML writes UpdatedDate after a good check under the key the schedule reads, for an
            // OEM with its own product name (the .ctm's CPN) as for the doPdf OEM under novaPDF's.
            string key = UpdateRegistry.UserKey("Acme PDF", "10", Oem);
            Assert.Equal(@"SOFTWARE\Prilaria\Acme PDF 10\" + Oem, key);
            Assert.Equal(@"SOFTWARE\Prilaria\novaPDF 10\doPdf10_Prilaria", UpdateRegistry.UserKey("doPDF", "10", "doPdf10_Prilaria"));

            long now = DateTime.Now.ToFileTimeUtc();
            Registry.SetValue(@"HKEY_CURRENT_USER\" + key, "UpdatedDate", now.ToString(), RegistryValueKind.String);
            try
            {
                Assert.Equal(now, Convert.ToInt64(Registry.CurrentUser.OpenSubKey(key).GetValue("UpdatedDate").ToString()));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Prilaria\Acme PDF 10");
            }
        }
    }
}
