using System;
using System.IO;
using System.Reflection;

namespace WAFServiceNamespace.Tests
{
    /// <summary>
    /// What the tests start from: an OEM's fresh installation, as the installer leaves it (the
    /// three databases created anew from the shipped schema), with the host's settings in force.
    /// </summary>
    internal static class Installation
    {
        static Installation()
        {
            // xunit.console runs the tests under its own configuration file; the service reads the
            // host's app settings, which the build copies beside the tests.
            PropertyInfo setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance);
            ((AppDomainSetup)setup.GetValue(AppDomain.CurrentDomain)).ConfigurationFile = typeof(Installation).Assembly.Location + ".config";
        }

        /// <summary>Creates the OEM's databases anew and returns the OEM id.</summary>
        public static string Fresh(string name)
        {
            string oemID = "Test" + name;
            // The service leaves some readers to the finalizer, and they keep their database open.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            string prf = CreateDatabases.Program.Create(oemID);
            foreach (string extension in new[] { ".prf", ".mon", ".tel" })
                File.Delete(Path.ChangeExtension(prf, extension));
            CreateDatabases.Program.Create(oemID);
            return oemID;
        }
    }
}
