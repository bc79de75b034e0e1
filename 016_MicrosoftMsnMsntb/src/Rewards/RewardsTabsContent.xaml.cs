using System;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using System.Windows.Media;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.BRManagedExtension;

namespace Microsoft.Msn.Msntb.Rewards
{
    public partial class RewardsTabsContent : UserControl, IMouseWheelHandler, IDisposable
    {
        /// <summary>
        /// The constructor
        /// </summary>
        public RewardsTabsContent()
        {
            InitializeComponent();
            // Initialize attaches handlers to App-level events, which hold a reference to this
            // control until Dispose detaches them.
            Initialize();
        }

        /// <summary>
        /// IDisposable interface implementation
        /// </summary>
        public void Dispose()
        {
            // Dispose detaches exactly the handlers Initialize attached. The Loaded handler is not
            // listed because it detaches itself after its first run.
            RewardsTabs.SelectionChanged -= TabSelectionChanged;
            AccountSummaryTab.MouseLeftButtonDown -= Tab_MouseLeftButtonDown;
            PromotionsTab.MouseLeftButtonDown -= Tab_MouseLeftButtonDown;

            App.BingRewardsEvents.BingRewardsPromotionStateChanged -= PromotionStateChanged;
            App.BingRewardsEvents.BingRewardsPointRecieved -= PointRecieved;
        }

        #region IMouseWheelHandler

        /// <summary>
        /// Handle the mouse wheel event
        /// </summary>
        /// <param name="delta">The amount the wheel was rotated</param>
        public void HandleMouseWheelEvent(double delta)
        {
            // Scroll only when the promotions tab is showing and its content is taller than the
            // viewport. The delta is added directly to the offset, so an offset of 40 with a delta
            // of 120 requests 160.
            if ((RewardsTabs.SelectedItem == PromotionsTab) && (this.RewardsPromotionsContent.scrollViewer.ScrollableHeight > 0))
            {
                this.RewardsPromotionsContent.scrollViewer.ScrollToVerticalOffset(this.RewardsPromotionsContent.scrollViewer.VerticalOffset + delta);
            }
        }
        #endregion

