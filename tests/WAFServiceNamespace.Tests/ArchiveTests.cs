/*
 * Writes archive and printer files into a freshly emptied OEM data folder and checks three things:
 * that WafService returns their bytes and checksums, that it gives null or zero when they are
 * absent, and that it refuses a name leading out of the folder. Each test instance gets the
 * TestArchives databases recreated by Installation.Fresh and its own WafService.
 */
using System;
using System.Configuration;
using System.IO;
using Xunit;

namespace WAFServiceNamespace.Tests
{
    public class ArchiveTests
    {
        private readonly string Oem = Installation.Fresh("Archives");
        private readonly WafService service = new WafService();

        /// <summary>
        /// The OEM's data folder, empty, where the installer puts its archive and printer files:
        /// ProgramData/Prilaria/, then the product folder named as the databases' one, then the OEM.
        /// </summary>
        private string DataFolder()
        {
            // The product folder is the name two levels above the file Create returns; for
            // /a/P/TestArchives/db.prf that is P.
            string product = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(CreateDatabases.Program.Create(Oem))));
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prilaria", product, Oem);
            // The folder is deleted and recreated so that files from an earlier test do not leak
            // in.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void ArchivesAndPrinterFilesComeWithTheirChecksums()
        {
            string folder = DataFolder();
            // The contents are distinct so every checksum differs, and a swapped field in
            // CRC32Data would fail.
            byte[] archive = { 1, 2, 3, 4, 5 }, forms = { 6, 7 }, resolutions = { 8 }, gui = { 9, 10, 11 };
            File.WriteAllBytes(Path.Combine(folder, Oem + ".zip"), archive);
            File.WriteAllBytes(Path.Combine(folder, "printer1.nps"), forms);
            File.WriteAllBytes(Path.Combine(folder, "printer1.npr"), resolutions);
            // The interface archive sits beside the service assembly under the gui_path setting,
            // outside the OEM folder, so it is removed in finally.
            string guiPath = Path.Combine(Path.GetDirectoryName(typeof(WafService).Assembly.Location), ConfigurationManager.AppSettings["gui_path"]);
            File.WriteAllBytes(guiPath, gui);
            try
            {
                Assert.Equal(archive, service.GetOEMArchive(Oem).Data);
                Assert.Equal(forms, service.GetPrinterForms(Oem, "printer1").Data);
                Assert.Equal(resolutions, service.GetPrinterResolutions(Oem, "printer1").Data);
                Assert.Equal(gui, service.GetGuiArchive().Data);
                CRC32Data checksums = service.GetAllCRC32Data(Oem, "printer1");
                // Both arrays follow CRC32Data's field order: interface, OEM archive, forms,
                // resolutions.
                Assert.Equal(new[] { service.ComputeCRC32(gui), service.ComputeCRC32(archive), service.ComputeCRC32(forms), service.ComputeCRC32(resolutions) },
                    new[] { checksums.GUIArchive, checksums.OEMArchive, checksums.PrinterForms, checksums.PrinterResolutions });
                Assert.Equal(service.GetDBHash(Oem), checksums.DBHash);
            }
            finally
            {
                File.Delete(guiPath);
            }
        }

        [Fact]
        public void MissingArchivesGiveNoData()
        {
            DataFolder();

            // No interface archive is shipped, and the licence archive holds the maker's licence
            // files, which this installation lacks.
            Assert.Equal(0u, service.GetGUIArchiveCRC32());
            Assert.Null(service.GetOEMArchive(Oem));
            Assert.Null(service.GetOEMLicArchive(Oem));
            Assert.Equal(0u, service.GetOEMLicData(Oem).Value);
        }

        [Fact]
        public void FilesOutsideTheOemFolderAreRefused()
        {
            string folder = DataFolder();
            // This file lies in the product folder, one level above the OEM's folder.
            File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(folder), "other.nps"), new byte[] { 1 });

            Assert.Null(service.GetPrinterForms(Oem, @"..\other"));
        }

        /// <summary>
        /// The eight bytes are taken as two little-endian 32-bit words, 0xFFFFFFFF and 2.
        /// </summary>
        [Fact]
        public void ChecksumFoldsTheCarriesBackIn()
        {
            // 0xFFFFFFFF + 2 wraps to 1, the carry makes it 2, and the complement is 0xFFFFFFFD.
            Assert.Equal(0xFFFFFFFDu, service.ComputeCRC32(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 2, 0, 0, 0 }));
        }
    }
}
