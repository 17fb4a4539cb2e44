/*
 * Stores per-printer settings in two SQLite tables reached through
 * DbManager.CreateConnection(oemID). The Printer table holds a row per printer with an active
 * profile and three flag columns written as 1 or 0. The InvisiblePrinterProfiles table holds one
 * (Printer, Profile) row for each profile hidden on a printer. Each method opens its own
 * connection, runs one command object through a select followed by an insert, update or delete,
 * then closes it; the methods share no fields. Several paths create a missing Printer row with
 * ActiveProfile '' and flags 1, 0, 1, so even a read can register a printer.
 * SavePrinterPublicProfilesInfo rebuilds the hidden list through
 * SetPrinterPublicProfileVisibility, and GetPrinterPublicProfilesInfo merges that list with
 * GetAllProfiles.
 */
using System;
using System.Data.SQLite;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ServiceClient;

namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        /// <summary>
        /// Sets the active profile of one printer and creates the row when it is missing. A new row
        /// gets AllowPrivateProfiles '1', ShowSelectProfile '0' and AllowHideDialog '1'. An
        /// existing row keeps its flags. Returns an empty string on success or the caught exception
        /// message on failure.
        /// </summary>
        public string UpdateActiveProfilePrinterData(string printer, string activeProfile, string oemID)
        {
            // Each log call builds a StackFrame at its own call site, one for the file name and
            // one for the line number, so the entry points at the statement that logged it.
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "UpdatePrinterData: Begining setting active profile " +
                activeProfile + " for printer " + printer);
            // Empty means success. The catch block overwrites it with the exception message, which
            // is what the caller receives.
            string ret = "";
            try
            {
                // The using block disposes the connection even when a statement throws, so the
                // explicit Close further down is only reached on the success path.
                using (var dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                        "UpdateActiveProfilePrinterData: After opening connection");
                    using (var command = dbConnection.CreateCommand())
                    {
                        command.CommandText = "select * from Printer where Printer=@printer";
                        command.Parameters.AddWithValue("@printer", printer);
                        // The reader is used only for HasRows. Any matching row, whatever its
                        // columns hold, sends control to the update branch.
                        var reader = command.ExecuteReader();
                        if (!reader.HasRows)
                        {
                            // The reader has to be closed before this same command object can run
                            // another statement. The @printer parameter added for the select stays
                            // attached and is reused by the insert.
                            reader.Close();
                            command.CommandText = "insert into Printer (Printer, ActiveProfile, AllowPrivateProfiles, ShowSelectProfile, AllowHideDialog) values (@printer, @activeProfile, '1', '0', '1')";
                            // @activeProfile is added only after the select has run, and each
                            // branch adds it once, so the collection never holds it twice.
                            command.Parameters.AddWithValue("@activeProfile", activeProfile);
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            reader.Close();
                            // The filter is only on Printer, so if several rows carry this name,
                            // all of them get the new active profile.
                            command.CommandText = "update Printer set ActiveProfile=@activeProfile where Printer=@printer";
                            command.Parameters.AddWithValue("@activeProfile", activeProfile);
                            command.ExecuteNonQuery();
                        }
                    }
                    dbConnection.Close();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "UpdatePrinterData: Exception - " + e.Message);
                // Only e.Message is logged and returned, so the stack trace is not kept anywhere.
                ret = e.Message;
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "UpdatePrinterData: Ending with return value - " + ret);
            return (ret);
        }

        /// <summary>
        /// Writes the three flag columns of one printer, creating its row with an empty active
        /// profile if none exists. Each bool is turned into 1 or 0 inside the SQL text, and only
        /// the printer name is sent as a parameter. Returns an empty string on success or the
        /// exception message on failure.
        /// </summary>
        public string UpdateFlagsPrinterData(string printer, bool allowPrivateProfiles, 
            bool showSelectProfile, bool allowHideDialog, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "UpdatePrinterData: Begining");
            string ret = "";
            try
            {
                using (var dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                        "UpdateFlagsPrinterData: After opening connection");
                    using (var command = dbConnection.CreateCommand())
                    {
                        command.CommandText = "select * from Printer where Printer=@printer";
                        command.Parameters.AddWithValue("@printer", printer);
                        var reader = command.ExecuteReader();
                        if (!reader.HasRows)
                        {
                            reader.Close();
                            // The insert writes the flags as bare integers while the update below
                            // writes quoted text. GetPrinterData compares ToString() with "1", and
                            // integer 1 and text '1' both give "1", so readers see the same value.
                            // For example, false, true, true builds values (@printer,'',0,1,1).
                            command.CommandText = "insert into Printer (Printer, ActiveProfile, AllowPrivateProfiles, ShowSelectProfile, AllowHideDialog) values (@printer,'',"
                                                          + (allowPrivateProfiles ? 1 : 0).ToString() + "," 
                                                          + (showSelectProfile ? 1 : 0).ToString()  + ","
                                                          + (allowHideDialog ? 1 : 0).ToString()  + ")";                            
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            reader.Close();
                            // Only the three flags change here. ActiveProfile keeps whatever value
                            // the row already had, including one set by
                            // UpdateActiveProfilePrinterData.
                            command.CommandText = "update Printer set AllowPrivateProfiles='" + (allowPrivateProfiles ? "1" : "0")
                                + "', ShowSelectProfile='" + (showSelectProfile ? "1" : "0") + "', AllowHideDialog='" + (allowHideDialog ? "1" : "0") + "' where Printer=@printer";
                            command.ExecuteNonQuery();
                        }
                    }
                    dbConnection.Close();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "UpdatePrinterData: Exception - " + e.Message);
                ret = e.Message;
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "UpdatePrinterData: Ending with return value - " + ret);
            return (ret);
        }

        /// <summary>
        /// Clears a printer's active profile. When any flag argument is given, it also rewrites all
        /// three flags in the same statement. Nothing is inserted, so for an unknown printer the
        /// update matches no row and the method still returns an empty string.
        /// </summary>
        public string DeletePrinterActiveProfileData(string printer, string oemID,
        bool? allowPrivateProfiles = null, bool? showSelectProfile = null, bool? allowHideDialog = null)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "DeletePrinterActiveProfileData: Begining");
            string ret = "";
            try
            {
                using (var dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                        "DeletePrinterActiveProfileData: After opening connection");
                    using (var command = dbConnection.CreateCommand())
                    {  
                        // Null on all three leaves the flags untouched. Once any one is non-null,
                        // all three are written, and a null one becomes '0' because null == true
                        // is false. For example, true, null, null stores '1', '0', '0'.
                        if (allowPrivateProfiles == null && showSelectProfile == null && allowHideDialog==null)
                            command.CommandText = "update Printer set ActiveProfile='' where Printer=@printer";
                        else
                            command.CommandText = "update Printer set ActiveProfile='', AllowPrivateProfiles='" + (allowPrivateProfiles == true ? "1" : "0")
                                                      + "', ShowSelectProfile='" + (showSelectProfile == true ? "1" : "0") + "', AllowHideDialog='" + (allowHideDialog == true ? "1" : "0") + "' where Printer=@printer";
                        // The parameter is bound after CommandText is chosen, and both statements
                        // use only @printer.
                        command.Parameters.AddWithValue("@printer", printer);
                        command.ExecuteNonQuery();
                    }
                    dbConnection.Close();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "DeletePrinterActiveProfileData: Exception - " + e.Message);
                ret = e.Message;
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "DeletePrinterActiveProfileData: Ending with return value - " + ret);
            return (ret);
        }

        /// <summary>
        /// Makes sure every name in printersList has a Printer row. Missing names get the default
        /// values ('' and flags 1, 0, 1), and existing rows are not changed. ret keeps its initial
        /// null on every path, so the caller gets null both after success and after an exception,
        /// and errors show only in the log.
        /// </summary>
        public string CheckPrintersConsistencyData(List<string> printersList, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "CheckPrintersConsistencyData: Begining");
            string ret = null;
            try
            {
                using (var dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                        "CheckPrintersConsistencyData: After opening connection");
                    using (var command = dbConnection.CreateCommand())
                    {
                        // One command object serves the whole loop. A null printersList throws
                        // here and lands in the catch block. An exception on one name stops the
                        // loop, so later names get no row while rows inserted before it remain.
                        foreach (var printer in printersList)
                        {
                            // CommandText is reset on each pass because the insert on the previous
                            // pass may have overwritten it.
                            command.CommandText = "select * from Printer where Printer=@printer";
                            // Clearing keeps exactly one @printer in the collection, bound to the
                            // current name, instead of adding another on each pass.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@printer", printer);
                            var reader = command.ExecuteReader();
                            if (!reader.HasRows)
                            {
                                reader.Close();
                                // Uses the same defaults as the fallback row in GetPrinterData, so
                                // a printer looks the same whichever path created it.
                                command.CommandText = "insert into Printer(Printer, ActiveProfile, AllowPrivateProfiles, ShowSelectProfile, AllowHideDialog) values (@printer, '', '1', '0', '1')";
                                command.ExecuteNonQuery();
                            }
                            else
                                reader.Close();
                        }
                    }
                    dbConnection.Close();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "CheckPrintersConsistencyData: Exception - " + e.Message);
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "CheckPrintersConsistencyData: Ending with return value - " + ret);
            return (ret);
        }

        /// <summary>
        /// Adds or removes one (Printer, Profile) row in InvisiblePrinterProfiles so that the row
        /// exists exactly when visible is false. The table records only hidden profiles, and the
        /// absence of a row means visible. Returns an empty string on success or the exception
        /// message on failure.
        /// </summary>
        public string SetPrinterPublicProfileVisibility(string printer, string publicProfile, bool visible, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "SetPrinterPublicProfileVisibility: Begining");
            string ret = "";
            try
            {
                using (var dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                        "SetPrinterPublicProfileVisibility: After opening connection");
                    using (var command = dbConnection.CreateCommand())
                    {
                        command.CommandText = "select Profile from InvisiblePrinterProfiles where Profile=@profile and Printer=@printer";
                        command.Parameters.AddWithValue("@profile", publicProfile);
                        command.Parameters.AddWithValue("@printer", printer);
                        var reader = command.ExecuteReader();
                        // There are four cases. No row with visible false inserts, and a row with
                        // visible true deletes. No row with visible true, or a row with visible
                        // false, already matches and only closes the reader. Repeating a call with
                        // the same arguments therefore writes at most once.
                        if (!reader.HasRows && !visible)
                        {
                            reader.Close();
                            // Both parameters bound for the select are still attached, so the
                            // insert and the delete reuse them unchanged.
                            command.CommandText = "insert into InvisiblePrinterProfiles (Printer, Profile) values (@printer, @profile)";
                            command.ExecuteNonQuery();
                        }
                        else if (reader.HasRows && visible)
                        {
                            reader.Close();
                            command.CommandText = "delete from InvisiblePrinterProfiles where Profile = @profile and Printer = @printer";
                            command.ExecuteNonQuery();
                        }
                        else
                            reader.Close();
                    }
                    dbConnection.Close();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "SetPrinterPublicProfileVisibility: Exception - " + e.Message);
                ret = e.Message;
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "SetPrinterPublicProfileVisibility: Ending with return value - " + ret);
            return (ret);
        }

        /// <summary>
        /// Lists every profile returned by GetAllProfiles(oemID, true) for one printer, each marked
        /// visible unless InvisiblePrinterProfiles has a row naming it for that printer. There is
        /// no try block, so failures in GetAllProfiles, the connection, the query or Guid.Parse
        /// reach the caller.
        /// </summary>
        public Collection<PrinterInfo> GetPrinterPublicProfilesInfo(string printer, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "GetPrinterPublicProfilesInfo: Begining for printer " + printer);
            var profiles = GetAllProfiles(oemID, true);
            Collection<PrinterInfo> res = new Collection<PrinterInfo>();
            foreach (Preset x in profiles)
            {
                // Every entry starts visible, and the loop below only ever sets entries to false.
                // PrinterGuid is the printer argument exactly as passed.
                res.Add(new PrinterInfo() { PrinterGuid = printer, ProfileGuid = x.Id.ToString(), ProfileName = x.Name, IsVisible = true });
            }

            using (var dbConnection = DbManager.CreateConnection(oemID))
            {
                dbConnection.Open();
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                    LogRegistryMonitor.IsEnabled, Utils.LogClient,
                    System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                    new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                    "GetPrinterPublicProfilesInfo: After opening connection");
                using (var command = dbConnection.CreateCommand())
                {
                    SQLiteDataReader reader;
                    command.CommandText = "select Profile from InvisiblePrinterProfiles where Printer=@printer";
                    command.Parameters.AddWithValue("@printer", printer);
                    reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Guid.Parse accepts the standard textual forms, such as braced or
                        // upper-case, and ToString returns the lowercase hyphenated form. A stored
                        // upper-case value therefore still matches a ProfileGuid written in that
                        // lowercase form. A stored value that is not a GUID throws
                        // FormatException.
                        string guid = System.Guid.Parse(reader[0].ToString()).ToString();
                        // Rows naming a profile that GetAllProfiles did not return match nothing
                        // and are skipped. The break stops at the first entry with that id, so a
                        // later entry with the same id stays visible.
                        foreach (PrinterInfo pc in res)
                            if (guid == pc.ProfileGuid)
                            {
                                pc.IsVisible = false;
                                break;
                            }
                    }
                    reader.Close();
                }
                dbConnection.Close();
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "GetPrinterPublicProfilesInfo: Ending ");
            return (res);
        }


        /// <summary>
        /// Returns false when a matching InvisiblePrinterProfiles row exists and true when none
        /// does. Any exception, including a failed connection, also returns true, so an error
        /// leaves the profile shown rather than hidden.
        /// </summary>
        public bool IsVisibleProfile(string printer, string publicProfile, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "IsVisibleProfile: Begining");
            try
            {
                using (var dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                        "IsVisibleProfile: After opening connection");
                    using (var command = dbConnection.CreateCommand())
                    {
                        command.CommandText = "select * from InvisiblePrinterProfiles where Profile=@profile and Printer=@printer";
                        command.Parameters.AddWithValue("@profile", publicProfile);
                        command.Parameters.AddWithValue("@printer", printer);
                        var reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            //Can"t see profile - exists in the database
                            reader.Close();
                            // Both branches return from inside the using blocks, which still
                            // dispose the command and the connection on the way out.
                            dbConnection.Close();
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                                "IsVisibleProfile: Ending with false value return");
                            return (false);
                        }
                        else
                        {
                            reader.Close();
                            dbConnection.Close();
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                                "IsVisibleProfile: Ending with true value return");
                            return (true);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "IsVisibleProfile: Exception - " + e.Message);
                return (true);
            }
        }

        /// <summary>
        /// Reads the four settings of one printer into a PrinterProfilesData. A missing row is
        /// inserted with defaults and those defaults are returned, so this read can write. On an
        /// exception the result stays null, and only the log records why.
        /// </summary>
        public PrinterProfilesData GetPrinterData(string printer, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "GetPrinterData: Begining");
            // Stays null if an exception occurs, which is how the caller can tell a failed read
            // from a found or created row.
            PrinterProfilesData result = null;
            try
            {
                using (var dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                        "GetPrinterData: After opening connection");
                    using (var command = dbConnection.CreateCommand())
                    {
                        command.CommandText = "select ActiveProfile, AllowPrivateProfiles, ShowSelectProfile, AllowHideDialog from Printer where Printer=@printer";
                        command.Parameters.AddWithValue("@printer", printer);
                        var reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            // Only the first row is read. Any flag text other than "1" maps to
                            // false, including "true", "0" and a NULL column, whose ToString() is
                            // empty.
                            if (reader.Read())
                                result = new PrinterProfilesData()
                                {
                                    ActiveProfile = reader[0].ToString(),
                                    AllowPrivateProfiles = (reader[1].ToString() == "1" ? true : false),
                                    ShowSelectProfile = (reader[2].ToString() == "1" ? true : false),
                                    AllowHideDialog = (reader[3].ToString() == "1" ? true : false)
                                };
                            reader.Close();
                        }
                        else
                        {
                            reader.Close();
                            command.CommandText = "insert into Printer(Printer, ActiveProfile, AllowPrivateProfiles, ShowSelectProfile, AllowHideDialog) values (@printer, '', '1', '0', '1')";
                            command.ExecuteNonQuery();
                            // The returned object mirrors the values just inserted: ActiveProfile
                            // empty, AllowPrivateProfiles true, ShowSelectProfile false and
                            // AllowHideDialog true.
                            result = new PrinterProfilesData()
                            {
                                ActiveProfile = String.Empty,
                                AllowPrivateProfiles = true,
                                ShowSelectProfile = false,
                                AllowHideDialog = true
                            };
                        }

                    }
                    dbConnection.Close();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "GetPrinterData: Exception " + e.Message);
            }
            // result?.ToString() yields null when nothing was read, and string concatenation
            // treats that null as empty text.
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "GetPrinterData: Returning " + result?.ToString());
            return (result);
        }

        /// <summary>
        /// Replaces the hidden-profile set of one printer with the entries of profiles whose
        /// IsVisible is false. All rows for printer are deleted first, then each hidden entry is
        /// inserted through SetPrinterPublicProfileVisibility. Entries marked visible need no
        /// action because the delete already made them visible. Returns an empty string or the
        /// exception message.
        /// </summary>
        public string SavePrinterPublicProfilesInfo(string printer, Collection<PrinterInfo> profiles, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "SavePrinterPublicProfilesInfo: Begining");
            string ret = "";
            try
            {
                using (var dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                        "SavePrinterPublicProfilesInfo: After opening connection");
                    using (var command = dbConnection.CreateCommand())
                    {
                        //Drop all public profiles for printer
                        command.CommandText = "delete from InvisiblePrinterProfiles where Printer=@printer";
                        // The delete runs before the loop and is not undone if a later step
                        // throws, so a failure partway leaves some or all of this printer's
                        // profiles visible.
                        command.Parameters.AddWithValue("@printer", printer);
                        command.ExecuteNonQuery();
                        // A null profiles collection throws here, after the delete has already
                        // run. Each call passes newRecord.PrinterGuid rather than the printer
                        // argument, so a hidden entry is stored under the printer its record
                        // names; the delete above cleared only rows for printer.
                        foreach (var newRecord in profiles)
                        {
                            if (!newRecord.IsVisible)
                            {
                                // The call opens a second connection while this one is still open
                                // and catches its own errors. Its returned message is not checked,
                                // so a failed insert is only logged there and this method can
                                // still return an empty string.
                                SetPrinterPublicProfileVisibility(newRecord.PrinterGuid, newRecord.ProfileGuid, false, oemID);
                            }                            
                        }
                    }
                    dbConnection.Close();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                        LogRegistryMonitor.IsEnabled, Utils.LogClient,
                        System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                        new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "ERROR",
                        "SavePrinterPublicProfilesInfo: Exception - " + e.Message);
                ret = e.Message;
            }
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID,
                LogRegistryMonitor.IsEnabled, Utils.LogClient,
                System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()),
                new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE",
                "SavePrinterPublicProfilesInfo: Ending with return value - " + ret);
            return (ret);
        }
    }
}
