namespace Microsoft.Msn.Msntb.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using Microsoft.Msn.Msntb.Config;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// WeatherRefreshTask keeps the weather data updated.
    /// </summary>
    public class WeatherRefreshTask : ITask
    {
        /// <summary>
        /// Timer used to refresh the weather data content.
        /// </summary>
        private Timer refreshTimer;

        /// <summary>
        /// Indicates whether a weather data update is in progress.
        /// </summary>
        private bool isUpdateInProgress = false;

        /// <summary>
        /// Object that keeps track of performance related information about weather button updates.
        /// </summary>
        private EtwTrace trace = null;

        /// <summary>
        /// boolean value to indicate if the weather button is enabled
        /// </summary>
        private bool isWeatherEnabled = true;

        /// <summary>
        /// Stores the buttonID for the weather button.
        /// </summary>
        private string buttonID = string.Empty;

        /// <summary>
        /// Initializes a new instance of the WeatherRefreshTask class.
        /// </summary>
        public WeatherRefreshTask()
        {
            // Created with both due time and period infinite, so the timer stays idle until Start
            // or an event calls StartRefreshTimer.
            this.refreshTimer = new Timer(new TimerCallback(this.OnRefreshTimerTick), null, Timeout.Infinite, Timeout.Infinite);
            ToolbarEvents.Instance.StopContentDownload += this.OnStopContentDownload;
            ToolbarEvents.Instance.StartContentDownload += this.OnStartContentDownload;
            ToolbarEvents.Instance.ButtonCustomizationComplete += this.OnButtonCustomizationComplete;
            this.buttonID = SettingsConfig.GetButtonID(ButtonConfigType.Weather);
            // Read once here; afterwards it changes only in OnButtonCustomizationComplete.
            this.isWeatherEnabled = ObsidianUtils.IsButtonEnabled(this.buttonID, App.Storage);
        }

        /// <summary>
        /// Initializes the task
        /// </summary>
        public void Initialize()
        {
           
        }

        /// <summary>
        /// Starts the WeatherRefreshTask to update the weather data content.
        /// </summary>
        public void Start()
        {
            string prevRefreshTimeStr = App.Storage.GetStringValue("Weather", "NextWeatherRefreshTime", true);
            DateTime prevRefreshTime;
            int initialInterval = 0;

            if (DateTime.TryParse(prevRefreshTimeStr, out prevRefreshTime))
            {
                // A saved time already in the past gives a negative difference, which is clamped
                // to 0 so the timer fires at once; no saved or unparsable time also means an
                // immediate refresh. Example: saved time 90 seconds ahead gives about 90000 ms.
                initialInterval = Math.Max((int)prevRefreshTime.Subtract(DateTime.Now).TotalMilliseconds,0);
            }

            this.StartRefreshTimer(initialInterval);
        }

        /// <summary>
        /// Stops the WeatherRefreshTask from updating the weather data content.
        /// </summary>
        public void Stop()
        {
            this.StopRefreshTimer();
            if (this.refreshTimer != null)
            {
                this.refreshTimer.Dispose();
                this.refreshTimer = null;
            }
            // Handlers are removed so the event source no longer holds this task or calls a
            // disposed timer.
            ToolbarEvents.Instance.ButtonCustomizationComplete -= this.OnButtonCustomizationComplete;
            ToolbarEvents.Instance.StopContentDownload -= this.OnStopContentDownload;
            ToolbarEvents.Instance.StartContentDownload -= this.OnStartContentDownload;
        }

        /// <summary>
        /// Gets reverse ip service url from the settings
        /// </summary>
        /// <returns>reverse ip service url</returns>
        private static Uri GetReverseIpUri()
        {
            string reverseIpUrlStr = "http://reverseip.example/GCSStub.aspx?mn=GetList&marketDefaults=en-us&property=HP&service=weather&src=msntoolbar";

            // A non-empty ReverseIp setting replaces the built-in URL; an invalid URL makes the
            // Uri constructor throw.
            if (!string.IsNullOrEmpty(SettingsConfig.Instance.WeatherSettings.ReverseIp))
            {
                reverseIpUrlStr = SettingsConfig.Instance.WeatherSettings.ReverseIp;
            }

            Uri reverseIpUri = new Uri(reverseIpUrlStr);

            return reverseIpUri;
        }

        /// <summary>
        /// Gets one item from a reverse IP response.
        /// </summary>
        /// <param name="revIpDom">contains the reverse IP response document.</param>
        /// <returns>contains the XElement type item read from the reverse IP response.</returns>
        private static XElement GetRevIpResponseItem(XDocument revIpDom)
        {
            XElement element = null;

            try
            {
                if (null != revIpDom)
                {
                    // Only the first "item" element anywhere in the document is used; no match or
                    // a parse error returns null.
                    IEnumerable<XElement> items = from item in revIpDom.Descendants("item") select item;

                    if (null != items)
                    {
                        List<XElement> lstItems = items.ToList();

                        if (null != lstItems && (lstItems.Count > 0))
                        {
                            element = lstItems[0];
                        }
                    }
                }
            }
            catch
            {
            }

            return element;
        }

        /// <summary>
        /// Retrieves the status element value of a reverse IP response.
        /// </summary>
        /// <param name="revIpDom">contains the reverse ip response dom.</param>
        /// <returns>contains the satus attribute value.</returns>
        private static string GetReverseIpResponseStatus(XDocument revIpDom)
        {
            string result = string.Empty;

            try
            {
                if (null != revIpDom)
                {
                    // Reads the type attribute of the first "status" element; returns an empty
                    // string when either is missing so callers can call Equals without a null
                    // check.
                    IEnumerable<XElement> items = from item in revIpDom.Descendants("status") select item;

                    if (null != items)
                    {
                        List<XElement> lstItems = items.ToList();

                        if (null != lstItems && (lstItems.Count > 0))
                        {
                            XElement status = lstItems[0];
                            if (null != status)
                            {
                                XAttribute type = status.Attribute("type");
                                if (null != type)
                                {
                                    result = type.Value;
                                }
                            }
                        }
                    }
                }
            }
            catch
            { 
            }

            return result;
        }

        /// <summary>
        /// If the weather data update is successful, then it reads the refresh interval from the settings.
        /// Else it read the failure refresh interval value form the settings.
        /// </summary>
        /// <param name="isSuccess">indicates whether the weather data update was successful or not.</param>
        /// <returns>contains the weather data update interval value in milliseconds.</returns>
        private static int GetRefreshIntervalFromSettings(bool isSuccess)
        {
            int refreshInterval;

            if (isSuccess)
            {
                refreshInterval = SettingsConfig.Instance.WeatherSettings.RefreshInterval;
            }
            else
            {
                refreshInterval = SettingsConfig.Instance.WeatherSettings.FailureRefreshInterval;
            }

            return refreshInterval;
        }

        /// <summary>
        /// Determines if the given string a valid weather response.
        /// </summary>
        /// <param name="weatherResponse">contains the weather response xml.</param>
        /// <returns>A value indicating whether the string is a valid weather response or not.</returns>
        private static bool IsValidWeatherResponse(string weatherResponse)
        {
            bool result = false;

            try
            {
                if (!string.IsNullOrEmpty(weatherResponse))
                {
                    // A response counts as valid only if it parses as XML; its content is not
                    // checked.
                    XDocument weatherDom = XDocument.Parse(weatherResponse);
                    if (null != weatherDom && null != weatherDom.Document)
                    {
                        result = true;
                    }
                }
            }
            catch
            { 
            }

            return result;
        }

        /// <summary>
        /// Retrieves the degree type from the registry, if available.
        /// If not it trys to retrieve the type from the v3.0 settings. 
        /// If neither has a valid degree type then it reads the degree type from the settings and uses that.
        /// </summary>
        /// <returns>contains the degree type.</returns>
        private static string GetDegreeType()
        {
            // Default used when no source yields "F" or "C", including when reading storage
            // throws.
            string degType = "F";
            try
            {
                string storedDegType = App.Storage.GetStringValue("Weather", "Degree", true);
                if (!IsValidDegType(storedDegType))
                {
                    storedDegType = App.SystemInformation.ReadAppIsolated("Degree");
                    if (!IsValidDegType(storedDegType))
                    {
                        storedDegType = GetDegreeTypeFromSettings();
                        if (IsValidDegType(storedDegType))
                        {
                            degType = storedDegType;
                        }
                    }
                    else
                    {
                        degType = storedDegType;
                    }
                    // Whatever was chosen from the fallbacks, or "F" if none was valid, is written
                    // back so later calls read it directly from storage.
                    App.Storage.SetStringValue("Weather", "Degree", degType, true);
                }
                else
                {
                    degType = storedDegType;
                }
            }
            catch 
            {
            }

            return degType;
        }

        /// <summary>
        /// Determines if the given string is a valid degree type.
        /// </summary>
        /// <param name="degType">contains the degree type to determine its validity.</param>
        /// <returns>A value indicating whether the degree type is valid or not.</returns>
        private static bool IsValidDegType(string degType)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(degType))
            {
                // Comparison ignores case, so "f" and "C" are accepted and returned with their
                // stored casing.
                if (degType.Equals("f", StringComparison.OrdinalIgnoreCase) ||
                    degType.Equals("c", StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets degree type from the settings
        /// </summary>
        /// <returns>degree type</returns>
        private static string GetDegreeTypeFromSettings()
        {
            string degreeType = string.Empty;
            switch (SettingsConfig.Instance.WeatherSettings.DefaultDegType)
            {
                case DegreeType.Fahrenheit:
                    degreeType ="F";
                    break;
                case DegreeType.Celsius:
                    degreeType = "C";
                    break;
                // Any other DegreeType value leaves an empty string, which IsValidDegType rejects.
                default:
                    break;
            }

            return degreeType;
        }

        /// <summary>
        /// Retrieves the weather data service url.
        /// </summary>
        /// <param name="locations">contains the location code for which the weather data is to be fetched.</param>
        /// <param name="degType">contains the degree type.</param>
        /// <param name="culture">contains the culture.</param>
        /// <returns>A Uri of the weather data service</returns>
        private static Uri GetWeatherDataServiceUri(string locations, string degType, string culture)
        {
            // With no weather data URL in the settings an empty string is returned, and the
            // built-in URL with the query appended below is used.
            string weatherUrlStr = GetWeatherDataServiceUrlFromSettings(locations,degType,culture);
           
            if (string.IsNullOrEmpty(weatherUrlStr))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("http://weather.partners.example/data.aspx?src=msntoolbar");
                sb.Append("&");
                sb.Append("wealocations=");
                sb.Append(locations);
                sb.Append("&");
                sb.Append("degreetype=");
                sb.Append(degType);
                sb.Append("&");
                sb.Append("culture=");
                sb.Append(culture);
                weatherUrlStr = sb.ToString();
            }

            Uri weatherUri = new Uri(weatherUrlStr);
            return weatherUri;
        }

        /// <summary>
        /// Gets weather data service url from the settings and replaces the tokens with valid values.
        /// </summary>
        /// <param name="locations">location code</param>
        /// <param name="degType">degree type</param>
        /// <param name="culture">culture</param>
        /// <returns>Weather data service url</returns>
        private static string GetWeatherDataServiceUrlFromSettings(string locations, string degType, string culture)
        {
            string weatherUrlStr = string.Empty;
            if (!string.IsNullOrEmpty(SettingsConfig.Instance.WeatherSettings.WeatherData))
            {
                weatherUrlStr = SettingsConfig.Instance.WeatherSettings.WeatherData;
            }

            // Tokens "[wea_locations]", "[degree_type]" and "[current_culture]" in the configured
            // URL are replaced; with no configured URL an empty string is returned. Values are
            // inserted without URL encoding.
            string configuredUrlStr = weatherUrlStr.Replace("[wea_locations]", locations).Replace("[degree_type]", degType).Replace("[current_culture]", culture);
            return configuredUrlStr;
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="message">contains the message string to be logged.</param>
        private static void Log(string message)
        { 
        }

        /// <summary>
        /// Fires at the time specified in the refresh interval, and requests for the weather data content update.
        /// </summary>
        /// <param name="stateInfo">contains a reference to the object on which this method should operate.</param>
        private void OnRefreshTimerTick(object stateInfo)
        {
            try
            {
                // The timer is stopped before updating so it cannot fire again while the downloads
                // of this update are still pending.
                this.StopRefreshTimer();

                // this will typically check to ensure that it should start updating the weather data content.
                this.UpdateWeather();
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Handles the completion of the reverse IP download.
        /// </summary>
        /// <param name="downloadRequest">contains the current download request object.</param>
        private void OnReverseIpDownload(IDownloadRequest downloadRequest)
        {    // processes the location code response.
            this.ProcessReverseIpResponse(downloadRequest);
           
        }

        /// <summary>
        /// Event handler that gets called when the weather data download request is complete.
        /// </summary>
        /// <param name="downloadRequest">contains the weather data download request having the download response.</param>
        private void OnWeatherDataDownload(IDownloadRequest downloadRequest)
        {
            WeatherRefreshTask.Log("downloading data for url " + downloadRequest.Uri);

            // process the weather data response.
            this.ProcessWeatherDataResponse(downloadRequest);
        }

        /// <summary>
        /// Stops the weather data refresh timer.
        /// </summary>
        private void StopRefreshTimer()
        {
            if (null != this.refreshTimer)
            {
                this.refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Starts the weather refresh timer.
        /// </summary>
        /// <param name="intervalInMilliseconds">contains the time interval in milliseconds.</param>
        private void StartRefreshTimer(int intervalInMilliseconds)
        {
            if (null != this.refreshTimer)
            {
                // One-shot schedule: the period is infinite and each tick stops the timer, so the
                // next run is armed only after a weather response is processed.
                this.refreshTimer.Change(intervalInMilliseconds, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Gets the location code from Reverse Ip
        /// </summary>
        /// <param name="revIpUri">Uri of the reverse Ip</param>
        private void GetLocationCodeFromRevIp(Uri revIpUri)
        {
            try
            {
                DownloadRequest downloadRequest = new DownloadRequest(
                revIpUri,
                DownloadType.Ordinary,
                new DownloadResponseProcessingDelegate(this.OnReverseIpDownload),
                App.Dispatcher,
                (EtwTrace)null);

                DownloadManager.Instance.DownloadContentOnDemand(downloadRequest);
            }
            catch 
            {
                // If the request cannot be issued no response will ever arrive, so the in-progress
                // flag is cleared here.
                this.isUpdateInProgress = false;
            }
        }

        /// <summary>
        /// Gets location code from the registry or 3.0 settings or from the settings as a fallback.
        /// </summary>
        private void GetDefaultLocationCode()
        {
            // Order of lookup: stored settings, then the older install's isolated value, then the
            // reverse IP service; only the last is asynchronous.
            string locationCode = App.Storage.GetStringValue("Weather", "Code", true);

            // if not in the registry then look in the 3.0 settings
            if (string.IsNullOrEmpty(locationCode))
            {
               Log("Location code not found in registry looking for 3.0 setting");
               locationCode = App.SystemInformation.ReadAppIsolated("Code");
            }

            // not in registry or 3.0 settings call reverseip
            if(string.IsNullOrEmpty(locationCode))
            {
               Log("Location code not found in registry or from 3.0 setting looking for reverse ip");
               // start time to track perf metric for initial creation of weather button
               this.trace = Tracing.Instance.BeginTrace("TracePerformance", "WeatherRefreshTask", "Updating data for weather button  for the first time after install");

               Uri revIpUri =  WeatherRefreshTask.GetReverseIpUri();
                this.GetLocationCodeFromRevIp(revIpUri);
                // Returns without updating; the weather request is issued from
                // ProcessReverseIpResponse when the reverse IP download completes.
                return;
            }

            this.trace = Tracing.Instance.BeginTrace("TracePerformance", "WeatherRefreshTask", "Updating data for weather button.");

            Log("location code as retrieved from the registry " + locationCode);
            this.UpdateWeatherForLocation(locationCode);
        }

        /// <summary>
        /// Updates the weather using the location code and the degree type read from the resigtry or 3.0 setting or falls back to settings.
        /// </summary>
        private void UpdateWeather()
        {
            try
            { 
                if(this.isWeatherEnabled)
                {    
                    // Set before the download chain starts; it is cleared only when the weather
                    // response is processed or a step throws, and it keeps the start and
                    // customization events from scheduling a second update.
                    this.isUpdateInProgress = true;
                    this.GetDefaultLocationCode();
                    
                }
                else
                {
                    Log("Weather button is disabled skipping an update.");
                }
            }
            catch(Exception e)
            {
                this.isUpdateInProgress = false;
                Log("Exception in UpdateWeather " + e);
            }
        }

        /// <summary>
        /// This method gets invoked when the response object is returned from the  Reverse IP service.
        /// </summary>
        /// <param name="downloadRequest">contains the weather data download request having the download response retrieved from Reverse IP.</param>
        private void ProcessReverseIpResponse(IDownloadRequest downloadRequest)
        {
            try
            {
                string locationCode = string.Empty;

                if (downloadRequest != null && downloadRequest.DownloadResponse != null)
                {
                    string responseString = downloadRequest.DownloadResponse.ToString();

                    if (!string.IsNullOrEmpty(responseString))
                    {
                        XDocument revIpDom = null;
                        try
                        {
                            revIpDom = XDocument.Parse(responseString);
                        }
                        catch
                        {
                        }

                        if (null != revIpDom)
                        {
                            string revIpResponseStatus = GetReverseIpResponseStatus(revIpDom);

                            // Only a status type of "OKAY", in any case, is accepted; an empty
                            // status from a missing element or attribute falls through to the
                            // default location.
                            if (revIpResponseStatus.Equals("OKAY", StringComparison.OrdinalIgnoreCase))
                            {
                                XElement revIpResponseItem = GetRevIpResponseItem(revIpDom);

                                if (null != revIpResponseItem)
                                {
                                    // The first item element's id attribute is taken as the
                                    // location code.
                                    XAttribute id = revIpResponseItem.Attribute("id");

                                    if (null != id)
                                    {
                                        locationCode = id.Value;
                                        Log("The location code as retrieved from reverse ip is" + locationCode);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    string uri = string.Empty;
                    if (null != downloadRequest)
                    {
                        uri = downloadRequest.Uri.ToString();
                    }
                    Log("ERROR:: Response from reverse ip service is null. The url used was " + uri);
                }

                // The settings default location is used when reverse IP gives nothing, and a fixed
                // code when that is also empty, so a location code is always stored and requested.
                if (string.IsNullOrEmpty(locationCode))
                {
                    Log("ERROR:: location code not available after doing the reverse ip.");

                    // Use the location defined in settings file, if available.
                    if (!string.IsNullOrEmpty(SettingsConfig.Instance.WeatherSettings.DefaultLocation))
                    {
                        locationCode = SettingsConfig.Instance.WeatherSettings.DefaultLocation;
                    }
                    else
                    {
                        locationCode = "wc:USNY0996";
                    }
                }

                // Saved so later updates find the code in storage and skip the reverse IP lookup.
                App.Storage.SetStringValue("Weather", "Code", locationCode, true);

                this.UpdateWeatherForLocation(locationCode);
            }
            catch
            {
                this.isUpdateInProgress = false;
            }
        }

        /// <summary>
        /// This method gets invoked when the response object is returned from the Weather Data service.
        /// </summary>
        /// <param name="downloadRequest">contains the weather data download request.</param>
        private void ProcessWeatherDataResponse(IDownloadRequest downloadRequest)
        {
            // Starts with the failure interval and switches to the normal interval only when the
            // response parses as XML, so any other outcome retries on the failure schedule.
            int refreshInterval = GetRefreshIntervalFromSettings(false);
            if ((downloadRequest != null) && (downloadRequest.DownloadResponse != null))
            {
                string weatherResponse = downloadRequest.DownloadResponse.ToString();

                // validating the weather response
                if (IsValidWeatherResponse(weatherResponse))
                {
                    refreshInterval = GetRefreshIntervalFromSettings(true);
                    Log("Saving the weather data into registry.");
                    // saving the xml data into registry
                    App.Storage.SetStringValue("Weather", "WeatherData", weatherResponse, true);

                    // publish an event notification about weather data being updated.
                    ToolbarEvents.Instance.FireWeatherDataUpdated();
                }
                else
                {
                    Log("ERROR::  The response received from the weather data service is not valid.");
                }
            }

            // Cleared before rescheduling so a later start or customization event can trigger a
            // new update.
            this.isUpdateInProgress = false;
            // The next refresh time is persisted so that Start after a restart waits out the
            // remaining interval instead of fetching immediately; a failed or invalid response
            // stores the failure interval.
            DateTime calculateNextRefreshTime = DateTime.Now.AddMilliseconds(refreshInterval);
            App.Storage.SetStringValue("Weather", "NextWeatherRefreshTime", calculateNextRefreshTime.ToString(), true);

            // A button hidden while the download was pending leaves the timer stopped; the next
            // refresh time is still saved above.
            if (this.isWeatherEnabled)
            { 
              Log("Starting the weather timer with an interval of " + refreshInterval.ToString(System.Globalization.CultureInfo.InvariantCulture));
             
              if (this.trace != null)
              {
                Tracing.EndTrace(this.trace);
              }
              this.StartRefreshTimer(refreshInterval);
            }
        }

        /// <summary>
        /// Calls the weather Data service to get the weather Data
        /// </summary>
        /// <param name="locCode">location code.</param>
        private void UpdateWeatherForLocation(string locCode)
        {
            // An empty location code or degree type sends no request, so nothing clears the
            // in-progress flag or reschedules the timer.
            if (!string.IsNullOrEmpty(locCode))
            {

                // get the degree type to get the weather data.
                string degType = WeatherRefreshTask.GetDegreeType();
                if (!string.IsNullOrEmpty(degType))
                {
                        // get the current culture to get the weather data.
                    string culture = App.ResourceMgr.CurrentCulture.Name;

                    Uri weatherDataUri = GetWeatherDataServiceUri(locCode, degType, culture);

                    DownloadRequest downloadRequest = new DownloadRequest(
                        weatherDataUri,
                        DownloadType.Ordinary,
                        new DownloadResponseProcessingDelegate(this.OnWeatherDataDownload),
                        App.Dispatcher,
                        false,
                        (EtwTrace)null);

                    DownloadManager.Instance.DownloadContentOnDemand(downloadRequest);
                }
            }
        }

        /// <summary>
        /// Fires when ToolbarEvents.StopContentDownload event is fired and serves to stop the weather data updates.
        /// </summary>
        private void OnStopContentDownload()
        {
            Log("OnStopContentDownload ! Stopping the weather refresh task ");
            // Only the timer is stopped; a download already in flight still completes and, if the
            // button is enabled, reschedules the timer.
            this.StopRefreshTimer();
        }

        /// <summary>
        /// Fires when ToolbarEvents.StartContentDownload event is fired and serves to start the weather data updates.
        /// </summary>
        private void OnStartContentDownload()
        {
            Log("OnStartContentDownload ! Weather refresh task.");
            // Skipped while an update is running, because its completion already reschedules the
            // timer.
            if (!this.isUpdateInProgress)
            {
               this.StartRefreshTimer(0); 
            }
        }

        /// <summary>
        /// called when the toolbar customization is completed
        /// </summary>
        private void OnButtonCustomizationComplete()
        {
            Log("OnButtonCustomizationComplete called !");
            bool showButton = ObsidianUtils.IsButtonEnabled(this.buttonID, App.Storage);
            // Acts only when the visibility changed, so repeated customizations do not restart
            // updates.
            if(this.isWeatherEnabled != showButton)
            {
                this.isWeatherEnabled = showButton;
                if(showButton) //show the weather button and start data update
                { 
                    if(!this.isUpdateInProgress)
                    {
                        Log("OnButtonCustomizationComplete  Starting weather data update");
                        this.StartRefreshTimer(0);
                    }
                }
                else //hidden weather button  then stop the data update
                {
                    Log("OnButtonCustomizationComplete  Stopping weather data update");
                    this.StopRefreshTimer();
                }
            }
        }
    }
}
