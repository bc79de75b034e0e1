namespace Microsoft.Msn.Blinky
{
    using System;
    using System.Globalization;
    using System.Text;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// This class is a wrapper around the SeaPortLogger. The Logger exposes
    /// functions for creating the specific Signals and Events required
    /// for the FEO drilldown reports.
    /// </summary>
    public sealed class Logging
    {
        /// <summary>
        /// Click stream entry for fix
        /// </summary>
        public const string FixAction = "fx";

        /// <summary>
        /// Click stream entry for ignore
        /// </summary>
        public const string IgnoreAction = "ig";

        /// <summary>
        /// Click stream entry for remove ignore. 
        /// This stream entry appends a fix entry to the click stream
        /// </summary>
        public const string RemoveIgnoreAction = "ug";

        /// <summary>
        /// Click stream entry for More Information and (security center)
        /// </summary>
        public const string GotoAction = "gt";

        /// <summary>
        /// Click stream entry for Shield Status
        /// </summary>        
        public const string ShieldStatus = "st";

        /// <summary>
        /// Feature name reported to seaport for the security center
        /// </summary>
        public const string SecurityFeatureName = "sc";        

        /// <summary>
        /// Created eagerly; shared by every caller of Instance.
        /// </summary>
        private static Logging instance = new Logging();

        /// <summary>
        /// Set to null by Dispose and made again by Initialize; the Add and Flush methods check it to
        /// tell whether logging is active.
        /// </summary>
        private SeaPortLogger seaPortLogger;

        /// <summary>
        /// Locale string
        /// </summary>
        private string locale;

        /// <summary>
        /// Event and click stream preamble
        /// </summary>
        private string preamble;

        /// <summary>
        /// Optimize memory consumption by reusing StringBuilder object
        /// </summary>
        private StringBuilder clickStream;

        /// <summary>
        /// Optimize memory consumption by reusing StringBuilder object
        /// </summary>
        private StringBuilder eventStream;

        private WeakReference sysInfo;

        /// <summary>
        /// The event identifier
        /// </summary>
        private long eventId = 1;

        /// <summary>
        /// Prevents a default instance of the <see cref="Logging" /> class from being created
        /// </summary>
        private Logging()
        {
            // Created once here and emptied by setting Length to 0, so they are reused rather than
            // replaced.
            clickStream = new StringBuilder();
            eventStream = new StringBuilder();
            seaPortLogger = new SeaPortLogger();
        }

        /// <summary>
        /// Gets the singleton instance of the logger.
        /// </summary>
        public static Logging Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the system information object from Toolbar
        /// </summary>
        private SystemInformation SystemInformation
        {
            get
            {
                return this.sysInfo.Target as SystemInformation;
            }
        }

        /// <summary>
        /// Report the model for a given feature to seaport
        /// </summary>
        /// <param name="level">The level of engagement we need to report</param>
        public static void ReportEngagementLevel(EngagementLevel level)
        {
            SeaPortLogger.ReportFeatureEngagementLevel(SecurityFeatureName, level);
        }

        /// <summary>
        /// Report the daily ping for a feature to seaport
        /// </summary>
        /// <param name="dailyPing">The value for the daily ping</param>
        public static void ReportDailyPing(string dailyPing)
        {
            SeaPortLogger.ReportDailyPing(SecurityFeatureName, dailyPing);
        }

        /// <summary>
        /// Initializes the the logging with the given GUID
        /// </summary>
        /// <param name="componentId">The Seaport Component Identifier</param>
        /// <param name="sysInfo">System Information to be used</param>
        /// <param name="appVersion">The toolbar's version information</param>
        public void Initialize(Guid componentId, SystemInformation sysInfo, Version appVersion)
        {
            // Held weakly; if the system information object is collected, ReadLocale keeps the
            // previous locale.
            this.sysInfo = new WeakReference(sysInfo);

            // A logger dropped by Dispose is made again, so logging resumes after a UI re-init.
            if (this.seaPortLogger == null)
            {
                this.seaPortLogger = new SeaPortLogger();
            }

            this.ReadLocale();
            // Built once per Initialize, so a later ReadLocale updates the locale field but not
            // the preamble already formatted.
            this.preamble = string.Format(CultureInfo.InvariantCulture, "av{0}|tm{1}|is{2}|ap{3}", Utilities.GetToolbarVersionForSeaport(appVersion), this.locale, SystemInformation.PartnerCode, "sca");
        }

        /// <summary>
        /// Cleans up the logger
        /// </summary>
        public void Dispose()
        {
            // Safe to call twice; the null check turns the second call into a no-op.
            if (this.seaPortLogger != null)
            {
                this.seaPortLogger.Dispose();
                this.seaPortLogger = null;
            }
        }

        /// <summary>
        /// This is to read the updated locale
        /// </summary>
        public void ReadLocale()
        {
            if (this.SystemInformation != null)
            {
                this.locale = this.SystemInformation.Locale;
            }
        }

        /// <summary>
        /// Appends the browser version to the event stream
        /// </summary>
        public void AppendBrowserVersion()
        {
            WebBrowser browser = PlatformApplicationBase.StateManager.ActiveSession.Browser;

            if (browser != null)
            {
                WebBrowserType type = browser.GetBrowserType();
                string version = "|bv";

                string versionNumber = browser.GetBrowserVersion();
                int majorVersion = 0, minorVersion = 0;

                // When the version string cannot be parsed nothing is appended, not even the
                // marker.
                if (WebBrowser.TryParseVersionString(versionNumber, out majorVersion, out minorVersion))
                {
                    // Other browser types still append the bare "|bv" marker with no version.
                    if (type == WebBrowserType.IE)
                    {
                        // Example: IE with major 9 and minor 0 appends "|bvI9.0".
                        version += "I" + majorVersion.ToString(CultureInfo.InvariantCulture) +
                            "." + minorVersion.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (type == WebBrowserType.FireFox)
                    {
                        version += "F" + majorVersion.ToString(CultureInfo.InvariantCulture) +
                            "." + minorVersion.ToString(CultureInfo.InvariantCulture);
                    }

                    this.eventStream.Append(version);
                }
            }
        }

        /// <summary>
        /// Adds a signal corresponding to a mouse click on the UI
        /// </summary>
        /// <param name="mainAction">The name of the action performed</param>
        /// <param name="name">String that corresponds to the item clicked</param>
        public void AddElement(string mainAction, string name)
        {
            // After Dispose the logger is null, so clicks and events are dropped rather than
            // buffered.
            if (this.seaPortLogger != null)
            {
                // Each click is stored as "|" + action + name, e.g. "|fx" + name for a fix.
                this.clickStream.Append(string.Format(CultureInfo.InvariantCulture, "|{0}{1}", mainAction, name));
            }
        }

        /// <summary>
        /// Adds a new event for a state change log
        /// </summary>
        /// <param name="mainAction">The name of the action performed</param>
        /// <param name="name">String that corresponds to the new state.</param>
        public void AddEvent(string mainAction, string name)
        {
            if (this.seaPortLogger != null)
            {
                this.eventStream.Append(string.Format(CultureInfo.InvariantCulture, "|{0}{1}", mainAction, name));
            }
        }

        /// <summary>
        /// Flush and clear all the entries in the current click stream
        /// </summary>
        public void FlushClickStream()
        {
            if (this.seaPortLogger != null)
            {
                // The click stream is sent with the preamble and the "btsca" marker, then emptied;
                // nothing is sent or cleared once the logger is disposed.
                this.seaPortLogger.Log(this.eventId, this.preamble + @"|btsca" + this.clickStream.ToString());
                this.clickStream.Length = 0;  // Faster than clickstream = new stringbuilder()
            }
        }

        /// <summary>
        /// Returns a string from the logged stream. Assumes that the click stream is empty.
        /// </summary>
        /// <returns>String corresponding to the stream.</returns>
        public string StringFromStream()
        {
            // Reads and clears the event stream in one call, so each event appended is returned
            // once only.
            string result = this.preamble + this.eventStream.ToString();
            this.eventStream.Length = 0;    // Faster than eventStream = new stringbuilder()
            return result;
        }
    }
}
