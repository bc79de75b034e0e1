namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// A list box that scrolls with the mouse wheel events the native window forwards
    /// (WindowEvents.MouseWheel), while the pointer is over it.
    /// </summary>
    public class ScrollableListBox : ListBox
    {
        /// <summary>
        /// Pixels scrolled per unit of wheel delta: a notch of 120 scrolls 3 lines of 30 pixels.
        /// </summary>
        private const double PixelsPerWheelDelta = 0.75;

        /// <summary>
        /// Defines a mouse over.
        /// </summary>
        private bool mouseOver;

        /// <summary>
        /// Initializes a new instance of the ScrollableListBox class.
        /// </summary>
        public ScrollableListBox()
        {
            this.MouseEnter += (object sender, MouseEventArgs e) => this.mouseOver = true;
            this.MouseLeave += (object sender, MouseEventArgs e) => this.mouseOver = false;
        }

        /// <summary>
        /// Scrolls the list by the wheel delta (a positive delta scrolls up) while the pointer is over it.
        /// </summary>
        /// <param name="source">The window events source.</param>
        /// <param name="e">The wheel event.</param>
        public void MouseWheelEventHandler(object source, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = this.mouseOver ? this.FindScrollViewer() : null;
            if (scrollViewer != null && scrollViewer.ScrollableHeight > 0)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (e.ZDelta * PixelsPerWheelDelta));
            }
        }

        /// <summary>
        /// The ScrollViewer of the list box template: the first one among the children of the template's root Grid.
        /// </summary>
        private ScrollViewer FindScrollViewer()
        {
            Grid grid = VisualTreeHelper.GetChildrenCount(this) > 0 ? VisualTreeHelper.GetChild(this, 0) as Grid : null;
            if (grid != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(grid); i++)
                {
                    ScrollViewer scrollViewer = VisualTreeHelper.GetChild(grid, i) as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        return scrollViewer;
                    }
                }
            }

            return null;
        }
    }
}
