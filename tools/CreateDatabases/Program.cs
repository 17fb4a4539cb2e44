using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using ServiceClient;
using WAFServiceNamespace;

namespace CreateDatabases
{
    /// <summary>
    /// Creates the .prf, .mon and .tel databases of the OEMs given as arguments where they are
    /// missing, from the schema files beside the service (schema/prf.sql, mon.sql, tel.sql).
    /// The folder depends on the entry program's major version, as in the service itself. Then it
    /// puts in place what the installation adds for them (Install).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: CreateDatabases <oem> [<oem> ...]");
                return 1;
            }
            foreach (string oemID in args)
            {
                string prf = Create(oemID);
                Install(prf);
                Console.WriteLine(prf);
            }
            return 0;
        }

        /// <summary>
        /// What the installation writes for the product of the databases' folder (&lt;product&gt;
        /// &lt;major&gt;): the service's port, 8501, as ServicePort in HKLM
        /// SOFTWARE\Prilaria\&lt;product&gt; &lt;major&gt;, where the host and its clients read it (a
        /// port set there already stays), and the PDF that the settings areas' test e-mails attach,
        /// DefaultFiles\sample.pdf in %ProgramData%\Prilaria\&lt;product&gt; &lt;major&gt;.
        /// </summary>
        private static void Install(string prf)
        {
            string product = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(prf)));
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Prilaria\" + product;
            if (Registry.GetValue(key, "ServicePort", null) == null)
                Registry.SetValue(key, "ServicePort", 8501);
            string defaultFiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prilaria", product, "DefaultFiles");
            Directory.CreateDirectory(defaultFiles);
            string sample = Path.Combine(defaultFiles, "sample.pdf");
            if (!File.Exists(sample))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.pdf"), sample);
        }

        /// <summary>Creates what is missing of the OEM's databases and returns the .prf path.</summary>
        public static string Create(string oemID)
        {
            if (WafService.LogRegistryMonitor == null)
                WafService.LogRegistryMonitor = new LogRegistryMonitor();
            string schemaFolder = Path.Combine(Path.GetDirectoryName(typeof(DbManager).Assembly.Location), "schema");
            string prf = CreateFile(DbManager.CreateConnection(oemID), Path.Combine(schemaFolder, "prf.sql"));
            CreateFile(DbManager.CreateMonitorConnection(oemID), Path.Combine(schemaFolder, "mon.sql"));
            CreateFile(DbManager.CreateAnalyticsConnection(oemID), Path.Combine(schemaFolder, "tel.sql"));
            return prf;
        }

        private static string CreateFile(SQLiteConnection connection, string schemaFile)
        {
            using (connection)
            {
                string path = connection.ConnectionString.Split(';')
                    .Select(part => part.Split(new[] { '=' }, 2))
                    .First(pair => pair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))[1];
                if (File.Exists(path) && new FileInfo(path).Length > 0)
                    return path;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(schemaFile);
                    command.ExecuteNonQuery();
                }
                return path;
            }
        }
    }
}
