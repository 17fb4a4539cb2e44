/*
 * Builds SQLite connections to per-OEM database files kept under the machine-wide common
 * application data folder. Each file sits in a folder path that includes the entry assembly's
 * major version, then the OEM ID, with the OEM ID also used as the file name. The extension picks
 * the database: .prf, .mon or .tel. The connections are created but not opened, so callers must
 * open and dispose them. IsDBMissing checks only for the .prf file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;


using ServiceClient;

using System.Data.SQLite;
namespace WAFServiceNamespace
{
    /// <summary>
    /// Database manage for novaPDF.prf file
    /// </summary>
    public class DbManager
    {

        /// <summary>
        /// Creates connection to novaPDF.prf SQLite db file.
        /// </summary>
        /// <returns>SQLiteConnection object</returns>
        public static SQLiteConnection CreateConnection(string oemID)
        {
            

            string connectionString = "Data Source=";
            // For oemID "A" and major version 11 the data source becomes <common data>\<fixed
            // folders>11\A\A.prf, so each entry-assembly major version reads its own copy.
            connectionString += Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                @"\Softland\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + @"\"+ oemID + @"\"+ oemID + @".prf;Version=3;New=False;Compress=True;";

            // The trace logs the string before separators are converted, so on non-Windows systems
            // it shows backslashes that the real connection does not use.
            Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                 "TRACE", "CreateConnection: Before creating connection to " + connectionString);

            // Every backslash in the whole string is swapped for the platform separator, so the
            // path also works where '/' is the separator.
            var con = new SQLiteConnection(connectionString.Replace('\\', Path.DirectorySeparatorChar));

            Utils.WriteLog(WafService.LogRegistryMonitor.LogModules, WafService.LogRegistryMonitor.ModuleID, WafService.LogRegistryMonitor.IsEnabled, Utils.LogClient,
                 Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                 "TRACE", "CreateConnection: After creating connection to " + connectionString);

            return con;

        }

        /// <summary>
        /// Same layout as CreateConnection but targets the .mon file, and writes no trace.
        /// </summary>
        public static SQLiteConnection CreateMonitorConnection(string oemID)
        {
            
            string connectionString = "Data Source=";
            connectionString += Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
               @"\Softland\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + oemID + @"\" + oemID + @".mon;Version=3;New=False;Compress=True;";
            return new SQLiteConnection(connectionString.Replace('\\', Path.DirectorySeparatorChar));

        }

        public static SQLiteConnection CreateCustomPathConnection(string path)
        {


            string connectionString = "Data Source=";
            // The path is used exactly as given, so the caller decides where the database lives;
            // only its backslashes are converted.
            connectionString += path + ";Version=3;New=False;Compress=True;";
            return new SQLiteConnection(connectionString.Replace('\\', Path.DirectorySeparatorChar));

        }

        /// <summary>
        /// Creates analytics connection
        /// </summary>
        public static SQLiteConnection CreateAnalyticsConnection(string oemID)
        {
            
            string connectionString = "Data Source=";
            // Targets the .tel file in the same per-OEM folder.
            connectionString += Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
               @"\Softland\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + oemID+ @"\" + oemID + @".tel;Version=3;New=False;Compress=True;";
            return new SQLiteConnection(connectionString.Replace('\\', Path.DirectorySeparatorChar));

        }

        /// <summary>
        /// Verifies if coresponding database is missing
        /// </summary>
        public static bool IsDBMissing(string oemID)
        {

            // Rebuilds the same .prf path as CreateConnection; if either path changes, the other
            // must change to match.
            if (!File.Exists
                ((Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
               @"\Softland\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + @"\" + oemID + @"\" +  oemID + @".prf").Replace('\\', Path.DirectorySeparatorChar)))
                return true;
            return false;
        }
    }
}
