// Part of the plain stand-in for the native toolbar program: the network, answered from the profile and the web folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace NativeToolbar
{
    /// <summary>
    /// WebRequest.Create (and so WebClient) for http:// and https://. http://msnstorage/&lt;path&gt; reads the
    /// profile folder (GET only); any other URL reads &lt;web&gt;/&lt;host&gt;/&lt;path&gt;, and with a query string
    /// &lt;path&gt;_&lt;query&gt; with \ / : * ? " &lt; &gt; | replaced by _ (an empty path is "index"). A missing file is a
    /// failed download (WebException, 404); a POST is appended to &lt;web&gt;/post.log and answered with an empty 200.
    /// The folders are those of the host started last (one per process).
    /// </summary>
    public sealed class WebStandIn : IWebRequestCreate
    {
        private static readonly WebStandIn Creator = new WebStandIn();
        private static bool registered;
        private static volatile string profileFolder, webFolder;

        public static void Use(string profile, string web)
        {
            profileFolder = profile;
            webFolder = web;
            lock (Creator)
            {
                if (!registered)
                {
                    WebRequest.RegisterPrefix("http://", Creator);
                    WebRequest.RegisterPrefix("https://", Creator);
                    registered = true;
                }
            }
        }

        /// <summary>The file a URL is answered from.</summary>
        public static string MapUrl(Uri uri)
        {
            string path = Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');
            if (uri.Host.Equals("msnstorage", StringComparison.OrdinalIgnoreCase))
            {
                return Path.Combine(profileFolder, path);
            }
            string name = path.Length == 0 ? "index" : path;
            if (uri.Query.Length > 1)
            {
                string query = new string(uri.Query.Substring(1).Select(c => "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c).ToArray());
                name += "_" + query;
            }
            return Path.Combine(webFolder, uri.Host, name);
        }

        /// <summary>
        /// This is a plain WebRequest, so a cast of WebRequest.Create's result to HttpWebRequest
        /// fails here.
        /// </summary>
        public WebRequest Create(Uri uri) => new Request(uri);

        private sealed class Request : WebRequest
        {
            private readonly Uri uri;
            private MemoryStream body;

            public Request(Uri uri)
            {
                this.uri = uri;
            }

            public override Uri RequestUri => uri;
            public override string Method { get; set; } = "GET";
            public override WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
            public override string ContentType { get; set; }
            public override long ContentLength { get; set; }
            public override ICredentials Credentials { get; set; }
            public override bool UseDefaultCredentials { get; set; }
            public override IWebProxy Proxy { get; set; }
            /// <summary>
            /// Timeout is stored but never read, unlike HttpWebRequest, which ends an overlong
            /// request with a WebException of status Timeout.
            /// </summary>
            public override int Timeout { get; set; } = 100000;

            public override Stream GetRequestStream() => body = body ?? new MemoryStream();

            public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state) => Begin(GetRequestStream, callback, state);

            public override Stream EndGetRequestStream(IAsyncResult asyncResult) => ((Task<Stream>)asyncResult).GetAwaiter().GetResult();

            public override Task<Stream> GetRequestStreamAsync() => Task.FromResult(GetRequestStream());

            public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state) => Begin(GetResponse, callback, state);

            public override WebResponse EndGetResponse(IAsyncResult asyncResult) => ((Task<WebResponse>)asyncResult).GetAwaiter().GetResult();

            public override Task<WebResponse> GetResponseAsync() => Task.Run(GetResponse);

            public override WebResponse GetResponse()
            {
                string file = MapUrl(uri);
                bool storage = uri.Host.Equals("msnstorage", StringComparison.OrdinalIgnoreCase);
                if (Method == "POST" && !storage)
                {
                    lock (Creator)
                    {
                        Directory.CreateDirectory(webFolder);
                        string text = body == null ? string.Empty : Encoding.UTF8.GetString(body.ToArray());
                        File.AppendAllText(Path.Combine(webFolder, "post.log"), "POST " + uri + Environment.NewLine + "Content-Type: " + ContentType + Environment.NewLine + Headers + text + Environment.NewLine + Environment.NewLine);
                    }
                    return new Response(uri, new byte[0]);
                }
                if ((Method != "GET" && Method != "HEAD") || !File.Exists(file))
                {
                    // This WebException has a null Response, unlike a real HTTP 404, whose
                    // WebException.Response holds the HttpWebResponse with status NotFound.
                    throw new WebException("The remote server returned an error: (404) Not Found. (" + uri + " -> " + file + ")", null, WebExceptionStatus.ProtocolError, null);
                }
                // A HEAD gets the whole file as its body, whereas an HTTP HEAD response has no
                // body.
                return new Response(uri, File.ReadAllBytes(file));
            }

            private static IAsyncResult Begin<T>(Func<T> work, AsyncCallback callback, object state)
            {
                TaskCompletionSource<T> completion = new TaskCompletionSource<T>(state);
                Task.Run(() =>
                {
                    try
                    {
                        completion.SetResult(work());
                    }
                    catch (Exception e)
                    {
                        completion.SetException(e);
                    }
                    callback?.Invoke(completion.Task);
                });
                return completion.Task;
            }
        }

        private sealed class Response : WebResponse
        {
            private readonly Uri uri;
            private readonly byte[] data;

            public Response(Uri uri, byte[] data)
            {
                this.uri = uri;
                this.data = data;
            }

            public override long ContentLength { get => data.Length; set { } }
            /// <summary>
            /// The type is always application/octet-stream and setting it does nothing, unlike
            /// HttpWebResponse, which reports the server's Content-Type header.
            /// </summary>
            public override string ContentType { get => "application/octet-stream"; set { } }
            public override Uri ResponseUri => uri;
            public override WebHeaderCollection Headers => new WebHeaderCollection { { "Content-Length", data.Length.ToString() } };

            public override Stream GetResponseStream() => new MemoryStream(data, false);
        }
    }
}
