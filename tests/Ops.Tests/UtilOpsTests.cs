/*
 * Lays out an OEM's customization, licence and activation files in a per-product folder under
 * common application data, then reads keys back through UtilOps. Each file is written as UTF-16.
 * Signed builds the signed layout: a header, the Base64 of the UTF-8 body, then a signature line.
 * The tests check which file kinds a key is read from and that files lacking a valid header or
 * signature give empty strings. Others cover the licence copy, the once-a-day registry check,
 * CRC-32 and SHA-1. Dispose deletes the folder and the product's key under HKLM.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using CryptUtil;
using Microsoft.Win32;
using Xunit;

namespace Ops.Tests
{
    /// <summary>Writes an OEM's installation files the way an installation lays them out and reads them back through UtilOps.</summary>
    public class UtilOpsTests : IDisposable
    {
        private const string Oem = "OpsTestOem";
        /// <summary>
        /// The folder name includes the entry assembly's major version, so it matches the folder
        /// UtilOps resolves for this process when no path is passed.
        /// </summary>
        private readonly string product = "OpsTests " + Assembly.GetEntryAssembly().GetName().Version.Major;
        private readonly string productFolder;
        private readonly string oemFolder;

        public UtilOpsTests()
        {
            productFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prilaria", product);
            oemFolder = Path.Combine(productFolder, Oem);
            Directory.CreateDirectory(oemFolder);
        }

        public void Dispose()
        {
            Directory.Delete(productFolder, true);
            // Passing false keeps DeleteSubKeyTree from throwing when no test created the key.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Prilaria\" + product, false);
        }

        private void Write(string extension, string text)
        {
            File.WriteAllText(Path.Combine(oemFolder, Oem + extension), text, Encoding.Unicode);
        }

        private static string Signed(string body, string signature)
        {
            return UtilOps.SIGNED_START_NUMBER + Convert.ToBase64String(Encoding.UTF8.GetBytes(body)) + "\r\n" + signature + "\r\n";
        }

        [Fact]
        public void CustomizationKeysAreReadOnlyForTheCustomizationKind()
        {
            // The customization file is its header followed by the encrypted body, with keys as
            // name=value lines. The line starting with ';' yields no KST, so that key reads empty.
            // Only the CTM kind reads this file; the default kind and Settings give "".
            Write(".ctm", UtilOps.CTM_START_NUMBER + NovaCryptUtil.EncryptString("CPN=Suite\nKLG=de\n; KST=1", NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));

            Assert.Equal("de", UtilOps.GetKey(Oem, "KLG", FileType.CTM));
            Assert.Equal("Suite", UtilOps.GetKey(Oem, "CPN", FileType.CTM, oemFolder, false));
            Assert.Equal("", UtilOps.GetKey(Oem, "KST", FileType.CTM));
            Assert.Equal("", UtilOps.GetKey(Oem, "KLG"));
            Assert.Equal("", UtilOps.GetKey(Oem, "KLG", FileType.Settings, null, false));
        }

        [Fact]
        public void CustomizationWithoutItsHeaderGivesNothing()
        {
            // Without CTM_START_NUMBER in front, the whole body is ignored.
            Write(".ctm", NovaCryptUtil.EncryptString("KLG=de", NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));

            Assert.Equal("", UtilOps.GetKey(Oem, "KLG", FileType.CTM));
        }

        /// <summary>
        /// The signature is 128 zero bytes and no public key decodes. Every key from the signed
        /// licence and activation files then reads empty for every file kind, and both validity
        /// checks are false. HasFile still reports the Key kind present.
        /// </summary>
        [Fact]
        public void SignedFilesNotSignedByTheMakerGiveNoKey()
        {
            string licence = "[Info]\nKLK=AB12-3456\nKPV=10\nKMI=" + Oem + "\nKTR=0\nKOV=0\n[List]\npdfMonitor=1";
            Write(".lic", Signed(licence, Convert.ToBase64String(new byte[128])));
            Write(".act", Signed("StickerCode=AB12-3456\nActivateBefore=1\nRegistrationFirstName=Ann", Convert.ToBase64String(new byte[128])));

            Assert.Null(Cryptography.DecodeRSAPublicKey());
            Assert.True(UtilOps.HasFile(Oem, FileType.Key));
            foreach (FileType kind in Enum.GetValues(typeof(FileType)))
            {
                Assert.Equal("", UtilOps.GetKey(Oem, "KPV", kind, null, false));
                Assert.Equal("", UtilOps.GetKey(Oem, "pdfMonitor", kind));
                Assert.Equal("", UtilOps.GetKey(Oem, "RegistrationFirstName", kind));
            }
            Assert.Equal("", UtilOps.GetKeyFromCustomPath("KLK", Path.Combine(oemFolder, Oem + ".lic")));
            Assert.False(UtilOps.ValidActivationLicense(Oem));
            Assert.False(UtilOps.ValidBlackListLicense(Oem, null));
        }

        [Fact]
        public void UnsignedOrTamperedLicenceIsRefused()
        {
            // Three licence shapes each give "": plain text with no header, a signed body whose
            // signature is not Base64, and a body behind a different header.
            Write(".lic", "KPV=10\r\nKMI=" + Oem + "\r\n");
            Assert.Equal("", UtilOps.GetKey(Oem, "KPV"));

            Write(".lic", Signed("KPV=10", "not a signature"));
            Assert.Equal("", UtilOps.GetKey(Oem, "KPV", FileType.Manifest));

            Write(".lic", "SLIC#02" + Convert.ToBase64String(Encoding.UTF8.GetBytes("KPV=10")) + "\r\n" + Convert.ToBase64String(new byte[128]));
            Assert.Equal("", UtilOps.GetKey(Oem, "KPV", FileType.NoFile, oemFolder, false));
            Assert.False(UtilOps.ValidBlackListLicense(Oem, oemFolder));
        }

        /// <summary>
        /// TryCopyLicFile copies &lt;oem&gt;.lic from the application base folder to the path
        /// GetFilePath gives for the License kind. The finally block removes the source even when
        /// the assertion fails.
        /// </summary>
        [Fact]
        public void LicenceBesideTheProgramsIsCopiedIntoTheFolderItsReadersRead()
        {
            // The callers pass the .ctm's product name (CPN), here another than the data folder's.
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Oem + ".lic");
            File.WriteAllText(source, "installed", Encoding.Unicode);
            try
            {
                UtilOps.TryCopyLicFile("Acme PDF", Oem);
                Assert.Equal("installed", File.ReadAllText(UtilOps.GetFilePath(Oem, FileType.License), Encoding.Unicode));
            }
            finally
            {
                File.Delete(source);
            }
        }

        [Fact]
        public void DidCheckTodayComparesTheStoredDateWithToday()
        {
            // Only today's file time encrypted with the file key counts as checked today. No
            // value, yesterday's value or an unencrypted value for today all give false.
            Assert.False(UtilOps.DidCheckToday("OpsTestCheck"));

            UtilOps.AddRegistryInfo("OpsTestCheck", NovaCryptUtil.EncryptString(DateTime.Now.AddDays(-1).ToFileTimeUtc().ToString(), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));
            Assert.False(UtilOps.DidCheckToday("OpsTestCheck"));

            UtilOps.AddRegistryInfo("OpsTestCheck", DateTime.Now.ToFileTimeUtc().ToString());
            Assert.False(UtilOps.DidCheckToday("OpsTestCheck"));

            UtilOps.AddRegistryInfo("OpsTestCheck", NovaCryptUtil.EncryptString(DateTime.Now.ToFileTimeUtc().ToString(), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));
            Assert.True(UtilOps.DidCheckToday("OpsTestCheck"));
        }

        [Fact]
        public void ComputeCRC32IsTheZipChecksum()
        {
            // 0xCBF43926 is the standard CRC-32 check value for "123456789", and empty input gives
            // 0.
            Assert.Equal(0xCBF43926u, UtilOps.ComputeCRC32(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(0u, UtilOps.ComputeCRC32(new byte[0]));
        }

        [Fact]
        public void SHA1HashIsLowerCaseHexOfUtf8()
        {
            // These are the standard SHA-1 results for "abc" and for the empty string, written as
            // lower-case hex.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Cryptography.SHA1Hash("abc"));
            Assert.Equal("da39a3ee5e6b4b0d3255bfef95601890afd80709", Cryptography.SHA1Hash(string.Empty));
        }
    }
}
