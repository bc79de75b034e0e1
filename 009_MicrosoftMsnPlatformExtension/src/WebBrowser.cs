/*
 * Wraps the native browser node that the host's object directory holds for one session id, so
 * managed code can drive that browser, query it and receive its events. Commands go to the browser
 * node through DispInvokeAsync as a method name plus an argument array, while queries call the
 * info node child directly and cast the result. The constructor registers the instance as a remote
 * object and subscribes numbered native events to its ScriptableMember On* methods, which fan each
 * event out to the matching .NET event. Browser name, version and type are cached in static fields
 * shared by every instance, and Dispose undoes the subscriptions and drops both nodes.
 */
using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Runtime.CompilerServices;


namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Two handler stores are kept. The feature callbacks start as no-op delegates and are invoked
    /// without a null check, while the m_ handler fields start null and are tested for null before
    /// each raise.
    /// </summary>
    public class WebBrowser
    {
        /* Callback for theater mode */
        private System.Action callbackTheaterMode = delegate() { return; };
        /* Callback for switching toolbar visibility Off */
        private System.Action<bool> callbackToolbarHidden = delegate(bool e) { return; };
        /* Callback for switching toolbar visibility On */
        private System.Action<bool> callbackToolbarVisible = delegate(bool e) { return; };
        /* Callback for Catastrophic UI */
        private System.Action callbackCatastrophicUiVisible = delegate() { return; };
        /* Callback for when the browser has closed, which not everyone cares about. */
        private System.Action callbackClosed = delegate() { return; };
        /* Callback for when the Phishing Filter has been enabled or disabled */
        private System.Action<SecurityStatus> callbackPhishingFilterChanged = delegate(SecurityStatus e) { return; };
        /* Callback for when Popup Blocker has been enabled or disabled */
        private System.Action<SecurityStatus> callbackPopupBlockerChanged = delegate(SecurityStatus e) { return; };
        /* Callback for when user goes in or out of private browsing */
        private System.Action<PrivateBrowsingMode> callbackPrivateBrowsingChanged = delegate(PrivateBrowsingMode e) { return; };
        /* Callback for when the page is phishing */
        private System.Action<SecurityStatus> callbackPhishingSite = delegate(SecurityStatus e) { return; };

        /// <summary>
        /// Each plain handler type is raised from the same native callback as its Ex form. The Ex
        /// form adds arguments the plain one drops, such as cookies, the context id or the raw
        /// property value.
        /// </summary>
        public delegate void DocumentCompleteEventHandler(string title, string url, bool topLevelContainer);
        public delegate void DocumentCompleteEventHandlerEx(string title, string url, bool topLevelContainer, string cookies, long contextId);
        public delegate void BeforeNavigateEventHandler(string url, string httpheaders, string refer, string postdata, string method, string urldest);
        public delegate void BeforeNavigateEventHandlerEx(string url, string httpheaders, string refer, string postdata, string method, string urldest, bool topLevelContainer, long contextId);
        public delegate void PropertyChangeEventHandler(string prop);
        public delegate void PropertyChangeEventHandlerEx(string prop, object objectValue);

        /// <summary>
        /// All three form handlers receive this instance's sessionId rather than a value from the
        /// native event, so subscribers can tell which browser session raised them.
        /// </summary>
        public delegate void FormsDetectedEventHandler(string url, long sessionId, string data);
        public delegate void FormsAutoPopulateEventHandler(string url, long sessionId, string data);
        public delegate void FormDataPostEventHandler(long sessionId, string data);

        /// <summary>
        /// GetBrowserType and the Firefox-only commands compare the native browser name against
        /// these constants with exact, case-sensitive string equality.
        /// </summary>
        public const string InternetExplorerBrowserTypeName = "Internet Explorer";
        public const string FirefoxBrowserTypeName          = "Firefox";

        /// <summary>
        /// These caches are static, so the first instance that reads a non-empty name or version,
        /// or settles the type, fixes that value for all later instances in the process.
        /// </summary>
        private static string          webBrowserName;
        private static WebBrowserType  webBrowserType; 
        private static string          webBrowserVersion;

        /// <summary>
        /// Dispose sets this to null, so Subscribe can only run before Dispose.
        /// </summary>
        private NativeHost             host;
        /// <summary>
        /// Formatted as an invariant-culture string, the session id is the node key used both to
        /// find the browser in the constructor and to subscribe to its events, so the two always
        /// agree.
        /// </summary>
        private long                   sessionId;
        /// <summary>
        /// The browser node receives commands through DispInvokeAsync, and the info node below it
        /// answers synchronous queries. The constructor throws when either is missing, so both are
        /// null only after Dispose.
        /// </summary>
        private System.Windows.Browser.ScriptObject nativeBrowser;
        private System.Windows.Browser.ScriptObject nativeBrowserInfo;
        /// <summary>
        /// Remote object for the browser's own events, registered by Register. secCenterRemoteObj
        /// is a second one, created only for the InternetExplorer type by InitializeSecurityCenter.
        /// </summary>
        private ManagedRemoteObject    managedRemoteObject;
        private ManagedRemoteObject    secCenterRemoteObj;
        /// <summary>
        /// Last form url reported by OnFormsDetected or OnFormDataPost, or the default that
        /// AutoFill fills in. AutoFill and OnFormsAutoPopulate reuse it, and it stays null until
        /// one of those runs.
        /// </summary>
        private string url;

        private DocumentCompleteEventHandler                 m_DocumentCompleteHandler;
        private DocumentCompleteEventHandlerEx               m_DocumentCompleteHandlerEx;
        private BeforeNavigateEventHandler                   m_BeforeNavigateHandler;
        private BeforeNavigateEventHandlerEx                 m_BeforeNavigateHandlerEx;
        private PropertyChangeEventHandler                   m_PropertyChangeHandler;
        private PropertyChangeEventHandlerEx                 m_PropertyChangeHandlerEx;
        private FormsDetectedEventHandler                    m_FormsDetectedHandler;
        private FormsAutoPopulateEventHandler                m_FormsAutoPopulateHandler;
        private FormDataPostEventHandler                     m_FormDataPostHandler;

        //
        // feature callback handlers
        //

        public event System.Action TheaterMode
        {
            // Synchronized on an instance accessor locks on this instance, so concurrent adds and
            // removes cannot lose an update to the combined delegate. The initializer's no-op
            // delegate can never be removed, so the field stays non-null.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callbackTheaterMode += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callbackTheaterMode -= value; }
        }

        /// <summary>
        /// Hidden and visible share the bool signature but receive opposite senses of the same
        /// native flag; see OnToolbarHidden and OnToolbarVisible.
        /// </summary>
        public event System.Action<bool> ToolbarHidden
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callbackToolbarHidden += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callbackToolbarHidden -= value; }
        }

        public event System.Action<bool> ToolbarVisible
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callbackToolbarVisible += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callbackToolbarVisible -= value; }
        }

        public event System.Action CatastrophicUIVisible
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add{ callbackCatastrophicUiVisible += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove{ callbackCatastrophicUiVisible -= value; }
        }

        public event System.Action Closed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callbackClosed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callbackClosed -= value; }
        }

        public event System.Action<SecurityStatus> PhishingFilterChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callbackPhishingFilterChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callbackPhishingFilterChanged -= value; }
        }

        public event System.Action<SecurityStatus> PopupBlockerChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callbackPopupBlockerChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callbackPopupBlockerChanged -= value; }
        }

        public event System.Action<PrivateBrowsingMode> PrivateChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callbackPrivateBrowsingChanged += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callbackPrivateBrowsingChanged -= value; }
        }

        public event System.Action<SecurityStatus> PhishingSite
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { callbackPhishingSite += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { callbackPhishingSite -= value; }
        }

        public event DocumentCompleteEventHandler DocumentComplete
        {
            // Unlike the feature callbacks, this field starts null and returns to null when the
            // last handler is removed, which is why OnDocumentComplete checks it before invoking.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_DocumentCompleteHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_DocumentCompleteHandler -= value;
            }
        }

        public event DocumentCompleteEventHandlerEx DocumentCompleteEx
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_DocumentCompleteHandlerEx += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_DocumentCompleteHandlerEx -= value;
            }
        }

        public event BeforeNavigateEventHandler BeforeNavigate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_BeforeNavigateHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_BeforeNavigateHandler -= value;
            }
        }

        public event BeforeNavigateEventHandlerEx BeforeNavigateEx
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_BeforeNavigateHandlerEx += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_BeforeNavigateHandlerEx -= value;
            }
        }

        public event PropertyChangeEventHandler PropertyChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_PropertyChangeHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_PropertyChangeHandler -= value;
            }
        }

        public event PropertyChangeEventHandlerEx PropertyChangeEx
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_PropertyChangeHandlerEx += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_PropertyChangeHandlerEx -= value;
            }
        }

        public event FormsDetectedEventHandler FormsDetected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_FormsDetectedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_FormsDetectedHandler -= value;
            }
        }

        public event FormsAutoPopulateEventHandler FormsAutoPopulate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_FormsAutoPopulateHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_FormsAutoPopulateHandler -= value;
            }
        }

        public event FormDataPostEventHandler FormDataPost
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_FormDataPostHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_FormDataPostHandler -= value;
            }
        }

        //
        // constructor
        //

        internal WebBrowser(long sessionId) 
        {
            // The session id and host are stored before the lookups because Register, called
            // below, subscribes with both.
            this.sessionId = sessionId;
            this.host = PlatformApplicationBase.NativeHost;

            // Looks up the browser under the WEBBROWSER type, keyed by the session id. For session
            // 42 the key is "42", formatted with the invariant culture so it does not depend on
            // the current culture.
            this.nativeBrowser = host.ObjectDirectory.FindNode("WEBBROWSER", 
                                                               sessionId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (this.nativeBrowser != null)
            {
                // The info node must be set before Register runs. Register calls GetBrowserType,
                // which reads the name from this node, and a missing node there would cache
                // Unknown for every instance.
                this.nativeBrowserInfo = host.ObjectDirectory.FindChild(this.nativeBrowser,
                                                                        "WEBBROWSER_INFO",
                                                                        "WEBBROWSER_INFO");

                if (this.nativeBrowserInfo != null) 
                {
                    // Registration happens only once both nodes exist. When either lookup fails,
                    // the constructor throws and nothing is registered or subscribed.
                    this.managedRemoteObject = new ManagedRemoteObject();

                    Register();
                }
                else
                {
                    throw new System.InvalidOperationException("Cannot find native browser information in object directory");
                }
            }
            else
            {
                throw new System.InvalidOperationException("Cannot find native browser in object directory");
            }
        }

        //
        // non-callbackabble functions
        //

        public bool IsValid 
        {
            // True from construction until Dispose clears both nodes, since the constructor never
            // leaves either null.
            get { return (this.nativeBrowser != null && this.nativeBrowserInfo != null); }
        }
        /// <summary>
        /// Parses the cached version and checks it against a threshold for each browser type; an
        /// unparseable version or an Unknown type yields false. For example, the InternetExplorer
        /// type with "8.0" gives major 8 and true, and with "7.0" gives false.
        /// </summary>
        public bool SupportsInPrivateMode 
        {
            get 
            {
                bool retVal = false;
                string version = GetBrowserVersion();
                int major, minor;

                if ((WebBrowser.TryParseVersionString(version, out major, out minor)))
                {
                    WebBrowserType browserType = GetBrowserType();
                    switch (browserType)
                    {
                        case WebBrowserType.InternetExplorer:
                            if (major >= 8)
                            {
                                retVal = true;
                            }
                            break;
                        // "3.5b4" parses to major 3 and minor 5 and passes, "3.0" fails the minor
                        // test, and "4.0" passes on major alone.
                        case WebBrowserType.Firefox:
                            /* For FF, need >= 3.5, including 3.5b4 */
                            if (((major == 3) && (minor >= 5)) || 
                                (major >= 4))
                            {
                                retVal = true;
                            }
                            break;
                        default:
                            break;
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Because of Conditional on DEBUG or TEST, calls to this method are removed unless the
        /// calling code is compiled with either symbol. It stamps the current invariant-culture
        /// time under PerfTime as StartPrivate or StopPrivate, which TracePrivateBrowsingTime later
        /// reads back and deletes.
        /// </summary>
        [Conditional("DEBUG"), Conditional("TEST")]
        public static void SetPrivateBrowsingTime(bool start)
        {
            if (start)
            {
                PlatformApplicationBase.NativeHost.SharedRegistry.SetStringValue("PerfTime", "StartPrivate", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                PlatformApplicationBase.NativeHost.SharedRegistry.SetStringValue("PerfTime", "StopPrivate", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The invariant culture's default DateTime format stops at whole seconds, so the
        /// milliseconds are appended after a colon, for example a time string followed by ":250".
        /// </summary>
        [Conditional("DEBUG"), Conditional("TEST")]
        public static void TracePhishingPerf()
        {
            DateTime now = DateTime.Now.ToLocalTime();
            int ms = now.Millisecond;

            PlatformApplicationBase.NativeHost.SharedRegistry.SetStringValue("PerfTime", "Phishing", now.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + ms.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads the major version from the first dot-separated token and the minor version from
        /// the second, keeping only the part of the minor before any 'b'; later tokens are ignored.
        /// "3.5b4" gives 3 and 5, "8.0.6001" gives 8 and 0, and "8" gives 8, 0 and true. Both
        /// outputs start at 0, and int.TryParse leaves 0 when it fails.
        /// </summary>
        public static bool TryParseVersionString(string version, out int majorVersion, out int minorVersion)
        {
            bool bReturn = false;

            majorVersion = 0;
            minorVersion = 0;
            if (!string.IsNullOrEmpty(version))
            {
                // RemoveEmptyEntries drops empty pieces. As a result, "." gives no tokens and the
                // method returns false, and "8..1" reads as 8 and 1.
                string[] tokens = version.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length >= 1)
                {
                    bReturn = int.TryParse(tokens[0], out majorVersion);
                    if (bReturn && (tokens.Length >= 2))
                    {
                        // Splitting on 'b' keeps the digits before a beta suffix. When the minor
                        // token starts with 'b', as in "3.b2", the first piece is empty, the parse
                        // fails and the method returns false with major 3.
                        string[] minorToken = tokens[1].Split(new char[] { 'b' });
                        bReturn = int.TryParse(minorToken[0], out minorVersion);
                    }
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Like the other perf helpers, this exists only in DEBUG or TEST builds. When the browser
        /// reports a mode other than Not_InPrivate and a parseable StartPrivate stamp exists, that
        /// stamp is deleted. Otherwise (not private, or no StartPrivate value), a parseable
        /// StopPrivate stamp is deleted. Unparseable stamps stay, and nothing happens when the mode
        /// cannot be read.
        /// </summary>
        [Conditional("DEBUG"), Conditional("TEST")]
        public void TracePrivateBrowsingTime()
        {
            EtwTracer tracer = new EtwTracer();

            Nullable<PrivateBrowsingMode> mode = GetInPrivateMode();
            if (mode.HasValue)
            {
                string strTime = "";
                DateTime dtime;
                if (mode.Value != PrivateBrowsingMode.Not_InPrivate && PlatformApplicationBase.NativeHost.SharedRegistry.GetStringValue("PerfTime", "StartPrivate", out strTime))
                {
                    if (DateTime.TryParse(strTime, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dtime))
                    {
                        PlatformApplicationBase.NativeHost.SharedRegistry.DeleteValue("PerfTime", "StartPrivate");
                    }
                }
                else if (PlatformApplicationBase.NativeHost.SharedRegistry.GetStringValue("PerfTime", "StopPrivate", out strTime) && DateTime.TryParse(strTime, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dtime))
                {
                    PlatformApplicationBase.NativeHost.SharedRegistry.DeleteValue("PerfTime", "StopPrivate");
                }
            }
        }
        
       //
       //  Browser commands
       //
        
        public void Navigate(string url)
        {
            // Uses flags 0.
            Navigate(url, 0);
        }

        /// <summary>
        /// Checks run in order: empty url, then scheme, then a live browser node, so a bad url is
        /// reported even after Dispose. The native call receives the name Navigate and an argument
        /// array holding url and flags.
        /// </summary>
        public void Navigate(string url, long flags)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("Cannot be null","url");
            }

            if (!SupportedProtocol(url))
            {
                throw new ArgumentException("Protocol not supported", "url");
            }

            if (this.nativeBrowser != null)
            {
                this.nativeBrowser.Invoke("DispInvokeAsync", new object[] {"Navigate", new object[] {url, flags}});
            }
            else
            {
                throw new System.InvalidOperationException("Internal Browser not set");  
            }
        }

        public void NavigateHomePage()
        {
            NavigateHomePage(0);
        }

        /// <summary>
        /// There is no url to validate, so the only failure is a disposed browser. That case throws
        /// rather than returning quietly, as most other commands do.
        /// </summary>
        public void NavigateHomePage(long flags)
        {
            if (this.nativeBrowser != null)
            {
                this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "NavigateHomePage", new object[] { flags } });
            }  
            else
            {
                throw new System.InvalidOperationException("Internal Browser not set");               
            }
        }

        /// <summary>
        /// Synchronous query on the info node that returns false after Dispose. The unboxing cast
        /// means a null or non-bool native result throws.
        /// </summary>
        public bool GetTheateMode()
        {
            bool bRet = false;

            if (this.nativeBrowserInfo != null)
            {
                bRet = (bool)this.nativeBrowserInfo.Invoke("GetTheaterMode");
            }

            return bRet;
        }

        /// <summary>
        /// Returns null after Dispose, so an empty string here comes from the native side.
        /// </summary>
        public string GetUrl()
        {
            string strRet = null;

            if (this.nativeBrowserInfo != null)
            {
                strRet = (string)this.nativeBrowserInfo.Invoke("GetUrl");
            }

            return strRet;
        }

        public string GetTitle()
        {
            string strRet = null;

            if (this.nativeBrowserInfo != null)
            {
                strRet = (string)this.nativeBrowserInfo.Invoke("GetTitle");
            }

            return strRet;
        }

        /// <summary>
        /// Any exception from the native call is swallowed. Null therefore means no info node, a
        /// failed call or a property whose value is null, and callers cannot tell these apart.
        /// </summary>
        public object GetProperty(string prop)
        {
            try
            {
                if (this.nativeBrowserInfo != null)
                {
                    return this.nativeBrowserInfo.Invoke("GetProperty", new object[] { prop });
                }
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns string.Empty after Dispose, where GetUrl and GetTitle return null.
        /// </summary>
        public string GetBrowserLanguage()
        {
            string sBrowserLanguage = string.Empty;
            if (this.nativeBrowserInfo != null)
            {
                sBrowserLanguage = (string)this.nativeBrowserInfo.Invoke("GetBrowserLanguage");
            }

            return sBrowserLanguage;

        }

        /// <summary>
        /// Does nothing when the version cannot be parsed. Version 6 gets an immediate DoesNotExist
        /// report through PhishingFilterChanged; any other version sends GetPhishSite to the native
        /// browser, and nothing is returned here.
        /// </summary>
        public void RaisePhishSiteStatus()
        {
            string version = GetBrowserVersion();
            int major, minor;
            if ((WebBrowser.TryParseVersionString(version, out major, out minor)))
            {
                // BeginInvoke queues the callback on the UI dispatcher, so subscribers run on that
                // thread after this method returns, not inside it.
                if (major == 6)
                {
                    // IE6 has no phishing filter; report it as not existing.
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(() => this.callbackPhishingFilterChanged(SecurityStatus.DoesNotExist));
                }
                else
                {
                    // After Dispose nothing is sent, so no status follows from this call.
                    if (this.nativeBrowser != null)
                    {
                        this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "GetPhishSite", new object[] { 0 } });
                    }
                }
            }
        }

        /// <summary>
        /// The value is wrapped in a one-element array, so PutProperty receives the name and an
        /// array holding the value.
        /// </summary>
        public void SetProperty(string prop, object objvalue)
        {
            if (this.nativeBrowserInfo != null)
            {
                this.nativeBrowserInfo.Invoke("PutProperty", new object[] { prop, new object[] { objvalue } });
            }
        }

        /// <summary>
        /// The domains array itself becomes the argument list for AddDomains, rather than sitting
        /// inside a wrapping array as Navigate's arguments do. A null array throws
        /// ArgumentNullException and an empty one throws ArgumentException before anything reaches
        /// the browser.
        /// </summary>
        public void AddDomains(object[] domains)
        {
            if (domains == null)
            {
                throw new System.ArgumentNullException("Cannot be null", "domains"); 
            }

            if (domains.Length <= 0)
            {
                throw new System.ArgumentException("Parameter cannot be zero length", "domains"); 
            }

            object[] objvalues = {"AddDomains", domains};
            this.nativeBrowser.Invoke("DispInvokeAsync", objvalues);
        }

        public void EnableDetours(int state)
        {
            this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "EnableDetours", new object[] { state } });
        }

        /// <summary>
        /// As with AddDomains, the array is sent as the argument list itself. {"X-Name", "v"}
        /// passes, while an empty array or {k1, v1, k2, v2} throws ArgumentException.
        /// </summary>
        public void AddCustomHeaders(object[] headers)
        {

            if (headers == null)
            {
                throw new System.ArgumentNullException("Cannot be null", "headers");
            }

            if (headers.Length != 2) // Must be key/value pair
            {
                throw new System.ArgumentException("zero length or invalid length", "headers");
            }

            object[] objValues = { "AddRequestHeaders", headers };
            this.nativeBrowser.Invoke("DispInvokeAsync", objValues);
        }

        /// <summary>
        /// The version is read from the native side only while the static cache is null or empty,
        /// so one non-empty answer serves every later instance. After Dispose this instance returns
        /// null even when the cache is filled.
        /// </summary>
        public string GetBrowserVersion()
        {
            if (this.nativeBrowserInfo != null)
            {
                if (string.IsNullOrEmpty(webBrowserVersion))
                {
                    webBrowserVersion = (string)this.nativeBrowserInfo.Invoke("GetBrowserVersion");
                }

                return webBrowserVersion;
            }

            return null;
        }

        /// <summary>
        /// Follows the same caching rule as GetBrowserVersion, for the browser name that
        /// GetBrowserType and the Firefox-only commands compare against the name constants.
        /// </summary>
        public string GetBrowserInfo()
        {
            if (this.nativeBrowserInfo != null)
            {
                if (string.IsNullOrEmpty(webBrowserName))
                {
                    webBrowserName = (string)this.nativeBrowserInfo.Invoke("GetBrowserInfo");
                }

                return webBrowserName;
            }

            return null;
        }

        /// <summary>
        /// Maps the browser name to a type once per process. A null or unmatched name falls to
        /// default and caches Unknown; because Unknown differs from Uninitialized, the name is
        /// never read again. "Firefox" yields Firefox, while "firefox" yields Unknown.
        /// </summary>
        public WebBrowserType GetBrowserType()
        {
            if (webBrowserType == WebBrowserType.Uninitialized)
            {
                string browserInfo = GetBrowserInfo();
                switch (browserInfo)
                {
                    case InternetExplorerBrowserTypeName:
                        webBrowserType = WebBrowserType.InternetExplorer;
                        break;
                    case FirefoxBrowserTypeName:
                        webBrowserType = WebBrowserType.Firefox;
                        break;
                    default:
                        webBrowserType = WebBrowserType.Unknown;
                        break;
                }
            }

            return webBrowserType;
        }

        /// <summary>
        /// The native side reports the mode as a boxed double. Anything else, including null, fails
        /// the as-cast and leaves the result without a value. A value of 1.0 is truncated to int 1
        /// and cast to PrivateBrowsingMode as is.
        /// </summary>
        public Nullable<PrivateBrowsingMode> GetInPrivateMode()
        {
            Nullable<PrivateBrowsingMode> retVal = new Nullable<PrivateBrowsingMode>();

            if(this.nativeBrowserInfo != null)
            {
                object val = this.nativeBrowserInfo.Invoke("GetInPrivateMode");
                Nullable<Double> state = val as Nullable<Double>;

                if (state.HasValue)
                {
                    retVal = new Nullable<PrivateBrowsingMode>((PrivateBrowsingMode)(int)state.Value);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null after Dispose; otherwise it returns whatever string the native cookie
        /// lookup gives for the domain and name.
        /// </summary>
        public string GetCookie(string domain, string name)
        {
            if (this.nativeBrowserInfo != null)
            {
                return (string)this.nativeBrowserInfo.Invoke("GetCookie", new object[] { domain, name });
            }

            return null;
        }

        /// <summary>
        /// Does nothing after Dispose. The three strings go to the native side in domain, name,
        /// data order.
        /// </summary>
        public void SetCookie(string domain, string name, string data)
        {
            if (this.nativeBrowserInfo != null)
            {
                this.nativeBrowserInfo.Invoke("SetCookie", new object[] { domain, name, data });
            }
        }

        /// <summary>
        /// Acts only when the cached browser name equals the Firefox constant; for any other
        /// browser, or after Dispose, it does nothing.
        /// </summary>
        public void EnableFFPopUpBlocker()
        {
            if (this.nativeBrowser != null)
            {
                if (GetBrowserInfo() == FirefoxBrowserTypeName)
                {
                    this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "EnablePopupBlocker", new object[] { 0 } });
                }
            }
        }

        /// <summary>
        /// Uses the same guard as EnableFFPopUpBlocker but sends EnablePhishingFilter.
        /// </summary>
        public void EnableFFPhishing()
        {
            if (this.nativeBrowser != null)
            {
                if (GetBrowserInfo() == FirefoxBrowserTypeName)
                {
                    this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "EnablePhishingFilter", new object[] { 0 } });
                }
            }
        }

        /// <summary>
        /// The two browser types take different routes. Firefox gets a command on its own browser
        /// node, while the InternetExplorer type is asked through the platform object instead of
        /// this session's node. Both still need an undisposed instance, and Unknown types do
        /// nothing.
        /// </summary>
        public void StartPrivateMode()
        {
            if (this.nativeBrowser != null)
            {
                WebBrowserType browserType = GetBrowserType();
                if (browserType == WebBrowserType.Firefox)
                {
                    this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "StartPrivateBrowsing", new object[] { 0 } });
                }
                else if (browserType == WebBrowserType.InternetExplorer)
                {
                    PlatformApplicationBase.Platform.Invoke("StartPrivateBrowsing");
                }
            }
        }

        /// <summary>
        /// Only the Firefox type has a stop command; other types do nothing here.
        /// </summary>
        public void StopPrivateMode()
        {
            if (this.nativeBrowser != null)
            {
                if (GetBrowserType() == WebBrowserType.Firefox)
                {
                    this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "StopPrivateBrowsing", new object[] { 0 } });
                }
            }
        }

        public void OpenSettings()
        {
            if (this.nativeBrowser != null)
            {
                this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "OpenSettings", new object[] { 0 } });
            }
        }

        public void AutoFill(string data)
        {
            try
            {
                if (this.nativeBrowser != null)
                {
                    if (string.IsNullOrEmpty(this.url))
                    {
                        this.url = "http://local";
                    }

                    this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "AutoFill", new object[] { url, data } });
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Errors from the native call are swallowed, so callers get no signal when the bar could
        /// not be shown or hidden.
        /// </summary>
        public void ShowBrowserBar(bool show)
        {
            try
            {
                if (this.nativeBrowser != null)
                {
                    this.nativeBrowser.Invoke("DispInvokeAsync", new object[] { "ShowBrowserBar", new object[] { show } });
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Unlike the commands, GetForms is invoked directly on the browser node and its result is
        /// returned. A missing node and a failed call both yield string.Empty.
        /// </summary>
        public string GetForms()
        {
            string formsData = string.Empty;
            try
            {
                if (this.nativeBrowser != null)
                {
                    formsData = (string)nativeBrowser.Invoke("GetForms");
                }
            }
            catch (System.Exception)
            {
            }

            return formsData;
        }

        //
        // callback functions from event logic
        //

        [System.Windows.Browser.ScriptableMember]
        public void OnDocumentComplete(string title, string url, bool topLevelContainer, string cookies, long contextId)
        {
            // Both handler stores fire from one native event: plain handlers first, without
            // cookies or context id, then Ex handlers with every argument.
            if (m_DocumentCompleteHandler != null)
            {
                m_DocumentCompleteHandler(title, url, topLevelContainer);
            }

            if (m_DocumentCompleteHandlerEx != null)
            {
                m_DocumentCompleteHandlerEx(title, url, topLevelContainer, cookies, contextId);
            }
        }

        /// <summary>
        /// Fans out like OnDocumentComplete. Plain BeforeNavigate handlers lose topLevelContainer
        /// and contextId, while Ex handlers get everything.
        /// </summary>
        [System.Windows.Browser.ScriptableMember]
        public void OnBeforeNavigate(string url, string httpheaders, string refer, string postdata, string method, string urldest, bool topLevelContainer, long contextId)
        {
            if (m_BeforeNavigateHandler != null)
            {
                m_BeforeNavigateHandler(url, httpheaders, refer, postdata, method, urldest);
            }

            if (m_BeforeNavigateHandlerEx != null)
            {
                m_BeforeNavigateHandlerEx(url, httpheaders, refer, postdata, method, urldest, topLevelContainer, contextId);
            }
        }

        /// <summary>
        /// PropertyChange and PropertyChangeEx are separate subscriptions, 1040 and 1050, and this
        /// method never raises PropertyChangeEx.
        /// </summary>
        [System.Windows.Browser.ScriptableMember]
        public void OnPropertyChange(string prop)
        {
            if (m_PropertyChangeHandler != null)
            {
                m_PropertyChangeHandler(prop);
            }
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnPropertyChangeEx(string name, object objectValue)
        {
            if (m_PropertyChangeHandlerEx != null)
            {
                m_PropertyChangeHandlerEx(name, objectValue);
            }
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnFormsDetected(string data, string url)
        {
            if (m_FormsDetectedHandler != null)
            {
                if (string.IsNullOrEmpty(url))
                {
                    this.url = "http://local";
                    m_FormsDetectedHandler(this.url, this.sessionId, data);
                }
                else
                {
                    this.url = url;
                    m_FormsDetectedHandler(url, this.sessionId, data);
                }
            }
        }

        /// <summary>
        /// Uses the url stored by the last OnFormsDetected, OnFormDataPost or AutoFill, which is
        /// null if none has run yet.
        /// </summary>
        [System.Windows.Browser.ScriptableMember]
        public void OnFormsAutoPopulate(string data)
        {
            if (m_FormsAutoPopulateHandler != null)
            {
                m_FormsAutoPopulateHandler(this.url, this.sessionId, data);
            }
        }

        /// <summary>
        /// Stores the url even when no handler is attached, so a later AutoFill targets the page
        /// that posted. The handler then receives the session id and that same url string.
        /// </summary>
        [System.Windows.Browser.ScriptableMember]
        public void OnFormDataPost(string url)
        {
            this.url = url;
            if (m_FormDataPostHandler != null)
            {
                m_FormDataPostHandler(this.sessionId, url);
            }
        }

        //
        // feature callbacks from event logic
        //

        [System.Windows.Browser.ScriptableMember]
        public void OnTheaterMode()
        {
            // Called without a null check because the no-op delegate from the initializer keeps
            // the field non-null when there are no subscribers.
            callbackTheaterMode();
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnToolbarVisible(bool isHidden)
        {
            // Inverts the native flag, so isHidden true reaches ToolbarVisible subscribers as
            // false; OnToolbarHidden passes the flag through unchanged.
            callbackToolbarVisible(!isHidden);
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnToolbarHidden(bool isHidden)
        {
            callbackToolbarHidden(isHidden);
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnClose(string str)
        {
            // The string from the native event is not used; subscribers only learn that the
            // browser closed.
            callbackClosed();
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnCatastrophicUIVisible()
        {
            callbackCatastrophicUiVisible();
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnPopupChange(SecurityStatus status)
        {
            // For the Firefox type this arrives through subscription 9000 in Register, and for the
            // InternetExplorer type through 9003 on the security-center object set up in
            // InitializeSecurityCenter.
            callbackPopupBlockerChanged(status);
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnPhishingChange(SecurityStatus status)
        {
            // Arrives as 9001 for the Firefox type or 9004 for the InternetExplorer type.
            // RaisePhishSiteStatus also raises PhishingFilterChanged directly for version 6.
            callbackPhishingFilterChanged(status);
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnPrivateChange(PrivateBrowsingMode status)
        {
            // Subscribed only for the Firefox type, as event 9002.
            callbackPrivateBrowsingChanged(status);
        }

        [System.Windows.Browser.ScriptableMember]
        public void OnPhishingSite(SecurityStatus status)
        {
            // Subscribed only for the InternetExplorer type, as event 9005.
            callbackPhishingSite(status);
        }

        /// <summary>
        /// A browser of Unknown type gets nothing. Calling this again on the InternetExplorer type
        /// registers nothing new and only repeats the phish-site status step.
        /// </summary>
        public void InitializeSecurityCenter()
        {
            switch (GetBrowserType())
            {
                case WebBrowserType.InternetExplorer:
                    // IE delivers popup and phishing changes through a separate security-center
                    // node. They therefore go through their own remote object, which Dispose
                    // unregisters separately. It is registered once per browser, however often
                    // this is called.
                    if (secCenterRemoteObj == null)
                    {
                        secCenterRemoteObj = new ManagedRemoteObject();
                        secCenterRemoteObj.Register<WebBrowser>(this, "SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS");
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(secCenterRemoteObj, "OnPopupChange", "SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS", 9003);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(secCenterRemoteObj, "OnPhishingChange", "SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS", 9004);
                    }

                    // Runs on every call, so each call yields a fresh phishing status report or
                    // native request.
                    RaisePhishSiteStatus();
                    break;
                case WebBrowserType.Firefox:
                    // Sends a command to the browser node and registers nothing here; the popup,
                    // phishing and private-mode events for this type are already subscribed in
                    // Register.
                    nativeBrowser.Invoke("DispInvokeAsync", new object[] { "InitializeSecurityCenter", new object[] { 0 } });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the Firefox type gets the request; other types and a disposed instance do nothing.
        /// </summary>
        public void RaiseToolbarVisibleStateEvent()
        {
            if (nativeBrowser != null)
            {
                WebBrowserType browserType = GetBrowserType();
                if (browserType == WebBrowserType.Firefox)
                {
                    nativeBrowser.Invoke("DispInvokeAsync", new object[] { "RaiseToolbarVisibleStateEvent", new object[] { 0 } });
                }
            }
        }

        /// <summary>
        /// For each remote object, subscriptions are dropped before it is unregistered, the reverse
        /// of the order Register used. The host field is cleared with the first object, so the
        /// security-center cleanup reads the host from PlatformApplicationBase. A second call finds
        /// both objects null and only clears the nodes again; afterwards IsValid is false and most
        /// queries return null or defaults.
        /// </summary>
        internal void Dispose()
        {
            if (managedRemoteObject != null && host != null)
            {
                this.host.EventRegistrar.UnsubscribeAll(this.managedRemoteObject);
                this.managedRemoteObject.Unregister();
                this.managedRemoteObject = null;
                this.host = null;
            }

            if (secCenterRemoteObj != null)
            {
                PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll(this.secCenterRemoteObj);
                this.secCenterRemoteObj.Unregister();
                this.secCenterRemoteObj = null;
            }
            this.nativeBrowserInfo = null;
            this.nativeBrowser = null;
        }

        private static bool SupportedProtocol(string url)
        {
            bool bRet = false;

            if (!string.IsNullOrEmpty(url))
            {
                if (url.StartsWith(System.Uri.UriSchemeHttps, System.StringComparison.OrdinalIgnoreCase) ||
                    url.StartsWith(System.Uri.UriSchemeHttp, System.StringComparison.OrdinalIgnoreCase))
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// The remote object is registered under a fresh GUID name, so each instance gets its own
        /// listener entry. An exception from any subscription stops the rest and is swallowed, so
        /// construction still succeeds with only the earlier subscriptions in place.
        /// </summary>
        private void Register()
        {
            this.managedRemoteObject.Register<WebBrowser>(this, "WebBrowserEventListener", System.Guid.NewGuid().ToString());

            try
            {
                // Subscribe to the events we need to listen
                Subscribe("OnDocumentComplete", 1000);
                Subscribe("OnBeforeNavigate", 1010);

                Subscribe("OnPropertyChange", 1040);

                Subscribe("OnToolbarHidden", 7003);
                Subscribe("OnToolbarVisible", 7004);          
                Subscribe("OnTheaterMode", 7006);
                Subscribe("OnClose", 7002);
                Subscribe("OnCatastrophicUIVisible", 7005);

                Subscribe("OnPropertyChangeEx", 1050);

                Subscribe("OnFormsDetected", 1100);
                Subscribe("OnFormDataPost", 1110);
                Subscribe("OnFormsAutoPopulate", 1105);

                // GetBrowserType can read the name here because the constructor has already set
                // the info node; the second call in the else branch is answered from the static
                // cache.
                if (GetBrowserType() == WebBrowserType.InternetExplorer)
                {
                    Subscribe("OnPhishingSite", 9005);
                }
                else if (GetBrowserType() == WebBrowserType.Firefox)
                {
                    Subscribe("OnPopupChange", 9000);
                    Subscribe("OnPhishingChange", 9001);
                    Subscribe("OnPrivateChange", 9002);
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Every subscription targets the WEBBROWSER node keyed by this session's invariant id
        /// string, the key the constructor used to find the browser. Each one routes the numbered
        /// event to the named On* method on managedRemoteObject.
        /// </summary>
        private void Subscribe(string callback, int id)
        {
            host.EventRegistrar.Subscribe(this.managedRemoteObject,
                                          callback,
                                          "WEBBROWSER",
                                          sessionId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                          id);
        }
    }
}
