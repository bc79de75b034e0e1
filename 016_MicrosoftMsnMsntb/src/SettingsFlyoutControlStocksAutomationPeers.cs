namespace Microsoft.Msn.Msntb
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Automation peer class for the settings control of stock button.
    /// </summary>
    public class SettingsFlyoutControlStocksAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the SettingsFlyoutControlStocksAutomationPeer class.
        /// </summary>
        /// <param name="owner">SettingsFlyoutControlStocks object that owns this instance.</param>
        internal SettingsFlyoutControlStocksAutomationPeer(SettingsFlyoutControlStocks owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>SettingsFlyoutControlStocksAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            // Only the class name is overridden; the automation id comes from the base peer.
            return "SettingsFlyoutControlStocks";
        }
    }

    /// <summary>
    /// Automation peer class for the settings control listbox items of Stocks.
    /// </summary>
    public class SettingsFlyoutControlStocksListBoxItemAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the SettingsFlyoutControlStocksListBoxItemAutomationPeer class.
        /// </summary>
        /// <param name="owner">SettingsFlyoutControlStocksListBoxItem object that owns this instance.</param>
        internal SettingsFlyoutControlStocksListBoxItemAutomationPeer(SettingsFlyoutControlStocksListBoxItem owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>SettingsFlyoutControlStocksListBoxItemAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            // This list item peer derives from FrameworkElementAutomationPeer, not
            // ListBoxItemAutomationPeer, so it has only the base element behavior.
            return "SettingsFlyoutControlStocksListBoxItem";
        }
    }
}
