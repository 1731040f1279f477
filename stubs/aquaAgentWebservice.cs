// Stand-in for the generated client of the process-engine server's web service. That server
// commands the agents and can't be had here, so this class does the server's side of each call
// itself, on plain files under the folder that Url names, where a run can be looked at afterwards:
//   agents/<agent code>.txt                 the last keep-alive: time and status
//   queue/*.ps1                             scripts waiting to be handed to a PowerShell agent
//   executions/<id>/script.ps1              the script handed out as execution <id>
//   executions/<id>/log.txt, status.txt     its log messages and the last status sent
//   executions/<id>/attributes.xml          its data attributes
//   executions/<id>/attachments/<name>      its attachments
//   screenshots/<name>                      uploaded screenshots
//   scriptfiles/<name>                      files attached to process elements
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace aqua.ProcessEngine.WebServiceProxy
{
    /// <summary>
    /// One script execution handed to a PowerShell agent
    /// </summary>
    public class ShellExecutionWeb
    {
        public int ProcessElementExecutionId { get; set; }
        public String Script { get; set; }
    }

    public class aquaAgentWebservice
    {
        /// <summary>
        /// The server's folder
        /// </summary>
        public String Url { get; set; }

        private static readonly object _Lock = new object();
        private static readonly XmlSerializer _AttributeSerializer = new XmlSerializer(typeof(ExecutionDataAttribute[]));

        public void KeepAlive(String _agentCode, String _status)
        {
            WriteFile(Path.Combine(Url, "agents", _agentCode + ".txt"), Encoding.UTF8.GetBytes(String.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, _status)));
        }

        /// <summary>
        /// Takes the first script of queue/ by name as a new execution; null when there is none
        /// </summary>
        public ShellExecutionWeb GetNextShellExecution(String _agentCode)
        {
            lock (_Lock)
            {
                String _queue = Path.Combine(Url, "queue");
                String _next = Directory.Exists(_queue) ? Directory.GetFiles(_queue, "*.ps1").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
                if (_next == null)
                    return null;
                String _executions = Path.Combine(Url, "executions");
                int _id = 1 + (Directory.Exists(_executions) ? Directory.GetDirectories(_executions).Select(d => { int n; return int.TryParse(Path.GetFileName(d), out n) ? n : 0; }).DefaultIfEmpty(0).Max() : 0);
                String _script = Path.Combine(ExecutionDir(_id), "script.ps1");
                Directory.CreateDirectory(ExecutionDir(_id));
                File.Move(_next, _script);
                return new ShellExecutionWeb { ProcessElementExecutionId = _id, Script = File.ReadAllText(_script) };
            }
        }

        public void SendUpdateShellNoResponse(String _agentCode, ShellProcessElementStatusUpdateWeb _update)
        {
            String _dir = ExecutionDir(_update.ProcessElementExecutionId);
            lock (_Lock)
            {
                Directory.CreateDirectory(_dir);
                foreach (ExecutionLogMessage _msg in _update.ExecutionLogMessages ?? new ExecutionLogMessage[0])
                {
                    File.AppendAllText(Path.Combine(_dir, "log.txt"), String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}{4}\n", _msg.OccurrenceTime, _msg.Type, _msg.Category, _msg.Message,
                        _msg.ScreenShotCheckSum == null ? "" : "\tscreenshot " + _msg.ScreenShotCheckSum));
                }
                File.WriteAllText(Path.Combine(_dir, "status.txt"), _update.ExecutionStatus.ToString());
            }
        }

        public ExecutionInfo GetExecutionInfoByPEE(String _agentCode, int _peExecutionId)
        {
            String _dir = ExecutionDir(_peExecutionId);
            if (!Directory.Exists(_dir))
                return null;
            ExecutionInfo _info = new ExecutionInfo { ProcessElementExecutionId = _peExecutionId };
            String _status = Path.Combine(_dir, "status.txt");
            if (File.Exists(_status))
                _info.ExecutionStatus = (ProcessElementExecutionStatus)Enum.Parse(typeof(ProcessElementExecutionStatus), File.ReadAllText(_status));
            return _info;
        }

        /// <summary>
        /// Stamps DateModified on each attribute, then adds them to the stored set, or replaces it when _fullSet is true
        /// </summary>
        public void AddExecutionDataAttributes(String _agentCode, int _peExecutionId, ExecutionDataAttribute[] _attributes, bool _fullSet)
        {
            lock (_Lock)
            {
                List<ExecutionDataAttribute> _stored = _fullSet ? new List<ExecutionDataAttribute>() : GetExecutionDataAttributesInTJEByPEE(_agentCode, _peExecutionId).ToList();
                foreach (ExecutionDataAttribute _attribute in _attributes)
                {
                    _attribute.DateModified = DateTime.Now;
                    _stored.Add(_attribute);
                }
                String _path = Path.Combine(ExecutionDir(_peExecutionId), "attributes.xml");
                Directory.CreateDirectory(ExecutionDir(_peExecutionId));
                using (FileStream _file = File.Create(_path))
                {
                    _AttributeSerializer.Serialize(_file, _stored.ToArray());
                }
            }
        }

        public ExecutionDataAttribute[] GetExecutionDataAttributesInTJEByPEE(String _agentCode, int _peExecutionId)
        {
            String _path = Path.Combine(ExecutionDir(_peExecutionId), "attributes.xml");
            lock (_Lock)
            {
                if (!File.Exists(_path))
                    return new ExecutionDataAttribute[0];
                using (FileStream _file = File.OpenRead(_path))
                {
                    return (ExecutionDataAttribute[])_AttributeSerializer.Deserialize(_file);
                }
            }
        }

        public void AddExecutionAttachment(String _agentCode, int _peExecutionId, HostedFile _hostedFile)
        {
            WriteFile(Path.Combine(ExecutionDir(_peExecutionId), "attachments", _hostedFile.FileName), _hostedFile.Data);
        }

        public void UploadScreenShot(String _agentCode, String _fileName, byte[] _content)
        {
            WriteFile(Path.Combine(Url, "screenshots", _fileName), _content);
        }

        /// <summary>
        /// The files in scriptfiles/ that the infos name; a name with no file is left out
        /// </summary>
        public AttachedScriptFileWeb[] GetAttachedScriptFileForInfo(String _agentCode, AttachedScriptFileInfoWeb[] _infos)
        {
            return _infos.Select(i => Path.Combine(Url, "scriptfiles", i.FileName)).Where(File.Exists)
                .Select(p => new AttachedScriptFileWeb { FileName = Path.GetFileName(p), Data = File.ReadAllBytes(p) }).ToArray();
        }

        private String ExecutionDir(int _peExecutionId)
        {
            return Path.Combine(Url, "executions", _peExecutionId.ToString());
        }

        private static void WriteFile(String _path, byte[] _content)
        {
            lock (_Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllBytes(_path, _content);
            }
        }
    }
}
