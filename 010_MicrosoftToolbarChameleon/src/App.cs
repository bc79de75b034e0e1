/*
 * Hosts a toolbar extension inside a native host that calls in through scriptable members.
 * PlatformLoaded fetches the host's script bridge, and InitializeObjects builds storage, a remote
 * object and the resource loader. LoadComponents then picks the enabled Task components from the
 * client list, and StartConfigure asks each one to configure itself on the UI thread.
 * ConfigureComplete reports progress as a percentage, and a one-minute watchdog sends Terminate if
 * a component stalls. Tasks start when both resource loading and configuration have finished.
 * PlatformUnloaded stops each active task, unsubscribes and disposes everything.
 */
namespace Microsoft.Toolbar.Chameleon
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Microsoft.Toolbar.Chameleon.Config;

    public partial class App : PlatformApplicationBase
    {
        /// <summary>
        /// Component name that gets special handling: its load creates the managed bridge objects,
        /// and a reload for it rebuilds components, resources and configuration.
        /// </summary>
        internal const string AppManager = "AppManager";
        /// <summary>
        /// Name of the scriptable method the remote object calls for event 101; it must match
        /// BinaryUpdateHandler exactly.
        /// </summary>
        private const string BinaryUpdateEventHandler = "BinaryUpdateHandler";
        private const string AppPreconfigCompleteHandler = "AppPreconfigComplete";
        private const string PrimaryXmlFileName = "appsettings.xml";
        /// <summary>
        /// Name of the scriptable method the remote object calls for event 103; it must match
        /// OnSetCeip exactly.
        /// </summary>
        private const string SetCeipEventHandler = "OnSetCeip";
        private const string AppName = "Highlander";

        /// <summary>
        /// Static so other classes can reach it through App.ResourceMgr; DestroyObjects resets it
        /// to null.
        /// </summary>
        private static ResourceMgr resourceMgr;
        private Storage storage;

        /// <summary>
        /// Script bridge returned by the native app's GetCustomBridge; it stays null until
        /// PlatformLoaded runs.
        /// </summary>
        private ScriptObject customSdk;
        /// <summary>
        /// Loaded components keyed by name; its Count is the denominator of the configuration
        /// progress percentage.
        /// </summary>
        private Dictionary<string, ClientData> componentTable = new Dictionary<string, ClientData>();
        /// <summary>
        /// Broadcaster for the progress, Complete and Terminate events; it is created on the first
        /// StartConfigure call.
        /// </summary>
        private Broadcaster configurationStatus;
        private string localAssemblyName;
        /// <summary>
        /// Set when every component has reported configured, and cleared again once the Complete
        /// broadcast has gone out.
        /// </summary>
        private bool configurationComplete;
        private bool resourcesLoaded;
        /// <summary>
        /// Ids that have reported configured in the current round, guarded by
        /// configuredComponentsLock against duplicate reports.
        /// </summary>
        private List<Guid> configuredComponents = new List<Guid>();
        private object configuredComponentsLock = new object();
        private SystemInformation sysInfo;
        /// <summary>
        /// The last Complete message, kept so FirstRunLoaded can send it again to a listener that
        /// loads later.
        /// </summary>
        private object[] firstRunRebroadcast;
        private ManagedRemoteObject managedRemoteOb;
        private PlatformStorageFile platformStorage;
        private DispatcherTimer configurePhaseMonitorTimer;

        public App()
        {
            string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            int firstCommaIndex = assemblyName.IndexOf(',');
            this.localAssemblyName = assemblyName.Substring(0, firstCommaIndex);

            this.InitializeComponent();
        }

        internal static ResourceMgr ResourceMgr
        {
            get
            {
                return App.resourceMgr;
            }
        }

        protected override string SeaportLoggingDestinationProtected
        {
            get
            {
                // With no SeaPort settings loaded, these three properties fall back to null, -1
                // and false.
                string destination = null;
                if (SettingsConfig.Instance.SeaPortLoggingSettings != null)
                {
                    destination = SettingsConfig.Instance.SeaPortLoggingSettings.Destination;
                }

                return destination;
            }
        }

        protected override int SeaportLoggingInteractionLinkIdProtected
        {
            get
            {
                int linkId = -1;
                if (SettingsConfig.Instance.SeaPortLoggingSettings != null)
                {
                    linkId = SettingsConfig.Instance.SeaPortLoggingSettings.ToolbarInteractionLinkId;
                }

                return linkId;
            }
        }

        protected override bool SeaportLoggingEnabledProtected
        {
            get
            {
                bool isEnabled = false;
                if (SettingsConfig.Instance.SeaPortLoggingSettings != null)
                {
                    isEnabled = SettingsConfig.Instance.SeaPortLoggingSettings.IsEnabled;
                }

                return isEnabled;
            }
        }

        [ScriptableMember]
        public void UpdateApplications()
        {
            try
            {
                // Needs the bridge set by PlatformLoaded; failures are logged and rethrown to the
                // script caller.
                this.customSdk.Invoke("TriggerApplicationUpdate");
            }
            catch (Exception ex)
            {
                Tracing.Instance.LogTrace("TraceError", "TraceInfo_Highlander", "UpdateApplications Failure: Type = " + ex.GetType() + "; Message = " + ex.Message + "; Stack = " + ex.StackTrace);
                throw;
            }
        }

        [ScriptableMember]
        public override void PlatformLoaded(ScriptObject nativeApp, int hwnd)
        {
            // The base call runs first, and the bridge is fetched before InitializeObjects because
            // LoadComponents passes it on when it creates the AppManager objects.
            base.PlatformLoaded(nativeApp, hwnd);
            using (Tracing.Instance.BeginTrace("TracePerformance", "Highlander.App", "PlatformLoaded"))
            {
                this.customSdk = (ScriptObject)nativeApp.Invoke("GetCustomBridge");
                this.InitializeObjects();

                try
                {
                    // Subscribing relies on the remote object registered inside InitializeObjects,
                    // so this call must come after it.
                    this.SubscribeToEvents();

                    // Check for pre-config CEIP setting
                    string CEIPKey = this.sysInfo.Read("HighlanderUpdateCEIPInIsoStore");
                    // Only the exact value "1" applies the pre-config CEIP choice; any other
                    // EnableCEIP value than "1" is stored as false.
                    if (CEIPKey == "1")
                    {
                        string CEIP = this.sysInfo.Read("EnableCEIP");
                        bool enableCEIP = (CEIP == "1");
                        this.OnSetCeip(enableCEIP);

                        // Delete the pre-config CEIP settings.
                        this.sysInfo.Remove("HighlanderUpdateCEIPInIsoStore");
                        PlatformApplicationBase.NativeHost.Platform.Invoke("ClearUpdateCEIPKey", "HighlanderUpdateCEIPInIsoStore");
                    }

                    Tracing.Instance.LogTrace("TraceInfo", App.AppName, "Highlander PlatformLoaded called");
                    this.storage.StartCleanup();
                }
                catch (Exception ex)
                {
                    Tracing.Instance.LogTrace("TraceError", "TraceInfo_Highlander", "PlatformLoaded Failure: Type = " + ex.GetType() + "; Message = " + ex.Message + "; Stack = " + ex.StackTrace);
                    PlatformApplicationBase.ShowCatUi(ex, App.AppName);
                    throw;
                }
            }
        }

        [ScriptableMember]
        public override void PlatformUnloaded()
        {
            try
            {
                Tracing.Instance.LogTrace("TraceInfo", "TraceInfo_Highlander", "PlatformUnLoaded called");
                // Each active component's task is destroyed before the list is cleared; an
                // exception rethrows and skips DestroyObjects and the base unload.
                foreach (Guid id in this.ActiveComponents)
                {
                    ClientData clientData = this.GetComponentClientData(id);
                    Tracing.Instance.LogTrace("TraceInfo", "TraceInfo_Highlander", "Stopping " + clientData.Name + " task");
                    clientData.Component.DestroyTask();
                }

                this.ActiveComponents.Clear();
                this.UnSubscribeFromEvents();
            }
            catch (Exception ex)
            {
                Tracing.Instance.LogTrace("TraceError", "TraceInfo_Highlander", "PlatformUnloaded Failure: Type = " + ex.GetType() + "; Message = " + ex.Message + "; Stack = " + ex.StackTrace);
                PlatformApplicationBase.ShowCatUi(ex, App.AppName);
                throw;
            }

            // DestroyObjects disposes Tracing, so it runs after the last log call.
            this.DestroyObjects();

            DownloadManager.Instance.Dispose();
            base.PlatformUnloaded();
        }

        [ScriptableMember]
        public void FirstRunLoaded(bool loaded)
        {
            try
            {
                Tracing.Instance.LogTrace("TraceInfo", "TraceInfo_Highlander", "FirstRun event received");
                // The flag argument is not read; the message is re-sent only after a Complete
                // broadcast has stored it, so a later first-run listener still learns
                // configuration finished.
                if (null != this.firstRunRebroadcast)
                {
                    this.configurationStatus.RaiseEvent((int)ClientApi.ExtensionToPlatform.Event, this.firstRunRebroadcast);
                }
            }
            catch (Exception ex)
            {
                Tracing.Instance.LogTrace("TraceError", "TraceInfo_Highlander", "FirstRunLoaded Failure: Type = " + ex.GetType() + "; Message = " + ex.Message + "; Stack = " + ex.StackTrace);
                throw;
            }
        }

        [ScriptableMember]
        public void BinaryUpdateHandler(int binaryUpdateType, string downloadLink)
        {
            try
            {
                string hasUpdate = "HasUpdate";
                List<XElement> updates = new List<XElement>();
                // For type 2 and link "x" the stored XML is PlatformInformation containing
                // PlatformUpdate 2 and DownloadLink x, written to Update\Update.xml.
                updates.Add(new XElement("PlatformUpdate", binaryUpdateType));
                updates.Add(new XElement("DownloadLink", downloadLink));

                XElement platformInformation = new XElement("PlatformInformation", updates);

                this.storage.SetStringValue("Update", "Update.xml", platformInformation.ToString(), true);

                // Any nonzero update type counts as an available update.
                if (binaryUpdateType != 0)
                {
                    this.sysInfo.WriteAppIsolated(hasUpdate, 1L);
                }
                else
                {
                    this.sysInfo.WriteAppIsolated(hasUpdate, 0L);
                }

                Broadcaster broadcaster = null;
                // The update is forwarded as event 202 on the Chameleon node with the same two
                // values.
                broadcaster = NativeHost.EventRegistrar.Notify_Broadcaster("ChameleonEventNode", "ChameleonEventNameSpace", 202);
                broadcaster.RaiseEvent(202, new object[] { binaryUpdateType, downloadLink });
                broadcaster = null;
            }
            catch (Exception ex)
            {
                Tracing.Instance.LogTrace("TraceError", "TraceInfo_Highlander", "BinaryUpdateHandler Failure: Type = " + ex.GetType() + "; Message = " + ex.Message + "; Stack = " + ex.StackTrace);
                throw;
            }
        }

        public override void ReloadApplications(Guid compGuid)
        {
            ClientData clientData = this.GetComponentClientData(compGuid);

            // Only a reload of the AppManager component rebuilds state. LoadComponents adds only
            // names not yet in the table, then resources reload and a fresh configuration round
            // starts.
            if (App.AppManager == clientData.Name)
            {
                this.LoadComponents();
                resourceMgr.Load(this.sysInfo.InstanceConfig, this.sysInfo.DistribConfig, this.sysInfo.Locale, this.sysInfo.Brand, this.sysInfo.Distributor);
                this.StartConfigure();
            }
        }

        [ScriptableMember]
        public void OnSetCeip(bool ceip)
        {
            try
            {
                // Stores the CEIP choice as the setting behind the quality settings flyout's radio
                // buttons.
                this.storage.SetBooleanValue("SettingsFlyout\\Quality", "ParticipateRadioButtons", ceip, true);
            }
            catch (Exception ex)
            {
                Tracing.Instance.LogTrace("TraceError", "TraceInfo_Highlander", "OnSetCeip Failure: Type = " + ex.GetType() + "; Message = " + ex.Message + "; Stack = " + ex.StackTrace);
                throw;
            }
        }

        private static bool HasTask(ClientData clientData)
        {
            List<ControlType> controlType;
            // True only for a component that is listed in ControlTypes, enabled, and includes the
            // Task control type, the same filter LoadComponents applies.
            return SettingsConfig.Instance.ControlTypes.TryGetValue(clientData.Name, out controlType) && clientData.Enabled && controlType.Contains(ControlType.Task);
        }

        private void StartConfigure()
        {
            // Clearing the set restarts progress at zero for this round.
            this.configuredComponents.Clear();

            // The broadcaster, the first-run subscription and the watchdog timer are made once;
            // each round restarts the one timer.
            if (this.configurationStatus == null)
            {
                this.configurationStatus = NativeHost.EventRegistrar.Notify_Broadcaster("HighlanderEventNode", "HighlanderEventNamespace", 1);
                NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteOb, "FirstRunLoaded", "FirstRunEventNode", "FirstRunEventNameSpace", 1);
                this.configurePhaseMonitorTimer = new DispatcherTimer();
                this.configurePhaseMonitorTimer.Interval = new TimeSpan(0, 1, 0);
                this.configurePhaseMonitorTimer.Tick += this.ConfigurePhaseMonitorTimer_Tick;
            }

            // Stop then Start resets the one-minute countdown for a new round.
            this.configurePhaseMonitorTimer.Stop();
            this.configurePhaseMonitorTimer.Start();

            // Installation of Task components. 
            foreach (ClientData clientData in this.componentTable.Values)
            {
                this.DispatchStartClientConfigure(clientData);
            }
        }

        private void DispatchStartClientConfigure(ClientData client)
        {
            // Each configure request is queued on the UI dispatcher, so all of them start later,
            // one per queued item, rather than inside this loop.
            this.RootVisual.Dispatcher.BeginInvoke(new Action<ClientData>(this.StartClientConfigure), client);
        }

        private void StartClientConfigure(ClientData client)
        {
            Tracing.Instance.LogTrace("TraceInfo", App.AppName, "Configuring Application " + client.Name);
            // The component reports back through ConfigureComplete with its id.
            client.Component.Configure(client.Id, this.ConfigureComplete);
        }

        private void ConfigureComplete(Guid componentId)
        {
            // The timer is stopped on every report and restarted below while components remain, so
            // the minute limit applies to each gap between completions.
            this.configurePhaseMonitorTimer.Stop();

            Tracing.Instance.LogTrace("TraceInfo", App.AppName, "Configuring Application completed for " + this.GetComponentClientData(componentId).Name);
            int progressPercentage;
            lock (this.configuredComponentsLock)
            {
                // A second report for the same id changes nothing, so the progress cannot pass
                // 100.
                if (this.configuredComponents.Contains(componentId))
                {
                    return;
                }

                this.configuredComponents.Add(componentId);
            }

            // Integer percentage: 3 of 4 components gives 75, and 1 of 3 gives 33.
            progressPercentage = (this.configuredComponents.Count * 100) / this.componentTable.Count;
            if (this.configurationStatus != null)
            {
                this.configurationStatus.RaiseEvent((int)ClientApi.ExtensionToPlatform.Event, new object[] { progressPercentage });
            }

            if (this.componentTable.Count <= this.configuredComponents.Count)
            {
                if (this.configurationStatus != null)
                {
                    // The flag alone does not start tasks; the broadcast also needs resources
                    // loaded.
                    this.configurationComplete = true;
                    this.DispatchBroadcastConfigureCompleteNotification();
                }
            }
            else
            {
                this.configurePhaseMonitorTimer.Start();
            }
        }

        private void ConfigurePhaseMonitorTimer_Tick(object sender, EventArgs e)
        {
            // No component finished within a minute, so the platform is told to terminate.
            this.configurePhaseMonitorTimer.Stop();
            this.configurationStatus.RaiseEvent((int)ClientApi.ExtensionToPlatform.Event, new object[] { (int)ClientApi.ExtensionToPlatform.Terminate });
        }

        /// <summary>
        /// Callback handed to ResourceMgr; it runs once the resources have loaded.
        /// </summary>
        private void ResourcesLoaded()
        {
            this.resourcesLoaded = true;
            SettingsConfig.Instance.Initialize();
            this.LoadComponents();
            this.StartTasks();
            // If configuration finished first, this call sends the pending Complete.
            this.DispatchBroadcastConfigureCompleteNotification();
        }

        private void DispatchBroadcastConfigureCompleteNotification()
        {
            // Runs inline on the UI thread, or else is queued to it, so the flags are checked and
            // the event raised from the dispatcher thread.
            if (this.RootVisual.Dispatcher.CheckAccess())
            {
                this.BroadcastConfigureCompleteNotification();
            }
            else
            {
                this.RootVisual.Dispatcher.BeginInvoke(this.BroadcastConfigureCompleteNotification);
            }
        }

        private void BroadcastConfigureCompleteNotification()
        {
            // Whichever of resource loading and configuration finishes second triggers this;
            // clearing configurationComplete makes it fire once per round.
            if (this.resourcesLoaded && this.configurationComplete)
            {
                Tracing.Instance.LogTrace("TraceInfo", App.AppName, "Resources are loaded and configuration is completed, starting tasks.");
                this.configurationComplete = false;
                this.firstRunRebroadcast = new object[] { (int)ClientApi.ExtensionToPlatform.Complete };
                this.configurationStatus.RaiseEvent((int)ClientApi.ExtensionToPlatform.Event, this.firstRunRebroadcast);

                this.StartTasks();
            }
        }

        private void InitializeObjects()
        {
            this.sysInfo = PlatformApplicationBase.GetSysInformation("Chameleon");

            Tracing.Instance.LogTrace("TraceInfo", App.AppName, "Initialize.");

            // Storage Init
            this.platformStorage = PlatformApplicationBase.GetApplicationStorage("IsolatedStorage\\Chameleon");

            // Wrap the storage in an object we can Dispose
            this.storage = new Storage(this.platformStorage);

            DownloadManager.Instance.LocalDispatcher = this.RootVisual.Dispatcher;

            // The remote object must exist before any subscription that names it.
            this.RegisterRemoteManagedObject();

            // Load the resources and the configuration, if they're available.
            resourceMgr = new ResourceMgr("ChameleonEventNameSpace", this.storage, "Resources", "ChameleonRsrc", this.localAssemblyName, App.PrimaryXmlFileName, this.ResourcesLoaded);

            // Load the resources if locale is present.
            if (!string.IsNullOrEmpty(this.sysInfo.Locale))
            {
                resourceMgr.Load(this.sysInfo.InstanceConfig, this.sysInfo.DistribConfig, this.sysInfo.Locale, this.sysInfo.Brand, this.sysInfo.Distributor);
            }
            else
            {
                // Note: For OEM installs.
                SettingsConfig.Instance.OemFirstRunInitialize();
                this.LoadComponents();
                this.StartTasks();
            }

            Tracing.Instance.LogTrace("TraceInfo", App.AppName, "Initialize complete.");
        }

        private void RegisterRemoteManagedObject()
        {
            // Registered once; it exposes this App's scriptable members on the Highlander node, so
            // handlers subscribed by name can be called.
            if (null == this.managedRemoteOb)
            {
                this.managedRemoteOb = new ManagedRemoteObject();
                this.managedRemoteOb.Register<App>(this, "HighlanderEventNode", "HighlanderEventNamespace");
            }
        }

        private void SubscribeToEvents()
        {
            // Event 101 from the AppManager node calls BinaryUpdateHandler, and event 103 from the
            // Chameleon node calls OnSetCeip.
            NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteOb, App.BinaryUpdateEventHandler, "AppManagerEventNode", "AppManagerEventNamespace", 101);
            NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteOb, App.SetCeipEventHandler, "ChameleonEventNode", "ChameleonEventNameSpace", 103);
        }

        private void UnSubscribeFromEvents()
        {
            // These pairs must match the node, namespace and id used in SubscribeToEvents.
            NativeHost.EventRegistrar.Notify_Unsubscribe(this.managedRemoteOb, "AppManagerEventNode", "AppManagerEventNamespace", 101);
            NativeHost.EventRegistrar.Notify_Unsubscribe(this.managedRemoteOb, "ChameleonEventNode", "ChameleonEventNameSpace", 103);
        }

        private void DestroyObjects()
        {
            // Each object is disposed and set to null, so a second call does nothing for it.
            if (this.configurationStatus != null)
            {
                this.configurationStatus.Dispose();
                this.configurationStatus = null;
            }

            if (this.sysInfo != null)
            {
                this.sysInfo.Dispose();
                this.sysInfo = null;
            }

            if (resourceMgr != null)
            {
                resourceMgr.Dispose();
                resourceMgr = null;
            }

            if (this.storage != null)
            {
                this.storage.Dispose();
                this.storage = null;
            }

            if (this.managedRemoteOb != null)
            {
                this.managedRemoteOb.Dispose();
                this.managedRemoteOb = null;
            }

            if (this.platformStorage != null)
            {
                this.platformStorage.Dispose();
                this.platformStorage = null;
            }

            if (null != Tracing.Instance)
            {
                Tracing.Dispose();
            }

            this.customSdk = null;
        }

        private void LoadComponents()
        {
            // An empty or missing client list leaves the table unchanged.
            Dictionary<string, ClientData> clientInfoList = PlatformApplicationBase.GetClientInfo("AppManager\\CM.xml");
            if ((clientInfoList != null) && (clientInfoList.Count > 0))
            {
                foreach (ClientData clientInfo in clientInfoList.Values)
                {
                    // Names already in the table are skipped, so a reload only adds new
                    // components.
                    if (!this.componentTable.ContainsKey(clientInfo.Name))
                    {
                        List<ControlType> controlType;
                        if (clientInfo.Enabled && SettingsConfig.Instance.ControlTypes.TryGetValue(clientInfo.Name, out controlType) && controlType.Contains(ControlType.Task))
                        {
                            // A null result is only logged; that component is not added and so is
                            // not counted toward progress.
                            PlatformComponentBase component = PlatformComponentBase.CreatePlatformComponent(clientInfo);

                            if (component != null)
                            {
                                component.CustomDllList = new List<CustomDll>();
                                // Each component gets its own copies of the client's custom DLL
                                // entries.
                                foreach (CustomDll cdll in clientInfo.CustomDLL)
                                {
                                    component.CustomDllList.Add(cdll.Clone());
                                }

                                clientInfo.Component = component;
                                this.AddComponentData(clientInfo);
                                this.componentTable[clientInfo.Name] = clientInfo;
                                if (App.AppManager == clientInfo.Name)
                                {
                                    // Uses the bridge, so PlatformLoaded must have set customSdk
                                    // first.
                                    AppManagerComponentBase.CreateManagedObjects(this.customSdk);
                                }

                                Tracing.Instance.LogTrace("TraceInfo", App.AppName, "Loading Component" + clientInfo.Name);
                            }
                            else
                            {
                                Tracing.Instance.LogTrace("TraceInfo", App.AppName, "Null Component" + clientInfo.Name);
                            }
                        }
                    }
                }
            }
        }
    }
}
