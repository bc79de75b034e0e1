/*
 * Hosts the toolbar's managed front end inside a native host. It loads localized resources and
 * settings, loads platform components from the application manager's client list, and builds
 * either the toolbar bar (frame, cover, platform control and flippable application panels) or a
 * flyout, depending on the instance type the host asks for. Resource loading reports back through
 * the ResourcesLoaded callback, so creation requested before that callback runs is finished inside
 * it. Color schemes, tint and themes are applied by rewriting shared brush resources in place,
 * driven by stored settings, system high contrast and events that the host's event registrar
 * delivers by name to the scriptable handler methods. Static fields hold process-wide state such
 * as storage, resources, the current color, the tint and the update status, while instance fields
 * track the live controls and an interlocked flag that lets DestroyInstance tear down each created
 * instance once.
 */
namespace Microsoft.Toolbar.Chameleon
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Xml;
    using System.Xml.Linq;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Microsoft.Msn.WLManagedExtension;
    using Microsoft.Toolbar.Chameleon.Config;

    public partial class App : PlatformApplicationBase
    {
        /// <summary>
        /// Reference DPI passed to SetApplicationDpiScales in PlatformLoaded; the DpiXscale and
        /// DpiYscale values used later for toolbar height and viewbox layout are measured against
        /// this base.
        /// </summary>
        internal const double BaseDpi = 96.0;
        internal const string ImagesDir = "Images/";
        internal const string BackgroundPath = "Background";
        internal const string ToolbarBackgroundTintFile = "ToolbarBackgroundTint";
        /// <summary>
        /// Storage folder that holds LastReminderTime, which IsSoftBinaryUpdateTimeExpired reads to
        /// decide whether a recommended update may prompt again.
        /// </summary>
        internal const string UpdateStoragePath = "SettingsFlyout\\Update";
        /// <summary>
        /// Storage folder shared by the stored current panel index (read by UpdateToolbarInstance
        /// on its first pass) and the gleam flag written after sign-in.
        /// </summary>
        internal const string FlippyPath = "Flippy";
        internal const string CurrentPanelIndex = "CurrentPanelIndex";
        /// <summary>
        /// Height and width are used both as the size passed to Flyout.Create and, for the width,
        /// to centre the settings flyout under the toolbar in CreateSettingsFlyout.
        /// </summary>
        internal const int SettingsFlyoutWindowHeight = 460;
        internal const int SettingsFlyoutWindowWidth = 460;

        private const string FlippyGleam = "Gleam";
        private const string PrimaryXmlFileName = "Settings/appsettings.xml";
        private const string FirstRun = "FirstRun";
        /// <summary>
        /// Window style flags combined for the settings flyout; passed with the extended style
        /// below to Flyout.Create.
        /// </summary>
        private const WindowStyle SettingsFlyoutStyle = WindowStyle.FLY_POPUP | WindowStyle.FLY_VISIBLE | WindowStyle.FLY_CLIPSIBLINGS;
        private const WindowStyleExtended SettingsFlyoutExtStyle = 0;
        /// <summary>
        /// Hours that must pass since the last stored reminder before a recommended update may open
        /// the settings flyout again; compared against TotalHours in IsSoftBinaryUpdateTimeExpired.
        /// </summary>
        private const int SoftBinaryUpdateHourLimit = 24;
        /// <summary>
        /// Delay in seconds before the settings flyout opens for a recommended update; turned into
        /// a TimeSpan of 0 hours, 0 minutes and this many seconds in SetSettingsTimer.
        /// </summary>
        private const int SettingsWindowDelay = 10;
        /// <summary>
        /// Each of these strings names a scriptable method on this class and is handed to
        /// Notify_Subscribe, which delivers events by that name, so every constant has to stay
        /// equal to the name of its handler method.
        /// </summary>
        private const string ReloadComponents = "ReloadPlatformComponents";
        private const string TintChangedEventHandler = "TintChangedHandler";
        private const string ColorChangedEventHandler = "ColorChangedHandler";
        private const string HighContrastEventHandler = "HighContrastHandler";
        private const string ThemeChangedEventHandler = "ThemeChangedHandler";
        private const string BinaryUpdateEventHandler = "BinaryUpdateHandler";
        private const string CloseFlyoutEventHandler = "CloseFlyoutHandler";
        private const string FirstContactChangedEventHandler = "FirstContactChangedHandler";
        private const string NoProfileAutoFillClickedEventHandler = "NoProfileAutoFillClickedHandler";
        /// <summary>
        /// Key in the flyout data string that carries the request time in round-trip format;
        /// CreateFlyoutInstance parses it back to log how long the settings flyout took to open.
        /// </summary>
        private const string SettingsFlyoutDateKey = "SettingsFlyoutDateKey";
        /// <summary>
        /// Key value registered together with the Control modifier in CreateToolbarInstance; the
        /// resulting hot key moves focus to the update download button.
        /// </summary>
        private const int KeyValueForHotKey = 77;

        /// <summary>
        /// Static state shared by the static color helpers, the scriptable handlers and every
        /// instance; it lives until PlatformUnloaded disposes storage, resources and system
        /// information.
        /// </summary>
        private static Version appVersion;
        private static ChameleonConstants.PlatformUpdateType updateType = ChameleonConstants.PlatformUpdateType.None;
        private static string updateDownloadLink;
        /// <summary>
        /// Set only on the high-contrast path of LoadBackgroundColor and otherwise written to the
        /// trace by HighContrastHandler.
        /// </summary>
        private static string colorId = string.Empty;
        private static string defaultColorName;
        /// <summary>
        /// Tint color whose RGB is used by SetBackgroundTint; the alpha channel is replaced there
        /// from the current color scheme or zeroed.
        /// </summary>
        private static Color currentTint;
        /// <summary>
        /// Current color scheme; SetBackgroundTint reads its TintOpacity stops, so it has to be set
        /// before any tint is applied.
        /// </summary>
        private static ColorConfig currentColor;
        private static string localAssemblyName;
        private static Storage storage;
        private static ResourceMgr resourceMgr;
        /// <summary>
        /// The two tint gradient brushes from the application resources; both stay null unless each
        /// has exactly two gradient stops, and SetBackgroundTint skips them while either is null.
        /// </summary>
        private static LinearGradientBrush themeColorDarkToLight;
        private static LinearGradientBrush themeColorLightToDark;
        private static SystemInformation sysInfo;
        /// <summary>
        /// False until the first LoadBackgroundColor call, which only sets it and returns; every
        /// later call in the process applies the stored colors.
        /// </summary>
        private static bool backgroundSettingsLoaded;

        /// <summary>
        /// Loaded components keyed by component name; LoadComponents fills and refreshes it, while
        /// IsControlSupported, CreateFlyoutInstance and UpdateToolbarInstance look components up in
        /// it.
        /// </summary>
        private Dictionary<string, ClientData> componentTable = new Dictionary<string, ClientData>();
        /// <summary>
        /// Components in the same order as the panel wrappers added to drawRegionApplication, since
        /// UpdateToolbarInstance appends to both together; CurrentPanelControlIndex therefore
        /// indexes this list directly.
        /// </summary>
        private List<ClientData> panelList = new List<ClientData>();
        /// <summary>
        /// Bar height, 36 scaled by DpiYscale; with a scale of 1.25 it is 45, and panels that are
        /// not shown are parked at minus this value vertically.
        /// </summary>
        private double toolbarHeight;
        private FirstRunStatus firstRun = FirstRunStatus.NotLoaded;
        /// <summary>
        /// Set by ReloadPlatformComponents; FirstRunComplete proceeds only after both this flag is
        /// set and the first-run component reported completion, in either order.
        /// </summary>
        private bool manifestUpdated = false;
        /// <summary>
        /// Tells ResourcesLoaded that CreateInstance already ran, so the creation it could not
        /// finish without resources must be done there.
        /// </summary>
        private bool createInstanceCalled;
        private ManagedRemoteObject managedRemoteObject;
        private WindowsLiveEvents windowsLiveEvents;
        private PlatformControlWrapper settingsWrapper = null;
        /// <summary>
        /// Null until a sign-in completes with the flip button visible; once true the gleam check
        /// in WindowsLiveEvents_IdentityLoginComplete is skipped for this instance.
        /// </summary>
        private bool? flippyGleam = null;
        private Frame frameControl;
        private Cover coverControl;
        private Platform platformControl;
        private bool subscribedToLoadstateEvent;
        private bool resourcesLoaded = false;
        /// <summary>
        /// Null until the first-contact event arrives; CreateSettingsFlyout treats null as not in
        /// progress.
        /// </summary>
        private bool? firstContactInProgress = null;
        /// <summary>
        /// This flag and loadingComponents form a handshake between UpdateToolbarInstance and
        /// LoadComponents: each sets its own flag, and if the other's flag is set it returns early
        /// with its own flag still set so the other method calls it when it finishes.
        /// </summary>
        private bool updatingToolbarInstance = false;
        private bool loadingComponents = false;
        /// <summary>
        /// Suffix of the form "_" plus the host window handle, appended to TraceId so traces from
        /// several windows can be told apart.
        /// </summary>
        private string platformLoadedHwnd = null;
        private Flyout settingsFlyout;
        /// <summary>
        /// Panel index parsed from the flyout data's SettingsPanel value; kept so ResourcesLoaded
        /// can build the settings flyout later with the same panel.
        /// </summary>
        private int settingsFlyoutDefaultPanel;
        private DispatcherTimer showSettingsFlyoutTimer;
        /// <summary>
        /// 1 while no instance is live (its initial value) and 0 from CreateInstance until
        /// DestroyInstance swaps it back; an int so Interlocked.CompareExchange can swap it, and
        /// the handlers show the error UI only while it is 0.
        /// </summary>
        private int instanceDestroyed = 1;
        private DateTime createInstanceStartTimeStamp;
        /// <summary>
        /// Identifier returned by RegisterHotKey; SetButtonFocus compares incoming hot key events
        /// against it.
        /// </summary>
        private double hotKeyIdentifier;
        /// <summary>
        /// Inner grid placed inside a Viewbox when DpiYscale is above 1; null when the content is
        /// added without scaling.
        /// </summary>
        private Grid supportViewbox;
        private FrameworkElement flyoutControl;
        /// <summary>
        /// Set when the system reports no locale, so the first ResourcesLoaded callback asks for a
        /// forced reload instead of building the UI.
        /// </summary>
        private bool mustReloadResources;

        #region Constructor
        /// <summary>
        /// The constructor records the assembly name and version in statics and publishes this
        /// application's XAML resources to the shared resource table before any host call arrives.
        /// </summary>
        public App()
        {
            string name = Assembly.GetExecutingAssembly().FullName;
            int comma = name.IndexOf(',');
            localAssemblyName = name.Substring(0, comma);
            appVersion = new AssemblyName(name).Version;
            this.InitializeComponent();

            // Copies each key listed for App.xaml from this application's resources into
            // PlatformApplicationCore.Rsrc, so code looking up those keys through the shared table
            // finds the same brush objects that SetColor later rewrites.
            foreach (string key in PlatformComponentBase.AppResourceKeys("/Chameleon;component/App.xaml"))
            {
                PlatformApplicationCore.Rsrc.Add(key, base.Resources[key]);
            }
        }
        #endregion

        #region Chameleon Events
        /// <summary>
        /// Starts with an empty handler so DestroyInstance can raise it without a null check; it
        /// fires after every active component has destroyed its controls.
        /// </summary>
        internal event Action DestroyingControl = () => { };
        #endregion

        /// <summary>
        /// First-run progress: UpdateToolbarInstance moves to Running when it creates a first-run
        /// control, ReloadApplications moves to Completed when the first-run component reloads, and
        /// FirstRunComplete returns it to NotLoaded once the full toolbar is shown.
        /// </summary>
        private enum FirstRunStatus
        {
            NotLoaded = 0,
            Running = 1,
            Completed = 2,
            Loaded = 3,
        }

        #region Properties
        internal static Version AppVersion
        {
            get { return appVersion; }
        }

        internal static string UpdateDownloadLink
        {
            get { return updateDownloadLink; }
        }

        internal static ChameleonConstants.PlatformUpdateType UpdateType
        {
            get { return updateType; }
        }

        internal static Storage Storage
        {
            get { return storage; }
        }

        internal static ResourceMgr ResourceMgr
        {
            get { return resourceMgr; }
        }

        internal static SystemInformation SysInfo
        {
            get { return sysInfo; }
        }

        internal static string DefaultColorName
        {
            get { return defaultColorName; }
            set { defaultColorName = value; }
        }

        internal static ColorConfig CurrentColor
        {
            get { return currentColor; }
            set { currentColor = value; }
        }

        internal static Color CurrentTint
        {
            get { return currentTint; }
        }

        /// <summary>
        /// Returns null when the settings carry no SeaPort logging section; the two properties
        /// below fall back to -1 and false in the same case.
        /// </summary>
        protected override string SeaportLoggingDestinationProtected
        {
            get
            {
                string seaPortLoggingDestination = null;

                if (SettingsConfig.Instance.SeaPortLoggingSettings != null)
                {
                    seaPortLoggingDestination = SettingsConfig.Instance.SeaPortLoggingSettings.Destination;
                }

                return seaPortLoggingDestination;
            }
        }

        protected override int SeaportLoggingInteractionLinkIdProtected
        {
            get
            {
                int seaPortLoggingInteractionLinkId = -1;

                if (SettingsConfig.Instance.SeaPortLoggingSettings != null)
                {
                    seaPortLoggingInteractionLinkId = SettingsConfig.Instance.SeaPortLoggingSettings.ToolbarInteractionLinkId;
                }

                return seaPortLoggingInteractionLinkId;
            }
        }

        protected override bool SeaportLoggingEnabledProtected
        {
            get
            {
                bool isseaPortLoggingEnabled = false;

                if (SettingsConfig.Instance.SeaPortLoggingSettings != null)
                {
                    isseaPortLoggingEnabled = SettingsConfig.Instance.SeaPortLoggingSettings.IsEnabled;
                }

                return isseaPortLoggingEnabled;
            }
        }

        /// <summary>
        /// Lets the base class read and replace the scaling grid that CreateToolbarInstance and
        /// CreateFlyoutInstance build when DpiYscale is above 1.
        /// </summary>
        protected override Grid SupportViewboxBase
        {
            get { return this.supportViewbox; }
            set { this.supportViewbox = value; }
        }

        protected override FrameworkElement FlyoutControlBase
        {
            get { return this.flyoutControl; }
            set { this.flyoutControl = value; }
        }

        /// <summary>
        /// Before PlatformLoaded this is just "Chameleon"; with a host window handle of 1234 it
        /// becomes "Chameleon_1234".
        /// </summary>
        private string TraceId
        {
            get { return "Chameleon" + this.platformLoadedHwnd; }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// First host call: gathers system information, sets DPI scales, opens storage, starts the
        /// asynchronous resource load and subscribes to the application manager, in that order,
        /// because later steps use the storage and system information made here.
        /// </summary>
        [ScriptableMember]
        public override void PlatformLoaded(ScriptObject nativeApp, int hwnd)
        {
            base.PlatformLoaded(nativeApp, hwnd);
            // Formatted with the invariant culture so the trace suffix holds plain digits whatever
            // the user's locale.
            platformLoadedHwnd = "_" + hwnd.ToString(CultureInfo.InvariantCulture);

            try
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "Entering PlatformLoaded");
                using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "PlatformLoaded completed"))
                {
                    sysInfo = GetSysInformation("Chameleon");
                    // Scales are set before toolbarHeight is computed from DpiYscale, and before
                    // any instance decides whether it needs a scaling viewbox.
                    this.SetApplicationDpiScales(SysInfo.DpiX, SysInfo.DpiY, BaseDpi);
                    this.toolbarHeight = this.DpiYscale * 36.0;

                    PlatformStorageFile platformStorageForChameleon = PlatformApplicationBase.GetApplicationStorage("IsolatedStorage\\Chameleon");
                    storage = new Storage(platformStorageForChameleon);
                    // Downloads report back on the root visual's dispatcher, so their completions
                    // run on the UI thread.
                    DownloadManager.Instance.LocalDispatcher = RootVisual.Dispatcher;

                    // Safe guard to ensure we get the correct resource based on locale for the first time in case CM sends out xml with default values.
                    if (string.IsNullOrEmpty(SysInfo.Locale))
                    {
                        mustReloadResources = true;
                    }

                    // ResourcesLoaded is passed as the completion callback; Load below starts the
                    // load, and the UI that needs localized strings is finished from that
                    // callback.
                    resourceMgr = new ResourceMgr("ChameleonEventNameSpace", storage, "Resources", "ChameleonRsrc", localAssemblyName, PrimaryXmlFileName, this.ResourcesLoaded);
                    resourceMgr.Load(SysInfo.Locale, SysInfo.Brand, SysInfo.Distributor);
                    // Subscribes to the application manager's event only after storage and
                    // resources exist, since the resulting ReloadPlatformComponents call loads
                    // components through them.
                    this.SubscribeToGlobalEvents();
                }
            }
            catch (Exception e)
            {
                // Every host entry point follows this pattern: the failure is traced with its
                // type, message and stack, the error UI is shown, and the exception is rethrown so
                // the host also sees it.
                Tracing.Instance.LogTrace("TraceError", TraceId, "PlatformLoaded Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                ShowCatUi(e, "Chameleon");
                throw;
            }
        }

        /// <summary>
        /// Tears everything down in reverse of creation: the live instance, the components' UI, the
        /// settings flyout, then the static resources, system information, storage and the download
        /// manager.
        /// </summary>
        [ScriptableMember]
        public override void PlatformUnloaded()
        {
            try
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "Entering PlatformUnLoading");
                using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "PlatformUnLoading Complete"))
                {
                    // DestroyInstance returns at once if the instance was already destroyed, so
                    // calling it here is harmless after an earlier teardown.
                    this.DestroyInstance();
                    this.DisposeUIComponents();

                    if (this.settingsFlyout != null)
                    {
                        this.settingsFlyout.Dispose();
                    }

                    resourceMgr.Dispose();
                    sysInfo.Dispose();
                    storage.Dispose();
                    DownloadManager.Instance.Dispose();
                }
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "PlatformUnloaded Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                ShowCatUi(e, "Chameleon");
                throw;
            }

            // Reached only when the block above completed; on failure the rethrow skips both
            // disposing the tracer and the base unload.
            Tracing.Dispose();
            base.PlatformUnloaded();
        }

        [ScriptableMember]
        public override void CreateContext(long contextId)
        {
            try
            {
                // Context calls only add error tracing and the error UI around the base behavior;
                // ActivateContext and DestroyContext below do the same.
                base.CreateContext(contextId);
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "CreateContext Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                ShowCatUi(e, "Chameleon");
                throw;
            }
        }

        [ScriptableMember]
        public override void ActivateContext(long contextId)
        {
            try
            {
                base.ActivateContext(contextId);
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "ActivateContext Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                ShowCatUi(e, "Chameleon");
                throw;
            }
        }

        [ScriptableMember]
        public override void DestroyContext(long contextId)
        {
            try
            {
                base.DestroyContext(contextId);
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "DestroyContext Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                ShowCatUi(e, "Chameleon");
                throw;
            }
        }

        /// <summary>
        /// Change toolbar tint
        /// </summary>
        /// <param name="tintEnabled">bool value that enable or disable current tint</param>
        /// <param name="toolbarTint">new toolbar tint</param>
        [ScriptableMember]
        [CLSCompliant(false)]
        public void TintChangedHandler(bool tintEnabled, uint toolbarTint)
        {
            // Tint events arrive as an ARGB value packed into a uint; ChangeTint unpacks it, and
            // the error UI appears only while an instance is live.
            try
            {
                ChangeTint(tintEnabled, toolbarTint);
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "TintChangedHandler Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                if (0 == this.instanceDestroyed)
                {
                    ShowCatUi(e, "Chameleon");
                }

                throw;
            }
        }

        /// <summary>
        /// Change color scheme for high contrast.
        /// </summary>
        /// <param name="eventId">high contrast color</param>
        [ScriptableMember]
        public void HighContrastHandler(long eventId)
        {
            // The handler maps the host's high-contrast event to a color scheme, applies colors,
            // tint, search colors and input box, then publishes the chosen id; it also clears the
            // stored flag that makes LoadBackgroundColor ignore system high contrast.
            Tracing.Instance.LogTrace("TraceInfo", "Chameleon", "HighContrastEventHandler, CurrentColor = " + colorId + "eventId=" + eventId.ToString(CultureInfo.CurrentCulture) + "writing to ignoreHighContrastFile, value= false");

            // The stored key is spelled "IgnoreHighContras" here and in LoadBackgroundColor; both
            // sides must use the same spelling to share the value.
            Storage.SetBooleanValue(BackgroundPath, "IgnoreHighContras", false, true);

            string selectedColorId;
            switch (eventId)
            {
                // Fixed high-contrast events pick the two built-in schemes directly; the custom
                // event restores the user's stored selection, and unknown ids fall back to the
                // default scheme.
                case (long)ChameleonConstants.StandardColorByMsie.WhiteOnBlack:
                    selectedColorId = "whiteBlack";
                    SetInputboxBlack();
                    break;
                case (long)ChameleonConstants.StandardColorByMsie.BlackOnWhite:
                    selectedColorId = "blackWhite";
                    SetInputboxDefault();
                    break;
                case (long)ChameleonConstants.StandardColorByMsie.CustomHighContrastColor:
                    // With no stored selection the default scheme name is used; only the
                    // whiteBlack scheme gets the black input box.
                    selectedColorId = Storage.GetStringValue(BackgroundPath, "ColorSelection", true);
                    if (string.IsNullOrEmpty(selectedColorId))
                    {
                        selectedColorId = DefaultColorName;
                    }

                    if (string.Equals(selectedColorId, "whiteBlack"))
                    {
                        SetInputboxBlack();
                    }
                    else
                    {
                        SetInputboxDefault();
                    }

                    break;
                default:
                    selectedColorId = DefaultColorName;
                    SetInputboxDefault();
                    Tracing.Instance.LogTrace("TraceError", TraceId, "high contrast color unkown, set to default.");
                    break;
            }

            // An id missing from the color table falls back to defaultColorName; if that name is
            // also missing, TryGetValue leaves currentColor null.
            SettingsConfig.Instance.Colors.TryGetValue(SettingsConfig.Instance.Colors.ContainsKey(selectedColorId) ? selectedColorId : defaultColorName, out currentColor);

            SetColor(currentColor);

            // The custom event keeps the user's tint and uses scheme search colors only for the
            // two high-contrast schemes; the fixed events clear the tint to fully transparent and
            // always take search colors from the scheme.
            if (eventId == (long)ChameleonConstants.StandardColorByMsie.CustomHighContrastColor)
            {
                bool? enableTint = Storage.GetBooleanValue(BackgroundPath, "EnableColorsCheckbox", true);
                SetBackgroundTint(enableTint.GetValueOrDefault(false), currentTint);
                if (string.Equals(currentColor.Id, "blackWhite") || string.Equals(currentColor.Id, "whiteBlack"))
                {
                    SetSearchColor(currentColor);
                }
                else
                {
                    SetSearchColorDefault();
                }
            }
            else
            {
                Color tint = Color.FromArgb(0x00, 0x00, 0x00, 0x00);
                SetBackgroundTint(false, tint);
                SetSearchColor(currentColor);
            }

            // The id published here is selectedColorId, not the fallback id used for the lookup,
            // so listeners receive the requested scheme name.
            SetApplicationColorId(selectedColorId);
            FireHighContrastSettingChangedEvent(selectedColorId);
        }

        /// <summary>
        /// Change toolbar background color
        /// </summary>
        /// <param name="colorId">new toolbar color</param>
        /// <param name="tintEnabled">bool value that enable or disable current tint</param>
        /// <param name="toolbarTint">new toolbar tint</param>
        [ScriptableMember]
        [CLSCompliant(false)]
        public void ColorChangedHandler(string colorId, bool tintEnabled, uint toolbarTint)
        {
            // An id that is not in the color table is ignored without changing anything.
            try
            {
                if (SettingsConfig.Instance.Colors.ContainsKey(colorId))
                {
                    ColorConfig color;
                    SettingsConfig.Instance.Colors.TryGetValue(colorId, out color);
                    ChangeColor(color, tintEnabled, toolbarTint);
                }
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "ColorChangedHandler Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                if (0 == this.instanceDestroyed)
                {
                    ShowCatUi(e, "Chameleon");
                }

                throw;
            }
        }

        /// <summary>
        /// Change toolbar background theme
        /// </summary>
        /// <param name="themeId">new theme id</param>
        [ScriptableMember]
        public void ThemeChangedHandler(string themeId)
        {
            // A null or empty theme id is replaced with the no-theme id inside SetBackgroundTheme.
            try
            {
                this.SetBackgroundTheme(themeId);
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "ThemeChangedHandler Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                if (0 == this.instanceDestroyed)
                {
                    ShowCatUi(e, "Chameleon");
                }

                throw;
            }
        }

        /// <summary>
        /// Display updates for Platform
        /// </summary>
        /// <param name="binaryUpdateType">2 for required and 1 for recommended</param>
        /// <param name="downloadLink">the link to update</param>
        [ScriptableMember]
        public void BinaryUpdateHandler(int binaryUpdateType, string downloadLink)
        {
            // The host passes the update type as an int that is cast straight to
            // PlatformUpdateType; the summary above gives 2 for required and 1 for recommended.
            try
            {
                // Stored in a static, so later calls to OpenSettingsFlyout and FirstRunComplete
                // see the new update type.
                updateType = (ChameleonConstants.PlatformUpdateType)binaryUpdateType;
                if (updateType == ChameleonConstants.PlatformUpdateType.Required)
                {
                    if (this.frameControl != null)
                    {
                        updateDownloadLink = downloadLink;
                        // A required update leaves only the download button reachable by keyboard:
                        // every control in the visual tree loses its tab stop, then the button
                        // gets it back before the frame switches to its hard-update state.
                        this.DisableTabStops(this.RootVisual);
                        this.frameControl.BinaryUpdateDownload.IsTabStop = true;
                        VisualStateManager.GoToState(this.frameControl, this.frameControl.HardBinaryUpdateState.Name, true);
                    }
                    else
                    {
                        // Without a frame this instance is a flyout, so a required update closes
                        // it instead.
                        Flyout.Close();
                    }

                    // Asks the identity node, if the object directory has one, to close its
                    // sign-in dialog, passing false as the single argument.
                    ScriptObject identityRoot = PlatformApplicationBase.NativeHost.ObjectDirectory.FindNode("IDENTITY", "IDENTITY_ROOT");
                    if (identityRoot != null)
                    {
                        identityRoot.Invoke("CloseSigninDialog", new object[] { false });
                    }
                }
                else
                {
                    // Any other update type returns the toolbar frame to its normal visual state;
                    // the download link is stored only when a frame exists.
                    if (this.frameControl != null)
                    {
                        updateDownloadLink = downloadLink;
                        VisualStateManager.GoToState(this.frameControl, this.frameControl.NormalState.Name, true);
                    }
                }
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "BinaryUpdateHandler Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                if (0 == this.instanceDestroyed)
                {
                    ShowCatUi(e, "Chameleon");
                }

                throw;
            }
        }

        /// <summary>
        /// Event handler for CloseFlyout event
        /// </summary>
        /// <param name="closeFlyout">True to close the flyout</param>
        [ScriptableMember]
        public void CloseFlyoutHandler(bool closeFlyout)
        {
            try
            {
                // The closeFlyout argument is not read; any delivery of this event fires the
                // close.
                this.FireCloseFlyoutEvent();
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "CloseFlyoutHandler Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                if (0 == this.instanceDestroyed)
                {
                    ShowCatUi(e, "Chameleon");
                }

                throw;
            }
        }

        /// <summary>
        /// Picks the settings panel to open from the update type and the tabs present; for example
        /// a recommended update with no search options tab gives 3 - 1 = 2, and any other update
        /// type without that tab gives 1.
        /// </summary>
        public override void OpenSettingsFlyout()
        {            
            int defaultSettingsPanel = 0;
            if (updateType == ChameleonConstants.PlatformUpdateType.Recommended)
            {
                defaultSettingsPanel = 3;
            }
            else
            {
                defaultSettingsPanel = 2;
            }

            // The indexes count the Search tab, which only the search app (Kiev) adds; without it the
            // AutoFill tab sits one place higher.
            if (!this.IsControlSupported("Kiev", ControlType.SearchOptions))
            {
                defaultSettingsPanel--;
            }

            CreateSettingsFlyout(defaultSettingsPanel);
        }

        /// <summary>
        /// It subscribes to the first contact event
        /// </summary>
        /// <param name="isInProgress">True if Firstcontact is in progress</param>
        [ScriptableMember]
        public void FirstContactChangedHandler(bool isInProgress)
        {
            try
            {
                // Only records the state; CreateSettingsFlyout refuses to open while it is true.
                this.firstContactInProgress = isInProgress;
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "FirstContactChangedHandler Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                if (0 == this.instanceDestroyed)
                {
                    ShowCatUi(e, "Chameleon");
                }

                throw;
            }
        }

        /// <summary>
        /// create platform controls
        /// </summary>
        /// <param name="type">Platform type</param>
        /// <param name="data">App data for settings flyout</param>
        /// <param name="globalId">Event namespace unique id for the new flyout. Not used on Toolbar.</param>
        [ScriptableMember]
        public override void CreateInstance(int type, string data, int globalId)
        {
            // Marks an instance live, applies stored colors, then builds the toolbar or a flyout
            // according to the host's type; a flyout requested before resources finish loading is
            // created later by ResourcesLoaded.
            try
            {
                this.instanceDestroyed = 0;
                this.createInstanceStartTimeStamp = DateTime.Now;
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "CreateInstance Called");
                using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "CreateInstance completed"))
                {
                    base.CreateInstance(type, data, globalId);

                    // The first call in the process only marks background settings as seen; later
                    // calls apply stored colors and tint.
                    this.LoadBackgroundColor();

                    FrameworkElement newInstance = null;

                    switch ((InstanceType)type)
                    {
                        case InstanceType.Flyout:
                            // Without resources the flyout cannot be built now;
                            // createInstanceCalled, set below, tells ResourcesLoaded to build it
                            // from the stored Type and Data.
                            if (this.resourcesLoaded)
                            {
                                newInstance = this.CreateFlyout(data, globalId);
                            }

                            // For flyouts, a session load later hooks the browser's Closed event
                            // so the flyout closes with its browser.
                            StateManager.LoadState += this.StateManager_LoadState;
                            break;

                        case InstanceType.Toolbar:
                            // The toolbar is built even before resources load; its strings are
                            // filled in when ResourcesLoaded calls SetFrameStrings.
                            newInstance = this.CreateToolbarInstance();
                            newInstance.Loaded += this.ToolbarInstanceLoaded;
                            this.RootVisual.RootVisualVerticalAlignment = VerticalAlignment.Top;
                            break;

                        default:
                            break;
                    }

                    if (newInstance != null)
                    {
                        this.RootVisual.AddChild(newInstance);
                    }

                    createInstanceCalled = true;
                }
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "CreateInstance Exception: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                ShowCatUi(e, "Chameleon");
                throw;
            }
        }

        /// <summary>
        /// Destroy platform controls
        /// </summary>
        [ScriptableMember]
        public override void DestroyInstance()
        {
            try
            {
                // CompareExchange sets the flag to 1 only when it is 0 and returns the old value;
                // an old value of 1 means no live instance, so a second call, or a call before
                // CreateInstance, returns without doing anything.
                if (1 == Interlocked.CompareExchange(ref this.instanceDestroyed, 1, 0))
                {
                    return;
                }

                Tracing.Instance.LogTrace("TraceInfo", TraceId, "DestroyInstance called");
                using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "DestroyInstance Completed"))
                {
                    ClientData component;

                    // Every component that produced controls is asked to destroy them before the
                    // frame and cover are disposed.
                    foreach (Guid id in ActiveComponents)
                    {
                        component = this.GetComponentClientData(id);
                        component.Component.DestroyControls();
                    }

                    // Subscribers run after component controls are gone but before the frame and
                    // cover are disposed.
                    this.DestroyingControl();

                    // Ends the settings flyout's pending close timing trace, if any, so it is not
                    // left open after teardown.
                    if (SettingsFlyout.CloseTrace != null)
                    {
                        SettingsFlyout.CloseTrace.EndTrace();
                        SettingsFlyout.CloseTrace = null;
                    }

                    if (this.coverControl != null)
                    {
                        this.coverControl.Dispose();
                    }

                    if (this.frameControl != null)
                    {
                        this.frameControl.Dispose();
                    }

                    // Timer, component list and event subscriptions are cleared before the base
                    // teardown, so no handler of this instance runs during or after it.
                    this.settingsWrapper = null;

                    this.DestroySettingsTimer();

                    this.ActiveComponents.Clear();
                    this.UnsubscribeFromEvents();

                    base.DestroyInstance();
                }
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "DestroyInstance Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                ShowCatUi(e, "Chameleon");
                throw;
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The application manager's reload event: loads or refreshes components from the client
        /// list, then lets a finished first run show the full toolbar, which needs this flag set.
        /// </summary>
        [ScriptableMember]
        public void ReloadPlatformComponents(bool reload)
        {
            try
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "Reload Platform components");
                this.manifestUpdated = true;
                this.LoadComponents();
                this.FirstRunComplete();
            }
            catch (Exception e)
            {
                Tracing.Instance.LogTrace("TraceError", TraceId, "ReloadPlatformComponents Failure: Type = " + e.GetType().ToString() + "; Message = " + e.Message + "; Stack = " + e.StackTrace);
                if (0 == this.instanceDestroyed)
                {
                    ShowCatUi(e, "Chameleon");
                }

                throw;
            }
        }

        /// <summary>
        /// Only a reload from the component named FirstRun matters here: it marks first run
        /// completed and tries to flip to the full toolbar, which also needs
        /// ReloadPlatformComponents to have run.
        /// </summary>
        public override void ReloadApplications(Guid compGuid)
        {
            ClientData clientData = this.GetComponentClientData(compGuid);
            if (FirstRun == clientData.Name)
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "Reload Applications called");

                this.firstRun = FirstRunStatus.Completed;
                this.FirstRunComplete();

                Tracing.Instance.LogTrace("TraceInfo", TraceId, "Reload Applications finished");
            }

            return;
        }

        /// <summary>
        /// Returns 0 when no cover control exists, as in a flyout instance; otherwise returns the
        /// width the cover's slider animation reports.
        /// </summary>
        public override double ExpandSearchSlider(double desiredWidth)
        {
            double actualSearchSpace = 0;
            if (this.coverControl != null)
            {
                actualSearchSpace = this.coverControl.ExpandSearchSliderAnimation(desiredWidth);
            }

            return actualSearchSpace;
        }

        public override void CollapseSearchSlider()
        {
            if (this.coverControl != null)
            {
                this.coverControl.CollapseSearchSliderAnimation();
            }
        }
        #endregion

        #region Chameleon Methods
        /// <summary>
        /// Forwards to the active session's browser, passing the navigation mode as its numeric
        /// value.
        /// </summary>
        internal static void Navigate(string url, BrowserNavConstants navMode)
        {
            StateManager.ActiveSession.Browser.Navigate(url, (long)navMode);
        }

        /// <summary>
        /// Applies a scheme: theme brushes, tint, then search colors and input box; currentColor is
        /// replaced only at the end, so the else branch compares against the scheme being left and
        /// resets search colors and input box when leaving whiteBlack or blackWhite.
        /// </summary>
        internal static void ChangeColor(ColorConfig newColor, bool tintEnabled, Color currentTint)
        {
            SetColor(newColor);
            SetBackgroundTint(tintEnabled, currentTint);

            if (string.Equals(newColor.Id, "whiteBlack") || string.Equals(newColor.Id, "blackWhite"))
            {
                SetSearchColor(newColor);
                if (string.Equals(newColor.Id, "whiteBlack"))
                {
                    SetInputboxBlack();
                }
                else
                {
                    SetInputboxDefault();
                }
            }
            else if (string.Equals(currentColor.Id, "whiteBlack") || string.Equals(currentColor.Id, "blackWhite"))
            {
                SetSearchColorDefault();
                SetInputboxDefault();
            }

            // Publishes the new scheme id to the application before the static is updated.
            Current.SetApplicationColorId(newColor.Id);
            currentColor = newColor;
        }

        /// <summary>
        /// Builds two tint colors with the RGB of newToolbarTint and alphas from the current
        /// scheme's TintOpacity stops, or zero when tint is off, then writes them into both tint
        /// gradients in opposite order; currentColor must be set and have at least two TintOpacity
        /// stops.
        /// </summary>
        internal static void SetBackgroundTint(bool tintEnabled, Color newToolbarTint)
        {
            Color firstStop = newToolbarTint;
            Color secondStop = newToolbarTint;
            if (tintEnabled)
            {
                // For example, TintOpacity alphas 0x40 and 0x10 give a light-to-dark gradient of
                // 0x40 then 0x10, and a dark-to-light gradient of 0x10 at TintOpacity[1]'s offset
                // followed by 0x40 at TintOpacity[0]'s offset.
                firstStop.A = currentColor.TintOpacity[0].Color.A;
                secondStop.A = currentColor.TintOpacity[1].Color.A;
            }
            else
            {
                firstStop.A = 0;
                secondStop.A = 0;
            }

            // Both brushes were kept only if each had exactly two stops, so indexing stops 0 and 1
            // here stays in range.
            if (themeColorDarkToLight != null && themeColorLightToDark != null)
            {
                themeColorDarkToLight.GradientStops[0].Color = secondStop;
                themeColorDarkToLight.GradientStops[1].Color = firstStop;
                themeColorDarkToLight.GradientStops[0].Offset = currentColor.TintOpacity[1].Offset;
                themeColorDarkToLight.GradientStops[1].Offset = currentColor.TintOpacity[0].Offset;

                themeColorLightToDark.GradientStops[0].Color = firstStop;
                themeColorLightToDark.GradientStops[1].Color = secondStop;
                themeColorLightToDark.GradientStops[0].Offset = currentColor.TintOpacity[0].Offset;
                themeColorLightToDark.GradientStops[1].Offset = currentColor.TintOpacity[1].Offset;
            }

            // Flipping UseLayoutRounding twice leaves it at its original value; both writes are
            // needed, as dropping either one would change the root's rounding setting.
            Application.Current.RootVisual.UseLayoutRounding = !Application.Current.RootVisual.UseLayoutRounding;
            Application.Current.RootVisual.UseLayoutRounding = !Application.Current.RootVisual.UseLayoutRounding;
        }

        /// <summary>
        /// Packs the channels as AARRGGBB, the inverse of the unpacking in ChangeTint; alpha 0x80
        /// with red 0x10, green 0x20 and blue 0x30 gives 0x80102030.
        /// </summary>
        internal static uint ConvertColorToValue(Color newColor)
        {
            return (((uint)newColor.A) << 24) + (((uint)newColor.R) << 16) + (((uint)newColor.G) << 8) + (uint)(newColor.B);
        }

        /// <summary>
        /// Checks the last time Toolbar Updater prompted the user about updates
        /// </summary>
        /// <returns>returns true if it passed or product of first launch is loading, else returns false</returns>
        internal static bool IsSoftBinaryUpdateTimeExpired()
        {
            // Defaults to expired, so with no stored reminder time the prompt is allowed.
            bool passedTimeLimit = true;
            string savedTime = Storage.GetStringValue(UpdateStoragePath, "LastReminderTime", false);

            if (!string.IsNullOrEmpty(savedTime))
            {
                DateTime lastUpdateReminderTime;
                // A time that fails to parse leaves the default DateTime value, which is far
                // enough in the past to count as expired; a stored time 10 hours ago gives false,
                // and one 30 hours ago gives true.
                DateTime.TryParse(savedTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastUpdateReminderTime);
                if ((DateTime.Now - lastUpdateReminderTime).TotalHours < SoftBinaryUpdateHourLimit)
                {
                    passedTimeLimit = false;
                }
            }

            return passedTimeLimit;
        }

        internal new void FireFlippy()
        {
            // Forwards to the base class method of the same name; FireExpandedSliderWidthChanged
            // below does the same.
            base.FireFlippy();
        }

        internal new void FireExpandedSliderWidthChanged(double newWidth)
        {
            base.FireExpandedSliderWidthChanged(newWidth);
        }

        /// <summary>
        /// Overload for callers that only need the yes or no answer and not the component.
        /// </summary>
        internal bool IsControlSupported(string appName, ControlType type)
        {
            ClientData component;
            return this.IsControlSupported(appName, type, out component);
        }

        /// <summary>
        /// Registers the component as active before asking it for the control, then returns the
        /// control, or null when the app or type is unsupported or the component returned nothing.
        /// </summary>
        internal FrameworkElement CreateControl(string appName, ControlType type, Dictionary<string, string> appData)
        {
            FrameworkElement control = null;
            Tracing.Instance.LogTrace("TraceInfo", TraceId, "CreateControl called - AppName = " + appName + " Type = " + type.ToString());
            using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "CreateControl completed - AppName = " + appName + " Type = " + type.ToString()))
            {
                ClientData component;
                if (this.IsControlSupported(appName, type, out component))
                {
                    this.ActiveComponents.Add(component.Id);
                    control = component.Component.CreateControl(type, appData, component.Id, 0);
                    if (control == null)
                    {
                        Tracing.Instance.LogTrace("TraceError", TraceId, "CreateControl call failed for " + appName + " - Control Type = " + type.ToString());
                    }
                }
                else
                {
                    Tracing.Instance.LogTrace("TraceError", TraceId, "CreateControl - Can't find type: " + type.ToString() + " for component: " + appName);
                }
            }

            return control;
        }

        /// <summary>
        /// Copies the EnableRestart setting into the shared registry; it runs in ResourcesLoaded
        /// after SettingsConfig is initialized.
        /// </summary>
        private static void SetMswinextRestartFlag()
        {
            PlatformApplicationBase.NativeHost.SharedRegistry.SetDWORDValue("Mswinext", "EnableRestart", SettingsConfig.Instance.MswinextSettings.EnableRestart);
        }

        /// <summary>
        /// Copies each color of the scheme into the matching brush in the application resources,
        /// changing brushes in place so every element bound to them updates; a key that is missing
        /// or holds another brush type is skipped.
        /// </summary>
        private static void SetColor(ColorConfig newColor)
        {
            SolidColorBrush tempColor;

            tempColor = Current.Resources["THEMEColorCursor"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Cursor;
            }

            tempColor = Current.Resources["PillCountForeground"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.PillCountForeground;
            }

            tempColor = Current.Resources["BorderOpacityMask"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.OpacityMask;
            }

            tempColor = Current.Resources["THEMEColorBorderBrush0"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Border0;
            }

            tempColor = Current.Resources["THEMEColorBorderBrush1"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Border1;
            }

            tempColor = Current.Resources["THEMEColorDefault"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.ColorDefault;
            }

            tempColor = Current.Resources["THEMEColorDark"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Dark;
            }

            tempColor = Current.Resources["THEMEColorSelection"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Selection;
            }

            // Gradient loops run over the brush's own stop count, so each scheme array must hold
            // at least as many entries as the brush has stops; extra scheme entries are ignored.
            LinearGradientBrush tempGradientColor = Current.Resources["THEMEColorSelectionHalf"] as LinearGradientBrush;
            if (tempGradientColor != null)
            {
                for (int i = 0; i < tempGradientColor.GradientStops.Count; i++)
                {
                    tempGradientColor.GradientStops[i].Offset = newColor.SelectionHalf[i].Offset;
                    tempGradientColor.GradientStops[i].Color = newColor.SelectionHalf[i].Color;
                }
            }

            tempColor = Current.Resources["THEMEColorForeground"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Foreground;
            }

            tempColor = Current.Resources["THEMEColorForegroundHalf"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.ForegroundHalf;
            }

            tempColor = Current.Resources["THEMEColorForegroundOnWhite"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.ForegroundOnWhite;
            }

            tempColor = Current.Resources["THEMEColorForegroundOnDark"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.ForegroundOnDark;
            }

            tempColor = Current.Resources["THEMEColorForegroundShadow"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.ForegroundShadow;
            }

            tempColor = Current.Resources["THEMEColorBackground"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Background;
            }

            tempColor = Current.Resources["THEMEColorHighlight_A"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.HighlightA;
            }

            tempColor = Current.Resources["THEMEColorHighlight_B"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.HighlightB;
            }

            tempColor = Current.Resources["THEMEColorAlertCenter"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.AlertCenter;
            }

            tempColor = Current.Resources["THEMEColorAlertSide"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.AlertSide;
            }

            tempColor = Current.Resources["THEMEColorNewCenter"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.NewButtonCenter;
            }

            tempColor = Current.Resources["THEMEColorNewSide"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.NewButtonSide;
            }

            tempColor = Current.Resources["THEMEColorNegative"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Negative;
            }

            tempColor = Current.Resources["THEMEColorPositive"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Positive;
            }

            tempColor = Current.Resources["THEMEColorButtonFlatBackground"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.ButtonFlatBackground;
            }

            RadialGradientBrush tempGradientRadialColor = Current.Resources["THEMEColorGloss"] as RadialGradientBrush;
            if (tempGradientRadialColor != null)
            {
                for (int i = 0; i < tempGradientRadialColor.GradientStops.Count; i++)
                {
                    tempGradientRadialColor.GradientStops[i].Offset = newColor.Gloss[i].Offset;
                    tempGradientRadialColor.GradientStops[i].Color = newColor.Gloss[i].Color;
                }
            }

            // For these brushes only stop colors are copied and the offsets from the XAML stay as
            // they are.
            LinearGradientBrush tempGradientLinearColor = Current.Resources["PillCountBackground"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Color = newColor.PillCountBackground[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["SlidebuttonMouseover"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Color = newColor.SlidebuttonMouseOver[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["THEMEColorOpacity"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.ButtonOpacity[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.ButtonOpacity[i].Color;
                }
            }

            tempGradientRadialColor = Current.Resources["ButtonStaticGlossLeft"] as RadialGradientBrush;
            if (tempGradientRadialColor != null)
            {
                for (int i = 0; i < tempGradientRadialColor.GradientStops.Count; i++)
                {
                    tempGradientRadialColor.GradientStops[i].Offset = newColor.LeftGloss[i].Offset;
                    tempGradientRadialColor.GradientStops[i].Color = newColor.LeftGloss[i].Color;
                }
            }

            tempGradientRadialColor = Current.Resources["ButtonStaticGlossRight"] as RadialGradientBrush;
            if (tempGradientRadialColor != null)
            {
                for (int i = 0; i < tempGradientRadialColor.GradientStops.Count; i++)
                {
                    tempGradientRadialColor.GradientStops[i].Offset = newColor.RightGloss[i].Offset;
                    tempGradientRadialColor.GradientStops[i].Color = newColor.RightGloss[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["THEMEColorTintSlider"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.TintSlider[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.TintSlider[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["standardColorDarkToLight"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.StandardDarkToLight[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.StandardDarkToLight[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["standardColorLightToDark"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.StandardLightToDark[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.StandardLightToDark[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["THEMEBarBackground"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.BarBackground[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.BarBackground[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["THEMEFlyoutBackground"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.FlyoutBackground[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.FlyoutBackground[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["THEMEFlyoutBackgroundSecondary"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.FlyoutBackgroundSecondary[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.FlyoutBackgroundSecondary[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["THEMEFlyoutItem"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.FlyoutItem[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.FlyoutItem[i].Color;
                }
            }

            tempColor = Current.Resources["searchColorLogo"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Logo;
            }
        }

        /// <summary>
        /// Unpacks an AARRGGBB value by shifting and truncating to bytes; 0x80FF0000 gives alpha
        /// 0x80, red 0xFF, green 0 and blue 0.
        /// </summary>
        private static Color GetDefaultColor(uint colorHexNumber)
        {
            Color searchColor = Color.FromArgb((byte)(colorHexNumber >> 24), (byte)(colorHexNumber >> 16), (byte)(colorHexNumber >> 8), (byte)colorHexNumber);
            return searchColor;
        }

        /// <summary>
        /// Restores the search area brushes to fixed built-in colors; the gradient brushes are
        /// written at indexes 0 and 1, so each must have at least two stops.
        /// </summary>
        private static void SetSearchColorDefault()
        {
            Color searchColor;
            SolidColorBrush tempColor = Current.Resources["Search_ColorSelection"] as SolidColorBrush;
            if (tempColor != null)
            {
                searchColor = GetDefaultColor(0xFFFFA615);
                tempColor.Color = searchColor;
            }

            tempColor = Current.Resources["Search_ColorForeground"] as SolidColorBrush;
            if (tempColor != null)
            {
                searchColor = GetDefaultColor(0xFFFFFFFF);
                tempColor.Color = searchColor;
            }

            tempColor = Current.Resources["Search_ColorForegroundHalf"] as SolidColorBrush;
            if (tempColor != null)
            {
                searchColor = GetDefaultColor(0x66FFFFFF);
                tempColor.Color = searchColor;
            }

            RadialGradientBrush tempGradientRadialColor = Current.Resources["Search_ColorGloss"] as RadialGradientBrush;
            if (tempGradientRadialColor != null)
            {
                searchColor = GetDefaultColor(0x0FFFEC00);
                tempGradientRadialColor.GradientStops[0].Offset = 0;
                tempGradientRadialColor.GradientStops[0].Color = searchColor;
                searchColor = GetDefaultColor(0x00FFA615);
                tempGradientRadialColor.GradientStops[1].Offset = 1;
                tempGradientRadialColor.GradientStops[1].Color = searchColor;
            }

            LinearGradientBrush tempGradientLinearColor = Current.Resources["searchColorDarkToLight"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                searchColor = GetDefaultColor(0xFF909CA3);
                tempGradientLinearColor.GradientStops[0].Offset = 0;
                tempGradientLinearColor.GradientStops[0].Color = searchColor;
                searchColor = GetDefaultColor(0xFFC9D0D6);
                tempGradientLinearColor.GradientStops[1].Offset = 1;
                tempGradientLinearColor.GradientStops[1].Color = searchColor;
            }

            tempGradientLinearColor = Current.Resources["searchColorLightToDark"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                searchColor = GetDefaultColor(0xFFC9D0D6);
                tempGradientLinearColor.GradientStops[0].Offset = 0;
                tempGradientLinearColor.GradientStops[0].Color = searchColor;
                searchColor = GetDefaultColor(0xFF909CA3);
                tempGradientLinearColor.GradientStops[1].Offset = 1;
                tempGradientLinearColor.GradientStops[1].Color = searchColor;
            }

            tempColor = Current.Resources["Search_ColorLogo"] as SolidColorBrush;
            if (tempColor != null)
            {
                searchColor = GetDefaultColor(0xFFFFFFFF);
                tempColor.Color = searchColor;
            }
        }

        /// <summary>
        /// Default input box: the fixed background and foreground values below; SetInputboxBlack is
        /// the black-background, white-text variant used with whiteBlack.
        /// </summary>
        private static void SetInputboxDefault()
        {
            Color color;
            SolidColorBrush tempColor = Current.Resources["THEMEColorInputBoxBackground"] as SolidColorBrush;
            if (tempColor != null)
            {
                color = GetDefaultColor(0xFFFFFFFF);
                tempColor.Color = color;
            }

            tempColor = Current.Resources["THEMEColorInputBoxForeground"] as SolidColorBrush;
            if (tempColor != null)
            {
                color = GetDefaultColor(0xFF444444);
                tempColor.Color = color;
            }
        }

        private static void SetInputboxBlack()
        {
            SolidColorBrush tempColor = Current.Resources["THEMEColorInputBoxBackground"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = Colors.Black;
            }

            tempColor = Current.Resources["THEMEColorInputBoxForeground"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = Colors.White;
            }
        }

        /// <summary>
        /// Gives the search area the scheme's own colors, used while one of the high-contrast
        /// schemes is active.
        /// </summary>
        private static void SetSearchColor(ColorConfig newColor)
        {
            SolidColorBrush tempColor = Current.Resources["Search_ColorSelection"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Selection;
            }

            tempColor = Current.Resources["Search_ColorForeground"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Foreground;
            }

            tempColor = Current.Resources["Search_ColorForegroundHalf"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.ForegroundHalf;
            }

            RadialGradientBrush tempGradientRadialColor = Current.Resources["Search_ColorGloss"] as RadialGradientBrush;
            if (tempGradientRadialColor != null)
            {
                for (int i = 0; i < tempGradientRadialColor.GradientStops.Count; i++)
                {
                    tempGradientRadialColor.GradientStops[i].Offset = newColor.Gloss[i].Offset;
                    tempGradientRadialColor.GradientStops[i].Color = newColor.Gloss[i].Color;
                }
            }

            LinearGradientBrush tempGradientLinearColor = Current.Resources["searchColorDarkToLight"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.StandardDarkToLight[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.StandardDarkToLight[i].Color;
                }
            }

            tempGradientLinearColor = Current.Resources["searchColorLightToDark"] as LinearGradientBrush;
            if (tempGradientLinearColor != null)
            {
                for (int i = 0; i < tempGradientLinearColor.GradientStops.Count; i++)
                {
                    tempGradientLinearColor.GradientStops[i].Offset = newColor.StandardLightToDark[i].Offset;
                    tempGradientLinearColor.GradientStops[i].Color = newColor.StandardLightToDark[i].Color;
                }
            }

            tempColor = Current.Resources["Search_ColorLogo"] as SolidColorBrush;
            if (tempColor != null)
            {
                tempColor.Color = newColor.Logo;
            }
        }

        /// <summary>
        /// Keeps the unpacked tint in the static so later scheme changes and high-contrast events
        /// reuse it, then applies it.
        /// </summary>
        private static void ChangeTint(bool tintEnabled, uint toolbarTint)
        {
            currentTint = Color.FromArgb((byte)(toolbarTint >> 24), (byte)(toolbarTint >> 16), (byte)(toolbarTint >> 8), (byte)(toolbarTint));

            SetBackgroundTint(tintEnabled, currentTint);
        }

        /// <summary>
        /// Unpacks the host's packed AARRGGBB value and delegates to the Color overload.
        /// </summary>
        private static void ChangeColor(ColorConfig newColor, bool tintEnabled, uint currentTint)
        {
            Color color = Color.FromArgb((byte)(currentTint >> 24), (byte)(currentTint >> 16), (byte)(currentTint >> 8), (byte)(currentTint));
            ChangeColor(newColor, tintEnabled, color);
        }

        /// <summary>
        /// Reads the locally stored update manifest; a malformed document is ignored and leaves the
        /// previous update type and link unchanged.
        /// </summary>
        private static void ReadPlatformUpdateSettings()
        {
            // Read local manifest if it exists and determine if local update exists
            string xml = storage.GetStringValue("Update", "Update.xml", true);
            if (!string.IsNullOrEmpty(xml))
            {
                XDocument doc = null;
                try
                {
                    doc = XDocument.Parse(xml);
                }
                catch (XmlException)
                {
                    // This exception was expected, we simply need to know that the XDocument was not properly formated
                }

                if (doc != null)
                {
                    XElement platformInformation = doc.Element("PlatformInformation");
                    if (platformInformation != null)
                    {
                        XElement platformUpdateElement = platformInformation.Element("PlatformUpdate");
                        if (platformUpdateElement != null)
                        {
                            // Parsing ignores case, so "required" and "Required" match; a value
                            // that names no member makes Enum.Parse throw an ArgumentException.
                            updateType = (ChameleonConstants.PlatformUpdateType)Enum.Parse(typeof(ChameleonConstants.PlatformUpdateType), platformUpdateElement.Value, true);
                        }

                        XElement downloadElement = platformInformation.Element("DownloadLink");
                        if (downloadElement != null)
                        {
                            updateDownloadLink = downloadElement.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for enabled components whose configured control types include something
        /// besides a lone background control; for example [BackgroundControl] gives false,
        /// [BackgroundControl, JewelControl] gives true, and a name absent from ControlTypes gives
        /// false.
        /// </summary>
        private static bool HasUi(ClientData clientData)
        {
            bool isEnabled = clientData.Enabled;
            bool hasUi = false;
            List<ControlType> supportedTypes;

            if (SettingsConfig.Instance.ControlTypes.TryGetValue(clientData.Name, out supportedTypes))
            {
                hasUi = supportedTypes.Count > 0 && (supportedTypes.Count != 1 || ControlType.BackgroundControl != supportedTypes[0]);
            }

            return isEnabled && hasUi;
        }

        /// <summary>
        /// Wraps CreateFlyoutInstance, showing the flyout once it is loaded; a null result is
        /// traced and raised as a component load exception.
        /// </summary>
        private FrameworkElement CreateFlyout(string data, int globalId)
        {
            FrameworkElement flyout = this.CreateFlyoutInstance(data, globalId);
            if (flyout != null)
            {
                flyout.Loaded += this.FlyoutInstanceLoaded;
            }
            else
            {
                Tracing.Instance.LogTrace("TraceError", "Chamelon.App.CreateInstance", "Failed to create flyout instance " + data);
                throw new PlatformComponentLoadException("Failed to create flyout control with data: " + data);
            }

            return flyout;
        }

        /// <summary>
        /// Applies stored or system-driven colors and tint; the first call in the process only sets
        /// backgroundSettingsLoaded and returns.
        /// </summary>
        private void LoadBackgroundColor()
        {
            if (!backgroundSettingsLoaded)
            {
                backgroundSettingsLoaded = true;
                return;
            }

            DefaultColorName = SettingsConfig.Instance.DefaultColor;

            bool? ignorSetting = Storage.GetBooleanValue(BackgroundPath, "IgnoreHighContras", true);
            // System high contrast wins unless the user chose a scheme afterwards, which
            // HighContrastHandler records by clearing the ignore flag.
            if (!ignorSetting.GetValueOrDefault(false) && SystemParameters.HighContrast)
            {
                // A desktop color whose text form is "#FF000000" selects whiteBlack with the black
                // input box; any other color selects blackWhite.
                if (string.Compare(SystemColors.DesktopColor.ToString(), "#FF000000", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    colorId = "whiteBlack";
                    SetInputboxBlack();
                }
                else
                {
                    colorId = "blackWhite";
                }

                SetApplicationColorId(colorId);
                SettingsConfig.Instance.Colors.TryGetValue(SettingsConfig.Instance.Colors.ContainsKey(colorId) ? colorId : defaultColorName, out currentColor);
                SetColor(currentColor);
                SetSearchColor(currentColor);

                // The high-contrast path returns before the tint brushes are looked up and before
                // any tint is applied.
                return;
            }

            // Offsets are reset to 0 and 1 here; a brush with any other stop count is dropped so
            // SetBackgroundTint never indexes missing stops.
            themeColorDarkToLight = Current.Resources["themeColorDarkToLight"] as LinearGradientBrush;
            if (themeColorDarkToLight != null)
            {
                if (themeColorDarkToLight.GradientStops.Count == 2)
                {
                    themeColorDarkToLight.GradientStops[0].Offset = 0;
                    themeColorDarkToLight.GradientStops[1].Offset = 1;
                }
                else
                {
                    themeColorDarkToLight = null;
                }
            }

            themeColorLightToDark = Current.Resources["themeColorLightToDark"] as LinearGradientBrush;
            if (themeColorLightToDark != null)
            {
                if (themeColorLightToDark.GradientStops.Count == 2)
                {
                    themeColorLightToDark.GradientStops[0].Offset = 0;
                    themeColorLightToDark.GradientStops[1].Offset = 1;
                }
                else
                {
                    themeColorLightToDark = null;
                }
            }

            // The stored selection, or the default name when none is stored; an id missing from
            // the table also falls back to the default.
            string selectedColor = Storage.GetStringValue(BackgroundPath, "ColorSelection", true);

            if (string.IsNullOrEmpty(selectedColor))
            {
                selectedColor = DefaultColorName;
            }

            SettingsConfig.Instance.Colors.TryGetValue(SettingsConfig.Instance.Colors.ContainsKey(selectedColor) ? selectedColor : defaultColorName, out currentColor);
            // Stored high-contrast schemes also drive search colors, and whiteBlack also gets the
            // black input box.
            if (string.Equals(selectedColor, "blackWhite") || string.Equals(selectedColor, "whiteBlack"))
            {
                SetApplicationColorId(selectedColor);
                SetSearchColor(currentColor);
                if (string.Equals(selectedColor, "whiteBlack"))
                {
                    SetInputboxBlack();
                }
            }

            SetColor(currentColor);

            // A missing stored tint becomes 0, a fully transparent color; with tint disabled the
            // alphas are zeroed anyway.
            uint? savedTint = Storage.GetUintValue(BackgroundPath, ToolbarBackgroundTintFile, true);
            uint toolbarTint = savedTint.GetValueOrDefault(0u);
            currentTint = Color.FromArgb((byte)(toolbarTint >> 24), (byte)(toolbarTint >> 16), (byte)(toolbarTint >> 8), (byte)(toolbarTint));
            bool? enableTint = Storage.GetBooleanValue(BackgroundPath, "EnableColorsCheckbox", true);
            SetBackgroundTint(enableTint.GetValueOrDefault(false), currentTint);
        }

        /// <summary>
        /// Applies the stored theme; a missing value falls through to the no-theme id in
        /// SetBackgroundTheme.
        /// </summary>
        private void LoadBackgroundTheme()
        {
            string savedTheme = Storage.GetStringValue(BackgroundPath, "ThemeSelection", true);

            this.SetBackgroundTheme(savedTheme);
        }

        /// <summary>
        /// Sets the four cover theme images from the theme table, or clears them when the id is
        /// unknown; it does nothing until both the cover exists and resources are loaded.
        /// </summary>
        private void SetBackgroundTheme(string themeId)
        {
            if (string.IsNullOrEmpty(themeId))
            {
                themeId = AppStrings.ColorNoneTheme;
            }

            // Requires resources because image lookup and the theme table come from them;
            // ResourcesLoaded calls LoadBackgroundTheme again to cover an earlier skipped call.
            if (this.coverControl != null && this.resourcesLoaded)
            {
                ThemeConfig themeConfig;
                SettingsConfig.Instance.Themes.TryGetValue(themeId, out themeConfig);

                if (themeConfig != null)
                {
                    this.coverControl.THEMEImageLeftBack.Source = ResourceMgr.GetImageFile(ImagesDir + themeConfig.LeftBack);
                    this.coverControl.THEMEImageLeftFront.Source = ResourceMgr.GetImageFile(ImagesDir + themeConfig.LeftFront);
                    this.coverControl.THEMEImageRightBack.Source = ResourceMgr.GetImageFile(ImagesDir + themeConfig.RightBack);
                    this.coverControl.THEMEImageRightFront.Source = ResourceMgr.GetImageFile(ImagesDir + themeConfig.RightFront);
                }
                else
                {
                    this.coverControl.THEMEImageLeftBack.Source = null;
                    this.coverControl.THEMEImageLeftFront.Source = null;
                    this.coverControl.THEMEImageRightBack.Source = null;
                    this.coverControl.THEMEImageRightFront.Source = null;
                }
            }
        }

        /// <summary>
        /// The application manager's event 2 is delivered by name to ReloadPlatformComponents
        /// through the remote object registered below.
        /// </summary>
        private void SubscribeToGlobalEvents()
        {
            // Subscribe to global events on startup
            this.RegisterRemoteManagedObject();

            // Subscribe to Ready from the AppMgr
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, ReloadComponents, "AppManagerEventNode", "AppManagerEventNamespace", 2);
        }

        /// <summary>
        /// Creates the remote object at most once per subscription cycle, under a fresh GUID;
        /// UnsubscribeFromEvents disposes it and clears the field, so the next call makes a new
        /// one.
        /// </summary>
        private void RegisterRemoteManagedObject()
        {
            if (null == this.managedRemoteObject)
            {
                this.managedRemoteObject = new ManagedRemoteObject();
                this.managedRemoteObject.Register(this, "ChameleonEventNode", Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Toolbar subscriptions: color, tint, theme, update and high-contrast events from the
        /// host, first contact, identity sign-in, and the state manager events that close open
        /// flyouts.
        /// </summary>
        private void SubscribeToEventsForApplication()
        {
            this.RegisterRemoteManagedObject();

            // Subscribe to color related events
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, ColorChangedEventHandler, "ChameleonEventNode", "ChameleonEventNameSpace", (int)ChameleonConstants.ChameleonEvents.CHAMELEON_COLOR_CHANGED);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, TintChangedEventHandler, "ChameleonEventNode", "ChameleonEventNameSpace", (int)ChameleonConstants.ChameleonEvents.CHAMELEON_TINT_WEIGHT_CHANGE);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, ThemeChangedEventHandler, "ChameleonEventNode", "ChameleonEventNameSpace", (int)ChameleonConstants.ChameleonEvents.CHAMELEON_THEME_CHANGED);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, BinaryUpdateEventHandler, "ChameleonEventNode", "ChameleonEventNameSpace", (int)ChameleonConstants.ChameleonEvents.CHAMELEON_PLATFORM_UPDATE);
            // The same handler is subscribed once for each of the three high-contrast event ids
            // and tells them apart by its eventId argument.
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, HighContrastEventHandler, "TOOLBAND_EVENTS_NODE", "TOOLBAND_EVENTS", (int)ChameleonConstants.StandardColorByMsie.WhiteOnBlack);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, HighContrastEventHandler, "TOOLBAND_EVENTS_NODE", "TOOLBAND_EVENTS", (int)ChameleonConstants.StandardColorByMsie.BlackOnWhite);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, HighContrastEventHandler, "TOOLBAND_EVENTS_NODE", "TOOLBAND_EVENTS", (int)ChameleonConstants.StandardColorByMsie.CustomHighContrastColor);

            // Subscribe to first contact event
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, FirstContactChangedEventHandler, "SearchAppEventNode" + PlatformApplicationBase.GlobalId, "SearchAppEventNamespace", (int)ChameleonConstants.FirstContactEvents.FIRSTCONTACT_STATE_CHANGED);

            // Signed in/out events
            this.windowsLiveEvents = new WindowsLiveEvents();
            // Sign-in completion triggers the one-time gleam check on the flip button; the
            // subscription is removed and disposed in UnsubscribeFromEvents.
            this.windowsLiveEvents.SubscribeToIdentityEvents();
            this.windowsLiveEvents.IdentityLoginComplete += WindowsLiveEvents_IdentityLoginComplete;

            // Close flyout when toolbar is hidden on Catastrophic UI or Global Disable
            PlatformApplicationBase.StateManager.ToolbarHidden += this.OnToolbarHidden;
            // The hidden, catastrophic-UI and theater-mode events all lead to a broadcast that
            // closes every flyout in this namespace.
            PlatformApplicationBase.StateManager.CatastrophicUIVisible += this.CloseFlyout;
            PlatformApplicationBase.StateManager.TheaterModeVisible += this.CloseFlyout;
        }

        /// <summary>
        /// The isDisabled argument is not used; hiding the toolbar always closes flyouts.
        /// </summary>
        private void OnToolbarHidden(bool isDisabled)
        {
            CloseFlyout();
        }

        /// <summary>
        /// Flyout subscriptions: color, tint, update and high-contrast events, and the close-all
        /// event on the namespace suffixed with this flyout's global id.
        /// </summary>
        private void SubscribeToEventsForFlyout(int globalId)
        {
            // Subscribe to change color related events
            this.RegisterRemoteManagedObject();
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, ColorChangedEventHandler, "ChameleonEventNode", "ChameleonEventNameSpace", (int)ChameleonConstants.ChameleonEvents.CHAMELEON_COLOR_CHANGED);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, TintChangedEventHandler, "ChameleonEventNode", "ChameleonEventNameSpace", (int)ChameleonConstants.ChameleonEvents.CHAMELEON_TINT_WEIGHT_CHANGE);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, BinaryUpdateEventHandler, "ChameleonEventNode", "ChameleonEventNameSpace", (int)ChameleonConstants.ChameleonEvents.CHAMELEON_PLATFORM_UPDATE);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, HighContrastEventHandler, "TOOLBAND_EVENTS_NODE", "TOOLBAND_EVENTS", (int)ChameleonConstants.StandardColorByMsie.WhiteOnBlack);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, HighContrastEventHandler, "TOOLBAND_EVENTS_NODE", "TOOLBAND_EVENTS", (int)ChameleonConstants.StandardColorByMsie.BlackOnWhite);
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, HighContrastEventHandler, "TOOLBAND_EVENTS_NODE", "TOOLBAND_EVENTS", (int)ChameleonConstants.StandardColorByMsie.CustomHighContrastColor);
            // The namespace carries the global id, so only flyouts sharing the id used by
            // CloseFlyout's broadcast receive the close.
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(this.managedRemoteObject, CloseFlyoutEventHandler, "ChameleonEventNode", "ChameleonEventNameSpace" + globalId, (int)ChameleonConstants.ChameleonEvents.CHAMELEON_CLOSE_ALL_FLYOUTS);
        }

        /// <summary>
        /// Removes state manager handlers, identity events and all registrar subscriptions,
        /// disposing the objects that own them; each part is guarded so a partly set-up instance
        /// can be cleaned.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            // Cleanup StateManager
            if (PlatformApplicationBase.StateManager != null)
            {
                if (PlatformApplicationBase.StateManager.ActiveSession != null && PlatformApplicationBase.StateManager.ActiveSession.Browser != null)
                {
                    // Requires an active session with a browser; without one the Closed handler is
                    // left in place.
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.Closed -= Flyout.Close;
                }

                StateManager.LoadState -= new StateManager.LoadStateEventHandler(this.LoadStateHandler);
                PlatformApplicationBase.StateManager.CatastrophicUIVisible -= this.CloseFlyout;
                PlatformApplicationBase.StateManager.ToolbarHidden -= this.OnToolbarHidden;
                PlatformApplicationBase.StateManager.TheaterModeVisible -= this.CloseFlyout;
            }

            // Cleanup WindowsLiveEvents
            if (this.windowsLiveEvents != null)
            {
                this.windowsLiveEvents.IdentityLoginComplete -= WindowsLiveEvents_IdentityLoginComplete;
                this.windowsLiveEvents.Dispose();
                this.windowsLiveEvents = null;
            }

            // Cleanup EventRegistrar
            if (this.managedRemoteObject != null)
            {
                // All registrar subscriptions go through the one remote object, so removing them
                // all is a single call before the object is disposed.
                PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll(this.managedRemoteObject);
                this.managedRemoteObject.Dispose();
                this.managedRemoteObject = null;
            }
        }

        /// <summary>
        /// Broadcasts the close-all event with true on the namespace suffixed with this process's
        /// global id, reaching CloseFlyoutHandler in the flyouts subscribed in
        /// SubscribeToEventsForFlyout; the broadcaster is disposed after the raise.
        /// </summary>
        private void CloseFlyout()
        {
            Broadcaster b = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster("ChameleonEventNode", "ChameleonEventNameSpace" + PlatformApplicationBase.GlobalId.ToString(CultureInfo.InvariantCulture), (int)ChameleonConstants.ChameleonEvents.CHAMELEON_CLOSE_ALL_FLYOUTS);
            using (b)
            {
                b.RaiseEvent((int)ChameleonConstants.ChameleonEvents.CHAMELEON_CLOSE_ALL_FLYOUTS, new object[] { true });
            }
        }

        /// <summary>
        /// Only the hot key registered for a required update moves focus to the download button;
        /// other hot key events are ignored.
        /// </summary>
        private void SetButtonFocus(object sender, HotKeyEventArgs e)
        {
            if (e.Identifier == this.hotKeyIdentifier)
            {
                this.frameControl.BinaryUpdateDownload.Focus();
            }
        }

        /// <summary>
        /// Keeps the scaled toolbar aligned when the window resizes: the grid takes the unscaled
        /// width, and the frame gets a right margin equal to the extra scaled width in unscaled
        /// units; 800 pixels at scale 1.25 gives (1000 - 800) / 1.25 = 160.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double actualRootVisualWidth = this.RootVisual.ActualWidth;
            double scaledRootVisualWidth = actualRootVisualWidth * this.DpiXscale;
            this.supportViewbox.Width = actualRootVisualWidth;
            Thickness margin;
            margin = new Thickness();
            margin.Right = (scaledRootVisualWidth - actualRootVisualWidth) / this.DpiXscale;
            this.frameControl.LayoutRoot.Margin = margin;
        }

        /// <summary>
        /// Builds the toolbar visual tree (frame, cover and platform control), wraps it in a
        /// viewbox at DPI scales above 1, applies the update state, wires buttons, then fills
        /// components and theme.
        /// </summary>
        private FrameworkElement CreateToolbarInstance()
        {
            Tracing.Instance.LogTrace("TraceInfo", TraceId, "CreateToolbarInstance called");
            using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "CreateToolbarInstance completed"))
            {
                this.SubscribeToEventsForApplication();
                ReadPlatformUpdateSettings();

                this.frameControl = new Frame();
                FrameworkElement root;

                // Only a vertical scale above 1 adds the viewbox; the grid inside it is tracked in
                // supportViewbox and resized by OnSizeChanged.
                if (1 < this.DpiYscale)
                {
                    Viewbox supportViewbox = new Viewbox();
                    supportViewbox.Stretch = Stretch.UniformToFill;

                    this.supportViewbox = new Grid();
                    supportViewbox.Child = this.supportViewbox;
                    this.supportViewbox.Children.Add(this.frameControl);
                    this.supportViewbox.Width = this.RootVisual.ActualWidth;
                    this.RootVisual.SizeChanged += this.OnSizeChanged;
                    root = supportViewbox;
                }
                else
                {
                    root = this.frameControl;
                    this.supportViewbox = null;
                }

                // Strings need resources; when they are not loaded yet ResourcesLoaded sets them
                // later.
                if (this.resourcesLoaded)
                {
                    this.frameControl.SetFrameStrings();
                }

                // A required update locks the toolbar into its hard-update state and registers a
                // hot key to reach the download button.
                if (ChameleonConstants.PlatformUpdateType.Required == updateType)
                {
                    this.hotKeyIdentifier = WindowEvents.RegisterHotKey(ModifierKeys.Control, KeyValueForHotKey, this.SetButtonFocus);
                    this.DisableTabStops(this.RootVisual);
                    this.frameControl.BinaryUpdateDownload.IsTabStop = true;
                    VisualStateManager.GoToState(this.frameControl, this.frameControl.HardBinaryUpdateState.Name, true);
                }
                else if (ChameleonConstants.PlatformUpdateType.Recommended == updateType && FirstRunStatus.NotLoaded == this.firstRun && IsSoftBinaryUpdateTimeExpired())
                {
                    // For a recommended update, when no first run is pending and the reminder
                    // period has passed, the next session load starts the settings flyout timer;
                    // the flag lets LoadStateHandler remove its own subscription.
                    this.subscribedToLoadstateEvent = true;
                    StateManager.LoadState += this.LoadStateHandler;
                }

                // The platform control goes inside the cover, which goes inside the frame; the
                // flip button notifies both the frame, which flips panels, and this class, which
                // stops the gleam.
                this.platformControl = new Platform();
                this.coverControl = new Cover();
                this.coverControl.drawRegionPlatform.Content = this.platformControl;

                this.frameControl.drawRegionCover.Children.Add(this.coverControl);
                this.platformControl.SettingsButtonClicked += this.SettingsButtonClick;
                this.platformControl.FlipButtonClicked += this.frameControl.FlipButtonClick;
                this.platformControl.FlipButtonClicked += this.FlipButtonClick;
                this.coverControl.platformGrid.SizeChanged += this.frameControl.PlatformControlSizeChanged;

                // Components come before the theme; the theme applies only if resources are
                // already loaded.
                this.UpdateToolbarInstance();
                this.LoadBackgroundTheme();

                return root;
            }
        }

        /// <summary>
        /// Creates controls for every enabled component not yet active, putting each control type
        /// into its region; application panels are appended in order, and only the panel to show
        /// gets its control at once, the rest being created later by the frame.
        /// </summary>
        private void UpdateToolbarInstance()
        {
            Tracing.Instance.LogTrace("TraceInfo", TraceId, "UpdateToolbarInstance called");
            using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "UpdateToolbarInstance completed"))
            {
                this.updatingToolbarInstance = true;

                // The early return leaves updatingToolbarInstance set, so LoadComponents calls
                // this method again once it finishes.
                if (loadingComponents)
                {
                    Tracing.Instance.LogTrace("TraceInfo", TraceId, "Attempted to update toolbar while loading components");
                    return;
                }

                // Panels of an earlier call stay in place, so new ones are counted after them, and
                // only the first call picks the stored panel; later calls keep the one shown.
                int componentFlipCount = this.frameControl.drawRegionApplication.Children.Count;
                int panelToShow = componentFlipCount == 0 ? storage.GetIntValue(FlippyPath, CurrentPanelIndex, true) ?? 0 : this.frameControl.CurrentPanelControlIndex;
                Dictionary<string, string> appData = new Dictionary<string, string>();
                bool hasUi;
                List<ControlType> supportedTypes;

                // Components already in ActiveComponents are skipped, so repeated calls after a
                // reload only add controls for newly enabled components.
                foreach (ClientData clientData in this.componentTable.Values)
                {
                    if (clientData.Enabled && !this.ActiveComponents.Contains(clientData.Id))
                    {
                        hasUi = false;

                        if (SettingsConfig.Instance.ControlTypes.TryGetValue(clientData.Name, out supportedTypes))
                        {
                            foreach (ControlType type in supportedTypes)
                            {
                                switch (type)
                                {
                                    case ControlType.JewelControl:
                                        Tracing.Instance.LogTrace("TraceInfo", TraceId, "Jewel Started.");
                                        using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "Jewel Created."))
                                        {
                                            this.coverControl.drawRegionJewel.Content = clientData.Component.CreateControl(ControlType.JewelControl, appData, clientData.Id, 0);
                                        }

                                        hasUi = true;
                                        break;

                                    case ControlType.SearchControl:
                                        Tracing.Instance.LogTrace("TraceInfo", TraceId, "Search Started.");
                                        using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "Search Created."))
                                        {
                                            this.coverControl.drawRegionSearch.Content = clientData.Component.CreateControl(ControlType.SearchControl, appData, clientData.Id, 0);
                                        }

                                        hasUi = true;
                                        break;

                                    case ControlType.SigninControl:
                                        Tracing.Instance.LogTrace("TraceInfo", TraceId, "Sign in Started.");
                                        using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "Sign in Created."))
                                        {
                                            this.coverControl.drawRegionSignin.Content = clientData.Component.CreateControl(ControlType.SigninControl, appData, clientData.Id, 0);
                                        }

                                        hasUi = true;
                                        break;

                                    case ControlType.FirstRunControl:
                                        Tracing.Instance.LogTrace("TraceInfo", TraceId, "FirstRun Started.");
                                        using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "FirstRun Created."))
                                        {
                                            this.frameControl.DrawRegionFirstRun = clientData.Component.CreateControl(ControlType.FirstRunControl, appData, clientData.Id, 0);
                                        }

                                        hasUi = true;
                                        // Marks first run as running so a recommended update does
                                        // not set its settings timer until first run finishes.
                                        this.firstRun = FirstRunStatus.Running;
                                        break;

                                    case ControlType.ApplicationControl:
                                        Tracing.Instance.LogTrace("TraceInfo", TraceId, "Panel " + componentFlipCount.ToString(CultureInfo.InvariantCulture) + " Started.");
                                        using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "Panel " + componentFlipCount.ToString(CultureInfo.InvariantCulture) + " Created."))
                                        {
                                            PanelControlWrapper panelApplicationControlWrapper = new PanelControlWrapper { ComponentApp = clientData, Data = appData, Id = 0 };

                                            // For example with a stored index of 1 and three panel
                                            // components, the first becomes index 0 and is
                                            // collapsed, the second is created and shown at index
                                            // 1, and the third stays collapsed at index 2.
                                            if (componentFlipCount == panelToShow)
                                            {
                                                FrameworkElement panelControl = clientData.Component.CreateControl(ControlType.ApplicationControl, appData, clientData.Id, 0);
                                                panelApplicationControlWrapper.Control.Children.Add(panelControl);
                                                panelApplicationControlWrapper.Position.Y = 0.0;
                                                panelApplicationControlWrapper.Visibility = Visibility.Visible;
                                                this.frameControl.CurrentPanelControlIndex = panelToShow;
                                            }
                                            else
                                            {
                                                // initializing these to prevent the control from activating itself on a flip.
                                                panelApplicationControlWrapper.Position.Y = -1 * this.toolbarHeight;
                                                panelApplicationControlWrapper.Visibility = Visibility.Collapsed;
                                            }

                                            this.panelList.Add(clientData);
                                            this.frameControl.drawRegionApplication.Children.Add(panelApplicationControlWrapper);
                                            componentFlipCount++;
                                        }

                                        hasUi = true;
                                        break;

                                    case ControlType.SlidingSecurityControl:
                                        Tracing.Instance.LogTrace("TraceInfo", TraceId, "Security Started.");
                                        using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "Security Created."))
                                        {
                                            this.platformControl.drawRegionSecurityControl.Content = clientData.Component.CreateControl(ControlType.SlidingSecurityControl, appData, clientData.Id, 0);
                                        }

                                        hasUi = true;
                                        break;

                                    case ControlType.DummyControl:
                                        Tracing.Instance.LogTrace("TraceInfo", TraceId, "Dummy Control Creation Started.");
                                        using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "Dummy Control Created."))
                                        {
                                            clientData.Component.CreateControl(ControlType.DummyControl, appData, clientData.Id, 0);
                                        }

                                        hasUi = true;
                                        break;
                                }
                            }

                            // Only components that produced at least one recognised control are
                            // marked active; others are visited again on the next call.
                            if (hasUi)
                            {
                                this.ActiveComponents.Add(clientData.Id);
                            }
                        }
                    }
                }

                // If LoadComponents tried to run during this update it returned early with
                // loadingComponents still set, so it is run now.
                this.updatingToolbarInstance = false;
                if (loadingComponents)
                {
                    Tracing.Instance.LogTrace("TraceInfo", TraceId, "Loading components after update toolbar instance");
                    this.LoadComponents();
                }

                // Ensure active control is at the beginning
                if ((0 < componentFlipCount) && (componentFlipCount <= panelToShow))
                {
                    // Reached when the stored index is past the last panel, such as an index of 4
                    // with three panels; the first panel is then shown instead, creating its
                    // control if needed, and becomes the current index.
                    var activeControl = this.frameControl.drawRegionApplication.Children[0] as PanelControlWrapper;

                    if (activeControl.Control.Children.Count == 0)
                    {
                        FrameworkElement panelControl = activeControl.ComponentApp.Component.CreateControl(ControlType.ApplicationControl, activeControl.Data, activeControl.ComponentApp.Id, activeControl.Id);
                        activeControl.Control.Children.Add(panelControl);
                    }

                    activeControl.Position.Y = 0.0;
                    activeControl.Visibility = Visibility.Visible;
                    this.frameControl.CurrentPanelControlIndex = 0;
                }

                // With fewer than two panels there is nothing to flip to, so the flip button is
                // hidden.
                if (this.frameControl.drawRegionApplication.Children.Count < 2)
                {
                    this.platformControl.buttonApplicationFlipGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.platformControl.buttonApplicationFlipGrid.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Shows the full toolbar once the frame exists, the manifest was reloaded and the
        /// first-run component reported completion; resetting firstRun first keeps a repeated call
        /// from flipping twice.
        /// </summary>
        private void FirstRunComplete()
        {
            if (this.frameControl != null && this.manifestUpdated && FirstRunStatus.Completed == this.firstRun)
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "First run is complete");

                this.firstRun = FirstRunStatus.NotLoaded;

                // Expose the apps to the Chameleon
                this.UpdateToolbarInstance();

                // Shows the rest of the Toolbar UI
                this.frameControl.FlipFirstRun();
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "First run flipped");

                // Sets a timer to show the settings flyout if its a recommended update
                if (ChameleonConstants.PlatformUpdateType.Recommended == updateType)
                {
                    this.SetSettingsTimer();
                }
            }
        }

        /// <summary>
        /// Parses the flyout data string, builds either a component's flyout control or the
        /// settings flyout, and wraps it in a scaling viewbox at DPI scales above 1; any failure
        /// closes the flyout window and rethrows.
        /// </summary>
        private FrameworkElement CreateFlyoutInstance(string data, int globalId)
        {
            try
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "CreateFlyoutInstance called");
                using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "CreateFlyoutInstance completed"))
                {
                    this.SubscribeToEventsForFlyout(globalId);

                    FrameworkElement flyoutInstance = null;

                    // Split data into parameters
                    string appName = string.Empty;
                    Dictionary<string, string> appData = new Dictionary<string, string>();

                    // Data has the form "name|key1|value1|key2|value2". For example
                    // "Chameleon|SettingsPanel|2" gives app "Chameleon" with SettingsPanel=2. A
                    // trailing key without a value is dropped, and a repeated key keeps its last
                    // value. A pipe inside a key or value arrives as DataDelimiterEncode.
                    string[] dataValues = data.Split(new string[] { "|" }, StringSplitOptions.None);

                    if (dataValues.Length > 0)
                    {
                        appName = dataValues[0];
                        // The index i walks 2, 4, and so on, pairing element i - 1 as key with
                        // element i as value; "A|k|v|x" adds k=v and drops the trailing x.
                        for (int i = 2; i < dataValues.Length; i += 2)
                        {
                            appData[dataValues[i - 1].Replace(Flyout.DataDelimiterEncode, Flyout.DataDelimiter)] = dataValues[i].Replace(Flyout.DataDelimiterEncode, Flyout.DataDelimiter);
                        }
                    }

                    // A known component name wins; "Chameleon" builds the settings flyout, and any
                    // other name is only traced.
                    if (this.componentTable.ContainsKey(appName))
                    {
                        flyoutInstance = this.CreateControl(appName, ControlType.FlyoutControl, appData);
                    }
                    else if (appName == "Chameleon")
                    {
                        ReadPlatformUpdateSettings();

                        this.settingsWrapper = new PlatformControlWrapper();

                        if (appData.ContainsKey("SettingsPanel"))
                        {
                            // A value that fails to parse leaves the panel index at 0.
                            int.TryParse(appData["SettingsPanel"], out settingsFlyoutDefaultPanel);
                        }

                        // Without resources the wrapper stays empty; ResourcesLoaded later sets
                        // its content with the same panel index.
                        if (this.resourcesLoaded)
                        {
                            this.settingsWrapper.ControlRootVisual = new SettingsFlyout(settingsFlyoutDefaultPanel);
                        }

                        string dateString;
                        DateTime dateTime;

                        // The request time is parsed with round-trip handling, so the logged
                        // difference against DateTime.Now reflects how long the open request took.
                        if (appData.TryGetValue(SettingsFlyoutDateKey, out dateString) && DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateTime))
                        {
                            Tracing.Instance.LogTrace("TracePerformance", TraceId, "Time taken to open settings flyout: " + Math.Round(DateTime.Now.Subtract(dateTime).TotalMilliseconds).ToString(CultureInfo.InvariantCulture) + " (ms)");
                        }

                        flyoutInstance = this.settingsWrapper;
                    }
                    else
                    {
                        Tracing.Instance.LogTrace("TraceError", TraceId, "CreateFlyoutInstance - Unknown appName: " + appName);
                    }

                    // The grid is made wider by the scale and the flyout gets a right margin of
                    // the extra width; FlyoutWidth 300 at scale 1.25 gives a grid width of 375 and
                    // a margin of 75.
                    if (1 < this.DpiYscale)
                    {
                        Viewbox supportViewbox = new Viewbox();
                        supportViewbox.Stretch = Stretch.UniformToFill;

                        this.supportViewbox = new Grid();
                        supportViewbox.Child = this.supportViewbox;
                        this.supportViewbox.Children.Add(flyoutInstance);

                        // The data must carry FlyoutWidth at these scales; if it is missing the
                        // indexer throws and the catch below closes the flyout.
                        string flyoutWidthString = appData["FlyoutWidth"];
                        double actualFlyoutWidth = double.Parse(flyoutWidthString, CultureInfo.InvariantCulture);
                        this.supportViewbox.Width = actualFlyoutWidth * this.DpiXscale;
                        Thickness margin = new Thickness();
                        margin.Right = actualFlyoutWidth * (this.DpiXscale - 1.0);
                        flyoutInstance.Margin = margin;
                        this.flyoutControl = flyoutInstance;

                        return supportViewbox;
                    }

                    // Clearing both fields tells the base class no scaling wrapper is in use for
                    // this flyout.
                    this.supportViewbox = null;
                    this.flyoutControl = null;
                    return flyoutInstance;
                }
            }
            catch
            {
                // Closes the flyout window so a failed build does not leave an empty flyout open.
                Flyout.Close();
                throw;
            }
        }

        /// <summary>
        /// True only when the app is both loaded in componentTable and lists the type in its
        /// configured ControlTypes; the component is returned whenever it is loaded, even if the
        /// type is unsupported.
        /// </summary>
        private bool IsControlSupported(string appName, ControlType type, out ClientData component)
        {
            bool isSupported = false;
            List<ControlType> supportedTypes = null;

            if (this.componentTable.TryGetValue(appName, out component) && SettingsConfig.Instance.ControlTypes.TryGetValue(appName, out supportedTypes))
            {
                isSupported = supportedTypes.Contains(type);
            }

            return isSupported;
        }

        /// <summary>
        /// Asks every registered component to dispose its UI; used during platform unload after the
        /// instance is destroyed.
        /// </summary>
        private void DisposeUIComponents()
        {
            foreach (ClientData component in this.GetComponents())
            {
                component.Component.DisposeUIComponent();
            }
        }

        /// <summary>
        /// Merges the application manager's client list into componentTable: existing names keep
        /// their component object with refreshed data, new names are created only if HasUi allows,
        /// and components without UI are never loaded.
        /// </summary>
        private void LoadComponents()
        {
            loadingComponents = true;
            if (this.updatingToolbarInstance == true)
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "Loading components while updating toolbar instance");
                return;
            }

            // An empty or missing client list leaves the table unchanged but still runs the flag
            // handling at the end.
            Dictionary<string, ClientData> clientInfo = PlatformApplicationBase.GetClientInfo("AppManager\\CM.xml");
            if (clientInfo != null && 0 < clientInfo.Count)
            {
                List<ClientData> appData = new List<ClientData>(clientInfo.Values);

                ClientData existingData;

                foreach (ClientData clientData in appData)
                {
                    // Matching is by name: the fresh client data takes over the old component and
                    // its id slot through UpdateComponentData.
                    if (this.componentTable.TryGetValue(clientData.Name, out existingData))
                    {
                        Tracing.Instance.LogTrace("TraceInfo", TraceId, "Updating existing client data: " + clientData.Name);

                        // Keep the existing component
                        clientData.Component = existingData.Component;

                        // Update the component list
                        this.UpdateComponentData(existingData.Id, clientData);

                        // Update the component table
                        this.componentTable[clientData.Name] = clientData;
                    }
                    else if (HasUi(clientData))
                    {
                        // New components get copies of each custom DLL entry before being
                        // registered and initialized.
                        Tracing.Instance.LogTrace("TraceInfo", TraceId, "Creating new client data: " + clientData.Name);
                        using (Tracing.Instance.BeginTrace("TracePerformance", TraceId, "Loaded Component " + clientData.Name))
                        {
                            var component = PlatformComponentBase.CreatePlatformComponent(clientData);
                            if (component != null)
                            {
                                // Set CustomDLL property
                                component.CustomDllList = new List<CustomDll>();
                                foreach (CustomDll customDll in clientData.CustomDLL)
                                {
                                    component.CustomDllList.Add(customDll.Clone());
                                }

                                // Keep the existing component
                                clientData.Component = component;

                                // Update the component list
                                this.AddComponentData(clientData);

                                // Update the component table
                                this.componentTable[clientData.Name] = clientData;

                                // Initialize the component
                                component.InitializeUIComponent(clientData.Id);
                            }
                            else
                            {
                                Tracing.Instance.LogTrace("TraceInfo", TraceId, "Null Component " + clientData.Name);
                            }
                        }
                    }
                }
            }

            // If UpdateToolbarInstance ran during this load it returned early with its flag set,
            // so it is run now with the updated table.
            loadingComponents = false;
            if (this.updatingToolbarInstance == true)
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "Update toolbar instance called after loading components");
                this.UpdateToolbarInstance();
            }
        }

        /// <summary>
        /// Resource load callback: on the first call after an empty locale it only requests a
        /// forced reload; otherwise it sets the UI language, initializes settings, loads
        /// components, finishes any deferred creation, then applies colors, theme and strings.
        /// </summary>
        private void ResourcesLoaded()
        {
            if (mustReloadResources)
            {
                // (re)load resources
                mustReloadResources = false;
                // Returns without building anything; the forced load calls this method again with
                // the flag cleared.
                resourceMgr.Load(SysInfo.Locale, SysInfo.Brand, SysInfo.Distributor, true);
                return;
            }
            else
            {
                try
                {
                    // A culture name XmlLanguage rejects is traced and the language left
                    // unchanged, so loading continues.
                    RootVisual.Language = XmlLanguage.GetLanguage(ResourceMgr.CurrentCulture.Name);
                }
                catch (ArgumentException e)
                {
                    Tracing.Instance.LogTrace("TraceError", TraceId, "Unable to set RootVisual.Language: msg=" + e.Message);
                }
            }

            // Settings must be initialized before LoadComponents, which reads configured control
            // types through HasUi, and before AppStrings and the UI creation that follows.
            SettingsConfig.Instance.Initialize();
            this.LoadComponents();

            AppStrings.Initialize();

            // This performs the creation CreateInstance deferred while resources were missing.
            // The settings flyout made here starts empty and is filled once, below.
            if (this.createInstanceCalled)
            {
                // The toolbar already exists, so only its components are filled in; a flyout was
                // never created, so it is built now from the stored Type and Data.
                switch (this.Type)
                {
                    case InstanceType.Flyout:
                        this.RootVisual.AddChild(this.CreateFlyout(this.Data, PlatformApplicationBase.GlobalId));
                        break;
                    case InstanceType.Toolbar:
                        this.UpdateToolbarInstance();
                        break;
                }
            }

            // Set after the deferred creation, so a settings flyout built above starts empty and
            // is filled by the branch at the end of this method.
            this.resourcesLoaded = true;

            // Patch issue with mswinext
            SetMswinextRestartFlag();

            // Reload theme and color based on locale
            this.LoadBackgroundColor();
            // Color and theme are applied again now that settings and resources exist; the theme
            // call only takes effect for the toolbar, which has a cover.
            this.LoadBackgroundTheme();
            if (this.frameControl != null)
            {
                this.frameControl.SetFrameStrings();
            }
            else if (this.settingsWrapper != null)
            {
                this.settingsWrapper.ControlRootVisual = new SettingsFlyout(this.settingsFlyoutDefaultPanel);
            }
        }

        /// <summary>
        /// The settings button always opens the first settings panel.
        /// </summary>
        private void SettingsButtonClick(object sender, RoutedEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", TraceId, "Settings button clicked.");

            this.CreateSettingsFlyout(0);
        }

        private void FlipButtonClick(object sender, RoutedEventArgs e)
        {
            // Stop animation on first click.
            this.platformControl.gleamControl.GleamAnimation.Stop();
        }

        /// <summary>
        /// Runs once per session load while subscribed; it unsubscribes when CreateToolbarInstance
        /// registered it and then starts the settings flyout timer.
        /// </summary>
        private void LoadStateHandler(SessionState state, StateManager.LoadHint hint)
        {
            if (this.subscribedToLoadstateEvent)
            {
                StateManager.LoadState -= new StateManager.LoadStateEventHandler(this.LoadStateHandler);
            }

            this.SetSettingsTimer();
        }

        /// <summary>
        /// Creates the timer and its Tick handler only on first use; later calls restart the
        /// existing timer.
        /// </summary>
        private void SetSettingsTimer()
        {
            if (this.showSettingsFlyoutTimer == null)
            {
                this.showSettingsFlyoutTimer = new DispatcherTimer();
                this.showSettingsFlyoutTimer.Interval = new TimeSpan(0, 0, SettingsWindowDelay);
                this.showSettingsFlyoutTimer.Tick += new EventHandler(this.ShowSettingsFlyoutTimer_Tick);
            }

            this.showSettingsFlyoutTimer.Start();
        }

        /// <summary>
        /// Stops the timer so it fires once, then opens the settings flyout only if none is already
        /// held.
        /// </summary>
        private void ShowSettingsFlyoutTimer_Tick(object sender, EventArgs e)
        {
            this.DestroySettingsTimer();
            if (this.settingsFlyout == null)
            {
                this.CreateSettingsFlyout(0);
            }
        }

        /// <summary>
        /// Stops the timer and detaches its handler, but only while it is running; a stopped timer
        /// is left as it is.
        /// </summary>
        private void DestroySettingsTimer()
        {
            if (this.showSettingsFlyoutTimer != null && this.showSettingsFlyoutTimer.IsEnabled)
            {
                this.showSettingsFlyoutTimer.Stop();
                this.showSettingsFlyoutTimer.Tick -= new EventHandler(this.ShowSettingsFlyoutTimer_Tick);
            }
        }

        /// <summary>
        /// Opens the settings flyout under the toolbar unless first contact is in progress, the
        /// browser is in theater mode, or an existing flyout blocks it; argument exceptions from
        /// opening are swallowed.
        /// </summary>
        private void CreateSettingsFlyout(int defaultSettingsPanel)
        {
            try
            {
                // SettingsFlyoutReadyToOpen runs last, so an existing flyout is closed or disposed
                // only when the other checks already passed.
                if (!this.firstContactInProgress.GetValueOrDefault(false) && !PlatformApplicationBase.StateManager.ActiveSession.Browser.GetTheateMode() && this.SettingsFlyoutReadyToOpen())
                {
                    Tracing.Instance.LogTrace("TraceInfo", TraceId, "Creating SettingFlyout");

                    // The data reads "Chameleon|SettingsFlyoutDateKey|<time>|SettingsPanel|2" for
                    // panel 2, which CreateFlyoutInstance in the new flyout process splits back
                    // into app name and key/value pairs.
                    this.settingsFlyout = PlatformApplicationBase.CreateFlyout(
                    "Chameleon|" + SettingsFlyoutDateKey + "|" + DateTime.Now.ToString("o", CultureInfo.InvariantCulture) +
                    "|SettingsPanel|" + defaultSettingsPanel.ToString(CultureInfo.InvariantCulture));

                    int yPos = Flyout.GetScreenY + 36;
                    // Centres the flyout on the host window: screen x 100 and window width 1000
                    // give 100 + 500 - 230 = 370.
                    int centeredXPos = Flyout.GetScreenX + (Flyout.GetWindowWidth / 2) - (SettingsFlyoutWindowWidth / 2);

                    this.settingsFlyout.Create(
                        centeredXPos,
                        yPos,
                        SettingsFlyoutWindowWidth,
                        SettingsFlyoutWindowHeight,
                        SettingsFlyoutStyle,
                        SettingsFlyoutExtStyle);
                }
                else
                {
                    Tracing.Instance.LogTrace("TraceInfo", TraceId, "SettingFlyout not ready to open");
                }
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// After a sign-in, plays the flip button gleam at most once: only when the current panel's
        /// component has no sign-in control and storage has no gleam flag; in every case it ends
        /// with the in-memory flag set.
        /// </summary>
        private void WindowsLiveEvents_IdentityLoginComplete(object source, IdentityEventArgs e)
        {
            if (this.platformControl != null && this.platformControl.buttonApplicationFlipGrid.Visibility == Visibility.Visible && !this.flippyGleam.GetValueOrDefault(false))
            {
                // Indexing panelList by the current panel index works because panels and list
                // entries are appended together in UpdateToolbarInstance.
                ClientData clientData = this.panelList[this.frameControl.CurrentPanelControlIndex];
                List<ControlType> supportedTypes;
                // A component whose name is not in ControlTypes takes the else branch, which
                // stores the flag without playing the gleam.
                if (SettingsConfig.Instance.ControlTypes.TryGetValue(clientData.Name, out supportedTypes) && !supportedTypes.Contains(ControlType.SigninControl))
                {
                    this.flippyGleam = storage.GetBooleanValue(FlippyPath, FlippyGleam, true);
                    if (!this.flippyGleam.GetValueOrDefault(false))
                    {
                        // The gleam repeats 30 times at 0.6 speed; FlipButtonClick stops it early
                        // when the user flips panels.
                        this.platformControl.gleamControl.GleamAnimation.RepeatBehavior = new RepeatBehavior(30);
                        this.platformControl.gleamControl.GleamAnimation.SpeedRatio = 0.6;
                        this.platformControl.gleamControl.GleamAnimation.Begin();

                        storage.SetBooleanValue(FlippyPath, FlippyGleam, true, true);
                    }
                }
                else
                {
                    storage.SetBooleanValue(FlippyPath, FlippyGleam, true, true);
                }

                // Set even when no animation played, so later sign-ins skip the check.
                this.flippyGleam = true;
            }
        }

        /// <summary>
        /// Decides whether a new settings flyout may open: a closing or closed one is disposed, an
        /// open one is closed and replaced, one created from force blocks the open, and any other
        /// state allows it.
        /// </summary>
        private bool SettingsFlyoutReadyToOpen()
        {
            bool readyToOpen = true;
            if (this.settingsFlyout != null)
            {
                switch (this.settingsFlyout.CurrentState)
                {
                    case FlyoutState.Closing:
                    case FlyoutState.Closed:
                        this.settingsFlyout.Dispose();
                        this.settingsFlyout = null;
                        break;
                    case FlyoutState.Created:
                        this.settingsFlyout.CloseFlyout();
                        this.settingsFlyout = null;
                        break;
                    case FlyoutState.CreatedFromForce:
                        readyToOpen = false;
                        break;
                }
            }

            return readyToOpen;
        }

        // Toolbar Instance
        private void ToolbarInstanceLoaded(object sender, RoutedEventArgs e)
        {
            // Logs the time from CreateInstance to the toolbar's Loaded event.
            Tracing.Instance.LogTrace("TracePerformance", TraceId, "ToolbarInstanceLoaded completed - Total time to load toolbar: " + Math.Round(DateTime.Now.Subtract(this.createInstanceStartTimeStamp).TotalMilliseconds).ToString(CultureInfo.InvariantCulture) + " (ms)");
        }

        /// <summary>
        /// Shows the flyout from its Loaded event, turning off close-on-deactivate when settings
        /// ask or when the reported browser major version is 6, and for that version activating the
        /// window before turning close-on-deactivate back on.
        /// </summary>
        private void FlyoutInstanceLoaded(object sender, RoutedEventArgs e)
        {
            // IE6: We're not able to animate the search flyout open unless WindowEvents.CloseOnDeactivate and Flyout.Show is off and WindowEvents.CloseOnDeactivate is on.
            Version ieVersion = new Version(SysInfo.IEVersion);
            if (ieVersion.Major == 6)
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "FlyoutInstanceLoaded IE6: WindowEvents.CloseOnDeactivate = false");
                WindowEvents.CloseOnDeactivate = false;
            }

            // Set this setting in the update flyout since it can possibly deselect the app button
            // through this.
            if (SettingsConfig.Instance.SupressDeactivate)
            {
                WindowEvents.CloseOnDeactivate = false;
            }

            // Make sure we show the flyout inside the Loaded/GotFocus event
            Flyout.Show();

            // The version 6 path turns close-on-deactivate back on only after the flyout is shown
            // and active, and only when settings do not suppress it.
            if (ieVersion.Major == 6)
            {
                Tracing.Instance.LogTrace("TraceInfo", TraceId, "FlyoutInstanceLoaded IE6: Activating the flyout..");
                Flyout.SetActive();

                // Set this setting in the update flyout since it can possibly deselect the app button
                // through this.
                if (!SettingsConfig.Instance.SupressDeactivate)
                {
                    WindowEvents.CloseOnDeactivate = true;
                }

                Tracing.Instance.LogTrace("TraceInfo", TraceId, "FlyoutInstanceLoaded IE6: WindowEvents.CloseOnDeactivate = true");
            }

            Tracing.Instance.LogTrace("TracePerformance", TraceId, "FlyoutInstanceLoaded completed - Total time to load flyout: " + Math.Round(DateTime.Now.Subtract(this.createInstanceStartTimeStamp).TotalMilliseconds).ToString(CultureInfo.InvariantCulture) + " (ms)");
        }

        /// <summary>
        /// Ties the flyout's lifetime to its browser by closing it when the active session's
        /// browser closes; subscribed from CreateInstance for flyouts.
        /// </summary>
        void StateManager_LoadState(SessionState state, StateManager.LoadHint hint)
        {
            StateManager.ActiveSession.Browser.Closed += Flyout.Close;
        }

        /// <summary>
        /// Walks the visual tree depth first and clears IsTabStop on every Control; elements that
        /// are not controls are still searched for control children.
        /// </summary>
        private void DisableTabStops(UIElement parent)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int ix = 0; ix < childrenCount; ++ix)
            {
                UIElement child = (UIElement)VisualTreeHelper.GetChild(parent, ix);

                Control childControl = child as Control;
                if (childControl != null)
                {
                    childControl.IsTabStop = false;
                }

                DisableTabStops(child);
            }
        }
        #endregion
    }
}
