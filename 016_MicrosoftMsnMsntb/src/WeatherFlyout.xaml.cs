/*
 * Shows a toolbar weather flyout: the current conditions, a row of day forecasts, a header that
 * links to the weather site, and a footer button that opens a location settings pane. The
 * constructor builds the window and queues PopulateContent and PopulateFooter on the dispatcher.
 * Those methods render whatever weather XML is cached in App.Storage and wire up the click
 * handlers. A location change starts a thread-pool lookup. Its response is parsed, stored and
 * announced through the static UpdateWeatherDataCompleted event, and LocationWeatherComplete then
 * re-renders from storage. ClosePopUp runs once, undoes every subscription and disposes the
 * window.
 */
namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml;
    using System.Xml.Linq;
    using Microsoft.Msn.Msntb.Config;
    using Microsoft.Msn.Msntb.ObsidianCommon;
    using Microsoft.Msn.Msntb.Tasks;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.FlyoutControl;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    [CLSCompliant(false)]
    public partial class WeatherFlyout : UserControl
    {
        private const int NumberOfForecastDays = 5;

        /// <summary>
        /// Set by the first ClosePopUp call so that later close triggers (deactivation, destroy,
        /// close button, link clicks) do nothing.
        /// </summary>
        private bool flyoutDeactivated;
        private StandardFlyout flyoutContent = new StandardFlyout();
        private FlyoutControlWeatherContent weatherContent = new FlyoutControlWeatherContent();
        private OptionsContainer footer;
        private SettingsFlyoutControlWeather settingsControl;
        /// <summary>
        /// Parsed weather XML cached between renders; GetCurrentWeatherData reloads it from storage
        /// only while this is null, so LocationWeatherComplete clears it to force a reload.
        /// </summary>
        private XDocument weatherDataXML;
        /// <summary>
        /// Values extracted from weatherDataXML for the current conditions; null means no usable
        /// data, and RenderNoDataFlyout is shown instead.
        /// </summary>
        private WeatherData weatherData;
        /// <summary>
        /// Set by RenderCurrentForecast when the sky is "Sky_Night" and read by
        /// RenderFiveDayForecast, so the current forecast must be rendered first.
        /// </summary>
        private bool useNightColors;
        /// <summary>
        /// Unit suffix appended after "°" on every displayed temperature; refreshed from
        /// WeatherUtility.GetUserDegreeType on each render and replaced by ChangeTemperatureUnits.
        /// </summary>
        private string userDegreeType;
        /// <summary>
        /// Location code and name of the data last loaded; used to build the outbound links and as
        /// the previous entry that UpdateLocation adds to the history.
        /// </summary>
        private string weatherCode;
        private string weatherLocation;
        /// <summary>
        /// Resource culture name captured at construction; it fills the [current_culture]
        /// placeholder of the lookup URL.
        /// </summary>
        private string culture;
        private WeatherButtonConfig buttonConfig;

        /// <summary>
        /// When the button config is not a WeatherButtonConfig, only InitializeComponent runs and
        /// no handlers, header, content or footer are set up. Otherwise the header is filled at
        /// once, while content and footer are queued with BeginInvoke and run later in that order.
        /// The loading animation started here keeps running until PopulateContent stops it. Every
        /// subscription made here is removed again in ClosePopUp.
        /// </summary>
        internal WeatherFlyout(ButtonData buttonData)
        {
            using (Tracing.Instance.BeginTrace("TracePerformance", "WeatherFlyout.xaml.cs", "Constructing Weather Flyout completed"))
            {
                this.InitializeComponent();

                this.buttonConfig = buttonData.Config as WeatherButtonConfig;

                if (this.buttonConfig != null)
                {
                    this.culture = App.ResourceMgr.CurrentCulture.Name;

                    // Each SeaportAppend adds one key/value pair (button code, position and an
                    // event label) to the log batch that ClosePopUp flushes.
                    Logging.Current.SeaportAppend("bt", buttonData.Config.ButtonCode, App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportAppend("bp", buttonData.ButtonPosition.ToString(CultureInfo.InvariantCulture), App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportAppend("el", "cwc", App.ResourceMgr, App.AppVersion);

                    // The event is static, so this instance is re-rendered whenever any lookup
                    // started by any flyout finishes.
                    UpdateWeatherDataCompleted += this.LocationWeatherComplete;

                    this.flyoutWindow.WindowContent.Content = this.flyoutContent;

                    App.CurrentInstance.DestroyingControl += this.ClosePopUp;
                    WindowEvents.Instance.WindowDeactivated += this.OnFlyoutWindowDeactivated;
                    this.flyoutWindow.Close += this.ClosePopUp;
                    this.flyoutWindow.Collapse += this.CollapseExpansion;

                    this.flyoutWindow.Height = 290;

                    this.flyoutContent.VerticalTabsVisibility = Visibility.Collapsed;
                    this.flyoutContent.VerticalTabsHeaderGridVisibility = Visibility.Collapsed;

                    this.PopulateHeader();

                    this.flyoutWindow.LoadingAnimaion.StartAnimation();

                    // PopulateContent reads storage and lays out the forecast, so it is deferred
                    // until after construction; the footer is queued after it and so is built
                    // second.
                    Application.Current.RootVisual.Dispatcher.BeginInvoke(this.PopulateContent);
                    Application.Current.RootVisual.Dispatcher.BeginInvoke(this.PopulateFooter);

                    WindowEvents.Instance.MouseWheel += this.MouseWheelEventHandler;
                }
            }
        }

        /// <summary>
        /// Signature of the static UpdateWeatherDataCompleted event; it carries no data because
        /// handlers re-read the stored XML.
        /// </summary>
        internal delegate void LocationWeatherCompleted();

        internal string Culture
        {
            get
            {
                return this.culture;
            }
        }

        /// <summary>
        /// Raised after a lookup finishes, both when new XML was stored and when the cached XML was
        /// deleted on failure.
        /// </summary>
        internal static event LocationWeatherCompleted UpdateWeatherDataCompleted;

        /// <summary>
        /// Update flyout to new Temperature Units type
        /// </summary>
        /// <param name="changeToType">new type of Temperature Unit</param>
        internal void ChangeTemperatureUnits(string changeToType)
        {
            if (this.weatherData != null)
            {
                // double.MinValue marks a temperature that could not be parsed, and such values
                // are shown as "NotAvailable" instead of being converted.
                if (this.weatherData.CurrentTemperature != double.MinValue)
                {
                    this.weatherContent.TemperatureCurrent.Text =
                        WeatherUtility.ConvertTemperature(this.weatherData.CurrentTemperature, this.weatherData.DegreeType, changeToType).ToString(CultureInfo.InvariantCulture) + "°" + changeToType;
                }
                else
                {
                    this.weatherContent.TemperatureCurrent.Text = AppStrings.Instance.GetString("NotAvailable");
                }

                if (this.weatherData.FeelsLikeTemperature != double.MinValue)
                {
                    this.weatherContent.TemperatureFeelsLike.Text =
                        WeatherUtility.ConvertTemperature(this.weatherData.FeelsLikeTemperature, this.weatherData.DegreeType, changeToType).ToString(CultureInfo.InvariantCulture) + "°" + changeToType;
                }
                else
                {
                    this.weatherContent.TemperatureFeelsLike.Text = AppStrings.Instance.GetString("NotAvailable");
                }

                // Visits every child of the forecast panel; the cast skips children that are not
                // day-forecast controls.
                foreach (UIElement item in this.weatherContent.WeatherDayForcasts.Children)
                {
                    FlyoutControlWeatherDayForecast forecastDay = item as FlyoutControlWeatherDayForecast;

                    if (forecastDay != null)
                    {
                        forecastDay.TemperatureHigh.Text = WeatherUtility.ConvertToNewUnits(forecastDay.TemperatureHigh.Text, changeToType);
                        forecastDay.TemperatureLow.Text = WeatherUtility.ConvertToNewUnits(forecastDay.TemperatureLow.Text, changeToType);
                    }
                }

                // Lets the toolbar button refresh its own temperature text in the new unit.
                ToolbarEvents.Instance.FireWeatherDataUpdated();
            }

            // Stored after the conversion so that later renders and conversions start from the new
            // unit.
            this.userDegreeType = changeToType;
        }

        /// <summary>
        /// Called from the settings pane with a picked location. The flyout is not re-rendered
        /// here: the lookup runs in the background, and its completion event triggers
        /// LocationWeatherComplete.
        /// </summary>
        internal void UpdateLocation(string weatherCode, string location)
        {
            // The history is kept only when the configuration supplies no fixed location list. The
            // location being left is recorded first, then the new one, so both can be picked
            // again.
            if (SettingsConfig.Instance.WeatherSettings.LocationList == null)
            {
                if (this.weatherCode != null && this.weatherLocation != null)
                {
                    AddToLocationHistory(this.weatherCode, this.weatherLocation);
                }

                AddToLocationHistory(weatherCode, location);
            }

            // Persisting the code before the lookup keeps it stored even if the download fails.
            App.Storage.SetStringValue("Weather", "Code", weatherCode, true);

            this.GetLocationWeather(weatherCode);

            Logging.Current.UsageLogger_Log(
                "na",
                "Weather",
                "Location Set",
                "Weather",
                App.ResourceMgr.CurrentCulture.Name,
                App.AppVersion,
                "na");
        }

        /// <summary>
        /// Each history entry has the form "name@code@ticks". For example, "Seattle, WA" with code
        /// "X1" becomes "Seattle, WA@X1@" followed by the current tick count. Duplicates are
        /// detected by comparing the code field only, so a known code is never appended twice, even
        /// under another name.
        /// </summary>
        private static void AddToLocationHistory(string weatherCode, string location)
        {
            bool locationExists = false;

            // Check to see if weather code is in list of previous values
            List<string> locations = App.Storage.GetMultiStringValue("Weather", "LocationHistory", true);

            if (locations != null)
            {
                for (int i = 0; i < locations.Count; i++)
                {
                    string[] previousCode = locations[i].Split('@');

                    // Entries with no '@' split into a single field and are never treated as
                    // matches.
                    if (previousCode.Length > 1 && weatherCode == previousCode[1])
                    {
                        locationExists = true;

                        break;
                    }
                }
            }

            // add weather code to list of previous values
            if (!locationExists)
            {
                string locationInfo = location + '@' + weatherCode + '@' + DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
                int numLocationsStored = App.Storage.AppendMultiStringValue("Weather", "LocationHistory", locationInfo, true);

                // The append returns the new entry count. Past 100 the oldest entry at index 0 is
                // dropped, so 101 stored entries go back to 100.
                if (numLocationsStored > 100)
                {
                    locations = App.Storage.GetMultiStringValue("Weather", "LocationHistory", true);
                    locations.RemoveAt(0);
                    App.Storage.SetMultiStringValue("Weather", "LocationHistory", locations, true);
                }
            }
        }

        /// <summary>
        /// Scrolling is forwarded only after the settings pane has been created; the raw wheel
        /// delta is scaled by the system scroll multiple.
        /// </summary>
        private void MouseWheelEventHandler(object source, Microsoft.Msn.PlatformExtension.MouseWheelEventArgs e)
        {
            if (this.settingsControl != null)
            {
                this.settingsControl.HandleMouseWheelEvent(e.ZDelta * App.SystemInformation.GetMouseWheelScrollMultiple);
            }
        }

        /// <summary>
        /// Used for both the header title and the icon. Both navigate to the sender's TitleLink,
        /// which PopulateHeader sets to the weather home page.
        /// </summary>
        private void HeaderTitleClick(TitleContainer sender)
        {
            Logging.Current.SeaportAppend("el", "cwc", App.ResourceMgr, App.AppVersion);
            ObsidianHelper.Navigate(sender.TitleLink.AbsoluteUri);

            this.ClosePopUp();
        }

        /// <summary>
        /// Runs its body only once. Handlers are removed before the window is disposed so that no
        /// further events reach this instance. The footer and content checks cover closes that
        /// happen before the queued PopulateFooter has run.
        /// </summary>
        private void ClosePopUp()
        {
            if (!this.flyoutDeactivated)
            {
                this.flyoutDeactivated = true;

                // The trace handle is stored on the app instance so the close timing can be ended
                // outside this method.
                App.CurrentInstance.CloseTrace = Tracing.Instance.BeginTrace("TracePerformance", "WeatherFlyout.xaml.cs", "Close Weather flyout");

                this.flyoutContent.TitleContainerControl.TitleClick -= this.HeaderTitleClick;
                this.flyoutContent.TitleContainerControl.IconClick -= this.HeaderTitleClick;

                if (this.footer != null)
                {
                    this.footer.SettingsButtonClick -= this.FooterSettingsButtonClick;
                }

                if (this.weatherContent != null)
                {
                    this.weatherContent.ChangeLocation.Click -= this.ChangeLocation;

                    this.weatherContent.tenDayForecastRegion1.Click -= this.TenDayForecastRegion_Click;
                    this.weatherContent.tenDayForecastRegion2.Click -= this.TenDayForecastRegion_Click;
                    this.weatherContent.tenDayForecastRegion3.Click -= this.TenDayForecastRegion_Click;
                    this.weatherContent.tenDayForecastRegion4.Click -= this.TenDayForecastRegion_Click;
                    this.weatherContent.tenDayForecastRegion5.Click -= this.TenDayForecastRegion_Click;
                    this.weatherContent.todaysWeatherRegion.Click -= this.TodaysWeatherRegion_Click;
                    this.weatherContent.LocationText.Click -= this.LocationText_Click;
                    this.weatherContent.currentConditions.MouseLeftButtonUp -= this.TodaysWeatherRegion_Click;

                    // Day-forecast controls sit at every third child (0, 3, 6, …), the same layout
                    // that RenderFiveDayForecast and TrimWeatherContentAndAddTooltip index with
                    // index * 3.
                    for (int i = 0; i < this.weatherContent.WeatherDayForcasts.Children.Count; i += 3)
                    {
                        FlyoutControlWeatherDayForecast forecastDay = this.weatherContent.WeatherDayForcasts.Children[i] as FlyoutControlWeatherDayForecast;

                        if (forecastDay != null)
                        {
                            forecastDay.WeatherCondition.MouseLeftButtonUp -= this.TenDayForecastRegion_Click;
                        }
                    }
                }

                // Without this the static event would keep the closed flyout reachable and keep
                // re-rendering it.
                UpdateWeatherDataCompleted -= this.LocationWeatherComplete;
                WindowEvents.Instance.MouseWheel -= this.MouseWheelEventHandler;
                WindowEvents.Instance.WindowDeactivated -= this.OnFlyoutWindowDeactivated;
                this.flyoutWindow.Collapse -= this.CollapseExpansion;
                App.CurrentInstance.DestroyingControl -= this.ClosePopUp;
                this.flyoutWindow.Close -= this.ClosePopUp;

                this.flyoutWindow.Dispose();

                // Sends the log values appended while the flyout was open.
                Logging.Current.SeaportFlush();

                // Notifies listeners which button's flyout closed before the flyout manager
                // releases it.
                ToolbarEvents.Instance.FireChildChannelFlyoutClosed(this.buttonConfig.Id);

                FlyoutMgr.CloseOpenedFlyout();
            }
        }

        private void OnFlyoutWindowDeactivated(object src, EventArgs e)
        {
            this.ClosePopUp();
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by GetLocationWeather. The configured URL template
        /// has its [wea_locations], [degree_type] and [current_culture] placeholders replaced. A
        /// download request is then queued that calls OnWeatherLookupResponse with the UI element's
        /// dispatcher. ThreadAbortException is swallowed because threads are aborted when the host
        /// shuts down.
        /// </summary>
        private void PerformWeatherLookup(object stateInfo)
        {
            LocationWeather locationWeather = null;
            StateInfo state = (StateInfo)stateInfo;

            try
            {
                locationWeather = new LocationWeather();
                locationWeather.StateInfo = state;

                string serviceURLToLookup = SettingsConfig.Instance.WeatherSettings.WeatherData;
                serviceURLToLookup = serviceURLToLookup.Replace("[wea_locations]", state.WeatherCode);
                serviceURLToLookup = serviceURLToLookup.Replace("[degree_type]", state.DegreeType);
                serviceURLToLookup = serviceURLToLookup.Replace("[current_culture]", this.culture);

                // The LocationWeather object travels with the request, so the response handler
                // gets back the same StateInfo.
                WeatherDownloadRequest request = new WeatherDownloadRequest(locationWeather, new Uri(serviceURLToLookup), DownloadType.Timer, this.OnWeatherLookupResponse, state.UserControl.Dispatcher);

                DownloadManager.Instance.DownloadContentOnDemand(request);
            }
            catch (ThreadAbortException)
            {
                // This exception is the natural course of terminating all running threads
                // when the proxy application is closed
            }
        }

        /// <summary>
        /// ErrorEncountered starts as true and is cleared only after the response parses as XML and
        /// the UI update is queued. An empty body or an XmlException leaves it set. The finally
        /// block then removes the cached weather data and raises the same notifications as a
        /// success, so every open flyout re-renders, here without the removed data.
        /// </summary>
        private void OnWeatherLookupResponse(IDownloadRequest downloadRequest)
        {
            if (downloadRequest == null)
            {
                return;
            }

            WeatherDownloadRequest request = downloadRequest as WeatherDownloadRequest;

            if (request != null)
            {
                LocationWeather locationWeather = request.LocationWeather;

                locationWeather.ErrorEncountered = true;

                try
                {
                    if (!string.IsNullOrEmpty(request.DownloadResponse as string))
                    {
                        try
                        {
                            // Parsing both checks that the body is well-formed and normalises it;
                            // the re-serialised text is what gets stored.
                            XDocument weatherData = XDocument.Parse(request.DownloadResponse as string);
                            locationWeather.WeatherDataXmlString = weatherData.ToString();

                            Image userControl = locationWeather.StateInfo.UserControl;

                            // Storage and the completion event are handled on the dispatcher of
                            // the Image held in StateInfo, so the UI work runs on that element's
                            // thread.
                            userControl.Dispatcher.BeginInvoke(new OneArgDelegate(this.UpdateWeatherData), locationWeather);

                            locationWeather.ErrorEncountered = false;
                        }
                        catch (XmlException)
                        {
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // This exception is the natural course of terminating all running threads
                    // when the proxy application is closed
                }
                finally
                {
                    if (locationWeather.ErrorEncountered)
                    {
                        App.Storage.DeleteValue("Weather", "WeatherData", true);

                        // Notify the channel that new weather data is available
                        ToolbarEvents.Instance.FireWeatherDataUpdated();

                        // Refresh Weather Location UI
                        if (UpdateWeatherDataCompleted != null)
                        {
                            UpdateWeatherDataCompleted();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI dispatcher. It persists the downloaded XML, tells the toolbar channel new
        /// data exists, then raises the static event so each subscribed flyout re-renders from
        /// storage.
        /// </summary>
        private void UpdateWeatherData(LocationWeather state)
        {
            App.Storage.SetStringValue("Weather", "WeatherData", state.WeatherDataXmlString, true);

            // Notify the channel that new weather data is available
            ToolbarEvents.Instance.FireWeatherDataUpdated();

            // Refresh Weather Location UI
            if (UpdateWeatherDataCompleted != null)
            {
                UpdateWeatherDataCompleted();
            }
        }

        /// <summary>
        /// Both caches are cleared so GetCurrentWeatherData re-parses the XML just written to (or
        /// deleted from) storage; without this the old data would be rendered again.
        /// </summary>
        private void LocationWeatherComplete()
        {
            this.weatherDataXML = null;
            this.weatherData = null;

            this.UpdateFlyout();

            this.TrimWeatherContentAndAddTooltip();
        }

        /// <summary>
        /// Each field's full text is captured before the trimming helper shortens it. When the
        /// helper returns true, that saved text is attached as a tooltip.
        /// </summary>
        private void TrimWeatherContentAndAddTooltip()
        {
            string tooltipText = this.weatherContent.TemperatureCurrent.Text;

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.weatherContent.TemperatureCurrent, 0))
            {
                ToolbarToolTip.SetToolTip(this.weatherContent.TemperatureCurrent, tooltipText);
            }

            tooltipText = this.weatherContent.TemperatureFeelsLike.Text;

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.weatherContent.TemperatureFeelsLike, 0))
            {
                ToolbarToolTip.SetToolTip(this.weatherContent.TemperatureFeelsLike, tooltipText);
            }

            // The button is handled only once it has a laid-out width; its label gets 15 units
            // less than that width.
            if (this.weatherContent.ChangeLocation.ActualWidth > 0 && FlyoutControlUtilities.SetTextToWidth(this.weatherContent.ChangeLocationText, this.weatherContent.ChangeLocation.ActualWidth - 15))
            {
                ToolbarToolTip.SetToolTip(this.weatherContent.ChangeLocation, AppStrings.Instance.GetString("ChangeLocation"));
            }

            tooltipText = this.weatherContent.currentConditions.Text;

            // Conditions text is limited to two rows with an ellipsis.
            if (FlyoutControlUtilities.AddEllipsisMaxRows(this.weatherContent.currentConditions, 2))
            {
                ToolbarToolTip.SetToolTip(this.weatherContent.currentConditions, tooltipText);
            }

            int index = 0;
            double maxWidth = 0;
            string weatherConditions = string.Empty;

            // Walks the day controls at children 0, 3, 6, … until the index passes the child
            // count.
            while (this.weatherContent.WeatherDayForcasts.Children.Count > index * 3)
            {
                FlyoutControlWeatherDayForecast day = this.weatherContent.WeatherDayForcasts.Children[index * 3] as FlyoutControlWeatherDayForecast;

                if (day != null)
                {
                    weatherConditions = day.WeatherCondition.Text;

                    // On the first day the text is emptied briefly so ActualHeight gives one
                    // line's height. Twice that value is the limit for every day; a 16-unit line
                    // gives a 32 limit. The original text is then put back.
                    if (index == 0)
                    {
                        day.WeatherCondition.Text = string.Empty;

                        maxWidth = day.WeatherCondition.ActualHeight * 2;

                        day.WeatherCondition.Text = weatherConditions;
                    }

                    if (FlyoutControlUtilities.AddEllipsis(day.WeatherCondition, maxWidth))
                    {
                        ToolbarToolTip.SetToolTip(day.WeatherCondition, weatherConditions);
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Shows the "WeatherServiceDown" message in place of the main grid, with only the day sky
        /// visible.
        /// </summary>
        private void RenderNoDataFlyout()
        {
            this.weatherContent.NoWeatherGrid.Visibility = Visibility.Visible;
            this.weatherContent.NoWeather.Visibility = Visibility.Visible;

            this.weatherContent.NoWeather.Text = AppStrings.Instance.GetString("WeatherServiceDown");

            this.weatherContent.MainGrid.Visibility = Visibility.Collapsed;

            this.weatherContent.daySky.Visibility = Visibility.Visible;
            this.weatherContent.greySky.Visibility = Visibility.Collapsed;
            this.weatherContent.dustSky.Visibility = Visibility.Collapsed;
            this.weatherContent.nightSky.Visibility = Visibility.Collapsed;

            this.weatherContent.nightClouds.Visibility = Visibility.Collapsed;

            // In the "blackWhite" and "whiteBlack" color schemes the day clouds stay hidden, so
            // only the plain sky is shown.
            if (string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite") || string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                this.weatherContent.dayClouds.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.weatherContent.dayClouds.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Fills the current-conditions area from weatherData, which must be non-null, and chooses
        /// the sky background. It returns one concatenated string of location, "Today", conditions
        /// and temperature, which UpdateFlyout uses as part of an accessibility name.
        /// </summary>
        private string RenderCurrentForecast()
        {
            this.weatherContent.NoWeatherGrid.Visibility = Visibility.Collapsed;
            this.weatherContent.NoWeather.Visibility = Visibility.Collapsed;
            this.weatherContent.MainGrid.Visibility = Visibility.Visible;

            // Read from settings on every render, so a unit changed elsewhere is picked up.
            this.userDegreeType = WeatherUtility.GetUserDegreeType();

            if (this.weatherData.CurrentTemperature != double.MinValue)
            {
                // Example: a source value in one unit is converted to the user's unit, and then
                // the "°" sign and the unit suffix are appended.
                this.weatherContent.TemperatureCurrent.Text = WeatherUtility.ConvertTemperature(this.weatherData.CurrentTemperature, this.weatherData.DegreeType, this.userDegreeType).ToString(CultureInfo.InvariantCulture) + "°" + this.userDegreeType;
            }
            else
            {
                this.weatherContent.TemperatureCurrent.Text = AppStrings.Instance.GetString("NotAvailable");
            }

            if (this.weatherData.FeelsLikeTemperature != double.MinValue)
            {
                this.weatherContent.TemperatureFeelsLike.Text = WeatherUtility.ConvertTemperature(this.weatherData.FeelsLikeTemperature, this.weatherData.DegreeType, this.userDegreeType) + "°" + this.userDegreeType;
            }
            else
            {
                this.weatherContent.TemperatureFeelsLike.Text = AppStrings.Instance.GetString("NotAvailable");
            }

            this.weatherContent.currentConditions.Text = this.weatherData.SkyText;
            this.weatherContent.Location.Text = this.weatherData.WeatherLocation;

            AutomationProperties.SetName(this.weatherContent.ChangeLocation, AppStrings.Instance.GetString("ChangeLocation"));

            string time = string.Empty;

            // GetCurrentWeatherData leaves ObservationTime at its default, DateTime.MinValue, when
            // parsing fails, so an unparsable time shows as "NotAvailable".
            if (this.weatherData.ObservationTime == DateTime.MinValue)
            {
                time = AppStrings.Instance.GetString("NotAvailable");
            }
            else
            {
                time = this.weatherData.ObservationTime.ToString(App.ResourceMgr.CurrentCulture.DateTimeFormat.ShortTimePattern, App.ResourceMgr.CurrentCulture);
            }

            string observationTimeLabel = AppStrings.Instance.GetString("ObsTimePrefix") + " " + time;

            // The visible text adds the attribution on a second line, while the automation name
            // gets only the label and time.
            this.weatherContent.ObservationTime.Text = observationTimeLabel + ".\r\n" + this.weatherData.Attribution;
            AutomationProperties.SetName(this.weatherContent.ObservationTime, observationTimeLabel);

            this.weatherContent.currentSunMoon.Source = App.ResourceMgr.GetLocalImageFile("Images/" + this.weatherData.SunMoonImage);
            this.weatherContent.currentWeather.Source = App.ResourceMgr.GetLocalImageFile("Images/" + this.weatherData.WeatherImage);
            // The sun/moon icon's horizontal scale comes straight from the data's SunMoonRotation
            // value.
            this.weatherContent.CurrentSumMoonIconRotation.ScaleX = this.weatherData.SunMoonRotation;

            Color skyColor = Colors.Black;

            bool singleColor = false;

            // In "blackWhite" the sky brushes become white and in "whiteBlack" they become black.
            // In these modes the sky panels' visibility is left unchanged, and useNightColors is
            // not updated.
            if (string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                singleColor = true;
                skyColor = Colors.White;
            }
            else if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                singleColor = true;
            }

            if (singleColor)
            {
                // The brushes come from the content's resource dictionary, so recoloring them
                // changes every element that uses them.
                LinearGradientBrush daySkyBackgroundBrush = this.weatherContent.Resources["daySkyBackground"] as LinearGradientBrush;
                ObsidianUtils.SetLinearColorBrush(daySkyBackgroundBrush, skyColor);

                LinearGradientBrush dustSkyBackgroundBrush = this.weatherContent.Resources["dustSkyBackground"] as LinearGradientBrush;
                ObsidianUtils.SetLinearColorBrush(dustSkyBackgroundBrush, skyColor);

                LinearGradientBrush greySkyBackgroundBrush = this.weatherContent.Resources["greySkyBackground"] as LinearGradientBrush;
                ObsidianUtils.SetLinearColorBrush(greySkyBackgroundBrush, skyColor);

                SolidColorBrush nightSkyBackgroundBrush = this.weatherContent.Resources["nightSkyBackground"] as SolidColorBrush;
                nightSkyBackgroundBrush.Color = skyColor;
            }
            else
            {
                if (this.weatherData.ShowStarSky)
                {
                    this.weatherContent.starSky.Visibility = Visibility.Visible;
                }
                else
                {
                    this.weatherContent.starSky.Visibility = Visibility.Collapsed;
                }

                // All skies are hidden first, so exactly one is visible afterwards when SkyImage
                // is one of the four known names. Any other name leaves every sky hidden.
                this.weatherContent.daySky.Visibility = Visibility.Collapsed;
                this.weatherContent.greySky.Visibility = Visibility.Collapsed;
                this.weatherContent.dustSky.Visibility = Visibility.Collapsed;
                this.weatherContent.nightSky.Visibility = Visibility.Collapsed;

                this.weatherContent.dayClouds.Visibility = Visibility.Visible;
                this.weatherContent.nightClouds.Visibility = Visibility.Collapsed;

                this.useNightColors = false;

                switch (this.weatherData.SkyImage)
                {
                    case "Sky_Day_Blue":
                        this.weatherContent.daySky.Visibility = Visibility.Visible;
                        break;
                    case "Sky_Day_Grey":
                        this.weatherContent.greySky.Visibility = Visibility.Visible;
                        break;
                    case "Sky_Day_Dust":
                        this.weatherContent.dustSky.Visibility = Visibility.Visible;
                        break;
                    case "Sky_Night":
                        this.weatherContent.nightSky.Visibility = Visibility.Visible;
                        this.weatherContent.dayClouds.Visibility = Visibility.Collapsed;
                        this.weatherContent.nightClouds.Visibility = Visibility.Visible;
                        this.useNightColors = true;
                        break;
                    default:
                        break;
                }
            }

            string today = AppStrings.Instance.GetString("Today");

            // The whole current-conditions control is read aloud as one comma-separated sentence
            // made of the values just set.
            AutomationProperties.SetName(this.weatherContent, today + "," + this.weatherContent.currentConditions.Text + "," + this.weatherContent.TemperatureCurrent.Text + ", " + this.weatherContent.FeelsLike.Text + this.weatherContent.TemperatureFeelsLike.Text + "," + this.weatherContent.ObservationTime.Text);

            return this.weatherContent.Location.Text + today + this.weatherContent.currentConditions.Text + this.weatherContent.TemperatureCurrent.Text;
        }

        /// <summary>
        /// The settings pane is created once and then reused. Each opening restores its tab stops,
        /// widens the flyout from 580 to 780 and expands the window. Previous locations are loaded
        /// only when no configured location list exists or the list is empty.
        /// </summary>
        private void OpenSettings()
        {
            if (this.settingsControl == null)
            {
                this.settingsControl = new SettingsFlyoutControlWeather(this);
                this.flyoutWindow.WindowExpansionContent.Content = this.settingsControl;
            }

            this.settingsControl.AddTabStops();

            FlyoutMgr.ResizeOpenedFlyout(780, 290);
            this.flyoutWindow.ExpandWindow();

            if (SettingsConfig.Instance.WeatherSettings.LocationList == null || SettingsConfig.Instance.WeatherSettings.LocationList.Count == 0)
            {
                this.settingsControl.GetPreviousLocations();
            }
        }

        /// <summary>
        /// Loads data first. RenderCurrentForecast then runs before RenderFiveDayForecast because
        /// it sets useNightColors. The two returned strings are joined into the location link's
        /// accessibility name.
        /// </summary>
        private void UpdateFlyout()
        {
            this.GetCurrentWeatherData();

            if (this.weatherData != null)
            {
                string currentResult = this.RenderCurrentForecast();

                string fiveDayResult = this.RenderFiveDayForecast();

                AutomationProperties.SetName(this.weatherContent.LocationText, currentResult + fiveDayResult);
            }
            else
            {
                this.RenderNoDataFlyout();
            }
        }

        /// <summary>
        /// Fills the day controls from every "forecast" element, in document order. The n-th
        /// forecast goes to child n * 3, and forecasts without a matching child are skipped. The
        /// return value concatenates, for each filled day, the lowercased day name and the high and
        /// low temperatures with labels, each followed by a comma.
        /// </summary>
        private string RenderFiveDayForecast()
        {
            // Generate a list of XElements based on XML
            IEnumerable<XElement> forecasts = from forecast in this.weatherDataXML.Descendants("forecast")
                                              select forecast;

            int index = 0;
            double temperatureData;
            bool doItCentrally = false;
            string forecastDayNamesForAccessibility = string.Empty;

            // The forecast values are converted from this unit, which is read from the weather
            // element and may differ from the user's unit.
            string degreeType = this.weatherDataXML.Element("weatherdata").Element("weather").Attribute("degreetype").Value;

            // Enumerate each of the data in the list and put the data into the day forecast.
            foreach (var forecast in forecasts)
            {
                FlyoutControlWeatherDayForecast flyoutControlWeatherDayForecast = null;

                if (this.weatherContent.WeatherDayForcasts.Children.Count > index * 3)
                {
                    flyoutControlWeatherDayForecast = this.weatherContent.WeatherDayForcasts.Children[index * 3] as FlyoutControlWeatherDayForecast;
                    // Only the first two day controls stay in the keyboard tab order.
                    if (index > 1 && flyoutControlWeatherDayForecast != null)
                    {
                        flyoutControlWeatherDayForecast.IsTabStop = false;
                    }
                }

                // These brushes are application-wide resources, so assigning their Color recolors
                // every element that uses them, not just this day.
                SolidColorBrush flyoutControlWeatherDayTextColor = (SolidColorBrush)App.Resources["flyoutControlWeatherDayTextColor"];
                SolidColorBrush flyoutControlWeatherDaySubTextColor = (SolidColorBrush)App.Resources["flyoutControlWeatherDaySubTextColor"];
                SolidColorBrush flyoutControlWeatherDayConditionsTextColor = (SolidColorBrush)App.Resources["flyoutControlWeatherDayConditionsTextColor"];

                SolidColorBrush flyoutControlWeatherNightTextColor = (SolidColorBrush)App.Resources["flyoutControlWeatherNightTextColor"];
                SolidColorBrush flyoutControlWeatherNightSubTextColor = (SolidColorBrush)App.Resources["flyoutControlWeatherNightSubTextColor"];
                SolidColorBrush flyoutControlWeatherNightConditionsTextColor = (SolidColorBrush)App.Resources["flyoutControlWeatherNightConditionsTextColor"];

                SolidColorBrush flyoutControlWeatherDayNightTextColor = (SolidColorBrush)App.Resources["flyoutControlWeatherDayNightTextColor"];
                SolidColorBrush flyoutControlWeatherDayNightSubTextColor = (SolidColorBrush)App.Resources["flyoutControlWeatherDayNightSubTextColor"];
                SolidColorBrush flyoutControlWeatherDayNightConditionsTextColor = (SolidColorBrush)App.Resources["flyoutControlWeatherDayNightConditionsTextColor"];

                // In the two high-contrast schemes all day, night and mixed text brushes are
                // forced to one color. doItCentrally then stops the per-day panel and brush
                // switching below.
                if (string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
                {
                    SolidColorBrush flyoutControlWeatherLoTextColor = App.Resources["flyoutControlWeatherLoTextColor"] as SolidColorBrush;

                    flyoutControlWeatherLoTextColor.Color = Colors.Black;

                    flyoutControlWeatherDayTextColor.Color = Colors.Black;
                    flyoutControlWeatherDaySubTextColor.Color = Colors.Black;
                    flyoutControlWeatherDayConditionsTextColor.Color = Colors.Black;
                    flyoutControlWeatherNightTextColor.Color = Colors.Black;
                    flyoutControlWeatherNightSubTextColor.Color = Colors.Black;
                    flyoutControlWeatherNightConditionsTextColor.Color = Colors.Black;
                    flyoutControlWeatherDayNightTextColor.Color = Colors.Black;
                    flyoutControlWeatherDayNightSubTextColor.Color = Colors.Black;
                    flyoutControlWeatherDayNightConditionsTextColor.Color = Colors.Black;

                    doItCentrally = true;
                }
                else if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
                {
                    SolidColorBrush flyoutControlWeatherLoTextColor = App.Resources["flyoutControlWeatherLoTextColor"] as SolidColorBrush;

                    flyoutControlWeatherLoTextColor.Color = Colors.White;

                    flyoutControlWeatherDayTextColor.Color = Colors.White;
                    flyoutControlWeatherDaySubTextColor.Color = Colors.White;
                    flyoutControlWeatherDayConditionsTextColor.Color = Colors.White;
                    flyoutControlWeatherNightTextColor.Color = Colors.White;
                    flyoutControlWeatherNightSubTextColor.Color = Colors.White;
                    flyoutControlWeatherNightConditionsTextColor.Color = Colors.White;
                    flyoutControlWeatherDayNightTextColor.Color = Colors.White;
                    flyoutControlWeatherDayNightSubTextColor.Color = Colors.White;
                    flyoutControlWeatherDayNightConditionsTextColor.Color = Colors.White;

                    doItCentrally = true;
                }

                if (flyoutControlWeatherDayForecast != null)
                {
                    AutomationProperties.SetAutomationId(flyoutControlWeatherDayForecast, "Flyout-Weather-DayForecast-" + index.ToString(CultureInfo.InvariantCulture));

                    // The mixed day/night brushes copy either the night or the day palette, and
                    // the matching panel is shown, depending on the sky chosen in
                    // RenderCurrentForecast.
                    if (!doItCentrally)
                    {
                        if (this.useNightColors)
                        {
                            flyoutControlWeatherDayForecast.nightPanel.Visibility = Visibility.Visible;
                            flyoutControlWeatherDayForecast.dayPanel.Visibility = Visibility.Collapsed;

                            flyoutControlWeatherDayNightTextColor.Color = flyoutControlWeatherNightTextColor.Color;
                            flyoutControlWeatherDayNightSubTextColor.Color = flyoutControlWeatherNightSubTextColor.Color;
                            flyoutControlWeatherDayNightConditionsTextColor.Color = flyoutControlWeatherNightConditionsTextColor.Color;
                        }
                        else
                        {
                            flyoutControlWeatherDayForecast.nightPanel.Visibility = Visibility.Collapsed;
                            flyoutControlWeatherDayForecast.dayPanel.Visibility = Visibility.Visible;

                            flyoutControlWeatherDayNightTextColor.Color = flyoutControlWeatherDayTextColor.Color;
                            flyoutControlWeatherDayNightSubTextColor.Color = flyoutControlWeatherDaySubTextColor.Color;
                            flyoutControlWeatherDayNightConditionsTextColor.Color = flyoutControlWeatherDayConditionsTextColor.Color;
                        }
                    }

                    flyoutControlWeatherDayForecast.ForecastDay.Text = forecast.Attribute("day").Value.ToUpper(App.ResourceMgr.CurrentCulture);
                    flyoutControlWeatherDayForecast.WeatherCondition.Text = forecast.Attribute("skytextday").Value;

                    // A high or low that does not parse is shown as "NotAvailable". Parsed values
                    // are converted and formatted in the resource culture, unlike the current
                    // temperature, which is formatted with the invariant culture.
                    if (!double.TryParse(forecast.Attribute("high").Value, out temperatureData))
                    {
                        temperatureData = double.MinValue;
                        flyoutControlWeatherDayForecast.TemperatureHigh.Text = AppStrings.Instance.GetString("NotAvailable");
                    }
                    else
                    {
                        flyoutControlWeatherDayForecast.TemperatureHigh.Text = WeatherUtility.ConvertTemperature(temperatureData, degreeType, this.userDegreeType).ToString(App.ResourceMgr.CurrentCulture) + "°" + this.userDegreeType;
                    }

                    if (!double.TryParse(forecast.Attribute("low").Value, out temperatureData))
                    {
                        temperatureData = double.MinValue;
                        flyoutControlWeatherDayForecast.TemperatureLow.Text = AppStrings.Instance.GetString("NotAvailable");
                    }
                    else
                    {
                        flyoutControlWeatherDayForecast.TemperatureLow.Text = WeatherUtility.ConvertTemperature(temperatureData, degreeType, this.userDegreeType).ToString(App.ResourceMgr.CurrentCulture) + "°" + this.userDegreeType;
                    }

                    int skycodeDay;
                    // An unparsable sky code falls back to 0 for choosing the images.
                    if (!int.TryParse(forecast.Attribute("skycodeday").Value, out skycodeDay))
                    {
                        skycodeDay = 0;
                    }

                    // The sun or moon icon for every day is chosen using the current clock time,
                    // not the forecast date.
                    flyoutControlWeatherDayForecast.ForecastSunMoon.Source = App.ResourceMgr.GetLocalImageFile("Images/" + WeatherUtility.GetSunMoonImage(skycodeDay, DateTime.Now));
                    flyoutControlWeatherDayForecast.ForecastWeather.Source = App.ResourceMgr.GetLocalImageFile("Images/" + WeatherUtility.GetWeatherImage(skycodeDay));

                    AutomationProperties.SetName(flyoutControlWeatherDayForecast, AppStrings.Instance.GetString("Forecast") + "," + flyoutControlWeatherDayForecast.ForecastDay.Text + "," + AppStrings.Instance.GetString("High") + "," + flyoutControlWeatherDayForecast.TemperatureHigh.Text + "," + AppStrings.Instance.GetString("Low") + "," + flyoutControlWeatherDayForecast.TemperatureLow.Text + "," + flyoutControlWeatherDayForecast.WeatherCondition.Text);

                    forecastDayNamesForAccessibility = forecastDayNamesForAccessibility + flyoutControlWeatherDayForecast.ForecastDay.Text.ToLower(App.ResourceMgr.CurrentCulture) + "," + AppStrings.Instance.GetString("High") + "," + flyoutControlWeatherDayForecast.TemperatureHigh.Text + "," + AppStrings.Instance.GetString("Low") + "," + flyoutControlWeatherDayForecast.TemperatureLow.Text + ",";
                }

                index++;
            }

            return forecastDayNamesForAccessibility;
        }

        /// <summary>
        /// Parses the stored XML only when the cache is empty, then builds weatherData from it. The
        /// flyout fields (feels-like, location code and name, sky text, attribution, observation
        /// time) are read from the weatherdata/weather/current elements. A missing element or
        /// attribute throws NullReferenceException, and an unparsable document throws XmlException.
        /// Either way weatherData becomes null, and the no-data view is shown.
        /// </summary>
        private void GetCurrentWeatherData()
        {
            try
            {
                if (this.weatherDataXML == null)
                {
                    string weatherData = App.Storage.GetStringValue("Weather", "WeatherData", true);

                    if (!string.IsNullOrEmpty(weatherData))
                    {
                        this.weatherDataXML = XDocument.Parse(weatherData);
                    }
                }

                this.weatherData = WeatherUtility.GetWeatherButtonData(this.weatherDataXML);

                if (this.weatherData != null)
                {
                    // Get additional flyout data from weather data
                    double feelsLikeTemperature;
                    // An unparsable feels-like value is stored as double.MinValue, the marker the
                    // renderers show as "NotAvailable".
                    if (!double.TryParse(this.weatherDataXML.Element("weatherdata").Element("weather").Element("current").Attribute("feelslike").Value, out feelsLikeTemperature))
                    {
                        feelsLikeTemperature = double.MinValue;
                    }

                    this.weatherData.FeelsLikeTemperature = feelsLikeTemperature;

                    this.weatherCode = this.weatherDataXML.Element("weatherdata").Element("weather").Attribute("weatherlocationcode").Value;
                    this.weatherLocation = this.weatherDataXML.Element("weatherdata").Element("weather").Attribute("weatherlocationname").Value;
                    this.weatherData.SkyText = this.weatherDataXML.Element("weatherdata").Element("weather").Element("current").Attribute("skytext").Value;
                    this.weatherData.WeatherLocation = this.weatherDataXML.Element("weatherdata").Element("weather").Attribute("weatherlocationname").Value;
                    this.weatherData.Attribution = this.weatherDataXML.Element("weatherdata").Element("weather").Attribute("attribution").Value;

                    DateTime observationTime;

                    // The result of TryParse is ignored; on failure observationTime keeps its
                    // default, DateTime.MinValue.
                    DateTime.TryParse(
                        this.weatherDataXML.Element("weatherdata").Element("weather").Element("current").Attribute("observationtime").Value, out observationTime);

                    this.weatherData.ObservationTime = observationTime;
                }
            }
            catch (ArgumentNullException)
            {
                this.weatherData = null;
            }
            catch (XmlException)
            {
                this.weatherData = null;
            }
            catch (NullReferenceException ex)
            {
                this.weatherData = null;
                // The warning is written under the "WeatherUtility.cs" source label and carries
                // the exception message.
                Tracing.Instance.LogTrace("TraceWarning", "WeatherUtility.cs", "Weather data invalid " + ex.Message);
            }
        }

        /// <summary>
        /// Captures the code, the user's current unit and an Image whose dispatcher the response is
        /// marshalled back to. The lookup itself runs on the thread pool, so this returns at once.
        /// </summary>
        private void GetLocationWeather(string weatherCode)
        {
            StateInfo state = new StateInfo();
            state.WeatherCode = weatherCode;
            state.DegreeType = WeatherUtility.GetUserDegreeType();
            state.UserControl = this.weatherContent.starSky;

            ThreadPool.QueueUserWorkItem(this.PerformWeatherLookup, state);
        }

        /// <summary>
        /// Always opens the settings pane; unlike the footer button it does not toggle it closed.
        /// </summary>
        private void ChangeLocation(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend("el", "chl", App.ResourceMgr, App.AppVersion);
            this.OpenSettings();
        }

        /// <summary>
        /// Runs during construction. Icon and title both point at the configured home page and
        /// share one click handler. Title trimming waits for the title's Loaded event, when its
        /// layout width is known.
        /// </summary>
        private void PopulateHeader()
        {
            ToolbarToolTip.SetToolTip(this.flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));

            this.flyoutContent.TitleContainerControl.Title.Loaded += this.Title_Loaded;

            this.flyoutContent.TitleContainerControl.IconLink = new Uri(SettingsConfig.Instance.WeatherSettings.Home);
            this.flyoutContent.TitleContainerControl.IconImage = App.ResourceMgr.GetImageFile("Images/" + SettingsConfig.Instance.WeatherSettings.Logo);
            this.flyoutContent.TitleContainerControl.IconClick += this.HeaderTitleClick;

            this.flyoutContent.TitleContainerControl.TitleLink = new Uri(SettingsConfig.Instance.WeatherSettings.Home);
            this.flyoutContent.TitleContainerControl.TitleText = SettingsConfig.Instance.WeatherSettings.FlyoutHeader;
            this.flyoutContent.TitleContainerControl.TitleClick += this.HeaderTitleClick;

            // The collapse button reuses the close button's tooltip string as its automation name.
            AutomationProperties.SetName(this.flyoutWindow.CollapseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
            AutomationProperties.SetName(this.flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
            AutomationProperties.SetName(this.flyoutContent.TitleContainerControl, this.flyoutContent.TitleContainerControl.TitleText);
            AutomationProperties.SetName(this.flyoutContent.TitleContainerControl.Icon, this.flyoutContent.TitleContainerControl.TitleText);
        }

        private void Title_Loaded(object sender, RoutedEventArgs e)
        {
            if (FlyoutControlUtilities.SetTextToWidthInParent(this.flyoutContent.TitleContainerControl.Title, 0))
            {
                ToolbarToolTip.SetToolTip(this.flyoutContent.TitleContainerControl.Title, SettingsConfig.Instance.WeatherSettings.FlyoutHeader);
            }
        }

        /// <summary>
        /// Runs on the dispatcher after construction. The labels are set and the flyout rendered
        /// before the content is placed into the window. The click, mouse and tooltip wiring
        /// follows, and the loading animation stops last, once the content is in place.
        /// </summary>
        private void PopulateContent()
        {
            this.weatherContent.ChangeLocationText.Text = AppStrings.Instance.GetString("ChangeLocation");
            this.weatherContent.FeelsLike.Text = AppStrings.Instance.GetString("FeelsLike");

            this.weatherContent.ChangeLocation.Click += this.ChangeLocation;

            this.UpdateFlyout();

            this.flyoutContent.FlyoutContentControl.Content = this.weatherContent;

            this.weatherContent.tenDayForecastRegion1.Click += this.TenDayForecastRegion_Click;
            this.weatherContent.tenDayForecastRegion2.Click += this.TenDayForecastRegion_Click;
            this.weatherContent.tenDayForecastRegion3.Click += this.TenDayForecastRegion_Click;
            this.weatherContent.tenDayForecastRegion4.Click += this.TenDayForecastRegion_Click;
            this.weatherContent.tenDayForecastRegion5.Click += this.TenDayForecastRegion_Click;
            this.weatherContent.todaysWeatherRegion.Click += this.TodaysWeatherRegion_Click;

            // When the location link loads it takes keyboard focus.
            this.weatherContent.LocationText.Loaded += this.LocationText_Loaded;
            this.weatherContent.LocationText.Click += this.LocationText_Click;

            // Clicking the conditions text opens the same link as the today region.
            this.weatherContent.currentConditions.MouseLeftButtonUp += this.TodaysWeatherRegion_Click;

            ToolbarToolTip.SetToolTip(this.weatherContent.tenDayForecastRegion1, AppStrings.Instance.GetString("WeatherExtendedForecast"));
            ToolbarToolTip.SetToolTip(this.weatherContent.tenDayForecastRegion2, AppStrings.Instance.GetString("WeatherExtendedForecast"));
            ToolbarToolTip.SetToolTip(this.weatherContent.tenDayForecastRegion3, AppStrings.Instance.GetString("WeatherExtendedForecast"));
            ToolbarToolTip.SetToolTip(this.weatherContent.tenDayForecastRegion4, AppStrings.Instance.GetString("WeatherExtendedForecast"));
            ToolbarToolTip.SetToolTip(this.weatherContent.tenDayForecastRegion5, AppStrings.Instance.GetString("WeatherExtendedForecast"));
            ToolbarToolTip.SetToolTip(this.weatherContent.Location, AppStrings.Instance.GetString("WeatherForecast"));
            ToolbarToolTip.SetToolTip(this.weatherContent.todaysWeatherRegion, AppStrings.Instance.GetString("WeatherHourlyForecast"));

            this.flyoutWindow.LoadingAnimaion.StopAnimation();
        }

        private void LocationText_Loaded(object sender, RoutedEventArgs e)
        {
            this.weatherContent.LocationText.Focus();
        }

        /// <summary>
        /// Builds the footer with the settings button tagged with this button's id; it is assigned
        /// only here, so ClosePopUp checks it for null.
        /// </summary>
        private void PopulateFooter()
        {
            this.footer = new OptionsContainer();
            this.footer.SettingsButtonId = this.buttonConfig.Id;
            this.footer.SettingsButtonIsEnabled = true;
            this.footer.SettingsButtonClick += this.FooterSettingsButtonClick;
            this.footer.SettingsButtonText = AppStrings.Instance.GetString("FlyoutSettingsButton");

            this.flyoutContent.OptionsContainerControl.Content = this.footer;

            AutomationProperties.SetName(this.footer.SettingsButton, AppStrings.Instance.GetString("FlyoutSettingsButton"));
        }

        /// <summary>
        /// Toggles the settings pane: collapse it when expanded, otherwise open it.
        /// </summary>
        private void FooterSettingsButtonClick(OptionsContainer sender)
        {
            if (this.flyoutWindow.IsExpanded)
            {
                this.CollapseExpansion();
            }
            else
            {
                this.OpenSettings();
            }
        }

        /// <summary>
        /// Shrinks the flyout back to 580 wide after collapsing, the reverse of OpenSettings. It
        /// also takes the pane's controls out of the tab order.
        /// </summary>
        private void CollapseExpansion()
        {
            this.flyoutWindow.CollapseWindow();
            this.settingsControl.RemoveTabStops();
            FlyoutMgr.ResizeOpenedFlyout(580, 290);
        }

        /// <summary>
        /// The click handlers below share one pattern: log an event label, build a link from the
        /// loaded location code and name, navigate, and close the flyout.
        /// </summary>
        private void TodaysWeatherRegion_Click(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend("el", "tod", App.ResourceMgr, App.AppVersion);
            string link = SettingsConfig.Instance.WeatherSettings.GetCurrentWeatherLink(this.weatherCode, this.weatherLocation);
            ObsidianHelper.Navigate(link);

            this.ClosePopUp();
        }

        private void LocationText_Click(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend("el", "sum", App.ResourceMgr, App.AppVersion);
            string link = SettingsConfig.Instance.WeatherSettings.GetSummaryWeatherLink(this.weatherCode, this.weatherLocation);
            ObsidianHelper.Navigate(link);

            this.ClosePopUp();
        }

        private void TenDayForecastRegion_Click(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend("el", "ten", App.ResourceMgr, App.AppVersion);
            string link = SettingsConfig.Instance.WeatherSettings.GetExtendedWeatherLink(this.weatherCode, this.weatherLocation);
            ObsidianHelper.Navigate(link);

            this.ClosePopUp();
        }

        /// <summary>
        /// Carries one lookup from the background request to the UI update: the request's
        /// StateInfo, the re-serialised XML, and whether the attempt failed.
        /// </summary>
        internal class LocationWeather
        {
            private bool errorEncountered;
            private string weatherDataXmlString;
            private StateInfo stateInfo;

            public bool ErrorEncountered
            {
                get
                {
                    return this.errorEncountered;
                }

                set
                {
                    this.errorEncountered = value;
                }
            }

            public string WeatherDataXmlString
            {
                get
                {
                    return this.weatherDataXmlString;
                }

                set
                {
                    this.weatherDataXmlString = value;
                }
            }

            internal StateInfo StateInfo
            {
                get
                {
                    return this.stateInfo;
                }

                set
                {
                    this.stateInfo = value;
                }
            }
        }

        /// <summary>
        /// Inputs captured when a lookup is queued. UserControl is used only for its Dispatcher, to
        /// get results back onto the UI thread.
        /// </summary>
        internal class StateInfo
        {
            private string weatherCode;
            private string degreeType;
            private Image userControl;

            internal string WeatherCode
            {
                get
                {
                    return this.weatherCode;
                }

                set
                {
                    this.weatherCode = value;
                }
            }

            internal string DegreeType
            {
                get
                {
                    return this.degreeType;
                }

                set
                {
                    this.degreeType = value;
                }
            }

            internal Image UserControl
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
        /// Typed one-argument delegate so UpdateWeatherData can be queued with
        /// Dispatcher.BeginInvoke together with its LocationWeather argument.
        /// </summary>
        private delegate void OneArgDelegate(LocationWeather arg);
    }
}
