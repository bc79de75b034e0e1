namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Windows.Input;
  using System.Windows.Media.Animation;

  using System.Windows.Threading;

  /// <summary>
  /// Implements the Trident Video Content.
  /// </summary>
  [CLSCompliant(false)]
  public partial class StandardFlyoutVideoContent : UserControl, IMouseWheelHandler, IDisposable
  {
    /// <summary>
    /// True only between MouseEnter and MouseLeave, so the wheel scrolls the strip only while the
    /// pointer is over it.
    /// </summary>
    private bool mouseOver ;
    /// <summary>
    /// Position of currentItem within videoItems. Arrow keys keep the two in step, and both start
    /// at the first item added.
    /// </summary>
    private int index;
    private StandardFlyoutVideoItem currentItem;

    /// <summary>
    /// Initializes a new instance of the StandardFlyoutVideoContent class.
    /// </summary>
    public StandardFlyoutVideoContent()
    {
      this.InitializeComponent();
      this.videoItems.KeyDown += new KeyEventHandler(this.VideoItems_KeyDown);
      this.MouseEnter += new MouseEventHandler(this.VideoContentMouseEnter);
      this.MouseLeave += new MouseEventHandler(this.VideoContentMouseLeave);
    }

    /// <summary>
    /// Gets number of the video items.
    /// </summary>
    public int Count
    {
      get { return this.videoItems.Children.Count; }
    }

    /// <summary>
    /// Gets the video item index.
    /// </summary>
    /// <param name="index">index of the VideoItem</param>
    /// <returns>VideoItem at the index position.</returns>
    public StandardFlyoutVideoItem this[int index]
    {
      // Returns null if the child at that position is not a StandardFlyoutVideoItem. A position
      // outside the children throws.
      get { return this.videoItems.Children[index] as StandardFlyoutVideoItem; }
    }

    /// <summary>
    /// Adds a video item to the video items list.
    /// </summary>
    /// <param name="item">Video item.</param>
    public void AddItem(StandardFlyoutVideoItem item)
    {
      // Only the first item added is a tab stop. Tab then enters the strip once, and the arrow
      // keys move within it.
      if (this.videoItems.Children.Count == 0)
      {
        this.currentItem = item;
        item.titleButton.IsTabStop = true;
      }
      else
      {
        item.titleButton.IsTabStop = false;
      }

      this.videoItems.Children.Add(item);
    }

    /// <summary>
    /// To dispose the controls in the standard flyout video content.
    /// </summary>
    public void Dispose()
    {
      foreach (UserControl item in this.videoItems.Children)
      {
        IDisposable disposableItem = item as IDisposable;
        if (disposableItem != null)
        {
          disposableItem.Dispose();
        }
      }
    }

    /// <summary>
    /// To handle the mouse wheel events.
    /// </summary>
    /// <param name="delta">Event data from the event raised when the user rotates the mouse wheel.</param>
    public void HandleMouseWheelEvent(double delta)
    {
      // Does nothing when the items already fit, because there is then no horizontal overflow. The
      // wheel delta is added to the offset unscaled.
      if (this.mouseOver && this.videoItemsScrollViewer.ScrollableWidth > 0)
      {
        // calculate the new offset
        double offset = this.videoItemsScrollViewer.HorizontalOffset + delta;

        // scroll to the value
        this.videoItemsScrollViewer.ScrollToHorizontalOffset(offset);
      }
    }

    /// <summary>
    /// Invoked when the mouse is over the video content.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event Arguments</param>
    private void VideoContentMouseEnter(object sender, MouseEventArgs e)
    {
      this.mouseOver = true;
    }

    /// <summary>
    /// Invoked when the mouse leaves the video content.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event Arguments</param>
    private void VideoContentMouseLeave(object sender, MouseEventArgs e)
    {
      this.mouseOver = false;
    }

    /// <summary>
    /// Invoked when a key is pressed in the video items.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event Arguments</param>
    private void VideoItems_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Key.Right:
          // The old item's tab stop is cleared before currentItem moves, so exactly one item stays
          // a tab stop. At the last item the index does not change.
          if (this.videoItems.Children.Count > (this.index + 1))
          {
            this.currentItem.titleButton.IsTabStop = false;
            this.currentItem = this.videoItems.Children[++this.index] as StandardFlyoutVideoItem;
            this.currentItem.titleButton.IsTabStop = true;
            this.currentItem.Focus();
          }

          // Runs even when the index did not move, so pressing an arrow at either end still brings
          // the current item into view.
          this.ScrollToCurrentIndex();
          break;

        case Key.Left:
          if (this.index > 0)
          {
            this.currentItem.titleButton.IsTabStop = false;
            this.currentItem = this.videoItems.Children[--this.index] as StandardFlyoutVideoItem;
            this.currentItem.titleButton.IsTabStop = true;
            this.currentItem.Focus();
          }

          this.ScrollToCurrentIndex();
          break;
      }
    }

    /// <summary>
    /// To scroll to current index of the video items.
    /// </summary>
    private void ScrollToCurrentIndex()
    {
      // The left edge of the current item is the sum of the widths of the items before it. This
      // assumes the items sit side by side with no gaps. For example, widths 120 and 120 with
      // index 2 give 240.
      double offset = 0.0;
      for (int i = 0; i < this.index; i++)
      {
        StandardFlyoutVideoItem item = this.videoItems.Children[i] as StandardFlyoutVideoItem;
        offset += item.ActualWidth;
      }

      // If the item starts left of the viewport, its left edge is aligned with the viewport. The
      // scroll is queued through the dispatcher, so it runs after this key handler returns.
      if (offset < this.videoItemsScrollViewer.HorizontalOffset)
      {
        this.videoItemsScrollViewer.Dispatcher.BeginInvoke(new Action<double>(this.videoItemsScrollViewer.ScrollToHorizontalOffset), offset);
      }
      else if (offset + this.currentItem.ActualWidth > this.videoItemsScrollViewer.HorizontalOffset + this.videoItemsScrollViewer.ActualWidth)
      {
        // Aligns the item's right edge with the viewport's right edge. For example, left edge 240,
        // item width 120 and viewport width 300 give offset 60.
        offset = offset - this.videoItemsScrollViewer.ActualWidth + this.currentItem.ActualWidth;
        this.videoItemsScrollViewer.Dispatcher.BeginInvoke(new Action<double>(this.videoItemsScrollViewer.ScrollToHorizontalOffset), offset);
      }
    }
  }
}
