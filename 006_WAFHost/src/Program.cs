/*
 * Entry point that hands one WafHost instance to the Windows service control manager through
 * ServiceBase.Run, which blocks until the service stops.
 */
using System.ServiceProcess;

namespace WAFHost
{
    static class Program
    {
        /// <summary>
        /// Точка входа главного приложения.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new WafHost()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
