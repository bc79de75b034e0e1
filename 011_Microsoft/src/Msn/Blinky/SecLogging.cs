namespace Microsoft.Msn.Blinky
{
    /// <summary>
    /// Members are used by name and value as they stand.
    /// </summary>
    public enum SecLogging
    {
        Pp = 0,
        Pf = 1,
        Ps = 2,

        /// <summary>
        /// The names the features are created with; aliases, so the logs keep the short codes.
        /// </summary>
        PopupBlocker = Pp,
        PhishingFilter = Pf,
        KnownPhishingSite = Ps,
    }
}
