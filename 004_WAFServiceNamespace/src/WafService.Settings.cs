/*
 * Partial WafService operations that read and write settings in a per-OEM SQLite database opened
 * through DbManager, read and write a client path under HKEY_LOCAL_MACHINE, and pass licensing,
 * proxy and telemetry calls on to Licensing with the current logging switches. Each database
 * method opens its own connection, runs its queries and closes it, except GetUserId, which opens
 * and closes a connection its caller supplies. GetAllCRC32Data and GetAllPrintingData call several
 * lookups in a fixed order and return whatever they filled before any failure. licensesLock is
 * shared by GetDBHash and the trial-quantity read, and telemetryLock by the telemetry calls.
 * GetPresetTokens reads the Tokens table that AddTokensTable creates, so that upgrade has to run
 * against a database first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using WAFServicePlugin;
using Microsoft.Win32;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.Data.SQLite;
using System.Reflection;
using System.Runtime;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace WAFServiceNamespace
{
        public partial class WafService : WAFServiceContract
        {
            /// <summary>
            /// Finds the PKGuid of the User row whose Name and Domain both equal the arguments, and
            /// returns Guid.Empty when no row matches or when any step throws. The caller owns the
            /// connection but passes it in closed: it is opened here and closed before returning on
            /// every path, including after a failure.
            /// </summary>
            private Guid GetUserId(SQLiteConnection conn, String name, String domain)
            {
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetUserId(SQLiteConnection conn, string name, string domain): Begining getting ID for user with name " + name + " and domain " + domain);
                // Null and non-null arguments are logged apart, so the trace shows which of name
                // or domain was missing.
                if (name == null)
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetUserId(SQLiteConnection conn, string name, string domain): Username is null");
                else
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
               Path.GetFileName(new StackFrame(true).GetFileName()),
               (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetUserId(SQLiteConnection conn, string name, string domain): Username is " + name);

                if (domain == null)
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetUserId(SQLiteConnection conn, string name, string domain): Domain is null");
                else
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetUserId(SQLiteConnection conn, string name, string domain): Domain is " + domain);

                #endregion
                // Guid.Empty is the result for not found, parse failure and connection failure
                // alike, so callers cannot tell these cases apart.
                Guid ret = Guid.Empty;
                try
                {
                    conn.Open();
                    #region trace

                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                       (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetUserId: After opening connection");

                    #endregion
                    // The parameters are bound when the command executes, so adding them before
                    // setting CommandText works as well.
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.Parameters.AddWithValue("@name", name);
                        cmd.Parameters.AddWithValue("@domain", domain);

                        cmd.CommandText = "select PKGuid from User where Name=@name and Domain=@domain";
                        SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                        try
                        {
                            // Only the first row is read, so if several users share a name and
                            // domain the first row the query returns wins.
                            if (sqlite_datareader.HasRows)
                            {
                                sqlite_datareader.Read();
                                // The column is read as text and parsed, so a stored value that is
                                // not a GUID throws FormatException, which the catch below logs
                                // while ret stays Guid.Empty.
                                ret = Guid.Parse(sqlite_datareader[0].ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                     Path.GetFileName(new StackFrame(true).GetFileName()),
                      (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetUserId: Exception: " + ex.Message);
                        }
                        finally
                        {
                            // Closes the reader on both the success path and the parse-failure
                            // path, before the connection is closed further down.
                            sqlite_datareader.Close();
                        }
                    }
                }
                catch { }

                // Reached after success and also after the empty catch above swallows a failure to
                // open or query, so the connection is always left closed.
                conn.Close();
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetUserId: Ending with return value: " + ret.ToString());

                #endregion

                return ret;
            }



            /// <summary>
            /// Returns the Value of the DBVersion row in dbinfo for the given OEM database, or null
            /// when that row does not exist. Nothing is caught here, so an open or query failure
            /// reaches the caller.
            /// </summary>
            public String GetDBVersion(String oemID)
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDBVersion: Begining");
                String version = null;
                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    conn.Open();
                    #region trace

                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                        (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDBVersion: After opening connection");

                    #endregion
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "select value from dbinfo where pkname='DBVersion' limit 1";
                        SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                        if (sqlite_datareader.HasRows)
                        {
                            sqlite_datareader.Read();
                            // A NULL Value comes back as DBNull, whose ToString is an empty
                            // string, so the caller gets "" rather than null in that case.
                            version = sqlite_datareader[0].ToString();
                        }
                        sqlite_datareader.Close();

                    }
                    conn.Close();
                }
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDBVersion: Ending with result " + version);

                #endregion
                return version;
            }


            /// <summary>
            /// Schema upgrade that creates the Tokens table if it is absent and writes the given
            /// version into the DBVersion row, both in one transaction. Errors are logged and not
            /// rethrown, so the caller receives no signal of failure.
            /// </summary>
            private void AddTokensTable(string oemID, string version)
            {
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "AddTokensTable: Start");

                #endregion
                try
                {

                    using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                    {
                        conn.Open();
                        #region trace

                        ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                            Path.GetFileName(new StackFrame(true).GetFileName()),
                            (new StackFrame(true)).GetFileLineNumber(), "TRACE", "AddTokensTable: After opening connection");

                        #endregion
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            // Both statements run in this transaction, so either the table exists
                            // and the version is stamped, or neither change is kept.
                            SQLiteTransaction transaction = conn.BeginTransaction();
                            cmd.Connection = conn;
                            // The transaction has to be set on the command explicitly so that both
                            // statements below run inside it.
                            cmd.Transaction = transaction;
                            try
                            {
                                // PresetGuid is the primary key, so each preset holds at most one
                                // access/refresh token pair. IF NOT EXISTS makes a repeated run
                                // leave an existing table and its rows as they are.
                                cmd.CommandText = "CREATE TABLE IF NOT EXISTS Tokens(PresetGuid nvarchar(50) PRIMARY KEY, AccessToken nvarchar(2048), RefreshToken nvarchar(2048));";
                                cmd.ExecuteNonQuery();

                                // The parameter is added only after the CREATE statement, which
                                // takes none, has already run.
                                cmd.Parameters.AddWithValue("@version", version);
                                // UPDATE changes only an existing DBVersion row; if the row is
                                // missing, no version is written and no error is raised. SQLite
                                // names are case-insensitive, so DBInfo here is the same table as
                                // dbinfo elsewhere.
                                cmd.CommandText = "UPDATE DBInfo SET Value=@version WHERE PKName='DBVersion'";
                                cmd.ExecuteNonQuery();
                                transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                                    Path.GetFileName(new StackFrame(true).GetFileName()),
                                    (new StackFrame(true)).GetFileLineNumber(), "ERROR", "AddTokensTable: error transaction " + ex.Message);
                                // Undoes the table creation as well, so a failed version update
                                // leaves the schema unchanged.
                                transaction.Rollback();
                            }

                        }
                        conn.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the transaction, such as opening the connection or
                    // beginning the transaction.
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                        (new StackFrame(true)).GetFileLineNumber(), "ERROR", "AddTokensTable: error  " + ex.Message);
                }
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "AddTokensTable: end with success");

                #endregion
            }

            /// <summary>
            /// Reads the DBVersion value from a database file at an arbitrary path rather than one
            /// chosen by OEM ID. Unlike GetDBVersion, any exception is swallowed and null is
            /// returned.
            /// </summary>
            public String GetDBVersionCustomPath(string dbPath)
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDBVersionCustom: Begining");
                String version = null;
                try
                {
                    // CreateCustomPathConnection takes the file path directly, so it can read a
                    // database other than the service's own, for example one being imported.
                    using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                    {
                        conn.Open();
                        #region trace

                        ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                            Path.GetFileName(new StackFrame(true).GetFileName()),
                            (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDBVersionCustomPath: After opening connection");

                        #endregion
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "select value from dbinfo where pkname='DBVersion' limit 1";
                            SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                            if (sqlite_datareader.HasRows)
                            {
                                sqlite_datareader.Read();
                                version = sqlite_datareader[0].ToString();
                            }
                            sqlite_datareader.Close();

                        }
                        conn.Close();
                    }
                }
                catch (Exception e)
                {
                    String message = e.Message;
                }
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDBVersionCustom: Ending with result " + version);

                #endregion
                return version;
            }



            /// <summary>
            /// Thin passthrough: the proxy settings are read by Licensing, with the current logging
            /// switches supplied.
            /// </summary>
            public ProxyData GetProxySettings(String oemID)
            {
                return Licensing.GetProxySettings(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
            }

            /// <summary>
            /// The string Licensing returns is handed back to the caller unchanged.
            /// </summary>
            public string SetProxySettings(String oemID, ProxyData proxy)
            {
                return Licensing.SetProxySettings(oemID, proxy, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
            }

            /// <summary>
            /// The add, get and delete telemetry calls all pass the same telemetryLock instance to
            /// Licensing.
            /// </summary>
            public void AddTelemetryData(String oemID, List<KeyValuePair<string, DateTime>> data)
            {
                Licensing.AddTelemetryData(telemetryLock, oemID, data, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
            }

            public List<KeyValuePair<string, DateTime>> GetTelemetryData(string oemID)
            {
                return Licensing.GetTelemetryData(telemetryLock, oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
            }

            public void DeleteTelemetryData(String oemID, List<KeyValuePair<string, DateTime>> data)
            {
                Licensing.DeleteTelemetryData(telemetryLock, oemID, data, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
            }


            /// <summary>
            /// Unlike the other Licensing passthroughs, this call receives no logging switches.
            /// </summary>
            public KeyValuePair<string, string>? GetLocalMachineTelemetrySettings(String oemID, string sendTelemetry, string lastInstallSendTelemetry, string productName)
            {
                return Licensing.GetLocalMachineTelemetrySettings(oemID, sendTelemetry, lastInstallSendTelemetry, productName);
            }



            /// <summary>
            /// Collects several checksums, a license hash and the client path into one CRC32Data.
            /// The steps run in order, and the first exception ends the sequence. For example, if
            /// GetPrinterFormsCRC32 throws, PrinterForms, PrinterResolutions, DBHash and ClientPath
            /// keep their defaults, and the partly filled object is still returned.
            /// </summary>
            public CRC32Data GetAllCRC32Data(String oemID, string printerGuid)
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetAllCRC32Data: Begining");

                CRC32Data data = new CRC32Data();

                try
                {
                    data.GUIArchive = GetGUIArchiveCRC32();
                    data.OEMArchive = GetOEMArchiveCRC32(oemID);
                    data.PrinterForms = GetPrinterFormsCRC32(oemID, printerGuid);
                    data.PrinterResolutions = GetPrinterResolutionsCRC32(oemID, printerGuid);
                    data.DBHash = GetDBHash(oemID);
                    data.ClientPath = GetClientPath(oemID);
                }
                catch (Exception ex)
                {
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                        (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetAllCRC32Data: error reading hash - " + ex.ToString());
                }


                return data;
            }

            /// <summary>
            /// Builds a salted hash string from the first License row, holding licensesLock
            /// throughout so it does not overlap with GetTrialQuantity, which passes the same lock
            /// to Licensing. Returns String.Empty when the table has no rows or when any step
            /// throws.
            /// </summary>
            public String GetDBHash(String oemID)
            {
                // The return inside the lock releases it on exit, whether the method returns
                // normally or after a logged error.
                lock (licensesLock)
                {
                    String hash = String.Empty;

                    #region trace

                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                       (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDBHash: Begining");

                    #endregion
                    try
                    {
                        using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                        {
                            conn.Open();
                            #region trace

                            ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                                Path.GetFileName(new StackFrame(true).GetFileName()),
                                (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDBHash: After opening connection");

                            #endregion
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                // Only these three columns feed the hash, so changing any of them
                                // in the first License row changes the result.
                                cmd.CommandText = "select NtwType, ExpirationDate, ManualActivationStartDate from License";
                                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                                if (sqlite_datareader.HasRows)
                                {
                                    sqlite_datareader.Read();
                                    // The three values are joined with no separator. For example,
                                    // NtwType 2, ExpirationDate "X" and a NULL third column, which
                                    // reads as "", give "2X" before hashing.
                                    hash += sqlite_datareader[0].ToString() + sqlite_datareader[1].ToString() + sqlite_datareader[2].ToString();
                                    // The salt is the UTF-16 little-endian bytes of the SALT
                                    // constant, so the same constant and row always give the same
                                    // hash.
                                    byte[] salt = System.Text.Encoding.Unicode.GetBytes(CryptUtil.NovaCryptUtil.SALT);
                                    // The plain concatenation is replaced by the output of
                                    // ComputeHashString, so only the hashed form ever leaves the
                                    // method.
                                    hash = Ops.Cryptography.ComputeHashString(hash, salt);
                                    sqlite_datareader.Close();
                                }
                                // The connection is closed here whether or not rows were found,
                                // and the using block disposes it again on the way out.
                                conn.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                     Path.GetFileName(new StackFrame(true).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetDBHash: error reading hash - " + ex.ToString());
                    }

                    return hash;
                }
            }

            /// <summary>
            /// Passes licensesLock, the same object GetDBHash locks on, to Licensing.
            /// </summary>
            public Int32 GetTrialQuantity(String oemID)
            {
                return Licensing.GetTrialQuantity(licensesLock, oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
            }

            /// <summary>
            /// Argument order differs from the other calls: quantity comes before oemID.
            /// </summary>
            public void SetTrialQuantity(string oemID, int quantity)
            {
                Licensing.SetTrialQuantity(quantity, oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
            }

    
        /// <summary>
        /// Gathers presets, the default preset, the printer profile info, printer data, telemetry
        /// settings and general settings in a single call. As in GetAllCRC32Data, the first
        /// exception stops the remaining steps, is logged, and the partly filled result is
        /// returned.
        /// </summary>
        public AllPrintingData GetAllPrintingData(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode, Guid typeGuid, string sendTelemetry, string lastInstallSendTelemetry)
             {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetAllPrintingData: Begining");

                AllPrintingData data = new AllPrintingData();

                try
                {
                    data.CustomProfiles = GetCustomProfilesByComponent(request, oemID, considerVendorDefinedPresets, printer, isVendorMode);
                    data.DefaultPreset = GetDefaultPresetByTypeGuid(typeGuid, oemID);
                    data.PrinterProfileInfo = GetPrinterPublicProfilesInfo(printer, oemID);
                    data.PrinterData = GetPrinterData(printer, oemID);
                    // A fixed product name is passed, so the telemetry lookup here does not depend
                    // on the caller.
                    data.TelemetryData = GetLocalMachineTelemetrySettings(oemID, sendTelemetry, lastInstallSendTelemetry, "novaPDF");
                    // GetGeneralSettings runs last, so a failure in any earlier step leaves
                    // Settings at its default.
                    data.Settings = GetGeneralSettings(oemID);
                }
                catch (Exception ex)
                {
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                        (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetAllPrintingData: error reading data - " + ex.ToString());
                }


                return data;
            }
            /// <summary>
            /// Reads the ClientPath string from a registry key under HKEY_LOCAL_MACHINE, and
            /// returns null when the key or the value is missing or the value is not a string.
            /// </summary>
            public string GetClientPath(String oemID)
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetClientPath: Begining");

                // The key name ends in the major version of the entry assembly; a major version of
                // 11, for example, appends "11", so each major version reads its own key.
                String registryPath = "SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString();

                // The key is opened writable even though it is only read, so the process needs
                // write access to it. OpenSubKey returns null for a missing key and does not
                // create one.
                RegistryKey registry = Registry.LocalMachine.OpenSubKey(registryPath, true);
                string REG_PATH = null;
                if (registry != null)
                {
                    try
                    {
                        // The as cast turns a value of another registry type, such as a DWORD,
                        // into null instead of throwing.
                        REG_PATH = registry.GetValue("ClientPath") as string;
                    }
                    catch { }
                    registry.Close();
                }
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetClientPath: Ending with result " + REG_PATH);

                #endregion

                return REG_PATH;
            }

            /// <summary>
            /// Writes ClientPath into the same version-specific key that GetClientPath reads. If
            /// the key does not exist, nothing is written and no error is reported.
            /// </summary>
            public void SetClientPath(String oemID, string clientPath)
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "SetClientPath: Begining");


                String registryPath = "SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString();

                RegistryKey registry = Registry.LocalMachine.OpenSubKey(registryPath, true);

                if (registry != null)
                {
                    try
                    {
                        // Any exception from SetValue is ignored, so the caller cannot tell
                        // whether the write took effect.
                        registry.SetValue("ClientPath", clientPath);

                    }
                    catch { }
                    registry.Close();
                }
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "SetClientPath: Ending ");

                #endregion


            }

            /// <summary>
            /// Builds the GeneralSettings from two rows in dbinfo. A stored "1" gives true, any
            /// other value gives false, and a missing row leaves the field as the new object set
            /// it. Open and query errors reach the caller.
            /// </summary>
            public GeneralSettings GetGeneralSettings(string oemID)
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetGeneralSettings: Begining");

                GeneralSettings generalSettings = new GeneralSettings();

                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    conn.Open();
                    #region trace

                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                        (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetGeneralSettings: After opening connection");

                    #endregion
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "select value from dbinfo where pkname='HideVendorPresets' limit 1";
                        SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                        // Each setting is looked up by its own PKName, so one missing row does not
                        // affect the other.
                        if (sqlite_datareader.HasRows)
                        {
                            sqlite_datareader.Read();
                            generalSettings.HideVendorPresets = sqlite_datareader[0].ToString() == "1";
                        }
                        // The first reader is closed before the same command runs again with the
                        // second query.
                        sqlite_datareader.Close();

                        cmd.CommandText = "select value from dbinfo where pkname='OpenInAdminMode' limit 1";
                         sqlite_datareader = cmd.ExecuteReader();
                        if (sqlite_datareader.HasRows)
                        {
                            sqlite_datareader.Read();
                            generalSettings.OpenInAdminMode = sqlite_datareader[0].ToString() == "1";
                        }
                        sqlite_datareader.Close();

                    }
                    conn.Close();
                }
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetGeneralSettings: Ending");

                return generalSettings;
            }


            /// <summary>
            /// Stores the two flags in dbinfo as the text "1" or "0", which is the form
            /// GetGeneralSettings compares against.
            /// </summary>
            public void SetGeneralSettings(string oemID, GeneralSettings generalSettings)
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "SetGeneralSettings: Begining - setting value");

                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    conn.Open();
                    #region trace

                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                       (new StackFrame(true)).GetFileLineNumber(), "TRACE", "SetGeneralSettings: After opening connection");

                    #endregion
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // INSERT OR REPLACE updates the existing row only if PKName carries a
                        // unique or primary key constraint; otherwise each call adds another row.
                        cmd.CommandText = "insert or replace into dbinfo (PKName, Value) values ('HideVendorPresets','" + (generalSettings.HideVendorPresets ? "1" : "0") + "')";
                        cmd.ExecuteNonQuery();

                        // The two statements run without a transaction, so if the second fails,
                        // the first has already been saved.
                        cmd.CommandText = "insert or replace into dbinfo (PKName, Value) values ('OpenInAdminMode','" + (generalSettings.OpenInAdminMode ? "1" : "0") + "')";
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "SetGeneralSettings: Ending ");

                #endregion
            }

            /// <summary>
            /// Returns the stored tokens for a preset as a pair, with AccessToken as the key and
            /// RefreshToken as the value, or null when the preset has no row. The query fails if
            /// AddTokensTable has never created the Tokens table, and that exception reaches the
            /// caller.
            /// </summary>
            public KeyValuePair<String, String>? GetPresetTokens(String oemID, Guid presetGuid)
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetPresetTokens: Begining");

                KeyValuePair<string, string>? tokens = null;

                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    conn.Open();
                    #region trace

                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                        Path.GetFileName(new StackFrame(true).GetFileName()),
                        (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetPresetTokens: After opening connection");

                    #endregion
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Guid.ToString gives the lowercase hyphenated form, so a row matches only
                        // if its PresetGuid was stored as that exact text.
                        cmd.Parameters.AddWithValue("@presetGuid", presetGuid.ToString());
                        cmd.CommandText = "select AccessToken, RefreshToken from Tokens where PresetGuid=@presetGuid";

                        SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                        if (sqlite_datareader.HasRows)
                        {
                            sqlite_datareader.Read();
                            // A NULL token column reads as an empty string, so a present row
                            // always yields a non-null pair.
                            tokens = new KeyValuePair<string, string>(sqlite_datareader[0].ToString(), sqlite_datareader[1].ToString());
                        }
                        sqlite_datareader.Close();

                    }
                    conn.Close();
                }
                #region trace

                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetPresetTokens: Ending");

                #endregion

                return tokens;
            }







        }
    }
