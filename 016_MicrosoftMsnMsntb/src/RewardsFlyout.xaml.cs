/*
 * Builds the rewards flyout from a toolbar button's state dictionary. The constructor reads the
 * client state, the account, promotion and alert XML and the initial tab. It then wires the close
 * handlers, fills the header and starts the loading animation, and queues PopulateContent and
 * PopulateFooter on the dispatcher. Active members get the account tabs, plus an alert if the
 * alert XML yields one; other states get the offer gallery. Every link button routes to
 * BtnLink_Click, which navigates to the configured link and then closes. ClosePopUp does its work
 * only on the first call: it unhooks handlers, disposes the window and notifies the toolbar.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Msn.BRManagedExtension;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using System.Windows.Automation;
using Microsoft.Msn.Msntb.Rewards;
using System.Windows.Interop;
using System.Xml.Linq;

namespace Microsoft.Msn.Msntb
{
    public partial class RewardsFlyout : UserControl
    {
        /// <summary>
        /// This is created with the flyout and becomes the window content in the constructor. The
        /// header, body and status area are all set on it.
        /// </summary>
        private StandardFlyout flyoutContent = new StandardFlyout();
        /// <summary>
        /// This is set by the first ClosePopUp call, so later calls from deactivation, window
        /// close, link clicks or control destruction do nothing.
        /// </summary>
        private bool flyoutDeactivated = false;
        /// <summary>
        /// This is created by InitValuePropContent and stays null for Active members; ClosePopUp
        /// and BtnLink_Click check it for null.
        /// </summary>
        private ValuePropContent valuePropContent;
        /// <summary>
        /// This stays null until the queued PopulateFooter runs.
        /// </summary>
        private RewardsFooter footer;
        /// <summary>
        /// This is null when the button's config is of another type, and then the constructor skips
        /// all setup after InitializeComponent.
        /// </summary>
        private Config.RewardsButtonConfig buttonConfig = null;

        /// <summary>
        /// This keeps the enum default unless the state dictionary has a "State" entry. It chooses
        /// the body content, the footer layout and the header link.
        /// </summary>
        private Microsoft.Msn.BRManagedExtension.ClientState state;
        private string xmlAccountInfo;
        private string xmlPromotions;
        private string xmlAlerts;
        /// <summary>
        /// This is passed to RewardsTabsContent.InitControls and stays 0 when the entry is missing
        /// or not an integer.
        /// </summary>
        private int initialTab = 0;

        /// <summary>
        /// This is created on the first InitTabs call, so only Active members have it.
        /// </summary>
        private RewardsTabsContent rewardsTabsContent;

        /// <summary>
        /// This is created with every flyout, but SetAlert adds it to the window only when Init
        /// gives it a non-empty CommunicationID.
        /// </summary>
        RewardsPromotionItem alertItem = new RewardsPromotionItem();

        internal RewardsFlyout(ButtonData buttonData)
        {
            // The using block ends the trace when the constructor returns, so the measured span
            // does not include the content and footer queued below.
            using (Tracing.Instance.BeginTrace("TracePerformance", "RewardsFlyout.xaml.cs", "Constructing Rewards Flyout completed"))
            {
                InitializeComponent();

                // The "as" cast yields null for any other config type; every subscription below is
                // inside this if, so ClosePopUp can only run when buttonConfig is set.
                buttonConfig = buttonData.Config as Microsoft.Msn.Msntb.Config.RewardsButtonConfig;
                if (buttonConfig != null)
                {
                    // These entries join the log buffer that ClosePopUp flushes with SeaportFlush.
                    Logging.Current.SeaportAppend("bt", buttonData.Config.ButtonCode, App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportAppend("bp", buttonData.ButtonPosition.ToString(CultureInfo.InvariantCulture), App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportAppend("el", "rfc", App.ResourceMgr, App.AppVersion);

                    // Without a "State" entry, state keeps the enum default and the other entries
                    // are not read. Enum.Parse ignores case but throws on an unknown name; an empty
                    // or non-numeric InitialTab (no account info from the client) gives tab 0.
                    if (buttonData.ButtonState.ContainsKey("State"))
                    {
                        state = (BRManagedExtension.ClientState)Enum.Parse(typeof(BRManagedExtension.ClientState), buttonData.ButtonState["State"], true);

                        if (buttonData.ButtonState.ContainsKey("AccountInfo"))
                            xmlAccountInfo = buttonData.ButtonState["AccountInfo"];
                        if (buttonData.ButtonState.ContainsKey("Promotions"))
                            xmlPromotions = buttonData.ButtonState["Promotions"];
                        if (buttonData.ButtonState.ContainsKey("InitialTab"))
                            int.TryParse(buttonData.ButtonState["InitialTab"], NumberStyles.Integer, CultureInfo.InvariantCulture, out initialTab);
                        if (buttonData.ButtonState.ContainsKey("Alerts"))
                            xmlAlerts = buttonData.ButtonState["Alerts"];
                    }

                    // window setup
                    flyoutWindow.WindowContent.Content = flyoutContent;
                    // Destroying the control and closing the window both end in ClosePopUp; its
                    // flag keeps the teardown to one run.
                    App.CurrentInstance.DestroyingControl += ClosePopUp;
                    flyoutWindow.Close += ClosePopUp;
                    // 290 is the base height; SetAlert adds the alert height to this same figure.
                    flyoutWindow.Height = 290;

                    //Hide vertical tab controll
                    flyoutContent.VerticalTabsVisibility = Visibility.Collapsed;
                    // Hide the vertical tabs header
                    flyoutContent.VerticalTabsHeaderGridVisibility = Visibility.Collapsed;

                    // hook MouseWheel event to stop the wheel from scrolling the page
                    WindowEvents.Instance.MouseWheel += new WindowEvents.MouseWheelHandler(MouseWheelEventHandler);

                    // The header is filled synchronously, so the title and icon show while the
                    // loading animation runs.
                    PopulateHeader();

                    // Show the loading screen, while we setup the content
                    flyoutWindow.LoadingAnimaion.StartAnimation();

                    // BeginInvoke lets the constructor return first. Both calls use the same
                    // priority, so they run in order: content, then footer. PopulateContent stops
                    // the loading animation.
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(PopulateContent);
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(PopulateFooter);

                    //flyout title area, when loaded
                    flyoutContent.TitleContainerControl.TitleButton.Loaded += TitleButton_Loaded;
                }
            }
        }

        /// <summary>
        /// This returns the flyout window, not this UserControl.
        /// </summary>
        internal UIElement RootVisual
        {
            get { return flyoutWindow; }
        }

        /// <summary>
        /// This navigates only when the sender is this exact element and no earlier call has
        /// handled the click. An empty link leaves handled false. For example, if btnFaq is
        /// clicked, the first three calls fail the identity check, the fourth reads "Faq",
        /// navigates and sets handled, and the calls after it do nothing.
        /// </summary>
        private static void SafeNavigate(object sender, UIElement element, string linkName, ref bool handled)
        {
            if (!handled && sender != null && sender == element)
            {
                string link = SettingsConfig.Instance.RewardsSettings.Links[linkName];
                if (!String.IsNullOrEmpty(link))
                {
                    ObsidianHelper.Navigate(link);
                    handled = true;
                }
            }
        }
        #region event handler
        /// <summary>
        /// The window deactivation handler is attached here instead of in the constructor.
        /// </summary>
        private void TitleButton_Loaded(object sender, RoutedEventArgs e)
        {
            //set event handler only after element is loaded
            WindowEvents.Instance.WindowDeactivated += new WindowEvents.WindowDeactivatedHandler(OnFlyoutWindowDeactivated);

            // The handler removes itself, so a later Loaded event cannot add a second deactivation
            // handler.
            flyoutContent.TitleContainerControl.TitleButton.Loaded -= TitleButton_Loaded;
        }

        /// <summary>
        /// Any deactivation of the window closes the flyout.
        /// </summary>
        private void OnFlyoutWindowDeactivated(object src, EventArgs e)
        {
            ClosePopUp();
        }

        /// <summary>
        /// This undoes every subscription made by the constructor, PopulateHeader, PopulateFooter,
        /// InitTabs and InitValuePropContent. It then disposes the window, flushes the log, raises
        /// the closed event with the button id and closes the opened flyout.
        /// </summary>
        private void ClosePopUp()
        {
            if (!flyoutDeactivated)
            {
                flyoutDeactivated = true;
                App.CurrentInstance.CloseTrace = Tracing.Instance.BeginTrace("TracePerformance", "RewardsFlyout.xaml.cs", "Close Rewards flyout");

                // release the footer events
                if (footer != null)
                {
                    footer.btnLearnMore.Click -= BtnLink_Click;
                    footer.btnRedemptionCenter.Click -= BtnLink_Click;
                    footer.btnMyAccount.Click -= BtnLink_Click;
                    footer.btnFaq.Click -= BtnLink_Click;
                    footer.btnTermsOfUse.Click -= BtnLink_Click;
                    footer.btnPrivacy.Click -= BtnLink_Click;
                }

                // release the ValuePropContent events
                if (valuePropContent != null)
                {
                    valuePropContent.btnSignUp.Click -= BtnLink_Click;
                    valuePropContent.btnMoreRewards.Click -= BtnLink_Click;
                    if (valuePropContent.rewardsGallery != null)
                    {
                        valuePropContent.rewardsGallery.Dispose();
                    }
                }

                // release the rewardsTabsContent events
                if (rewardsTabsContent != null)
                {
                    rewardsTabsContent.RewardsAccountContent.btnChooseReward.Click -= BtnLink_Click;
                }

                flyoutContent.TitleContainerControl.TitleClick -= HeaderTitleClick;
                flyoutContent.TitleContainerControl.IconClick -= HeaderTitleClick;
                flyoutWindow.CloseButton.MouseEnter -= this.CloseButton_MouseEnter;
                flyoutWindow.CloseButton.MouseLeave -= this.CloseButton_MouseLeave;

                // A new delegate for the same target and method compares equal to the one added,
                // so -= removes the original subscription.
                WindowEvents.Instance.WindowDeactivated -= new WindowEvents.WindowDeactivatedHandler(OnFlyoutWindowDeactivated);
                App.CurrentInstance.DestroyingControl -= ClosePopUp;
                flyoutWindow.Close -= ClosePopUp;
                WindowEvents.Instance.MouseWheel -= new WindowEvents.MouseWheelHandler(MouseWheelEventHandler);

                // The window is disposed before the toolbar is told the flyout has closed.
                flyoutWindow.Dispose();
                Logging.Current.SeaportFlush();
                ToolbarEvents.Instance.FireChildChannelFlyoutClosed(buttonConfig.Id);

                // close the opended flyout
                FlyoutMgr.CloseOpenedFlyout();
            }
        }

        #endregion
        #region header items

        /// <summary>
        /// The handlers attached here are removed again in ClosePopUp.
        /// </summary>
        private void PopulateHeader()
        {
            flyoutWindow.CloseButton.MouseEnter += this.CloseButton_MouseEnter;
            flyoutWindow.CloseButton.MouseLeave += this.CloseButton_MouseLeave;

            // The logo file name from settings is looked up under the "Images/" folder.
            flyoutContent.TitleContainerControl.IconImage = App.ResourceMgr.GetImageFile("Images/" + SettingsConfig.Instance.RewardsSettings.Logo);
            flyoutContent.TitleContainerControl.TitleText = SettingsConfig.Instance.RewardsSettings.FlyoutHeader;
           
            flyoutContent.TitleContainerControl.IconClick += HeaderTitleClick;
            flyoutContent.TitleContainerControl.TitleClick += HeaderTitleClick;

            // The collapse and close buttons get the same accessible name, and the title and icon
            // are both named after the title text.
            AutomationProperties.SetName(flyoutWindow.CollapseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
            AutomationProperties.SetName(flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
            AutomationProperties.SetName(flyoutContent.TitleContainerControl, flyoutContent.TitleContainerControl.TitleText);
            AutomationProperties.SetName(flyoutContent.TitleContainerControl.Icon, flyoutContent.TitleContainerControl.TitleText);
        }

        /// <summary>
        /// NotSignedUp users go to the SignUp link, and every other state goes to MyAccount. The
        /// flyout closes only when that link is non-empty.
        /// </summary>
        private void HeaderTitleClick(TitleContainer sender)
        {
            Logging.Current.SeaportAppend("el", "rlc", App.ResourceMgr, App.AppVersion);
            string s;
            if (state == BRManagedExtension.ClientState.NotSignedUp)
            {
                s = SettingsConfig.Instance.RewardsSettings.Links["SignUp"];
            }
            else
            {
                s = SettingsConfig.Instance.RewardsSettings.Links["MyAccount"];
            }

            if (!String.IsNullOrEmpty(s))
            {
                ObsidianHelper.Navigate(s);
                ClosePopUp();
            }
        }


        private void CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        private void CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(AppStrings.Instance.GetString("CloseButtonTooltip"));
        }
        #endregion

        #region footer items

        /// <summary>
        /// The footer is built once, and later calls only set it as the status content again.
        /// </summary>
        private void PopulateFooter()
        {
            if (footer == null)
            {
                footer = new RewardsFooter();

                footer.btnLearnMore.Click += BtnLink_Click;
                footer.btnRedemptionCenter.Click += BtnLink_Click;
                footer.btnMyAccount.Click += BtnLink_Click;
                footer.btnFaq.Click += BtnLink_Click;
                footer.btnPrivacy.Click += BtnLink_Click;
                footer.btnTermsOfUse.Click += BtnLink_Click;

                // Only Active members get the account links; for example, a NotSignedUp user sees
                // the bonus text and Learn More.
                footer.IsActive = (state == BRManagedExtension.ClientState.Active);
            }

            flyoutContent.SetStatusContent(footer);
        }

        /// <summary>
        /// Every click logs one entry, even if no link is found. The flyout closes only when a
        /// navigation happened, so a button with an empty link leaves it open.
        /// </summary>
        private void BtnLink_Click(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend("el", "rlc", App.ResourceMgr, App.AppVersion);

            // try all the clickable elements and navigate when associated
            bool handled = false;
            // Each section is checked for null because only the content built for the current
            // state exists.
            if (footer != null)
            {
                SafeNavigate(sender, footer.btnLearnMore, "LearnMore", ref handled);
                SafeNavigate(sender, footer.btnRedemptionCenter, "RedemptionCenter", ref handled);
                SafeNavigate(sender, footer.btnMyAccount, "MyAccount", ref handled);
                SafeNavigate(sender, footer.btnFaq, "Faq", ref handled);
                SafeNavigate(sender, footer.btnTermsOfUse, "TermsOfUse", ref handled);
                SafeNavigate(sender, footer.btnPrivacy, "Privacy", ref handled);
            }

            if (valuePropContent != null)
            {
                SafeNavigate(sender, valuePropContent.btnMoreRewards, "MoreRewards", ref handled);
                SafeNavigate(sender, valuePropContent.btnSignUp, "SignUp", ref handled);
            }

            if (rewardsTabsContent != null)
            {
                SafeNavigate(sender, rewardsTabsContent.RewardsAccountContent.btnChooseReward, "ChooseReward", ref handled);
            }
            if (handled)
            {
                ClosePopUp();
            }
                
        }
        #endregion

        /// <summary>
        /// Active members get the account and promotions tabs. Every other state the flyout opens
        /// in (not signed up, suspended) gets the value proposition.
        /// </summary>
        private void PopulateContent()
        {
            // Every state except Active falls to the default branch, which builds the offer
            // gallery.
            switch (state)
            {
                default:
                    InitValuePropContent();
                    break;
                case BRManagedExtension.ClientState.Active:
                    InitTabs();
                    break;
            }
            // The loading animation stops after either branch has set the flyout content.
            flyoutWindow.LoadingAnimaion.StopAnimation();
        }

        /// <summary>
        /// InitControls runs with the stored XML on every call, but the choose-reward handler is
        /// attached only when the content is first created.
        /// </summary>
        private void InitTabs()
        {
            if (rewardsTabsContent == null)
            {
                //Init the content on first loading
                rewardsTabsContent = new RewardsTabsContent();
                rewardsTabsContent.RewardsAccountContent.btnChooseReward.Click += BtnLink_Click;
            }
            
            rewardsTabsContent.InitControls(xmlAccountInfo, xmlPromotions, initialTab);
            flyoutContent.FlyoutContentControl.Content = rewardsTabsContent;

            // setup alert item
            SetAlert();
        }

        /// <summary>
        /// Adds one image control per configured offer, then attaches the sign-up and more-rewards
        /// handlers.
        /// </summary>
        private void InitValuePropContent()
        {
            if (valuePropContent == null)
            {
                valuePropContent = new ValuePropContent();
            }

            for (int index = 0; index < SettingsConfig.Instance.RewardsSettings.OfferList.Count; index++)
            {

                OfferConfig config = SettingsConfig.Instance.RewardsSettings.OfferList[index];
                // populate the rewards page
                OfferImageControl item = new OfferImageControl();
                item.offerImage.ImageSource = App.ResourceMgr.GetImageFile("Images/" + config.Image);

                // Every offer except the last gets a 4-pixel right margin; for example, with three
                // offers the first two get it.
                if (index + 1 < SettingsConfig.Instance.RewardsSettings.OfferList.Count)
                {
                    item.Margin = new Thickness(0, 0, 4, 0);
                }
                item.offerName.Text = config.Name;

                valuePropContent.rewardsGallery.AddOfferItem(item);
            }

            valuePropContent.btnSignUp.Click += BtnLink_Click;
            valuePropContent.btnMoreRewards.Click += BtnLink_Click;

            flyoutContent.FlyoutContentControl.Content = valuePropContent;
        }

        #region alerts
        /// <summary>
        /// Reads the first MessageGroup under the Alerts root of the alert XML and initializes
        /// alertItem from it. Empty XML is logged and returns early. Malformed XML is logged, and
        /// the method still reaches the CommunicationID check.
        /// </summary>
        private void SetAlert()
        {
            // if alert string is empty, log error
            if (string.IsNullOrEmpty(xmlAlerts))
            {
                Tracing.Instance.LogTrace("TraceError", "RewardsFlyout.xaml.cs", "Alert xml can't be empty!");
                return;
            }

            // try to get alert node from xml
            try
            {
                XDocument doc = XDocument.Parse(xmlAlerts);
                if (doc != null)
                {
                    XElement alertsNode = doc.Element("Alerts");
                    if (alertsNode != null)
                    {
                        XElement messageGroup = alertsNode.Element("MessageGroup");
                        if (messageGroup != null)
                        {
                            alertItem.SimpleView = true;
                            alertItem.Init(messageGroup);
                            // AlertItemLoaded runs once the item is in the visual tree, which
                            // happens after the Children.Add below.
                            alertItem.Loaded += AlertItemLoaded;
                        }
                    }
                }
            }
            catch (System.Xml.XmlException xmlException)
            {
                Tracing.Instance.LogTrace("TraceError", "RewardsFlyout.xaml.cs", "Fail to parse xml " + xmlAlerts + xmlException.Message);
            }

            // fix the flyout size to fit alert if alert exists
            if (!String.IsNullOrEmpty(alertItem.CommunicationID))
            {
                // The alert takes the place of AlertTitleButton in that button's parent Grid; if
                // the parent is not a Grid, nothing is shown.
                Grid root = flyoutContent.AlertTitleButton.Parent as Grid;
                if (root != null)
                {
                    flyoutContent.AlertTitleButton.Visibility = Visibility.Collapsed;
                    root.Children.Add(alertItem);

                    alertItem.Showed = true;
                    flyoutContent.AlertMessageControlVisibility = Visibility.Visible;
                    // For example, an alert height of 60 gives a window height of 350, and the
                    // opened flyout is resized to 580 by 350.
                    flyoutWindow.Height = 290 + flyoutContent.AlertMessageControlHeight;
                    FlyoutMgr.ResizeOpenedFlyout(580, 290 + (int)flyoutContent.AlertMessageControlHeight);                
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so the setup runs once. It then opens the accordion with zero easing
        /// time and hides its header, so the alert shows already expanded.
        /// </summary>
        private void AlertItemLoaded(object sender, RoutedEventArgs e)
        {
            RewardsPromotionItem item = sender as RewardsPromotionItem;
            if (item != null)
            {
                item.Loaded -= AlertItemLoaded;

                item.vertAcord.EasingTime = 0;
                item.vertAcord.IsOpened = true;
                item.vertAcord.HeaderVisible = false;

                item.vertAcord.BorderThickness = new Thickness(0);
                item.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            }
        }

        #endregion alerts
        #region accessories

        /// <summary>
        /// This scales the wheel delta by the system multiple; for example, a ZDelta of 120 with a
        /// multiple of 3 passes 360 to the flyout content.
        /// </summary>
        private void MouseWheelEventHandler(object source, Microsoft.Msn.PlatformExtension.MouseWheelEventArgs e)
        {
            flyoutContent.HandleMouseWheelEvent(e.ZDelta * App.SystemInformation.GetMouseWheelScrollMultiple);
        }
        #endregion accessories
    }
}
