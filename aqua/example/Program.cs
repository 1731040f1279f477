/*
 * Runs one pass through the callback helper with everything kept in one folder, taken from the
 * first argument. The web service object's Url is set to that folder's path. The program writes a
 * small PNG there, sends two log messages and stores three typed execution attributes, then reads
 * them back. It then attaches the PNG, fetches a script file and the execution info, and finally
 * builds four work folders and runs maintenance over them. Each file is written to disk before the
 * call that names it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

using aqua.ProcessEngine.CommonLib;
using aqua.ProcessEngine.WebServiceProxy;
using NetAgentsCommonLib;

namespace aquaExample
{
    /// <summary>
    /// Uses the shared library for one execution against the server stand-in's folder (first argument)
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            // With no argument the folder is example-server relative to the current directory, and
            // GetFullPath turns it into an absolute path before it becomes the Url.
            String _folder = Path.GetFullPath(args.Length > 0 ? args[0] : "example-server");
            aquaAgentWebservice _webService = new aquaAgentWebservice { Url = _folder };
            AquaShellCallbackHelper _helper = new AquaShellCallbackHelper("EXAMPLE", _webService, 1);

            String _screenshot = Path.Combine(_folder, "shot.png");
            // The folder must exist before the bitmap is saved into it.
            Directory.CreateDirectory(_folder);
            // A 16 by 16 image with one red pixel at (3, 3), disposed as soon as it has been
            // written as shot.png.
            using (Bitmap _bitmap = new Bitmap(16, 16))
            {
                _bitmap.SetPixel(3, 3, Color.Red);
                _bitmap.Save(_screenshot, ImageFormat.Png);
            }
            _helper.SendMessage("Hello from the example", ExecutionLogMessageType.Info, "Example");
            _helper.SendMessageWithScreenshot("A message with a screenshot", _screenshot, ExecutionLogMessageType.Info, "Example");

            // Three attributes of different kinds (string, integer, float) are stored, so the loop
            // below prints one line for each with its AttrType.
            _helper.AddExecutionDataString("Customer", "ACME");
            _helper.AddExecutionDataInteger("Count", 42);
            _helper.AddExecutionDataFloat("Ratio", 1.5f);
            foreach (ExecutionDataAttribute _attribute in _helper.GetAllExecutionAttributesInExecution())
                Console.WriteLine("attribute {0} ({1}) = {2}", _attribute.AttrName, _attribute.AttrType, _attribute.AttrValue);
            Console.WriteLine("attribute by name Count: {0}", _helper.GetExecutionAttributeInExecution("Count").AttrValue);
            Console.WriteLine("value of Ratio: {0}", _helper.GetExecutionAttributeValueInExecution("Ratio"));

            _helper.AddExecutionAttachment(_screenshot);
            Directory.CreateDirectory(Path.Combine(_folder, "scriptfiles"));
            // helper.ps1 is written under scriptfiles in the same folder before
            // GetAttachedFileForInfo is asked for it by file name alone.
            File.WriteAllText(Path.Combine(_folder, "scriptfiles", "helper.ps1"), "Write-Output 'attached'");
            AttachedScriptFileWeb _scriptFile = _helper.GetAttachedFileForInfo(new AttachedScriptFileInfoWeb { FileName = "helper.ps1" });
            Console.WriteLine("script file {0}: {1} bytes", _scriptFile.FileName, _scriptFile.Data.Length);
            ExecutionInfo _info = _helper.GetExecutionInfo();
            Console.WriteLine("execution {0}: {1}", _info.ProcessElementExecutionId, _info.ExecutionStatus);

            String _workDir = Path.Combine(_folder, "work");
            // old, cache and keep get a last write time three days back while young keeps the
            // current time, so only young is newer than the one-day span given to WorkDirManager.
            foreach (String _name in new[] { "old", "young", "cache", "keep" })
            {
                Directory.CreateDirectory(Path.Combine(_workDir, _name));
                if (_name != "young")
                    Directory.SetLastWriteTime(Path.Combine(_workDir, _name), DateTime.Now.AddDays(-3));
            }
            WorkDirManager _manager = new WorkDirManager(_workDir, TimeSpan.FromDays(1));
            // The handler sets ShouldDelete to true for every folder except keep, so keep is held
            // back whatever its age.
            _manager.ShouldDeleteFolder += (sender, e) => e.ShouldDelete = Path.GetFileName(e.FolderPath) != "keep";
            _manager.TryMaintenance();
            // Lists the folder names still present, sorted by name.
            Console.WriteLine("work folders left: {0}", String.Join(", ", Directory.GetDirectories(_workDir).Select(Path.GetFileName).OrderBy(n => n)));
        }
    }
}
