namespace Microsoft.Msn.Blinky
{
    using System;
    using System.Collections.Generic;
    using System.Security;
    using System.Windows.Browser;
    using Microsoft.Msn.Blinky.Config;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Microsoft.Toolbar.Blinky.Config;

    /// <summary>
    /// Tracks the security features of the browser and their states.
    /// </summary>
    [ScriptableType]
    public class SecurityCenterEvents
    {       
        /// <summary>
        /// Script object that holds Low Rights Dll so we can call its security markers
        /// </summary>
        private ScriptObject scextension;
        private Dictionary<Sec, SecurityFeature> features = new Dictionary<Sec,SecurityFeature>();

        /// <summary>
        /// Save SecurityStatus for phishing site per session since
        /// when you open a new tab after selecting Internet Options from settings
        /// it will call StateManager_LoadState again and the SecurityCenterPhishingProtection circle
        /// will be hidden for that session
        /// </summary>
        private Dictionary<long, SecurityStatus> stateDictionary; 

        /// <summary>
        /// Event to notify the control is safe to start listening for status changes.
        /// </summary>
        internal event Action Initialize = delegate { };

        /// <summary>
        /// If the Process is IE and this is initialized, don't handle StateManager_LoadState
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Only the first custom DLL is loaded; with no list or an empty one, every call into the
        /// DLL is skipped.
        /// </summary>
        public SecurityCenterEvents(List<CustomDll> customDllList)
        {
            if (customDllList != null && customDllList.Count > 0)
            {
                this.scextension = customDllList[0].Load();
            }

            this.stateDictionary = new Dictionary<long, SecurityStatus>();

            PlatformApplicationBase.StateManager.SaveState += this.StateManager_SaveState;
            PlatformApplicationBase.StateManager.LoadState += this.StateManager_LoadState;
        }

        public IEnumerable<SecurityFeature> Features { get { return features.Values; } }
        static WebBrowser Browser { get { return PlatformApplicationBase.StateManager.ActiveSession.Browser; } }

        /// <summary>
        /// Logs the Daily ping with the SecurityCenter States.
        /// </summary>
        internal static void UpdateDailyLoggingStatus()
        {
            // No ping is sent until the security button exists.
            if (App.SecurityButton != null)
            {
                // The overall state is logged under "st", followed by each feature that meets its
                // dependencies, under that feature's own logging name.
                Logging.Instance.AddEvent("st", SecurityCenterButton.CurrentState.ToString());

                foreach (SecurityFeature Feature in App.SecEvents.Features)
                {
                    if (Feature.SatisfyDependencies())
                    {
                        Logging.Instance.AddEvent(Feature.LoggingName, Feature.Status.ToString());
                    }
                }

                Logging.Instance.AppendBrowserVersion();
                Logging.ReportDailyPing(Logging.Instance.StringFromStream());
            }
        }

        /// <summary>
        /// Removes objects in this class to avoid referencing issues; called when the controls are
        /// destroyed (not on every navigation, which also raises DestroyingControl).
        /// </summary>
        internal void CleanUp() 
        {
            PlatformApplicationBase.StateManager.SaveState -= this.StateManager_SaveState;
            PlatformApplicationBase.StateManager.LoadState -= this.StateManager_LoadState;

            foreach (SecurityFeature feature in this.features.Values)
            {
                feature.CleanUp();
            }
        }

        /// <summary>
        /// Starts listening for security changes.
        /// </summary>
        internal void RegisterForEvents()
        {
            // Before any session is active there is no browser to register with; the first
            // LoadState registers then.
            if (PlatformApplicationBase.StateManager.ActiveSession == null)
            {
                return;
            }

            // Browser refers to the active session's browser at the time of the call, not a
            // browser captured earlier.
            Browser.InitializeSecurityCenter();

            //if IE, InitializeSecurityCenter needs to be called from dll
            if (Browser.GetBrowserType() == WebBrowserType.IE && null != this.scextension)
            {
                this.scextension.Invoke("InitializeSecurityCenter");
            }
        }

