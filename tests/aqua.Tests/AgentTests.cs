/*
 * Integration tests run the PowerShell agent against a folder that plays its server. Scripts are
 * queued as files under queue, and results are read back from agents/TEST-AGENT.txt and
 * executions/<id>/status.txt and log.txt. RunningAgent hosts the agent's window on an STA thread
 * of its own and reads its controls through Invoke. It can also be created inside a second
 * application domain that uses an altered config. Tests never run in parallel, and each one starts
 * with agent-server and agent-work deleted, because all tests share those folders and the static
 * worker controls.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using aqua.ProcessEngine.PowerShell.Agent.Gui;
using aqua.ProcessEngine.PowerShell.AgentLogic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace aqua.Tests
{
    /// <summary>
    /// The agent with the settings of this project's App.config: the stand-in's folder is agent-server and
    /// the work folder agent-work, both beside the tests
    /// </summary>
    public class AgentTests : IDisposable
    {
        private const String _Server = "agent-server";
        private RunningAgent _Agent;

        public AgentTests()
        {
            foreach (String _dir in new[] { _Server, "agent-work" })
            {
                if (Directory.Exists(_dir))
                    Directory.Delete(_dir, true);
            }
        }

        public void Dispose()
        {
            // Workers are aborted first so no script runs on into the next test, then a window
            // left open by a failed test is closed; Close returns only after the window thread has
            // ended.
            AgentLogicController.ShutDownWorkerThreads(AbortType.Abort);
            if (_Agent != null)
                _Agent.Close();
        }

        [Fact]
        public void StartsSendsKeepalivesAndClosesWhenIdle()
        {
            _Agent = new RunningAgent();

            Assert.Equal("aqua power shell agent - TEST-AGENT", _Agent.Title);
            // Polled because keepalives come on the agent's own interval; the line must end with
            // the Idle status.
            WaitFor(() => _Agent.KeepAliveText.EndsWith(": Keepalive sent, status Idle"));
            Assert.EndsWith(" Idle", File.ReadAllText(Path.Combine(_Server, "agents", "TEST-AGENT.txt")));

            // After the window closes the keepalive file is deleted; if it reappeared within the
            // half second, a keepalive would still have been sent after Close returned.
            _Agent.Close();
            _Agent = null;
            File.Delete(Path.Combine(_Server, "agents", "TEST-AGENT.txt"));
            Thread.Sleep(500);
            Assert.False(File.Exists(Path.Combine(_Server, "agents", "TEST-AGENT.txt")));
        }

        /// <summary>
        /// Each row swaps one line of the test App.config for a bad value: a blank agent code, a
        /// zero keepalive interval, or a non-number for MaxGUILogEntries.
        /// </summary>
        [Theory]
        [InlineData("\"AgentCode\" value=\"TEST-AGENT\"", "\"AgentCode\" value=\" \"")]
        [InlineData("\"KeepAliveInterval\" value=\"00:00:00.2\"", "\"KeepAliveInterval\" value=\"0\"")]
        [InlineData("\"MaxGUILogEntries\" value=\"3\"", "\"MaxGUILogEntries\" value=\"many\"")]
        public void StartWithABadSettingShowsTheErrorAndRunsNoWorker(String _good, String _bad)
        {
            String _config = Path.GetFullPath("bad.config");
            // Only that one substitution is made, so every other setting stays valid and the bad
            // value is the only cause of the error.
            File.WriteAllText(_config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(_good, _bad));
            AppDomainSetup _setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = _config };
            // A new application domain is created because a domain's configuration file is fixed
            // when the domain is created.
            AppDomain _domain = AppDomain.CreateDomain("bad configuration", null, _setup);
            try
            {
                // RunningAgent derives from MarshalByRefObject, so this returns a proxy and every
                // property read runs in the other domain.
                RunningAgent _agent = (RunningAgent)_domain.CreateInstanceAndUnwrap(typeof(RunningAgent).Assembly.FullName, typeof(RunningAgent).FullName);
                Thread.Sleep(500);
                Assert.Equal("Error in Configuration.", _agent.KeepAliveText);
                Assert.Equal(new[] { "Check logs for details." }, _agent.ExecutionLines);
                // The server folder must still be absent, which shows no worker ever contacted it.
                Assert.False(Directory.Exists(_Server));
                _agent.Close();
            }
            finally
            {
                // Unloading in finally removes the domain even when an assertion has failed.
                AppDomain.Unload(_domain);
            }
        }

        [Fact]
        public void KeepaliveLinesReplaceTheStatusAndOthersGoOnTopOfTheTrimmedList()
        {
            using (PowerShellAgentMainForm _form = new PowerShellAgentMainForm())
            {
                // With MaxGUILogEntries at 3 in the config, four lines leave three, newest first:
                // four at the top, two at the bottom, and one dropped.
                foreach (String _msg in new[] { "one", "two", "three", "four" })
                    _form.AddLog(_msg, false);
                // A keepalive line goes to the text box instead of the list, so the list keeps its
                // three entries.
                _form.AddLog("KEEPALIVE failed: no server", true);

                Assert.EndsWith(": KEEPALIVE failed: no server", _form.Controls["_KeepAliveTextBox"].Text);
                String[] _lines = ((ListBox)_form.Controls["_ExecutionListBox"]).Items.Cast<String>().ToArray();
                Assert.Equal(3, _lines.Length);
                Assert.EndsWith(": four", _lines[0]);
                Assert.EndsWith(": two", _lines[2]);
            }
        }

        [Theory]
        [InlineData("Write-Output 'hello'; Write-Output 'world'", "Passed")]
        [InlineData("Write-Output 'hello'; Write-Error 'broken'; exit 3", "Failed")]
        public void RunsQueuedScriptsAndReportsTheirStatus(String _script, String _status)
        {
            // Both scripts are queued before the agent starts; a.ps1 becomes execution 1 and b.ps1
            // execution 2.
            Queue("a.ps1", _script);
            Queue("b.ps1", "Write-Output 'second'");
            _Agent = new RunningAgent();

            WaitFor(() => Status(2) == "Passed");
            Assert.Equal(_status, Status(1));
            String[] _log = File.ReadAllLines(Path.Combine(_Server, "executions", "1", "log.txt"));
            Assert.EndsWith("\tInfo\tPowerShell\thello", _log[0]);
            // Only the passing script writes world and only the failing one writes broken, so each
            // line's presence must match the expected status.
            Assert.Equal(_status == "Passed", _log.Any(l => l.EndsWith("\tInfo\tPowerShell\tworld")));
            Assert.Equal(_status == "Failed", _log.Any(l => l.Contains("\tError\tPowerShell\t") && l.Contains("broken")));
            Assert.Contains(_Agent.ExecutionLines, l => l.EndsWith(": second"));
            Assert.False(PowerShellExecutionWorker.isExecuting());
        }

        [Theory]
        [InlineData(AbortType.Wait, "Passed")]
        [InlineData(AbortType.Abort, "Aborted")]
        [InlineData(AbortType.PauseThenAdd, "Running")]
        public void ShutdownTreatsTheRunningExecutionAsAsked(AbortType _abortType, String _status)
        {
            // The two-second sleep between the outputs keeps the script running while shutdown is
            // requested.
            Queue("long.ps1", "Write-Output 'begin'; Start-Sleep -Seconds 2; Write-Output 'end'");
            _Agent = new RunningAgent();
            // The log file appearing shows execution 1 has started; the agent file must then
            // report Running before shutdown is asked.
            WaitFor(() => File.Exists(Path.Combine(_Server, "executions", "1", "log.txt")));
            Assert.True(PowerShellExecutionWorker.isExecuting());
            WaitFor(() => File.ReadAllText(Path.Combine(_Server, "agents", "TEST-AGENT.txt")).EndsWith(" Running"));

            AgentLogicController.ShutDownWorkerThreads(_abortType);

            // Read right after ShutDownWorkerThreads returns: Wait lets the script reach end and
            // pass, Abort leaves it Aborted, PauseThenAdd leaves it Running without end.
            Assert.Equal(_status, Status(1));
            Assert.Equal(_abortType == AbortType.Wait, File.ReadAllText(Path.Combine(_Server, "executions", "1", "log.txt")).Contains("\tend"));
            if (_abortType == AbortType.PauseThenAdd)
            {
                // A fresh agent picks the paused execution up again and must run it to Passed with
                // the end line written.
                _Agent.Close();
                _Agent = new RunningAgent();
                WaitFor(() => Status(1) == "Passed");
                Assert.Contains("\tend", File.ReadAllText(Path.Combine(_Server, "executions", "1", "log.txt")));
            }
        }

        private static void Queue(String _name, String _script)
        {
            Directory.CreateDirectory(Path.Combine(_Server, "queue"));
            File.WriteAllText(Path.Combine(_Server, "queue", _name), _script);
        }

        private static String Status(int _id)
        {
            String _path = Path.Combine(_Server, "executions", _id.ToString(), "status.txt");
            // Null while the status file does not exist yet, so WaitFor can poll it before the
            // execution has started.
            return File.Exists(_path) ? File.ReadAllText(_path) : null;
        }

        private static void WaitFor(Func<bool> _condition)
        {
            // Polls every 100 ms and fails the test with timed out after 30 seconds.
            DateTime _end = DateTime.Now.AddSeconds(30);
            while (!_condition())
            {
                Assert.True(DateTime.Now < _end, "timed out");
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// The agent as Program.Start joins it, with its window run on a thread of its own. A test can create it
    /// in an application domain whose App.config the test chooses.
    /// </summary>
    public class RunningAgent : MarshalByRefObject
    {
        private PowerShellAgentMainForm _Form;
        private readonly Thread _WindowThread;

        public RunningAgent()
        {
            // The constructor blocks until the form's Load event has fired, so properties can be
            // read as soon as it returns.
            ManualResetEvent _loaded = new ManualResetEvent(false);
            _WindowThread = new Thread(() =>
            {
                // Program.Start runs on the window thread, so the form belongs to the thread that
                // runs its message loop.
                _Form = Program.Start();
                _Form.Load += (sender, e) => _loaded.Set();
                Application.Run(_Form);
            });
            // A Windows Forms message loop needs a single-threaded apartment.
            _WindowThread.SetApartmentState(ApartmentState.STA);
            _WindowThread.Start();
            _loaded.WaitOne();
        }

        public String Title { get { return OnWindow(() => _Form.Text); } }

        public String KeepAliveText { get { return OnWindow(() => _Form.Controls["_KeepAliveTextBox"].Text); } }

        public String[] ExecutionLines { get { return OnWindow(() => ((ListBox)_Form.Controls["_ExecutionListBox"]).Items.Cast<String>().ToArray()); } }

        /// <summary>
        /// Closes the window as a user does, and returns when the program's run has ended
        /// </summary>
        public void Close()
        {
            // The form is closed on its own thread; Application.Run then returns, and Join waits
            // for the thread to finish.
            _Form.Invoke(new Action(_Form.Close));
            _WindowThread.Join();
        }

        private T OnWindow<T>(Func<T> _read)
        {
            // Every read goes through Invoke because controls may only be touched on the thread
            // that created them; Invoke returns object, so the result is cast back to T.
            return (T)_Form.Invoke(_read);
        }
    }
}
