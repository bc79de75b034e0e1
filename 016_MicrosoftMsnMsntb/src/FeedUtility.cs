namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;
    using Microsoft.Msn.Msntb.Config;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// Utility class used to build the feeds for the dashboard.
    /// </summary>
    public static class FeedUtility
    {
        /// <summary>
        /// Client may encounter the following display types in the data.xml. 
        /// </summary>
        public class DisplayTypes
        {
            /// <summary>
            /// Normal displaytype
            /// </summary>
            public const string Normal = "normal";

            /// <summary>
            /// Video displaytype
            /// </summary>
            public const string Video = "video";

            /// <summary>
            /// Photos displaytype
            /// </summary>
            public const string Photos = "photos";

            /// <summary>
            /// Scores displaytype
            /// </summary>
            public const string Scores = "scores";
        }

        /// <summary>
        /// Creates a new item based on incoming xml from the feed.
        /// </summary>
        /// <param name="feedItem">XML element for a single article.</param>
        /// <param name="isAppendSysParamsToLink">
        /// When set to true, appends the msn system params to the end of the item link.
        /// </param>
        /// <param name="buttonCategory">category of the current button</param>
        /// <returns>A feed item built based on the XML.</returns>
        internal static Item AddItem(XElement feedItem, bool isAppendSysParamsToLink, string buttonCategory)
        {
            Item item = new Item();
            // A missing element leaves its field at its default; no field is required.
            XElement element = feedItem.Element("title");
            if (element != null)
            {
                item.Title = element.Value.Trim();
            }

            element = feedItem.Element("link");
            // A link is kept only when it is a well-formed absolute URI; relative or malformed
            // links leave Link null.
            if (element != null && Uri.IsWellFormedUriString(element.Value, UriKind.Absolute))
            {
                if (isAppendSysParamsToLink)
                {
                    MsnChannelConfig channelConfig = null;
                    // When the category has no channel config, Link stays null even though the
                    // source link was valid.
                    if (SettingsConfig.Instance.MsnChannels.TryGetValue(buttonCategory, out channelConfig))
                    {
                        item.Link = new Uri(Utilities.AppendQueryParams(element.Value, channelConfig.AdditionalLinkParams));
                    }
                }
                else
                {
                    Uri link;
                    // The string already passed the absolute check above, so this yields an
                    // absolute Uri. Link is null only if creation still fails.
                    Uri.TryCreate(element.Value, UriKind.RelativeOrAbsolute, out link);
                    item.Link = link;
                }
            }

            element = feedItem.Element("description");
            if (element != null)
            {
                item.Description = FilterText(element.Value.Trim());
            }

            element = feedItem.Element("imageLocation");
            if (element != null)
            {
                item.ImageLocation = element.Value;
            }

            element = feedItem.Element("pubDate");
            if (element != null)
            {
                // An unparsable date becomes DateTime.MinValue, which also equals the value when
                // pubDate is absent. Under descending sort such items go last.
                DateTime date = DateTime.MinValue;
                if (DateTime.TryParse(element.Value, out date))
                {
                    item.PubDate = date;
                }
                else
                {
                    item.PubDate = DateTime.MinValue;
                }
            }

            element = feedItem.Element("imageAttribution");
            if (element != null)
            {
                item.ImageAttribution = element.Value;
            }

            element = feedItem.Element("images");
            if (element != null)
            {
                IEnumerable<XElement> imgs = element.Elements("imageLocation");
                // Images has no setter, so entries are added to the item's own list, which is
                // never null.
                List<string> images = item.Images;
                foreach (XElement img in imgs)
                {
                    images.Add(img.Value);
                }
            }

            element = feedItem.Element("exe");
            if (element != null)
            {
                // Casting a missing XAttribute to string gives null rather than throwing.
                item.ExeRegHive = (string)element.Attribute("hive");
                item.ExeRegKey = (string)element.Attribute("key");
                item.ExeRegValue = (string)element.Attribute("value");
                item.ExePingUrl = (string)element.Attribute("pingUrl");
                // Launching needs hive, key and value all non-empty. The ping URL is optional.
                item.LaunchProcess =
                    !string.IsNullOrEmpty(item.ExeRegHive) &&
                    !string.IsNullOrEmpty(item.ExeRegKey) &&
                    !string.IsNullOrEmpty(item.ExeRegValue);
            }

            return item;
        }

        /// <summary>
        /// Filter text.
        /// </summary>
        /// <param name="unfilteredText">The text to filter</param>
        /// <returns>The filtered text.</returns>
        internal static string FilterText(string unfilteredText)
        {
            // Null or empty input returns an empty string, so callers never get null back.
            if (string.IsNullOrEmpty(unfilteredText))
            {
                return string.Empty;
            }

            // CR, LF and form feed are removed, then the ends are trimmed; "a\r\nb " becomes "ab".
            // Tabs are kept.
            string filteredText = Regex.Replace(unfilteredText, @"[\r\n\f]", string.Empty).Trim();
            return filteredText;
        }

        /// <summary>
        /// Built a feed from the data returned by the dynamic configuration.
        /// </summary>
        /// <param name="buttonCategory">The category to build the feed for.</param>
        /// <param name="feedId">The feed Id containing the article's XML data.</param>
        /// <returns>A new feed containing all the items available in the feed.</returns>
        internal static Feed BuildDynamicCategoryDataForButtonFeed(string buttonCategory, string feedId)
        {
            // Returns null when the data file is missing or empty, or when it has no Feed element.
            Feed result = null;
            
            // get the xml file for the feed data
            string feedXmlContent = ReadContentFile(buttonCategory, feedId);

            // UI only needs one feed data
            StandardButtonFeedData standardButtonFeedData = BuildCategoryDataFromContent(buttonCategory, feedXmlContent, false);

            if (standardButtonFeedData.Feeds != null && standardButtonFeedData.Feeds.Count > 0)
            {
                // Only the first Feed in the document is used. Item links are taken as given,
                // without channel params.
                result = standardButtonFeedData.Feeds[0];
            }
            
            return result;
        }

        /// <summary>
        /// Built a feed from the data returned by the static configuration.
        /// </summary>
        /// <param name="buttonCategory">The category to build the feed for.</param>
        /// <param name="feedId">The feed Id containing the article's XML data.</param>
        /// <returns>A new feed containing all the items available in the feed.</returns>
        internal static Feed BuildStaticCategoryDataForButtonFeed(string buttonCategory, string feedId)
        {
            Feed result = null;
            // The indexer assumes the category is configured, unlike the TryGetValue lookups
            // elsewhere. If several entries share the id, the last match wins.
            foreach (ArticleDataConfig data in SettingsConfig.Instance.ArticleDataSources[buttonCategory])
            {
                // Check if feed id match that in config file
                if (data.Id == feedId)
                {
                    // Get the static data
                    string feedXmlContent = data.StaticData;
                    // Static data gets the category's channel link params appended to each item
                    // link.
                    StandardButtonFeedData standardButtonFeedData = BuildCategoryDataFromContent(buttonCategory, feedXmlContent, true);
                    if (standardButtonFeedData.Feeds != null && standardButtonFeedData.Feeds.Count > 0)
                    {
                        result = standardButtonFeedData.Feeds[0];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Built a feed from the data returned by the static configuration.
        /// </summary>
        /// <param name="buttonCategory">The category to build the feed for.</param>
        /// <returns>A new feed containing all the items available in all the feeds.</returns>
        internal static StandardButtonFeedData BuildStaticCategoryDataForButton(string buttonCategory)
        {
            // Bundled data is read from content/<category>/data.xml.
            string staticData = App.ResourceMgr.GetTextFile("content/" + buttonCategory + "/data.xml");

            return BuildCategoryDataFromContent(buttonCategory, staticData, true);
        }

        /// <summary>
        /// Build the feed from the xml string
        /// </summary>
        /// <param name="buttonCategory">The category to build the feed for.</param>
        /// <param name="feedXmlContent">
        /// The xml content containing the feeds we want.
        /// </param>
        /// <param name="isAppendSysParamsToItemLinks">
        /// params to content links
        /// </param>
        /// <returns>A feed built from the xml.</returns>
        private static StandardButtonFeedData BuildCategoryDataFromContent(string buttonCategory, string feedXmlContent, bool isAppendSysParamsToItemLinks)
        {
            StandardButtonFeedData standardButtonFeedData = new StandardButtonFeedData();
            // Empty or null content leaves Feeds null, so callers must check for null before
            // Count.
            if (!string.IsNullOrEmpty(feedXmlContent))
            {
                List<Feed> buttonFeeds = null;

                try
                {
                    XDocument doc = XDocument.Parse(feedXmlContent);

                    // This query is lazy, so the foreach below builds fresh Feed objects. Items
                    // are therefore attached through Feeds[i], which keeps them on the instances
                    // in the returned list.
                    IEnumerable<Feed> feeds = doc.Descendants("Feed").Select(
                        feed => new Feed()
                        {
                            Name = (string)feed.Attribute("name"),
                            TabCode = (string)feed.Attribute("tabcode"),
                            DisplayType = (string)feed.Attribute("displaytype"),
                        });
                    buttonFeeds = feeds.ToList();
                    standardButtonFeedData.Feeds = buttonFeeds;

                    int i = 0;
                    foreach (Feed feed in feeds)
                    {
                       // An item is matched by its direct parent's name attribute, so items must
                       // sit directly under a Feed. A parent without a name throws
                       // NullReferenceException, which is caught below. Feeds sharing a name
                       // receive each other's items.
                       IEnumerable<XElement> items =
                            from item in doc.Descendants("item")
                            where item.Parent.Attribute("name").Value == feed.Name
                            select item;

                        standardButtonFeedData.Feeds[i].Items = new List<Item>();
                        Random rand = new Random();
                        foreach (XElement item in items)
                        {
                            Item itm = AddItem(item, isAppendSysParamsToItemLinks, buttonCategory);
                            List<ArticleDataConfig> datas = null;
                            if (SettingsConfig.Instance.ArticleDataSources.TryGetValue(
                                                    buttonCategory, out datas))
                            {
                                foreach (ArticleDataConfig data in datas)
                                {
                                    // This match is case-sensitive, while UpdateFeedInfo matches
                                    // names ignoring case. If several config entries share the
                                    // name, the last one sets the sort.
                                    if (feed.Name == data.Name)
                                    {
                                        // set sorting order
                                        itm.Sort = data.SortOrder;
                                    }
                                }
                            }

                            // set sorting random order
                            itm.Rand = rand.Next(Int32.MinValue, Int32.MaxValue);

                            standardButtonFeedData.Feeds[i].Items.Add(itm);
                        }

                        standardButtonFeedData.Feeds[i].Items.Sort();

                        // UpdateFeedInfo rewrites every feed in the list from config on each pass;
                        // repeating it gives the same values.
                        UpdateFeedInfo(buttonFeeds, buttonCategory);

                        i++;
                    }
                }
                catch (NullReferenceException e)
                {
                    // Feeds already assigned stay in the result. Feeds after the failing one keep
                    // null Items.
                    Tracing.Instance.LogTrace("TraceError", "FeedUtility", "No name attribute on feed for " + buttonCategory);
                    Tracing.Instance.LogTrace("TraceError", "FeedUtility", e.Message + e.StackTrace);
                }
                catch (XmlException e)
                {
                    // Parsing fails before Feeds is assigned, so the result has null Feeds.
                    Tracing.Instance.LogTrace("TraceError", "FeedUtility", "Error parsing feed for " + buttonCategory);
                    Tracing.Instance.LogTrace("TraceError", "FeedUtility", e.Message + e.StackTrace);
                }
            }

            return standardButtonFeedData;
        }

        /// <summary>
        /// Read the data.xml from HD.
        /// </summary>
        /// <param name="category">Current category</param>
        /// <param name="feedId">Id of the feed</param>
        /// <returns>Return the article file.</returns>
        private static string ReadContentFile(string category, string feedId)
        {
            // get content path
            string categoryPath = ObsidianUtils.GetPathForCategoryData(category);

            // get the name of the data file
            string articleDataFileName = ObsidianUtils.GetFeedDataFileName(feedId);

            // get the xml file for the feed data
            string feedXmlContent = App.Storage.GetStringValue(categoryPath, articleDataFileName, false);

            // This may be null or empty; BuildCategoryDataFromContent treats both as no feeds.
            return feedXmlContent;
        }

        /// <summary>
        /// Update the feed info
        /// Sorting order, display type and Id of a feed.
        /// </summary>
        /// <param name="buttonFeeds">All feeds for a given button</param>
        /// <param name="buttonCategory">Current button category</param>
        private static void UpdateFeedInfo(List<Feed> buttonFeeds, string buttonCategory)
        {
            // Config overrides display type, breaking news and tab code by case-insensitive name.
            // A feed with no matching entry keeps its data.xml values, which may be null.
            if (SettingsConfig.Instance.ArticleDataSources.ContainsKey(buttonCategory) && SettingsConfig.Instance.ArticleDataSources[buttonCategory].Count != 0)
            {
                foreach (ArticleDataConfig data in SettingsConfig.Instance.ArticleDataSources[buttonCategory])
                {
                    foreach (Feed feed in buttonFeeds)
                    {
                        if (string.Compare(feed.Name, data.Name, System.StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Assigning the displaytype by the highest priority
                            // 1.set by ynews/y2/msnportal pages
                            // 2.set by staticConfig.xml
                            // 3.set by data.xml 
                            feed.DisplayType = data.DisplayType.ToString();
                            feed.IsBreakingNewsFeed = data.BreakingNews;
                            feed.TabCode = data.TabCode;
                            // Each config entry updates only the first feed whose name matches.
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (Feed feed in buttonFeeds)
                {
                    if (string.IsNullOrEmpty(feed.DisplayType))
                    {
                        // This matches DisplayTypes.Normal and applies only when data.xml gave no
                        // display type.
                        feed.DisplayType = "normal";
                    }

                    if (feed.TabCode == null)
                    {
                        feed.TabCode = string.Empty;
                    }
                }
            }
        }
    }
}
