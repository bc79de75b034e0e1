using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Threading;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// This is the javascript to page drag drop interface for the tool band.  It opens the overflow
    /// flyout when a drag hovers at the end of the visible buttons.
    /// </summary>
    [CLSCompliant(false)]
    public class PageDragDrop : TlbDragDrop
    {
        /// <summary>
        /// NaN marks that no hover is pending. NaN never compares equal, so the checks use IsNaN
        /// rather than ==.
        /// </summary>
        private static readonly Point InvalidPoint = new Point(Double.NaN, Double.NaN);
        private Point currentHoverPosition = InvalidPoint;
        private DispatcherTimer hoverTimer = new DispatcherTimer();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="channelPanel"></param>
        /// <param name="dpiXscale"></param>
        /// <param name="dpiYscale"></param>
        public PageDragDrop(ChannelButtonHolster channelPanel, double dpiXscale, double dpiYscale)
            : base(channelPanel, dpiXscale, dpiYscale)
        {
            // A drag must rest 200 ms at the end of the band before the flyout opens.
            this.hoverTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            this.hoverTimer.Tick += new EventHandler(this.HoverTimer_Tick);
        }

        /// <summary>
        /// A drag drop event.. either from the page to the channel page, or from within the
        /// channel tool pane.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="xpos">x-position of the drop</param>
        /// <param name="ypos">y-position of the drop</param>
        [ScriptableMember]
        public override void Drop(string id, int xpos, int ypos)
        {
            // The timer is stopped before the drop is handled, so a pending tick cannot open the
            // flyout afterwards.
            this.currentHoverPosition = InvalidPoint;
            this.hoverTimer.Stop();
            base.Drop(id, xpos, ypos);
        }

        /// <summary>
        /// Drag over the tool band.  When the drag rests at the end of the visible buttons while
        /// buttons are in the overflow, the overflow is expanded after a short delay.
        /// </summary>
        /// <param name="xpos"></param>
        /// <param name="ypos"></param>
        [ScriptableMember]
        public override void DragOver(int xpos, int ypos)
        {
            // The base runs first and may call DragLeave, which resets the hover state. The checks
            // below then run against the same point.
            base.DragOver(xpos, ypos);
            Point newPosition = new Point(xpos - this.ChanpanOrgin.X, ypos - this.ChanpanOrgin.Y);
            // A hover starts only when none is pending, the overflow holds buttons, and the cursor
            // is in the slot just after the last visible button.
            if (double.IsNaN(this.currentHoverPosition.X) && double.IsNaN(this.currentHoverPosition.Y) &&
                this.Chanpan.OverflowChildren.Count > 0 &&
                this.Chanpan.VisibleChildrenCount == this.Chanpan.GetIndicatorPosition(newPosition))
            {
                this.currentHoverPosition = newPosition;
                this.hoverTimer.Start();
            }
            else if (!double.IsNaN(this.currentHoverPosition.X) || !double.IsNaN(this.currentHoverPosition.Y))
            {
                // Any movement, even by one unit, cancels the pending hover. A later DragOver at
                // the end slot can start it again.
                if (this.currentHoverPosition.X != newPosition.X || this.currentHoverPosition.Y != newPosition.Y)
                {
                    this.currentHoverPosition = InvalidPoint;
                    this.hoverTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Drag-leave event.. should be called whenver a drag-drop operation completes, or if they drag
        /// outside of the area of interest.
        /// </summary>
        [ScriptableMember]
        public override void DragLeave()
        {
            this.currentHoverPosition = InvalidPoint;
            this.hoverTimer.Stop();
            base.DragLeave();
        }

        protected override void UpdateSortOrder(string id, System.Windows.Point location)
        {
            // Drops on the band are never shifted into the overflow.
            UpdateSortOrder(id, location, false);
        }

        protected override void LogDrop(string id)
        {
            Logging.Current.SeaportAppend("bt", "drg", App.ResourceMgr, App.AppVersion);

            // Records whether the dragged id was in the overflow at drop time.
            if (this.Chanpan.OverflowButtons.Contains(id))
            {
                Logging.Current.SeaportAppend("of", "1", App.ResourceMgr, App.AppVersion);
            }
            else
            {
                Logging.Current.SeaportAppend("of", "0", App.ResourceMgr, App.AppVersion);
            }

            Logging.Current.SeaportFlush();
        }

        /// <summary>
        /// Handles the timer callback from hoverTimer.  And opens the overflow flyout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HoverTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the flyout open once per hover. The position is rechecked
            // because DragLeave or Drop may have cleared it.
            this.hoverTimer.Stop();
            if (!double.IsNaN(this.currentHoverPosition.X) && !double.IsNaN(this.currentHoverPosition.Y))
            {
                Page.CurrentPage.OpenOverflowFlyout();
            }
        }

    }
}
