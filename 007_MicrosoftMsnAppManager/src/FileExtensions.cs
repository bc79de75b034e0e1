namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// File extensions of the installed application files.
    /// </summary>
    internal static class FileExtensions
    {
        internal const string Xap = ".xap";
    }
}
