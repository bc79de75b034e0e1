/*
 * A horizontal strip of offer image controls whose widths come from the rewards settings. It
 * scrolls with the mouse wheel only while the pointer is over it, and the Left and Right keys move
 * the selection one item at a time. AddOfferItem sizes each control and appends it, and the first
 * one added becomes the current item. Key handling moves the index field and the current item
 * together, then ScrollToCurrentIndex adds up the widths of the items before the selection to
 * bring it into view. Dispose unhooks the handlers and disposes each child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;

namespace Microsoft.Msn.Msntb.Rewards
{
    /// <summary>
    /// Gallery that hosts all the OfferImageControls
    /// </summary>
    public partial class RewardsGallery : UserControl, IMouseWheelHandler, IDisposable
    {
        /// <summary>
        /// Added to the configured image width for each slot, so the slot width and the viewport
        /// width both include it.
        /// </summary>
        public const double ImagePadding = 4;

        /// <summary>
        /// Set by MouseEnter and cleared by MouseLeave, so wheel scrolling only happens while the
        /// pointer is over the gallery.
        /// </summary>
        private bool mouseOver = false;
        /// <summary>
        /// Position of currentItem among the gallery's children, starting at 0 to match the first
        /// item added.
        /// </summary>
        private int index;
        private OfferImageControl currentItem;

        /// <summary>
        /// Constructor for RewardsGallery
        /// </summary>
        public RewardsGallery()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.RewardsGallery_Loaded);
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RewardGalleryMouseEnter);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RewardGalleryMouseLeave);
            this.imageGallery.KeyDown += new KeyEventHandler(this.ImageGallery_KeyDown);
        }

        private void RewardsGallery_Loaded(object sender, RoutedEventArgs e)
        {
            // The viewport shows three slots. For example, ImageWidth 100 gives (100 + 4) * 3 =
            // 312.
            this.imgScroller.Width = (SettingsConfig.Instance.RewardsSettings.ImageWidth + ImagePadding) * 3;
            // The panel width is based on the configured offer list count, not on how many
            // children have been added.
            this.imageGallery.Width = (SettingsConfig.Instance.RewardsSettings.ImageWidth + ImagePadding) * SettingsConfig.Instance.RewardsSettings.OfferList.Count;
        }

        /// <summary>
        /// Mouse Wheel callback
        /// </summary>
        /// <param name="delta">The amount the mouse will move horizontally to scroll the offers</param>
        public void HandleMouseWheelEvent(double delta)
        {
            // A ScrollableWidth of 0 means every offer already fits, so the wheel does nothing.
            if (this.mouseOver && this.imgScroller.ScrollableWidth > 0)
            {
                // Only scroll if we have available scrollable offers.
                double newPosition = this.imgScroller.HorizontalOffset + delta;
                this.imgScroller.ScrollToHorizontalOffset(newPosition);
            }
        }

        /// <summary>
        /// Add offers to the imageGallery StackPanel.
        /// </summary>
        /// <param name="offerItem">Reward offer to be added</param>
        public void AddOfferItem(OfferImageControl offerItem)
        {
            offerItem.Width = SettingsConfig.Instance.RewardsSettings.ImageWidth;
            offerItem.offerImage.Height = SettingsConfig.Instance.RewardsSettings.ImageHeight;

            // The first item added becomes the current item, matching the starting index of 0.
            if (this.imageGallery.Children.Count == 0)
            {
                this.currentItem = offerItem;
            }

            this.imageGallery.Children.Add(offerItem);
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            this.Loaded -= new RoutedEventHandler(this.RewardsGallery_Loaded);
            this.MouseEnter -= new System.Windows.Input.MouseEventHandler(this.RewardGalleryMouseEnter);
            this.MouseLeave -= new System.Windows.Input.MouseEventHandler(this.RewardGalleryMouseLeave);
            this.imageGallery.KeyDown -= new KeyEventHandler(this.ImageGallery_KeyDown);

            // Each child is disposed before the collection is cleared.
            foreach (OfferImageControl item in this.imageGallery.Children)
            {
                item.Dispose();
            }

            this.imageGallery.Children.Clear();
        }

        private void RewardGalleryMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.mouseOver = true;
        }

        private void RewardGalleryMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.mouseOver = false;
        }

        private void ImageGallery_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    // At the first item the index stays put, but the view is still scrolled so the
                    // selection comes back into sight.
                    if (this.index > 0)
                    {
                        // Select the previous item.
                        this.currentItem = this.imageGallery.Children[--this.index] as OfferImageControl;
                        this.currentItem.Focus();
                    }

                    // Move one item to the left.
                    this.ScrollToCurrentIndex();
                    break;
                case Key.Right:
                    // Stops at the last child, so the index never passes Children.Count - 1.
                    if (this.imageGallery.Children.Count > this.index + 1)
                    {
                        // Select the next item.
                        this.currentItem = this.imageGallery.Children[++this.index] as OfferImageControl;
                        this.currentItem.Focus();
                    }

                    // Move one item to the right.
                    this.ScrollToCurrentIndex();
                    break;
            }
        }

        private void ScrollToCurrentIndex()
        {
            // This local holds a pixel offset, the left edge of the current item, and it hides the
            // index field.
            double index = 0;

            // Find where we currently should be
            for (int i = 0; i < this.index; i++)
            {
                OfferImageControl tmp = this.imageGallery.Children[i] as OfferImageControl;
                index += tmp.ActualWidth;
            }

            // If the item starts left of the visible area, its left edge is scrolled to the
            // viewport's left edge.
            if (index < this.imgScroller.HorizontalOffset)
            {
                // BeginInvoke queues the scroll on the scroller's dispatcher rather than running
                // it during the key event.
                this.imgScroller.Dispatcher.BeginInvoke(new Action<double>(this.imgScroller.ScrollToHorizontalOffset), index);
            }
            else
            {
                // If the item's right edge is past the viewport, its right edge is aligned to the
                // viewport's right edge. With 100-pixel items, index 4, a 312-pixel viewport and
                // offset 0, the left edge is 400 and 400 + 100 > 312, so the new offset is 400 -
                // 312 + 100 = 188.
                if ((index + this.currentItem.ActualWidth) > (this.imgScroller.HorizontalOffset + this.imgScroller.ActualWidth))
                {
                    index = index - this.imgScroller.ActualWidth + this.currentItem.ActualWidth;
                    this.imgScroller.Dispatcher.BeginInvoke(new Action<double>(this.imgScroller.ScrollToHorizontalOffset), index);
                }
            }
        }
    }
}
