namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Kind of Silverlight control the native host creates with CreateInstance.
    /// </summary>
    public enum InstanceType
    {
        Toolbar = 0,
        Flyout = 1
    }
}
