/*
 * Keeps a per-OEM SQLite record of concurrent licence time slots for users or machines, and stores
 * printer profile settings. SaveConcurentLicenseList gives each eligible owner a row with Start
 * and Stop file times, but only while the number of live rows is below the licence count.
 * IsConcurentLicense reads those rows back to see whether an owner's slot is still open.
 * StopConcurentLicences deletes an owner's rows, and UpdateTimeslots changes the per-owner
 * Timeslot and the Stop of any held slot. These three writers serialise on licensesLock, and each
 * rewrites the License table Hash from Licensing.ComputeHashSource; SaveConcurentLicenseList does
 * so only when it kept or granted a slot.
 */
using ServiceClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel;
using System.Data.SQLite;
using System.Data;
using WAFServicePlugin;
using System.Data.Common;

namespace WAFServiceNamespace
{
    public partial class WafService : WAFServiceContract
    {
        #region Concurent Licenses

        /// <summary>
        /// Saves Licences in data base
        /// </summary>
        public bool SaveConcurentLicenseList(string oemID, OwnerType ownerType, List<LicenceData> owners, int licencesCount, double seconds)
        {
            // The same lock is taken by StopConcurentLicences and UpdateTimeslots, so within this
            // service the count-then-insert below cannot interleave with their deletes or Stop
            // changes. IsConcurentLicense does not take it.
            lock (licensesLock)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveConcurentLicense: Begining for owner type: " + ownerType.ToString() + " and license count: " + licencesCount.ToString());
                // This becomes true once any owner in the list holds or receives a slot, and it is
                // never reset. With two owners where only the first gets a slot, the method still
                // returns true.
                bool result = false;
                // This is set only when a slot row was renamed or inserted, and it decides whether
                // the License hash is recomputed after the loop.
                bool isLicenseUpdated = false;

                try
                {
                    // OwnerType.User selects the user tables and the User column; every other
                    // value falls to the machine tables and the Machine column. The names are
                    // concatenated into the SQL text, so they must stay fixed literals.
                    String tableLicenes = ownerType == OwnerType.User ? "LicenseUserInfo" : "LicenseInfo";
                    String columnOwner = ownerType == OwnerType.User ? "User" : "Machine";
                    String tableConcurent = ownerType == OwnerType.User ? "LicenseUserConcurentInfo" : "LicenseConcurentInfo";

                    // The database is chosen per OEM ID. A failure to create or open it is caught
                    // by the outer catch, and the method returns false.
                    using (SQLiteConnection dbConnection = DbManager.CreateConnection(oemID))
                    {
                        dbConnection.Open();

                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveConcurentLicenseList: After opening connection");

                        // One command is reused for every query in the loop. Each step replaces
                        // CommandText and adds the parameter it needs under a fresh name.
                        using (SQLiteCommand query = dbConnection.CreateCommand())
                        {

                            try
                            {
                                // With an empty list nothing is queried, no hash is written and
                                // the method returns false.
                                foreach (LicenceData owner in owners)
                                {
                                    // Names are compared case-insensitively: the parameter is
                                    // uppercased here and the column is passed through upper() in
                                    // SQL.
                                    query.Parameters.AddWithValue("@upperOwner", owner.LicensedTo.ToUpper());
                                    query.CommandText = "select Disabled from " + tableLicenes + " where upper(" + columnOwner + ")=@upperOwner";
                                    SQLiteDataReader reader = query.ExecuteReader();

                                    // only owners without an entry or with Disabled = 0 may claim a time slot
                                    Boolean newLicense = false;
                                    // An owner with no row in the licence table counts as new and
                                    // may claim a slot, the same as a row whose Disabled is 0. Any
                                    // other Disabled value skips the owner entirely.
                                    if (!reader.HasRows)
                                    {
                                        newLicense = true;
                                    }
                                    else
                                    {
                                        reader.Read();
                                        // Disabled is parsed as an integer from its text form. An
                                        // empty or non-numeric value throws, which ends the whole
                                        // loop through the inner catch.
                                        if (Convert.ToInt32(reader[0].ToString()) == 0)
                                        {
                                            newLicense = true;
                                        }
                                    }
                                    // The reader has to be closed before the same command runs
                                    // another statement.
                                    reader.Close();


                                    // the license is already registered. get all remaining licenses and determine if one expire so there is an available time slot for this user
                                    if (newLicense)
                                    {
                                        query.Parameters.AddWithValue("@newUpperOwner", owner.LicensedTo.ToUpper());
                                        // An active slot is a row whose Start is before now and
                                        // whose Stop is after now, with both times held as
                                        // file-time ticks in text form and compared against the
                                        // current UTC file time.
                                        query.CommandText = "select " + columnOwner + "  from " + tableConcurent + " where upper(" + columnOwner + ")=@newUpperOwner and Start<'" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "' and Stop>'" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "'";
                                        reader = query.ExecuteReader();
                                        if (reader.HasRows)  // check if there is an active license for this user in concurrency mode and update it to match new user licenseTo strings in case they are different
                                        {
                                            reader.Read();
                                            string realOwner = reader[0].ToString();
                                            reader.Close();
                                            // This comparison is ordinal and case-sensitive. A
                                            // stored "Alice " matches "ALICE " through upper() in
                                            // SQL, yet differs here, so the row is rewritten to
                                            // the caller's exact spelling.
                                            if (realOwner != owner.LicensedTo)
                                            {
                                                // there are differences in triming in lic.LicensedTo
                                                query.Parameters.AddWithValue("@owner", owner.LicensedTo);
                                                query.Parameters.AddWithValue("@newNewUpperOwner", owner.LicensedTo.ToUpper());
                                                query.CommandText = "update " + tableConcurent + " set " + columnOwner + "=@owner where upper(" + columnOwner + ")=@newNewUpperOwner";
                                                query.ExecuteNonQuery();
                                            }
                                            // An owner who already holds a live slot counts as
                                            // success without using a new one. The flag still
                                            // forces a hash refresh because the row may have been
                                            // renamed.
                                            result = true;
                                            isLicenseUpdated = true; // set this flag so we know if we must compute the new license hash value
                                        }
                                        else // clean up old entries and search for a new available time slot.
                                        {
                                            reader.Close();
                                            // This removes expired rows for every owner in the
                                            // table, not only this one, so the count that follows
                                            // sees only slots that are still live.
                                            query.CommandText = "delete from " + tableConcurent + " where Stop<'" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "'";
                                            query.ExecuteNonQuery();


                                            // COUNT(*) always returns one row, so HasRows holds
                                            // whenever the query succeeds.
                                            query.CommandText = "select COUNT(*) from " + tableConcurent + " where Stop>'" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "'";
                                            reader = query.ExecuteReader();
                                            if (reader.HasRows)
                                            {
                                                reader.Read();
                                                string value = reader[0].ToString();
                                                reader.Close();

                                                // This is the default slot length taken from the
                                                // caller's seconds. The owner's Timeslot below may
                                                // replace it.
                                                long stopTime = DateTime.UtcNow.AddSeconds(seconds).ToFileTimeUtc();

                                                // For example, with licencesCount 5: three live rows
                                                // give 3 < 5 and a slot is inserted, while five live
                                                // rows insert nothing and leave result as it was for
                                                // this owner.
                                                if (Convert.ToInt32(value) < licencesCount)
                                                {
                                                    query.Parameters.AddWithValue("@newNewNewUpperOwner", owner.LicensedTo.ToUpper());
                                                    // A missing row or an empty Timeslot keeps the
                                                    // default stop time. Otherwise the stored value
                                                    // chooses how long the slot lasts.
                                                    query.CommandText = "select Timeslot from " + tableLicenes + " where upper(" + columnOwner + ")=@newNewNewUpperOwner";
                                                    reader = query.ExecuteReader();
                                                    if (reader.HasRows)
                                                    {
                                                        reader.Read();
                                                        if (!String.IsNullOrEmpty(reader[0].ToString()))
                                                        {
                                                            long timeSetting = Convert.ToInt64(reader[0].ToString());
                                                            // A Timeslot of -1 stores Int64.MaxValue as Stop, so
                                                            // every later check that Stop is after now passes
                                                            // and the slot never lapses on its own.
                                                            if (timeSetting == -1)
                                                            {
                                                                stopTime = Int64.MaxValue;
                                                            }
                                                            else if (timeSetting == 0)
                                                            {
                                                                // A Timeslot of 0 means the caller's seconds, which
                                                                // gives the same value as the default.
                                                                stopTime = DateTime.UtcNow.AddSeconds(seconds).ToFileTimeUtc();
                                                            }
                                                            else
                                                            {
                                                                // Any other value is a length in seconds, so 3600
                                                                // gives a Stop one hour after now.
                                                                stopTime = DateTime.UtcNow.AddSeconds(timeSetting).ToFileTimeUtc();
                                                            }
                                                        }
                                                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveConcurentLicense: there are: " + value + " licences taken so far");
                                                    }
                                                    reader.Close();

                                                    query.Parameters.AddWithValue("@ownerLic", owner.LicensedTo);
                                                    // The new slot starts at the current UTC file time.
                                                    // Its Stop is the value chosen above, written as
                                                    // text in the same form the queries compare against.
                                                    query.CommandText = "insert into " + tableConcurent + " (" + columnOwner + ", Start, Stop) values (@ownerLic, '" + DateTime.UtcNow.ToFileTimeUtc().ToString() + "', '" + stopTime.ToString() + "')";
                                                    query.ExecuteNonQuery();

                                                    isLicenseUpdated = true;

                                                    result = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                // The License hash is rewritten only when a slot was renamed or
                                // inserted. When only expired rows were deleted above, it is left
                                // unchanged.
                                if (isLicenseUpdated)
                                {
                                    // compute the new hash for License table
                                    byte[] saltKey = Encoding.Unicode.GetBytes(CryptUtil.NovaCryptUtil.SALT);

                                    // The hash source is built by Licensing from the OEM database
                                    // and then encrypted with the shared salt. It must therefore
                                    // be computed after the slot changes above, so that they are
                                    // included.
                                    string hash = CryptUtil.NovaCryptUtil.EncryptString(Licensing.ComputeHashSource(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled), CryptUtil.NovaCryptUtil.SALT);

                                    // This statement has no where clause, so it sets the same Hash
                                    // on every row of the License table.
                                    query.CommandText = "update License set Hash='" + hash + "'";
                                    query.ExecuteNonQuery();

                                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveConcurentLicense: After updating hash value in License table");
                                }
                                dbConnection.Close();
                            }
                            catch (Exception e)
                            {
                                // Rows written for owners handled before the failure stay in the
                                // database, and result keeps whatever value it had reached. The
                                // hash is not refreshed in that case.
                                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SaveConcurentLicense: Error in transaction " + e.Message);
                                dbConnection.Close();
                            }


                        }
                    }


                }
                catch (Exception e)
                {
                    // The outer catch covers failures outside the loop, such as building or
                    // opening the connection. It only logs, and result is still returned.
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SaveConcurentLicense: Catch exception: " + e.ToString());
                }

                // True means at least one listed owner holds or just received a slot. False covers
                // a full pool, disabled owners, an empty list and a failure before any success.
                return result;
            }
        }

        /// <summary>
        /// Verifyies if owner has a valid Licence
        /// </summary>
        public bool IsConcurentLicense(string oemID, OwnerType ownerType, string ownerName)
        {
            // This check takes no lock, so it may run while another method is adding or removing
            // slot rows.
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsConcurentLicense: Begining veryfying if " + ownerName + " has alocated a time slot for current time");
            bool result = false;

            try
            {
                // The table and column choice matches SaveConcurentLicenseList, so this reads the
                // rows that method writes.
                String columnOwner = ownerType == OwnerType.User ? "User" : "Machine";
                String tableConcurent = ownerType == OwnerType.User ? "LicenseUserConcurentInfo" : "LicenseConcurentInfo";
                using (SQLiteConnection dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "IsConcurentLicense: After opening connection");

                    using (SQLiteCommand query = dbConnection.CreateCommand())
                    {
                        try
                        {

                            query.Parameters.AddWithValue("@upperOwner", ownerName.ToUpper());
                            // Every row for the owner is read and only Stop is checked. Start is
                            // not compared, so a row is treated as open from the moment it exists
                            // until its Stop passes.
                            query.CommandText = "select Stop from " + tableConcurent + " where upper(" + columnOwner + ")=@upperOwner";
                            SQLiteDataReader reader = query.ExecuteReader();
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // DateTime.UtcNow has Kind Utc, so ToFileTime here gives the
                                    // same value as the ToFileTimeUtc used when Stop was written.
                                    // A Stop of Int64.MaxValue always passes this test.
                                    if (Convert.ToInt64(reader[0].ToString()) > DateTime.UtcNow.ToFileTime())
                                    {
                                        result = true;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A parse or query failure is logged and leaves result false, so the
                            // owner is reported as having no slot.
                            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SaveConcurentLicense: Error " + e.Message);
                        }
                        // The connection is closed here after a success and after a caught error
                        // alike, before the using block disposes it.
                        dbConnection.Close();
                    }

                }

            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SaveConcurentLicense: Catch exception: " + e.ToString());
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveConcurentLicense: return: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Stops concurence licences of the given owners.
        /// </summary>
        public void StopConcurentLicences(string oemID, OwnerType ownerType, List<LicenceData> owners)
        {
            // Taking licensesLock keeps these deletes from interleaving with a slot grant in
            // SaveConcurentLicenseList.
            lock (licensesLock)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "StopConcurentLicences: Begining for owner type: " + ownerType.ToString());

                try
                {
                    String columnOwner = ownerType == OwnerType.User ? "User" : "Machine";
                    String tableConcurent = ownerType == OwnerType.User ? "LicenseUserConcurentInfo" : "LicenseConcurentInfo";

                    using (SQLiteConnection dbConnection = DbManager.CreateConnection(oemID))
                    {
                        dbConnection.Open();
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "StopConcurentLicences: After opening connection");

                        using (SQLiteCommand query = dbConnection.CreateCommand())
                        {
                            // stop any license that user claimed.
                            try
                            {
                                // All of an owner's slot rows are removed, whether live or
                                // expired, matched case-insensitively. The licence table itself is
                                // left as it is.
                                foreach (LicenceData owner in owners)
                                {
                                    query.Parameters.AddWithValue("@upperOwner", owner.LicensedTo.ToUpper());
                                    query.CommandText = "delete from " + tableConcurent + "  where upper(" + columnOwner + ")=@upperOwner";
                                    query.ExecuteNonQuery();
                                }

                                // compute the new hash for License table
                                byte[] saltKey = Encoding.Unicode.GetBytes(CryptUtil.NovaCryptUtil.SALT);

                                // The hash is recomputed even when the list was empty and nothing
                                // was deleted.
                                string hash = CryptUtil.NovaCryptUtil.EncryptString(Licensing.ComputeHashSource(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled), CryptUtil.NovaCryptUtil.SALT);

                                // Every License row receives the new hash. A failure in any
                                // earlier delete skips this step and leaves the deletes that had
                                // already run in place.
                                query.CommandText = "update License set Hash='" + hash + "'";
                                query.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "StopConcurentLicences: Error in transaction " + e.Message);
                            }
                        }
                        // Errors are only logged and nothing is returned, so callers cannot tell
                        // whether any slot was stopped.
                        dbConnection.Close();
                    }
                }
                catch (Exception e)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "SaveConcurentLicense: Catch exception: " + e.ToString());
                }


                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "SaveConcurentLicense: return ");
            }
        }

