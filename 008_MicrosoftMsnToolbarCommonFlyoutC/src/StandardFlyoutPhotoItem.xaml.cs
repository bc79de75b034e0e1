using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Standard flyout photo item
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class StandardFlyoutPhotoItem : ListBoxItem
    {
        #region Fields
        // height of a pair of images in the imageCollection stackpanel
        private const int StackPanelImageHeight = 40;

        // width of a pair of images in the imageCollection stackpanel
        private const int StackPanelImageWidth = 50;

        // height of a thumbnail image
        private const int ImageHeight = 80;

        // width of a thumbnail image
        private const int ImageWidth = 102;

        /// <summary>
        /// Keep track of the aggregate height of the page
        /// </summary>
        private double aggregateHeight;

        /// <summary>
        /// List of images in a (two images = image pair) collection
        /// </summary>
        private List<StandardFlyoutImage> imageList = new List<StandardFlyoutImage>();
        #endregion

        #region Constructors
        /// <summary>
        /// Photo Item Constructor
        /// </summary>
        public StandardFlyoutPhotoItem()
        {
            // Images are added later through AddPhoto or AddPhotoRange. Each call rebuilds the
            // layout.
            InitializeComponent();
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets this image collection's title.
        /// </summary>
        public string Title
        {
            get { return this.imageCollectionTitle.Text; }
            set { this.imageCollectionTitle.Text = value; }
        }
        #endregion

        #region Public Methods&Operators
        /// <summary>
        /// Gets the images of this collection.
        /// </summary>
        internal List<StandardFlyoutImage> ImageList
        {
            get { return this.imageList; }
        }

        /// <summary>
        /// This is the title height plus 40 per pair row and 80 per single image. Spacers are not
        /// counted.
        /// </summary>
        internal double AggregateHeight
        {
            get { return this.aggregateHeight; }
        }

        /// <summary>
        /// Add a photo and redo the UI elements.
        /// </summary>
        /// <param name="photo">Image to add</param>
        public void AddPhoto(StandardFlyoutImage photo)
        {
            this.imageList.Add(photo);
            // Layout is rebuilt, so VerticalPos and sizes are recomputed for every image, not just
            // the new one.
            this.AdjustLayout();
        }

        /// <summary>
        /// Append the photo in the given range.
        /// </summary>
        /// <param name="photos">Range of images to add</param>
        public void AddPhotoRange(StandardFlyoutImage[] photos)
        {
            this.imageList.AddRange(photos);
            this.AdjustLayout();
        }
        #endregion

        /// <summary>
        /// Automation peer for the photo item.
        /// </summary>
        /// <returns>a photo item automation peer</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new StandardFlyoutPhotoItemAutomationPeer(this);
        }

        #region Private methods
        /// <summary>
        /// Lays out the images in pairs, with a single large image for one without a pair.
        /// </summary>

        private void AdjustLayout()
        {
            // the layout is rebuilt from the top each time
            this.aggregateHeight = 0;

            if (!string.IsNullOrEmpty(this.imageCollectionTitle.Text))
            {
                // ActualHeight reflects the last layout pass, so a title that has not been laid
                // out yet adds 0.
                this.aggregateHeight += this.imageCollectionTitle.ActualHeight;
            }

            // Must clear it out before adding images otherwise previously added images will render too.
            foreach (UIElement child in this.imageCollection.Children)
            {
                StackPanel row = child as StackPanel;
                if (row != null)
                {
                    row.Children.Clear();
                }
            }

            this.imageCollection.Children.Clear();
            // Images are taken two at a time from the start. Example: 5 images give pairs (0,1),
            // (2,3) and a single 4, for heights 40 + 40 + 80 = 160 plus the title.
            for (int i = 0; i < this.imageList.Count; i += 2)
            {
                if (i + 1 < this.imageList.Count)
                {
                    // Both images of a pair share one row, so they get the same Y.
                    this.imageList[i].VerticalPos = this.aggregateHeight;
                    this.imageList[i + 1].VerticalPos = this.aggregateHeight;

                    this.aggregateHeight += StackPanelImageHeight;

                    // Paired thumbnails are 50x40, while a lone image gets the larger 102x80.
                    this.imageList[i].Height = StackPanelImageHeight;
                    this.imageList[i].Width = StackPanelImageWidth;
                    this.imageList[i + 1].Height = StackPanelImageHeight;
                    this.imageList[i + 1].Width = StackPanelImageWidth;

                    // create a pair of images and a divider
                    StackPanel stackPanel = new StackPanel();
                    stackPanel.Orientation = Orientation.Horizontal;
                    // Each row takes the collection panel's width, which is 102 in XAML.
                    stackPanel.Width = this.imageCollection.Width;
                    stackPanel.Children.Add(this.imageList[i]);
                    stackPanel.Children.Add(new HorizontalSpacer());
                    stackPanel.Children.Add(this.imageList[i + 1]);

                    this.imageCollection.Children.Add(stackPanel);

                    // a spacer follows every image pair but the first one
                    if (i > 0)
                    {
                        this.imageCollection.Children.Add(new VerticalSpacer());
                    }
                }
                else
                {
                    // if there is just an image that has no pair, we will just draw the
                    // big image and add it to the collection
                    this.imageList[i].VerticalPos = this.aggregateHeight;
                    // Only an odd count leaves an unpaired image, and it is always the last one.
                    this.aggregateHeight += ImageHeight;

                    this.imageList[i].Height = ImageHeight;
                    this.imageList[i].Width = ImageWidth;

                    this.imageCollection.Children.Add(this.imageList[i]);
                }
            }
        }
        #endregion
    }
}
