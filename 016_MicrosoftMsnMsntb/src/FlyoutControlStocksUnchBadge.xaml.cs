/*
 * Builds the badge shown for an unchanged stock, and recolors its gradient for two color schemes.
 * After the XAML loads, the constructor takes the BadgeBackground brush and hands it to
 * ObsidianUtils.SetLinearColorBrush: with black for the "whiteBlack" scheme, or with white for
 * "blackWhite". Any other ColorId leaves the brush as the XAML defines it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Resources;
using Microsoft.Msn.Msntb;

using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using System.Windows.Automation.Peers;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Stock Unchanged Badge Control used to indicate that a stock has become unchanged
    /// </summary>
    [CLSCompliant(false)]
    public partial class FlyoutControlStocksUnchBadge : UserControl
    {
        public FlyoutControlStocksUnchBadge()
        {
            InitializeComponent();
            // The as cast yields null when the resource is missing or is not a
            // LinearGradientBrush.
            LinearGradientBrush blurBrush = this.Resources["BadgeBackground"] as LinearGradientBrush;
            
            // String.Equals compares ordinally and case-sensitively, so a null or differently
            // cased ColorId matches neither branch.
            if (String.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                ObsidianUtils.SetLinearColorBrush(blurBrush, Colors.Black);
            }
            else if (String.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                ObsidianUtils.SetLinearColorBrush(blurBrush, Colors.White);
            }
        }
    }
}
