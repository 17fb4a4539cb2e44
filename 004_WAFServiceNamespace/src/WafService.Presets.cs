/*
 * Reads presets and profiles from an SQLite preset database and deletes presets from it. Profiles
 * are presets flagged IsProfile, and the link table ties a child preset (FKChild) to a parent
 * (FKParent) inside a containing Context. Each public method gets a fresh connection from
 * DbManager, usually chosen by oemID, builds its SQL by string concatenation, and logs its start,
 * its end and any errors through Utils.WriteLog. The read methods turn rows into Preset objects
 * and catch every exception, so callers get null, false or a partial collection instead of an
 * error. The two removal methods run all their statements in one transaction and return the
 * exception message on failure or an empty string on success. GetAllProfiles(String, Boolean) and
 * GetAllPublicProfilesCustomPath both delegate to the private GetAllProfiles overload, which opens
 * and closes the connection it is given.
 */
using System;
using System.Linq;
using System.IO;
using System.Data.SQLite;
using System.ServiceModel;
using System.Diagnostics;
using System.Collections.ObjectModel;
using ServiceClient;

using CryptUtil;
using Ops;


namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        #region preset

        #region getpreset
        /// <summary>
        /// Loads one preset by primary key. It returns null when no row matches, when a column
        /// fails to convert, or when the connection or query throws, so a null result alone does
        /// not say which of these happened.
        /// </summary>
        public Preset GetPreset(Guid id, String oemID)
        {
            // The two StackFrame(true) objects supply the source file name and line number that
            // WriteLog records. Every log call below repeats this pattern.
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetPreset: Begining reading preset with id " + id.ToString());
            try
            {//retrieve the preset by id from the active database
                Preset result = null;
                // The using block disposes the connection even when an exception escapes to the
                // outer catch. The explicit Close further down only runs on the normal path.
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        // Keys are stored as 32 hex digits with no hyphens, the Guid "N" format,
                        // so the id must be formatted the same way for the equality test to match.
                        command.CommandText = "select Data,IsPrivate,IsProfile,IsTemporary,FileTimeLastSave,FKOwner,TypeGuid,Usage,PresetName,IsDefault,IsVendor from preset where PKGuid='" + id.ToString("N") + "'";

                        var sqlreader = command.ExecuteReader();
                        try
                        {
                            // A single Read is used because PKGuid is the key, so at most the
                            // first row is turned into a Preset.
                            if (sqlreader.Read())
                            {
                                // The object initializer assigns result only after every
                                // conversion succeeds. If any conversion throws, for example a
                                // non-numeric FileTimeLastSave or a malformed FKOwner, result
                                // keeps its null value. Column indexes follow the order of the
                                // select list above.
                                result = new Preset()
                                {
                                    Id = id,
                                    Data = sqlreader[0].ToString(),
                                    IsPrivate = Convert.ToBoolean(sqlreader[1]),
                                    IsProfile = Convert.ToBoolean(sqlreader[2]),
                                    IsTemporary = Convert.ToBoolean(sqlreader[3]),
                                    LastSave = DateTime.FromFileTimeUtc(Convert.ToInt64(sqlreader[4])),
                                    Owner = Guid.Parse(sqlreader[5].ToString()),
                                    TypeGuid = Guid.Parse(sqlreader[6].ToString()),
                                    Usage = Convert.ToInt32(sqlreader[7]),
                                    Name = sqlreader[8].ToString(),                          
                                    IsDefault = Convert.ToBoolean(sqlreader[9]),
                                    IsVendor = Convert.ToBoolean(sqlreader[10])
                                };
                            }
                        }
                        catch (Exception e)
                        {
                            // A read or conversion error is logged here and not rethrown, so the
                            // method goes on to return the still-null result.
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                           (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetPreset: Exception reading preset from BD with version > 2- " + e.Message);
                        }
                        finally
                        {
                            // Closing the reader in finally frees the connection for Close even
                            // when conversion failed.
                            sqlreader.Close();
                        }
                    }
                    connection.Close();
                }

                // The success trace is written only when a row was found. A missing preset returns
                // null without a matching log line.
                if (result != null)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                   (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetPreset: Returning preset with name :" + result.Name + " and type: " + result.TypeGuid.ToString());
                }

                return result;
            }
            catch (Exception e)
            {
                // This catch handles failures outside the reader block, such as creating or
                // opening the connection, or running the query.
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                 (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetPreset: Exception " + e.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetPreset: Ending with null result");
            // Reached only through the outer catch, since the try block always returns.
            return null;
        }
        #endregion

        #region getallprofiles
        /// <summary>
        /// Lists profiles from the database selected by oemID, optionally only the non-private
        /// ones. Returns null if creating the connection or running the query throws.
        /// </summary>
        public Collection<Preset> GetAllProfiles(String oemID, bool onlyPublic)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetAllProfiles(String, Boolean): Begining reading all profiles. OnlyPublic parameter is " + onlyPublic.ToString());
            try
            {
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    // Returning from inside the using block still disposes the connection. The
                    // private overload opens and closes it itself.
                    return GetAllProfiles(connection, onlyPublic);
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetAllProfiles(String, Boolean): Exception : " + e.Message);
            }
            // Only reached after an exception, since the try block returns directly.
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetAllProfiles(String, Boolean): Ending with null return");
            return null;
        }
        #endregion

        #region getallpublicprofilescustompath
        /// <summary>
        /// Lists only public profiles from a database file given by path instead of by oemID.
        /// </summary>
        public Collection<Preset> GetAllPublicProfilesCustomPath(string dbPath)
        {
            // Starts as an empty collection, so any exception other than SQLiteException returns
            // an empty collection rather than null.
            Collection<Preset> presets = new Collection<Preset>();

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetAllPublicProfilesCustomPath: Begining reading from path : " + dbPath);
            try
            {
                using (SQLiteConnection connection = DbManager.CreateCustomPathConnection(dbPath))
                {
                    // onlyPublic is fixed to true here, so private profiles are never returned
                    // from a custom path.
                    presets = GetAllProfiles(connection, true);
                }
            }
            catch (SQLiteException ex)
            {
                // SQLite failures, such as a path that cannot be opened, are the only case that
                // returns null from this method.
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetAllPublicProfilesCustomPath: SQLiteException : " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetAllPublicProfilesCustomPath: Exception : " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetAllPublicProfilesCustomPath: Ending with null return");
            // On success this holds the rows read. After a non-SQLite exception it is still the
            // empty collection created above.
            return presets;
        }
        #endregion

        #region getallpublicprofiles

        /// <summary>
        /// Shared reader for both public profile listings. It opens the passed connection, runs the
        /// query, and closes the connection again, so the caller only creates and disposes it. The
        /// connection must not already be open, or Open throws to the caller.
        /// </summary>
        private Collection<Preset> GetAllProfiles(SQLiteConnection connection, bool onlyPublic)
        {
            Collection<Preset> presets = new Collection<Preset>();
            Preset preset = null;

            connection.Open();

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetAllProfiles(SQLiteConnection, Boolean): After opening connection");

            using (SQLiteCommand command = connection.CreateCommand())
            {//retrieve all profiles with the specialisation rules
                // The filter keeps only profile rows and leaves out vendor default presets, the
                // rows the default-preset lookups select. When onlyPublic is true it also requires
                // IsPrivate=0; when false, String.Empty adds nothing.
                command.CommandText = "select PKGuid, PresetName, FKOwner, Data, IsVendor, LastSave, IsPrivate, FileTimeLastSave from preset where IsProfile=1 and not (IsVendor=1 and IsDefault=1)" + (onlyPublic ? " and IsPrivate=0" : String.Empty);

                SQLiteDataReader sqlreader = command.ExecuteReader();
                try
                {
                    // The try wraps the whole loop, so a bad row ends the read and the method
                    // returns the profiles collected before it, not an error.
                    while (sqlreader.Read())
                    {
                        DateTime lastSave;

                        // LastSave is first read as a date-time value, which the delete methods
                        // write as 'YYYY-MM-DD HH:MM:SS' text via strftime. If it is missing or
                        // unparseable, the Windows file-time number in FileTimeLastSave is
                        // converted instead.
                        try
                        {
                            lastSave = Convert.ToDateTime(sqlreader[5]);
                        }
                        catch
                        {
                            // FileTimeLastSave counts 100-nanosecond ticks in UTC, which
                            // FromFileTimeUtc turns back into a UTC DateTime. If this conversion
                            // also throws, the exception reaches the outer catch and ends the
                            // loop.
                            lastSave = DateTime.FromFileTimeUtc(Convert.ToInt64(sqlreader[7]));
                        }

                        // Only the selected columns are mapped. Fields such as TypeGuid, Usage and
                        // IsProfile are not set here.
                        preset = new Preset()
                        {
                            Id = Guid.Parse(sqlreader[0].ToString()),
                            Name = sqlreader[1].ToString(),
                            Owner = Guid.Parse(sqlreader[2].ToString()),
                            Data = sqlreader[3].ToString(),
                            IsVendor = Convert.ToBoolean(sqlreader[4]),                            
                            LastSave = lastSave,
                            IsPrivate = Convert.ToBoolean(sqlreader[6])
                        };

                        presets.Add(preset);
                    }
                }
                catch (Exception e)
                {
                    // The error is logged and swallowed, and the partly filled collection is still
                    // returned below.
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetAllProfiles(SQLiteConnection, Boolean): Exception when reading data : " + e.Message);
                }
                finally
                {
                    sqlreader.Close();
                }
            }

            // Closing here lets the caller's using block dispose an already closed connection.
            connection.Close();

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetAllPublicProfiles(SQLiteConnection): Before returning " + presets.Count.ToString() + " profiles");
            return presets;
        }

        #endregion

        #region getdefaultpresetbytypeguid
        /// <summary>
        /// Finds the vendor default preset for a component type, the row with IsDefault=1 and
        /// IsVendor=1. Returns null when there is none or on any error.
        /// </summary>
        public Preset GetDefaultPresetByTypeGuid(Guid typeGuid, String oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDefaultPresetByTypeGuid: Begining get default preset for type " + typeGuid.ToString());
            // No transaction is used here because the method only reads.
            try
            {//retrieve the preset with the given type and flagged as default from the active database
                Preset result = null;
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        // "limit 1" means the while loop below runs at most once. If several
                        // vendor defaults exist for a type, SQLite decides which one is returned.
                        command.CommandText = "select PKGuid,Data,IsPrivate,IsProfile,IsTemporary,FileTimeLastSave,FKOwner,TypeGuid,Usage,PresetName from preset where TypeGuid='" + typeGuid.ToString("N") + "' and IsDefault=1 and IsVendor=1 limit 1";

                        var sqlreader = command.ExecuteReader();
                        try
                        {
                            while (sqlreader.Read())
                            {
                                // IsDefault and IsVendor are not selected, so they are not set on
                                // the result even though the filter guarantees both are true.
                                result = new Preset()
                                {
                                    Id = Guid.Parse(sqlreader[0].ToString()),
                                    Data = sqlreader[1].ToString(),
                                    IsPrivate = Convert.ToBoolean(sqlreader[2]),
                                    IsProfile = Convert.ToBoolean(sqlreader[3]),
                                    IsTemporary = Convert.ToBoolean(sqlreader[4]),
                                    LastSave = DateTime.FromFileTimeUtc(Convert.ToInt64(sqlreader[5])),
                                    Owner = Guid.Parse(sqlreader[6].ToString()),
                                    TypeGuid = Guid.Parse(sqlreader[7].ToString()),
                                    Usage = Convert.ToInt32(sqlreader[8]),
                                    Name = sqlreader[9].ToString()
                                };
                            }
                        }
                        catch (Exception e)
                        {
                            // A conversion error is logged and swallowed. result stays null
                            // because the initializer never completed.
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                            (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetDefaultPresetByTypeGuid: Error reading preset from DB with version > 2 - " + e.Message);
                        }
                        finally
                        {
                            // The reader is closed before the connection so the connection can
                            // close cleanly.
                            sqlreader.Close();
                        }
                    }
                    connection.Close();
                }
                // Only a found preset is traced here. A missing default returns null without this
                // log line.
                if (result != null)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                        (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDefaultPresetByTypeGuid: Ending with preset id : " + result.Id.ToString() + " and name : " + result.Name);
                }

                return result;
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "ERROR", "GetDefaultPresetByTypeGuid: Exception - " + e.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "GetDefaultPresetByTypeGuid: Ending with null preset");
            // Reached only through the outer catch.
            return null;
        }
        #endregion

        #region removepreset
        /// <summary>
        /// Deletes pair.ParentId and moves every link that pointed to it as a child onto
        /// pair.ChildId. Errors inside the transaction are rolled back and, like failures outside
        /// it such as opening the connection, return the exception message.
        /// </summary>
        public string RemovePreset(Link pair, String oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "TRACE", "RemovePreset: Begining removing preset with parentID: " + pair.ParentId.ToString()
                                                    + ", childID: " + pair.ChildId.ToString() + ", semantic: " + pair.Semantic);
            // An empty string means success. Any other value is the message of the exception that
            // stopped the removal.
            String result = "";
            //method that removes a preson from the database, replacing the reference to it with the one
            //to the new Preset (child)
            //the preset will also be removed from any profile that references it
            //the preson can't be placed with one of the same type
            try
            {
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    // The transaction is begun on the connection and attached to the command, so
                    // the deletes and updates on this command commit or roll back together.
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        SQLiteTransaction transaction = connection.BeginTransaction();
                        command.Connection = connection;
                        command.Transaction = transaction;
                        try
                        {
                            // delete di Tokens
                            command.CommandText = "delete from tokens where PresetGuid='" + pair.ParentId.ToString("D") + "'";
                            // Tokens are keyed by the hyphenated "D" form of the Guid, unlike the
                            // preset and link tables, which use the "N" form.
                            command.ExecuteNonQuery();
                            // Temporary presets linked inside the removed preset's context are
                            // found through link rows with Context equal to the parent. This must
                            // run before those link rows are deleted further down, or nothing
                            // would be found.
                            command.CommandText = "select PKGuid from preset where IsTemporary=1 and PKGuid in (select FKChild from link where Context = '" + pair.ParentId.ToString("N") + "')";
                            var sqlreader = command.ExecuteReader();
                            // A second command is needed because the first one is still serving
                            // the open reader while each token delete runs.
                            var command2 = connection.CreateCommand();
                            while (sqlreader.Read())
                            {
                                command2.CommandText = "delete from tokens where PresetGuid='" + Guid.Parse(sqlreader[0].ToString()).ToString("D") + "'";
                                command2.ExecuteNonQuery();
                            }
                            sqlreader.Close();
                            //delete from preset table
                            command.CommandText = "delete from preset where PKGuid='" + pair.ParentId.ToString("N") + "'";
                            command.ExecuteNonQuery();
                            // These temporary children still resolve through the context links,
                            // which are deleted only in the next step.
                            command.CommandText = "delete from preset where IsTemporary=1 and PKGuid in (select FKChild from link where Context = '" + pair.ParentId.ToString("N") + "')";
                            command.ExecuteNonQuery();
                            //delete all links associated with the preset (this includes links with the relative profiles where the preset is present)
                            command.CommandText = "delete from link where (Context='" + pair.ParentId.ToString("N") + "' or FKParent='" + pair.ParentId.ToString("N") + "')";
                            command.ExecuteNonQuery();
                            //update lastSave field for profiles that reference deleted component
                            command.CommandText = "update preset set LastSave=strftime('%Y-%m-%d %H:%M:%S','now') where IsProfile=1 and PKGuid in (select Context from Link where FKChild='" + pair.ParentId.ToString("N") + "')";
                            command.ExecuteNonQuery();
                            //replace the reference to the deleted Preset to the new one in all relative profiles
                            command.CommandText = "update link set FKChild='" + pair.ChildId.ToString("N") + "' where FKChild='" + pair.ParentId.ToString("N") + "'";
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                             (new StackFrame(true)).GetFileLineNumber(), "ERROR", "RemovePreset: Exception removing preset from db - " + e.Message);
                            // Rollback undoes every statement that ran on the transaction so far,
                            // so the database is left as it was before the call.
                            transaction.Rollback();
                            result = e.Message;
                        }
                    }
                    // Only reached after commit or rollback, so the transaction is finished before
                    // the connection closes.
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                // This catches failures outside the transaction, such as creating or opening the
                // connection or beginning the transaction.
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "ERROR", "RemovePreset: Exception - " + e.Message);
                result = e.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                (new StackFrame(true)).GetFileLineNumber(), "TRACE", "RemovePreset: Ending with result - " + result);
            // The return value is an empty string when the commit succeeded.
            return result;
        }
        #endregion

        #region removepresetnoreplacement
        /// <summary>
        /// Deletes the preset together with every link that names it, and gives no replacement.
        /// Errors inside the transaction are rolled back and, like failures outside it, return the
        /// exception message.
        /// </summary>
        public string RemovePresetNoReplacement(Guid guid, String oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "TRACE", "RemovePresetNoReplacement: Begining removing preset with id: " + guid.ToString());
            //method that removes a preson from the database
            //the preset will also be removed from any profile that references it
            String result = "";
            // Statement order matters here: lookups that go through link rows must run before the
            // link deletes at the end.
            try
            {
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        SQLiteTransaction transaction = connection.BeginTransaction();
                        command.Connection = connection;
                        command.Transaction = transaction;
                        try
                        {
                            // update last savetime
                            command.CommandText = "update preset set LastSave=strftime('%Y-%m-%d %H:%M:%S','now'), FileTimeLastSave='"
                                        + DateTime.UtcNow.ToFileTimeUtc().ToString() + "' where IsProfile=1 and PKGuid in (select Context from Link where FKChild='" + guid.ToString("N") + "')";
                            command.ExecuteNonQuery();
                            //delete Tokens
                            command.CommandText = "delete from tokens where PresetGuid='" + guid.ToString("D") + "'";
                            // Token rows use the hyphenated "D" Guid format, while preset and link
                            // keys use "N".
                            command.ExecuteNonQuery();
                            // Temporary children are located through links whose Context is the
                            // removed preset, before those links are deleted.
                            command.CommandText = "select PKGuid from preset where IsTemporary=1 and PKGuid in (select FKChild from link where Context = '" + guid.ToString("N") + "')";
                            var sqlreader = command.ExecuteReader();
                            // A separate command runs the token deletes because the first
                            // command's reader stays open during the loop.
                            var command2 = connection.CreateCommand();
                            while (sqlreader.Read())
                            {
                                command2.CommandText = "delete from tokens where PresetGuid='" + Guid.Parse(sqlreader[0].ToString()).ToString("D") + "'";
                                command2.ExecuteNonQuery();
                            }
                            sqlreader.Close();
                            //delete from preset table
                            command.CommandText = "delete from preset where PKGuid='" + guid.ToString("N") + "'";
                            command.ExecuteNonQuery();
                            command.CommandText = "delete from preset where IsTemporary=1 and PKGuid in (select FKChild from link where Context = '" + guid.ToString("N") + "')";
                            command.ExecuteNonQuery();
                            // Presets that the removed preset links to with Semantic 'layout' are
                            // deleted as well, whether temporary or not. This relies on the
                            // FKParent links, which are only removed at the next step.
                            command.CommandText = "delete from preset where PKGuid in (select FKChild from link where FKParent='" + guid.ToString("N") + "' and Semantic='layout')";
                            command.ExecuteNonQuery();
                            //delete all links associated with the preset (this includes links with the relative profiles where the preset is present)
                            command.CommandText = "delete from link where (Context='" + guid.ToString("N") + "' or FKParent='" + guid.ToString("N") + "')";
                            command.ExecuteNonQuery();
                            // Unlike RemovePreset, references to the preset as a child are deleted
                            // and not redirected, so containing profiles simply lose it.
                            command.CommandText = "delete from link where FKChild='" + guid.ToString("N") + "'";
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                             (new StackFrame(true)).GetFileLineNumber(), "ERROR", "RemovePresetNoReplacement: Exception deleting from BD - " + e.Message);
                            // Rolling back undoes the LastSave update and every delete that ran
                            // before the failure.
                            transaction.Rollback();
                            result = e.Message;
                        }
                    }
                    // The transaction is either committed or rolled back by this point.
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                     (new StackFrame(true)).GetFileLineNumber(), "ERROR", "RemovePresetNoReplacement: Exception - " + e.Message);
                // Failures before the transaction starts, such as opening the connection, are
                // reported the same way as failures inside it.
                result = e.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                (new StackFrame(true)).GetFileLineNumber(), "TRACE", "RemovePresetNoReplacement: Ending with result - " + result);
            // The return value is an empty string after a successful commit, otherwise an
            // exception message.
            return result;
        }

        #endregion

        #region checkdefaultpreset
        /// <summary>
        /// Reports whether a vendor default preset exists for the given type, using the same filter
        /// as GetDefaultPresetByTypeGuid. Any exception also yields false, so an error cannot be
        /// told apart from a missing default.
        /// </summary>
        public bool CheckDefaultPreset(Guid componentId, String oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "CheckDefaultPreset: Begining checking if there is a default preset for type : " + componentId.ToString());
            try
            {
                bool result = false;
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        // Only existence matters, so just the key is selected and "limit 1" stops
                        // after the first match.
                        command.CommandText = "select PKGuid from preset where TypeGuid='" + componentId.ToString("N") + "' and IsVendor=1 and IsDefault=1 limit 1";

                        var sqlreader = command.ExecuteReader();
                        // HasRows is checked without calling Read, since only the presence of a
                        // row is needed.
                        if (sqlreader.HasRows)
                            result = true;
                        // This Close is not in a finally, so an exception from HasRows leaves the
                        // reader to be released when the connection is disposed.
                        sqlreader.Close();
                    }
                    connection.Close();
                }
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "CheckDefaultPreset: Ending with result " + result.ToString());

                return result;
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "ERROR", "CheckDefaultPreset: Exception - " + e.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName((new StackFrame(true)).GetFileName()),
                    (new StackFrame(true)).GetFileLineNumber(), "TRACE", "CheckDefaultPreset: Ending with false result");

            // Reached only after an exception, since the try block returns its result directly.
            return false;
        }
        #endregion

        #endregion

    }
}
