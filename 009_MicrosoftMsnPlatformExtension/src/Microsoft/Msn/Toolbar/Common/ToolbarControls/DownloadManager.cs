namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// Downloads content with WebClient for all components of the application. Requests given to
    /// DownloadContentOnDemand start at once; those given to DownloadContent wait in a queue until
    /// fewer than MaxClients downloads run. Each request completes exactly once, and its callback
    /// runs on the request's dispatcher, else on LocalDispatcher, else on the thread context of
    /// the caller that handed it over. A failed or cancelled download has a null DownloadResponse.
    /// </summary>
    public class DownloadManager : IDisposable
    {
        private const int DefaultMaxClients = 4;

        private static readonly object instanceLock = new object();
        private static DownloadManager instance;

        private readonly object lockObject = new object();
        private Queue<DownloadRequest> queue = new Queue<DownloadRequest>();
        private Dictionary<DownloadRequest, WebClient> running = new Dictionary<DownloadRequest, WebClient>();
        private int maxClients = DefaultMaxClients;

        private DownloadManager()
        {
        }

        /// <summary>
        /// Gets the single instance.
        /// </summary>
        public static DownloadManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new DownloadManager();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Gets or sets the dispatcher completion callbacks run on when a request names none.
        /// </summary>
        public Dispatcher LocalDispatcher { get; set; }

        /// <summary>
        /// Gets or sets how many downloads run at once before queued requests wait.
        /// </summary>
        public int MaxClients
        {
            get
            {
                return this.maxClients;
            }

            set
            {
                this.maxClients = value > 0 ? value : 1;
                this.StartQueued();
            }
        }

        /// <summary>
        /// Gets or sets the name of the query parameter added, with a unique value, to requests
        /// that must not be served from a cache; null or empty adds nothing.
        /// </summary>
        public string NoCacheParameter { get; set; }

        /// <summary>
        /// Starts a download at once.
        /// </summary>
        /// <param name="request">the request</param>
        public void DownloadContentOnDemand(DownloadRequest request)
        {
            request.CallerContext = SynchronizationContext.Current;
            this.Start(request);
        }

        /// <summary>
        /// Queues a download; it starts when fewer than MaxClients downloads run.
        /// </summary>
        /// <param name="request">the request</param>
        public void DownloadContent(DownloadRequest request)
        {
            request.CallerContext = SynchronizationContext.Current;
            lock (this.lockObject)
            {
                this.queue.Enqueue(request);
            }

            this.StartQueued();
        }

        /// <summary>
        /// Cancels a download. The request completes at once as failed, so a caller waiting for
        /// its callback is not left waiting.
        /// </summary>
        /// <param name="request">the request</param>
        public void CancelDownload(DownloadRequest request)
        {
            if (request == null)
            {
                return;
            }

            WebClient client = null;
            lock (this.lockObject)
            {
                if (this.running.TryGetValue(request, out client))
                {
                    this.running.Remove(request);
                }
                else if (this.queue.Contains(request))
                {
                    this.queue = new Queue<DownloadRequest>(this.queue.ToArray().Where(r => r != request));
                }
            }

            if (client != null)
            {
                client.CancelAsync();
            }

            this.Complete(request, null);
            this.StartQueued();
        }

        /// <summary>
        /// Cancels every download; a later Instance is a new manager.
        /// </summary>
        public void Dispose()
        {
            List<DownloadRequest> requests;
            lock (this.lockObject)
            {
                requests = new List<DownloadRequest>(this.running.Keys);
                requests.AddRange(this.queue);
                this.queue.Clear();
            }

            foreach (DownloadRequest request in requests)
            {
                this.CancelDownload(request);
            }

            lock (instanceLock)
            {
                if (instance == this)
                {
                    instance = null;
                }
            }
        }

        private static bool IsText(DownloadType downloadType)
        {
            switch (downloadType)
            {
                case DownloadType.Binary:
                case DownloadType.Image:
                case DownloadType.Resource:
                case DownloadType.DOWNLOAD_APP_MANAGER:
                    return false;
                default:
                    return true;
            }
        }

        private void StartQueued()
        {
            while (true)
            {
                DownloadRequest next = null;
                lock (this.lockObject)
                {
                    if (this.queue.Count > 0 && this.running.Count < this.maxClients)
                    {
                        next = this.queue.Dequeue();
                    }
                }

                if (next == null)
                {
                    return;
                }

                this.Start(next);
            }
        }

        private Uri GetAddress(DownloadRequest request)
        {
            string noCacheParameter = this.NoCacheParameter;
            if (request.UseCache || string.IsNullOrEmpty(noCacheParameter))
            {
                return request.Uri;
            }

            UriBuilder builder = new UriBuilder(request.Uri);
            string parameter = noCacheParameter + "=" + DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
            builder.Query = string.IsNullOrEmpty(builder.Query) ? parameter : builder.Query.Substring(1) + "&" + parameter;
            return builder.Uri;
        }

        private void Start(DownloadRequest request)
        {
            WebClient client = new WebClient();
            lock (this.lockObject)
            {
                this.running[request] = client;
            }

            if (request.ProgressCallback != null)
            {
                client.DownloadProgressChanged += (sender, e) => this.Post(request, () => request.ProgressCallback(request, e));
            }

            if (request.Timeout > 0)
            {
                request.TimeoutTimer = new Timer(state => this.CancelDownload(request), null, request.Timeout, System.Threading.Timeout.Infinite);
            }

            if (IsText(request.DownloadType))
            {
                client.DownloadStringCompleted += (sender, e) => this.Finish(request, client, e.Error == null && !e.Cancelled ? e.Result : null);
            }
            else
            {
                client.OpenReadCompleted += (sender, e) => this.Finish(request, client, e.Error == null && !e.Cancelled ? ReadAll(e.Result) : null);
            }

            Uri address = this.GetAddress(request);

            // The WebClient is started from a pool thread, which has no synchronization context,
            // so its completion also comes on a pool thread and reading the response never
            // blocks the caller's thread. The callback is then sent where the request says.
            ThreadPool.QueueUserWorkItem(state =>
            {
                lock (this.lockObject)
                {
                    if (!this.running.ContainsKey(request))
                    {
                        return;
                    }
                }

                try
                {
                    if (IsText(request.DownloadType))
                    {
                        client.DownloadStringAsync(address);
                    }
                    else
                    {
                        client.OpenReadAsync(address);
                    }
                }
                catch (Exception)
                {
                    this.Finish(request, client, null);
                }
            });
        }

        /// <summary>
        /// Reads the whole response into memory, as Silverlight buffers it before completion. A
        /// response that breaks off while being read counts as a failed download.
        /// </summary>
        private static Stream ReadAll(Stream response)
        {
            MemoryStream buffer = new MemoryStream();
            try
            {
                using (response)
                {
                    response.CopyTo(buffer);
                }
            }
            catch (Exception)
            {
                return null;
            }

            buffer.Position = 0;
            return buffer;
        }

        private void Finish(DownloadRequest request, WebClient client, object response)
        {
            lock (this.lockObject)
            {
                this.running.Remove(request);
            }

            client.Dispose();
            this.Complete(request, response);
            this.StartQueued();
        }

        private void Complete(DownloadRequest request, object response)
        {
            if (!request.MarkCompleted())
            {
                Stream stream = response as Stream;
                if (stream != null)
                {
                    stream.Dispose();
                }

                return;
            }

            if (request.TimeoutTimer != null)
            {
                request.TimeoutTimer.Dispose();
            }

            request.DownloadResponse = response;
            if (request.Callback != null)
            {
                this.Post(request, () => request.Callback(request));
            }
        }

        private void Post(DownloadRequest request, Action action)
        {
            Dispatcher dispatcher = request.Dispatcher ?? this.LocalDispatcher;
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(action);
            }
            else if (request.CallerContext != null)
            {
                request.CallerContext.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
