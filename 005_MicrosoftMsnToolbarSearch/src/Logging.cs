/*
 * Singleton that sends the search task's two daily pings. Initialize builds a shared preamble. The
 * usage ping adds the browser language and rewards state to it and logs through a SeaPortLogger.
 * The Atlas ping posts the preamble alone.
 */
using System;
using System.Globalization;
using System.Net;

using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Toolbar.Search
{
    /// <summary>
    /// Sends the search task's daily pings: the usage ping to the SeaPort logger and the Atlas ping
    /// to the Atlas URL.
    /// </summary>
    public sealed class Logging
    {
        private static readonly Logging current = new Logging();

        /// <summary>
        /// Stays empty until Initialize runs, so earlier pings carry no preamble.
        /// </summary>
        private string preamble = string.Empty;

        private Logging()
        {
        }

        public static Logging Current
        {
            get { return current; }
        }

        public int BRCClientState { get; set; }

        public string BrowserLanguage { get; set; }

        public void Initialize(SystemInformation systemInfo, Version appVersion)
        {
            // With locale en-us this yields "av<version>|tmen-us|is<partner>|apsrch".
            this.preamble = string.Format(CultureInfo.InvariantCulture, "av{0}|tm{1}|is{2}|ap{3}",
                SearchAppUtils.GetToolbarVersionForSeaport(appVersion), systemInfo.Locale, SystemInformation.PartnerCode, "srch");
        }

        public void LogDailyPing(long linkId, long eventId)
        {
            using (SeaPortLogger logger = new SeaPortLogger())
            {
                // BRCClientState is written as its number, so NeverDetected gives "bs-1".
                logger.Log(linkId, eventId, string.Format(CultureInfo.InvariantCulture, "{0}|bl{1}|bs{2}", this.preamble, this.BrowserLanguage, this.BRCClientState));
            }
        }

        public void LogDailyAtlasPing(string url)
        {
            WebClient client = new WebClient();
            // The call returns before the post completes; a relative or malformed url throws here
            // instead.
            client.UploadStringAsync(new Uri(url, UriKind.Absolute), "POST", this.preamble);
        }
    }
}
