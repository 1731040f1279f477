using System;
using System.Threading;
using aqua.ProcessEngine.WebServiceProxy;
using log4net;

namespace aqua.ProcessEngine.PowerShell.AgentLogic
{
	/// <summary>
	/// A worker thread that does a round of its work every interval until it is stopped. A round that
	/// fails is logged, shown in the window, and the next round comes as usual.
	/// </summary>
	public abstract class AgentWorkerThread
	{
		protected readonly aquaAgentWebservice					_WebService;
		protected readonly AgentLogicController.AddLogDelegate	_AddLog;
		protected readonly ManualResetEvent						_StopEvent = new ManualResetEvent( false );
		private readonly string									_Name;
		private Thread											_Thread;

		private static readonly ILog _Log = LogManager.GetLogger( typeof( AgentWorkerThread ) );

		protected AgentWorkerThread( string _name, aquaAgentWebservice _webService, AgentLogicController.AddLogDelegate _addLog )
		{
			this._Name		 = _name;
			this._WebService = _webService;
			this._AddLog	 = _addLog;
		}

		protected abstract TimeSpan Interval { get; }

		protected abstract void DoRound();

		public void Start()
		{
			_Thread = new Thread( Run );
			_Thread.Name		 = _Name;
			_Thread.IsBackground = true;
			_Thread.Start();
		}

		/// <summary>
		/// Returns when the thread has ended
		/// </summary>
		public void Stop()
		{
			_StopEvent.Set();
			_Thread.Join();
		}

		private void Run()
		{
			do
			{
				try
				{
					DoRound();
				}
				catch ( Exception _ex )
				{
					_Log.Error( _Name + " failed", _ex );
					_AddLog( _Name + " failed: " + _ex.Message, true );
				}
			}
			while ( !_StopEvent.WaitOne( Interval ) );
		}
	}
}
