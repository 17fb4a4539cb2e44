/*
 * Serves per-OEM data files from a versioned folder under the common application data directory as
 * byte blobs, and computes checksums over them so a caller can compare a checksum before fetching
 * the full file. GetPrinterForms, GetPrinterResolutions and GetOEMLicArchive build their path from
 * the caller's oemID and printerGUID. CheckDataFilePath then rejects any path that resolves
 * outside the data folder, and every failure is logged and turned into a null blob, which the
 * checksum methods report as 0. ComputeCRC32 feeds the bytes to GetCheckSum in blocks of 1024,
 * passing each block's result into the next. The licensing methods forward to Licensing with the
 * logging settings, and GetLicencesData first seeds two vendor email presets and a tokens table
 * when the OEM database reports version "10.0" or "10,0".
 */
using Microsoft.Win32;
using Ops;
using ServiceClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using CryptUtil;
namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        #region Service Methods
        /// <summary>
        /// Returns the raw bytes of &lt;oemID&gt;\&lt;printerGUID&gt;.nps under the data folder, or
        /// null on any failure. A missing file, a path rejected by CheckDataFilePath and an invalid
        /// path character all end in the catch. The caller can't tell these cases apart from the
        /// return value; only the log shows which one happened.
        /// </summary>
        public Blob GetPrinterForms(string oemID, string printerGUID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPrinterForms: Begining");

            try
            {
                // The folder name ends in the entry assembly's major version, so a build with a
                // different major version reads a different data folder.
                string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\" + "novaPDF" + " " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
                // oemID and printerGUID are joined as given, so a value such as "..\\other" can
                // point out of the folder; the next line is what catches that.
                string fileNameAndPath = dataFolder + "\\" + oemID + "\\" + printerGUID + ".nps";
                // Must run before ReadAllBytes. It throws UnauthorizedAccessException for an
                // escaping path, and the catch below logs that and turns it into a null return.
                CheckDataFilePath(dataFolder, oemID, fileNameAndPath);
                return new Blob { Data = File.ReadAllBytes(fileNameAndPath) };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPrinterForms: Exception when reading data file - " + ex.Message);
            }

            // Reached only through the catch, since the success path has already returned.
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPrinterForms: Ending with null return");

            return null;
        }

        /// <summary>
        /// Same flow as GetPrinterForms, but reads the printer's .npr file, so the same
        /// null-on-any-failure rule holds.
        /// </summary>
        public Blob GetPrinterResolutions(string oemID, string printerGUID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPrinterResolutions: Begining");

            try
            {
                string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\" + "novaPDF" + " " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
                string fileNameAndPath = dataFolder + "\\" + oemID + "\\" + printerGUID + ".npr";
                CheckDataFilePath(dataFolder, oemID, fileNameAndPath);
                return new Blob { Data = File.ReadAllBytes(fileNameAndPath) };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPrinterResolutions: Exception when reading data file - " + ex.Message);
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPrinterResolutions: Ending with null return");

            return null;
        }

        /// <summary>
        /// Checks two levels separately: the OEM folder must lie within the data folder, and the
        /// file must lie within the OEM folder. Example: oemID "..\\x" makes oemFolder resolve to a
        /// sibling of the data folder, so the first test fails. printerGUID "..\\..\\y" passes the
        /// first test but resolves above the OEM folder, so the second test fails. In both cases an
        /// UnauthorizedAccessException is thrown; on success the method simply returns.
        /// </summary>
        private static void CheckDataFilePath(string dataFolder, string oemID, string fileNameAndPath)
        {
            // Built the same way the callers build their paths, so the check compares like with
            // like before IsInsideFolder resolves both.
            string oemFolder = dataFolder + "\\" + oemID;
            if (!IsInsideFolder(oemFolder, dataFolder) || !IsInsideFolder(fileNameAndPath, oemFolder))
            {
                throw new UnauthorizedAccessException("The requested file is outside the data folder.");
            }
        }

        /// <summary>
        /// Both paths go through Path.GetFullPath, so ".." segments and relative parts are resolved
        /// before the compare. Each side gets exactly one trailing separator. Without it,
        /// "...\oem1" would count as inside "...\oem10". A path equal to the folder itself also
        /// counts as inside. The compare ignores case, as Windows paths do.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sums the bytes in blocks of up to 1024 bytes, seeding each block with the previous
        /// block's result. Example: 2500 bytes give blocks of 1024, 1024 and 452. Exactly 1024
        /// bytes skip the loop, because 1024 &gt; 1024 is false, and go through the tail call as
        /// one block. An empty array makes no call and returns 0, the same value the checksum
        /// wrappers return for a missing file. A null array throws at fileBytes.Length, which is
        /// why the wrappers check their blob for null first.
        /// </summary>
        public uint ComputeCRC32(byte[] fileBytes)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeCRC32: Begining");

            int length = fileBytes.Length;
            uint crcValue = 0;
            int startIndex = 0;

            // Strictly greater, so the last block, whether full or partial, is always handled by
            // the if below.
            while (length > 1024)
            {
                crcValue = GetCheckSum(crcValue, fileBytes, startIndex, 1024);
                length -= 1024;
                startIndex += 1024;
            }
            if (length > 0)
            {
                crcValue = GetCheckSum(crcValue, fileBytes, startIndex, length);
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeCRC32: Ending with value " + crcValue.ToString());
            return crcValue;
        }

        /// <summary>
        /// Adds the block as 32-bit words read in machine byte order with BitConverter, then adds
        /// any leftover 1 to 3 bytes one at a time, letting the uint sum wrap. Each time the sum
        /// drops below its value after the previous addition, carryCounter goes up. That count is
        /// added once at the end and the total is bit-inverted. Example: bytes 01 00 00 00 05 with
        /// startCRC 0 on a little-endian machine give sum 1, then 6, with no carries, so the result
        /// is ~6 = 0xFFFFFFF9. Because the result is inverted, the next block starts from that
        /// inverted value.
        /// </summary>
        private uint GetCheckSum(uint startCRC, byte[] array, int startIndex, int count)
        {
            uint sum = startCRC;
            // num holds the sum after the previous addition; a smaller current sum means the last
            // addition wrapped past uint.MaxValue.
            uint num = 0;
            uint carryCounter = 0;

            // Needs at least four bytes left, since ToUInt32 reads four bytes starting at
            // startIndex.
            while (count > 3)
            {
                sum += BitConverter.ToUInt32(array, startIndex);
                startIndex += 4;
                count -= 4;
                if (sum < num)
                {
                    carryCounter++;
                }
                num = sum;
            }
            // Handles the remaining 1 to 3 bytes, each added as a value from 0 to 255.
            while (count > 0)
            {
                sum += array[startIndex];
                startIndex++;
                count--;
                if (sum < num)
                {
                    carryCounter++;
                }
                num = sum;
            }
            // Folds the counted wraps back into the sum in one addition, then inverts every bit.
            sum = sum + carryCounter;
            return ~sum;
        }

        /// <summary>
        /// Returns 0 when GetOEMArchive gives null, so 0 stands for both a missing archive and an
        /// empty one.
        /// </summary>
        public uint GetOEMArchiveCRC32(string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetOEMArchiveCRC32: Before ComputeCRC32 call");

            Blob archive = GetOEMArchive(oemID);
            if (archive != null)
            {
                return ComputeCRC32(archive.Data);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same pattern over GetOEMLicArchive. That method refreshes the zip through UtilOps before
        /// reading it, so every checksum request also runs that refresh.
        /// </summary>
        public uint GetOEMLicArchiveCRC32(string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetOEMArchiveCRC32: Before ComputeCRC32 call");

            Blob archive = GetOEMLicArchive(oemID);
            if (archive != null)
            {
                return ComputeCRC32(archive.Data);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds &lt;oemID&gt;\&lt;oemID&gt;Lic.zip under the data folder and returns its bytes.
        /// Any failure, including one from the update call, is logged at TRACE level and gives
        /// null.
        /// </summary>
        public Blob GetOEMLicArchive(string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetOEMLicArchive: Begining");

            try
            {
                string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\" + "novaPDF" + " " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
                string fileNameAndPath = dataFolder + "\\" + oemID + "\\" + oemID + "Lic.zip";
                // Runs before UtilOps.UpdateZipLicFile, so an oemID whose path is rejected never
                // reaches the update call.
                CheckDataFilePath(dataFolder, oemID, fileNameAndPath);
                UtilOps.UpdateZipLicFile(oemID, false);
                Blob licdata = new Blob();
                // The read comes after the update call, so the returned bytes are whatever the
                // file holds once that call returns.
                licdata.Data = File.ReadAllBytes(fileNameAndPath);

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetOEMLicArchive: Ending with return result");
                return licdata;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetOEMLicArchive: Exception when reading data: " + msg);
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetOEMLicArchive: Ending with null return");
            return null;
        }

        /// <summary>
        /// Pairs GetDBHash(oemId) as the key with the licence-archive checksum as the value. C#
        /// evaluates arguments left to right, so the hash is read before the zip is refreshed. A
        /// missing archive gives the value 0 rather than an error.
        /// </summary>
        public KeyValuePair<string, uint> GetOEMLicData(string oemId)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetOEMLicData: Begining");

            return new KeyValuePair<string, uint>(GetDBHash(oemId), GetOEMLicArchiveCRC32(oemId));
        }

        /// <summary>
        /// Any null blob from GetPrinterForms, whatever its cause, becomes 0.
        /// </summary>
        public uint GetPrinterFormsCRC32(string oemID, string printerGUID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPrinterFormsCRC32: Before ComputeCRC32 call");

            Blob forms = GetPrinterForms(oemID, printerGUID);
            if (forms == null)
            {
                return 0;
            }
            return ComputeCRC32(forms.Data);
        }

        /// <summary>
        /// Any null blob from GetPrinterResolutions, whatever its cause, becomes 0.
        /// </summary>
        public uint GetPrinterResolutionsCRC32(string oemID, string printerGUID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPrinterResolutionsCRC32: Before ComputeCRC32 call");

            Blob resolutions = GetPrinterResolutions(oemID, printerGUID);
            if (resolutions == null)
            {
                return 0;
            }
            return ComputeCRC32(resolutions.Data);
        }

        /// <summary>
        /// A null from GetGuiArchive gives 0; otherwise the result is the checksum of its bytes.
        /// </summary>
        public uint GetGUIArchiveCRC32()
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetGUIArchiveCRC32: Before ComputeCRC32 call");

            Blob archive = GetGuiArchive();
            return archive != null ? ComputeCRC32(archive.Data) : 0;
        }
        #endregion

        #region Licensing methods

        /// <summary>
        /// These wrappers pass LogRegistryMonitor's logging settings on to Licensing.
        /// SaveLicencesData, UpdateLicencesData, SetLicenceChange, ResetLicenceChange and
        /// GetLicencesData also pass licensesLock, and the other wrappers do not. The nullable
        /// result here comes straight from Licensing.
        /// </summary>
        public bool? IsTrialExpired(string oemID)
        {
            return Licensing.IsTrialExpired(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        public bool IsTrialDataAdded(string oemID)
        {
            return Licensing.IsTrialDataAdded(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        public string AddDefaultLicenseData(string oemID)
        {
            return Licensing.AddDefaultLicenseData(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, 10);
        }

        public string SaveLicencesData(string oemID, Licences licences, OwnerType ownerType)
        {
            return Licensing.SaveLicencesData(licensesLock, oemID, licences, ownerType, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        /// <summary>
        /// Writes the registry value only after the Licensing call returns, whatever its result
        /// string says. The stored timestamp is local time in the current culture's default format,
        /// encrypted before it is written. Any registry failure is swallowed by the empty catch, so
        /// the caller always gets retVal.
        /// </summary>
        public string UpdateLicencesData(string oemID, LicenceData licenceData, OwnerType ownerType)
        {
            string retVal = Licensing.UpdateLicencesData(licensesLock, oemID, licenceData, ownerType, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
            // Lives under HKEY_LOCAL_MACHINE and uses the same entry-assembly major version as the
            // data folder. Registry.SetValue creates the key if it is missing.
            string regPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Prilaria\" + "novaPDF" + " " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + @"\Licensing";
            try
            {
                Registry.SetValue(regPath, "Updated", NovaCryptUtil.EncryptString(DateTime.Now.ToString(), NovaCryptUtil.STRING_ENCRYPTION_PASSWORD));
            }
            catch { }
            return retVal;
        }

        public string DeleteReactivationStartDate(string oemID)
        {
            return Licensing.DeleteReactivationStartDate(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        public string AddStartDate(string oemID, string startDate, StartDateType startDateType)
        {
            return Licensing.AddStartDate(oemID, startDate, startDateType, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        public int SetLicenceChange(string oemID, OwnerType ownerType, List<LicenceData> owners, int allowedChanges)
        {
            return Licensing.SetLicenceChange(licensesLock, oemID, ownerType, owners, allowedChanges, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        public string ResetLicenceChange(string oemID)
        {
            return Licensing.ResetLicenceChange(licensesLock, oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        public bool IsUnlicensingAllowed(string oemID, OwnerType ownerType, int allowedChanges)
        {
            return Licensing.IsUnlicensingAllowed(oemID, ownerType, allowedChanges, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }

        /// <summary>
        /// productName defaults to the literal in the signature, and callers can pass another name.
        /// </summary>
        public int TryAddTrialData(string oemID, string productName = "novaPDF")
        {
            return Licensing.TryAddTrialData(oemID, productName, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, 10);
        }

        /// <summary>
        /// Every call first runs TryAddOAuthDefaults, which can write to the OEM database before
        /// this read. Its errors are logged inside it and do not stop the read.
        /// </summary>
        public Licences GetLicencesData(string oemID, OwnerType ownerType, string productName = "novaPDF", bool checkUsedLicenses = false)
        {
            TryAddOAuthDefaults(oemID);
            return Licensing.GetLicencesData(licensesLock, oemID, ownerType, productName, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, checkUsedLicenses);
        }

        /// <summary>
        /// Adds two vendor email presets and then a tokens table, but only when the database
        /// version string matches. The steps run in order: first preset, second preset, then
        /// AddTokensTable with "10.1". An exception at any step skips the remaining steps and is
        /// logged as ERROR.
        /// </summary>
        private void TryAddOAuthDefaults(string oemID)
        {
            string version = "10.0";
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAddOAuthDefaults: Begining");

            try
            {
                // version starts at "10.0", so if GetDBVersion throws, the method still goes on to
                // add the defaults.
                version = GetDBVersion(oemID);
            }
            catch (Exception x) {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAddOAuthDefaults: error getting db version" + x.ToString());
            }

            // Only these two exact strings lead to adding; any other value is only logged.
            if (version == "10.0" || version == "10,0")
            {
                try
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAddOAuthDefaults: before creating preset *EMAILOAUTHN-New");
                    // The first vendor preset is marked as default both on the object and in its
                    // XML's IsDefault. The Id and Name inside the XML repeat the object's Id and
                    // Name.
                    Preset preset = new Preset
                    {
                        Id = new Guid(@"abe5589e37c6433f93595eb6a0d93629"),
                        Owner = new Guid(@"e631aa7dd6bb489c8f25cfdb1b4fd367"),
                        TypeGuid = new Guid(@"24b5c88421b84825a400f9e3e3c969b0"),
                        IsProfile = false,
                        IsPrivate = false,
                        IsTemporary = false,
                        Data = @"<?xml version=""1.0"" encoding=""utf-16""?><EmailOAuthPreset xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""><IsRoot>false</IsRoot><IsPrivate>false</IsPrivate><IsTemporary>false</IsTemporary><IsDefault>true</IsDefault><Creator>Vendor</Creator><Metadata><Name>*EMAILOAUTHN-New</Name><Description /><Author /></Metadata><Id>abe5589e37c6433f93595eb6a0d93629</Id><Component>24b5c884-21b8-4825-a400-f9e3e3c969b0</Component><LastSaved>0001-01-01T00:00:00</LastSaved><Compress>false</Compress><ChangeExtension>false</ChangeExtension><AttachPDF>true</AttachPDF><AttachOtherFiles>false</AttachOtherFiles><OtherFiles /><Subject /><Body /><ExtensionText>txt</ExtensionText><ToAddress /><CCAddress /><BCCAddress /><PasswordProtection>false</PasswordProtection><ZipPassword /><SendAsText>true</SendAsText><AccountName /><AccountImageURL /><AccountType>DifferentAccountReuse</AccountType><OAuthEmail>Gmail</OAuthEmail><ReuseAccount>true</ReuseAccount></EmailOAuthPreset>",
                        Name = @"*EMAILOAUTHN-New",
                        Usage = PresetUsage.ReadWriteByOwner,
                        IsDefault = true,
                        IsVendor = true
                    };
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAddOAuthDefaults: after creating preset *EMAILOAUTHN-New");

                    AddPreset(preset, oemID);

                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAddOAuthDefaults: after adding preset *EMAILOAUTHN-New");

                    // The second preset shares Owner and TypeGuid with the first but is not the
                    // default, and its XML carries a description and an author.
                    preset = new Preset
                    {
                        Id = new Guid(@"1d767c59f4a04556a6dd63d01b793f6b"),
                        Owner = new Guid(@"e631aa7dd6bb489c8f25cfdb1b4fd367"),
                        TypeGuid = new Guid(@"24b5c88421b84825a400f9e3e3c969b0"),
                        IsProfile = false,
                        IsPrivate = false,
                        IsTemporary = false,
                        Data = @"<?xml version=""1.0"" encoding=""utf-16""?><EmailOAuthPreset xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""><IsRoot>false</IsRoot><IsPrivate>false</IsPrivate><IsTemporary>false</IsTemporary><IsDefault>false</IsDefault><Creator>Vendor</Creator><Metadata><Name>*EMAILOAUTHN-File</Name><Description>*EMAILOAUTHD-File</Description><Author>Prilaria</Author></Metadata><Id>1d767c59f4a04556a6dd63d01b793f6b</Id><Component>24b5c884-21b8-4825-a400-f9e3e3c969b0</Component><LastSaved>0001-01-01T00:00:00</LastSaved><Compress>false</Compress><ChangeExtension>false</ChangeExtension><AttachPDF>true</AttachPDF><AttachOtherFiles>false</AttachOtherFiles><OtherFiles /><Subject /><Body /><ExtensionText>txt</ExtensionText><ToAddress /><CCAddress /><BCCAddress /><PasswordProtection>false</PasswordProtection><ZipPassword /><SendAsText>true</SendAsText><AccountName /><AccountImageURL /><AccountType>DifferentAccountReuse</AccountType><OAuthEmail>Gmail</OAuthEmail><ReuseAccount>true</ReuseAccount></EmailOAuthPreset>",
                        Name = @"*EMAILOAUTHN-File",
                        Usage = PresetUsage.ReadWriteByOwner,
                        IsDefault = false,
                        IsVendor = true
                    };

                    AddPreset(preset, oemID);

                    // Runs only after both AddPreset calls succeed. Because GetLicencesData calls
                    // this method every time, all three calls run again on each call while the
                    // version still reads "10.0".
                    AddTokensTable(oemID, "10.1");
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "TryAddOAuthDefaults: error adding defaults " + ex.ToString());
                }
            }

            else
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "TryAddOAuthDefaults: failed comparison " + version);
            }
        }
        #endregion

        #region Concurrent licenses
        /// <summary>
        /// Returns the rows whose Stop is later than now. No matching rows give an empty
        /// collection, while a failure to open or query gives null. A failure while reading rows is
        /// caught inside, so the rows read before it are still returned.
        /// </summary>
        public Collection<ConcurentLicense> GetConcurentLicencesData(string oemID, OwnerType ownerType)
        {
            Collection<ConcurentLicense> concurentData = new Collection<ConcurentLicense>();
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetConcurentLicencesData: Begining");

            try
            {
                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    // Machine picks the machine table and column, and every other OwnerType picks
                    // the user ones. Table and column names come only from these fixed literals;
                    // Stop is the only value passed as a parameter.
                    string tableName = ownerType == OwnerType.Machine ? "LicenseConcurentInfo" : "LicenseUserConcurentInfo";
                    string columnName = ownerType == OwnerType.Machine ? "Machine" : "User";
                    conn.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetConcurentLicencesData: after opening connection");
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetConcurentLicencesData: Before reading data");
                        cmd.CommandText = "select " + columnName + ",Start,Stop from " + tableName + " where Stop>@stop";
                        // Now as the count of 100-nanosecond intervals returned by ToFileTimeUtc,
                        // passed as a decimal string. Stop values must use the same scale for the
                        // comparison to mean anything.
                        cmd.Parameters.AddWithValue("@stop", DateTime.UtcNow.ToFileTimeUtc().ToString());
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            try
                            {
                                while (reader.Read())
                                {
                                    // Each column goes through ToString and then Convert.ToInt64,
                                    // so Start and Stop must hold integer text or integers. A NULL
                                    // or non-numeric value throws, which ends the loop.
                                    concurentData.Add(new ConcurentLicense { LicensedTo = (reader[0]).ToString(), Start = Convert.ToInt64(reader[1].ToString()), Stop = Convert.ToInt64(reader[2].ToString()) });
                                }
                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetConcurentLicencesData: Exception : " + ex.Message);
                            }
                            finally
                            {
                                reader.Close();
                            }
                        }
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetConcurentLicencesData: after reading all data");
                    }
                    conn.Close();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetConcurentLicencesData: after closing connection");
                }

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetConcurentLicencesData: Before returning with " + concurentData.Count.ToString() + " concurrent licences");
                return concurentData;
            }
            catch (Exception ex2)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetConcurentLicencesData: Exception and ending with null return : " + ex2.Message);
                return null;
            }
        }

        /// <summary>
        /// Wraps one owner name in a single-item list and hands it to SaveConcurentLicenseList with
        /// the same count and seconds, so both entry points share one save path.
        /// </summary>
        public bool SaveConcurentLicense(string oemID, OwnerType ownerType, string ownerName, int licencesCount, double seconds)
        {
            return SaveConcurentLicenseList(oemID, ownerType, new List<LicenceData> { new LicenceData { LicensedTo = ownerName } }, licencesCount, seconds);
        }
#endregion
    }
}
