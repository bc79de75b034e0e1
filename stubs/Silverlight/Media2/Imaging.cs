// Plain stand-in for the Silverlight runtime: image sources (PNG and JPEG, read as far as their pixel size).
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Resources;

namespace System.Windows.Media
{
    public abstract class ImageSource : DependencyObject
    {
        internal ImageSource()
        {
        }
    }
}

namespace System.Windows.Media.Imaging
{
    // Decoding keeps only the pixel size. As in Silverlight, only PNG and JPEG images open; anything else fails.
    public abstract class BitmapSource : ImageSource
    {
        internal BitmapSource()
        {
        }

        // Raised on the UI thread once the image opened or failed.
        internal event Action StandInSettled;

        internal int StandInPixelWidth { get; private set; }
        internal int StandInPixelHeight { get; private set; }
        internal bool StandInOpened { get; private set; }
        internal Exception StandInError { get; private set; }

        public void SetSource(Stream streamSource)
        {
            if (streamSource == null)
                throw new ArgumentNullException("streamSource");
            MemoryStream copy = new MemoryStream();
            streamSource.CopyTo(copy);
            // Unlike Silverlight, where a bitmap's pixel size is known once SetSource returns, the
            // size and outcome here are stored only when the operation Settle queues runs on the
            // UI thread.
            this.Settle(copy.ToArray(), null);
        }

        // Takes the image bytes (or the error that kept them from coming) and reports the outcome on the UI thread.
        internal void Settle(byte[] data, Exception error)
        {
            int width = 0, height = 0;
            if (error == null && !ReadSize(data, out width, out height))
                error = new InvalidOperationException("The image is not a PNG or JPEG image.");
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                this.StandInPixelWidth = width;
                this.StandInPixelHeight = height;
                this.StandInOpened = error == null;
                this.StandInError = error;
                this.OnStandInSettled();
                if (this.StandInSettled != null)
                    this.StandInSettled();
            }));
        }

        internal virtual void OnStandInSettled()
        {
        }

        private static bool ReadSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            // A PNG is recognised by its first four bytes alone; width and height are the
            // big-endian IHDR fields at bytes 16 to 23, so 00 00 01 00 at bytes 16 to 19 gives a
            // width of 256.
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return width > 0 && height > 0;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
                return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF)
                    return false;
                byte marker = d[i + 1];
                int length = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (d[i + 5] << 8) | d[i + 6];
                    width = (d[i + 7] << 8) | d[i + 8];
                    return width > 0 && height > 0;
                }
                i += 2 + length;
            }
            return false;
        }
    }

    // A relative UriSource is read from the application's resources, an absolute one downloaded (through the web
    // request creators the host registers); ImageOpened or ImageFailed follows on the UI thread.
    public sealed class BitmapImage : BitmapSource
    {
        private Uri uriSource;

        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            this.UriSource = uriSource;
        }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public Uri UriSource
        {
            get
            {
                return this.uriSource;
            }
            set
            {
                this.uriSource = value;
                if (value != null)
                    this.Load(value);
            }
        }

        internal override void OnStandInSettled()
        {
            if (this.StandInOpened)
            {
                if (this.ImageOpened != null)
                    this.ImageOpened(this, new RoutedEventArgs());
            }
            else if (this.ImageFailed != null)
            {
                this.ImageFailed(this, new ExceptionRoutedEventArgs(this.StandInError));
            }
        }

        private void Load(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                StreamResourceInfo info = Application.GetResourceStream(uri);
                if (info == null)
                {
                    this.Settle(null, new FileNotFoundException("Image resource not found: " + uri.OriginalString));
                    return;
                }
                using (Stream s = info.Stream)
                    this.SetSource(s);
                return;
            }
            ThreadPool.QueueUserWorkItem(delegate
            {
                byte[] data = null;
                Exception error = null;
                try
                {
                    using (WebResponse response = WebRequest.Create(uri).GetResponse())
                    using (Stream s = response.GetResponseStream())
                    using (MemoryStream copy = new MemoryStream())
                    {
                        s.CopyTo(copy);
                        data = copy.ToArray();
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                this.Settle(data, error);
            });
        }
    }
}
