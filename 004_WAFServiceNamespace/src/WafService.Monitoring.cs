/*
 * Runs the monitoring-database operations of the WAF service. It lists the printers that have
 * recorded jobs, checks whether one printer has rows, reads and writes the EnableMonitor flag, and
 * deletes or archives Monitor rows chosen by entry, all at once, or by filter. Each method opens
 * its own SQLite connection through DbManager.CreateMonitorConnection for the given oemID, runs
 * one or two statements and closes it, so no connection state carries over between calls. Every
 * method except GetPrinterMonitorEnabling holds monitorLock for its whole run, so those calls are
 * serialized against each other. Failures are caught and logged instead of thrown, and the return
 * value signals them as null, false or an error message, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using ServiceClient;
using System.ServiceModel;
using CryptUtil;

namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        /// <summary>
        /// Returns one pair per distinct (PrinterName, PrinterID) combination in Monitor, with the
        /// name as Key and the ID as Value, sorted by name. A name recorded with two IDs therefore
        /// appears twice. Null comes back only when opening or querying fails. A failure while
        /// reading rows is handled by the inner catch, so the rows read before it are still
        /// returned.
        /// </summary>
        public List<KeyValuePair<string, string>> GetOldMonitoringPrinters(string oemID)
        {
            // Holding monitorLock keeps this read from interleaving with the delete and archive
            // updates below, which take the same lock.
            lock (monitorLock)
            {
                // Each log call builds a StackFrame with file information, so the entry records
                // this file's name and the line of the call. The module, ID and enable flag come
                // from LogRegistryMonitor.
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDeletedPrinters: Begining");

                List<KeyValuePair<string, string>> printers = new List<KeyValuePair<string, string>>();

                try
                {
                    // The connection belongs to this call and this oemID. The using block disposes
                    // it even if Open or the query throws.
                    using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                    {

                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetOldMonitoringPrinters: After opening connection");

                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {

                            command.CommandText = "select distinct PrinterName, PrinterID from Monitor order by PrinterName";

                            SQLiteDataReader reader = command.ExecuteReader();

                            // This inner try covers only the reading of rows. Its catch logs and
                            // falls through, so a mid-read failure still returns the list built so
                            // far instead of null.
                            try
                            {
                                while (reader.Read())
                                {
                                    // Both columns go through ToString, so a NULL column, read as
                                    // DBNull, becomes an empty string.
                                    printers.Add(new KeyValuePair<string, string>(reader[0].ToString(), reader[1].ToString()));
                                }

                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetDeletedPrinters: Exception : " + ex.Message);
                            }
                            finally
                            {
                                // Finally closes the reader whether or not reading threw, before
                                // the command and connection are disposed.
                                reader.Close();
                            }

                        }

                        dbConnection.Close();

                    }


                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetDeletedPrinters: Before returninf");

                    return printers;
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetDeletedPrinters: Exception and ending with null return : " + ex.Message);
                    // Null here, not an empty list, tells the caller that the database could not
                    // be opened or queried, as opposed to a database with no rows.
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts the Monitor rows whose PrinterID equals printer and reports whether there is at
        /// least one. Any exception gives false, the same answer as zero rows.
        /// </summary>
        public bool PrinterHasMonitoringData(string oemID, string printer)
        {
            lock (monitorLock)
            {

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterHasMonitoringData: Begining");

                // -1 marks that no count has been read. It stays -1 if the query yields no row,
                // and jobs > 0 then gives false.
                long jobs = -1;

                try
                {
                    using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                    {

                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterHasMonitoringData: After opening connection");

                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {

                            command.CommandText = "select count(*) from Monitor where PrinterID=@printer";
                            // A null printer is bound as an empty string, so it is compared
                            // against rows whose PrinterID is an empty string.
                            command.Parameters.AddWithValue("@printer", printer ?? string.Empty);

                            SQLiteDataReader reader = command.ExecuteReader();

                            if (reader.Read())
                            {
                                // The count is turned into text and back into a long. For example,
                                // a count of 3 becomes 3L and the method returns true.
                                jobs = Convert.ToInt64(reader[0].ToString());

                            }

                            reader.Close();

                        }

                        dbConnection.Close();

                    }

                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "PrinterHasMonitoringData: Before returning");

                }

                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "PrinterHasMonitoringData: Exception and ending with null return : " + ex.Message);
                    return false;
                }

                // Reached only on the success path. A count of 0, or no row read, gives false.
                return jobs > 0;
            }
        }

        /// <summary>
        /// Reads the EnableMonitor row of DatabaseInfo and returns true only when its Value is
        /// exactly the text "1". A missing row, any other value or any exception gives false. This
        /// is the only method here that does not take monitorLock.
        /// </summary>
        public bool GetPrinterMonitorEnabling(string oemID)
        {

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPrinterMonitorEnabling: Begining");

            bool enabling = false;

            try
            {
                using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                {
                    dbConnection.Open();

                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPrinterMonitorEnabling: After opening connection");

                    using (SQLiteCommand command = dbConnection.CreateCommand())
                    {

                        command.CommandText = "select Value from DatabaseInfo where Name='EnableMonitor'";


                        SQLiteDataReader reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            // The comparison is on text: "1" gives true, while "0", "true" or an
                            // empty value all give false.
                            enabling = reader[0].ToString() == "1";
                        }

                        reader.Close();
                    }

                    dbConnection.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetPrinterMonitorEnabling: Exception and false return: " + ex.Message);
                return false;
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPrinterMonitorEnabling: Before ending with result: " + enabling.ToString());

            return enabling;
        }

        /// <summary>
        /// Writes the EnableMonitor flag as '1' or '0' into DatabaseInfo. The row is inserted only
        /// when it is missing and the flag is being turned on. A failure is logged and gives null.
        /// </summary>
        public string SetPrinterMonitorEnabling(string oemID, bool enableMonitor)
        {
            lock (monitorLock)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetPrinterMonitorEnabling: Begining");

                string result = null;

                try
                {
                    using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                    {

                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetPrinterMonitorEnabling: After opening connection");

                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {

                            // The value comes from the bool, so only the literal '1' or '0' is
                            // concatenated into the SQL text. ExecuteNonQuery then reports how
                            // many rows the update touched.
                            command.CommandText = "update DatabaseInfo set Value='" + (enableMonitor ? 1 : 0).ToString() + "' where Name='EnableMonitor'";

                            // It can't find the inser = false for me, so I added the supplementary condition
                            if (command.ExecuteNonQuery() == 0 && enableMonitor)
                            {
                                // This branch runs only when enableMonitor is true, so the
                                // inserted value is always '1'. When turning monitoring off and no
                                // row exists, nothing is inserted. GetPrinterMonitorEnabling
                                // already reads a missing row as false, so the flag still ends up
                                // off.
                                command.CommandText = "insert into DatabaseInfo (Name, Value) values ('EnableMonitor','" + (enableMonitor ? 1 : 0).ToString() + "')";
                                command.ExecuteNonQuery();
                            }
                        }

                        dbConnection.Close();

                    }

                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SetPrinterMonitorEnabling: Exception and null return : " + ex.Message);
                    return null;
                }

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SetPrinterMonitorEnabling: Before ending with result: " + result);

                return result;
            }
        }


        /// <summary>
        /// Deletes the Monitor rows whose EntryIndex matches any entry in selectedEntries, binding
        /// each index as its own parameter. Returns an empty string on success or the exception
        /// message on failure.
        /// </summary>
        public string DeleteSelectedMonitorData(List<MonitoringData> selectedEntries, string oemID)
        {
            lock (monitorLock)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeletePrintersMonitorData: Begining");

                string result = "";

                try
                {
                    using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                    {

                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteSelectedMonitorData: After opening connection");

                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {

                            // Builds the IN list from parameter names. Three entries give
                            // "(@entry0,@entry1,@entry2," before the trim below. The running index
                            // keeps each parameter name unique on the command.
                            string ids = "(";
                            int index = 0;
                            foreach (MonitoringData md in selectedEntries)
                            {
                                ids += "@entry" + index + ",";
                                // Each EntryIndex is bound in its string form, so no entry value
                                // is written into the SQL text.
                                command.Parameters.AddWithValue("@entry" + index, md.EntryIndex.ToString());
                                index++;
                            }
                            // Drops the trailing comma. With an empty list it drops the "("
                            // instead, and the statement ends in "IN )". The SQLite error is
                            // caught and its message is returned.
                            ids = ids.Substring(0, ids.Count() - 1);
                            ids += ")";

                            command.CommandText = "delete from Monitor where EntryIndex IN " + ids;

                            command.ExecuteNonQuery();
                        }

                        dbConnection.Close();

                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeletePrinterMonitorData: Exception: " + ex.Message);
                    // A non-empty return therefore carries the failure's message, while success
                    // leaves result empty.
                    result = ex.Message;
                }

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeletePrinterMonitorData: Before ending with result: " + result);

                return result;
            }
        }




        /// <summary>
        /// Removes every row from Monitor in this oemID's database. DatabaseInfo, including the
        /// EnableMonitor flag, is left as it is. Returns an empty string on success or the
        /// exception message on failure.
        /// </summary>
        public string DeleteAllMonitorData(string oemID)
        {
            lock (monitorLock)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteAllMonitorData: Begining");

                string result = "";

                try
                {
                    using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                    {

                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteAllMonitorData: After opening connection");

                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {

                            // There is no where clause, so all rows go, archived or not.
                            command.CommandText = "delete from Monitor";

                            command.ExecuteNonQuery();
                        }

                        dbConnection.Close();

                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeleteAllMonitorData: Exception: " + ex.Message);
                    result = ex.Message;
                }

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteAllMonitorData: Before ending with result: " + result);

                return result;
            }
        }

        // Delete entries based on filter
        public string DeleteByFilterMonitoringData(List<string> selectedPrintersIDs, long start, long stop, List<int> selectedStatus, string searchText, string oemID)
        {
            // Deletes the Monitor rows that match every filter at once: PrinterID is one of
            // selectedPrintersIDs, Status is one of selectedStatus, and the time window and search
            // text apply when given. Returns an empty string on success and null on any failure,
            // including empty printer or status lists.
            lock (monitorLock)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteByFilterMonitoringData: Begining");

                try
                {
                    using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                    {

                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "DeleteByFilterMonitoringData: After opening connection");

                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {
                            // The IDs "A" and "B" give "(PrinterID=@printer0 OR
                            // PrinterID=@printer1 OR " before the trim. The IDs themselves stay in
                            // parameters, and a null ID is bound as an empty string.
                            string printers = "(";
                            int index = 0;
                            foreach (string p in selectedPrintersIDs)
                            {
                                printers += "PrinterID=@printer" + index + " OR ";
                                command.Parameters.AddWithValue("@printer" + index, p ?? string.Empty);
                                index++;

                            }
                            // Cuts the trailing " OR " (4 characters) and closes the group. With
                            // no printers the string is just "(", Substring gets a negative length
                            // and throws, and the method returns null.
                            printers = printers.Substring(0, printers.Count() - 4);
                            printers += ")";

                            // The statuses are ints, so they are written straight into the SQL.
                            // For example, [1, 3] gives "AND (Status='1' OR Status='3')". No
                            // leading space is needed because the printer group ends in ")". With
                            // no statuses the trim leaves "A)", which fails as SQL and leads to a
                            // null return.
                            string statusesSQL = "AND (";
                            foreach (int s in selectedStatus)
                            {
                                statusesSQL += "Status='" + s.ToString() + "' OR ";

                            }
                            statusesSQL = statusesSQL.Substring(0, statusesSQL.Count() - 4);
                            statusesSQL += ")";

                            string searchSQL;
                            // A null or empty searchText adds no search condition, instead of
                            // adding a "%%" pattern.
                            if (searchText == null || searchText == string.Empty)
                            {
                                searchSQL = string.Empty;
                            }
                            else
                            {
                                searchSQL = " and (DocName LIKE @search OR PDFPath LIKE @search OR User LIKE @search OR Computer LIKE @search)";
                                // The wildcards wrap the text, so "inv" matches rows where any of
                                // the four columns contains "inv" anywhere. One @search parameter
                                // serves all four LIKE tests. A % or _ inside searchText also acts
                                // as a LIKE wildcard.
                                command.Parameters.AddWithValue("@search", "%" + searchText + "%");

                            }

                            // A zero in either bound turns the time filter off completely. Both
                            // bounds must be non-zero for it to apply.
                            if (start == 0 || stop == 0)
                            {
                                command.CommandText = "delete from Monitor where " + printers + statusesSQL + searchSQL;
                            }
                            else
                            {
                                // With the window on, a row must start at or after start and must
                                // either stop at or before stop or have an empty StopTime. Rows
                                // with no recorded stop are therefore limited only by the start
                                // bound. The bounds are quoted text built from the longs.
                                command.CommandText = "delete from Monitor where " + printers + " and StartTime>='" + start.ToString() + "' and (StopTime<='" + stop.ToString() + "' or StopTime=='')" + statusesSQL + searchSQL;
                            }


                            command.ExecuteNonQuery();
                        }

                        dbConnection.Close();
                    }

                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetMonitoringData: After deleting");
                    // Success here is an empty string and failure is null.
                    // DeleteSelectedMonitorData and DeleteAllMonitorData instead return the
                    // exception message on failure.
                    return string.Empty;


                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetMonitoringData: Exception and ending with null return : " + ex.Message);
                    return null;
                }
            }
        }

        // For archive monitor data:

        public string ArchiveSelectedMonitorData(List<MonitoringData> selectedEntries, string oemID)
        {
            // Marks the chosen rows as archived by setting Archived=1 on their EntryIndex, and
            // keeps them in Monitor. The parameter list is built the same way as in
            // DeleteSelectedMonitorData, with the same outcome for an empty list. Returns an empty
            // string on success or the exception message on failure.
            lock (monitorLock)
            {

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ArchiveSelectedMonitorData: Begining");

                string result = "";

                try
                {
                    using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                    {

                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ArchiveSelectedMonitorData: After opening connection");

                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {

                            // As in the delete path, two entries give "(@entry0,@entry1," and the
                            // trim makes it "(@entry0,@entry1)".
                            string ids = "(";
                            int index = 0;
                            foreach (MonitoringData md in selectedEntries)
                            {
                                ids += "@entry" + index + ",";
                                command.Parameters.AddWithValue("@entry" + index, md.EntryIndex.ToString());
                                index++;
                            }
                            ids = ids.Substring(0, ids.Count() - 1);
                            ids += ")";

                            // Rows that are already archived are set to 1 again, so repeating the
                            // call changes nothing further.
                            command.CommandText = "update Monitor set Archived=1 where EntryIndex IN " + ids;

                            command.ExecuteNonQuery();
                        }

                        dbConnection.Close();

                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ArchiveSelectedMonitorData: Exception: " + ex.Message);
                    result = ex.Message;
                }

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ArchiveSelectedMonitorData: Before ending with result: " + result);

                return result;
            }
        }




        /// <summary>
        /// Sets Archived=1 on every Monitor row without removing any. Returns an empty string on
        /// success or the exception message on failure.
        /// </summary>
        public string ArchiveAllMonitorData(string oemID)
        {
            lock (monitorLock)
            {

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ArchiveAllMonitorData: Begining");

                string result = "";

                try
                {
                    using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                    {

                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ArchiveAllMonitorData: After opening connection");

                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {

                            // With no where clause, every row is marked, whatever its printer,
                            // status or time.
                            command.CommandText = "update Monitor set Archived=1";

                            command.ExecuteNonQuery();
                        }

                        dbConnection.Close();

                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ArchiveAllMonitorData: Exception: " + ex.Message);
                    result = ex.Message;
                }

                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ArchiveAllMonitorData: Before ending with result: " + result);

                return result;
            }
        }

        // Archive entries based on filter
        public string ArchiveByFilterMonitoringData(List<string> selectedPrintersIDs, long start, long stop, List<int> selectedStatus, string searchText, string oemID)
        {
            // Applies the same filter as DeleteByFilterMonitoringData but sets Archived=1 on the
            // matching rows instead of deleting them. The where clauses are built identically, so
            // a change to one filter needs the same change in the other to keep both selecting the
            // same rows. Returns an empty string on success and null on failure.
            lock (monitorLock)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ArchiveByFilterMonitoringData: Begining");

                try
                {
                    using (SQLiteConnection dbConnection = DbManager.CreateMonitorConnection(oemID))
                    {

                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ArchiveByFilterMonitoringData: After opening connection");

                        using (SQLiteCommand command = dbConnection.CreateCommand())
                        {
                            string printers = "(";
                            int index = 0;
                            foreach (string p in selectedPrintersIDs)
                            {
                                printers += "PrinterID=@printer" + index + " OR ";
                                command.Parameters.AddWithValue("@printer" + index, p ?? string.Empty);
                                index++;

                            }
                            // Same trim as the delete filter: the trailing " OR " goes, and an
                            // empty printer list makes Substring throw, which leads to a null
                            // return.
                            printers = printers.Substring(0, printers.Count() - 4);
                            printers += ")";

                            string statusesSQL = "AND (";
                            foreach (int s in selectedStatus)
                            {
                                statusesSQL += "Status='" + s.ToString() + "' OR ";

                            }
                            // With statuses [2] this gives "AND (Status='2')". An empty list
                            // leaves "A)" and the update fails.
                            statusesSQL = statusesSQL.Substring(0, statusesSQL.Count() - 4);
                            statusesSQL += ")";

                            string searchSQL;
                            if (searchText == null || searchText == string.Empty)
                            {
                                searchSQL = string.Empty;
                            }
                            else
                            {
                                searchSQL = " and (DocName LIKE @search OR PDFPath LIKE @search OR User LIKE @search OR Computer LIKE @search)";
                                command.Parameters.AddWithValue("@search", "%" + searchText + "%");

                            }

                            // A zero start or stop skips the time window, so only the printer,
                            // status and search conditions select the rows to archive.
                            if (start == 0 || stop == 0)
                            {
                                command.CommandText = "update Monitor set Archived=1 where " + printers + statusesSQL + searchSQL;
                            }
                            else
                            {
                                // A row qualifies when it started at or after start and either
                                // stopped at or before stop or has an empty StopTime.
                                command.CommandText = "update Monitor set Archived=1 where " + printers + " and StartTime>='" + start.ToString() + "' and (StopTime<='" + stop.ToString() + "' or StopTime=='')" + statusesSQL + searchSQL;
                            }


                            command.ExecuteNonQuery();
                        }

                        dbConnection.Close();
                    }

                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "ArchiveByFilterMonitoringData: After archiving");

                    return string.Empty;
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ArchiveByFilterMonitoringData: Exception and ending with null return : " + ex.Message);
                    return null;
                }
            }
        }
    }
}
