namespace Microsoft.Msn.Msntb
{
    using System;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// The component as a task of the task host: it owns the downloads of the component's
    /// configs and resources, which the controls' resource managers ask for and are told about
    /// through the shared resource namespace.
    /// </summary>
    public partial class App
    {
        public override void CreateTask(Guid componentId)
        {
            if (this.resourceMgr == null)
            {
                this.sysInfo = new SystemInformation(componentId);
                this.storage = new Storage(new PlatformStorageFile(componentId));
                this.resourceMgr = new ResourceMgr("ObsidianEventsName", this.storage, ResourcePath, "ObsidianAppRsrc", LocalAssemblyName, PrimaryXmlFileName, null);
                this.resourceMgr.Load(this.sysInfo.InstanceConfig, this.sysInfo.DistribConfig, this.sysInfo.Locale, this.sysInfo.Brand, this.sysInfo.Distributor);
            }
        }

        public override void DestroyTask()
        {
            if (this.resourceMgr != null)
            {
                this.resourceMgr.Dispose();
                this.storage.Dispose();
                this.sysInfo.Dispose();
                this.resourceMgr = null;
            }
        }
    }
}
