namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Msn.Msntb.Config;

    /// <summary>
    /// Represents a single item in a feed.
    /// </summary>
    public class Item : IComparable<Item>
    {
        /// <summary>
        /// Random number to support random sort
        /// </summary>
        private int rand;

        /// <summary>
        /// Item title.
        /// </summary>
        private string title;
        
        /// <summary>
        /// Link for this item.
        /// </summary>
        private Uri link;

        /// <summary>
        /// Description of the item.
        /// </summary>
        private string description;

        /// <summary>
        /// Location of images for this item.
        /// </summary>
        private string imageLocation;

        /// <summary>
        /// Attribution for the image.
        /// </summary>
        private string imageAttribution;

        /// <summary>
        /// Publication date for this item.
        /// </summary>
        private DateTime pubDate;

        /// <summary>
        /// Sort order of the feed this item belongs to
        /// </summary>
        private ArticleSortOrder sort;

        /// <summary>
        /// Gets or sets the title for this particular item.
        /// </summary>
        internal string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
            }
        }

        /// <summary>
        /// Gets or sets the link for this item.
        /// </summary>
        internal Uri Link
        {
            get
            {
                return this.link;
            }

            set
            {
                this.link = value;
            }
        }

        /// <summary>
        /// Gets or sets the description for the item.
        /// </summary>
        internal string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Gets or sets the location of the image.
        /// </summary>
        internal string ImageLocation
        {
            get
            {
                return this.imageLocation;
            }

            set
            {
                this.imageLocation = value;
            }
        }

        /// <summary>
        /// Gets or sets the attribution of the image.
        /// </summary>
        internal string ImageAttribution
        {
            get
            {
                return this.imageAttribution;
            }

            set
            {
                this.imageAttribution = value;
            }
        }

        /// <summary>
        /// Gets or sets the publication date for this article.
        /// </summary>
        internal DateTime PubDate
        {
            get
            {
                return this.pubDate;
            }

            set
            {
                this.pubDate = value;
            }
        }

        /// <summary>
        /// Gets the list of images available for this item.
        /// </summary>
        internal List<string> Images
        {
            get
            {
                // The backing list is created with the item, so this never returns null.
                return this.images;
            }
        }

        /// <summary>
        /// Gets or sets the sort order field
        /// </summary>
        internal ArticleSortOrder Sort
        {
            get
            {
                return this.sort;
            }

            set
            {
                this.sort = value;
            }
        }

        /// <summary>
        /// Sets the rand field
        /// </summary>
        internal int Rand
        {
            // This is write-only; the value is read only by CompareTo under random sort.
            set
            {
                this.rand = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this article includes an EXE that will be launched.
        /// </summary>
        internal bool LaunchProcess { get; set; }

        /// <summary>
        /// Gets or sets the EXE registry hive.
        /// </summary>
        internal string ExeRegHive { get; set; }

        /// <summary>
        /// Gets or sets the EXE registry key.
        /// </summary>
        internal string ExeRegKey { get; set; }

        /// <summary>
        /// Gets or sets the EXE registry value.
        /// </summary>
        internal string ExeRegValue { get; set; }

        /// <summary>
        /// Gets or sets the EXE ping URL.
        /// </summary>
        internal string ExePingUrl { get; set; }

        /// <summary>
        /// Implemnts IComparable for Item and compares this object 
        /// with other item and returns the -1, 0, or 1 as appropriate.
        /// <see cref="IComparable&lt;T&gt;"/>
        /// </summary>
        /// <param name="other">A second object to compare wth this one.</param>
        /// <returns>An integer comparison representing the sort order of these objects.
        /// <para>&gt;0 means that this object is higher in sort order than parameter object of this method</para>
        /// <para>=0 means that the both objects are equal based on the sort criterion</para>
        /// <para>&lt;0 means that this object is lower in sort order than parameter object of this method</para>
        /// </returns>
        public int CompareTo(Item other)
        {
            int result;
            // Only this item's Sort decides the order. Items in one feed get the same Sort, since
            // it is set per feed name. A null other throws.
            switch (Sort)
            {
                case ArticleSortOrder.random:
                    // The operands are swapped, so higher random values come first.
                    result = other.rand.CompareTo(rand);
                    break;
                case ArticleSortOrder.desc:
                    // Newest first; items with an unparsed or missing date (MinValue) come last.
                    result = other.PubDate.CompareTo(PubDate);
                    break;
                default:
                    // Any other sort order treats all items as equal, so no order among them is
                    // defined.
                    result = 0;
                    break;
            }

            return result;
        }
        private List<string> images = new List<string>();
    }
}
