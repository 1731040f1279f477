using System;
using System.Diagnostics;
using System.IO;
using aqua.ProcessEngine.CommonLib;
using aqua.ProcessEngine.WebServiceProxy;
using NetAgentsCommonLib;

namespace aqua.ProcessEngine.PowerShell.AgentLogic
{
	/// <summary>
	/// Each round, cleans the work folder, takes the next execution for this agent from the server and
	/// runs its script with PowerShell in a work folder of its own
	/// </summary>
	public class PowerShellExecutionWorker : AgentWorkerThread
	{
		private const string	_ScriptName = "script.ps1";

		/// <summary>
		/// In the work folder: the id of the execution paused at shutdown, which runs again at the next start
		/// </summary>
		private const string	_PausedFileName = "paused.txt";

		private static volatile bool	_IsExecuting = false;

		private readonly WorkDirManager	_WorkDirManager;

		/// <summary>
		/// Guards the running process against a shutdown that ends it
		/// </summary>
		private readonly object			_Lock = new object();
		private AbortType				_AbortType = AbortType.Wait;
		private Process					_Process;
		private AquaShellCallbackHelper	_Helper;
		private bool					_Paused;

		public PowerShellExecutionWorker( aquaAgentWebservice _webService, AgentLogicController.AddLogDelegate _addLog )
			: base( "Execution", _webService, _addLog )
		{
			Directory.CreateDirectory( AgentConfiguration.WorkDir );
			_WorkDirManager = new WorkDirManager( AgentConfiguration.WorkDir, AgentConfiguration.MaxWorkDirAge );
		}

		public static bool isExecuting()
		{
			return _IsExecuting;
		}

		protected override TimeSpan Interval
		{
			get { return AgentConfiguration.PollInterval; }
		}

		/// <summary>
		/// Wait lets a running execution finish and report; Abort and PauseThenAdd end it. Returns when
		/// the thread has ended.
		/// </summary>
		public void Stop( AbortType _abortType )
		{
			lock ( _Lock )
			{
				_AbortType = _abortType;
				_StopEvent.Set();
				if ( _Process != null )
				{
					EndProcess();
				}
			}
			Stop();
		}

		private void EndProcess()
		{
			if ( _AbortType != AbortType.Wait )
			{
				_Helper.StopRequest = _AbortType == AbortType.Abort;
				_Paused				= _AbortType == AbortType.PauseThenAdd;
				KillChildren( _Process.Id );
				try
				{
					_Process.Kill();
				}
				catch ( InvalidOperationException )
				{
					// it has ended already
				}
			}
		}

		/// <summary>
		/// Where PowerShell is started through a launcher, as the pwsh of the dotnet tool is, the script
		/// runs in a child process, which must end too. The children are read from /proc where there is one.
		/// </summary>
		private static void KillChildren( int _pid )
		{
			string _children = String.Format( "/proc/{0}/task/{0}/children", _pid );
			if ( File.Exists( _children ) )
			{
				foreach ( string _child in File.ReadAllText( _children ).Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries ) )
				{
					KillChildren( int.Parse( _child ) );
					try
					{
						Process.GetProcessById( int.Parse( _child ) ).Kill();
					}
					catch ( Exception )
					{
						// it has ended already
					}
				}
			}
		}

		protected override void DoRound()
		{
			string _pausedFile = Path.Combine( AgentConfiguration.WorkDir, _PausedFileName );
			if ( AgentConfiguration.ResumeExecutionOnStart && File.Exists( _pausedFile ) )
			{
				int _pausedId = int.Parse( File.ReadAllText( _pausedFile ) );
				File.Delete( _pausedFile );
				_AddLog( "Resuming execution " + _pausedId, true );
				Execute( _pausedId );
			}
			_WorkDirManager.TryMaintenance();
			ShellExecutionWeb _next;
			while ( !_StopEvent.WaitOne( 0 ) && ( _next = _WebService.GetNextShellExecution( AgentConfiguration.AgentCode ) ) != null )
			{
				string _folder = Path.Combine( AgentConfiguration.WorkDir, _next.ProcessElementExecutionId.ToString() );
				Directory.CreateDirectory( _folder );
				File.WriteAllText( Path.Combine( _folder, _ScriptName ), _next.Script );
				Execute( _next.ProcessElementExecutionId );
			}
		}

