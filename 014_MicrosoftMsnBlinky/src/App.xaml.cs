/*
 * Hosts the security toolbar component. The platform asks it for flyout and button controls, and
 * it builds them once its localized resources are ready. The first CreateControl call creates the
 * shared services (system info, storage, flyout manager, logging, security events and the resource
 * manager) and starts the resource load. Controls requested before the load finishes are handed
 * out as empty wrappers, which ControlResourcesLoaded fills in later. Static accessors expose
 * those services to the other classes through the latest App instance. DestroyControls tears
 * everything down and resets the flags, so the next CreateControl starts over.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Msn.Blinky.Config;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.PlatformExtension;
using ToolbarTracing = Microsoft.Msn.Toolbar.Common.ToolbarControls.Tracing;

namespace Microsoft.Msn.Blinky
{
    [CLSCompliant(false)]
    public partial class App : PlatformComponentBase
    {
        /// <summary>
        /// Key in the control data dictionary whose value is passed to the flyout as its button
        /// status.
        /// </summary>
        internal const string CurrentState = "CurrentButtonState";
        internal const string Name = "SecurityCenter";
        private const string LocalAssemblyName = "BlinkyApp";

        /// <summary>
        /// This is the current instance of BlinkyApp.
        /// </summary>
        private static App currentInstance;
        /// <summary>
        /// Read from the executing assembly during first-time setup and passed to logging.
        /// </summary>
        private static Version appVersion;

        private static FlyoutMgr flyoutMgr;
        /// <summary>
        /// Static copy of the id given to the first CreateControl after each reset; the flyout
        /// manager is built from it.
        /// </summary>
        private static Guid componentId = Guid.Empty;

        /// <summary>
        /// Every wrapper handed out by CreateControl. It is kept so deferred controls can be filled
        /// in when resources load, and so DestroyControls can dispose them.
        /// </summary>
        private List<PlatformControlWrapper> controls = new List<PlatformControlWrapper>();

        /// <summary>
        /// True until the first CreateControl runs setup; DestroyControls sets it back so the next
        /// call rebuilds all services.
        /// </summary>
        private bool initialLoad = true;
        /// <summary>
        /// Set only at the end of ControlResourcesLoaded; while false, CreateControl returns
        /// wrappers with no visual.
        /// </summary>
        private bool resourcesLoaded = false;
        private SystemInformation sysInfo;
        private Storage storage;
        private ResourceMgr resourceMgr;
        private ToolbarSecurityCenterButton securityButton;
        private SecurityCenterEvents secEvents;

        public App()
        {
            this.InitializeComponent();

            // The static accessors below read fields from this instance, so they only return
            // values once an App has been constructed and set up.
            App.currentInstance = this;
        }

        /// <summary>
        /// Starts with an empty handler so it can be invoked with no subscribers; it is raised
        /// before teardown and after each navigation.
        /// </summary>
        internal event Action DestroyingControl = delegate { };

        public override List<string> ResourceKeyList
        {
            get
            {
                return PlatformComponentBase.AppResourceKeys("/BlinkyApp;component/App.xaml");
            }
        }

        internal static App CurrentInstance
        {
            get { return currentInstance; }
        }

        internal static ResourceMgr ResourceMgr
        {
            get { return currentInstance.resourceMgr; }
        }

        internal static SecurityCenterEvents SecEvents
        {
            get { return currentInstance.secEvents; }
        }

        internal static ToolbarSecurityCenterButton SecurityButton
        {
            get { return currentInstance.securityButton; }
        }

        internal static Storage Storage
        {
            get { return currentInstance.storage; }
        }

        internal static FlyoutMgr FlyoutMgr
        {
            get { return flyoutMgr; }
        }

        internal static SystemInformation SysInfo
        {
            get { return currentInstance.sysInfo; }
        }

        /// <summary>
        /// Returns a wrapper for the requested control type and records it in controls. For
        /// example, a Flyout requested before resources load gets a wrapper whose Tag holds the
        /// data and whose visual is null; ControlResourcesLoaded later reads that Tag and builds
        /// the flyout.
        /// </summary>
        public override FrameworkElement CreateControl(ControlType type, Dictionary<string, string> data, Guid componentId, int id)
        {
            if (initialLoad)
            {
                App.appVersion = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version;
                initialLoad = false;

                // sysInfo must be set before Logging.Initialize, which reads it through
                // App.SysInfo, and before Load, which uses its locale, brand and distributor.
                this.sysInfo = new SystemInformation(componentId);

                PlatformStorageFile platformStorage = new PlatformStorageFile(componentId);
                storage = new Storage(platformStorage);

                App.componentId = componentId;

                flyoutMgr = new FlyoutMgr(App.componentId);

                Logging.Instance.Initialize(App.componentId, App.SysInfo, appVersion);

                secEvents = new SecurityCenterEvents(CustomDllList);
                resourceMgr = new ResourceMgr("BlinkyNamespace",
                        storage,
                        "Resources",
                        "BlinkyAppRsrc",
                        LocalAssemblyName,
                        "Settings/appsettings.xml",
                        new ResourcesLoadedDelegate(ControlResourcesLoaded));
                // Completion is reported through ControlResourcesLoaded, which builds any controls
                // requested in the meantime.
                resourceMgr.Load(sysInfo.Locale, sysInfo.Brand, sysInfo.Distributor);
            }

            PlatformControlWrapper ctrl = null;

            switch (type)
            {
                case ControlType.Flyout:
                    ctrl = new PlatformControlWrapper();
                    ctrl.Type = ControlType.Flyout;
                    if (resourcesLoaded)
                    {
                        ctrl.ControlRootVisual = CreateFlyout(data);
                    }
                    else
                    {
                        // Keep the request data so the flyout can be created once resources
                        // arrive.
                        ctrl.Tag = data;
                    }

                    break;
                case ControlType.Button:
                    using (ToolbarTracing.Instance.BeginTrace("TracePerformance", "Blinky App.xaml.cs", "CreateControl Security"))
                    {
                        ctrl = new PlatformControlWrapper();
                        ctrl.Type = ControlType.Button;
                        // Without resources the wrapper stays empty, and ControlResourcesLoaded
                        // creates the button for it.
                        if (resourcesLoaded)
                        {
                            securityButton = new ToolbarSecurityCenterButton();
                            ctrl.ControlRootVisual = securityButton;
                        }
                    }

                    break;
            }

            this.controls.Add(ctrl);
            return ctrl;
        }

        /// <summary>
        /// Raises DestroyingControl first so subscribers react while the controls still exist. It
        /// then disposes every root visual that implements IDisposable and releases each service in
        /// turn. Resetting initialLoad and resourcesLoaded makes the next CreateControl repeat the
        /// full setup and defer controls until resources load again.
        /// </summary>
        public override void DestroyControls()
        {
            if (this.DestroyingControl != null)
            {
                this.DestroyingControl.Invoke();
            }

            foreach (PlatformControlWrapper item in this.controls)
            {
                IDisposable disposable = item.ControlRootVisual as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            this.controls.Clear();

            if (secEvents != null)
            {
                secEvents.CleanUp();
                secEvents = null;
            }

            if (App.FlyoutMgr != null)
            {
                FlyoutMgr.Dispose();
                flyoutMgr = null;
            }

            resourceMgr.Dispose();
            resourcesLoaded = false;

            storage.Dispose();
            sysInfo.Dispose();

            initialLoad = true;
            securityButton = null;
        }

        public override void DisposeUIComponent()
        {
            base.DisposeUIComponent();
            Logging.Instance.Dispose();
        }

        public override void CreateTask(Guid componentId)
        {
        }

        public override void DestroyTask()
        {
        }

        public override void Configure(Guid componentId, ConfigureCompleteDelegate callback)
        {
        }

        internal static void Navigate(string url)
        {
            App.Navigate(url, 0);
        }

        /// <summary>
        /// Navigates the active session's browser, then raises DestroyingControl so its subscribers
        /// run as they do on teardown.
        /// </summary>
        internal static void Navigate(string url, long flags)
        {
            SessionState activeSession = PlatformApplicationBase.StateManager.ActiveSession;
            activeSession.Browser.Navigate(url, flags);
            App.CurrentInstance.DestroyingControl.Invoke();
        }

        internal static void NavigateHomePage(long flags)
        {
            SessionState activeSession = PlatformApplicationBase.StateManager.ActiveSession;
            activeSession.Browser.NavigateHomePage(flags);
            App.CurrentInstance.DestroyingControl.Invoke();
        }

        /// <summary>
        /// Logs how long the flyout took to appear, measured from the ButtonClickTime entry parsed
        /// with invariant culture. If the entry is missing or cannot be parsed, nothing is logged.
        /// For example, a click stamped 250 ms before load gives "Total time taken: 250
        /// milliseconds".
        /// </summary>
        private static void RecordFlyoutOpenTime(Dictionary<string, string> data)
        {
            string startTime;
            DateTime dateTime = new DateTime();
            if (data.TryGetValue("ButtonClickTime", out startTime) && DateTime.TryParse(startTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out dateTime))
            {
                string logMessage2 = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Security Center flyout opened at {0}. Total time taken: {1} milliseconds.", new object[] { DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture), Math.Round(DateTime.Now.Subtract(dateTime).TotalMilliseconds).ToString(System.Globalization.CultureInfo.InvariantCulture) });
                ToolbarTracing.Instance.LogTrace("TracePerformance", "App.xaml.cs", logMessage2);
            }
        }

        /// <summary>
        /// A missing CurrentState entry gives the flyout an empty status. The data is stored in Tag
        /// so FlyoutLoaded can time the opening.
        /// </summary>
        private FrameworkElement CreateFlyout(Dictionary<string, string> data)
        {
            string buttonStatus;
            if (!data.TryGetValue(App.CurrentState, out buttonStatus))
            {
                buttonStatus = string.Empty;
            }

            FrameworkElement flyout = new SecurityCenterFlyout(buttonStatus);

            if (flyout != null)
            {
                flyout.Tag = data;
                flyout.Loaded += new RoutedEventHandler(this.FlyoutLoaded);
            }

            return flyout;
        }

        private void FlyoutLoaded(Object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            if (element != null)
            {
                // Unsubscribe first so the open time is logged only once, even if the element is
                // loaded again.
                element.Loaded -= this.FlyoutLoaded;

                Dictionary<string, string> data = element.Tag as Dictionary<string, string>;

                if (data != null)
                {
                    App.RecordFlyoutOpenTime(data);
                }
            }
        }

        /// <summary>
        /// Callback for the finished resource load. It first initializes the string and config
        /// tables from the resource manager, then walks every recorded wrapper. Flyout wrappers are
        /// built from their saved Tag data. Each button wrapper gets a new
        /// ToolbarSecurityCenterButton, which also becomes the static SecurityButton.
        /// </summary>
        private void ControlResourcesLoaded()
        {
            using (ToolbarTracing.Instance.BeginTrace("TracePerformance", "Blinky App.xaml.cs", "Initializing Settings Completed"))
            {
                Microsoft.Toolbar.Blinky.Config.AppStrings.Initialize(App.ResourceMgr);
                SecurityCenterConfig.Instance.Initialize(App.ResourceMgr);
            }

            foreach (PlatformControlWrapper item in this.controls)
            {
                switch (item.Type)
                {
                    case ControlType.Flyout:
                        if (item.Tag != null)
                        {
                            Dictionary<string, string> data = item.Tag as Dictionary<string, string>;

                            if (data != null)
                            {
                                item.ControlRootVisual = CreateFlyout(data);
                            }
                        }
                        break;

                    case ControlType.Button:
                        using (ToolbarTracing.Instance.BeginTrace("TracePerformance", "Blinky App.xaml.cs", "ControlResourcesLoaded Security"))
                        {
                            securityButton = new ToolbarSecurityCenterButton();
                            item.ControlRootVisual = securityButton;
                        }

                        break;
                }
            }

            // Set last, so CreateControl builds visuals directly only after the stored requests
            // have been handled.
            resourcesLoaded = true;
        }
    }
}
