namespace Microsoft.Msn.Msntb
{
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// A location in the weather settings' list: its name, code and current weather. A click on
    /// it makes it the weather flyout's location.
    /// </summary>
    public partial class SettingsFlyoutControlWeatherListBoxItem : UserControl
    {
        private WeatherFlyout mainFlyout;

        internal SettingsFlyoutControlWeatherListBoxItem(WeatherFlyout mainFlyout)
        {
            this.InitializeComponent();
            this.mainFlyout = mainFlyout;
            this.MouseLeftButtonUp += this.Item_MouseLeftButtonUp;
        }

        internal string WeatherCode { get; set; }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SettingsFlyoutControlWeatherListBoxItemAutomationPeer(this);
        }

        private void Item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.mainFlyout.UpdateLocation(this.WeatherCode, this.Location.Text);
        }
    }
}
