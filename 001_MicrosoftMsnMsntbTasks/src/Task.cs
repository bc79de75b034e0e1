namespace Microsoft.Msn.Msntb.Tasks
{
    /// <summary>
    /// States of an Task
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// Task is running and doing some work usually in a background thread
        /// </summary>
        Running,

        /// <summary>
        /// Task is stopped for some reason
        /// </summary>
        Stopped,

        /// <summary>
        /// a task can be suspended to free up resources
        /// </summary>
        Suspended,

        /// <summary>
        /// Waiting for some prior tasks or other conditions for it to run.
        /// </summary>
        WaitingToStart,
    }

    /// <summary>
    /// A task
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// Initializes the task
        /// </summary>
        void Initialize();

        /// <summary>
        /// Starts the Task
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the Task
        /// </summary>
        void Stop();
    }
}
