/*
 * One day's entry in the multi-day weather forecast. Once the control has loaded, the
 * WeatherCondition text is limited to two rows. A tooltip holding the text as it was before the
 * call is added only when AddEllipsisMaxRows returns true. Automation goes through a custom peer.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.Msntb.ObsidianCommon;
using System.Windows.Automation.Peers;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Ten Day Forecast Control
    /// </summary> 
    [CLSCompliant(false)]
    public partial class FlyoutControlWeatherDayForecast : UserControl
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FlyoutControlWeatherDayForecastAutomationPeer(this);
        }

        private void FlyoutControlWeatherDayForecast_Loaded(object sender, RoutedEventArgs e)
        {
            // The text is read first so that the tooltip keeps it as it stood before
            // AddEllipsisMaxRows ran.
            string text = this.WeatherCondition.Text;

            if (FlyoutControlUtilities.AddEllipsisMaxRows(this.WeatherCondition, 2))
            {
                ToolbarToolTip.SetToolTip(this.WeatherCondition, text);
            }
        }

        public FlyoutControlWeatherDayForecast()
        {
            InitializeComponent();
            // The fitting is deferred to Loaded, so that the element has been laid out before its
            // rows are measured.
            this.Loaded += new RoutedEventHandler(this.FlyoutControlWeatherDayForecast_Loaded);
        }
    }
}
