namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    using System.Net;

    /// <summary>
    /// Called once when a download has completed, failed or been cancelled.
    /// </summary>
    /// <param name="request">the finished request</param>
    public delegate void DownloadResponseProcessingDelegate(IDownloadRequest request);

    /// <summary>
    /// Called while a download is receiving data.
    /// </summary>
    /// <param name="request">the request</param>
    /// <param name="e">progress of the download</param>
    public delegate void DownloadProgressDelegate(IDownloadRequest request, DownloadProgressChangedEventArgs e);
}