        #region public
        /// <summary>
        /// Init the rewards account content
        /// </summary>
        /// <param name="xmlAccountInfo">The account info xml string</param>
        /// <param name="xmlPromotions">The promotions xml string</param>
        /// <param name="initialTab">The index of the tab to show at start</param>
        public void InitControls(string xmlAccountInfo, string xmlPromotions, int initialTab)
        {
            // Both contents are filled before a tab is selected. Selecting the promotions tab
            // raises TabSelectionChanged, which walks the promotion items, so InitPromotions must
            // run first.
            this.RewardsAccountContent.ApplyAccountInfo(xmlAccountInfo);
            this.RewardsPromotionsContent.InitPromotions(xmlPromotions);

            // The selection is kept when initialTab is past the last tab, is already selected, or
            // names a disabled tab. A negative initialTab passes the first test and reaches
            // Items[initialTab], so callers must not pass one.
            if ((initialTab < RewardsTabs.Items.Count) &&
                (RewardsTabs.SelectedIndex != initialTab) &&
                (((RewardsTabs.Items[initialTab] as TabItem)).IsEnabled))
            {
                RewardsTabs.SelectedIndex = initialTab;
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Handle the selection changed event for RewardsTab
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event data</param>
        private void TabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every time the promotions tab becomes selected, all promotion items are flagged as
            // shown. Children that are not RewardsPromotionItem are skipped.
            if (RewardsTabs.SelectedItem == PromotionsTab)
            {
                foreach (object uiElement in this.RewardsPromotionsContent.PromotionItems.Children)
                {
                    RewardsPromotionItem promotionItem = uiElement as RewardsPromotionItem;
                    if (promotionItem != null)
                    {
                        promotionItem.Showed = true;
                    }
                }
            }
        }

        /// <summary>
        /// handle the Promotion State Changed event
        /// </summary>
        /// <param name="source">The source of the event</param>
        /// <param name="e">The event data</param>
        private void PromotionStateChanged(object source, RewardsEventArgs e)
        {
            // EventData is expected as "communicationId:messageId". Null or empty data, data with
            // no colon, and data with more than one colon are all ignored.
            if ((e != null) && !string.IsNullOrEmpty(e.EventData))
            {
                string[] itemArray = e.EventData.Split(new char[] {':'});
                if (itemArray.Length == 2)
                {
                    foreach (object uiElement in this.RewardsPromotionsContent.PromotionItems.Children)
                    {
                        RewardsPromotionItem promotionItem = uiElement as RewardsPromotionItem;
                        if ((promotionItem != null) && string.Equals(promotionItem.CommunicationID, itemArray[0]))
                        {
                            promotionItem.ActiveMessageID = itemArray[1];
                            // Only the first item whose CommunicationID matches is updated.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When points arrive, the account info is re-read from the client wrapper and reapplied.
        /// The second out value is not used.
        /// </summary>
        private void PointRecieved(object source, RewardsPointEventArgs e)
        {
            string xmlAccountInfo = string.Empty;

            string tmp = string.Empty;
            App.BingRewardsClientWrapper.GetBingRewardsClientAccountInfo(out xmlAccountInfo, out tmp);

            this.RewardsAccountContent.ApplyAccountInfo(xmlAccountInfo);
        }

        private void Initialize()
        {
            AccountSummaryTab.Header = AppStrings.Instance.GetString("AccountSummaryHeaderText");
            PromotionsTab.Header = AppStrings.Instance.GetString("PromotionsHeaderText");

            // Each tab gets a solid brush made from the first gradient stop of the theme
            // background. If that resource is missing or is not a LinearGradientBrush, the tabs
            // keep their default background.
            LinearGradientBrush background = App.Resources["THEMEFlyoutBackground"] as LinearGradientBrush;
            if (background != null)
            {
                AccountSummaryTab.Background = new SolidColorBrush(background.GradientStops[0].Color);
                PromotionsTab.Background = new SolidColorBrush(background.GradientStops[0].Color);
            }

            RewardsTabs.SelectionChanged += TabSelectionChanged;
            AccountSummaryTab.MouseLeftButtonDown += Tab_MouseLeftButtonDown;
            PromotionsTab.MouseLeftButtonDown += Tab_MouseLeftButtonDown;
            Loaded += RewardsTabsContent_Loaded;

            App.BingRewardsEvents.SubscribeToBingRewardsEvents();
            // PointRecieved reads App.BingRewardsClientWrapper. The wrapper is created here,
            // before that handler is attached below.
            App.CreateBingRewardsClientWrapper(0);

            App.BingRewardsEvents.BingRewardsPromotionStateChanged += PromotionStateChanged;
            App.BingRewardsEvents.BingRewardsPointRecieved += PointRecieved;
        }

        /// <summary>
        /// handles the MouseLeftButtonDown event for Tab
        /// Sets focus on the selected tab when it is clicked
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="e">Event Argument</param>
        private void Tab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a tab that is already selected does not change the selection, so focus is
            // moved to it explicitly.
            TabItem tab = sender as TabItem;
            if (tab != null && tab.IsSelected && !tab.IsFocused)
            {
                tab.Focus();
            }
        }

        /// <summary>
        /// handle the Loaded event for this control and set the focus to the selected tab
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event data</param> 
        private void RewardsTabsContent_Loaded(object sender, RoutedEventArgs e)
        {
            TabItem selectedTab = RewardsTabs.SelectedItem as TabItem;
            if (selectedTab != null && !selectedTab.IsFocused)
            {
                selectedTab.Focus(); 
            }

            // Detaching after the first Loaded means focus is set only once, not each time the
            // control re-enters the tree.
            Loaded -= RewardsTabsContent_Loaded;
        }

        #endregion
    }
}
