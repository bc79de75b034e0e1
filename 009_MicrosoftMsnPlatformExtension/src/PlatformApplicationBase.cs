namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Xml.Linq;

    /// <summary>
    /// The PlatformApplicationBase: The main integration point into 
    /// Silverlight app model when packaged in a trusted Windows Native Application.
    /// 
    /// To use, simply sub-class this class, and add an instance of it
    /// as a resource, the Application class identifying it as the "Application"
    /// Note: To achieve that, add an instance of your new class to 
    /// Application.xaml like this:
    /// 
    ///     &lt;Application x:Class="TestApp.MyApp"  
    ///                    xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
    ///                    xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
    ///                    xmlns:platform="clr-namespace:Microsoft.Msn.PlatformExtension;assembly=PlatformExtension"&gt; 
    ///         &lt;Application.Resources&gt;
    ///             &lt;platform:PlatformApplicationBase x:Key="Platform" /&gt; 
    ///         &lt;/Application.Resources&gt;
    ///     &lt;/Application&gt;
    /// </summary>
    public abstract partial class PlatformApplicationBase : PlatformApplicationCore, IPlatformApplication
    {
        /// <summary>
        /// relative path to the client manifest - appended to 
        /// application base storage
        /// </summary>
        protected const string ClientManifestPath = "AppManager\\CM.xml";

        /// <summary>
        /// Name of the method on the native app object to retrieve the platfom bridge script object from.
        /// </summary>
        private const string GetPlatformBridge = "GetPlatformBridge";

        /// <summary>
        /// How many times GetClientInfo tries to open a manifest that is in use.
        /// </summary>
        private const int ManifestOpenAttempts = 200;

        /// <summary>
        /// Single/static instance of the current app
        /// </summary>
        private static PlatformApplicationBase current;
 
        /// <summary>
        /// Reference to the current UI thread dispatcher.
        /// </summary>
        private System.Windows.Threading.Dispatcher dispatcher;

        /// <summary>
        /// Lookup table containing client data - used to 
        /// provide finer granularity than the one provided by 
        /// ClientExtensions.
        /// </summary>
        private Dictionary<Guid, ClientData> componentData = new Dictionary<Guid, ClientData>();

        /// <summary>
        /// List of active application components
        /// </summary>
        private List<Guid> activeComponents = new List<Guid>();

        /// <summary>
        /// Advanced session manager
        /// </summary>
        private StateManager stateManager = new StateManager();

        /// <summary>
        /// Object representing the HOST native app - any parent scriptable
        /// application that has loaded the trusted flyout.
        /// </summary>
        private NativeHost nativeHost;

        /// <summary>
        /// Script object representing an (untrusted) bridge. 
        /// </summary>
        private ScriptObject customBridge;

        /// <summary>
        /// Global Id assigned by native HOST.
        /// </summary>
        private int globalId;

        /// <summary>
        /// Root visual representing this application
        /// </summary>
        private PlatformApplicationRootVisual rootVisual;

        /// <summary>
        /// The horizontal XAML scale setting
        /// </summary>
        private double dpiXscale;

        /// <summary>
        /// The vertical XAML scale setting
        /// </summary>
        private double dpiYscale;

        /// <summary>
        /// Flippy event to notify child components that the native application has flipped the app.
        /// </summary>
        private Action flippyEvent = () => { };

        /// <summary>
        /// Application.CloseFlyout interface event handler
        /// </summary>
        private Action closeFlyoutEvent;

        /// <summary>
        /// The color identifier.
        /// </summary>
        private string colorId;

        /// <summary>
        /// The high contrast setting changed event handler
        /// </summary>
        private Action<string> highContrastEvent = delegate { };

        /// <summary>
        /// The expanded slider width has changed event
        /// </summary>
        private Action<double> expandedSliderWidthChangedEvent = delegate { };

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformApplicationBase"/> class
        /// </summary>
        protected PlatformApplicationBase()
            : base()
        {
            // The handlers are removed again in Application_Exit, so these registrations and those
            // lines must stay in step.
            this.Startup += new StartupEventHandler(this.Application_Startup);
            this.Exit += new EventHandler(this.Application_Exit);
            this.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(this.Application_UnhandledException);

            // Track the lifetime of the instance       
            current = this;
            // Registered under the name "App" so the native host can reach the ScriptableMember
            // methods.
            HtmlPage.RegisterScriptableObject("App", this);

            this.stateManager.LoadState += new StateManager.LoadStateEventHandler(this.StateManager_LoadState);
            this.stateManager.SaveState += new StateManager.SaveStateEventHandler(this.StateManager_SaveState);

            // The cast throws if the base root visual is not a PlatformApplicationRootVisual. The
            // dispatcher is taken from it here.
            this.rootVisual = (PlatformApplicationRootVisual)base.RootVisual;
            this.dispatcher = this.rootVisual.Dispatcher;
        }
        
        /// <summary>
        /// Adding a Silverlight event - Flippy
        /// </summary>
        public event Action Flippy
        {
            // Add and remove are synchronized because delegate combination is not atomic.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.flippyEvent += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.flippyEvent -= value;
            }
        }

        /// <summary>
        /// Adding a Silverlight event - CloseFlyoutEvent
        /// </summary>
        public event Action CloseFlyoutEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.closeFlyoutEvent += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.closeFlyoutEvent -= value;
            }
        }

        /// <summary>
        /// Adding a Silverlight event - HighContrastSettingChanged
        /// </summary>
        public event Action<string> HighContrastSettingChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.highContrastEvent += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.highContrastEvent -= value;
            }
        }

        /// <summary>
        /// Adding a Silverlight event - ExpandedSliderWidthChanged
        /// </summary>
        public event Action<double> ExpandedSliderWidthChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.expandedSliderWidthChangedEvent += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.expandedSliderWidthChangedEvent -= value;
            }
        }

        /// <summary>
        /// Gets the Single instance of the platform application.
        /// </summary>
        public static PlatformApplicationBase Current
        {
            get 
            {
                return current; 
            }
        }

        /// <summary>
        /// Gets the native host, and its specific scriptable native app object. 
        /// This native app object is also heavily relied on internally by the platform to perform
        /// frequently used scriptable calls into native (send message, build silverlight control, etc)
        /// </summary>
        public static NativeHost NativeHost
        {
            get 
            { 
                return Current.nativeHost; 
            }
        }

        /// <summary>
        /// Gets the StateManager singleton instance
        /// Note: StateManager state/session API's are used 
        /// to persist/load static state between individual 
        /// hosting silverlight controls in hosting applications.
        /// </summary>
        public static StateManager StateManager
        {
            get 
            { 
                return Current.stateManager; 
            }
        }

        /// <summary>
        /// Gets the Global Id assigned by the hosting native app to a given silverlight control.
        /// </summary>
        public static int GlobalId
        {
            get 
            {
                return Current.globalId; 
            }
        }

        /// <summary>
        /// Gets a global reference to the cached UI thread dispatcher
        /// </summary>
        public static System.Windows.Threading.Dispatcher Dispatcher
        {
            get
            {
                return Current.dispatcher;
            }
        }

        /// <summary>
        /// Gets the horizontal XAML scale setting
        /// </summary>
        public double DpiXscale
        {
            get
            {
                return this.dpiXscale;
            }
        }

        /// <summary>
        /// Gets the vertical XAML scale setting
        /// </summary>
        public double DpiYscale
        {
            get
            {
                return this.dpiYscale;
            }
        }

        /// <summary>
        /// Gets the current color identifier.
        /// </summary>
        public string ColorId
        {
            get
            {
                return this.colorId;
            }
        }

        internal static string SeaportLoggingDestination
        {
            get
            {
                return Current.SeaportLoggingDestinationProtected;
            }
        }

        internal static int SeaportLoggingInteractionLinkId
        {
            get
            {
                return Current.SeaportLoggingInteractionLinkIdProtected;
            }
        }

        internal static bool SeaportLoggingEnabled
        {
            get
            {
                return Current.SeaportLoggingEnabledProtected;
            }
        }

        /// <summary>
        /// Gets the (platform wide) Platform IDispatch script object - reference to the main window 
        /// script bridge DLL, useful for accessing main window methods from this platform
        /// </summary>
        internal static ScriptObject Platform
        {
            get
            {
                return current.nativeHost.Platform;
            }
        }

        /// <summary>
        /// Gets the NativeApp IDispatch script object - the parent host application - ie the
        /// app that parented trusted flyout OR the app that is the host for the trusted flyout
        /// </summary>
        internal static ScriptObject NativeApp
        {
            get
            {
                return Current.nativeHost.NativeAppHost;
            }
        }

        /// <summary>
        /// Gets a script object representing a custom bridge.
        /// </summary>
        internal static ScriptObject CustomBridge
        {
            get
            { 
                return current.customBridge;
            }
        }

        /// <summary>
        /// Gets the Viewbox control in Chameleon.xap
        /// </summary>
        internal Grid SupportViewbox
        {
            get 
            {
                return this.SupportViewboxBase;
            }
        }

        /// <summary>
        /// Gets the main WebBrowser Flyout UI object
        /// </summary>
        internal FrameworkElement FlyoutControl
        {
            get
            {
                return this.FlyoutControlBase;
            }
        }

        /// <summary>
        /// Gets or sets the main Support Viewbox object. This object assists with flyout expansion so the control can be larger than the window
        /// </summary>
        protected virtual Grid SupportViewboxBase { get; set; }

        /// <summary>
        /// Gets or sets the main WebBrowser Flyout UI object
        /// </summary>
        protected virtual FrameworkElement FlyoutControlBase { get; set; }

        /// <summary>
        /// Gets the root visual used to host the component UI.
        /// </summary>
        protected PlatformApplicationRootVisual RootVisual
        {
            get 
            { 
                return this.rootVisual; 
            }
        }

        /// <summary>
        /// Gets or sets the type of silverlight instance to be created - embedded on a page or in a secure flyout.
        /// </summary>
        protected InstanceType Type { get; set; }

        /// <summary>
        /// Gets or sets the initial unique identifier used to construct the silverlight control.
        /// </summary>
        protected string Data { get; set; }

        /// <summary>
        /// Gets the list of active application components
        /// </summary>
        protected List<Guid> ActiveComponents
        {
            get 
            { 
                return this.activeComponents; 
            }
        }

        /// <summary>
        /// Invokes ax call to the native exe to show its catastrficUi.
        /// </summary>
        /// <param name="ex">The inner exception of a target invocation</param>
        /// <param name="source">The method that was invoked</param>
        public static void ShowCatUi(Exception ex, string source)
        {
            // The version comes from the assembly that holds this code. Throws if the native host
            // has not been loaded yet.
            current.nativeHost.NativeAppHost.Invoke("InvokeCatastrophicUI", source, new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version.ToString(), ex.ToString(), 2003u);
        }

        /// <summary>
        /// Gets a new instance of the normal Process Launcher
        /// </summary>
        /// <returns>process launcher</returns>
        public static ProcessLauncher GetProcessLauncher()
        {
            return new ProcessLauncher(NativeHost.Platform);
        }

        /// <summary>
        /// Sets the current color identifier.
        /// </summary>
        /// <param name="colorId">The new color identifier.</param>
        public void SetApplicationColorId(string colorId)
        {
            this.colorId = colorId;
        }

        /// <summary>
        /// Method representing an entry point for setting application DPI scales
        /// </summary>
        /// <param name="dpiX">horizontal DPI value</param>
        /// <param name="dpiY">vertical DPI value</param>
        /// <param name="baseDpi">base DPI value</param>
        [ScriptableMember]
        public void SetApplicationDpiScales(double dpiX, double dpiY, double baseDpi)
        {
            // The scale is the ratio to the base DPI, clamped so it is never below 1. For example,
            // 144/96 gives 1.5, and 72/96 gives 1. A baseDpi of 0 gives infinity or NaN, and NaN
            // passes the clamp.
            this.dpiXscale = dpiX / baseDpi;
            if (this.dpiXscale < 1)
            {
                this.dpiXscale = 1;
            }

            this.dpiYscale = dpiY / baseDpi;
            if (this.dpiYscale < 1)
            {
                this.dpiYscale = 1;
            }
        }

        /// <summary>
        /// Method representing the initial bootstrapping entry point for this
        /// scriptable component - in it nativeApp is the parent DLL object
        /// that can be used as a general mechanism to call back into the native app.
        /// </summary>
        /// <param name="nativeApp">The script object representing the native application.</param>
        /// <param name="hwnd">The Native Window Handle.</param>
        [ScriptableMember]
        public virtual void PlatformLoaded(ScriptObject nativeApp, int hwnd)
        {
            this.nativeHost = new NativeHost(nativeApp);
            // Flyout creation depends on this bridge. Without it PlatformCreateFlyout does
            // nothing.
            this.customBridge = (ScriptObject)nativeApp.Invoke("GetCustomBridge");
        }

        /// <summary>
        /// Signals to the host that the platform is being unloaded
        /// </summary>
        [ScriptableMember]
        public virtual void PlatformUnloaded()
        {
            this.nativeHost.Dispose();
            this.stateManager.Dispose();
            this.customBridge = null;
        }

        /// <summary>
        /// Create the instance - (window or control)
        /// </summary>
        /// <param name="type">window or control</param>
        /// <param name="data">Any data that the UI needs to build itself.</param>
        /// <param name="globalId">The Global Id assigned by the native host to this silverlight control.</param>
        [ScriptableMember]
        public virtual void CreateInstance(int type, string data, int globalId)
        {
            // A nonzero id marks a live instance. DestroyInstance sets it back to 0, which allows
            // the next CreateInstance. This means a host id of 0 is never detected as a repeat.
            if (this.globalId != 0)
            {
                throw new InvalidOperationException("Received a second CreateInstance call on the same Silverlight control without calling DestroyInstance or properly finishing DestroyInstance");
            }

            this.globalId = globalId;
            this.Type = (InstanceType)type;
            this.Data = data;
        }

        /// <summary>
        /// Creates a new session for the specified context.
        /// </summary>
        /// <param name="contextId">A unique identifier assigned by the native host to the current browser page session.
        /// This may be zero in cases where the Silverlight control is not located within the context of a logged in website
        /// session.
        /// </param>
        [ScriptableMember]
        public virtual void CreateContext(long contextId)
        {
            StateManager.CreateNewSession(contextId, 0, 0);
        }
        
        /// <summary>
        /// Sets a specific session to be active - since multiple embedded
        /// silverlight controls could exist there can be more than one session 
        /// in existance at any one time, and their IsActive flag indicates which 
        /// is being displayed.
        /// </summary>
        /// <param name="contextId">A unique identifier assigned by the native host to the current browser page session.</param>
        [ScriptableMember]
        public virtual void ActivateContext(long contextId)
        {
            StateManager.ActivateSession(contextId);
        }

        /// <summary>
        /// Destroy a specific session.
        /// </summary>
        /// <param name="contextId">A unique identifier assigned by the native host to the current browser page session.</param>
        [ScriptableMember]
        public virtual void DestroyContext(long contextId)
        {
            StateManager.DestroySession(contextId);
        }

        /// <summary>
        /// Destroy the UI Instance.
        /// Called in 2 situations - 
        ///   1. When the user signs out and the application needs to unload before a sign out.
        ///   2. The silverlight flyout needs to be closed for some reason and 
        ///      the host application may decide to reload the silverlight flyout again under 
        ///      some future situation.
        ///      
        /// Note: This will not directly destroy active native objects - those must be destroyed via the DestroyAllSessions()
        /// </summary>
        [ScriptableMember]
        public virtual void DestroyInstance()
        {
            // The id is reset first so a later CreateInstance is accepted even if the cleanup
            // below throws.
            this.globalId = 0;
            this.stateManager.DestroyAllSessions();
            this.rootVisual.Clear();
        }

        /// <summary>
        /// Reloads the applications to Silverlight 
        /// </summary>
        /// <param name="compGuid">Identifier for the component</param>
        public abstract void ReloadApplications(Guid compGuid);

        /// <summary>
        /// Fires the CloseFlyoutEvent and closes the flyout window if nobody is listening
        /// is an interface method, that when called raises an event that component implementors
        /// can listen to.
        /// </summary>
        public void FireCloseFlyoutEvent()
        {
            // With no subscribers the window is closed directly, so a close request is never lost.
            if (this.closeFlyoutEvent != null)
            {
                this.closeFlyoutEvent.Invoke();
            }
            else
            {
                Flyout.Close();
            }
        }

        /// <summary>
        /// Calls the HighContrastSettingChanged event.
        /// </summary>
        /// <param name="colorId">the new color identifier.</param>
        public void FireHighContrastSettingChangedEvent(string colorId)
        {
            // The event starts with an empty delegate, so invoking it with no subscribers is fine.
            this.highContrastEvent(colorId);
        }

        /// <summary>
        /// Gets more detailed information about components
        /// </summary>
        /// <param name="componentId">ID of the component</param>
        /// <returns>ClientData object</returns>
        internal ClientData GetComponentData(Guid componentId)
        {
            // Throws KeyNotFoundException for an unknown id.
            return this.componentData[componentId];
        }

        /// <summary>
        /// Static storage helper method, returns specific platform storage
        /// </summary>
        /// <param name="rootFolder">Root folder of provided storage</param>
        /// <returns>new Instance of the platformStorage type</returns>
        [CLSCompliant(false)]
        protected static PlatformStorageFile GetApplicationStorage(string rootFolder)
        {
            return new PlatformStorageFile(NativeHost.Platform) 
                       { RootFolderPath = rootFolder };
        }

        /// <summary>
        /// Static System Information helper 
        /// </summary>
        /// <param name="rootPath">root path of the storage</param>
        /// <returns>new Instance of the SystemInformation type</returns>
        protected static SystemInformation GetSysInformation(string rootPath)
        {
            return new SystemInformation(NativeHost.Platform, CustomBridge) 
                       { RootPath = rootPath };
        }

        /// <summary>
        /// Ease of use method for retrieving a new instance of a flyout object
        /// </summary>
        /// <param name="data">Flyout Data supplied from host to trusted flyout</param>
        /// <returns>new Instance of the Flyout type</returns>
        protected static Flyout CreateFlyout(string data)
        {
            return new Flyout(data);
        }

        /// <summary>
        /// Gets a clientInfo dictionary.
        /// </summary>
        /// <param name="clientManifestPath">path of the manifest</param>
        /// <returns>a set of clientData</returns>
        protected static Dictionary<string, ClientData> GetClientInfo(string clientManifestPath)
        {
            Dictionary<string, ClientData> dictionary = new Dictionary<string, ClientData>();
            XElement settings;

            using (PlatformStorageFile storage = PlatformApplicationBase.GetApplicationStorage(string.Empty))
            {
                // An IOException leads to a retry after a random 5 to 15 ms pause, while the file
                // may be in use; after ManifestOpenAttempts failures it reaches the caller. A missing
                // manifest ends the loop with an empty dictionary.
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        using (PlatformStorageFileStream configStream = storage.OpenFile(clientManifestPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            dictionary = Microsoft.Msn.PlatformExtension.ClientManifest.PopulateClientDataStructure(configStream, out settings);
                        }

                        break;
                    }
                    catch (FileNotFoundException)
                    {
                        break;
                    }
                    catch (IOException)
                    {
                        if (attempt >= ManifestOpenAttempts)
                        {
                            throw;
                        }
                        Thread.Sleep(new Random().Next(5, 15));
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Fires the FlippyEvent
        /// </summary>
        protected void FireFlippy()
        {
            this.flippyEvent();
        }

        /// <summary>
        /// Fires the ExpandedSliderWidthChangedEvent
        /// </summary>
        /// <param name="newWidth">The new width.</param>
        protected void FireExpandedSliderWidthChanged(double newWidth)
        {
            this.expandedSliderWidthChangedEvent(newWidth);
        }

        /// <summary>
        /// Gets the child components
        /// </summary>
        /// <returns>a list of components</returns>
        protected IEnumerable<ClientData> GetComponents()
        {
            return this.componentData.Values;
        }

        /// <summary>
        /// Gets a components client data
        /// </summary>
        /// <param name="componentId">component which we need to find out the information about</param>
        /// <returns>component data</returns>
        protected ClientData GetComponentClientData(Guid componentId)
        {
            return this.GetComponentData(componentId);
        }

        /// <summary>
        /// Adds a component to the list of known components.  
        /// </summary>
        /// <param name="data">The <see cref="ClientData"/> to be added.</param>
        /// <returns>The Guid of the clientdata.</returns>
        protected Guid AddComponentData(ClientData data)
        {
            // A fresh Guid is made for every call, so adding the same data twice creates two
            // entries.
            Guid guid = Guid.NewGuid();
            data.Id = guid;
            // The indexer replaces any existing entry with the same key instead of throwing.
            this.componentData[guid] = data;
            return guid;
        }

        /// <summary>
        /// Updates the dictionary entry associated with a component id.
        /// </summary>
        /// <param name="componentId">component that we're going to update</param>
        /// <param name="data">data to update with</param>
        protected void UpdateComponentData(Guid componentId, ClientData data)
        {
            data.Id = componentId;

            // Overwrite the specified componentId id to this data
            this.componentData[componentId] = data;
        }

        /// <summary>
        /// Application_Startup - 
        ///   Typical operations required upon silverlight application startup
        /// </summary>
        /// <param name="sender">Object representing the current app instance</param>
        /// <param name="e">StartupEventArgs for this Application.Startup event.</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Currently Unused  
        }

        /// <summary>
        /// Application Exit
        /// </summary>
        /// <param name="sender">application firing the event</param>
        /// <param name="e">event arguments</param>
        private void Application_Exit(object sender, EventArgs e)
        {
            // Remove Event Handlers
            this.stateManager.LoadState -= new StateManager.LoadStateEventHandler(this.StateManager_LoadState);
            this.stateManager.SaveState -= new StateManager.SaveStateEventHandler(this.StateManager_SaveState);
            this.Startup -= new StartupEventHandler(this.Application_Startup);
            this.Exit -= new EventHandler(this.Application_Exit);
            this.UnhandledException -= new EventHandler<ApplicationUnhandledExceptionEventArgs>(this.Application_UnhandledException);
        }

        /// <summary>
        /// StateManager_SaveState - 
        ///   Allows developers to save static state associated with a given session and Web Page state.
        /// </summary>
        /// <param name="state">state object representing the current session being saved.</param>
        /// <param name="hint">This only matters if the developer needs to manage nav state saving/loading betweenating silverlight controls
        /// in one browser page session - they can do that using this hint and attaching to the browser control in the state object to 
        /// detect when they navigate within a session.</param>
        private void StateManager_SaveState(SessionState state, StateManager.SaveHint hint)
        {
            // When a session is destroyed, both handlers are removed. On deactivation only
            // BeforeNavigate is removed, which matches LoadState adding back only BeforeNavigate
            // on reactivation.
            if (hint == StateManager.SaveHint.SessionBeingDestroyed)
            {
                state.Browser.DocumentComplete -= new WebBrowser.DocumentCompleteEventHandler(this.Browser_DocumentComplete);
                state.Browser.BeforeNavigate -= new WebBrowser.BeforeNavigateEventHandler(this.Browser_BeforeNavigate);
            }
            else if (hint == StateManager.SaveHint.SessionDeactivating)
            {
                state.Browser.BeforeNavigate -= new WebBrowser.BeforeNavigateEventHandler(this.Browser_BeforeNavigate);
            }
        }

        /// <summary>
        /// StateManager_LoadState - 
        /// <param name="state">state object representing the current session being loaded.</param>
        /// <param name="hint">hint given to allow the user to detect why the load was invoked (activated, deactivated, etc)</param>
        /// </summary>
        private void StateManager_LoadState(SessionState state, StateManager.LoadHint hint)
        {
            if (hint == StateManager.LoadHint.Activation)
            {
                state.Browser.DocumentComplete += new WebBrowser.DocumentCompleteEventHandler(this.Browser_DocumentComplete);
                state.Browser.BeforeNavigate += new WebBrowser.BeforeNavigateEventHandler(this.Browser_BeforeNavigate);
            }
            else if (hint == StateManager.LoadHint.Reactivated)
            {
                state.Browser.BeforeNavigate += new WebBrowser.BeforeNavigateEventHandler(this.Browser_BeforeNavigate);
            }
        }
        
        /// <summary>
        /// Browser_BeforeNavigate
        /// </summary>
        /// <param name="url">url string</param>
        /// <param name="httpheaders">html headers</param>
        /// <param name="refer">refernce</param>
        /// <param name="postdata">post data</param>
        /// <param name="method">get/post</param>
        /// <param name="urldest">where to go</param>
        private void Browser_BeforeNavigate(string url, string httpheaders, string refer, string postdata, string method, string urldest)
        {
        }

        /// <summary>
        /// Browser_DocumentComplete
        /// </summary>
        /// <param name="title">page title</param>
        /// <param name="url">url string</param>
        /// <param name="topLevelContainer">indicates if this is the top most container</param>
        private void Browser_DocumentComplete(string title, string url, bool topLevelContainer)
        {
        }

        /// <summary>
        /// Application_UnhandledException
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">arguments</param>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            string errorMsg = "PlatformApplicationBase Unhandled Exception!!!\r\n";

            // The message is built but not passed on anywhere, and e.Handled is left unchanged.
            if (e != null && e.ExceptionObject != null)
            {
                errorMsg += string.Format(CultureInfo.InvariantCulture, "\r\nMessage:\r\n{0}\r\n\r\nStackTrace:\r\n{1}", e.ExceptionObject.Message, e.ExceptionObject.StackTrace);
            }
        }
    }
}
