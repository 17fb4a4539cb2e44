/*
 * Reads and writes presets, the links between them and their owning users in a SQLite database
 * that is picked either by an OEM id (DbManager.CreateConnection) or by a file path
 * (DbManager.CreateCustomPathConnection). Each public method creates a connection in a using
 * block, hands it to a private helper or runs its own query, and turns exceptions into a log entry
 * plus a fallback value: null, an empty collection, 0, Guid.Empty or the exception text. The
 * helpers taking a SQLiteConnection call Open and Close themselves, so callers pass a newly
 * created connection that is not yet open. A preset row keeps two timestamps, the LastSave text
 * and the FileTimeLastSave file-time number; saving writes both, and readers fall back from one to
 * the other or take the later one. Saving a tree runs as one transaction: resolve or insert the
 * user, drop the profile's old temporary presets and links, upsert presets, insert links, then
 * refresh the timestamps of profiles that link to the tree.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceModel;
using ServiceClient;

namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        #region Profiles

        /// <summary>
        /// Returns the private presets in the database at dbPath, leaving out rows that are both
        /// vendor and default. A non-empty userId narrows the list to presets owned by that user,
        /// and Guid.Empty returns them for every owner. A SQLiteException gives null and any other
        /// escaping exception gives an empty collection, while a failure while reading rows still
        /// returns the presets read before it.
        /// </summary>
        public Collection<Preset> GetAllPrivatePresetsCustomPath(string dbPath, Guid userId)
        {
            // This empty collection is returned only when a non-SQLite exception escapes; the
            // success path returns userPresetTree instead.
            Collection<Preset> result = new Collection<Preset>();
            // Each log call passes the source file name and line taken from frame 0 of a new
            // StackTrace, which is the frame of the method making the call, so entries point back
            // into this method.
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "GetAllPrivatePresetsCustomPath: Begining");
            try
            {
                // The using block disposes the connection even when the method returns from inside
                // it.
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    Collection<Preset> userPresetTree = new Collection<Preset>();
                    Preset preset = null;
                    conn.Open();
                    Utils.WriteLog(
                        LogRegistryMonitor.LogModules,
                        LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                        new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                        LogLevel.TRACE.ToString("G"),
                        "GetAllPrivatePresetsCustomPath: After opening connection");
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Reader columns are read by position 0 to 8 below, so this column order
                        // must stay in step with the dr[...] indexes.
                        cmd.CommandText = "select PKGuid, PresetName, FKOwner, IsProfile, Data, IsVendor, LastSave, TypeGuid, FileTimeLastSave from preset where IsPrivate=1 and not (IsVendor=1 and IsDefault=1)";
                        if(userId != Guid.Empty)
                        {
                            // FKOwner is compared with the Guid in "N" format (32 hex digits
                            // without hyphens), the same format SavePresetTree writes into
                            // FKOwner.
                            cmd.CommandText += "and FKOwner='" + userId.ToString("N") + "'";
                        }
                        SQLiteDataReader dr = cmd.ExecuteReader();
                        try
                        {
                            // Each row becomes one Preset; a row that fails to convert ends the
                            // loop through the catch below, and the presets added so far are kept.
                            while (dr.Read())
                            {
                                DateTime lastSave;
                                try
                                {
                                    // LastSave is stored as text; when it cannot be converted to a
                                    // DateTime, the file-time column is used instead.
                                    lastSave = Convert.ToDateTime(dr[6]);
                                }
                                catch
                                {
                                    // FileTimeLastSave holds 100-nanosecond ticks counted from
                                    // 1601-01-01 UTC, so the value is rebuilt as a UTC DateTime;
                                    // if this conversion also fails, the exception ends the read
                                    // loop.
                                    lastSave = DateTime.FromFileTimeUtc(Convert.ToInt64(dr[8]));
                                }
                                // Guid.Parse accepts the "N" format strings stored in PKGuid,
                                // FKOwner and TypeGuid; a value that does not parse ends the read
                                // loop.
                                preset = new Preset()
                                {
                                    Id = Guid.Parse(dr[0].ToString()),
                                    Name = dr[1].ToString(),
                                    Owner = Guid.Parse(dr[2].ToString()),
                                    IsProfile = Convert.ToBoolean(dr[3]),
                                    Data = dr[4].ToString(),
                                    IsVendor = Convert.ToBoolean(dr[5]),
                                    LastSave = lastSave,
                                    TypeGuid = Guid.Parse(dr[7].ToString())
                                };
                                userPresetTree.Add(preset);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is logged and not rethrown, so the caller gets the partial
                            // list with no sign that rows were skipped.
                            Utils.WriteLog(
                                LogRegistryMonitor.LogModules,
                                LogRegistryMonitor.ModuleID,
                                LogRegistryMonitor.IsEnabled,
                                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                                LogLevel.ERROR.ToString("G"),
                                "GetAllPrivatePresetsCustomPath: Exception when reading presets: " + ex.Message);
                        }
                        finally
                        {
                            // The reader is closed before the connection so the connection can be
                            // closed cleanly below.
                            dr.Close();
                        }
                    }
                    conn.Close();
                    Utils.WriteLog(
                        LogRegistryMonitor.LogModules,
                        LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                        new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                        LogLevel.TRACE.ToString("G"),
                        "GetAllPrivatePresetsCustomPath: Ending with return data");
                    // Success path: the filled list is returned and the using block then disposes
                    // the connection.
                    return userPresetTree;
                }
            }
            catch (SQLiteException se)
            {
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                    new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                    LogLevel.ERROR.ToString("G"),
                    "GetAllPrivatePresetsCustomPath: SQLiteException : " + se.Message);
                // Null marks a SQLite failure, such as a database file that cannot be opened,
                // unlike the empty collection returned for other exceptions.
                return null;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                    new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                    LogLevel.ERROR.ToString("G"),
                    "GetAllPrivatePresetsCustomPath: Exception: " + ex.Message);                
            }
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "GetAllPrivatePresetsCustomPath: Ending with null return");
            // Reached only after a non-SQLite exception, so the caller gets an empty collection
            // here.
            return result;
        }

        /// <summary>
        /// Saves every preset in the tree, not only temporary ones, by calling the helper with
        /// saveNonTemporary set; each preset keeps its own LastSave. Returns an empty string on
        /// success, or the exception message.
        /// </summary>
        public string SaveCompletePresetTree(PresetTreeData presetTree, string oemID)
        {
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "SaveCompletePresetTree: Begining");
            string result = "";
            try
            {
                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    // Arguments: OEM connection (isCustomPath false, no dbPath) and
                    // saveNonTemporary true, so every preset is written and the profile timestamp
                    // refresh at the end of the helper is skipped.
                    return SavePresetTree(conn, presetTree, false, oemID, null, true);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                    new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                    LogLevel.ERROR.ToString("G"),
                    "SaveCompletePresetTree: Exception: " + ex.Message);
                // This catch sees only exceptions that escape the helper, for example from opening
                // the connection or starting the transaction; failures inside the transaction come
                // back as the helper's return string.
                result = ex.Message;
            }
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "SaveCompletePresetTree: Ending with return value");
            return result;
        }

        /// <summary>
        /// Returns the later of a preset's two stored save times as a UTC file time (100 ns ticks
        /// since 1601), read from the database at dbPath, or 0 when nothing could be read.
        /// </summary>
        public long GetLastSaveDateCustomPath(Guid presetID, string dbPath)
        {
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "GetLastSaveDateCustomPath: Begining get last save date for preset with id: " + presetID.ToString());
            try
            {
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    // The helper opens and closes the connection itself; the using block then
                    // disposes it.
                    return GetLastSaveDate(presetID, conn);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                    new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                    LogLevel.ERROR.ToString("G"),
                    "GetLastSaveDateCustomPath: Exception: " + ex.Message);
            }
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.ERROR.ToString("G"),
                "GetLastSaveDateCustomPath: Ending with return value: 0");
            // 0 here also matches what the helper returns for an unknown preset id, so callers
            // cannot tell a failure from a missing date.
            return 0;
        }

        /// <summary>
        /// Same lookup as GetLastSaveDateCustomPath, but against the database chosen by oemID.
        /// </summary>
        public long GetLastSaveDate(Guid presetID, string oemID)
        {
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "GetLastSaveDate(Guid presetID, String oemID): Begining get last save date for preset with id: " + presetID.ToString());
            try
            {
                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    return GetLastSaveDate(presetID, conn);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                    new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                    LogLevel.TRACE.ToString("G"),
                    "GetLastSaveDate(Guid presetID, String oemID): Exception : " + ex.Message);
            }
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.ERROR.ToString("G"),
                "GetLastSaveDate(Guid presetID, String oemID): Ending with return value: 0");
            return 0;
        }

        /// <summary>
        /// Reads LastSave and FileTimeLastSave with two separate queries, each with its own try, so
        /// a failure on one column still lets the other be read; whichever column fails stays 0.
        /// </summary>
        private long GetLastSaveDate(Guid presetID, SQLiteConnection connection)
        {
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "GetLastSaveDate(Guid presetID, SQLiteConnection connection): Begining for preset id: " + presetID.ToString());
            // Both start at 0, so a column that cannot be read never wins the comparison at the
            // end; when both fail the result is 0.
            long lastSaveFromDB = 0;
            long fileSavedate = 0;
            // The connection passed in is opened here and closed before returning, so callers hand
            // over an unopened connection.
            connection.Open();
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "GetLastSaveDate: After opening connection");
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // The preset is looked up by PKGuid in "N" format, the format SavePresetTree
                // writes.
                cmd.CommandText = "select LastSave from preset where PKGuid='" + presetID.ToString("N") + "'";
                SQLiteDataReader dr = null;
                try
                {
                    dr = cmd.ExecuteReader();
                    // The result of Read is not checked: when no row matches, dr[0] throws, the
                    // error is logged and lastSaveFromDB stays 0.
                    dr.Read();
                    // The LastSave text is parsed into a DateTime and turned into a UTC file time
                    // so it can be compared with FileTimeLastSave.
                    lastSaveFromDB = Convert.ToDateTime(dr[0]).ToFileTimeUtc();
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(
                        LogRegistryMonitor.LogModules,
                        LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                        new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                        LogLevel.ERROR.ToString("G"),
                        "GetLastSaveDate(Guid presetID, SQLiteConnection connection): Exception reading LastSave : " + ex.Message);
                }
                finally 
                {
                    dr.Close();
                }
                // The same command is run again with new text; the first reader was already closed
                // in the finally block above.
                cmd.CommandText = "select FileTimeLastSave from preset where PKGuid='" + presetID.ToString("N") + "'";
                try
                {
                    dr = cmd.ExecuteReader();
                    dr.Read();
                    // FileTimeLastSave is stored as the decimal text of a file time, so it is
                    // converted directly to a long.
                    fileSavedate = Convert.ToInt64(dr[0]);
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(
                        LogRegistryMonitor.LogModules,
                        LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                        new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                        LogLevel.ERROR.ToString("G"),
                        "GetLastSaveDate(Guid presetID, SQLiteConnection connection): Exception reading FileTimeLastSave : " + ex.Message);
                }
                finally
                {
                    dr.Close();
                }
            }
            connection.Close();
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "GetLastSaveDate(Guid presetID, SQLiteConnection connection): Before ending with return data: " + (lastSaveFromDB > fileSavedate ? lastSaveFromDB : fileSavedate));
            // The later timestamp wins. Example: LastSave converts to 132000000000000000 and
            // FileTimeLastSave is 132000000050000000; the second is 50,000,000 ticks (5 seconds)
            // later and is returned.
            return lastSaveFromDB > fileSavedate ? lastSaveFromDB : fileSavedate;
        }

        /// <summary>
        /// Saves a partial tree by calling the helper with saveNonTemporary false: only temporary
        /// presets and the profile root are written, both stamped with the current time, and
        /// profiles that link to the tree's first preset get fresh timestamps. Returns an empty
        /// string on success, or the error text.
        /// </summary>
        public string SavePresetTree(PresetTreeData presetTree, string oemID)
        {
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "SavePresetTree(PresetTreeData, String): Begining");
            string result = "";
            try
            {
                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    // Arguments: OEM connection, no custom path, saveNonTemporary false.
                    return SavePresetTree(conn, presetTree, false, oemID, null, false);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                    new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                    LogLevel.ERROR.ToString("G"),
                    "SavePresetTree(PresetTreeData, String): Exception : " + ex.Message);
                result = ex.Message;
            }
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "SavePresetTree(PresetTreeData, String): Ending with return value: " + result);
            return result;
        }

        /// <summary>
        /// Writes a preset tree inside one transaction and returns an empty string, or the
        /// exception message after a rollback. Steps in order: find or create the user row, delete
        /// the profile's old temporary presets and its links, upsert the selected presets, insert
        /// the tree's links, and refresh the timestamps of linked profiles. Presets must hold at
        /// least one element, because Presets[0] is read both for the profile id and for the final
        /// refresh; an empty list throws inside the try and is rolled back.
        /// </summary>
        private string SavePresetTree(SQLiteConnection conn, PresetTreeData presetTree, bool isCustomPath, string oemID, string dbPath, bool saveNonTemporary)
        {
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "SavePresetTree(SQLiteConnection, PresetTreeData, Boolean, String, String, Boolean): Begining");
            // An empty string is the success value; on failure it is replaced by the exception
            // message.
            string result = "";
            conn.Open();
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "SavePresetTree: After opening connection");
            using (SQLiteCommand sqlCmd = conn.CreateCommand())
            {
                // Every statement below is bound to this transaction, so a failure at any step
                // leaves the database unchanged.
                SQLiteTransaction tran = conn.BeginTransaction();
                sqlCmd.Connection = conn;
                sqlCmd.Transaction = tran;
                try
                {
                    // With isCustomPath set, the user is looked up in the dbPath database through
                    // GetUserIdCustomPath, which opens a connection of its own; otherwise the
                    // lookup goes by oemID.
                    Guid storedUserId = Guid.Empty;
                    if (isCustomPath)
                    {
                        storedUserId = GetUserIdCustomPath(presetTree.User.Name, presetTree.User.Domain, dbPath);
                    }
                    else
                    {
                        storedUserId = GetUserId(presetTree.User.Name, presetTree.User.Domain, oemID);
                    }
                    // Guid.Empty means the name and domain are not stored: the tree's own user id
                    // is kept, or a new one is generated when it is empty, and a user row is
                    // inserted with name and domain as parameters.
                    if (storedUserId == Guid.Empty)
                    {
                        if (presetTree.User.Id == Guid.Empty)
                        {
                            presetTree.User.Id = Guid.NewGuid();
                        }
                        storedUserId = presetTree.User.Id;
                        sqlCmd.Parameters.AddWithValue("@name", presetTree.User.Name);
                        sqlCmd.Parameters.AddWithValue("@domain", presetTree.User.Domain);
                        sqlCmd.CommandText = "insert into user (PKGuid, Name, Domain) values ('" + storedUserId.ToString("N") + "',@name,@domain)";
                        sqlCmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // An existing user keeps the id stored in the database, which replaces the
                        // id the tree arrived with, so presets below are owned by the stored id.
                        presetTree.User.Id = storedUserId;
                    }

                    //Delete old Profile-tree
                    Guid profileID = Guid.Empty;
                    // The first link's Context identifies the profile whose tree is being
                    // replaced. Presets are deleted first because that statement finds them
                    // through the link rows deleted next; only presets flagged IsTemporary are
                    // removed, and non-temporary children stay.
                    if (presetTree.Links.Count > 0)
                    {
                        profileID = presetTree.Links[0].Context;
                        sqlCmd.CommandText = "delete from preset where IsTemporary=1 and PKGuid in (select FKChild from link where Context='" + profileID.ToString("N") + "')";
                        sqlCmd.ExecuteNonQuery();
                        sqlCmd.CommandText = "delete from link where Context='" + profileID.ToString("N") + "'";
                        sqlCmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // Without links, the first preset is taken as the profile root, so it is
                        // still written when saveNonTemporary is false.
                        profileID = presetTree.Presets[0].Id;
                    }

                    foreach (Preset preset in presetTree.Presets)
                    {
                        //Needed to add preset for the right user when adding new event firing user like user mountin wizard admin!
                        preset.Owner = presetTree.User.Id;
                        // Only temporary presets, the profile root, or every preset when
                        // saveNonTemporary is set, are written; other presets are skipped.
                        if (preset.IsTemporary || preset.Id == profileID || saveNonTemporary)
                        {
                            preset.Owner = storedUserId;
                            // A shared preset flagged as default takes over the default slot for
                            // its TypeGuid inside its group (vendor or non-vendor). The current
                            // default's Data is rewritten with SetDefaultFlag(..., false), and the
                            // update clears IsDefault on the rows matching the same filter. This
                            // runs before the upsert below, so when the preset being saved was
                            // itself the stored default, the upsert sets IsDefault back to 1 with
                            // the new data.
                            if (preset.IsDefault && !preset.IsPrivate)
                            {
                                if (preset.IsVendor)
                                {
                                    sqlCmd.CommandText = "select data from preset where IsDefault=1 and IsVendor=1 and TypeGuid='" + preset.TypeGuid.ToString("N") + "' limit 1";
                                    SQLiteDataReader dr = sqlCmd.ExecuteReader();
                                    if (dr.Read())
                                    {
                                        string oldPresetData = SetDefaultFlag(dr[0].ToString(), false);
                                        // The reader is closed before the update because the same
                                        // command object runs the next statement.
                                        dr.Close();
                                        // Parameters added to sqlCmd stay on it for every later
                                        // statement, so each statement here uses a parameter name
                                        // of its own.
                                        sqlCmd.Parameters.AddWithValue("@newData", oldPresetData);
                                        sqlCmd.CommandText = "update preset set IsDefault=0, data=@newData where IsDefault=1 and IsVendor=1 and TypeGuid='" + preset.TypeGuid.ToString("N") + "'";
                                        sqlCmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        dr.Close();
                                    }
                                }
                                else
                                {
                                    sqlCmd.CommandText = "select data from preset where IsDefault=1 and IsVendor=0 and TypeGuid='" + preset.TypeGuid.ToString("N") + "' limit 1";
                                    SQLiteDataReader dr = sqlCmd.ExecuteReader();
                                    if (dr.Read())
                                    {
                                        string oldPresetData = SetDefaultFlag(dr[0].ToString(), false);
                                        dr.Close();
                                        sqlCmd.Parameters.AddWithValue("@newNewData", oldPresetData);
                                        sqlCmd.CommandText = "update preset set IsDefault=0, data=@newNewData where IsDefault=1 and IsVendor=0 and TypeGuid='" + preset.TypeGuid.ToString("N") + "'";
                                        sqlCmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        dr.Close();
                                    }
                                }
                            }
                            sqlCmd.Parameters.AddWithValue("@presetName", preset.Name);
                            sqlCmd.Parameters.AddWithValue("@newNewNewData", preset.Data);
                            // A full save keeps the preset's own LastSave, written as text in
                            // Licensing.Date_TIME_FORMAT and as its UTC file time. A partial save
                            // stamps both with the current time, using SQLite strftime 'now' (UTC)
                            // and DateTime.UtcNow. "insert or replace" replaces a stored row when
                            // the insert conflicts on a unique constraint, so saving a preset
                            // again overwrites it.
                            if (saveNonTemporary)
                            {
                                sqlCmd.CommandText = "insert or replace into preset (PKGuid, FKOwner, TypeGuid, IsProfile, IsPrivate, IsTemporary, Data, PresetName, Usage, LastSave, IsDefault, IsVendor,FileTimeLastSave) values ('" + preset.Id.ToString("N") + "', '" + preset.Owner.ToString("N") + "', '" + preset.TypeGuid.ToString("N") + "', " + (preset.IsProfile ? 1 : 0) + ", " + (preset.IsPrivate ? 1 : 0) + ", " + (preset.IsTemporary ? 1 : 0) + ",@newNewNewData,@presetName, " + preset.Usage.ToString() + ", '" + preset.LastSave.ToString(Licensing.Date_TIME_FORMAT) + "'," + (preset.IsDefault ? 1 : 0) + ", " + (preset.IsVendor ? 1 : 0) + ",'" + preset.LastSave.ToFileTimeUtc().ToString()+"')";
                            }
                            else
                            {
                                sqlCmd.CommandText = "insert or replace into preset (PKGuid, FKOwner, TypeGuid, IsProfile, IsPrivate, IsTemporary, Data, PresetName, Usage, LastSave, IsDefault, IsVendor,FileTimeLastSave) values ('" + preset.Id.ToString("N") + "', '" + preset.Owner.ToString("N") + "', '" + preset.TypeGuid.ToString("N") + "', " + (preset.IsProfile ? 1 : 0) + ", " + (preset.IsPrivate ? 1 : 0) + ", " + (preset.IsTemporary ? 1 : 0) + ",@newNewNewData,@presetName, " + preset.Usage.ToString() + ", strftime('%Y-%m-%d %H:%M:%S','now')," + (preset.IsDefault ? 1 : 0) + ", " + (preset.IsVendor ? 1 : 0) + ",'"+DateTime.UtcNow.ToFileTimeUtc().ToString()+"')";
                            }

                            sqlCmd.ExecuteNonQuery();
                        }
                    }
                    Utils.WriteLog(
                        LogRegistryMonitor.LogModules,
                        LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                        new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                        LogLevel.TRACE.ToString("G"),
                        "SavePresetTree(SQLiteConnection, PresetTreeData, Boolean, String, String, Boolean): After adding presets: " + presetTree.Presets.Count.ToString());
                    // Links are inserted after the presets and after the old links of the same
                    // Context were deleted; Semantic goes in as a string parameter, and a failing
                    // insert rolls back the whole save.
                    foreach (Link link in presetTree.Links)
                    {
                        sqlCmd.Parameters.AddWithValue("@semantic", Convert.ToString(link.Semantic));
                        sqlCmd.CommandText = "insert into link (PKLink, FKParent, FKChild, FKParentLink, Semantic, Context) values ('" + link.LinkId.ToString("N") + "', '" + link.ParentId.ToString("N") + "', '" + link.ChildId.ToString("N") + "', '" + link.ParentLinkId.ToString("N") + "', @semantic, '" + link.Context.ToString("N") + "')";
                        sqlCmd.ExecuteNonQuery();
                    }

                    // For a partial save whose first preset is not a profile, every profile preset
                    // that appears as a Context of a link pointing at that preset gets both
                    // timestamps set to now. GetLastSaveDate for that profile then shows the
                    // change.
                    if (!presetTree.Presets[0].IsProfile && !saveNonTemporary)
                    {
                        sqlCmd.CommandText = "update preset set LastSave=strftime('%Y-%m-%d %H:%M:%S','now'),FileTimeLastSave='" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "' where IsProfile=1 and PKGuid in (select Context from Link where FKChild='" + presetTree.Presets[0].Id.ToString("N") + "')";
                        sqlCmd.ExecuteNonQuery();
                    }
                    // The commit comes before Close; the caller's using block disposes the
                    // connection afterwards.
                    tran.Commit();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(
                        LogRegistryMonitor.LogModules,
                        LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                        new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                        LogLevel.ERROR.ToString("G"),
                        "SavePresetTree(SQLiteConnection, PresetTreeData, Boolean, String, String, Boolean): Exception (and rollback) : " + ex.Message);
                    // The rollback undoes the user insert, the deletions and the upserts together,
                    // and the message is returned to the caller as the result.
                    tran.Rollback();
                    conn.Close();
                    result = ex.Message;
                }
            }
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "SavePresetTree(SQLiteConnection, PresetTreeData, Boolean, String, String, Boolean): Before returning result value: " + result);
            return result;
        }

        /// <summary>
        /// Repoints links from an old preset id (key) to a new one (value): for the pair A to B, a
        /// link from parent P to child A becomes P to B, unless P is a vendor preset. No
        /// transaction is used, so each update stands on its own; an exception stops the remaining
        /// pairs and leaves the earlier ones applied. Errors are only logged, and the caller gets
        /// no result.
        /// </summary>
        public void UpdateLinksModifiedPresets(Dictionary<Guid, Guid> modifiedPresets, string oemID)
        {
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "UpdateLinksModifiedPresets: Begining");
            try
            {
                using(SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    // This method opens the connection itself, unlike the public methods that
                    // leave that to a helper.
                    conn.Open();
                    Utils.WriteLog(
                        LogRegistryMonitor.LogModules,
                        LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled,
                        Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                        new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                        LogLevel.TRACE.ToString("G"),
                        "UpdateLinksModifiedPresets: After opening connection");
                    SQLiteCommand cmd = conn.CreateCommand();
                    foreach (KeyValuePair<Guid, Guid> link in modifiedPresets)
                    {
                        // Links whose parent is a vendor preset keep pointing at the old child id.
                        cmd.CommandText = "update link set FKChild='"+link.Value.ToString("N")+"' where FKChild='"+link.Key.ToString("N")+"' and FKParent not in (select PKGuid from preset where IsVendor=1)";
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch(Exception ex)
            {
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                    new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                    LogLevel.ERROR.ToString("G"),
                    "UpdateLinksModifiedPresets: Exception updating links - " + ex.Message);
            }
        }

        /// <summary>
        /// Looks up a user's id by name and domain in the database at dbPath through GetUserId on a
        /// connection of its own. Any exception is logged and gives Guid.Empty, which
        /// SavePresetTree takes to mean the user is not stored and must be inserted.
        /// </summary>
        private Guid GetUserIdCustomPath(string name, string domain, string dbPath)
        {
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "GetUserIdCustomPath: Begining");
            try
            {
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    // Returning inside the using block disposes the connection after GetUserId
                    // finishes.
                    return GetUserId(conn, name, domain);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                    LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled,
                    Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                    new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                    LogLevel.TRACE.ToString("G"),
                    "GetUserIdCustomPath: Exception : " + ex.Message);
            }
            Utils.WriteLog(
                LogRegistryMonitor.LogModules,
                LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled,
                Utils.LogClient, Path.GetFileName(new StackTrace(true).GetFrame(0).GetFileName()),
                new StackTrace(true).GetFrame(0).GetFileLineNumber(),
                LogLevel.TRACE.ToString("G"),
                "GetUserIdCustomPath: Before ending with empty return value");
            // Guid.Empty is returned only after an exception, and makes the caller insert a new
            // user row.
            return Guid.Empty;
        }
        #endregion
    }
}
