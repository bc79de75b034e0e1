/*
 * Drives a toolbar button that starts or stops private browsing in the active browser session. A
 * click records discovery, then reads the browser's private mode and type and picks a start or
 * stop dialog code. LaunchDialog then either switches the mode at once, when that dialog's
 * "already seen" flag is stored as true, or opens the dialog popup. Setup needs both the control's
 * Loaded event and a session load from the state manager. Whichever of the two arrives second
 * calls InitializeButtonState, which runs once and hooks up events that disable the button based
 * on stored message preferences.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Resources;
using System.Globalization;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.PlatformExtension;
using WebBrowser = Microsoft.Msn.PlatformExtension.WebBrowser;

namespace Microsoft.Msn.Msntb.Private
{
	/// <summary>
	/// Instance class for the InPrivate button.
	/// </summary>
	internal class PaneButtonPrivate : PaneButtonStandardGleam, IDisposable
	{
		/// <summary>
		/// Id is the storage section for the engagement flag and for every already-seen key in this
		/// class.
		/// </summary>
		internal const string Id = "Private";

        /// <summary>
        /// These codes are appended under "el" to the log record after a direct start or stop.
        /// </summary>
        internal const string StartPrivateCode = "srt";
        internal const string StopPrivateCode = "stp";
        internal const string NotSupportedCode = "upg";

        /// <summary>
        /// There is one storage key per dialog. When a key holds true, LaunchDialog skips that
        /// dialog and acts at once. The IE stop key and the FF permanent key also decide whether
        /// the button is disabled.
        /// </summary>
        internal const string AlreadySeenIEStartDialog = "AlreadySeenIEStartDialog";
        internal const string AlreadySeenIEStopDialog = "AlreadySeenIEStopDialog";
        internal const string AlreadySeenFFStartDialog = "AlreadySeenFFStartDialog";
        internal const string AlreadySeenFFStopDialog = "AlreadySeenFFStopDialog";
        internal const string AlreadySeenFFStopPermDialog = "AlreadySeenFFStopPermDialog";

        /// <summary>
        /// FeatureName is both the feature name for engagement reporting and the storage key that
        /// marks the button as clicked.
        /// </summary>
        private static readonly string FeatureName = "pb";

        /// <summary>
        /// The first two flags track the two halves of startup, and buttonInitialized keeps
        /// InitializeButtonState to a single run.
        /// </summary>
        private bool buttonLoaded;
        private bool sessionActive;
        private bool buttonInitialized;
        private string buttonCode;

		/// <summary>
		/// Button constructor
		/// </summary>
		internal PaneButtonPrivate(ButtonData buttonData) : base(buttonData, 78)
		{
            // The button code is kept for the "bt" log entry that LaunchDialog writes.
            this.buttonCode = buttonData.Config.ButtonCode;

            this.Loaded += PaneButtonPrivate_Loaded;
            // The handler removes itself on its first call, so only the first session load counts.
            PlatformApplicationBase.StateManager.LoadState += StateManager_LoadState;
		}

        public override void Dispose()
        {
            // This unsubscribes again in case no session load ever came, so the state manager
            // keeps no handler pointing at a disposed button.
            PlatformApplicationBase.StateManager.LoadState -= this.StateManager_LoadState;            
            base.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Button click handler
        /// </summary>
        internal override void Button_Click(object sender, RoutedEventArgs e)
        {
            Logging.ReportEngagementLevel(FeatureName, EngagementLevel.Discovery);
            // Once this flag is true, InitializeButtonState no longer reports the Used engagement
            // level on later loads.
            App.Storage.SetBooleanValue(Id, FeatureName, true, true);

            WebBrowser browser = PlatformApplicationBase.StateManager.ActiveSession.Browser;

            // Three paths lead to the not-supported dialog: the browser has no private mode, the
            // current mode is unknown, or the browser is neither IE nor Firefox.
            if (browser.SupportsInPrivateMode)
            {
                PrivateBrowsingMode? mode = browser.GetInPrivateMode();

                if (mode.HasValue)
                {
                    WebBrowserType type = browser.GetBrowserType();

                    switch (type)
                    {
                        case WebBrowserType.InternetExplorer:
                            // A normal window starts private browsing, a private one stops it.
                            // Modes other than the ones tested here open no dialog for this
                            // browser.
                            if (PrivateBrowsingMode.Normal == mode.Value) LaunchDialog(DialogStatusCodes.StartPrivateBrowsingIE);
                            else if (PrivateBrowsingMode.InPrivate == mode.Value) LaunchDialog(DialogStatusCodes.StopPrivateBrowsingIE);
                            break;
                        // Firefox also has a permanent private mode, which gets its own stop
                        // dialog.
                        case WebBrowserType.Firefox:
                            if (PrivateBrowsingMode.Normal == mode.Value) LaunchDialog(DialogStatusCodes.StartPrivateBrowsingFF);
                            else if (PrivateBrowsingMode.InPrivate == mode.Value) LaunchDialog(DialogStatusCodes.StopPrivateBrowsingFF);
                            else if (PrivateBrowsingMode.FirefoxPermanentPBMDetected == mode.Value) LaunchDialog(DialogStatusCodes.StopPrivateBrowsingFFperm);
                            break;
                        default:
                            Tracing.Instance.LogTrace("TraceInfo", "ObsidianApp", "Private Button click, can't determine browser type so opening PrivateBrowsingNotSupported dialog");
                            this.OpenDialogPopup(DialogStatusCodes.PrivateBrowsingNotSupported);
                            break;
                    }
                }
                else
                {
                    Tracing.Instance.LogTrace("TraceInfo", "ObsidianApp", "Private Button click, can't determine private mode status so opening PrivateBrowsingNotSupported dialog");
                    this.OpenDialogPopup(DialogStatusCodes.PrivateBrowsingNotSupported);
                }
            }
            else
            {
                Tracing.Instance.LogTrace("TraceInfo", "ObsidianApp", "Private Button click, open PrivateBrowsingNotSupported dialog");
                this.OpenDialogPopup(DialogStatusCodes.PrivateBrowsingNotSupported);
            }
        }

        /// <summary>
        /// Maps a dialog code to its already-seen key and a direction. For example,
        /// StopPrivateBrowsingFF gives AlreadySeenFFStopDialog with beginPB false. Any code other
        /// than the five start and stop codes returns without doing anything.
        /// </summary>
        private void LaunchDialog(DialogStatusCodes code)
        {
            string alreadySeenKey;
            bool beginPB;

            if (code.Compare(DialogStatusCodes.StartPrivateBrowsingIE))
            {
                alreadySeenKey = AlreadySeenIEStartDialog;
                beginPB = true;
            }
            else if (code.Compare(DialogStatusCodes.StartPrivateBrowsingFF))
            {
                alreadySeenKey = AlreadySeenFFStartDialog;
                beginPB = true;
            }
            else if (code.Compare(DialogStatusCodes.StopPrivateBrowsingIE))
            {
                alreadySeenKey = AlreadySeenIEStopDialog;
                beginPB = false;
            }
            else if (code.Compare(DialogStatusCodes.StopPrivateBrowsingFF))
            {
                alreadySeenKey = AlreadySeenFFStopDialog;
                beginPB = false;
            }
            else if (code.Compare(DialogStatusCodes.StopPrivateBrowsingFFperm))
            {
                alreadySeenKey = AlreadySeenFFStopPermDialog;
                beginPB = false;
            }
            else
            {
                return;
            }

            // A missing value reads as false through GetValueOrDefault, so the dialog keeps
            // opening until true is stored under its key.
            if (App.Storage.GetBooleanValue(Id, alreadySeenKey, true).GetValueOrDefault())
            {
                // The button code and its position are appended first, so they are flushed
                // together with the start or stop entry.
                Logging.Current.SeaportAppend("bt", this.buttonCode, App.ResourceMgr, App.AppVersion);
                Logging.Current.SeaportAppend("bp", this.ButtonData.ButtonPosition.ToString(CultureInfo.InvariantCulture), App.ResourceMgr, App.AppVersion);

                if (beginPB)
                {
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.StartPrivateMode();
                    Logging.Current.SeaportAppend("el", StartPrivateCode, App.ResourceMgr, App.AppVersion);
                }
                else
                {
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.StopPrivateMode();
                    Logging.Current.SeaportAppend("el", StopPrivateCode, App.ResourceMgr, App.AppVersion);
                }

                // The flush sends the three entries appended above.
                Logging.Current.SeaportFlush();
            }
            else
            {
                this.OpenDialogPopup(code);
            }
        }

        /// <summary>
        /// If the session load already came, setup runs now. Otherwise, if an active session
        /// already exists, the load handler is called directly with a null state and the Initial
        /// hint, so setup still happens.
        /// </summary>
        private void PaneButtonPrivate_Loaded(object sender, RoutedEventArgs e)
        {
            this.buttonLoaded = true;

            if (this.sessionActive)
            {
                this.InitializeButtonState();
            }
            else if (PlatformApplicationBase.StateManager.ActiveSession != null)
            {
                this.StateManager_LoadState(null, StateManager.LoadHint.Initial);
            }
        }

        private void StateManager_LoadState(SessionState state, StateManager.LoadHint hint)
        {
            // Unsubscribing first makes later session loads do nothing. sessionActive remembers
            // this load for a Loaded event that comes later.
            PlatformApplicationBase.StateManager.LoadState -= this.StateManager_LoadState;
            this.sessionActive = true;

            if (this.buttonLoaded)
            {
                this.InitializeButtonState();
            }
        }

        private void InitializeButtonState()
        {
            // This guard attaches the handlers only once, even if Loaded fires several times.
            if (!this.buttonInitialized)
            {
                this.buttonInitialized = true;

                // Report the engagement level if the button has not been engaged before
                if (!App.Storage.GetBooleanValue(PaneButtonPrivate.Id, PaneButtonPrivate.FeatureName, true).GetValueOrDefault())
                {
                    Logging.ReportEngagementLevel(PaneButtonPrivate.FeatureName, EngagementLevel.Used);
                }

                // If the mode is unknown, no handler is attached and the button keeps its current
                // enabled state.
                WebBrowser browser = PlatformApplicationBase.StateManager.ActiveSession.Browser;
                WebBrowserType type = browser.GetBrowserType();
                PrivateBrowsingMode? mode = browser.GetInPrivateMode();

                if (mode.HasValue)
                {
                    if (WebBrowserType.InternetExplorer == type)
                    {
                        // In InPrivate mode the button listens for the ignored-message event.
                        // If the stop dialog was already marked as seen, it starts disabled.
                        if (PrivateBrowsingMode.InPrivate == mode.Value)
                        {
                            ToolbarEvents.Instance.StopPrivateModeIEMessageIgnored += new Action(StopPrivateModeIEMessageIgnoredHandler);

                            if (App.Storage.GetBooleanValue(PaneButtonPrivate.Id, PaneButtonPrivate.AlreadySeenIEStopDialog, true).GetValueOrDefault())
                            {
                                this.IsEnabled = false;
                            }
                        }
                    }
                    else if (WebBrowserType.Firefox == type)
                    {
                        // In Firefox every mode change re-evaluates the enabled state, so leaving
                        // permanent mode enables the button again.
                        browser.PrivateChanged += new Action<PrivateBrowsingMode>(SetDisabledStateFF);

                        if (PrivateBrowsingMode.FirefoxPermanentPBMDetected == mode.Value)
                        {
                            // The shared ignored-message event also re-runs the permanent-mode
                            // check. The check disables the button if the perm key reads true by
                            // then.
                            ToolbarEvents.Instance.StopPrivateModeIEMessageIgnored += delegate { SetDisabledStateFF(PrivateBrowsingMode.FirefoxPermanentPBMDetected); };

                            SetDisabledStateFF(PrivateBrowsingMode.FirefoxPermanentPBMDetected);
                        }
                    }
                }
            }
        }

        // Notify the button it's been disabled because of user message preferences
        private void StopPrivateModeIEMessageIgnoredHandler()
        {
            this.IsEnabled = false;
        }

        // Ff Specific - disable button if setting is ignored
        private void SetDisabledStateFF(PrivateBrowsingMode privateMode)
        {
            // Every mode except permanent private enables the button. Permanent mode disables it
            // only when its already-seen key is true. For example, InPrivate gives enabled, while
            // FirefoxPermanentPBMDetected with the key set gives disabled.
            bool enableButton = true;
 
            // disable the PB button if the permanent PBM setting was detected and the user suppressed the info msg
            if (privateMode == PrivateBrowsingMode.FirefoxPermanentPBMDetected)
            {
                if (App.Storage.GetBooleanValue(PaneButtonPrivate.Id, PaneButtonPrivate.AlreadySeenFFStopPermDialog, true).GetValueOrDefault())
                    enableButton = false;
            }

            this.IsEnabled = enableButton;
        }
	}
}
