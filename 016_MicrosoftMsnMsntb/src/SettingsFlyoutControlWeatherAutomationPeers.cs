namespace Microsoft.Msn.Msntb
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Automation peer class for the settings control of weather button.
    /// </summary>
    public class SettingsFlyoutControlWeatherAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the SettingsFlyoutControlWeatherAutomationPeer class.
        /// </summary>
        /// <param name="owner">SettingsFlyoutControlWeather object that owns this instance.</param>
        internal SettingsFlyoutControlWeatherAutomationPeer(SettingsFlyoutControlWeather owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>SettingsFlyoutControlWeatherAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            // Fixed class name, matching the owner type's name.
            return "SettingsFlyoutControlWeather";
        }

        /// <summary>
        /// Method that gets the automation id for the image.
        /// </summary>
        /// <returns>SettingsFlyoutControlWeatherAutomationPeer conditional automation id</returns>
        protected override string GetAutomationIdCore()
        {
            // Uses a "WindowExpansion-" prefix, unlike the "Flyout-" ids of the flyout controls.
            return "WindowExpansion-SettingsFlyoutControlWeather";
        }
    }

    /// <summary>
    /// Automation peer class for the settings control listbox items of weather.
    /// </summary>
    public class SettingsFlyoutControlWeatherListBoxItemAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the SettingsFlyoutControlWeatherListBoxItemAutomationPeer class.
        /// </summary>
        /// <param name="owner">SettingsFlyoutControlWeatherListBoxItem object that owns this instance.</param>
        internal SettingsFlyoutControlWeatherListBoxItemAutomationPeer(SettingsFlyoutControlWeatherListBoxItem owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>SettingsFlyoutControlWeatherListBoxItemAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            // Derives from FrameworkElementAutomationPeer and overrides only the class name; the
            // automation id comes from the base peer.
            return "SettingsFlyoutControlWeatherListBoxItem";
        }
    }
}
