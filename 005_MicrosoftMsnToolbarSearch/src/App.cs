using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Microsoft.Msn.PlatformExtension;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.Toolbar.Search.Config;
using Microsoft.Msn.Toolbar.Search.Tasks;

namespace Microsoft.Msn.Toolbar.Search
{
    /// <summary>
    /// This App contains the implementation of the task specific methods, properties and variables
    /// required by the PlatformComponentBase class.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class App : PlatformComponentBase
    {
        private const String LocalAssemblyName = "SearchTask";
        private static Dispatcher dispatcher = null;
        private static App currentInstance;
        private static Version appVersion;

        private bool initialLoad = true;

        private Storage storage;
        private ResourceMgr resourceMgr;
        private ConfigureCompleteDelegate configureCompleteCallback;
        private Guid componentId;
        private SystemInformation systemInfo;

        private SeaPortDailyReportTask seaPortDailyReportTask = null;
        private AtlasDailyReportTask atlasDailyReportTask = null;

        /// <summary>
        /// Public Constructor
        /// </summary>
        public App()
        {
            this.InitializeComponent();
            currentInstance = this;
            // The dispatcher is captured once here so the report tasks can later be started on the
            // UI thread through BeginInvoke; App must be constructed before any task is started.
            dispatcher = ((UIElement)(Microsoft.Msn.PlatformExtension.PlatformApplicationBase.Current).RootVisual).Dispatcher;

            // The version of this assembly is passed to Logging when the app is created, so it is
            // read once per process rather than per load.
            AssemblyName an = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            appVersion = an.Version;
        }

        /// <summary>
        /// The component ID of this Component.
        /// </summary>
        public Guid ComponentId
        {
            get { return this.componentId; }
        }

        /// <summary>
        /// This method will be overridden by ComponentTask implementation to specify the RESX strings resource files that this
        /// component should load. The strings in the resource file will be loaded when the PlatformComponentBase class's Load
        /// method is called. The ComponentTask implementations should retrieve the resources from the App object after Configure
        /// is called in a callback method passed to the Configure method.
        /// </summary>
        public override List<string> ResourceKeyList
        {
            get
            {
                return PlatformComponentBase.AppResourceKeys("/" + LocalAssemblyName + ";component/" + "App.xaml");
            }
        }

        /// <summary>
        /// Gets the Storage Engine
        /// </summary>
        internal static Storage Storage
        {
            get { return App.CurrentInstance.storage; }
        }       

        /// <summary>
        /// Gets the current instance of seatask's App.xaml
        /// </summary>
        internal static App CurrentInstance
        {
            get { return App.currentInstance; }
        }

        /// <summary>
        /// Gets the task's resource manager.
        /// </summary>
        internal static ResourceMgr ResourceMgr
        {
            get
            {
                return CurrentInstance.resourceMgr;
            }
        }

        /// <summary>
        /// This method is called after the component has been told to create itself and its is ready to start loading the task portion of
        /// the component.
        /// </summary>
        /// <param name="componentId">The component ID of the component to configure.</param>
        /// <param name="callback">The callback method to be called when this component's configure method is completed.</param>
        public override void Configure(Guid componentId, ConfigureCompleteDelegate callback)
        {
            this.configureCompleteCallback = callback;
            this.CreateTask(componentId);
        }

        /// <summary>
        /// This method is called after the Configure method.
        /// </summary>
        /// <param name="componentId"></param>
        public override void CreateTask(Guid componentId)
        {
            // The first call builds storage and starts the asynchronous resource load; Configure
            // is only reported complete from TaskResourcesLoaded. Any later call, after
            // DestroyTask has not reset the flag, reports completion at once.
            if (this.initialLoad)
            {
                this.initialLoad = false;
                this.CreateApp(componentId);
                // ResourceMgr needs the storage created by CreateApp, so CreateApp must run first.
                this.resourceMgr = new ResourceMgr(AppStrings.EventNameSpace, storage, AppStrings.ResourcePath, AppStrings.ResourceAssemblyName,
                    LocalAssemblyName, AppStrings.PrimaryXmlFileName, this.TaskResourcesLoaded);
                this.resourceMgr.Load(systemInfo.InstanceConfig, systemInfo.DistribConfig, systemInfo.Locale, systemInfo.Brand, systemInfo.Distributor);
            }
            else
            {
                if (this.configureCompleteCallback != null)
                {
                    // The callback here actually means it's safe to put the app page on screen.
                    // If this assumption changes, this needs to change. For example, 
                    // if this call is blocked on a timer or something, still at least the component is configured properly.
                    this.configureCompleteCallback(componentId);
                }
            }
        }

        /// <summary>
        /// This method is called when the whole app is closing down and the task should clean up anything it needs to.
        /// </summary>
        public override void DestroyTask()
        {
            // Each task is only created when its setting enables it, so either field may still be
            // null here.
            if (this.seaPortDailyReportTask != null)
            {
                this.seaPortDailyReportTask.CleanUp();
            }

            if (this.atlasDailyReportTask != null)
            {
                this.atlasDailyReportTask.CleanUp();
            }

            // Storage is disposed after the tasks have stopped their timers, so no tick can reach
            // disposed storage.
            CleanupApp();
            // Resetting the flag makes the next CreateTask rebuild storage and resources from
            // scratch.
            this.initialLoad = true;
        }

        #region Public methods

        [ScriptableMember]
        public void SetFirstContactInProgress(bool isInProgress, string globalId)
        {
            try
            {
                SearchAppUtils.SetFirstContactInProgress(isInProgress, globalId, Storage);
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceInfo", "SearchApp", 
                                          "SetFirstContactInProgress Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                // During the initial load no UI is shown; the exception is still rethrown to the
                // script caller either way.
                if (!this.initialLoad)
                {
                    // Note that this won't show the CSI.  Only show the UI if this is not the initial config.
                    PlatformApplicationBase.ShowCatUi(e, LocalAssemblyName);
                }
                throw;
            }
        }

        #endregion

        #region Private methods

        private void CreateApp(Guid componentId)
        {
            this.componentId = componentId;

            // Initialize the Storage and ResourceMgr for the current app.
            PlatformStorageFile psf = new PlatformStorageFile(componentId);
            this.storage = new Storage(psf);
            this.systemInfo = new SystemInformation(componentId);
            Logging.Current.Initialize(this.systemInfo, appVersion);

            // Published for scripting, so the search app can relay its first-contact state through
            // SetFirstContactInProgress.
            HtmlPage.RegisterScriptableObject(LocalAssemblyName, this);
        }

        /// <summary>
        /// Each member is nulled after disposal so a repeated cleanup does nothing.
        /// </summary>
        private void CleanupApp()
        {
            if (this.resourceMgr != null)
            {
                this.resourceMgr.Dispose();
                this.resourceMgr = null;
            }

            if (this.storage != null)
            {
                this.storage.Dispose();
                this.storage = null;
            }

            if (this.systemInfo != null)
            {
                this.systemInfo.Dispose();
                this.systemInfo = null;
            }
        }

        /// <summary>
        /// This is the callback method passed to the ResourceMgr, which will be called when the
        /// serialized localized resources are completed loading.
        /// </summary>
        private void TaskResourcesLoaded()
        {
            // The callback is cleared before it is invoked so it runs at most once, even if
            // resources load again.
            if (this.configureCompleteCallback != null)
            {
                ConfigureCompleteDelegate callback = this.configureCompleteCallback;
                this.configureCompleteCallback = null;
                callback(this.componentId);
            }

            // Get task-level settings from backend or cached file
            SettingsConfig.Instance.Initialize(ResourceMgr);

            // Initialize and start background tasks
            this.StartSeaPortDailyReportTask();

            // The analytics ping needs both its own enabled flag and its entry in the task list;
            // the usage ping checks only the task list.
            if (SettingsConfig.Instance.AtlasPingSettings.IsEnabled)
            {
                this.StartAtlasDailyPingTask();
            }

            // Storage cleanup starts last, after both tasks have read their cached next report
            // times.
            this.storage.StartCleanup();
        }

        /// <summary>
        /// Helper method to start the sea port daily report task
        /// </summary>
        private void StartSeaPortDailyReportTask()
        {
            // check delivery settings and start task if SeaPortDailyReportTask is enabled
            if (SettingsConfig.Instance.TaskSettings.TaskList[AppStrings.SeaPortDailyReportTaskName])
            {
                this.seaPortDailyReportTask = new SeaPortDailyReportTask(this.storage, systemInfo);
                // Start runs later on the UI thread, so the timer and its Tick handler belong to
                // that dispatcher.
                dispatcher.BeginInvoke(this.seaPortDailyReportTask.Start);
            }
        }

        /// <summary>
        /// Helper method to start the atlas daily ping task
        /// </summary>
        private void StartAtlasDailyPingTask()
        {
            // check delivery settings and start task if AtlasDailyReportTask is enabled
            if (SettingsConfig.Instance.TaskSettings.TaskList[AppStrings.AtlasDailyPingTaskName])
            {
                this.atlasDailyReportTask = new AtlasDailyReportTask(this.storage, systemInfo);
                dispatcher.BeginInvoke(this.atlasDailyReportTask.Start);
            }
        }
        #endregion
    }
}
