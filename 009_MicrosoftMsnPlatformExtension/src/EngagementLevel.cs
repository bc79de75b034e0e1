namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// How far a user has engaged with a feature. The integer value is what gets stored, so
    /// existing values must not be renumbered.
    /// </summary>
    public enum EngagementLevel
    {
        Exposed = 0,
        Discovery = 1,
        Discovered = Discovery,
        Used = 2,
        Engaged = 3,
        buttonEngaged = 4
    }
}
