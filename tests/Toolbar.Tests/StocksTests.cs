// Tests of the stocks button, its ticker, flyout and settings pane through the program as the host starts it, on quote,
// price history and search files in the web folder; the search test also holds the rule of the search merge.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>
    /// Each test builds its own ShellHost through Start and disposes it with the using declaration.
    /// Checks on state that changes after a click or over time go to shell.Until as a predicate.
    /// The helpers read the toolbar and flyout back from the text of the host's tree command with
    /// regular expressions.
    /// </summary>
    public class StocksTests
    {
        /// <summary>
        /// Folder under shell.Web that holds the stocks service files. Web writes them, and Start
        /// reads the quote and history files back from it.
        /// </summary>
        private const string Quotes = "quotes.portal.example";
        /// <summary>
        /// Path under shell.Profile of the stored stocks data: Data/&lt;symbol&gt; for each watched
        /// quote, and Companies for the list. StoreFile writes them; StoredList and File.Exists
        /// read them.
        /// </summary>
        private const string Store = "IsolatedStorage/Obsidian/VersionIndependent/Stocks/";

        [Fact]
        public void TickerRotatesTheWatchedStocksWithTheirChange()
        {
            using ShellHost shell = Start("CONT", "FABR");
            // The ticker joins the symbol, the last price and the signed change from the quote
            // file, so CONT's 0.35 gets a plus sign.
            Assert.Equal("CONT 27.91 (+0.35)", Ticker(shell));
            // Seeing FABR and then CONT again shows the ticker cycles through both watched stocks
            // and wraps back to the first.
            Assert.True(shell.Until(() => Ticker(shell) == "FABR 41.50 (-0.42)"));
            Assert.True(shell.Until(() => Ticker(shell) == "CONT 27.91 (+0.35)"));
        }

        [Fact]
        public void FlyoutListsTheStocksWithTheirBadgesAndShowsTheSelectedOnesDetailAndChart()
        {
            using ShellHost shell = Start("CONT", "FABR", "CONX");
            string tree = OpenFlyout(shell);
            // Rows follow the stored list's order. CONX's change of 0 gives no up/down mark, so
            // Rows trims its row to symbol and value. The flyout opens with the first stock, CONT,
            // selected.
            Assert.Equal(new[] { "CONT 27.91 +", "FABR 41.50 -", "CONX 3.20" }, Rows(tree));
            Assert.Contains("TextBlock #CompanyInfo \"Contoso Ltd CONT\"", tree);
            Assert.Matches("FlyoutControlStocksUpBadge\\n.*\\n\\s*TextBlock #ChangeText2 \"0.35 \\(1.27%\\)\"", tree);
            Assert.Contains("TextBlock #Volume \"1,234,000\"", tree);
            // CONT's history runs 50 weeks, from 2026-01-05 to 2026-12-14, which is January to
            // December: eleven months.
            Assert.Contains("TextBlock #GeneratedDuration \"11 MONTHS\"", tree);
            Assert.Contains("TextBlock #StartMonth \"Jan\"", tree);
            Assert.Contains("TextBlock #EndMonth \"Dec\"", tree);

            // Index 1 is FABR, whose 53-week history starts on 2025-12-15.
            shell.Host.Execute("select flyout1 verticalTabsListBox 1");
            tree = shell.Host.Execute("tree flyout1");
            Assert.Matches("FlyoutControlStockDownBadge\\n.*\\n\\s*TextBlock #ChangeText2 \"-0.42 \\(-1.00%\\)\"", tree);
            // A history of a whole year, December to December, spans twelve months.
            Assert.Contains("TextBlock #GeneratedDuration \"12 MONTHS\"", tree);
            Assert.Contains("TextBlock #StartMonth \"Dec\"", tree);
            // Index 2 is CONX. A change of 0 shows the unchanged badge and the word Unchanged
            // instead of numbers.
            shell.Host.Execute("select flyout1 verticalTabsListBox 2");
            Assert.Matches("FlyoutControlStocksUnchBadge\\n.*\\n\\s*TextBlock #ChangeText2 \"Unchanged\"", shell.Host.Execute("tree flyout1"));
            // The chart button navigates tab 1 to the chart page of the selected symbol.
            Assert.Contains("tab 1: navigated to http://money.portal.example/chart?symbol=CONX", shell.Host.Execute("click flyout1 ChartButton"));
        }

        [Fact]
        public void RemovingAStockUpdatesTheListTheTickerAndTheStoredList()
        {
            using ShellHost shell = Start("CONT", "FABR");
            OpenFlyout(shell);
            // The remove button acts on the selected stock, which is CONT because the flyout opens
            // on the first one.
            shell.Host.Execute("click flyout1 btnRemove");
            Assert.Equal(new[] { "FABR 41.50 -" }, Rows(shell.Host.Execute("tree flyout1")));
            Assert.True(shell.Until(() => Ticker(shell) == "FABR 41.50 (-0.42)"));
            Assert.Equal(new[] { "FABR" }, StoredList(shell));
            // Removal also deletes the stock's stored quote file, not only its entry in Companies.
            Assert.False(File.Exists(Path.Combine(shell.Profile, Store + "Data/CONT")));

            // One stock left: the ticker stays on it.
            shell.Host.Execute("wait 6000");
            Assert.Equal("FABR 41.50 (-0.42)", Ticker(shell));
        }

        [Fact]
        public void SettingsSearchMergesSymbolAndNameMatchesAndAddingOneFillsTheFlyoutAndTheTicker()
        {
            using ShellHost shell = Start();
            // Start with no symbols writes no stored files, so the flyout opens empty.
            Assert.Contains("TextBlock #NoStocks \"Add a stock to follow it.\"", OpenFlyout(shell));
            shell.Host.Execute("click flyout1 AddStockButton");
            // The search box is clicked before typing into it. The results that follow come from
            // the files for find?symbol=CON and find?name=CON.
            shell.Host.Execute("click flyout1 SearchPanel/StockText");
            shell.Host.Execute("type flyout1 SearchPanel/StockText CON");
            shell.Host.Execute("click flyout1 SearchButton");

            // Symbol matches first, then the name matches whose symbol (ignoring case) is not listed; a change that is
            // not a number is shown as it stands.
            Assert.True(shell.Until(() => Results(shell).Length == 3));
            // Traced: the symbol search gives CONT and CONX. The name search's lowercase cont is
            // dropped because CONT is already listed, and FABR is kept. Last prices show two
            // decimals, so 27.905 shows as 27.90 and 3.2 as 3.20.
            Assert.Equal(new[] { "CONT Contoso Ltd 27.90 0.35", "CONX Conexo Corp 3.20 unch", "FABR Fabrikam Consolidated 41.50 n/a" }, Results(shell));
            Assert.Contains("no errors", shell.Host.Execute("errors"));

            // Clicking the first result's symbol adds CONT. Its flyout row then shows 27.91 from
            // the quote file, not the search's 27.905, and the added stock leaves the results.
            shell.Host.Execute("click flyout1 StockItem0/Symbol");
            Assert.True(shell.Until(() => Rows(shell.Host.Execute("tree flyout1")).SequenceEqual(new[] { "CONT 27.91 +" })));
            Assert.Equal(new[] { "CONX Conexo Corp 3.20 unch", "FABR Fabrikam Consolidated 41.50 n/a" }, Results(shell));
            Assert.True(shell.Until(() => Ticker(shell) == "CONT 27.91 (+0.35)"));
            Assert.Equal(new[] { "CONT" }, StoredList(shell));
        }

        [Fact]
        public void TickerSwitchTurnsTheTickerOffAndOnAtOnce()
        {
            using ShellHost shell = Start("CONT");
            OpenFlyout(shell);
            // The add button opens the settings pane, which holds the Ticker switch.
            shell.Host.Execute("click flyout1 AddStockButton");
            shell.Host.Execute("click flyout1 Ticker");
            // With the ticker off the toolbar has no #ticker text block, so Ticker returns null.
            Assert.True(shell.Until(() => Ticker(shell) == null));
            // The appended newline lets the pattern require the title to end its line even when it
            // is the tree's last line, so the title must be exactly Stocks.
            Assert.Contains("TextBlock #buttonTitle \"Stocks\"\n", shell.Host.Execute("tree toolbar") + "\n");
            shell.Host.Execute("click flyout1 Ticker");
            Assert.True(shell.Until(() => Ticker(shell) == "CONT 27.91 (+0.35)"));
        }

        /// <summary>Starts the program with the stocks given stored as the user's list, and the quote, history and search files in the web folder.</summary>
        private static ShellHost Start(params string[] watched)
        {
            ShellHost shell = new ShellHost();
            Quote(shell, "CONT", "Contoso Ltd", "27.91", "0.35", "1.27");
            // FABR gets 53 weeks of history, so its chart starts in the December before. The other
            // symbols get the default 50.
            Quote(shell, "FABR", "Fabrikam Consolidated", "41.50", "-0.42", "-1.00", 53);
            Quote(shell, "CONX", "Conexo Corp", "3.20", "0", "0");
            // Search files are named by their query. The name search answers with a lowercase cont
            // to exercise the case-insensitive merge, and with changes unch and n/a that are not
            // numbers.
            Web(shell, "find?symbol=CON", "<tickers><ticker symbol=\"CONT\" name=\"Contoso Ltd\" last=\"27.905\" change=\"0.35\" percentchange=\"1.27\" />"
                + "<ticker symbol=\"CONX\" name=\"Conexo Corp\" last=\"3.2\" change=\"unch\" percentchange=\"0\" /></tickers>");
            Web(shell, "find?name=CON", "<tickers><ticker symbol=\"cont\" name=\"Contoso Ltd\" last=\"27.905\" change=\"0.35\" percentchange=\"1.27\" />"
                + "<ticker symbol=\"FABR\" name=\"Fabrikam Consolidated\" last=\"41.5\" change=\"n/a\" percentchange=\"-1.00\" /></tickers>");
            if (watched.Length > 0)
            {
                // Stored as the settings pane stores an added stock: the quote with its history in Graph, and the list.
                foreach (string symbol in watched)
                {
                    string quote = File.ReadAllText(Path.Combine(shell.Web, Quotes, "quote_symbol=" + symbol));
                    string history = File.ReadAllText(Path.Combine(shell.Web, Quotes, "history_symbol=" + symbol));
                    // BinaryWriter.Write(string) writes a length-prefixed string. The history goes
                    // into the quote element as a Graph attribute, just before its closing " />".
                    StoreFile(shell, "Data/" + symbol, w => w.Write(quote.Replace(" />", " Graph=\"" + history + "\" />")));
                }
                // Companies holds an Int32 count followed by each symbol as a length-prefixed
                // string, the layout StoredList reads back.
                StoreFile(shell, "Companies", w =>
                {
                    w.Write(watched.Length);
                    foreach (string symbol in watched)
                    {
                        w.Write(symbol);
                    }
                });
            }
            shell.Start();
            // Start returns only once the toolbar shows the Stocks button title, so every test
            // begins with the button present.
            Assert.True(shell.Until(() => shell.Host.Execute("tree toolbar").Contains("#buttonTitle \"Stocks\"")));
            return shell;
        }

        /// <summary>The quote file of a symbol and its weekly price history of the given weeks up to mid-December (50: from January).</summary>
        private static void Quote(ShellHost shell, string symbol, string company, string last, string change, string percent, int weeks = 50)
        {
            Web(shell, "quote?symbol=" + symbol, "<quotes><quote symbol=\"" + symbol + "\" company=\"" + company + "\" last=\"" + last + "\" change=\"" + change
                + "\" pctchange=\"" + percent + "\" volume=\"1,234,000\" marketcap=\"2.5B\" peratio=\"12.3\" currency=\"USD\" exchange=\"NASDAQ\" quotedelay=\"15\" lastsaletime=\"12/11/2026 16:00:00\" /></quotes>");
            // The history is CSV with a header line, but its rows are joined with '|' instead of
            // line breaks.
            StringBuilder history = new StringBuilder("Date,Open,High,Low,Close,Volume,Bid,Ask,Change,Yield");
            for (int week = 0; week < weeks; week++)
            {
                // The offset 50 - weeks keeps the last row at week 49 after 2026-01-05, which is
                // 2026-12-14. With 50 weeks the first row is 2026-01-05; with 53 it is three weeks
                // earlier, 2025-12-15.
                string day = new System.DateTime(2026, 1, 5).AddDays(7 * (week + 50 - weeks)).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // Closes cycle from 20.5 to 26.5 by week % 7. The same value fills open, high, low
                // and close.
                string close = (20 + week % 7).ToString() + ".5";
                history.Append("|" + day + "," + close + "," + close + "," + close + "," + close + ",1000,0,0,0,0");
            }
            Web(shell, "history?symbol=" + symbol, history.ToString());
        }

        /// <summary>A file of the stocks service in the web folder, named as the host maps a URL with a query.</summary>
        private static void Web(ShellHost shell, string pathAndQuery, string text)
        {
            Directory.CreateDirectory(Path.Combine(shell.Web, Quotes));
            // The URL's '?' becomes '_' in the file name, so quote?symbol=CONT is stored as
            // quote_symbol=CONT.
            File.WriteAllText(Path.Combine(shell.Web, Quotes, pathAndQuery.Replace('?', '_')), text);
        }

        private static void StoreFile(ShellHost shell, string name, System.Action<BinaryWriter> write)
        {
            string path = Path.Combine(shell.Profile, Store + name);
            // The folder tree is created first because Data/ may not exist yet; File.Create
            // overwrites any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using BinaryWriter writer = new BinaryWriter(File.Create(path));
            write(writer);
        }

        private static string[] StoredList(ShellHost shell)
        {
            using BinaryReader reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(Path.Combine(shell.Profile, Store + "Companies"))));
            // Reads the count, then that many strings. ToArray runs the Select in order, so each
            // ReadString takes the next symbol.
            return Enumerable.Range(0, reader.ReadInt32()).Select(i => reader.ReadString()).ToArray();
        }

        private static string OpenFlyout(ShellHost shell)
        {
            shell.Host.Execute("click toolbar Button-Standard-Stocks");
            // Waits until flyout1 holds the stocks content, then returns the tree as read after
            // that.
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("FlyoutControlStocksContent")));
            return shell.Host.Execute("tree flyout1");
        }

        /// <summary>The ticker text the toolbar shows, or null when it shows none.</summary>
        private static string Ticker(ShellHost shell)
        {
            // Multiline makes $ match at a line end, so the quoted text must close its line. When
            // nothing matches, the method returns null.
            Match match = Regex.Match(shell.Host.Execute("tree toolbar"), "TextBlock #ticker \"([^\"]*)\"$", RegexOptions.Multiline);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>The flyout's stock rows: symbol, value and the up/down mark.</summary>
        private static string[] Rows(string tree) =>
            Regex.Matches(tree, "TextBlock #StockText \"(\\w+)\"\\n(?:.*\\n){4}\\s*TextBlock #StockValue \"([^\"]*)\"\\n\\s*TextBlock #StockValueUpDown( \"([^\"]*)\")?")
                .Select(m => (m.Groups[1].Value + " " + m.Groups[2].Value + " " + m.Groups[4].Value).Trim()).ToArray();

        /// <summary>The settings pane's search results: symbol, company, last and change.</summary>
        private static string[] Results(ShellHost shell) =>
            Regex.Matches(shell.Host.Execute("tree flyout1"), "#Symbol \"(\\w+)\"\\n\\s*.*#CompanyName \"([^\"]*)\"\\n\\s*.*#StockValue \"([^\"]*)\"\\n.*\\n.*\\n\\s*TextBlock #Change \"([^\"]*)\"")
                .Select(m => string.Join(" ", m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value)).ToArray();
    }
}
