/*
 * Drives a toolbar or overflow button that shows the user's rewards ticket count and opens a
 * rewards flyout or a status dialog when clicked. The constructor subscribes to events by
 * container: toolbar instances react to point, visual-state, client-state and interaction events,
 * while overflow instances copy the count from the shared button state. On click, the client state
 * read from the app-wide wrapper is mapped to a dialog code. A null code opens the flyout with
 * account, promotion and alert data. A static count of live instances decides when Dispose tears
 * down the shared wrapper.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.BRManagedExtension;

namespace Microsoft.Msn.Msntb
{
    internal class PaneButtonRewards : PaneButtonStandardGleam, IDisposable
    {
        internal const string Id = "Rewards";
        internal const string SearchAppExtensionName = "SearchAppExtension";

        /// <summary>
        /// Last accepted count. It stays null until a non-negative value is set, and it is then
        /// shown as text in the button title.
        /// </summary>
        private long? ticketCount;

        /// <summary>
        /// Number of instances not yet disposed, across all containers.
        /// </summary>
        private static int liveInstanceCount;
     
        //--------------------------------------------------------
        //
        //  Constructors
        //
        //--------------------------------------------------------
        #region Constructors

        internal PaneButtonRewards(ButtonData buttonData)
            : base(buttonData, 78.0)
        {
            // The click subscription is made for every container, so a click raised through
            // ToolbarEvents reaches toolbar and overflow instances alike.
            ToolbarEvents.Instance.SearchRewardsButtonClick += Instance_SearchRewardsButtonClick;
            // Incremented for every container, which matches the unconditional decrement in
            // Dispose.
            liveInstanceCount++;
            
            if (buttonData.Container == Msntb.ButtonData.ButtonContainer.Toolbar)
            {
                // Applies the stored highlight flag right away, so the gleam is correct before any
                // visual-state event arrives.
                this.SetVisualState();
                //Subscribe to rewards events
                App.BingRewardsEvents.SubscribeToBingRewardsEvents();

                // Dispose removes these handlers and RewardsInteraction for every instance,
                // including overflow instances that never added them.
                App.BingRewardsEvents.BingRewardsPointRecieved += PointsRecievedHandler;
                App.BingRewardsEvents.BingRewardsVisualStateChanged += VisualStateChangedHandler;
                App.BingRewardsEvents.BingRewardsClientStateChanged += ClientStateChangedHandler;

                ToolbarEvents.Instance.RewardsInteraction += RewardsInteraction;
            }
            else if (buttonData.Container == Msntb.ButtonData.ButtonContainer.Overflow)
            {
                this.SetVisualState();
                // Overflow instances take their title from the ButtonState dictionary each time
                // StateUpdated fires, rather than querying the client.
                ButtonData.StateUpdated += UpdateOverflowState;
            }
        }

        #endregion

        //-----------------------------------------------
        //  Properties
        //------------------------------------------------
        #region
        public long? TicketCount
        {
            get
            {
                return this.ticketCount;
            }

            set
            {
                // Negative values are ignored, which leaves the previous count and title in place.
                // For example, assigning -1 after 120 keeps 120 on the button.
                if (value.Value >= 0)
                {
                    this.ticketCount = value.Value;
                    this.buttonTitle.Text = this.ticketCount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        #endregion

        //------------------------------------------------
        //
        //  Public methods
        //
        //------------------------------------------------
        //
        #region Public Methods
        public void Instance_SearchRewardsButtonClick()
        {
            // Routes an externally raised click through the same handler as a direct click. The
            // null sender is never read by Button_Click.
            this.Button_Click(null, new System.Windows.RoutedEventArgs());
        }

        /// <summary>
        /// Refreshes the count from the current client state. It does nothing when the wrapper is
        /// absent, and it leaves the title alone when the state carries no count.
        /// </summary>
        public void UpdateState()
        {
            if (App.BingRewardsClientWrapper != null)
            {
                this.SetTicketCount(App.BingRewardsClientWrapper.GetBingRewardsClientState());
            }
        }

        public override void Dispose()
        {
            // Handlers are removed whether or not this instance's container added them.
            ToolbarEvents.Instance.SearchRewardsButtonClick -= Instance_SearchRewardsButtonClick;
            App.BingRewardsEvents.BingRewardsPointRecieved -= PointsRecievedHandler;
            App.BingRewardsEvents.BingRewardsVisualStateChanged -= VisualStateChangedHandler;
            App.BingRewardsEvents.BingRewardsClientStateChanged -= ClientStateChangedHandler;
            ToolbarEvents.Instance.RewardsInteraction -= RewardsInteraction;

            // The last instance to be disposed disposes the app-wide wrapper and clears it. Any
            // later click then takes the BRCClientError path.
            liveInstanceCount--;
            if (liveInstanceCount <= 0 && App.BingRewardsClientWrapper != null)
            {
                App.BingRewardsClientWrapper.Dispose();
                App.BingRewardsClientWrapper = null;
            }

            // Base disposal runs last, after the shared wrapper has been handled.
            base.Dispose();
        }
        #endregion

        //------------------------------------------------
        //
        //  Internal methods
        //
        //------------------------------------------------

        internal override void Button_Click(object sender, RoutedEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", "Obsidian App", "rewards button click. Opening flyout");
            
            // With the rewards client disabled in settings, a click does nothing at all, not even
            // logging.
            if (Config.SettingsConfig.Instance.RewardsSettings.EnableBingRewardsClient)
            {
                // The button's top-left corner in root coordinates positions any dialog popup.
                // Only X is used.
                GeneralTransform transform = ((UIElement)this.button).TransformToVisual(PlatformApplicationBase.Current.RootVisual);
                Point buttonTopLeft = transform.Transform(new Point(0, 0));

                if (App.BingRewardsClientWrapper == null)
                {
                    //Failed to create the client. Show BRCClientError and return
                    Microsoft.Msn.Msntb.Logging.Current.AddButtonClick(this.ButtonData.Config.ButtonCode, this.ButtonData.ButtonPosition, false, App.ResourceMgr, App.AppVersion);
                    // The click is logged and flushed only on the missing-wrapper path. The other
                    // paths below don't log it.
                    Microsoft.Msn.Msntb.Logging.Current.SeaportFlush();

                    Page.CreateDialogPopup((int)buttonTopLeft.X, DialogStatusCodes.BRCClientError);
                    return;
                }

                // Any exception from the wrapper calls or from opening the flyout is only traced,
                // and no dialog or flyout is shown for it.
                try
                {
                    ClientState clientState = App.BingRewardsClientWrapper.GetBingRewardsClientState();
                    DialogStatusCodes statusCode = ProcessBingRewardsClientState(clientState);

                    // A non-null code means the state blocks the flyout. For example, Killed shows
                    // the BRCKilled dialog instead.
                    if (statusCode != null)
                    {
                        Page.CreateDialogPopup((int)buttonTopLeft.X, statusCode);
                    }
                    else
                    {
                        // Parameters handed to the flyout: the state name, the account XML and
                        // initial tab from one wrapper call, promotions, alerts, and button
                        // identity and timing.
                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add("State", clientState.ToString());

                        string accountInfo;
                        string initialTab;
                        App.BingRewardsClientWrapper.GetBingRewardsClientAccountInfo(out accountInfo, out initialTab);
                        parameters.Add("AccountInfo", accountInfo);
                        parameters.Add("InitialTab", initialTab);
                        parameters.Add("Promotions", App.BingRewardsClientWrapper.GetBingRewardsClientPromotions());
                        parameters.Add("Alerts", App.BingRewardsClientWrapper.GetBingRewardsClientAlerts());

                        parameters["ButtonConfigId"] = this.ButtonData.Config.Id;
                        parameters["ButtonPosition"] = this.ButtonData.ButtonPosition.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // The round-trip "o" format of a local time includes its UTC offset, so
                        // the click time is unambiguous.
                        parameters["ButtonClickTime"] = System.DateTime.Now.ToString("o", System.Globalization.CultureInfo.InvariantCulture);

                        this.OpenFlyout("StandardFlyout", 580, 290, new Size(780.0, 290.0), parameters);

                        // Only in the SuspendedAfterFTUI state does opening the flyout report an
                        // interaction back to the client.
                        if (clientState == ClientState.SuspendedAfterFTUI)
                        {
                            App.BingRewardsClientWrapper.ProcessInteraction("rewards.invite.v1", "FlyoutShown");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracing.Instance.LogTrace("TraceError", "Obsidian App", "Error when adding data: " + ex.Message);
                }
            }
        }

        //------------------------------------------------
        //
        //  Private methods
        //
        //------------------------------------------------
        //
        private static DialogStatusCodes ProcessBingRewardsClientState(ClientState state)
        {
            // Null is the default and means "open the flyout". NotEnabled, Normal, both Suspended
            // states and any unlisted value keep it.
            DialogStatusCodes status = null;
            switch (state)
            {
                // Error and SoftRebootRequired share the same error dialog.
                case ClientState.Error:
                case ClientState.SoftRebootRequired:
                    status = DialogStatusCodes.BRCClientError;
                    break;
                case ClientState.Unknown:
                    status = DialogStatusCodes.BRCStateUnknown;
                    break;
                case ClientState.Initializing:
                    status = DialogStatusCodes.BRCInitializing;
                    break;
                case ClientState.NotEnabled:
                    break;
                case ClientState.TOURequired:
                    status = DialogStatusCodes.BRCTOUChanged;
                    break;
                case ClientState.Normal:
                    break;
                case ClientState.RODElapsed:
                    status = DialogStatusCodes.BRCRODElapsed;
                    break;
                case ClientState.Killed:
                    status = DialogStatusCodes.BRCKilled;
                    break;
                case ClientState.SuspendedOutOfMarket:
                    break;
                case ClientState.SuspendedAfterFTUI:
                    break;
                default:
                    break;
            }

            return status;
        }

        private void UpdateOverflowState()
        {
            string rewardsTicketCountStr;
            // The title changes only when the state dictionary exists and holds the key. The
            // stored string is shown as is, without the non-negative check that TicketCount
            // applies.
            if (this.ButtonData.ButtonState != null && this.ButtonData.ButtonState.TryGetValue("RewardsTicketCountKey", out rewardsTicketCountStr))
            {
                this.buttonTitle.Text = rewardsTicketCountStr;
            }
        }

        private bool SetTicketCount(ClientState state)
        {
            bool result = false;

            // Only these three states carry a count. Any other state returns false, so callers can
            // fall back to the plain title.
            if (state == ClientState.TOURequired || state == ClientState.RODElapsed || state == ClientState.Normal)
            {
                long points = App.BingRewardsClientWrapper.GetTicketCount();
                // A negative count from the client also returns false and leaves the title
                // unchanged.
                if (points >= 0)
                {
                    this.TicketCount = points;
                    result = true;
                }
            }

            return result;
        }

        private void PointsRecievedHandler(object source, RewardsPointEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", "PaneButtonRewards.cs", e.RewardsPoints.ToString(System.Globalization.CultureInfo.CurrentCulture) + "points recieved.");
            // Assigned without checking the client state. A negative value is still dropped by the
            // setter.
            this.TicketCount = e.RewardsPoints;
        }

        private void VisualStateChangedHandler(object source, RewardsEventArgs e)
        {
            this.SetVisualState();
        }

        private void ClientStateChangedHandler(object source, RewardsEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.EventData))
            {
                // The state name is parsed case-insensitively. For example, "normal" matches
                // ClientState.Normal.
                ClientState state = (ClientState)Enum.Parse(typeof(ClientState), e.EventData, true);
                if (!this.SetTicketCount(state))
                {
                    // Falls back to the configured title when the state has no count, for example
                    // while Initializing.
                    this.buttonTitle.Text = this.ButtonData.Config.Title;
                }
            }
        }

        private void RewardsInteraction(string param)
        {
            if (!string.IsNullOrEmpty(param))
            {
                // The parameter is "type" or "type:tag". For example,
                // "rewards.invite.v1:FlyoutShown" gives type "rewards.invite.v1" and tag
                // "FlyoutShown". A bare type gets an empty tag, and text after a second colon is
                // dropped.
                string[] paramArray = param.Split(':');
                string type = paramArray[0];
                string tag = string.Empty;
                if (paramArray.Length > 1)
                {
                    tag = paramArray[1];
                }
                App.BingRewardsClientWrapper.ProcessInteraction(type, tag);
            }
        }

        private void SetVisualState()
        {
            bool animate = false;
            string highlightStr = null;
            // Reads a string flag from the shared registry. If it is missing or isn't "true" or
            // "false" in any letter case, TryParse leaves animate false and the gleam stops.
            PlatformApplicationBase.NativeHost.SharedRegistry.GetStringValue("Obsidian\\BingRewards", "Highlighted", out highlightStr);
            bool.TryParse(highlightStr, out animate);
            Tracing.Instance.LogTrace("TraceInfo", "PaneButtonRewards.cs", "visual state changed to " + animate.ToString());

            if (animate)
            {
                this.StartStateButtonGleam(this.New);
            }
            else
            {
                this.StopButtonGleam();
            }
        }
    }
}
