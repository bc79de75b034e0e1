namespace Microsoft.Msn.Msntb
{
    using System.Collections.Generic;

    /// <summary>
    /// FeedData represents the resuts after combining data.xml with staticconfig 
    /// </summary>
    public class StandardButtonFeedData 
    {
        /// <summary>
        /// This is null until content is parsed. Callers check both null and Count before reading
        /// Feeds[0].
        /// </summary>
        private List<Feed> feeds;

        /// <summary>
        /// Gets or sets the default feedData
        /// </summary>
        internal List<Feed> Feeds
        {
            get
            {
                return this.feeds;
            }

            set
            {
                this.feeds = value;
            }
        }
    }
}
