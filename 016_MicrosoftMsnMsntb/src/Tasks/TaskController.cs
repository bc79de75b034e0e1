namespace Microsoft.Msn.Msntb.Tasks
{
    using System.Collections.Generic;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// Runs the component's background tasks (channel content and weather refresh) for the
    /// toolbar instance: App starts it once its resources are loaded and stops it when its
    /// controls are destroyed.
    /// </summary>
    internal class TaskController
    {
        private static TaskController instance;

        private List<ITask> tasks = new List<ITask>();

        private TaskController(Storage storage)
        {
            this.Storage = storage;
        }

        internal static TaskController Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The datastore the tasks keep their data in.
        /// </summary>
        internal Storage Storage { get; private set; }

        internal static void Start(Storage storage)
        {
            if (instance != null)
            {
                return;
            }

            instance = new TaskController(storage);
            instance.tasks.Add(new ContentRefreshTask());
            instance.tasks.Add(new WeatherRefreshTask());
            foreach (ITask task in instance.tasks)
            {
                task.Initialize();
                task.Start();
            }
        }

        internal static void Stop()
        {
            if (instance != null)
            {
                foreach (ITask task in instance.tasks)
                {
                    task.Stop();
                }

                instance = null;
            }
        }
    }
}
