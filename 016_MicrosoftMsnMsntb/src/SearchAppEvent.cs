namespace Microsoft.Msn.Msntb
{
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// Events of the search component's event node.
    /// </summary>
    internal static class SearchAppEvent
    {
        /// <summary>
        /// Shows or hides the rewards button of the search box (argument: hidden).
        /// </summary>
        internal const int ToggleRewardsButton = PlatformExtensionCommon.OnRewardsButtonDisabledEventID;
    }
}
