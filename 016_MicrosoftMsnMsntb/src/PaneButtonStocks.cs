/*
 * A toolbar pane button that can widen into a rotating stock ticker. The constructor and the stock
 * events call UpdateStocksButton, which rebuilds the stock list from storage, switches between the
 * standard and the content visual state, and starts or stops a timer. Each timer tick starts the
 * fade-out animation. When the fade-out completes, the next stock is written into the ticker and
 * the fade-in runs, so the text only changes while it is faded out. The width to restore and the
 * rotation index are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;

using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;

namespace Microsoft.Msn.Msntb
{
    internal class PaneButtonStocks : PaneButtonStandardGleam, IDisposable
    {
        private const int MaxButtonWidth = 150;

        /// <summary>
        /// Width to restore when leaving the content view; every constructor overwrites it with its
        /// own starting width.
        /// </summary>
        private static double originalButtonWidth = 0;

        /// <summary>
        /// Index into stockDataList of the next stock to show; it is reset to 0 whenever the list
        /// is rebuilt.
        /// </summary>
        private static int currentStockCounter = 0;
        /// <summary>
        /// Created lazily by StartStockTickerTimer and set back to null by StopStockTickerTimer.
        /// </summary>
        private DispatcherTimer stockTickerTimer;
        private List<StockData> stockDataList;

        internal PaneButtonStocks(ButtonData buttonData)
            : base(buttonData, 78d)
        {
            PaneButtonStocks.originalButtonWidth = this.Width;
            // Buttons in the overflow container never show the ticker at construction, but they
            // still subscribe to the events below.
            if (buttonData.Container != ButtonData.ButtonContainer.Overflow)
            {
                if (Microsoft.Msn.Msntb.StockHelper.IsTickerEnabled())
                {
                    this.UpdateStocksButton(ToolbarConstants.StockActions.Init);
                }
            }

            // ToolbarEvents is a singleton, so these subscriptions keep this button reachable
            // until Dispose removes them.
            ToolbarEvents.Instance.StockTickerSettingsChange += this.UpdateStocksButtonHandler;
            ToolbarEvents.Instance.StocksDataUpdated += this.OnDataUpdated;
            // The end of the fade-out is what moves the ticker to the next stock.
            fadeOutTicker.Completed += FadeOutTicker_Completed;
        }

        public override void Dispose()
        {
            ToolbarEvents.Instance.StocksDataUpdated -= this.OnDataUpdated;
            ToolbarEvents.Instance.StockTickerSettingsChange -= this.UpdateStocksButtonHandler;
            fadeOutTicker.Completed -= FadeOutTicker_Completed;
            StopStockTickerTimer();
            base.Dispose();
        }

        internal override void Button_Click(object sender, RoutedEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", "ObsidianApp", "Stock Button click, open flyout");

            var parameters = new Dictionary<string, string>();

            // Opens the flyout with an empty parameter set.
            this.OpenFlyout("StandardFlyout", 580, 290, new Size(780d, 290d), parameters);
        }

        private static Run CreateSymbolRun(StockData stockData)
        {
            Run symbolRun = new Run();
            symbolRun.Text = stockData.Symbol;
            // Symbols longer than the limit are cut so that the kept text plus "..." equals the
            // limit; with a limit of 10, a 12-character symbol keeps 7 characters plus "...".
            if (symbolRun.Text.Length > SettingsConfig.Instance.StockSettings.MaxTickerLength)
            {
                symbolRun.Text = symbolRun.Text.Remove(SettingsConfig.Instance.StockSettings.MaxTickerLength - 3) + "...";
            }
            return symbolRun;
        }

        /// <summary>
        /// Builds the " value (change)" text. In the whiteBlack and blackWhite themes it uses the
        /// plain foreground brush, and otherwise the negative or positive brush, or the shadow
        /// brush when shadow is set. A zero change, or one that does not parse, gets no colour and
        /// no "+". The maxLength argument is the length already used by the symbol.
        /// </summary>
        private static Run CreateStockValueRun(StockData stockData, bool shadow, int maxLength)
        {
            Run stockValueRun = new Run();
            stockValueRun.Text = " " + stockData.StockVal + " (";
            double stockChange = 0;

            if (double.TryParse(stockData.Change, out stockChange))
            {
                if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack")
                    || string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
                {
                        stockValueRun.Foreground = App.Resources["THEMEColorForeground"] as Brush;
                        if (stockChange > 0)
                        {
                            stockValueRun.Text += "+";
                        }

                }
                else
                {
                    if (stockChange < 0)
                    {
                        if (shadow)
                        {
                            stockValueRun.Foreground = App.Resources["THEMEColorForegroundShadow"] as Brush;
                        }
                        else
                        {
                            stockValueRun.Foreground = App.Resources["THEMEColorNegative"] as Brush;
                        }
                    }
                    else if (stockChange > 0)
                    {
                        if (shadow)
                        {
                            stockValueRun.Foreground = App.Resources["THEMEColorForegroundShadow"] as Brush;
                        }
                        else
                        {
                            stockValueRun.Foreground = App.Resources["THEMEColorPositive"] as Brush;
                        }

                        stockValueRun.Text += "+";
                    }
                }
            }

            stockValueRun.Text = stockValueRun.Text + stockData.Change + ")";
            // The symbol and value together must fit the limit. With a limit of 20, a 4-character
            // symbol and a 20-character value give 24, so the value keeps 13 characters plus
            // "...", and the total is 20.
            if (stockValueRun.Text.Length + maxLength > SettingsConfig.Instance.StockSettings.MaxTickerLength)
            {
                stockValueRun.Text = stockValueRun.Text.Remove(Math.Max(0, SettingsConfig.Instance.StockSettings.MaxTickerLength - maxLength - 3)) + "...";
            }
            return stockValueRun;
        }

        private void UpdateStocksButtonHandler(string action)
        {
            // The action name is matched case-insensitively; a name that is not a StockActions
            // member makes Enum.Parse throw.
            ToolbarConstants.StockActions stockAction = (ToolbarConstants.StockActions)Enum.Parse(typeof(ToolbarConstants.StockActions), action, true);
            this.UpdateStocksButton(stockAction);
        }

        private void UpdateStocksButton(ToolbarConstants.StockActions stockAction)
        {
            switch (stockAction)
            {
                case ToolbarConstants.StockActions.Init:
                case ToolbarConstants.StockActions.TickerShown:
                case ToolbarConstants.StockActions.V8Companies:
                    // The content view appears only when there are stocks, and rotation only when
                    // there are at least two, since a single stock never needs to change.
                    int count = this.UpdateStockTickers();
                    // If only one stock, enable ticker and wait for next refresh.
                    if (count > 0)
                    {
                        this.ChangeStockButtonView(true);
                        if (count > 1)
                        {
                            this.StartStockTickerTimer();
                        }
                    }
                    break;

                case ToolbarConstants.StockActions.Enable:
                    count = this.UpdateStockTickers();
                    // The view follows the enabled setting here; ChangeStockButtonView still falls
                    // back to the standard view when the list is empty.
                    if (StockHelper.IsTickerEnabled())
                    {
                        this.ChangeStockButtonView(true);
                        if (count > 1)
                        {
                            this.StartStockTickerTimer();
                        }
                    }
                    break;

                case ToolbarConstants.StockActions.Refresh:
                case ToolbarConstants.StockActions.V8RemoveCompany:
                    count = this.UpdateStockTickers();
                    // This only reacts when the list shrinks to one or zero; with more stocks the
                    // timer is left in whatever state it was.
                    if (StockHelper.IsTickerEnabled())
                    {
                        if (count == 0)
                        {
                            this.StopStockTickerTimer();
                            this.ChangeStockButtonView(false);
                        }
                        else if (count == 1)
                        {
                            // The single remaining stock was already written by
                            // UpdateStockTickers, so stopping the rotation leaves it on screen.
                            this.StopStockTickerTimer();
                        }
                    }
                    break;

                case ToolbarConstants.StockActions.Disable:
                case ToolbarConstants.StockActions.TickerRemoved:
                    {
                        this.StopStockTickerTimer();
                        this.ChangeStockButtonView(false);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private int UpdateStockTickers()
        {
            List<string> stockList = StockHelper.GetStockList();

            // With a null list, stockDataList keeps its previous contents and 0 is returned.
            if (stockList == null)
            {
                return 0;
            }
            this.stockDataList = new List<StockData>();

            foreach (string symbol in stockList)
            {
                string stockValue = App.Storage.GetStringValue("Stocks\\Data", symbol, true);

                StockData newStockData = null;
                if (stockValue != null)
                {
                    newStockData = StockHelper.ParseStockData(stockValue);
                }

                // A symbol without stored or parsable data gets a placeholder whose change "0.0"
                // parses to zero, so it is drawn without colour or sign.
                if (newStockData == null)
                {
                    newStockData = new StockData();
                    newStockData.Symbol = symbol;
                    newStockData.StockVal = " " + AppStrings.Instance.GetString("NotAvailable") + " ";
                    newStockData.Change = "0.0";
                }

                this.stockDataList.Add(newStockData);
            }

            // Rebuilding resets the rotation to the first stock and draws it at once.
            this.ResetStockTickerValues();
            // The return value is the number of symbols, which equals the number of entries added
            // to stockDataList.
            return stockList.Count;
        }

        private void ChangeStockButtonView(bool toContentView)
        {
            if (toContentView && this.stockDataList != null && this.stockDataList.Count > 0)
            {
                // The content view uses a fixed width of 150, and the standard view restores the
                // recorded original width.
                this.Width = PaneButtonStocks.MaxButtonWidth;
                VisualStateManager.GoToState(this, this.ContentView.Name, true);
            }
            else
            {
                VisualStateManager.GoToState(this, this.StandardView.Name, true);
                this.Width = PaneButtonStocks.originalButtonWidth;
            }
        }

        private void StartStockTickerTimer()
        {
            if (this.stockTickerTimer == null)
            {
                // The interval is read only when the timer is created, so a changed FadeInterval
                // takes effect after a stop and restart.
                this.stockTickerTimer = new DispatcherTimer();
                this.stockTickerTimer.Tick += new EventHandler(this.StockTickerTimerTick);
                this.stockTickerTimer.Interval = new TimeSpan(0, 0, 0, SettingsConfig.Instance.StockSettings.FadeInterval, 0);
            }

            // The first stock fades in right away, and the timer then drives each later change.
            this.fadeInTicker.Begin();
            this.stockTickerTimer.Start();
        }

        private void StopStockTickerTimer()
        {
            if (this.stockTickerTimer != null)
            {
                this.stockTickerTimer.Stop();
                // Removal works with a new delegate because delegates are equal when they have the
                // same target and method.
                this.stockTickerTimer.Tick -= new EventHandler(this.StockTickerTimerTick);
                // Setting the field to null makes the next start build a new timer.
                this.stockTickerTimer = null;
            }
        }

        private void StockTickerTimerTick(object obj, EventArgs eventArgs)
        {
            this.fadeOutTicker.Begin();
        }

        private void FadeOutTicker_Completed(object sender, EventArgs e)
        {
            this.SetNextTickerValue();
            this.fadeInTicker.Begin();
        }

        private void OnDataUpdated()
        {
            // This refreshes the list and the shown text but leaves the view and the timer
            // unchanged.
            if (StockHelper.IsTickerEnabled())
            {
                this.UpdateStockTickers();
            }
        }

        private void ResetStockTickerValues()
        {
            PaneButtonStocks.currentStockCounter = 0;
            this.SetNextTickerValue();
        }

        private void SetNextTickerValue()
        {
            if (this.stockDataList == null || this.stockDataList.Count == 0)
            {
                return;
            }

            // The index stays below Count because it is reset to 0 whenever stockDataList is
            // rebuilt and wrapped after each use.
            StockData currentStock = this.stockDataList[PaneButtonStocks.currentStockCounter];

            this.ticker.Inlines.Clear();
            this.ticker.Inlines.Add(CreateSymbolRun(currentStock));
            // The ticker's text length after the symbol run is added is the space already used, so
            // the value run is cut to fit what remains.
            this.ticker.Inlines.Add(CreateStockValueRun(currentStock, false, this.ticker.Text.Length));

            // The index wraps round: with three stocks, the order is 0, 1, 2, 0.
            PaneButtonStocks.currentStockCounter = (PaneButtonStocks.currentStockCounter + 1) % this.stockDataList.Count;
        }
    }
}
