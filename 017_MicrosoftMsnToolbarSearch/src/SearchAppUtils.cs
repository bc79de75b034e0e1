/*
 * Helpers for the search app that build a fixed-width version string, flag first contact in
 * storage and raise an event about it, and track the daily ping. The ping methods share state in
 * two places: a "Done" marker or due time read from and written to app-isolated system
 * information, and the next report time written to encrypted storage. Most methods return false or
 * do nothing when given null inputs instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Toolbar.Search
{ 
    [System.CLSCompliant(false)]
    public static class SearchAppUtils
    {
        /// <summary>
        /// Pads each component to a fixed width and joins them with no separator, so 6.3.2345.7
        /// gives "0603234507". Padding only sets a minimum width, so a component wider than its
        /// field, such as minor 123, makes the string longer.
        /// </summary>
        public static string GetToolbarVersionForSeaport(Version version)
        {
            StringBuilder versionStr = new StringBuilder();
            versionStr.Append(version.Major.ToString("D2", CultureInfo.InvariantCulture));
            versionStr.Append(version.Minor.ToString("D2", CultureInfo.InvariantCulture));
            versionStr.Append(version.Build.ToString("D4", CultureInfo.InvariantCulture));
            versionStr.Append(version.Revision.ToString("D2", CultureInfo.InvariantCulture));
            return versionStr.ToString();
        }

        /// <summary>
        /// Storage is checked before anything is written. The flag is persisted first and then
        /// broadcast, so listeners see a value that is already saved.
        /// </summary>
        public static void SetFirstContactInProgress(bool isInProgress, string globalId, Storage storage)
        {
            ArgumentChecker.CheckNull(storage, "storage");

            storage.SetBooleanValue(AppStrings.FirstContactStoragePath, AppStrings.FirstContactInProgress, isInProgress, true);
            // The node name ends with globalId, so only listeners on the node for that id get the
            // event; a null id simply adds nothing to the name.
            Broadcaster eventBroadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster(string.Concat("SearchAppEventNode", globalId), "SearchAppEventNamespace", 104);
            eventBroadcaster.RaiseEvent(104, new object[] { isInProgress });
            eventBroadcaster = null;
        }

        /// <summary>
        /// Returns true only when the stored value is a date at or before now, or text that is
        /// neither empty nor "Done" and fails to parse; an empty value, "Done" or a null systemInfo
        /// gives false.
        /// </summary>
        public static bool DailyPingRequired(SystemInformation systemInfo, string dailyPingDoneOnLoad)
        {
            bool dailyPingRequired = false;
            if (systemInfo != null)
            {
                string dailyPingDoneWithLoad = systemInfo.ReadAppIsolated(dailyPingDoneOnLoad);

                // The stored value holds the time at which the next daily ping is due.
                if(!string.IsNullOrEmpty(dailyPingDoneWithLoad) && "Done" != dailyPingDoneWithLoad)
                {
                    DateTime nextDailyPingTime;
                    // The parse result is ignored, because a failed parse leaves MinValue, which
                    // the next check treats as due.
                    DateTime.TryParse(dailyPingDoneWithLoad, CultureInfo.InvariantCulture, DateTimeStyles.None, out nextDailyPingTime);
                    
                    DateTime now = DateTime.Now;

                    if ((DateTime.MinValue == nextDailyPingTime) || (DateTime.Compare(nextDailyPingTime, now) <= 0))
                    {
                        dailyPingRequired = true;
                    }
                }
            }

            return dailyPingRequired;
        }

        /// <summary>
        /// Writes the "Done" marker and stores the next due time, now plus the interval in
        /// milliseconds, as invariant-culture text. With a one-day interval of 86400000 ms, the
        /// next time is the same moment tomorrow.
        /// </summary>
        public static void SetDailyPingDoneOnLoad(Storage storage, SystemInformation systemInfo, long dailyReportInterval)
        {
            if (systemInfo != null && storage != null)
            {
                systemInfo.WriteAppIsolated(AppStrings.DailyPingDoneOnLoad, "Done");

                string nextDailyPingTime = DateTime.Now.AddMilliseconds(dailyReportInterval).ToString(CultureInfo.InvariantCulture);
                storage.SetEncryptedStringValue(AppStrings.DailyPingStoragePath, AppStrings.DailyPingNextReportTimeFileName, nextDailyPingTime, true);
            }
        }

        /// <summary>
        /// Works the same way as SetDailyPingDoneOnLoad but uses the Atlas marker and storage path.
        /// </summary>
        public static void SetDailyAtlasPingDoneOnLoad(Storage storage, SystemInformation systemInfo, long dailyReportInterval)
        {
            if (systemInfo != null && storage != null)
            {
                systemInfo.WriteAppIsolated(AppStrings.DailyAtlasPingDoneOnLoad, "Done");

                string nextDailyPingTime = DateTime.Now.AddMilliseconds(dailyReportInterval).ToString(CultureInfo.InvariantCulture);
                storage.SetEncryptedStringValue(AppStrings.DailyAtlasPingStoragePath, AppStrings.DailyPingNextReportTimeFileName, nextDailyPingTime, true);
            }
        }

        /// <summary>
        /// Returns true when the marker is empty or "Done"; any other stored text, or a null
        /// systemInfo, gives false.
        /// </summary>
        public static bool GetDailyPingDoneOnLoad(SystemInformation systemInfo)
        {
            bool dailyPingRequired = false;
            if (systemInfo != null)
            {
                string dailyPingDoneWithLoad = systemInfo.ReadAppIsolated(AppStrings.DailyPingDoneOnLoad);

                if (string.IsNullOrEmpty(dailyPingDoneWithLoad) || "Done" == dailyPingDoneWithLoad)
                {
                    dailyPingRequired = true;
                }
            }

            return dailyPingRequired;
        }
    }
}
