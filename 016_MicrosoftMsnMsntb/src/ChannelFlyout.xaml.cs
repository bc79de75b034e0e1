namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Microsoft.Msn.Msntb.Config;
    using Microsoft.Msn.Msntb.ObsidianCommon;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.FlyoutControl;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    ///     Channel Button Flyout.
    /// </summary>
    public partial class ChannelFlyout : UserControl
    {
        /// <summary>
        ///  Flyout Control.
        /// </summary>
        private readonly StandardFlyout flyoutContent = new StandardFlyout();

        /// <summary>
        ///  Cached content of each tab, keyed by tab index.
        /// </summary>
        private readonly Dictionary<int, UserControl> contentCache = new Dictionary<int, UserControl>();

        /// <summary>
        /// Current selected feed in flyout
        /// </summary>
        private string currentSelectedFeed;

        /// <summary>
        ///  Flyout footer.
        /// </summary>
        private OptionsContainer footer;

        /// <summary>
        /// Holds a feeds Breaking News link
        /// </summary>
        private string breakingNewsLink = string.Empty;

        /// <summary>
        /// Holds the navigation code of the tab NationalNewsFeed
        /// </summary>
        private string breakingNewsTabCode;

        /// <summary>
        /// For measuring and logging.
        /// </summary>
        private string buttonCategory;

        /// <summary>
        /// For measuring and logging.
        /// </summary>
        private string buttonTitle;

        /// <summary>
        /// Indicates whether flyout is deactivated or not.
        /// </summary>
        private bool flyoutDeactivated;

        /// <summary>
        ///  For config values.
        /// </summary>
        private MsnChannelConfig buttonConfig;

        /// <summary>
        /// Holds dictionary of usage timestamps.
        /// </summary>
        private Dictionary<string, DateTime> usage;

        /// <summary>
        ///  Current window size.
        /// </summary>
        private int currentWindowWidth = 580;

        /// <summary>
        ///  Previously selected vertical tab.
        /// </summary>
        private VerticalTabsItem previousSelection;

        /// <summary>
        /// Used to delay message to users that can displayed if the content is taking to long to load
        /// </summary>
        private DispatcherTimer contentDelayedTimer;

        /// <summary>
        ///  Initializes a new instance of the ChannelFlyout class.
        /// </summary>
        /// <param name="buttonData"> ButtonData of button </param>
        internal ChannelFlyout(ButtonData buttonData)
        {
            using (Tracing.Instance.BeginTrace("TracePerformance", "ChannelFlyout.xaml.cs", Utilities.FormatTraceMessage(buttonData.Config.Title, string.Empty, "Constructing Channel Flyout completed")))
            {
                this.InitializeComponent();
                this.buttonConfig = buttonData.Config as MsnChannelConfig;

                // When Config is not an MsnChannelConfig, nothing is wired. No handlers, header,
                // tabs or footer are set up, and the window stays empty. The other methods read
                // buttonConfig unchecked, and none of them is reached in that case.
                if (this.buttonConfig != null)
                {
                    this.buttonCategory = this.buttonConfig.Category;
                    this.buttonTitle = this.buttonConfig.Title;
                    // Loaded once here. LogUsageForFeed updates it, and FlushUsageData writes it
                    // back on close.
                    this.usage = ObsidianUtils.GetUsageData(App.Storage);

                    this.flyoutWindow.WindowContent.Content = this.flyoutContent;
                    this.flyoutWindow.Close += new ExpandableWindow.CloseWindow(this.ClosePopUp);
                    // ClosePopUp has three subscriptions here. CleanUp removes all three.
                    App.CurrentInstance.DestroyingControl += new Action(this.ClosePopUp);
                    this.flyoutWindow.Collapse += new ExpandableWindow.CollapseExpansion(this.CollapseExpansion);

                    WindowEvents.Instance.WindowDeactivated += new WindowEvents.WindowDeactivatedHandler(this.OnFlyoutWindowDeactivated);
                    WindowEvents.Instance.MouseWheel += new WindowEvents.MouseWheelHandler(this.MouseWheelEventHandler);

                    // This is subscribed before any tab exists. Setting SelectedIndex in
                    // InitializeContent or SetInitialContent then raises FeedsSelectionChanged,
                    // and that handler is what loads the first tab's content.
                    this.flyoutContent.VerticalTabsListBox.SelectionChanged += new SelectionChangedEventHandler(this.FeedsSelectionChanged);
                    this.flyoutContent.VerticalTabsListBox.IsTabStop = false;
                    ToolbarEvents.Instance.FlyoutContentDownloaded += new Action<string>(this.OnFlyoutContentDownloaded);

                    // 290 is the base height. SetBreakingNews adds the alert height on top of it
                    // and returns to 290 when the alert is hidden, so keep these values in step.
                    this.flyoutWindow.Height = 290;

                    this.flyoutContent.TitleContainerControl.Loaded += new RoutedEventHandler(this.Title_Loaded);

                    this.flyoutContent.AlertTitleButton.Click += new RoutedEventHandler(this.OnBrkNewsAlertClick);

                    Logging.Current.SeaportAppend("bt", this.buttonConfig.ButtonCode, App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportAppend("bp", buttonData.ButtonPosition.ToString(CultureInfo.InvariantCulture), App.ResourceMgr, App.AppVersion);

                    this.PopulateHeader();
                    // Stopped by the content setters, by a cached tab, or by the delayed-content
                    // timer tick.
                    this.flyoutWindow.LoadingAnimaion.StartAnimation();
                    // Both calls are queued so the constructor returns and the window shows with
                    // its loading animation before any feed data is read. InitializeContent is
                    // queued first and runs before the footer is built.
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(new Action(this.InitializeContent));
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(new Action(this.PopupateFooter));
                }
            }
        }

        /// <summary>
        /// Gets article domain.
        /// </summary>
        /// <param name="accordItemUrl">  Url of accordion item. </param>
        /// <returns>Domain as string.</returns>
        private static string GetArticleDomain(string accordItemUrl)
        {
            // Requires an absolute URI, since the Uri constructor throws on anything else. Only
            // the host is returned, without scheme, port or path.
            Uri accordionItemUri = new Uri(accordItemUrl);
            return accordionItemUri.Host;
        }

        /// <summary>
        /// For accordion item selected.
        /// </summary>
        /// <param name="article"> Accordion generated control </param>
        private static void StandardFlyoutAccordionItemSelected(StandardFlyoutAccordionItem article)
        {
            Item item = article.Tag as Item;

            // Visibility doubles as the "image loaded" flag. An item whose viewer is already
            // visible is not loaded again.
            if (Visibility.Collapsed == article.FlyoutImageViewer.Visibility && item != null)
            {
                BitmapImage image = GetItemImage(item.ImageLocation);
                if (image != null)
                {
                    // If any setter throws, the viewer stays collapsed. The item then shows
                    // without an image, and a later call tries again.
                    try
                    {
                        article.FlyoutImageViewer.ImageCaption = item.Description;
                        article.FlyoutImageViewer.ImageSource = image;
                        ToolbarToolTip.SetToolTip(article.FlyoutImageViewer, GetTooltipText(item.Title, item.ImageAttribution));

                        // Now, when everything has worked really well, we can set the flag to visible.
                        article.FlyoutImageViewer.Visibility = Visibility.Visible;
                    }
                    catch (Exception e)
                    {
                        // just do nothing so image doesn't load
                        Console.WriteLine("Issue loading AccordionItem image: " + item.ImageLocation);
                        Console.WriteLine("    Exception: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Loads image into StandardFlyoutVideoItem.
        /// </summary>
        /// <param name="videoItem"> StandardFlyoutVideoItem dataSource </param>
        /// <param name="imageLocation"> location string for video item image </param>
        private static void StandardFlyoutVideoItemLoadImage(StandardFlyoutVideoItem videoItem, string imageLocation)
        {
            // Every video item ends up with an image source. A missing or unreadable image becomes
            // the packaged placeholder.
            BitmapImage image = GetItemImage(imageLocation);
            if (image != null)
            {
                videoItem.ImageSource = image;
            }
            else
            {
                videoItem.ImageSource = App.ResourceMgr.GetLocalImageFile("Images/NoVideoGrey.png");
            }
        }

        /// <summary>
        /// Constructs a BitmapImage from a string pointing within app package or IS.
        /// </summary>
        /// <param name="imageLocation">Location of image (either file path or rsrc URI)</param>
        /// <returns>BitmapImage created from data pointed at by imageLocation</returns>
        private static BitmapImage GetItemImage(string imageLocation)
        {
            // Returns null for a null or empty location, a missing or zero-length stream, or data
            // that cannot be decoded. Callers treat null as "no image".
            BitmapImage newImage = null;
            if (!string.IsNullOrEmpty(imageLocation))
            {
                if (imageLocation.StartsWith("rsrc://", StringComparison.OrdinalIgnoreCase))
                {
                    imageLocation = imageLocation.Remove(0, "rsrc://".Length);
                    newImage = App.ResourceMgr.GetImageFile(imageLocation);
                }
                else
                {
                    // The stream is disposed when this block ends, whether or not decoding
                    // succeeded.
                    using (Stream stream = App.Storage.GetStreamValue(imageLocation, false))
                    {
                        if (stream != null && stream.Length > 0)
                        {
                            try
                            {
                                newImage = new BitmapImage();
                                newImage.SetSource(stream);
                            }
                            catch (Exception e)
                            {
                                // just do nothing so image doesn't load...
                                newImage = null;
                                Tracing.Instance.LogTrace("TraceError", "ChannelFlyout.GetItemImage", e.ToString());
                            }
                        }
                    }
                }
            }

            return newImage;
        }

        /// <summary>
        /// Generates a tooltip string
        /// </summary>
        /// <param name="title">Title of the link</param>
        /// <param name="imageAttribution">Attribution for the image of the link</param>
        /// <returns>Multi line tooltip string</returns>
        private static string GetTooltipText(string title, string imageAttribution)
        {
            // Example: title "Storm" with attribution "Photo desk" gives "Storm", a new line, then
            // "(@ Photo desk )". Without an attribution the result is the title alone.
            StringBuilder tooltipBuilder = new StringBuilder();
            tooltipBuilder.Append(title);

            if (!string.IsNullOrEmpty(imageAttribution))
            {
                tooltipBuilder.Append(Environment.NewLine);

                tooltipBuilder.Append("(@ ");
                tooltipBuilder.Append(imageAttribution);
                tooltipBuilder.Append(" )");
            }

            return tooltipBuilder.ToString();
        }

        /// <summary>
        /// Called when content loading is to be done (after the content-area animation completed).
        /// </summary>
        private void InitializeContent()
        {
            using (Tracing.Instance.BeginTrace("TracePerformance", "ChannelFlyout.xaml.cs", Utilities.FormatTraceMessage(this.buttonTitle, string.Empty, "Initializing content")))
            {
                // This is read before PopulateVTab clears the list, which drops the selection. A
                // value of -1 means nothing was selected yet.
                var initialSelectedTab = this.flyoutContent.VerticalTabsListBox.SelectedIndex;

                // Populate.
                this.PopulateVTab();

                if (this.flyoutContent.VerticalTabsListBox.Items.Count > 0)
                {
                    // Initial content.
                    if (initialSelectedTab < 0)
                    {
                        this.flyoutWindow.LoadingAnimaion.StartAnimation();
                        PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(new Action(this.SetInitialContent));
                    }
                    else
                    {
                        // This reselects the tab that was selected before repopulation, which
                        // reloads its content through FeedsSelectionChanged.
                        this.flyoutContent.VerticalTabsListBox.SelectedIndex = initialSelectedTab;
                    }
                }
            }
        }

        /// <summary>
        /// Loads content into flyout
        /// </summary>
        private void SetInitialContent()
        {
            using (Tracing.Instance.BeginTrace("TracePerformance", "ChannelFlyout.xaml.cs", Utilities.FormatTraceMessage(this.buttonTitle, string.Empty, "Setting inital flyout content completed")))
            {
                // Setting the index raises FeedsSelectionChanged, which does the actual loading.
                this.flyoutContent.VerticalTabsListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        ///  Called when flyout is initialized.
        /// </summary>
        private void PopulateHeader()
        {
            ToolbarToolTip.SetToolTip(this.flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));

            this.flyoutContent.TitleContainerControl.Title.Loaded += new RoutedEventHandler(this.Title_Loaded);

            // Without a Home link, the title and icon take no clicks and get no click handlers.
            if (string.IsNullOrEmpty(this.buttonConfig.Home))
            {
                this.flyoutContent.TitleContainerControl.TitleButton.IsHitTestVisible = false;
                this.flyoutContent.TitleContainerControl.Icon.IsHitTestVisible = false;
            }
            else
            {
                // AdditionalLinkParams is appended before the Uri is built. Icon and title share
                // the same Uri.
                var buttonConfigUri = new Uri(Utilities.AppendQueryParams(this.buttonConfig.Home, this.buttonConfig.AdditionalLinkParams));
                this.flyoutContent.TitleContainerControl.IconLink = buttonConfigUri;
                this.flyoutContent.TitleContainerControl.IconClick += new TitleContainer.TitleContainerControlClick(this.HeaderIconClick);

                this.flyoutContent.TitleContainerControl.TitleLink = buttonConfigUri;
                this.flyoutContent.TitleContainerControl.TitleClick += new TitleContainer.TitleContainerControlClick(this.HeaderTitleClick);
            }

            if (!string.IsNullOrEmpty(this.buttonConfig.Logo))
            {
                this.flyoutContent.TitleContainerControl.IconImage = App.ResourceMgr.GetImageFile("Images/" + this.buttonConfig.Logo);
            }

            // FlyoutHeader overrides Title for display only. Title_Loaded still uses the config
            // Title for the tooltip.
            if (string.IsNullOrEmpty(this.buttonConfig.FlyoutHeader))
            {
                this.flyoutContent.TitleContainerControl.TitleText = this.buttonConfig.Title;
            }
            else
            {
                this.flyoutContent.TitleContainerControl.TitleText = this.buttonConfig.FlyoutHeader;
            }

            AutomationProperties.SetName(this.flyoutWindow.CollapseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
            AutomationProperties.SetName(this.flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
            AutomationProperties.SetName(this.flyoutContent.TitleContainerControl, this.flyoutContent.TitleContainerControl.TitleText);
            AutomationProperties.SetName(this.flyoutContent.TitleContainerControl.Icon, this.flyoutContent.TitleContainerControl.TitleText);
        }

        private void Title_Loaded(object sender, RoutedEventArgs e)
        {
            // Handle long title strings
            if (FlyoutControlUtilities.SetTextToWidthInParent(this.flyoutContent.TitleContainerControl.Title, 0))
            {
                ToolbarToolTip.SetToolTip(this.flyoutContent.TitleContainerControl.Title, this.buttonConfig.Title);
            }
        }

        /// <summary>
        ///  Loads vtabs.
        /// </summary>
        private void PopulateVTab()
        {
            // The tab list and the content cache are cleared together because the cache is keyed
            // by list index. A stale entry would show one tab's content under another tab after
            // repopulating.
            this.flyoutContent.VerticalTabsListBox.Items.Clear();
            this.contentCache.Clear();

            // Data
            List<Feed> feedData;
            if (this.buttonConfig.ChannelContentType == ChannelContentType.ArticleData)
            {
                feedData = new List<Feed>();
                foreach (ArticleDataConfig dataSource in SettingsConfig.Instance.ArticleDataSources[this.buttonCategory])
                {
                    feedData.Add(new Feed(dataSource));
                }
            }
            else
            {
                StandardButtonFeedData staticButtonFeedData = FeedUtility.BuildStaticCategoryDataForButton(this.buttonCategory);
                feedData = staticButtonFeedData.Feeds ?? new List<Feed>();
            }

            // Populate
            for (int i = 0; i < feedData.Count; i++)
            {
                // A breaking-news feed becomes the alert strip instead of a tab, but only when the
                // button config enables BreakingNews. Otherwise it is added as an ordinary tab.
                // Skipping it shifts list indices away from the feed index i. For example, if feed
                // 1 is the alert, the tabs get automation ids -0, -2, -3 while their list indices
                // are 0, 1, 2.
                if (feedData[i].IsBreakingNewsFeed && this.buttonConfig.BreakingNews)
                {
                    // Handle, processing item for breakingnews
                    this.SetBreakingNews(feedData[i]);
                }
                else
                {
                    var item = new VerticalTabsItem() { Title = feedData[i].Name, Type = feedData[i].DisplayType.ToString(), Category = this.buttonCategory, NewItemsNumber = 0, Data = feedData[i] };
                    ObsidianHelper.SetAutomationId(item, "Flyout-VerticalTabsItem-" + i.ToString(CultureInfo.InvariantCulture));
                    item.IsTabStop = false;
                    this.flyoutContent.VerticalTabsListBox.Items.Add(item);

                    item.AutomationName = item.Title;
                    if (i == 0)
                    {
                        // The list box name comes from feed 0 only. If feed 0 was taken as the
                        // alert, no name is set here.
                        AutomationProperties.SetName(this.flyoutContent.VerticalTabsListBox, item.Title);
                    }
                }
            }
        }

        /// <summary>
        /// This is a  processFeed for breaking news object.
        /// </summary>
        /// <param name="feed">Feed object.</param>
        private void SetBreakingNews(Feed feed)
        {
            // If breaking news.
            if (App.Storage.GetBooleanValue("BreakingNewsEnabled", this.buttonConfig.Id, true).GetValueOrDefault(true)
                && (feed != null)
                && feed.IsBreakingNewsFeed)
            {
                // This is reached only when the button's BreakingNewsEnabled setting is on,
                // and a missing setting counts as on. The feed's items are replaced with freshly
                // built ones, or kept as they were when none come back.
                using (Tracing.Instance.BeginTrace("TracePerformance", "ChannelFlyout.xaml.cs", Utilities.FormatTraceMessage(this.buttonCategory, feed.Name, "Loading data for flyout on tab change.")))
                {
                    // Get the data (which will load it from WebCache).
                    Feed newFeed = FeedUtility.BuildDynamicCategoryDataForButtonFeed(this.buttonCategory, feed.Id);

                    if (newFeed != null)
                    {
                        feed.Items = newFeed.Items;
                    }
                }

                if (feed.Items != null && feed.Items.Count > 0)
                {
                    string firstItemTitle = feed.Items[0].Title;
                    // Only the first item feeds the alert, and its Link may be unset.
                    this.breakingNewsLink = feed.Items[0].Link != null ? feed.Items[0].Link.AbsoluteUri : string.Empty;

                    // The alert shows when either the title or the link is present. With an empty
                    // title, only the "BreakingNews" label appears.
                    if (!string.IsNullOrEmpty(firstItemTitle) || !string.IsNullOrEmpty(this.breakingNewsLink))
                    {
                        // setting the link color of breakingnews alert for the whiteBlack theme
                        if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack") || string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
                        {
                            this.flyoutContent.AlertTitleControl.Foreground = App.Resources["THEMEColorForegroundOnDark"] as System.Windows.Media.SolidColorBrush;
                        }

                        this.breakingNewsTabCode = feed.TabCode;
                        // The alert adds its own height to the base 290. For example, an alert 30
                        // high gives 320. Every path that hides the alert resets the height to
                        // 290.
                        this.flyoutWindow.Height = 290 + this.flyoutContent.AlertMessageControlHeight;
                        this.flyoutContent.AlertMessageControlVisibility = Visibility.Visible;

                        this.flyoutContent.AlertTitleControl.Inlines.Clear();
                        var breakingNews = new System.Windows.Documents.Run { Text = AppStrings.Instance.GetString("BreakingNews") };
                        this.flyoutContent.AlertTitleControl.Inlines.Add(breakingNews);

                        var space = new System.Windows.Documents.Run { Text = " " };
                        this.flyoutContent.AlertTitleControl.Inlines.Add(space);

                        var title = new System.Windows.Documents.Run { Text = firstItemTitle };
                        this.flyoutContent.AlertTitleControl.Inlines.Add(title);
                    }
                    else
                    {
                        this.flyoutContent.AlertMessageControlVisibility = Visibility.Collapsed;
                        this.flyoutWindow.Height = 290;
                    }
                }
                else
                {
                    this.flyoutContent.AlertMessageControlVisibility = Visibility.Collapsed;
                    this.flyoutWindow.Height = 290;
                }
            }
            else
            {
                this.flyoutContent.AlertMessageControlVisibility = Visibility.Collapsed;
                this.flyoutWindow.Height = 290;
            }

            // Resizes only when the height actually changed. The width comes from
            // currentWindowWidth, so an open settings pane (780) keeps its width.
            if (Flyout.GetWindowHeight != (int)this.flyoutWindow.Height)
            {
                Flyout.Resize(this.currentWindowWidth, (int)this.flyoutWindow.Height);
            }
        }

        /// <summary>
        /// TO process when breaking news click event is fired.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments.</param>
        private void OnBrkNewsAlertClick(object sender, RoutedEventArgs e)
        {
            // The tab code exists only if SetBreakingNews showed an alert.
            if (!string.IsNullOrEmpty(this.breakingNewsTabCode))
            {
                Logging.Current.SeaportAppend("ta", this.breakingNewsTabCode, App.ResourceMgr, App.AppVersion);
            }

            Logging.Current.SeaportAppend("ar", GetArticleDomain(this.breakingNewsLink), App.ResourceMgr, App.AppVersion);
            ObsidianHelper.Navigate(this.breakingNewsLink);
            this.ClosePopUp();
        }

        /// <summary>
        ///  Called when flyout is initialized.
        /// </summary>
        private void PopupateFooter()
        {
            using (Tracing.Instance.BeginTrace("TracePerformance", "ChannelFlyout.xaml.cs", Utilities.FormatTraceMessage(this.buttonTitle, string.Empty, "Footer creation completed")))
            {
                // Footer. Settings button.
                this.footer = new OptionsContainer();
                this.footer.SettingsButtonText = AppStrings.Instance.GetString("FlyoutSettingsButton");

                // The settings button is offered only for buttons with BreakingNews enabled, and
                // it is keyed by the config Id.
                if (this.buttonConfig.BreakingNews)
                {
                    this.footer.SettingsButtonId = this.buttonConfig.Id;
                    this.footer.SettingsButtonIsEnabled = true;
                    this.footer.SettingsButtonClick += new OptionsContainer.OptionsContainerControlClick(this.FooterSettingsButtonClick);
                }
                else
                {
                    this.footer.SettingsButton.Visibility = Visibility.Collapsed;
                    this.footer.SettingsButtonIsEnabled = false;
                }

                this.flyoutContent.OptionsContainerControl.Content = this.footer;
                AutomationProperties.SetName(this.footer.SettingsButton, AppStrings.Instance.GetString("FlyoutSettingsButton"));
            }
        }

        /// <summary>
        ///  For vtabs selection change.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e"> Event args </param>
        private void FeedsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The animation is stopped by whichever path places content (cached or newly built) or
            // by the delayed-content timer tick.
            this.flyoutWindow.LoadingAnimaion.StartAnimation();

            // Any failure while switching tabs is traced and swallowed. The flyout stays open with
            // whatever content it already had.
            try
            {
                // Switch contents.
                VerticalTabsItem vTabsItem = this.flyoutContent.VerticalTabsListBox.SelectedItem as VerticalTabsItem;
                if (vTabsItem != null)
                {
                    Feed feed = vTabsItem.Data as Feed;
                    if (feed != null)
                    {
                        using (Tracing.Instance.BeginTrace("TracePerformance", "ChannelFlyout.xaml.cs", Utilities.FormatTraceMessage(this.buttonCategory, feed.Name, "Changing content of channel flyout on tab change.")))
                        {
                            // If there was a previous selection, set the tab stop to false (default is false anyway)
                            if (this.previousSelection != null)
                            {
                                this.previousSelection.IsTabStop = false;
                            }

                            // Now set this as the previous selection and set it as tabbable (if we do not do this almost immediately after the SelectedIndex is set to 0 then the tab stop actually gets
                            // processed later on and makes it actually the second tabbable item)
                            this.previousSelection = vTabsItem;
                            vTabsItem.IsTabStop = true;
                            // The focused tab becomes the single tab stop in the list.
                            vTabsItem.Focus();

                            // OnFlyoutContentDownloaded compares against this id to decide whether
                            // a download belongs to the shown tab.
                            this.currentSelectedFeed = feed.Id;
                            Logging.Current.SeaportAppend("ta", feed.TabCode, App.ResourceMgr, App.AppVersion);
                            vTabsItem.NewItemsNumber = 0;
                            int selectedIndex = this.flyoutContent.VerticalTabsListBox.SelectedIndex;

                            // If we have cached the content then grab it
                            UserControl existingControl = null;
                            // Cached tabs are shown as built and are not reloaded. Items that
                            // arrive later do not rebuild a tab that is already cached.
                            if (this.contentCache.TryGetValue(selectedIndex, out existingControl))
                            {
                                this.StopContentDelayed();
                                this.SetCachedContent(existingControl);
                            }
                            else
                            {
                                // Begin timer to show we are uploading content this may take a while
                                this.StartContentDelayedTimer();

                                // If it doesn't have data (we initially just load the header data).
                                if (feed.Items == null || feed.Items.Count == 0)
                                {
                                    using (Tracing.Instance.BeginTrace("TracePerformance", "ChannelFlyout.xaml.cs", Utilities.FormatTraceMessage(this.buttonCategory, feed.Name, "Loading data for flyout on tab change.")))
                                    {
                                        // Get the data (which will load it from WebCache).
                                        Feed newFeed = null;
                                        if (feed.Type == FeedType.Static)
                                        {
                                            newFeed = FeedUtility.BuildStaticCategoryDataForButtonFeed(this.buttonCategory, feed.Id);
                                        }
                                        else
                                        {
                                            newFeed = FeedUtility.BuildDynamicCategoryDataForButtonFeed(this.buttonCategory, feed.Id);
                                        }

                                        // When nothing comes back, Items stays empty and the
                                        // setters below show no content. The delayed timer keeps
                                        // running, so its message appears. A later
                                        // FlyoutContentDownloaded for this tab then retries the
                                        // load.
                                        if (newFeed != null)
                                        {
                                            this.StopContentDelayed();
                                            feed.Items = newFeed.Items;
                                        }
                                    }
                                }

                                // Type is the feed's DisplayType name, compared
                                // case-insensitively. A type matching none of these branches
                                // leaves the previous tab's content in place. Carousel uses the
                                // video layout without watch and play buttons.
                                if (string.Equals("Normal", vTabsItem.Type, StringComparison.OrdinalIgnoreCase))
                                {
                                    this.SetNormalFeeds(feed, selectedIndex);
                                }
                                else if (string.Equals("Video", vTabsItem.Type, StringComparison.OrdinalIgnoreCase))
                                {
                                    this.SetVideoFeeds(feed, selectedIndex, false);
                                }
                                else if (string.Equals("Carousel", vTabsItem.Type, StringComparison.OrdinalIgnoreCase))
                                {
                                    this.SetVideoFeeds(feed, selectedIndex, true);
                                }
                                else if (string.Equals("Photos", vTabsItem.Type, StringComparison.OrdinalIgnoreCase))
                                {
                                    SetPhotosFeeds(selectedIndex);
                                }
                            }

                            // Usage is recorded on every selection, including cached tabs and the
                            // automatic first selection.
                            this.LogUsageForFeed(feed.Name, this.buttonCategory);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracing.Instance.LogTrace("TraceError", "ChannelFlyout", "Error setting feed:" + ex.Message);
            }
        }

        /// <summary>
        /// Start Timer to begin processing of delayed messaging.
        /// </summary>
        private void StartContentDelayedTimer()
        {
            // The timer is created lazily. StopContentDelayed discards it, so each new start reads
            // the current configured interval. The interval is in milliseconds, so 5000 means 5 s.
            if (this.contentDelayedTimer == null)
            {
                this.contentDelayedTimer = new DispatcherTimer();
                this.contentDelayedTimer.Tick += new EventHandler(this.ContentDelayedTimer_Tick);
                this.contentDelayedTimer.Interval = new TimeSpan(0, 0, 0, 0, SettingsConfig.Instance.ContentRefreshSettings.ContentDelayedMessageTime);
            }

            this.contentDelayedTimer.Start();
            // Restarting hides any delayed message still shown from an earlier tab.
            this.flyoutContent.ContentDelayed.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stops the timer to stop processing for messaging.
        /// </summary>
        private void StopContentDelayed()
        {
            if (this.contentDelayedTimer != null)
            {
                this.contentDelayedTimer.Stop();
                // Removing a new delegate instance works because delegate removal matches target
                // and method.
                this.contentDelayedTimer.Tick -= new EventHandler(this.ContentDelayedTimer_Tick);
            }

            this.contentDelayedTimer = null;
            this.flyoutContent.ContentDelayed.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stop processing before closing.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args.</param>
        private void ContentDelayedTimer_Tick(object sender, EventArgs e)
        {
            // The timer fires once per start and then stops itself.
            this.contentDelayedTimer.Stop();

            // Set localized string
            this.flyoutContent.ContentDelayed.Text = AppStrings.Instance.GetString("ContentDelayed");
            this.flyoutContent.ContentDelayed.Visibility = Visibility.Visible;
            // The delayed message replaces the loading animation.
            this.flyoutWindow.LoadingAnimaion.StopAnimation();
        }

        /// <summary>
        /// Sets content for previously processed views.
        /// </summary>
        /// <param name="existingControl">Original Control</param>
        private void SetCachedContent(UserControl existingControl)
        {
            this.flyoutContent.FlyoutContentControl.Content = existingControl;
            this.flyoutWindow.LoadingAnimaion.StopAnimation();

            // Only accordion content is primed again: its first item gets the same simulated hover
            // as when it was first built. Video content is shown as cached.
            if (existingControl is StandardFlyoutAccordionContent)
            {
                StandardFlyoutAccordionContent accordionContent = existingControl as StandardFlyoutAccordionContent;
                if (accordionContent != null && accordionContent.Count > 0)
                {
                    StandardFlyoutAccordionItem initialAccordionItem = accordionContent[0];
                    if (initialAccordionItem != null)
                    {
                        initialAccordionItem.SimulateMouseEnter();
                    }

                    // if this is an accordion and not our first time loading this, set the default selection given then we handle this on the first pass when loading initially
                    for (int index = 0; index < accordionContent.Count; index++)
                    {
                        StandardFlyoutAccordionItem currentAccordionItem = accordionContent[index];
                        AutomationProperties.SetName(
                            currentAccordionItem,
                            currentAccordionItem.Title + "," + currentAccordionItem.Description);
                        AutomationProperties.SetName(currentAccordionItem.ReadButton, AppStrings.Instance.GetString("ReadMore"));
                    }
                }
            }
        }

        /// <summary>
        ///  Set data in normal vtabs.
        /// </summary>
        /// <param name="feed"> Current selected feed </param>
        /// <param name="selectedIndex"> Index of selected feed in tab </param>
        private void SetNormalFeeds(Feed feed, int selectedIndex)
        {
            // Empty feeds are not cached, so selecting this tab later tries to load again.
            if (feed == null || feed.Items == null || feed.Items.Count == 0)
            {
                this.flyoutContent.FlyoutContentControl.Content = null;
                return;
            }

            StandardFlyoutAccordionItem initialAccordionItem = null;
            StandardFlyoutAccordionContent accordionContent = new StandardFlyoutAccordionContent();

            string readMoreString = AppStrings.Instance.GetString("ReadMore");
            for (int i = 0; i < feed.Items.Count; i++)
            {
                Item item = feed.Items[i];
                // Items without a title or a link are dropped. Automation ids still use the feed
                // index, so they can have gaps.
                if (!string.IsNullOrEmpty(item.Title) && item.Link != null)
                {
                    var accordianItem = new StandardFlyoutAccordionItem();
                    accordianItem.Title = item.Title;
                    accordianItem.Description = item.Description;
                    accordianItem.ReadButtonText = readMoreString;
                    accordianItem.ItemLink = item.Link;
                    ObsidianHelper.SetAutomationId(accordianItem, "Flyout-AccordionItem-" + i.ToString(CultureInfo.InvariantCulture));

                    // Since we loaded it from accord fuel, go ahead and store it in the tag
                    accordianItem.Tag = item;
                    // Tag must be set before this call because the image and caption are read from
                    // it. ItemClick also reads Tag when the item is clicked.
                    StandardFlyoutAccordionItemSelected(accordianItem);

                    accordianItem.AccordionItemClickEvent += new StandardFlyoutAccordionItem.AccordionItemClickHandler(this.AccordionItemClick);

                    AutomationProperties.SetName(accordianItem.TitleButton, accordianItem.Title + ", " + accordianItem.Description);
                    AutomationProperties.SetName(accordianItem.ReadButton, readMoreString);
                    accordionContent.AddItem(accordianItem);

                    if (initialAccordionItem == null)
                    {
                        initialAccordionItem = accordianItem;
                    }
                }
            }

            // Content is cached only when at least one item was kept. Otherwise the content is
            // cleared and the tab is loaded again the next time it is selected.
            if (initialAccordionItem != null)
            {
                this.flyoutWindow.LoadingAnimaion.StopAnimation();
                this.flyoutContent.FlyoutContentControl.Content = accordionContent;

                // Store this in the cache so we don't need to go through all the parsing again when switching between tabs.
                this.contentCache[selectedIndex] = accordionContent;
                initialAccordionItem.SimulateMouseEnter();
            }
            else
            {
                this.flyoutContent.FlyoutContentControl.Content = null;
            }
        }

        /// <summary>
        ///  For processing video data.
        /// </summary>
        /// <param name="feed"> Current selected feed </param>
        /// <param name="selectedIndex"> Index of selected feed in tab </param>
        /// <param name="isCarousel">Flag to determine wheter it is a carousel</param>
        private void SetVideoFeeds(Feed feed, int selectedIndex, bool isCarousel)
        {
            if (feed == null || feed.Items == null || feed.Items.Count == 0)
            {
                this.flyoutContent.FlyoutContentControl.Content = null;
                return;
            }

            var videoItemsControl = new StandardFlyoutVideoContent();
            // Unlike the accordion, every item is kept, even one without a title or link. Because
            // of that, Count below is non-zero whenever the feed had items.
            for (int i = 0; i < feed.Items.Count; i++)
            {
                var videoItem = feed.Items[i];
                var videoText = new StandardFlyoutVideoItem();
                videoText.Title = videoItem.Title;
                if (isCarousel)
                {
                    videoText.VideoWatchButton.Visibility = Visibility.Collapsed;
                    videoText.VideoPlayButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    videoText.VideoWatchButtonText = AppStrings.Instance.GetString("Watch");
                }

                videoText.ItemLink = videoItem.Link;
                videoText.ImageViewer.ImageCaption = videoItem.Title;

                // Store reference to video feed objet so we can act on it later if an image
                // fails to load
                videoText.Tag = videoItem;
                ToolbarToolTip.SetToolTip(videoText, GetTooltipText(videoItem.Description, videoItem.ImageAttribution));
                videoText.VideoItemClickEvent += new StandardFlyoutVideoItem.VideoItemClickHandler(this.VideoItemClick);
                ObsidianHelper.SetAutomationId(videoText, "Flyout-VideoItem-" + i.ToString(CultureInfo.InvariantCulture));

                AutomationProperties.SetName(videoText, videoItem.Title);
                AutomationProperties.SetName(videoText.VideoWatchButton, videoText.VideoWatchButtonText);

                // Items without their own image use the config's DefaultItemImage from the
                // package. If that cannot be loaded either, StandardFlyoutVideoItemLoadImage falls
                // back to the grey placeholder.
                if (!string.IsNullOrEmpty(videoItem.ImageLocation))
                {
                    StandardFlyoutVideoItemLoadImage(videoText, videoItem.ImageLocation);
                }
                else
                {
                    StandardFlyoutVideoItemLoadImage(videoText, "rsrc://Images/" + this.buttonConfig.DefaultItemImage);
                }

                videoItemsControl.AddItem(videoText);

                // Now that we have done something, stop the loading animation.
                this.flyoutWindow.LoadingAnimaion.StopAnimation();
            }

            // An empty result is neither shown nor cached.
            if (videoItemsControl.Count > 0)
            {
                this.flyoutContent.FlyoutContentControl.Content = videoItemsControl;
                this.contentCache[selectedIndex] = videoItemsControl;
            }
            else
            {
                this.flyoutContent.FlyoutContentControl.Content = null;
            }
        }

        /// <summary>
        ///  Accordion item behavior.
        /// </summary>
        /// <param name="sender"> StandardFlyoutAccordionItem clicked </param>
        private void AccordionItemClick(StandardFlyoutAccordionItem sender)
        {
            this.ItemClick(sender.Tag as Item);
        }

        /// <summary>
        ///  Video item behavior.
        /// </summary>
        /// <param name="sender"> StandardFlyoutVideoItem clicked </param>
        private void VideoItemClick(StandardFlyoutVideoItem sender)
        {
            this.ItemClick(sender.Tag as Item);
        }

        /// <summary>
        ///  Handles clicks on items, always for video item and accordion items
        /// </summary>
        /// <param name="item">Item to handle the click</param>
        private void ItemClick(Item item)
        {
            // When a registered program starts, the item's link is logged but not opened. The ping
            // is sent only after a successful launch, and only when a ping URL is set.
            bool exeLaunched = false;

            if (item != null && item.LaunchProcess)
            {
                exeLaunched = App.CurrentInstance.ProcessLauncher.LaunchProcessFromRegistry(item.ExeRegHive, item.ExeRegKey, item.ExeRegValue);

                if (exeLaunched && !string.IsNullOrEmpty(item.ExePingUrl))
                {
                    ToolbarEvents.Instance.FireSendExeLaunchPing(item.ExePingUrl);
                }
            }

            // The link host is logged whether or not a program was launched.
            if (item != null && item.Link != null)
            {
                // For diagnostics reporting of user interaction in gadget
                Logging.Current.SeaportAppend("ar", item.Link.Host, App.ResourceMgr, App.AppVersion);

                // Only launch page if we didn't get an exe launch
                if (!exeLaunched)
                {
                    ObsidianHelper.Navigate(item.Link.AbsoluteUri);
                }
            }

            // Every item click closes the flyout.
            this.ClosePopUp();
        }

        /// <summary>
        /// Header icon behavior.
        /// </summary>
        /// <param name="sender"> TitleContainer clicked </param>
        private void HeaderIconClick(TitleContainer sender)
        {
            ObsidianHelper.Navigate(sender.IconLink.AbsoluteUri);
            this.ClosePopUp();
        }

        /// <summary>
        /// Hedaer title behavior.
        /// </summary>
        /// <param name="sender"> TitleContainer clicked </param>
        private void HeaderTitleClick(TitleContainer sender)
        {
            ObsidianHelper.Navigate(sender.TitleLink.AbsoluteUri);
            this.ClosePopUp();
        }

        /// <summary>
        /// Footer settings behavior.
        /// </summary>
        /// <param name="sender"> OptionsContainer clicked </param>
        private void FooterSettingsButtonClick(OptionsContainer sender)
        {
            // The settings control is created once and kept in the expansion area. Later openings
            // reuse it.
            SettingsFlyoutControlMSNButton settingsContentControl = this.flyoutWindow.WindowExpansionContent.Content as SettingsFlyoutControlMSNButton;

            // Toggles off the settings window if window is already expanded when settings button is clicked again
            if (this.flyoutWindow.IsExpanded)
            {
                this.CollapseExpansion();
            }
            else
            {
                if (settingsContentControl == null)
                {
                    settingsContentControl = new SettingsFlyoutControlMSNButton(sender.SettingsButtonId);

                    this.flyoutWindow.WindowExpansionContent.Content = settingsContentControl;
                }

                // Expands settings window
                settingsContentControl.AddTabStops();
                this.flyoutWindow.ExpandWindow();
                // The width goes from 580 to 780. Expansion happens only while collapsed, and
                // CollapseExpansion resets to 580 rather than subtracting, so the width cannot
                // drift.
                this.currentWindowWidth += 200;
                FlyoutMgr.ResizeOpenedFlyout(this.currentWindowWidth, (int)this.flyoutWindow.Height);
            }
        }

        /// <summary>
        /// Remove the expanded settings control and collapse the window back to its original size
        /// </summary>
        private void CollapseExpansion()
        {
            // Collapse the expanded area
            SettingsFlyoutControlMSNButton settingsContentControl = this.flyoutWindow.WindowExpansionContent.Content as SettingsFlyoutControlMSNButton;
            if (settingsContentControl != null)
            {
                settingsContentControl.RemoveTabStops();
            }

            this.flyoutWindow.CollapseWindow();

            // This must match the initial currentWindowWidth.
            this.currentWindowWidth = 580;
            FlyoutMgr.ResizeOpenedFlyout(this.currentWindowWidth, (int)this.flyoutWindow.Height);
        }

        /// <summary>
        ///  For safety, this function is called whenever user clicks outside of the popup.
        /// </summary>
        private void ClosePopUp()
        {
            // Closing must happen only once. Window Close, app DestroyingControl, window
            // deactivation and every click handler can all call this. Only the first call flushes,
            // cleans up and fires the closed events. The flag is never reset, so this instance
            // cannot be reused after it has closed.
            if (!this.flyoutDeactivated)
            {
                this.flyoutDeactivated = true;

                // Start timing.
                App.CurrentInstance.CloseTrace = Tracing.Instance.BeginTrace("TracePerformance", "ChannelFlyout.xaml.cs", Utilities.FormatTraceMessage(this.buttonCategory, string.Empty, "Close Channel flyout"));
                // Usage is written back to storage before cleanup and before the log flush.
                this.FlushUsageData();
                this.CleanUp();

                // This sends the entries appended during this flyout's life, including those from
                // the constructor, tab changes and clicks.
                Logging.Current.SeaportFlush();

                // Let SettingsMgr know none of our children are active
                ToolbarEvents.Instance.FireChannelFlyoutClosed();
                ToolbarEvents.Instance.FireChildChannelFlyoutClosed(this.buttonConfig.Id);

                // The window closes last, after the closed events have been fired.
                FlyoutMgr.CloseOpenedFlyout();
            }
        }

        /// <summary>
        ///  For unsubscribe all events and removing unused controls.
        /// </summary>
        private void CleanUp()
        {
            // dispose all cached content
            foreach (UserControl content in this.contentCache.Values)
            {
                // Only cached controls that implement IDisposable are disposed.
                IDisposable disposable = content as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            // Footer
            if (this.footer != null)
            {
                // Removal is a no-op when the handler was never added, as happens when
                // BreakingNews is off.
                this.footer.SettingsButtonClick -= new OptionsContainer.OptionsContainerControlClick(this.FooterSettingsButtonClick);
            }

            // Header
            this.flyoutContent.TitleContainerControl.TitleClick -= new TitleContainer.TitleContainerControlClick(this.HeaderTitleClick);
            this.flyoutContent.TitleContainerControl.IconClick -= new TitleContainer.TitleContainerControlClick(this.HeaderIconClick);

            // Behavior
            ToolbarEvents.Instance.FlyoutContentDownloaded -= new Action<string>(this.OnFlyoutContentDownloaded);
            this.flyoutContent.VerticalTabsListBox.SelectionChanged -= new SelectionChangedEventHandler(this.FeedsSelectionChanged);
            WindowEvents.Instance.MouseWheel -= new WindowEvents.MouseWheelHandler(this.MouseWheelEventHandler);
            WindowEvents.Instance.WindowDeactivated -= new WindowEvents.WindowDeactivatedHandler(this.OnFlyoutWindowDeactivated);
            this.flyoutWindow.Collapse -= new ExpandableWindow.CollapseExpansion(this.CollapseExpansion);
            App.CurrentInstance.DestroyingControl -= new Action(this.ClosePopUp);
            this.flyoutWindow.Close -= new ExpandableWindow.CloseWindow(this.ClosePopUp);

            // clean up the flyout window
            this.flyoutWindow.Dispose();
        }

        /// <summary>
        /// Flush usage data.
        /// </summary>
        private void FlushUsageData()
        {
            ObsidianUtils.FlushUsageData(this.usage, App.Storage);
        }

        /// <summary>
        ///  For OnWindowDeactivated event.
        /// </summary>
        /// <param name="src"> Event source </param>
        /// <param name="e"> Event args </param>
        private void OnFlyoutWindowDeactivated(object src, EventArgs e)
        {
            this.ClosePopUp();
        }

        /// <summary>
        /// MouseWheel Event Handler
        /// </summary>
        /// <param name="source">Event source</param>
        /// <param name="e">MouseWheelEventArgs</param>
        private void MouseWheelEventHandler(object source, MouseWheelEventArgs e)
        {
            // Propagate to accordion/video list
            this.flyoutContent.HandleMouseWheelEvent(e.ZDelta * App.SystemInformation.GetMouseWheelScrollMultiple);
        }

        /// <summary>
        /// For when flyout content downloaded.
        /// </summary>
        /// <param name="data"> String sent by FireFlyoutContentDownloaded </param>
        private void OnFlyoutContentDownloaded(string data)
        {
            // Data should look like "Category|TabId".
            string[] strings = data.Split('|');

            if (strings.Length > 1 && string.Compare(strings[0], this.buttonCategory, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(strings[1], this.currentSelectedFeed, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Null content means the selected tab had nothing to show. Rerunning the selection
                // handler loads it now that data exists. The handler reads neither argument, so
                // passing nulls is fine.
                if (this.flyoutContent.FlyoutContentControl.Content == null)
                {
                    // If we do not have a flyout yet, we just load our full content in case it becomes available
                    this.FeedsSelectionChanged(null, null);
                }
                else
                {
                    // It is possible the just a single image arrived, maybe the rest did not (we call FlyoutContentDownloaded once we load a single image)
                    // So do a search of ours for this particular image, else get it and do a notify
                    // Data should look like "Category|TabId|ImageLocation".
                    if (strings.Length > 2)
                    {
                        // Single-image refresh applies only to video content. Accordion images are
                        // not updated here.
                        StandardFlyoutVideoContent flyoutContentControl = this.flyoutContent.FlyoutContentControl.Content as StandardFlyoutVideoContent;

                        if (flyoutContentControl != null)
                        {
                            string imageLocation = strings[2];
                            for (int i = 0; i < flyoutContentControl.Count; i++)
                            {
                                StandardFlyoutVideoItem videoItem = flyoutContentControl[i];
                                if (videoItem.Tag is Item)
                                {
                                    Item feedVideoItem = (Item)videoItem.Tag;
                                    if (string.Equals(feedVideoItem.ImageLocation, imageLocation, StringComparison.OrdinalIgnoreCase))
                                    {
                                        StandardFlyoutVideoItemLoadImage(videoItem, imageLocation);
                                        // Only the first item with this image location is
                                        // refreshed.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs usage for a feed. If diagnostics is disabled, it will log only bot clicks.
        /// </summary>
        /// <param name="feedName">Name of the feed.</param>
        /// <param name="categoryName">Category name of the feed.</param>
        private void LogUsageForFeed(string feedName, string categoryName)
        {
            // The key joins the feed name and category with no separator, so "Top" and "News" give
            // "TopNews". A repeat visit overwrites the time, and the data is written only on
            // close.
            this.usage[feedName + categoryName] = DateTime.Now;
        }
    }
}
