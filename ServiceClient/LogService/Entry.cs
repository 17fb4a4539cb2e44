using System;
using System.Runtime.Serialization;

namespace ServiceClient.LogService
{
    /// <summary>One line of the log service (LogServiceContract.LogEntry / GetLogEntries).</summary>
    [DataContract]
    public class Entry
    {
        [DataMember] public DateTime Time { get; set; }
        [DataMember] public int ModuleID { get; set; }
        [DataMember] public string File { get; set; }
        [DataMember] public int Line { get; set; }
        [DataMember] public string Level { get; set; }
        [DataMember] public string Message { get; set; }
    }

    /// <summary>What GetLogEntries returns: entries of one module and level in a time range.</summary>
    [DataContract]
    public class QueryFilter
    {
        [DataMember] public DateTime From { get; set; }
        [DataMember] public DateTime To { get; set; }
        [DataMember] public int ModuleID { get; set; }
        [DataMember] public string Level { get; set; }
    }
}
