namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Which entries Storage.EnumKey lists under a key.
    /// </summary>
    public enum FileTypeFilter
    {
        FileOnly,
        FilesOnly = FileOnly,
        DirectoryOnly,
        FoldersOnly = DirectoryOnly,
        All
    }
}
