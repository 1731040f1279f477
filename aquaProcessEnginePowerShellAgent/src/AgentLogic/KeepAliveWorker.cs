using System;
using aqua.ProcessEngine.CommonLib;
using aqua.ProcessEngine.WebServiceProxy;

namespace aqua.ProcessEngine.PowerShell.AgentLogic
{
	/// <summary>
	/// Tells the server every interval that the agent is alive, with its current execution status
	/// </summary>
	public class KeepAliveWorker : AgentWorkerThread
	{
		private volatile AgentExecutionStatus _Status = AgentExecutionStatus.Idle;

		public KeepAliveWorker( aquaAgentWebservice _webService, AgentLogicController.AddLogDelegate _addLog )
			: base( "Keepalive", _webService, _addLog )
		{
		}

		/// <summary>
		/// The callback of AquaAgentExecutionStatusIndicator
		/// </summary>
		public void UpdateStatus( AgentExecutionStatus _status )
		{
			_Status = _status;
		}

		protected override TimeSpan Interval
		{
			get { return AgentConfiguration.KeepAliveInterval; }
		}

		protected override void DoRound()
		{
			AgentExecutionStatus _status = _Status;
			_WebService.KeepAlive( AgentConfiguration.AgentCode, _status.ToString() );
			_AddLog( "Keepalive sent, status " + _status, false );
		}
	}
}
