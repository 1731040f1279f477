using aqua.ProcessEngine.CommonLib;
using aqua.ProcessEngine.WebServiceProxy;

namespace aqua.ProcessEngine.PowerShell.AgentLogic
{
	/// <summary>
	/// Starts and stops the agent's worker threads
	/// </summary>
	public static class AgentLogicController
	{
		public delegate void AddLogDelegate( string _msg, bool _highlight );

		private static KeepAliveWorker				_KeepAliveWorker;
		private static PowerShellExecutionWorker	_ExecutionWorker;

		/// <summary>
		/// The workers run only when the configuration is OK; they show what they do through _addLog
		/// </summary>
		public static void StartWorkerThreads( AddLogDelegate _addLog )
		{
			if ( !AgentConfiguration.CheckConfigurationIsOK() )
			{
				return;
			}
			aquaAgentWebservice _webService = new aquaAgentWebservice();
			_webService.Url = AgentConfiguration.WebServiceUrl;
			_KeepAliveWorker = new KeepAliveWorker( _webService, _addLog );
			AquaAgentExecutionStatusIndicator.SetUpdateExecutionStatus( _KeepAliveWorker.UpdateStatus );
			_ExecutionWorker = new PowerShellExecutionWorker( _webService, _addLog );
			_KeepAliveWorker.Start();
			_ExecutionWorker.Start();
		}

		/// <summary>
		/// Returns when the workers have ended; _abortType says what happens to a running execution
		/// </summary>
		public static void ShutDownWorkerThreads( AbortType _abortType )
		{
			if ( _ExecutionWorker != null )
			{
				_ExecutionWorker.Stop( _abortType );
				_ExecutionWorker = null;
			}
			if ( _KeepAliveWorker != null )
			{
				_KeepAliveWorker.Stop();
				_KeepAliveWorker = null;
			}
		}
	}
}
