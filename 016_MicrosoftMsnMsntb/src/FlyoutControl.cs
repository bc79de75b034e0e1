namespace Microsoft.Msn.Msntb
{
    using System.Windows;
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Automation peer class for the FlyoutControlStockDownBadge.
    /// </summary>
    public class FlyoutControlStockDownBadgeAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the FlyoutControlStockDownBadgeAutomationPeer class.
        /// </summary>
        /// <param name="owner">FlyoutControlStockDownBadge object that owns this instance.</param>
        [System.CLSCompliant(false)]
        public FlyoutControlStockDownBadgeAutomationPeer(FlyoutControlStockDownBadge owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>FlyoutControlStockDownBadgeAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            // Class names and automation ids in this file are constants; each instance of a type
            // reports the same values.
            return "FlyoutControlStockDownBadge";
        }

        /// <summary>
        /// Method that gets the automation id for the image.
        /// </summary>
        /// <returns>FlyoutControlStockDownBadgeAutomationPeer conditional automation id</returns>
        protected override string GetAutomationIdCore()
        {
            // Stock flyout ids share the "Flyout-Stocks" prefix; this one adds "-DownBadge".
            return "Flyout-Stocks-DownBadge";
        }
    }

    /// <summary>
    /// Automation peer class for the stock Flyout control AddItem.
    /// </summary>
    public class FlyoutControlStocksAddItemAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the FlyoutControlStocksAddItemAutomationPeer class.
        /// </summary>
        /// <param name="owner">FlyoutControlStocksAddItem object that owns this instance.</param>
        [System.CLSCompliant(false)]
        public FlyoutControlStocksAddItemAutomationPeer(FlyoutControlStocksAddItem owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>FlyoutControlStocksAddItemAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            // Fixed class name, matching the owner type's name.
            return "FlyoutControlStocksAddItem";
        }

        /// <summary>
        /// Method that gets the automation id for the image.
        /// </summary>
        /// <returns>FlyoutControlStocksAddItemAutomationPeer conditional automation id</returns>
        protected override string GetAutomationIdCore()
        {
            // The "-AddItem" suffix sets it apart from the other stock flyout ids.
            return "Flyout-Stocks-AddItem";
        }
    }

    /// <summary>
    /// Automation peer class for the stock Flyout control Content.
    /// </summary>
    public class FlyoutControlStocksContentAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the FlyoutControlStocksContentAutomationPeer class.
        /// </summary>
        /// <param name="owner">FlyoutControlStocksContent object that owns this instance.</param>
        [System.CLSCompliant(false)]
        public FlyoutControlStocksContentAutomationPeer(FlyoutControlStocksContent owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>FlyoutControlStocksContentAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            return "FlyoutControlStocksContent";
        }

        /// <summary>
        /// Method that gets the automation id for the image.
        /// </summary>
        /// <returns>FlyoutControlStocksContentAutomationPeer conditional automation id</returns>
        protected override string GetAutomationIdCore()
        {
            // The content peer uses the bare "Flyout-Stocks" prefix without a suffix.
            return "Flyout-Stocks";
        }
    }

    /// <summary>
    /// Automation peer class for the FlyoutControlStocksUpBadge.
    /// </summary>
    public class FlyoutControlStocksUpBadgeAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the FlyoutControlStocksUpBadgeAutomationPeer class.
        /// </summary>
        /// <param name="owner">FlyoutControlStocksUpBadge object that owns this instance.</param>
        [System.CLSCompliant(false)]
        public FlyoutControlStocksUpBadgeAutomationPeer(FlyoutControlStocksUpBadge owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>FlyoutControlStocksUpBadgeAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            // Fixed class name; note the plural "Stocks" here but the singular "Stock" in the down
            // badge's name.
            return "FlyoutControlStocksUpBadge";
        }

        /// <summary>
        /// Method that gets the automation id for the image.
        /// </summary>
        /// <returns>FlyoutControlStocksUpBadgeAutomationPeer conditional automation id</returns>
        protected override string GetAutomationIdCore()
        {
            // Pairs with "Flyout-Stocks-DownBadge" on the down badge peer.
            return "Flyout-Stocks-UpBadge";
        }
    }

    /// <summary>
    /// Class the encapsulates vertical tabs list box item AutomationPeer.
    /// </summary>
    public class FlyoutControlVerticalTabsListItemStocksAutomationPeer : ListBoxItemAutomationPeer
    {
        /// <summary>
        /// Stocks vertical list tab item.
        /// </summary>
        private FlyoutControlVerticalTabsListItemStocks verticalTabsItemStocksPeer;

        /// <summary>
        /// Initializes a new instance of the FlyoutControlVerticalTabsListItemStocksAutomationPeer class.
        /// </summary>
        /// <param name="owner">Stocks vertical tabs list box item object.</param>
        internal FlyoutControlVerticalTabsListItemStocksAutomationPeer(FlyoutControlVerticalTabsListItemStocks owner)
            : base(owner)
        {
            // Kept with its concrete type so GetNameCore reads AutomationName without a cast.
            this.verticalTabsItemStocksPeer = owner;
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>FlyoutControlVerticalTabsListItemStocks_ControlName</returns>
        protected override string GetClassNameCore()
        {
            return "FlyoutControlVerticalTabsListItemStocks";
        }

        /// <summary>
        /// Method that gets the automation name for the particular listboxitem inside
        /// the flyout of thumbnails.
        /// </summary>
        /// <returns>AccessibilityTextString</returns>
        protected override string GetNameCore()
        {
            // Read each time the name is requested, so later changes to AutomationName are
            // reported.
            return this.verticalTabsItemStocksPeer.AutomationName;
        }
    }

    /// <summary>
    /// Automation peer class for the weather Flyout control Content.
    /// </summary>
    public class FlyoutControlWeatherContentAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the FlyoutControlWeatherContentAutomationPeer class.
        /// </summary>
        /// <param name="owner">FlyoutControlWeatherContent object that owns this instance.</param>
        [System.CLSCompliant(false)]
        public FlyoutControlWeatherContentAutomationPeer(FlyoutControlWeatherContent owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>FlyoutControlWeatherContentAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            return "FlyoutControlWeatherContent";
        }

        /// <summary>
        /// Method that gets the automation id for the image.
        /// </summary>
        /// <returns>FlyoutControlWeatherContentAutomationPeer conditional automation id</returns>
        protected override string GetAutomationIdCore()
        {
            // Weather flyout ids use the "Flyout-Weather" prefix, as the stock ids use
            // "Flyout-Stocks".
            return "Flyout-Weather";
        }
    }

    /// <summary>
    /// Automation peer class for the weather Flyout control DayForecast.
    /// </summary>
    public class FlyoutControlWeatherDayForecastAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the FlyoutControlWeatherDayForecastAutomationPeer class.
        /// </summary>
        /// <param name="owner">FlyoutControlWeatherDayForecast object that owns this instance.</param>
        [System.CLSCompliant(false)]
        public FlyoutControlWeatherDayForecastAutomationPeer(FlyoutControlWeatherDayForecast owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>FlyoutControlWeatherDayForecastAutomationPeer class name</returns>
        protected override string GetClassNameCore()
        {
            // This peer overrides only the class name; its automation id comes from the base peer.
            return "FlyoutControlWeatherDayForecast";
        }
    }
}