        /// <summary>
        /// Runs for every session or tab that is loaded. Features are created only once, but
        /// per-browser handlers are attached each time and detached again in
        /// StateManager_SaveState.
        /// </summary>
        internal void StateManager_LoadState(SessionState state, StateManager.LoadHint hint)
        {
            Tracing.Instance.LogTrace("TraceInfo", "SecurityCenter", "SecurityCenterEvents Load State");

            // A session without a browser has nothing to subscribe to.
            if (state.Browser == null)
            {
                return;
            }

            WebBrowserType editionType = state.Browser.GetBrowserType();

            if (!this.initialized)
            {
                this.initialized = true;

                if (editionType == WebBrowserType.IE)
                {    
                    this.AddIEFeatures();
                }
                else if (editionType == WebBrowserType.FF)
                {
                    this.AddFFFeatures();
                }
            }

            WebBrowser browser = state.Browser;

            SecurityStatus status;
            // Restores this session's phishing-site status before resubscribing, so reloading a
            // tab does not lose a phishing warning. Only IE sessions save an entry; under FF this
            // dictionary stays empty, so the lookup never hits.
            if (this.stateDictionary.TryGetValue(state.SessionId, out status))
            {
                this.features[Sec.PhishingSite_IE].OnStatusChange(status);
            }

            if (editionType == WebBrowserType.IE)
            {
                // The IE handlers follow the loaded session's browser, like the FF ones below, so
                // they keep working after the first tab closes.
                browser.PopupBlockerChanged += this.features[Sec.PopupBlocker_IE].OnStatusChange;
                browser.PhishingFilterChanged += this.features[Sec.PhishingFilter_IE].OnStatusChange;
                browser.PhishingSite += this.features[Sec.PhishingSite_IE].OnStatusChange;
                // Subscribes this browser to the security-center events (once per browser) and asks
                // the extension and the browser to raise the current states again, so the restored
                // phishing-site value is brought up to date.
                this.RegisterForEvents();
            }
            else if (editionType == WebBrowserType.FF)
            {
                browser.PopupBlockerChanged += this.features[Sec.PopupBlocker_FF].OnStatusChange;
                browser.PhishingFilterChanged += this.features[Sec.PhishingFilter_FF].OnStatusChange;
                //Initialize so the current states are reported when the banner was added after a browser tab was opened.
                browser.InitializeSecurityCenter();
            }

            // Raised on every load; the button unhooks itself after the first call.
            Initialize();
        }

        internal void StateManager_SaveState(SessionState state, StateManager.SaveHint hint)
        {
            Tracing.Instance.LogTrace("TraceInfo", "SecurityCenter", "SecurityCenterEvents Save State");
            var browser = state.Browser;
            if (browser == null)
            {
                return;
            }

            WebBrowserType editionType = browser.GetBrowserType();

            // Membership checks guard against a save that comes before the features for that
            // browser type have been created.
            if (editionType == WebBrowserType.FF)
            {
                if (this.features.ContainsKey(Sec.PopupBlocker_FF))
                {
                    browser.PopupBlockerChanged -= this.features[Sec.PopupBlocker_FF].OnStatusChange;
                }

                if (this.features.ContainsKey(Sec.PhishingFilter_FF))
                {
                    browser.PhishingFilterChanged -= this.features[Sec.PhishingFilter_FF].OnStatusChange;
                }
            }
            else if (editionType == WebBrowserType.IE)
            {
                if (this.features.ContainsKey(Sec.PopupBlocker_IE))
                {
                    browser.PopupBlockerChanged -= this.features[Sec.PopupBlocker_IE].OnStatusChange;
                }

                if (this.features.ContainsKey(Sec.PhishingFilter_IE))
                {
                    browser.PhishingFilterChanged -= this.features[Sec.PhishingFilter_IE].OnStatusChange;
                }

                if (this.features.ContainsKey(Sec.PhishingSite_IE))
                {
                    // Stored only when the feature meets its dependencies, so a session without
                    // the phishing filter keeps no stale status.
                    if (this.features[Sec.PhishingSite_IE].SatisfyDependencies())
                    {
                        this.stateDictionary[state.SessionId] = this.features[Sec.PhishingSite_IE].Status;
                    }

                    browser.PhishingSite -= this.features[Sec.PhishingSite_IE].OnStatusChange;
                }
            }
        }