		private void Execute( int _id )
		{
			AquaShellCallbackHelper _helper = new AquaShellCallbackHelper( AgentConfiguration.AgentCode, _WebService, _id );
			Process _process = new Process();
			_process.StartInfo = new ProcessStartInfo( AgentConfiguration.PowerShellExecutable, "-NoProfile -NonInteractive -ExecutionPolicy Bypass -File " + _ScriptName );
			_process.StartInfo.WorkingDirectory			= Path.Combine( AgentConfiguration.WorkDir, _id.ToString() );
			_process.StartInfo.UseShellExecute			= false;
			_process.StartInfo.CreateNoWindow			= true;
			_process.StartInfo.RedirectStandardOutput	= true;
			_process.StartInfo.RedirectStandardError	= true;
			// plain text for the server's log, with no colour codes
			_process.StartInfo.EnvironmentVariables[ "NO_COLOR" ] = "1";
			_process.OutputDataReceived += ( sender, e ) => Report( _helper, e.Data, ExecutionLogMessageType.Info );
			_process.ErrorDataReceived	+= ( sender, e ) => Report( _helper, e.Data, ExecutionLogMessageType.Error );

			_IsExecuting = true;
			AquaAgentExecutionStatusIndicator.UpdateExecutionStatus( AgentExecutionStatus.Running );
			_AddLog( "Execution " + _id + " started", true );
			try
			{
				lock ( _Lock )
				{
					_process.Start();
					_Process = _process;
					_Helper	 = _helper;
					_Paused	 = false;
					if ( _StopEvent.WaitOne( 0 ) )
					{
						EndProcess();
					}
				}
				_process.BeginOutputReadLine();
				_process.BeginErrorReadLine();
				_process.WaitForExit();
				lock ( _Lock )
				{
					_Process = null;
				}
				if ( _Paused )
				{
					File.WriteAllText( Path.Combine( AgentConfiguration.WorkDir, _PausedFileName ), _id.ToString() );
					_AddLog( "Execution " + _id + " paused, it runs again at the next start", true );
				}
				else if ( _helper.StopRequest )
				{
					SendFinalStatus( _id, ProcessElementExecutionStatus.Aborted, "Execution " + _id + " aborted" );
				}
				else
				{
					SendFinalStatus( _id, _process.ExitCode == 0 ? ProcessElementExecutionStatus.Passed : ProcessElementExecutionStatus.Failed,
						String.Format( "Execution {0} ended with exit code {1}", _id, _process.ExitCode ) );
				}
			}
			catch ( Exception _ex )
			{
				SendFinalStatus( _id, ProcessElementExecutionStatus.Failed, String.Format( "Execution {0} failed: {1}", _id, _ex.Message ) );
			}
			finally
			{
				_process.Dispose();
				AquaAgentExecutionStatusIndicator.UpdateExecutionStatus( AgentExecutionStatus.Idle );
				_IsExecuting = false;
			}
		}

		/// <summary>
		/// A line of the script's output goes to the server and to the window
		/// </summary>
		private void Report( AquaShellCallbackHelper _helper, string _line, ExecutionLogMessageType _type )
		{
			if ( _line != null )
			{
				lock ( _helper )
				{
					_helper.SendMessage( _line, _type, "PowerShell" );
					_AddLog( _line, _type == ExecutionLogMessageType.Error );
				}
			}
		}

		private void SendFinalStatus( int _id, ProcessElementExecutionStatus _status, string _text )
		{
			ExecutionLogMessage _msg = new ExecutionLogMessage();
			_msg.Message		= _text;
			_msg.OccurrenceTime = DateTime.Now;
			_msg.Type			= _status == ProcessElementExecutionStatus.Passed ? ExecutionLogMessageType.Info : ExecutionLogMessageType.Error;
			_msg.Category		= "Agent";

			ShellProcessElementStatusUpdateWeb _upd = new ShellProcessElementStatusUpdateWeb();
			_upd.ProcessElementExecutionId	= _id;
			_upd.ExecutionStatus			= _status;
			_upd.ExecutionLogMessages		= new ExecutionLogMessage[] { _msg };
			_WebService.SendUpdateShellNoResponse( AgentConfiguration.AgentCode, _upd );
			_AddLog( _text + ": " + _status, _status != ProcessElementExecutionStatus.Passed );
		}
	}
}
