/*
 * Reads and resets the SQLite store of the service: it lists users and public presets, fetches one
 * user, clears user-made presets, links, tokens and users, drops the licensing tables and passes a
 * preset tree on to SavePresetTree. Several public methods come in pairs: one builds its
 * connection from an OEM id through DbManager.CreateConnection, the other from an explicit file
 * path through CreateCustomPathConnection. Both hand the unopened connection to a shared private
 * worker that opens it, runs its statements and closes it. Write methods report failure as the
 * exception message, with an empty string meaning success. Read methods report failure as null or
 * as a partly filled collection. Each step is traced through Utils.WriteLog.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using ServiceClient;

namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        /// <summary>
        /// Returns the distinct users that own at least one preset, read from the database at
        /// dbPath. A failure while reading rows is logged and the rows read so far are still
        /// returned. A failure when connecting, opening or running the query makes the method
        /// return null instead.
        /// </summary>
        public Collection<User> GetAllUsers(string dbPath)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllUsers: Begining getting all users from db: " + dbPath);
            try
            {
                // Filled row by row, so the loop below can stop early and still leave a usable
                // partial list.
                Collection<User> users = new Collection<User>();
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    conn.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllUsers: After opening connection");
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The exists subquery keeps only users referenced by some Preset.FKOwner,
                        // so a user with no presets is left out. One fixed PKGuid is always
                        // excluded. For example, owners A, A and B across three presets give two
                        // rows, A and B, because of distinct.
                        cmd.CommandText = "select distinct PKGuid,Name,Domain from User where exists (select * from Preset where Preset.FKOwner=User.PKGuid) and PKGuid not in ('e631aa7dd6bb489c8f25cfdb1b4fd367')";
                        SQLiteDataReader reader = cmd.ExecuteReader();

                        try
                        {
                            // Each PKGuid is parsed with Guid.Parse, so a stored key that is not a
                            // valid GUID string throws here and ends the loop at that row.
                            while (reader.Read())
                            {
                                users.Add(new User
                                {
                                    Id = Guid.Parse(reader[0].ToString()),
                                    Name = reader[1].ToString(),
                                    Domain = reader[2].ToString()
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only rows added before the failing one stay in users. The method
                            // still goes on to return the list rather than null.
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetAllUsers: Exception when reading users " + ex.Message);
                        }
                        finally
                        {
                            // Closing the reader in finally frees the connection for the Close
                            // below, whether or not the loop threw.
                            reader.Close();
                        }
                    }
                    conn.Close();
                }

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllUsers: Before returning users data");
                return users;
            }
            catch (Exception ex)
            {
                // Reached when creating or opening the connection, or running the query, throws.
                // Control falls through to the null return below.
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetAllUsers: Exception: " + ex.Message);
                var ret = ex.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllUsers: Before ending with null return");
            return null;
        }

        /// <summary>
        /// Resets the database at dbPath through ResetDatabase with deleteUsers set to false, so
        /// the user table is kept; tokens are cleared only when deleteTokens is true. Returns the
        /// empty string on success or the error text from ResetDatabase.
        /// </summary>
        public string ResetFactoryCustomPath(string dbPath, bool deleteTokens)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetFactoryCustomPath: Begining");
            string result = "";
            try
            {
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    // The connection is passed in unopened; ResetDatabase opens and closes it, and
                    // the using block disposes it afterwards.
                    result = ResetDatabase(conn, false, deleteTokens);
                }
            }
            catch (Exception ex)
            {
                // An exception caught here is only logged, so result keeps the value it held
                // before, which is the empty string when ResetDatabase never returned.
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ResetFactoryCustomPath: Exception : " + ex.Message);
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetFactoryCustomPath: Before ending with result : " + result);
            return result;
        }

        /// <summary>
        /// Same reset as ResetFactoryCustomPath, but on the database chosen by oemID. It passes
        /// deleteUsers as true, so every user except the fixed PKGuid is removed as well.
        /// </summary>
        public string ResetFactory(string oemID, bool deleteTokens)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetFactory: Begining");
            string result = "";
            try
            {
                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    result = ResetDatabase(conn, true, deleteTokens);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ResetFactory: Exception : " + ex.Message);
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetFactory: Ending with return value : " + result);
            return result;
        }

        /// <summary>
        /// Runs the reset deletes on conn in a single transaction, so either all of them take
        /// effect or, after Rollback, none do. Returns the empty string on success. Otherwise it
        /// returns the exception message, from either the statements or from opening the
        /// connection. The caller must pass a connection that is not yet open, because this method
        /// opens it itself.
        /// </summary>
        private string ResetDatabase(SQLiteConnection conn, bool deleteUsers, bool deleteTokens)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetDatabase: Begining");
            string result = "";
            try
            {
                conn.Open();
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetDatabase: After opening connection");
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    SQLiteTransaction transaction;
                    // The transaction is begun on the open connection, so it must come after
                    // conn.Open.
                    transaction = conn.BeginTransaction();
                    cmd.Connection = conn;
                    // Binding the command to the transaction puts every statement run through cmd
                    // below under the one Commit or Rollback.
                    cmd.Transaction = transaction;

                    try
                    {
                        // Removes every preset with IsVendor=0 and keeps the vendor presets.
                        cmd.CommandText = "delete from preset where IsVendor=0";
                        cmd.ExecuteNonQuery();
                        // Removes links whose Context is not the PKGuid of a vendor preset. This
                        // includes links of the user presets just deleted. The subquery filters on
                        // IsVendor=1 itself, so this result does not depend on the delete above
                        // it.
                        cmd.CommandText = "delete from link where Context not in (select PKGuid from preset where IsVendor=1)";
                        cmd.ExecuteNonQuery();
                        // Runs only when deleteTokens is true; with false the tokens table is left
                        // untouched.
                        if (deleteTokens)
                        {
                            cmd.CommandText = "delete from tokens";
                            cmd.ExecuteNonQuery();
                        }
                        if (deleteUsers)
                        {
                            // Removes all users but one fixed PKGuid, the same key GetAllUsers
                            // leaves out.
                            cmd.CommandText = "delete from user where PKGuid not in ('e631aa7dd6bb489c8f25cfdb1b4fd367')";
                            cmd.ExecuteNonQuery();
                        }
                        // Up to here nothing is final; a throw from any statement above leads to
                        // the Rollback in the catch below.
                        transaction.Commit();
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetDatabase: After commiting transaction");
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ResetDatabase: Exception in transaction:" + ex.Message);
                        // Undoes every delete run so far in this transaction, and the message
                        // becomes the return value. If Rollback itself throws, the outer catch
                        // below records that message instead.
                        transaction.Rollback();
                        result = ex.Message;
                    }
                }
                // Close is skipped when Open or the transaction setup throws. In that case the
                // caller's using block still disposes the connection.
                conn.Close();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ResetDatabase: Exception :" + ex.Message);
                // Covers failures outside the transaction block, such as Open failing on a bad
                // path or a locked file.
                result = ex.Message;
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetDatabase: Ending with return value: " + result);
            return result;
        }

        /// <summary>
        /// Drops the licensing tables from the database at dbPath through RemoveLicensingData.
        /// Returns the empty string on success or that method's error text.
        /// </summary>
        public string RemoveLicensingDataCustomPath(string dbPath)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RemoveLicensingDataCustomPath: Begining");
            string result = "";
            try
            {
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    result = RemoveLicensingData(conn);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "RemoveLicensingDataCustomPath: Exception : " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RemoveLicensingDataCustomPath: Before ending with result : " + result);
            return result;
        }

        /// <summary>
        /// Drops seven licensing and printer tables inside one transaction and reports errors the
        /// same way ResetDatabase does. An unopened connection is required, because this method
        /// opens it.
        /// </summary>
        private string RemoveLicensingData(SQLiteConnection conn)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetDatabase: Begining");
            string result = "";
            try
            {
                conn.Open();
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "RemoveLicensingData: After opening connection");
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    SQLiteTransaction transaction;
                    transaction = conn.BeginTransaction();
                    cmd.Connection = conn;
                    cmd.Transaction = transaction;

                    try
                    {
                        // IF EXISTS makes each drop a no-op when the table is missing, so calling
                        // this on an already cleaned database still commits and returns the empty
                        // string.
                        cmd.CommandText = "DROP TABLE IF EXISTS LicenseInfo;";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DROP TABLE IF EXISTS LicenseConcurentInfo;";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DROP TABLE IF EXISTS LicenseUserConcurentInfo;";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DROP TABLE IF EXISTS License;";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DROP TABLE IF EXISTS Printer;";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DROP TABLE IF EXISTS LicenseUserInfo;";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DROP TABLE IF EXISTS InvisiblePrinterProfiles;";
                        cmd.ExecuteNonQuery();
                        // SQLite runs DROP TABLE inside the transaction, so a failure on any of
                        // the seven drops restores the tables already dropped.
                        transaction.Commit();
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetDatabase: After commiting transaction");
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ResetDatabase: Exception in transaction:" + ex.Message);
                        transaction.Rollback();
                        // The exception message becomes the return value, so callers can tell a
                        // failure from the empty-string success.
                        result = ex.Message;
                    }
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "ResetDatabase: Exception :" + ex.Message);
                result = ex.Message;
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "ResetDatabase: Ending with return value: " + result);
            return result;
        }

        /// <summary>
        /// Looks up one user by id in the database at dbPath. Returns null when the user is absent
        /// or when anything fails.
        /// </summary>
        public User GetUserCustomPath(Guid id, string dbPath)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetUserCustomPath: Begining");
            try
            {
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    // Returning inside using still disposes the connection. GetUserInfo catches
                    // its own errors and returns null, so the catch below sees only failures from
                    // creating the connection.
                    return GetUserInfo(conn, id);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetUserCustomPath: Exception : " + ex.Message);
                var ret = ex.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetUserCustomPath: Ending with null return");
            return null;

        }
        /// <summary>
        /// Same lookup as GetUserCustomPath, but on the database chosen by oemID.
        /// </summary>
        public User GetUser(Guid id, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetUser: Begining getting user with id: " + id.ToString());
            try
            {
                using (SQLiteConnection conn = DbManager.CreateConnection(oemID))
                {
                    return GetUserInfo(conn, id);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetUser: Exception : " + ex.Message);
                var ret = ex.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetUser: Ending with null return");
            return null;

        }

        /// <summary>
        /// Opens conn, reads Name and Domain for the given id and closes the connection again. Only
        /// the first matching row is used. Any exception is logged and turns into a null result.
        /// </summary>
        private User GetUserInfo(SQLiteConnection conn, Guid id)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetUserInfo: Begining getting user info for id: " + id.ToString());
            // Stays null unless a row is read, so null stands for both "not found" and "failed".
            User u = null;
            try
            {
                conn.Open();
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetUserInfo: After opening connection");
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // id.ToString("N") writes 32 hex digits with no hyphens, so stored PKGuid
                    // values must use that same form to match. A key stored with hyphens would not
                    // be found.
                    cmd.CommandText = "select Name,Domain from User where PKGuid='" + id.ToString("N") + "'";
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    // A single Read, not a loop: a second row with the same PKGuid would be
                    // ignored.
                    if (reader.Read())
                    {
                        // Id is taken from the argument rather than the row, so the returned user
                        // carries the exact Guid the caller asked for.
                        u = new User
                        {
                            Id = id,
                            Name = reader[0].ToString(),
                            Domain = reader[1].ToString()
                        };
                    }
                    reader.Close();
                }
                conn.Close();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetUserInfo: Exception : " + ex.Message);
            }
            if (u != null)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetUserInfo: returning user with name :" + u.Name + " and domain: " + u.Domain);
            }
            return u;
        }

        /// <summary>
        /// Opens the database at dbPath and passes presetTree to SavePresetTree, returning its
        /// result string directly. Only an exception from creating the connection or from
        /// SavePresetTree reaches the catch, and its message is returned instead.
        /// </summary>
        public string SavePresetTreeCustomPath(PresetTreeData presetTree, string dbPath)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SavePresetTreeCustomPath: Begining");
            string result = "";
            try
            {
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    // Returning inside using disposes the connection once SavePresetTree has
                    // finished with it.
                    return SavePresetTree(conn, presetTree, true, null, dbPath, true);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "SavePresetTreeCustomPath: Exception :" + ex.Message);
                result = ex.Message;
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "SavePresetTreeCustomPath: Ending with return value: " + result);
            return result;
        }

        /// <summary>
        /// Lists the presets at dbPath that are neither profiles nor private, leaving out presets
        /// that are both vendor and default. A failure while reading rows keeps the presets read so
        /// far. A SQLiteException outside the loop returns null. Any other exception outside the
        /// loop returns an empty collection.
        /// </summary>
        public Collection<Preset> GetAllPublicPresetsCustomPath(string dbPath)
        {
            // Returned only after a non-SQLite exception, so callers get an empty collection
            // rather than null in that case.
            Collection<Preset> resultCollection = new Collection<Preset>();
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllPublicPresetsCustomPath: Begining");
            try
            {
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    Collection<Preset> returnCollection = new Collection<Preset>();
                    Preset pres = null;
                    conn.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllPublicPresetsCustomPath: After opening connection");
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The filter works as follows. IsProfile=0 drops profiles; IsPrivate=0
                        // drops private presets. The last clause drops only rows with both
                        // IsVendor=1 and IsDefault=1, so a vendor preset that is not a default is
                        // still listed.
                        cmd.CommandText = "select PKGuid, PresetName, FKOwner, Data, IsVendor, LastSave, TypeGuid, FileTimeLastSave from preset where IsProfile=0 and IsPrivate=0 and not (IsVendor=1 and IsDefault=1)";
                        SQLiteDataReader reader = cmd.ExecuteReader();

                        try
                        {
                            while (reader.Read())
                            {
                                DateTime lastSave;
                                // LastSave is tried first. When it cannot be converted, for
                                // example a NULL column, which arrives as DBNull, the
                                // FileTimeLastSave column is used instead.
                                try
                                {
                                    lastSave = Convert.ToDateTime(reader[5]);
                                }
                                catch
                                {
                                    // FileTimeLastSave holds a Windows file time counted in
                                    // 100-nanosecond steps, read as UTC; 10,000,000 stands for one
                                    // second past that count's start. If this column cannot be
                                    // converted either, the exception ends the read loop.
                                    lastSave = DateTime.FromFileTimeUtc(Convert.ToInt64(reader[7]));
                                }
                                // Columns are read by position, in the order of the select list.
                                // Adding or reordering columns in the query shifts every index
                                // used here.
                                pres = new Preset
                                {
                                    Id = Guid.Parse(reader[0].ToString()),
                                    Name = reader[1].ToString(),
                                    Owner = Guid.Parse(reader[2].ToString()),
                                    Data = reader[3].ToString(),
                                    IsVendor = Convert.ToBoolean(reader[4]),
                                    LastSave = lastSave,
                                    TypeGuid = Guid.Parse(reader[6].ToString())
                                };
                                // Each preset is added only after all its fields have parsed, so a
                                // bad row adds nothing and ends the loop.
                                returnCollection.Add(pres);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rows added before the failing one stay in returnCollection, and the
                            // method still returns that partial list.
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetAllPublicPresetsCustomPath: Exception when reading presets: " + ex.Message);
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                    conn.Close();

                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllPublicPresetsCustomPath: Ending with return data");
                    return returnCollection;
                }
            }
            catch (SQLiteException ex)
            {
                // Caught before the general handler, so a SQLite failure in opening or querying
                // yields null, unlike the empty collection below.
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetAllPublicPresetsCustomPath: SQLiteException : " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR", "GetAllPublicPresetsCustomPath: Exception : " + ex.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetAllPublicPresetsCustomPath: Ending with null return");
            // Reached only through the general catch, and returns the empty resultCollection even
            // though the log line says null.
            return resultCollection;
        }
    }
}
