/*
 * Code-behind for the flyout's scrollable list of security items. Children exposes the item panel
 * so callers add entries directly, and the wheel handler scrolls the viewer.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Msn.PlatformExtension;


namespace Microsoft.Msn.Blinky
{
    public partial class FlyoutContentSecurityCenter : UserControl
    {
        public FlyoutContentSecurityCenter()
        {
            InitializeComponent();
        }

        public UIElementCollection Children
        {
            get
            {
                return this.secItems.Children;
            }
        }

        /// <summary>
        /// Scrolls only when the content overflows. The offset moves by ZDelta times the platform
        /// multiple; for example, ZDelta 120 with a multiple of 0.5 moves it by 60.
        /// </summary>
        internal void MouseWheelEventHandler(object source, MouseWheelEventArgs e)
        {
            if (this.scrollViewer.ScrollableHeight > 0)
            {
                this.scrollViewer.ScrollToVerticalOffset((this.scrollViewer.VerticalOffset + e.ZDelta * App.SysInfo.GetMouseWheelScrollMultiple));
            }
        }
    }
}
