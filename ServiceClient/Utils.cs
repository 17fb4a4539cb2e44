/*
 * Formats log lines and appends them to a text file, gated by the logging switch and module list
 * that a caller passes in. WriteLog filters with IsModuleLogged, builds a tab-separated line and
 * hands it to LogFileClient.Write, which holds its client's lock around each append.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ServiceClient
{
    public enum LogLevel { TRACE, INFO, WARNING, ERROR }

    public static class PresetUsage
    {
        public const int ReadWriteByOwner = 0;
    }

    /// <summary>Appends log lines to a file, "&lt;temp&gt;/&lt;program&gt;.log" unless a path is given.</summary>
    public class LogFileClient
    {
        private readonly object _lock = new object();

        public string FilePath { get; set; }

        public LogFileClient()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            FilePath = Path.Combine(Path.GetTempPath(), (entry == null ? "ServiceClient" : entry.GetName().Name) + ".log");
        }

        public void Write(string line)
        {
            lock (_lock)
            {
                // AppendAllText creates the file if it is missing. The lock serializes appends
                // only among callers of this client.
                File.AppendAllText(FilePath, line + Environment.NewLine);
            }
        }
    }

    public static class Utils
    {
        public enum TraceFlags { INFO, WARNING, ERROR }

        public static LogFileClient LogClient { get; } = new LogFileClient();

        /// <summary>
        /// Writes one line when logging is enabled and this module is one of the modules that log.
        /// </summary>
        public static void WriteLog(string logModules, int moduleID, bool isEnabled, LogFileClient logClient,
            string file, int line, string level, string message)
        {
            // A null or empty module list, a null client or logging switched off all return before
            // anything is formatted.
            if (!isEnabled || logClient == null || !IsModuleLogged(logModules, moduleID))
                return;
            try
            {
                // A line carries a timestamp with milliseconds, the module id, file:line, the
                // level and the message, separated by tabs, e.g. module 3 at Main.cs:42 gives
                // "…\t3\tMain.cs:42\tERROR\t…". Only IOException is caught here.
                logClient.Write(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}:{3}\t{4}\t{5}",
                    DateTime.Now, moduleID, file, line, level, message));
            }
            catch (IOException)
            {
            }
        }

        public static bool IsModuleLogged(string logModules, int moduleID)
        {
            if (string.IsNullOrEmpty(logModules))
                return false;
            // Entries are trimmed and compared as whole text: "*" logs every module, "2, 5" logs
            // modules 2 and 5, and "1" does not match module 10.
            return logModules.Split(',').Select(m => m.Trim()).Any(m => m == "*" || m == moduleID.ToString());
        }
    }
}
