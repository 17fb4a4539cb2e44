namespace WAFServiceNamespace.LogService {
    using System;
    
    
    /// <summary>
    /// The service contract.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LogService.LogServiceContract")]
    public interface LogServiceContract {
        
        ///<summary>
        ///Log an entry.
        ///</summary>
        ///<param name="entry">the entry to be logged</param>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LogServiceContract/LogEntry", ReplyAction="http://tempuri.org/LogServiceContract/LogEntryResponse")]
        void LogEntry(ServiceClient.LogService.Entry entry);
        
        ///<summary>
        ///Delete the log entries.
        ///</summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LogServiceContract/DeleteLogEntries", ReplyAction="http://tempuri.org/LogServiceContract/DeleteLogEntriesResponse")]
        void DeleteLogEntries();
        
        ///<summary>
        ///Gets the log entries.
        ///</summary>
        ///<param name="filter">the filter</param>
        ///<returns>the filtered log entries</returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LogServiceContract/GetLogEntries", ReplyAction="http://tempuri.org/LogServiceContract/GetLogEntriesResponse")]
        ServiceClient.LogService.Entry[] GetLogEntries(ServiceClient.LogService.QueryFilter filter);
        
        ///<summary>
        ///Shut down the service.
        ///</summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LogServiceContract/ShutDown", ReplyAction="http://tempuri.org/LogServiceContract/ShutDownResponse")]
        void ShutDown();
    }
}
