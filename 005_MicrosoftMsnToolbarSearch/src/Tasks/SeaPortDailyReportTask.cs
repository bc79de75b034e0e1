using System;
using System.Globalization;
using System.Windows.Threading;
using System.Windows.Browser;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.Toolbar.Search.Config;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Toolbar.Search.Tasks
{
    /// <summary>
    /// Sends the daily usage ping once per report interval and keeps the next due time in encrypted
    /// storage so the schedule survives restarts.
    /// </summary>
    [System.CLSCompliant(false)]
    public class SeaPortDailyReportTask
    {
        private DispatcherTimer timer = new DispatcherTimer();
        private long reportInterval;
        private DateTime nextReportTime;
        private Storage storage;
        private SystemInformation systemInfo;
        private bool doDailyPing;
        private bool lastPingSuccessful = true;
        
        /// <summary>
        /// Public constructor. Retrieves any settings necessary to set up the timer.
        /// </summary>
        public SeaPortDailyReportTask(Storage storage, SystemInformation systemInfo)
        {
            this.storage = storage;
            this.systemInfo = systemInfo;
            
            // The interval is in milliseconds; it is added with AddMilliseconds when the next due
            // time is set.
            this.reportInterval = SettingsConfig.Instance.SeaPortLoggingSettings.DailyReportInterval; 
        }

        /// <summary>
        /// Clean up before exiting
        /// </summary>
        internal void CleanUp()
        {
            this.StopTimer();
            // Unhooking the handler lets a later Start attach it again without firing twice.
            this.timer.Tick -= TimerTick;

            this.storage = null;
            this.systemInfo = null;
        }

        /// <summary>
        /// Begin tracking the daily report interval
        /// </summary>
        internal void Start()
        {
            this.timer.Tick += TimerTick;

            string nextReportTimeCached = this.storage.GetDecryptedStringValue(AppStrings.DailyPingStoragePath,
                AppStrings.DailyPingNextReportTimeFileName, true);

            if (!string.IsNullOrEmpty(nextReportTimeCached))
            {
                // The cached due time is published as found at load, before it may be replaced.
                this.systemInfo.WriteAppIsolated(AppStrings.DailyPingDoneOnLoad, nextReportTimeCached);
            }

            // An empty or unreadable cached value leaves nextReportTime at DateTime.MinValue,
            // which is treated as already due.
            DateTime.TryParse(nextReportTimeCached, CultureInfo.InvariantCulture, DateTimeStyles.None, out this.nextReportTime);

            DateTime current = DateTime.Now;

            if (this.nextReportTime == DateTime.MinValue || DateTime.Compare(nextReportTime, current) <= 0) // If expired
            {
                // doDailyPing starts false here, so a report due at load sends no ping and only
                // schedules the next due time.
                this.StopTimer();
                this.SendDailyReport();
            }
            else
            { 
                // Start the report timer
                this.StartTimer();
            }
        }

        private static ScriptObject GetSearchAppRemoteObject()
        {
            ScriptObject searchApp = null;

            // Search box script runs in IE's context
            try
            {
                if (PlatformApplicationBase.NativeHost != null && PlatformApplicationBase.NativeHost.ObjectDirectory != null)
                {
                    searchApp = PlatformApplicationBase.NativeHost.ObjectDirectory.FindNode("NODETYPE_SEARCHAPP", "NAMESPACE_SEARCHAPP") as ScriptObject;
                }
            }
            catch (Exception)
            {
                searchApp = null;
            }

            return searchApp;
        }

        /// <summary>
        /// Returns an empty string when the search app object is missing or the call throws; an
        /// empty result blocks the ping.
        /// </summary>
        private static string GetBrowserLanguageFromSearchApp()
        {
            string browserLanguage = string.Empty;

            // Search box script runs in IE's context
            try
            {
                ScriptObject searchApp = GetSearchAppRemoteObject();

                if (searchApp != null)
                {
                    browserLanguage = (string)searchApp.Invoke("DispInvoke0", "GetBrowserLanguage");
                    searchApp = null;
                }
            }
            catch (Exception)
            {
            }

            return browserLanguage;
        }

        /// <summary>
        /// Falls back to NeverDetected when the search app object, the call or its result is
        /// missing, or the conversion throws.
        /// </summary>
        private static int GetBRCClientStateFromSearchApp()
        {
            int brcClientState = (int)Microsoft.Msn.Toolbar.Search.FeedbackDataV3.BRCClientState.NeverDetected;

            // Search box script runs in IE's context
            try
            {
                ScriptObject searchApp = GetSearchAppRemoteObject();

                if (searchApp != null)
                {
                    object tempBRCClientState = searchApp.Invoke("DispInvoke0", "GetBingRewardsClientState");

                    if (tempBRCClientState != null)
                    {
                        brcClientState = Convert.ToInt32(tempBRCClientState, CultureInfo.InvariantCulture);
                    }

                    searchApp = null;
                }
            }
            catch (Exception)
            {
            }

            return brcClientState;
        }

        /// <summary>
        /// Helper method to start the timer
        /// </summary>
        private void StartTimer()
        {
            DateTime current = DateTime.Now;
            TimeSpan delay = this.nextReportTime.Subtract(current);

            // If the due time is still ahead the timer waits exactly the remaining time; e.g. due
            // at 10:00 and now 09:30 gives a 30 minute interval.
            if (delay.TotalSeconds > 0)
            {
                this.timer.Interval = delay;
            }
            else
            {
                // add one to interval report day for this scenario
                this.nextReportTime = current.AddMilliseconds(this.reportInterval);

                // check cached value before assign to it.
                string nextReportTimeCached = this.storage.GetDecryptedStringValue(AppStrings.DailyPingStoragePath,
                    AppStrings.DailyPingNextReportTimeFileName, true);

                // Only when nothing is cached yet is the current time stored, so a value exists
                // for the next load.
                if (string.IsNullOrEmpty(nextReportTimeCached))
                {
                    this.storage.SetEncryptedStringValue(AppStrings.DailyPingStoragePath,
                        AppStrings.DailyPingNextReportTimeFileName, current.ToString(CultureInfo.InvariantCulture),
                        true);
                }

                // The new due time is persisted only after a sent ping and only when the search
                // app object is found; otherwise storage keeps the older time and a restart treats
                // the report as due.
                if (this.lastPingSuccessful)
                {
                    bool searchAppMessageSink = false;
                    // Check the message sink to determine if the script from the firstPC-page1has loaded
                    // If its not loaded - just ignore the future event
                    // If the script is not called, the message sink returns NULL
                    // If the page the script was loaded on is unloaded, but not the application, the reference to function returns an empty script object
                    ScriptObject searchApp = GetSearchAppRemoteObject();

                    if (searchApp != null)
                    {
                        searchApp = null;
                        searchAppMessageSink = true;
                    }

                    // Sign of no fathers first run scenario
                    if (searchAppMessageSink)
                    {
                        this.storage.SetEncryptedStringValue(AppStrings.DailyPingStoragePath,
                            AppStrings.DailyPingNextReportTimeFileName, this.nextReportTime.ToString(CultureInfo.InvariantCulture),
                            true);


                    this.systemInfo.WriteAppIsolated(AppStrings.DailyPingDoneOnLoad,
                        this.nextReportTime.ToString(CultureInfo.InvariantCulture));
                    }
                }

                // set interval remaining
                System.TimeSpan diff = this.nextReportTime.Subtract(current);
                this.timer.Interval = diff;
            }
            this.timer.Start();
        }

        /// <summary>
        /// Helper method to stop the timer
        /// </summary>
        private void StopTimer()
        {
            // Unlike the analytics task, stopping does not clear doDailyPing, so once one tick has
            // occurred later reports keep it set.
            this.timer.Stop();
        }

        /// <summary>
        /// Delegate called after the daily report interval has elapsed
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            // Each tick sends at once; the interval set by StartTimer is trusted to have reached
            // the due time.
            this.StopTimer();
            this.doDailyPing = true;
            this.SendDailyReport();
        }

        /// <summary>
        /// Helper method to send daily report to SeaPort
        /// </summary>
        private void SendDailyReport()
        {
            string browserLanguage = GetBrowserLanguageFromSearchApp();
            // The client state is stored on Logging on every report, even when no ping is sent.
            Logging.Current.BRCClientState = GetBRCClientStateFromSearchApp();

            // A ping needs both a browser language from the search app and a prior timer tick;
            // otherwise the last ping is marked unsuccessful.
            if (!string.IsNullOrEmpty(browserLanguage) && this.doDailyPing)
            {
                Logging.Current.BrowserLanguage = browserLanguage;
                Logging.Current.LogDailyPing((long)SettingsConfig.Instance.SeaPortLoggingSettings.ToolbarStatusLinkId, (long)SettingsConfig.Instance.SeaPortLoggingSettings.DefaultEventId);
                this.lastPingSuccessful = true;
            }
            else
            {
                this.lastPingSuccessful = false;
            }

            // Start the report task
            this.StartTimer();
        }
    }
}
