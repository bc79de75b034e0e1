namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// Element names of the test environment file.
    /// </summary>
    internal static class Constants
    {
        internal const string DisableVerify = "DisableVerify";
    }
}
