/*
 * Records print-job progress in a per-OEM SQLite table named Monitor and reads it back for
 * display. Four update methods each find one row by EntryIndex, write new values, stamp StopTime
 * with the current UTC file time, and return an empty string on success or the exception message
 * on failure. GetMonitoringData first upgrades the schema from version 1 to 2 if needed. It then
 * builds a filtered select from printer IDs, statuses, the archive flag, excluded indexes and
 * search text, and maps up to 1000 rows to MonitoringData. GetNewMonitoringDataCount reuses the
 * same filter pieces to count recently started or changed rows. Every method holds monitorLock for
 * its whole body and opens its own connection through DbManager.CreateMonitorConnection(oemID), so
 * calls through these methods run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using WAFServicePlugin;
using WAFServiceNamespace;

namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        /// <summary>
        /// Marks a job as failed. It stores status 9, ExtraInfo, ErrorNumber and a fresh StopTime,
        /// and appends extraInfo to the row's History. It returns an empty string on success or the
        /// exception message, so callers must treat any non-empty result as a failure.
        /// </summary>
        public string UpdateJobErrorInfo(long jobIndex, string extraInfo, string errorNumber, string oemID)
        {
            // The lock covers both the History read and the later update, so no other monitorLock
            // user can change History in between and lose an appended entry.
            lock (monitorLock) // Use a single lock object, as Monitor might be accessed elsehwere in the service code
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobExtraInfo: Begining");
                string errorMessage = String.Empty;
                try
                {
                    // A new connection is made per call for the given OEM, and the using block
                    // disposes it even when a step throws.
                    using (SQLiteConnection cnn = DbManager.CreateMonitorConnection(oemID))
                    {
                        cnn.Open();
                        ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobErrorInfo: After opening connection");
                        using (SQLiteCommand cmd = cnn.CreateCommand())
                        {
                            // The first use of cmd has no parameters; the parameters for the
                            // update are added only after this select has run.
                            cmd.CommandText = "select History from Monitor where EntryIndex='" + jobIndex.ToString() + "'";  
                            var reader = cmd.ExecuteReader();
                            reader.Read();
                            // Append the existing data to the new, but add a ! inbetween so the StatusApplication can parse and show it properly
                            string existingHistory = reader[0] != null && reader[0].ToString() != String.Empty ? reader[0].ToString() : String.Empty;
                            // An empty History takes extraInfo alone, so the list never starts
                            // with '!'. Example: History "" with extraInfo "x" gives "x", and
                            // History "x" with extraInfo "y" gives "x!y".
                            if (existingHistory == String.Empty)
                            {
                                existingHistory = extraInfo;
                            }
                            else
                            {
                                existingHistory = existingHistory + "!" + extraInfo;
                            }
                            // The reader is closed before the same command object is reused for
                            // the update below.
                            reader.Close();
                            // The free-text values go in as parameters, while the numeric index
                            // and time are concatenated into the SQL.
                            cmd.Parameters.AddWithValue("@extraInfo", extraInfo);
                            cmd.Parameters.AddWithValue("@existingHistory", existingHistory);
                            cmd.Parameters.AddWithValue("@errorNumber", errorNumber);
                            // ToFileTimeUtc gives 100-nanosecond ticks since 1601 UTC, stored as
                            // text. GetMonitoringData turns these values back into numbers with
                            // Convert.ToInt64, and the other update methods use the same encoding.
                            cmd.CommandText = "update Monitor set ExtraInfo=@extraInfo, ErrorNumber=@errorNumber, Status='9', StopTime='" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "', History=@existingHistory where EntryIndex='" + jobIndex.ToString() + "'";
                            cmd.ExecuteNonQuery();
                            ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobExtraInfo: After update in db");
                        }
                        cnn.Close();
                    }
                }
                catch (Exception exc)
                {
                    // Any failure in opening, reading or updating ends up here; the method logs it
                    // and hands the message back instead of throwing.
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdateJobExtraInfo: Excetion : " + exc.Message);
                    errorMessage = exc.Message;
                }

                // Returning inside the lock statement still releases monitorLock when the method
                // exits.
                return errorMessage;
            }
        }

        /// <summary>
        /// Stores a new status, ExtraInfo and StopTime for a job. Status 2 may also set
        /// StartPrinting, status 4 may also set StopPrinting, and status 7 is stored as 10 when the
        /// row already has History. It returns an empty string or the exception message.
        /// </summary>
        public string UpdateJobStatusInfo(long jobIndex, int status, string extraInfo, string oemID)
        {
            lock (monitorLock) // Use a single lock object, as Monitor might be accessed elsehwere in the service code
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdareJobStatusInfo: Begining");
                string errorMessage = String.Empty;
                try
                {
                    using (SQLiteConnection cnn = DbManager.CreateMonitorConnection(oemID))
                    {
                        cnn.Open();
                        ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobStatusInfo: After opening connection");
                        using (SQLiteCommand cmd = cnn.CreateCommand())
                        {
                            // Holds an optional extra SET clause that starts with a comma and is
                            // appended to the update. For status 4 it carries StopPrinting, not
                            // StartPrinting, and it stays empty when no printing time should
                            // change.
                            string startPrintingstatus = String.Empty;
                            // The time is read once, so StopTime and any printing time written in
                            // the same update share the same value.
                            long timeNow = DateTime.UtcNow.ToFileTimeUtc();
                            // The printer has accepted the job - update the start printing time
                            if (status == 2)
                            {
                                // StartPrinting is written only while the column is empty, so
                                // repeated status-2 reports keep the first acceptance time. If no
                                // row matches, Read returns false and no clause is added.
                                cmd.CommandText = "select StartPrinting from Monitor where EntryIndex='" + jobIndex.ToString() + "'";
                                var reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    if (String.IsNullOrEmpty(reader[0].ToString()) == true)
                                    {
                                        startPrintingstatus = ", StartPrinting='" + timeNow.ToString() + "'";
                                    }
                                }
                                reader.Close();
                            }
                            else if (status == 4)
                            {
                                // Both printing times are read so the stop time can depend on
                                // whether a start time exists.
                                cmd.CommandText = "select StopPrinting, StartPrinting from Monitor where EntryIndex='" + jobIndex.ToString() + "'";
                                var reader = cmd.ExecuteReader();
                                if (reader.Read())
                                {
                                    string stopPrintingTime = reader[0].ToString();
                                    string startPrintingTime = reader[1].ToString(); // Avoid drivers that doesn't support printed information
                                    // Only set the stop printing time once, and only if start printing has been set
                                    if (String.IsNullOrEmpty(stopPrintingTime) == true && String.IsNullOrEmpty(startPrintingTime) == false)
                                    {
                                        // Example: with StartPrinting "500" and StopPrinting
                                        // empty, the update gains ", StopPrinting='<timeNow>'". A
                                        // second status-4 call finds StopPrinting set and leaves
                                        // it unchanged.
                                        startPrintingstatus = ", StopPrinting='" + timeNow.ToString() + "'";
                                    }
                                }
                                reader.Close();
                            }

                            //If the job is pulled out from device, set it as deleted in the database. This will give information saying that the file
                            //does not exist anymore, and the plugin will remove the job the next possibility it gets
                            if (status == 7)
                            {
                                // In this file History is written only by UpdateJobErrorInfo. A
                                // non-empty value therefore means an error was already recorded
                                // for this job.
                                cmd.CommandText = "select History from Monitor where EntryIndex='" + jobIndex.ToString() + "'";
                                var reader = cmd.ExecuteReader();
                                reader.Read();
                                // A null or empty History is normalized to String.Empty before the
                                // comparison.
                                string existingHistory = reader[0] != null && reader[0].ToString() != String.Empty ? reader[0].ToString() : String.Empty;
                                if (existingHistory != String.Empty)
                                {
                                    // This is not the first message from plugin, so this probably means that it is retry that failed, e.g. deleting a federated print job.
                                    // This is not something to report to user as there likely are more retries later
                                    status = 10;
                                }
                                // As with the earlier readers, this one is closed before cmd runs
                                // the update.
                                reader.Close();
                            }
                            // Only extraInfo is bound as a parameter; status, timeNow and jobIndex
                            // are numbers built into the SQL text.
                            cmd.Parameters.AddWithValue("@extraInfo", extraInfo);
                            // StopTime is refreshed on every status change, so it holds the time
                            // of the last update rather than strictly the end of the job. Example
                            // for status 4 with a start time set: "update Monitor set Status='4',
                            // ExtraInfo=@extraInfo, StopTime='t', StopPrinting='t' where
                            // EntryIndex='n'".
                            cmd.CommandText = "update Monitor set Status='" + status.ToString() + "', ExtraInfo=@extraInfo, StopTime='" + timeNow + "'" + startPrintingstatus + " where EntryIndex='" + jobIndex.ToString() + "'";
                            cmd.ExecuteNonQuery();
                            ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdareJobStatusInfo: After update in db");
                        }
                        cnn.Close();
                    }
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdareJobStatusInfo: Excetion : " + exc.Message);
                    errorMessage = exc.Message;
                }

                return errorMessage;
            }
        }

        /// <summary>
        /// Stores the current page number for a job and refreshes StopTime. It returns an empty
        /// string or the exception message.
        /// </summary>
        public string UpdateJobPageInfo(long jobIndex, int page, string oemID)
        {
            lock (monitorLock) // Use a single lock object, as Monitor might be accessed elsehwere in the service code
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobPageInfo: Begining");
                string errorMessage = String.Empty;
                try
                {
                    using (SQLiteConnection cnn = DbManager.CreateMonitorConnection(oemID))
                    {
                        cnn.Open();
                        ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobPageInfo: After opening connection");
                        using (SQLiteCommand cmd = cnn.CreateCommand())
                        {
                            // All values here are numeric, so the statement is built as text with
                            // no parameters. If no row has this EntryIndex, the update changes
                            // nothing and still reports success.
                            cmd.CommandText = "update Monitor set Page='" + page.ToString() + "', StopTime='" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "' where EntryIndex='" + jobIndex.ToString() + "'";
                            cmd.ExecuteNonQuery();
                            ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobPageInfo: After update in db");
                        }
                        cnn.Close();
                    }
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdateJobPageInfo: Excetion : " + exc.Message);
                    errorMessage = exc.Message;
                }

                return errorMessage;
            }
        }

        /// <summary>
        /// Stores the PDF path, profile name and location for a job and refreshes StopTime. It
        /// returns an empty string or the exception message.
        /// </summary>
        public string UpdateJobFileInfo(long jobIndex, string pdfPath, string profileName, int location, string oemID)
        {
            lock (monitorLock) // Use a single lock object, as Monitor might be accessed elsehwere in the service code
            {
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobIdInfo: Begining");
                string errorMessage = String.Empty;
                try
                {
                    using (SQLiteConnection cnn = DbManager.CreateMonitorConnection(oemID))
                    {
                        cnn.Open();
                        ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobFileInfo: After opening connection");
                        using (SQLiteCommand cmd = cnn.CreateCommand())
                        {
                            // The path and profile name are free text and are bound as parameters;
                            // location and jobIndex are concatenated as numbers.
                            cmd.Parameters.AddWithValue("@pdfPath", pdfPath);
                            cmd.Parameters.AddWithValue("@profileName", profileName);
                            cmd.CommandText = "update Monitor set PDFPath=@pdfPath, ProfileName=@profileName, Location='" + location.ToString() + "', StopTime='" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "' where EntryIndex='" + jobIndex.ToString() + "'";
                            cmd.ExecuteNonQuery();
                            ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateJobIdInfo: After update in db");
                        }
                        cnn.Close();
                    }
                }
                catch (Exception exc)
                {
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdateJobIdInfo: Excetion : " + exc.Message);
                    errorMessage = exc.Message;
                }

                return errorMessage;
            }
        }

        /// <summary>
        /// Returns up to 1000 Monitor rows that match the filters, mapped to MonitoringData. A row
        /// that fails to convert is logged and skipped. Any other failure makes the method return
        /// null, while a query with no matches returns an empty collection.
        /// </summary>
        public Collection<MonitoringData> GetMonitoringData(List<string> selectedPrintersIDs, long start, long stop, List<int> selectedStatus, List<int> entryIndexes, string searchText, bool archived, bool realTimeMonitoring, string oemID)
        {
            lock (monitorLock) // Use a single lock object, as Monitor might be accessed elsehwere in the service code
            {
                try
                {
                    Collection<MonitoringData> monitoringCollection = new Collection<MonitoringData>();

                    // A new instance is created for each row before it is added, so the collection
                    // never holds the same object twice.
                    MonitoringData monitoringData = null;
                    using (SQLiteConnection cnn = DbManager.CreateMonitorConnection(oemID))
                    {
                        cnn.Open();
                        ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetMonitoringData: After opening connection");
                        using (SQLiteCommand cmd = cnn.CreateCommand())
                        {
                            SQLiteDataReader reader;

                            // Check version and upgrade the database if outdated
                            try
                            {
                                // If DBVersion is 1, the version row is changed to 2 first and
                                // then the Connection column is added; the select below reads that
                                // column at index 21. Any failure in this block only logs a
                                // warning, and the query still runs.
                                cmd.CommandText = "select Value from DatabaseInfo where Name='DBVersion'";
                                reader = cmd.ExecuteReader();
                                // Without a DBVersion row, no upgrade is tried. Any version other
                                // than 1 is left as it is.
                                if (reader.HasRows == true)
                                {
                                    reader.Read();
                                    int dbVersion = Convert.ToInt32(reader[0]);
                                    reader.Close();

                                    if (dbVersion == 1)
                                    {
                                        cmd.CommandText = "update DatabaseInfo SET Value=2 WHERE Name='DBVersion'";
                                        cmd.ExecuteNonQuery();

                                        cmd.CommandText = "alter table Monitor ADD Connection nvarchar(100)";
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "GetMonitoringData: error updating database");
                            }

                            // Builds the printer condition with one bound parameter per ID.
                            // Example: IDs "A" and "B" give "(PrinterID=@printerID0 OR
                            // PrinterID=@printerID1 OR ", which the trim and closing parenthesis
                            // turn into "(PrinterID=@printerID0 OR PrinterID=@printerID1)". An
                            // empty list makes the Substring call throw, so the outer catch
                            // returns null.
                            string printerIDString = "(";
                            int printerIDNumber = 0;
                            foreach (string printerIDString2 in selectedPrintersIDs) // Had to use another variable name as we otherwise got confusion for next statement
                            {
                                printerIDString = printerIDString + "PrinterID=@printerID" + printerIDNumber.ToString() + " OR ";
                                cmd.Parameters.AddWithValue("@printerID" + printerIDNumber.ToString(), printerIDString2);
                                printerIDNumber++;
                            }
                            // Count() on a string counts its characters through LINQ, so this
                            // removes the last four characters.
                            printerIDString = printerIDString.Substring(0, printerIDString.Count() - 4); // Remove last " OR "
                            printerIDString += ")";

                            string archiveString;
                            // When archived is true, no archive filter is added and archived and
                            // current rows both match. Otherwise only rows with Archived '0'
                            // match.
                            if (archived == true)
                            {
                                archiveString = String.Empty;
                            }
                            else
                            {
                                archiveString = " AND (Archived='0')";
                            }

                            // Example: statuses 1 and 3 give " AND (Status='1' OR Status='3')".
                            // With an empty list, the trim leaves " A)", which is not a valid
                            // condition, so the query fails and the method returns null.
                            string statusString = " AND (";
                            foreach (int status in selectedStatus)
                            {
                                statusString = statusString + "Status='" + status.ToString() + "' OR ";
                            }
                            statusString = statusString.Substring(0, statusString.Count() - 4); // Remove last " OR "
                            statusString += ")";

                            string searchString;
                            // A null or empty searchText adds no filter. Otherwise the text is
                            // wrapped in '%' and one parameter is matched against four columns, so
                            // "abc" finds any row with "abc" anywhere in DocName, PDFPath, User or
                            // Computer.
                            if ((searchText == null) || (searchText == String.Empty))
                            {
                                searchString = String.Empty;
                            }
                            else
                            {
                                searchString = " and (DocName LIKE @searchText OR PDFPath LIKE @searchText OR User LIKE @searchText OR Computer LIKE @searchText)";
                                cmd.Parameters.AddWithValue("@searchText", "%" + searchText + "%");
                            }

                            string entryIndexString;
                            // Rows the caller already holds are excluded. Example: indexes 5 and 9
                            // give " and EntryIndex NOT IN('5','9')" once the trailing comma is
                            // cut off.
                            if ((entryIndexes == null) || (entryIndexes.Count() == 0))
                            {
                                entryIndexString = String.Empty;
                            }
                            else
                            {
                                entryIndexString = " and EntryIndex NOT IN(";
                                foreach (int index in entryIndexes)
                                {
                                    entryIndexString = entryIndexString + "'" + index.ToString() + "',";
                                }
                                entryIndexString = entryIndexString.Substring(0, entryIndexString.Count() - 1) + ")";
                            }

                            // Sort in descending order so the latest inserted entry is on top
                            string descendingString = String.Empty;
                            // Only real-time queries are sorted; the other queries have no ORDER
                            // BY, so with the limit the 1000 rows returned are whichever SQLite
                            // produces first.
                            if (realTimeMonitoring == true)
                            {
                                descendingString = " ORDER BY StartTime DESC";
                            }

                            // LIMIT used, so we can't load too many entries to the memory because the list is too big
                            if ((start == 0) && (stop == 0))
                            {
                                // A start and stop of both zero means no time filter: every
                                // matching row is returned, up to the limit.
                                cmd.CommandText = "select Job, Computer, User, DocName, StartTime, StopTime, PDFPath, Status, ProfileName, Location, Page, ExtraInfo, PrinterName, EntryIndex, ErrorNumber, Domain, StartPrinting, StopPrinting, Archived, History, PrinterID, Connection from Monitor where " + printerIDString + archiveString + statusString + entryIndexString + searchString + descendingString + " limit 1000";
                            }

                            // If the monitoring is performed, it does not make sense to use start and stop values, as the latest entries are
                            // the ones we are interested about
                            else if (realTimeMonitoring == true)
                            {
                                // Real-time polling matches rows that started after start or were
                                // stamped after stop. Because every update method refreshes
                                // StopTime, jobs that changed since the last poll come back again.
                                cmd.CommandText = "select Job, Computer, User, DocName, StartTime, StopTime, PDFPath, Status, ProfileName, Location, Page, ExtraInfo, PrinterName, EntryIndex, ErrorNumber, Domain, StartPrinting, StopPrinting, Archived, History, PrinterID, Connection from Monitor where " + printerIDString + archiveString + " and (StartTime>'" + start.ToString() + "' or StopTime>'" + stop.ToString() + "')" + statusString + entryIndexString + searchString + descendingString + " limit 1000";
                            }

                            else
                            {
                                // In a time range, a row must start at or after start and either
                                // end at or before stop or have an empty StopTime.
                                cmd.CommandText = "select Job, Computer, User, DocName, StartTime, StopTime, PDFPath, Status, ProfileName, Location, Page, ExtraInfo, PrinterName, EntryIndex, ErrorNumber, Domain, StartPrinting, StopPrinting, Archived, History, PrinterID, Connection from Monitor where " + printerIDString + archiveString + " and StartTime>='" + start.ToString() + "' and (StopTime<='" + stop.ToString() + "' or StopTime=='')" + statusString + entryIndexString + searchString + descendingString + " limit 1000";
                            }

                            // The mapping below reads columns by position, so the order of the
                            // select list and the reader indexes must be kept in step.
                            reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                try
                                {
                                    monitoringData = new MonitoringData();
                                    monitoringData.Job = reader[0].ToString();
                                    monitoringData.Computer = reader[1].ToString();
                                    monitoringData.User = reader[2].ToString();
                                    monitoringData.DocName = reader[3].ToString();
                                    // Empty time columns become 0 rather than throwing in
                                    // Convert.ToInt64.
                                    monitoringData.Start = String.IsNullOrEmpty(reader[4].ToString()) == true ? 0 : Convert.ToInt64(reader[4].ToString());
                                    monitoringData.Stop = String.IsNullOrEmpty(reader[5].ToString()) == true ? 0 : Convert.ToInt64(reader[5].ToString());
                                    monitoringData.PDFPath = reader[6].ToString();
                                    // Status, Page and EntryIndex are converted with no empty
                                    // check; an empty or non-numeric value throws into the per-row
                                    // catch and drops only that row.
                                    monitoringData.Status = Convert.ToInt32(reader[7].ToString());
                                    monitoringData.ProfileName = reader[8].ToString();
                                    // An empty Location defaults to 1.
                                    monitoringData.Location = (reader[9] != null && reader[9].ToString() != String.Empty ? Convert.ToInt32(reader[9].ToString()) : 1);
                                    monitoringData.Page = Convert.ToInt32(reader[10].ToString());
                                    monitoringData.ExtraInfo = reader[11].ToString();
                                    monitoringData.PrinterName = reader[12].ToString();
                                    monitoringData.EntryIndex = Convert.ToInt32(reader[13].ToString());
                                    monitoringData.ErrorNumber = reader[14].ToString();
                                    monitoringData.Domain = reader[15].ToString();
                                    monitoringData.StartPrinting = String.IsNullOrEmpty(reader[16].ToString()) == true ? 0 : Convert.ToInt64(reader[16].ToString());
                                    monitoringData.StopPrinting = String.IsNullOrEmpty(reader[17].ToString()) == true ? 0 : Convert.ToInt64(reader[17].ToString());
                                    monitoringData.Archived = String.IsNullOrEmpty(reader[18].ToString()) == true ? 0 : Convert.ToInt32(reader[18].ToString());
                                    monitoringData.History = reader[19].ToString();
                                    monitoringData.PrinterID = reader[20].ToString();
                                    // Rows without a Connection value, such as those written
                                    // before the version 2 column existed, map to ConnectionType
                                    // value 4.
                                    monitoringData.Connection = (ConnectionType)((String.IsNullOrEmpty(reader[21].ToString()) == true) ? 4 : Convert.ToInt32(reader[21]));
                                    // Durations are in file-time ticks of 100 nanoseconds.
                                    // Example: Start 1000 and Stop 51000 give 50000 ticks, or 5
                                    // milliseconds. A missing Start counts as 0, so the duration
                                    // equals Stop.
                                    monitoringData.JobDuration = monitoringData.Stop - monitoringData.Start;
                                    // PrintDuration stays 0 until StopPrinting is set.
                                    // UpdateJobStatusInfo writes StopPrinting only after
                                    // StartPrinting exists, so rows written by it never have a
                                    // stop time without a start time.
                                    monitoringData.PrintDuration = monitoringData.StopPrinting > 0 ? monitoringData.StopPrinting - monitoringData.StartPrinting : 0;
                                    monitoringCollection.Add(monitoringData);
                                }
                                catch (Exception errorMessage)
                                {
                                    // A bad row is logged and the loop moves on, so one malformed
                                    // entry does not hide the rest.
                                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetMonitoringData: Exception : " + errorMessage.Message);
                                }
                            }
                            reader.Close();
                        }
                        cnn.Close();
                    }
                    return monitoringCollection;
                }
                catch (Exception errorMessage)
                {
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetMonitoringData: Exception and ending with null return : " + errorMessage.Message);
                    // Null tells the caller the query itself failed, unlike an empty collection,
                    // which means no rows matched.
                    return null;
                }
            }
        }

        /// <summary>
        /// Counts rows matching the printer, status and archive filters that started after start or
        /// were stamped after stop, the same time test as the real-time query. It uses no search
        /// text, exclusions or limit, so the count can be larger than what GetMonitoringData
        /// returns.
        /// </summary>
        public int GetNewMonitoringDataCount(List<string> selectedPrintersIDs, long start, long stop, List<int> selectedStatus, bool archived, string oemID)
        {
            lock (monitorLock) // Use a single lock object, as Monitor might be accessed elsehwere in the service code
            {
                // -1 is returned when the count could not be read.
                int returnValue = -1;
                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetNewMonitoringDataCount: Begining");
                try
                {
                    using (SQLiteConnection cnn = DbManager.CreateMonitorConnection(oemID))
                    {
                        cnn.Open();
                        ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetNewMonitoringDataCount: After opening connection");
                        using (SQLiteCommand cmd = cnn.CreateCommand())
                        {
                            // Must add what printers and status to watch so it does not count hidden items
                            string printerIDString = "(";
                            int printerIDNumber = 0;
                            // The printer condition is built the same way as in GetMonitoringData,
                            // and an empty list throws here too, giving -1.
                            foreach (string printerIDString2 in selectedPrintersIDs) // Had to use another variable name as we otherwise got confusion for next statement
                            {
                                printerIDString = printerIDString + "PrinterID=@printerID" + printerIDNumber.ToString() + " OR ";
                                cmd.Parameters.AddWithValue("@printerID" + printerIDNumber.ToString(), printerIDString2);
                                printerIDNumber++;
                            }
                            printerIDString = printerIDString.Substring(0, printerIDString.Count() - 4); // Remove last " OR "
                            printerIDString += ")";

                            string archiveString;
                            if (archived == true)
                            {
                                archiveString = String.Empty;
                            }
                            else
                            {
                                archiveString = " AND (Archived='0')";
                            }

                            // There is no leading space, so the SQL reads ")AND (" after the time
                            // condition. An empty status list trims to "A)", and the query fails
                            // with -1.
                            string statusString = "AND (";
                            foreach (int status in selectedStatus)
                            {
                                statusString = statusString + "Status='" + status.ToString() + "' OR ";
                            }
                            statusString = statusString.Substring(0, statusString.Count() - 4); // Remove last " OR "
                            statusString += ")";

                            cmd.CommandText = "select COUNT(*) from Monitor where " + printerIDString + archiveString + " and (StartTime>'" + start.ToString() + "' or StopTime>'" + stop.ToString() + "')" + statusString;
                            var reader = cmd.ExecuteReader();
                            try
                            {
                                // A failure while reading the count is logged and leaves -1, and
                                // the finally block still closes the reader.
                                reader.Read();
                                returnValue = Convert.ToInt32(reader[0].ToString());
                            }
                            catch (Exception errorMessage)
                            {
                                ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetNewMonitoringDataCount: Exception : " + errorMessage.Message);
                            }
                            finally
                            {
                                reader.Close();
                            }
                        }
                        cnn.Close();
                    }

                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetNewMonitoringDataCount: Before returnin with : " + returnValue.ToString());
                    return returnValue;
                }
                catch (Exception errorMessage)
                {
                    ServiceClient.Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetNewMonitoringDataCount: Exception and ending with null return : " + errorMessage.Message);
                    // Returns whatever returnValue holds, which is -1 unless the count had already
                    // been read before the failure.
                    return returnValue;
                }
            }
        }
    }
}
