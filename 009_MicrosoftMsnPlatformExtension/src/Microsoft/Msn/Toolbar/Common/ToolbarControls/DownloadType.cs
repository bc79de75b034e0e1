namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// What a download is for. Text, Ordinary, Message, Other and Timer downloads deliver a
    /// string; Binary, Image, Resource and DOWNLOAD_APP_MANAGER downloads deliver a Stream.
    /// </summary>
    public enum DownloadType
    {
        Text,
        Binary,
        Image,
        Resource,
        DOWNLOAD_APP_MANAGER,
        Ordinary,
        Message,
        Other,
        Timer
    }
}
