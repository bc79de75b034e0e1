namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Private browsing state as the native browser reports it.
    /// </summary>
    public enum PrivateBrowsingMode
    {
        Normal = 0,
        Not_InPrivate = Normal,
        Disabled = Normal,
        InPrivate = 1,
        FirefoxPermanentPBMDetected = 2
    }
}
