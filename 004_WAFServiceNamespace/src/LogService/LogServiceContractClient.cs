namespace WAFServiceNamespace.LogService
{
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using ServiceClient.LogService;

    [DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LogServiceContractClient : System.ServiceModel.ClientBase<LogServiceContract>, LogServiceContract
    {

        public LogServiceContractClient()
        {
        }
        public LogServiceContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        public LogServiceContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public LogServiceContractClient(string endpointConfigurationName, EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public LogServiceContractClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        public void LogEntry(ServiceClient.LogService.Entry entry)
        {
            this.Channel.LogEntry(entry);
        }

        public void DeleteLogEntries()
        {
            this.Channel.DeleteLogEntries();
        }

        public ServiceClient.LogService.Entry[] GetLogEntries(QueryFilter filter)
        {
            return this.Channel.GetLogEntries(filter);
        }

        public void ShutDown()
        {
            this.Channel.ShutDown();
        }
    }
}
