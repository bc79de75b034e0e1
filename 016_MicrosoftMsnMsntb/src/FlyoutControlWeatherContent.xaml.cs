/*
 * Weather panel content that fits its text blocks to the space available once the control has
 * loaded. The Loaded handler walks a fixed sequence of elements. Temperature and feels-like values
 * are fitted to their parent width. The change-location text is fitted to its button width less a
 * margin. Conditions, location and observation time are limited to two rows. Each call that
 * returns true adds a tooltip, which carries either the text read before the call or a localized
 * label string.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Msntb.ObsidianCommon;
using System.Windows.Automation.Peers;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Weather Control Content
    /// </summary>
    [CLSCompliant(false)]
    public partial class FlyoutControlWeatherContent : UserControl
    {
        /// <summary>
        /// Margin subtracted from the ChangeLocation width before fitting its text. For example, a
        /// width of 120 leaves 105.
        /// </summary>
        internal const int TextBuffer = 15;
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FlyoutControlWeatherContentAutomationPeer(this);
        }

        private void FlyoutControlWeatherContent_Loaded(object sender, RoutedEventArgs e)
        {
            // Each value's text is read before its fitting call, so the tooltip carries the text
            // as it stood before the element was handed over.
            string text = this.TemperatureCurrent.Text;

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.TemperatureCurrent, 0))
            {
                ToolbarToolTip.SetToolTip(this.TemperatureCurrent, text);
            }

            // For the FeelsLike label, the tooltip comes from the localized "FeelsLike" string
            // rather than from the element's own text.
            if (FlyoutControlUtilities.SetTextToWidthInParent(this.FeelsLike, 0))
            {
                ToolbarToolTip.SetToolTip(this.FeelsLike, AppStrings.Instance.GetString("FeelsLike"));
            }

            text = this.TemperatureFeelsLike.Text;

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.TemperatureFeelsLike, 0))
            {
                ToolbarToolTip.SetToolTip(this.TemperatureFeelsLike, text);
            }

            // ActualWidth is 0 before layout or while collapsed. The guard skips fitting then,
            // which also keeps a negative width from being passed.
            if ((this.ChangeLocation.ActualWidth > 0) && (FlyoutControlUtilities.SetTextToWidth(this.ChangeLocationText, this.ChangeLocation.ActualWidth - FlyoutControlWeatherContent.TextBuffer)))
            {
                ToolbarToolTip.SetToolTip(this.ChangeLocationText, AppStrings.Instance.GetString("ChangeLocation"));
            }  
            
            text = this.currentConditions.Text;

            // The two-row limit applies to conditions, location and observation time alike.
            if (FlyoutControlUtilities.AddEllipsisMaxRows(this.currentConditions, 2))
            {
                ToolbarToolTip.SetToolTip(this.currentConditions, text);
            }

            text = this.Location.Text;

            if (FlyoutControlUtilities.AddEllipsisMaxRows(this.Location, 2))
            {
                ToolbarToolTip.SetToolTip(this.Location, text);
            }

            text = this.ObservationTime.Text;

            if (FlyoutControlUtilities.AddEllipsisMaxRows(this.ObservationTime, 2))
            {
                ToolbarToolTip.SetToolTip(this.ObservationTime, text);
            }
        }

        public FlyoutControlWeatherContent()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.FlyoutControlWeatherContent_Loaded);
        }
    }
}
