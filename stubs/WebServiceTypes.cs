// Stand-in: the data types of the generated client of the process-engine server's web service,
// with only the members that the agents set and read. See aquaAgentWebservice.cs.
using System;

namespace aqua.ProcessEngine.WebServiceProxy
{
    public enum ProcessElementExecutionStatus { Running, Passed, Failed, Aborted }

    public enum ExecutionLogMessageType { Info, Error }

    public enum ExecutionDataAttributeType { String, Integer, Float }

    public class ExecutionLogMessage
    {
        public String Message { get; set; }
        public DateTime OccurrenceTime { get; set; }
        public ExecutionLogMessageType Type { get; set; }
        public String Category { get; set; }
        public String ScreenShotCheckSum { get; set; }
    }

    public class ShellProcessElementStatusUpdateWeb
    {
        public int ProcessElementExecutionId { get; set; }
        public ProcessElementExecutionStatus ExecutionStatus { get; set; }
        public ExecutionLogMessage[] ExecutionLogMessages { get; set; }
    }

    public class ExecutionInfo
    {
        public int ProcessElementExecutionId { get; set; }
        public ProcessElementExecutionStatus ExecutionStatus { get; set; }
    }

    public class ExecutionDataAttribute
    {
        public String AttrName { get; set; }
        public ExecutionDataAttributeType AttrType { get; set; }
        public String AttrValue { get; set; }
        public DateTime DateModified { get; set; }
    }

    public class HostedFile
    {
        public int Id { get; set; }
        public byte[] Data { get; set; }
        public long FileSize { get; set; }
        public String FileName { get; set; }
        public String FileExtension { get; set; }
        public DateTime FileDate { get; set; }
    }

    public class AttachedScriptFileInfoWeb
    {
        public String FileName { get; set; }
    }

    public class AttachedScriptFileWeb
    {
        public String FileName { get; set; }
        public byte[] Data { get; set; }
    }
}
