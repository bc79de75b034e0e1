/*
 * Downloads one link into a platform storage file and reports back through the DownloadComplete
 * event with an error flag and the caller's parameters. StartDownload builds a DownloadRequest and
 * arms a thread-pool watchdog that checks progress every two minutes and cancels the download if
 * the percentage has not changed since the previous check. OpenReadCompleted copies the response
 * into the file, verifies it unless a test flag turns that off, and raises DownloadComplete from
 * its finally block. The completion callback, the watchdog and Dispose share the downloadFinished
 * flag and the request field.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.AppManager
{
    internal class DownloadAppManager : IDisposable
    {
        internal delegate void DownloadAppManagerEventHandler(params object[] parameters);

        internal event DownloadAppManagerEventHandler DownloadComplete;

        /// <summary>
        /// Watchdog period in milliseconds: two minutes between progress checks.
        /// </summary>
        private const int DefaultCheckTime = 120000;
        /// <summary>
        /// Minus one; passed to Timer.Change, it disables the watchdog.
        /// </summary>
        private const int DownloadTimeout = -1;

        private string downloadLink;
        private string downloadLocation;
        private object[] parameters;

        /// <summary>
        /// Percentage seen at the previous watchdog check, compared with currProgressPercentage,
        /// which the progress callback keeps current.
        /// </summary>
        private int lastProgressPercentage;
        private int currProgressPercentage;
        private Timer checkProgress;
        private bool downloadFinished;
        private DownloadRequest request;

        internal DownloadAppManager(string downloadLink, string downloadLocation)
        {
            this.downloadLink = downloadLink;
            this.downloadLocation = downloadLocation;
        }

        public void Dispose()
        {
            if (this.checkProgress != null)
            {
                this.checkProgress.Dispose();
                this.checkProgress = null;
            }

            if (this.request != null)
            {
                this.downloadFinished = true;
                DownloadManager.Instance.CancelDownload(this.request);
                this.request.Dispose();
                this.request = null;
            }

            GC.SuppressFinalize(this);
        }

        internal void StartDownload(DownloadType downloadType, params object[] parameters)
        {
            this.request = new DownloadRequest(new Uri(this.downloadLink), downloadType, this.OpenReadCompleted, null, false, Tracing.Instance.BeginTrace("TracePerformance", "DownloadAppManager.cs", "Download Package"), this.OnDownloadProgress);
            // Kept and passed back unchanged as the second DownloadComplete argument.
            this.parameters = parameters;
            this.request.Timeout = DownloadTimeout;
            this.downloadFinished = false;
            // A reused instance resets its existing watchdog instead of creating a second one.
            if (this.checkProgress == null)
            {
                this.checkProgress = new Timer(this.ProgressCheck, null, DefaultCheckTime, DefaultCheckTime);
            }
            else
            {
                this.checkProgress.Change(DefaultCheckTime, DefaultCheckTime);
            }
            DownloadManager.Instance.DownloadContentOnDemand(this.request);
        }

        /// <summary>
        /// Copies the source stream to the destination stream
        /// </summary>
        /// <param name="source">source stream</param>
        /// <param name="dest">destination stream</param>
        private static void CopyStream(Stream source, PlatformStorageFileStream dest)
        {
            if (source == null || dest == null)
                throw new ArgumentException("Streams cannot be null");

            // Copies in 64 KB blocks until Read returns 0, writing only the bytes actually read.
            var buffer = new byte[65536];
            int read = 0;

            do
            {
                read = source.Read(buffer, 0, buffer.Length);
                if (read > 0)
                {
                    dest.Write(buffer, 0, read);
                }
            } while (read != 0);
        }

        /// <summary>
        /// Handles the event that occurs when the html file cab has been downloaded
        /// </summary>
        private void OpenReadCompleted(IDownloadRequest request)
        {
            bool errorOccurred = false;
            try
            {
                // Set first, and the watchdog disabled next, so that a check during the copy does
                // not cancel this request.
                this.downloadFinished = true;
                if (this.checkProgress != null)
                {
                    this.checkProgress.Change(DownloadTimeout, DownloadTimeout);
                }
                // The old file is deleted because FileMode.CreateNew fails when the file already
                // exists; CreateDirectories makes sure its folder exists.
                App.PlatformStorage.DeleteFile(this.downloadLocation);
                PlatformExtension.Utilities.CreateDirectories(this.downloadLocation, 1, 0, App.PlatformStorage);

                if (request.DownloadResponse != null)
                {
                    using (PlatformStorageFileStream outFile = App.PlatformStorage.OpenFile(this.downloadLocation, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
                    {
                        CopyStream((Stream)request.DownloadResponse, outFile);
                    }
                    if (App.TestHelper.DisableVerify == false)
                    {
                        App.AppSDK.Verify(this.downloadLocation);
                    }
                }
                else
                {
                    // A missing response is treated as a failure and reported like any other
                    // exception.
                    throw new IOException("Error downloading package at: " + request.Uri);
                }
            }
            catch (Exception ex)
            {
                Utilities.TraceException(ex);
                errorOccurred = true;
            }
            finally
            {
                if (request != null)
                {
                    request.Dispose();
                    this.request = null;
                }
                // Raised from finally, so listeners hear once per call, with errorOccurred true on
                // any failure, including a failed verification.
                this.DownloadComplete(errorOccurred, this.parameters);
            }
        }

        private void OnDownloadProgress(IDownloadRequest request, DownloadProgressChangedEventArgs e)
        {
            if (e != null)
            {
                this.currProgressPercentage = e.ProgressPercentage;
            }
        }

        private void ProgressCheck(object state)
        {
            // Cancels a download whose percentage did not move over a whole period, for example
            // 40% at one check and still 40% two minutes later; a download still at 0% after the
            // first two minutes is cancelled too, because lastProgressPercentage starts at 0.
            if (!this.downloadFinished && this.lastProgressPercentage == this.currProgressPercentage)
            {
                this.downloadFinished = true;
                DownloadManager.Instance.CancelDownload(this.request);
                this.request.Dispose();
                this.request = null;
            }
            this.lastProgressPercentage = this.currProgressPercentage;
        }
    }
}
