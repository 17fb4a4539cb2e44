/*
 * Stores users and presets in a per-oemID SQLite database, forwards admin-password calls to
 * Licensing, and dispatches named operations to plugin DLLs. Each database method opens its own
 * connection through DbManager.CreateConnection and runs one or more SQL statements. On failure it
 * logs the error and reports it through a returned message string, a null list or Guid.Empty
 * instead of throwing. GetUserId is the shared lookup: GetPresetsUsedByOtherUsers, ResetDefaults
 * and AddUser first resolve a User's name and domain to its stored PKGuid and treat Guid.Empty as
 * "no such user". Plugins load lazily: the first ExecuteSpecialOp call scans the Plugins folder
 * beside the entry assembly and fills a name-keyed dictionary that later calls on the same
 * instance reuse. Guids go into PKGuid and FKOwner columns in "N" form (32 hex digits, no
 * hyphens), while the tokens table's PresetGuid is compared in hyphenated "D" form.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Data.SQLite;
using Ops;
using ServiceClient;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Net.Security;
using CryptUtil;
using WAFServicePlugin;

namespace WAFServiceNamespace
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public partial class WafService : WAFServiceContract
    {
        /// <summary>
        /// Becomes true only after LoadPlugins returns normally, so the directory scan runs at most
        /// once per WafService instance unless it throws, in which case the next ExecuteSpecialOp
        /// call scans again.
        /// </summary>
        private bool _pluginsLoaded = false;
        /// <summary>
        /// Maps IPlugin.GetName() to the plugin instance; null until LoadPlugins has run, and
        /// replaced with a fresh dictionary on every scan.
        /// </summary>
        private Dictionary<string, IPlugin> _plugins;

        /// <summary>
        /// Static, so every service instance shares the same log settings; every method
        /// dereferences it for Utils.WriteLog or Licensing calls, so it must be assigned before any
        /// operation runs.
        /// </summary>
        public static LogRegistryMonitor LogRegistryMonitor;



        #region Modified functions
        /// <summary>
        /// Scans every *.dll in the Plugins subfolder, loads each assembly and creates one
        /// instance, through its parameterless constructor, of every type that implements IPlugin.
        /// Errors are caught per file: a failure stops the rest of that DLL, but plugins already
        /// added from it stay registered and later files still load.
        /// </summary>
        private void LoadPlugins()
        {
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "LoadPlugins: Begining");
            _plugins = new Dictionary<string, IPlugin>();
            // The folder is the entry assembly's directory plus "\Plugins" with a backslash
            // separator; if it does not exist, GetFiles throws outside the per-file try, so the
            // exception reaches ExecuteSpecialOp and its caller.
            string pluginPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\Plugins";
            DirectoryInfo di = new DirectoryInfo(pluginPath);

            foreach (FileInfo file in di.GetFiles("*.dll"))
            {
                try
                {
                    // GetTypes throws ReflectionTypeLoadException when some types cannot be
                    // resolved; the catch below then skips that whole assembly.
                    Assembly pluginAssembly = Assembly.LoadFrom(pluginPath + @"\" + file.Name);
                    Type[] types = pluginAssembly.GetTypes();
                    foreach (Type type in types)
                    {
                        Type[] interfaces = type.GetInterfaces();
                        foreach (Type ifce in interfaces)
                        {
                            // Only types whose interface list contains exactly this IPlugin type
                            // are instantiated; an abstract type or one without a parameterless
                            // constructor makes CreateInstance throw and is handled by the
                            // per-file catch.
                            if (ifce.Equals(typeof(IPlugin)))
                            {
                                IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
                                // Dictionary.Add throws on a duplicate name, so the first plugin
                                // registered under a name wins and the remaining types of the DLL
                                // with the duplicate are skipped.
                                _plugins.Add(plugin.GetName(), plugin);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "LoadPlugins: error - " + ex.Message);
                }
            }
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "LoadPlugins: Ending");
        }

        /// <summary>
        /// Runs the plugin registered under input.OperationName, loading plugins on first use; an
        /// unknown name throws KeyNotFoundException, which with IncludeExceptionDetailInFaults
        /// reaches the client as a fault carrying the exception details.
        /// </summary>
        public void ExecuteSpecialOp(SpecialOpInput input)
        {
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "ExecuteSpecialOp: Begining");
            // The flag is set after LoadPlugins, not before, so a scan that throws leaves it false
            // and is retried on the next call.
            if (!_pluginsLoaded)
            {
                LoadPlugins();
                _pluginsLoaded = true;
            }
            IPlugin plugin = _plugins[input.OperationName];
            // Run receives a one-element array whose only element is OperationParameters, even
            // when that value is itself an array.
            plugin.Run(new object[] { input.OperationParameters });
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "ExecuteSpecialOp: Ending");
        }

        /// <summary>
        /// Delegates entirely to Licensing, adding only this service's shared log settings; the two
        /// methods below follow the same pattern.
        /// </summary>
        public bool CheckAdminPassword(string password, string oemID)
        {
            return Licensing.CheckAdminPassword(password, oemID, 
                LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled);
        }

        /// <summary>
        /// Passes the PasswordPair and oemID through unchanged and returns whatever string
        /// Licensing produces.
        /// </summary>
        public string SetAdminPassword(PasswordPair passwords, string oemID)
        {
            return Licensing.SetAdminPassword(passwords, oemID,
                LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled);
        }

        /// <summary>
        /// Returns Licensing's result directly; no logging or error handling is added here.
        /// </summary>
        public string GetAdminPassword(string oemID)
        {
            return Licensing.GetAdminPassword(oemID,
                LogRegistryMonitor.LogModules,
                    LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled);
        }


        /// <summary>
        /// Returns the PKGuid values of the caller's own non-vendor, non-temporary presets that
        /// appear as FKChild in a link whose FKParent is a preset owned by someone else. Returns
        /// null for an unknown user or any exception, and a list, possibly empty, otherwise. The
        /// user is found by Name and Domain; user.Id is used only in the log message.
        /// </summary>
        public List<string> GetPresetsUsedByOtherUsers(User user, string oemID)
        {
            List<string> result = null;
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "GetPresetsUsedByOtherUsers: Begining - for user : " + user.Id.ToString() + " - " + user.Name);
            string sql;
            try
            {
                //connect to the DB
                Guid userId = GetUserId(user.Name, user.Domain, oemID);
                // An unknown user yields null rather than an empty list, because result has not
                // been created yet.
                if (userId == Guid.Empty)
                {
                    return result;
                }
                SQLiteDataReader sqlite_datareader;
                // Each call gets a new connection for the given oemID, and the using block
                // disposes it even on the early returns below.
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    // The list is created before querying, so a query that returns no rows falls
                    // through to the final return with an empty list instead of null.
                    result = new List<string>();
                    using (SQLiteCommand sqlite_cmd = connection.CreateCommand())
                    {
                        try
                        {
                            // Example: user A owns preset P, and user B's preset Q has a link row
                            // with FKParent Q and FKChild P; P is returned for A unless P is a
                            // vendor or temporary preset. Both owner comparisons use the "N" form
                            // stored in FKOwner.
                            sql = "select PKGuid from Preset where " +
                                "FKOwner='" + userId.ToString("N") + "' " +
                                "and IsVendor=0 " +
                                "and IsTemporary=0 " +
                                "and PKGuid in (select FKChild from link where FKParent in (select PKGuid from preset where FKOwner<>'" + userId.ToString("N") + "'))";
                            sqlite_cmd.CommandText = sql;
                            sqlite_datareader = sqlite_cmd.ExecuteReader();
                            // When there are no rows this block is skipped and control continues
                            // to the "empty" log and the return of the empty list.
                            if (sqlite_datareader.HasRows)
                            {
                                while (sqlite_datareader.Read())
                                {
                                    result.Add(sqlite_datareader[0].ToString());
                                }
                                Utils.WriteLog(
                     LogRegistryMonitor.LogModules,
                     LogRegistryMonitor.ModuleID,
                     LogRegistryMonitor.IsEnabled,
                     Utils.LogClient,
                     Path.GetFileName(new StackFrame(true).GetFileName()),
                     new StackFrame(true).GetFileLineNumber(),
                     "TRACE",
                     "GetPresetsUsedByOtherUsers: Ending with result: " + (result == null ? null : result.ToString()));
                                connection.Close();
                                return result;
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "GetPresetsUsedByOtherUsers: Exception reading " + ex.Message);
                            connection.Close();
                            // Any query or read error discards partial results and returns null,
                            // the same signal as an unknown user.
                            return null;
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "GetPresetsUsedByOtherUsers: Exception connection" + ex.Message);
                return null;
            }
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "GetPresetsUsedByOtherUsers: Ending with empty string");
            // Reached only when the query returned no rows, so result here is an empty, non-null
            // list.
            return result;
        }

        /// <summary>
        /// Deletes the caller's non-vendor presets and the links that use them as Context, keeping
        /// any preset whose id is in usedPresetsList. All deletes run in one transaction. Returns
        /// an empty string on success and for an unknown user, and the exception message when a
        /// delete fails. Errors raised before the transaction, such as while opening the
        /// connection, are only logged and still return an empty string.
        /// </summary>
        public string ResetDefaults(User user, List<string> usedPresetsList, string oemID)
        {
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "ResetDefaults: Begining");
            string result = "";
            try
            {
                //connect to the DB
                Guid userId = GetUserId(user.Name, user.Domain, oemID);
                if (userId == Guid.Empty)
                {
                    return result;
                }
                string sql = "";
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand cmd = connection.CreateCommand())
                    {
                        SQLiteTransaction trans;
                        // All deletes share this transaction through cmd, so a failure in any
                        // statement is rolled back as a whole in the catch blocks.
                        trans = connection.BeginTransaction();
                        cmd.Connection = connection;
                        cmd.Transaction = trans;
                        // A non-empty keep-list selects the path that also removes tokens and
                        // spares the listed presets; otherwise every non-vendor preset of the user
                        // and its links are removed.
                        if (usedPresetsList != null && usedPresetsList.Count > 0)
                        {
                            try
                            {
                                // Builds an SQL list. Example: ids "a1…" and "b2…" become
                                // "('a1…','b2…')" after the trailing comma is replaced by ")".
                                // Guid.Parse reformats each id into hyphenated "D" form to match
                                // tokens.PresetGuid. An id that is not a GUID throws
                                // FormatException, which triggers the rollback below.
                                string ids = "(";
                                foreach (string id in usedPresetsList)
                                {
                                    ids += "'" + Guid.Parse(id).ToString("D") + "',";
                                }
                                ids = ids.Substring(0, ids.Length - 1) + ")";
                                // replace(PresetGuid,'-','') turns the token's "D" form back into
                                // "N" form, so it can be compared with preset.PKGuid. Only tokens
                                // of the user's non-vendor presets outside the keep-list are
                                // deleted.
                                sql = "delete from tokens where PresetGuid not in" + ids + " and replace(PresetGuid,'-','') in (select PKGuid from preset where FKOwner=@owner and IsVendor=0)";
                                cmd.Parameters.AddWithValue("@owner", userId.ToString("N"));
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();
                                // This second list uses the ids exactly as passed, without
                                // Guid.Parse, so they match only if they are textually equal to
                                // the stored Context and PKGuid values, such as the "N" strings
                                // returned by GetPresetsUsedByOtherUsers.
                                ids = "(";
                                foreach (string id in usedPresetsList)
                                {
                                    ids += "'" + id.ToString() + "',";
                                }
                                ids = ids.Substring(0, ids.Length - 1) + ")";
                                // The Context subquery has no IsVendor filter, so links whose
                                // Context is any of the user's presets are removed, vendor ones
                                // included, except those whose Context is in the keep-list.
                                sql = "delete from link where Context in (select PKGuid from preset where FKOwner='" + userId.ToString("N") + "') and Context not in " + ids;
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();
                                // Presets are deleted after the links and tokens that reference
                                // them, all within the same transaction.
                                sql = "delete from preset where FKOwner='" + userId.ToString("N") + "' and IsVendor=0 and " + "PKGuid not in" + ids;
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();
                                // The commit runs only after all three deletes succeed; otherwise
                                // the catch rolls back and returns the exception message.
                                trans.Commit();
                            }
                            catch (Exception ex)
                            {
                                trans.Rollback();
                                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "ResetDefaults: Exception deleting when used presets" + ex.Message);
                                result = ex.Message;
                            }
                        }
                        else
                        {
                            try
                            {
                                // With no keep-list, tokens are left untouched. Every link whose
                                // Context is one of the user's presets is removed first, vendor
                                // presets included, and then all of the user's non-vendor presets.
                                sql = "delete from link where Context in (select PKGuid from preset where FKOwner='" + userId.ToString("N") + "')";
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();
                                sql = "delete from preset where FKOwner='" + userId.ToString("N") + "' and IsVendor=0";
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();
                                trans.Commit();
                            }
                            catch (Exception ex)
                            {
                                trans.Rollback();
                                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "ResetDefaults: Exception deleting when no used presets" + ex.Message);
                                result = ex.Message;
                            }
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "ResetDefaults: Exception " + ex.Message);
            }
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "ResetDefaults: Ending");
            return result;
        }

        /// <summary>
        /// Inserts a user row only when GetUserId finds no row for this name and domain; an
        /// existing user causes no change and returns an empty string. GetUserId also returns
        /// Guid.Empty after its own errors, so a failed lookup also leads to an insert attempt.
        /// Returns the exception message if the insert or connection fails.
        /// </summary>
        public string AddUser(User user, string oemID)
        {
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "AddUser: Begining adding user : " + user.Id.ToString() + " - " + user.Name + " - " + user.Domain);
            string result = "";
            try
            {
                Guid userId = GetUserId(user.Name, user.Domain, oemID);
                //connect to the DB
                if (userId == Guid.Empty)
                {
                    string sql;
                    using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                    {
                        connection.Open();
                        using (SQLiteCommand cmd = connection.CreateCommand())
                        {
                            // The new PKGuid is generated here and stored in "N" form; user.Id is
                            // not stored.
                            userId = Guid.NewGuid();
                            cmd.Parameters.AddWithValue("@name", user.Name);
                            cmd.Parameters.AddWithValue("@domain", user.Domain);
                            sql = "insert into user (PKGuid, Name, Domain) values ('" + userId.ToString("N") + "',@name,@domain)";
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "AddUser: Exception " + ex.Message);
                result = ex.Message;
            }
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "AddUser: Ending");
            return result;
        }

        /// <summary>
        /// Resolves a name and domain to the user's PKGuid by exact, parameterised match. It
        /// returns Guid.Empty when no row matches, when the stored value cannot be parsed, or when
        /// the connection or query fails. The null checks on name and domain only change what is
        /// logged.
        /// </summary>
        private Guid GetUserId(string name, string domain, string oemID)
        {
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "GetUserId: Begining getting ID for user with name " + name + " and domain " + domain);
            if (name == null)
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "GetUserId(string name, string domain, string oemID): Username is null");
            }
            else
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "GetUserId(string name, string domain, string oemID): Username is " + name);
            }
            if (domain == null)
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "GetUserId(string name, string domain, string oemID): Domain is null");
            }
            else
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "GetUserId(string name, string domain, string oemID): Domain is " + domain);
            }
            try
            {
                //connect to the DB
                Guid result = Guid.Empty;
                SQLiteDataReader sqlite_datareader;
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand cmd = connection.CreateCommand())
                    {
                        cmd.Parameters.AddWithValue("@name", name);
                        cmd.Parameters.AddWithValue("@domain", domain);
                        string sql = "select PKGuid from User where Name=@name and Domain=@domain";
                        cmd.CommandText = sql;
                        sqlite_datareader = cmd.ExecuteReader();
                        try
                        {
                            if (sqlite_datareader.HasRows)
                            {
                                sqlite_datareader.Read();
                                // Only the first matching row is read, so if several users share a
                                // name and domain, the first one returned decides the id;
                                // Guid.Parse accepts the stored "N" form.
                                result = Guid.Parse(sqlite_datareader[0].ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "GetUserId: Exception getting id " + ex.Message);
                        }
                        finally
                        {
                            // The reader is closed in finally, before the connection closes,
                            // whether or not the parse succeeded.
                            sqlite_datareader.Close();
                        }
                    }
                    connection.Close();
                }
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "GetUserId: Ending with id: " + result.ToString());
                return result;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "GetUserId: Exception " + ex.Message);
            }
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "GetUserId: Ending with empty string");
            // Reached only through the outer catch; a successful lookup always returns inside the
            // try.
            return Guid.Empty;
        }

        /// <summary>
        /// Removes a user by PKGuid directly, with no name lookup, running three deletes in one
        /// transaction. It deletes every link whose Context is one of the user's presets, then only
        /// the user's presets that are private, non-default and non-vendor, then the user row.
        /// Other presets stay with FKOwner still holding the removed id. An id with no rows simply
        /// deletes nothing, commits and returns an empty string.
        /// </summary>
        public string RemoveUser(Guid id, string oemID)
        {
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "RemoveUser: Begining removing user with ID :" + id.ToString());
            string result = "";
            try
            {
                //connect to the DB
                string sql;
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand cmd = connection.CreateCommand())
                    {
                        SQLiteTransaction trans;
                        trans = connection.BeginTransaction();
                        cmd.Connection = connection;
                        cmd.Transaction = trans;
                        try
                        {
                            sql = "delete from link where Context in (select PKGuid from preset where FKOwner='" + id.ToString("N") + "')";
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                            sql = "delete from preset where PKGuid in (select PKGuid from preset where FKOwner='" + id.ToString("N") + "') " + "and IsPrivate=1 and IsDefault=0 and IsVendor=0";
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                            sql = "delete from user where PKGuid='" + id.ToString("N") + "'";
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "RemoveUser: Exception removing user " + ex.Message);
                            // The rollback undoes any deletes that already ran, so links are never
                            // removed without the user row also being removed.
                            trans.Rollback();
                            result = ex.Message;
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "RemoveUser: Exception " + ex.Message);
                result = ex.Message;
            }
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "RemoveUser: Ending");
            return result;
        }

        /// <summary>
        /// Inserts one preset row with no transaction. Id, Owner and TypeGuid are stored in "N"
        /// form, booleans as 1 or 0, and Name and Data as parameters. LastSave is SQLite's current
        /// UTC time as text, and FileTimeLastSave is the current UTC Windows file time (100-ns
        /// ticks since 1601) as a string. Returns an empty string on success or the exception
        /// message.
        /// </summary>
        public string AddPreset(Preset preset, string oemID)
        {
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "AddPreset: Begining adding preset with id: " + preset.Id.ToString() +
                 ", name: " + preset.Name +
                 ", type :" + preset.TypeGuid.ToString());
            string result = "";
            try
            {
                //connect to the DB
                string sql;
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand cmd = connection.CreateCommand())
                    {
                        cmd.Parameters.AddWithValue("@presetName", preset.Name);
                        cmd.Parameters.AddWithValue("@presetData", preset.Data);
                        // Example: IsProfile true, IsPrivate false and IsTemporary false
                        // contribute "1, 0, 0," to the values list; Usage is inserted as the text
                        // of its ToString().
                        sql = "insert into preset (PKGuid, FKOwner, TypeGuid, IsProfile, IsPrivate, IsTemporary, Data, PresetName, Usage, LastSave, IsDefault, IsVendor, FileTimeLastSave) " +
                            "values ('" + preset.Id.ToString("N") + "', '" + preset.Owner.ToString("N") + "', '" + preset.TypeGuid.ToString("N") + "', " +
                            (preset.IsProfile ? 1 : 0).ToString() + ", " + (preset.IsPrivate ? 1 : 0).ToString() + ", " + (preset.IsTemporary ? 1 : 0).ToString() + ",@presetData,@presetName, " +
                            preset.Usage.ToString() + ", " + "strftime('%Y-%m-%d %H:%M:%S','now')," + (preset.IsDefault ? 1 : 0).ToString() + ", " + (preset.IsVendor ? 1 : 0).ToString() + ", '" +
                            DateTime.UtcNow.ToFileTimeUtc().ToString() + "')";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "AddPreset: Exception " + ex.Message);
                result = ex.Message;
            }
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "AddPreset: Ending with result " + result);
            return result;
        }

        /// <summary>
        /// Updates IsPrivate, Data, PresetName, Usage, IsDefault and both save timestamps of the
        /// row whose PKGuid equals preset.Id in "N" form. Owner, TypeGuid, IsProfile, IsTemporary
        /// and IsVendor are never changed here. An id that matches no row updates nothing and still
        /// returns an empty string, the same as success.
        /// </summary>
        public string UpdatePreset(Preset preset, string oemID)
        {
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "UpdatePreset:Begining updating preset with id: " + preset.Id.ToString() +
                 ", name: " + preset.Name +
                 ", type :" + preset.TypeGuid.ToString());
            string result = "";
            try
            {
                //connect to the DB
                string sql;
                using (SQLiteConnection connection = DbManager.CreateConnection(oemID))
                {
                    connection.Open();
                    using (SQLiteCommand cmd = connection.CreateCommand())
                    {
                        cmd.Parameters.AddWithValue("@presetName", preset.Name);
                        cmd.Parameters.AddWithValue("@presetData", preset.Data);
                        // IsDefault is written as the quoted text '1' or '0', while IsPrivate is
                        // written as a bare number; both timestamps are refreshed in the same way
                        // as in AddPreset.
                        sql = "update preset set IsPrivate=" + (preset.IsPrivate ? 1 : 0).ToString() + ", " +
                            "Data=@presetData, PresetName=@presetName, Usage=" + preset.Usage.ToString() + ", " +
                            "LastSave=strftime('%Y-%m-%d %H:%M:%S','now'), IsDefault='" + (preset.IsDefault ? 1 : 0).ToString() + "', FileTimeLastSave='" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "' where PKGuid='" + preset.Id.ToString("N") + "'";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "ERROR",
                 "UpdatePreset: Exception " + ex.Message);
                result = ex.Message;
            }
            Utils.WriteLog(
                 LogRegistryMonitor.LogModules,
                 LogRegistryMonitor.ModuleID,
                 LogRegistryMonitor.IsEnabled,
                 Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()),
                 new StackFrame(true).GetFileLineNumber(),
                 "TRACE",
                 "UpdatePreset: Ending with result - " + result);
            return result;
        }
        #endregion
    }
}
