using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Blinky
{
	/// <summary>
	/// Container type for the task controller class of Blinky.
	/// </summary>
    [System.CLSCompliant(false)]
    public partial class App : PlatformComponentBase
	{
        private const string LocalAssemblyName = "BlinkyTask";

        /// <summary>
        /// Stays empty until the first CreateTask, and is shared by every App instance.
        /// </summary>
        private static Guid componentId = Guid.Empty;

        SystemInformation sysInfo;
        Storage storage;

        ResourceMgr resourceMgr;

        ConfigureCompleteDelegate configureCompleteCallback;

        /// <summary>
        /// Tracks whether the App class has been initialized.
        /// </summary>
		bool initialLoad = true;
	    public override List<string> ResourceKeyList
	    {
	        get { return PlatformComponentBase.AppResourceKeys("/BlinkyTask;component/App.xaml"); }
	    }

		/// <summary>
		/// Backing delegate for the DestroyingControl event.
		/// </summary>
		private Action PlaceholderDoNothing = delegate { };

		/// <summary>
		/// 	Fires when this instance is to be destroyed.
		/// </summary>
		/// <remarks>Classes are encouraged to perform their "OnDestroying" activities here, as this event does
		/// not carry data. All activities should be wrapped in a "lockdown" scope to prevent new activity from
		/// effecting the state of this instance whilst being destroyed.</remarks>
		internal event Action DestroyingControl
		{
			// Handlers are chained onto a do-nothing delegate, so raising the event never meets a
			// null delegate.
			add
			{
				this.PlaceholderDoNothing += value;
			}
			remove
			{
				this.PlaceholderDoNothing -= value;
			}
		}

		public App()
			:base()
		{
			InitializeComponent();
		}

	    public override FrameworkElement CreateControl(ControlType type, Dictionary<string, string> data, Guid componentId, int id)
	    {
	        throw new NotImplementedException();
	    }

	    /// <summary>
        /// Communicates to the toolbar that it is to remove all UI
        /// elements with the keyed Guid from it's arsenal of speedbar
        /// elements.
        /// </summary>
	    public override void DestroyControls()
	    {
	        throw new NotImplementedException();
	    }

        /// <summary>
        /// Communicates to the toolbar assembly that it is to
        /// Dispose of UI Component
        /// </summary>
	    public override void DisposeUIComponent()
	    {
	        throw new NotImplementedException();
	    }

        /// <summary>
        /// Communicates to the toolbar that it is to create 
        /// new instance of Blinky.
        /// </summary>
        /// <param name="componentId">The component identifier.</param>
	    public override void CreateTask(Guid componentId)
		{
			// Initial SpeedBar Load?
			if (this.initialLoad == true)
			{
				this.initialLoad = false;

                // The id is kept in a static field so TaskResourcesLoaded can pass it to the
                // configure callback.
                App.componentId = componentId;

                this.sysInfo = new SystemInformation(componentId);
                PlatformStorageFile psf = new PlatformStorageFile(componentId);
                this.storage = new Storage(psf);

                this.resourceMgr = new ResourceMgr(
                    "BlinkyNamespace",
                    this.storage,
                    "Resources",
                    "BlinkyAppRsrc",
                    LocalAssemblyName,
                    "Settings/appsettings.xml",
                    this.TaskResourcesLoaded);

                // Completion is reported through TaskResourcesLoaded, which was passed to the
                // constructor above.
                this.resourceMgr.Load(
                    this.sysInfo.InstanceConfig,
                    this.sysInfo.DistribConfig,
                    this.sysInfo.Locale,
                    this.sysInfo.Brand,
                    this.sysInfo.Distributor);

                // Only the first custom module is loaded, and only when the list is non-null and
                // non-empty. A module the host cannot load skips monitor start-up.
                if (this.CustomDllList != null && this.CustomDllList.Count > 0)
                {
                    ScriptObject obj = null;
                    try
                    {
                        obj = this.CustomDllList[0].Load();
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                    }

                    if (obj != null)
                    {
                        obj.Invoke("InitializeMonitors", new object[] {});
                    }
                }
			}
            else
            {
                // configure, or load at runtime
                if (this.configureCompleteCallback != null)
                {
                    // Runs only after the first load. The callback is cleared before it runs, so
                    // each Configure completes once.
                    ConfigureCompleteDelegate tcallback = this.configureCompleteCallback;
                    this.configureCompleteCallback = null;
                    tcallback(componentId);
                }
            }
		}

        /// <summary>
        /// Communicates to the toolbar that it is to destroy instance 
        /// of Blinky for componentId specified.
        /// </summary>
	    public override void DestroyTask()
	    {
            // DestroyTask assumes a prior first-load CreateTask, because these fields are assigned
            // only there.
            this.resourceMgr.Dispose();
            this.storage.Dispose();
            this.sysInfo.Dispose();

            // Resetting the flag lets the next CreateTask rebuild the system information, storage
            // and resource manager from scratch.
            this.initialLoad = true;
	    }

        /// <summary>
        /// Communicates to the toolbar that it is to create new instance of Blinky when it receives
        /// a configure message.
        /// </summary>
        /// <param name="componentId">The component id of the requested widget.</param>
        /// <param name="callback">The callback function.</param>
        public override void Configure(Guid componentId, ConfigureCompleteDelegate callback)
        {
            // The callback must be stored before CreateTask runs. On a first load it is consumed
            // by TaskResourcesLoaded, and on later calls CreateTask invokes it at once.
            this.configureCompleteCallback = callback;
            this.CreateTask(componentId);
        }

        /// <summary>
        /// Does loading call back after application resources are loaded.
        /// </summary>
        private void TaskResourcesLoaded()
        {
            if (this.configureCompleteCallback != null)
            {
                ConfigureCompleteDelegate tcallback = this.configureCompleteCallback;
                // Clearing the field before invoking makes each stored callback fire at most once,
                // even if the callback re-enters Configure or CreateTask.
                this.configureCompleteCallback = null;      // Initiates one off share events
                tcallback(componentId);
            }

            // Storage cleanup starts only once resources have loaded, whether or not a configure
            // callback was pending.
            this.storage.StartCleanup();
        }
	}
}
