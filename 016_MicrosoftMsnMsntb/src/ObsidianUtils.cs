namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Media;
    using Microsoft.Msn.Msntb.Config;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// Helpers and names shared by the buttons, the flyouts and the refresh tasks: the content
    /// folders in the datastore, the element names of the RSS feeds read and of the category data
    /// written for the flyouts, and the refresh schedule.
    /// </summary>
    internal static class ObsidianUtils
    {
        // Datastore layout of the channel content.
        internal const string ContentStorageLocation = "Content";
        internal const string FeedImagesFileName = "Images";
        internal const string RefreshScheduleFileName = "RefreshSchedule.xml";
        internal const string BreakingNewsGleam = "BreakingNewsGleam";
        internal const string ImagePngFileExtension = ".png";
        internal const string ImageJpgFileExtension = ".jpg";

        // The refresh schedule: one element per feed with its next refresh times.
        internal const string RootElementForRefreshSchedule = "RefreshSchedule";
        internal const string InitialXmlStringForRefreshSchedule = "<RefreshSchedule />";
        internal const string NextRefreshTimeElement = "NextRefreshTime";
        internal const string OnErrorRefreshWaitTimeElement = "OnErrorRefreshWaitTime";
        internal const string StaleContentRefreshTimeElement = "StaleContentRefreshTime";

        /// <summary>
        /// Shortest wait in milliseconds after a failed download, and the shortest refresh taken
        /// from a feed's build date.
        /// </summary>
        internal const int OnErrorWaitTimeMin = 600000;

        /// <summary>
        /// Longest wait in milliseconds after repeated failed downloads.
        /// </summary>
        internal const int OnErrorWaitTimeMax = 14400000;

        // Elements of the RSS feeds downloaded (and of their Media RSS and content namespaces).
        internal const string ItemFeedElement = "item";
        internal const string TitleFeedElement = "title";
        internal const string LinkFeedElement = "link";
        internal const string DescriptionFeedElement = "description";
        internal const string PubDateFeedElement = "pubDate";
        internal const string GuidFeedElement = "guid";
        internal const string AuthorFeedElement = "author";
        internal const string CommentsFeedElement = "comments";
        internal const string EnclosureFeedElement = "enclosure";
        internal const string UrlAttribute = "url";
        internal const string ThumbFeedElement = "thumbnail";
        internal const string CreditElement = "credit";
        internal const string ArticleFeedTTLElement = "ttl";
        internal const string LastBuildDateElement = "lastBuildDate";
        internal const string ImageElement = "image";
        internal const string ImageSrcElement = "src";
        internal const string ImageAlternateTextElement = "alt";
        internal const string LifestyleCategoryName = "Lifestyle";

        // HTML markers of a description that is markup.
        internal const string HtmlPTag = "<p";
        internal const string HtmlDivTag = "<div";
        internal const string HtmlImageTag = "<img";
        internal const string ClosingTagInImageTag = ">";

        // The category data written for the flyouts: Category/Feed/item with title, link,
        // description, imageLocation and imageAttribution (read by FeedUtility).
        internal const string CategoryFeedElement = "Category";
        internal const string CategoryAttributeName = "name";
        internal const string FeedFeedElement = "Feed";
        internal const string FeedAttributeName = "name";
        internal const string FeedAttributeDownloadDate = "downloadDate";
        internal const string ImageLocationElement = "imageLocation";
        internal const string ImageAttributionFeedElement = "imageAttribution";
        internal const string RSSCategoryFeedElement = CategoryFeedElement;
        internal const string RSSFeedElement = FeedFeedElement;
        internal const string RSSItemFeedElement = ItemFeedElement;
        internal const string RSSTitleFeedElement = TitleFeedElement;
        internal const string RSSLinkFeedElement = LinkFeedElement;

        private const string ButtonOverridePath = "ButtonOverride";
        private const string DisabledValue = "Disabled";
        private const string UsageDataValue = "UsageData";

        /// <summary>
        /// The ids of the buttons the user hid; until the user chooses, the buttons the settings do
        /// not show by default.
        /// </summary>
        internal static List<string> GetDisabledButtons(Storage storage)
        {
            List<string> disabled = storage.GetMultiStringValue(ButtonOverridePath, DisabledValue, true);
            if (disabled == null)
            {
                disabled = new List<string>();
                foreach (ButtonConfigBase button in SettingsConfig.Instance.ButtonList)
                {
                    if (!button.DefaultButton)
                    {
                        disabled.Add(button.Id);
                    }
                }
            }

            return disabled;
        }

        internal static bool IsButtonEnabled(string id, Storage storage)
        {
            return id != null && !GetDisabledButtons(storage).Contains(id);
        }

        internal static string GetPathForCategoryData(string category)
        {
            return ContentStorageLocation + "\\" + category;
        }

        internal static string GetFeedDataFileName(string feedId)
        {
            return feedId + ".xml";
        }

        /// <summary>
        /// The price history URL of a symbol (StockSettings' GraphDataUrl with [text]).
        /// </summary>
        internal static string GetGraphDataUrl(string symbol)
        {
            string template = SettingsConfig.Instance.StockSettings.GraphDataUrl;
            return string.IsNullOrEmpty(template) ? null : template.Replace("[text]", Uri.EscapeDataString(symbol));
        }

        /// <summary>
        /// When each feed was last looked at, by feed name and category joined; stored as
        /// "key|round-trip time" lines.
        /// </summary>
        internal static Dictionary<string, DateTime> GetUsageData(Storage storage)
        {
            Dictionary<string, DateTime> usage = new Dictionary<string, DateTime>();
            List<string> lines = storage.GetMultiStringValue(ContentStorageLocation, UsageDataValue, false);
            if (lines != null)
            {
                foreach (string line in lines)
                {
                    int separator = line.LastIndexOf('|');
                    DateTime time;
                    if (separator > 0 && DateTime.TryParse(line.Substring(separator + 1), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
                    {
                        usage[line.Substring(0, separator)] = time;
                    }
                }
            }

            return usage;
        }

        internal static void FlushUsageData(Dictionary<string, DateTime> usage, Storage storage)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, DateTime> entry in usage)
            {
                lines.Add(entry.Key + "|" + entry.Value.ToString("o", CultureInfo.InvariantCulture));
            }

            storage.SetMultiStringValue(ContentStorageLocation, UsageDataValue, lines, false);
        }

        /// <summary>
        /// Gives every stop of the brush that color (single-colour themes).
        /// </summary>
        internal static void SetLinearColorBrush(LinearGradientBrush brush, Color color)
        {
            if (brush != null)
            {
                foreach (GradientStop stop in brush.GradientStops)
                {
                    stop.Color = color;
                }
            }
        }
    }
}
