using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Capsule badge for down
    /// </summary>
    [CLSCompliant(false)]
    public partial class FlyoutControlStockDownBadge : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FlyoutControlStockDownBadge()
        {
            this.InitializeComponent();

            // This brush comes from this control's own resources. If the key is missing, the cast
            // yields null.
            LinearGradientBrush backgroundBrush = this.Resources["BadgeBackground"] as LinearGradientBrush;

            // "whiteBlack" sets the badge brush to black and "blackWhite" sets it to white. Any
            // other colour ID keeps the stops defined in XAML.
            if (String.Equals(Microsoft.Msn.PlatformExtension.PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                ObsidianUtils.SetLinearColorBrush(backgroundBrush, Colors.Black);
            }
            else if (String.Equals(Microsoft.Msn.PlatformExtension.PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                ObsidianUtils.SetLinearColorBrush(backgroundBrush, Colors.White);
            }
        }

        #region Overrides
        /// <summary>
        /// When overridden in a derived class, is implemented to create UI Automation peers for this type.
        /// </summary>
        /// <returns>A UI Automation peer for this type.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Accessibility clients see the badge through this dedicated peer rather than the
            // default UserControl peer.
            return new FlyoutControlStockDownBadgeAutomationPeer(this);
        }
        #endregion
    }
}
