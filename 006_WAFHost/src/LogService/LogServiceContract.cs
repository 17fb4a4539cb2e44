namespace WAFHost.LogService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LogService.LogServiceContract")]
    public interface LogServiceContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LogServiceContract/LogEntry", ReplyAction="http://tempuri.org/LogServiceContract/LogEntryResponse")]
        void LogEntry(ServiceClient.LogService.Entry entry);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LogServiceContract/DeleteLogEntries", ReplyAction="http://tempuri.org/LogServiceContract/DeleteLogEntriesResponse")]
        void DeleteLogEntries();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LogServiceContract/GetLogEntries", ReplyAction="http://tempuri.org/LogServiceContract/GetLogEntriesResponse")]
        ServiceClient.LogService.Entry[] GetLogEntries(ServiceClient.LogService.QueryFilter filter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LogServiceContract/ShutDown", ReplyAction="http://tempuri.org/LogServiceContract/ShutDownResponse")]
        void ShutDown();
    }
}
