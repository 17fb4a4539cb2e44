/*
 * Defines the WCF data contracts the service exchanges, covering licence records, presets and the
 * links between them, print-job monitoring rows, proxy and printer-profile settings, and stored
 * access/refresh token pairs. It also holds the part of WafService that keeps those token pairs in
 * a SQLite Tokens table, plus shared static lock objects and a use-HTTP setting that is handed
 * straight to Licensing. Each token method opens its own connection from DbManager, runs
 * parameterized SQL and closes the connection, so the methods share no state and need no call
 * order. SetPresetTokens and SaveTokens find the database by OEM id, while GetAllTokensCustomPath
 * reads a database at an explicit path. Its results can therefore be passed to SaveTokens to copy
 * tokens into an OEM database.
 */
namespace WAFServiceNamespace
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.ServiceModel;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Runtime.Serialization;

    using CryptUtil;
    using Ops;
    using ServiceClient.LogService;

    using Utils = ServiceClient.Utils;
    using System.ServiceModel.Description;
    using ServiceClient;

    #region Data classes
    /// <summary>
    /// Carries raw bytes together with a Size that travels as its own member. The serializer does
    /// not tie Size to Data.Length, so a receiver gets whatever value the sender set.
    /// </summary>
    [DataContract]
    public class Blob
    {
        [DataMember]
        public byte[] Data { get; set; }

        [DataMember]
        public long Size { get; set; }
    }

    /// <summary>
    /// Holds the full state of one licence slot. Every member is a DataMember, so the whole record
    /// round-trips between client and service.
    /// </summary>
    [DataContract]
    public class LicenceData
    {
        [DataMember]
        public string LicensedTo
        {
            get;
            set;
        }

        [DataMember]
        public bool Licensed
        {
            get;
            set;
        }

        [DataMember]
        public bool Disabled
        {
            get;
            set;
        }

        [DataMember]
        public int Changes
        {
            get;
            set;
        }

        [DataMember]
        public long Start
        {
            get;
            set;
        }

        [DataMember]
        public long Stop
        {
            get;
            set;
        }

        [DataMember]
        public string LicensedToAdditional
        {
            get; set;
        }

        [DataMember]
        public long LastOperation
        {
            get; set;
        }

        /// <summary>
        /// An enum field defaults to value 0, so a LicenceData that never had Connection set, or
        /// that arrives without it, reads as Direct rather than None.
        /// </summary>
        [DataMember]
        public ConnectionType Connection
        {
            get; set;
        }

        [DataMember]
        public int Timeslot
        {
            get; set;
        }

        [DataMember]
        public string MachineID
        {
            get; set;
        }

        [DataMember]
        public string FriendlyName
        {
            get; set;
        }

        [DataMember]
        public bool Modified
        {
            get; set;
        }

        [DataMember]
        public int Operations
        {
            get; set;
        }
    }

    /// <summary>
    /// Groups the licence slots with their expiration data. LicencesData is an auto-property, so it
    /// is null on a new instance until a caller assigns a collection.
    /// </summary>
    [DataContract]
    public class Licences
    {
        [DataMember]
        public int NtwType { get; set; }

        [DataMember]
        public Collection<LicenceData> LicencesData { get; set; }

        [DataMember]
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// These dates are nullable, so a missing start date stays null instead of becoming
        /// DateTime.MinValue like the non-nullable ExpirationDate.
        /// </summary>
        [DataMember]
        public DateTime? ManualActivationStartDate { get; set; }

        [DataMember]
        public DateTime? ReactivationStartDate { get; set; }

        [DataMember]
        public int Quantity { get; set; }


    }

    /// <summary>
    /// Carries only the LicensedTo, Start and Stop members that LicenceData also has, with the same
    /// names and types.
    /// </summary>
    [DataContract]
    public class ConcurentLicense
    {
        [DataMember]
        public string LicensedTo
        {
            get;
            set;
        }

        [DataMember]
        public long Start
        {
            get;
            set;
        }

        [DataMember]
        public long Stop
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The guids here are strings rather than Guid, so deserialization does not check their format.
    /// </summary>
    [DataContract]
    public class PrinterInfo
    {
        [DataMember]
        public string PrinterGuid
        {
            get;
            set;
        }

        [DataMember]
        public string ProfileGuid
        {
            get;
            set;
        }

        [DataMember]
        public string ProfileName
        {
            get;
            set;
        }

        [DataMember]
        public bool IsVisible
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Pairs a user with a component id in one request message.
    /// </summary>
    [DataContract]
    public class PresetsByUserRequest
    {
        [DataMember]
        public User User { get; set; }

        [DataMember]
        public Guid ComponentId { get; set; }
    }

    /// <summary>
    /// Members marked with EnumMember but no Value go on the wire by name. Renaming a member
    /// changes the messages. Reordering changes the integer values, including the 0 default, which
    /// is Direct.
    /// </summary>
    [DataContract]
    public enum ConnectionType
    {
        [EnumMemberAttribute]
        Direct,
        [EnumMemberAttribute]
        Network,
        [EnumMemberAttribute]
        Remote,
        [EnumMemberAttribute]
        RemoteNetwork,
        [EnumMemberAttribute]
        None
    };

    /// <summary>
    /// Serialized by member name, as with ConnectionType.
    /// </summary>
    [DataContract]
    public enum OwnerType
    {
        [EnumMemberAttribute]
        Machine,
        [EnumMemberAttribute]
        User
    }

    [DataContract]
    public enum StartDateType
    {
        [EnumMemberAttribute]
        ManualActivation,
        [EnumMemberAttribute]
        Reactivation
    }

    /// <summary>
    /// Both members are free-form strings, and this contract imposes no format on the parameters.
    /// </summary>
    [DataContract]
    public class SpecialOpInput
    {
        [DataMember]
        public string OperationName { get; set; }

        [DataMember]
        public string OperationParameters { get; set; }
    }

    /// <summary>
    /// Sends the old and new password together in one message.
    /// </summary>
    [DataContract]
    public class PasswordPair
    {
        [DataMember]
        public string OldPassword { get; set; }

        [DataMember]
        public string NewPassword { get; set; }
    }
    /// <summary>
    /// Collection keeps insertion order, so the guids arrive in the order the sender added them.
    /// The collection is null until assigned.
    /// </summary>
    [DataContract]
    public class GuidPath
    {
        [DataMember]
        public Collection<Guid> Guids { get; set; }
    }

    /// <summary>
    /// Identifies a user by Id, with Name and Domain sent as separate strings.
    /// </summary>
    [DataContract]
    public class User
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Domain { get; set; }
    }

    /// <summary>
    /// Full preset record, including its Data payload and an Owner guid. LastSave here is a
    /// DateTime, while CustomPreset carries it as a long.
    /// </summary>
    [DataContract]
    public class Preset
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid Owner { get; set; }

        [DataMember]
        public Guid TypeGuid { get; set; }

        [DataMember]
        public bool IsPrivate { get; set; }

        [DataMember]
        public bool IsProfile { get; set; }

        [DataMember]
        public bool IsTemporary { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public bool IsVendor { get; set; }

        [DataMember]
        public int Usage { get; set; }

        [DataMember]
        public DateTime LastSave { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Lighter preset summary without Owner, Usage, IsTemporary or Data, so a list of these is
    /// smaller than the same list of Preset.
    /// </summary>
    [DataContract]
    public class CustomPreset
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid TypeGuid { get; set; }

        [DataMember]
        public bool IsPrivate { get; set; }

        [DataMember]
        public bool IsProfile { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public bool IsVendor { get; set; }

        [DataMember]
        public long LastSave { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Each Link connects a ParentId to a ChildId and has its own LinkId, a ParentLinkId, a
    /// Semantic string and a Context guid.
    /// </summary>
    [DataContract]
    public class Link
    {
        [DataMember]
        public Guid LinkId { get; set; }

        [DataMember]
        public Guid ParentId { get; set; }

        [DataMember]
        public Guid ChildId { get; set; }

        [DataMember]
        public Guid ParentLinkId { get; set; }

        [DataMember]
        public string Semantic { get; set; }

        [DataMember]
        public Guid Context { get; set; }
    }

    /// <summary>
    /// Bundles one user's links and presets, so a receiver can rebuild the tree from Links together
    /// with Presets. Both collections are null until assigned.
    /// </summary>
    [DataContract]
    public class PresetTreeData
    {
        [DataMember]
        public User User { get; set; }
        [DataMember]
        public Collection<Link> Links { get; set; }
        [DataMember]
        public Collection<Preset> Presets { get; set; }
    }

    /// <summary>
    /// One print-job row. Its times and durations are plain longs, and this contract does not fix
    /// their units.
    /// </summary>
    [DataContract]
    public class MonitoringData
    {
        [DataMember]
        public int EntryIndex { get; set; }
        [DataMember]
        public string Job { get; set; }
        [DataMember]
        public string PrinterName { get; set; }
        [DataMember]
        public string Computer { get; set; }
        [DataMember]
        public string User { get; set; }
        [DataMember]
        public string DocName { get; set; }
        [DataMember]
        public long Start { get; set; }
        [DataMember]
        public long Stop { get; set; }
        [DataMember]
        public long JobDuration { get; set; }
        [DataMember]
        public string PDFPath { get; set; }
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public string ProfileName { get; set; }
        [DataMember]
        public int Location { get; set; }
        [DataMember]
        public int Page { get; set; }
        [DataMember]
        public string ExtraInfo { get; set; }
        [DataMember]
        public string ErrorNumber { get; set; }
        [DataMember]
        public string Domain { get; set; }
        [DataMember]
        public long StartPrinting { get; set; }
        [DataMember]
        public long StopPrinting { get; set; }
        [DataMember]
        public long PrintDuration { get; set; }
        [DataMember]
        public int Archived { get; set; }
        [DataMember]
        public string History { get; set; }
        [DataMember]
        public string PrinterID { get; set; }
        [DataMember]
        public ConnectionType Connection { get; set; }
    }

    /// <summary>
    /// History entry with an integer Id and start and stop values as longs.
    /// </summary>
    [DataContract]
    public class MonitoringHistoryData
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public long StartDate { get; set; }
        [DataMember]
        public long StopDate { get; set; }
    }

    /// <summary>
    /// Proxy settings sent as a single message, with the credentials in the same contract as server
    /// and port.
    /// </summary>
    [DataContract]
    public class ProxyData
    {
        [DataMember]
        public bool UseProxy { get; set; }
        [DataMember]
        public string Server { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public bool RequireAuthentication { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }
    }

    /// <summary>
    /// The bool? members let a sender leave a setting unspecified (null), which is distinct from an
    /// explicit false.
    /// </summary>
    [DataContract]
    public class PrinterProfilesData
    {
        [DataMember]
        public string PrinterGuid { get; set; }
        [DataMember]
        public bool? AllowPrivateProfiles { get; set; }
        [DataMember]
        public string ActiveProfile { get; set; }
        [DataMember]
        public bool? ShowSelectProfile { get; set; }
        [DataMember]
        public bool? AllowHideDialog { get; set; }
    }

    /// <summary>
    /// Uses public fields instead of properties. DataMember works on fields too, so these are
    /// serialized the same way.
    /// </summary>
    [DataContract]
    public class CRC32Data
    {
        [DataMember]
        public uint GUIArchive;
        [DataMember]
        public uint OEMArchive;
        [DataMember]
        public uint PrinterForms;
        [DataMember]
        public uint PrinterResolutions;
        [DataMember]
        public string DBHash;
        [DataMember]
        public string ClientPath;
    }

    /// <summary>
    /// Combines custom profiles, the default preset, per-printer profile info, printer data,
    /// optional telemetry and general settings in one reply. TelemetryData is a nullable
    /// KeyValuePair, so null means no pair was sent.
    /// </summary>
    [DataContract]
    public class AllPrintingData
    {
        [DataMember]
        public Collection<CustomPreset> CustomProfiles;
        [DataMember]
        public Preset DefaultPreset;
        [DataMember]
        public Collection<PrinterInfo> PrinterProfileInfo;
        [DataMember]
        public PrinterProfilesData PrinterData;
        [DataMember]
        public KeyValuePair<string, string>? TelemetryData;
        [DataMember]
        public GeneralSettings Settings;
    }

    /// <summary>
    /// Two global switches sent together.
    /// </summary>
    [DataContract]
    public class GeneralSettings
    {
        [DataMember]
        public bool HideVendorPresets { get; set; }

        [DataMember]
        public bool OpenInAdminMode { get; set; }
    }

    /// <summary>
    /// Mirrors one row of the Tokens table: a preset guid with its access and refresh tokens.
    /// </summary>
    [DataContract]
    public class TokenData
    {
        [DataMember]
        public Guid PresetGuid { get; set; }

        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public string RefreshToken { get; set; }
    }
    #endregion

    public partial class WafService : WAFServiceContract
    {
        /// <summary>
        /// Stores or overwrites the token pair for one preset in the OEM's database. Exceptions
        /// from opening or executing are not caught here, so they reach the caller.
        /// </summary>
        public void SetPresetTokens(string oemID, Guid presetGuid, string accessToken, string refreshToken)
        {
            // StackFrame(true) records the file and line of this call for the log entry. Without
            // debug symbols GetFileName returns null, and Path.GetFileName passes the null
            // through.
            Utils.WriteLog(
                LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()),
                new StackFrame(true).GetFileLineNumber(), "TRACE",
                "GetPresetTokens: Begining");

            // DbManager resolves the database from the OEM id. The using block disposes the
            // connection even if a later step throws.
            using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
            {
                conn.Open();

                Utils.WriteLog(
                    LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                    Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(), "TRACE",
                    "SetPresetTokens: After opening connection");

                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // insert or replace makes the write an upsert: if the row conflicts with an
                    // existing key, SQLite deletes the old row and inserts this one.
                    cmd.CommandText = "insert or replace into Tokens (PresetGuid, AccessToken, RefreshToken) values (@presetGuid, @accessToken, @refreshToken)";
                    // The guid is stored as text in the default "D" format, which Guid.Parse reads
                    // back in GetAllTokensCustomPath.
                    cmd.Parameters.AddWithValue("@presetGuid", presetGuid.ToString());
                    // Null tokens are written as empty strings, so a null passed in here reads
                    // back later as "".
                    cmd.Parameters.AddWithValue("@accessToken", accessToken ?? string.Empty);
                    cmd.Parameters.AddWithValue("@refreshToken", refreshToken ?? string.Empty);
                    cmd.ExecuteNonQuery();
                }

                conn.Close();
            }

            Utils.WriteLog(
                LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()),
                new StackFrame(true).GetFileLineNumber(),
                "TRACE",
                "GetPresetTokens: Ending");
        }

        /// <summary>
        /// Reads every token row from the database at dbPath. Errors are logged, not thrown. The
        /// result is null on a SQLiteException, and otherwise a collection that may be empty or
        /// hold only the rows read before a failure.
        /// </summary>
        public Collection<TokenData> GetAllTokensCustomPath(string dbPath)
        {
            Collection<TokenData> result = new Collection<TokenData>();

            Utils.WriteLog(
                LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()),
                new StackFrame(true).GetFileLineNumber(), "TRACE",
                "GetAllTokensCustomPath: Begining");

            try
            {
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    // One variable is reused for each row, but every row gets a new TokenData, so
                    // the entries in the collection stay distinct.
                    TokenData element = null;

                    conn.Open();

                    Utils.WriteLog(
                        LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                        Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                        new StackFrame(true).GetFileLineNumber(), "TRACE",
                        "GetAllTokensCustomPath: After opening connection");

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "select PresetGuid, AccessToken, RefreshToken from Tokens";

                        // The reader is not in a using block; the finally below is what closes it,
                        // whether the loop ends normally or by an exception.
                        SQLiteDataReader reader = cmd.ExecuteReader();

                        try
                        {
                            while (reader.Read())
                            {
                                // Guid.Parse throws a FormatException on text that is not a guid.
                                // The inner catch takes it and stops the loop, so rows read before
                                // the bad one stay in the result.
                                element = new TokenData
                                {
                                    PresetGuid = Guid.Parse(reader[0].ToString()),
                                    AccessToken = reader[1].ToString(),
                                    RefreshToken = reader[2].ToString()
                                };

                                result.Add(element);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged only, and execution goes on to close the
                            // connection and return the partial result.
                            Utils.WriteLog(
                                LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                                Utils.LogClient,
                                Path.GetFileName(new StackFrame(true).GetFileName()),
                                new StackFrame(true).GetFileLineNumber(), "ERROR",
                                "GetAllTokensCustomPath: Exception when reading presets: " + ex.Message);
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }

                    conn.Close();

                    Utils.WriteLog(
                        LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                        Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                        new StackFrame(true).GetFileLineNumber(),
                        "TRACE", "GetAllTokensCustomPath: Ending with return data");

                    // Returns from inside the using, so the connection is disposed after the
                    // return value is set.
                    return result;
                }
            }
            catch (SQLiteException ex)
            {
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(),
                    "ERROR",
                    "GetAllTokensCustomPath: SQLiteException : " + ex.Message);
                // Only a SQLiteException from opening the connection or running the query gives
                // null. Other exceptions fall through to return the collection.
                return null;
            }
            catch (Exception ex)
            {
                // Other exceptions, for example from creating the connection, are logged, and the
                // method then returns the collection built so far.
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(),
                    "ERROR",
                    "GetAllTokensCustomPathGetAllTokensCustomPath: Exception : " + ex.Message);
            }

            Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(),
                    "TRACE",
                    "GetAllPublicPresetsCustomPath: Ending with null return");

            // Reached only after a non-SQLite exception, so the result is empty or partly filled
            // rather than null.
            return result;
        }

        /// <summary>
        /// Inserts each token pair in the list into the OEM's database, one statement per pair. A
        /// null list makes the foreach throw a NullReferenceException before any row is written.
        /// </summary>
        public void SaveTokens(string oemID, List<TokenData> tokens)
        {
            Utils.WriteLog(
                LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()),
                new StackFrame(true).GetFileLineNumber(), "TRACE",
                "GetPresetTokens: Begining");

            using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
            {
                conn.Open();

                Utils.WriteLog(
                    LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                    Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(), "TRACE",
                    "SaveTokens: After opening connection");

                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    foreach (TokenData tokenData in tokens)
                    {
                        // The same command is reused on every pass, so its parameters are cleared
                        // first; otherwise each AddWithValue would add another parameter with the
                        // same name.
                        cmd.Parameters.Clear();
                        // A plain insert, unlike the insert or replace in SetPresetTokens, so an
                        // existing row is not overwritten. What happens on a clash depends on the
                        // Tokens table's constraints.
                        cmd.CommandText = "insert into Tokens (PresetGuid, AccessToken, RefreshToken) values (@presetGuid, @accessToken, @refreshToken)";
                        cmd.Parameters.AddWithValue("@presetGuid", tokenData.PresetGuid.ToString());
                        cmd.Parameters.AddWithValue("@accessToken", tokenData.AccessToken ?? string.Empty);
                        cmd.Parameters.AddWithValue("@refreshToken", tokenData.RefreshToken ?? string.Empty);
                        // No transaction is opened here, so SQLite commits each row on its own. If
                        // one insert fails, the rows before it stay stored and the exception goes
                        // to the caller.
                        cmd.ExecuteNonQuery();
                    }
                }

                conn.Close();
            }

            Utils.WriteLog(
                LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()),
                new StackFrame(true).GetFileLineNumber(),
                "TRACE",
                "GetPresetTokens: Ending");
        }

        /// <summary>
        /// These lock objects are static, so every WafService instance sees the same object, and
        /// any lock taken on one of them serializes that work across all service instances.
        /// </summary>
        public static object licensesLock = new object();
        public static object monitorLock = new object();
        public static object telemetryLock = new object();

        /// <summary>
        /// Delegates to Licensing and passes along the current log module, module id and enabled
        /// flag so the call can log under the same settings.
        /// </summary>
        public bool GetUseHttpSetting(string oemID)
        {
            return Licensing.GetUseHttpSetting(
                oemID,
                LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled
                );
        }

        /// <summary>
        /// Delegates to Licensing in the same way as GetUseHttpSetting, passing the new value
        /// together with the current log settings.
        /// </summary>
        public void SetUseHttpSetting(string oemID, bool useHttpConnection)
        {
            Licensing.SetUseHttpSetting(
                oemID,
                useHttpConnection,
                LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled
                );
        }
    }
}
