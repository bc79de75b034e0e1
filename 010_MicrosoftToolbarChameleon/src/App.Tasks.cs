namespace Microsoft.Toolbar.Chameleon
{
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    public partial class App
    {
        /// <summary>
        /// Starts the task of every loaded component that has one and is not running yet; the
        /// started ids are the ActiveComponents that PlatformUnloaded destroys.
        /// </summary>
        private void StartTasks()
        {
            foreach (ClientData clientData in this.componentTable.Values)
            {
                if (App.HasTask(clientData) && !this.ActiveComponents.Contains(clientData.Id))
                {
                    Tracing.Instance.LogTrace("TraceInfo", App.AppName, "Starting " + clientData.Name + " task");
                    this.ActiveComponents.Add(clientData.Id);
                    clientData.Component.CreateTask(clientData.Id);
                }
            }
        }
    }
}
