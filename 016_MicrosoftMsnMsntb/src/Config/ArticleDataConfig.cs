namespace Microsoft.Msn.Msntb.Config
{
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// How a feed's tab shows its items; the name is compared with the flyout's layouts.
    /// </summary>
    public enum ArticleDisplayType
    {
        Normal,
        Video,
        Carousel,
        Photos
    }

    /// <summary>
    /// Order of a feed's items: newest first, or shuffled.
    /// </summary>
    public enum ArticleSortOrder
    {
        desc,
        random
    }

    /// <summary>
    /// Where a feed's items come from: an RSS feed the refresh task downloads, the StaticData of
    /// the settings, or a list feed the task does not download.
    /// </summary>
    public enum FeedType
    {
        Rss,
        Static,
        list
    }

    /// <summary>
    /// How a breaking-news feed is read; a Tds feed keeps only its first item.
    /// </summary>
    public enum BreakingNewsFeedType
    {
        None,
        Tds
    }

    /// <summary>
    /// Which item images the refresh task downloads: the first item's, or every item's.
    /// </summary>
    public enum ImageDownloadType
    {
        First,
        Always
    }

    /// <summary>
    /// One feed of a channel (an ArticleData element under its Button). Times are milliseconds.
    /// </summary>
    public class ArticleDataConfig
    {
        internal ArticleDataConfig(XElement element)
        {
            this.Id = SettingsConfig.Read(element, "Id", (string)null);
            this.Name = SettingsConfig.Read(element, "Name", this.Id);
            this.DisplayType = SettingsConfig.Read(element, "DisplayType", ArticleDisplayType.Normal);
            this.BreakingNews = SettingsConfig.Read(element, "BreakingNews", false);
            this.BreakingNewsType = SettingsConfig.Read(element, "BreakingNewsType", this.BreakingNews ? BreakingNewsFeedType.Tds : BreakingNewsFeedType.None);
            this.TabCode = SettingsConfig.Read(element, "TabCode", string.Empty);
            this.Type = SettingsConfig.Read(element, "Type", FeedType.Rss);
            this.SortOrder = SettingsConfig.Read(element, "SortOrder", ArticleSortOrder.desc);
            this.Url = SettingsConfig.Read(element, "Url", (string)null);
            this.MaxItems = SettingsConfig.Read(element, "MaxItems", 20);
            this.Ttl = SettingsConfig.Read(element, "Ttl", 1800000);
            this.MinTtl = SettingsConfig.Read(element, "MinTtl", 0);
            this.MaxTtl = SettingsConfig.Read(element, "MaxTtl", int.MaxValue);
            this.OverridePublisherTtl = SettingsConfig.Read(element, "OverridePublisherTtl", false);
            this.UseCache = SettingsConfig.Read(element, "UseCache", false);
            this.DownloadImages = SettingsConfig.Read(element, "DownloadImages", ImageDownloadType.First);
            this.GetArticleLinkFromGuid = SettingsConfig.Read(element, "GetArticleLinkFromGuid", false);
            this.ClearExistingLinkParameters = SettingsConfig.Read(element, "ClearExistingLinkParameters", false);
            this.AdditionalLinkParameters = SettingsConfig.Read(element, "AdditionalLinkParameters", string.Empty);

            // The items of a Static feed are written inline, as the feed XML the flyout reads.
            XElement staticData = element.Element("StaticData");
            if (staticData != null && staticData.HasElements)
            {
                this.StaticData = staticData.Elements().First().ToString();
            }
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public ArticleDisplayType DisplayType { get; private set; }

        public bool BreakingNews { get; private set; }

        public BreakingNewsFeedType BreakingNewsType { get; private set; }

        public string TabCode { get; private set; }

        public FeedType Type { get; private set; }

        public ArticleSortOrder SortOrder { get; private set; }

        public string StaticData { get; private set; }

        public string Url { get; private set; }

        public int MaxItems { get; private set; }

        public int Ttl { get; private set; }

        public int MinTtl { get; private set; }

        public int MaxTtl { get; private set; }

        public bool OverridePublisherTtl { get; private set; }

        public bool UseCache { get; private set; }

        public ImageDownloadType DownloadImages { get; private set; }

        public bool GetArticleLinkFromGuid { get; private set; }

        public bool ClearExistingLinkParameters { get; private set; }

        public string AdditionalLinkParameters { get; private set; }
    }
}
