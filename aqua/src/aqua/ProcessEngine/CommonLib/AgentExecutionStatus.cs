namespace aqua.ProcessEngine.CommonLib
{
    /// <summary>
    /// Това състояние се използва за да се обозначи състоянието на един агент. 
    /// Има два статобна стойност - Idle - този агент не изпълнява задачи, стойност Running - агентът изпълнява задача
    /// </summary>
    public enum AgentExecutionStatus
    {
        /// <summary>
        /// Idle is the first value, so it is also the default of an unset status.
        /// </summary>
        Idle,
        Running
    }
}
