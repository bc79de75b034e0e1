/*
 * Drives the background update cycle of the toolbar's applications with a single DispatcherTimer
 * whose Tick runs CheckForUpdates. A first run writes client entries from the server manifest
 * embedded in the assembly and finishes at once. Other runs download the manifest cab through
 * DownloadAppManager, whose DownloadComplete event calls UpdateProcess, which extracts the cab and
 * hands this instance to an UpdateManager. FinishUpdate and the error paths call CleanUp, which
 * deletes the working folders and clears the pass flags, and then RescheduleUpdate, which sets the
 * next timer interval. The updateInProgress, timerCreated and deleteFolder flags are shared across
 * these steps and keep a new pass from starting while one runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.AppManager.Client;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// Class that handles the update process that should happen when the 
    /// toolbar is started.
    /// </summary>
    public partial class AppManager : IDisposable
    {
        /// <summary>
        /// Visible to the Toolbar. Used to save last update time on shutdown
        /// </summary>
        internal const string UpdateInterval = "UpdateInterval";
        /// <summary>
        /// Storage key under which the UpdateInterval value is kept; RescheduleUpdate writes the
        /// first-run interval there as invariant-culture ticks and consumes it once on a later
        /// platform launch.
        /// </summary>
        internal const string Updates = "Updates";

        private const int FirstRunError = -1;
        private const string AppsPath = "Apps";
        private const string CabsPath = "Cabs";
        /// <summary>
        /// A count of minutes: the first-run retry delay, and also the shortest delay allowed on a
        /// platform launch.
        /// </summary>
        private const int FirstRunOneMinRetry = 5;
        private const int DefaultFirstRunCFU = 30;
        /// <summary>
        /// Lower bound for the stored UpdateInterval value in RescheduleUpdate, where it is
        /// compared directly against a tick count.
        /// </summary>
        private const int DefaultWait = 5;
        /// <summary>
        /// Base of the error backoff in CalculateNextUpdateOnError, in minutes, doubled for each
        /// recorded failure.
        /// </summary>
        private const int DefaultFirstWait = 30;
        /// <summary>
        /// Relative to AppDataPath, so the cab lands at AppManager\Manifest\AppMgr_Manifest.cab;
        /// CleanUp removes the Manifest folder again.
        /// </summary>
        private const string CabDownloadPath = "Manifest\\AppMgr_Manifest.cab";
        private const string CabDirectoryPath = "Manifest";
        private const string AppDataPath = "AppManager\\";
        private const string ServerManifestName = "SM.xml";

        /// <summary>
        /// Ticks on the dispatcher of the creating thread and calls CheckForUpdates; it is stopped
        /// at the start of every check, and only RescheduleUpdate starts it again.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Guard so that RescheduleUpdate arms the timer once per pass; CheckForUpdates clears it
        /// when a new pass begins.
        /// </summary>
        private bool timerCreated = false;
        private UpdateManager updateManager;
        /// <summary>
        /// Set while a pass runs so that a tick arriving meanwhile does nothing; CleanUp clears it.
        /// </summary>
        private bool updateInProgress = false;
        /// <summary>
        /// True from the start of a pass until CleanUp, or until FinishUpdate hands installation to
        /// UpdateApplications; Dispose uses it to clean up after an interrupted pass.
        /// </summary>
        private bool deleteFolder = false;
        /// <summary>
        /// Persisted update record (last successful update time, failure count and finished flag),
        /// saved through WriteContents.
        /// </summary>
        private Update update = null;
        private Broadcaster reloadManifestEvent;
        private DownloadAppManager downloadManager;
        /// <summary>
        /// Serves both as the normal spacing between successful updates and as the upper cap on any
        /// interval.
        /// </summary>
        private TimeSpan fullDay = new TimeSpan(24, 0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="AppManager"/> class.
        /// </summary>
        public AppManager()
        {
            this.update = new Update();
            // The tick handler is wired once here; the timer stays idle until RescheduleUpdate
            // sets an interval and starts it.
            this.timer.Tick += CheckForUpdates;
        }

        internal bool UpdateInProgress
        {
            set { this.updateInProgress = value; }
        }

        internal Update Update
        {
            get { return this.update; }
        }

        internal bool FirstRun
        {
            get;
            set;
        }

        internal Broadcaster ReloadManifestEvent
        {
            get { return this.reloadManifestEvent; }
        }

        /// <summary>
        /// Handles necessary cleanup.
        /// </summary>
        public void Dispose()
        {
            if (this.updateManager != null)
            {
                this.updateManager.Dispose();
                this.updateManager = null;
            }
            if (this.downloadManager != null)
            {
                this.downloadManager.Dispose();
                this.downloadManager = null;
            }
            if (this.reloadManifestEvent != null)
            {
                this.reloadManifestEvent.Dispose();
                this.reloadManifestEvent = null;
            }
            // A pass was interrupted, so its working folders are removed and the Updates folder is
            // deleted as well; that folder is removed only here.
            if (this.deleteFolder)
            {
                // In case we are stopped // disposed when update and reloadApps is happening
                this.CleanUp(false);
                Utilities.DeleteDirectory("Updates\\"); // User update folder, cleanup only during dispose
            }
            this.timer.Stop();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Visible to the Toolbar to disable an app if the app fails to start
        /// </summary>
        internal static void Disable(string appName)
        {
            EnableDisableApp(appName, false);
        }

        /// <summary>
        /// Checks for updates now.
        /// </summary>
        internal void CheckForUpdates(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from firing again during the pass; if the pass is
            // skipped because one is already running, the timer stays stopped.
            this.timer.Stop();
            try
            {
                if (!this.updateInProgress)
                {
                    this.updateInProgress = true;
                    // Marks the working folders as needing removal in case Dispose runs before
                    // CleanUp.
                    this.deleteFolder = true;
                    Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "CFU Locale:" + App.SysInfo.Locale);
                    Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "CFU Brand:" + App.SysInfo.Brand);
                    Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "CFU Distributor:" + App.SysInfo.Distributor);
                    // Lets the RescheduleUpdate at the end of this pass arm the timer again.
                    this.timerCreated = false;
                    // With updates disabled by the test helper, the pass ends here with
                    // updateInProgress still set and no timer armed.
                    if (App.TestHelper.DisableUpdate == false)
                    {
                        if (this.FirstRun)
                        {
                            // A first run skips the download: client entries come from the
                            // manifest embedded in the assembly, and FinishUpdate follows
                            // synchronously.
                            UpdateClientXmlForFirstRun();
                            this.FinishUpdate();
                        }
                        else
                        {
                            LogClientInfo.PostClientRequest();
                            // Returns once the download has started; the pass continues in
                            // UpdateProcess when DownloadComplete is raised.
                            this.DownloadServerManifest();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.TraceException(ex);
                // Any exception, such as a duplicate app name in the embedded manifest or a
                // missing UpdateLink that makes the Uri constructor throw, ends the pass and
                // schedules a backoff retry.
                this.CleanUp(true);
                this.RescheduleUpdate(true, true, false, false, this.FirstRun);
            }
        }

        /// <summary>
        /// Method is used to reschedule the Update of the Toolbar
        /// </summary>
        /// 
        /// <param name="updateAttempted">specifies if Update was attempted</param>
        /// <param name="updateFailed">Specifies if the Update failed</param>
        /// <param name="platformLaunch">Specifies if the update was called on platform launch</param>
        /// <param name="forceImmediate">Specifies whether a forced immediate update is requested</param>
        /// <param name="firstRun">Specifies whether this is a first run update or not</param>
        internal void RescheduleUpdate(bool updateAttempted, bool updateFailed, bool platformLaunch, bool forceImmediate, bool firstRun)
        {
            // Only the first call after CheckForUpdates clears timerCreated takes effect; later
            // calls in the same pass return without touching the timer.
            if (this.timerCreated) return;
            this.timerCreated = true;

            TimeSpan interval;
            // Cases are tried in order: forced, failure backoff, first-run retry, then the time
            // left in the 24-hour cycle.
            if (forceImmediate)
            {

                interval = new TimeSpan(0, 0, 0);
            }
            else if (updateFailed)
            {
                interval = CalculateNextUpdateOnError();
                // Incremented after the interval is computed, so the first failure waits 30
                // minutes and the next one 60.
                this.update.FailedUpdates++;
            }
            else if (firstRun)
            {
                interval = new TimeSpan(0, FirstRunOneMinRetry, 0);
            }
            else
            {
                // Example: a last success 20 hours ago gives 4 hours; one 30 hours ago gives zero,
                // so the check runs at once.
                TimeSpan delta = DateTime.Now - this.update.LastSuccUpdate;
                if (delta > fullDay)
                {
                    interval = new TimeSpan(0, 0, 0);
                }
                else
                {
                    interval = fullDay - delta;
                }
            }

            if (platformLaunch)
            {
                // On a platform launch, an interval that is neither forced nor first-run is raised
                // to at least five minutes; a remaining 2 minutes becomes 5.
                if (!forceImmediate && !firstRun && interval.TotalMinutes < FirstRunOneMinRetry)
                {
                    interval = new TimeSpan(0, FirstRunOneMinRetry, 0);
                }
            }

            // Caps the failure backoff and every other case at 24 hours.
            if (interval > fullDay)
            {
                interval = fullDay;
            }

            string update = App.StorageObject.GetStringValue(Updates, UpdateInterval, true);
            long time;
            // A missing or non-numeric stored value is ignored.
            if (long.TryParse(update, out time))
            {
                // On a later launch, a stored first-run interval shorter than the computed one
                // replaces it once and is then deleted, so it is never applied twice.
                if (platformLaunch && !firstRun && time < interval.Ticks && time >= DefaultWait)
                {
                    interval = new TimeSpan(time);
                    App.StorageObject.DeleteValue(Updates, UpdateInterval, true);
                }
            }

            // CheckForFirstRun passes forceImmediate, so the value stored from that call is 0,
            // which the check above later rejects as below DefaultWait.
            if (firstRun)
            {
                App.StorageObject.SetStringValue(Updates, UpdateInterval, interval.Ticks.ToString(CultureInfo.InvariantCulture), true);
            }

            // Persists the failure count and the rest of the record before the timer is armed.
            this.update.WriteContents();

            this.timer.Interval = interval;
            this.timer.Start();
            Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Reschedule Update Interval: " + interval.Hours + ":" + interval.Minutes + ":" + interval.Seconds);
        }

        /// <summary>
        /// Checks if the IE is running for the a fresh installation
        /// </summary>
        internal bool CheckForFirstRun()
        {
            Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "In CheckForFirstRun method");
            // Reads the client manifest from platform storage; FirstRun becomes true only when it
            // holds an enabled entry named FirstRun, and otherwise nothing is scheduled here.
            using (PlatformStorageFileStream stream = Utilities.GetClientStream(App.PlatformStorage))
            {
                Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Open client stream successfully");
                Dictionary<string, ClientData> parsedData = new Dictionary<string, ClientData>();
                Utilities.ParseClientManifest(parsedData, stream);
                Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Parsed Client Manifest successfully");

                if (parsedData.ContainsKey("FirstRun"))
                {
                    ClientData data = parsedData["FirstRun"];
                    if (data.Enabled)
                    {
                        this.FirstRun = true;
                        Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "First Run is enabled...");

                        // Register the reload manifest event
                        this.reloadManifestEvent = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster("AppManagerEventNode",
                            "AppManagerEventNamespace", 2);
                        Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "DownloadStatusEvent");
                        // Schedules the first pass immediately, with a zero interval, instead of
                        // waiting for the normal cycle.
                        this.RescheduleUpdate(false, false, true, true, this.FirstRun);
                        return true;
                    }
                }
            }

            return false;
        }

        internal void FinishUpdate()
        {
            bool errorOccurred = false;
            bool scheduleNextUpdate = true; // Any updates scheduled?
            try
            {
                // The success time is stamped before the remaining work; if that work throws on a
                // non-first run, the reschedule below waits nearly 24 hours, while a first run
                // retries after 5 minutes.
                this.update.LastSuccUpdate = DateTime.Now;
                this.update.FailedUpdates = 0;
                if (this.FirstRun == true)
                {
                    Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Reloading Applications");
                    DispatchReloadApplications();
                }
                else
                {
                    // When the update manager reports downloads, installation passes to
                    // UpdateApplications and no timer is armed here.
                    if (0 < this.updateManager.TotalDownloads)
                    {
                        scheduleNextUpdate = false;
                        Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Calling UpdateApplications in FinishUpdate method");
                        this.deleteFolder = false; // This folder will be deleted once cabinet extraction and installation is complete.
                        App.AppSDK.UpdateApplications();
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.TraceException(ex);
                errorOccurred = true;
                Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "FinishUpdate method error");
            }
            finally
            {
                // CleanUp clears updateInProgress; the else branch below sets it again.
                this.CleanUp(errorOccurred);
                // Reschedules after a non-first-run pass with nothing to install, or after any
                // error; otherwise the pass stays marked in progress, so further CheckForUpdates
                // calls do nothing.
                if ((!this.FirstRun && scheduleNextUpdate != false) || errorOccurred)
                {
                    // Reschedule Update on any successful background call, processes all downloaded apps
                    this.RescheduleUpdate(true, false, false, false, this.FirstRun);
                }
                else
                {
                    this.updateInProgress = true;
                }
            }
        }
        /// <summary>
        /// Ends a pass, whether it succeeded or failed: releases the update manager, saves the
        /// record with UpdateFinished set, deletes the server manifest and the Cabs, Manifest and
        /// Apps folders under AppManager\, then resets updateInProgress and deleteFolder so the
        /// next tick can start a fresh pass.
        /// </summary>
        internal void CleanUp(bool errorOccurred)
        {
            if (errorOccurred)
            {
                Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Clean Up on Error");
            }
            else
            {
                Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Clean Up on Success");
            }
            if (this.updateManager != null)
            {
                this.updateManager.Dispose();
                this.updateManager = null;
            }
            App.AppManager.Update.UpdateFinished = true;
            App.AppManager.Update.WriteContents();
            App.PlatformStorage.DeleteFile(Path.Combine(AppDataPath, ServerManifestName));
            Utilities.DeleteDirectory(Path.Combine(AppDataPath, CabsPath));
            Utilities.DeleteDirectory(Path.Combine(AppDataPath, CabDirectoryPath));
            Utilities.DeleteDirectory(Path.Combine(AppDataPath, AppsPath));

            this.updateInProgress = false;
            this.deleteFolder = false;
        }

        /// <summary>
        /// Method handles disabling and enabling parameteric applications
        /// </summary>
        /// 
        /// <param name="appName">The name of the application to be enabled or disabled</param>
        /// <param name="enable">If true enable app, if false disable app</param>
        private static void EnableDisableApp(string appName, bool enable)
        {
            Dictionary<string, ClientData> parsedClientData = new Dictionary<string, ClientData>();
            using (PlatformStorageFileStream stream = Utilities.GetClientStream(App.PlatformStorage))
            {
                ClientDataParser handler = Utilities.ParseClientManifest(parsedClientData, stream);
                if (parsedClientData.ContainsKey(appName))
                {
                    ClientData clientData = parsedClientData[appName];
                    if (clientData.Enabled != enable)
                    {
                        parsedClientData[appName].Enabled = enable;
                        ClientManifest.UpdateDataStream(handler.XmlData, parsedClientData);
                        Utilities.WriteToClientSettings(handler, stream);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the client manifest on a first run from the server manifest embedded in the
        /// assembly, keeping entries whose Locale equals the system locale or is "*"; each entry is
        /// created enabled.
        /// </summary>
        private static void UpdateClientXmlForFirstRun()
        {
            var currAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            var parsedServerData = new Dictionary<string, AppData>();
            XMLDataParser handler;
            using (Stream stream = currAssembly.GetManifestResourceStream("Microsoft.Msn.AppManager.XML.SM.xml"))
            {
                handler = null;
                Utilities.ParseServerManifest(parsedServerData, stream, out handler);
            }

            var clientAppDict = new Dictionary<string, ClientData>();

            foreach (AppData data in parsedServerData.Values)
            {
                if (data.Locale == App.SysInfo.Locale || data.Locale == "*")
                {
                    ClientData clientData = ClientData.CreateClientDataObject(App.CompGuid, data.Name, data.Version.ToString(), data.Path, true,
                        data.CustomDLL, data.MinPlatfVersion.ToString(), data.MaxPlatfVersion.ToString(), data.Assembly, data.DistribXml, data.InstanceXml);
                    // Add throws on a second entry with the same name; that exception reaches the
                    // catch in CheckForUpdates.
                    clientAppDict.Add(data.Name, clientData);
                }
            }

            using (PlatformStorageFileStream stream = Utilities.GetClientStream(App.PlatformStorage))
            {
                ClientDataParser handlerR = new ClientDataParser(stream);
                // The parsed client XML is updated with the new entries and written back through
                // the same stream.
                ClientManifest.UpdateDataStream(handlerR.XmlData, clientAppDict);
                Utilities.WriteToClientSettings(handlerR, stream);
            }

            Utilities.UpdateConfigLinks(clientAppDict.Values);
        }

        private void DownloadServerManifest()
        {
            var dlCurrAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            var root = System.Xml.Linq.XElement.Load(dlCurrAssembly.GetManifestResourceStream("Microsoft.Msn.AppManager.XML.SM.xml"));
            // The download address comes from the UpdateLink attribute on the embedded manifest's
            // root; if the attribute is missing the value is null, and the Uri constructor in
            // StartDownload then throws into the catch in CheckForUpdates.
            var url = (string)root.Attribute("UpdateLink");
            this.downloadManager = new DownloadAppManager(url, AppDataPath + CabDownloadPath);

            this.downloadManager.DownloadComplete += this.UpdateProcess;
            // DownloadAppManager stores the extra true argument and returns it as the second item
            // of the DownloadComplete arguments; UpdateProcess reads only the first item.
            this.downloadManager.StartDownload(DownloadType.Resource, true);
        }

        /// <summary>
        /// Exponential backoff: 30 minutes times 2 to the power of FailedUpdates, giving 0:30,
        /// 1:00, 2:00, 4:00, 8:00 and 16:00 for 0 to 5 failures, then a full day from the sixth
        /// failure on.
        /// </summary>
        private TimeSpan CalculateNextUpdateOnError()
        {
            if (this.update.FailedUpdates < 6)
            {
                int totalMins = (DefaultFirstWait * (int)Math.Pow(2, this.update.FailedUpdates));
                int hours = totalMins / 60;
                int mins = totalMins % 60;
                return new TimeSpan(hours, mins, 0);
            }
            return this.fullDay;
        }

        /// <summary>
        /// Process execution after the server client.xml has been obtained, and has been placed in the storage.
        /// </summary>
        /// <param name="parameters">object[] containing an error from download.  Other object not used</param>
        private void UpdateProcess(params object[] parameters)
        {
            try
            {
                // The first argument is DownloadAppManager's error flag; throwing here sends a
                // failed download through the same cleanup and backoff path as any other error.
                if (((bool)parameters[0]) == true)
                {
                    throw new IOException("Download failed");
                }
                // Removes any server manifest left in storage before the cab is extracted into
                // AppManager\.
                App.PlatformStorage.DeleteFile(Path.Combine(AppDataPath, ServerManifestName));
                App.AppSDK.ExtractCAB(AppDataPath + CabDownloadPath, AppDataPath);
                this.updateManager = new UpdateManager();
                // The update manager receives this instance; FinishUpdate reads TotalDownloads
                // from this field, and CleanUp disposes it.
                this.updateManager.PerformUpdateProcess(this);
            }
            catch (Exception ex)
            {
                Utilities.TraceException(ex);
                this.CleanUp(true);
                this.RescheduleUpdate(true, true, false, false, this.FirstRun);
            }
        }
    }
}
