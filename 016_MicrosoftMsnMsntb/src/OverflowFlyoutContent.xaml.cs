/*
 * Holds the flyout's XAML content; OverflowFlyout uses its channelPanel and scrollViewer to fill
 * and scroll the list.
 */
namespace Microsoft.Msn.Msntb
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class OverflowFlyoutContent : UserControl
    {
        public OverflowFlyoutContent()
        {
            InitializeComponent();
        }
    }
}
