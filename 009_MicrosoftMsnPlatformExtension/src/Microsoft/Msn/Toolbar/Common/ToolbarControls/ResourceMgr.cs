/*
 * Manages one set of application resources, keyed by a namespace, for components that share one
 * storage area. Settings are layered in this order: a primary XML read from an assembly, then
 * distributor and instance XMLs that are downloaded into storage. Each later layer overrides only
 * what it supplies, and together they yield a package link, extra file links and refresh
 * intervals. Stored version records decide whether configs or resources must be downloaded again,
 * and a dispatcher timer repeats the cycle. An instance loaded with config links does the
 * downloading, while instances loaded without links read the cache and use host broadcasts to ask
 * for loads and to hear when resources are ready. Text and image lookups try the downloaded zip
 * package first, then downloaded extra files, then embedded assembly resources.
 */
namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Resources;
    using System.Xml;
    using System.Xml.Linq;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>Application Resource Manager per Resource Type
    /// Supports HTML, Image, and XAP based Resources</summary>
    [System.CLSCompliant(false)]
    public class ResourceMgr : IDisposable
    {
        #region Data Members
         /// <summary>
        /// Markup for OCID
        /// </summary>
        public const string OCIDMarkUp = "#OCID";

        /// <summary>
        /// Markup for Form Code Base
        /// </summary>
        public const string FormCodeBaseMarkUp = "#FCBASE";

        /// <summary>
        /// Markup for Partner Code
        /// </summary>
        public const string PartnerCodeMarkUp = "#PC";

        /// <summary>
        /// Markup for Current Locale
        /// </summary>
        public const string LocaleMarkUp = "#LOCALE";

        /// <summary>
        /// Event node type shared by every broadcast and subscription this class makes; the
        /// namespace and event id are what tell the messages apart.
        /// </summary>
        private const string ResourceMgrEventNodeType = "ResourceMgrEventNodeType";

        /// <summary>
        /// Raised after a download cycle ends; other instances in the same namespace receive it in
        /// HandleResourcesLoadedBroadcast.
        /// </summary>
        private const int ResourcesLoadedEventId = 3000;

        /// <summary>
        /// Raised by an instance loaded without links to ask the downloading instance to start a
        /// cycle; received by HandleResourceLoadRequestBroadcast.
        /// </summary>
        private const int ResourceLoadRequestEventId = 3001;

        /// <summary>
        /// Sent on the fixed ResourceNameSpace instead of the app namespace, so instances of every
        /// namespace receive it in HandleMarkupChangeEvent.
        /// </summary>
        private const int ResourceMarkupEventId = 3002;

        /// <summary>
        /// Acts like a load request, except that the receiver also sets firstRun; received by
        /// HandleResourceReloadRequestBroadcast.
        /// </summary>
        private const int ResourceReloadRequestEventId = 3003;

        /// <summary>
        /// Used only for the markup change event, so that event crosses app namespaces.
        /// </summary>
        private const string ResourceNameSpace = "ResourceManagerNameSpace";

        /// <summary>
        /// Storage key for the instance XML after markup tokens were replaced; LoadConfigs reads
        /// this copy.
        /// </summary>
        private const string InstanceXmlFileName = "InstanceXml";

        private const string DistribXmlFileName = "DistribXml";

        /// <summary>
        /// Storage key for the instance XML exactly as downloaded, kept so HandleMarkupChangeEvent
        /// can apply new token values to it again.
        /// </summary>
        private const string OriginalInstanceXmlFileName = "InstanceXmlOriginal";

        private const string OriginalDistribXmlFileName = "DistribXmlOriginal";

        /// <summary>
        /// Storage key for the downloaded resource package; ZipStream opens it again on demand.
        /// </summary>
        private const string ResourceZipFileName = "AppResources.zip";

        /// <summary>
        /// Folder under the storage path where extra resource files go, with each file's own
        /// subfolders appended below it.
        /// </summary>
        private const string ResourceExtraFileDir = "\\AppResources\\";

        /// <summary>
        /// Storage key for a five-entry list: locale, brand, distributor, package version and extra
        /// files version, written only once all resources have arrived.
        /// </summary>
        private const string ResourceVersionFileName = "ResourceVersion";

        /// <summary>
        /// Storage key for a five-entry list: locale, brand, distributor, distributor link and
        /// instance link, written by StoreState.
        /// </summary>
        private const string ConfigVersionFileName = "ConfigVersion";

        /// <summary>
        /// Storage key for the next refresh time, written in round-trip "o" format and parsed back
        /// with RoundtripKind in the task Load.
        /// </summary>
        private const string NextRefreshTimeFileName = "NextRefreshTime";

        /// <summary>
        /// 86,400,000 ms, which is 24 hours between regular refreshes unless a config supplies
        /// RefreshInterval.
        /// </summary>
        private const int DefaultRefreshInterval = 86400000;

        /// <summary>
        /// base set to 1 min
        /// </summary>
        private const int DefaultStartupRefreshInterval = 60000;

        /// <summary>
        /// 21,600,000 ms, which is 6 hours before retrying after a failed download unless a config
        /// supplies ErrorRefreshInterval.
        /// </summary>
        private const int DefaultErrorRefreshInterval = 21600000;

        /// <summary>
        /// An LMBDSettings attribute with this value matches any locale, brand or distributor.
        /// </summary>
        private const string AllWildCardValue = "*";

        private string resourceStoragePath;

        private string primaryXmlFileName;

        private string resourceAssemblyFilePath;

        private string localAssemblyFilePath;

        /// <summary>
        /// Absolute config addresses from the task Load. A link that is null or cannot be parsed
        /// leaves this null, and that XML is then not downloaded.
        /// </summary>
        private Uri instanceXmlUrl;

        private Uri distribXmlUrl;

        /// <summary>
        /// Never null or empty after SetState, because defaults replace missing values.
        /// </summary>
        private string locale;

        /// <summary>
        /// DownloadConfigs clears each flag just before starting that XML's download, and
        /// ProcessConfigs waits until both are true again.
        /// </summary>
        private bool instanceConfigReadyForProcessing = true;

        private bool distribConfigReadyForProcessing = true;

        /// <summary>
        /// Set together with currentCulture whenever the locale carried a "ploc" prefix.
        /// </summary>
        private bool isCulturePseudoLocalized;

        private string brand;

        private string distributor;

        /// <summary>
        /// Package version from the merged configs; null means that no config supplied both a
        /// version and a link.
        /// </summary>
        private string version;

        /// <summary>
        /// Version of the extra file set; it is taken from the configs only together with
        /// extraResourceFiles.
        /// </summary>
        private string extraResourceVersion;

        private CultureInfo currentCulture = new CultureInfo("en-US");

        private XElement instanceSettingsOverrides;

        private XElement instanceGlobalSettingsOverrides;

        private XElement distribSettingsOverrides;

        private XElement distribGlobalSettingsOverrides;

        /// <summary>
        /// Overrides from the primary XML, replaced on every LoadConfigs call.
        /// </summary>
        private XElement primarySettingsOverrides;

        private XElement primaryGlobalSettingsOverrides;

        /// <summary>
        /// Package link as text. When it is null or empty there is no package, so
        /// NeedToDownloadResources returns false.
        /// </summary>
        private string resourceLink;

        /// <summary>
        /// Maps each extra file's absolute download address to its relative path, with backslashes
        /// and already checked for ".." segments.
        /// </summary>
        private Dictionary<string, string> extraResourceFiles;

        /// <summary>
        /// Successful package and extra file downloads in the current cycle; the cycle completes
        /// once this exceeds the number of extra files.
        /// </summary>
        private int resourceDownloadsCompleted;

        /// <summary>
        /// Interval in milliseconds; LoadConfigs overwrites this one and the two below from the
        /// configs on every call.
        /// </summary>
        private int refreshInterval = DefaultRefreshInterval;

        private int startupRefreshInterval = DefaultStartupRefreshInterval;

        private int errorRefreshInterval = DefaultErrorRefreshInterval;

        /// <summary>
        /// When the timer should next fire. It stays at DateTime.MinValue if no stored time could
        /// be parsed, and StartTimer treats that case apart from a parsed time.
        /// </summary>
        private DateTime nextRefreshTime;

        /// <summary>
        /// Set by the task Load so the first finished cycle raises ResourcesLoaded and broadcasts
        /// even when nothing changed; cleared when a cycle completes.
        /// </summary>
        private bool initialLoad;

        /// <summary>
        /// True when no version record was stored yet or a reload was requested; it lets a
        /// distributor XML failure still go on with what is cached.
        /// </summary>
        private bool firstRun;

        /// <summary>
        /// Set by download failures so StartTimer picks the error interval; cleared when a cycle
        /// completes.
        /// </summary>
        private bool errorHappened;

        /// <summary>
        /// StartTimer sets this on every call, so the startup interval is used at most once per
        /// instance.
        /// </summary>
        private bool usedStartupRefreshInterval;

        private Storage storage;

        /// <summary>
        /// Ticks on the dispatcher thread; TimerTick stops it and starts a new download cycle.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Shared by BroadcastResourcesLoaded and BroadcastResourceLoadRequest, created by
        /// whichever of them runs first, and disposed in Dispose.
        /// </summary>
        private Broadcaster broadcaster;

        /// <summary>
        /// Host-registered object through which broadcast events reach the scriptable Handle
        /// methods of this instance.
        /// </summary>
        private ManagedRemoteObject managedRemoteObject;

        private string appNamespace;

        /// <summary>
        /// Guards resourcePackageStream between lookups that read it and download handlers that
        /// close it after a new package arrives.
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// 1 while a download cycle runs, 0 otherwise. DownloadConfigs sets it with
        /// CompareExchange, and it is reset with Exchange when a cycle ends or fails.
        /// </summary>
        private int inProgress = 0;

        /// <summary>
        /// Fixed by whichever Load overload is called first; each overload returns at once if the
        /// state was set by the other one.
        /// </summary>
        private LoadState state = LoadState.NotSet;

        /// <summary>
        /// Marks that a full cycle was asked for, so ProcessConfigs stores the config record and
        /// broadcasts the result; BroadcastResourcesLoaded clears it.
        /// </summary>
        private bool loadRequested;

        /// <summary>
        /// Open stream over the stored package, opened lazily by ZipStream and closed whenever a
        /// newer package is stored.
        /// </summary>
        private Stream resourcePackageStream;

        /// <summary>
        /// True when appNamespace is "ChameleonEventNameSpace". Such an instance keeps no original
        /// XMLs, does not listen for markup changes and is the only one that sends them.
        /// </summary>
        private bool isChameleon;

        /// <summary>
        /// Result of the last LoadConfigs call in ProcessConfigs; BroadcastResourceMarkupChange
        /// sends only while it is true and then clears it.
        /// </summary>
        private bool configsChanged;

        // ApplicationResourceManager events
        private ResourcesLoadedDelegate Resources_Loaded;
        #endregion
        #region Constructor
        /// <summary>Constructs an ApplicationResourceManager which is used to manage one type of resource</summary>
        /// <param name="storage"></param>
        /// <param name="storagePath">Storage Path for the Resources, for e.g. Buttonbar/Resources </param>
        /// <param name="rsrcAssmeblyName">Assembly name such as "PlatformExtensions"</param>
        /// <param name="primaryXmlFilePath">File name of the PriamryXml, for e.g. UIResourcePrimaryF.xml</param>
        /// <param name="callback">Delegate to hook-up ResourcesLoaded event</param>
        public ResourceMgr(
            Storage storage,
            string storagePath,
            string rsrcAssmeblyName,
            string localAssemblyName,
            string primaryXmlFilePath,
            ResourcesLoadedDelegate callback)
            : this(Guid.NewGuid().ToString(), storage, storagePath, rsrcAssmeblyName, localAssemblyName, primaryXmlFilePath, callback)
        {
        }

        /// <summary>
        /// Constructs an ApplicationResourceManager which is used to manage one type of resource
        /// </summary>
        /// <param name="appNamespace"></param>
        /// <param name="storage"></param>
        /// <param name="storagePath">Storage Path for the Resources, for e.g. Buttonbar/Resources </param>
        /// <param name="rsrcAssmeblyName">Assembly name such as "PlatformExtensions"</param>
        /// <param name="primaryXmlFilePath">File name of the PriamryXml, for e.g. UIResourcePrimaryF.xml</param>
        /// <param name="callback">Delegate to hook-up ResourcesLoaded event</param>
        public ResourceMgr(
            string appNamespace, 
            Storage storage, 
            string storagePath, 
            string rsrcAssmeblyName,
            string localAssemblyName,
            string primaryXmlFilePath,
            ResourcesLoadedDelegate callback)
        {
            this.appNamespace = appNamespace;
            this.storage = storage;
            this.resourceStoragePath = storagePath;
            // Forms the prefix for relative component resource URIs. For example,
            // "PlatformExtensions" gives "PlatformExtensions;component/", and a lookup of
            // "Images/a.png" then asks for "PlatformExtensions;component/Images/a.png".
            this.resourceAssemblyFilePath = rsrcAssmeblyName + ";component/";
            // Prefix for the local assembly, used by the GetLocal methods and so also for reading
            // the primary XML.
            this.localAssemblyFilePath = localAssemblyName + ";component/";
            this.primaryXmlFileName = primaryXmlFilePath;

            // The callback goes straight onto the backing delegate, so it receives ResourcesLoaded
            // like any handler added through the event.
            this.Resources_Loaded += callback;

            // Unhooked again in Dispose.
            this.timer.Tick += this.TimerTick;
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Subscribe to ResourcesLoaded event with this delegate
        /// </summary>
        public event ResourcesLoadedDelegate ResourcesLoaded
        {
            // Synchronized accessors lock on the instance, so concurrent add and remove calls do
            // not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.Resources_Loaded += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.Resources_Loaded -= value;
            }
        } 

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets Primary Setting Overrides
        /// </summary>
        public XElement PrimarySettingOverrides
        {
            get { return this.primarySettingsOverrides; }
        }

        /// <summary>
        /// Gets Primary Global Setting Overrides
        /// </summary>
        public XElement PrimaryGlobalSettingOverrides
        {
            get { return this.primaryGlobalSettingsOverrides; }
        }

        /// <summary>
        /// Gets Distribution DLL Setting Overrides
        /// </summary>
        public XElement DistribSettingOverrides
        {
            get { return this.distribSettingsOverrides; }
        }

        /// <summary>
        /// Gets Distribution DLL Global Setting Overrides
        /// </summary>
        public XElement DistribGlobalSettingsOverrides
        {
            get { return this.distribGlobalSettingsOverrides; }
        }

        /// <summary>
        /// Gets Instance Setting Overrides
        /// </summary>
        public XElement InstanceSettingOverrides
        {
            get { return this.instanceSettingsOverrides; }
        }

        /// <summary>
        /// Gets Instance Global Setting Overrides
        /// </summary>
        public XElement InstanceGlobalSettingsOverrides
        {
            get { return this.instanceGlobalSettingsOverrides; }
        }

        /// <summary>
        /// Gets Current CultureInfo
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return this.currentCulture; }
        }

        /// <summary>
        /// ZipStream
        /// </summary>
        private Stream ZipStream
        {
            get
            {
                // The first read opens the stored package. It may be null when nothing was stored,
                // and GetResourceStreamFromZip then returns null.
                if (this.resourcePackageStream == null)
                {
                    this.resourcePackageStream = this.storage.GetStreamValue(this.resourceStoragePath, ResourceZipFileName, false);
                }
                else
                {
                    // Later reads reuse the open stream and rewind it, so every lookup starts from
                    // the beginning of the package; callers hold lockObj around this.
                    this.resourcePackageStream.Seek(0, SeekOrigin.Begin);
                }

                return this.resourcePackageStream;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Load resource 
        /// </summary>
        /// <param name="locale">Locale</param>
        /// <param name="brand">Brand</param>
        /// <param name="distributor">Distributor</param>
        public void Load(string locale, string brand, string distributor)
        {
            // Passes reload as false, so changed settings lead to a plain load request.
            this.Load(locale, brand, distributor, false);
        }

        /// <summary>
        /// Load resource
        /// Reload if asked
        /// </summary>
        /// <param name="locale">Locale</param>
        /// <param name="brand">Brand</param>
        /// <param name="distributor">Distributor</param>
        /// <param name="reload">Reload logic</param>
        public void Load(string locale, string brand, string distributor, bool reload)
        {
            // Ignore if this is a task initiated request
            if (this.state == LoadState.TaskLoad)
            {
                return;
            }

            using (Tracing.Instance.BeginTrace("TracePerformance", "ResourceMgr", "Loading resources: Namespace=" + this.appNamespace))
            {
                // Any pending refresh is cancelled; this overload does not restart the timer
                // itself.
                this.StopTimer();

                // Must run before SetState. On the first call it compares with the stored record,
                // and on later calls with the current fields, which SetState overwrites.
                bool needToDownloadConfigs = this.NeedToDownloadConfigs(locale, brand, distributor);

                // Config links are passed as null, so this instance never downloads XMLs itself
                // and relies on the downloading instance.
                this.SetState(LoadState.ControlLoad, null, null, locale, brand, distributor);

                // Only this overload listens for ResourcesLoaded broadcasts, and the subscription
                // is made only once per instance.
                this.SubscribeToResourcesLoadedNotification();

                if (!needToDownloadConfigs)
                {
                    // Locale, brand and distributor match the cache, so the stored XMLs apply and
                    // are parsed right away.
                    this.LoadConfigs();

                    if (!this.NeedToDownloadResources())
                    {
                        // Resources are current, so the culture is refreshed and the event is
                        // queued on the dispatcher without any broadcast.
                        this.currentCulture = GetCultureInfo(this.locale, out this.isCulturePseudoLocalized);
                        this.storage.Dispatcher.BeginInvoke(this.RaiseResourcesLoadedEvent);
                    }
                    else
                    {
                        // Makes HandleResourcesLoadedBroadcast raise the event even if the
                        // reloaded configs look unchanged.
                        this.loadRequested = true;
                        // The downloading instance in the same namespace does the work and answers
                        // with a ResourcesLoaded broadcast.
                        this.BroadcastResourceLoadRequest();
                    }
                }
                else
                {
                    this.loadRequested = true;
                    if (!reload)
                    {
                        this.BroadcastResourceLoadRequest();
                    }
                    else
                    {
                        // A reload request also sets firstRun in the receiver, so a distributor
                        // XML failure there still completes with cached data.
                        this.BroadcastResourceReloadRequest();
                    }
                }
            }
        }

        /// <summary>
        /// Load resource
        /// </summary>
        /// <param name="instanceXmlLink">Instance Settings Link</param>
        /// <param name="distribXmlLink">Distribution Settings Link</param>
        /// <param name="locale">Locale</param>
        /// <param name="brand">Brand</param>
        /// <param name="distributor">Distributor</param>
        public void Load(string instanceXmlLink, string distribXmlLink, string locale, string brand, string distributor)
        {
            // Ignore if this is a notification based request
            if (this.state == LoadState.ControlLoad)
            {
                return;
            }

            using (EtwTrace tracePerfPoint = Tracing.Instance.BeginTrace(
                "TracePerformance",
                "ResourceMgr",
                "Loading resources: Namespace=" + this.appNamespace + "; Instance=" + instanceXmlLink + "; Distrib=" + distribXmlLink))
            {
                this.StopTimer();

                // Makes the first completed cycle raise ResourcesLoaded and broadcast even if
                // nothing changed.
                this.initialLoad = true;
                // True when no record is stored, the record is malformed, or any of locale, brand,
                // distributor or the two links differ; on the first call it also sets firstRun
                // when no record exists.
                this.loadRequested = this.NeedToDownloadConfigs(instanceXmlLink, distribXmlLink, locale, brand, distributor);
                // Stores defaults for empty values and parses the links; null or unparsable links
                // become null, so that XML is skipped.
                this.SetState(LoadState.TaskLoad, instanceXmlLink, distribXmlLink, locale, brand, distributor);

                string nextRefreshTimeStr = this.storage.GetStringValue(this.resourceStoragePath, NextRefreshTimeFileName, false);

                // A missing or unparsable stored time leaves nextRefreshTime at DateTime.MinValue
                // and forces a download now. Otherwise cached configs are used, and StartTimer
                // later decides when to refresh.
                if (!DateTime.TryParse(nextRefreshTimeStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out this.nextRefreshTime) || this.loadRequested)
                {
                    this.DownloadConfigs();
                }
                else
                {
                    // Works from storage only, but it may still start a package download if the
                    // stored resource record is out of date.
                    this.ProcessConfigs();
                }

                // Lets instances loaded without links trigger downloads in this instance.
                this.SubscribeToResourceLoadRequestNotification();

                // The comparison ignores case; the download callbacks and
                // BroadcastResourceMarkupChange read the result.
                this.isChameleon = this.appNamespace.Equals("ChameleonEventNameSpace", StringComparison.OrdinalIgnoreCase);
                if (!this.isChameleon)
                {
                    // Must follow SubscribeToResourceLoadRequestNotification, which creates the
                    // managedRemoteObject this subscription uses.
                    this.SubscribeToMarkupChangeNotification();
                }
            }
        }

        /// <summary>
        /// Handle Resources Loaded Broadcast Event
        /// </summary>
        /// <param name="dummy">dummy</param>
        [System.Windows.Browser.ScriptableMember]
        public void HandleResourcesLoadedBroadcast(bool dummy)
        {
            // Rereads the stored XMLs written by the downloading instance, and goes on only when
            // they changed or this instance had asked for a load.
            if (this.LoadConfigs() || this.loadRequested)
            {
                // Taken under the lock so no lookup is reading the old package; the next ZipStream
                // call reopens the newly stored file.
                lock (this.lockObj)
                {
                    if (this.resourcePackageStream != null)
                    {
                        this.resourcePackageStream.Close();
                        this.resourcePackageStream = null;
                    }
                }

                this.currentCulture = GetCultureInfo(this.locale, out this.isCulturePseudoLocalized);
                this.storage.Dispatcher.BeginInvoke(this.RaiseResourcesLoadedEvent);
                // Cleared after the event is queued, so a later broadcast that brings no config
                // change is ignored.
                this.loadRequested = false;
            }
        }

        /// <summary>
        /// Handle Load Request Received Broadcast Event
        /// </summary>
        /// <param name="dummy">dummy</param>
        [System.Windows.Browser.ScriptableMember]
        public void HandleResourceLoadRequestBroadcast(bool dummy)
        {
            // Marks the cycle as requested, so ProcessConfigs stores the config record and
            // broadcasts the result back.
            this.loadRequested = true;
            this.StopTimer();
            // Does nothing if a cycle is already running, because of the inProgress gate.
            this.DownloadConfigs();
        }

        /// <summary>
        /// Handle Reload Request Received Broadcast Event
        /// </summary>
        /// <param name="dummy">dummy</param>
        [System.Windows.Browser.ScriptableMember]
        public void HandleResourceReloadRequestBroadcast(bool dummy)
        {
            // With firstRun set, a distributor XML failure in this cycle still goes on with cached
            // data.
            this.firstRun = true;
            this.loadRequested = true;
            this.StopTimer();
            this.DownloadConfigs();
        }

        /// <summary>
        /// Handle Markup Change Event by parsing the markup and download the configs
        /// WARN: this is Chameleon Specific!
        /// </summary>
        /// <param name="dummy">dummy</param>
        [System.Windows.Browser.ScriptableMember]
        public void HandleMarkupChangeEvent(bool dummy)
        {
            this.loadRequested = true; // We don't have a way to get the new Brand/Locale/Disti value, so we have to download the old package again. But it can keep the language files only have to download the XMLs
            this.StopTimer();
            this.instanceConfigReadyForProcessing = true; // ignore current processing
            this.distribConfigReadyForProcessing = true; // ignore current processing

            // Starts from the untouched copy, so tokens already replaced with old values get
            // current values instead.
            string configXml = this.storage.GetStringValue(this.resourceStoragePath, OriginalInstanceXmlFileName, false);
            if (!string.IsNullOrEmpty(configXml))
            {
                this.ParseMarkUp(ref configXml);
                // Overwrites the processed copy that LoadConfigs reads.
                this.storage.SetStringValue(this.resourceStoragePath, InstanceXmlFileName, configXml, false);                
            }

            configXml = this.storage.GetStringValue(this.resourceStoragePath, OriginalDistribXmlFileName, false);
            if (!string.IsNullOrEmpty(configXml))
            {
                this.ParseMarkUp(ref configXml);
                this.storage.SetStringValue(this.resourceStoragePath, DistribXmlFileName, configXml, false);
            }

            // Reloads from the rewritten XMLs without downloading them again; this may still start
            // a resource download.
            this.ProcessConfigs();
        }

        /// <summary>
        /// Dispose routine to clean up resources
        /// </summary>
        public void Dispose()
        {
            // Stopped and unhooked first, so no tick starts a cycle during teardown.
            this.StopTimer();
            this.timer.Tick -= this.TimerTick;

            if (this.resourcePackageStream != null)
            {
                this.resourcePackageStream.Dispose();
                this.resourcePackageStream = null;
            }

            if (this.broadcaster != null)
            {
                this.broadcaster.Dispose();
                this.broadcaster = null;
            }

            if (this.managedRemoteObject != null)
            {
                // Removes every host subscription made through this object before disposing it.
                PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll(this.managedRemoteObject);
                this.managedRemoteObject.Dispose();
                this.managedRemoteObject = null;
            }

            if (this.Resources_Loaded != null)
            {
                // GetInvocationList returns an array, so removing handlers while looping over it
                // is allowed.
                foreach (ResourcesLoadedDelegate del in this.Resources_Loaded.GetInvocationList())
                {
                    this.Resources_Loaded -= del;
                }
            }
        }

        /// <summary>
        /// Gets a request for text file resource
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>request instance</returns>
        public string GetTextFile(string filename)
        {            
            // Lookup order is the downloaded package, then downloaded extra files, then the
            // resource assembly; the result is null if none has the file. For example,
            // "Images/a.png" missing from the package is next looked for as
            // AppResources\Images\a.png under the storage path.
            string fileContent = this.GetTextFromPackage(filename);

            if (fileContent == null)
            {
                fileContent = this.GetTextFromFolder(filename);

                if (fileContent == null)
                {
                    // The last fallback uses the resource assembly, not the local one.
                    fileContent = GetTextFromXap(this.resourceAssemblyFilePath + filename);
                }
            }

            return fileContent;
        }

        /// <summary>
        /// Gets a request for image file resource
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>request instance</returns>
        public BitmapImage GetImageFile(string filename)
        {
            // Same three-step order as GetTextFile, but decoding images.
            BitmapImage fileContent = this.GetImageFromPackage(filename);

            if (fileContent == null)
            {
                fileContent = this.GetImageFromFolder(filename);

                if (fileContent == null)
                {
                    fileContent = GetImageFromXap(this.resourceAssemblyFilePath + filename);
                }
            }

            return fileContent;
        }

        /// <summary>
        /// Gets a request for text file resource
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>request instance</returns>
        public string GetLocalTextFile(string filename)
        {
            // Skips downloaded content and reads only from the local assembly.
            return GetTextFromXap(this.localAssemblyFilePath + filename);
        }

        /// <summary>
        /// Gets a request for image file resource
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>request instance</returns>
        public BitmapImage GetLocalImageFile(string filename)
        {
            return GetImageFromXap(this.localAssemblyFilePath + filename);
        }

        /// <summary>
        /// Format the input string as per the formatting rules specified.
        /// Concatenate the members if more then one is given.
        /// </summary>
        /// <param name="input">String which needs to be formatted.</param>
        /// <param name="type">NonLocalizedStringType.</param>
        /// <returns>Formatted string.</returns>
        public string ProcessNonLocalizedString(string input, NonLocalizedStringType type)
        {
            return input;
        }

        /// <summary>
        /// Broadcasts out the Resource Markup Data - WARN: this is Chameleon Specific!
        /// </summary>
        public void BroadcastResourceMarkupChange()
        {
            // Sent only by an instance with isChameleon set, and only after ProcessConfigs found
            // changed configs; other instances receive it in HandleMarkupChangeEvent.
            if (this.isChameleon && this.configsChanged)
            {
                // A short-lived broadcaster on the shared ResourceNameSpace, disposed right after
                // raising.
                using (Broadcaster broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster(
                    ResourceMgrEventNodeType,
                    ResourceNameSpace,
                    ResourceMarkupEventId))
                {
                    broadcaster.RaiseEvent(ResourceMarkupEventId, new object[] { true });
                }

                // Cleared so the same change is not sent twice.
                this.configsChanged = false;
            }
        } 

        #endregion
        #region Private Methods

        private static StreamResourceInfo GetResourceStreamFromZip(Stream zipStream, string filename)
        {
            Uri uri;
            StreamResourceInfo resourceStream = null;

            // A null stream or a filename that is not a valid relative URI gives null.
            if (zipStream != null && Uri.TryCreate(filename, UriKind.Relative, out uri))
            {
                StreamResourceInfo streamInfo = new StreamResourceInfo(zipStream, null);
                if (streamInfo != null)
                {
                    // Reads the entry with that relative name from the zip package stream.
                    resourceStream = Application.GetResourceStream(streamInfo, uri);
                }
            }

            return resourceStream;
        }

        private static string GetTextFromXap(string filename)
        {
            Uri uri;
            string textFile = null;
            // The filename already carries the "assembly;component/" prefix.
            if (Uri.TryCreate(filename, UriKind.Relative, out uri))
            {
                StreamResourceInfo imageFile = Application.GetResourceStream(uri);

                if (imageFile != null)
                {
                    // The stream is read to the end as text; if the resource is absent nothing is
                    // read and null is returned.
                    using (StreamReader sr = new StreamReader(imageFile.Stream))
                    {
                        textFile = sr.ReadToEnd();
                        sr.Close();
                    }
                }
            }

            return textFile;
        }

        private static BitmapImage GetImageFromXap(string filename)
        {
            Uri uri;
            BitmapImage imageFile = null;
            if (Uri.TryCreate(filename, UriKind.Relative, out uri))
            {
                try
                {
                    // Any exception from construction is swallowed and null is returned.
                    imageFile = new BitmapImage(uri);
                }
                catch (Exception)
                {
                    // Ignore
                }
            }

            return imageFile;
        }

        private static CultureInfo GetCultureInfo(string locale, out bool pseudoLocalized)
        {
            CultureInfo culture = null;
            pseudoLocalized = false;
            try
            {
                // For example, "ploc-fr-FR" becomes "fr-FR" with pseudoLocalized set to true.
                if (locale.Contains("ploc"))
                {
                    locale = locale.Replace("ploc-", string.Empty);
                    pseudoLocalized = true;
                }

                // A culture name that cannot be created throws ArgumentException, which is caught
                // below.
                culture = new CultureInfo(locale);
            }
            catch (ArgumentException ex)
            {
                // Error creating CultureInfo, set to default
                Tracing.Instance.LogTrace("TraceInfo", "ResourceManager", "Failed to load CultureInfo - Type: " + ex.GetType().ToString() + " Message: " + ex.Message);
                // Falls back to en-US and clears the flag, even if the prefix had been found.
                culture = new CultureInfo("en-US");
                pseudoLocalized = false;
            }

            return culture;
        }

        private static void DownloadConfigXml(Uri link, DownloadResponseProcessingDelegate callback, EtwTrace trace)
        {
            // Starts a text download whose callback receives the request; both XML handlers
            // dispose it when done.
            DownloadRequest request = new DownloadRequest(link, DownloadType.Text, callback, null, false, trace);
            DownloadManager.Instance.DownloadContentOnDemand(request);
        }

        private static string GetCleanedUrl(Uri url)
        {
            return string.IsNullOrEmpty(url.Query) ? url.AbsoluteUri : url.AbsoluteUri.Replace(url.Query, string.Empty);
        }

        private static bool IsWithinResourceFolder(string relativePath)
        {
            // Splits only on backslashes, so callers convert forward slashes first. For example,
            // "Assets\..\x.png" is rejected and "Assets\Images\x.png" passes.
            foreach (string segment in relativePath.Split('\\'))
            {
                // Trimming also rejects segments such as " .. ".
                if (string.Equals(segment.Trim(), "..", StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        private static void ParseFilePath(string filepath, out string path, out string file)
        {
            path = string.Empty;
            file = filepath;

            int i = filepath.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase);
            // For example, "Assets\Images\a.png" gives path "Assets\Images" and file "a.png". With
            // no backslash, or one at index 0 or at the end, path stays empty and file is the
            // whole string.
            if (i > 0 && i < (filepath.Length - 1))
            {
                path = filepath.Substring(0, i);
                file = filepath.Substring(i + 1);
            }
        }
        
        private static BitmapImage GetImageFromStream(Stream imageFile)
        {
            BitmapImage image = null;

            if (imageFile != null)
            {
                try
                {
                    image = new BitmapImage();
                    // Decoding errors are logged and give null instead of throwing.
                    image.SetSource(imageFile);
                }
                catch (Exception e)
                {
                    image = null;
                    Tracing.Instance.LogTrace("TraceError", "ResourceMgr", "Error processing image stream:" + e.Message);
                }
            }

            return image;
        }

        private static string GetTextFromStream(Stream textFile)
        {
            string text = null;

            if (textFile != null)
            {
                // Disposing the reader also closes the passed stream, so callers must not read
                // that stream again.
                using (StreamReader sr = new StreamReader(textFile))
                {
                    text = sr.ReadToEnd();
                    sr.Close();
                }
            }

            return text;
        }

        private static void ParseConfigXmlBody(
            XElement element,
            ref XElement settingsGlobalOverrides,
            ref string currentVersion,
            ref Uri resourceLink,
            ref string extraResourceVersion,
            ref Dictionary<string, string> extraResourceFiles)
        {
            // Replaces the ref value even with null, so a later matching element without
            // SettingOverrides clears one found earlier.
            settingsGlobalOverrides = element.Element("SettingOverrides");

            XElement resourceElement = element.Element("ResourceLocation");
            if (resourceElement != null)
            {
                XAttribute currentVersionAttribute = resourceElement.Attribute("Version");
                XAttribute linkAttribute = resourceElement.Attribute("Link");

                // Version and link are taken only as a pair, and only when the link is absolute.
                if (currentVersionAttribute != null && linkAttribute != null)
                {
                    if (Uri.TryCreate(linkAttribute.Value, UriKind.Absolute, out resourceLink))
                    {
                        currentVersion = currentVersionAttribute.Value;
                    }
                }
            }

            XElement resourceFilesElement = element.Element("ResourceFiles");
            if (resourceFilesElement != null)
            {
                XAttribute resourceFilesVersionAttribute = resourceFilesElement.Attribute("Version");
                IEnumerable<XElement> resourceFilesElements = resourceFilesElement.Elements("File");
                foreach (XElement e in resourceFilesElements)
                {
                    string url = (string)e.Attribute("Url");
                    string path = (string)e.Attribute("Path");
                    // Entries without a path or without an absolute URL are skipped quietly.
                    if (!string.IsNullOrEmpty(path) && System.Uri.IsWellFormedUriString(url, UriKind.Absolute))
                    {
                        // Normalized to backslashes before the ".." check, and stored in that
                        // form.
                        string relativePath = path.Replace("/", "\\");
                        if (!IsWithinResourceFolder(relativePath))
                        {
                            Tracing.Instance.LogTrace("TraceWarning", "ResourceMgr", "Ignoring resource file with invalid path: " + path);
                            continue;
                        }

                        if (extraResourceFiles == null)
                        {
                            extraResourceFiles = new Dictionary<string, string>();
                        }

                        // A duplicate URL keeps the path of its last entry.
                        extraResourceFiles[url] = relativePath;
                    }
                }

                // The version is recorded only when at least one file was accepted in this element
                // or an earlier one.
                if (resourceFilesVersionAttribute != null && extraResourceFiles != null)
                {
                    extraResourceVersion = resourceFilesVersionAttribute.Value;
                }
            }
        }

        private void DownloadConfigs()
        {
            // More than one task is not allowed at a time 
            if (Interlocked.CompareExchange(ref this.inProgress, 1, 0) == 0)
            {
                // Stays true when neither link exists, so cached configs are processed at once.
                bool processConfigs = true;
                if (null != this.instanceXmlUrl)
                {
                    processConfigs = false;

                    // Cleared before the request, so ProcessConfigs waits for this callback.
                    this.instanceConfigReadyForProcessing = false;
                    EtwTrace etwTrace = Tracing.Instance.BeginTrace("TracePerformance", "ResourceMgr", "Downloading Instance XML: Namespace=" + this.appNamespace);
                    DownloadConfigXml(this.instanceXmlUrl, this.ProcessInstanceConfigDownloadRequest, etwTrace);
                }

                if (null != this.distribXmlUrl)
                {
                    processConfigs = false;

                    this.distribConfigReadyForProcessing = false;
                    EtwTrace etwTrace = Tracing.Instance.BeginTrace("TracePerformance", "ResourceMgr", "Downloading Distrib XML: Namespace=" + this.appNamespace);
                    DownloadConfigXml(this.distribXmlUrl, this.ProcessDistribConfigDownloadRequest, etwTrace);
                }

                if (processConfigs)
                {
                    this.ProcessConfigs();
                }
            }
        }

        private void ParseMarkUp(ref string settings)
        {
            StringBuilder content = new StringBuilder(settings);
            // Tokens are replaced with current system values; for example, "#LOCALE" becomes
            // this.locale, such as "en-US". Replace is case-sensitive.
            content = content.Replace(ResourceMgr.OCIDMarkUp, SystemInformation.OCID);
            content = content.Replace(ResourceMgr.FormCodeBaseMarkUp, SystemInformation.FormCodeBase);
            content = content.Replace(ResourceMgr.PartnerCodeMarkUp, SystemInformation.PartnerCode);
            content = content.Replace(ResourceMgr.LocaleMarkUp, this.locale);
            settings = content.ToString();
        }

        private void ProcessInstanceConfigDownloadRequest(IDownloadRequest request)
        {
            DownloadRequest downloadRequest = request as DownloadRequest;
            if (downloadRequest != null)
            {                
                downloadRequest.EtwTrace.EndTrace();
                string configXml = downloadRequest.DownloadResponse as string;
                if (!string.IsNullOrEmpty(configXml))
                {
                    // Other instances keep the raw copy for HandleMarkupChangeEvent and then
                    // replace tokens; an instance with isChameleon set stores the text as
                    // downloaded.
                    if (!this.isChameleon)
                    {
                        this.storage.SetStringValue(this.resourceStoragePath, OriginalInstanceXmlFileName, configXml, false);
                        this.ParseMarkUp(ref configXml);                        
                    }

                    this.storage.SetStringValue(this.resourceStoragePath, InstanceXmlFileName, configXml, false);
                    Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "Successfully downloaded Instance XML: Namespace=" + this.appNamespace);
                    
                    // Marked ready only after storing, because ProcessConfigs reads the XML back
                    // from storage.
                    this.instanceConfigReadyForProcessing = true;
                    this.ProcessConfigs();
                }
                else
                {
                    Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "Failed downloading Instance XML: Namespace=" + this.appNamespace);

                    // An empty response counts as a failure too.
                    this.DownloadError(DownloadFailure.InstanceXml);           
                }
            }
            else
            {
                Tracing.Instance.LogTrace("TraceWarning", "ResourceMgr", "Failed downloading Instance XML: Namespace=" + this.appNamespace);

                this.DownloadError(DownloadFailure.InstanceXml);                
            }

            // The request is disposed on every path, success or failure.
            if (request != null)
            {
                request.Dispose();
            }
        }
        
        private void DownloadError(DownloadFailure failure)
        {
            switch (failure)
            {
                case DownloadFailure.InstanceXml:
                    // An instance XML failure never ends the cycle: the cached instance XML is
                    // used and processing goes on.
                    this.errorHappened = false; // instance is not required for any error handling. Even if it is present, there is no processing scenario which needs higher priority than network,cache
                    this.instanceConfigReadyForProcessing = true;
                    this.ProcessConfigs();
                    break;
                case DownloadFailure.DistribXml:
                    this.errorHappened = true; // If distrib xml is not present, we can not continue more
                    // Outside a first run the flag stays false, so ProcessConfigs does not run for
                    // this cycle; the gate is released below and the error timer retries.
                    if (this.firstRun)
                    {
                        this.distribConfigReadyForProcessing = true;
                        this.ProcessConfigs();
                    }

                    break;
                // A failed package or extra file download does not reach DownloadResourcesComplete,
                // so the stored resource versions stay old and the next cycle downloads again.
                case DownloadFailure.ResourcePackage:
                    // A resource failure ends the cycle here; the package or file is downloaded
                    // again when the error timer fires.
                    this.errorHappened = true; // fail for resources
                    break;
            }

            if (this.errorHappened)
            {
                // Releases the gate so the next DownloadConfigs can run, then schedules the error
                // interval.
                Interlocked.Exchange(ref this.inProgress, 0);
                this.StartTimer();
            }
        }

        private void ProcessDistribConfigDownloadRequest(IDownloadRequest request)
        {
            DownloadRequest downloadRequest = request as DownloadRequest;
            if (downloadRequest != null)
            {                
                downloadRequest.EtwTrace.EndTrace();
                string configXml = downloadRequest.DownloadResponse as string;
                if (!string.IsNullOrEmpty(configXml))
                {
                    // Same handling as the instance XML, using the distributor keys.
                    if (!this.isChameleon)
                    {
                        this.storage.SetStringValue(this.resourceStoragePath, OriginalDistribXmlFileName, configXml, false);
                        this.ParseMarkUp(ref configXml);
                    }

                    this.storage.SetStringValue(this.resourceStoragePath, DistribXmlFileName, configXml, false);
                    Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "Successfully downloaded Distrib XML: Namespace=" + this.appNamespace);
                    
                    // Marked ready only after storing, since ProcessConfigs reads the XML back
                    // from storage.
                    this.distribConfigReadyForProcessing = true;
                    this.ProcessConfigs();
                }
                else
                {
                    Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "Failed downloading Distrib XML: Namespace=" + this.appNamespace);

                    // An empty distributor response is handled as a failure and can end the cycle.
                    this.DownloadError(DownloadFailure.DistribXml);
                }
            }
            else
            {
                Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "Failed downloading Distrib XML: Namespace=" + this.appNamespace);

                this.DownloadError(DownloadFailure.DistribXml);
            }

            // The request is disposed on every path.
            if (request != null)
            {
                request.Dispose();
            }
        }

        private void ProcessConfigs()
        {
            // Runs only after both XML downloads have settled; whichever callback finishes second
            // does the work.
            if (this.instanceConfigReadyForProcessing && this.distribConfigReadyForProcessing)
            {
                this.configsChanged = this.LoadConfigs();

                if (this.loadRequested)
                {
                    // Stores locale, brand, distributor and links, so a later start skips config
                    // downloads when nothing differs.
                    this.StoreState();
                }

                if (this.NeedToDownloadResources())
                {
                    // The cycle stays in progress until DownloadResourcesComplete or a failure.
                    this.DownloadResources();
                }
                else
                {
                    if (!this.firstRun && !this.errorHappened)
                    {
                        this.firstRun = false;
                        this.errorHappened = false;

                        Interlocked.Exchange(ref this.inProgress, 0);                        
                        this.StartTimer();
                    }
                    else
                    {
                        // StartTimer runs before the flags are cleared, so an error in this cycle
                        // still picks the error interval.
                        Interlocked.Exchange(ref this.inProgress, 0);
                        this.StartTimer();
                        this.firstRun = false;
                        this.errorHappened = false;
                    }
                    
                    if (this.configsChanged || this.initialLoad)
                    {
                        // Local subscribers hear only of real changes, except on the first task
                        // load.
                        this.currentCulture = GetCultureInfo(this.locale, out this.isCulturePseudoLocalized);
                        this.storage.Dispatcher.BeginInvoke(this.RaiseResourcesLoadedEvent);
                    }

                    if (this.loadRequested || this.configsChanged || this.initialLoad)
                    {
                        // Other instances are also told when a load was requested, even without
                        // changes, so their pending loads finish.
                        this.BroadcastResourcesLoaded();
                    }

                    // Later cycles raise events only for actual changes.
                    this.initialLoad = false;
                }
            }
        }

        private bool NeedToDownloadConfigs(string locale, string brand, string distributor)
        {
            bool needToDownloadConfigs = false;

            // Only the first call compares with the stored record; a count other than 5 is checked
            // before any index is read.
            if (this.state == LoadState.NotSet)
            {
                List<string> configVersions = this.storage.GetMultiStringValue(this.resourceStoragePath, ConfigVersionFileName, false);

                if (configVersions == null || configVersions.Count != 5 ||
                    !string.Equals(locale, configVersions[0], StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(brand, configVersions[1], StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(distributor, configVersions[2], StringComparison.OrdinalIgnoreCase))
                {
                    needToDownloadConfigs = true;
                }
            }
            else
            {
                // Later calls compare with the values the previous Load stored in the fields.
                if (!string.Equals(locale, this.locale, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(brand, this.brand, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(distributor, this.distributor, StringComparison.OrdinalIgnoreCase))
                {
                    needToDownloadConfigs = true;
                }
            }

            return needToDownloadConfigs;
        }

        private bool NeedToDownloadConfigs(string instanceXmlLink, string distribXmlLink, string locale, string brand, string distributor)
        {
            bool needToDownloadConfigs = false;

            if (this.state == LoadState.NotSet)
            {
                List<string> configVersions = this.storage.GetMultiStringValue(this.resourceStoragePath, ConfigVersionFileName, false);

                // StoreState writes missing links as empty strings, so nulls are turned into empty
                // strings to compare equal.
                if (distribXmlLink == null)
                {
                    distribXmlLink = string.Empty;
                }

                if (instanceXmlLink == null)
                {
                    instanceXmlLink = string.Empty;
                }

                if (configVersions == null)
                {
                    // No record at all marks a first run, so a distributor XML failure still goes
                    // on with cached data.
                    this.firstRun = true;
                }

                if (configVersions == null || configVersions.Count != 5 ||
                    !string.Equals(locale, configVersions[0], StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(brand, configVersions[1], StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(distributor, configVersions[2], StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(distribXmlLink, configVersions[3], StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(instanceXmlLink, configVersions[4], StringComparison.OrdinalIgnoreCase))
                {
                    needToDownloadConfigs = true;
                }
            }
            else
            {
                Uri newInstanceXmlUri;
                // TryCreate leaves null on failure, which matches how SetState stores the links.
                Uri.TryCreate(instanceXmlLink, UriKind.Absolute, out newInstanceXmlUri);

                Uri newDistribXmlUri;
                Uri.TryCreate(distribXmlLink, UriKind.Absolute, out newDistribXmlUri);

                // The Uri comparisons use Uri equality; a link that was null before and is null
                // now counts as unchanged.
                if (!string.Equals(locale, this.locale, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(brand, this.brand, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(distributor, this.distributor, StringComparison.OrdinalIgnoreCase) ||
                    this.distribXmlUrl != newDistribXmlUri ||
                    this.instanceXmlUrl != newInstanceXmlUri)
                {
                    needToDownloadConfigs = true;
                }
            }

            return needToDownloadConfigs;
        }

        private void SetState(LoadState state, string instanceXmlLink, string distribXmlLink, string locale, string brand, string distributor)
        {
            this.state = state;

            // Empty values get fixed defaults, so the comparisons and records below never see null
            // for these three.
            this.locale = string.IsNullOrEmpty(locale) ? "en-US" : locale;
            this.brand = string.IsNullOrEmpty(brand) ? "Bing" : brand;
            this.distributor = string.IsNullOrEmpty(distributor) ? "ExampleDistributor" : distributor;

            // Cleared so the next LoadConfigs reports changed configs whenever the merged configs
            // name a version.
            this.version = null;

            Uri.TryCreate(instanceXmlLink, UriKind.Absolute, out this.instanceXmlUrl);
            Uri.TryCreate(distribXmlLink, UriKind.Absolute, out this.distribXmlUrl);
        }

        private void StoreState()
        {
            // Missing links are stored as empty strings.
            string distribXmlLink = null != this.distribXmlUrl ? this.distribXmlUrl.ToString() : string.Empty;
            string instanceXmlLink = null != this.instanceXmlUrl ? this.instanceXmlUrl.ToString() : string.Empty;

            // The order matches what NeedToDownloadConfigs compares: locale, brand, distributor,
            // distributor link, instance link.
            List<string> configVersions = new List<string> { this.locale, this.brand, this.distributor, distribXmlLink, instanceXmlLink };

            this.storage.SetMultiStringValue(this.resourceStoragePath, ConfigVersionFileName, configVersions, false);
        }

        private bool NeedToDownloadResources()
        {
            bool needToDownload = false;
            if (!string.IsNullOrEmpty(this.resourceLink))
            {
                List<string> resourceVersions = this.storage.GetMultiStringValue(this.resourceStoragePath, ResourceVersionFileName, false);

                if (resourceVersions == null)
                {
                    // No record at all also marks a first run.
                    this.firstRun = true;
                    needToDownload = true;
                }
                else
                {
                    // Null versions compare as empty strings, because DownloadResourcesComplete
                    // stores them that way.
                    string version = this.version != null ? this.version : string.Empty;
                    string extraVersion = this.extraResourceVersion != null ? this.extraResourceVersion : string.Empty;

                    if (resourceVersions.Count != 5 ||
                        !string.Equals(this.locale, resourceVersions[0], StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(this.brand, resourceVersions[1], StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(this.distributor, resourceVersions[2], StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(version, resourceVersions[3], StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(extraVersion, resourceVersions[4], StringComparison.OrdinalIgnoreCase))
                    {
                        needToDownload = true;
                    }
                }
            }

            return needToDownload;
        }

        private bool LoadConfigs()
        {
            bool configsChanged = false;
            // Starts from defaults, so an interval that no config supplies any more goes back to
            // its default.
            int tempStartupRefreshInterval = DefaultStartupRefreshInterval;
            int tempRefreshInterval = DefaultRefreshInterval;
            int tempErrorRefreshInterval = DefaultErrorRefreshInterval;

            string tempVersion = null;
            string tempResourceLink = null;
            string tempExtraResourceVersion = null;
            Dictionary<string, string> tempExtraResourceFiles = null;

            XElement primarySettingsOverrides;                                    
            XElement primaryGlobalSettingsOverrides;

            // The primary XML comes from the local assembly, not from storage.
            string primarySettings = this.GetLocalTextFile(this.primaryXmlFileName);
           
            // Layers are applied in the order primary, distributor, instance, and each overwrites
            // only what it supplies. For example, primary RefreshInterval 3600000 with none in the
            // distributor XML gives 3600000, and an instance value of 1800000 then gives 1800000.
            this.ParseConfigFile(primarySettings, ref tempErrorRefreshInterval, ref tempStartupRefreshInterval, ref tempRefreshInterval, out primarySettingsOverrides, ref tempVersion, ref tempResourceLink, ref tempExtraResourceVersion, ref tempExtraResourceFiles, out primaryGlobalSettingsOverrides);            
                        
            XElement distribSettingsOverrides;
            XElement distribGlobalSettingsOverrides;

            string distribSettings = this.storage.GetStringValue(this.resourceStoragePath, DistribXmlFileName, false);
            this.ParseConfigFile(distribSettings, ref tempErrorRefreshInterval, ref tempStartupRefreshInterval, ref tempRefreshInterval, out distribSettingsOverrides, ref tempVersion, ref tempResourceLink, ref tempExtraResourceVersion, ref tempExtraResourceFiles, out distribGlobalSettingsOverrides);
            
            XElement instanceSettingsOverrides;
            XElement instanceGlobalSettingsOverrides;

            string instanceSettings = this.storage.GetStringValue(this.resourceStoragePath, InstanceXmlFileName, false);
            this.ParseConfigFile(instanceSettings, ref tempErrorRefreshInterval, ref tempStartupRefreshInterval, ref tempRefreshInterval, out instanceSettingsOverrides, ref tempVersion, ref tempResourceLink, ref tempExtraResourceVersion, ref tempExtraResourceFiles, out instanceGlobalSettingsOverrides);
            
            // Intervals are applied on every call, even when nothing else changed.
            this.startupRefreshInterval = tempStartupRefreshInterval;
            this.refreshInterval = tempRefreshInterval;
            this.errorRefreshInterval = tempErrorRefreshInterval;

            // Override elements are compared by their serialized text.
            string existingInstanceSettings = this.instanceSettingsOverrides == null ? null : this.instanceSettingsOverrides.ToString();
            string existingInstanceGlobalSettings = this.instanceGlobalSettingsOverrides == null ? null : this.instanceGlobalSettingsOverrides.ToString();
            string existingDistribSettings = this.distribSettingsOverrides == null ? null : this.distribSettingsOverrides.ToString();
            string existingDistribGlobalSettings = this.distribGlobalSettingsOverrides == null ? null : this.distribGlobalSettingsOverrides.ToString();
            string newInstanceSettings = instanceSettingsOverrides == null ? null : instanceSettingsOverrides.ToString();
            string newInstanceGlobalSettings = instanceGlobalSettingsOverrides == null ? null : instanceGlobalSettingsOverrides.ToString();
            string newDistribSettings = distribSettingsOverrides == null ? null : distribSettingsOverrides.ToString();
            string newDistribGlobalSettings = distribGlobalSettingsOverrides == null ? null : distribGlobalSettingsOverrides.ToString();

            // The primary overrides come from the component's own file, which does not change
            // while it runs, so they are taken every time and are not part of the comparison.
            this.primarySettingsOverrides = primarySettingsOverrides;
            this.primaryGlobalSettingsOverrides = primaryGlobalSettingsOverrides;
            // The link is compared ignoring case and the XML text exactly; extraResourceFiles is
            // not compared itself, only its version.
            if (this.version != tempVersion ||
                this.extraResourceVersion != tempExtraResourceVersion ||
                !string.Equals(this.resourceLink, tempResourceLink, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(existingInstanceSettings, newInstanceSettings, StringComparison.Ordinal) ||
                !string.Equals(existingInstanceGlobalSettings, newInstanceGlobalSettings, StringComparison.Ordinal) ||
                !string.Equals(existingDistribSettings, newDistribSettings, StringComparison.Ordinal) ||
                !string.Equals(existingDistribGlobalSettings, newDistribGlobalSettings, StringComparison.Ordinal))
            {
                configsChanged = true;
                // Every part is replaced together, so a change in any one of them refreshes all.
                this.version = tempVersion;
                this.extraResourceVersion = tempExtraResourceVersion;
                this.resourceLink = tempResourceLink;
                this.extraResourceFiles = tempExtraResourceFiles;
                this.distribSettingsOverrides = distribSettingsOverrides;
                this.distribGlobalSettingsOverrides = distribGlobalSettingsOverrides;
                this.instanceGlobalSettingsOverrides = instanceGlobalSettingsOverrides;
                this.instanceSettingsOverrides = instanceSettingsOverrides;
            }

            return configsChanged;
        }

        private void ParseConfigFile(
            string appSettingsXml,
            ref int localErrorRefreshInterval,
            ref int localStartupRefreshInterval,
            ref int localRefreshInterval,
            out XElement localSettingsOverrides,
            ref string localVersion,
            ref string localResourceLink,
            ref string localExtraResourceVersion,
            ref Dictionary<string, string> localExtraResourceFiles,
            out XElement localSettingsGlobalOverrides)
        {
            int? startupRefreshInterval;
            int? refreshInterval;
            int? errorRefreshInterval;
            string currentVersion;
            Uri resourceLink;
            string extraResourceVersion;
            Dictionary<string, string> extraResourceFiles;

            // Each layer is parsed on its own, and its values are merged below only when present.
            this.ParseConfigXml(
                appSettingsXml,
                out errorRefreshInterval,
                out startupRefreshInterval,
                out refreshInterval,
                out localSettingsOverrides,
                out currentVersion,
                out resourceLink,
                out extraResourceVersion,
                out extraResourceFiles,
                out localSettingsGlobalOverrides);

            // A null interval means this layer did not supply one, so the earlier value stays.
            if (startupRefreshInterval.HasValue)
            {
                localStartupRefreshInterval = startupRefreshInterval.Value;
            }

            if (refreshInterval.HasValue)
            {
                localRefreshInterval = refreshInterval.Value;
            }
            
            if (errorRefreshInterval.HasValue)
            {
                localErrorRefreshInterval = errorRefreshInterval.Value;
            }

            // Version and link replace the accumulated ones only as a pair.
            if (currentVersion != null && null != resourceLink)
            {
                localVersion = currentVersion;
                localResourceLink = resourceLink.ToString();
            }

            // Extra version and file map are likewise taken only together.
            if (extraResourceVersion != null && extraResourceFiles != null)
            {
                localExtraResourceVersion = extraResourceVersion;
                localExtraResourceFiles = extraResourceFiles;
            }
        }
       
        private void ParseConfigXml(
            string appSettingsXml, 
            out int? configErrorRefreshInterval, 
            out int? startupRefreshInterval, 
            out int? refreshInterval,
            out XElement settingsOverride,
            out string currentVersion,
            out Uri resourceLink,
            out string extraResourceVersion,
            out Dictionary<string, string> extraResourceFiles,
            out XElement settingsGlobalOverrides)
        {
            // All outputs start as null, so empty or invalid XML contributes nothing.
            configErrorRefreshInterval = null;
            settingsOverride = null;
            settingsGlobalOverrides = null;
            startupRefreshInterval = null;
            resourceLink = null;
            extraResourceVersion = null;
            extraResourceFiles = null;
            refreshInterval = null;
            currentVersion = null;

            if (!string.IsNullOrEmpty(appSettingsXml))
            {
                try
                {
                    XDocument xDoc = XDocument.Parse(appSettingsXml);
                    if (xDoc != null)
                    {
                        // The root element must be AppSettings; any other root contributes
                        // nothing.
                        XElement appSettings = xDoc.Element("AppSettings");
                        if (null != appSettings)
                        {
                            // A missing, non-numeric or negative interval is left null, so the
                            // caller keeps the value from the previous layer. A non-numeric value
                            // makes the cast throw FormatException, which is caught and logged below,
                            // so the rest of that layer is skipped.
                            configErrorRefreshInterval = (int?)appSettings.Attribute("ErrorRefreshInterval");
                            if (!configErrorRefreshInterval.HasValue || configErrorRefreshInterval.Value < 0)
                            {
                                configErrorRefreshInterval = null;
                            }

                            startupRefreshInterval = (int?)appSettings.Attribute("StartupRefreshInterval");
                            if (!startupRefreshInterval.HasValue || startupRefreshInterval.Value < 0)
                            {
                                startupRefreshInterval = null;
                            }

                            refreshInterval = (int?)appSettings.Attribute("RefreshInterval");
                            if (!refreshInterval.HasValue || refreshInterval.Value < 0)
                            {
                                refreshInterval = null;
                            }

                            IEnumerable<XElement> localeSettingsElements = appSettings.Elements("LMBDSettings");
                            foreach (XElement e in localeSettingsElements)
                            {
                                XAttribute localeAttribute = e.Attribute("Locale");
                                XAttribute brandAttribute = e.Attribute("Brand");
                                XAttribute distributorAttribute = e.Attribute("Distributor");
                                
                                // A missing attribute or the wildcard counts as a match; otherwise
                                // case is ignored.
                                bool brandMatch = brandAttribute == null || string.Equals(ResourceMgr.AllWildCardValue, brandAttribute.Value, StringComparison.OrdinalIgnoreCase) || string.Equals(this.brand, brandAttribute.Value, StringComparison.OrdinalIgnoreCase);
                                bool distributorMatch = distributorAttribute == null || string.Equals(ResourceMgr.AllWildCardValue, distributorAttribute.Value, StringComparison.OrdinalIgnoreCase) || string.Equals(this.distributor, distributorAttribute.Value, StringComparison.OrdinalIgnoreCase);

                                // An element with no locale or with the wildcard feeds the global
                                // overrides, and the search goes on, so several such elements can
                                // apply in order.
                                if (
                                    ((localeAttribute == null || string.Equals(ResourceMgr.AllWildCardValue, localeAttribute.Value, StringComparison.OrdinalIgnoreCase)) &&
                                    brandMatch &&
                                    distributorMatch))
                                {
                                    ParseConfigXmlBody(e, ref settingsGlobalOverrides, ref currentVersion, ref resourceLink, ref extraResourceVersion, ref extraResourceFiles);
                                    continue;
                                }

                                // The first element for the exact locale feeds the locale
                                // overrides and ends the search, so elements after it are not
                                // read. For example, with elements [*, en-US, *] and locale en-US,
                                // the first two apply and the third is ignored.
                                if (localeAttribute != null && string.Equals(this.locale, localeAttribute.Value, StringComparison.OrdinalIgnoreCase) && brandMatch && distributorMatch)
                                {
                                    ParseConfigXmlBody(e, ref settingsOverride, ref currentVersion, ref resourceLink, ref extraResourceVersion, ref extraResourceFiles);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (XmlException e)
                {
                    // Malformed XML is logged, and whatever outputs were set before the error stay
                    // set.
                    Tracing.Instance.LogTrace("TraceWarning", "ResourceMgr.ParseConfigXml", "Invalid config XML - " + e.Message + e.StackTrace);
                }
                catch (FormatException e)
                {
                    Tracing.Instance.LogTrace("TraceWarning", "ResourceMgr.ParseConfigXml", "Invalid config XML - " + e.Message + e.StackTrace);
                }
            }
        }

        private void DownloadResources()
        {
            // Reset for the new cycle before any callback can count.
            this.resourceDownloadsCompleted = 0;
            EtwTrace etwTrace = Tracing.Instance.BeginTrace("TracePerformance", "ResourceMgr", "Downloading Resource Package: Namespace=" + this.appNamespace + "; Link=" + this.resourceLink);
            // The package download goes through DownloadContentOnDemand, while extra files go
            // through DownloadContent; both report to ProcessResourceDownload.
            DownloadRequest request = new DownloadRequest(new Uri(this.resourceLink), DownloadType.Binary, this.ProcessResourceDownload, null, false, etwTrace);
            DownloadManager.Instance.DownloadContentOnDemand(request);

            if (this.extraResourceFiles != null)
            {
                // download all the extra files for this resource
                foreach (string extraResourceLink in this.extraResourceFiles.Keys)
                {
                    EtwTrace extraFileEtwTrace = Tracing.Instance.BeginTrace("TracePerformance", "ResourceMgr", "Downloading Extra Resource: Namespace=" + this.appNamespace + "; Link=" + extraResourceLink);
                    DownloadRequest extraResourceRequest = new DownloadRequest(new Uri(extraResourceLink), DownloadType.Binary, this.ProcessResourceDownload, null, false, extraFileEtwTrace);
                    // Each extra file is requested by its key, the address from the config.
                    DownloadManager.Instance.DownloadContent(extraResourceRequest);
                }
            }
        }

        private void ProcessResourceDownload(IDownloadRequest request)
        {
            DownloadRequest resourceRequest = request as DownloadRequest;
            if (resourceRequest != null)
            {                
                resourceRequest.EtwTrace.EndTrace();
                Stream e = resourceRequest.DownloadResponse as Stream;
                if (e != null)
                {
                    // Used as the key to tell the package apart from the extra files.
                    string cleanedUrl = resourceRequest.Uri.OriginalString;

                    // The request keeps the address exactly as the config gave it, query included,
                    // so it matches both the package link and the extra file keys.
                    if (string.Equals(this.resourceLink, cleanedUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        // Counted before storing, toward the total the completion check below
                        // needs.
                        this.resourceDownloadsCompleted += 1;
                        this.storage.SetStreamValue(this.resourceStoragePath, ResourceZipFileName, e, false);

                        // Closes the cached stream under the lock, so the next lookup reopens the
                        // new package.
                        lock (this.lockObj)
                        {
                            if (this.resourcePackageStream != null)
                            {
                                this.resourcePackageStream.Close();
                                this.resourcePackageStream = null;
                            }
                        }

                        Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "Successfully downloaded resource package: Namespace=" + this.appNamespace + "; Link=" + resourceRequest.Uri);
                    }
                    else if (this.extraResourceFiles != null && this.extraResourceFiles.TryGetValue(cleanedUrl, out string extraFilePath))
                    {
                        this.resourceDownloadsCompleted += 1;

                        // we expect filepath to be of the format "DownloadXap/Assets/Images/Dove2.jpg"
                        // we are targeting chameleon folder of isostorage
                        string dir;
                        string file;
                        ParseFilePath(extraFilePath, out dir, out file);
                        // For example, "DownloadXap\Assets\Images\Dove2.jpg" is stored as file
                        // "Dove2.jpg" in the folder made from the storage path, "\AppResources\"
                        // and "DownloadXap\Assets\Images".
                        this.storage.SetStreamValue(this.resourceStoragePath + ResourceExtraFileDir + dir, file, e, false);

                        Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "Successfully downloaded resource package: Namespace=" + this.appNamespace + "; Link=" + resourceRequest.Uri);
                    }
                    else
                    {
                        // An address that is neither the package nor a known extra file is logged
                        // and not counted.
                        Tracing.Instance.LogTrace("TraceError", "ResourceMgr", "Unknown resource:" + this.appNamespace + "; Link=" + resourceRequest.Uri);
                    }
                }
                else
                {
                    Tracing.Instance.LogTrace("TraceWarning", "ResourceMgr", "Failed downloading resource package: Namespace=" + this.appNamespace + "; Link=" + resourceRequest.Uri);
                    // A null stream means the download failed.
                    this.DownloadError(DownloadFailure.ResourcePackage);
                }
            }
            else
            {
                Tracing.Instance.LogTrace("TraceWarning", "ResourceMgr", "Failed downloading resource package: Namespace=" + this.appNamespace);
                this.DownloadError(DownloadFailure.ResourcePackage);
            }

            if (request != null)
            {
                // The request is disposed on every path.
                request.Dispose();
            }

            // once done downloading all the resources post a notification
            if (this.resourceDownloadsCompleted > (this.extraResourceFiles == null ? 0 : this.extraResourceFiles.Count))
            {
                // With two extra files, the package plus both files bring the counter to 3, which
                // exceeds 2. A failed download leaves it short, and the error timer starts a new
                // cycle.
                this.DownloadResourcesComplete();
            }
        }

        private void DownloadResourcesComplete()
        {
            string version = this.version != null ? this.version : string.Empty;
            string extraVersion = this.extraResourceVersion != null ? this.extraResourceVersion : string.Empty;

            // Stored in the order that NeedToDownloadResources compares.
            List<string> resourceVersions = new List<string> { this.locale, this.brand, this.distributor, version, extraVersion };

            this.storage.SetMultiStringValue(this.resourceStoragePath, ResourceVersionFileName, resourceVersions, false);

            this.currentCulture = GetCultureInfo(this.locale, out this.isCulturePseudoLocalized);

            // Both flags are cleared before StartTimer, so the startup or regular interval is
            // chosen.
            this.firstRun = false;
            this.errorHappened = false;
            // Releases the gate so the next tick or request can start a cycle.
            Interlocked.Exchange(ref this.inProgress, 0);
            
            this.StartTimer();
            // Local handlers run on the dispatcher, and other instances are told through the
            // broadcast below.
            this.storage.Dispatcher.BeginInvoke(this.RaiseResourcesLoadedEvent);

            this.BroadcastResourcesLoaded();
            this.initialLoad = false;
        }

        private void RaiseResourcesLoadedEvent()
        {
            Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "Raising ResourcesLoaded Event: Namespace=" + this.appNamespace);
            
            using (EtwTrace eTWTracePerfPoint = Tracing.Instance.BeginTrace("TracePerformance", "ResourceMgr", "ResourceLoaded Event completed: Namespace=" + this.appNamespace))
            {
                if (this.Resources_Loaded != null)
                {
                    // Every caller queues this with BeginInvoke, so handlers run on the dispatcher
                    // thread.
                    this.Resources_Loaded();
                }
            }
        }

        private void StartTimer()
        {
            // check the current time
            DateTime currentTime = DateTime.Now;
            // A due time or an error reschedules. If a stored time was parsed and had already
            // passed at start, the first call gives 60,000 ms; a MinValue time gives the regular
            // interval; after an error the error interval is used.
            if (DateTime.Compare(this.nextRefreshTime, currentTime) <= 0 || this.errorHappened)
            {
                // schedule the next refresh
                if (this.nextRefreshTime != DateTime.MinValue && !this.usedStartupRefreshInterval)
                {
                    // set startup timer as it is the first time and we have time available
                    this.nextRefreshTime = currentTime.AddMilliseconds(this.startupRefreshInterval);                    
                    Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "StartTimer(): Namespace=" + this.appNamespace + "; Startup Refresh Interval=" + this.startupRefreshInterval.ToString(CultureInfo.InvariantCulture) + "; Next Refresh Time=" + this.nextRefreshTime.ToString(CultureInfo.InvariantCulture));
                }
                else if (this.errorHappened)
                {
                    // set errror timer as the processing failed in error
                    this.nextRefreshTime = currentTime.AddMilliseconds(this.errorRefreshInterval);
                    Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "StartTimer(): Namespace=" + this.appNamespace + "; Error Refresh Interval=" + this.errorRefreshInterval.ToString(CultureInfo.InvariantCulture) + "; Next Refresh Time=" + this.nextRefreshTime.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    // set regular timer as either its startup or error processing is completed
                    this.nextRefreshTime = currentTime.AddMilliseconds(this.refreshInterval);
                    Tracing.Instance.LogTrace("TraceInfo", "ResourceMgr", "StartTimer(): Namespace=" + this.appNamespace + "; Refresh Interval=" + this.refreshInterval.ToString(CultureInfo.InvariantCulture) + "; Next Refresh Time=" + this.nextRefreshTime.ToString(CultureInfo.InvariantCulture));
                    // Only a regular schedule is persisted, so after a restart a startup or error
                    // schedule is not remembered.
                    this.storage.SetStringValue(this.resourceStoragePath, NextRefreshTimeFileName, this.nextRefreshTime.ToString("o", CultureInfo.InvariantCulture), false);
                }
            }

            // Set on every call, including calls that kept a future time.
            this.usedStartupRefreshInterval = true;
            // When the time is still in the future and there was no error, nothing above runs; for
            // example, a stored time 2 hours ahead gives a 2 hour interval.
            this.timer.Interval = this.nextRefreshTime.Subtract(currentTime);
            this.timer.Start();
        }

        private void StopTimer()
        {
            this.timer.Stop();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Stopped first, so the timer does not fire again while the cycle runs; each cycle end
            // restarts it.
            this.StopTimer();
            // Ignored if a cycle is already running.
            this.DownloadConfigs();
        }

        private void BroadcastResourcesLoaded()
        {
            // Cleared because this broadcast answers any pending request.
            this.loadRequested = false;

            if (this.broadcaster == null)
            {
                this.broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster(
                    ResourceMgrEventNodeType,
                    this.appNamespace,
                    ResourcesLoadedEventId);
            }
            
            // The single true argument fills the bool parameter of the receiving Handle method.
            this.broadcaster.RaiseEvent(ResourcesLoadedEventId, new object[] { true });
        }

        private void BroadcastResourceLoadRequest()
        {
            if (this.broadcaster == null)
            {
                this.broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster(
                    ResourceMgrEventNodeType,
                    this.appNamespace,
                    ResourceLoadRequestEventId);
            }
            
            // Received by the downloading instance in the same namespace.
            this.broadcaster.RaiseEvent(ResourceLoadRequestEventId, new object[] { true });
        }

        private void BroadcastResourceReloadRequest()
        {
            // A short-lived broadcaster, disposed right after raising.
            using (Broadcaster broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster(
                ResourceMgrEventNodeType,
                this.appNamespace,
                ResourceReloadRequestEventId))
            {
                broadcaster.RaiseEvent(ResourceReloadRequestEventId, new object[] { true });
            }
        }

        private void SubscribeToResourcesLoadedNotification()
        {
            // Guarded, so an instance subscribes to ResourcesLoaded at most once.
            if (this.managedRemoteObject == null)
            {
                this.managedRemoteObject = new ManagedRemoteObject();
                // Registered under a new GUID, so each instance gets its own registration.
                this.managedRemoteObject.Register(this, ResourceMgrEventNodeType, Guid.NewGuid().ToString());
                // The host calls the named scriptable method on this instance when the event
                // arrives.
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(
                    this.managedRemoteObject,
                    "HandleResourcesLoadedBroadcast",
                    ResourceMgrEventNodeType,
                    this.appNamespace,
                    ResourcesLoadedEventId);
            }
        }

        private void SubscribeToResourceLoadRequestNotification()
        {
            // Creates the remote object only if it does not exist yet; the subscriptions below are
            // made on every call.
            if (this.managedRemoteObject == null)
            {
                this.managedRemoteObject = new ManagedRemoteObject();
                this.managedRemoteObject.Register(this, ResourceMgrEventNodeType, Guid.NewGuid().ToString());
            }

            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(
                this.managedRemoteObject,
                "HandleResourceLoadRequestBroadcast",
                ResourceMgrEventNodeType,
                this.appNamespace,
                ResourceLoadRequestEventId);

            // Reload requests reach HandleResourceReloadRequestBroadcast through the same remote
            // object.
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(
                this.managedRemoteObject,
                "HandleResourceReloadRequestBroadcast",
                ResourceMgrEventNodeType,
                this.appNamespace,
                ResourceReloadRequestEventId);
        }

        private void SubscribeToMarkupChangeNotification()
        {
            // Uses managedRemoteObject as it stands, so it is called only after
            // SubscribeToResourceLoadRequestNotification has created it.
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(
                this.managedRemoteObject,
                "HandleMarkupChangeEvent",
                ResourceMgrEventNodeType,
                ResourceMgr.ResourceNameSpace,
                ResourceMarkupEventId);
        }
        
        private string GetTextFromPackage(string filename)
        {
            string fileContent = null;
            // The lock covers both opening or rewinding ZipStream and reading the entry.
            lock (this.lockObj)
            {
                StreamResourceInfo textInfo = GetResourceStreamFromZip(this.ZipStream, filename);
                if (textInfo != null)
                {
                    fileContent = GetTextFromStream(textInfo.Stream);
                }               
            }

            return fileContent;
        }

        private string GetTextFromFolder(string filename)
        {
            // Forward slashes become backslashes, so the folder matches how
            // ProcessResourceDownload stored extra files.
            filename = filename.Replace("/", "\\");
            string dir;
            string file;
            ParseFilePath(filename, out dir, out file);

            // Looks under the same AppResources folder that downloads write to.
            Stream textStream = this.storage.GetStreamValue(this.resourceStoragePath + ResourceExtraFileDir + dir, file, false);
            // A missing file gives a null stream and so null text.
            return GetTextFromStream(textStream);
        }

        private BitmapImage GetImageFromPackage(string filename)
        {
            BitmapImage fileContent = null;
            lock (this.lockObj)
            {
                // Same locking as GetTextFromPackage, because both share the cached stream.
                StreamResourceInfo imageInfo = GetResourceStreamFromZip(this.ZipStream, filename);
                if (imageInfo != null)
                {
                    fileContent = GetImageFromStream(imageInfo.Stream);
                }                
            }

            return fileContent;
        }

        private BitmapImage GetImageFromFolder(string filename)
        {
            // Replace forward slash with backward slash
            // For example in case  "Images/Mute.png" to "Images\Mute.png"
            filename = filename.Replace("/", "\\");
            string dir;
            string file;
            ParseFilePath(filename, out dir, out file);

            // A missing file gives a null stream and so a null image.
            Stream imageStream = this.storage.GetStreamValue(this.resourceStoragePath + ResourceExtraFileDir + dir, file, false);
            return GetImageFromStream(imageStream);
        }

        /// <summary>
        /// Download Failure types
        /// </summary>
        private enum DownloadFailure
        {
            InstanceXml = 0, // failed for Xamlboxconfig
            DistribXml = 1, // failed for chameleonconfig
            ResourcePackage = 2, // failed for Resources
        }

        private enum LoadState
        {
            /// <summary>
            /// No Load yet; only in this state do the NeedToDownloadConfigs checks compare with the
            /// stored record.
            /// </summary>
            NotSet,
            TaskLoad, // by Core
            ControlLoad // by Chameleon
        }
        #endregion
    }
}
