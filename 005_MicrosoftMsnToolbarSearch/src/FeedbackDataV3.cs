namespace Microsoft.Msn.Toolbar.Search
{
    /// <summary>
    /// Values reported in the daily usage ping.
    /// </summary>
    public static class FeedbackDataV3
    {
        /// <summary>
        /// The rewards client state; the search app reports the others as numbers.
        /// </summary>
        public enum BRCClientState
        {
            NeverDetected = -1
        }
    }
}
