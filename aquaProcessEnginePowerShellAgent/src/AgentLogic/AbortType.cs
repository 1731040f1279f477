namespace aqua.ProcessEngine.PowerShell.AgentLogic
{
	/// <summary>
	/// How a shutdown treats a running execution
	/// </summary>
	public enum AbortType
	{
		/// <summary>
		/// Let the execution finish and report
		/// </summary>
		Wait,
		/// <summary>
		/// End the execution and report it as aborted
		/// </summary>
		Abort,
		/// <summary>
		/// End the execution and run it again at the next start
		/// </summary>
		PauseThenAdd
	}
}
