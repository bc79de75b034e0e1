namespace Microsoft.Msn.Msntb.Tasks
{
    using System;
    using System.Windows.Threading;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Msntb.Config;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// A weather service download: the current weather of a location for the weather flyout, or
    /// the locations found for a search in its settings. The state travels with the request to
    /// the response callback.
    /// </summary>
    internal class WeatherDownloadRequest : DownloadRequest
    {
        internal WeatherDownloadRequest(WeatherFlyout.LocationWeather locationWeather, Uri uri, DownloadType downloadType, DownloadResponseProcessingDelegate callback, Dispatcher dispatcher)
            : base(uri, downloadType, callback, dispatcher, false, null)
        {
            this.LocationWeather = locationWeather;
        }

        internal WeatherDownloadRequest(SettingsFlyoutControlWeather.LocationSearchState locationSearchState, Uri uri, DownloadType downloadType, DownloadResponseProcessingDelegate callback, Dispatcher dispatcher)
            : base(uri, downloadType, callback, dispatcher, false, null)
        {
            this.LocationSearchState = locationSearchState;
        }

        internal WeatherFlyout.LocationWeather LocationWeather { get; private set; }

        internal SettingsFlyoutControlWeather.LocationSearchState LocationSearchState { get; private set; }
    }

    /// <summary>
    /// A stocks service download (symbol or name search, quote, price history) with its state.
    /// </summary>
    internal class StocksDownloadRequest : DownloadRequest
    {
        internal StocksDownloadRequest(SettingsFlyoutControlStocks.StockState stockState, Uri uri, DownloadType downloadType, DownloadResponseProcessingDelegate callback, Dispatcher dispatcher)
            : base(uri, downloadType, callback, dispatcher, false, null)
        {
            this.StockState = stockState;
        }

        internal SettingsFlyoutControlStocks.StockState StockState { get; private set; }
    }

    /// <summary>
    /// A download of the content refresh task: a feed of a channel category, or one of its item
    /// images (ImageName names the file it is stored under).
    /// </summary>
    internal class ContentRefreshDownloadRequest : DownloadRequest
    {
        internal ContentRefreshDownloadRequest(string categoryName, ArticleDataConfig articleData, Uri uri, DownloadType downloadType, string imageName, DownloadResponseProcessingDelegate callback, bool useCache, EtwTrace etwTrace)
            : base(uri, downloadType, callback, null, useCache, etwTrace)
        {
            this.CategoryName = categoryName;
            this.ArticleData = articleData;
            this.ImageName = imageName;
        }

        internal string CategoryName { get; private set; }

        internal ArticleDataConfig ArticleData { get; private set; }

        internal string ImageName { get; private set; }
    }
}
