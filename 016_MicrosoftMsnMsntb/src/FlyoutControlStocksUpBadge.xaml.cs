/*
 * Builds the badge shown for a stock that has gone up, and gives it a custom automation peer. The
 * constructor loads the XAML and takes the BadgeBackground gradient. It passes that gradient to
 * ObsidianUtils.SetLinearColorBrush with black for the "whiteBlack" scheme or with white for
 * "blackWhite". Other schemes keep the XAML colors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Msn.Msntb;

using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using System.Windows.Automation.Peers;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Stock Badge Control used to indicate to that a stock has changed up
    /// </summary>
    [CLSCompliant(false)]
    public partial class FlyoutControlStocksUpBadge : UserControl
    {
        public FlyoutControlStocksUpBadge()
        {
            InitializeComponent();
            // If the resource is absent or is another brush type, the as cast gives null and that
            // null is what gets passed on.
            LinearGradientBrush blurBrush = this.Resources["BadgeBackground"] as LinearGradientBrush;
            
            if (String.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                ObsidianUtils.SetLinearColorBrush(blurBrush, Colors.Black);
            }
            else if (String.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                ObsidianUtils.SetLinearColorBrush(blurBrush, Colors.White);
            }
        }

        /// <summary>
        /// UI Automation clients reach this badge through this peer type rather than the default
        /// UserControl peer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FlyoutControlStocksUpBadgeAutomationPeer(this);
        }
    }
}
