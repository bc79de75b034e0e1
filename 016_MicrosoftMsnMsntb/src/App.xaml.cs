////
//// ObsidianApp.App
////
namespace Microsoft.Msn.Msntb
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices.Automation;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Threading;
    using IEHost;
    using Microsoft.Msn.BRManagedExtension;
    using Microsoft.Msn.Msntb.Config;
    using Microsoft.Msn.Msntb.ObsidianCommon;
    using Microsoft.Msn.Msntb.Tasks;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Microsoft.Msn.WLManagedExtension;

    #endregion

    /// <summary>
    /// This is the application object for your control/task.  Once you define your control/task in the
    /// settings.xml file and the xap file, the framework will load your control by finding
    /// the class with this name.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class App : PlatformComponentBase
    {
        #region Public Constants

        /// <summary>
        /// Keys looked up in the data dictionary that the platform passes to CreateControl and that
        /// is kept on each flyout's Tag. CreateFlyout and RecordFlyoutOpenTime read FlyoutTypeKey.
        /// RecordFlyoutOpenTime reads ButtonConfigIdKey and ButtonClickTimeKey.
        /// </summary>
        internal const string FlyoutTypeKey = "FlyoutType";
        /// <summary>
        /// CreateBingRewardsClientWrapper compares this with CustomDllList names ignoring case.
        /// WindowsLiveCustomDll instead matches "WLExtension" exactly.
        /// </summary>
        internal const string SearchAppExtensionName = "SearchAppExtension";
        internal const string ButtonConfigIdKey = "ButtonConfigId";
        internal const string ButtonPositionKey = "ButtonPosition";
        internal const string ButtonClickTimeKey = "ButtonClickTime";

        /// <summary>
        /// Values of FlyoutTypeKey that CreateFlyout switches on. StandardFlyout is then resolved
        /// further by the button config type.
        /// </summary>
        internal const string StandardFlyout = "StandardFlyout";
        internal const string OverflowFlyoutName = "OverflowFlyout";

        // directory name for images
        internal const string ImagePath = "Images/";

        // type values of standard flyout's
        internal const string DialogFlyout = "DialogFlyout";
        /// <summary>
        /// More FlyoutTypeKey values for CreateFlyout's switch. A C# string switch compares
        /// ordinally and case-sensitively, so the platform must send exactly these spellings or no
        /// flyout is built.
        /// </summary>
        internal const string SIASFlyout = "SIASFlyout";
        internal const string WindowsLiveSignOutFlyout = "WLSignOut";

        internal const string ImThisPageFlyout = "ImThisPageFlyout";
        internal const string HotmailFlyout = "WLMail";

        #endregion

        #region Private Constants

        private const string PanelControlName = "ObsidianApp";
        private const string JewelControlName = "MsnJewel";
        /// <summary>
        /// ResourcePath, PrimaryXmlFileName and LocalAssemblyName are handed to the ResourceMgr
        /// constructor in InitializeUIComponent.
        /// </summary>
        private const string ResourcePath = "Resources";
        private const string PrimaryXmlFileName = "Settings/appsettings.xml";
        private const string LocalAssemblyName = "ObsidianApp";

        #endregion

        #region Private Fields

        /// <summary>
        /// Static, and overwritten by every App constructor with the version of the executing
        /// assembly. It is exposed through AppVersion.
        /// </summary>
        private static Version appVersion;

        // Event helper for destroying controls;
        private Action destroyingControl;
        /// <summary>
        /// Every wrapper returned by CreateControl is recorded here. ControlResourcesLoaded can
        /// then fill in wrappers created before resources existed, and DestroyControls can dispose
        /// their visuals.
        /// </summary>
        private List<PlatformControlWrapper> controls;
        /// <summary>
        /// Stays Guid.Empty until InitializeUIComponent stores the platform's id.
        /// </summary>
        private static Guid panelComponentId = Guid.Empty;
        /// <summary>
        /// While true, the next CreateControl call does the one-time toolbar event hookup.
        /// DestroyControls sets it back to true, so a later round of controls hooks up again.
        /// </summary>
        private bool initialLoad;
        /// <summary>
        /// The dispatcher, resources and currentInstance are static. The most recently constructed
        /// App therefore backs every static property below.
        /// </summary>
        private static Dispatcher dispatcher;
        private static ResourceDictionary resources;
        private static App currentInstance;
        private WindowsLiveEvents windowsLiveEvents;
        private TBIdentity identity;
        /// <summary>
        /// Loaded lazily from CustomDllList by the WindowsLiveCustomDll property. The same handle
        /// is passed to TBIdentity, Contacts and HotmailData.
        /// </summary>
        private ScriptObject windowsLiveCustomDll;
        private ProcessLauncher processLauncher;
        /// <summary>
        /// Once true, GetIEVersion returns browserVersion without querying the browser again.
        /// Nothing in this class resets it.
        /// </summary>
        private bool browserVersionCache;
        /// <summary>
        /// Holds 6, 7 or 8. It stays 0 when the browser is not WebBrowserType.IE or its version
        /// string starts with any other character.
        /// </summary>
        private int browserVersion;
        private Storage storage;
        private ResourceMgr resourceMgr;
        /// <summary>
        /// Set true at the end of ControlResourcesLoaded and false in DisposeUIComponent. It
        /// decides whether CreateControl builds a visual immediately or returns an empty wrapper to
        /// be filled later.
        /// </summary>
        private bool resourcesLoaded;
        private SystemInformation sysInfo;
        /// <summary>
        /// Set by OnToolbarHidden and cleared by OnToolbarVisible. Content download therefore
        /// restarts only after a real hide.
        /// </summary>
        private bool isToolbarHidden;
        /// <summary>
        /// Set from outside through CloseTrace. DestroyControls ends and disposes it, then clears
        /// it.
        /// </summary>
        private EtwTrace closeTrace;
        private Contacts contacts;
        private HotmailData hotmailData;
        private BingRewardsEvents bingRewardsEvents;
        private BRClient bingRewardsClientWrapper;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the App class.
        /// </summary>
        public App()
        {
            appVersion = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version;
            // Loads the markup-defined part of this partial class before any static fields that
            // depend on the application are filled.
            this.InitializeComponent();

            //
            // set global fields
            //
            currentInstance = this;

            // Captures the dispatcher of the platform's root visual once. The static Dispatcher
            // property and ToolbarEvents.Initialize use it later.
            dispatcher = (((Application)PlatformApplicationBase.Current).RootVisual).Dispatcher;

            resources = PlatformApplicationCore.Rsrc;

            this.initialLoad = true;
            this.controls = new List<PlatformControlWrapper>();

            // setup destroyingControl of null lambda to guarantee it is not null
            this.destroyingControl = () => { };
        }

        #endregion

        #region Internal Events

        /// <summary>
        /// Adding or removing handlers locks on this App, so concurrent subscribers cannot lose
        /// each other's delegate. The constructor's empty lambda is never removed, so
        /// DestroyControls can invoke the field without a null check even after every subscriber
        /// unsubscribes.
        /// </summary>
        internal event Action DestroyingControl
        {
            add
            {
                lock (this)
                {
                    this.destroyingControl += value;
                }
            }

            remove
            {
                lock (this)
                {
                    this.destroyingControl -= value;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the global storage object.
        /// </summary>
        internal static Storage Storage
        {
            get
            {
                // Returns null until InitializeUIComponent has created the storage, and requires
                // that an App has been constructed.
                return currentInstance.storage;
            }
        }

        public override List<string> ResourceKeyList
        {
            get
            {
                // Passes the component URI of App.xaml to AppResourceKeys, which supplies the list
                // of resource keys this component contributes.
                return AppResourceKeys("/ObsidianApp;component/App.xaml");
            }
        }

        internal static Guid PanelComponentId
        {
            get
            {
                return panelComponentId;
            }
        }

        /// <summary>
        /// Gets an instance of the current app object.
        /// </summary>
        internal static App CurrentInstance
        {
            get
            {
                return currentInstance;
            }
        }

        /// <summary>
        /// Gets the ResourceMgr object
        /// </summary>
        internal static ResourceMgr ResourceMgr
        {
            get
            {
                return currentInstance.resourceMgr;
            }
        }

        /// <summary>
        /// Gets the global Dispatcher object.
        /// </summary>
        internal static Dispatcher Dispatcher
        {
            get
            {
                return dispatcher;
            }
        }

        /// <summary>
        /// Gets the global ResourceDictionary object.
        /// </summary>
        internal static ResourceDictionary Resources
        {
            get
            {
                return resources;
            }
        }

        /// <summary>
        /// Gets Toolbar version.
        /// </summary>
        internal static Version AppVersion
        {
            get
            {
                return appVersion;
            }
        }

        /// <summary>
        /// Gets a reference to the system information object.
        /// </summary>
        internal static SystemInformation SystemInformation
        {
            get
            {
                return currentInstance.sysInfo;
            }
        }

        internal static WindowsLiveEvents WindowsLiveEvents
        {
            get
            {
                // Created on first access, and again after DestroyControls disposes it and sets
                // the field to null. Callers holding an old reference keep a disposed object.
                if (currentInstance.windowsLiveEvents == null)
                {
                    currentInstance.windowsLiveEvents = new WindowsLiveEvents();
                }

                return currentInstance.windowsLiveEvents;
            }
        }

        internal static BingRewardsEvents BingRewardsEvents
        {
            get
            {
                // Follows the same lazy pattern as WindowsLiveEvents. DestroyControls disposes it
                // and sets it to null, so the next access builds a fresh instance.
                if (currentInstance.bingRewardsEvents == null)
                {
                    currentInstance.bingRewardsEvents = new BingRewardsEvents();
                }

                return currentInstance.bingRewardsEvents;
            }
        }

        internal static BRClient BingRewardsClientWrapper
        {
            get
            {
                // CreateBingRewardsClientWrapper assigns this. DestroyControls does not clear it,
                // so once set, later calls to CreateBingRewardsClientWrapper return false without
                // reloading.
                return currentInstance.bingRewardsClientWrapper;
            }

            set
            {
                currentInstance.bingRewardsClientWrapper = value;
            }
        }

        internal HotmailData HotmailData
        {
            get
            {
                // Built with whatever WindowsLiveCustomDll returns, which is null when no
                // "WLExtension" entry exists or its file was not found.
                if (this.hotmailData == null)
                {
                    this.hotmailData = new HotmailData(this.WindowsLiveCustomDll);
                }

                return this.hotmailData;
            }
        }

        /// <summary>
        /// Gets a reference to the Windows Live Identity object.
        /// </summary>
        internal TBIdentity Identity
        {
            get
            {
                // The getter constructs a TBIdentity whenever the field is null, so it never
                // returns null unless the constructor throws. DestroyControls disposes and clears
                // it, which makes the next access create a new one.
                if (this.identity == null)
                {
                    this.identity = new TBIdentity(this.WindowsLiveCustomDll);
                }

                return this.identity;
            }
        }

        internal Contacts MessengerContacts
        {
            get
            {
                if (this.contacts == null)
                {
                    // Follows the same lazy pattern as Identity, sharing the same dll handle.
                    // DestroyControls disposes and clears it.
                    this.contacts = new Contacts(this.WindowsLiveCustomDll);
                }

                return this.contacts;
            }
        }

        internal EtwTrace CloseTrace
        {
            set
            {
                // Write-only. The stored trace is ended and disposed only when DestroyControls
                // runs.
                this.closeTrace = value;
            }
        }

        /// <summary>
        /// Gets the process launcher instance for this component instance.
        /// </summary>
        internal ProcessLauncher ProcessLauncher
        {
            get
            {
                if (this.processLauncher == null)
                {
                    // The platform launcher is fetched once per instance. DisposeUIComponent
                    // disposes it but leaves the field set.
                    this.processLauncher = PlatformApplicationBase.GetProcessLauncher();
                }

                return this.processLauncher;
            }
        }

        /// <summary>
        /// Gets the windows live custom dll managed handle
        /// </summary>
        private ScriptObject WindowsLiveCustomDll
        {
            get
            {
                if (this.windowsLiveCustomDll == null)
                {
                    // Scans CustomDllList for the first entry named exactly "WLExtension". A
                    // FileNotFoundException is swallowed and the field stays null, so every later
                    // access scans and tries to load again. Any other exception from Load
                    // propagates to the caller.
                    foreach (var dll in this.CustomDllList)
                    {
                        if (dll.Name == "WLExtension")
                        {
                            try
                            {
                                this.windowsLiveCustomDll = dll.Load();
                            }
                            catch (FileNotFoundException)
                            {
                            }

                            // Stops at the first matching name whether or not the load succeeded.
                            // A second entry with the same name is never tried.
                            break;
                        }
                    }
                }

                return this.windowsLiveCustomDll;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called by the platform to initialize a UI component
        /// </summary>
        /// <param name="componentId">Identifies the UI component instance to initialize</param>
        public override void InitializeUIComponent(Guid componentId)
        {
            // notify the base app we are initialiting
            base.InitializeUIComponent(componentId);

            // Stored before SystemInformation is created, because the next line reads it back
            // through PanelComponentId.
            panelComponentId = componentId;

            // create system information objects
            this.sysInfo = new SystemInformation(PanelComponentId);

            // Tracing initialization
            var etwStorageHandler = new PlatformStorageFile(componentId);
            // A storage built on the component's platform file. The same instance is handed to
            // ResourceMgr here and to TaskController.Start when the panel is built.
            this.storage = new Storage(etwStorageHandler);

            // setup the resource manager and handlers
            this.resourceMgr = new ResourceMgr("ObsidianEventsName", this.storage, ResourcePath, "ObsidianAppRsrc", LocalAssemblyName, PrimaryXmlFileName, this.ControlResourcesLoaded);
            // Loads resources for the machine's locale, brand and distributor.
            // ControlResourcesLoaded, passed to the constructor above, is the callback that builds
            // any controls still waiting for resources.
            this.resourceMgr.Load(this.sysInfo.Locale, this.sysInfo.Brand, this.sysInfo.Distributor);
        }

        /// <summary>
        /// CreateControl is called to create a control based on the type of control needed.  the type parameter
        /// defines which type of control we are talking about (i.e.. Host or Panel) and the pControl out parameter
        /// is where we return our control object.  Note: a derived class can only create one type of control (Host or Panel).
        /// </summary>
        /// <param name="type">Specifies the type of control to create</param>
        /// <param name="data">Data to be passed on control creation time.</param>
        /// <param name="componentId">Identifies the component requesting control creation</param>
        /// <param name="id">Identifies the instance of the control being created for this component</param>
        /// <returns>Returns a managed UI element</returns>
        public override FrameworkElement CreateControl(ControlType type, Dictionary<string, string> data, Guid componentId, int id)
        {
            // filter for first control creation to commence UI loads
            // this does not happen till hosting has finished loading
            if (this.initialLoad)
            {
                // Cleared before the hookup, so only the first CreateControl call after
                // initialization, or after DestroyControls, initializes ToolbarEvents and
                // subscribes to toolbar visibility.
                this.initialLoad = false;

                // ToolbarEvents is initialized with the data of whichever control happens to be
                // created first, plus the dispatcher captured in the constructor. DestroyControls
                // disposes it.
                ToolbarEvents.Initialize(data, dispatcher);
                StateManager stateManager = PlatformApplicationBase.StateManager;
                // These subscriptions are removed in DestroyControls, but only when the state
                // manager has an active session with a browser at that point.
                stateManager.ToolbarHidden += this.OnToolbarHidden;
                stateManager.ToolbarVisible += this.OnToolbarVisible;
            }

            // Stays null for a ControlType with no case below, and that null is what gets recorded
            // and returned.
            PlatformControlWrapper wrapper = null;

            switch (type)
            {
                case ControlType.Panel:
                    using (Tracing.Instance.BeginTrace("TracePerformance", "ObsidianApp.xaml.cs", "CreateControl Panel"))
                    {
                        wrapper = new PlatformControlWrapper();
                        wrapper.Type = ControlType.Panel;

                        // Without resources the panel wrapper has no root visual.
                        // ControlResourcesLoaded later builds the Page, registers its drag-drop
                        // bridge and starts the task controller.
                        if (this.resourcesLoaded)
                        {
                            Page panel = new Page();
                            wrapper.ControlRootVisual = panel;
                            // Drag-drop is routed through this panel's bridge. Creating an
                            // OverflowFlyout later replaces it with that flyout's bridge.
                            DragDrop.SetDragDropBridge(panel.DragDropBridge);
                            // Starts background tasks with the shared storage. DestroyControls
                            // stops them.
                            TaskController.Start(this.storage);
                        }
                    }

                    break;

                case ControlType.Jewel:
                    using (Tracing.Instance.BeginTrace("TracePerformance", "ObsidianApp.xaml.cs", "CreateControl Jewel"))
                    {
                        wrapper = new PlatformControlWrapper();
                        wrapper.Type = ControlType.Jewel;

                        if (this.resourcesLoaded)
                        {
                            wrapper.ControlRootVisual = new Jewel();
                        }
                    }

                    break;

                case ControlType.Flyout:
                    using (Tracing.Instance.BeginTrace("TracePerformance", "ObsidianApp.xaml.cs", "CreateControl Flyout"))
                    {
                        wrapper = new PlatformControlWrapper();
                        wrapper.Type = ControlType.Flyout;
                        if (this.resourcesLoaded)
                        {
                            // CreateFlyout returns null for an unknown flyout type, which leaves
                            // this wrapper without a root visual.
                            wrapper.ControlRootVisual = this.CreateFlyout(data);
                        }
                        else
                        {
                            // Keeps the creation data on the wrapper, so ControlResourcesLoaded
                            // can build the flyout once resources arrive.
                            wrapper.Tag = data;
                        }
                    }

                    break;
                case ControlType.SettingsFlyoutAutofill:
                    using (Tracing.Instance.BeginTrace("TracePerformance", "Obsidian App.xaml.cs", "CreateControl AutoFillOptions"))
                    {
                        wrapper = new PlatformControlWrapper();
                        wrapper.Type = ControlType.SettingsFlyoutAutofill;
                        if (this.resourcesLoaded)
                        {
                            wrapper.ControlRootVisual = new SettingsFlyoutAutofillContent();
                        }
                    }

                    break;
                case ControlType.SettingsFlyoutButtonCustomization:
                    using (Tracing.Instance.BeginTrace("TracePerformance", "Obsidian App.xaml.cs", "CreateControl ButtonOptions"))
                    {
                        wrapper = new PlatformControlWrapper();
                        wrapper.Type = ControlType.SettingsFlyoutButtonCustomization;
                        if (this.resourcesLoaded)
                        {
                            wrapper.ControlRootVisual = new SettingsFlyoutButtonCustomizationContent();
                        }
                    }

                    break;
                case ControlType.SignInButton:
                    using (EtwTrace childTrace = Tracing.Instance.BeginTrace("TracePerformance", "Obsidian App.xaml.cs", "CreateControl SignInButton"))
                    {
                        wrapper = new PlatformControlWrapper();
                        wrapper.Type = ControlType.SignInButton;
                        if (this.resourcesLoaded)
                        {
                            WLSignInButton signInButton = new WLSignInButton();
                            wrapper.ControlRootVisual = signInButton;
                        }

                        // Ends the trace explicitly before the using block disposes it. The other
                        // cases rely on disposal alone.
                        Tracing.EndTrace(childTrace);
                    }

                    break;
            }

            // add control to controls list to keep track of all controls created
            this.controls.Add(wrapper);

            // The same wrapper instance stays in controls. ControlResourcesLoaded may assign its
            // ControlRootVisual after it has been returned.
            return wrapper;
        }

        /// <summary>
        /// This method will be called to destroy a control indicated by the pPlatformControl parameter.
        /// If the control needed cleanup, it's done here.
        /// </summary>
        public override void DestroyControls()
        {
            // Subscribers are notified first, while flyouts, tasks, controls and the lazily
            // created services are still alive.
            this.destroyingControl();

            FlyoutMgr.Dispose();
            TaskController.Stop();

            // Only root visuals that implement IDisposable are disposed. Wrappers still waiting
            // for resources have a null visual, which the as-cast turns into null and skips.
            foreach (var wrapper in this.controls)
            {
                IDisposable disposable = wrapper.ControlRootVisual as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            // Emptying the list prevents ControlResourcesLoaded or a second DestroyControls from
            // touching wrappers that belong to the torn-down round.
            this.controls.Clear();

            var stateManager = PlatformApplicationBase.StateManager;
            // The handlers are detached only when an active session with a browser exists.
            // Otherwise the subscriptions made in CreateControl stay attached.
            if (stateManager.ActiveSession != null && stateManager.ActiveSession.Browser != null)
            {
                stateManager.ToolbarVisible -= this.OnToolbarVisible;
                stateManager.ToolbarHidden -= this.OnToolbarHidden;
            }

            if (this.closeTrace != null)
            {
                Tracing.EndTrace(this.closeTrace);
                this.closeTrace.Dispose();
                this.closeTrace = null;
            }

            // Each lazily created service is disposed and set to null, so its property getter
            // builds a fresh instance on next use.
            if (this.identity != null)
            {
                this.identity.Dispose();
                this.identity = null;
            }

            if (this.contacts != null)
            {
                this.contacts.Dispose();
                this.contacts = null;
            }

            if (this.windowsLiveEvents != null)
            {
                this.windowsLiveEvents.Dispose();
                this.windowsLiveEvents = null;
            }

            if (this.hotmailData != null)
            {
                this.hotmailData.Dispose();
                this.hotmailData = null;
            }

            if (this.bingRewardsEvents != null)
            {
                this.bingRewardsEvents.Dispose();
                this.bingRewardsEvents = null;
            }

            // Disposing ToolbarEvents and setting initialLoad to true makes the next CreateControl
            // call initialize ToolbarEvents and resubscribe.
            ToolbarEvents.Dispose();
            this.initialLoad = true;
        }

        /// <summary>
        /// This method will be called when the component should free all resources
        /// </summary>
        public override void DisposeUIComponent()
        {
            // Logging and tracing are disposed before everything else, so the teardown below
            // cannot be traced.
            Logging.Dispose();

            // There can be info lost if this disposes before other things dispose.
            Tracing.Dispose();

            this.resourceMgr.Dispose();
            // With this false, any later CreateControl returns empty wrappers until
            // ControlResourcesLoaded runs again.
            this.resourcesLoaded = false;
            this.storage.Dispose();
            this.sysInfo.Dispose();

            // NOTE: we release reator-collected references here to assist the GC
            this.windowsLiveCustomDll = null;

            // The launcher exists only if ProcessLauncher was read. The field is not cleared after
            // disposal.
            if (this.processLauncher != null)
            {
                this.processLauncher.Dispose();
            }

            // notify the base app we. are destroying the control
            base.DisposeUIComponent();
        }

        /// <summary>
        /// Returns true only when this call created the client. It returns false when a client
        /// already exists, no custom dlls are listed, none is named SearchAppExtension,
        /// RewardsSettings is null or EnableBingRewardsClient is false, or the file is missing. For
        /// example, with the setting disabled it returns false and leaves the wrapper null, so a
        /// later call can still create it.
        /// </summary>
        internal static bool CreateBingRewardsClientWrapper(int buttonPosition)
        {
            bool loaded = false;

            if (BingRewardsClientWrapper == null && CurrentInstance.CustomDllList.Count > 0)
            {
                foreach (CustomDll dll in CurrentInstance.CustomDllList)
                {
                    if (string.Compare(dll.Name, SearchAppExtensionName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        try
                        {
                            using (Tracing.Instance.BeginTrace("TracePerformance", "App.xaml.cs", "Loading BingRewardsClient dll."))
                            {
                                if (SettingsConfig.Instance.RewardsSettings != null && SettingsConfig.Instance.RewardsSettings.EnableBingRewardsClient)
                                {
                                    // The dll is loaded only after the settings check passes.
                                    // Reading BingRewardsEvents here creates that event object if
                                    // it does not exist yet.
                                    BingRewardsClientWrapper = new BRClient(dll.Load(), BingRewardsEvents, buttonPosition, SystemInformation.Locale);
                                    BingRewardsClientWrapper.RegisterForBrowserEvents();
                                    loaded = true;
                                }
                            }
                        }
                        catch (FileNotFoundException)
                        {
                            // A missing file is logged with the dll's path and reported as false.
                            // Other exceptions propagate. The loop then breaks after the first
                            // matching name.
                            Tracing.Instance.LogTrace("TraceError", "App.xaml.cs", "Can't load BingRewardsClient dll: " + dll.Path);
                        }

                        break;
                    }
                }
            }

            return loaded;
        }

        /// <summary>
        /// Asks the native host platform for the status. The result is NotInstalled when there is
        /// no platform object or the call returns null. Otherwise the value is converted to an int
        /// and cast to IdcrlInstallStatus, so a number outside the enum's members still passes
        /// through as-is.
        /// </summary>
        internal static IdcrlInstallStatus IsSigninAssistantInstalled()
        {
            IdcrlInstallStatus installStatus = IdcrlInstallStatus.NotInstalled;

            if (PlatformApplicationBase.NativeHost.Platform != null)
            {
                object retval = PlatformApplicationBase.NativeHost.Platform.Invoke("GetSigninAssistantInstallStatus");
                if (retval != null)
                {
                    installStatus = (IdcrlInstallStatus)Convert.ToInt32(retval, CultureInfo.InvariantCulture);
                }
            }

            return installStatus;
        }

        internal bool IsSignedIn()
        {
            bool isSignedIn = false;

            if (this.Identity != null)
            {
                // Reading Identity creates the TBIdentity if needed, so this asks the identity
                // object even right after DestroyControls.
                isSignedIn = this.Identity.IsUserSignedIn();
            }

            return isSignedIn;
        }

        /// <summary>
        /// Opens url in the active session's browser, and does nothing if there is no browser. For
        /// browser version 6, 7 or 8 and a signed-in user, it first calls TransferAuthStateToIE. If
        /// that reports true, the method returns without calling Navigate. If it reports false or
        /// null, the page is opened directly. Version 6 uses ShowDoNotCacheCookies, while 7 and 8
        /// navigate plainly. Any other version, including 0 for non-IE browsers, navigates plainly.
        /// </summary>
        internal void OpenLink(string url, bool glink)
        {
            // ActiveSession is dereferenced without a check, so it must exist whenever this is
            // called.
            WebBrowser webBrowser = PlatformApplicationBase.StateManager.ActiveSession.Browser;
            if (webBrowser != null)
            {
                // Computed once and cached per instance. See GetIEVersion for how the version
                // string maps to 6, 7, 8 or 0.
                int ieVersion = this.GetIEVersion();

                if (6 == ieVersion)
                {
                    // IE 6  - WebBrowser control supports Navigate2() method with postdata and headers
                    if (this.Identity != null)
                    {
                        if (this.identity.IsUserSignedIn())
                        {
                            bool isSessionUpdated = false;
                            // The glink flag is passed straight through. The returned object is
                            // converted with Convert.ToBoolean, so both a boxed true and the
                            // string "True" count as an updated session.
                            object isSessionUpdatedObject = this.Identity.TransferAuthStateToIE(url, glink);
                            if (isSessionUpdatedObject != null)
                            {
                                isSessionUpdated = Convert.ToBoolean(isSessionUpdatedObject, CultureInfo.InvariantCulture);
                            }

                            if (!isSessionUpdated)
                            {
                                //// A failed isSessionUpdated means the current Peidlisp cookies from Consumer's NamedCookies
                                //// in the client are the same as that in the server. No need to do restart cookiewall. Now
                                //// on a failure, opening the page as is with IE expiring cookies.
                                //// NOTE: We dont want to create a fresh session here, because this user can still be a 'signed-in' user (because of Consumer's 
                                //// named cookies) and if we create new session here, we would make the 'bring to page' behaviour work incorrectly.

                                webBrowser.Navigate(url, IEShowFlags.ShowDoNotCacheCookies);
                                return;
                            }
                        }
                        else
                        {
                            // Nav normally if not logged in.
                            webBrowser.Navigate(url, IEShowFlags.ShowDoNotCacheCookies);
                            return;
                        }
                    }
                }
                else if ((7 == ieVersion) || (8 == ieVersion))
                {
                    // IE 7/8 - WebBrowser control does not support Navigate2() with postdata and headers
                    if (this.Identity != null)
                    {
                        if (this.identity.IsUserSignedIn())
                        {
                            bool isSessionUpdated = false;
                            // Uses the same transfer as the version 6 branch. The difference is
                            // only in how the fallback navigation below is made.
                            object isSessionUpdatedObject = this.Identity.TransferAuthStateToIE(url, glink);
                            if (isSessionUpdatedObject != null)
                            {
                                isSessionUpdated = Convert.ToBoolean(isSessionUpdatedObject, CultureInfo.InvariantCulture);
                            }

                            if (!isSessionUpdated)
                            {
                                //// A failed isSessionUpdated means the current Peidlisp cookies from Consumer's NamedCookies
                                //// in the client are the same as that in the server. No need to do restart cookiewall. Now
                                //// on a failure, opening the page as is with IE expiring cookies.
                                //// NOTE: We dont want to create a fresh session here, because this user can still be a 'signed-in' user (because of Consumer's 
                                //// named cookies) and if we create new session here, we would make the 'bring to page' behaviour work incorrectly.

                                webBrowser.Navigate(url);
                                return;
                            }
                        }
                        else
                        {
                            // Nav normally if not logged in.
                            webBrowser.Navigate(url);
                            return;
                        }
                    }
                }
                else
                {
                    // Not sure whether this will be a case for other IE versions or anything
                    webBrowser.Navigate(url);
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Logs total time elapsed from when the button was clicked to when the flyout is loaded.
        /// </summary>
        /// <param name="data">Collection of parameters of the flyout being opened, passed from platform.</param>
        private static void RecordFlyoutOpenTime(Dictionary<string, string> data)
        {
            string buttonClickTimeString;
            DateTime buttonClickTime;

            // Nothing is logged when the click time is missing or cannot be parsed with the
            // invariant culture and round-trip kind.
            if (data.TryGetValue(ButtonClickTimeKey, out buttonClickTimeString) &&
                DateTime.TryParse(buttonClickTimeString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out buttonClickTime))
            {
                string buttonConfigId;
                // A non-empty ButtonConfigId takes priority and ends the method. The FlyoutType
                // message below is written only when that id is absent or empty.
                if (data.TryGetValue(ButtonConfigIdKey, out buttonConfigId) && !string.IsNullOrEmpty(buttonConfigId))
                {
                    // Logging for a standard flyout.
                    Tracing.Instance.LogTrace(
                        "TracePerformance",
                        "App.xaml.cs",
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Standard flyout opened for :: {0} :: category at {1}. Total time taken: {2} milliseconds.",
                            buttonConfigId,
                            DateTime.Now.ToString(CultureInfo.InvariantCulture),
                            Math.Round(DateTime.Now.Subtract(buttonClickTime).TotalMilliseconds).ToString(CultureInfo.InvariantCulture)));
                    return;
                }

                string flyoutType;
                if (data.TryGetValue(FlyoutTypeKey, out flyoutType))
                {
                    // Logging for a predefined flyout.
                    Tracing.Instance.LogTrace(
                        "TracePerformance",
                        "App.xaml.cs",
                        string.Format(
                            CultureInfo.InvariantCulture,
                            ":: {0} :: opened at {1}. Total time taken: {2} milliseconds.",
                            flyoutType,
                            DateTime.Now.ToString(CultureInfo.InvariantCulture),
                            Math.Round(DateTime.Now.Subtract(buttonClickTime).TotalMilliseconds).ToString(CultureInfo.InvariantCulture)));
                }
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for null data. ButtonData is built from the data before the
        /// type is checked. The method returns null when FlyoutTypeKey is missing or unknown, or
        /// when a standard flyout's config type is not Channel, Stocks, Weather or BingRewards.
        /// </summary>
        private FrameworkElement CreateFlyout(Dictionary<string, string> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            FrameworkElement flyout = null;
            string flyoutType;
            var buttonData = new ButtonData(data);

            if (data.TryGetValue(FlyoutTypeKey, out flyoutType))
            {
                switch (flyoutType)
                {
                    case StandardFlyout:
                        // For standard flyouts the concrete class comes from the button's
                        // configuration type rather than from the flyout type string.
                        switch (buttonData.Config.Type)
                        {
                            case Microsoft.Msn.Msntb.Config.ButtonConfigType.Channel:
                                flyout = new ChannelFlyout(buttonData);
                                break;

                            case Microsoft.Msn.Msntb.Config.ButtonConfigType.Stocks:
                                flyout = new StocksFlyout(buttonData);
                                break;

                            case Microsoft.Msn.Msntb.Config.ButtonConfigType.Weather:
                                flyout = new WeatherFlyout(buttonData);
                                break;

                            case Microsoft.Msn.Msntb.Config.ButtonConfigType.BingRewards:
                                flyout = new RewardsFlyout(buttonData);
                                break;
                        }

                        break;

                    case OverflowFlyoutName:
                        {
                            var temp = new OverflowFlyout(buttonData);
                            // Drag-drop is rerouted to the overflow flyout's bridge, replacing
                            // whatever bridge the panel registered.
                            DragDrop.SetDragDropBridge(temp.DragDropBridge);
                            flyout = temp;
                        }

                        break;

                    case DialogFlyout:
                        flyout = new DialogFlyout(buttonData);
                        break;

                    case SIASFlyout:
                        flyout = new SIASFlyout(buttonData);
                        break;

                    case HotmailFlyout:
                        flyout = new HotmailFlyout(buttonData);
                        break;

                    case WindowsLiveSignOutFlyout:
                        // This is the only flyout built without the button data. It still gets the
                        // data on its Tag below for timing.
                        flyout = new WLSignOut();
                        break;

                    case ImThisPageFlyout:
                        flyout = new ImFlyout(buttonData);
                        break;
                }

                if (flyout != null)
                {
                    // The Tag carries the original data, so FlyoutLoaded can read the click time
                    // and identifiers when the flyout appears.
                    flyout.Tag = data;
                    // FlyoutLoaded detaches itself on the first Loaded event, so open time is
                    // logged once per flyout even if it is loaded again.
                    flyout.Loaded += this.FlyoutLoaded;
                }
            }

            return flyout;
        }

        private void ControlResourcesLoaded()
        {
            using (Tracing.Instance.BeginTrace("TracePerformance", "ObsidianApp.xaml.cs", "Initializing Settings Completed"))
            {
                // Strings and settings are initialized from the resource manager first. The
                // download manager's pool size and no-cache parameter are then copied from the
                // freshly initialized settings.
                AppStrings.Instance.Initialize(ResourceMgr);
                SettingsConfig.Instance.Initialize(ResourceMgr, SystemInformation);
                DownloadManager.Instance.MaxClients = SettingsConfig.Instance.DownloadMangerSettings.WebClientPoolSize;
                DownloadManager.Instance.NoCacheParameter = SettingsConfig.Instance.DownloadMangerSettings.NoCacheParameter;
            }

            // Every tracked wrapper of a handled type gets a newly built visual here, including
            // any that already had one. Flyout wrappers are rebuilt only from the data stashed in
            // their Tag.
            foreach (PlatformControlWrapper control in this.controls)
            {
                switch (control.Type)
                {
                    case ControlType.Panel:
                        using (Tracing.Instance.BeginTrace("TracePerformance", "ObsidianApp App.xaml.cs", "ControlResourcesLoaded Panel"))
                        {
                            Page panel = new Page();
                            control.ControlRootVisual = panel;
                            DragDrop.SetDragDropBridge(panel.DragDropBridge);
                            TaskController.Start(this.storage);
                        }

                        break;

                    case ControlType.Jewel:
                        using (Tracing.Instance.BeginTrace("TracePerformance", "ObsidianApp.xaml.cs", "ControlResourcesLoaded Jewel"))
                        {
                            control.ControlRootVisual = new Jewel();
                        }

                        break;

                    case ControlType.Flyout:
                        using (Tracing.Instance.BeginTrace("TracePerformance", "ObsidianApp.xaml.cs", "ControlResourcesLoaded Flyout"))
                        {
                            // A flyout created after resources loaded has no Tag on its wrapper
                            // and is skipped. The Tag is cleared once used, so the data is
                            // consumed only once.
                            if (control.Tag != null)
                            {
                                var data = control.Tag as Dictionary<string, string>;

                                if (data != null)
                                {
                                    control.ControlRootVisual = this.CreateFlyout(data);
                                }

                                control.Tag = null;
                            }
                        }

                        break;
                    case ControlType.SettingsFlyoutAutofill:
                        using (Tracing.Instance.BeginTrace("TracePerformance", "Obsidian App.xaml.cs", "ControlResourcesLoaded AutoFillOptions"))
                        {
                            control.ControlRootVisual = new SettingsFlyoutAutofillContent();
                        }

                        break;
                    case ControlType.SettingsFlyoutButtonCustomization:
                        using (Tracing.Instance.BeginTrace("TracePerformance", "Obsidian App.xaml.cs", "ControlResourcesLoaded ButtonOptions"))
                        {
                            control.ControlRootVisual = new SettingsFlyoutButtonCustomizationContent();
                        }

                        break;

                    case ControlType.SignInButton:
                        using (Tracing.Instance.BeginTrace("TracePerformance", "Obsidian App.xaml.cs", "CreateControl SignInButton"))
                        {
                            control.ControlRootVisual = new WLSignInButton();
                        }

                        break;
                }
            }

            // Set only after every pending wrapper is filled. From then on, CreateControl builds
            // visuals immediately instead of deferring them.
            this.resourcesLoaded = true;
        }

        private void FlyoutLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                // Unsubscribing first means a later Loaded event on the same element will not log
                // its open time again.
                element.Loaded -= this.FlyoutLoaded;

                var flyoutData = element.Tag as Dictionary<string, string>;

                if (flyoutData != null)
                {
                    RecordFlyoutOpenTime(flyoutData);
                }
            }
        }

        private void OnToolbarHidden(bool isDisabled)
        {
            // The isDisabled argument is not used. Any hide stops content downloads and is
            // remembered for OnToolbarVisible.
            ToolbarEvents.Instance.FireStopContentDownload();
            this.isToolbarHidden = true;
        }

        private void OnToolbarVisible(bool isEnabled)
        {
            // Downloads are restarted only when a hide was seen earlier. A visible event that
            // arrives without a prior hide fires nothing.
            if (this.isToolbarHidden)
            {
                ToolbarEvents.Instance.FireStartContentDownload();
            }

            this.isToolbarHidden = false;
        }

        private int GetIEVersion()
        {
            // On the first call, this reads the browser type and version from the active session,
            // which must exist. Only the first character of the version string is examined:
            // "8.0.7601" gives 8, while "9.0" or "10.0" give 0 because '9' and '1' fall to the
            // default case.
            if (this.browserVersionCache == false)
            {
                WebBrowser webBrowser = PlatformApplicationBase.StateManager.ActiveSession.Browser;
                if (webBrowser.GetBrowserType() == WebBrowserType.IE)
                {
                    string version = webBrowser.GetBrowserVersion();

                    if (!string.IsNullOrEmpty(version))
                    {
                        switch (version[0])
                        {
                            case '6':
                                this.browserVersion = 6;
                                break;

                            case '7':
                                this.browserVersion = 7;
                                break;

                            case '8':
                                this.browserVersion = 8;
                                break;

                            default:
                                break;
                        }
                    }
                }

                // The result is cached even when it is 0, whether from a non-IE browser or an
                // empty version string, so later calls never query the browser again.
                this.browserVersionCache = true;
            }

            return this.browserVersion;
        }
        #endregion
    }
}
