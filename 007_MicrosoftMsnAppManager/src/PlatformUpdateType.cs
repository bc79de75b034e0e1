namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// How a platform update listed in the server manifest is to be taken; the values are those
    /// the task host passes on to the toolbar for a platform update.
    /// </summary>
    internal enum PlatformUpdateType
    {
        Recommended = 1,
        Required = 2
    }
}
