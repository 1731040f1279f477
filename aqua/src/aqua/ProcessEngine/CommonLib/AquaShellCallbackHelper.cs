/*
 * Sends progress log messages for one process element execution to the AQUA web service,
 * optionally with a screenshot. Both methods build a ShellProcessElementStatusUpdateWeb that holds
 * a single ExecutionLogMessage and send it through SendUpdateShellNoResponse. They use the agent
 * code and execution id kept by the base class.
 */
using System;
using aqua.ProcessEngine.WebServiceProxy;
using System.IO;
using aqua.Utils;

namespace aqua.ProcessEngine.CommonLib
{
    /// <summary>
    /// Подобен на [AquaCallbackHelper] с тази разлика че са изнесени методи, които са нужни специално за DelphinShell
    /// </summary>
    public class AquaShellCallbackHelper : AquaCallbackHelper
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public AquaShellCallbackHelper(String _agentCode, aquaAgentWebservice _webService, int _peexecutionId) :
            base(_agentCode, _webService, _peexecutionId)
        {
        }

        /// <summary>
        /// Този метод се изпраща от [DelphinShell] за да изпрати съпровождащо съобщение
        /// </summary>
        public void SendMessage(String _msgText, ExecutionLogMessageType _level, String _category)
        {
            // Each call sends a fresh update that carries just this one message.
            ShellProcessElementStatusUpdateWeb _upd = new ShellProcessElementStatusUpdateWeb();
            _upd.ProcessElementExecutionId = this._PEExecutionId;

            // Every message reports the status as Running, whatever its level.
            _upd.ExecutionStatus = ProcessElementExecutionStatus.Running;

            ExecutionLogMessage _msg = new ExecutionLogMessage();
            _msg.Message = _msgText;
            // The message time is local time, not UTC.
            _msg.OccurrenceTime = System.DateTime.Now;
            _msg.Type = _level;
            _msg.Category = _category;                        

            _upd.ExecutionLogMessages = new ExecutionLogMessage[1];
            _upd.ExecutionLogMessages[0] = _msg;

            _WebService.SendUpdateShellNoResponse(_AgentCode, _upd);
        }

        /// <summary>
        /// Този метод се изпраща от [DelphinShell] за да изпрати съпровождащо съобщение и снимка заедно - [aquaGUIRobotCommon]
        /// </summary>
        public void SendMessageWithScreenshot(String _msgText, String _screenshotFilePath, ExecutionLogMessageType _level, String _category)
        {
            // If the file is missing or unreadable, ReadAllBytes throws, and then nothing is
            // uploaded or sent.
            FileInfo _fi = new FileInfo(_screenshotFilePath);
            byte[] _content = File.ReadAllBytes(_screenshotFilePath);
            // The checksum is taken from the same bytes that are uploaded next, so the message
            // refers to the image only through ScreenShotCheckSum.
            String _checksum = HashUtil.GetIncorrectMD5Hash(_content);

            // Only the bare file name is sent with the content, not the full path, and the upload
            // goes out before the update.
            _WebService.UploadScreenShot(_AgentCode, _fi.Name, _content);

            ShellProcessElementStatusUpdateWeb _upd = new ShellProcessElementStatusUpdateWeb();
            _upd.ProcessElementExecutionId = this._PEExecutionId;

            _upd.ExecutionStatus = ProcessElementExecutionStatus.Running;

            ExecutionLogMessage _msg = new ExecutionLogMessage();
            _msg.ScreenShotCheckSum = _checksum;
            _msg.Message = _msgText;            
            _msg.OccurrenceTime = System.DateTime.Now;
            _msg.Type = _level;
            _msg.Category = _category;            

            _upd.ExecutionLogMessages = new ExecutionLogMessage[1];
            _upd.ExecutionLogMessages[0] = _msg;

            // The update has the same shape as in SendMessage; only ScreenShotCheckSum is added.
            _WebService.SendUpdateShellNoResponse(_AgentCode, _upd);
        }

    }
}
