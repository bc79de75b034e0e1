using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    ///  Standard flyout photo content.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class StandardFlyoutPhotoContent : UserControl, IMouseWheelHandler, IDisposable
    {
        #region Fields
        // double aggregate vertical position
        private double aggregateVerticalPos;

        // List of photos
        private List<List<StandardFlyoutImage>> photos = new List<List<StandardFlyoutImage>>();

        // currently selected photo
        private int currentMainImageIndex = -1;

        // currently selected photo set
        private int currentMainImageSetIndex = -1;

        // timer for animating the scroll viewing
        private DispatcherTimer scrollTimer = new DispatcherTimer();

        // used for synchronizing photoListScrollViewer
        private volatile object syncRoot = new object();

        // photo list scroll viewer
        private ScrollViewer photosScrollViewer;

        // scroll to vertical offset
        private double scrollToVerticalOffset;

        // mouse over
        private bool mouseOver = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Both navigation buttons start disabled. They stay that way until the first photo item is
        /// added.
        /// </summary>
        public StandardFlyoutPhotoContent()
        {
            InitializeComponent();

            this.prevImageButton.IsEnabled = false;
            this.nextImageButton.IsEnabled = false;

            scrollTimer.Tick += this.ScrollViewerAnimation;
            // Each 30 ms tick moves the list 8% of the remaining distance toward the target.
            scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);

            this.prevImageButton.Click += this.PrevImageButtonClick;
            this.photoItems.SelectionChanged += this.PhotoItemsSelectionChanged;
            this.photoItems.MouseEnter += this.PhotoItemsMouseEnter;
            this.photoItems.MouseLeave += this.PhotoItemsMouseLeave;
            this.nextImageButton.Click += this.NextImageButtonClick;
        }
        #endregion

        #region private Properties

        /// <summary>
        /// Returns the photo list ScrollViewer by navigating through the tree.
        /// </summary>
        private ScrollViewer PhotoListScrollViewer
        {
            get
            {
                // Found lazily because the list box template is only present once it is in the
                // visual tree. Until then this returns null, and every caller checks for that.
                if (this.photosScrollViewer == null)
                {
                    lock (this.syncRoot)
                    {
                        // The Grid items of the list box template have no names, so we
                        // navigate to the ScrollViewer item through the Grid items in the 
                        // visual tree: the ScrollViewer is the sixth child of the template's
                        // root Grid.
                        
                        if (this.photosScrollViewer == null && System.Windows.Media.VisualTreeHelper.GetChildrenCount(this.photoItems) > 0)
                        {
                            // The template's root Grid is the list box's only direct visual child.
                            Grid grid = System.Windows.Media.VisualTreeHelper.GetChild(this.photoItems, 0) as Grid;
                            if (grid != null && System.Windows.Media.VisualTreeHelper.GetChildrenCount(grid) > 5)
                            {
                                this.photosScrollViewer = System.Windows.Media.VisualTreeHelper.GetChild(grid, 5) as ScrollViewer;
                            }
                        }
                    }
                }

                return this.photosScrollViewer;
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose all allocated resources.
        /// </summary>
        public void Dispose()
        {
            // stop the timer
            scrollTimer.Stop();
            // Detaching the Tick handler means the timer no longer references this control. Other
            // event subscriptions are left in place.
            scrollTimer.Tick -= this.ScrollViewerAnimation;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Add a photo item (class that contains a list of photos).
        /// </summary>
        /// <param name="photoItem">Photo item to add</param>
        public void AddPhotoItem(StandardFlyoutPhotoItem photoItem)
        {
            // The item's own list is stored by reference, not copied.
            List<StandardFlyoutImage> images = photoItem.ImageList;
            this.photos.Add(images);

            // no image is currently set.. set the first one
            if (currentMainImageSetIndex < 0)
            {
                this.prevImageButton.IsEnabled = false;
                this.nextImageButton.IsEnabled = true;
                // If the first set has no images, SetMainImage rejects index (0, 0) and no main
                // image is shown.
                SetMainImage(0, 0);
            }

            // register every image of the set
            for (int j = 0; j < photoItem.ImageList.Count; j++)
            {
                // This set was just appended, so its index is the last one in photos.
                images[j].SetIndex = this.photos.Count - 1;
                images[j].Index = j;
                // Shifts the item-relative Y from AdjustLayout by the heights of all earlier
                // items. Example: the first item is 120 high and this image sits at 40 in the
                // second item, so it ends up at 160.
                images[j].VerticalPos += this.aggregateVerticalPos;
                images[j].MouseLeftButtonUp += this.StandardFlyoutImageMouseLeftButtonUp;
            }

            // photoItems and photos are filled in the same order. This keeps the list box's
            // SelectedIndex equal to a set index.
            this.photoItems.Items.Add(photoItem);
            this.aggregateVerticalPos += photoItem.AggregateHeight;
        }

        /// <summary>
        /// The list box scrolls only while the mouse is hovering over it.
        /// </summary>
        /// <param name="delta">the Y offset to add/subtract to the current vertical scrollbar position</param>
        public void HandleMouseWheelEvent(double delta)
        {
            // Wheel input is applied only while the mouse is over the photo list. The delta is
            // added directly to the current offset.
            if (this.mouseOver == true)
            {
                ScrollViewer scrollViewer = PhotoListScrollViewer;
                if (scrollViewer != null && scrollViewer.ScrollableHeight > 0)
                {
                    double verticalOffset = scrollViewer.VerticalOffset + delta;

                    // scroll to the new offset position
                    scrollViewer.ScrollToVerticalOffset(verticalOffset);
                }
            }
        }
        #endregion

        /// <summary>
        /// Create the automation peer for the flyout menu content - custom content in a flyout window.
        /// </summary>
        /// <returns>a content automation peer</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new StandardFlyoutPhotoContentAutomationPeer(this);
        }

        #region Private Methods

        /// <summary>
        /// Sets the main image to the given set and photo index
        /// </summary>
        /// <param name="setIndex">Collection index for the main image</param>
        /// <param name="photoIndex">Photo index</param>
        private void SetMainImage(int setIndex, int photoIndex)
        {
            // Out-of-range indices do nothing. That covers -1 from a cleared list selection and
            // empty sets.
            if (setIndex >= 0 && setIndex < this.photos.Count &&
                photoIndex >= 0 && photoIndex < this.photos[setIndex].Count)
            {
                // transition to the Unselected state
                if (this.currentMainImageSetIndex >= 0)
                {
                    // Skipped while currentMainImageSetIndex is -1, which means no main image has
                    // been shown yet.
                    this.photos[currentMainImageSetIndex][currentMainImageIndex].TransitionToUnselectedState();
                }

                // set the new main image
                StandardFlyoutImage newMainImage = this.photos[setIndex][photoIndex];
                // The main image shows the thumbnail's own ImageSource.
                this.mainImage.ImageSource = newMainImage.ImageSource;

                // set the image caption if
                if (!string.IsNullOrEmpty(newMainImage.ImageCaption))
                {
                    this.mainImageText.Text = newMainImage.ImageCaption;
                    this.mainImageText.Visibility = Visibility.Visible;
                }
                else
                {
                    // An empty or null caption hides the text block, so no earlier caption stays
                    // visible.
                    this.mainImageText.Visibility = Visibility.Collapsed;
                }

                // transition to the Selected state
                newMainImage.TransitionToSelectedState();

                // reset the current main image set and index
                currentMainImageSetIndex = setIndex;
                // Both indices are updated only after the new image has been shown.
                currentMainImageIndex = photoIndex;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Selecting a set shows its first image. Button states and scroll position are not changed
        /// here.
        /// </summary>
        private void PhotoItemsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // clicking the first image of the set would work
            this.SetMainImage(this.photoItems.SelectedIndex, 0);
        }

        /// <summary>
        /// Set the photo to the previous photo in the set.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrevImageButtonClick(object sender, RoutedEventArgs e)
        {
            int tempMainImageSetIndex = currentMainImageSetIndex;
            int tempMainImageIndex = currentMainImageIndex;

            // At the first image of a set, the target becomes the last image of the previous set.
            // At the very first image overall, the indices stay where they are.
            if (tempMainImageSetIndex >= 0 && tempMainImageIndex <= 0)
            {
                if (tempMainImageSetIndex > 0)
                {
                    --tempMainImageSetIndex;
                    tempMainImageIndex = this.photos[tempMainImageSetIndex].Count - 1;
                }
            }
            else
            {
                --tempMainImageIndex;
            }

            // Prev is disabled once the target is the very first image, set 0 index 0.
            if (tempMainImageSetIndex == 0 && tempMainImageIndex == 0)
            {
                this.prevImageButton.IsEnabled = false;
            }

            // Next is re-enabled unless the target is the last image of the last set.
            if (!(tempMainImageSetIndex == this.photos.Count - 1 && tempMainImageIndex == this.photos[this.photos.Count - 1].Count - 1))
            {
                this.nextImageButton.IsEnabled = true;
            }

            SetMainImage(tempMainImageSetIndex, tempMainImageIndex);
            UpdateScrollBar();
        }

        /// <summary>
        /// Set the photo to the next photo in the set.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextImageButtonClick(object sender, RoutedEventArgs e)
        {
            int tempMainImageSetIndex = currentMainImageSetIndex;
            int tempMainImageIndex = currentMainImageIndex;

            // At the last image of a set, the target becomes the first image of the next set. At
            // the very last image overall, the indices stay where they are.
            if (tempMainImageSetIndex >= 0 && tempMainImageIndex >= this.photos[tempMainImageSetIndex].Count - 1)
            {
                if (tempMainImageSetIndex < this.photos.Count - 1)
                {
                    ++tempMainImageSetIndex;
                    tempMainImageIndex = 0;
                }
            }
            else
            {
                ++tempMainImageIndex;
            }

            // Prev is enabled whenever the target is not the very first image.
            if (!(tempMainImageSetIndex == 0 && tempMainImageIndex == 0))
            {
                this.prevImageButton.IsEnabled = true;
            }

            if (tempMainImageSetIndex == this.photos.Count - 1 &&
                tempMainImageIndex == this.photos[this.photos.Count - 1].Count - 1)
            {
                this.nextImageButton.IsEnabled = false;
            }

            this.SetMainImage(tempMainImageSetIndex, tempMainImageIndex);
            this.UpdateScrollBar();
        }

        /// <summary>
        /// Handle the StandardFlyoutImageMouseLeftButtonUp event. It sets the selected image as the main image.
        /// </summary>
        /// <param name="sender">"this" (StandardFlyoutImage)</param>
        /// <param name="e">KO</param>
        void StandardFlyoutImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // get the image that sends out this event
            if (sender is StandardFlyoutImage)
            {
                // Marking the event handled stops the bubbling MouseLeftButtonUp from reaching
                // handlers further up the tree. Button states and scroll position are not changed
                // here.
                e.Handled = true;

                StandardFlyoutImage image = sender as StandardFlyoutImage;
                SetMainImage(image.SetIndex, image.Index);
            }
        }

        /// <summary>
        /// Perform a vertical scroll when a new photo item set is selected.
        /// </summary>
        void UpdateScrollBar()
        {
            // This is the list-wide Y that AddPhotoItem assigned, not the item-relative one.
            double verticalPos = this.photos[currentMainImageSetIndex][currentMainImageIndex].VerticalPos;

            // scroll to the selected image
            ScrollViewer scrollViewer = PhotoListScrollViewer;
            if (scrollViewer != null)
            {
                // Only the target is stored here, and the timer does the scrolling. A call during
                // an animation just retargets it.
                this.scrollToVerticalOffset = verticalPos;
                scrollTimer.Start();
            }
        }

        /// <summary>
        /// Display scroll animation between the altered image position and the current image position.
        /// </summary>
        /// <param name="obj">scroll timer object</param>
        /// <param name="eventArgs">KO</param>
        private void ScrollViewerAnimation(object obj, EventArgs eventArgs)
        {
            ScrollViewer scrollViewer = this.PhotoListScrollViewer;
            if (scrollViewer != null)
            {
                // current photo item viewport
                double currentViewport = scrollViewer.VerticalOffset;

                // if we are close enough to the new image, then snap the position to the new viewport
                // and no sense continuing any animations, so just stop the timer
                if ((scrollToVerticalOffset > currentViewport && currentViewport > scrollToVerticalOffset - 1) ||
                    (scrollToVerticalOffset < currentViewport && currentViewport < scrollToVerticalOffset + 1))
                {
                    // Snaps when within 1 pixel of the target, on either side.
                    scrollTimer.Stop();
                    scrollViewer.ScrollToVerticalOffset(scrollToVerticalOffset);
                    return;
                }

                // animate the scrollbar
                double newViewport = currentViewport + (scrollToVerticalOffset - currentViewport) * 0.08;
                // The step shrinks geometrically. Example: 100 px away, the first tick moves 8 px,
                // and it takes about 56 ticks (roughly 1.7 s) to get within 1 px.
                scrollViewer.ScrollToVerticalOffset(newViewport);
            }
        }

        /// <summary>
        /// This listbox should have a wheel scroll handling event when the mouse is hovering 
        /// over it. Before that stop all the animation timers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhotoItemsMouseEnter(object sender, MouseEventArgs e)
        {
            // stop the timer if you are scrolling here and the mouse is hovering over this listbox
            scrollTimer.Stop();
            // Stopping the animation keeps the timer from overriding the user's wheel scrolling.
            this.mouseOver = true;
        }

        /// <summary>
        /// The list box stops handling wheel scrolling once the mouse leaves it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhotoItemsMouseLeave(object sender, MouseEventArgs e)
        {
            this.mouseOver = false;
        }
        #endregion
    }
}
