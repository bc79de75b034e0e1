/*
 * A stock entry in the vertical tab list, built as a ListBoxItem. The constructor loads the XAML
 * and recolors the ItemBackground gradient for the "whiteBlack" and "blackWhite" color schemes,
 * using black and white. It then waits for the StockText block to load, clamps its text to one
 * row, and adds a tooltip with the full text only when clamping reports a change. The Unselected,
 * BadgeBackground and AutomationName properties are plain stored values with no side effects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Resources;
using Microsoft.Msn.Msntb;

using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using System.Windows.Automation.Peers;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// List Item Control that implements the Vertical Tab list item for Stocks
    /// </summary>
    [CLSCompliant(false)]
    public partial class FlyoutControlVerticalTabsListItemStocks : ListBoxItem
    {
        #region Member Variables


        private string automationName;

        #endregion

        #region Properties

        internal Brush Unselected
        {
            get { return unselected; }
            set { unselected = value; }
        }
        private Brush unselected;

        internal Brush BadgeBackground
        {
            get { return badgeBackground; }
            set { badgeBackground = value; }
        }
        private Brush badgeBackground;


        /// <summary>
        /// Plain getter and setter over automationName; setting it raises no change notification.
        /// </summary>
        public string AutomationName
        {
            get
            {
                return automationName;
            }
            set
            {
                automationName = value;
            }
        }
        
        #endregion

        #region Constructors


        /// <summary>
        /// InitializeComponent must run first, because the Resources lookup and the StockText
        /// element only exist once the XAML is loaded.
        /// </summary>
        public FlyoutControlVerticalTabsListItemStocks()
        {
            InitializeComponent();

            // Set Gradients
            LinearGradientBrush blurBrush = this.Resources["ItemBackground"] as LinearGradientBrush;
            if (String.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                ObsidianUtils.SetLinearColorBrush(blurBrush, Colors.Black);
            }
            else if (String.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                ObsidianUtils.SetLinearColorBrush(blurBrush, Colors.White);
            }

            // The clamp runs on Loaded rather than here, since before layout the text block has no
            // rendered size to measure rows against.
            this.StockText.Loaded += new RoutedEventHandler(StockText_Loaded);
        }


        #endregion

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FlyoutControlVerticalTabsListItemStocksAutomationPeer(this);
        }

        /// <summary>
        /// The text is captured before the clamp so that the tooltip keeps the text as it stood
        /// before AddEllipsisMaxRows was given the element.
        /// </summary>
        private void StockText_Loaded(object sender, RoutedEventArgs e)
        {
            string text = this.StockText.Text;

            // The row limit is 1. A true result leads to the tooltip; on false, no tooltip is set.
            if (FlyoutControlUtilities.AddEllipsisMaxRows(StockText, 1))
            {
                ToolbarToolTip.SetToolTip(this.StockText, text);
            }
        }
    }
}
