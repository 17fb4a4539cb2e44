/*
 * Keeps licensing, trial, proxy, admin-password and telemetry state for one OEM ID in SQLite
 * databases opened through DbManager, plus a few values under the local machine registry. Every
 * method opens its own connection, does its reads or writes, closes it, and logs through
 * Utils.WriteLog; most catch their exceptions and report failure as an empty or null result or an
 * error string rather than throwing. The License table's Hash column ties the licensing tables
 * together: SetUnblockingEndDate, ResetLicenceChange, AddStartDate, SaveLicencesData,
 * UpdateLicencesData and SetLicenceChange end by recomputing ComputeHashSource, encrypting it and
 * storing it, and GetLicencesData returns data only when VerifyHash finds the decrypted stored
 * value equal to a fresh computation. Methods that take a lock object only serialize against calls
 * given that same object.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

using ServiceClient;
using WAFServicePlugin;
using WAFServiceNamespace;

using Org.BouncyCastle.Crypto.Digests;

/// <summary>
/// All members are static and the class holds no state beyond the format field; each call names its
/// database by oemID and passes logModules, moduleID and isEnabled straight through to
/// Utils.WriteLog.
/// </summary>
public class Licensing
{
    /// <summary>
    /// Shared by the three telemetry methods for inserting, purging and exact-match deleting; the
    /// backslashes make the colons literal instead of the culture's time separator, so the text
    /// always has the shape yyyy-MM-dd HH:mm:ss, and the delete finds rows only while every writer
    /// keeps using this same format.
    /// </summary>
    public static string Date_TIME_FORMAT = "yyyy-MM-dd HH\\:mm\\:ss";

	/// <summary>
	/// Builds a ProxyData from the name/value rows of ProxySettings. Unknown names, including the
	/// UseHttpConnection row, are skipped, so a table holding only that row yields a default
	/// ProxyData rather than null. Null comes back only when the table has no rows at all; after an
	/// exception the object filled so far is returned.
	/// </summary>
	public static ProxyData GetProxySettings(String oemID, String logModules, int moduleID, bool isEnabled)
    {
        ProxyData proxy = new ProxyData();
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetProxySettings: Begining");
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetProxySettings: after opening connection");
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = "select Name, Value from ProxySettings";
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Each row carries one setting; matching is exact and case-sensitive on
                        // the stored name, which SetProxySettings writes with these same literals.
                        switch (reader[0].ToString())
                        {
                            case "UseProxy":
                                // Booleans are stored as bool.ToString text, True or False, which
                                // Convert.ToBoolean parses back; text that does not convert, here
                                // or in Port, throws and ends the loop in the catch below with a
                                // partly filled result.
                                proxy.UseProxy = Convert.ToBoolean(reader[1]);
                                break;
                            case "Server":
                                proxy.Server = reader[1].ToString();
                                break;
                            case "Port":
                                proxy.Port = Convert.ToInt32(reader[1]);
                                break;
                            case "RequireAuthentication":
                                proxy.RequireAuthentication = Convert.ToBoolean(reader[1]);
                                break;
                            case "Username":
                                proxy.Username = reader[1].ToString();
                                break;
                            case "Password":
                                proxy.Password = reader[1].ToString();
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // Empty table: the reader, command and connection are released before the
                    // early null return.
                    reader.Close();
                    cmd.Dispose();
                    cnn.Close();
                    return null;
                }
                reader.Close();
                cmd.Dispose();
                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetProxySettings: Exception : " + ex.Message);
            String x = ex.Message;
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetProxySettings: Before ending with null return");
        return proxy;
    }
    
    /// <summary>
    /// Replaces the six proxy rows in ProxySettings with the values from proxy and returns an empty
    /// string, or the exception message if any step fails. Each statement runs on its own, so an
    /// exception after the delete leaves only the rows inserted up to that point, and
    /// GetProxySettings then keeps ProxyData defaults for the missing names.
    /// </summary>
    public static String SetProxySettings(String oemID, ProxyData proxy, String logModules, int moduleID, bool isEnabled)
    {
        String error = String.Empty;
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetProxySettings: Begining");
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetProxySettings: after opening connection");
                SQLiteCommand cmd = cnn.CreateCommand();
                // Clearing the table keeps the UseHttpConnection row, which SetUseHttpSetting
                // manages on its own.
                cmd.CommandText = "delete from ProxySettings where Name<>'UseHttpConnection'";
                cmd.ExecuteNonQuery();
                // The three text parameters are added once and stay bound for every following
                // insert; statements that do not name them ignore them. Bool and int values are
                // instead concatenated as their ToString text, so Port 8080 is stored as the text
                // 8080.
                cmd.Parameters.AddWithValue("@proxyServer", proxy.Server);
                cmd.Parameters.AddWithValue("@proxyUsername", proxy.Username);
                cmd.Parameters.AddWithValue("@proxyPassword", proxy.Password);
                
                cmd.CommandText = "insert into ProxySettings (Name, Value) values ('UseProxy','" + proxy.UseProxy.ToString() + "')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "insert into ProxySettings (Name, Value) values ('Server',@proxyServer)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "insert into ProxySettings (Name, Value) values ('Port','" + proxy.Port.ToString() + "')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "insert into ProxySettings (Name, Value) values ('RequireAuthentication','" + proxy.RequireAuthentication.ToString() + "')";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "insert into ProxySettings (Name, Value) values ('Username',@proxyUsername)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "insert into ProxySettings (Name, Value) values ('Password',@proxyPassword)";
                cmd.ExecuteNonQuery();
                
                cmd.Dispose();
                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "Error", "SetProxySettings: Error - " + error);
        }
        return error;
    }

    /// <summary>
    /// Returns false as soon as any row in the owner table has Changes at or above allowedChanges.
    /// Example: allowedChanges 3 with rows holding 1 and 3 gives false at the second row, while
    /// rows holding 0 and 2 give true. An empty table or an exception leaves the initial true.
    /// </summary>
    public static bool IsUnlicensingAllowed(String oemID, OwnerType ownerType, int allowedChanges, String logModules, int moduleID, bool isEnabled)
    {
        bool result = true;
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsUnlicensingAllowed: Begining");
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsUnlicensingAllowed: after opening connection");

                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    // User owners live in LicenseUserInfo and every other OwnerType in
                    // LicenseInfo; the owner methods below repeat this same mapping.
                    String table = ownerType == OwnerType.User ? "LicenseUserInfo" : "LicenseInfo";
                    cmd.CommandText = "select Changes from " + table;
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            if (Convert.ToInt32(reader[0]) >= allowedChanges)
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                    reader.Close();
                    cmd.Dispose();
                }

                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "IsUnlicensingAllowed: Exception and null return : " + ex.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsUnlicensingAllowed: Ending with return " + result.ToString());
        return result;
    }
    
    /// <summary>
    /// Makes sure the License table holds a trial row with an expiration date before licence data
    /// is read; GetLicencesData calls it first. Returns -1 when DbManager reports the database
    /// missing and 0 otherwise, whatever the inner steps did, because AddTrialData reports failures
    /// only through its return value, which is not read here.
    /// </summary>
    public static int TryAddTrialData(String oemID, String productName, String logModules, int moduleID, bool isEnabled, int quantity = 10)
    {
         if (DbManager.IsDBMissing(oemID))
        {
            return -1;
        }

        // IsTrialDataAdded is false both for an empty License table and for a row with an empty
        // ExpirationDate, and AddTrialData handles both cases, so once the date is set, repeat
        // calls skip the write.
        if (!IsTrialDataAdded(oemID, logModules, moduleID, isEnabled))
        {
            AddTrialData(oemID, logModules, moduleID, isEnabled,quantity);
        }
        // The registry timestamp refresh runs only when the provider key's KOV entry equals 1 or
        // the OEM ID matches one of the listed identifiers; the last comparison builds its
        // identifier from the entry assembly's major version.
        if (Ops.UtilOps.GetKey(oemID, "KOV", Ops.FileType.Provider, null, true) == "1" 
            || oemID.Equals("nPdf_Prilaria") 
            || oemID.ToLower().Equals("bmon" + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "_Prilaria"))
        {
            TryUpdateManualClockBackTime(oemID, productName,  logModules, moduleID, isEnabled);
        }

        return 0;
    }

    /// <summary>
    /// Reads only the first License row and answers true only when its ExpirationDate text is
    /// non-empty. A NULL column reads as DBNull, whose ToString is empty, so NULL and an empty
    /// string both give false, as do an empty table and any exception.
    /// </summary>
    public static bool IsTrialDataAdded(String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialDataAdded: Begining");
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialDataAdded: after opening connection");

                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "select ExpirationDate from License";
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            if (!String.IsNullOrEmpty(reader[0].ToString()))
                            {
                                reader.Close();
                                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialDataAdded: Ending with true return value");
                                cnn.Close();
                                return true;
                            }
                            else
                            {
                                // expiration date is null so trial was added and we need to add datetime
                                reader.Close();
                                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialDataAdded: Ending with false return value - null data in db");
                                cnn.Close();
                                return false;
                            }
                        }
                        else
                        {
                            // need to add trial
                            reader.Close();
                            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialDataAdded: Ending with false return value - no data in db");
                            cnn.Close();
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "IsTrialDataAdded: Exception when reading data from db - " + ex.Message);
                        reader.Close();
                    }
                }
                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "IsTrialDataAdded: Exception - " + ex.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialDataAdded: Ending with false return value");
        return false;
    }

    /// <summary>
    /// Initialises the trial row in two steps. First, if License is empty, AddDefaultLicenseData
    /// inserts a row without an expiration date; then any row whose ExpirationDate is empty or NULL
    /// gets one, together with a Hash derived from that date alone. Returns an empty string, or the
    /// exception message on failure.
    /// </summary>
    static String AddTrialData(String oemID, String logModules, int moduleID, bool isEnabled, int quantity)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: Begining");
        String error = "";
        try
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: before creating connection");
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: after opening connection");
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "select * from License";
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: before reading from License");
                    // Only HasRows is used from this reader; it is still open while
                    // AddDefaultLicenseData writes through its own connection, and it is closed
                    // before the command is reused for the next query.
                    var reader = (System.Data.Common.DbDataReader)cmd.ExecuteReader();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: after reading from License");
                    if (!reader.HasRows)
                    {
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: no rows in license. Should add default license data");
                        // no data, insert default license data
                        AddDefaultLicenseData(oemID, logModules, moduleID, isEnabled, quantity);
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: after adding default license data");
                    }
                    // there is a row with license
                    reader.Close();
                    // Matches both an empty string and SQL NULL, so the freshly inserted default
                    // row is found whichever way its unwritten ExpirationDate column reads.
                    cmd.CommandText = "select * from License where ExpirationDate='' or typeof(ExpirationDate)='null'";
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: before check if expiration date is set ");
                    SQLiteDataReader result = cmd.ExecuteReader();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: after check if expiration date is set ");
                    if (result.HasRows)
                    {
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: we need to add expiration date ");
                        // we need to add expiration date
                        result.Close();
                        Byte[] saltBytes = Encoding.Unicode.GetBytes(CryptUtil.NovaCryptUtil.SALT);
                        // Starting value only; both branches below overwrite it.
                        DateTime expirationDate = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc);
                        String trialDuration = Ops.UtilOps.GetKey(oemID, "KTR", Ops.FileType.Provider, null, true);
                        trialDuration = Ops.UtilOps.GetKey(oemID, "KEA", Ops.FileType.Provider, null, true);
                        // A non-empty KEA entry is a number of days counted from now, so 30 gives
                        // local now plus 30 days converted to UTC; an empty entry makes the KED
                        // entry, a Windows file time, the absolute expiration instead. A value
                        // that does not convert throws and ends the method in the catch with
                        // nothing written.
                        if (trialDuration != String.Empty)
                        {
                            DateTime dtTemp = DateTime.Now;
                            dtTemp = dtTemp.AddDays(Convert.ToDouble(trialDuration));
                            expirationDate = DateTime.SpecifyKind(dtTemp.ToUniversalTime(), DateTimeKind.Utc);
                        }
                        else
                        {
                            expirationDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(Ops.UtilOps.GetKey(oemID, "KED", Ops.FileType.Provider, null, true))), DateTimeKind.Utc);
                        }
                        // The Hash stored here is the encrypted ComputeHashString of the
                        // round-trip date text, not a ComputeHashSource value; the date itself is
                        // written in the same o format, shaped like yyyy-MM-ddTHH:mm:ss.fffffffZ
                        // for this UTC value.
                        String encPassword = CryptUtil.NovaCryptUtil.EncryptString(Ops.Cryptography.ComputeHashString(expirationDate.ToString("o"), saltBytes), CryptUtil.NovaCryptUtil.SALT);
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: before adding expiration date ");
                        // No WHERE clause, so every License row gets the date and hash, matching
                        // the single-row layout the readers assume.
                        cmd.CommandText = "update License set ExpirationDate='" + expirationDate.ToString("o") + "', Hash='" + encPassword + "'";
                        cmd.ExecuteNonQuery();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: after adding expiration date ");

                    }
                    else
                    {
                        // data in table and everything is ok
                        result.Close();
                    }
                }
                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "AddTrialData: Exception - " + ex.Message);
            error = ex.Message;
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTrialData: Ending with return value : " + error);
        return error;
    }

    /// <summary>
    /// Inserts one License row with NtwType 1, the given Quantity and a Hash built from the hash of
    /// an empty string; ExpirationDate and the start-date columns are not written, which is what
    /// AddTrialData's follow-up query then finds. AddTrialData calls it only when License is empty,
    /// since a second call would add a second row. Uses its own connection and returns an empty
    /// string or the exception message.
    /// </summary>
    public static String AddDefaultLicenseData(String oemID, String logModules, int moduleID, bool isEnabled, int quantity)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddDefaultLicenseData: Begining");
        String error = "";
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddDefaultLicenseData: after opening connection");
                Byte[] saltBytes = Encoding.Unicode.GetBytes(CryptUtil.NovaCryptUtil.SALT);
                // The empty input stands for the not-yet-set expiration date; AddTrialData
                // overwrites this Hash when it fills the date in.
                String encPassword = CryptUtil.NovaCryptUtil.EncryptString(Ops.Cryptography.ComputeHashString("", saltBytes), CryptUtil.NovaCryptUtil.SALT);
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "insert into License (NtwType, Hash, Quantity) values ('1','" + encPassword + "','" + quantity.ToString() + "')";
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddDefaultLicenseData: Before insert");
                    cmd.ExecuteNonQuery();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddDefaultLicenseData: After insert");
                    cmd.Dispose();
                }
                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "AddDefaultLicenseData: Exception - " + ex.Message);
            error = ex.Message;
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddDefaultLicenseData: Ending with return value - " + error);
        return error;
    }

    /// <summary>
    /// Keeps an encrypted Windows file time in the ExtraInfo value of the product's Install key
    /// under HKLM and rewrites it with the current UTC time when the value is missing or at least
    /// one whole day old. Because whole days are compared, a stored time 30 hours old (Days is 1)
    /// is replaced while one 23 hours old (Days is 0) is kept. A stored time later than now gives a
    /// negative span, so the value is left as the latest time seen. A missing key changes nothing;
    /// other failures are logged.
    /// </summary>
    static void TryUpdateManualClockBackTime(String oemID, String productName,  String logModules, int moduleID, bool isEnabled)
    {
        try
        {
            // The path combines productName with the entry assembly's major version, the same
            // pattern GetLicencesData uses when it reads the Activation value.
            String regKeyName = "SOFTWARE\\Prilaria\\" + productName + " " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\Install";
            // The second argument opens the key writable, which needs permission to write under
            // HKLM; without it the call throws and the catch logs it.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyName, true);
            if (regKey != null)
            {
                String tmpVal = regKey.GetValue("ExtraInfo") as string;
                DateTime lastDateTime = DateTime.MinValue;
                String decryptedDateTime = null;
                if (!String.IsNullOrEmpty(tmpVal))
                {
                    decryptedDateTime = CryptUtil.NovaCryptUtil.DecryptString(tmpVal, CryptUtil.NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);
                    // A value that fails to decrypt or is not a number throws here, so the catch
                    // skips the update entirely.
                    lastDateTime = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(decryptedDateTime)), DateTimeKind.Utc);
                }
                if (decryptedDateTime == null || DateTime.UtcNow.Subtract(lastDateTime).Days >= 1)
                {
                    regKey.SetValue("ExtraInfo", CryptUtil.NovaCryptUtil.EncryptString(DateTime.Now.ToFileTimeUtc().ToString(), CryptUtil.NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));
                }

                regKey.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "TryUpdateManualClockBackTime: Exception - " + ex.Message);
        }
    }

    /// <summary>
    /// Stores unblockingTime, a Windows file time as decimal text, in License.UnblockingEndDate
    /// only when the column is empty or holds an earlier time, then refreshes Hash, since that
    /// column is hashed. Returns true only when it wrote. Example: stored 100 and new 200 give
    /// true, while a new value of 100 or lower gives false and leaves the row unchanged.
    /// Unparseable input throws before any query and returns false, as does an empty License table.
    /// </summary>
    public static bool SetUnblockingEndDate(String oemID, String unblockingTime, String logModules, int moduleID, bool isEnabled)
    {
        bool res = false;
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetUnblockingEndDate: Begining");
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetUnblockingEndDate: after opening connection");

                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    DateTime newDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(unblockingTime)), DateTimeKind.Utc); ;
                    cmd.CommandText = "select UnblockingEndDate from License";
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    if (reader.HasRows)
                    {
                        // row  exists
                        reader.Read();
                        // DBNull is not null, but its ToString is empty, so a NULL column takes
                        // the else branch and counts as unset.
                        if (reader[0] != null && reader[0].ToString() != String.Empty)
                        {
                            DateTime oldDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(Convert.ToInt64(reader[0]))), DateTimeKind.Utc); ;
                            if (newDate.CompareTo(oldDate) > 0)
                            {
                                res = true;
                            }
                            else
                            {
                                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetUnblockingEndDate: UnblockingEndTime value is not updated because it already exists");
                            }
                        }
                        else
                        {
                            res = true;
                        }
                        reader.Close();
                        if (res)
                        {
                            // The raw input text is stored rather than the parsed DateTime, so
                            // ComputeHashSource hashes exactly this string.
                            cmd.CommandText = "update License set UnblockingEndDate='" + unblockingTime + "'";
                            cmd.ExecuteNonQuery();
                            // Must follow the update above: ComputeHashSource reads the row as it
                            // now stands, and hashing before the write would leave Hash out of
                            // step, so GetLicencesData would reject the data.
                            String encHash = CryptUtil.NovaCryptUtil.EncryptString(ComputeHashSource(oemID, logModules, moduleID, isEnabled), CryptUtil.NovaCryptUtil.SALT);
                            cmd.CommandText = "update License set Hash='" + encHash + "'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        //row not exists
                        reader.Close();
                    }
                    cmd.Dispose();
                }
                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SetUnblockingEndDate: Exception and null return : " + ex.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetLicenceChange: Before ending with result " + res.ToString());
        return res;
    }

    /// <summary>
    /// Under the caller's licence lock, sets Changes to 0 in both owner tables and stores a fresh
    /// hash, because Changes is hashed. Returns an empty string, or the exception message on
    /// failure.
    /// </summary>
    public static String ResetLicenceChange(Object licensesLock, String oemID, String logModules, int moduleID, bool isEnabled)
    {
        lock (licensesLock)
        {
            String error = String.Empty;
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ResetLicenceChange: Begining");
            try
            {
                using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
                {
                    cnn.Open();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ResetLicenceChange: after opening connection");

                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "update LicenseInfo set Changes=0";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "update LicenseUserInfo set Changes=0";
                        cmd.ExecuteNonQuery();
                        // Recomputed after both updates so that the zero counts are part of the
                        // digest.
                        String encHash = CryptUtil.NovaCryptUtil.EncryptString(ComputeHashSource(oemID, logModules, moduleID, isEnabled), CryptUtil.NovaCryptUtil.SALT);
                        cmd.CommandText = "update License set Hash='" + encHash + "'";
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }

                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ResetLicenceChange: Exception and null return : " + ex.Message);
                error = ex.Message;
            }
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ResetLicenceChange: Before ending with result " + error);
            return error;
        }
    }

    /// <summary>
    /// Builds the integrity value that other methods encrypt into License.Hash. A SHA-1 digest is
    /// fed, in this order, the UTF-16 bytes of the first License row's four date columns joined
    /// together, then each row of LicenseInfo, LicenseUserInfo, LicenseConcurentInfo and
    /// LicenseUserConcurentInfo with its selected columns joined, and last the salt bytes. The
    /// result is the Base64 text of the 20-byte digest followed by the salt bytes. An empty License
    /// table returns an empty string.
    /// </summary>
    public static String ComputeHashSource(String oemID, String logModules,int moduleID, bool isEnabled)
    {
        String result = "";
        try
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource: Beginning");
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource: Before initializing Sha1Digest");
                // The BouncyCastle SHA-1 digest accumulates every BlockUpdate call below; DoFinal
                // writes the 20 digest bytes out.
                Sha1Digest sha1 = new Sha1Digest();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource: After initializing Sha1Digest");
                Byte[] buff = null;

                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource: After opening connection");
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource: After creating command");
                    cmd.CommandText = "select ExpirationDate, ManualActivationStartDate, ReactivationStartDate, UnblockingEndDate from License";
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource: After reading from License");
                    if (reader.HasRows)
                    {
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  License has data");
                        reader.Read();

                        // Fields are joined without separators and NULL columns add nothing, so
                        // the text form of each column must stay stable, or every stored hash
                        // stops matching. Quantity and NtwType are not among the hashed columns,
                        // which is why SetTrialQuantity writes Quantity without refreshing Hash.
                        result += reader[0].ToString(); //ExpirationDate
                        result += reader[1].ToString(); //ManualActivationStartDate
                        result += reader[2].ToString(); //ReactivationStartDate
                        result += reader[3].ToString(); //UnblockingEndDate

                        reader.Close();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After finishing reading components from License " );
                        buff = Encoding.Unicode.GetBytes(result);
                        
                        sha1.BlockUpdate(buff, 0, buff.Length);

                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After updating block with data from License ");
                        // Only these six columns are hashed; LastOperation, Timeslot, MachineID,
                        // FriendlyName and Operations are not. Rows are taken in whatever order
                        // SQLite returns them, since the query has no ORDER BY.
                        cmd.CommandText = "select Machine,Licensed,Disabled,Changes,User,Connection from LicenseInfo";
                        result = String.Empty;
                        reader = cmd.ExecuteReader();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After reading from LicenseInfo ");
                        while (reader.Read())
                        {
                            result = reader[0].ToString() + reader[1].ToString() + reader[2].ToString() + reader[3].ToString() + reader[4].ToString() + reader[5].ToString();
                            // A row whose selected columns are all empty is skipped; hashing its
                            // zero bytes would leave the digest unchanged anyway.
                            if (result != String.Empty)
                            {
                                buff = Encoding.Unicode.GetBytes(result);
                                sha1.BlockUpdate(buff, 0, buff.Length);
                                result = String.Empty;
                            }
                        }
                        reader.Close();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After updating block with data from LicenseInfo ");

                        // Same six columns as for LicenseInfo but with User first, matching how
                        // the two owner columns swap roles between the tables.
                        cmd.CommandText = "select User,Licensed,Disabled,Changes,Machine,Connection from LicenseUserInfo";
                        reader = cmd.ExecuteReader();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After reading from LicenseUserInfo ");
                         while (reader.Read())
                        {
                            result = reader[0].ToString() + reader[1].ToString() + reader[2].ToString() + reader[3].ToString() + reader[4].ToString()+reader[5].ToString();
                            if (result != String.Empty)
                            {
                                buff = Encoding.Unicode.GetBytes(result);
                                sha1.BlockUpdate(buff, 0, buff.Length);
                                result = String.Empty;
                            }
                        }
                        reader.Close();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After reading from LicenseUserInfo ");

                        cmd.CommandText = "select Machine,Start,Stop from LicenseConcurentInfo";
                        reader = cmd.ExecuteReader();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After reading from LicenseConcurentInfo ");
                        while (reader.Read())
                        {
                            result = reader[0].ToString() + reader[1].ToString() + reader[2].ToString();
                            if (result != String.Empty)
                            {
                                buff = Encoding.Unicode.GetBytes(result);
                                sha1.BlockUpdate(buff, 0, buff.Length);
                                result = String.Empty;
                            }
                        }
                        reader.Close();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After updating block with data from LicenseConcurentInfo ");

                        cmd.CommandText = "select User,Start,Stop from LicenseUserConcurentInfo";
                        reader = cmd.ExecuteReader();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After reading from LicenseUserConcurentInfo ");
                        while (reader.Read())
                        {
                            result = reader[0].ToString() + reader[1].ToString() + reader[2].ToString();
                            if (result != String.Empty)
                            {
                                buff = Encoding.Unicode.GetBytes(result);
                                sha1.BlockUpdate(buff, 0, buff.Length);
                                result = String.Empty;
                            }
                        }
                        reader.Close();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After updating block with data from LicenseUserConcurentInfo ");

                        cmd.Dispose();
                        cnn.Close();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After closing db connection ");

                        // The salt enters the digest last and is then appended in clear after it,
                        // so the output is 20 + 2n bytes for an n-character salt in UTF-16; an
                        // 8-character salt gives 36 bytes, 48 Base64 characters.
                        Byte[] saltBytes = Encoding.Unicode.GetBytes(CryptUtil.NovaCryptUtil.SALT);
                        sha1.BlockUpdate(saltBytes, 0, saltBytes.Length);
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After updating block with data from salt data ");
                        Byte[] buffsha1 = new Byte[sha1.GetDigestSize()];
                        sha1.DoFinal(buffsha1, 0);
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After DoFinal ");
                        // VerifyHash only checks that the decoded value holds at least the 20
                        // digest bytes and then compares whole strings, so the appended salt must
                        // match as well.
                        Byte[] resulthash = new Byte[buffsha1.Length + saltBytes.Length];
                        for (int i = 0; i < buffsha1.Length; i++)
                        {
                            resulthash[i] = buffsha1[i];
                        }

                        for (int i = 0; i < saltBytes.Length; i++)
                        {
                            resulthash[buffsha1.Length + i] = saltBytes[i];
                        }
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource:  After updating hash with salt bytes and before returning hash ");
                        // Returns from inside the using blocks; the connection was closed above
                        // and is disposed on the way out.
                        return Convert.ToBase64String(resulthash);
                    }
                    
                }
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ComputeHashSource: error : " + ex.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ComputeHashSource: returning : " + result);
        // With an empty License table nothing was appended and an empty string is returned, which
        // no stored hash of at least 20 bytes can equal in VerifyHash.
        return result;
    }

   

    /// <summary>
    /// Three-valued answer: null when the provider key's KTR entry is not 1, when License is empty,
    /// or when anything fails, including a NULL or unparseable ExpirationDate; otherwise true when
    /// the stored date is earlier than now. The stored text is the Z-suffixed round-trip form
    /// written by AddTrialData, which Convert.ToDateTime turns into local time before the
    /// comparison with DateTime.Now.
    /// </summary>
    public static Nullable<bool> IsTrialExpired(String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialExpired: Begining");
        try
        {
            String trialDuration = Ops.UtilOps.GetKey(oemID, "KTR", Ops.FileType.Provider, null, true);
            if (trialDuration != String.Empty && trialDuration == "1")
            {
                using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
                {
                    cnn.Open();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialExpired: after opening connection");

                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "select ExpirationDate from License";
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        try
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                // Convert.ToDateTime throws for DBNull and for empty text; the
                                // inner catch logs it and control falls through to the final null.
                                DateTime expirationDate = Convert.ToDateTime(reader[0]);
                                reader.Close();
                                cnn.Close();
                                // Example: an expiration one minute in the past compares below now
                                // and gives true; an exactly equal value gives false.
                                if (expirationDate.CompareTo(DateTime.Now) < 0)
                                {
                                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialExpired: Ending with true value return - trial expired");
                                    return true;
                                }
                                else
                                {
                                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialExpired: Ending with false value return - trial not expired");
                                    return false;
                                }
                            }
                            else
                            {
                                reader.Close();
                                cnn.Close();
                                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialExpired: No expiration date in db - return null");
                                return null;
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "IsTrialExpired: Exception when reading ExpirationDate from db - " + ex.Message);
                            reader.Close();
                        }
                    }
                    cnn.Close();
                }
            }
            else
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialExpired: Ending with null return - not a trial edition");
                return null;
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "IsTrialExpired: Exception - " + ex.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsTrialExpired: Ending with null return");
        return null;
    }

    /// <summary>
    /// Returns ReactivationStartDate parsed with Convert.ToDateTime, or DateTime.MinValue when the
    /// column is empty, does not parse, or there is no row. The result of Read is not checked: with
    /// no row, indexing the reader throws inside the inner try and ends the same way.
    /// </summary>
    public static DateTime GetReactivationStartDate(String oemID, String logModules, int moduleID, bool isEnabled)
    {
        DateTime retVal = DateTime.MinValue;
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetReactivationStartDate: Begining");
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetReactivationStartDate: after opening connection");

                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "select ReactivationStartDate from License";
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    reader.Read();
                    try
                    {
                        if (reader[0] != null && reader[0].ToString() != String.Empty)
                        {
                            // AddStartDate writes this column with DateTime.ToString in the
                            // current culture, so the parse succeeds when it runs under the same
                            // culture settings.
                            retVal = Convert.ToDateTime(reader[0]);
                        }
                    }
                    catch (Exception exc)
                    {
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetReactivationStartDate: exception converting " + exc.Message);
                    }
                    finally
                    {
                        // The finally closes both reader and connection before the return; the
                        // using statements then dispose them.
                        reader.Close();
                        cnn.Close();
                    }
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetReactivationStartDate: return " + retVal.ToString());
                    return retVal;
                }
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetReactivationStartDate: exception " + ex.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetReactivationStartDate: return minvalue");
        return retVal;
    }

    /// <summary>
    /// Same read as GetReactivationStartDate but for ManualActivationStartDate, returning
    /// DateTime.MinValue for an empty column, a parse failure or a missing row.
    /// </summary>
    public static DateTime GetManualActivationStartDate(String oemID, String logModules, int moduleID, bool isEnabled)
    {
        DateTime retVal = DateTime.MinValue;
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetManualActivationStartDate: Begining");
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetManualActivationStartDate: after opening connection");

                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "select ManualActivationStartDate from License";
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    reader.Read();
                    try
                    {
                        if (reader[0] != null && reader[0].ToString() != String.Empty)
                        {
                            retVal = Convert.ToDateTime(reader[0]);
                        }
                    }
                    catch (Exception exc)
                    {
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetManualActivationStartDate: exception converting " + exc.Message);
                    }
                    finally
                    {
                        reader.Close();
                        cnn.Close();
                    }
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetManualActivationStartDate: return " + retVal.ToString());
                    return retVal;
                }
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetManualActivationStartDate: exception " + ex.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetManualActivationStartDate: return minvalue");
        return retVal;
    }

    /// <summary>
    /// Parses License.ExpirationDate with DateTime.Parse and returns DateTime.MinValue when the
    /// column is empty or NULL (both read as empty text), when the text does not parse, when there
    /// is no row, or when the connection fails. The round-trip text from AddTrialData parses here,
    /// its Z suffix turning it into local time.
    /// </summary>
    public static DateTime GetExpirationDate(String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetExpirationDate: Begining");
        try
        {
            DateTime retVal = DateTime.MinValue;
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetExpirationDate: after opening connection");

                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "select ExpirationDate from License";
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    reader.Read();
                    try
                    {
                        retVal = DateTime.Parse(reader[0].ToString());
                    }
                    catch (Exception exc)
                    {
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetExpirationDate: exception parsing datetime " + exc.Message);
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
                cnn.Close();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetExpirationDate: after closing connection");
            }
            return retVal;
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetExpirationDate: exception " + ex.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetExpirationDate: return minvalue");
        return DateTime.MinValue;
    }

    /// <summary>
    /// Clears ReactivationStartDate by passing a null date to AddStartDate, which also refreshes
    /// the hash. AddStartDate catches its own failures and reports them through its return value,
    /// so the catch here sees only exceptions that escape it.
    /// </summary>
    public static String DeleteReactivationStartDate(String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteReactivationStartDate: Begining");
        String error = "";
        try
        {
            AddStartDate(oemID, null, StartDateType.Reactivation, logModules,moduleID, isEnabled);
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeleteReactivationStartDate: Begining");
            error = ex.Message;
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteReactivationStartDate: Ending with return value - " + error);
        return error;
    }

    /// <summary>
    /// Writes a start date into one License column and refreshes Hash, both start-date columns
    /// being part of ComputeHashSource. StartDateType.ManualActivation selects
    /// ManualActivationStartDate and every other value selects ReactivationStartDate. A null
    /// startDate stores an empty string, which the getters and GetLicencesData read as no date.
    /// Returns an empty string, or the exception message on failure.
    /// </summary>
    public static String AddStartDate(String oemID, String startDate, StartDateType startDateType, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddStartDate: Begining");
        String error = "";
        String colName = (int)startDateType == (int)StartDateType.ManualActivation ? "ManualActivationStartDate" : "ReactivationStartDate";
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddStartDate: after opening connection");
                
                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    if (startDate != null)
                    {
                        try
                        {
                           
                            // SpecifyKind only labels the parsed value as UTC without shifting it,
                            // and ToString then formats it in the current culture's default
                            // pattern; a parse failure is swallowed by the empty catch below.
                            cmd.CommandText = "update License set " + colName + "='" + DateTime.SpecifyKind(Convert.ToDateTime(startDate),DateTimeKind.Utc).ToString() + "'";
                        }
                        catch { }
                    }
                    else
                    {
                        cmd.CommandText = "update License set " + colName + "=''";
                    }
                    cmd.ExecuteNonQuery();
                    // Recomputed after the column update so the new date is inside the digest that
                    // GetLicencesData later verifies.
                    String encHash = CryptUtil.NovaCryptUtil.EncryptString(ComputeHashSource(oemID, logModules, moduleID, isEnabled), CryptUtil.NovaCryptUtil.SALT);
                    cmd.CommandText = "update License set Hash='" + encHash + "'";
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }                
                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "AddStartDate: Exception - " + ex.Message);
            error = ex.Message;
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddStartDate: Ending with return value - " + error);
        return error;
    }

    /// <summary>
    /// Under the licence lock, writes NtwType to License, upserts every entry of
    /// licences.LicencesData flagged Modified into the owner table chosen by ownerType, then
    /// refreshes Hash. INSERT OR REPLACE replaces an existing row when the new one collides with a
    /// unique or primary key, so entries must carry the same key values as the row they update.
    /// Returns an empty string, or the exception message on failure.
    /// </summary>
    public static String SaveLicencesData(Object licensesLock, String oemID, Licences licences, OwnerType ownerType, String logModules, int moduleID, bool isEnabled)
    {
        lock (licensesLock)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveLicencesData: Begining");
            String error = "";
            try
            {
                String table = ownerType == OwnerType.User ? "LicenseUserInfo" : "LicenseInfo";
                // field is the owner's own name column and additionalField the other one: for
                // users LicensedTo goes to User and LicensedToAdditional to Machine, and for
                // machines the reverse.
                String field = ownerType == OwnerType.User ? "User" : "Machine";
                String additionalField = ownerType == OwnerType.User ? "Machine" : "User";
                
                using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
                {
                    cnn.Open();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveLicencesData: after opening connection");
                    
                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        // save data in license
                        cmd.CommandText = "update License set NtwType='" + (Int32)licences.NtwType + "'";
                        cmd.ExecuteNonQuery();
                        // save data in license info or user license info
                        foreach (LicenceData ld in licences.LicencesData)
                        {
                            // Unmodified entries are skipped, so their stored rows stay untouched.
                            if (ld.Modified)
                            {
                                cmd.Parameters.AddWithValue("@licensedTo", ld.LicensedTo);
                                // Booleans are stored as 1 or 0, which GetLicencesData reads back
                                // by comparing the text with 1.
                                cmd.Parameters.AddWithValue("@licensed", ld.Licensed == true ? 1 : 0);
                                cmd.Parameters.AddWithValue("@disabled", ld.Disabled == true ? 1 : 0);
                                cmd.Parameters.AddWithValue("@changes", ld.Changes);
                                cmd.Parameters.AddWithValue("@additional", ld.LicensedToAdditional);
                                cmd.Parameters.AddWithValue("@lastOperation", ld.LastOperation);
                                cmd.Parameters.AddWithValue("@connection", (int)ld.Connection);
                                cmd.Parameters.AddWithValue("@timeslot", ld.Timeslot);
                                cmd.Parameters.AddWithValue("@machineID", ld.MachineID);
                                cmd.Parameters.AddWithValue("@friendlyName", ld.FriendlyName);
                                cmd.Parameters.AddWithValue("@operations", ld.Operations);
                                cmd.CommandText = "insert or replace into " + table + " (" + field + ", Licensed, Disabled,Changes, " + additionalField + ", LastOperation, Connection, Timeslot, MachineID, FriendlyName, Operations) " +
                                    "values (@licensedTo,@licensed,@disabled,@changes,@additional,@lastOperation,@connection,@timeslot,@machineID,@friendlyName,@operations)";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        
                        // compute hash and save it
                        String encHash = CryptUtil.NovaCryptUtil.EncryptString(ComputeHashSource(oemID, logModules, moduleID, isEnabled), CryptUtil.NovaCryptUtil.SALT);
                        cmd.CommandText = "update License set Hash='" + encHash + "'";
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    cnn.Close();
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SaveLicencesData: Catch exception: " + exc.ToString());
                error = exc.Message;
            }
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveLicencesData: return: " + error);
            return error;
        }
    }

    /// <summary>
    /// Reads License.Quantity under the licence lock. Returns 0 when the table is empty or anything
    /// throws; a NULL Quantity makes Convert.ToInt32 throw, which is logged and also leaves 0.
    /// </summary>
    public static int GetTrialQuantity(Object licensesLock, String oemID, String logModules, int moduleID, bool isEnabled)
    {
        lock (licensesLock)
        {
            int result = 0;
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetTrialQuantity: Begining");
            try
            {
                using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
                {
                    cnn.Open();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetTrialQuantity: after opening connection");

                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "select Quantity from License";
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            reader.Read();
                            result = Convert.ToInt32(reader[0]);
                        }
                        reader.Close();
                        cmd.Dispose();
                    }

                    cnn.Close();
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetTrialQuantity: error- " + exc.ToString());
            }
            return result;
        }
    }

    /// <summary>
    /// Overwrites Quantity in every License row. Unlike GetTrialQuantity it takes no lock, and it
    /// does not refresh Hash, because Quantity is not part of ComputeHashSource. Failures are only
    /// logged; the caller gets no result.
    /// </summary>
    public static void SetTrialQuantity(int quantity, String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetTrialQuantity: Begining");
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetTrialQuantity: after opening connection");

                using (SQLiteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "update License set Quantity='" + quantity.ToString() + "'";
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }

                cnn.Close();
            }
        }
        catch (Exception exc)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SetTrialQuantity: Exception - " + exc.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetTrialQuantity");
    }

    /// <summary>
    /// Under the licence lock, updates the owner row whose name matches licenceData.LicensedTo
    /// ignoring case, setting both owner columns, LastOperation to the current UTC file time,
    /// Connection and Operations, then refreshes Hash. Example: LicensedTo pc-01 updates a row
    /// stored as PC-01 and rewrites its name as pc-01. With no matching row nothing changes but the
    /// hash is still recomputed. Returns an empty string, or the exception message on failure.
    /// </summary>
    public static String UpdateLicencesData(Object licensesLock, String oemID, LicenceData licenceData, OwnerType ownerType, String logModules, int moduleID, bool isEnabled)
    {
        lock (licensesLock)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateLicencesData: Begining");
            String error = "";
            try
            {
                String table = ownerType == OwnerType.User ? "LicenseUserInfo" : "LicenseInfo";
                String field = ownerType == OwnerType.User ? "User" : "Machine";
                String additionalField = ownerType == OwnerType.User ? "Machine" : "User";

                using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
                {
                    cnn.Open();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateLicencesData: after opening connection");

                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.Parameters.AddWithValue("@licensedTo", licenceData.LicensedTo);
                        // Upper-casing both sides gives the case-insensitive match; a null
                        // LicensedTo throws here and comes back as the error text.
                        cmd.Parameters.AddWithValue("@upperLicensedTo", licenceData.LicensedTo.ToUpper());
                        cmd.Parameters.AddWithValue("@additional", licenceData.LicensedToAdditional);
                        cmd.CommandText = "update " + table + " set " + field + "=@licensedTo, " + additionalField +
                            "=@additional, LastOperation='" + DateTime.Now.ToFileTimeUtc().ToString() + "', Connection='"
                            + (int)(licenceData.Connection) + "', Operations='" + licenceData.Operations.ToString() + "' where upper(" + field + ")=@upperLicensedTo";
                        cmd.ExecuteNonQuery();
                        
                        // compute hash and save it
                        String encHash = CryptUtil.NovaCryptUtil.EncryptString(ComputeHashSource(oemID, logModules, moduleID, isEnabled), CryptUtil.NovaCryptUtil.SALT);
                        cmd.CommandText = "update License set Hash='" + encHash + "'";
                        cmd.ExecuteNonQuery();
                    }
                    cnn.Close();
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdateLicencesData: Catch exception: " + exc.ToString());
                error = exc.Message;
            }

            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveLicencesData: return: " + error);
            return error;
        }
    }

    /// <summary>
    /// Main reader for licence state, run under the licence lock. It first ensures the trial row
    /// through TryAddTrialData, then reads the single License row into a Licences object, decrypts
    /// the stored Hash, loads the owner rows and checks the hash against a fresh ComputeHashSource.
    /// Any failure or mismatch returns null, so callers get null both for errors and for a failed
    /// check. With checkUsedLicenses set, owners whose LastOperation is 0 or NULL are left out.
    /// </summary>
    public static Licences GetLicencesData(Object licensesLock, String oemID, OwnerType ownerType, String productName, String logModules, int moduleID, bool isEnabled, bool checkUsedLicenses)
    {
        lock (licensesLock)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: Begining");
            // Records how far the method got; every failure path writes it to the log so a null
            // result can be traced to its step.
            int nLogStep = 1;
            bool hashOk = false;
            Licences lics = null;
            try
            {
              
                TryAddTrialData(oemID,productName, logModules, moduleID, isEnabled);
                nLogStep = 2;
                String table = ownerType == OwnerType.User ? "LicenseUserInfo" : "LicenseInfo";
                String field = ownerType == OwnerType.User ? "User" : "Machine";
                String additionalField = ownerType == OwnerType.User ? "Machine" : "User";

                using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
                {
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: before opening connection");
                    cnn.Open();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: after opening connection");
                    nLogStep = 3;
                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        nLogStep = 4;
                        cmd.CommandText = "select NtwType, Hash, ExpirationDate, ManualActivationStartDate, ReactivationStartDate, Quantity from License";
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: after reading from License table");
                        String storedHash = "";
                        nLogStep = 5;
                        try
                        {
                           
                            // With no row the indexing below throws into the inner catch, leaving
                            // lics null and storedHash empty, so the call ends in null either
                            // through a later exception or through the failed hash check.
                            reader.Read(); // there will always be only one row in License
                            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "GetLicencesData: reader[0]=" + reader[0].ToString());

                            nLogStep = 6;
                            // Quantity treats empty or NULL as 0, while NtwType has no such guard
                            // and throws on NULL.
                            lics = new Licences()
                            {
                                NtwType = Convert.ToInt32(reader[0]),
                                LicencesData = new System.Collections.ObjectModel.Collection<LicenceData>(),
                                Quantity = String.IsNullOrEmpty(reader[5].ToString()) ? 0 : Convert.ToInt32(reader[5])
                            };
                            // Text 0 counts as no expiration just as empty text does; in both
                            // cases ExpirationDate keeps whatever Licences sets by default.
                            if (reader[2].ToString() != "" && reader[2].ToString() != "0")
                            {
                                lics.ExpirationDate = Convert.ToDateTime(reader[2]);
                            }

                            if (reader[3].ToString() != "")
                            {
                                lics.ManualActivationStartDate = Convert.ToDateTime(reader[3]);
                            }
                            else
                            {
                                lics.ManualActivationStartDate = null;
                            }
                            if (reader[4].ToString() != "")
                            {
                                lics.ReactivationStartDate = Convert.ToDateTime(reader[4]);
                            }
                            else
                            {
                                lics.ReactivationStartDate = null;
                            }
                            nLogStep = 7;
                            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: before decrypting stored hash");
                            // Hash holds the encrypted Base64 text produced by ComputeHashSource,
                            // decrypted with the same salt key all writers use; if decryption
                            // throws, storedHash stays empty and VerifyHash later fails.
                            storedHash = CryptUtil.NovaCryptUtil.DecryptString(reader[1].ToString(), CryptUtil.NovaCryptUtil.SALT);
                            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: after decrypting stored hash");
                            nLogStep = 8;
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetLicencesData: Exception message: " + ex.ToString());
                            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetLicencesData: nLogStep=" + nLogStep + "; oemID=" + oemID + "; productName=" + productName);
                        }
                        finally
                        {
                            reader.Close();
                        }
                        // Column order matches the positional reads below, with index 0 the
                        // owner's name and 4 the other owner column. The optional filter keeps
                        // only owners with a recorded operation, treating LastOperation 0 or NULL
                        // as unused.
                        cmd.CommandText = "select " + field + ",Licensed,Disabled,Changes," + additionalField + ",LastOperation,Connection,Timeslot,MachineID,FriendlyName,Operations from " + table + (checkUsedLicenses ? " where NOT (LastOperation='0' or typeof(LastOperation)='null')" : String.Empty);
                        reader = cmd.ExecuteReader();
                        nLogStep = 9;
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: after execute reader machines/users");
                        while (reader.Read())
                        {
                            // Each row converts strictly: an empty Changes, LastOperation,
                            // Connection or Operations value throws, the outer catch runs with
                            // hashOk still false, and the whole call returns null. Only Timeslot
                            // falls back to 0 when empty.
                            lics.LicencesData.Add(new LicenceData()
                            {
                                LicensedTo = reader[0].ToString(),
                                Licensed = reader[1].ToString() == "1" ? true : false,
                                Disabled = reader[2].ToString() == "1" ? true : false,
                                Changes = Convert.ToInt32(reader[3].ToString()),
                                Stop = 0,
                                LicensedToAdditional = reader[4].ToString(),
                                LastOperation = Convert.ToInt64(reader[5].ToString()),
                                Connection = (ConnectionType)Convert.ToInt32(reader[6]),
                                Timeslot = String.IsNullOrEmpty(reader[7].ToString()) ? 0 : Convert.ToInt32(reader[7].ToString()),
                                MachineID = reader[8].ToString(),
                                FriendlyName = reader[9].ToString(),
                                Operations = Convert.ToInt32(reader[10].ToString())
                            });
                        }
                        nLogStep = 10;
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: after reading all machines/users");

                        reader.Close();
                        cmd.Dispose();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: before closing connection");
                        cnn.Close();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: after closing connection");
                        nLogStep = 11;
                        // Runs after the connection is closed, since ComputeHashSource opens its
                        // own. Example: an empty storedHash decodes to zero bytes, fails the
                        // 20-byte check and gives false; text that is not Base64 throws into the
                        // outer catch, with the same null result.
                        hashOk = VerifyHash(storedHash,  oemID,  logModules,  moduleID,  isEnabled);
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: isHashOk = " + hashOk.ToString());
                        nLogStep = 12;
                    }
                }
            } catch ( Exception  exc ){
                Utils.WriteLog( logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName( new StackFrame( true ).GetFileName() ), new StackFrame( true ).GetFileLineNumber(), "ERROR", "GetLicencesData: Exception Message : " + exc.ToString() );
                Utils.WriteLog( logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName( new StackFrame( true ).GetFileName() ), new StackFrame( true ).GetFileLineNumber(), "ERROR", "GetLicencesData: nLogStep=" + nLogStep + "; oemID=" + oemID + "; productName=" + productName );
            }
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetLicencesData: isHashOk = " + hashOk.ToString());
            // The activation-date check below sits outside the try, so a missing registry value or
            // a malformed key entry throws to the caller instead of returning null.
            if (hashOk)
            {
                // Runs only when a key file exists and the provider's KRC entry is 0, and then
                // only when the key carries an ActivateBefore value later than a fixed cutoff; all
                // three dates compared are Windows file times read as UTC.
                if(Ops.UtilOps.HasFile(oemID, Ops.FileType.Key) && Ops.UtilOps.GetKey(oemID, "KRC", Ops.FileType.Provider, null, true) == "0")
                {
                    String utcMaNETActivationDateStr = Ops.UtilOps.GetKey(oemID, "ActivateBefore", Ops.FileType.Key, null, true);
                    if(!String.IsNullOrEmpty(utcMaNETActivationDateStr))
                    {
                        DateTime utcMaNETActivationDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(utcMaNETActivationDateStr)), DateTimeKind.Utc);
                        if(utcMaNETActivationDate > new DateTime(2016, 9, 8))
                        {
                            DateTime utcDogActivationDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(Ops.UtilOps.GetKey(oemID, "ActivationDate", Ops.FileType.Key, null, false))), DateTimeKind.Utc);
                            String regKeyName = "SOFTWARE\\Prilaria\\" + productName + " " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + "Install";
                            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyName);
                            if(regKey != null)
                            {
                                var decActDate = CryptUtil.NovaCryptUtil.DecryptString(regKey.GetValue("Activation").ToString(), CryptUtil.NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);
                                DateTime utcRegistryActivatioDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(Convert.ToInt64(decActDate)), DateTimeKind.Utc);
                                // Rejects when the key file's ActivationDate is more than 24 hours
                                // after the registry's Activation value, or when the registry
                                // value is more than 24 hours after ActivateBefore. Example: a
                                // registry date 30 hours past ActivateBefore gives null, while 10
                                // hours past passes; differences in the other direction are
                                // negative and never reject.
                                if((utcDogActivationDate-utcRegistryActivatioDate).TotalHours > 24 ||
                                    (utcRegistryActivatioDate-utcMaNETActivationDate).TotalHours > 24)
                                {
                                    Utils.WriteLog( logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName( new StackFrame( true ).GetFileName() ), new StackFrame( true ).GetFileLineNumber(), "ERROR", "GetLicencesData: return NULL; Activation date for manual activation is not valid anymore" );
                                    return null;
                                }
                            }
                        }
                    }
                }
                return lics;
            }

            Utils.WriteLog( logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName( new StackFrame( true ).GetFileName() ), new StackFrame( true ).GetFileLineNumber(), "ERROR", "GetLicencesData: isHashOk == FALSE, return NULL" );
            Utils.WriteLog( logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName( new StackFrame( true ).GetFileName() ), new StackFrame( true ).GetFileLineNumber(), "ERROR", "GetLicencesData: nLogStep=" + nLogStep + "; oemID=" + oemID + "; productName=" + productName);
            return null;
        }
    }
    
    /// <summary>
    /// Treats hashValue as the decrypted Base64 output of ComputeHashSource. It requires at least
    /// 20 decoded bytes, the SHA-1 size of 160 bits over 8, then recomputes the value from the
    /// current tables and compares the two strings exactly. Invalid Base64 throws FormatException,
    /// which is not caught here; GetLicencesData calls this inside its try, so there it becomes a
    /// null result.
    /// </summary>
    public static bool VerifyHash(String hashValue, String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Byte[] buff = Convert.FromBase64String(hashValue);
        Int32 hashSize = 160 / 8;
        if(buff.Length < hashSize)
        {
            return false;
        }
        String newComputedHash = ComputeHashSource(oemID, logModules, moduleID, isEnabled);
        return hashValue == newComputedHash;
    }

    /// <summary>
    /// Under the licence lock, increments Changes for each listed owner matched by case-insensitive
    /// name plus exact MachineID, as long as its current count is below allowedChanges, then
    /// refreshes Hash. Returns the highest count seen before incrementing, plus one. Example:
    /// owners at 0 and 2 with allowedChanges 3 become 1 and 3 and the result is 3; an owner already
    /// at 3 stays at 3 but makes the result 4. No matching owner, or an exception before any match,
    /// returns 0.
    /// </summary>
    public static int SetLicenceChange(Object licensesLock, String oemID, OwnerType ownerType, List<LicenceData> owners, int allowedChanges, String logModules, int moduleID, bool isEnabled)
    {
        lock (licensesLock)
        {
            int retVal = -1;
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetLicenceChange: Begining");
            try
            {
                using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
                {
                    cnn.Open();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetLicenceChange: after opening connection");

                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        String table = ownerType == OwnerType.User ? "LicenseUserInfo" : "LicenseInfo";
                        String field = ownerType == OwnerType.User ? "User" : "Machine";
                        foreach (LicenceData ld in owners)
                        {
                            // Cleared per owner so each lookup binds only this owner's values.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@upperOwner", ld.LicensedTo.ToUpper());
                            cmd.Parameters.AddWithValue("@machineID", ld.MachineID);
                            cmd.CommandText = "select Changes from " + table + " where upper(" + field + ")=@upperOwner and MachineID=@machineID";
                            SQLiteDataReader result = cmd.ExecuteReader();
                            if (result.HasRows)
                            {
                                result.Read();
                                int changes = Convert.ToInt32(result[0]);
                                result.Close();
                                if (changes < allowedChanges)
                                {
                                    // Binds the same upper-cased name as the lookup under a second
                                    // name; the lookup's machineID parameter is reused as is.
                                    cmd.Parameters.AddWithValue("@newUpperOwner", ld.LicensedTo.ToUpper());
                                    cmd.CommandText = "update " + table + " set Changes=Changes + 1 where upper(" + field + ")=@newUpperOwner and MachineID=@machineID";
                                    cmd.ExecuteNonQuery();
                                }
                                // Uses the count read before the increment, so the return value
                                // reflects the state before this call.
                                if (changes > retVal)
                                {
                                    retVal = changes;
                                }
                            }
                            else
                            {
                                result.Close();
                            }

                        }
                        String encHash = CryptUtil.NovaCryptUtil.EncryptString(ComputeHashSource(oemID, logModules, moduleID, isEnabled), CryptUtil.NovaCryptUtil.SALT);
                        cmd.CommandText = "update License set Hash='" + encHash + "'";
                        cmd.ExecuteNonQuery();
                    }
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SetLicenceChange: Exception and null return : " + ex.Message);
            }
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetLicenceChange: Before ending with result " + retVal.ToString());
            // The +1 turns the starting -1 into 0 when nothing matched.
            return retVal + 1;
        }
    }

    /// <summary>
    /// Replaces the admin_password value in dbinfo only when passwords.OldPassword equals the
    /// stored value exactly; otherwise returns the text passwords don't match. Exceptions from the
    /// check or the update become the returned message, and success returns an empty string.
    /// Without an admin_password row the check fails, so the update never runs.
    /// </summary>
    public static String SetAdminPassword(PasswordPair passwords, String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetAdminPassword: Begining");
        String error = "";
        try
        {
            if (CheckAdminPassword(passwords.OldPassword, oemID, logModules, moduleID, isEnabled))
            {
                using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
                {
                    cnn.Open();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetAdminPassword: after opening connection");

                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.Parameters.AddWithValue("@pass", passwords.NewPassword);
                        cmd.CommandText = "update dbinfo set value=@pass where pkname='admin_password'";
                        cmd.ExecuteNonQuery();
                    }
                    cnn.Close();
                }
            }
            else
            {
                error = "passwords don't match";
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SetAdminPassword: exception - " + ex.Message);
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetAdminPassword: Returning " + error);
        return error;
    }


    /// <summary>
    /// Compares the first admin_password value in dbinfo with password by ordinal, case-sensitive
    /// string equality and returns false when there is no such row. It has no catch, so connection
    /// or query errors reach the caller; SetAdminPassword turns them into its error text.
    /// </summary>
    public static bool CheckAdminPassword(String password, String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckAdminPassword: Begining");
        bool result = false;
        using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
        {
            cnn.Open();
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckAdminPassword: after opening connection");

            using (SQLiteCommand cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "select value from dbinfo where pkname='admin_password' limit 1";
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    result = reader[0].ToString() == password;
                }
                reader.Close();
            }
            cnn.Close();
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "CheckAdminPassword: Returning " + result.ToString());
        return result;
    }

    /// <summary>
    /// Returns the stored admin_password value, or an empty string when the row is absent; a NULL
    /// value also reads as empty. Errors propagate to the caller.
    /// </summary>
    public static String GetAdminPassword(String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetAdminPassword: Begining");

        String adminPassword = String.Empty;

        using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
        {
            cnn.Open();
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetAdminPassword: after opening connection");

            using (SQLiteCommand cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "select value from dbinfo where pkname='admin_password' limit 1";
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    reader.Read();
                    adminPassword = reader[0].ToString();
                }
                reader.Close();
                cmd.Dispose();
            }
            cnn.Close();
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetAdminPassword: Ending");
        return adminPassword;
    }

    /// <summary>
    /// Under the telemetry lock, purges old rows from the Analytics table of the separate analytics
    /// database, then returns every remaining row as a pair of data text and parsed timestamp.
    /// Returns an empty list when nothing is left and null on any failure, including one timestamp
    /// that Convert.ToDateTime cannot parse.
    /// </summary>
    public static List<KeyValuePair<string, DateTime>> GetTelemetryData(Object telemetryLock, String oemID, String logModules, int moduleID, bool isEnabled)
    {
        lock (telemetryLock)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetTelemetryData: Begining");
            List<KeyValuePair<string, DateTime>> result = new List<KeyValuePair<string, DateTime>>();
            try
            {
                using (SQLiteConnection cnn = DbManager.CreateAnalyticsConnection(oemID))
                {
                    cnn.Open();
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetTelemetryData: after opening connection");
                    using (SQLiteCommand cmd = cnn.CreateCommand())
                    {
                        // The cutoff is now minus two days in Date_TIME_FORMAT, while date()
                        // yields only the yyyy-MM-dd part; a date-only string sorts before the
                        // same date with a time appended, so rows from the cutoff's own calendar
                        // day are purged too. Example: with the cutoff at 10:00 two days back, a
                        // row from 23:00 that day is deleted.
                        cmd.CommandText = "delete from Analytics where date(Timestamp) < '" + DateTime.Now.AddDays(-2).ToString(Date_TIME_FORMAT) + "'";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "select Data, Timestamp from Analytics";
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Timestamps written by AddTelemetryData parse back to whole-second
                            // values, which DeleteTelemetryData formats again to find the same
                            // rows.
                            result.Add(new KeyValuePair<string, DateTime>(reader[0].ToString(), Convert.ToDateTime(reader[1])));
                        }
                        reader.Close();
                        cmd.Dispose();
                    }
                    cnn.Close();
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetStatisticData: Exception and false return: " + exc.Message);
                return null;
            }
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetStatisticData: Before ending with result: " + result);
            return result;
        }
    }

    /// <summary>
    /// Under the telemetry lock, deletes each Analytics row whose Data and Timestamp text equal a
    /// pair from data. The timestamp is matched as text after formatting it in Date_TIME_FORMAT, so
    /// a row whose stored text differs, for example by fractional seconds, is not found. A null or
    /// empty list does nothing; failures are logged and swallowed.
    /// </summary>
    public static void DeleteTelemetryData(Object telemetryLock, String oemID, List<KeyValuePair<string, DateTime>> data, String logModules, int moduleID, bool isEnabled)
    {
        lock (telemetryLock)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteTelemetryData: Begining");
            try
            {
                if (data != null && data.Count > 0)
                {
                    using (SQLiteConnection cnn = DbManager.CreateAnalyticsConnection(oemID))
                    {
                        cnn.Open();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteTelemetryData: after opening connection");
                        using (SQLiteCommand cmd = cnn.CreateCommand())
                        {
                            foreach (KeyValuePair<String, DateTime> kvp in data)
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@data", kvp.Key);
                                // Data is bound as a parameter, while the timestamp is inserted as
                                // formatted text and compared as a string.
                                cmd.CommandText = "delete from Analytics where Data=@data and Timestamp='" + kvp.Value.ToString(Date_TIME_FORMAT) + "'";
                                cmd.ExecuteNonQuery();
                            }
                            cmd.Dispose();
                            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteTelemetryData: After deleting data");
                        }
                        cnn.Close();
                    }
                }
                else
                {
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteTelemetryData: nothing to be deleted");
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeleteTelemetryData: Excetion : " + exc.Message);
                return;
            }
        }
    }

    /// <summary>
    /// Under the telemetry lock, purges rows older than three days, a wider window than
    /// GetTelemetryData's two, and inserts each pair as Data plus its timestamp in
    /// Date_TIME_FORMAT, which drops fractional seconds. A null or empty list skips the purge as
    /// well. Failures are logged and swallowed, and inserts done before a failure remain.
    /// </summary>
    public static void AddTelemetryData(Object telemetryLock, String oemID, List<KeyValuePair<string, DateTime>> data, String logModules, int moduleID, bool isEnabled)
    {
        lock(telemetryLock)
        {
            try
            {
                if (data != null && data.Count > 0)
                {
                    using (SQLiteConnection cnn = DbManager.CreateAnalyticsConnection(oemID))
                    {
                        cnn.Open();
                        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTelemetryData: after opening connection");
                        using (SQLiteCommand cmd = cnn.CreateCommand())
                        {
                            // Same date-only comparison as in GetTelemetryData, so the cutoff's
                            // whole calendar day is removed as well.
                            cmd.CommandText = "delete from Analytics where date(Timestamp) < '" + DateTime.Now.AddDays(-3).ToString(Date_TIME_FORMAT) + "'";
                            cmd.ExecuteNonQuery();
                            foreach (KeyValuePair<String, DateTime> kvp in data)
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@data", kvp.Key);
                                cmd.CommandText = "insert into Analytics(Data, Timestamp) values (@data, '" + kvp.Value.ToString(Date_TIME_FORMAT) + "')";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        cnn.Close();
                    }
                }
                else
                {
                    Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "AddTelemetryData: there is nothing to be added");
                }
            }
            catch (Exception exc)
            {
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "AddTelemetryData: Excetion : " + exc.Message);
                return;
            }
        }
    }

    /// <summary>
    /// Reads two named values from the HKLM key built from productName, the entry assembly's major
    /// version and oemID. When the sendTelemetry value is present and non-empty, returns it paired
    /// with the lastInstallSendTelemetry value, substituting DateTime.MinValue as text when the
    /// second is missing; otherwise returns null. Any registry error also returns null.
    /// </summary>
    public static KeyValuePair<String, String>? GetLocalMachineTelemetrySettings(String oemID, String sendTelemetry, String lastInstallSendTelemetry, String productName)
    {
        String retSendTelemetry = null;
        String retLastInstallSendTelemetry = null;
        try
        {
            String regKeyName = "SOFTWARE\\Prilaria\\" + productName + " " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + oemID;
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyName);
            if (regKey != null)
            {
                // Checking GetValueNames first means a missing value leaves its result null
                // instead of calling ToString on null.
                if (regKey.GetValueNames().Contains(sendTelemetry))
                {
                    retSendTelemetry = regKey.GetValue(sendTelemetry).ToString();
                }
                if (regKey.GetValueNames().Contains(lastInstallSendTelemetry))
                {
                    retLastInstallSendTelemetry = regKey.GetValue(lastInstallSendTelemetry).ToString();
                }
            }
            // When the key does not exist regKey is null and this call throws; the catch turns
            // that into the same null result as a key without the values.
            regKey.Close();
        }
        catch {
            return null;
        }
        if (!String.IsNullOrEmpty(retSendTelemetry))
        {
            if (String.IsNullOrEmpty(retLastInstallSendTelemetry))
            {
                // Formatted with the current culture's DateTime.ToString, so the placeholder text
                // depends on locale settings.
                retLastInstallSendTelemetry = DateTime.MinValue.ToString();
            }
            return new KeyValuePair<String, String>(retSendTelemetry, retLastInstallSendTelemetry);
        }

        return null;
    }

    /// <summary>
    /// Scans ProxySettings for the UseHttpConnection row and returns its value parsed as a boolean,
    /// the True or False text SetUseHttpSetting writes. Returns false when the row, the table's
    /// rows or the connection are missing, or when the value does not parse.
    /// </summary>
    public static bool GetUseHttpSetting(String oemID, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetUseHttpSetting: Begining");
        bool proxy = false;
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetUseHttpSetting: after opening connection");
                SQLiteCommand cmd = cnn.CreateCommand();
                cmd.CommandText = "select Name, Value from ProxySettings";
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (reader[0].ToString() == "UseHttpConnection")
                        {
                            proxy = Convert.ToBoolean(reader[1]);
                            break;
                        }
                    }
                }
                else
                {
                    reader.Close();
                    cmd.Dispose();
                    cnn.Close();
                    return proxy;
                }
                reader.Close();
                cmd.Dispose();
                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetUseeHttpSetting: Exception : " + ex.Message);
            String x = ex.Message;
        }
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetUseeHttpSetting: Before ending with null return");
        return proxy;
    }

    /// <summary>
    /// Replaces the single UseHttpConnection row with the given value as True or False text.
    /// SetProxySettings leaves this row alone, so the two settings can be saved independently.
    /// Failures are only logged.
    /// </summary>
    public static void SetUseHttpSetting(String oemID, bool useHttpConnection, String logModules, int moduleID, bool isEnabled)
    {
        Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetUseHttpSetting: Begining");
        try
        {
            using (SQLiteConnection cnn = DbManager.CreateConnection(oemID))
            {
                cnn.Open();
                Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetUseHttpSetting: after opening connection");
                SQLiteCommand cmd = cnn.CreateCommand();
                // Delete then insert keeps exactly one row for the name, whether or not one
                // existed before.
                cmd.CommandText = "delete from ProxySettings where Name='UseHttpConnection'";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "insert into ProxySettings (Name, Value) values ('UseHttpConnection','" + useHttpConnection.ToString() + "')";
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cnn.Close();
            }
        }
        catch (Exception ex)
        {
            Utils.WriteLog(logModules, moduleID, isEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "Error", "SetUseHttpSetting: Error - " + ex.Message);
        }
    }

}
