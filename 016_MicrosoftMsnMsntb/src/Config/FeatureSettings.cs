/*
 * Holds the feature sections of the settings: weather, stocks, rewards, the download manager and
 * the channel content refresh task. Each section class sets its defaults in an internal
 * constructor and reads one XML element in an internal Update. Update passes each property's
 * current value to SettingsConfig.Read as the fallback, so it can be called once per settings
 * layer and later layers override only the attributes they give. The weather link templates stay
 * private and are read only through getters that fill in a location code and name.
 */
namespace Microsoft.Msn.Msntb.Config
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Temperature unit of the weather settings.
    /// </summary>
    public enum DegreeType
    {
        /// <summary>
        /// Fahrenheit is the first member, so it is the value DefaultDegType has when no layer sets
        /// it.
        /// </summary>
        Fahrenheit,
        Celsius
    }

    /// <summary>
    /// A fixed weather location (Location element of WeatherSettings).
    /// </summary>
    public class WeatherLocationConfig
    {
        public string LocationName { get; internal set; }

        public string LocationCode { get; internal set; }
    }

    /// <summary>
    /// Weather: the service URLs (templates with [wea_locations], [degree_type],
    /// [current_culture], [search_string]), the links, the refresh intervals in milliseconds, and an
    /// optional fixed list of locations (null when the settings give none).
    /// </summary>
    public class WeatherSettingsConfig
    {
        /// <summary>
        /// Only the two intervals get defaults: 3600000 ms is one hour and 600000 ms is ten
        /// minutes. Every string property starts null, and LocationList stays null until a layer
        /// has a Locations element.
        /// </summary>
        internal WeatherSettingsConfig()
        {
            this.RefreshInterval = 3600000;
            this.FailureRefreshInterval = 600000;
        }

        public DegreeType DefaultDegType { get; private set; }

        public string DefaultLocation { get; private set; }

        public int RefreshInterval { get; private set; }

        public int FailureRefreshInterval { get; private set; }

        public string FlyoutHeader { get; private set; }

        public string Home { get; private set; }

        public string Logo { get; private set; }

        /// <summary>
        /// Null until some layer gives a Locations element. An empty Locations element gives an
        /// empty list, not null.
        /// </summary>
        public List<WeatherLocationConfig> LocationList { get; private set; }

        public string ReverseIp { get; private set; }

        public string WeatherData { get; private set; }

        public string WeatherSearch { get; private set; }

        /// <summary>
        /// The three link templates are private so callers always get them with their placeholders
        /// filled by FillLink.
        /// </summary>
        private string CurrentWeatherLink { get; set; }

        private string SummaryWeatherLink { get; set; }

        private string ExtendedWeatherLink { get; set; }

        /// <summary>
        /// Each of these three getters fills the same two placeholders into a different template;
        /// the result is null or empty when the template is.
        /// </summary>
        public string GetCurrentWeatherLink(string code, string name)
        {
            return FillLink(this.CurrentWeatherLink, code, name);
        }

        public string GetSummaryWeatherLink(string code, string name)
        {
            return FillLink(this.SummaryWeatherLink, code, name);
        }

        public string GetExtendedWeatherLink(string code, string name)
        {
            return FillLink(this.ExtendedWeatherLink, code, name);
        }

        /// <summary>
        /// Called once per settings layer, in layer order. An attribute the element lacks keeps the
        /// value from the constructor or an earlier layer.
        /// </summary>
        internal void Update(XElement element)
        {
            this.DefaultDegType = SettingsConfig.Read(element, "DefaultDegType", this.DefaultDegType);
            this.DefaultLocation = SettingsConfig.Read(element, "DefaultLocation", this.DefaultLocation);
            this.RefreshInterval = SettingsConfig.Read(element, "RefreshInterval", this.RefreshInterval);
            this.FailureRefreshInterval = SettingsConfig.Read(element, "FailureRefreshInterval", this.FailureRefreshInterval);
            this.FlyoutHeader = SettingsConfig.Read(element, "FlyoutHeader", this.FlyoutHeader);
            this.Home = SettingsConfig.Read(element, "Home", this.Home);
            this.Logo = SettingsConfig.Read(element, "Logo", this.Logo);
            this.ReverseIp = SettingsConfig.Read(element, "ReverseIp", this.ReverseIp);
            this.WeatherData = SettingsConfig.Read(element, "WeatherData", this.WeatherData);
            this.WeatherSearch = SettingsConfig.Read(element, "WeatherSearch", this.WeatherSearch);
            this.CurrentWeatherLink = SettingsConfig.Read(element, "CurrentWeatherLink", this.CurrentWeatherLink);
            this.SummaryWeatherLink = SettingsConfig.Read(element, "SummaryWeatherLink", this.SummaryWeatherLink);
            this.ExtendedWeatherLink = SettingsConfig.Read(element, "ExtendedWeatherLink", this.ExtendedWeatherLink);

            // A Locations element replaces the whole list from earlier layers; locations are not
            // merged across layers.
            XElement locations = element.Element("Locations");
            if (locations != null)
            {
                this.LocationList = new List<WeatherLocationConfig>();
                foreach (XElement location in locations.Elements("Location"))
                {
                    // An explicit string cast of a missing attribute gives null, so a Location
                    // without Name or Code keeps null in that property.
                    this.LocationList.Add(new WeatherLocationConfig { LocationName = (string)location.Attribute("Name"), LocationCode = (string)location.Attribute("Code") });
                }
            }
        }

        /// <summary>
        /// Returns a null or empty template unchanged. Otherwise it replaces every [wea_locations]
        /// with the escaped code and every [location_name] with the escaped name, with null treated
        /// as empty. For example, the name "New York" goes in as "New%20York", and a null code
        /// leaves the placeholder replaced by nothing.
        /// </summary>
        private static string FillLink(string link, string code, string name)
        {
            if (string.IsNullOrEmpty(link))
            {
                return link;
            }

            return link.Replace("[wea_locations]", Uri.EscapeDataString(code ?? string.Empty)).Replace("[location_name]", Uri.EscapeDataString(name ?? string.Empty));
        }
    }

    /// <summary>
    /// Stocks: the quote and search service URLs (templates with [text] and [query]), links,
    /// ticker limits and the fade interval of the ticker in seconds.
    /// </summary>
    public class StockSettingsConfig
    {
        /// <summary>
        /// Defaults: tickers of at most 20 characters, a fade every 5 seconds, at most 10 tickers,
        /// and graph data needing at least 1 month while the graph starts 12 months back.
        /// </summary>
        internal StockSettingsConfig()
        {
            this.MaxTickerLength = 20;
            this.FadeInterval = 5;
            this.MaxTickers = 10;
            this.MinMonthsToAcceptGraphData = 1;
            this.NumberOfMonthsToBeginStocksGraph = 12;
        }

        public int MaxTickerLength { get; private set; }

        public int FadeInterval { get; private set; }

        public int MaxTickers { get; private set; }

        public int MinMonthsToAcceptGraphData { get; private set; }

        public int NumberOfMonthsToBeginStocksGraph { get; private set; }

        public string FlyoutHeader { get; private set; }

        public string Home { get; private set; }

        public string Logo { get; private set; }

        public string CompanyHomePage { get; private set; }

        public string StockSearchByNameUrl { get; private set; }

        public string StocksSearchBySymbolUrl { get; private set; }

        public string StocksQuoteUrl { get; private set; }

        public string StocksChartUrl { get; private set; }

        public string UrlCompanyReport { get; private set; }

        /// <summary>
        /// Template of the price history URL, with [text] for the symbol.
        /// </summary>
        internal string GraphDataUrl { get; private set; }

        /// <summary>
        /// The same layering as the other sections: each attribute a layer lacks keeps its current
        /// value, including GraphDataUrl.
        /// </summary>
        internal void Update(XElement element)
        {
            this.MaxTickerLength = SettingsConfig.Read(element, "MaxTickerLength", this.MaxTickerLength);
            this.FadeInterval = SettingsConfig.Read(element, "FadeInterval", this.FadeInterval);
            this.MaxTickers = SettingsConfig.Read(element, "MaxTickers", this.MaxTickers);
            this.MinMonthsToAcceptGraphData = SettingsConfig.Read(element, "MinMonthsToAcceptGraphData", this.MinMonthsToAcceptGraphData);
            this.NumberOfMonthsToBeginStocksGraph = SettingsConfig.Read(element, "NumberOfMonthsToBeginStocksGraph", this.NumberOfMonthsToBeginStocksGraph);
            this.FlyoutHeader = SettingsConfig.Read(element, "FlyoutHeader", this.FlyoutHeader);
            this.Home = SettingsConfig.Read(element, "Home", this.Home);
            this.Logo = SettingsConfig.Read(element, "Logo", this.Logo);
            this.CompanyHomePage = SettingsConfig.Read(element, "CompanyHomePage", this.CompanyHomePage);
            this.StockSearchByNameUrl = SettingsConfig.Read(element, "StockSearchByNameUrl", this.StockSearchByNameUrl);
            this.StocksSearchBySymbolUrl = SettingsConfig.Read(element, "StocksSearchBySymbolUrl", this.StocksSearchBySymbolUrl);
            this.StocksQuoteUrl = SettingsConfig.Read(element, "StocksQuoteUrl", this.StocksQuoteUrl);
            this.StocksChartUrl = SettingsConfig.Read(element, "StocksChartUrl", this.StocksChartUrl);
            this.UrlCompanyReport = SettingsConfig.Read(element, "UrlCompanyReport", this.UrlCompanyReport);
            this.GraphDataUrl = SettingsConfig.Read(element, "GraphDataUrl", this.GraphDataUrl);
        }
    }

    /// <summary>
    /// An offer shown in the rewards gallery.
    /// </summary>
    public class OfferConfig
    {
        public string Name { get; internal set; }

        public string Image { get; internal set; }
    }

    /// <summary>
    /// Rewards: whether the rewards client is used, its links by name, and the offers.
    /// </summary>
    public class RewardsSettingsConfig
    {
        /// <summary>
        /// Links and OfferList start empty rather than null, and images default to 120 by 90.
        /// </summary>
        internal RewardsSettingsConfig()
        {
            this.Links = new Dictionary<string, string>();
            this.OfferList = new List<OfferConfig>();
            this.ImageWidth = 120;
            this.ImageHeight = 90;
        }

        public bool EnableBingRewardsClient { get; private set; }

        public Dictionary<string, string> Links { get; private set; }

        public List<OfferConfig> OfferList { get; private set; }

        public string FlyoutHeader { get; private set; }

        public string Logo { get; private set; }

        public double ImageWidth { get; private set; }

        public double ImageHeight { get; private set; }

        internal void Update(XElement element)
        {
            this.EnableBingRewardsClient = SettingsConfig.Read(element, "EnableBingRewardsClient", this.EnableBingRewardsClient);
            this.FlyoutHeader = SettingsConfig.Read(element, "FlyoutHeader", this.FlyoutHeader);
            this.Logo = SettingsConfig.Read(element, "Logo", this.Logo);
            this.ImageWidth = SettingsConfig.Read(element, "ImageWidth", this.ImageWidth);
            this.ImageHeight = SettingsConfig.Read(element, "ImageHeight", this.ImageHeight);
            // The same Links dictionary object is handed over on every layer. Unlike OfferList,
            // the dictionary itself is never replaced here.
            SettingsConfig.ReadLinks(element, this.Links);

            // An Offers element replaces the list from earlier layers with a new one, so offers do
            // not accumulate across layers. Without an Offers element, the previous list, possibly
            // the empty default, stays.
            XElement offers = element.Element("Offers");
            if (offers != null)
            {
                this.OfferList = new List<OfferConfig>();
                foreach (XElement offer in offers.Elements("Offer"))
                {
                    // A missing Name or Image attribute becomes null in the offer.
                    this.OfferList.Add(new OfferConfig { Name = (string)offer.Attribute("Name"), Image = (string)offer.Attribute("Image") });
                }
            }
        }
    }

    /// <summary>
    /// The download manager's pool size and the query parameter that bypasses caches.
    /// </summary>
    public class DownloadManagerSettingsConfig
    {
        /// <summary>
        /// Four web clients by default. NoCacheParameter stays null unless a layer sets it.
        /// </summary>
        internal DownloadManagerSettingsConfig()
        {
            this.WebClientPoolSize = 4;
        }

        public int WebClientPoolSize { get; private set; }

        public string NoCacheParameter { get; private set; }

        internal void Update(XElement element)
        {
            this.WebClientPoolSize = SettingsConfig.Read(element, "WebClientPoolSize", this.WebClientPoolSize);
            this.NoCacheParameter = SettingsConfig.Read(element, "NoCacheParameter", this.NoCacheParameter);
        }
    }

    /// <summary>
    /// The channel content refresh task: waits and intervals in milliseconds, the HTML markers that
    /// keep a description as HTML, and the URI schemes images may come from (comma lists).
    /// </summary>
    public class ContentRefreshSettingsConfig
    {
        /// <summary>
        /// Defaults in milliseconds: 5000 is 5 seconds, 10000 is 10 seconds, 300000 is 5 minutes,
        /// and 86400000 is 24 hours. There are no HTML flags, and images may come only from http
        /// and https.
        /// </summary>
        internal ContentRefreshSettingsConfig()
        {
            this.ContentDelayedMessageTime = 5000;
            this.FirstRunWaitTime = 10000;
            this.SubsequentRunWaitTime = 300000;
            this.MinimumRefreshInterval = 300000;
            this.StaleTimeInterval = 86400000;
            this.HtmlFlags = new string[0];
            this.SupportedUriSchemes = new[] { "http", "https" };
        }

        public int ContentDelayedMessageTime { get; private set; }

        public bool EnableLogging { get; private set; }

        public int FirstRunWaitTime { get; private set; }

        public int SubsequentRunWaitTime { get; private set; }

        public int MinimumRefreshInterval { get; private set; }

        public int StaleTimeInterval { get; private set; }

        public string[] HtmlFlags { get; private set; }

        public string[] SupportedUriSchemes { get; private set; }

        internal void Update(XElement element)
        {
            this.ContentDelayedMessageTime = SettingsConfig.Read(element, "ContentDelayedMessageTime", this.ContentDelayedMessageTime);
            this.EnableLogging = SettingsConfig.Read(element, "EnableLogging", this.EnableLogging);
            this.FirstRunWaitTime = SettingsConfig.Read(element, "FirstRunWaitTime", this.FirstRunWaitTime);
            this.SubsequentRunWaitTime = SettingsConfig.Read(element, "SubsequentRunWaitTime", this.SubsequentRunWaitTime);
            this.MinimumRefreshInterval = SettingsConfig.Read(element, "MinimumRefreshInterval", this.MinimumRefreshInterval);
            this.StaleTimeInterval = SettingsConfig.Read(element, "StaleTimeInterval", this.StaleTimeInterval);
            // The two lists are split by hand rather than through SettingsConfig.Read. A present
            // attribute replaces the whole list, so an empty attribute yields an empty array in
            // place of the default.
            XAttribute list = element.Attribute("HtmlFlags");
            if (list != null)
            {
                // RemoveEmptyEntries drops empty pieces, so "a,,b" gives two entries. Spaces are
                // not trimmed, so "a, b" gives "a" and " b".
                this.HtmlFlags = list.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // The same variable is reused for the second attribute, and the same replacement and
            // splitting rules apply. For example, "https" alone leaves a single allowed scheme.
            list = element.Attribute("SupportedUriSchemes");
            if (list != null)
            {
                this.SupportedUriSchemes = list.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
