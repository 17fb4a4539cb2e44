/*
 * Runs a Windows service that, on start, reads an HTTP port from a registry key in the local
 * machine hive and self-hosts WAFServiceNamespace.WafService over SOAP, with a metadata endpoint,
 * at a localhost address built from that port and the entry assembly's major version. A
 * LogRegistryMonitor is created first and shared with the hosted service through a static
 * property, and every trace call passes its settings to Utils.WriteLog along with a source file
 * and line taken from a stack frame. Start failures are logged and written to the Windows event
 * log instead of being rethrown, and stop closes the host if one was created.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Xml;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using ServiceClient;

namespace WAFHost
{
    public class WafHost : ServiceBase
    {
        /// <summary>
        /// Created in OnStart and stays null if startup fails before the host is constructed, which
        /// OnStop checks for.
        /// </summary>
        private ServiceHost _serviceHost;
        /// <summary>
        /// Set in OnStart and read by every log call, including those in OnStop.
        /// </summary>
        private LogRegistryMonitor logRegistryMonitor;
        /// <summary>
        /// Holds designer components; it is created by InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public WafHost()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handler for starting the service.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // The monitor must exist before the first WriteLog call below, and it is handed to
            // WafService through a static property so that hosted service instances log with the
            // same settings.
            logRegistryMonitor = new LogRegistryMonitor();
            WAFServiceNamespace.WafService.LogRegistryMonitor = logRegistryMonitor;
            // Each StackFrame(true) reads the current source file and line from debug information
            // to tag the trace entry, and only the file name part of the path is kept.
            Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: Begining");

            base.OnStart(args);

            try
            {
                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: Before reading port");
                // Default used when the registry key is absent or has no ServicePort value.
                string PortNumber = "8501";
                // The key path depends on the entry assembly's major version, so major version 9
                // reads a key whose name ends in a space, the digit 9 and a backslash.
                string keyName = "SOFTWARE\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\";
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(keyName);
                if (rk != null)
                {
                    // GetValue returns the default when ServicePort is missing, and ToString turns
                    // a stored number or string into the port text.
                    PortNumber = rk.GetValue("ServicePort", PortNumber).ToString();
                    Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: Read port from registry: " + PortNumber);
                }

                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: After reading port " + PortNumber);
                Uri baseAddress = new Uri("http://localhost:" +
                PortNumber + "/novaPDF" + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "Service");

                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: Before initializing service host");
                _serviceHost = new ServiceHost(typeof(WAFServiceNamespace.WafService), baseAddress);
                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: After initializing service host");
                // Lets clients fetch the service metadata with an HTTP GET at the base address.
                _serviceHost.Description.Behaviors.Add(new System.ServiceModel.Description.ServiceMetadataBehavior { HttpGetEnabled = true, HttpGetUrl = baseAddress });
                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: After adding description behaviour");

                // Adds the SOAP endpoint at baseAddress/Soap. Buffer size, message size and all
                // reader quotas are raised to int.MaxValue so that large requests and replies are
                // not rejected by the default limits.
                _serviceHost.AddServiceEndpoint(typeof(WAFServiceNamespace.WAFServiceContract), new BasicHttpBinding
                {
                    MaxBufferSize = int.MaxValue,
                    MaxBufferPoolSize = 2147483647,
                    MaxReceivedMessageSize = 2147483647,
                    ReaderQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxArrayLength = int.MaxValue,
                        MaxBytesPerRead = int.MaxValue,
                        MaxDepth = int.MaxValue,
                        MaxNameTableCharCount = int.MaxValue,
                        MaxStringContentLength = int.MaxValue
                    }
                }, "Soap");
                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: After adding soap service endpoint");

                // Metadata exchange endpoint at baseAddress/Mex, which clients can use to generate
                // proxies.
                var httpBinding = System.ServiceModel.Description.MetadataExchangeBindings.CreateMexHttpBinding();
                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: After creating mex http binding");
                _serviceHost.AddServiceEndpoint(typeof(System.ServiceModel.Description.IMetadataExchange), httpBinding, "Mex");
                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: After adding mex service endpoint");
                // Open must come after every behavior and endpoint is added, because a
                // ServiceHost's description can't be changed once it is opened. It throws here if,
                // for example, the address is already in use.
                _serviceHost.Open();
                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: After open/start service host");
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so OnStart returns normally and the service keeps
                // running without an open host.
                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStart: exception message:  " + ex.Message);

                string sourceName = "novaPDF Server";
                //Write in the event log if the service throws an exception on start
                System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog(sourceName);
                // Creating an event source needs administrative rights, so any failure is ignored
                // and the write below is still attempted.
                try
                {
                    if (!System.Diagnostics.EventLog.SourceExists(sourceName))
                    {
                        // Registers the source in a log that has the same name as the source.
                        System.Diagnostics.EventLog.CreateEventSource(sourceName, sourceName);
                    }
                }
                catch
                {
                }
                eventLog.Source = sourceName;
                eventLog.Log = "";
                // Fixed event id used for this startup error entry.
                int eventId = 235;
                eventLog.WriteEntry("There was an error starting novaPDF Server: " + ex.Message, System.Diagnostics.EventLogEntryType.Error, eventId);
                eventLog.Close();
            }
        }

        /// <summary>
        /// Handler for stopping the service.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // Null when OnStart threw before the host was constructed.
                if (_serviceHost != null)
                {
                    Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStop: Before closing service host");
                    // Close on a host whose Open failed can throw; the catch below logs the error
                    // so that stopping still completes.
                    _serviceHost.Close();
                    Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStop: After closing service host");
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(logRegistryMonitor.LogModules, logRegistryMonitor.ModuleID, logRegistryMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "OnStop: Exception message:" + ex.Message);
            }
        }

        /// <summary>
        /// Disposes the designer container only on explicit disposal, then lets ServiceBase release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called from the constructor. ServiceName is the name the service reports to the service
        /// control manager.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
