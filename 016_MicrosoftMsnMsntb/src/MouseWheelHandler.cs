namespace Microsoft.Msn.Msntb
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Class that handles the mouse wheel events for the ListBox view
    /// </summary>
    public class MouseWheelHandler
    {
        private ListBox listBox;
        /// <summary>
        /// Found lazily from the list box template and kept once found.
        /// </summary>
        private ScrollViewer tabsScrollViewer;
        /// <summary>
        /// Set by MouseEnter and MouseLeave, so wheel input is applied only while the pointer is
        /// over the list box.
        /// </summary>
        private bool listBoxMouseOver;

        /// <summary>
        /// Initializes a new instance of the MouseWheelEventHandler class with the specified list box control
        /// </summary>
        /// <param name="listBox">A ListBox control for the handler</param>
        public MouseWheelHandler(ListBox listBox)
        {
            this.listBox = listBox;
            this.listBox.MouseEnter += new MouseEventHandler(this.ListBoxMouseEnter);
            this.listBox.MouseLeave += new MouseEventHandler(this.ListBoxMouseLeave);
        }

        /// <summary>
        /// Gets the list box scroll viewer
        /// </summary>
        private ScrollViewer ListItemsScrollViewer
        {
            get
            {
                // Until the template is applied, the list box has no visual children and null is
                // returned; the search is retried on the next wheel event. Only the direct
                // children of a Grid at the root of the template are searched.
                if (this.tabsScrollViewer == null && VisualTreeHelper.GetChildrenCount(this.listBox) > 0)
                {
                    Grid grid = VisualTreeHelper.GetChild(this.listBox, 0) as Grid;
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
        /// Manually scrolls the list box based on the mouse wheel when the mouse cursor is over the list box area if scroll direction has a limit,
        /// which handles the scroll direction of a ListBox control that displays cycling data (cycleStatusBar config section)
        /// </summary>
        /// <param name="delta">Scroll amount in pixels</param>
        public void HandleMouseWheelEvent(double delta)
        {
            if (this.listBoxMouseOver)
            {
                ScrollViewer scrollViewer = this.ListItemsScrollViewer;
                // A ScrollableHeight of 0 means the items fit, so there is nothing to scroll.
                if (scrollViewer != null && scrollViewer.ScrollableHeight > 0.0d)
                {
                    // A positive delta moves toward the end of the list: offset 40 with delta -20
                    // becomes 20.
                    double newOffset = scrollViewer.VerticalOffset + delta;
                    scrollViewer.ScrollToVerticalOffset(newOffset);
                }
            }
        }

        /// <summary>
        /// Handles mouse enter event
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="e">Event arguments</param>
        private void ListBoxMouseEnter(object sender, MouseEventArgs e)
        {
            this.listBoxMouseOver = true;
        }

        /// <summary>
        /// Handles mouse leave event
        /// </summary>
        /// <param name="sender">The object which raised the event</param>
        /// <param name="e">Event arguments</param>
        private void ListBoxMouseLeave(object sender, MouseEventArgs e)
        {
            this.listBoxMouseOver = false;
        }
    }
}
