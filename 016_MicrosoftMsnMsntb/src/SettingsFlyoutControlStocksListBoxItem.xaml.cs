/*
 * Builds one item of the stocks settings list: it reports left-button releases to its owning
 * flyout, recolors its gradient background for two named color schemes, and supplies its own
 * automation peer.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Msn.Msntb
{
    [System.CLSCompliantAttribute(false)]
    public partial class SettingsFlyoutControlStocksListBoxItem : ListBoxItem
    {
        /// <summary>
        /// The owning flyout, which receives this item on every left-button release.
        /// </summary>
        private SettingsFlyoutControlStocks stockSettingsFlyout;

        public SettingsFlyoutControlStocksListBoxItem(SettingsFlyoutControlStocks stockSettingsFlyout)
            : base()
        {
            this.InitializeComponent();

            base.MouseLeftButtonUp += new MouseButtonEventHandler(SettingsFlyoutControlStocksListBoxItem_MouseLeftButtonUp);
            this.stockSettingsFlyout = stockSettingsFlyout;

            LinearGradientBrush background = base.Resources["ItemBackground"] as LinearGradientBrush;
            // Only the "whiteBlack" and "blackWhite" color ids recolor the brush; any other id,
            // including null, keeps the resource's own gradient.
            if (string.Equals(Microsoft.Msn.PlatformExtension.PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                ObsidianUtils.SetLinearColorBrush(background, Colors.Black);
            }
            else if (string.Equals(Microsoft.Msn.PlatformExtension.PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                ObsidianUtils.SetLinearColorBrush(background, Colors.White);
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SettingsFlyoutControlStocksListBoxItemAutomationPeer(this);
        }

        private void SettingsFlyoutControlStocksListBoxItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes this item itself, so the flyout can tell which entry was clicked.
            stockSettingsFlyout.StocksListBoxItemClick(this);
        }
    }
}
