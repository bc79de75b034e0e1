/*
 * Stock detail content that fits its labels and values to the available width and turns button
 * clicks into internal events for an owner to handle. The constructor wires two Loaded handlers.
 * One fits the company name and then sets automation names for the name and stock value. The other
 * fits the Volume, PERatio and MarketCap labels and values, and adds a tooltip wherever fitting
 * returns true. The company and chart clicks raise events that carry the Symbol text. The remove
 * and report clicks forward the button's sender and arguments unchanged.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Msntb.ObsidianCommon;
using System.Windows.Automation.Peers;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Stock Control Content
    /// </summary>
    [CLSCompliant(false)]
    public partial class FlyoutControlStocksContent : UserControl
    {
        /// <summary>
        /// This runs on the CompanyInfo element's own Loaded event, separately from the
        /// control-level handler below.
        /// </summary>
        private void OnCompanyInfoLoaded(object sender, RoutedEventArgs e)
        {
            string text = CompanyInfo.Text;

            if (FlyoutControlUtilities.SetTextToWidthInParent(CompanyInfo, 0))
            {
                ToolbarToolTip.SetToolTip(CompanyInfo, text);
            }

            // The automation names are taken after the fitting call, so they carry
            // CompanyInfo.Text as it stands afterward, not the text captured before it.
            AutomationProperties.SetName(this.CompanyInfo, this.CompanyInfo.Text);
            AutomationProperties.SetName(this.StockVal, this.StockVal.Text);
        }

        private void FlyoutControlStocksContent_Loaded(object sender, RoutedEventArgs e)
        {
            // The three label tooltips use localized strings ("Volume", "PERatio", "MarketCap")
            // rather than the element text. The three value tooltips that follow use each value's
            // text as read just before its call.
            if (FlyoutControlUtilities.SetTextToWidthInParent(this.VolumeLabel, 0))
            {
                ToolbarToolTip.SetToolTip(this.VolumeLabel, AppStrings.Instance.GetString("Volume"));
            }
            if (FlyoutControlUtilities.SetTextToWidthInParent(this.PERatioLabel, 0))
            {
                ToolbarToolTip.SetToolTip(this.PERatioLabel, AppStrings.Instance.GetString("PERatio"));
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.MarketCapLabel, 0))
            {
                ToolbarToolTip.SetToolTip(this.MarketCapLabel, AppStrings.Instance.GetString("MarketCap"));
            }

            string text = this.Volume.Text;

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.Volume, 0))
            {
                ToolbarToolTip.SetToolTip(this.Volume, text);
            }

            text = this.PERatio.Text;

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.PERatio, 0))
            {
                ToolbarToolTip.SetToolTip(this.PERatio, text);
            }

            text = this.MarketCap.Text;

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.MarketCap, 0))
            {
                ToolbarToolTip.SetToolTip(this.MarketCap, text);
            }

        }

        public FlyoutControlStocksContent()
        {
            // Named elements exist only after InitializeComponent, so every handler wiring below
            // depends on this call running first.
            InitializeComponent();

            this.CompanyInfo.Loaded += new RoutedEventHandler(this.OnCompanyInfoLoaded);
            this.Loaded += new RoutedEventHandler(this.FlyoutControlStocksContent_Loaded);
            // The underline marks the company name, whose button click raises
            // CompanyNameClickEvent.
            this.CompanyInfo.TextDecorations = System.Windows.TextDecorations.Underline;

            this.CompanyButton.Click += new System.Windows.RoutedEventHandler(this.CompanyNameClick);
            this.btnRemove.Click += new System.Windows.RoutedEventHandler(this.RemoveButtonClick);
            this.ReportButton.Click += new System.Windows.RoutedEventHandler(this.ReportButtonClick);
            this.ChartButton.Click += new System.Windows.RoutedEventHandler(this.ChartButton_Click);
        }


        #region custom events

        /// <summary>
        /// Subscribers receive only the symbol string, taken from the Symbol block at the time of
        /// the click.
        /// </summary>
        internal delegate void CompanyNameClickHandler(string symbol);

        internal event CompanyNameClickHandler CompanyNameClickEvent;

        internal delegate void StockChartClickHandler(string symbol);
        internal event StockChartClickHandler StockChartClickEvent;

        /// <summary>
        /// The remove and report events forward the original sender, which is the clicked button,
        /// together with its RoutedEventArgs.
        /// </summary>
        internal delegate void RemoveCompanyHandler(object sender, RoutedEventArgs e);
        internal event RemoveCompanyHandler RemoveCompany;

        internal delegate void ReportButtonClickHandler(object sender, RoutedEventArgs e);
        internal event ReportButtonClickHandler ReportButtonClickEvent;
        #endregion


        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FlyoutControlStocksContentAutomationPeer(this);
        }

        private void RemoveButtonClick(object sender, RoutedEventArgs e) 
        {
            // If no handler is attached, the click does nothing; the same applies to all four
            // forwarding methods.
            if (RemoveCompany != null)
            {
                RemoveCompany(sender, e);
            }
        }

        private void ReportButtonClick(object sender, RoutedEventArgs e)
        {
            if (ReportButtonClickEvent != null)
            {
                ReportButtonClickEvent(sender, e);
            }
        }

        /// <summary>
        /// Symbol.Text is read at click time, so the event carries whatever symbol the control
        /// shows at that moment.
        /// </summary>
        private void CompanyNameClick(object sender, RoutedEventArgs e)
        {
            if (CompanyNameClickEvent != null)
            {
                CompanyNameClickEvent(Symbol.Text);
            }
        }

        /// <summary>
        /// This mirrors CompanyNameClick, but raises StockChartClickEvent instead.
        /// </summary>
        private void ChartButton_Click(object sender, RoutedEventArgs e)
        {
            if (StockChartClickEvent != null)
            {
                StockChartClickEvent(Symbol.Text);
            }
        }
    }
}
