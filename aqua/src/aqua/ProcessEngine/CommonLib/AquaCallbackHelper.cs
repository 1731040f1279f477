using System;
using System.Linq;
using System.IO;

using aqua.ProcessEngine.WebServiceProxy;

namespace aqua.ProcessEngine.CommonLib
{
    /// <summary>
    /// Wraps the web service calls for one process element execution, always sending _AgentCode and
    /// _PEExecutionId with each call.
    /// </summary>
    public class AquaCallbackHelper
    {
        /// <summary>
        /// Уеб услугата на AQUA
        /// </summary>
        protected aquaAgentWebservice _WebService;

        /// <summary>
        /// Наименованието на агента
        /// </summary>
        protected String _AgentCode;

        protected int _PEExecutionId;

        /// <summary>
        /// DelphinShell - ще искаме ли изпълнението да спре?
        /// </summary>
        protected bool _StopRequest;
        public bool StopRequest
        {
            get { return _StopRequest; }
            set { _StopRequest = value; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_agentCode">Наименованието на агента</param>
        /// <param name="_webService">Иниацилизиран обект който посочва услугатa на AQUA</param>
        /// <param name="_peexecutionId">ExecutionID</param>
        public AquaCallbackHelper(String _agentCode, aquaAgentWebservice _webService, int _peexecutionId)
        {
            this._AgentCode = _agentCode;
            this._WebService = _webService;
            this._PEExecutionId = _peexecutionId;
        }

        /// <summary>
        /// Изтегляме до работната директория на агента файл прикачен към процес елемент от AQUA. 
        /// Виж също <seealso cref="aquaAgentWebservice.GetAttachedScriptFileForInfo"/>
        /// </summary>
        public AttachedScriptFileWeb[] GetAttachedFilesForInfo(AttachedScriptFileInfoWeb[] _infos)
        {
            return _WebService.GetAttachedScriptFileForInfo(_AgentCode, _infos);
        }

        /// <summary>
        /// Изтегляме до работната директория на файл - метаданни за който са зададени с променливата [_info]
        /// </summary>
        public AttachedScriptFileWeb GetAttachedFileForInfo(AttachedScriptFileInfoWeb _info)
        {
            AttachedScriptFileWeb[] _scriptFiles = GetAttachedFilesForInfo(new AttachedScriptFileInfoWeb[] { _info });
            // A missing or unexpected reply returns null; more than one file counts as a failure,
            // not the first match.
            if (_scriptFiles == null || _scriptFiles.Length != 1)
                return null;
            return _scriptFiles.First();
        }


        /// <summary>
        /// Тази функция е много подобна на <seealso cref="aquaAgentWebservice.UploadExecutionScreenShot(string, int, string)"/>. 
        /// Функцията в края всъщност извиква това. 
        /// Но използвайки този метод, прикаченият файл ще изглева като стандартен прикачен файл на процес елемент.
        /// </summary>
        public void AddExecutionAttachment(HostedFile _hostedFile)
        {
            _WebService.AddExecutionAttachment(_AgentCode, _PEExecutionId, _hostedFile);
        }

        public void AddExecutionAttachment(Byte[] _content, String _fileName, String _fileExtension)
        {
            HostedFile _hostedFile = new HostedFile();
            _hostedFile.Id = 0;
            _hostedFile.Data = _content;
            // FileSize is taken from the array, so a null _content throws here before anything is
            // sent.
            _hostedFile.FileSize = _content.Length;
            _hostedFile.FileName = _fileName;
            _hostedFile.FileExtension = _fileExtension;
            _hostedFile.FileDate = DateTime.Now;
            AddExecutionAttachment(_hostedFile);
        }

        /// <summary>
        /// Добавя файл като прикачен към изпълнението
        /// </summary>
        public void AddExecutionAttachment(String _path)
        {
            FileInfo _fi = new FileInfo(_path);
            Byte[] _content = File.ReadAllBytes(_path);
            // FileInfo.Extension keeps the leading dot, for example ".png" for "shot.png".
            AddExecutionAttachment(_content, _fi.Name, _fi.Extension);
        }

        /// <summary>
        /// Тази функция добавя информация за достъпните атрибути в базата данни в същинското време на изпълнение
        /// Виж повече информация за същийн метод в [aquaAgentWebservice]
        /// </summary>
        public void AddExecutionData(ExecutionDataAttribute[] attributes, bool fullSet)
        {
            _WebService.AddExecutionDataAttributes(_AgentCode, _PEExecutionId, attributes, fullSet);
        }

        /// <summary>
        /// Добавя атрибут от тип Текст в базата данни, асоциран с текущото същинско време на изпълнение
        /// </summary>
        /// <param name="name">Име на атрибута</param>
        /// <param name="value">Стойност на атрибута</param>
        public void AddExecutionDataString(String name, String value)
        {
            ExecutionDataAttribute _executionDataAttribute = new ExecutionDataAttribute();
            // Names are trimmed, so the getters below also trim the name they search for; a null
            // name throws.
            _executionDataAttribute.AttrName = name.Trim();
            _executionDataAttribute.AttrType = ExecutionDataAttributeType.String;
            _executionDataAttribute.AttrValue = value;
            // fullSet is false, so only this attribute is added and the others stored for the
            // execution are left as they are.
            AddExecutionData(new ExecutionDataAttribute[] { _executionDataAttribute }, false);
        }

        /// <summary>
        /// Добавя атрибут от тип цяло число в базата данни, асоциран с текущото същинско време на изпълнение
        /// </summary>
        /// <param name="name">Име на атрибута</param>
        /// <param name="value">Стойност на атрибута</param>
        public void AddExecutionDataInteger(String name, int value)
        {
            ExecutionDataAttribute _executionDataAttribute = new ExecutionDataAttribute();
            _executionDataAttribute.AttrName = name.Trim();
            _executionDataAttribute.AttrType = ExecutionDataAttributeType.Integer;
            // The invariant culture keeps the stored text the same on every agent locale, for
            // example -1234 and not a localised form.
            _executionDataAttribute.AttrValue = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", value);
            AddExecutionData(new ExecutionDataAttribute[] { _executionDataAttribute }, false);
        }

        /// <summary>
        /// Добавя атрибут от тип десетично число в базата данни, асоциран с текущото същинско време на изпълнение
        /// </summary>
        /// <param name="name">Име на атрибута</param>
        /// <param name="value">Стойност на атрибута</param>
        public void AddExecutionDataFloat(String name, float value)
        {
            ExecutionDataAttribute _executionDataAttribute = new ExecutionDataAttribute();
            _executionDataAttribute.AttrName = name.Trim();
            _executionDataAttribute.AttrType = ExecutionDataAttributeType.Float;
            // The invariant culture always writes a dot as the decimal separator, for example 1.5
            // and never 1,5.
            _executionDataAttribute.AttrValue = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", value);
            AddExecutionData(new ExecutionDataAttribute[] { _executionDataAttribute }, false);
        }

        /// <summary>
        /// Връща информация за всички атрибути (без да връща съдържанието им) на Execution
        /// </summary>
        public ExecutionDataAttribute[] GetAllExecutionAttributesInExecution()
        {
            return _WebService.GetExecutionDataAttributesInTJEByPEE(_AgentCode, _PEExecutionId);
        }

        /// <summary>
        /// Връща информация за един атрибут в списъка който е асоцииран в текущото същинско време на изпълнение без да връща съдържанието му
        /// </summary>
        public ExecutionDataAttribute GetExecutionAttributeInExecution(String attributeName)
        {
            // Sorting newest first means that when one name was written more than once, the latest
            // value wins; the result is null when no attribute matches.
            return _WebService.GetExecutionDataAttributesInTJEByPEE(_AgentCode, _PEExecutionId).OrderByDescending(attr => attr.DateModified).FirstOrDefault(attr => attr.AttrName == attributeName.Trim());
        }

        /// <summary>
        /// Връща стойността/съдържанието на един атрибут в списъка който е асоцииран в текущото същинско време на изпълнение
        /// </summary>
        public String GetExecutionAttributeValueInExecution(String attributeName)
        {
            // Same lookup as GetExecutionAttributeInExecution, but it returns only the value, or
            // null when nothing matches.
            ExecutionDataAttribute _attribute = _WebService.GetExecutionDataAttributesInTJEByPEE(_AgentCode, _PEExecutionId).OrderByDescending(attr => attr.DateModified).FirstOrDefault(attr => attr.AttrName == attributeName.Trim());
            if (_attribute == null)
                return null;
            return _attribute.AttrValue;
        }

        /// <summary>
        /// Връща информация за изпълнението
        /// </summary>
        public ExecutionInfo GetExecutionInfo()
        {
            return _WebService.GetExecutionInfoByPEE(_AgentCode, _PEExecutionId);
        }
    }
}
