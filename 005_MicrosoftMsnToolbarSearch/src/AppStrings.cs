/*
 * Holds the fixed names the search task works with: where its resources and primary settings file
 * are found, the event namespace, the names of its two daily report tasks, and the storage paths
 * and value names for the daily pings and the first-contact state.
 */
namespace Microsoft.Msn.Toolbar.Search
{
    /// <summary>
    /// Names the search task uses for its resources, its tasks and what it keeps in storage.
    /// </summary>
    internal static class AppStrings
    {
        internal const string EventNameSpace = "SearchTaskNamespace";
        internal const string ResourcePath = "Resources";
        internal const string ResourceAssemblyName = "SearchTask";
        internal const string PrimaryXmlFileName = "Settings/appsettings.xml";

        /// <summary>
        /// One task name for each of the two daily pings that Logging sends: the usage ping and the
        /// Atlas ping.
        /// </summary>
        internal const string SeaPortDailyReportTaskName = "SeaPortDailyReportTask";
        internal const string AtlasDailyPingTaskName = "AtlasDailyReportTask";

        internal const string DailyPingStoragePath = "DailyPing";
        internal const string DailyAtlasPingStoragePath = "DailyAtlasPing";
        internal const string DailyPingNextReportTimeFileName = "NextReportTime";
        internal const string DailyPingDoneOnLoad = "DailyPingDoneOnLoad";
        internal const string DailyAtlasPingDoneOnLoad = "DailyAtlasPingDoneOnLoad";

        internal const string FirstContactStoragePath = "FirstContact";
        internal const string FirstContactInProgress = "InProgress";
    }
}
