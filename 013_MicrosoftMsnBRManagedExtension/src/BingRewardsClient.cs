    /*
     * Wraps a native Bing Rewards script object and keeps it fed with browser activity. After
     * construction, RegisterForBrowserEvents hooks the state manager. On the first registration
     * with an active browser, RegisterBrowserEvents reads browser facts, creates the native client
     * and listens for header changes from BingRewardsEvents. On every registration it attaches
     * navigation handlers to the active session's browser. Those handlers forward each navigate
     * and document-complete to the native ProcessBrowserEvent, with detours disabled while
     * InPrivate or while the toolbar is hidden. Header injection sets the native header on the
     * active browser as X-SearchRewards and caches it per session id, so an unchanged header is
     * not sent again.
     */
    namespace Microsoft.Msn.BRManagedExtension
    {
        #region Using directives

        using System;
        using System.Collections.Generic;
        using System.Resources;
        using System.Text;
        using System.Windows.Browser;
        using Microsoft.Msn.PlatformExtension;

        #endregion

        #region Enum Declaration

        public enum DetourState
        {
            Disabled = 0,
            Enabled  = 1
        }

        /// <summary>
        /// Mirrors the integer state the native component returns. GetBingRewardsClientState casts
        /// that integer straight to this enum, so these values must match it exactly. The state
        /// events send the name instead, under the names the toolbar's rewards button uses: those
        /// are aliases of the same states, or states of their own after Error.
        /// </summary>
        public enum ClientState
        {
            DoesNotExist    = -1,
            Unknown         = 0,
            Initializing    = 1,
            Inactive        = 2,
            TOUChanged      = 3,
            Active          = 4,
            RODElapsed      = 5,
            Killed          = 6,
            Error           = 7,
            SoftRebootRequired   = 8,
            SuspendedOutOfMarket = 9,
            SuspendedAfterFTUI   = 10,
            /// <summary>
            /// Aliases share their numeric value, so (ClientState)2 equals Inactive, NotEnabled and
            /// NotSignedUp alike. Enum.ToString of such a value may print any one of these names,
            /// and a switch cannot list two aliases as separate cases.
            /// </summary>
            NotEnabled      = Inactive,
            NotSignedUp     = Inactive,
            TOURequired     = TOUChanged,
            Normal          = Active
        }

        #endregion

        /// <summary>
        /// One instance serves all sessions. Browser facts are read once, while the header cache is
        /// kept per session id.
        /// </summary>
        [CLSCompliant(false)]
        public class BRClient : IDisposable
        {
            #region Constructor

            /// <summary>
            /// If nativeObj is null, only the events object is set, so every call that needs the
            /// client does nothing.
            /// </summary>
            public BRClient(ScriptObject nativeObj, BingRewardsEvents bingRewardsEvents, int buttonPosition, string toolbarLocale)
            {
                this.bingRewardsEvents = bingRewardsEvents;
                if (nativeObj != null)
                {
                    this.client = nativeObj;
                    this.buttonPosition = buttonPosition;
                    this.toolbarLocale = toolbarLocale;
                }
            }

            #endregion

            #region Private Properties

            private EtwTracer etwTracer = new EtwTracer();                

            /// <summary>
            /// Lets the one-time part of RegisterBrowserEvents run once. The browser facts and the
            /// InPrivate flag it reads are not refreshed later, even when another session loads.
            /// </summary>
            private bool initialized = false;

            /// <summary>
            /// The native object, called by method name through Invoke. When it is null, each call
            /// is skipped and the getters return their defaults.
            /// </summary>
            private ScriptObject client   = null;

            /// <summary>
            /// Filled by RegisterBrowserEvents just before CreateBingRewardsClient passes them on.
            /// Until then they are empty.
            /// </summary>
            private string browserVersion = String.Empty;
            private string browserLocale  = String.Empty;
            private string toolbarLocale  = String.Empty;

            /// <summary>
            /// Taken from the constructor's int and passed first to the native
            /// CreateBingRewardsClient.
            /// </summary>
            private long buttonPosition      = 0;
            private bool isInternetExplorer  = false;

            private BingRewardsEvents bingRewardsEvents;            
            

            /// <summary>
            /// Read once at first registration. When true it disables detours and stops header
            /// injection entirely.
            /// </summary>
            private bool inPrivateMode = false;
            private bool isToolbarVisible = false;

            /// <summary>
            /// ToolbarVisible and ToolbarHidden keep this current. Both navigation handlers disable
            /// detours while it is false.
            /// </summary>
            private bool IsToolbarVisible
            {
                get
                {
                    return this.isToolbarVisible;
                }
                set
                {
                    if (this.isToolbarVisible != value)
                    {
                        this.isToolbarVisible = value;
                    }
                }
            }

            /// <summary>
            /// Maps a session id to the last header injected for it. An entry is removed when that
            /// session is destroyed or when the native header comes back empty.
            /// </summary>
            private Dictionary<long, string> stateDictionary = new Dictionary<long, string>();

            #endregion            
           
            #region Exposed Functions
                        
            /// <summary>
            /// Hooks all four state manager events first, so a session loaded later still reaches
            /// RegisterBrowserEvents. Exceptions from these calls reach the caller.
            /// </summary>
            public void RegisterForBrowserEvents()
            {
                try
                {
                    PlatformApplicationBase.StateManager.LoadState += new StateManager.LoadStateEventHandler(StateManager_LoadState);
                    PlatformApplicationBase.StateManager.SaveState += new StateManager.SaveStateEventHandler(StateManager_SaveSession);
                    PlatformApplicationBase.StateManager.ToolbarVisible += new Action<bool>(ToolbarVisible);
                    PlatformApplicationBase.StateManager.ToolbarHidden += new Action<bool>(ToolbarHidden);  

                    // The toolbar is assumed visible until a ToolbarHidden or ToolbarVisible event,
                    // which registering may raise at once, says otherwise.
                    this.IsToolbarVisible = true;

                    // With no active browser yet, browser hookup waits for StateManager_LoadState.
                    if (PlatformApplicationBase.StateManager.ActiveSession != null && PlatformApplicationBase.StateManager.ActiveSession.Browser != null)
                    {
                        this.RegisterBrowserEvents();
                    } 
                }                
                catch (InvalidOperationException)
                {
                    throw;
                }                
            }

            /// <summary>
            /// Returns -1 when there is no client. Otherwise it returns the native count truncated
            /// toward zero.
            /// </summary>
            public long GetTicketCount()
            {
                long ticketCount = 0;
                double countOfTickets = -1;

                if (this.client != null)
                {
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("GetTicketCount", null)))
                    {
                        // Script numbers come back boxed as double. A result of any other type
                        // throws InvalidCastException, and a null result throws
                        // NullReferenceException when unboxed.
                        countOfTickets = (double)this.client.Invoke("GetTicketCount");
                    }
                }
                // For example, 12.9 becomes 12, and the initial -1.0 becomes -1 when no call was
                // made.
                ticketCount = (long)countOfTickets;

                return ticketCount;
            }

            #endregion

            #region IDisposable Functions

            /// <summary>
            /// Detaches every handler added by RegisterForBrowserEvents and RegisterBrowserEvents,
            /// then drops the client so later calls skip all native work.
            /// </summary>
            public void Dispose()
            {
                if (PlatformApplicationBase.StateManager.ActiveSession != null && PlatformApplicationBase.StateManager.ActiveSession.Browser != null)
                {
                    // Removing through a new delegate works because delegates compare equal when
                    // their target and method match. Removing one that was never added does
                    // nothing.
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.DocumentCompleteEx -= new WebBrowser.DocumentCompleteEventHandlerEx(this.DocumentCompleteEx);
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.BeforeNavigateEx -= new WebBrowser.BeforeNavigateEventHandlerEx(this.BeforeNavigateEx);
                }
                PlatformApplicationBase.StateManager.LoadState -= new StateManager.LoadStateEventHandler(StateManager_LoadState);
                PlatformApplicationBase.StateManager.SaveState -= new StateManager.SaveStateEventHandler(StateManager_SaveSession);
                PlatformApplicationBase.StateManager.ToolbarVisible -= new Action<bool>(ToolbarVisible);
                PlatformApplicationBase.StateManager.ToolbarHidden -= new Action<bool>(ToolbarHidden);
                
                // The bingRewardsEvents given to the constructor must not be null here; it is
                // dereferenced whether or not RegisterBrowserEvents ever ran.
                this.bingRewardsEvents.BingRewardsHeadersChanged -= new BingRewardsEvents.BingRewardsEventHandler(this.BingRewardsHeadersChanged);

                if (this.client != null)
                {
                    this.client = null;
                }
                
                if (this.etwTracer != null)
                {
                    this.etwTracer.Dispose();
                    this.etwTracer = null;
                }
                GC.SuppressFinalize(this);
            }

            #endregion 

            #region Browser Events

            public void DocumentCompleteEx(string title, string url, bool topLevelContainer, string cookies, long contextId)
            {      
                // Detours are disabled when either InPrivate mode is on or the toolbar is hidden;
                // InPrivate is checked first, but either condition alone is enough.
                bool disableBBDetours = false;
                if (this.inPrivateMode)
                {
                    disableBBDetours = true;
                }
                else if (!this.IsToolbarVisible)
                {
                    disableBBDetours = true;
                }
                if (this.client != null)
                {
                    // Built with labelled strings for the trace. TracePerformance runs in the
                    // EtwTrace constructor before the two slots below are overwritten.
                    object[] parameters = new object[] { url, String.Empty, String.Format("contextId:{0}", contextId), topLevelContainer, (bool)disableBBDetours, true, String.Format("cookies:{0}", cookies) };
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("DocumentCompleteEx", parameters)))
                    {
                        // The native call then receives (url, "", cookies, topLevelContainer,
                        // disableBBDetours, true, contextId). The trace instead shows
                        // "contextId:N" in the third slot and "cookies:..." in the last.
                        parameters[2] = cookies;
                        parameters[6] = contextId;
                        object result = this.client.Invoke("ProcessBrowserEvent", parameters);
                        if (result != null)
                        {
                            ulong resultVal = Convert.ToUInt64(result, System.Globalization.CultureInfo.InvariantCulture);          
                        }
                    }
                }
            }

            /// <summary>
            /// Of the arguments, only url, refer, topLevelContainer and contextId reach the native
            /// call.
            /// </summary>
            public void BeforeNavigateEx(string url, string httpheaders, string refer, string postdata, string method, string urldest, bool topLevelContainer, long contextId)
            {                
                bool disableBBDetours = false;
                if (this.inPrivateMode)
                {
                    disableBBDetours = true;
                }
                else if (!this.IsToolbarVisible)
                {
                    disableBBDetours = true;
                }
                if (this.client != null)
                {
                    // The sixth value is false here, where DocumentCompleteEx passes true. It is
                    // the only flag that tells the two events apart in ProcessBrowserEvent.
                    object[] parameters = new object[] { url, refer, String.Format("contextId:{0}", contextId), topLevelContainer, (bool)disableBBDetours, false, String.Format("cookies:{0}", String.Empty) };
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("BeforeNavigateEx", parameters)))
                    {
                        // Empty cookies go in the third slot and the raw contextId in the seventh,
                        // matching the layout DocumentCompleteEx uses.
                        parameters[2] = String.Empty;
                        parameters[6] = contextId;
                        object result = this.client.Invoke("ProcessBrowserEvent", parameters);
                        if (result != null)
                        {
                            ulong resultVal = Convert.ToUInt64(result, System.Globalization.CultureInfo.InvariantCulture);          
                        }
                    }
                }
            }

            #endregion

            #region BingRewardsClient Public Function

            /// <summary>
            /// Sends the fields gathered by RegisterBrowserEvents. A call made before that sends
            /// the initial empty strings and false.
            /// </summary>
            public void CreateBingRewardsClient()
            {
                if (this.client != null)
                {
                    object[] parameters = new object[] { this.buttonPosition, this.isInternetExplorer, this.browserVersion, this.browserLocale, this.toolbarLocale };
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("CreateBingRewardsClient", parameters)))
                    {
                        this.client.Invoke("CreateBingRewardsClient", parameters);
                    }
                }
            }

            public void InputIdle()
            {
                if (this.client != null)
                {
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("InputIdle", null)))
                    {
                        this.client.Invoke("InputIdle");
                    }
                }
            }

            /// <summary>
            /// Returns Unknown without a client. InjectHeadersInBrowser relies on this, because
            /// Unknown makes it return early.
            /// </summary>
            public ClientState GetBingRewardsClientState()
            {
                ClientState clientState = ClientState.Unknown;
                if (this.client != null)
                {
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("GetBingRewardsClientState", null)))
                    {
                        double stateNo = (double)this.client.Invoke("GetBingRewardsClientState");
                        // The double is narrowed to int and then cast. For example, 4.0 gives
                        // Active, which also reads as Normal. A number with no named member, such
                        // as 11, still becomes (ClientState)11.
                        clientState = (ClientState)(int)stateNo;
                    }
                }
                return clientState;
            }

            /// <summary>
            /// Both outputs start empty and change only when the native call fills the list with
            /// exactly two strings: account info first, then the initial tab.
            /// </summary>
            public void GetBingRewardsClientAccountInfo(out string accInfo, out string intialTab)
            {
                accInfo = String.Empty;
                intialTab = String.Empty;
                if (this.client != null)
                {
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("GetBingRewardsClientAccountInfo", null)))
                    {
                        List<string> resultParam = new List<string>();                        
                        // The list is passed by reference inside the argument array, so the native
                        // call fills it in place.
                        object[] parameters = new object[] { resultParam };                        
                        this.client.Invoke("GetBingRewardsClientAccountInfo", parameters);
                        if(resultParam.Count == 2)
                        {
                            accInfo = resultParam[0];
                            intialTab = resultParam[1];
                        }
                    }                    
                }
            }

            /// <summary>
            /// Concatenates the native alert strings unchanged inside an Alerts element. With no
            /// client or no alerts, the result is "&lt;Alerts&gt;&lt;/Alerts&gt;"; with
            /// "&lt;A/&gt;" and "&lt;B/&gt;" it is
            /// "&lt;Alerts&gt;&lt;A/&gt;&lt;B/&gt;&lt;/Alerts&gt;".
            /// </summary>
            public string GetBingRewardsClientAlerts()
            {               
                StringBuilder alertString = new StringBuilder();
                alertString.Append("<Alerts>");

                if (this.client != null)
                {
                    List<string> alerts = new List<string>();                    
                    object[] parameters = new object[] { alerts };
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("GetBingRewardsClientAlerts", parameters)))
                    {
                        this.client.Invoke("GetBingRewardsClientAlerts", parameters);
                    }

                    foreach (string s in alerts)
                    {
                        alertString.Append(s);
                    }
                }

                alertString.Append("</Alerts>");

                return alertString.ToString();
            }
            
            /// <summary>
            /// Works the same way as GetBingRewardsClientAlerts, but wraps the native promotion
            /// strings in a MessageGroups element.
            /// </summary>
            public string GetBingRewardsClientPromotions()
            {
                StringBuilder promotionString = new StringBuilder();
                promotionString.Append("<MessageGroups>");

                if (this.client != null)
                {
                    List<string> promotions = new List<string>();                        
                    object[] parameters = new object[] { promotions };
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("GetBingRewardsClientPromotions", parameters)))
                    {
                        this.client.Invoke("GetBingRewardsClientPromotions", parameters);
                    }

                    foreach (string s in promotions)
                    {
                        promotionString.Append(s);
                    }                        
                }

                promotionString.Append("</MessageGroups>");

                return promotionString.ToString();
            }           

            /// <summary>
            /// Forwards both ids exactly as given; without a client it does nothing.
            /// </summary>
            public void ProcessInteraction(string notificationID, string elementID)
            {
                if (this.client != null)
                {
                    object[] parameters = new object[] { notificationID, elementID };
                    using (EtwTrace trace = new EtwTrace(new EtwTracer(), this.TracePerformance("ProcessInteraction", parameters)))
                    {
                        this.client.Invoke("ProcessInteraction", parameters);
                    }                    
                }
            }

            #endregion           

            #region Private Functions

            /// <summary>
            /// Appends each argument as a quoted string. For example, ("InputIdle", null) gives
            /// "TracePerformance : BingRewardsClient : InputIdle", and args { "a", null } add ` :
            /// "a" : "null"`.
            /// </summary>
            private string TracePerformance(string description, object[] args)
            {
                string trace = string.Format("TracePerformance : BingRewardsClient : {0}", description);
                if (args != null)
                {
                    foreach (object o in args)
                    {
                        string s = string.Empty;
                        if (o != null)
                        {
                            s = o.ToString();
                        }
                        else
                        {
                            s = "null";
                        }
                        trace += " : \"" + s + "\"";
                    }
                }
                return trace;
            }

            /// <summary>
            /// Unlike TracePerformance, a null argument appends nothing at all.
            /// </summary>
            private string TraceInfo(string description, object arg)
            {
                string trace = string.Format("TraceInfo : BingRewardsClient : {0}", description);
                if (arg != null)
                {
                    trace += " : \"" + arg.ToString() + "\"";
                }
                return trace;
            }

            /// <summary>
            /// Only checks that the loaded state has a browser. RegisterBrowserEvents itself works
            /// on the ActiveSession's browser.
            /// </summary>
            private void StateManager_LoadState(SessionState state, StateManager.LoadHint hint)
            {
                if (state != null && state.Browser != null)
                {
                    RegisterBrowserEvents();
                }
            }

            /// <summary>
            /// Detaches the navigation handlers from the saved state's browser, and the next
            /// LoadState attaches them again. Only a destroyed session loses its cached header.
            /// </summary>
            private void StateManager_SaveSession(SessionState state, StateManager.SaveHint hint)
            {
                if (state != null && state.Browser != null)
                {
                    if (hint == StateManager.SaveHint.SessionDestroyed)
                    {
                        stateDictionary.Remove(state.SessionId);
                    }
                    state.Browser.DocumentCompleteEx -= new WebBrowser.DocumentCompleteEventHandlerEx(this.DocumentCompleteEx);
                    state.Browser.BeforeNavigateEx -= new WebBrowser.BeforeNavigateEventHandlerEx(this.BeforeNavigateEx);
                }
            }

            /// <summary>
            /// Each call attaches the navigation handlers again, so it depends on SaveState having
            /// removed the earlier ones.
            /// </summary>
            private void RegisterBrowserEvents()
            {
                if (!this.initialized)
                {
                    this.browserVersion = PlatformApplicationBase.StateManager.ActiveSession.Browser.GetBrowserVersion();
                    this.browserLocale = PlatformApplicationBase.StateManager.ActiveSession.Browser.GetBrowserLanguage();
                    if (String.IsNullOrEmpty(this.browserLocale))
                    {
                        // An empty or missing browser language falls back to this locale for the
                        // native client.
                        this.browserLocale = "en-us";
                    }
                    WebBrowserType browserType = PlatformApplicationBase.StateManager.ActiveSession.Browser.GetBrowserType();
                    this.isInternetExplorer = (browserType == WebBrowserType.InternetExplorer);

                    PrivateBrowsingMode? mode = PlatformApplicationBase.StateManager.ActiveSession.Browser.GetInPrivateMode();
                    // A null mode counts as not private, and any value other than Disabled counts
                    // as private.
                    this.inPrivateMode = (null == mode) ? false : (mode != PrivateBrowsingMode.Disabled);
                    // Must come after the fields above are set, because it sends them to the
                    // native client.
                    this.CreateBingRewardsClient();

                    this.bingRewardsEvents.BingRewardsHeadersChanged += new BingRewardsEvents.BingRewardsEventHandler(this.BingRewardsHeadersChanged);
                    this.initialized = true;
                }

                PlatformApplicationBase.StateManager.ActiveSession.Browser.DocumentCompleteEx += new WebBrowser.DocumentCompleteEventHandlerEx(this.DocumentCompleteEx);
                PlatformApplicationBase.StateManager.ActiveSession.Browser.BeforeNavigateEx += new WebBrowser.BeforeNavigateEventHandlerEx(this.BeforeNavigateEx);
                // Makes the browser report its toolbar state, so IsToolbarVisible is corrected
                // through ToolbarVisible or ToolbarHidden.
                PlatformApplicationBase.StateManager.ActiveSession.Browser.RaiseToolbarVisibleStateEvent();
                this.InjectHeadersInBrowser();
            }

            private void ToolbarVisible(bool state)
            {
                this.IsToolbarVisible = true;
            }

            private void ToolbarHidden(bool state)
            {
                this.IsToolbarVisible = false;
            }

            /// <summary>
            /// Raised by BingRewardsEvents. Headers are re-injected only while there is an active
            /// browser to receive them.
            /// </summary>
            private void BingRewardsHeadersChanged(object source, RewardsEventArgs e)
            {
                if (PlatformApplicationBase.StateManager.ActiveSession != null && PlatformApplicationBase.StateManager.ActiveSession.Browser != null)
                {
                    this.InjectHeadersInBrowser();
                }                
            }

            /// <summary>
            /// Any exception, including one from the native calls or the browser, is logged and
            /// swallowed, so callers never see a failure.
            /// </summary>
            private void InjectHeadersInBrowser()
            {                
                try
                {
					if (this.inPrivateMode)
					{
						return;
					}

					ClientState clientState = GetBingRewardsClientState();

					// DoesNotExist, Inactive, Error and the other states still fall through, and
					// the native header decides what happens next.
					if (clientState == ClientState.Unknown || clientState == ClientState.Initializing || clientState == ClientState.Killed)
					{
						return;
					}

                    SessionState session = PlatformApplicationBase.StateManager.ActiveSession;

                    string brHeader = null;
                    if (this.client != null)
                    {
                        brHeader = (string)this.client.Invoke("GetHeader");
                    }

                    // An empty header turns headers off for the domain and drops the cached value,
                    // so the same header coming back later is injected again.
                    if (!String.IsNullOrEmpty(brHeader))
                    {
                        string existingHeader = null;
                        // existingHeader stays null for a session with no cached header, and
                        // String.Compare(null, "x") is non-zero, so the header is injected.
                        this.stateDictionary.TryGetValue(session.SessionId, out existingHeader);

                        // The comparison ignores case, so a cached "abc" makes a new "ABC" count
                        // as unchanged and it is not re-sent.
                        if (String.Compare(existingHeader, brHeader, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return;
                        }

                        // The header is cached before the browser calls, so a failure below still
                        // marks it as sent for this session.
                        this.stateDictionary[session.SessionId] = brHeader;
                        this.EnableHeaders(session.Browser, true);
                        session.Browser.AddCustomHeaders(new object[] { "X-SearchRewards", brHeader });
                    }
                    else
                    {
                        this.stateDictionary.Remove(session.SessionId);
                        this.EnableHeaders(session.Browser, false);
                    }
                }
                catch (Exception e)
                {
                    EtwTrace trace = new EtwTrace(new EtwTracer(), "Exception adding headers: " + e.Message);
                    trace.Dispose();
                }
            }

            /// <summary>
            /// Reached only from InjectHeadersInBrowser after the state check. That check returns
            /// Unknown when there is no client, so client is non-null here.
            /// </summary>
            private void EnableHeaders(WebBrowser browser, bool state)
            {
                List<string> domains = new List<string>();
                object[] parameters = new object[] { domains };
                this.client.Invoke("GetDomains", parameters);
                // Acts only when the native call returns exactly one domain; zero or several
                // domains leave the browser unchanged.
                if (domains.Count == 1)
                {
                    browser.AddDomains(new object[] { state, domains[0] });
                }
            }

            #endregion
        }
    }
