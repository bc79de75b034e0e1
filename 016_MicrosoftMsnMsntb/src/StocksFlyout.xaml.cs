/*
 * Builds the stocks flyout: a vertical list of ticker symbols, a detail panel for the selected
 * symbol, and a settings pane that widens the window when expanded. The constructor wires window
 * and toolbar events, fills the header at once, and queues the list and footer on the dispatcher.
 * The symbols list, the list box items and the quotes dictionary are kept in the same order and
 * content. CreateStockItem registers a StockObject for each item, and selecting an item builds its
 * detail panel once, with badge and price graph, from data cached in storage. Adding or removing a
 * stock rewrites the stored company list and notifies the ticker, and ClosePopUp detaches handlers
 * once and closes the flyout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Msntb
{
    public partial class StocksFlyout : UserControl
    {
        private const int CompanyNameTextLimit = 48;

        /// <summary>
        /// Set by the first ClosePopUp call so that later calls from the close button,
        /// deactivation, navigation or control destruction return at once instead of detaching
        /// handlers and disposing the window again.
        /// </summary>
        private bool flyoutDeactivated;

        private OptionsContainer footer;

        /// <summary>
        /// Ticker symbols in display order, matching the list box items index for index; stays null
        /// until PopulateVtab or InsertStock assigns it, which the null checks below rely on.
        /// </summary>
        private List<string> symbols;
        /// <summary>
        /// Per-symbol cache of parsed stock data and, once built, its detail panel;
        /// StocksSelectionChanged indexes it directly, so every list item needs an entry here
        /// before it can be selected.
        /// </summary>
        private Dictionary<string, StockObject> quotes = new Dictionary<string, StockObject>();

        /// <summary>
        /// Shared layout that holds the header, the vertical tab list box, the detail content area
        /// and the footer slot.
        /// </summary>
        private StandardFlyout flyoutContent = new StandardFlyout();

        private FlyoutControlStocksContent noStockContentControl;

        /// <summary>
        /// Stays null until OpenSettings first runs, so callers must check for null.
        /// </summary>
        [CLSCompliant(false)]
        public SettingsFlyoutControlStocks SettingsFlyoutControlStocks
        {
            get
            {
                return settingsFlyoutControlStocks;
            }
        }

        /// <summary>
        /// Built on first use and reused afterwards; shows only the no-stocks grid with the
        /// localized message and hides the main grid, and is placed in the content area when the
        /// list is empty.
        /// </summary>
        private FlyoutControlStocksContent NoStocksContentControl
        {
            get
            {
                if (noStockContentControl == null)
                {
                    noStockContentControl = new FlyoutControlStocksContent();
                    noStockContentControl.NoStocksGrid.Visibility = Visibility.Visible;
                    noStockContentControl.MainGrid.Visibility = Visibility.Collapsed;
                    noStockContentControl.NoStocks.Text = AppStrings.Instance.GetString("NoStocks");
                }

                return noStockContentControl;
            }
        }

        private SettingsFlyoutControlStocks settingsFlyoutControlStocks;
        private StocksButtonConfig buttonConfig;

        /// <summary>
        /// Placeholder for a symbol with no usable cached data: the value is the localized
        /// not-available text padded with a space on each side, and a change of "0.0" makes
        /// CreateStockItem and the detail panel pick the neutral badge.
        /// </summary>
        internal static StockData GetStockDataNotAvailable(string company)
        {
            return new StockData
            {
                Symbol = company,
                StockVal = " " + AppStrings.Instance.GetString("NotAvailable") + " ",
                Change = "0.0",
            };
        }

        /// <summary>
        /// Exact, case-sensitive match against the current symbols list; a null or empty name, or a
        /// list that has not been loaded yet, gives false.
        /// </summary>
        internal bool IsStockInTheList(string stockName)
        {
            if (string.IsNullOrEmpty(stockName) || symbols == null)
            {
                return false;
            }

            return symbols.Contains(stockName);
        }

        /// <summary>
        /// True once the list has reached the configured ticker limit, for example 10 symbols with
        /// MaxTickers 10; a list that was never loaded counts as having room.
        /// </summary>
        internal bool IsDisableAddStocks()
        {
            if (symbols == null)
            {
                return false;
            }

            return symbols.Count >= SettingsConfig.Instance.StockSettings.MaxTickers;
        }
        
        /// <summary>
        /// Reverses OpenSettings: collapses the expansion, removes the settings pane from tab order
        /// and shrinks the flyout back to the narrower 580 by 290 size.
        /// </summary>
        internal void CollapseExpansion()
        {
            flyoutWindow.CollapseWindow();
            settingsFlyoutControlStocks.RemoveTabStops();
            FlyoutMgr.ResizeOpenedFlyout(580, 290);
        }

        /// <summary>
        /// Adds a symbol just below the current selection, persists the new list and selects the
        /// new item; duplicates, empty symbols and additions past the ticker limit are ignored, and
        /// any exception is swallowed.
        /// </summary>
        internal void InsertStock(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }

            try
            {
                if (symbols == null)
                {
                    symbols = new List<string>();
                }

                if (!symbols.Contains(symbol) && !IsDisableAddStocks())
                {
                    ListBox listbox = flyoutContent.VerticalTabsListBox;
                    if (listbox != null)
                    {
                        // With nothing selected SelectedIndex is -1, so the symbol goes to
                        // position 0; symbols and list items are inserted at the same index so
                        // both stay in the same order.
                        int index = listbox.SelectedIndex;

                        symbols.Insert((index + 1), symbol);
                        // Must run before the item is selected, because it puts the symbol into
                        // quotes, and the selection change handler reads quotes for the selected
                        // symbol.
                        FlyoutControlVerticalTabsListItemStocks controlItem = CreateStockItem(symbol);
                        if (controlItem != null)
                        {
                            // Only the selected item should be a tab stop; StocksSelectionChanged
                            // turns the new item's tab stop back on when it is selected below.
                            if (listbox.Items.Count != 0)
                            {
                                controlItem.IsTabStop = false;
                            }

                            listbox.Items.Insert((index + 1), controlItem);
                            // Setting the index raises SelectionChanged, which shows the new
                            // stock's detail panel; UpdateLayout runs first so ScrollIntoView can
                            // find the newly added item.
                            listbox.SelectedIndex = (index + 1);
                            listbox.UpdateLayout();
                            listbox.ScrollIntoView(listbox.SelectedItem);
                        }

                        // Rewrites the whole stored company list in its new order, not just the
                        // added symbol.
                        App.Storage.SetMultiStringValue("Stocks", "Companies", symbols, true);
                    }

                    if (StockHelper.IsTickerEnabled())
                    {
                        ToolbarEvents.Instance.FireStockTickerSettingsChange(
                            ToolbarConstants.StockActions.V8Companies.ToString());
                    }

                    // Hides the Add header when the insert filled the list up to the limit.
                    SetAddStocksState();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Selects the list item whose position matches the symbol's position in symbols, relying
        /// on both lists having the same order; unknown symbols are ignored.
        /// </summary>
        internal void SetSelectedStock(string symbol)
        {
            if (symbols != null)
            {
                int mIndex = symbols.IndexOf(symbol);
                if (mIndex >= 0)
                {
                    ListBox listbox = flyoutContent.VerticalTabsListBox;
                    if (listbox != null)
                    {
                        listbox.SelectedIndex = mIndex;
                        listbox.ScrollIntoView(listbox.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a list item for a symbol from the data cached under Stocks\Data, falls back to
        /// not-available data, records the result in quotes and colors the item by the sign of the
        /// change; errors are only traced, so a partly filled item is still returned.
        /// </summary>
        internal FlyoutControlVerticalTabsListItemStocks CreateStockItem(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return null;
            }

            FlyoutControlVerticalTabsListItemStocks controlItem = new FlyoutControlVerticalTabsListItemStocks();
            try
            {
                StockData sData = null;
                // Cached quote text is read from local storage only; nothing is fetched here.
                string sValue = App.Storage.GetStringValue("Stocks\\Data", symbol, true);
                if (!string.IsNullOrEmpty(sValue))
                {
                    sData = StockHelper.ParseStockData(sValue);
                }

                if (sData == null)
                {
                    sData = GetStockDataNotAvailable(symbol);
                }

                StockObject stockObject = new StockObject
                {
                    StockData = sData
                };

                // Assigns by key, so creating an item for a symbol again replaces its earlier
                // StockObject along with any detail panel cached on it.
                quotes[symbol] = stockObject;

                controlItem.StockText.Text = symbol;
                controlItem.Tag = symbol;

                // Colors and arrows
                double mChange = 0;
                // Invariant parsing; if Change does not parse, mChange stays 0 and the item gets
                // the neutral colors, for example "-1.25" goes to the down branch and "abc" to the
                // neutral one.
                double.TryParse(sData.Change, NumberStyles.Any, CultureInfo.InvariantCulture, out mChange);
                if (mChange < 0)
                {
                    System.Windows.Media.LinearGradientBrush background = this.Resources["DownBadgeBackground"] as System.Windows.Media.LinearGradientBrush;
                    controlItem.BadgeBackground = background;
                    controlItem.Unselected = App.Resources["THEMEColorNegative"] as Brush;
                    controlItem.StockValueUpDown.Text = "-";                    
                }
                else if (mChange > 0)
                {
                    System.Windows.Media.LinearGradientBrush background = this.Resources["UpBadgeBackground"] as System.Windows.Media.LinearGradientBrush;
                    controlItem.BadgeBackground = background;
                    controlItem.Unselected = App.Resources["THEMEColorPositive"] as Brush;                    
                    controlItem.StockValueUpDown.Text = "+";                    
                }
                else
                {
                    System.Windows.Media.LinearGradientBrush background = this.Resources["UnchBadgeBackground"] as System.Windows.Media.LinearGradientBrush;
                    controlItem.BadgeBackground = background;
                    controlItem.Unselected = App.Resources["THEMEColorNeutral"] as Brush;
                    // In the blackWhite and whiteBlack color schemes the neutral theme brush is
                    // replaced with plain white or black.
                    if (string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
                    {
                        controlItem.Unselected = new SolidColorBrush(Colors.White);
                    }
                    else if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
                    {
                        controlItem.Unselected = new SolidColorBrush(Colors.Black);
                    }
                }

                controlItem.StockValueBadge.Fill = controlItem.Unselected;
                controlItem.StockValueBackground.Fill = controlItem.BadgeBackground;

                // Uses the company name from the data, which the not-available placeholder leaves
                // unset.
                controlItem.AutomationName = stockObject.StockData.Company;


                // Both sides are trimmed and compared ignoring case because
                // GetStockDataNotAvailable pads the text with spaces; for that placeholder the
                // value field is left empty.
                if (!sData.StockVal.Trim().Equals(AppStrings.Instance.GetString("NotAvailable").Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    controlItem.StockValue.Text = StockHelper.RoundValue(sData.StockVal);
                }
            }
            catch (Exception ex)
            {
                Tracing.Instance.LogTrace(
                    "TraceError",
                    "StocksFlyout",
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "The exception details {0} ",
                        ex));
            }

            return controlItem;
        }

        /// <summary>
        /// Does nothing beyond InitializeComponent and the trace unless the button's config is a
        /// StocksButtonConfig; in that case it wires the window, fills the header and queues the
        /// list and footer.
        /// </summary>
        internal StocksFlyout(ButtonData buttonData)
        {
            using (Tracing.Instance.BeginTrace(
                "TracePerformance",
                "StocksFlyout.xaml.cs",
                "Constructing Stocks Flyout completed"))
            {
                this.InitializeComponent();

                this.buttonConfig = buttonData.Config as StocksButtonConfig;
                if (this.buttonConfig != null)
                {
                    FlyoutControlStocksAddItem flyoutControlStocksAddItem = new FlyoutControlStocksAddItem();
                    // Focuses the Add control as soon as it is loaded.
                    flyoutControlStocksAddItem.Loaded += new RoutedEventHandler(this.AddStockControl_Loaded);
                    flyoutControlStocksAddItem.AddStockLabel.Text = AppStrings.Instance.GetString("Add");
                    AutomationProperties.SetName(flyoutControlStocksAddItem.AddStockButton, flyoutControlStocksAddItem.AddStockLabel.Text);
                    flyoutControlStocksAddItem.AddStockButton.Click += new RoutedEventHandler(this.AddStockButtonClick);

                    // The header grid is made visible but the Add control inside it starts
                    // collapsed; SetAddStocksState shows it after the list is loaded if the ticker
                    // limit has not been reached.
                    this.flyoutContent.VerticalTabsHeaderContentControl.Content = flyoutControlStocksAddItem;
                    this.flyoutContent.VerticalTabsHeaderGridVisibility = Visibility.Visible;
                    this.flyoutContent.VerticalTabsHeaderContentControl.Visibility = Visibility.Collapsed;

                    this.flyoutContent.VerticalTabsListBox.SelectionChanged += new SelectionChangedEventHandler(this.StocksSelectionChanged);
                    this.flyoutContent.VerticalTabsListBox.IsTabStop = false;

                    this.flyoutWindow.Height = 290;
                    this.flyoutWindow.WindowContent.Content = this.flyoutContent;

                    // Each of these events ends in ClosePopUp or CollapseExpansion, and ClosePopUp
                    // detaches all of them again.
                    App.CurrentInstance.DestroyingControl += new System.Action(this.ClosePopUp);
                    this.flyoutWindow.Close += new ExpandableWindow.CloseWindow(this.ClosePopUp);
                    this.flyoutWindow.Collapse += new ExpandableWindow.CollapseExpansion(this.CollapseExpansion);

                    // Populate Header, Vtab, Footer
                    this.PopulateHeader();
                    // The loading animation keeps running until StocksSelectionChanged or the
                    // empty-list path in PopulateVtab stops it.
                    flyoutWindow.LoadingAnimaion.StartAnimation();
                    // The list and footer are queued on the dispatcher, so they are built after
                    // the constructor returns; until then symbols is null and the footer does not
                    // exist, which the null checks elsewhere cover.
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(PopulateVtab);
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(PopulateFooter);

                    // Global window events; they must be detached in ClosePopUp or these handlers
                    // keep running.
                    WindowEvents.Instance.MouseWheel += new WindowEvents.MouseWheelHandler(this.MouseWheelEventHandler);
                    WindowEvents.Instance.WindowDeactivated += new WindowEvents.WindowDeactivatedHandler(this.OnFlyoutWindowDeactivated);

                    // Adds the button code, button position and an event entry to the pending log;
                    // ClosePopUp flushes it.
                    Logging.Current.SeaportAppend("bt", buttonData.Config.ButtonCode, App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportAppend("bp", buttonData.ButtonPosition.ToString(CultureInfo.InvariantCulture), App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportAppend(
                        "el",
                        "csc",
                        App.ResourceMgr,
                        App.AppVersion);
                }
            }
        }

        /// <summary>
        /// Per-symbol cache entry: the parsed data and the detail panel built lazily for it.
        /// </summary>
        private class StockObject
        {
            public FlyoutControlStocksContent StocksContent { get; set; }

            public StockData StockData { get; set; }
        }

        /// <summary>
        /// Turns stored price history into a 140 by 30 sparkline path plus low and high labels,
        /// start and end months and a month count; returns null when the input is empty, when no
        /// entry is valid, or when GetGraphDuration gives 0.
        /// </summary>
        private static GraphData BuildGraphData(string pathData)
        {
            double maxValue = 0;
            // Large starting value so the first valid price replaces it; maxValue starts at 0,
            // which assumes prices are not negative.
            double minValue = 99999999;
            double value = 0;
            double datePrice = 0;
            DateTime date;
            DateTime startDate = DateTime.MaxValue;
            DateTime endDate = DateTime.MaxValue;
            if (string.IsNullOrEmpty(pathData))
            {
                return null;
            }

            List<double> valuesList = new List<double>();
            // Entries are separated by '|' and fields by ','; the loop starts at 1, so the first
            // segment is never read as a price entry.
            string[] stockHistoryEntries = pathData.Split('|');

            for (int entryIndex = 1; entryIndex < stockHistoryEntries.Length; entryIndex++)
            {
                string[] entryComponents = stockHistoryEntries[entryIndex].Split(',');

                // An entry is used only if it has exactly 10 fields, field 0 parses as a date,
                // fields 4 and 5 parse as numbers and field 5 is positive; field 4 is the plotted
                // value. Anything else is skipped silently.
                if (entryComponents != null &&
                    entryComponents.Length == 10 &&
                    double.TryParse(entryComponents[4], NumberStyles.Any, CultureInfo.InvariantCulture, out value) &&
                    double.TryParse(entryComponents[5], NumberStyles.Any, CultureInfo.InvariantCulture, out datePrice) &&
                    DateTime.TryParse(entryComponents[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out date) &&
                    datePrice > 0)
                {                    
                    // MaxValue acts as the not-yet-set marker, so the first valid entry fixes
                    // startDate and each later one moves endDate forward.
                    if (startDate == DateTime.MaxValue)
                    {
                        startDate = date;
                    }

                    endDate = date;
                    valuesList.Add(value);

                    if (value > maxValue)
                    {
                        maxValue = value;
                    }

                    if (value < minValue)
                    {
                        minValue = value;
                    }
                }
            }

            // GetGraphDuration returns 0 when no entry was valid, since both dates are still
            // MaxValue, and also when the span is outside the configured range.
            int duration = GetGraphDuration(startDate, endDate);
            if (duration == 0)
            {
                return null;
            }

            // if there are no entries, no graph should be displayed
            if (valuesList.Count == 0)
            {
                return null;
            }
          
            // Rounding the bounds outward gives whole-number labels that enclose all points, for
            // example values 10.2, 12.7 and 11 give min 10, max 13 and a gap of 3.
            maxValue = Math.Ceiling(maxValue);
            minValue = Math.Floor(minValue);
            double valuesGap = maxValue - minValue;

            // do not allow a graph with a flat line because that means that the stocks didn't not change the value at all and that's unrealistic
            if (minValue == maxValue)
            {
                maxValue++;
                minValue--;
            }            

            const double GraphWidth = 140;
            const double GraphHeight = 30;
            // Each value gets an equal slice of the width, so three values give steps of about
            // 46.67 and points at x 0, 46.67 and 93.33.
            double xIncrements = GraphWidth / valuesList.Count;

            StringBuilder pathStr = new StringBuilder();
            // The path starts at the bottom-left corner so the filled area reaches the baseline.
            pathStr.Append("M 0,");
            pathStr.Append(Convert.ToString(GraphHeight, CultureInfo.InvariantCulture));
            
            pathStr.Append(" ");

            for (int graphIndex = 0; graphIndex < valuesList.Count; graphIndex++)
            {
                // y is flipped because screen y grows downward; with min 10 and gap 3, the value
                // 12.7 maps to 30 - 2.7 * 30 / 3 = 3, near the top, and 10.2 maps to 28, near the
                // bottom.
                pathStr.Append(GetGraphPoint("L", graphIndex * xIncrements, GraphHeight - (valuesList[graphIndex] - minValue) * GraphHeight / valuesGap, true));
            }

            // Add the last point at the end to make sure the fill covers all the area of the path.
            pathStr.Append(GetGraphPoint("L", (valuesList.Count - 1) * xIncrements, GraphHeight, false));
            
            return new GraphData
            {
                Duration = duration,
                LowPrice = StockHelper.RoundValue(minValue.ToString(App.ResourceMgr.CurrentCulture)),
                HighPrice = StockHelper.RoundValue(maxValue.ToString(App.ResourceMgr.CurrentCulture)),
                StartMonth = startDate.ToString("MMM", App.ResourceMgr.CurrentCulture),
                EndMonth = endDate.ToString("MMM", App.ResourceMgr.CurrentCulture),
                PathData = pathStr.ToString()
            };
        }

        /// <summary>
        /// Formats one path segment as the literal followed by x,y in invariant culture, so a comma
        /// is never used as the decimal separator; the trailing space separates it from the next
        /// segment.
        /// </summary>
        private static string GetGraphPoint(string startingLiteral, double firstpoint, double secondPoint, bool isAppendSpaceInTheEnd)
        {
            string graphPoint = string.Empty;
            if (isAppendSpaceInTheEnd)
            {
                graphPoint = startingLiteral + firstpoint.ToString(CultureInfo.InvariantCulture) + "," + secondPoint.ToString(CultureInfo.InvariantCulture) + " ";
            }
            else
            {
                graphPoint = startingLiteral + firstpoint.ToString(CultureInfo.InvariantCulture) + "," + secondPoint.ToString(CultureInfo.InvariantCulture);
            }

            return graphPoint;
        }

        /// <summary>
        /// Counts the whole months from startDate's month up to endDate's month, but only when
        /// endDate falls between MinMonthsToAcceptGraphData and NumberOfMonthsToBeginStocksGraph
        /// months after startDate; otherwise, or when either date is unset, it returns 0 and no
        /// graph is drawn.
        /// </summary>
        private static int GetGraphDuration(DateTime startDate, DateTime endDate)
        {
            int duration = 0;
            if ((startDate == DateTime.MaxValue) ||
                (startDate == DateTime.MinValue) ||
                (endDate == DateTime.MinValue) ||
                (endDate == DateTime.MaxValue))
            {
                return 0;
            }

            // Both limits are measured from the first history date, and the check below compares
            // them as file times.
            DateTime graphMin = startDate.AddMonths(SettingsConfig.Instance.StockSettings.NumberOfMonthsToBeginStocksGraph);
            DateTime upperLimit = startDate.AddMonths(SettingsConfig.Instance.StockSettings.MinMonthsToAcceptGraphData);

            // If startDate and endDate do not cover the configured months range, it's not possible to render the graph correctly.
            if (endDate.ToFileTime() >= upperLimit.ToFileTime() && endDate.ToFileTime() <= graphMin.ToFileTime())
            {
                // Steps forward one month at a time until the month and year equal the end's.
                // For example, 15 Jan to 3 Jul counts Jan through Jun, which gives 6.
                for (; startDate.ToFileTime() <= endDate.ToFileTime(); startDate = startDate.AddMonths(1))
                {
                    if (startDate.Month == endDate.Month && startDate.Year == endDate.Year)
                    {
                        break;
                    }

                    duration++;
                }
            }

            return duration;
        }

        /// <summary>
        /// Changes the passed brush's first two gradient stops in place, so the brush object held
        /// in Resources is itself altered; in the blackWhite and whiteBlack schemes both stops
        /// become solid white or solid black, and other schemes are left alone.
        /// </summary>
        private static void CheckBackgroundColor(LinearGradientBrush brush)
        {
            if (string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                brush.GradientStops[0].Offset = 0;
                brush.GradientStops[0].Color = Colors.White;

                brush.GradientStops[1].Offset = 0;
                brush.GradientStops[1].Color = Colors.White;
            }
            else if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                brush.GradientStops[0].Offset = 0;
                brush.GradientStops[0].Color = Colors.Black;

                brush.GradientStops[1].Offset = 0;
                brush.GradientStops[1].Color = Colors.Black;
            }            
        }

        /// <summary>
        /// Shows the Add header and enables search in the settings pane while the list has room,
        /// and hides the header once the ticker limit is reached.
        /// </summary>
        private void SetAddStocksState()
        {
            if (IsDisableAddStocks())
            {
                flyoutContent.VerticalTabsHeaderContentControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                flyoutContent.VerticalTabsHeaderContentControl.Visibility = Visibility.Visible;
                if (settingsFlyoutControlStocks != null)
                {
                    settingsFlyoutControlStocks.EnableStocksSearch();
                }
            }
        }

        /// <summary>
        /// Scales the raw wheel delta by the system's scroll multiple and passes the same value to
        /// the main content and, when it exists, to the settings pane.
        /// </summary>
        private void MouseWheelEventHandler(object source, MouseWheelEventArgs e)
        {
            double zDelta = e.ZDelta * App.SystemInformation.GetMouseWheelScrollMultiple;
            flyoutContent.HandleMouseWheelEvent(zDelta);
            if (settingsFlyoutControlStocks != null)
            {
                settingsFlyoutControlStocks.HandleMouseWheelEvent(zDelta);
            }
        }

        private void AddStockControl_Loaded(object sender, RoutedEventArgs e)
        {
            FlyoutControlStocksAddItem flSaItem = sender as FlyoutControlStocksAddItem;
            if (flSaItem != null)
            {
                flSaItem.Focus();
            }
        }

        /// <summary>
        /// Closes the flyout once: logs timing, flushes the pending log, tells the toolbar the
        /// flyout closed, detaches every handler this class attached, disposes the window and asks
        /// FlyoutMgr to close it.
        /// </summary>
        private void ClosePopUp()
        {
            if (flyoutDeactivated)
            {
                return;
            }

            flyoutDeactivated = true;

            // The trace is stored on the app instance rather than disposed here, so its end is
            // recorded outside this method.
            App.CurrentInstance.CloseTrace = Tracing.Instance.BeginTrace(
            "TracePerformance",
            "Stocks.xaml.cs",
            "Close Stocks flyout");

            Logging.Current.SeaportFlush();
            ToolbarEvents.Instance.FireChildChannelFlyoutClosed(this.buttonConfig.Id);

            // Only the detail panel currently on display has its four handlers detached here.
            FlyoutControlStocksContent content = flyoutContent.FlyoutContentControl.Content
                as FlyoutControlStocksContent;

            if (content != null)
            {
                content.CompanyNameClickEvent -= new FlyoutControlStocksContent.CompanyNameClickHandler(this.OnCompanyNameClickEvent);
                content.StockChartClickEvent -= new FlyoutControlStocksContent.StockChartClickHandler(this.OnStockChartClickEvent);
                content.ReportButtonClickEvent -= new FlyoutControlStocksContent.ReportButtonClickHandler(this.OnReportButtonCLick);
                content.RemoveCompany -= new FlyoutControlStocksContent.RemoveCompanyHandler(this.OnRemoveCompany);
            }

            flyoutContent.TitleContainerControl.TitleClick -= new TitleContainer.TitleContainerControlClick(this.HeaderTitleClick);

            flyoutContent.TitleContainerControl.IconClick -= new TitleContainer.TitleContainerControlClick(this.HeaderTitleClick);

            if (footer != null)
            {
                footer.SettingsButtonClick -= new OptionsContainer.OptionsContainerControlClick(this.FooterSettingsButtonClick);
            }

            WindowEvents.Instance.MouseWheel -= new WindowEvents.MouseWheelHandler(this.MouseWheelEventHandler);
            WindowEvents.Instance.WindowDeactivated -= new WindowEvents.WindowDeactivatedHandler(this.OnFlyoutWindowDeactivated);

            flyoutWindow.Collapse -= new ExpandableWindow.CollapseExpansion(this.CollapseExpansion);
            App.CurrentInstance.DestroyingControl -= new System.Action(this.ClosePopUp);
            flyoutWindow.Close -= new ExpandableWindow.CloseWindow(this.ClosePopUp);
            // Dispose comes after all window handlers are detached so none of them runs against a
            // disposed window.
            flyoutWindow.Dispose();

            FlyoutMgr.CloseOpenedFlyout();
        }

        /// <summary>
        /// Losing window focus closes the flyout.
        /// </summary>
        private void OnFlyoutWindowDeactivated(object src, EventArgs e)
        {
            ClosePopUp();
        }

        /// <summary>
        /// Keeps exactly one list item in tab order, the selected one, and swaps the content area
        /// to that symbol's detail panel, building and caching it the first time; also stops the
        /// loading animation started in the constructor.
        /// </summary>
        private void StocksSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            flyoutWindow.LoadingAnimaion.StopAnimation();
            FlyoutControlVerticalTabsListItemStocks selectedControl =
                        flyoutContent.VerticalTabsListBox.SelectedItem as FlyoutControlVerticalTabsListItemStocks;

            if (selectedControl != null)
            {
                foreach (object item in e.RemovedItems)
                {
                    Control control = item as Control;
                    if (control != null)
                    {
                        control.IsTabStop = false;
                    }
                }

                selectedControl.IsTabStop = true;
                selectedControl.Focus();

                int index = this.flyoutContent.VerticalTabsListBox.SelectedIndex;

                if (index > -1)
                {
                    string symbol = selectedControl.StockText.Text;

                    if (!string.IsNullOrEmpty(symbol))
                    {
                        // Throws if the symbol has no entry in quotes; CreateStockItem adds one
                        // for every item it builds, so callers must create the item before
                        // selecting it.
                        StockObject sObj = this.quotes[symbol];
                        FlyoutControlStocksContent control = sObj.StocksContent;
                        // A panel is built only once per StockObject and then reused on later
                        // selections.
                        if (control == null)
                        {
                            control = this.CreateFlyoutControlStocksContentControl(sObj, symbol);
                        }

                        if (control != null)
                        {
                            this.flyoutContent.FlyoutContentControl.Content = control;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the detail panel for one symbol: subscribes its click events, fills the text
        /// fields and labels, picks the up, down or unchanged badge, and draws the graph.
        /// Exceptions inside the fill are swallowed, so the panel is still returned and gets its
        /// automation names even when filling stopped partway.
        /// </summary>
        private FlyoutControlStocksContent CreateFlyoutControlStocksContentControl(StockObject stockObject, string symbol)
        {
            string badgeText = string.Empty;
            if (stockObject == null)
            {
                return null;
            }

            FlyoutControlStocksContent control = new FlyoutControlStocksContent();

            // Handlers are attached before filling so the panel works even when filling fails;
            // ClosePopUp detaches them from the displayed panel.
            control.RemoveCompany += new FlyoutControlStocksContent.RemoveCompanyHandler(this.OnRemoveCompany);
            control.ReportButtonClickEvent += new FlyoutControlStocksContent.ReportButtonClickHandler(this.OnReportButtonCLick);
            control.CompanyNameClickEvent += new FlyoutControlStocksContent.CompanyNameClickHandler(this.OnCompanyNameClickEvent);
            control.StockChartClickEvent += new FlyoutControlStocksContent.StockChartClickHandler(this.OnStockChartClickEvent);

            try
            {
                // StockData is normally already set by CreateStockItem; only when it is missing is
                // it parsed again from storage, and only then is the report button's tag set.
                if (stockObject.StockData == null)
                {
                    stockObject.StockData = StockHelper.ParseStockData(App.Storage.GetStringValue("Stocks\\Data", symbol, true));
                    control.ReportButton.Tag = (StockData)stockObject.StockData;
                }

                // Stored on the cache entry before filling, so the panel is reused on later
                // selections even if filling throws below.
                stockObject.StocksContent = control;

                control.NoStocksGrid.Visibility = Visibility.Collapsed;
                control.Company.Text = stockObject.StockData.Company;
                control.Symbol.Text = stockObject.StockData.Symbol;
                control.Volume.Text = stockObject.StockData.Volume;
                control.MarketCap.Text = stockObject.StockData.MarketCap;
                control.PERatio.Text = stockObject.StockData.PeRatio;
                control.StockVal.Text = stockObject.StockData.StockVal;
                control.Currency.Text = AppStrings.Instance.GetString("DataIn") + " " + stockObject.StockData.Currency;
                control.Exchange.Text = stockObject.StockData.Exchange + "\r\n";
                control.RemoveButtonText.Text = AppStrings.Instance.GetString("Remove");
                control.ReportButton.Content = AppStrings.Instance.GetString("CompanyReport");
                control.VolumeLabel.Text = AppStrings.Instance.GetString("Volume");
                control.PERatioLabel.Text = AppStrings.Instance.GetString("PERatio");
                control.MarketCapLabel.Text = AppStrings.Instance.GetString("MarketCap");

                control.CompanyInfo.Tag = stockObject.StockData.Symbol;
                // A configured delay fills the provider text here, but the branches below
                // overwrite or clear it whenever they run without error.
                if (!string.IsNullOrEmpty(stockObject.StockData.QuoteDelay))
                {
                    control.QuoteProvider.Text = AppStrings.Instance.GetString("TimeDelay1") + " " + stockObject.StockData.QuoteDelay + " " + AppStrings.Instance.GetString("TimeDelay2");
                }

                // Without a last-sale time both quote lines are cleared.
                if (string.IsNullOrEmpty(stockObject.StockData.TimeOfLastSale))
                {
                    control.PriceQuote.Text = string.Empty;
                    control.QuoteProvider.Text = string.Empty;
                }
                else
                {
                    // Invariant parse; an unparseable time throws and skips the rest of the fill,
                    // including badge and graph. The parsed time is moved forward three hours
                    // before display.
                    DateTime lastSale = DateTime.Parse(stockObject.StockData.TimeOfLastSale, CultureInfo.InvariantCulture);
                    lastSale = lastSale.AddHours(3);

                    // Sales more than a year old clear both lines; otherwise the time is shown in
                    // the current culture and the provider line uses a fixed 15 as the delay.
                    DateTime dtLastYear = DateTime.Now.AddYears(-1);                    
                    if (!(lastSale.CompareTo(dtLastYear) < 0))
                    {
                        string dtLastSale = lastSale.ToString(App.ResourceMgr.CurrentCulture) + " ";
                        control.PriceQuote.Text = AppStrings.Instance.GetString("TimeDelay3") + " " +
                                                    dtLastSale + AppStrings.Instance.GetString("TimeDelay4");
                        control.QuoteProvider.Text = AppStrings.Instance.GetString("TimeDelay1") +
                                                        " 15 " + AppStrings.Instance.GetString("TimeDelay2");
                    }
                    else
                    {
                        control.PriceQuote.Text = string.Empty;
                        control.QuoteProvider.Text = string.Empty;
                    }
                }

                // For example Change "-1.25" and PctChange "0.9" give "-1.25 (0.9%)".
                string badgeText1 = stockObject.StockData.Change + " (" + stockObject.StockData.PctChange + "%)";
                // Unlike CreateStockItem this uses double.Parse, so an invalid Change throws and
                // leaves badge and graph unset; the not-available placeholder's "0.0" parses to 0
                // and picks the unchanged badge.
                double chgValue = double.Parse(stockObject.StockData.Change, CultureInfo.InvariantCulture);
                LinearGradientBrush background;
                // Each badge has its own automation name: the unchanged one uses only the
                // localized word, the others put the localized Up or Down before the change text.
                if (chgValue == 0)
                {
                    FlyoutControlStocksUnchBadge controlBadge = new FlyoutControlStocksUnchBadge();
                    background = this.Resources["UnchBadgeBackground"] as LinearGradientBrush;

                    controlBadge.BadgeBackground.Background = background;

                    controlBadge.ChangeText2.Text = AppStrings.Instance.GetString("Unchanged");
                    badgeText = controlBadge.ChangeText2.Text;
                    control.Badge.Content = controlBadge;

                    AutomationProperties.SetName(controlBadge, badgeText);
                }
                else if (chgValue < 0)
                {
                    FlyoutControlStockDownBadge controlBadge = new FlyoutControlStockDownBadge();

                    background = this.Resources["DownBadgeBackground"] as LinearGradientBrush;
                    controlBadge.BadgeBackground.Background = background;

                    controlBadge.ChangeText2.Text = badgeText1;
                    control.Badge.Content = controlBadge;

                    badgeText = AppStrings.Instance.GetString("Down") + " " + badgeText1;
                    AutomationProperties.SetName(controlBadge, badgeText);
                }
                else
                {
                    FlyoutControlStocksUpBadge controlBadge = new FlyoutControlStocksUpBadge();

                    background = this.Resources["UpBadgeBackground"] as LinearGradientBrush;
                    controlBadge.BadgeBackground.Background = background;

                    controlBadge.ChangeText2.Text = badgeText1;
                    control.Badge.Content = controlBadge;

                    badgeText = AppStrings.Instance.GetString("Up") + " " + badgeText1;
                    CheckBackgroundColor(background);
                    AutomationProperties.SetName(controlBadge, badgeText);
                }

                // Applies the high-contrast override to whichever badge brush was chosen.
                CheckBackgroundColor(background);

                // Graph
                string graph = stockObject.StockData.Graph;
                // A missing graph string and a graph that BuildGraphData rejects both hide the
                // chart area and show the localized no-graph text instead of a month count.
                if (!string.IsNullOrEmpty(graph))
                {
                    GraphData graphData = BuildGraphData(graph);
                    if (graphData != null)
                    {
                        control.StartMonth.Text = graphData.StartMonth;
                        control.EndMonth.Text = graphData.EndMonth;
                        control.GeneratedDuration.Text = graphData.Duration.ToString(App.ResourceMgr.CurrentCulture) + " " + AppStrings.Instance.GetString("MONTHS");
                        control.StartMonth.Text = graphData.StartMonth;
                        control.LowValue.Text = graphData.LowPrice;
                        control.HighValue.Text = graphData.HighPrice;

                        // The built string is in path markup syntax, for example "M 0,30 L0,28
                        // L46.67,3 L93.33,20 L93.33,30", which the converter turns into the chart
                        // geometry.
                        StringToPathGeometryConverter converter = new StringToPathGeometryConverter();
                        PathGeometry pathGeometry = converter.Convert(graphData.PathData);
                        control.StockChart.Data = pathGeometry;
                    }
                    else
                    {
                        control.StockChartGrid.Visibility = Visibility.Collapsed;
                        control.GeneratedDuration.Text = AppStrings.Instance.GetString("NoGraph");
                    }
                }
                else
                {
                    control.StockChartGrid.Visibility = Visibility.Collapsed;
                    control.GeneratedDuration.Text = AppStrings.Instance.GetString("NoGraph");
                }
            }
            catch (Exception)
            {
            }

            // These names are set outside the try so screen readers get them even when filling
            // failed; they combine whatever texts the panel and data hold at this point.
            string sCompanyInfo = control.StockVal.Text + "," + badgeText;
            string sCompany = control.Company.Text + " " + stockObject.StockData.StockVal
                + " " + AppStrings.Instance.GetString("Volume") + " "
                + stockObject.StockData.Volume + " " + AppStrings.Instance.GetString("PERatio")
                + " " + stockObject.StockData.PeRatio + " " + AppStrings.Instance.GetString("MarketCap")
                + " " + stockObject.StockData.MarketCap;
            AutomationProperties.SetName(control.CompanyInfo, sCompanyInfo);
            AutomationProperties.SetName(control.CompanyButton, sCompany);
            AutomationProperties.SetName(control.ValueButton, AppStrings.Instance.GetString("SeeMoreDetail"));
            AutomationProperties.SetName(control.ChartButton, AppStrings.Instance.GetString("SeeMoreGraph"));
            AutomationProperties.SetName(control.ReportButton, AppStrings.Instance.GetString("SeeCompanyReport"));
            return control;
        }

        /// <summary>
        /// Logs the click, opens the header's link and closes the flyout; it handles both the title
        /// and icon clicks.
        /// </summary>
        private void HeaderTitleClick(TitleContainer sender)
        {
            Logging.Current.SeaportAppend(
                 "el",
                 "csc",
                 App.ResourceMgr,
                 App.AppVersion);
            ObsidianHelper.Navigate(sender.TitleLink.AbsoluteUri);

            ClosePopUp();
        }

        /// <summary>
        /// The footer button toggles the settings pane: collapses it when open, otherwise opens it.
        /// </summary>
        private void FooterSettingsButtonClick(OptionsContainer sender)
        {
            if (flyoutWindow.IsExpanded)
            {
                this.CollapseExpansion();
            }
            else
            {
                this.OpenSettings();
            }
        }

        /// <summary>
        /// Creates the settings pane on first use with a back-reference to this flyout, widens the
        /// flyout to 780 by 290, expands the window and moves tab order and focus into the pane.
        /// </summary>
        private void OpenSettings()
        {
            if (settingsFlyoutControlStocks == null)
            {
                settingsFlyoutControlStocks = new SettingsFlyoutControlStocks
                 {
                     StocksFlyout = this
                 };

                flyoutWindow.WindowExpansionContent.Content = settingsFlyoutControlStocks;
            }

            FlyoutMgr.ResizeOpenedFlyout(
                780,
                290);
            flyoutWindow.ExpandWindow();

            settingsFlyoutControlStocks.AddTabStops();
            settingsFlyoutControlStocks.SetInitialFocus();
            // Resets the pane's selected item to none each time it opens.
            settingsFlyoutControlStocks.ItemIndex = -1;
        }

        /// <summary>
        /// Logs the click, then opens the same settings pane as the footer button.
        /// </summary>
        private void AddStockButtonClick(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend(
                "el",
                "ads",
                App.ResourceMgr,
                App.AppVersion);
            this.OpenSettings();
        }

        /// <summary>
        /// Loads the saved symbols, builds one list item per symbol and selects the first, which
        /// shows its panel; with no items it shows the no-stocks panel and stops the loading
        /// animation itself. Any exception is swallowed, and the Add state is refreshed either way.
        /// </summary>
        private void PopulateVtab()
        {
            try
            {
                ListBox listbox = flyoutContent.VerticalTabsListBox;

                // Replaces the symbols list with the stored one, so symbols and list items are
                // filled from the same source in the same order.
                symbols = StockHelper.GetStockList();
                if (symbols != null)
                {
                    for (int it = 0; it < symbols.Count; it++)
                    {
                        string symbol = symbols[it];
                        FlyoutControlVerticalTabsListItemStocks controlItem = CreateStockItem(symbol);

                        if (controlItem != null)
                        {
                            // Automation ids use the item's position at load time, starting from
                            // 0.
                            ObsidianHelper.SetAutomationId(controlItem, "Flyout-Stocks-Items-" + it.ToString(CultureInfo.InvariantCulture));
                            controlItem.IsTabStop = false;
                            listbox.Items.Add(controlItem);
                        }
                    }
                }

                // Selecting index 0 raises SelectionChanged, which stops the animation and builds
                // the first panel.
                if (listbox != null && listbox.Items.Count > 0)
                {
                    listbox.SelectedIndex = 0;
                }
                else
                {
                    // RemoveItemFromVtab also lands here after the last stock is removed, since
                    // symbols reloads empty.
                    flyoutContent.FlyoutContentControl.Content = this.NoStocksContentControl;
                    flyoutWindow.LoadingAnimaion.StopAnimation();
                }                
            }
            catch
            {                
            }

            this.SetAddStocksState();
        }

        /// <summary>
        /// Fills the title bar from the stock settings, with the configured home page as both title
        /// and icon link, and gives the close, collapse, title and icon controls their accessible
        /// names; runs synchronously in the constructor.
        /// </summary>
        private void PopulateHeader()
        {
            // Tooltip
            ToolbarToolTip.SetToolTip(flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
            // new Uri throws if the configured home page is not an absolute URI, and nothing in
            // this method catches it.
            flyoutContent.TitleContainerControl.IconLink = new Uri(SettingsConfig.Instance.StockSettings.Home);
            flyoutContent.TitleContainerControl.IconImage = App.ResourceMgr.GetImageFile("Images/" + SettingsConfig.Instance.StockSettings.Logo);
            flyoutContent.TitleContainerControl.IconClick += new TitleContainer.TitleContainerControlClick(this.HeaderTitleClick);
            flyoutContent.TitleContainerControl.Title.Loaded += new RoutedEventHandler(this.Title_Loaded);
            flyoutContent.TitleContainerControl.TitleLink = new Uri(SettingsConfig.Instance.StockSettings.Home);
            flyoutContent.TitleContainerControl.TitleText = SettingsConfig.Instance.StockSettings.FlyoutHeader;
            flyoutContent.TitleContainerControl.TitleClick += new TitleContainer.TitleContainerControlClick(this.HeaderTitleClick);

            // Automation
            AutomationProperties.SetName(flyoutWindow.CollapseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
            AutomationProperties.SetName(flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
            AutomationProperties.SetName(flyoutContent.TitleContainerControl, flyoutContent.TitleContainerControl.TitleText);
            AutomationProperties.SetName(flyoutContent.TitleContainerControl.Icon, flyoutContent.TitleContainerControl.TitleText);
        }

        /// <summary>
        /// When SetTextToWidthInParent returns true after fitting the title to its parent's width,
        /// the full configured header text is set as the title's tooltip.
        /// </summary>
        private void Title_Loaded(object sender, RoutedEventArgs e)
        {
            if (FlyoutControlUtilities.SetTextToWidthInParent(flyoutContent.TitleContainerControl.Title, 0))
            {
                ToolbarToolTip.SetToolTip(this.flyoutContent.TitleContainerControl.Title, SettingsConfig.Instance.StockSettings.FlyoutHeader);
            }
        }

        /// <summary>
        /// Builds the footer with an enabled settings button wired to FooterSettingsButtonClick;
        /// ClosePopUp detaches that handler when the footer exists.
        /// </summary>
        private void PopulateFooter()
        {
            footer = new OptionsContainer { SettingsButtonIsEnabled = true };
            footer.SettingsButtonClick += new OptionsContainer.OptionsContainerControlClick(this.FooterSettingsButtonClick);

            footer.SettingsButtonText = AppStrings.Instance.GetString("FlyoutSettingsButton");
            flyoutContent.OptionsContainerControl.Content = footer;

            // The button shows the settings text, while its accessible name is the localized Add
            // string.
            AutomationProperties.SetName(footer.SettingsButton, AppStrings.Instance.GetString("Add"));
        }

        /// <summary>
        /// Removes the selected stock from symbols, quotes, storage and the list box, then selects
        /// the first remaining stock, or rebuilds the list to show the empty state when none
        /// remain.
        /// </summary>
        private void RemoveItemFromVtab()
        {
            FlyoutControlVerticalTabsListItemStocks controlItem =
                    flyoutContent.VerticalTabsListBox.SelectedItem as FlyoutControlVerticalTabsListItemStocks;

            if (controlItem != null)
            {
                int index = flyoutContent.VerticalTabsListBox.SelectedIndex;
                // The index must also be below the quotes count, so a selection with no matching
                // quotes entry is not removed.
                if (index > -1 && index < quotes.Count)
                {
                    string sCompany = controlItem.StockText.Text;

                    // symbols must be updated before RemoveCompanyFromRegistry, which writes that
                    // list to storage.
                    symbols.Remove(sCompany);
                    quotes.Remove(sCompany);
                    RemoveCompanyFromRegistry(sCompany);
                    flyoutContent.VerticalTabsListBox.Items.RemoveAt((index));

                    // Removing the selected item clears the selection, so the first item is
                    // selected again to keep a panel on display.
                    if (quotes.Count > 0)
                    {
                        flyoutContent.VerticalTabsListBox.UpdateLayout();
                        flyoutContent.VerticalTabsListBox.SelectedIndex = 0;
                        this.SetAddStocksState();
                    }
                    else
                    {
                        this.PopulateVtab();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the symbol's cached data and rewrites the stored company list from symbols,
        /// deleting the list entry when it is empty; storage errors are swallowed.
        /// </summary>
        private void RemoveCompanyFromRegistry(string company)
        {
            if (string.IsNullOrEmpty(company))
            {
                return;
            }

            try
            {
                App.Storage.DeleteValue("Stocks\\Data", company, true);

                if (symbols.Count == 0)
                {
                    App.Storage.DeleteValue("Stocks", "Companies", true);
                }
                else
                {
                    App.Storage.SetMultiStringValue("Stocks", "Companies", symbols, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs the removal, removes the selected stock, then tells the ticker the company list
        /// changed when the ticker is enabled.
        /// </summary>
        private void OnRemoveCompany(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend(
                "el",
                "rms",
                App.ResourceMgr,
                App.AppVersion);
            this.RemoveItemFromVtab();

            if (StockHelper.IsTickerEnabled())
            {
                ToolbarEvents.Instance.FireStockTickerSettingsChange(
                    ToolbarConstants.StockActions.V8RemoveCompany.ToString());
            }
        }

        /// <summary>
        /// Opens the company report for the selected symbol by replacing [query] in the configured
        /// URL, then closes the flyout; the close happens even when nothing is selected.
        /// </summary>
        private void OnReportButtonCLick(object sender, RoutedEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", "StocksFlyout.cs", "ReportButtonClick Enter");

            FlyoutControlVerticalTabsListItemStocks controlItem =
                flyoutContent.VerticalTabsListBox.SelectedItem as FlyoutControlVerticalTabsListItemStocks;

            if (controlItem != null)
            {
                int index = flyoutContent.VerticalTabsListBox.SelectedIndex;
                if (index > -1 && index < quotes.Count)
                {
                    Logging.Current.SeaportAppend(
                        "el",
                        "cor",
                        App.ResourceMgr,
                        App.AppVersion);

                    string hyperlink = SettingsConfig.Instance.StockSettings.UrlCompanyReport.Replace("[query]", controlItem.StockText.Text);
                    ObsidianHelper.Navigate(hyperlink);

                    Tracing.Instance.LogTrace("TraceInfo", "StocksFlyout.cs", "ReportButtonClick Exit");
                }
            }

            ClosePopUp();
        }

        /// <summary>
        /// Opens the configured company home page with [text] replaced by the symbol, then closes
        /// the flyout; an empty symbol does nothing and keeps the flyout open.
        /// </summary>
        private void OnCompanyNameClickEvent(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }

            Logging.Current.SeaportAppend(
                "el",
                "csl",
                App.ResourceMgr,
                App.AppVersion);

            string hyperlink = SettingsConfig.Instance.StockSettings.CompanyHomePage.Replace("[text]", symbol);
            ObsidianHelper.Navigate(hyperlink);

            ClosePopUp();
        }

        /// <summary>
        /// Same flow as the company name click but with the chart URL; both send the same log code.
        /// </summary>
        private void OnStockChartClickEvent(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }

            Logging.Current.SeaportAppend(
                "el",
                "csl",
                App.ResourceMgr,
                App.AppVersion);

            string hyperlink = SettingsConfig.Instance.StockSettings.StocksChartUrl.Replace("[text]", symbol);
            ObsidianHelper.Navigate(hyperlink);

            ClosePopUp();
        }
    }
}
