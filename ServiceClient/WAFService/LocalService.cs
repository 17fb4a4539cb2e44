using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;

namespace ServiceClient.WAFService
{
    /// <summary>
    /// Completes the address of the configuration's endpoint: "{product}" in it stands for the
    /// product name, which the configuration cannot hold and which is found at run time as the
    /// folder of the local service's databases, %ProgramData%\Softland\&lt;product&gt; &lt;major&gt;.
    /// </summary>
    internal static class LocalService
    {
        public static EndpointAddress Complete(EndpointAddress configured)
        {
            string address = configured.Uri.ToString();
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Softland");
            if (!address.Contains("{product}") || !Directory.Exists(data))
                return configured;
            string major = " " + (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.Major;
            string folder = Directory.GetDirectories(data).Select(Path.GetFileName).FirstOrDefault(name => name.EndsWith(major, StringComparison.Ordinal));
            return folder == null ? configured : new EndpointAddress(address.Replace("{product}", folder.Substring(0, folder.Length - major.Length)));
        }
    }
}
