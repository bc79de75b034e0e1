/*
 * Builds and hosts the toolbar's button strip: on construction it records a first-run flag,
 * creates the overflow [More] button, builds one pane button per configured entry, shows the
 * enabled ones in sorted order inside channelPanel, and subscribes to toolbar-wide events. The
 * static currentPage and allButtons fields are shared with static helpers and mouse handlers, so
 * they refer to the most recently constructed Page and the most recent CreateAllButtons call. A
 * drag starts when the pointer leaves a button while its left mouse button is held. The [More]
 * button opens an overflow flyout that carries badge counts for the hidden buttons. Dispose
 * unhooks the button mouse handlers and several event subscriptions and revokes the drag-drop
 * bridge.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.Msntb.WindowsLive;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.Msntb.AutoFill;
using Microsoft.Msn.Msntb.Private;
using Microsoft.Msn.Msntb.ObsidianCommon.WindowsLive;

namespace Microsoft.Msn.Msntb
{
    [ScriptableType]
    public partial class Page : UserControl,IDisposable
    {
        /// <summary>
        /// Set by every constructor call; the static mouse handlers read and write pressed-button
        /// state through it.
        /// </summary>
        private static Page currentPage;
        /// <summary>
        /// Replaced wholesale by each CreateAllButtons call; GetButtonInstance, OpenOverflowFlyout
        /// and Dispose walk this list.
        /// </summary>
        private static List<PaneButtonStandard> allButtons;

        /// <summary>
        /// Id of a button shown in a special pressed state; it survives reads only for 250 ms after
        /// depressedButtonReleaseTimestamp, see CurrentDepressedButtonId.
        /// </summary>
        private string currentDepressedButtonId;
        /// <summary>
        /// Holds the time a channel flyout closed, or DateTime.MinValue after the setter runs or
        /// after the clock moves backwards.
        /// </summary>
        private DateTime depressedButtonReleaseTimestamp;
        private PaneButtonStandard more;
        private IDragDropBridge dragDropBridge;
        /// <summary>
        /// Guards OpenOverflowFlyout against reopening; ResetMoreButtonState clears it when the
        /// overflow flyout closes or a button is chosen from it.
        /// </summary>
        private bool overflowFlyoutIsOpen;
        /// <summary>
        /// Button that received the last left-button press and has not yet seen button-up or
        /// started a drag.
        /// </summary>
        private PaneButtonStandard currentPressedButton;

        /// <summary>
        /// Order matters: InitializeComponent creates channelPanel, and currentPage must be set
        /// before Initialize wires buttons whose static handlers dereference it.
        /// </summary>
        internal Page()
        {
            this.InitializeComponent();
            currentPage = this;
            Initialize();
        }

        internal static Page CurrentPage
        {
            get { return Page.currentPage; }
        }

        internal static List<PaneButtonStandard> AllButtons
        {
            get { return allButtons; }
        }

        /// <summary>
        /// Current displayed button special state value.
        /// </summary>
        internal string CurrentDepressedButtonId
        {
            // A stored id survives reads only within a short window after a channel flyout closes.
            // The setter resets the timestamp to MinValue, so a read before any close event sees
            // an elapsed time far above 250 ms and returns null. Example: the id is set, a flyout
            // closes at T and ChildChannelFlyoutClosed stores T; a read at T+100 ms returns the
            // id, a read at T+300 ms clears it and returns null.
            get
            {
                // If the timeout has elapsed, reset the button to normal
                DateTime now = DateTime.Now;
                // A negative comparison means the stored close time lies in the future relative to
                // now.
                if (now.CompareTo(depressedButtonReleaseTimestamp) < 0)
                {
                    // The clock has been set back to a previous time. Set the timestamp and
                    // current depressed button to the minimum value.
                    currentDepressedButtonId = null;
                    depressedButtonReleaseTimestamp = DateTime.MinValue;
                }
                else if (DateTime.Now.Subtract(depressedButtonReleaseTimestamp).TotalMilliseconds > 250)
                {
                    // The flyout close event, which set the timestamp, was received so long ago
                    // that the current depressed button is reset.
                    currentDepressedButtonId = null;
                }
                return currentDepressedButtonId;
            }
            set
            {
                // Set current depressed button and timestamp
                depressedButtonReleaseTimestamp = DateTime.MinValue;
                currentDepressedButtonId = value;
            }
        }

        internal IDragDropBridge DragDropBridge
        {
            get { return dragDropBridge; }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new PageAutomationPeer(this);
        }

        [ScriptableMember]
        public List<string> OverflowButtonList()
        {
            return this.channelPanel.OverflowButtons;
        }

        /// <summary>
        /// Disposes the [More] button, then the messenger handler except on Windows XP, where it is
        /// never initialized. Each button loses its three mouse handlers before it is disposed, and
        /// the overflow, channel-update and other-flyout-closed subscriptions are removed.
        /// </summary>
        public void Dispose()
        {
            this.more.Dispose();
            if (!ObsidianHelper.IsWinXP())
            {
                MessengerStateHandler.Instance.Dispose();
            }

            foreach (PaneButtonStandard button in allButtons)
            {
                button.MouseLeftButtonDown -= Button_MouseLeftButtonDown;
                button.MouseLeave -= Button_MouseLeave;
                button.MouseLeftButtonUp -= Button_MouseLeftButtonUp;
                button.Dispose();
            }

            ToolbarEvents.Instance.OpenFlyoutFromOverflow -= OpenFlyoutFromOverflow;
            ToolbarEvents.Instance.ChannelButtonsUpdated -= RefreshChannelButtons;
            ToolbarEvents.Instance.ChildOtherFlyoutClosed -= NonChannelFlyoutClosed;
            DragDrop.RevokeDragDropBridge();
            this.dragDropBridge = null;
        }

        /// <summary>
        /// Linear search by config id; returns the first match, or null when no button has that id.
        /// </summary>
        private static PaneButtonStandard GetButtonInstance(string id)
        {
            PaneButtonStandard buttonToFind = null;

            foreach (PaneButtonStandard button in allButtons)
            {
                if (id == button.ButtonConfig.Id)
                {
                    buttonToFind = button;
                    break;
                }
            }

            return buttonToFind;
        }

        /// <summary>
        /// Maps a config type to a concrete pane button. Returns null for a null buttonData, for
        /// ShareMsgr and Messenger on Windows XP, for a ToolsButton whose category is not AutoFill,
        /// and for unlisted types. The position is written to buttonData even when no button is
        /// produced.
        /// </summary>
        private static PaneButtonStandard CreateOneButton(ButtonData buttonData, int position)
        {
            PaneButtonStandard newButton = null;

            if (buttonData != null)
            {
                buttonData.ButtonPosition = position;

                switch (buttonData.Config.Type)
                {
                    case ButtonConfigType.MSNChannel:
                        newButton = new PaneButtonChannel(buttonData);
                        break;

                    case ButtonConfigType.Stocks:
                        newButton = new PaneButtonStocks(buttonData);
                        break;

                    case ButtonConfigType.Weather:
                        newButton = new PaneButtonWeather(buttonData);
                        break;

                    case ButtonConfigType.Rewards:
                        newButton = new PaneButtonRewards(buttonData);
                        break;

                    case ButtonConfigType.WindowsLiveCommon:
                        {
                            switch (buttonData.Config.Id)
                            {
                                case "Hotmail":
                                    newButton = new PaneButtonHotmail(buttonData);
                                    break;
                                case "ShareMsgr":
                                    if (!ObsidianHelper.IsWinXP())
                                    {
                                        newButton = new PaneButtonWLCommon(buttonData);
                                    }
                                    break;
                                case "Messenger":
                                    if (!ObsidianHelper.IsWinXP())
                                    {
                                        newButton = new PaneButtonWLCommon(buttonData);
                                        // The Messenger button is also registered with the
                                        // messenger state handler, which later supplies the online
                                        // contact count read by OpenOverflowFlyout.
                                        MessengerStateHandler.Instance.MessengerButton = newButton as PaneButtonWLCommon;
                                    }
                                    break;
                                default:
                                    newButton = new PaneButtonWLCommon(buttonData);
                                    break;
                            }
                            break;
                        }

                    case ButtonConfigType.ToolsButton:
                        var toolsButtonConfig = buttonData.Config as ToolsButtonConfig;

                        switch (toolsButtonConfig.Category)
                        {
                            case "AutoFill":
                                newButton = new PaneButtonAutoFill(buttonData);
                                break;
                        }
                        break;
                    case ButtonConfigType.PrivateBrowse:
                        newButton = new PaneButtonPrivate(buttonData);
                        break;
                    default:
                        break;
                }

                // Only toolbar-hosted buttons take part in press-and-leave dragging; buttons
                // created for other containers get no mouse handlers.
                if (newButton != null && buttonData.Container == ButtonData.ButtonContainer.Toolbar)
                {
                    newButton.MouseLeftButtonDown += Button_MouseLeftButtonDown;
                    newButton.MouseLeave += Button_MouseLeave;
                    newButton.MouseLeftButtonUp += Button_MouseLeftButtonUp;
                }
            }

            return newButton;
        }

        /// <summary>
        /// Create all the buttons.
        /// </summary>
        internal static List<PaneButtonStandard> CreateAllButtons(ButtonData.ButtonContainer container)
        {
            // A fresh list replaces the shared static one, so buttons from an earlier call are no
            // longer reachable through AllButtons.
            allButtons = new List<PaneButtonStandard>();

            // Positions are 1-based and advance only when a button is actually created, so skipped
            // configs leave no gaps: on Windows XP, configs [Hotmail, Messenger, Weather] give
            // Hotmail position 1 and Weather position 2.
            int buttonPosition = 1;
            foreach (ButtonConfigBase buttonConfig in SettingsConfig.Instance.ButtonList)
            {
                ButtonData buttonData = new ButtonData
                {
                    Config = buttonConfig,
                    Container = container
                };
                PaneButtonStandard standardButton = CreateOneButton(buttonData, buttonPosition);

                if (standardButton != null)
                {
                    buttonPosition++;
                    allButtons.Add(standardButton);
                }
            }
            return allButtons;
        }

        /// <summary>
        /// Checks the configured button dictionary, not allButtons, so an id counts as valid even
        /// when no button was created for it.
        /// </summary>
        internal static bool IsValidButtonID(string id)
        {
            return Config.SettingsConfig.Instance.Buttons.ContainsKey(id);
        }

        /// <summary>
        /// Opens the dialog flyout at x offsetX and y 36 with a 440 by 1 rectangle; dataMap carries
        /// the dialog key from the status code, an empty button id, position -1 and the click time
        /// in round-trip ("o") format.
        /// </summary>
        internal static void CreateDialogPopup(int offsetX, DialogStatusCodes errorCode)
        {
            Dictionary<string, string> dataMap = new Dictionary<string, string>();
            dataMap["DialogKey"] = DialogStatusCodes.DialogStatusCodeToString(errorCode);
            dataMap["ButtonConfigId"] = String.Empty;
            dataMap["ButtonClickTime"] = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
            dataMap["ButtonPosition"] = "-1";

            FlyoutMgr.Instance.OpenFlyout("DialogFlyout",
                                            dataMap,
                                            new System.Windows.Rect(offsetX, 36, 440, 1));
        }

        /// <summary>
        /// Same dataMap shape as CreateDialogPopup without a dialog key, opened as a 580 by 290
        /// flyout.
        /// </summary>
        internal static void CreateSIASInstallFlyout(int offsetX)
        {
            Dictionary<string, string> dataMap = new Dictionary<string, string>();
            dataMap["ButtonConfigId"] = String.Empty;
            dataMap["ButtonClickTime"] = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
            dataMap["ButtonPosition"] = "-1";

            FlyoutMgr.Instance.OpenFlyout("SIASFlyout",
                                            dataMap,
                                            new System.Windows.Rect(offsetX, 36, 580, 290));
        }

        /// <summary>
        /// Returns the persisted custom order from ButtonOverride\Order when present, otherwise the
        /// ids in configuration order.
        /// </summary>
        internal static List<string> GetSortedButtonList()
        {
            List<string> buttonList = App.Storage.GetMultiStringValue("ButtonOverride", "Order", true);

            if (null == buttonList)
            {
                buttonList = new List<string>();
                foreach (ButtonConfigBase buttonConfig in SettingsConfig.Instance.ButtonList)
                {
                    buttonList.Add(buttonConfig.Id);
                }
            }

            return buttonList;
        }

        /// <summary>
        /// Method that opens the overflow flyout
        /// </summary>
        internal void OpenOverflowFlyout()
        {
            // The flag is set before any other work, so a second click while the flyout is open
            // does nothing.
            if (!overflowFlyoutIsOpen)
            {
                overflowFlyoutIsOpen = true;

                VisualStateManager.GoToState(this.more.button, "PressSelected", false);
                // The [More] button's top-left corner in root coordinates, divided by the
                // horizontal DPI scale, gives the flyout's x offset; y is fixed at 36, the same
                // height given to the [More] button.
                GeneralTransform trans = this.more.button.TransformToVisual(PlatformApplicationBase.Current.RootVisual);
                Point p = trans.Transform(new Point(0, 0));
                int offsetX = (int)(p.X / PlatformApplicationBase.Current.DpiXscale);
                int offsetY = 36;

                Dictionary<string, string> dataMap = new Dictionary<string, string>();
                dataMap["FlyoutType"] = "OverflowFlyout";

                List<string> overflowButtons = this.channelPanel.OverflowButtons;
                // Nothing is shown when no buttons overflow or the first entry is the [More]
                // button itself; resetting clears the flag set above so a later click can try
                // again.
                if ((overflowButtons.Count == 0) || (string.Equals(overflowButtons[0], "OverFlowMore")))
                {
                    ResetMoreButtonState();
                    return;
                }
                else
                {
                    dataMap["TotalOverflowButtonsKey"] = overflowButtons.Count.ToString(CultureInfo.InvariantCulture);
                }

                // Badge values are collected only for the ids below; the Hotmail and Messenger
                // counts need a signed-in user and are left out of dataMap when unavailable.
                bool isSignedIn = App.CurrentInstance.IsSignedIn();

                foreach (PaneButtonStandard button in Page.AllButtons)
                {
                    switch (button.ButtonConfig.Id)
                    {
                        case "Hotmail":
                            if (isSignedIn)
                            {
                                var wlMailContent = WLMailHelper.Instance.GetWLMailContent();
                                if (wlMailContent == null)
                                {
                                    // Continue moves on to the next button, which here has the
                                    // same effect as break.
                                    continue;
                                }
                                dataMap["UnreadMailCountStateKey"] = wlMailContent.UnreadEmails.ToString(CultureInfo.InvariantCulture);
                            }
                            break;

                        case "Messenger":
                            if(isSignedIn)
                            {
                                int? onlineCount = MessengerStateHandler.Instance.OnlineCount;

                                if(onlineCount.HasValue)
                                {
                                    dataMap["OnlineContactCountStateKey"] = MessengerStateHandler.Instance.OnlineCount.Value.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            break;

                        case "AutoFill":
                            dataMap["AutofillOverflowTooltip"] = button.Tooltip;
                            break;

                        case "Rewards":
                            PaneButtonRewards rewards = button as PaneButtonRewards;
                            if (rewards != null)
                            {
                                if (rewards.TicketCount != null)
                                {
                                    dataMap["RewardsTicketCountKey"] = rewards.TicketCount.Value.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Opened as a 105 by 290 rectangle at the [More] button's x position.
                FlyoutMgr.Instance.OpenFlyout("OverflowFlyout",
                                              dataMap,
                                              new System.Windows.Rect(offsetX, offsetY, 105, 290));
            }
        }

        /// <summary>
        /// Records the pressed button so Button_MouseLeave can tell a drag (leaving while pressed)
        /// from a plain hover.
        /// </summary>
        private static void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            currentPage.currentPressedButton = sender as PaneButtonStandard;
        }

        /// <summary>
        /// Starts a drag only when the pointer leaves the same button that received the press. The
        /// drag image is captured at the button's root position, with its size multiplied by the
        /// DPI scales, and listeners are told the drag started. DrgData holds the id only for the
        /// span of the BeginDragDrop call. Clearing currentPressedButton afterwards prevents a
        /// second drag from the same press.
        /// </summary>
        private static void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            var button = currentPage.currentPressedButton;
            if (button != null && sender == (object)button)
            {
                DragButton dragButton = button.button;
                GeneralTransform trans = dragButton.TransformToVisual(PlatformApplicationBase.Current.RootVisual);
                Point p = trans.Transform(new Point(0, 0));
                System.Windows.Size paneSize = new System.Windows.Size(dragButton.ActualWidth * PlatformApplicationBase.Current.DpiXscale,
                                              dragButton.ActualHeight * PlatformApplicationBase.Current.DpiYscale);

                DragDrop.CaptureDragImage((int)p.X, (int)p.Y, (int)paneSize.Width, (int)paneSize.Height);
                ToolbarEvents.Instance.FireDragDropStarted(button.ButtonConfig.Id);

                dragButton.DrgData = button.ButtonConfig.Id;
                DragDrop.BeginDragDrop(button.ButtonConfig.Id);
                dragButton.DrgData = null;
                currentPage.currentPressedButton = null;
            }
        }

        /// <summary>
        /// Releasing the mouse button ends the press, so a later leave does not start a drag.
        /// </summary>
        private static void Button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            currentPage.currentPressedButton = null;
        }

        /// <summary>
        /// Stamps the release time that opens the 250 ms window read by CurrentDepressedButtonId.
        /// </summary>
        private void ChildChannelFlyoutClosed(string obj)
        {
            // Record the time the flyout was closed
            depressedButtonReleaseTimestamp = DateTime.Now;
        }

        /// <summary>
        /// Initialize the toolbar.
        /// </summary>
        private void Initialize()
        {
            // Transition 1st-run files.
            double? migrateButtonOrderNotDone = App.Storage.GetDoubleValue("Settings\\FirstRun", "ButtonCustomization", true);
            // A missing value counts as 0, meaning not done; the flag is then stored as 1, so
            // later runs find it set.
            bool migrationDone = Convert.ToBoolean(migrateButtonOrderNotDone ?? 0);
            if (!migrationDone)
            {
                App.Storage.SetDoubleValue("Settings\\FirstRun", "ButtonCustomization", 1, true);
            }


            // Create [More] button
            var moreButtonConfig = new ButtonConfigBase("OverFlowMore", "paneOverflowMoreIcon.png", App.ResourceMgr, App.SystemInformation);
            // The [More] button is built directly rather than through CreateOneButton, so it gets
            // no drag handlers; its click opens the overflow flyout.
            ButtonData buttonData = new ButtonData()
            {
                Config = moreButtonConfig
            };
            this.more = new PaneButtonStandard(buttonData, 24);
            this.more.ButtonClickHandler = MoreClick;
            this.more.IsEnabled = true;
            this.more.Height = 36;
            this.more.Visibility = Visibility.Visible;
            this.more.Tooltip = AppStrings.Instance.GetString("OverFlowMore");
            AutomationProperties.SetName(this.more.button, this.more.Tooltip);
            // channelPanel holds the overflow button and reports the ids of buttons that do not
            // fit through OverflowButtons.
            this.channelPanel.Overflow = this.more;

            // Creates the shared button list first, then shows the enabled ones in sorted order.
            CreateAllButtons(ButtonData.ButtonContainer.Toolbar);
            InitializeChannelButtons();
            if (!ObsidianHelper.IsWinXP())
            {
                // Messenger state setup is queued on the dispatcher rather than run inline, and is
                // skipped on Windows XP, like the Messenger buttons.
                App.Dispatcher.BeginInvoke(new Action(MessengerStateHandler.Instance.Initialize));
            }
            this.dragDropBridge = new PageDragDrop(channelPanel, PlatformApplicationBase.Current.DpiXscale, PlatformApplicationBase.Current.DpiYscale);

            ToolbarEvents.Instance.ChannelButtonsUpdated += RefreshChannelButtons;
            ToolbarEvents.Instance.OpenFlyoutFromOverflow += OpenFlyoutFromOverflow;
            ToolbarEvents.Instance.ChildOtherFlyoutClosed += NonChannelFlyoutClosed;
            ToolbarEvents.Instance.ChildChannelFlyoutClosed += ChildChannelFlyoutClosed;
            ToolbarEvents.Instance.SendExeLaunchPing += SendExeLaunchPing;
        }

        /// <summary>
        /// Sends the usage ping of a launched program (a GET whose response is not read).
        /// </summary>
        private static void SendExeLaunchPing(string url)
        {
            DownloadManager.Instance.DownloadContentOnDemand(new DownloadRequest(new Uri(url), DownloadType.Ordinary, delegate { }, App.Dispatcher, (EtwTrace)null));
        }

        private void RootVisual_Loaded(object sender, RoutedEventArgs e)
        {
            App.BingRewardsClientWrapper.InputIdle();
        }

        /// <summary>
        /// Refreshes the buttons shown on the toolbar.
        /// </summary>
        private void RefreshChannelButtons()
        {
            // Same sequence as InitializeChannelButtons without the Rewards client setup; it runs
            // whenever ChannelButtonsUpdated fires.
            List<PaneButtonStandard> paneList = TlbDragDrop.GetEnabledButtons();
            TlbDragDrop.SortEnabledButtons(paneList);
            UpdateDisplayedButtons(paneList);
        }

        /// <summary>
        /// Only the overflow flyout's close matters here; it returns the [More] button to its
        /// normal look and clears the open flag.
        /// </summary>
        private void NonChannelFlyoutClosed(string obj)
        {
            if ("OverflowFlyout" == obj)
            {
                ResetMoreButtonState();
            }
        }

        /// <summary>
        /// Resets the more button to be unowned and unglitzed.
        /// </summary>
        private void ResetMoreButtonState()
        {
            this.overflowFlyoutIsOpen = false;
            if (this.more != null)
            {
                VisualStateManager.GoToState(this.more.button, "Unhighlighted", false);
            }
        }

        private void MoreClick(object sender, RoutedEventArgs e)
        {
            OpenOverflowFlyout();
        }

        /// <summary>
        /// Rebuilds the panel children from scratch. Positions are renumbered from 1 and TabIndex
        /// from 0, so three buttons get positions 1, 2, 3 and tab indexes 0, 1, 2. The one-shot
        /// LayoutUpdated handler is attached first, so the overflow count is reported after the
        /// panel lays out the new children.
        /// </summary>
        private void UpdateDisplayedButtons(List<PaneButtonStandard> enabledButtons)
        {
            this.channelPanel.LayoutUpdated += ChannelPanel_LayoutUpdated;
            this.channelPanel.Children.Clear();
            int maxCount = 1;
            for (int i = 0; i < enabledButtons.Count; i++)
            {
                // The ButtonPosition of the button changes over time. Update the configuration's
                // idea of the current button position.
                enabledButtons[i].ButtonData.ButtonPosition = maxCount++;

                // Update the visual tree ordering so that the buttons automatic tab order matches
                // that of the intended visual display.
                enabledButtons[i].TabIndex = i;
                this.channelPanel.Children.Add(enabledButtons[i]);
            }
        }

        /// <summary>
        /// Detaches itself, so the overflow count is broadcast once per rebuild rather than on
        /// every layout pass.
        /// </summary>
        private void ChannelPanel_LayoutUpdated(object sender, EventArgs e)
        {
            this.channelPanel.LayoutUpdated -= this.ChannelPanel_LayoutUpdated;
            ToolbarEvents.Instance.FireChildChannelButtonsUpdated(this.channelPanel.OverflowButtons.Count);
        }

        /// <summary>
        /// Initializes the channel buttons on the toolbar.
        /// </summary>
        private void InitializeChannelButtons()
        {
            List<PaneButtonStandard> paneList = TlbDragDrop.GetEnabledButtons();
            TlbDragDrop.SortEnabledButtons(paneList);
            UpdateDisplayedButtons(paneList);
            CreateBingRewardsClientWrapper(paneList);
        }

        /// <summary>
        /// Finds the Rewards button's 1-based position, or 0 when it is not among the enabled
        /// buttons, and passes that to App.CreateBingRewardsClientWrapper. Because positions start
        /// at 1, position &gt;= 1 means the loop broke early, so iButton still indexes the Rewards
        /// button, whose state is then refreshed.
        /// </summary>
        private void CreateBingRewardsClientWrapper(List<PaneButtonStandard> enabledButtons)
        {
            int position = 0;
            int iButton;

            for (iButton = 0; iButton < enabledButtons.Count; iButton++)
            {
                if (string.Equals(enabledButtons[iButton].ButtonData.Config.Id, "Rewards"))
                {
                    position = enabledButtons[iButton].ButtonData.ButtonPosition;
                    break;
                }
            }

            if (App.CreateBingRewardsClientWrapper(position))
            {
                ((UserControl)PlatformApplicationBase.Current.RootVisual).Loaded += RootVisual_Loaded;

                if (position >= 1)
                {
                    (enabledButtons[iButton] as PaneButtonRewards).UpdateState();
                }
            }
        }

        /// <summary>
        /// Clears the overflow state, then replays a normal click on the chosen button, so it acts
        /// as if clicked on the toolbar; an empty id only resets the [More] button.
        /// </summary>
        private void OpenFlyoutFromOverflow(string buttonId)
        {
            ResetMoreButtonState();
            if (!string.IsNullOrEmpty(buttonId))
            {
                PaneButtonStandard button = GetButtonInstance(buttonId);
                button.Button_Click(button.button, new RoutedEventArgs());
            }
        }
    }
}
