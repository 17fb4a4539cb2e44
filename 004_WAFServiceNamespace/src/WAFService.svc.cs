/*
 * Records print jobs in a SQLite monitor database and reads and changes which printers belong to a
 * profile, as part of a WCF service class. A job is normally opened by StartJob or StartJobExt,
 * which insert a placeholder row and return its row id. FinishJob later uses that id to stamp the
 * stop time and PDF path. StartCustomJob instead inserts a complete row with caller-supplied
 * times, and FinishCustomJob can overwrite its stop time. The monitor methods share monitorLock,
 * so calls taking that lock run one at a time. Every method catches its own exceptions and reports
 * failure through its return value rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;

using CryptUtil;

using ServiceClient;


namespace WAFServiceNamespace
{
  public partial class WafService : WAFServiceContract
  {
    /// <summary>
    /// Returns the Printer values of every Printer row whose ActiveProfile equals activeProfile, in
    /// reader order. The result is null both when nothing matches and when any step throws, so
    /// callers never receive an empty list. A null profile is matched as the empty string.
    /// </summary>
    public List<string> GetPrintersForActiveProfile(string activeProfile, string oemID)
    {
      Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                     Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                     new StackFrame(true).GetFileLineNumber(), "TRACE",
                     "GetPrintersForActiveProfile: Begining");

      // Stays null unless the reader has at least one row; the list is created only inside the
      // HasRows branch.
      List<string> retVal = null;
      try
      {
        using(SQLiteConnection conn = DbManager.CreateConnection(oemID))
        {
          conn.Open();

          Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                         Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                         new StackFrame(true).GetFileLineNumber(), "TRACE",
                         "GetPrintersForActiveProfile: After opening connection");
          using(SQLiteCommand cmd = conn.CreateCommand())
          {
            // Get list of printers assigned to the active profile
            cmd.Parameters.AddWithValue("@activeProfile", activeProfile ?? string.Empty);
            cmd.CommandText = "select Printer from Printer where ActiveProfile=@activeProfile";
            SQLiteDataReader reader = cmd.ExecuteReader();
            // HasRows is checked first so that a query with no matches leaves retVal null instead
            // of returning an empty list.
            if(reader.HasRows)
            {
              retVal = new List<string>();
              while(reader.Read())
              {
                // Each value is turned into text with ToString, so a non-text column value still
                // yields a string.
                retVal.Add(reader[0].ToString());
              }
            }
            reader.Close();
          }
          conn.Close();
        }
      }
      catch(Exception exc)
      {
        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                       Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                       new StackFrame(true).GetFileLineNumber(), "ERROR",
                       "GetPrintersForActiveProfile: Exception - " + exc.Message);
        // Returning here skips the closing trace log; the using block has already disposed the
        // connection.
        return null;
      }

      Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                     Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                     new StackFrame(true).GetFileLineNumber(), "TRACE",
                     "GetPrintersForActiveProfile: Ending with return value");
      return retVal;
    }
    /// <summary>
    /// For each printer name, calls DeletePrinterActiveProfileData and then, if activeProfile is
    /// not null, UpdateActiveProfilePrinterData, both with the same oemID. Returns the empty string
    /// when the loop completes and null when anything throws, including a null printers list. A
    /// failure partway leaves the printers before it already processed.
    /// </summary>
    public string UpdatePrintersActiveProfile(List<string> printers, string activeProfile, string oemID)
    {
      Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                     Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                     new StackFrame(true).GetFileLineNumber(), "TRACE",
                     "UpdatePrintersActiveProfile: Begining");

      // The empty string is the success value; null marks failure in the catch block.
      string retVal = "";
      try
      {
        using(SQLiteConnection conn = DbManager.CreateConnection(oemID))
        {
          conn.Open();

          Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                         Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                         new StackFrame(true).GetFileLineNumber(), "TRACE",
                         "UpdatePrintersActiveProfile: After opening connection");
          using(SQLiteCommand cmd = conn.CreateCommand())
          {
            // Printers are handled in list order, and each one's delete step runs before its
            // update step.
            foreach(string printer in printers)
            {
              DeletePrinterActiveProfileData(printer, oemID);

              // With a null activeProfile, only the delete step runs for each printer.
              if(activeProfile != null)
              {
                UpdateActiveProfilePrinterData(printer, activeProfile, oemID);
              }
            }
          }
          conn.Close();
        }
      }
      catch(Exception)
      {
        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                       Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                       new StackFrame(true).GetFileLineNumber(), "ERROR",
                       "UpdatePrintersActiveProfile: Begining");
        return null;
      }

      Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                     Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                     new StackFrame(true).GetFileLineNumber(), "TRACE",
                     "UpdatePrintersActiveProfile: Ending with return value - " + retVal);
      return retVal;
    }
    /// <summary>
    /// Opens a monitor entry for a new print job and returns the new row id paired with the
    /// RecordPages setting. If GetPrinterMonitorEnabling(oemID) is false, nothing is written and
    /// (-1, false) comes back; the same pair is returned on any exception. Once a day, judged by
    /// the stored LastDeleteDate, the Monitor table is also trimmed to about its newest 500000
    /// rows.
    /// </summary>
    public KeyValuePair<long, bool> StartJob(string printerID, string printerName, string oemID, string user, string domain, string computer, string docName, int job)
    {
      // Holding monitorLock keeps the insert, the LastInsertRowId read and the trim sequence from
      // interleaving with other calls that take the same lock.
      lock(monitorLock)
      {
        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                       Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                       new StackFrame(true).GetFileLineNumber(), "TRACE",
                       "StartJob: Begining");

        try
        {
          // Stays -1 when monitoring is disabled, so callers can tell from the key that no row was
          // made.
          long jobIndex = -1;
          bool recordPages = false;
          if(GetPrinterMonitorEnabling(oemID))
          {
            using(SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
            {
              conn.Open();

              Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                             Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                             new StackFrame(true).GetFileLineNumber(), "TRACE",
                             "StartJob: After opening connection");
              using(SQLiteCommand cmd = conn.CreateCommand())
              {
                // Negative job numbers are stored as an empty string. For example, job 12 becomes
                // "12", while -1 becomes "".
                string jobString = (job > -1) ? job.ToString() : string.Empty;
                cmd.Parameters.AddWithValue("@printerID", printerID ?? string.Empty);
                cmd.Parameters.AddWithValue("@printerName", printerName);
                cmd.Parameters.AddWithValue("@user", user);
                cmd.Parameters.AddWithValue("@domain", domain);
                cmd.Parameters.AddWithValue("@computer", computer);
                cmd.Parameters.AddWithValue("@docName", docName);
                // The new row starts with Page, Status and Archived at 0 and ExtraInfo 'MonStart';
                // StopTime and PDFPath are filled later by FinishJob. StartTime is written as a
                // Windows file-time count of 100-nanosecond ticks.
                cmd.CommandText = "insert into Monitor (PrinterID, PrinterName, User, Domain, Computer, " +
                                   "StartTime, Page, Status, Archived, ExtraInfo, DocName, Job) values (" +
                                   "@printerID,@printerName,@user,@domain,@computer, '" +
                                   DateTime.Now.ToFileTimeUtc().ToString() + "', 0, 0, 0, 'MonStart',@docName,'" + jobString + "')";
              
                cmd.ExecuteNonQuery();
                // Read straight after the insert on this connection, so it gives the rowid of the
                // row just added; later statements here are selects, deletes and DatabaseInfo
                // writes.
                jobIndex = conn.LastInsertRowId;

                // Check deleting old records
                cmd.CommandText = "select Value from DatabaseInfo where Name='LastDeleteDate'";
                SQLiteDataReader reader = cmd.ExecuteReader();
                // MinValue means no LastDeleteDate row exists yet. That later selects the insert
                // branch instead of the update.
                DateTime lastDelete = DateTime.MinValue;
                if(reader.Read())
                { lastDelete = DateTime.FromFileTimeUtc(Convert.ToInt64(reader[0].ToString())); }
                reader.Close();
                // Record pages
                cmd.CommandText = "select Value from DatabaseInfo where Name='RecordPages'";
                reader = cmd.ExecuteReader();
                // Only the exact text "1" turns page recording on; a missing row or any other
                // value leaves it false.
                if(reader.Read())
                { recordPages = reader[0].ToString() == "1" ? true : false; }
                reader.Close();

                // Compares only the day of the month. A last trim on the 5th followed by a call on
                // the 5th of a later month skips trimming, while any change of day number triggers
                // it.
                if(((lastDelete == DateTime.MinValue) || (lastDelete.Day != (DateTime.UtcNow.Day))))
                {
                  cmd.CommandText = "select count(*) from Monitor";
                  reader = cmd.ExecuteReader();
                  long cnt = -1;
                  if(reader.Read())
                  { cnt = Convert.ToInt64(reader[0].ToString()); }
                  reader.Close();
                  // With 500100 rows the trim runs; with exactly 500000 it does not.
                  if(cnt > 500000)
                  {
                    // Finds the oldest StartTime among the 500000 newest rows. Rows older than
                    // that become the ones to delete.
                    cmd.CommandText = "select min(StartTime) from Monitor where StartTime in (select StartTime from Monitor order by StartTime DESC limit 500000)";
                    reader = cmd.ExecuteReader();
                    if(reader.Read())
                    { cnt = Convert.ToInt64(reader[0].ToString()); }
                    reader.Close();
                    // For 500100 rows this removes the 100 oldest. Rows sharing the cut-off
                    // StartTime are kept, so slightly more than 500000 may remain.
                    cmd.CommandText = "delete from Monitor where StartTime<'" + cnt.ToString() + "'";
                    cnt = cmd.ExecuteNonQuery();

                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                                   Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                                   new StackFrame(true).GetFileLineNumber(), "TRACE", "StartJob: after delete");
                  }

                  // The first trim creates the LastDeleteDate row and later trims overwrite it.
                  // The date is recorded whenever the daily check runs, even if no rows were
                  // deleted.
                  if(lastDelete == DateTime.MinValue)
                  {
                    cmd.CommandText = "insert into DatabaseInfo(Name,Value) values('LastDeleteDate','" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "')";
                    cmd.ExecuteNonQuery();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                                   Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                                   new StackFrame(true).GetFileLineNumber(), "TRACE", "StartJob: after insert date");
                  }
                  else
                  {
                    cmd.CommandText = "update DatabaseInfo set Value='" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "' where Name='LastDeleteDate'";
                    cmd.ExecuteNonQuery();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                                   Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                                   new StackFrame(true).GetFileLineNumber(), "TRACE", "StartJob: after update date");
                  }
                }
              }
              conn.Close();
            }
          }

          // Also reached when monitoring is disabled, giving (-1, false).
          return new KeyValuePair<long, bool>(jobIndex, recordPages);
        }
        catch(Exception exc)
        {
          Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                         Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                         new StackFrame(true).GetFileLineNumber(), "ERROR",
                         "StartJob: Excetion : " + exc.Message);
          // The same pair as the disabled case, so callers cannot tell an error from disabled
          // monitoring by the return value.
          return new KeyValuePair<long, bool>(-1, false);
        }
      }
    }
    /// <summary>
    /// Does the same as StartJob, and also stores the connection type in the new row's Connection
    /// column.
    /// </summary>
    public KeyValuePair<long, bool> StartJobExt(string printerID, string printerName, string oemID, string user, string domain, string computer, string docName, int job, ConnectionType connection)
    {
      lock(monitorLock)
      {
        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                       Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                       new StackFrame(true).GetFileLineNumber(), "TRACE",
                       "StartJobExt: Begining");

        try
        {
          long jobIndex = -1;
          bool recordPages = false;
          if(GetPrinterMonitorEnabling(oemID))
          {
            using(SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
            {
              conn.Open();

              Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                             Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                             new StackFrame(true).GetFileLineNumber(), "TRACE",
                             "StartJobExt: After opening connection");
              using(SQLiteCommand cmd = conn.CreateCommand())
              {
                string jobString = (job > -1) ? job.ToString() : string.Empty;
                cmd.Parameters.AddWithValue("@printerID", printerID ?? string.Empty);
                cmd.Parameters.AddWithValue("@printerName", printerName);
                cmd.Parameters.AddWithValue("@user", user);
                cmd.Parameters.AddWithValue("@domain", domain);
                cmd.Parameters.AddWithValue("@computer", computer);
                cmd.Parameters.AddWithValue("@docName", docName);

                // The enum is written as its integer value, quoted as text like the other literal
                // columns.
                cmd.CommandText = "insert into Monitor (PrinterID, PrinterName, User, Domain, Computer, " +
                                  "StartTime, Page, Status, Archived, ExtraInfo, DocName, Job, Connection) values (" +
                                  "@printerID,@printerName,@user,@domain,@computer, '" + DateTime.Now.ToFileTimeUtc().ToString() +
                                  "', 0, 0, 0, 'MonStart',@docName,'" + jobString + "','" + ((int)connection).ToString() + "')";

                cmd.ExecuteNonQuery();
                jobIndex = conn.LastInsertRowId;

                // Check deleting old records
                cmd.CommandText = "select Value from DatabaseInfo where Name='LastDeleteDate'";
                SQLiteDataReader reader = cmd.ExecuteReader();
                DateTime lastDelete = DateTime.MinValue;
                if(reader.Read())
                { lastDelete = DateTime.FromFileTimeUtc(Convert.ToInt64(reader[0].ToString())); }
                reader.Close();
                // Record pages
                cmd.CommandText = "select Value from DatabaseInfo where Name='RecordPages'";
                reader = cmd.ExecuteReader();
                if(reader.Read())
                { recordPages = reader[0].ToString() == "1" ? true : false; }
                reader.Close();

                // The same day-of-month trim as StartJob, keeping about the newest 500000 Monitor
                // rows.
                if(((lastDelete == DateTime.MinValue) || (lastDelete.Day != (DateTime.UtcNow.Day))))
                {
                  cmd.CommandText = "select count(*) from Monitor";
                  reader = cmd.ExecuteReader();
                  long cnt = -1;
                  if(reader.Read())
                  { cnt = Convert.ToInt64(reader[0].ToString()); }
                  reader.Close();
                  if(cnt > 500000)
                  {
                    cmd.CommandText = "select min(StartTime) from Monitor where StartTime in (select StartTime from Monitor order by StartTime DESC limit 500000)";
                    reader = cmd.ExecuteReader();
                    if(reader.Read())
                    { cnt = Convert.ToInt64(reader[0].ToString()); }
                    reader.Close();
                    cmd.CommandText = "delete from Monitor where StartTime<'" + cnt.ToString() + "'";
                    cnt = cmd.ExecuteNonQuery();

                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                                   Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                                   new StackFrame(true).GetFileLineNumber(), "TRACE", "StartJobExt: after delete");
                  }

                  if(lastDelete == DateTime.MinValue)
                  {
                    cmd.CommandText = "insert into DatabaseInfo(Name,Value) values('LastDeleteDate','" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "')";
                    cmd.ExecuteNonQuery();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                                   Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                                   new StackFrame(true).GetFileLineNumber(), "TRACE", "StartJobExt: after insert date");
                  }
                  else
                  {
                    cmd.CommandText = "update DatabaseInfo set Value='" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "' where Name='LastDeleteDate'";
                    cmd.ExecuteNonQuery();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                                   Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                                   new StackFrame(true).GetFileLineNumber(), "TRACE", "StartJobExt: after update date");
                  }
                }
              }
              conn.Close();
            }
          }

          return new KeyValuePair<long, bool>(jobIndex, recordPages);
        }
        catch(Exception exc)
        {
          Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                         Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                         new StackFrame(true).GetFileLineNumber(), "ERROR",
                         "StartJobExt: Excetion : " + exc.Message);
          return new KeyValuePair<long, bool>(-1, false);
        }
      }
    }


    /// <summary>
    /// Inserts one complete Monitor row from caller-supplied start and stop times, status and job
    /// number, and returns its rowid, or -1 on any exception. Unlike StartJob it does not consult
    /// GetPrinterMonitorEnabling, writes Page as 2 and stores the job number even when it is
    /// negative. It also does not trim old rows.
    /// </summary>
    public long StartCustomJob(string printerID, string printerName, string oemID, string user, string domain, string computer, DateTime startTime, int status, int job, string docName, string path, string profileName, DateTime stopTime)
    {
      lock(monitorLock)
      {
        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                       Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                       new StackFrame(true).GetFileLineNumber(), "TRACE",
                       "StartCustomJob: Begining");

        try
        {
          long jobIndex = -1;
          // Uses the monitor database for this oemID, the same one StartJob writes to.
          using(SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
          {
            conn.Open();

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                           Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                           new StackFrame(true).GetFileLineNumber(), "TRACE",
                           "StartCustomJob: After opening connection");
            using(SQLiteCommand cmd = conn.CreateCommand())
            {
              cmd.Parameters.AddWithValue("@printerID", printerID ?? string.Empty);
              cmd.Parameters.AddWithValue("@printerName", printerName);
              cmd.Parameters.AddWithValue("@user", user);
              cmd.Parameters.AddWithValue("@domain", domain);
              cmd.Parameters.AddWithValue("@computer", computer);
              cmd.Parameters.AddWithValue("@docName", docName);
              cmd.Parameters.AddWithValue("@path", path);
              cmd.Parameters.AddWithValue("@profileName", profileName);
              // Both times are converted with ToFileTimeUtc, matching the tick format StartJob
              // uses for StartTime.
              cmd.CommandText = "insert into Monitor (PrinterID, PrinterName, User, Domain, Computer, " +
                                 "StartTime, Page, Status, Job, DocName, PdfPath, ProfileName, StopTime) values (" +
                                 "@printerID,@printerName,@user,@domain,@computer, '" +
                                 startTime.ToFileTimeUtc().ToString() + "', 2, '" +
                                 status.ToString() + "', '" +
                                 job.ToString() + "',@docName,@path,@profileName, '" +
                                 stopTime.ToFileTimeUtc().ToString() + "')";

              cmd.ExecuteNonQuery();
              jobIndex = conn.LastInsertRowId;
              Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                             Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                             new StackFrame(true).GetFileLineNumber(), "TRACE",
                             "StartCustomJob: After inserting new job on position: " + jobIndex.ToString());
            }
            conn.Close();
          }

          // This rowid is the EntryIndex that FinishCustomJob or FinishJob expects.
          return jobIndex;
        }
        catch(Exception exc)
        {
          Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                         Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                         new StackFrame(true).GetFileLineNumber(), "ERROR",
                         "StartCustomJob: Excetion : " + exc.Message);
          return -1;
        }
      }
    }

    /// <summary>
    /// Sets StopTime on the Monitor row whose EntryIndex equals jobIndex. Returns the empty string
    /// on success or the exception message on failure. An index that matches no row updates nothing
    /// and still counts as success.
    /// </summary>
    public string FinishCustomJob(long jobIndex, DateTime stopTime, string oemID)
    {
      lock(monitorLock)
      {
        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                       Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                       new StackFrame(true).GetFileLineNumber(), "TRACE",
                       "FinishCustomJob: Begining");

        string returnMessage = string.Empty;
        try
        {
          using(SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
          {
            conn.Open();

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                           Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                           new StackFrame(true).GetFileLineNumber(), "TRACE",
                           "FinishCustomJob: After opening connection");
            using(SQLiteCommand cmd = conn.CreateCommand())
            {
              // Matches the row by the id StartCustomJob returned, overwriting the stop time that
              // insert stored.
              cmd.CommandText = "update Monitor set StopTime='" + stopTime.ToFileTimeUtc().ToString() + "' where EntryIndex='" + jobIndex.ToString() + "'";
              cmd.ExecuteNonQuery();
              Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                             Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                             new StackFrame(true).GetFileLineNumber(), "TRACE",
                             "FinishCustomJob: After update in db");
            }
            conn.Close();
          }
        }
        catch(Exception exc)
        {
          returnMessage = exc.Message;
          Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                         Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                         new StackFrame(true).GetFileLineNumber(), "ERROR",
                         "FinishCustomJob: Excetion : " + exc.Message);
        }


        // Reached on both paths; an empty string means no exception occurred.
        return returnMessage;
      }
    }

    /// <summary>
    /// Closes a job opened by StartJob or StartJobExt by stamping the current time as StopTime and
    /// saving the PDF path on the row with the given EntryIndex. Returns the empty string on
    /// success or the exception message; a jobIndex of -1, as returned when monitoring is off,
    /// matches no row and still returns the empty string.
    /// </summary>
    public string FinishJob(long jobIndex, string pdfPath, string oemID)
    {
      lock(monitorLock)
      {
        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                       Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                       new StackFrame(true).GetFileLineNumber(), "TRACE",
                       "FinishJob: Begining");

        string returnMessage = string.Empty;
        try
        {
          using(SQLiteConnection conn = DbManager.CreateMonitorConnection(oemID))
          {
            conn.Open();

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                           Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                           new StackFrame(true).GetFileLineNumber(), "TRACE",
                           "FinishJob: After opening connection");
            using(SQLiteCommand cmd = conn.CreateCommand())
            {
              // A null path is saved as the empty string.
              cmd.Parameters.AddWithValue("@pdfPath", pdfPath ?? string.Empty);
              cmd.CommandText = "update Monitor set StopTime='" + DateTime.Now.ToFileTimeUtc().ToString() + "', PDFPath=@pdfPath where EntryIndex='" + jobIndex.ToString() + "'";
              cmd.ExecuteNonQuery();
              Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                             Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                             new StackFrame(true).GetFileLineNumber(), "TRACE",
                             "FinishJob: After update in db");
            }
            conn.Close();
          }
        }
        catch(Exception exc)
        {
          returnMessage = exc.Message;
          Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled,
                         Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()),
                         new StackFrame(true).GetFileLineNumber(), "ERROR",
                         "FinishJob: Excetion : " + exc.Message);
        }


        // Callers test for the empty string to know the update ran without an exception.
        return returnMessage;
      }
    }
  }
}
