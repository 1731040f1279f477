/*
 * Drives AquaShellCallbackHelper and WorkDirManager against the file-backed aquaAgentWebservice,
 * then reads back the files it wrote; it also checks DateTimeUtils and HashUtil. xUnit builds a
 * new instance for each test, so each test gets its own temp folder and a helper bound to
 * execution 7 of agent AGENT. Dispose removes that folder afterwards. Asserted paths such as
 * executions/7/log.txt follow the stub's folder layout, so changing that layout or the execution
 * id means changing these asserts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using aqua.ProcessEngine.CommonLib;
using aqua.ProcessEngine.WebServiceProxy;
using aqua.Utils;
using NetAgentsCommonLib;
using Xunit;

namespace aqua.Tests
{
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form keeps repeated or parallel runs out of each other's folders. The
        /// folder is not created here. Tests that put files into it first create it, and the others
        /// rely on the stub creating folders as it writes.
        /// </summary>
        private readonly String _Folder = Path.Combine(Path.GetTempPath(), "aqua-tests-" + Guid.NewGuid().ToString("N"));
        private readonly AquaShellCallbackHelper _Helper;

        public LibraryTests()
        {
            _Helper = new AquaShellCallbackHelper("AGENT", new aquaAgentWebservice { Url = _Folder }, 7);
        }

        /// <summary>
        /// A test may never have caused the folder to exist, hence the check. The recursive delete
        /// takes everything the stub wrote.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(_Folder))
                Directory.Delete(_Folder, true);
        }

        [Fact]
        public void MessagesAndScreenshotReachTheServer()
        {
            Directory.CreateDirectory(_Folder);
            String _shot = Path.Combine(_Folder, "shot.png");
            File.WriteAllBytes(_shot, Encoding.ASCII.GetBytes("picture"));

            _Helper.SendMessage("first", ExecutionLogMessageType.Info, "cat");
            _Helper.SendMessageWithScreenshot("second", _shot, ExecutionLogMessageType.Error, "cat");

            // The stub writes one log line per message: timestamp, type, category, message, and
            // for a screenshot a tab, "screenshot" and the checksum. EndsWith skips the timestamp,
            // and the count of 2 shows that each send wrote exactly one message.
            String[] _log = File.ReadAllLines(Path.Combine(_Folder, "executions", "7", "log.txt"));
            Assert.Equal(2, _log.Length);
            Assert.EndsWith("\tInfo\tcat\tfirst", _log[0]);
            Assert.EndsWith("\tError\tcat\tsecond\tscreenshot " + HashUtil.GetIncorrectMD5Hash(File.ReadAllBytes(_shot)), _log[1]);
            Assert.Equal("picture", File.ReadAllText(Path.Combine(_Folder, "screenshots", "shot.png")));
            // The stub reads the status from status.txt, which each update rewrites. After only
            // messages have been sent, Running is expected.
            Assert.Equal(ProcessElementExecutionStatus.Running, _Helper.GetExecutionInfo().ExecutionStatus);
        }

        [Fact]
        public void DataAttributesAreReadBackAndTheLatestWins()
        {
            // The test expects " Customer " to come back as "Customer" and a lookup of "Count " to
            // find Count, so names are matched trimmed.
            _Helper.AddExecutionDataString(" Customer ", "ACME");
            _Helper.AddExecutionDataInteger("Count", -1234);
            _Helper.AddExecutionDataFloat("Ratio", 1.5f);
            _Helper.AddExecutionDataString("Customer", "Other");

            // The full list keeps both Customer entries in the order they were added, while a
            // single lookup gives the later value, "Other".
            Assert.Equal(new[] { "Customer", "Count", "Ratio", "Customer" }, _Helper.GetAllExecutionAttributesInExecution().Select(a => a.AttrName));
            Assert.Equal(ExecutionDataAttributeType.Integer, _Helper.GetExecutionAttributeInExecution("Count ").AttrType);
            Assert.Equal("-1234", _Helper.GetExecutionAttributeValueInExecution("Count"));
            Assert.Equal("1.5", _Helper.GetExecutionAttributeValueInExecution("Ratio"));
            Assert.Equal("Other", _Helper.GetExecutionAttributeValueInExecution("Customer"));
            // A name that was never added gives null for both the attribute and its value.
            Assert.Null(_Helper.GetExecutionAttributeInExecution("Missing"));
            Assert.Null(_Helper.GetExecutionAttributeValueInExecution("Missing"));
        }

        [Fact]
        public void AttachmentsAndScriptFilesAreExchanged()
        {
            Directory.CreateDirectory(Path.Combine(_Folder, "scriptfiles"));
            File.WriteAllText(Path.Combine(_Folder, "scriptfiles", "lib.ps1"), "Write-Output 1");
            String _report = Path.Combine(_Folder, "report.txt");
            File.WriteAllText(_report, "result");

            _Helper.AddExecutionAttachment(_report);

            Assert.Equal("result", File.ReadAllText(Path.Combine(_Folder, "executions", "7", "attachments", "report.txt")));
            Assert.Equal("Write-Output 1", Encoding.UTF8.GetString(_Helper.GetAttachedFileForInfo(new AttachedScriptFileInfoWeb { FileName = "lib.ps1" }).Data));
            // A file name with no file in scriptfiles/ gives null, since the stub leaves that name
            // out of its result.
            Assert.Null(_Helper.GetAttachedFileForInfo(new AttachedScriptFileInfoWeb { FileName = "none.ps1" }));
            Assert.Equal(7, _Helper.GetExecutionInfo().ProcessElementExecutionId);
        }

        [Fact]
        public void MaintenanceDeletesOnlyOldWorkFolders()
        {
            // Every folder but "young" is dated two days back, so "young" is the only one under a
            // day old.
            foreach (String _name in new[] { "old", "young", "cache", "vetoed" })
            {
                Directory.CreateDirectory(Path.Combine(_Folder, _name));
                if (_name != "young")
                    Directory.SetLastWriteTime(Path.Combine(_Folder, _name), DateTime.Now.AddDays(-2));
            }
            // A maximum age of zero keeps every folder, so all four remain.
            new WorkDirManager(_Folder, TimeSpan.Zero).TryMaintenance();
            Assert.Equal(4, Directory.GetDirectories(_Folder).Length);

            // With a one-day limit, only "old" is expected to go. "young" is too new, the handler
            // refuses "vetoed", and "cache" is expected to stay although it is two days old.
            WorkDirManager _manager = new WorkDirManager(_Folder, TimeSpan.FromDays(1));
            _manager.ShouldDeleteFolder += (sender, e) => e.ShouldDelete = !e.FolderPath.EndsWith("vetoed");
            _manager.TryMaintenance();
            Assert.Equal(new[] { "cache", "vetoed", "young" }, Directory.GetDirectories(_Folder).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void DurationsAndChecksumsUseTheServersForm()
        {
            // 1 day, 2 h, 3 min, 4 s gives "1d 02:03:04"; under a day, the day part is left out.
            Assert.Equal("1d 02:03:04", DateTimeUtils.FormatAsDuration(new TimeSpan(1, 2, 3, 4)));
            Assert.Equal("02:03:04", DateTimeUtils.FormatAsDuration(new TimeSpan(0, 2, 3, 4)));
            // MD5 of no bytes is d41d8cd98f00b204e9800998ecf8427e: each byte without zero padding
            Assert.Equal("d41d8cd98f0b24e980998ecf8427e", HashUtil.GetIncorrectMD5Hash(new byte[0]));
        }
    }
}
