/*
 * Reads and maintains per-OEM monitoring data kept in SQLite. It covers the earliest Monitor
 * sample time, the History rows that mark when monitoring was switched on and off, trimming of the
 * Monitor table to its newest 500000 rows, and a RecordPages flag stored in DatabaseInfo. Each of
 * these monitoring methods holds monitorLock for its whole body, opens a fresh connection from
 * DbManager.CreateMonitorConnection for the given OEM id, runs one or two statements and closes
 * the connection, so concurrent calls run one at a time. Failures are caught, logged through
 * ServiceClient.Utils.WriteLog and turned into a sentinel: -1, null, false, the exception message
 * (where an empty string means success), or a silent return for the void setters. Preset tree
 * loading does not take the lock: it opens a database at a path the caller supplies and builds a
 * PresetTreeData from the preset and link tables, keyed by the root preset's GUID.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Data.SQLite;
using System.Diagnostics;
using System.ServiceModel;

using ServiceClient;


namespace WAFServiceNamespace
{
    /// <summary>
    /// The class implementing the service interface for events aggregation
    /// </summary>
    public partial class WafService : WAFServiceContract
    {
        /// <summary>
        /// Returns start time of the oldest monitoring data record.
        /// </summary>
        /// <param name="oemID">OEM id. for which information is requested.</param>
        public Int64 GetFirstMonitoringDataStartime(string oemID)
        {
            // Holding monitorLock for the whole call means this read cannot interleave with the
            // history, trimming or settings writes that take the same lock against the same
            // per-OEM database.
            lock (monitorLock)
            {
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetPrinterMonitorEnabling: Begining");
                // -1 is the failure value. On an empty Monitor table, min(StartTime) still returns
                // one row, but that row holds NULL. Convert.ToInt64 throws on DBNull, so an empty
                // table reaches the catch and also yields -1, and callers cannot tell it apart
                // from a failed query.
                Int64 result = -1;
                try
                {
                    // A new connection is built for each call from the OEM id, and the using block
                    // disposes it even when an exception skips the explicit Close below.
                    using (SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
                    {
                        conn.Open();
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                                     LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetFirstMonitoringDataStartime: After opening connection");
                        using (SQLiteCommand command = conn.CreateCommand())
                        {
                            // An aggregate without GROUP BY always produces exactly one row, so
                            // Read succeeds whenever the query runs at all.
                            command.CommandText = "select min(StartTime) from Monitor";
                            // The reader is closed explicitly before the connection; if reading
                            // throws, disposal of the command and connection through their using
                            // blocks releases it instead.
                            SQLiteDataReader reader = command.ExecuteReader();
                            if (reader.Read())
                            {
                                // Convert.ToInt64 accepts both an integer value and numeric text
                                // in the column. For example, stored start times of 100, 250 and
                                // 400 give a result of 100.
                                result = Convert.ToInt64(reader[0]);
                            }
                            reader.Close();
                        }
                        conn.Close();
                    }
                }
                catch (Exception e)
                {
                    ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "GetPrinterMonitorEnabling: Exception and false return: " + e.Message);
                    // Returning here skips the closing trace log, so only the error entry records
                    // this outcome.
                    return -1;
                }
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetPrinterMonitorEnabling: Before ending with result: " + result.ToString());
                return result;
            }
        }

        /// <summary>
        /// Adds monitoring history record.
        /// 
        /// Monitoring history record is created when monitoring is enabled using Monitor application.
        /// It is used to be able to display user exactly which symbols on the graph
        /// has been recorded and to be able to delete all monitoring data exactly for periods of time
        /// when Monitor application was enabled.
        /// </summary>
        /// <param name="oemID">OEM id. for which information is set.</param>
        /// <param name="enableMonitor">True for "enable" and false for "disable" operation.</param>
        public void AddMonitoringHistory(string oemID, bool enableMonitor)
        {
            // Serialized with the other monitoring methods, so an enable and a disable cannot
            // interleave their History writes.
            lock (monitorLock)
            {
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "AddMonitoringHistory: Begining");

                try
                {
                    using (SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
                    {
                        conn.Open();
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "AddMonitoringHistory: After opening connection");
                        using (SQLiteCommand command = conn.CreateCommand())
                        {
                            // Enabling opens a new monitoring period by inserting a row with only
                            // StartDate set. Disabling closes periods by stamping StopDate on rows
                            // that have none.
                            if (enableMonitor)
                            {
                                // The timestamp is a Windows file time: the count of
                                // 100-nanosecond ticks in a 64-bit value, written as decimal text.
                                // Two enables in a row without a disable leave two open rows.
                                command.CommandText = "insert into History (StartDate) values ('" +
                                                                        DateTime.Now.ToFileTimeUtc().ToString() + "')";
                                command.ExecuteNonQuery();
                                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                      ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "AddMonitoringHistory: After inserting new history record with start date for monitoring");
                            }
                            else
                            {
                                // All open rows, whether StopDate is NULL or an empty string,
                                // receive the same stop time, so one disable closes every period
                                // still open. When no row is open, the update changes nothing and
                                // no error results.
                                command.CommandText = "update History set StopDate='" +
                                            DateTime.Now.ToFileTimeUtc().ToString() + "' where StopDate is null or StopDate=''";
                                command.ExecuteNonQuery();
                                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "AddMonitoringHistory: After update stop time for monitoring");
                            }
                        }
                        conn.Close();
                    }
                }
                catch (Exception e)
                {
                    ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "AddMonitoringHistory: Excetion : " + e.Message);
                    // A failure is only logged. The caller receives no indication that the period
                    // was not recorded.
                    return;
                }
            }
        }

        /// <summary>
        /// Deletes all monitoring history data.
        /// </summary>
        /// <param name="oemID">OEM id. for which information is set.</param>
        public string DeleteMonitorHistoryData(string oemID)
        {
            // Taking the lock keeps this delete from racing with an insert or update in
            // AddMonitoringHistory.
            lock (monitorLock)
            {
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "DeleteMonitorHistoryData: Begining");
                // An empty string signals success. On failure the caller gets the exception
                // message instead.
                string result = "";
                try
                {
                    using (SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
                    {
                        conn.Open();
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "DeleteMonitorHistoryData: After opening connection");
                        using (SQLiteCommand command = conn.CreateCommand())
                        {
                            // Every History row is removed, but the Monitor samples are left in
                            // place. If a period is still open, its row disappears too, so the
                            // next disable finds nothing to stamp.
                            command.CommandText = "delete from History";
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                }
                catch (Exception e)
                {
                    ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "DeleteMonitorHistoryData: Exception: " + e.Message);
                    // The message is returned rather than rethrown, so the closing trace log still
                    // runs on failure.
                    result = e.Message;
                }
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "DeleteMonitorHistoryData: Before ending with result: " + result);

                return result;
            }
        }

        /// <summary>
        /// Returns all monitoring history data.
        /// </summary>
        /// <param name="oemID">OEM id. for which information is set.</param>
        public Collection<MonitoringHistoryData> GetMonitoringHistoryData(string oemID)
        {
            // Read under the lock so the list does not mix rows from before and after a concurrent
            // enable, disable or delete.
            lock (monitorLock)
            {
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetMonitoringHistoryData: Begining");
                try
                {
                    // The collection is created inside the outer try. A failure while opening the
                    // connection or running the query therefore returns null rather than an empty
                    // list.
                    Collection<MonitoringHistoryData> result = new Collection<MonitoringHistoryData>();
                    MonitoringHistoryData history = null;
                    using (SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
                    {
                        conn.Open();
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetMonitoringHistoryData: After opening connection");
                        using (SQLiteCommand command = conn.CreateCommand())
                        {
                            command.CommandText = "select Id, StartDate, StopDate from History";
                            // The query has no ORDER BY, so the order of the returned rows is
                            // whatever SQLite yields.
                            SQLiteDataReader reader = command.ExecuteReader();
                            // This inner try means a bad row ends the loop without failing the
                            // call: the rows already added are still returned, so the result can
                            // be partial while only an error log shows it.
                            try
                            {
                                while (reader.Read())
                                {
                                    // -1 marks a period that is still open. A NULL StopDate reads
                                    // as DBNull, whose ToString is an empty string;
                                    // Convert.ToInt64 on "" throws FormatException, and the empty
                                    // catch leaves -1 in place. An empty-string StopDate follows
                                    // the same path.
                                    Int64 stopDate = -1;
                                    try
                                    {
                                        stopDate = Convert.ToInt64(reader[2].ToString());
                                    }
                                    catch
                                    {
                                    }
                                    // Id and StartDate go through ToString and Convert, so numeric
                                    // text also parses. A value that cannot be parsed jumps to the
                                    // inner catch, which stops reading the remaining rows.
                                    history = new MonitoringHistoryData()
                                    {
                                        Id = Convert.ToInt32(reader[0].ToString()),
                                        StartDate = Convert.ToInt64(reader[1].ToString()),
                                        StopDate = stopDate
                                    };
                                    result.Add(history);
                                }
                            }
                            catch (Exception e)
                            {
                                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "GetMonitoringHistoryData: Exception : " + e.Message);
                            }
                            finally
                            {
                                // The reader is closed in finally so it is released before the
                                // connection closes, including after a row failure.
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }
                    ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetMonitoringHistoryData: Before returninf");
                    return result;
                }
                catch (Exception e)
                {
                    ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "GetMonitoringHistoryData: Exception and ending with null return : " + e.Message);
                    // null is returned only when the connection, the command or the query itself
                    // fails. A failure while reading rows yields a shorter list instead.
                    return null;
                }
            }
        }

        /// <summary>
        /// Deletes oversized monitoring data. 
        /// 
        /// When the monitoring table holds more than 500000 records, all records older
        /// than the newest 500000 are deleted.
        /// </summary>
        /// <param name="oemID">OEM id. for which information is set.</param>
        public string DeleteOversizedMonitoringData(string oemID)
        {
            // The count, the cutoff query and the delete run under one hold of the lock, so no
            // other locked method changes the Monitor table between measuring it and trimming it.
            lock (monitorLock)
            {
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "DeleteOversizedMonitoringData: Begining");
                // As with the other deletes, an empty string means success and any other value is
                // the exception message.
                string result = "";
                try
                {
                    using (SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
                    {
                        conn.Open();
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "DeleteOversizedMonitoringData: After opening connection");
                        using (SQLiteCommand command = conn.CreateCommand())
                        {
                            // The row count decides whether trimming is needed at all. Below the
                            // limit, the second query and the delete are skipped.
                            command.CommandText = "select count(*) from Monitor";
                            SQLiteDataReader reader = command.ExecuteReader();
                            // The value stays -1 only if the count query returns no row. That
                            // fails the limit test, so nothing is deleted.
                            Int64 number = -1;
                            if (reader.Read())
                            {
                                number = Convert.ToInt64(reader[0].ToString());
                            }
                            reader.Close();
                            // Trimming starts only above 500000 rows. A table with exactly 500000
                            // rows is left alone.
                            if (number > 500000)
                            {
                                // The subquery takes the StartTime values of the newest 500000
                                // rows, and min picks the oldest of them as the cutoff. Example:
                                // with 500003 rows at distinct times t1 < t2 < ... < t500003, the
                                // window is t4..t500003 and the cutoff is t4.
                                command.CommandText = "select min(StartTime) from Monitor where StartTime in (select StartTime from Monitor order by StartTime DESC limit 500000)";
                                reader = command.ExecuteReader();
                                if (reader.Read())
                                {
                                    number = Convert.ToInt64(reader[0].ToString());
                                }
                                reader.Close();
                                // The strict less-than keeps the cutoff row itself. Continuing the
                                // example, rows t1 to t3 are removed and exactly 500000 remain.
                                // Rows that share the cutoff StartTime are all kept, so duplicate
                                // times can leave slightly more than 500000.
                                command.CommandText = "delete from Monitor where StartTime<'" + number.ToString() + "'";
                                // ExecuteNonQuery returns the number of rows deleted, and it
                                // overwrites the cutoff held in the same variable.
                                number = command.ExecuteNonQuery();
                            }
                        }
                        conn.Close();
                    }
                }
                catch (Exception e)
                {
                    ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "DeleteOversizedMonitoringData: Exception: " + e.Message);
                    result = e.Message;
                }
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "DeleteOversizedMonitoringData: Before ending with result: " + result);
                return result;
            }
        }

        /// <summary>
        /// Saves record pages setting for the monitoring programs.
        /// </summary>
        /// <param name="oemID">OEM id. for which information is set.</param>
        /// <param name="recordPage">True or false value for the parameter.</param>
        public void SaveRecordPagesSetting(string oemID, bool recordPage)
        {
            // The update-then-insert pair below runs under the lock, so two concurrent saves
            // cannot both see zero rows and insert duplicate RecordPages rows.
            lock (monitorLock)
            {
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "SaveRecordPageNumber: Begining");

                try
                {
                    using (SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
                    {
                        conn.Open();
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "SaveRecordPagesSetting: After opening connection");
                        using (SQLiteCommand command = conn.CreateCommand())
                        {
                            // The flag is stored as the text 1 or 0. GetRecordPagesSetting
                            // compares against exactly "1", so the two methods must keep this
                            // encoding in step.
                            command.CommandText = "update DatabaseInfo set Value='" + (recordPage == true ? 1 : 0).ToString() + "' where Name='RecordPages'";
                            // ExecuteNonQuery returns the rows matched by the update. SQLite
                            // counts a matched row even when its value does not change, so the
                            // insert runs only when no RecordPages row exists yet.
                            if (command.ExecuteNonQuery() == 0)
                            {
                                // The row is created on the first save. Later saves take the
                                // update path above.
                                command.CommandText = "insert into DatabaseInfo (Name, Value) values ('RecordPages','" + 
                                    (recordPage == true ? 1 : 0).ToString() + "')";
                                command.ExecuteNonQuery();

                                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "SaveRecordPageNumber: After inserting into Monitoring table");
                            }
                        }
                            conn.Close();
                    }
                }
                catch (Exception e)
                {
                    ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "SaveRecordPageNumber: Exception : " + e.Message);
                    // A failed save is only logged. The stored setting keeps its previous value,
                    // or stays absent.
                    return;
                }
            }
        }

        /// <summary>
        /// Gets record pages setting for the monitoring programs.
        /// </summary>
        /// <param name="oemID">OEM id. for which information is set.</param>
        public bool GetRecordPagesSetting(string oemID)
        {
            lock (monitorLock)
            {
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetRecordPagesSetting: Begining");
                // False is the default when the RecordPages row has never been saved, so recording
                // pages is off until SaveRecordPagesSetting stores 1.
                bool result = false;
                try
                {
                    using (SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
                    {
                        conn.Open();
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetRecordPagesSetting: After opening connection");
                        using (SQLiteCommand command = conn.CreateCommand())
                        {
                            command.CommandText = "select Value from DatabaseInfo where Name='RecordPages'";
                            SQLiteDataReader reader = command.ExecuteReader();
                            if (reader.Read())
                            {
                                // Only the exact text "1" counts as true; any other stored value
                                // reads as false. If several rows share the name, only the first
                                // row read is used.
                                result = (reader[0].ToString() == "1");
                            }
                            reader.Close();
                        }
                        conn.Close();
                    }
                }
                catch (Exception e)
                {
                    ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "GetRecordPagesSetting: Exception and false return: " + e.Message);
                    // A failure also reports false, which matches the never-saved case, so callers
                    // cannot tell the two apart.
                    return false;
                }
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetRecordPagesSetting: Before ending with result: " + result.ToString());
                return result;
            }

        }

        /// <summary>
        /// Loads preset tree with the root preset with specific GUID.
        /// </summary>
        /// <param name="rootId">GUID of the root preset for which tree shoudl be loaded from database.</param>
        /// <param name="dbPath">Path to the database.</param>
        public PresetTreeData LoadPresetTreeCustomPath(Guid rootId, string dbPath)
        {
            // Unlike the monitoring methods, this one takes no lock. It works on whatever database
            // file dbPath names rather than a per-OEM monitoring database.
            ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "LoadPresetTreeCustomPath: Begining loading preset tree for preset with id: " + rootId.ToString());
            try
            {
                // The connection is handed to GetPresetTree unopened, because GetPresetTree opens
                // it itself; the using block disposes it after the tree is returned.
                using (SQLiteConnection conn = DbManager.CreateCustomPathConnection(dbPath))
                {
                    // GetPresetTree catches its own errors and still returns a tree, possibly
                    // empty or partial. The catch below therefore mainly sees failures in creating
                    // the connection.
                    return GetPresetTree(conn, rootId);
                }
            }
            catch (Exception e)
            {
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "LoadPresetTreeCustomPath: Exception : " + e.Message);
            }
            ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "LoadPresetTreeCustomPath: Before ending with null result");
            // null is returned only when an exception escapes the block above. A readable database
            // with no matching rows yields an empty tree instead.
            return null;
        }

        /// <summary>
        /// Loads preset tree with the root preset with specific GUID.
        /// </summary>
        /// <param name="conn">SQLite database connection</param>
        /// <param name="rootId">GUID of the root preset for which tree shoudl be loaded from database.</param>
        private PresetTreeData GetPresetTree(SQLiteConnection conn, Guid rootId)
        {
            ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetPresetTree(SQLiteConnection conn, Guid rootId): Begining getting preset tree for root id: " + rootId.ToString());
            // Both collections start empty, so callers receive non-null Links and Presets even
            // when every read below fails.
            PresetTreeData result = new PresetTreeData() { Links = new Collection<Link>(), Presets = new Collection<Preset>() };
            try
            {
                // The connection must arrive closed. Opening an already open connection throws,
                // which lands in the outer catch and returns the empty tree.
                conn.Open();
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetPresetTree: After opening connection");
                using (SQLiteCommand command = conn.CreateCommand())
                {
                    // The query selects the root preset plus every preset that a link under this
                    // root's Context names as a child. ToString("N") writes the GUID as 32 hex
                    // digits without hyphens, so PKGuid, FKChild and Context must be stored in
                    // that form to match. DISTINCT drops duplicate rows when a child is linked
                    // more than once. Sorting by IsProfile descending lists profile presets first.
                    command.CommandText = "select distinct Data,PKGuid,FileTimeLastSave,IsDefault,IsPrivate,IsProfile,IsVendor,IsTemporary,FKOwner,TypeGuid,Usage,PresetName " +
                                            "from preset where (PKGuid in (select FKChild from link where Context='" + rootId.ToString("N") + "') or PKGuid='" + rootId.ToString("N") +
                                            "') order by IsProfile desc";
                    SQLiteDataReader presetReader = command.ExecuteReader();
                    try
                    {
                        while (presetReader.Read())
                        {
                            DateTime lastSaveTime;
                            // The stored file time is turned into a UTC DateTime, formatted with
                            // Licensing.Date_TIME_FORMAT and parsed back, which trims the value to
                            // the precision that format keeps. If parsing fails, TryParseExact
                            // leaves lastSaveTime at DateTime.MinValue rather than throwing.
                            DateTime.TryParseExact(
                                DateTime.FromFileTimeUtc(Convert.ToInt64(presetReader[2])).ToString(Licensing.Date_TIME_FORMAT),
                                Licensing.Date_TIME_FORMAT, null, System.Globalization.DateTimeStyles.None, out lastSaveTime);

                            // Any conversion error ends the loop through the catch below, and
                            // presets added before it are kept. The direct (int) cast on Usage
                            // unboxes, so it succeeds only when the reader returns an Int32 for
                            // that column. Each Guid.Parse requires a non-empty GUID string.
                            result.Presets.Add(new Preset()
                            {
                                Data = presetReader[0].ToString(),
                                Id = Guid.Parse(presetReader[1].ToString()),
                                LastSave = lastSaveTime,
                                IsDefault = Convert.ToBoolean(presetReader[3]),
                                IsPrivate = Convert.ToBoolean(presetReader[4]),
                                IsProfile = Convert.ToBoolean(presetReader[5]),
                                IsVendor = Convert.ToBoolean(presetReader[6]),
                                IsTemporary = Convert.ToBoolean(presetReader[7]),
                                Owner = Guid.Parse(presetReader[8].ToString()),
                                TypeGuid = Guid.Parse(presetReader[9].ToString()),
                                Usage = ((int)presetReader[10]),
                                Name = presetReader[11].ToString()
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "GetPresetTree(SQLiteConnection conn, Guid rootId): Exception when reading presets from db - " + e.Message);
                    }
                    finally
                    {
                        // The preset reader must be closed before the same command is reused for
                        // the link query.
                        presetReader.Close();
                    }
                    // FKParent appears at both index 0 and index 3. Only the link's own PKLink and
                    // FKParentLink columns differ from the parent and child ids. Only links whose
                    // Context is the root GUID are read, which matches the child filter in the
                    // preset query.
                    command.CommandText = "select FKParent,PKLink,FKChild,FKParent,FKParentLink,Semantic,Context from link " +
                                            "where Context='" + rootId.ToString("N") + "'";
                    SQLiteDataReader linkReader = command.ExecuteReader();
                    try
                    {
                        while (linkReader.Read())
                        {
                            // Guid.Parse on the first column throws for a missing or malformed
                            // parent value, and that ends the loop before the link is added.
                            Guid familyId = Guid.Parse(linkReader[0].ToString());

                            // Every GUID column, including ParentLinkId, must hold a parsable
                            // GUID. A NULL reads as an empty string and makes Guid.Parse throw,
                            // which stops reading at that link.
                            result.Links.Add(new Link()
                            {
                                LinkId = Guid.Parse(linkReader[1].ToString()),
                                ChildId = Guid.Parse(linkReader[2].ToString()),
                                ParentId = Guid.Parse(linkReader[3].ToString()),
                                ParentLinkId = Guid.Parse(linkReader[4].ToString()),
                                Semantic = linkReader[5].ToString(),
                                Context = Guid.Parse(linkReader[6].ToString())
                            });
                        }
                        // This trace runs only when every link row parsed, since a failure jumps
                        // straight to the catch.
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetPresetTree(SQLiteConnection conn, Guid rootId): After reading data from Link table");
                    }
                    catch (Exception e)
                    {
                        ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "GetPresetTree(SQLiteConnection conn, Guid rootId): Exception when reading links from db" + e.Message);
                    }
                    finally
                    {
                        linkReader.Close();
                    }
                }
                // Closing here leaves disposal to the caller's using block, which also releases
                // the connection when an exception skips this line.
                conn.Close();
            }
            catch (Exception e)
            {
                // Any failure opening the connection or running a query is logged. Whatever
                // presets and links were collected before it are still returned.
                ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.ERROR,
                                     "GetPresetTree(SQLiteConnection conn, Guid rootId): Exception - " + e.Message);
            }
            ServiceClient.Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled,
                                     ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), LogRegistryMonitor.LogSeverity.TRACE,
                                     "GetPresetTree(SQLiteConnection conn, Guid rootId): Before returning");
            // The caller receives this tree in every case, so an empty or partial tree is the only
            // sign of a read failure apart from the error log.
            return result;
        }
    }
}
