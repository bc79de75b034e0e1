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
    }
}
