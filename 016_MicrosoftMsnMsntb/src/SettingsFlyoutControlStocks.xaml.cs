namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Xml;
    using System.Xml.Linq;
    using Config;
    using ObsidianCommon;
    using PlatformExtension;
    using Tasks;
    using Toolbar.Common.FlyoutControl;
    using Toolbar.Common.ToolbarControls;

    /// <summary>
    /// Class for creating stocks user control
    /// </summary>
    [CLSCompliant(false)]
    public partial class SettingsFlyoutControlStocks : UserControl
    {
        /// <summary>
        /// The max timeout in milliseconds for stock service response
        /// </summary>
        private const int Timeout = 40000;

        /// <summary>
        /// A buffer for text block size calculation
        /// </summary>
        private const int TextBuffer = 20;

        /// <summary>
        /// Length of a valid symbol / name
        /// </summary>
        private const int SymbolTextLength = 100;

        /// <summary>
        /// Represents the search result item initially highlighted
        /// </summary>
        private int itemIndex = -1;

        /// <summary>
        /// The stocks setting's parent flyout
        /// </summary>
        private StocksFlyout stocksFlyout;

        /// <summary>
        /// Initializes a new instance of the SettingsFlyoutControlStocks class
        /// </summary>
        public SettingsFlyoutControlStocks()
        {
            this.InitializeComponent();
            this.SearchButton.Click += new RoutedEventHandler(this.SearchButtonClick);
            this.StockText.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.OnStockTextMouseLeftButtonUp);
            // Input is capped at SymbolTextLength (100) characters before it is URL-encoded.
            this.StockText.MaxLength = SettingsFlyoutControlStocks.SymbolTextLength;
            this.FindSymbol.Text = AppStrings.Instance.GetString("FindaSymbol");
            this.TickerText.Text = AppStrings.Instance.GetString("StocksTickerEnable");
            this.SearchButtonText.Text = AppStrings.Instance.GetString("SearchButton");
            this.Ticker.IsChecked = StockHelper.IsTickerEnabled();
            this.Ticker.Click += new RoutedEventHandler(this.TickerClick);
            this.Ticker.KeyDown += new System.Windows.Input.KeyEventHandler(this.Ticker_KeyDown);
            this.StockText.KeyDown += new System.Windows.Input.KeyEventHandler(this.Stock_KeyDown);
            this.StockText.Loaded += new RoutedEventHandler(this.OnStockTextLoaded);
            this.StockText.GotFocus += new RoutedEventHandler(this.OnStockTextGotFocus);
            this.StockText.LostFocus += new RoutedEventHandler(this.OnStockTextLostFocus);
            this.Loaded += new RoutedEventHandler(this.SettingsFlyoutControlStocks_Loaded);
            this.StocksListBox.VerticalTabsListBox.KeyUp += new System.Windows.Input.KeyEventHandler(this.VerticalTabsListBox_KeyUp);
            this.StocksListBox.VerticalTabsListBox.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.VerticalTabsListBox_MouseLeftButtonUp);
            // The list itself never takes a tab stop. Tab focus is carried by the selected item
            // instead.
            StocksListBox.VerticalTabsListBox.IsTabStop = false;
            AutomationProperties.SetName(this.StockText, AppStrings.Instance.GetString("NameOrSymbol"));
            AutomationProperties.SetName(this.SearchButton, AppStrings.Instance.GetString("SearchButton"));
            AutomationProperties.SetName(this.Ticker, AppStrings.Instance.GetString("ShowOrHideTicker"));
        }

        /// <summary>
        /// Represents the method to be called after processing on stock xml
        /// </summary>
        /// <param name="arg">UI state information</param>
        private delegate void OneArgDelegate(SettingsFlyoutControlStocks.UiStateInfo arg);

        /// <summary>
        /// Gets or sets the flyout control associated with this user control
        /// </summary>
        public StocksFlyout StocksFlyout
        {
            get 
            {
                return this.stocksFlyout; 
            }

            set 
            {
                this.stocksFlyout = value; 
            }
        }

        /// <summary>
        /// Sets the search result item initially highlighted
        /// </summary>
        internal int ItemIndex
        {
            set 
            { 
                this.itemIndex = value; 
            }
        }

        /// <summary>
        /// Method to delegate the mouse wheel scroll event
        /// </summary>
        /// <param name="delta">the amount scrolled</param>
        internal void HandleMouseWheelEvent(double delta)
        {
            this.StocksListBox.HandleMouseWheelEvent(delta);
        }

        /// <summary>
        /// Sets focus to stock's name or symbol textbox
        /// </summary>
        internal void SetInitialFocus()
        {
            // When the flyout reports that stocks cannot be added, the search UI is hidden and
            // focus is not taken.
            if (this.stocksFlyout.IsDisableAddStocks())
            {
                this.DisableStocksSearch();
                return;
            }

            // This shows the prompt in read-only mode and clears old results, the same state that
            // OnStockTextLostFocus restores.
            this.StockText.Text = AppStrings.Instance.GetString("NameOrSymbol");
            this.StockText.Focus();
            this.StockText.IsReadOnly = true;
            this.StocksListBox.VerticalTabsListBox.Items.Clear();
        }

        /// <summary>
        /// Equalize searchPanel and stockslist visibility
        /// </summary>
        internal void EnableStocksSearch()
        {
            this.SearchPanel.Visibility = System.Windows.Visibility.Visible;
            this.StocksListBox.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Action on clicking on an item in the autoComplete list
        /// </summary>
        /// <param name="item">The item clicked on</param>
        internal void StocksListBoxItemClick(SettingsFlyoutControlStocksListBoxItem item)
        {
            // A null item or a row without a symbol is ignored.
            if (item == null || string.IsNullOrEmpty(item.Symbol.Text))
            {
                return;
            }

            // If the symbol is already watched, no download is made. The row is dropped from the
            // results, another result gets focus, and the existing stock is highlighted in the
            // flyout.
            if (this.stocksFlyout.IsStockInTheList(item.Symbol.Text))
            {
                ListBox tempListBox = this.StocksListBox.VerticalTabsListBox;
                // SelectedItem is removed, not the clicked item. Both the mouse and the Enter key
                // paths act on the selected row.
                tempListBox.Items.Remove(tempListBox.SelectedItem);
                this.SelectItemInResults();
                this.stocksFlyout.SetSelectedStock(item.Symbol.Text);
                return;
            }

            Logging.Current.SeaportAppend("el", "asy", App.ResourceMgr, App.AppVersion);
            // UiStateInfo is a struct, so the thread pool gets a boxed copy. Later changes to
            // sWorkerState here are not seen there.
            SettingsFlyoutControlStocks.UiStateInfo sWorkerState = default(SettingsFlyoutControlStocks.UiStateInfo);

            sWorkerState.UserControl = this.StocksListBox.VerticalTabsListBox;
            sWorkerState.GenericObject = item.Symbol.Text;
            sWorkerState.Item = item;
            // The fetch runs on the thread pool because GetStockDataForSymbol blocks for up to 40
            // s in WaitAll.
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetStockDataForSymbol), sWorkerState);
        }

        /// <summary>
        /// Method to remove tab stops during animation
        /// </summary>
        internal void RemoveTabStops()
        {
            // During animation nothing in this panel can be tabbed to, including the selected
            // result.
            this.Ticker.IsTabStop = false;
            this.SearchButton.IsTabStop = false;
            this.StockText.IsTabStop = false;

            if (this.StocksListBox.VerticalTabsListBox.SelectedItem is ListBoxItem selectedItem)
            {
                selectedItem.IsTabStop = false;
            }
        }

        /// <summary>
        /// Method to add back tab stops during animation
        /// </summary>
        internal void AddTabStops()
        {
            this.Ticker.IsTabStop = true;
            this.SearchButton.IsTabStop = true;
            this.StockText.IsTabStop = true;

            if (this.StocksListBox.VerticalTabsListBox.SelectedItem is ListBoxItem selectedItem)
            {
                selectedItem.IsTabStop = true;
            }
        }

        /// <summary>
        /// Handler for creating automation peer for this flyout control
        /// </summary>
        /// <returns>The automation peer corresponding to this control</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SettingsFlyoutControlStocksAutomationPeer(this);
        }

        /// <summary>
        /// Insert stock data in the response xml
        /// </summary>
        /// <param name="stockDataRespone">stocks data response</param>
        /// <param name="stockGraphResponse">stocks graph response</param>
        /// <returns>the input xml with graph stream added to it</returns>
        private static string CreateStockDataXml(string stockDataRespone, string stockGraphResponse)
        {
            string xmlString = null;
            if (!string.IsNullOrEmpty(stockDataRespone))
            {
                // XDocument.Parse throws on malformed input. Here that propagates to
                // GetStockDataForSymbol, whose catch-all drops the add silently.
                XDocument xmlDocument = XDocument.Parse(stockDataRespone);
                IEnumerable<XElement> tickers = xmlDocument.Root.Elements();
                // A root with no child elements counts as no data and gives null, so the caller
                // adds nothing.
                if (tickers.Count() > 0)
                {
                    xmlString = stockDataRespone;
                    if (!string.IsNullOrEmpty(stockGraphResponse))
                    {
                        // The graph goes onto the first ticker element only, as a Graph attribute.
                        // With no graph text, the quote string is returned unchanged.
                        XElement tickerEle = tickers.ElementAt(0);
                        tickerEle.SetAttributeValue("Graph", stockGraphResponse);
                        xmlString = xmlDocument.ToString();
                    }
                }
            }

            return xmlString;
        }

        /// <summary>
        /// Parse stock ticker response
        /// </summary>
        /// <param name="stockState">state information of stock search</param>
        private static void ParseResonse(StockState stockState)
        {
            // A null, empty or whitespace-only response leaves Tickers empty, which the caller
            // shows as no results.
            if (string.IsNullOrEmpty(stockState.Response) || string.IsNullOrEmpty(stockState.Response.Trim()))
            {
                return;
            }

            XDocument xmlDoc = null;
            try
            {
                xmlDoc = XDocument.Parse(stockState.Response);
            }
            catch (XmlException e)
            {
                // Malformed XML is only logged. Tickers stays empty, so the search shows "no
                // results" rather than "service down".
                Toolbar.Common.ToolbarControls.Tracing.Instance.LogTrace(
                    Toolbar.Common.ToolbarControls.Tracing.Trace.TraceError,
                    "SettingsFlyoutControlStocks",
                    string.Format(CultureInfo.InvariantCulture, "The exception details are {0}", e));
            }

            if (xmlDoc != null)
            {
                // The query is deferred and only runs at ToList below. Each ticker element is read
                // for all five attributes, and a missing one makes Value throw at that point.
                IEnumerable<Ticker> tickerCol =
                    from stockticker in xmlDoc.Descendants("ticker")
                    select new Ticker()
                    {
                        Symbol = stockticker.Attribute("symbol").Value,
                        Name = stockticker.Attribute("name").Value,
                        Last = stockticker.Attribute("last").Value,
                        Change = stockticker.Attribute("change").Value,
                        Percentchange = stockticker.Attribute("percentchange").Value
                    };

                if (tickerCol != null)
                {
                    stockState.Tickers.AddRange(tickerCol.ToList());
                }
            }
        }

        /// <summary>
        /// Handler for settings flyout.Loaded event
        /// </summary>
        /// <param name="sender">The source of the event, which is the flyout.</param>
        /// <param name="e">Router event arguments.</param>
        private void SettingsFlyoutControlStocks_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.stocksFlyout.IsDisableAddStocks())
            {
                this.DisableStocksSearch();
                return;
            }

            // TextBuffer (20) is taken from the available width. When SetTextToWidth returns true,
            // the full string is offered as a tooltip.
            if (FlyoutControlUtilities.SetTextToWidth(this.FindSymbol, (this.FindSymbol.Parent as FrameworkElement).ActualWidth - SettingsFlyoutControlStocks.TextBuffer))
            {
                ToolbarToolTip.SetToolTip(this.FindSymbol, AppStrings.Instance.GetString("FindaSymbol"));
            }

            if (FlyoutControlUtilities.SetTextToWidth(this.TickerText, this.Ticker.ActualWidth - SettingsFlyoutControlStocks.TextBuffer))
            {
                ToolbarToolTip.SetToolTip(this.Ticker, AppStrings.Instance.GetString("StocksTickerEnable"));
            }

            if (FlyoutControlUtilities.SetTextToWidth(this.SearchButtonText, this.SearchButton.ActualWidth - SettingsFlyoutControlStocks.TextBuffer))
            {
                ToolbarToolTip.SetToolTip(this.SearchButton, AppStrings.Instance.GetString("SearchButton"));
            }
        }

        /// <summary>
        /// Handler for when the left mouse button is click and released
        /// </summary>
        /// <param name="sender">Represents the search result item initially highlighted</param>
        /// <param name="e">Event arguments for the mouse button</param>
        private void VerticalTabsListBox_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.itemIndex = this.StocksListBox.VerticalTabsListBox.SelectedIndex;
        }

        /// <summary>
        /// Handler for when a key is released on the stock ticker search results listbox
        /// </summary>
        /// <param name="sender">Represents the search result item class</param>
        /// <param name="e">Event arguments for the keyboard</param>
        private void VerticalTabsListBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                ListBoxItem item = this.StocksListBox.VerticalTabsListBox.SelectedItem as ListBoxItem;
                if (item != null)
                {
                    this.StocksListBoxItemClick(item.Content as SettingsFlyoutControlStocksListBoxItem);
                }
            }
        }

       /// <summary>
       /// Selects the tab stop in stock search results
       /// </summary>
        private void SelectItemInResults()
        {
            // With no results, nothing is selected and focus is left where it is.
            if (this.StocksListBox.VerticalTabsListBox.Items.Count > 0)
            {
                // Out-of-range values fall back to the first row. For example, itemIndex 5 with
                // three results selects row 0 and sets itemIndex to 0.
                if (itemIndex < 0)
                {
                    this.StocksListBox.VerticalTabsListBox.SelectedIndex = 0;
                    itemIndex = 0;
                }
                else if (itemIndex < this.StocksListBox.VerticalTabsListBox.Items.Count)
                {
                    this.StocksListBox.VerticalTabsListBox.SelectedIndex = itemIndex;
                }
                else
                {
                    this.StocksListBox.VerticalTabsListBox.SelectedIndex = 0;
                    itemIndex = 0;
                }

                ListBoxItem selectedItem = this.StocksListBox.VerticalTabsListBox.Items[itemIndex] as ListBoxItem;
                selectedItem.IsTabStop = true;
                (this.StocksListBox.VerticalTabsListBox.SelectedItem as ListBoxItem).Focus();
            }
        }
        
        /// <summary>
        /// Lookup symbol on user input
        /// </summary>
        /// <param name="stateInfo">State information containing the inputs</param>
        private void PerformSymbolLookup(object stateInfo)
        {
            try
            {
                StateInfo sWorkerState = (StateInfo)stateInfo;
                // The search text is URL-encoded before it replaces the [text] placeholder in both
                // search URLs.
                string tickerSearchText = HttpUtility.UrlEncode(sWorkerState.Symbol);

                StockState state = new StockState();
                state.ServiceLookup = ServiceLookup.SymbolLookUp;
                state.ServiceUrl = SettingsConfig.Instance.StockSettings.StocksSearchBySymbolUrl.Replace("[text]", tickerSearchText);
                state.UserControl = sWorkerState.UserControl;

                StocksDownloadRequest req = new StocksDownloadRequest(
                    state,
                    new Uri(state.ServiceUrl),
                    DownloadType.Other,
                    this.OnStocksSearchResponse,
                    sWorkerState.UserControl.Dispatcher);
                DownloadManager.Instance.DownloadContentOnDemand(req);

                // We do the same for company search after we are done with symbol search.
                StockState sTempState = new StockState();
                // The name search is also tagged SymbolLookUp on purpose. OnStocksSearchResponse
                // parses only SymbolLookUp responses into Tickers, so without this tag the name
                // results would never reach the merge below.
                sTempState.ServiceLookup = ServiceLookup.SymbolLookUp;
                sTempState.UserControl = sWorkerState.UserControl;
                sTempState.ServiceUrl = SettingsConfig.Instance.StockSettings.StockSearchByNameUrl.Replace("[text]", tickerSearchText);

                StocksDownloadRequest tempReq = new StocksDownloadRequest(
                    sTempState,
                    new Uri(sTempState.ServiceUrl),
                    DownloadType.Other,
                    this.OnStocksSearchResponse,
                    sWorkerState.UserControl.Dispatcher);
                DownloadManager.Instance.DownloadContentOnDemand(tempReq);

                // Both requests run at once and share one 40 000 ms budget. WaitAll returns false
                // if either event is still unset after 40 s, and then the lookup is reported as
                // failed, not as empty.
                EventWaitHandle[] waitHandles = { state.CompletedEvent, sTempState.CompletedEvent };
                bool status = WaitHandle.WaitAll(waitHandles, SettingsFlyoutControlStocks.Timeout);
                ListBox resultsList = state.UserControl;

                SettingsFlyoutControlStocks.UiStateInfo uiStateInfo = default(SettingsFlyoutControlStocks.UiStateInfo);
                uiStateInfo.UserControl = resultsList;

                if (status)
                {
                    uiStateInfo.OperationCompleted = true;
                    uiStateInfo.Tickers = new List<Ticker>();
                    uiStateInfo.Tickers.AddRange(state.Tickers);                

                    // Symbol results come first, then name results whose symbol is not already
                    // listed. Symbols are compared ignoring case. For example, symbol hits [MSFT]
                    // and name hits [msft, MSFTX] merge to [MSFT, MSFTX].
                    TickerComparer comparer = new TickerComparer();
                    foreach (Ticker ticker in sTempState.Tickers)
                    {
                        if (!uiStateInfo.Tickers.Contains<Ticker>(ticker, comparer))
                        {
                            uiStateInfo.Tickers.Add(ticker);
                        }
                    }
                }
                else
                {
                    uiStateInfo.OperationCompleted = false;
                }

                // The ListBox belongs to the UI thread, so the result is handed back through its
                // dispatcher rather than touched from this pool thread.
                resultsList.Dispatcher.BeginInvoke(new OneArgDelegate(this.UpdateTickers), uiStateInfo);
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Updates the stock tickers list
        /// </summary>
        /// <param name="uiStateInfo">UI state information</param>
        private void UpdateTickers(SettingsFlyoutControlStocks.UiStateInfo uiStateInfo)
        {
            this.loadingAnimation.StopAnimation();
            ListBox userControl = uiStateInfo.UserControl;
            userControl.SelectionChanged += new SelectionChangedEventHandler(this.ListBox_SelectionChanged);
            string completeString = string.Empty;

            // A timeout shows the service-down message. It is separate from the empty-result case
            // below.
            if (!uiStateInfo.OperationCompleted)
            {
                this.NoResults.Visibility = Visibility.Visible;
                this.NoResults.Text = AppStrings.Instance.GetString("ServiceDown");
                AutomationProperties.SetName(userControl, this.NoResults.Text);
                userControl.IsTabStop = true;
                return;
            }

            if (uiStateInfo.Tickers.Count == 0)
            {
                this.NoResults.Visibility = Visibility.Visible;
                this.NoResults.Text = AppStrings.Instance.GetString("NoResults");
                AutomationProperties.SetName(userControl, this.NoResults.Text);
                userControl.IsTabStop = true;
                return;
            }

            // When there are results, the list itself is not a tab stop and focus goes to items
            // instead. In the two early returns above, the list stays a tab stop so its NoResults
            // name can still be reached.
            userControl.IsTabStop = false;
            StringBuilder nameString = new StringBuilder(null);
            int nIndex = 0;

            foreach (Ticker ticker in uiStateInfo.Tickers)
            {
                SettingsFlyoutControlStocksListBoxItem resultItem = new SettingsFlyoutControlStocksListBoxItem(this);
                resultItem.IsTabStop = false;
                resultItem.Symbol.Text = ticker.Symbol;
                resultItem.StockValue.Text = StockHelper.RoundValue(ticker.Last);

                // "unch" (in any case) and any other text that is not a number are shown as they
                // stand with no badge colour. A number is parsed with the invariant culture, and
                // anything not above zero, including 0, gets the negative colour.
                double changeValue;
                if (!string.Equals(ticker.Change, "unch", StringComparison.OrdinalIgnoreCase)
                    && double.TryParse(ticker.Change, NumberStyles.Float, CultureInfo.InvariantCulture, out changeValue))
                {
                    resultItem.Change.Text = StockHelper.RoundValue(ticker.Change);
                    if (changeValue > 0)
                    {
                        resultItem.ChangeBadge.Fill = App.Resources["THEMEColorPositive"] as System.Windows.Media.Brush;
                    }
                    else
                    {
                        resultItem.ChangeBadge.Fill = App.Resources["THEMEColorNegative"] as System.Windows.Media.Brush;
                    }
                }
                else
                {
                    resultItem.Change.Text = ticker.Change;
                }

                resultItem.CompanyName.Text = ticker.Name;
                // This builds the list's automation name, each company followed by a comma. For
                // example, names A and B give "A,B,".
                nameString.AppendFormat(App.ResourceMgr.CurrentCulture, "{0},", resultItem.CompanyName.Text);

                ListBoxItem item = new ListBoxItem()
                {
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    Content = resultItem
                };

                item.IsTabStop = false;
                ObsidianHelper.SetAutomationId(item, "StockItem" + nIndex++);
                AutomationProperties.SetName(item, resultItem.CompanyName.Text + "," + resultItem.Symbol.Text);

                userControl.Items.Add(item);
            }

            // The first result starts selected and is the only item that is a tab stop. itemIndex
            // is reset so SelectItemInResults starts from it.
            if (userControl.Items.Count > 0)
            {
                ListBoxItem firstItem = userControl.Items[0] as ListBoxItem;
                userControl.SelectedItem = firstItem;
                firstItem.IsTabStop = true;

                this.itemIndex = 0;
            }

            completeString = nameString.ToString();
            AutomationProperties.SetName(userControl, completeString);
        }

        /// <summary>
        /// Add UIA to the list box selected item
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">selection changed event args</param>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox userControl = sender as ListBox;
            if (userControl != null)
            {
                // This keeps a single roving tab stop. Items that lose selection stop being tab
                // stops, and only the newly selected one remains.
                ListBoxItem firstItem = userControl.SelectedItem as ListBoxItem;
                if (firstItem != null)
                {
                    foreach (object item in e.RemovedItems)
                    {
                        Control control = item as Control;
                        if (control != null)
                        {
                            control.IsTabStop = false;
                        }
                    }

                    firstItem.IsTabStop = true;
                }
            }
        }

        /// <summary>
        /// Retrieves stock data for symbol
        /// </summary>
        /// <param name="stateInfo">State information containing the UI controls data</param>
        private void GetStockDataForSymbol(object stateInfo)
        {
            try
            {
                SettingsFlyoutControlStocks.UiStateInfo sWorkerState = (SettingsFlyoutControlStocks.UiStateInfo)stateInfo;
                string stockTicker = sWorkerState.GenericObject as string;

                StockState state = new StockState();
                state.ServiceLookup = ServiceLookup.StockLookUp;
                state.ServiceUrl = SettingsConfig.Instance.StockSettings.StocksQuoteUrl.Replace("[text]", stockTicker);

                StocksDownloadRequest req = new StocksDownloadRequest(
                    state,
                    new Uri(state.ServiceUrl),
                    DownloadType.Other,
                    this.OnStocksSearchResponse,
                    sWorkerState.UserControl.Dispatcher);
                DownloadManager.Instance.DownloadContentOnDemand(req);

                StockState sTempState = new StockState();
                sTempState.ServiceLookup = ServiceLookup.GraphLookup;
                sTempState.ServiceUrl = ObsidianUtils.GetGraphDataUrl(stockTicker);

                StocksDownloadRequest tempReq = new StocksDownloadRequest(
                    sTempState,
                    new Uri(sTempState.ServiceUrl),
                    DownloadType.Other,
                    this.OnStocksSearchResponse,
                    sWorkerState.UserControl.Dispatcher);
                DownloadManager.Instance.DownloadContentOnDemand(tempReq);

                EventWaitHandle[] waitHandles = { state.CompletedEvent, sTempState.CompletedEvent };
                // The stock is added only when both downloads finish within the timeout and the
                // quote XML has at least one element. Otherwise nothing happens and the result row
                // stays in the list.
                bool status = WaitHandle.WaitAll(waitHandles, SettingsFlyoutControlStocks.Timeout);
                if (status)
                {
                    string xmlStockDataString = CreateStockDataXml(state.Response, sTempState.Response);
                    if (!string.IsNullOrEmpty(xmlStockDataString))
                    {
                        // GenericObject is reused to carry the combined XML back to the UI thread.
                        // sWorkerState is an unboxed copy of the struct, so only this copy
                        // changes.
                        sWorkerState.GenericObject = xmlStockDataString;
                        sWorkerState.UserControl.Dispatcher.BeginInvoke(new OneArgDelegate(this.RemoveItem), sWorkerState);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch 
            { 
            }
        }

        /// <summary>
        /// Remove an element after it has been updated from the search list
        /// </summary>
        /// <param name="uiStateInfo">The current element</param>
        private void RemoveItem(SettingsFlyoutControlStocks.UiStateInfo uiStateInfo)
        {
            try
            {
                SettingsFlyoutControlStocksListBoxItem containerControl = uiStateInfo.Item;
                // The quote XML is stored under the symbol before InsertStock, so the flyout can
                // find the data when the stock is added.
                StockHelper.SetStockValue(containerControl.Symbol.Text, uiStateInfo.GenericObject as string);

                ListBox control = uiStateInfo.UserControl;
                // This removes whatever row is selected now, which is taken to be the one that was
                // clicked before the download started.
                control.Items.Remove(control.SelectedItem);
                this.stocksFlyout.InsertStock(containerControl.Symbol.Text);
                this.SelectItemInResults();

                //// If stocks are disabled, for accessibility purposes, collapse flyout because just operation needed is collpase/expand.
                //// With respect to general cases, items addition above could have happened in another thread altering the count if not handled here for accessibility
                if (this.stocksFlyout.IsDisableAddStocks())
                {
                    this.stocksFlyout.CollapseExpansion();
                }
            }
            catch (Exception ex)
            {
                Toolbar.Common.ToolbarControls.Tracing.Instance.LogTrace(
                    Toolbar.Common.ToolbarControls.Tracing.Trace.TraceError,
                    "SettingFlyoutCOntrolStocks",
                    string.Format(CultureInfo.InvariantCulture, "Exception while removing searched item {0}", ex));
            }
        }

        /// <summary>
        /// Event handler for 'KeyDown' event on the stock symbol text box
        /// </summary>
        /// <param name="sender">Represents the stock textbox</param>
        /// <param name="e">Event arguments</param>
        private void Stock_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                this.FireStockSymbolSearch();
            }
            else if (e.Key != System.Windows.Input.Key.Tab)
            {
                // The box is read-only while it shows the prompt. The first real keystroke clears
                // the prompt and allows editing. Tab is excluded so that tabbing through does not
                // wipe the prompt.
                if (this.StockText.IsReadOnly)
                {
                    this.StockText.IsReadOnly = false;
                    this.StockText.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Handler for search button click event
        /// </summary>
        /// <param name="sender">The source of the event, which is the search button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void SearchButtonClick(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend("el", "fsy", App.ResourceMgr, App.AppVersion);
            this.loadingAnimation.StartAnimation();
            this.FireStockSymbolSearch();
        }

        /// <summary>
        /// Triggers a stock symbol search, assumes all preconditions are met 
        /// </summary>
        private void FireStockSymbolSearch()
        {
            string stockSearchText = this.StockText.Text.Trim();
            this.StocksListBox.VerticalTabsListBox.Items.Clear();

            //// If string is empty, then no symbol was passed, so don't do search
            if (string.IsNullOrEmpty(stockSearchText) || this.StockText.IsReadOnly)
            {
                this.loadingAnimation.StopAnimation();
                this.NoResults.Visibility = Visibility.Visible;
                this.NoResults.Text = AppStrings.Instance.GetString("NoResults");
                AutomationProperties.SetName(this.StocksListBox.VerticalTabsListBox, this.NoResults.Text);
                return;
            }
            else
            {
                this.NoResults.Visibility = Visibility.Collapsed;

                this.loadingAnimation.StartAnimation();
                if (!string.IsNullOrEmpty(stockSearchText))
                {
                    StateInfo stockInfo = new StateInfo();
                    stockInfo.Symbol = stockSearchText;
                    stockInfo.UserControl = this.StocksListBox.VerticalTabsListBox;

                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.PerformSymbolLookup), stockInfo);
                    // Each new search scrolls the result list back to the top.
                    this.StocksListBox.ResetVerticalScrollBar();
                }
            }
        }

        /// <summary>
        /// Event handler for 'KeyDown' event on the search ticker expander
        /// </summary>
        /// <param name="sender">Represents the search ticker expander</param>
        /// <param name="e">Event arguments</param>
        private void Ticker_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter does not toggle a CheckBox by itself, so it is flipped here. TickerClick
                // uses neither of its arguments, so nulls are passed.
                this.Ticker.IsChecked = !this.Ticker.IsChecked;
                this.TickerClick(null, null);
                // The key is marked handled so the Enter press goes no further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handler for ticker expanderClick event
        /// </summary>
        /// <param name="sender">The source of the event, which is the ticker Expander</param>
        /// <param name="e">Routed event arguments.</param>
        private void TickerClick(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend("el", "tic", App.ResourceMgr, App.AppVersion);
            // An indeterminate (null) state is treated as unchecked.
            bool isChecked = this.Ticker.IsChecked.GetValueOrDefault(false);
            StockHelper.SetTickerSetting(isChecked);

            string posAction;
            if (isChecked)
            {
                posAction = ToolbarConstants.StockActions.TickerShown.ToString();
            }
            else
            {
                posAction = ToolbarConstants.StockActions.TickerRemoved.ToString();
            }

            ToolbarEvents.Instance.FireStockTickerSettingsChange(posAction);
        }

        /// <summary>
        /// Downloads the stock ticker data
        /// </summary>
        /// <param name="downloadRequest">Request that was completed</param>
        private void OnStocksSearchResponse(IDownloadRequest downloadRequest)
        {
            StocksDownloadRequest request = downloadRequest as StocksDownloadRequest;
            if (request != null)
            {
                StockState state = request.StockState;
                string downloadResponse = request.DownloadResponse as string;
                if (!string.IsNullOrEmpty(downloadResponse))
                {
                    state.Response = downloadResponse;
                    // Only search responses are parsed into tickers. Quote and graph responses
                    // stay as raw strings for CreateStockDataXml.
                    if (state.ServiceLookup == ServiceLookup.SymbolLookUp)
                    {
                        ParseResonse(state);
                    }
                }

                // This is set even when the response is null or empty, so an empty answer ends the
                // wait at once instead of running out the timeout. Each StockState serves one
                // request, and the AutoResetEvent's signal is consumed by the WaitAll.
                state.CompletedEvent.Set();
            }
        }

        /// <summary>
        /// Handler for stocks search text box loaded event
        /// </summary>
        /// <param name="sender">The source of the event, which is the text box.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnStockTextLoaded(object sender, RoutedEventArgs e)
        {
            this.SetInitialFocus();
        }

        /// <summary>
        /// Handler for stocks search text box got focus event
        /// </summary>
        /// <param name="sender">The source of the event, which is the text box.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnStockTextGotFocus(object sender, RoutedEventArgs e)
        {
            // Select-all applies only in edit mode, so the prompt text is never highlighted.
            if (!this.StockText.IsReadOnly)
            {
                this.StockText.Select(0, this.StockText.Text.Length);
            }
        }

        /// <summary>
        /// Handler for stocks search text box lost focus event
        /// </summary>
        /// <param name="sender">The source of the event, which is the text box.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnStockTextLostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box empty restores the prompt and read-only mode, which Stock_KeyDown
            // and FireStockSymbolSearch both depend on.
            if (string.IsNullOrEmpty(this.StockText.Text))
            {
                this.StockText.IsReadOnly = true;
                this.StockText.Text = AppStrings.Instance.GetString("NameOrSymbol");
            }
        }

        /// <summary>
        /// Handler for LeftMouseButton event. 
        /// </summary>
        /// <param name="sender">Represents the stocks symbol search box</param>
        /// <param name="e">Event arguments</param>
        private void OnStockTextMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the prompt clears it, just like the first keystroke does.
            if (this.StockText.IsReadOnly)
            {
                this.StockText.IsReadOnly = false;
                this.StockText.Text = string.Empty;
            }
        }

        /// <summary>
        /// Disables the search listbox and symbol search UI
        /// </summary>
        private void DisableStocksSearch()
        {
            this.SearchPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.StocksListBox.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Data structure for passing state information to the lookup methods.
        /// </summary>
        internal class StateInfo
        {
            private string symbol;

            private ListBox userControl;

            /// <summary>
            /// Gets or sets the symbol to lookup for
            /// </summary>
            internal string Symbol
            {
                get 
                { 
                    return this.symbol; 
                }

                set 
                { 
                    this.symbol = value; 
                }
            }

            /// <summary>
            /// Gets or sets the results list box
            /// </summary>
            internal ListBox UserControl
            {
                get 
                { 
                    return this.userControl; 
                }

                set 
                { 
                    this.userControl = value; 
                }
            }
        }

        /// <summary>
        /// UI State information
        /// </summary>
        internal struct UiStateInfo
        {
            /// <summary>
            /// List of all results
            /// </summary>
            private System.Collections.Generic.List<Ticker> tickers;

            /// <summary>
            /// The user control object
            /// </summary>
            private ListBox userControl;

            /// <summary>
            /// Control added to the auto complete list
            /// </summary>
            private SettingsFlyoutControlStocksListBoxItem item;

            /// <summary>
            /// The generic object
            /// </summary>
            private object genericObject;

            /// <summary>
            /// A value indicating whether operation completed
            /// </summary>
            private bool operationCompleted;

            /// <summary>
            /// Gets or sets the List of tickers
            /// </summary>
            public List<Ticker> Tickers
            {
                get 
                { 
                    return tickers; 
                }
                
                set 
                { 
                    tickers = value; 
                }
            }

            /// <summary>
            /// Gets or sets the user control
            /// </summary>
            public ListBox UserControl
            {
                get 
                { 
                    return userControl; 
                }
                
                set 
                { 
                    userControl = value; 
                }
            }

            /// <summary>
            /// Gets or sets the item
            /// </summary>
            public SettingsFlyoutControlStocksListBoxItem Item
            {
                get 
                { 
                    return item; 
                }
                
                set 
                { 
                    item = value; 
                }
            }

            /// <summary>
            /// Gets or sets the generic object
            /// </summary>
            public object GenericObject
            {
                get 
                { 
                    return genericObject; 
                }
                
                set 
                { 
                    genericObject = value; 
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether operation completed
            /// </summary>
            public bool OperationCompleted
            {
                get 
                { 
                    return operationCompleted; 
                }
                
                set 
                { 
                    operationCompleted = value; 
                }
            }
        }

        /// <summary>
        /// Class to store a single stock response
        /// </summary>
        internal class StockState
        {
            /// <summary>
            /// List of ticker stock responses
            /// </summary>
            private List<Ticker> tickers = new List<Ticker>();

            /// <summary>
            /// Service url
            /// </summary>
            private string serviceUrl;

            /// <summary>
            /// Control associated with the result
            /// </summary>
            private ListBox userControl;

            /// <summary>
            /// Indicates the service being served
            /// </summary>
            private ServiceLookup lookup;

            /// <summary>
            /// The response of the stocks
            /// </summary>
            private string response = null;

            /// <summary>
            /// Available to share the result for a request
            /// </summary>
            private AutoResetEvent completedEvent = new AutoResetEvent(false);

            /// <summary>
            /// Gets the tickers list
            /// </summary>
            public List<Ticker> Tickers
            {
                get
                {
                    return this.tickers;
                }
            }

            /// <summary>
            /// Gets or sets the service url
            /// </summary>
            public string ServiceUrl
            {
                get 
                { 
                    return serviceUrl; 
                }
                
                set 
                { 
                    serviceUrl = value; 
                }
            }

            /// <summary>
            /// Gets or sets the user control
            /// </summary>
            public ListBox UserControl
            {
                get 
                { 
                    return userControl; 
                }
                
                set 
                { 
                    userControl = value; 
                }
            }

            /// <summary>
            /// Gets or sets the server being serviced
            /// </summary>
            public ServiceLookup ServiceLookup
            {
                get 
                { 
                    return lookup; 
                }
                
                set 
                { 
                    lookup = value; 
                }
            }

            /// <summary>
            /// Gets or sets the response
            /// </summary>
            public string Response
            {
                get 
                { 
                    return response; 
                }
                
                set 
                { 
                    response = value; 
                }
            }

            /// <summary>
            /// Gets the event object that specifies when the request is complete
            /// </summary>
            public AutoResetEvent CompletedEvent
            {
                get { return this.completedEvent; }
            }
        }

        /// <summary>
        /// Class to compare two tickers
        /// </summary>
        internal class TickerComparer : IEqualityComparer<Ticker>
        {
            /// <summary>
            /// To determine whether two objects are equal
            /// </summary>
            /// <param name="tickerX">The first object</param>
            /// <param name="tickerY">The second object</param>
            /// <returns>true if equal, false otherwise</returns>
            public bool Equals(Ticker tickerX, Ticker tickerY)
            {
                bool isEqual = false;

                // Two tickers are equal when their symbols match ignoring case. Name and price are
                // not compared.
                if (string.Equals(tickerX.Symbol, tickerY.Symbol, StringComparison.OrdinalIgnoreCase))
                {
                    isEqual = true;
                }

                return isEqual;
            }

            /// <summary>
            /// To get the hash code of an object
            /// </summary>
            /// <param name="obj">The object to get hashcode of</param>
            /// <returns>The constructed hash code</returns>
            public int GetHashCode(Ticker obj)
            {
                // Lower-casing with the invariant culture keeps the hash consistent with the
                // case-insensitive Equals, so "msft" and "MSFT" hash alike.
                int hash = obj.Symbol.ToLower(CultureInfo.InvariantCulture).GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Service to look up for
        /// </summary>
        internal enum ServiceLookup
        {
            /// <summary>
            /// Look up for symbols
            /// </summary>
            SymbolLookUp,

            /// <summary>
            /// Look up for stocks
            /// </summary>
            StockLookUp,

            /// <summary>
            /// Look up for graphs
            /// </summary>
            GraphLookup
        }
    }
}