        /// <summary>
        /// Opens SettingsDialog from LowRightsDll
        /// </summary>
        internal void LaunchIESettingDialog()
        {
            if (null != this.scextension)
            {
                //call OpenSettings in dll, which will navigate to IE settings dialog
                this.scextension.Invoke("OpenSettings", (long)PlatformApplicationBase.GlobalId);
            }
        }

        /// <summary>
        /// call EnableIEPopUpBlocker in low rights dll to turn on popup blocker for IE
        /// </summary>
        internal void EnableIEPopUpBlocker()
        {
            if (null != this.scextension)
            {
                this.scextension.Invoke("EnableIEPopUpBlocker");
            }
        }

        /// <summary>
        /// call EnableIEPhishing in low rights dll to turn on phishing filter for IE
        /// </summary>
        internal void EnableIEPhishing()
        {
            if (null != this.scextension)
            {
                this.scextension.Invoke("EnableIEPhishing");
            }
        }

        private void AddIEFeatures()
        {
            features[Sec.PopupBlocker_IE] = new SecurityFeature(Sec.PopupBlocker_IE, SecLogging.PopupBlocker,
                this.EnableIEPopUpBlocker,
                delegate { this.LaunchIESettingDialog(); }, null, true, true);

            string version = Browser.GetBrowserVersion();
            int majorVersion, minorVersion;

            // If the version cannot be parsed, the PhishingFilter_IE feature is created as for
            // versions other than 6, so the lookups of that feature always succeed.
            bool parsed = WebBrowser.TryParseVersionString(version, out majorVersion, out minorVersion);
            if (parsed && majorVersion == 6) // IE 6
            {
                // Under major version 6 there is no fix delegate; the action only navigates to
                // the filter page.
                features[Sec.PhishingFilter_IE] = new SecurityFeature(Sec.PhishingFilter_IE, SecLogging.PhishingFilter,
                    delegate { App.Navigate(SecurityCenterConfig.Instance[SecConfig.UrlIEFilter]); }, null);
            }
            else
            {
                features[Sec.PhishingFilter_IE] = new SecurityFeature(Sec.PhishingFilter_IE, SecLogging.PhishingFilter,
                   EnableIEPhishing,
                   delegate { App.Navigate(SecurityCenterConfig.Instance[SecConfig.UrlIEBlockedSite]); });
            }

            // PhishingSite_IE depends on PhishingFilter_IE, so it is hidden, unlogged and left out
            // of the overall state whenever the filter's dependencies are not met.
            features[Sec.PhishingSite_IE] = new SecurityFeature(Sec.PhishingSite_IE, SecLogging.KnownPhishingSite,
                delegate { App.NavigateHomePage(32768L); },
                delegate { App.Navigate(SecurityCenterConfig.Instance[SecConfig.UrlDynamicTransferArticle]); },
                features[Sec.PhishingFilter_IE], false, false);

            features[Sec.PhishingSite_IE].ExpandByDefault = true;
        }

        private void AddFFFeatures()
        {
            features[Sec.PopupBlocker_FF] = new SecurityFeature(Sec.PopupBlocker_FF, SecLogging.PopupBlocker,
                delegate { Browser.EnableFFPopUpBlocker(); },
                delegate { Browser.OpenSettings(); });

            // Both FF actions use Browser at the time they are invoked, so they act on the tab
            // that is active when clicked.
            features[Sec.PhishingFilter_FF] = new SecurityFeature(Sec.PhishingFilter_FF, SecLogging.PhishingFilter,
                () => Browser.EnableFFPhishing(),
                () => App.Navigate(SecurityCenterConfig.Instance[SecConfig.UrlIEBlockedSite]));
        }        
    }
}
