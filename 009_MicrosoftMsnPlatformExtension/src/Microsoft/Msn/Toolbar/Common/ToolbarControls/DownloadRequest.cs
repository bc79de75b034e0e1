namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows.Threading;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// One download for the DownloadManager: the address, what it is for, the callback that
    /// receives the result and the dispatcher that callback runs on.
    /// </summary>
    public class DownloadRequest : IDownloadRequest
    {
        private int completed;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadRequest"/> class that may be served
        /// from a cache.
        /// </summary>
        /// <param name="uri">address to download</param>
        /// <param name="downloadType">what the download is for</param>
        /// <param name="callback">called once when the download has finished</param>
        /// <param name="dispatcher">dispatcher the callback runs on; null for the default</param>
        /// <param name="etwTrace">trace of the download, or null</param>
        public DownloadRequest(Uri uri, DownloadType downloadType, DownloadResponseProcessingDelegate callback, Dispatcher dispatcher, EtwTrace etwTrace)
            : this(uri, downloadType, callback, dispatcher, true, etwTrace, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadRequest"/> class.
        /// </summary>
        /// <param name="uri">address to download</param>
        /// <param name="downloadType">what the download is for</param>
        /// <param name="callback">called once when the download has finished</param>
        /// <param name="dispatcher">dispatcher the callback runs on; null for the default</param>
        /// <param name="useCache">false to get a fresh copy past any cache</param>
        /// <param name="etwTrace">trace of the download, or null</param>
        public DownloadRequest(Uri uri, DownloadType downloadType, DownloadResponseProcessingDelegate callback, Dispatcher dispatcher, bool useCache, EtwTrace etwTrace)
            : this(uri, downloadType, callback, dispatcher, useCache, etwTrace, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadRequest"/> class that reports its
        /// progress.
        /// </summary>
        /// <param name="uri">address to download</param>
        /// <param name="downloadType">what the download is for</param>
        /// <param name="callback">called once when the download has finished</param>
        /// <param name="dispatcher">dispatcher the callbacks run on; null for the default</param>
        /// <param name="useCache">false to get a fresh copy past any cache</param>
        /// <param name="etwTrace">trace of the download, or null</param>
        /// <param name="progressCallback">called while data arrives, or null</param>
        public DownloadRequest(Uri uri, DownloadType downloadType, DownloadResponseProcessingDelegate callback, Dispatcher dispatcher, bool useCache, EtwTrace etwTrace, DownloadProgressDelegate progressCallback)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            this.Uri = uri;
            this.DownloadType = downloadType;
            this.Callback = callback;
            this.Dispatcher = dispatcher;
            this.UseCache = useCache;
            this.EtwTrace = etwTrace;
            this.ProgressCallback = progressCallback;
            this.Timeout = -1;
        }

        /// <summary>
        /// Gets the address that was asked for.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Gets what the download is for.
        /// </summary>
        public DownloadType DownloadType { get; private set; }

        /// <summary>
        /// Gets the response: a string for text downloads, a Stream for binary ones, and null
        /// when the download failed or was cancelled.
        /// </summary>
        public object DownloadResponse { get; internal set; }

        /// <summary>
        /// Gets the trace of the download.
        /// </summary>
        public EtwTrace EtwTrace { get; private set; }

        /// <summary>
        /// Gets or sets the time in milliseconds after which the download fails; -1 for none.
        /// </summary>
        public int Timeout { get; set; }

        internal DownloadResponseProcessingDelegate Callback { get; private set; }

        internal DownloadProgressDelegate ProgressCallback { get; private set; }

        internal Dispatcher Dispatcher { get; private set; }

        internal bool UseCache { get; private set; }

        /// <summary>
        /// Gets or sets the synchronization context of the thread that handed the request over.
        /// </summary>
        internal SynchronizationContext CallerContext { get; set; }

        /// <summary>
        /// Gets or sets the timer that cancels the download when its Timeout has passed.
        /// </summary>
        internal Timer TimeoutTimer { get; set; }

        /// <summary>
        /// Marks the request completed; true only for the first call, so a request completes once.
        /// </summary>
        internal bool MarkCompleted()
        {
            return Interlocked.Exchange(ref this.completed, 1) == 0;
        }

        /// <summary>
        /// Releases a Stream response.
        /// </summary>
        public void Dispose()
        {
            Stream stream = this.DownloadResponse as Stream;
            if (stream != null)
            {
                stream.Dispose();
            }

            GC.SuppressFinalize(this);
        }
    }
}
