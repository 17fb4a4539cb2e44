namespace WAFHost.LogService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LogServiceContractClient : System.ServiceModel.ClientBase<WAFHost.LogService.LogServiceContract>, WAFHost.LogService.LogServiceContract {
        
        public LogServiceContractClient() {
        }
        
        public LogServiceContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LogServiceContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LogServiceContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LogServiceContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void LogEntry(ServiceClient.LogService.Entry entry) {
            base.Channel.LogEntry(entry);
        }
        
        public void DeleteLogEntries() {
            base.Channel.DeleteLogEntries();
        }
        
        public ServiceClient.LogService.Entry[] GetLogEntries(ServiceClient.LogService.QueryFilter filter) {
            return base.Channel.GetLogEntries(filter);
        }

        public void ShutDown() {
            base.Channel.ShutDown();
        }
    }
}
