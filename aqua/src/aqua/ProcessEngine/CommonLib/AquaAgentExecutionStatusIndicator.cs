/*
 * Holds one process-wide callback for reporting agent status; SetUpdateExecutionStatus registers
 * it and UpdateExecutionStatus forwards each Idle or Running value to it.
 */
namespace aqua.ProcessEngine.CommonLib
{
	/// <summary>
	/// Този клас служи за да маркира състоянието на Safe Executor
	/// </summary>
	public class AquaAgentExecutionStatusIndicator
	{
		public delegate void UpdateExecutionStatusDelegate(AgentExecutionStatus _status);

		private static UpdateExecutionStatusDelegate _UpdateExecutionStatus;

		public static void SetUpdateExecutionStatus(UpdateExecutionStatusDelegate _update)
		{
			AquaAgentExecutionStatusIndicator._UpdateExecutionStatus = _update;
		}

		public static void UpdateExecutionStatus(AgentExecutionStatus _status)
		{
			// With no callback registered, the status is silently dropped; registering again
			// replaces the previous callback.
			if (AquaAgentExecutionStatusIndicator._UpdateExecutionStatus != null)
			{
				AquaAgentExecutionStatusIndicator._UpdateExecutionStatus(_status);
			}
		}        

	}
}