        /// <summary>
        /// Updateds timeslots for user or machine
        /// </summary>
        public void UpdateTimeslots(string oemID, OwnerType ownerType, List<LicenceData> owners)
        {
            // This shares licensesLock with the other writers, so a Timeslot change cannot land
            // between the Timeslot read and the slot insert in SaveConcurentLicenseList.
            lock (licensesLock)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateTimeslots: Begining for owner type: " + ownerType.ToString());

                try
                {
                    // The licence table is needed here, unlike in StopConcurentLicences, because
                    // Timeslot is stored per owner in that table.
                    String tableLicenes = ownerType == OwnerType.User ? "LicenseUserInfo" : "LicenseInfo";
                    String columnOwner = ownerType == OwnerType.User ? "User" : "Machine";
                    String tableConcurent = ownerType == OwnerType.User ? "LicenseUserConcurentInfo" : "LicenseConcurentInfo";

                    using (SQLiteConnection dbConnection = DbManager.CreateConnection(oemID))
                    {
                        dbConnection.Open();
                        Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateTimeslots: After opening connection");

                        using (SQLiteCommand query = dbConnection.CreateCommand())
                        {

                            try
                            {
                                foreach (LicenceData owner in owners)
                                {
                                    query.Parameters.AddWithValue("@upperOwner", owner.LicensedTo.ToUpper());
                                    // Timeslot uses the same codes that SaveConcurentLicenseList
                                    // reads: -1 for no expiry, 0 for the caller's default length,
                                    // and any other value for seconds. It only affects slots
                                    // granted later unless the owner is marked Modified.
                                    query.CommandText = "update " + tableLicenes + " set Timeslot='" + owner.Timeslot.ToString() + "' where upper(" + columnOwner + ")=@upperOwner";
                                    query.ExecuteNonQuery();

                                    // Only Modified owners have their existing slot rows changed.
                                    // If the owner holds no row, this update changes nothing.
                                    if (owner.Modified) // recompute stop time for the concurens license in case this user has one
                                    {
                                        query.Parameters.AddWithValue("@newUpperOwner", owner.LicensedTo.ToUpper());
                                        if (owner.Timeslot == -1)
                                        {
                                            // This gives the same never-expiring Stop that
                                            // SaveConcurentLicenseList writes for a Timeslot of
                                            // -1.
                                            query.CommandText = "update " + tableConcurent + " set Stop='" + Int64.MaxValue.ToString() + "' where upper(" + columnOwner + ")=@newUpperOwner";
                                        }
                                        else
                                        {
                                            // owner.Stop is written as is. It must be in file-time
                                            // ticks like the other Stop values for
                                            // IsConcurentLicense and the expiry queries to compare
                                            // it correctly.
                                            query.CommandText = "update " + tableConcurent + " set Stop='" + owner.Stop.ToString() + "' where upper(" + columnOwner + ")=@newUpperOwner";
                                        }
                                        query.ExecuteNonQuery();
                                    }
                                }

                                // compute the new hash for License table
                                byte[] saltKey = Encoding.Unicode.GetBytes(CryptUtil.NovaCryptUtil.SALT);

                                // The hash is refreshed after all owners are handled, because
                                // Timeslot and Stop values may feed the hash source.
                                string hash = CryptUtil.NovaCryptUtil.EncryptString(Licensing.ComputeHashSource(oemID, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled), CryptUtil.NovaCryptUtil.SALT);

                                query.CommandText = "update License set Hash='" + hash + "'";
                                query.ExecuteNonQuery();

                            }
                            catch (Exception e)
                            {
                                // An exception stops the loop. Owners updated before it keep their
                                // new values, and the hash is not refreshed.
                                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdateTimeslots: Error in transaction " + e.Message);
                            }

                        }
                        dbConnection.Close();
                    }
                }
                catch (Exception e)
                {
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdateTimeslots: Catch exception: " + e.ToString());
                }


                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdateTimeslots: return ");
            }
        }

        /// <summary>
        /// This passes straight to Licensing and adds this service's logging settings. Its result
        /// is returned unchanged.
        /// </summary>
        public bool SetUnblockingEndDate(string oemID, string unblockingTime)
        {
            return Licensing.SetUnblockingEndDate(oemID, unblockingTime, LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled);
        }
        #endregion


        /// <summary>
        /// The method inserts or updates one Printer row keyed by the printer GUID. It returns an
        /// empty string on success and the exception message on failure.
        /// </summary>
        public string UpdatePrinterData(PrinterProfilesData printerData, string oemID)
        {
            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdatePrinterData: Begining updating for printer guid" + printerData.PrinterGuid);

            string result = "";

            try
            {
                using (SQLiteConnection dbConnection = DbManager.CreateConnection(oemID))
                {
                    dbConnection.Open();
                    Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdatePrinterData: After opening connection");

                    using (SQLiteCommand query = dbConnection.CreateCommand())
                    {
                        // A null GUID or profile is stored as an empty string, so all calls
                        // without a GUID share one row.
                        query.Parameters.AddWithValue("@printer", printerData.PrinterGuid ?? "");
                        query.Parameters.AddWithValue("@activeProfile", printerData.ActiveProfile ?? "");
                        query.CommandText = "select * from Printer where Printer=@printer";
                        SQLiteDataReader reader = query.ExecuteReader();
                        // The existence check and the write below are separate statements, with no
                        // lock or transaction between them.
                        if (!reader.HasRows)
                        {
                            reader.Close();
                            // When all three flags are null, the new row gets the defaults 1, 0,
                            // 1. If any flag is set, each null flag is stored as 0. So
                            // AllowPrivateProfiles true with the others null inserts 1, 0, 0
                            // rather than the defaults.
                            query.CommandText = (printerData.AllowPrivateProfiles == null && printerData.ShowSelectProfile == null && printerData.AllowHideDialog == null) ?
                                "insert into Printer(Printer, ActiveProfile, AllowPrivateProfiles, ShowSelectProfile, AllowHideDialog) values (@printer,@activeProfile,'1', '0', '1')" :
                                "insert into Printer (Printer, ActiveProfile, AllowPrivateProfiles, ShowSelectProfile, AllowHideDialog) values (@printer,@activeProfile," +
                                (printerData.AllowPrivateProfiles == true ? 1 : 0) + "," + (printerData.ShowSelectProfile == true ? 1 : 0) + "," + (printerData.AllowHideDialog == true ? 1 : 0) + ")";
                            query.ExecuteNonQuery();
                        }
                        else
                        {
                            reader.Close();
                            // When all three flags are null, only ActiveProfile changes and the
                            // stored flags are kept. Otherwise all three are overwritten, with
                            // null written as '0'.
                            query.CommandText = (printerData.AllowPrivateProfiles == null && printerData.ShowSelectProfile == null && printerData.AllowHideDialog == null) ?
                                "update Printer set ActiveProfile=@activeProfile where Printer=@printer" :
                                "update Printer set ActiveProfile=@activeProfile, AllowPrivateProfiles='" + (printerData.AllowPrivateProfiles == true ? "1" : "0") + "', ShowSelectProfile='" +
                                (printerData.ShowSelectProfile == true ? "1" : "0") + "', AllowHideDialog='" + (printerData.AllowHideDialog == true ? "1" : "0") + "' where Printer=@printer";
                            query.ExecuteNonQuery();
                        }
                    }

                    // The connection is closed here only on success. After an exception, the using
                    // block disposes it instead.
                    dbConnection.Close();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "UpdatePrinterData: Exception - " + e.Message);
                // The exception message becomes the return value, so any non-empty result means
                // the write failed.
                result = e.Message;
            }

            Utils.WriteLog(LogRegistryMonitor.LogModules, LogRegistryMonitor.ModuleID, LogRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "UpdatePrinterData: Ending with return value - " + result);

            return result;
        }
    }
}
