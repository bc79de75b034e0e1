namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// A quote of one stock, from the stored quote XML (the attributes of the first element under
    /// the root: symbol, company, last, change, pctchange, volume, marketcap, peratio, currency,
    /// exchange, quotedelay, lastsaletime, and Graph, the price history added on download).
    /// </summary>
    internal class StockData
    {
        internal string Symbol { get; set; }

        internal string Company { get; set; }

        internal string StockVal { get; set; }

        internal string Change { get; set; }

        internal string PctChange { get; set; }

        internal string Volume { get; set; }

        internal string MarketCap { get; set; }

        internal string PeRatio { get; set; }

        internal string Currency { get; set; }

        internal string Exchange { get; set; }

        internal string QuoteDelay { get; set; }

        internal string TimeOfLastSale { get; set; }

        internal string Graph { get; set; }
    }

    /// <summary>
    /// The price chart of a stock for the flyout.
    /// </summary>
    internal class GraphData
    {
        internal int Duration { get; set; }

        internal string LowPrice { get; set; }

        internal string HighPrice { get; set; }

        internal string StartMonth { get; set; }

        internal string EndMonth { get; set; }

        internal string PathData { get; set; }
    }

    /// <summary>
    /// A result of a stock search.
    /// </summary>
    internal class Ticker
    {
        internal string Symbol { get; set; }

        internal string Name { get; set; }

        internal string Last { get; set; }

        internal string Change { get; set; }

        internal string Percentchange { get; set; }
    }

    /// <summary>
    /// The user's stocks in the datastore: Stocks\Companies (the symbols), Stocks\Data\&lt;symbol&gt;
    /// (the last quote) and Stocks\TickerEnabled.
    /// </summary>
    internal static class StockHelper
    {
        internal static bool IsTickerEnabled()
        {
            return App.Storage.GetBooleanValue("Stocks", "TickerEnabled", true) ?? true;
        }

        internal static void SetTickerSetting(bool enabled)
        {
            App.Storage.SetBooleanValue("Stocks", "TickerEnabled", enabled, true);
        }

        /// <summary>
        /// The user's symbols, or null when there are none.
        /// </summary>
        internal static List<string> GetStockList()
        {
            return App.Storage.GetMultiStringValue("Stocks", "Companies", true);
        }

        internal static void SetStockValue(string symbol, string quoteXml)
        {
            App.Storage.SetStringValue("Stocks\\Data", symbol, quoteXml, true);
        }

        /// <summary>
        /// The quote of the XML, or null when it is not a quote.
        /// </summary>
        internal static StockData ParseStockData(string quoteXml)
        {
            if (string.IsNullOrEmpty(quoteXml))
            {
                return null;
            }

            try
            {
                XElement quote = XDocument.Parse(quoteXml).Root.FirstNode as XElement;
                if (quote == null || quote.Attribute("symbol") == null)
                {
                    return null;
                }

                return new StockData
                {
                    Symbol = (string)quote.Attribute("symbol"),
                    Company = (string)quote.Attribute("company"),
                    StockVal = (string)quote.Attribute("last"),
                    Change = (string)quote.Attribute("change"),
                    PctChange = (string)quote.Attribute("pctchange"),
                    Volume = (string)quote.Attribute("volume"),
                    MarketCap = (string)quote.Attribute("marketcap"),
                    PeRatio = (string)quote.Attribute("peratio"),
                    Currency = (string)quote.Attribute("currency"),
                    Exchange = (string)quote.Attribute("exchange"),
                    QuoteDelay = (string)quote.Attribute("quotedelay"),
                    TimeOfLastSale = (string)quote.Attribute("lastsaletime"),
                    Graph = (string)quote.Attribute("Graph")
                };
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// A number rounded to two decimals in the user's culture; other text as is.
        /// </summary>
        internal static string RoundValue(string number)
        {
            double value;
            if (double.TryParse(number, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
            {
                return Math.Round(value, 2).ToString("0.00", CultureInfo.CurrentCulture);
            }

            return number;
        }
    }
}
