using System;
using System.Collections.Generic;
using Microsoft.Msn.Msntb.Config;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Represents a single feed and the metadata for the feed.
    /// </summary>
    public class Feed
    {
        /// <summary>
        /// Feed Id.
        /// </summary>
        private string id;

        /// <summary>
        /// Feed name.
        /// </summary>
        private string name;

        /// <summary>
        /// The display type associated with the feed.
        /// </summary>
        private string displayType;

        /// <summary>
        /// The items available in this feed.
        /// </summary>
        private List<Item> items;

        /// <summary>
        /// Is the feed a breaking news feed.
        /// </summary>
        private bool isBreakingNewsFeed;

        /// <summary>
        /// the pivot for this feed in the Ynews/Sports covers
        /// </summary>
        private string tabCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="Feed"/> class.
        /// </summary>
        internal Feed()
        {
        }

        // overload to create a new feed from an ArticleDataConfig
        internal Feed(ArticleDataConfig article)
        {
            // Only this constructor sets Id and Type. Feeds built from XML through the
            // parameterless constructor keep a null Id and the default Type.
            this.id = article.Id;
            this.name = article.Name;
            // The display type is stored as its string form, the same conversion UpdateFeedInfo
            // applies when config overrides data.xml.
            this.displayType = article.DisplayType.ToString();
            this.isBreakingNewsFeed = article.BreakingNews;
            this.tabCode = article.TabCode;
            this.Type = article.Type;
        }

        /// <summary>
        /// Gets the Id of the feed.
        /// </summary>
        internal string Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets or sets the name of the feed.
        /// </summary>
        internal string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of content this feed contains.
        /// </summary>
        internal string DisplayType
        {
            get
            {
                return this.displayType;
            }

            set
            {
                this.displayType = value;
            }
        }

        /// <summary>
        /// Gets or sets the listing of items available in the feed.
        /// </summary>
        internal List<Item> Items
        {
            get
            {
                // This is null until assigned. BuildCategoryDataFromContent gives each parsed feed
                // a new list before adding items.
                return this.items;
            }

            set
            {
                this.items = value;
            }   
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is a breaking news feed.
        /// </summary>
        internal bool IsBreakingNewsFeed
        {
            get
            {
                return this.isBreakingNewsFeed;
            }

            set
            {
                this.isBreakingNewsFeed = value;
            }
        }

        // for the Y covers
        internal string TabCode
        {
            get
            {
                // A parsed feed may hold null here until UpdateFeedInfo copies the configured
                // value or sets the empty-string default.
                return this.tabCode;
            }

            set
            {
                this.tabCode = value;
            }
        }

        /// <summary>
        /// The setter is private, so the type is fixed when the feed is built from an
        /// ArticleDataConfig.
        /// </summary>
        internal FeedType Type { get; private set; }        
    }
}
