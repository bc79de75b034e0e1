namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    using System;

    /// <summary>
    /// A download handed to the DownloadManager, as its completion callback sees it.
    /// </summary>
    public interface IDownloadRequest : IDisposable
    {
        /// <summary>
        /// Gets the address that was asked for.
        /// </summary>
        Uri Uri { get; }

        /// <summary>
        /// Gets what the download is for.
        /// </summary>
        DownloadType DownloadType { get; }

        /// <summary>
        /// Gets the response: a string for text downloads, a Stream for binary ones, and null
        /// when the download failed or was cancelled.
        /// </summary>
        object DownloadResponse { get; }
    }
}
