namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Represents an area that can display vertical toggleable buttons.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class VerticalTabs : UserControl, IMouseWheelHandler
    {
        /// <summary>
        /// Defines a mouse over.
        /// </summary>
        private bool mouseOver;

        /// <summary>
        /// Defines a scroll viewer.
        /// </summary>
        private ScrollViewer tabsScrollViewer;

        /// <summary>
        /// Initializes a new instance of the VerticalTabs class.
        /// </summary>
        public VerticalTabs()
        {
            // Enter and leave track whether the pointer is over the tabs. Wheel input is applied
            // only while it is.
            this.InitializeComponent();
            this.MouseEnter += new MouseEventHandler(this.VerticalTabsMouseEnter);
            this.MouseLeave += new MouseEventHandler(this.VerticalTabsMouseLeave);
        }

        /// <summary>
        /// Gets the verticalTabsListBox.
        /// </summary>
        public ListBox VerticalTabsListBox
        {
            get
            {
                return this.verticalTabsListBox;
            }
        }

        /// <summary>
        /// The ScrollViewer sits inside the ListBox template. The first visual child is expected to
        /// be a Grid, and the first ScrollViewer among its direct children is taken. The result is
        /// cached after the first success. Before the template is built there are no children, so
        /// this returns null and callers must allow for that.
        /// </summary>
        private ScrollViewer ListItemsScrollViewer
        {
            get
            {
                if (this.tabsScrollViewer == null && VisualTreeHelper.GetChildrenCount(this.verticalTabsListBox) > 0)
                {
                    Grid grid = VisualTreeHelper.GetChild(this.verticalTabsListBox, 0) as Grid;
                    if (grid != null)
                    {
                        int count = VisualTreeHelper.GetChildrenCount(grid);
                        for (int i = 0; i < count && this.tabsScrollViewer == null; i++)
                        {
                            this.tabsScrollViewer = VisualTreeHelper.GetChild(grid, i) as ScrollViewer;
                        }
                    }
                }

                return this.tabsScrollViewer;
            }
        }

        /// <summary>
        /// Called when [mouse wheel event].
        /// </summary>
        /// <param name="delta">The delta.</param>
        public void HandleMouseWheelEvent(double delta)
        {
            // Wheel deltas are ignored unless the pointer is over this control.
            if (this.mouseOver)
            {
                ScrollViewer tabsScrollViewer = this.ListItemsScrollViewer;
                if (tabsScrollViewer != null && tabsScrollViewer.ScrollableHeight > 0)
                {
                    // The delta is added as given. ScrollToVerticalOffset clamps out-of-range
                    // targets. For example, offset 40 with delta -120 gives -80, which ends at 0.
                    double targetOffset = tabsScrollViewer.VerticalOffset + delta;
                    tabsScrollViewer.ScrollToVerticalOffset(targetOffset);
                }
            }
        }

        /// <summary>
        /// Resets the vertical Scroll Bar.
        /// </summary>
        public void ResetVerticalScrollBar()
        {
            ScrollViewer tabsScrollViewer = this.ListItemsScrollViewer;
            // When the content fits (ScrollableHeight is 0) there is nothing to reset.
            if (tabsScrollViewer != null && tabsScrollViewer.ScrollableHeight > 0)
            {
                tabsScrollViewer.ScrollToVerticalOffset(0);
            }
        }

        /// <summary>
        /// Overrides System.Windows.Controls.Control.OnCreateAutomationPeer().
        /// Creates a publicly exposed automation class.
        /// </summary>
        /// <returns> Public exposed automation class.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new VerticalTabsAutomationPeer(this);
        }

        /// <summary>
        /// Called when mouse is over.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event arguments.</param>
        private void VerticalTabsMouseEnter(object sender, MouseEventArgs e)
        {
            this.mouseOver = true;
        }

        /// <summary>
        /// Called when mouse is left from vertical tabs.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event arguments.</param>
        private void VerticalTabsMouseLeave(object sender, MouseEventArgs e)
        {
            this.mouseOver = false;
        }
    }
}
