/*
 * Keeps downloaded feed content and images in storage up to date on a one-shot timer. Start
 * subscribes to toolbar events and arms the timer through GetContent. Each tick runs Refresh,
 * which checks a cached XML refresh schedule and gives each due feed's download request to
 * DownloadManager, counting the requests still outstanding. Completed downloads return through
 * OnDownloadComplete and ProcessDownload, which parse and store the feed XML, request images and
 * write the feed's next refresh time. When the last request finishes,
 * CheckIfAllDownloadsAreComplete deletes images no longer referenced and rearms the timer for the
 * earliest scheduled feed.
 */
namespace Microsoft.Msn.Msntb.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Linq;
    using System.IO;
    using System.Windows;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Microsoft.Msn.Msntb.Config;
    using System.Globalization;
    using System.Threading;
    using System.Xml.Linq;
    using System.Windows.Browser;
    using System.Text.RegularExpressions;
    using Microsoft.Msn.Msntb.ObsidianCommon;

    /// <summary>
    /// Each instance owns the timer, the per-session feed order, the image lists and the request
    /// counter. The refresh schedule document, the first-run flag, the usage map and the
    /// disabled-button list are static, so every instance shares them.
    /// </summary>
    [CLSCompliant(false)]
    public class ContentRefreshTask : ITask
    {
        /// <summary>
        /// Null until IsFirstRun is first read; that read fills it from whether a stored refresh
        /// schedule exists. ScheduleRefreshTimer sets it to false after the first normally
        /// scheduled rearm.
        /// </summary>
        private static Nullable<bool> isFirstRun = null;
        /// <summary>
        /// Fallback delay in milliseconds; 600000 ms is ten minutes. It is used after a tick
        /// throws, and as the first wait and starting value of the per-feed error backoff that
        /// LogNextRefreshTime doubles.
        /// </summary>
        private const int CatastrophicTimerInterval = 600000;
        /// <summary>
        /// In-memory copy of the refresh schedule. GetRefreshSchedule fills it lazily and
        /// SaveRefreshSchedule replaces it, so readers see the latest written version without
        /// parsing storage again.
        /// </summary>
        private static XDocument refreshScheduleDoc;
        /// <summary>
        /// Maps a unique feed name from GetUniqueFeedName to the image file names used by that
        /// feed's current items. CleanUpImages deletes any stored image that is missing from these
        /// lists.
        /// </summary>
        private Dictionary<string, List<string>> activeFeedImages = new Dictionary<string, List<string>>();

        // Dictionary of category name to feedname
        private Dictionary<string, List<string>> feedOrder = new Dictionary<string, List<string>>();
        /// <summary>
        /// Guards the requestCounter decrements and serialises ProcessDownload, so completed
        /// downloads are handled one at a time.
        /// </summary>
        private object lockObj = new object();        
        
        /// <summary>
        /// charaters need to generate unique feed names
        /// </summary>
        private static char[] uniqueFeedNameSeparatorChars = new char[] { '_' };
        /// <summary>
        /// One-shot timer: every Change call in this class passes an infinite period, so each tick
        /// has to be rearmed explicitly.
        /// </summary>
        private Timer refreshTimer;

        // This flag indicates if all feeds have been read in the current refresh.
        private bool areAllFeedsRead = true;
        /// <summary>
        /// Downloads handed to DownloadManager that have not yet completed. It rises when a request
        /// is issued and falls in ProcessDownload or OnDownloadComplete; zero together with
        /// areAllFeedsRead marks the end of a cycle.
        /// </summary>
        private int requestCounter;
        /// <summary>
        /// Last-used time per feed, keyed by the feed name followed directly by the category name.
        /// It is loaded at the start of every Refresh and written back when a cycle completes.
        /// </summary>
        private static Dictionary<string, DateTime> usage;
        /// <summary>
        /// Set by Stop and OnStopContentDownload. While it is true, Refresh stops issuing requests
        /// and OnDownloadComplete throws results away.
        /// </summary>
        private bool isStopDownloading;
        private static object disabledButtonsLockObj = new object();
        /// <summary>
        /// Button ids of disabled channels. Read and write it only through the DisabledButtons
        /// property, which holds disabledButtonsLockObj.
        /// </summary>
        private static List<string> disabledButtons;
        /// <summary>
        /// Categories for which SetNewButtonGleamRegKey has already run in this instance, so its
        /// storage check happens at most once per category.
        /// </summary>
        private Dictionary<string, bool> gleamButtonList = new Dictionary<string, bool>();
        /// <summary>
        /// Asks for an immediate tick: ScheduleRefreshTimer then uses a zero delay instead of the
        /// earliest scheduled time. Refresh clears it when a cycle starts.
        /// </summary>
        private bool relaunchRefresh;
        /// <summary>
        /// Performance trace covering the first-run cycle. Refresh begins it, and it ends once
        /// every download of that cycle has completed.
        /// </summary>
        private EtwTrace firstDownloadTrace;
        /// <summary>
        /// Set when button customization finishes. The next completed cycle deletes the data of
        /// removed or disabled channels and then clears it.
        /// </summary>
        private bool isCleanUpDisabledButtonsData;

        /// <summary>
        /// Result of comparing freshly downloaded breaking news with the stored copy.
        /// SameAsExisting leaves the button gleam as it was.
        /// </summary>
        private enum BreakingNewsStatus
        {
            Available,
            NotAvailable,
            SameAsExisting
        }

        private delegate void ProcessDownloadDelegate(IDownloadRequest request);

        #region ITask

        public ContentRefreshTask()
        {
        }

        /// <summary>
        /// The getter returns a copy taken under the lock, so a caller can enumerate it while
        /// another thread replaces the list. A null backing list reads as an empty list.
        /// </summary>
        private static List<string> DisabledButtons
        {
            get
            {
                lock (disabledButtonsLockObj)
                {
                    return (disabledButtons != null) ? new List<string>(disabledButtons) : new List<string>();
                }
            }

            set
            {
                lock (disabledButtonsLockObj)
                {
                    disabledButtons = value;
                }
            }
        }

        /// <summary>
        /// The value is cached on first read. GetContent reads it at start, before Refresh can
        /// create and save a schedule, so a fresh install stays a first run until
        /// ScheduleRefreshTimer sets it to false. A stored schedule that is non-empty but cannot be
        /// parsed still counts as not first run.
        /// </summary>
        private static bool IsFirstRun
        {
            get
            {
                if (!isFirstRun.HasValue)
                {
                    string refreshScheduleXmlString = TaskController.Instance.Storage.GetStringValue(ObsidianUtils.ContentStorageLocation,
                                                                                                        ObsidianUtils.RefreshScheduleFileName,
                                                                                                        false);
                    isFirstRun = string.IsNullOrEmpty(refreshScheduleXmlString);
                }

                return isFirstRun.Value;
            }

            set
            {
                isFirstRun = value;
            }
        }

        /// <summary>
        /// Registers the event handlers and creates the timer unarmed; GetContent then arms it. Any
        /// failure is logged instead of thrown, which leaves the task with no scheduled refresh.
        /// </summary>
        public void Start()
        {
            try
            {
                this.isStopDownloading = false;
                this.refreshTimer = new Timer(this.OnRefreshTimerTick);
                ToolbarEvents.Instance.ChannelFlyoutClosed += this.OnChannelFlyoutClosed;
                ToolbarEvents.Instance.ButtonCustomizationComplete += this.OnButtonCustomizationComplete;
                ToolbarEvents.Instance.StopContentDownload += this.OnStopContentDownload;
                ToolbarEvents.Instance.StartContentDownload += this.OnStartContentDownload;
                this.GetContent();
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Unsubscribes before disposing the timer. refreshTimer is then set to null, which is what
        /// OnRefreshTimerTick checks before using it. isStopDownloading is set first, so downloads
        /// still in flight are thrown away when they complete.
        /// </summary>
        public void Stop()
        {
            this.isStopDownloading = true;
            ToolbarEvents.Instance.ChannelFlyoutClosed -= this.OnChannelFlyoutClosed;
            ToolbarEvents.Instance.ButtonCustomizationComplete -= this.OnButtonCustomizationComplete;
            ToolbarEvents.Instance.StopContentDownload -= this.OnStopContentDownload;
            ToolbarEvents.Instance.StartContentDownload -= this.OnStartContentDownload;
            this.StopRefreshTimer();
            this.refreshTimer.Dispose();
            this.refreshTimer = null;
        }

        public void Initialize()
        {
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// To generate unique feed names for key names in storage and
        /// adding a child node to Category node.
        /// </summary>
        internal static string GetUniqueFeedName(string feedName, string categoryName)
        {
            // Removes from both names every character that is not a word character or digit, then
            // joins them as category_feed. Example: feed "Top Stories" in category "News &
            // Weather" gives "NewsWeather_TopStories". Underscores survive the regex, so the
            // result can contain more than one separator; this is why
            // GetCategoryNameForFeedElement tries an exact match before splitting.
            StringBuilder uniqueFeedName = new StringBuilder();
            uniqueFeedName.Append(Regex.Replace(categoryName, @"[^\d\w]", string.Empty));
            uniqueFeedName.Append("_");
            uniqueFeedName.Append(Regex.Replace(feedName, @"[^\d\w]", string.Empty));
            return uniqueFeedName.ToString();
        }

        /// <summary>
        /// To get the refresh schedule xmldoc, loading or creating it when needed
        /// </summary>
        private static XDocument GetRefreshSchedule()
        {
            // Only the first call reads storage; later calls return the cached document. A stored
            // schedule that is missing, empty or cannot be parsed is replaced by a new one from
            // InitializeRefreshSchedule, which also saves it.
            if (refreshScheduleDoc == null)
            {
                try
                {
                    string refreshScheduleXmlString = TaskController.Instance.Storage.GetStringValue(ObsidianUtils.ContentStorageLocation,
                                                                                                        ObsidianUtils.RefreshScheduleFileName,
                                                                                                        false);
                    if (!string.IsNullOrEmpty(refreshScheduleXmlString))
                    {
                        refreshScheduleDoc = XDocument.Parse(refreshScheduleXmlString);
                    }
                }
                catch (Exception ex)
                {
                    Tracing.Instance.LogTrace(Tracing.TraceError, "ContentRefreshTask.cs ", "GetRefreshSchedule()" + ex.ToString());
                }

                if (refreshScheduleDoc == null)
                {
                    refreshScheduleDoc = InitializeRefreshSchedule();
                }
            }

            return refreshScheduleDoc;
        }

        /// <summary>
        /// Returns the stored XML text for the feed, or null when either argument is empty.
        /// Whatever storage returns for a missing file is passed through unchanged.
        /// </summary>
        private static string GetExistingItem(string category, string feedId)
        {
            string existingItem = null;
            if (!string.IsNullOrEmpty(category) && !string.IsNullOrEmpty(feedId))
            {
                string filePath = ObsidianUtils.GetPathForCategoryData(category);
                string fileName = ObsidianUtils.GetFeedDataFileName(feedId);
                existingItem = TaskController.Instance.Storage.GetStringValue(filePath, fileName, false);
            }

            return existingItem;
        }

        /// <summary>
        /// Handles a completed image request. The response stream is written into the feed's image
        /// directory under the name chosen when the request was made. FlyoutContentDownloaded is
        /// then fired with "category|feedId|imageLocation" so the UI can pick up the image. Any
        /// failure, including a request of another type failing the cast, is logged and swallowed.
        /// </summary>
        private static void SaveImage(IDownloadRequest downloadRequest)
        {
            try
            {
                if (downloadRequest == null)
                {
                    throw new InvalidParameterException("downloadRequest");
                }

                ContentRefreshDownloadRequest contentRefreshDownloadRequest = (ContentRefreshDownloadRequest)downloadRequest;
                TaskController.Instance.Storage.SetStreamValue(ContentRefreshTask.GetImageDirectoryPath(contentRefreshDownloadRequest.CategoryName,
                                                                                                        contentRefreshDownloadRequest.ArticleData.Id),
                                                                                                        contentRefreshDownloadRequest.ImageName,
                                                                                                        (Stream)contentRefreshDownloadRequest.DownloadResponse,
                                                                                                        false);

                ToolbarEvents.Instance.FireFlyoutContentDownloaded(contentRefreshDownloadRequest.CategoryName
                                                                + "|" + contentRefreshDownloadRequest.ArticleData.Id
                                                                + "|" + ContentRefreshTask.GetImageLocation(contentRefreshDownloadRequest.CategoryName, contentRefreshDownloadRequest.ArticleData.Id, contentRefreshDownloadRequest.ImageName));
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Builds ContentStorageLocation\category\feedId_FeedImagesFileName. An empty category
        /// throws. GetImageLocation and SaveImage both use this path, so images are written and
        /// looked up in the same folder.
        /// </summary>
        private static string GetImageDirectoryPath(string catName, string feedId)
        {
            if (String.IsNullOrEmpty(catName))
            {
                throw new InvalidParameterException("catName");
            }

            StringBuilder str = new StringBuilder();
            str.Append(ObsidianUtils.ContentStorageLocation);
            str.Append("\\");
            str.Append(catName);
            str.Append("\\");
            str.Append(feedId);
            str.Append("_");
            str.Append(ObsidianUtils.FeedImagesFileName);
            return str.ToString();
        }

        /// <summary>
        /// Accepts a document only when its root has at least one child node and at least one item
        /// element somewhere beneath it. Any exception counts as invalid.
        /// </summary>
        private static bool IsValidDom(XDocument xmlDom)
        {
            bool isValidDom = false;

            try
            {
                // This call to .Document is to make sure that the XDocument object is really initialized
                // with an XDocument and not empty XDocument with just the default declaration (<?xml?>)
                if ((xmlDom != null) && (xmlDom.Document != null) && (xmlDom.Document.Root != null))
                {
                    var rootElement = xmlDom.Root;
                    if ((rootElement.FirstNode != null) && (rootElement.Descendants("item") != null))
                    {
                        var itemElementList = rootElement.Descendants("item").ToList();
                        if ((itemElementList != null) && (itemElementList.Count > 0))
                        {
                            isValidDom = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }

            return isValidDom;
        }


        /// <summary>
        /// Chooses between the success and error paths of LogNextRefreshTime. A null document
        /// passes DateTime.MinValue, which LogNextRefreshTime treats as a failed download and
        /// answers with a backoff. Otherwise GetNextRefreshTime turns the feed's ttl, or -1, into
        /// an absolute time.
        /// </summary>
        private static void ComputeAndLogNextRefreshTime(XDocument xmlDoc, ContentRefreshDownloadRequest contRefDownloadRequest, string feedName, ArticleDataConfig articleData)
        {
            try
            {
                int ttlFromFeed = -1;
                if (xmlDoc == null)
                {
                    // xmlDoc is null, that means there is some issue in getting
                    // data for this particular feed. We want to refresh the content
                    // in the next cycle, so setting the NextRefreshTime to to Now.
                    ContentRefreshTask.LogNextRefreshTime(contRefDownloadRequest.CategoryName, articleData, DateTime.MinValue);
                }
                else
                {
                    // xmlDoc is not null
                    // get ttl from the xmdoc
                    ttlFromFeed = ContentRefreshTask.GetTtl(xmlDoc);
                    if (ttlFromFeed == -1)
                    {
                        ContentRefreshTask.LogInfo("Unable to retrieve ttl for category " + contRefDownloadRequest.CategoryName + " and feed " + feedName);
                    } 
                    else
                    {
                        ContentRefreshTask.LogInfo("Ttl for category " + contRefDownloadRequest.CategoryName + " and feed " + feedName + "is " + ttlFromFeed.ToString(CultureInfo.InvariantCulture));
                    }
                    DateTime nextRefreshTime = ContentRefreshTask.GetNextRefreshTime(ttlFromFeed, articleData);
                    ContentRefreshTask.LogInfo("For feed " + feedName + "next refresh time is" + nextRefreshTime.ToString(CultureInfo.InvariantCulture));
                    ContentRefreshTask.LogNextRefreshTime(contRefDownloadRequest.CategoryName, articleData, nextRefreshTime);
                }
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Updates this feed's entry in the schedule, creating the root, the feed element and the
        /// NextRefreshTime element when they are missing, then saves the whole document. A feed
        /// element holds up to three children: the next refresh time, an error backoff in
        /// milliseconds, and a stale-content refresh time.
        /// </summary>
        private static void LogNextRefreshTime(string categoryName, ArticleDataConfig articleData, DateTime nextRefreshTime)
        {
            if (string.IsNullOrEmpty(categoryName))
            {
                throw new InvalidParameterException("categoryName");
            }

            if ((articleData == null) || string.IsNullOrEmpty(articleData.Name))
            {
                throw new InvalidParameterException("feedName");
            }

            // this will get the refreshSchedule.xml from the memory(if it has been parsed once) or
            // from the storage
            XDocument refreshScheduleDoc = ContentRefreshTask.GetRefreshSchedule();
            var rootElement = refreshScheduleDoc.Element(ObsidianUtils.RootElementForRefreshSchedule);
            if (rootElement == null)
            {
                rootElement = new XElement(ObsidianUtils.RootElementForRefreshSchedule);
                refreshScheduleDoc.Add(rootElement);
            }

            // On the first run, each feed that reports a refresh time is marked as used now, so
            // its idle time for IsContentStale is measured from the first download. usage has
            // already been loaded by Refresh at this point.
            if (ContentRefreshTask.IsFirstRun)
            {
                UpdateUsageData(categoryName, articleData.Name);
            }

            // To get the child node for the feed
            string feedUniqueName = ContentRefreshTask.GetUniqueFeedName(articleData.Name, categoryName);
            var uniqueFeedElement = rootElement.Element(feedUniqueName);
            if (uniqueFeedElement == null)
            {
                uniqueFeedElement = new XElement(feedUniqueName);
                rootElement.Add(uniqueFeedElement);
            }

            var nextRefreshTimeElement = uniqueFeedElement.Element(ObsidianUtils.NextRefreshTimeElement);
            if (nextRefreshTimeElement == null)
            {
                nextRefreshTimeElement = new XElement(ObsidianUtils.NextRefreshTimeElement);
                uniqueFeedElement.Add(nextRefreshTimeElement);
            }

            var onErrorRefreshTimeElement = uniqueFeedElement.Element(ObsidianUtils.OnErrorRefreshWaitTimeElement);

            var staleContentRefreshTimeElement = uniqueFeedElement.Element(ObsidianUtils.StaleContentRefreshTimeElement);

            // Success path: a real time clears the error backoff. Content that nobody has opened
            // for longer than StaleTimeInterval gets a later StaleContentRefreshTime of now plus
            // MaxTtl. IsItTheRightTimeToRefresh and GetEarliestFeedRefreshInterval prefer that
            // time over NextRefreshTime. Breaking news is never slowed down this way.
            if (nextRefreshTime != DateTime.MinValue)
            {
                if (onErrorRefreshTimeElement != null)
                {
                    onErrorRefreshTimeElement.Remove();
                }

                bool isStale = ContentRefreshTask.IsContentStale(categoryName, articleData.Name);
                if (!articleData.BreakingNews && (isStale != false))
                {
                    ContentRefreshTask.LogInfo("The content for " + feedUniqueName + " is stale");
                    if (staleContentRefreshTimeElement == null)
                    {
                        staleContentRefreshTimeElement = new XElement(ObsidianUtils.StaleContentRefreshTimeElement);
                        uniqueFeedElement.Add(staleContentRefreshTimeElement);
                    }

                    staleContentRefreshTimeElement.Value = DateTime.Now.AddMilliseconds(articleData.MaxTtl).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    if (staleContentRefreshTimeElement != null)
                    {
                        staleContentRefreshTimeElement.Remove();
                    }
                }
            }
            else
            {
                if (staleContentRefreshTimeElement != null)
                {
                    staleContentRefreshTimeElement.Remove();
                }
                // Error path with doubling backoff: the stored wait is doubled and capped at
                // OnErrorWaitTimeMax. If there is no readable stored wait, the first wait is
                // CatastrophicTimerInterval. Example: successive failures wait 600000, 1200000,
                // 2400000 ms and so on up to the cap. The next success removes the element and
                // restarts the sequence.
                int timeInMs;
                if ((onErrorRefreshTimeElement != null) && int.TryParse(onErrorRefreshTimeElement.Value, out timeInMs))
                {
                    timeInMs = timeInMs * 2;
                    if (timeInMs > ObsidianUtils.OnErrorWaitTimeMax)
                    {
                        timeInMs = ObsidianUtils.OnErrorWaitTimeMax;
                    }

                    nextRefreshTime = DateTime.Now;
                    nextRefreshTime = nextRefreshTime.AddMilliseconds(timeInMs);
                    onErrorRefreshTimeElement.Value = (timeInMs).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    nextRefreshTime = DateTime.Now.AddMilliseconds(CatastrophicTimerInterval);
                    onErrorRefreshTimeElement = new XElement(ObsidianUtils.OnErrorRefreshWaitTimeElement);
                    onErrorRefreshTimeElement.Value = CatastrophicTimerInterval.ToString(CultureInfo.InvariantCulture);
                    uniqueFeedElement.Add(onErrorRefreshTimeElement);
                }
            }

            // Written with the invariant culture because the readers in this class parse it with
            // the invariant culture, whatever the user's locale.
            nextRefreshTimeElement.Value = nextRefreshTime.ToString(CultureInfo.InvariantCulture);
            ContentRefreshTask.SaveRefreshSchedule(refreshScheduleDoc);
        }

        /// <summary>
        /// Example: a configured Ttl of 1800000 and a feed ttl of 600000 gives 600000, unless
        /// OverridePublisherTtl is set or the feed ttl is -1. GetTtlWithinTheValidRange then clamps
        /// the chosen value before it is added to the current time.
        /// </summary>
        private static DateTime GetNextRefreshTime(int ttlFromFeed, ArticleDataConfig articleData)
        {
            // Preferring publisher's ttl, so adding it to the current time to get the next refresh time
            int ttl = articleData.Ttl;
            bool overridePubTtl = articleData.OverridePublisherTtl;
            if ((overridePubTtl != true) && (ttlFromFeed != -1))
            {
                ttl = ttlFromFeed;
            }

            return DateTime.Now.AddMilliseconds(ContentRefreshTask.GetTtlWithinTheValidRange(ttl, articleData));
        }

        /// <summary>
        /// MinTtl applies only when it is positive, and MaxTtl only when it is below int.MaxValue.
        /// The minimum is tested first, so a small value is raised to MinTtl even if MinTtl exceeds
        /// MaxTtl. Example: with MinTtl 900000 and MaxTtl 3600000, 600000 becomes 900000, 7200000
        /// becomes 3600000, and 1200000 stays unchanged.
        /// </summary>
        private static int GetTtlWithinTheValidRange(int obtainedTtl, ArticleDataConfig articleData)
        {
            // ttl refesh time is less than the lower limit 
            // so refreshing at the lower limit
            // MinTtl = -1 indicates no limit
            int result = obtainedTtl;
            if ((articleData.MinTtl > 0) && (obtainedTtl < articleData.MinTtl))
            {
                ContentRefreshTask.LogInfo("obtainedTtl is " + obtainedTtl + " is less than the lower limit so defaulting to " + articleData.MinTtl.ToString(CultureInfo.InvariantCulture));
                result = articleData.MinTtl;
            }
            else if ((articleData.MaxTtl < int.MaxValue) && (obtainedTtl > articleData.MaxTtl))
            {
                ContentRefreshTask.LogInfo("obtainedTtl is " + obtainedTtl + " is greater than the upper limit so defaulting to " + articleData.MaxTtl.ToString(CultureInfo.InvariantCulture));
                result = articleData.MaxTtl;
            }

            return result;
        }

        /// <summary>
        /// Returns true, meaning refresh now, unless the feed's entry holds a time still in the
        /// future. A missing entry, a missing time or any exception all mean refresh. isDocModified
        /// is set when a stale marker is dropped, so the caller knows to save the schedule.
        /// </summary>
        private static bool IsItTheRightTimeToRefresh(XDocument refSchDoc, string categoryName, ArticleDataConfig articleData, ref bool isDocModified)
        {
            if (refSchDoc == null)
            {
                throw new InvalidParameterException("refSchDoc");
            }

            bool isContentTimeoutExpired = true;
            try
            {
                string uniqueFeedName = ContentRefreshTask.GetUniqueFeedName(articleData.Name, categoryName);
                XElement feedElement = ContentRefreshTask.GetUniqueFeedElement(refSchDoc, uniqueFeedName);

                if (feedElement != null)
                {
                    var nextRefreshElement = feedElement.Element("NextRefreshTime");
                    DateTime nextRefreshTime = DateTime.MinValue;

                    // Stale markers are ignored on the first run. Afterwards, while the content is
                    // still stale, the later stale time replaces NextRefreshTime. Once it is no
                    // longer stale, or when the feed is breaking news, the marker is removed.
                    if (!ContentRefreshTask.IsFirstRun)
                    {
                        var staleRefreshElement = feedElement.Element("StaleContentRefreshTime");
                        if (staleRefreshElement != null)
                        {
                            bool isStale = ContentRefreshTask.IsContentStale(categoryName, articleData.Name);
                            if (!articleData.BreakingNews && (isStale != false))
                            {
                                nextRefreshElement = staleRefreshElement;
                            }
                            else
                            {
                                staleRefreshElement.Remove();
                                isDocModified = true;
                            }
                        }
                    }

                    if (nextRefreshElement != null)
                    {
                        if (nextRefreshTime == DateTime.MinValue)
                        {
                            // A value that cannot be parsed comes back as DateTime.MinValue, which
                            // lies in the past and so triggers a refresh.
                            nextRefreshTime = ContentRefreshTask.ParseDateTimeElement(nextRefreshElement);
                        }

                        // if current time is less than the refresh schedule timer, don't refresh
                        if (DateTime.Now.ToFileTime() < nextRefreshTime.ToFileTime())
                        {
                            isContentTimeoutExpired = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }

            return isContentTimeoutExpired;
        }

        /// <summary>
        /// To get the element associated with an unique feed name from the category dom
        /// </summary>
        /// <param name="refSchDoc"></param>
        /// <param name="uniqueFeedName"></param>
        /// <returns></returns>
        private static XElement GetUniqueFeedElement(XDocument refSchDoc, string uniqueFeedName)
        {
            // Returns null for a null document, a missing root, or a feed with no entry; callers
            // treat null as no schedule for that feed.
            if (refSchDoc == null)
            {
                return null;
            }

            XElement feedElement = null;
            XElement rootElement = refSchDoc.Element(ObsidianUtils.RootElementForRefreshSchedule);
            if (rootElement != null)
            {
                feedElement = rootElement.Element(uniqueFeedName);
            }

            return feedElement;
        }

        /// <summary>
        /// DateTime.TryParse leaves result at DateTime.MinValue when parsing fails, so a corrupt
        /// value reads as long overdue instead of throwing.
        /// </summary>
        private static DateTime ParseDateTimeElement(XElement dateTimeElement)
        {
            if (dateTimeElement == null)
            {
                throw new ArgumentNullException("dateTimeElement");
            }

            DateTime result;
            DateTime.TryParse(dateTimeElement.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            return result;
        }

        /// <summary>
        /// Gets the interval in milliseconds from now to the earliest
        /// time in the future when a feed will be refreshed.
        /// </summary>
        /// <returns>Returns the interval in milliseconds from now</returns>
        private static int GetEarliestFeedRefreshInterval()
        {
            // Find earliest refresh time entry in the refresh schedule element.
            XDocument refSchDoc = ContentRefreshTask.GetRefreshSchedule();
            // Starts at DateTime.MaxValue so that any parsed entry counts as earlier. If no entry
            // qualifies, the interval stays huge and is clamped to int.MaxValue below.
            DateTime earliestRefreshTime = DateTime.MaxValue;

            // Now we check whether feed is in our configuration and its button is enabled.
            // If so, we check if the feed time is earlier than the earliest found so far.
            XElement rootElement = refSchDoc.Element(ObsidianUtils.RootElementForRefreshSchedule);
            var feedElements = rootElement.Elements();
            var feedEnumerator = feedElements.GetEnumerator();
            // Snapshot taken once, so the whole loop checks the same list.
            var disabledButtons = ContentRefreshTask.DisabledButtons;
            while (feedEnumerator.MoveNext())
            {
                var feedElement = feedEnumerator.Current;
                // The category is found by matching the element name against the unique feed
                // names of the configured feeds, so that it can be looked up in MsnChannels.
                string feedName = ContentRefreshTask.GetCategoryNameForFeedElement(feedElement.Name.LocalName);
                MsnChannelConfig channel;
                // The name returned is a category name and is the key into MsnChannels. Entries
                // whose category is no longer configured, or whose button is disabled, do not
                // affect when the timer fires.
                if (SettingsConfig.Instance.MsnChannels.TryGetValue(feedName, out channel) && !disabledButtons.Contains(channel.Id))
                {
                    // A stale marker, when present, is used instead of NextRefreshTime, in the
                    // same way as IsItTheRightTimeToRefresh.
                    var refreshTimeElement = feedElement.Element(ObsidianUtils.StaleContentRefreshTimeElement);
                    if (refreshTimeElement == null)
                    {
                        refreshTimeElement = feedElement.Element("NextRefreshTime");
                    }

                    // To remove any errors that may creep into the refresh schedule file
                    if (refreshTimeElement != null)
                    {
                        string feedRefreshTime = refreshTimeElement.Value;
                        DateTime resultTime;
                        // The stored values are written with the invariant culture, so they are
                        // parsed with it as well.
                        if (!string.IsNullOrEmpty(feedRefreshTime) && DateTime.TryParse(feedRefreshTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out resultTime))
                        {
                            // Earliest value for time is DateTime.MaxValue, so any earlier value stored in the document
                            // should be treated as an earlier refresh time. If no early time is found show data won't be refreshed.
                            if (earliestRefreshTime.ToFileTimeUtc() > resultTime.ToFileTimeUtc())
                            {
                                earliestRefreshTime = resultTime;
                            }
                        }
                    }
                }
            }

            // Computing the interval from now to "earliestRefreshTime.  
            // (TimeStampEarliestRefresh - TimeStampNow) will be the interval
            // Setting earliestRefreshTime as the time interval
            long temp = earliestRefreshTime.Ticks - DateTime.Now.Ticks;
            TimeSpan timeElapsedTillNextRefresh = new TimeSpan(temp);

            // The difference is negative when a feed is already overdue; ScheduleRefreshTimer
            // raises any value below the configured minimum. Out-of-range values are clamped
            // before the cast so it cannot wrap around. Example: an earliest time 90 seconds ahead
            // gives 90000.
            int earliestRefreshInterval = 0;
            if (timeElapsedTillNextRefresh.TotalMilliseconds > int.MaxValue)
            {
                earliestRefreshInterval = int.MaxValue;
            }
            else if (timeElapsedTillNextRefresh.TotalMilliseconds < int.MinValue)
            {
                earliestRefreshInterval = int.MinValue;
            }
            else
            {
                earliestRefreshInterval = (int)timeElapsedTillNextRefresh.TotalMilliseconds;
            }

            return earliestRefreshInterval;
        }

        /// <summary>
        /// Matches the element name against the unique name of every configured feed and returns
        /// that feed's category name exactly as configured. Only when nothing matches does it fall
        /// back to GetCategoryName. That fallback returns the sanitized text, which may not match a
        /// category whose name contains punctuation or an underscore.
        /// </summary>
        private static string GetCategoryNameForFeedElement(string uniqueFeedName)
        {
            foreach (string categoryName in SettingsConfig.Instance.ArticleDataSources.Keys)
            {
                foreach (ArticleDataConfig articleData in SettingsConfig.Instance.ArticleDataSources[categoryName])
                {
                    if (ContentRefreshTask.GetUniqueFeedName(articleData.Name, categoryName) == uniqueFeedName)
                    {
                        return categoryName;
                    }
                }
            }

            return ContentRefreshTask.GetCategoryName(uniqueFeedName);
        }

        /// <summary>
        /// Returns the text before the first underscore. Example: "NewsWeather_TopStories" gives
        /// "NewsWeather"; a name without an underscore is returned whole.
        /// </summary>
        private static string GetCategoryName(string uniqueFeedName)
        {
            var feedNameParts = uniqueFeedName.Split(uniqueFeedNameSeparatorChars);
            return feedNameParts[0];
        }

        /// <summary>
        /// Lower bound, in milliseconds, that ScheduleRefreshTimer applies to the computed delay.
        /// </summary>
        private static int GetMinimumRefreshIntervalFromSettings()
        {
            return SettingsConfig.Instance.ContentRefreshSettings.MinimumRefreshInterval;
        }

        /// <summary>
        /// Gets the ttl for current feed
        /// </summary>
        /// <param name="feedData">XDocument of a feed</param>
        /// <returns>ttl (in milliseconds), -1 if it fails to get a valid ttl value</returns>
        private static int GetTtl(XDocument feedData)
        {
            if (feedData == null)
            {
                throw new InvalidParameterException("feedData");
            }

            // Callers test for -1 to fall back to the configured Ttl.
            int ttl = -1; // indicates that the ttl is not valid

            try
            {
                // String value of ttl grabbed from XDocument
                string ttlValue = String.Empty;
                var childElementList = feedData.Descendants(ObsidianUtils.ArticleFeedTTLElement);
                if (childElementList != null)
                {
                    // Only the first ttl element in document order is used; every path through the
                    // loop ends after one element. Its value is read as whole minutes, so 15
                    // becomes 15 * 60 * 1000 = 900000 ms. A value that is not an integer leaves
                    // ttl at -1.
                    IEnumerator<XElement> childElementListEnum = childElementList.GetEnumerator();
                    while (childElementListEnum.MoveNext())
                    {
                        var ttlElement = childElementListEnum.Current;
                        if (ttlElement == null)
                        {
                            break;
                        }

                        ttlValue = ttlElement.Value;

                        // Try parsing to get an Int value in seconds of how long to set ttl.
                        int parsedValue = -1;
                        bool hasParsingSucceeded = Int32.TryParse(ttlValue, out parsedValue);
                        if (hasParsingSucceeded != true)
                        {
                            break;
                        }

                        // In ttl because the feed ttl time is less than the upper bounds of Timer, 
                        // Minutes -> Milliseconds
                        ttl = (parsedValue * 60) * 1000;
                        break;
                    }
                }

                // Without a valid ttl, the lastBuildDate adjustment is skipped and -1 is returned.
                if (ttl == -1)
                {
                    return ttl;
                }

                // Added support for lastBuildDate
                string lastBuildDateToString = string.Empty;
                var lastBuildDateList = feedData.Descendants(ObsidianUtils.LastBuildDateElement);
                if (lastBuildDateList != null)
                {
                    IEnumerator<XElement> lastBuildDateListEnum = lastBuildDateList.GetEnumerator();
                    while (lastBuildDateListEnum.MoveNext())
                    {
                        var lastBuildDateElement = lastBuildDateListEnum.Current;
                        if ((lastBuildDateElement == null) || string.IsNullOrEmpty(lastBuildDateElement.Value))
                        {
                            break;
                        }

                        lastBuildDateToString = lastBuildDateElement.Value;
                        break;
                    }
                }

                // Shortens the ttl to the time left from now until lastBuildDate plus ttl.
                // FileTime values count 100-nanosecond ticks, so dividing by TicksPerMillisecond
                // gives milliseconds. Example: ttl 900000 with a build five minutes ago leaves
                // 600000, which replaces the ttl if it is above OnErrorWaitTimeMin. A result that
                // is zero or less, not below the ttl, or not above that minimum keeps the original
                // ttl. The date is parsed with the current culture.
                if (!string.IsNullOrEmpty(lastBuildDateToString))
                {
                    DateTime lastBuildDate = DateTime.Now;
                    if (DateTime.TryParse(lastBuildDateToString, out lastBuildDate))
                    {
                        long ttlFromLastBuildDate = ((lastBuildDate.AddMilliseconds(ttl).ToFileTimeUtc()) - (DateTime.Now.ToFileTimeUtc())) / TimeSpan.TicksPerMillisecond;
                        if ((ttlFromLastBuildDate > 0) && 
                            (ttlFromLastBuildDate < ttl) && 
                            (ttlFromLastBuildDate > ObsidianUtils.OnErrorWaitTimeMin))
                        {
                            // ttl and ttlFromLastBuildDate are in  millisecs
                            ttl = (int)ttlFromLastBuildDate;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }

            return ttl;
        }

        /// <summary>
        /// Stable insertion sort driven by CompareItemsByPubDate: an element moves left past every
        /// neighbour that compares greater than it. The result puts the newest first and items
        /// without a readable pubDate after all dated ones, and ties keep their original order.
        /// Example: pubDates Mon, none, Wed become Wed, Mon, none.
        /// </summary>
        private static void SortFeedItems(List<XElement> feedItemsList)
        {
            for (int i = 1; i < feedItemsList.Count; i++)
            {
                XElement val = feedItemsList[i];
                int j = i - 1;

                while ((j >= 0) && (ContentRefreshTask.CompareItemsByPubDate(feedItemsList[j], val) > 0))
                {
                    feedItemsList[j + 1] = feedItemsList[j];
                    j--;
                }

                feedItemsList[j + 1] = val;
            }
        }

        /// <summary>
        /// Returns a negative value when itemX should come first. A null item sorts after a
        /// non-null one. Two items with the same title and description compare equal whatever their
        /// dates. Otherwise the later pubDate comes first, and a pubDate that cannot be parsed
        /// counts as DateTime.MinValue and sorts last. Two undated items compare as -1, which
        /// leaves them in place during SortFeedItems.
        /// </summary>
        private static int CompareItemsByPubDate(XElement itemX, XElement itemY)
        {
            // Compare attributes to see if it is a match if either one is null, 
            // then return -1 to be the smallest of the two
            int result = 0;
            if ((itemX == null) && (itemY != null)) 
            {
                return 1;
            }
            
            if (((itemX == null) && (itemY == null)) || ((itemX != null) && (itemY == null)))
            {
                return -1;
            }

            // Using title and description to check if they are equal
            // since duplicate xelements are already filtered out before
            // reaching this point, then the items should be from different feeds
            // so their attributes do not need to be compared
            // note, if the elements are from the same feed, previously, this 
            // will treat them as duplicates, which is incorrect
            if (ContentRefreshTask.CompareChildElements(itemX, itemY, "title") &&
                    ContentRefreshTask.CompareChildElements(itemX, itemY, "description"))
            {
                return 0;
            }

            try
            {
                string val = ContentRefreshTask.GetChildElementValue(itemX, "pubDate");
                string val2 = ContentRefreshTask.GetChildElementValue(itemY, "pubDate");
                DateTime dateVal = DateTime.MinValue;
                if (!DateTime.TryParse(val, out dateVal))
                {
                    dateVal = DateTime.MinValue;
                }

                DateTime dateVal2 = DateTime.MinValue;
                if (!DateTime.TryParse(val2, out dateVal2))
                {
                    dateVal2 = DateTime.MinValue;
                }

                if (dateVal == DateTime.MinValue)
                {
                    if (dateVal2 == DateTime.MinValue)
                    {
                        result = -1;
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else if (dateVal2 == DateTime.MinValue)
                {
                    result = -1;
                }
                else if ((dateVal.ToFileTimeUtc() - dateVal2.ToFileTimeUtc()) > 0)
                {
                    result = -1;
                }
                else if ((dateVal.ToFileTimeUtc() - dateVal2.ToFileTimeUtc()) == 0)
                {
                    result = 0;
                }
                else
                {
                    result = 1;
                }
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }

            return result;
        }

   
        /// <summary>
        /// Checks whether any of the items has a valid pubDate
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private static bool IsPubDateExists(List<XElement> items)
        {
            // Dates equal to DateTime.MinValue or MaxValue do not count, so a feed whose only
            // dates are those values gets made-up dates in AddItemsToFeed. One readable date on
            // any item is enough to keep every item's own date.
            bool isPubDateExists = false;

            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    XElement item = items[i];
                    string pubDate = ContentRefreshTask.GetChildElementValue(item, "pubDate");
                    DateTime resultDate;
                    if (DateTime.TryParse(pubDate, out resultDate) && (resultDate != DateTime.MinValue)
                        && (resultDate != DateTime.MaxValue))
                    {
                        isPubDateExists = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }

            return isPubDateExists;
        }

        /// <summary>
        /// To remove the feed element from the RefreshSchedule.xml
        /// </summary>
        /// <param name="uniqueFeedName"></param>
        /// <param name="refSchDoc"></param>
        /// <param name="isDocModified"></param>
        private static void RemoveFeedFromRefreshSchedule(string uniqueFeedName, ref XDocument refSchDoc, ref bool isDocModified)
        {
            // Removing an entry that does not exist does nothing and leaves isDocModified
            // unchanged, so the caller saves only when something changed.
            XElement feedElement = ContentRefreshTask.GetUniqueFeedElement(refSchDoc, uniqueFeedName);
            if (feedElement != null)
            {
                feedElement.Remove();
                isDocModified = true;
            }
        }

        /// <summary>
        /// This method sorts the items of the feed element by pubDate
        /// and keeps at most maxItems of them in the feed element.
        /// </summary>
        /// <param name="feedElement"></param>
        /// <param name="maxItems"></param>
        private static void SortFeedElement(ref XElement feedElement, int maxItems)
        {
            // After sorting, the first maxItems items are kept, which are the newest. Example: 25
            // items with maxItems 10 keep the ten newest. RemoveNodes clears the child nodes and
            // leaves attributes alone, so the feed's name and download date survive while the
            // items are added back in sorted order. With zero or one item the method returns
            // before any trimming.
            if (feedElement == null)
            {
                throw new InvalidParameterException("feedElement");
            }

            var itemList = feedElement.Descendants(ObsidianUtils.ItemFeedElement);
            if (itemList != null)
            {
                List<XElement> feedElements = itemList.ToList();
                if ((feedElements == null) || (feedElements.Count <= 1))
                {
                    return;
                }

                ContentRefreshTask.SortFeedItems(feedElements);

                if (feedElements.Count > maxItems)
                {
                    feedElements.RemoveRange(maxItems, feedElements.Count - maxItems);
                }

                feedElement.RemoveNodes();
                foreach (XElement item in feedElements)
                {
                    feedElement.Add(item);
                }
            }
        }

        /// <summary>
        /// This method constructs a xml element of type item
        /// from the first item element of breaking news feed xml data.
        /// </summary>
        /// <param name="feedData"></param>
        private static XElement GetBreakingNewsFeedItem(XDocument feedData)
        {
            // When the feed has no item, an empty item element is returned, so the stored
            // breaking-news feed always holds exactly one item. Each value is copied from the
            // first title, link and description found under the first item.
            if (feedData == null)
            {
                throw new InvalidParameterException("feedData");
            }

            XElement itemElement = new XElement(ObsidianUtils.ItemFeedElement);
            IEnumerable<XElement> itemList = feedData.Descendants(ObsidianUtils.ItemFeedElement);
            List<XElement> feedItemsList = itemList.ToList();

            // Only the first item from breaking news feed is considered 
            if (feedItemsList.Count > 0)
            {
                XElement item = feedItemsList[0];
                XElement title = ContentRefreshTask.CreateChildElementForItemElement(ObsidianUtils.TitleFeedElement, ObsidianUtils.TitleFeedElement, item);
                title.Value = RemoveDuplicateBreakingNewsTitle(title.Value);
                itemElement.Add(title);

                XElement link = ContentRefreshTask.CreateChildElementForItemElement(ObsidianUtils.LinkFeedElement, ObsidianUtils.LinkFeedElement, item);
                itemElement.Add(link);

                XElement description = ContentRefreshTask.CreateChildElementForItemElement(ObsidianUtils.DescriptionFeedElement, ObsidianUtils.DescriptionFeedElement, item);
                itemElement.Add(description);
            }

            return itemElement;
        }

        /// <summary>
        /// Remove all instance of "BREAKING: " text in the title of breaking news.
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        static private string RemoveDuplicateBreakingNewsTitle(string inputString)
        {
            // The localized prefix is removed once as a whole. Each of its space-separated words
            // is then removed again if the title still starts with it, which covers a repeated
            // prefix. For a prefix such as "BREAKING: ", the title "BREAKING: BREAKING: Storm"
            // becomes "BREAKING: Storm" and then "Storm". Only the word loop trims whitespace.
            string breakingNews = AppStrings.Instance.GetString("BreakingNews");
            if (inputString.StartsWith(breakingNews, StringComparison.OrdinalIgnoreCase))
            {
                inputString = inputString.Remove(0, breakingNews.Length);
            }

            // Remove spaces in "BREAKING: " to form "BREAKING:" and filter "BREAKING:" from the newsTitle.
            string[] words = breakingNews.Split(new string[] {" "}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string word in words)
            {
                if (inputString.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                {
                    inputString = (inputString.Remove(0, word.Length)).Trim();
                }
            }

            return inputString;
        }

        /// <summary>
        /// Looks for image elements in the Constants.MsnContentNameSpace namespace whose source
        /// child equals the enclosure URL, and returns the first one's alternate-text child. An
        /// image element without a source child throws inside the filter; the catch logs it and an
        /// empty string is returned, just as when nothing matches.
        /// </summary>
        private static string GetAlternateTextForImage(string enclosureUrl, XElement feedItem)
        {
            if (string.IsNullOrEmpty(enclosureUrl) || feedItem == null)
            {
                return string.Empty;
            }

            string result = string.Empty;
            try
            {
                XNamespace msnContentNamespace = Constants.MsnContentNameSpace;
                IEnumerable<XElement>  imageElements = feedItem.Descendants(msnContentNamespace + ObsidianUtils.ImageElement).Where(
                    delegate(XElement ImageElements)
                    {
                        return ImageElements.Element(msnContentNamespace + ObsidianUtils.ImageSrcElement).Value == enclosureUrl;
                    }
                );

                IEnumerator<XElement> imageElementListEnum = imageElements.GetEnumerator();
                while (imageElementListEnum.MoveNext())
                {
                    var imageElement = imageElementListEnum.Current;
                    if (imageElement == null)
                    {
                        break;
                    }

                    XElement alternateTextImageElement = imageElement.Element(msnContentNamespace + ObsidianUtils.ImageAlternateTextElement);
                    if (alternateTextImageElement == null)
                    {
                        break;
                    }

                    result = alternateTextImageElement.Value;
                    break;
                }
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException("Unable to parse the attribution element of image item for lifestyle category. " + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string for empty input and for HTML that still looks like HTML after
        /// stripping. Text that is not HTML is returned unchanged.
        /// </summary>
        private static string ProcessDescriptionElement(string descriptionText)
        {
            // Some feeds contain HTML. If so, HTML is converted to text.
            string determinedDescription = string.Empty;
            if (!string.IsNullOrEmpty(descriptionText))
            {
                if (ContentRefreshTask.IsHtmlContent(descriptionText))
                {
                    determinedDescription = ContentRefreshTask.GetDescriptionFromHtml(descriptionText);
                    if (ContentRefreshTask.IsHtmlContent(determinedDescription))
                    {
                        ContentRefreshTask.LogInfo("ContentRefreshTask.ProcessDescriptionElement: Unable to get description from this text - " + descriptionText);
                        determinedDescription = string.Empty; // Unable to get the description from Html text.
                    }
                }
                else
                {
                    determinedDescription = descriptionText;
                }
            }

            return determinedDescription;
        }

        /// <summary>
        /// Only descriptions that start with one of the paragraph, div or image tag constants are
        /// converted; any other HTML returns an empty string. The regex removes each '&lt;'
        /// followed by a non-space character, up to the nearest '&gt;', and entities are then
        /// decoded. Example, for text that passes the tag test: "&lt;p&gt;Tom &amp;amp;
        /// Jerry&lt;/p&gt;" becomes "Tom &amp; Jerry". A '&lt;' followed by a space is kept as
        /// text.
        /// </summary>
        private static string GetDescriptionFromHtml(string descriptionHtml)
        {
            string description = string.Empty;
            if (!string.IsNullOrEmpty(descriptionHtml))
            {
                if (descriptionHtml.StartsWith(ObsidianUtils.HtmlPTag, StringComparison.OrdinalIgnoreCase)
                    || descriptionHtml.StartsWith(ObsidianUtils.HtmlDivTag, StringComparison.OrdinalIgnoreCase)
                    || descriptionHtml.StartsWith(ObsidianUtils.HtmlImageTag, StringComparison.OrdinalIgnoreCase))
                {
                    description = Regex.Replace(descriptionHtml, @"<\S(.*?)>", string.Empty, RegexOptions.IgnoreCase);
                    description = HttpUtility.HtmlDecode(description);
                }
            }

            return description;
        }

        /// <summary>
        /// The text is lower-cased with the invariant culture but the configured flags are not, so
        /// only lower-case flags can match. One flag found anywhere in the text is enough.
        /// </summary>
        private static bool IsHtmlContent(string descriptionText)
        {
            bool isHtmlContent = false;
            descriptionText = descriptionText.ToLower(CultureInfo.InvariantCulture);
            string[] htmlFlags = SettingsConfig.Instance.ContentRefreshSettings.HtmlFlags;
            foreach (string htmlFlag in htmlFlags)
            {
                if (descriptionText.Contains(htmlFlag))
                {
                    isHtmlContent = true;
                    break;
                }
            }

            return isHtmlContent;
        }

        /// <summary>
        /// The image source is chosen in this order: the enclosure url attribute, then the
        /// thumbnail element in Constants.MsnNamespace, then an img tag in an HTML description. A
        /// source that is present but fails IsValidUrl ends the search and leaves both the element
        /// and imageUrl empty. A new image name is generated on every call, and the location value
        /// uses that name so the stored item and the downloaded file agree.
        /// </summary>
        private static XElement GetImageLocationElement(XElement feedItem,
                                                        string categoryName,
                                                        string feedId,
                                                        string descriptionText,
                                                        out string imageUrl,
                                                        out string imageName)
        {
            if (feedItem == null)
            {
                throw new InvalidParameterException("feedItem");
            }

            if (string.IsNullOrEmpty(categoryName))
            {
                throw new InvalidParameterException("categoryName");
            }

            if (string.IsNullOrEmpty(feedId))
            {
                throw new InvalidParameterException("feedId");
            }

            imageUrl = string.Empty;
            imageName = ContentRefreshTask.GetUniqueImageName();

            XElement imageLocationElement = new XElement(ObsidianUtils.ImageLocationElement);
            string url = ContentRefreshTask.GetValueOfAttributeForChildElement(feedItem, ObsidianUtils.EnclosureFeedElement, ObsidianUtils.UrlAttribute);
            if (string.IsNullOrEmpty(url))
            {
                XNamespace msn = Constants.MsnNamespace;
                // Adding a namespace to a name and converting it to a string gives the expanded
                // "{namespace}local" form, which Element accepts to find the namespaced child.
                string msnThumbUrl = ContentRefreshTask.GetValueOfAttributeForChildElement(feedItem, Convert.ToString(msn + ObsidianUtils.ThumbFeedElement, CultureInfo.InvariantCulture), ObsidianUtils.UrlAttribute);
                if (string.IsNullOrEmpty(msnThumbUrl))
                {
                    if (!string.IsNullOrEmpty(descriptionText)) 
                    {
                        string imageURLFromFeedDescription = ContentRefreshTask.GetImageURLFromFeedDescription(descriptionText);
                        if (ContentRefreshTask.IsValidUrl(imageURLFromFeedDescription))
                        {
                            imageUrl = imageURLFromFeedDescription;
                            imageLocationElement.Value = ContentRefreshTask.GetImageLocation(categoryName, feedId, imageName);
                        }
                    }
                }
                else if (ContentRefreshTask.IsValidUrl(msnThumbUrl))
                {
                    imageUrl = msnThumbUrl;
                    imageLocationElement.Value = ContentRefreshTask.GetImageLocation(categoryName, feedId, imageName);
                }
            }
            else if (ContentRefreshTask.IsValidUrl(url))
            {
                imageUrl = url;
                imageLocationElement.Value = ContentRefreshTask.GetImageLocation(categoryName, feedId, imageName);
            }

            return imageLocationElement;
        }

        /// <summary>
        /// Requires a well-formed absolute URI whose scheme appears in SupportedUriSchemes.
        /// Uri.Scheme is lower case and the array lookup is case-sensitive, so the configured
        /// schemes must be written in lower case.
        /// </summary>
        private static bool IsValidUrl(string url)
        {
            bool isValid = false;
            if (!string.IsNullOrEmpty(url) && Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                Uri uri = new Uri(url);
                string[] supportedUriSchemes = SettingsConfig.Instance.ContentRefreshSettings.SupportedUriSchemes;
                if (supportedUriSchemes.Contains(uri.Scheme))
                {
                    isValid = true;
                }
            }

            return isValid;
        }

        /// <summary>
        /// A new name on every call means each refresh stores images under new names. Earlier files
        /// are deleted by CleanUpImages once no active list refers to them.
        /// </summary>
        private static string GetUniqueImageName()
        {
            // Guid generates a unique number, we add .jpg to make it generic type we can support
            // for imageName, in future versions we need to probably handle only png to save space
            // as well as we can use .NET Image class to get more details about a file and
            // handle it more specifically
            return Guid.NewGuid().ToString() + ".jpg";
        }

        /// <summary>
        /// Gets the location for image file
        /// </summary>
        /// <param name="categoryName">Category name</param>
        /// <param name="feedId">Feed id</param>
        /// <param name="imageName">Image file name</param>
        /// <returns></returns>
        private static string GetImageLocation(string categoryName, string feedId, string imageName)
        {
            if (string.IsNullOrEmpty(categoryName))
            {
                throw new InvalidParameterException("categoryName");
            }

            if (string.IsNullOrEmpty(feedId))
            {
                throw new InvalidParameterException("feedId");
            }

            if (string.IsNullOrEmpty(imageName))
            {
                throw new InvalidParameterException("imageName");
            }

            // Example: category "News", feed id "42" and image "x.jpg" give
            // ContentStorageLocation\News\42_FeedImagesFileName\x.jpg, the same directory
            // SaveImage writes into.
            StringBuilder imageLocationString = new StringBuilder();
            imageLocationString.Append(ContentRefreshTask.GetImageDirectoryPath(categoryName, feedId));
            imageLocationString.Append("\\");
            imageLocationString.Append(imageName);
            return imageLocationString.ToString();
        }

        /// <summary>
        /// Only descriptions that begin with the literal "&lt;div&gt;" or "&lt;p&gt;", in any case,
        /// are searched, so a tag with attributes such as "&lt;p class=...&gt;" gives no image.
        /// </summary>
        private static string GetImageURLFromFeedDescription(string descriptionText)
        {
            string uri = string.Empty;
            if (!string.IsNullOrEmpty(descriptionText))
            {
                if (descriptionText.StartsWith("<div>", StringComparison.OrdinalIgnoreCase)
                    || descriptionText.StartsWith("<p>", StringComparison.OrdinalIgnoreCase))
                {
                    uri = ContentRefreshTask.GetAttributFromImageTag(descriptionText, ObsidianUtils.ImageSrcElement);
                }
            }

            return uri;
        }

        private static string GetAttributFromImageTag(string html, string attribute)
        {
            string attributeValue = string.Empty;
            if (!string.IsNullOrEmpty(html))
            {
                int startPositionTag = html.IndexOf(ObsidianUtils.HtmlImageTag, StringComparison.OrdinalIgnoreCase);
                if (startPositionTag != -1)
                {
                    // Add 4 to go past <img
                    startPositionTag = startPositionTag + 4;
                    if (startPositionTag < html.Length)
                    {
                        int endPositionTag = html.IndexOf(ObsidianUtils.ClosingTagInImageTag, startPositionTag, StringComparison.OrdinalIgnoreCase);
                        if ((endPositionTag != -1) && (endPositionTag < html.Length))
                        {
                            string imageTagString = html.Substring(startPositionTag, endPositionTag - startPositionTag);
                            int valuePosition = imageTagString.IndexOf(attribute + "=\"", StringComparison.OrdinalIgnoreCase);
                            if (valuePosition != -1)
                            {
                                valuePosition = valuePosition + attribute.Length + 2; // Add 2 for =" so we get past this part in url=" in imageTag
                                if (valuePosition < html.Length)
                                {
                                    int endPosition = imageTagString.IndexOf("\"", valuePosition, StringComparison.OrdinalIgnoreCase);
                                    if ((endPosition != -1) && (endPosition < html.Length))
                                    {
                                        attributeValue = imageTagString.Substring(valuePosition, endPosition - valuePosition);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return attributeValue;
        }

        /// <summary>
        /// Looks only at the first direct child with that name, not deeper descendants. Returns an
        /// empty string when the child or the attribute is missing.
        /// </summary>
        private static string GetValueOfAttributeForChildElement(XElement parentElement, string nameChildElement, string nameAttribute)
        {
            if (parentElement == null)
            {
                throw new InvalidParameterException("parentElement");
            }

            if (string.IsNullOrEmpty(nameChildElement))
            {
                throw new InvalidParameterException("nameChildElement");
            }

            if (string.IsNullOrEmpty(nameAttribute))
            {
                throw new InvalidParameterException("nameAttribute");
            }

            string attributeValueOfChildElement = string.Empty;
            XElement childElement = parentElement.Element(nameChildElement);
            if (childElement != null)
            {
                XAttribute attributeForChildElement = childElement.Attribute(nameAttribute);
                if (attributeForChildElement != null)
                {
                    attributeValueOfChildElement = attributeForChildElement.Value;
                }
            }

            return attributeValueOfChildElement;
        }

        /// <summary>
        /// The new element's value comes from the first descendant with the feed name at any depth.
        /// A missing source element therefore gives an empty child instead of no child, so every
        /// converted item has each child, pubDate included, which AddItemsToFeed relies on.
        /// </summary>
        private static XElement CreateChildElementForItemElement(string nameChildElement, string nameFeedElement, XElement feedItem)
        {
            if (string.IsNullOrEmpty(nameChildElement))
            {
                throw new InvalidParameterException("nameChildElement");
            }

            if (string.IsNullOrEmpty(nameFeedElement))
            {
                throw new InvalidParameterException("nameFeedElement");
            }

            if (feedItem == null)
            {
                throw new InvalidParameterException("feedItem");
            }

            return new XElement(nameChildElement)
            {
                Value = GetChildElementValue(feedItem, nameFeedElement)
            };
        }

        /// <summary>
        /// To get the value for a child element from a parent element
        /// </summary>
        /// <param name="parentElement"></param>
        /// <param name="nameChildElement"></param>
        /// <returns></returns>
        private static string GetChildElementValue(XElement parentElement, string nameChildElement)
        {
            if (parentElement == null)
            {
                throw new InvalidParameterException("parentElement");
            }

            if (string.IsNullOrEmpty(nameChildElement))
            {
                throw new InvalidParameterException("nameChildElement");
            }

            // Searches descendants at any depth in document order and returns the first match's
            // Value, which joins all text inside it. Returns an empty string when there is no
            // match.
            string childElementValue = string.Empty;
            var childElementList = parentElement.Descendants(nameChildElement);
            if (childElementList != null)
            {
                List<XElement> childElements = childElementList.ToList();
                if ((childElements != null) && (childElements.Count > 0))
                {
                    XElement childElement = childElements[0];
                    childElementValue = childElement.Value;
                }
            }

            return childElementValue;
        }

        private static XElement CreateCategoryElement(string categoryName)
        {
            if (string.IsNullOrEmpty(categoryName))
            {
                throw new InvalidParameterException("categoryName");
            }

            XElement categoryElement = new XElement(ObsidianUtils.CategoryFeedElement);
            XAttribute nameAttribute = new XAttribute(ObsidianUtils.CategoryAttributeName, categoryName);
            categoryElement.Add(nameAttribute);
            return categoryElement;
        }

        /// <summary>
        /// The download date attribute records, in invariant format, when this feed element was
        /// built.
        /// </summary>
        private static XElement CreateFeedElement(string feedName)
        {
            if (string.IsNullOrEmpty(feedName))
            {
                throw new InvalidParameterException("feedName");
            }

            XElement feedElement = new XElement(ObsidianUtils.FeedFeedElement);
            XAttribute nameAttribute = new XAttribute(ObsidianUtils.FeedAttributeName, feedName);
            feedElement.Add(nameAttribute);
            feedElement.Add(new XAttribute(ObsidianUtils.FeedAttributeDownloadDate, DateTime.Now.ToString(CultureInfo.InvariantCulture)));
            return feedElement;
        }

        /// <summary>
        /// Writes the serialized document over the feed's data file, the same file GetExistingItem
        /// reads and DeleteDataFile removes. The log line is written before the argument checks, so
        /// it appears even for calls that then throw.
        /// </summary>
        private static void SaveCategoryData(string categoryName, string feedId, XDocument data)
        {
            // Logging the save time.
            LogInfo("Content for category: " + categoryName + " feed: " + feedId + " is now gettting saved at time " + DateTime.Now.ToString());

            if (string.IsNullOrEmpty(categoryName))
            {
                throw new InvalidParameterException("categoryName");
            }
            if (string.IsNullOrEmpty(feedId))
            {
                throw new InvalidParameterException("feedId");
            }
            if (data == null)
            {
                throw new InvalidParameterException("data");
            }

            string locationPath = ObsidianUtils.GetPathForCategoryData(categoryName);
            string fileName = ObsidianUtils.GetFeedDataFileName(feedId);
            TaskController.Instance.Storage.SetStringValue(locationPath, fileName, data.ToString(), false);
        }

        /// <summary>
        /// Creates new RefeshSchedule and stores it. Returns the stored file in a new document
        /// </summary>
        private static XDocument InitializeRefreshSchedule()
        {
            // Every feed except list-type feeds gets a NextRefreshTime of now, so all of them are
            // due on the first Refresh. List-type feeds are left out here, just as
            // RefreshArticleData never downloads them. The new document is saved at once.
            string initialNextRefreshTime = DateTime.Now.ToString(CultureInfo.InvariantCulture);

            XDocument refSchDoc = XDocument.Parse(ObsidianUtils.InitialXmlStringForRefreshSchedule);
            var rootElement = refSchDoc.Element(ObsidianUtils.RootElementForRefreshSchedule);

            foreach (string categoryName in SettingsConfig.Instance.ArticleDataSources.Keys)
            {
                List<ArticleDataConfig> articleDataList = SettingsConfig.Instance.ArticleDataSources[categoryName];
                foreach (ArticleDataConfig articleData in articleDataList)
                {
                    if (articleData.Type != FeedType.list)
                    {
                        string feedUniqueName = ContentRefreshTask.GetUniqueFeedName(articleData.Name, categoryName);
                        XElement uniqueNameElement = new XElement(feedUniqueName);
                        rootElement.Add(uniqueNameElement);
                        XElement elementRefreshTime = new XElement(ObsidianUtils.NextRefreshTimeElement);
                        elementRefreshTime.Value = initialNextRefreshTime;
                        uniqueNameElement.Add(elementRefreshTime);
                    }
                }
            }

            ContentRefreshTask.SaveRefreshSchedule(refSchDoc);
            return refSchDoc;
        }

        /// <summary>
        /// Errors writing to storage are logged, not thrown. The in-memory copy is replaced either
        /// way, so scheduling in this process continues from memory even if the write failed.
        /// </summary>
        private static void SaveRefreshSchedule(XDocument refSchDoc)
        {
            if (refSchDoc == null)
            {
                throw new InvalidParameterException("refSchXml");
            }

            // Need to save the document (or a copy to be precise) because this is used in other
            // calls like IsItTheRightTimeToRefresh and GetEarlierstFeedRefreshInterval
            ContentRefreshTask.refreshScheduleDoc = refSchDoc;

            try
            {
                TaskController.Instance.Storage.SetStringValue(ObsidianUtils.ContentStorageLocation,
                                                         ObsidianUtils.RefreshScheduleFileName,
                                                         refSchDoc.ToString(),
                                                         false);
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }
        }

        /// <summary>
        /// When no breaking news is available, the feed is rescheduled for now plus its configured
        /// Ttl, without the MinTtl/MaxTtl clamp, and its stored data file is deleted so no old
        /// headline is shown. MsnChannels[category] throws for an unknown category. Like any
        /// failure here, that is logged and swallowed, and then no gleam flag is written and no
        /// event is fired.
        /// </summary>
        private static void HandleBreakingNews(string category, ArticleDataConfig articleData, bool isBreakingNewsAvailable)
        {
            try
            {
                // Deleting breaking news the category, Not setting breaking news, and it is time to refresh content
                if (!isBreakingNewsAvailable)
                {
                    ContentRefreshTask.LogNextRefreshTime(category, articleData, DateTime.Now.AddMilliseconds(articleData.Ttl));
                    ContentRefreshTask.DeleteDataFile(category, articleData.Id);
                }

                ContentRefreshTask.LogInfo("Breaking news: category = " + category + "; feed = " + articleData.Name + "; available = " + isBreakingNewsAvailable.ToString());
                // The gleam flag is written for both outcomes under the channel's button id, and the
                // update event is then fired with that id so the button can change how it is shown.
                string buttonId = SettingsConfig.Instance.MsnChannels[category].Id;
                App.Storage.SetBooleanValue(ObsidianUtils.BreakingNewsGleam, buttonId, isBreakingNewsAvailable, false);
                ToolbarEvents.Instance.FireBreakingNewsUpdate(buttonId);
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException("HandleBreakingNews()::" + ex.ToString());
            }
        }

        /// <summary>
        /// Removes the file that SaveCategoryData writes for this feed.
        /// </summary>
        private static void DeleteDataFile(string category, string feedId)
        {
            string locationPath = ObsidianUtils.GetPathForCategoryData(category);
            string fileName = ObsidianUtils.GetFeedDataFileName(feedId);
            TaskController.Instance.Storage.DeleteValue(locationPath, fileName, false);
        }

        /// <summary>
        /// Compares the title and link of the first item in the new and the stored documents, found
        /// through the RSS element constants. The result is NotAvailable when there is no new
        /// document or its title or link is empty, and SameAsExisting when both match exactly,
        /// case-sensitive. Otherwise it is Available, including when nothing was stored before. A
        /// document without the expected path throws inside its try block, which is logged and
        /// leaves that side's values null.
        /// </summary>
        private static BreakingNewsStatus IsBreakingNewsAvailable(XDocument newData, XDocument existingData)
        {
            BreakingNewsStatus result = BreakingNewsStatus.NotAvailable;
            if (newData != null)
            {
                // get first item from existing data
                string existingTitle = null;
                string existingLink = null;

                if (existingData != null)
                {
                    // parse existing
                    try
                    {
                        var existingItem = existingData.Element(ObsidianUtils.RSSCategoryFeedElement).Element(ObsidianUtils.RSSFeedElement).Element(ObsidianUtils.RSSItemFeedElement);
                        existingTitle = (string)existingItem.Element(ObsidianUtils.RSSTitleFeedElement);
                        existingLink = (string)existingItem.Element(ObsidianUtils.RSSLinkFeedElement);
                    }
                    catch (Exception ex)
                    {
                        ContentRefreshTask.LogException("IsBreakingNewsAvailable: Error parsing existing data - " + ex.ToString());
                    }
                }
                
                // get first item from new data
                string newTitle = null;
                string newLink = null;

                // parse new
                try
                {
                    var newItem = newData.Element(ObsidianUtils.RSSCategoryFeedElement).Element(ObsidianUtils.RSSFeedElement).Element(ObsidianUtils.RSSItemFeedElement);
                    newTitle = (string)newItem.Element(ObsidianUtils.RSSTitleFeedElement);
                    newLink = (string)newItem.Element(ObsidianUtils.RSSLinkFeedElement);
                }
                catch (Exception ex)
                {
                    ContentRefreshTask.LogException("IsBreakingNewsAvailable: Error parsing new data - " + ex.ToString());
                }

                // exit if title or link contains error
                if ((!string.IsNullOrEmpty(newTitle)) &&
                    (!string.IsNullOrEmpty(newLink)))
                {
                    // compare title then link
                    if ((existingTitle == newTitle) && (existingLink == newLink))
                    {
                        result = BreakingNewsStatus.SameAsExisting;
                    }
                    else
                    {
                        result = BreakingNewsStatus.Available;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the first descendant with the given name under each parent, ignoring case.
        /// Enumerable.First throws when either parent has no such descendant; the exception is
        /// logged and the elements count as different.
        /// </summary>
        private static bool CompareChildElements(XElement firstParentElement, XElement secParentElement, string nameChildElement)
        {
            if (string.IsNullOrEmpty(nameChildElement))
            {
                return false;
            }
            
            bool elementsAreEqual = false;
            try
            {
                if ((firstParentElement != null) && (secParentElement != null))
                {
                    XElement firstChildElement = firstParentElement.Descendants(nameChildElement).First();
                    if (firstChildElement != null)
                    {
                        XElement secChildElement = secParentElement.Descendants(nameChildElement).First();
                        if ((secChildElement != null) && (String.Equals(firstChildElement.Value, secChildElement.Value, StringComparison.OrdinalIgnoreCase) == true))
                        {
                            elementsAreEqual = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }

            return elementsAreEqual;
        }

        private static string GetCustomizedLink(ArticleDataConfig articleData, string link, string guid)
        {
            if (articleData == null)
            {
                throw new InvalidParameterException("articleData");
            }

            string result = link;
            StringBuilder customizedLink = new StringBuilder();
            try
            {
                // The guid replaces the link only when the feed is configured for it and the guid
                // is itself an absolute URI.
                bool getArticleLinkFromGuid = articleData.GetArticleLinkFromGuid;
                bool clearExistingLinkParameters = articleData.ClearExistingLinkParameters;
                string queryParameters = articleData.AdditionalLinkParameters;

                // first check guid
                if (getArticleLinkFromGuid && !string.IsNullOrEmpty(guid) && Uri.IsWellFormedUriString(guid, UriKind.Absolute))
                {
                    result = guid;
                }

                if (!string.IsNullOrEmpty(result))
                {
                    // remove whitespaces before and after the URL
                    result = result.Trim();

                    // then parse link
                    int linkExtender = result.LastIndexOf("?", StringComparison.OrdinalIgnoreCase);
                    int linkAnchor = result.LastIndexOf("#", StringComparison.OrdinalIgnoreCase);
                    string linkParameters = string.Empty;
                    string linkBase = string.Empty;
                    string linkFragment = string.Empty;

                    // A '#' that comes before the last '?' is not treated as a fragment;
                    // everything after the '?' then counts as parameters.
                    if (linkExtender == -1)
                    {
                        if (linkAnchor == -1)
                        {
                            linkBase = result + "?";
                        }
                        else
                        {
                            linkBase = result.Substring(0, linkAnchor) + "?";
                            linkFragment = result.Substring(linkAnchor);
                        }
                    }
                    else
                    {
                        if ((linkAnchor == -1) || (linkAnchor < linkExtender))
                        {
                            linkBase = result.Substring(0, linkExtender + 1);
                            linkParameters = result.Substring(linkExtender + 1) + "&";
                        }
                        else
                        {
                            linkBase = result.Substring(0, linkExtender + 1);
                            linkParameters = result.Substring(linkExtender + 1, linkAnchor - linkExtender - 1) + "&";
                            linkFragment = result.Substring(linkAnchor);
                        }
                    }

                    if (!string.IsNullOrEmpty(linkBase))
                    {
                        customizedLink.Append(linkBase);
                    }

                    if (!clearExistingLinkParameters)
                    {
                        customizedLink.Append(linkParameters);
                    }

                    if (!string.IsNullOrEmpty(queryParameters))
                    {
                        customizedLink.Append(queryParameters);
                    }

                    if (!string.IsNullOrEmpty(linkFragment))
                    {
                        customizedLink.Append(linkFragment);
                    }
                }
            }
            catch (Exception ex) 
            {
                ContentRefreshTask.LogException("Exception in GetCustomizedLink" + ex.ToString());
            }

            return customizedLink.ToString();
        }

        /// <summary>
        /// Informational traces are written only when EnableLogging is set in the content refresh
        /// settings.
        /// </summary>
        private static void LogInfo(string message)
        {
            if (SettingsConfig.Instance.ContentRefreshSettings.EnableLogging == true)
            {
                Tracing.Instance.LogTrace(Tracing.TraceInfo, "ContentRefresh", message);
            }
        }

        /// <summary>
        /// Errors use the same EnableLogging switch, so with logging off, failures caught in this
        /// class leave no trace.
        /// </summary>
        private static void LogException(string message)
        {
            if (SettingsConfig.Instance.ContentRefreshSettings.EnableLogging == false)
            {
                return;
            }

            Tracing.Instance.LogTrace(Tracing.TraceError, "ContentRefresh", message);
        }

        /// <summary>
        /// Converts a sports breaking news feed to the RSS format understood by obsidian.
        /// </summary>
        private static XDocument ConvertSportsBreakingNewsFeed(XDocument xmlDoc)
        {
            // Turns a sports feed into a minimal RSS 2.0 document with one item. The title comes
            // from the first field element whose key attribute is "short_title", the link from the
            // url attribute of the first content element, and the description is empty. If either
            // value is missing, the input is returned unchanged. A field without a key attribute
            // throws; ProcessTextDownload calls this inside its parse try block, so it then keeps
            // the unconverted document.
            if (xmlDoc == null)
            {
                throw new InvalidParameterException("xmlDoc");
            }

            string title = string.Empty;
            string link = string.Empty;
            var titleElementList = xmlDoc.Descendants("field").Where(c => c.Attribute("key").Value == "short_title");

            if (titleElementList != null)
            {
                IEnumerator<XElement> titleListEnum = titleElementList.GetEnumerator();
                titleListEnum.MoveNext();
                var titleElement = titleListEnum.Current;
                if (titleElement != null)
                {
                    title = titleElement.Value;
                }
            }

            var linkElementList = xmlDoc.Descendants("content").Attributes("url");

            if (linkElementList != null)
            {
                var linkElementListParsed = linkElementList.ToList();
                if ((linkElementListParsed != null) && (linkElementListParsed.Count > 0))
                {
                    XAttribute linkElement = linkElementListParsed[0];
                    link = linkElement.Value;
                }
            }

            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(link))
            {
                return xmlDoc;
            }

            var convertedXmlDoc = new XDocument(
                new XElement("rss",
                    new XAttribute("version", "2.0"),
                        new XElement("channel",
                                   new XElement("item",
                                        new XElement("title", title),
                                        new XElement("description", string.Empty),
                                        new XElement("link", link)))));

            return convertedXmlDoc;
        }

        /// <summary>
        /// The key is the feed name followed directly by the category name, matching
        /// UpdateUsageData. A feed never used reads as DateTime.MinValue. usage must already be
        /// loaded by LoadUsageData, which Refresh calls at the start of each cycle.
        /// </summary>
        private static DateTime GetLastUsedDate(string category, string feed)
        {
            DateTime lastUsed;
            if (!usage.TryGetValue(feed + category, out lastUsed))
            {
                lastUsed = DateTime.MinValue; // Sun Jan 1 00:00:00 1
            }
            
            return lastUsed;
        }

        /// <summary>
        /// Accepts only names that end in the png or jpg extension constants, ignoring case.
        /// </summary>
        private static bool IsSupportedImageType(string imageName)
        {
            bool isSupportedImageType = false;
            string[] extensions = new string[] { ObsidianUtils.ImagePngFileExtension, ObsidianUtils.ImageJpgFileExtension};
            if (imageName.EndsWith(extensions[0], StringComparison.OrdinalIgnoreCase) 
                   || imageName.EndsWith(extensions[1], StringComparison.OrdinalIgnoreCase))
            {
                isSupportedImageType = true;
            }

            return isSupportedImageType;
        }

        /// <summary>
        /// Content that was never used (DateTime.MinValue) is not stale. Otherwise it becomes stale
        /// once the idle time exceeds StaleTimeInterval milliseconds. Example: with an interval of
        /// 172800000, which is two days, content last opened three days ago is stale.
        /// </summary>
        private static bool IsContentStale(string category, string feed)
        {
            if (string.IsNullOrEmpty(category) || string.IsNullOrEmpty(feed))
            {
                throw new ArgumentNullException();
            }

            bool isContentStale = false;
            DateTime lastUsed = ContentRefreshTask.GetLastUsedDate(category, feed);
            if (lastUsed != DateTime.MinValue)
            {
                double idleTime = DateTime.Now.Subtract(lastUsed).TotalMilliseconds;
                isContentStale = idleTime > SettingsConfig.Instance.ContentRefreshSettings.StaleTimeInterval;
            }

            return isContentStale;
        }

        /// <summary>
        /// Title and link are both searched at any depth. The link must pass IsValidUrl, so an item
        /// with a relative link or an unsupported scheme is dropped.
        /// </summary>
        private static bool IsValidFeedItem(XElement feedItem)
        {
            // If no feedItem then not valid
            bool isValidFeedItem = false;
            if (feedItem != null)
            {
                // If no title element it is obviously not valid
                string title = ContentRefreshTask.GetChildElementValue(feedItem, "title");
                if (!string.IsNullOrEmpty(title))
                {
                    // If the link element exists then check there exists a valid URL
                    string link = ContentRefreshTask.GetChildElementValue(feedItem, "link");
                    isValidFeedItem = ContentRefreshTask.IsValidUrl(link);
                }
            }

            return isValidFeedItem;
        }

        /// <summary>
        /// Replaces the shared map with the usage data read from app storage; each Refresh calls
        /// this before any feed is scheduled.
        /// </summary>
        private static void LoadUsageData()
        {
            usage = ObsidianUtils.GetUsageData(App.Storage);
        }

        /// <summary>
        /// Marks the feed as used now under the feed+category key that GetLastUsedDate reads.
        /// </summary>
        private static void UpdateUsageData(string categoryName, string feedName)
        {
            usage[feedName + categoryName] = DateTime.Now;
        }
        #endregion

        #region Cleanup methods
        /// <summary>
        /// Runs after every download of a cycle has finished, so each active list holds the names
        /// used by the feed's newest items. Feeds with no entry in activeFeedImages are skipped. A
        /// feed whose text download failed keeps its earlier list, so its images stay on disk.
        /// </summary>
        private void CleanUpImages()
        {
            // Every time we clean up images we should clean if there are categories deleted
            // Should make sure we add cleanup variable for every image added
            foreach (string category in SettingsConfig.Instance.ArticleDataSources.Keys)
            {
                foreach (ArticleDataConfig articleData in SettingsConfig.Instance.ArticleDataSources[category])
                {
                    string uniqueFeedName = ContentRefreshTask.GetUniqueFeedName(articleData.Name, category);
                    if (activeFeedImages.ContainsKey(uniqueFeedName))
                    {
                        string imageDirectoryPath = ContentRefreshTask.GetImageDirectoryPath(category, articleData.Id);
                        List<string> fileNames = TaskController.Instance.Storage.EnumKey(imageDirectoryPath,
                                                                                      false,
                                                                                      FileTypeFilter.FilesOnly);
                        if ((fileNames != null) && (fileNames.Count > 0))
                        {
                            foreach (string fileName in fileNames)
                            {
                                if (!activeFeedImages[uniqueFeedName].Contains(fileName))
                                {
                                    Tracing.Instance.LogTrace(Tracing.TraceInfo, "ContentRefreshTask.cs ", "CleanUpImages(): Deleting " + imageDirectoryPath + "\\" + fileName);
                                    TaskController.Instance.Storage.DeleteValue(imageDirectoryPath, fileName, false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every folder under ContentStorageLocation is treated as a category. The whole folder is
        /// deleted when its name is not a configured channel or the channel's button is disabled,
        /// and that category's feeds are removed from the schedule. The schedule is saved once at
        /// the end if anything changed, and the cleanup flag is cleared.
        /// </summary>
        private void CleanupDisabledButtonsData()
        {
            List<string> popupsInLayout = ContentRefreshTask.DisabledButtons;
            XDocument refreshScheduleDoc = ContentRefreshTask.GetRefreshSchedule();
            bool isContentManagementXmlModified = false;
            MsnChannelConfig channelConfig;

            // Delete content references for all popups that are stored in file system
            // but are disabled in current configuration
            List<string> popupsFilesInStorage = App.Storage.EnumKey(ObsidianUtils.ContentStorageLocation, false, FileTypeFilter.FoldersOnly);
            foreach (string popup in popupsFilesInStorage)
            {
                if (!SettingsConfig.Instance.MsnChannels.TryGetValue(popup, out channelConfig) || popupsInLayout.Contains(channelConfig.Id))
                {
                    ContentRefreshTask.LogInfo(string.Format(CultureInfo.InvariantCulture, "Deleting the data for category {0}", popup));
                    try
                    {
                        App.Storage.DeleteKey(ObsidianUtils.ContentStorageLocation + "\\" + popup, false);
                        RemoveFeedsFromRefreshSchedule(popup, ref refreshScheduleDoc, ref isContentManagementXmlModified);
                    }
                    catch (Exception ex)
                    {
                        ContentRefreshTask.LogException(string.Format(CultureInfo.InvariantCulture,
                                                                    "Exception while trying to delete the data for category {0}, the exception details are {1} ", popup,
                                                                    ex.ToString()));
                    }
                }
            }

            if (isContentManagementXmlModified)
            {
                ContentRefreshTask.SaveRefreshSchedule(refreshScheduleDoc);
            }

            this.isCleanUpDisabledButtonsData = false;
        }

        /// <summary>
        /// Only feeds recorded in feedOrder are removed, and feedOrder holds only the categories
        /// Refresh has seen in this instance.
        /// </summary>
        private void RemoveFeedsFromRefreshSchedule(string categoryName, ref XDocument refSchDoc, ref bool isDocModified)
        {
            if (string.IsNullOrEmpty(categoryName))
            {
                return;
            }

            List<string> feedNames = null;
            if (feedOrder.TryGetValue(categoryName, out feedNames))
            {
                foreach (var feedName in feedNames)
                {
                    ContentRefreshTask.RemoveFeedFromRefreshSchedule(ContentRefreshTask.GetUniqueFeedName(feedName, categoryName), ref refSchDoc, ref isDocModified);
                }
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// The timer is disarmed first so nothing fires while the cycle runs; the normal rearm
        /// happens in ScheduleRefreshTimer once all downloads finish. If Refresh throws, the timer
        /// is rearmed with CatastrophicTimerInterval, so refreshing resumes after ten minutes.
        /// </summary>
        private void OnRefreshTimerTick(object stateInfo)
        {
            if (this.refreshTimer != null)
            {
                this.refreshTimer.Change((int)Timeout.Infinite, (int)Timeout.Infinite);
            }

            EtwTrace etwTrace = null;
            try
            {
                etwTrace = Tracing.Instance.BeginTrace(Tracing.TracePerformance, "ContentRefreshTask", "Refreshing the content refresh data");
                Refresh();
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
                if (this.refreshTimer != null)
                {
                    this.refreshTimer.Change(CatastrophicTimerInterval, (int)Timeout.Infinite);
                }
            }
            finally
            {
                Tracing.EndTrace(etwTrace);
            }
        }

        // All Call back Event handlers are here
        private void OnDownloadComplete(IDownloadRequest downloadRequest)
        {
            // While downloads are stopped, results are thrown away, but the counter is still
            // lowered under the same lock as ProcessDownload so the count stays correct for the
            // next cycle.
            if (this.isStopDownloading)
            {
                lock (this.lockObj)
                {
                    this.requestCounter--;
                }

                downloadRequest.Dispose();
                return;
            }

            this.ProcessDownload(downloadRequest);
        }
        #endregion

        #region Core - Methods which are critical to avoid regression
        // This starts the download of data for each feed per category.
        // after the data is downloaded, the call back method OnDownlaodComplete
        // will be called where the content will be processed(stored and extra properties
        // like sub-article links calculated)
        private void Refresh()
        {
            // areAllFeedsRead is cleared before any request is issued, so downloads completing
            // while the loop runs cannot end the cycle early. The finally block sets it again and
            // runs the completion check itself, which also ends a cycle in which no feed was due.
            LogInfo("Starting to refresh the channel data.");
            this.areAllFeedsRead = false;
            this.relaunchRefresh = false; // resetting the relaunch flag
            this.requestCounter = 0;

            try
            {
                if (ContentRefreshTask.IsFirstRun)
                {
                    this.firstDownloadTrace = Tracing.Instance.BeginTrace(Tracing.TracePerformance, "ContentRefreshTask.cs", "First download of content after install.");
                }

                XDocument refreshScheduleDoc = ContentRefreshTask.GetRefreshSchedule();

                bool isRefreshScheduleModified = false;
                MsnChannelConfig channelConfig;
                var disabledButtons = ContentRefreshTask.DisabledButtons;
                ContentRefreshTask.LoadUsageData();

                // Categories and feeds are visited in configuration order. That order is recorded
                // in feedOrder, which ProcessRssFeedData uses to place feed elements.
                foreach (string categoryName in SettingsConfig.Instance.ArticleDataSources.Keys)
                {
                    if (this.isStopDownloading)
                    {
                        ContentRefreshTask.LogInfo("Refresh Break triggered ! exiting.");
                        break;
                    }

                    // this is to stop refreshing of disabled categories.
                    if ((SettingsConfig.Instance.MsnChannels.TryGetValue(categoryName, out channelConfig)) && 
                        ((disabledButtons == null) || (!disabledButtons.Contains(channelConfig.Id))))
                    { 
                        // this is to maintain feed order
                        if (!this.feedOrder.ContainsKey(categoryName))
                        {
                            // first time seeing this particular category
                            this.feedOrder.Add(categoryName, new List<string>());
                        }

                        List<ArticleDataConfig> articleDataList = SettingsConfig.Instance.ArticleDataSources[categoryName];
                        foreach (ArticleDataConfig articleData in articleDataList)
                        {
                            // A feed name is added only once, so feedOrder keeps the order in
                            // which each feed was first seen.
                            if (!this.feedOrder[categoryName].Contains(articleData.Name))
                            {
                                this.feedOrder[categoryName].Add(articleData.Name);
                            }

                            // Without a schedule document, every feed is treated as due.
                            bool isItTheRightTimeToRefresh = true;
                            if (refreshScheduleDoc != null)
                            {
                                isItTheRightTimeToRefresh = ContentRefreshTask.IsItTheRightTimeToRefresh(refreshScheduleDoc, categoryName, articleData, ref isRefreshScheduleModified);
                            }

                            if (this.isStopDownloading)
                            {
                                ContentRefreshTask.LogInfo("Refresh Break triggered ! exiting.");
                                break;
                            }

                            if (isItTheRightTimeToRefresh)
                            {
                                this.RefreshArticleData(articleData, categoryName);
                            }
                            else
                            {
                                ContentRefreshTask.LogInfo(String.Format(CultureInfo.InvariantCulture, "Not refreshing feed {0} and category {1}", articleData.Name, categoryName));
                            }
                        }
                    }
                }

                // Saved here only when IsItTheRightTimeToRefresh removed a stale marker. Schedule
                // updates caused by downloads are saved separately by LogNextRefreshTime.
                if (isRefreshScheduleModified)
                {
                    ContentRefreshTask.SaveRefreshSchedule(refreshScheduleDoc);
                }
            }
            catch (InvalidParameterException ex)
            {
                // Only InvalidParameterException is handled here. Other exceptions reach
                // OnRefreshTimerTick after the finally block has run.
                ContentRefreshTask.LogException("Refresh()" + ex.ToString());
            }
            finally
            {
                ContentRefreshTask.LogInfo("Finished reading ArticleDataSource checking for download completion.");
                this.areAllFeedsRead = true;
                this.CheckIfAllDownloadsAreComplete();
            }
        }

        /// <summary>
        /// Disarms without disposing, so ScheduleRefreshTimer or GetContent can arm the timer again
        /// later.
        /// </summary>
        private void StopRefreshTimer()
        {
            if (this.refreshTimer != null)
            {
                ContentRefreshTask.LogInfo("Stopping the refresh timer");
                this.refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Returns the feed's position within its category in configuration order, or -1 when
        /// Refresh has not seen the category or the feed.
        /// </summary>
        private int GetDefinedIndexOfFeed(string categoryName, string feedName)
        {
            int definedIndex = -1;
            if (this.feedOrder.ContainsKey(categoryName))
            {
                definedIndex = this.feedOrder[categoryName].IndexOf(feedName);
            }

            return definedIndex;
        }

        /// <summary>
        /// This method gets the content. Checks if it is the first run of the app. If yes,
        /// the GetContent(refresh) is called almost immediately else scheduled to be 
        /// called in the future.
        /// </summary>
        private void GetContent()
        {
            // Loads the disabled buttons before the first tick. The first tick waits
            // FirstRunWaitTime on a fresh install and SubsequentRunWaitTime otherwise.
            DisabledButtons = ObsidianUtils.GetDisabledButtons(App.Storage);
            if (ContentRefreshTask.IsFirstRun)
            {
                this.refreshTimer.Change(SettingsConfig.Instance.ContentRefreshSettings.FirstRunWaitTime, (int)Timeout.Infinite);
            }
            else
            {
                LogInfo("ScheduleSubsequentRun with an interval of " + SettingsConfig.Instance.ContentRefreshSettings.SubsequentRunWaitTime.ToString(CultureInfo.InvariantCulture));
                this.refreshTimer.Change(SettingsConfig.Instance.ContentRefreshSettings.SubsequentRunWaitTime, (int)Timeout.Infinite);
            }
        }

        /// <summary>
        /// This method creates a download request for the feed and passes it on 
        /// to the DownloadManager instance
        /// </summary>
        private void RefreshArticleData(ArticleDataConfig articleData, string categoryName)
        {
            if (articleData == null)
            {
                throw new InvalidParameterException("articleData");
            }

            if (string.IsNullOrEmpty(categoryName))
            {
                throw new InvalidParameterException("categoryName");
            }

            // List-type feeds are never downloaded. A request is counted only when the URL parses
            // as absolute; a bad URL is logged, the feed is skipped this cycle, and its schedule
            // is not changed.
            if (articleData.Type != FeedType.list)
            {
                Uri url;
                if (Uri.TryCreate(articleData.Url, UriKind.Absolute, out url))
                {
                    LogInfo(Utilities.FormatTraceMessage(categoryName, articleData.Name, " Content refresh starting at" + DateTime.Now.ToString(CultureInfo.InvariantCulture)));
                    EtwTrace downloaderTrace = Tracing.Instance.BeginTrace(Tracing.TracePerformance, "ContentRefreshTask", Utilities.FormatTraceMessage(categoryName, articleData.Name, "Sending and Receiving request"));
                    // OnDownloadComplete is passed as the completion callback, which leads to
                    // ProcessDownload.
                    ContentRefreshDownloadRequest downloadRequest = new ContentRefreshDownloadRequest(categoryName, articleData, url, DownloadType.Text, string.Empty, this.OnDownloadComplete, articleData.UseCache, downloaderTrace);
                    this.requestCounter++;
                    DownloadManager.Instance.DownloadContent(downloadRequest);
                }
                else
                {
                    LogInfo(Microsoft.Msn.PlatformExtension.Utilities.FormatTraceMessage(categoryName, articleData.Name, " Unable to start content refresh because of a bad URL"));
                }
            }
        }

        /// <summary>
        /// This method processes the download(written one) by the externla DownloadManager.
        /// This method checks for the download type(text or image) and takes necesary action.
        /// If image, the image is saved in the CategoryName_FeedImages folder
        /// If it is a text download, Breaking news content is stored at articleData store for
        /// the corresponding category. Children count in case of feedlist and ATOM is added here
        /// and is stored in this store.
        /// </summary>
        /// <param name="downloadRequest"></param>
        private void ProcessDownload(IDownloadRequest downloadRequest)
        {
            // The whole handler runs under lockObj, so completed downloads are processed one at a
            // time, and image requests issued while a text download is processed raise
            // requestCounter inside this lock. The counter is lowered first and the completion
            // check runs last, after the request is disposed, so a cycle can end only after this
            // result has been stored.
            lock (this.lockObj)
            {
                this.requestCounter--;

                ContentRefreshDownloadRequest contentRefreshDownloadRequest = downloadRequest as ContentRefreshDownloadRequest;
                if ((contentRefreshDownloadRequest != null) && (contentRefreshDownloadRequest.EtwTrace != null))
                {
                    Tracing.EndTrace(contentRefreshDownloadRequest.EtwTrace);
                }

                switch (downloadRequest.DownloadType)
                {
                    // Downloaded image is saved in the catageoryName_ImagesFolder
                    case DownloadType.Image:
                        ContentRefreshTask.SaveImage(downloadRequest);
                        break;

                    // Downloaded text is parsed into ArticleDataStructures which
                    // are used by Obsidian to show articles.
                    case DownloadType.Text:
                    default:
                        this.ProcessTextDownload(downloadRequest);
                        break;
                }

                downloadRequest.Dispose();
                this.CheckIfAllDownloadsAreComplete();
            }
        }

        /// <summary>
        /// Turns a text response into stored feed data and a new schedule entry. An empty response
        /// or XML that cannot be parsed counts as a failure and starts the error backoff; a valid
        /// document is rewritten, stored and announced.
        /// </summary>
        private void ProcessTextDownload(IDownloadRequest downloadRequest)
        {
            EtwTrace downloaderTrace = null;

            try
            {
                ContentRefreshDownloadRequest contRefrDownloadRequest = downloadRequest as ContentRefreshDownloadRequest;
                if ((contRefrDownloadRequest == null) || (downloadRequest.DownloadType != DownloadType.Text))
                {
                    return;
                }

                ArticleDataConfig articleData = contRefrDownloadRequest.ArticleData;
                string feedName = articleData.Name;
                bool isBreakingNews = articleData.BreakingNews;
                string categoryName = contRefrDownloadRequest.CategoryName;
                LogInfo("processing the download for category " + categoryName + " and feed " + feedName + " URL: " + contRefrDownloadRequest.Uri.ToString());
                downloaderTrace = Tracing.Instance.BeginTrace(Tracing.TracePerformance, "ContentRefreshTask", Utilities.FormatTraceMessage(contRefrDownloadRequest.CategoryName, feedName, "ProcessTextDownload"));

                // get content and throw responseReceived event
                if ((downloadRequest.DownloadResponse == null) || string.IsNullOrEmpty(downloadRequest.DownloadResponse.ToString()))
                {
                    // The failure is scheduled with MinValue, which starts the error backoff. For
                    // breaking news, the later HandleBreakingNews call overwrites that entry with
                    // now plus Ttl, which also clears the backoff. The return skips
                    // ComputeAndLogNextRefreshTime.
                    LogInfo("Content refresh for category " + categoryName + " and feed " + feedName + "was a failure as the response received was null");
                    ContentRefreshTask.LogNextRefreshTime(categoryName, articleData, DateTime.MinValue);
                    if (isBreakingNews)
                    {
                        ContentRefreshTask.HandleBreakingNews(categoryName, articleData, false);
                    }
                    return;
                }

                // Stays null when parsing fails. If the sports conversion throws, the parsed but
                // unconverted document stays in place.
                XDocument xmlDoc = null;
                try
                {
                    xmlDoc = XDocument.Parse(contRefrDownloadRequest.DownloadResponse.ToString());
                    if (isBreakingNews && (articleData.BreakingNewsType == BreakingNewsFeedType.Tds))
                    {
                        xmlDoc = ContentRefreshTask.ConvertSportsBreakingNewsFeed(xmlDoc);
                    }
                }
                catch (Exception ex)
                {
                    LogInfo("Content refresh for category " + contRefrDownloadRequest.CategoryName + "and feed " + feedName + "was a failure as the response was not in a valid xml format.");
                    LogException(ex.ToString());
                }

                // We do not need to check with old DOM because 
                // 1. The catRefreshTimeout would be increased, so donloading would not be triggered when IsRefreshed() is executed.
                // 2. Old DOM will be used to show the older data anyway.

                if (xmlDoc != null)
                {   
                    // check for the validity of the downloaded xml
                    if (IsValidDom(xmlDoc))
                    {
                        // Get existig data for feed to check if we missed any breakingNews
                        XDocument existingData = null;
                        // The stored copy must be read before SaveCategoryData overwrites the same
                        // file; otherwise the comparison below would always find the new headline.
                        // A stored file that cannot be parsed throws here, and the outer catch
                        // ends the processing of this download.
                        if (isBreakingNews)
                        {
                            string existingItem = ContentRefreshTask.GetExistingItem(categoryName, articleData.Id);
                            if (existingItem != null)
                            {
                                existingData = XDocument.Parse(existingItem);
                            }
                        }

                        // Clear images for this category and articleData combination from active image list
                        XDocument toSaveToStoreDoc = null;
                        // Clears the feed's active image names before ProcessRssFeedData adds the
                        // image names of the new items.
                        this.RemoveImageFromActiveList(categoryName, feedName);
                        this.ProcessRssFeedData(xmlDoc, categoryName, feedName, ref toSaveToStoreDoc, articleData);
                        // toSaveToStoreDoc starts null, so ProcessRssFeedData builds a new
                        // document that holds only this feed; the feed's stored file is replaced,
                        // not merged.
                        ContentRefreshTask.SaveCategoryData(categoryName, articleData.Id, toSaveToStoreDoc);

                        // Set New Channel gleam
                        this.SetNewButtonGleamRegKey(categoryName);

                        // Fire an event to the object whose method needs to be called when the feed is arrived.
                        ToolbarEvents.Instance.FireFlyoutContentDownloaded(categoryName + "|" + contRefrDownloadRequest.ArticleData.Id);

                        // If this feed is a breaking news feed
                        // Update the substate array to mark this category as breaking news
                        if (isBreakingNews)
                        {
                            // SameAsExisting calls nothing, so the gleam flag keeps its earlier
                            // value. In the NotAvailable branch, the schedule entry that
                            // HandleBreakingNews writes is then replaced by
                            // ComputeAndLogNextRefreshTime below.
                            BreakingNewsStatus isAvailable = ContentRefreshTask.IsBreakingNewsAvailable(toSaveToStoreDoc, existingData);
                            if (isAvailable == BreakingNewsStatus.Available)
                            {
                                ContentRefreshTask.HandleBreakingNews(categoryName, articleData, true);
                            }
                            else if ((isAvailable == BreakingNewsStatus.NotAvailable))
                            {
                                // Since, the breaking news could be deleted reguardless sent this as part of else (dont reseti the breaking news refreshtime to 0 either).
                                ContentRefreshTask.HandleBreakingNews(categoryName, articleData, false);
                            }
                        }

                        ContentRefreshTask.LogInfo("Content refresh for category " + categoryName + " and feed " + feedName + "was a success");
                    }
                    else if (isBreakingNews)
                    {
                        // An invalid breaking-news document still falls through to
                        // ComputeAndLogNextRefreshTime, which then schedules the feed from its
                        // ttl.
                        ContentRefreshTask.LogInfo("No items in breaking news feed category " + categoryName + " and feed " + feedName);
                        ContentRefreshTask.HandleBreakingNews(categoryName, articleData, false);
                    }
                    else
                    {
                        ContentRefreshTask.LogInfo("Content refresh for category " + categoryName + " and feed " + feedName + "was a failure as the dom after parsing the xml is not valid.");
                    }
                }
                else
                {
                    if (isBreakingNews)
                    {
                        // With breaking news that cannot be parsed, the schedule keeps the now
                        // plus Ttl written by HandleBreakingNews, because the return skips the
                        // backoff.
                        ContentRefreshTask.HandleBreakingNews(categoryName, articleData, false);
                        return;
                    }
                    else
                    {
                        ContentRefreshTask.LogInfo("Content refresh for category " + contRefrDownloadRequest.CategoryName + "and feed " + feedName + "was a failure as the dom after parsing the xml is not valid.");
                    }
                }

                // Runs for successes and for parse failures of other feeds; a null document
                // selects the error backoff.
                ContentRefreshTask.ComputeAndLogNextRefreshTime(xmlDoc, contRefrDownloadRequest, feedName, articleData);
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }
            finally
            {
                // end trace
                if (downloaderTrace != null)
                {
                    Tracing.EndTrace(downloaderTrace);
                }
            }
        }

        /// <summary>
        /// Runs once per category per instance. For channels with NewButtonGleam, it creates the
        /// NewButtonClicked flag as false only when storage holds no value, so an existing true is
        /// never reset.
        /// </summary>
        private void SetNewButtonGleamRegKey(string categoryName)
        {
            bool val;
            if (!this.gleamButtonList.TryGetValue(categoryName, out val))
            {
                MsnChannelConfig channelConfig;
                if (SettingsConfig.Instance.MsnChannels.TryGetValue(categoryName, out channelConfig) && channelConfig.NewButtonGleam)
                {
                    // New gleam key does not exist for this button so initialize it
                    if (App.Storage.GetBooleanValue("NewButtonClicked", channelConfig.Id, false) == null)
                    {
                        App.Storage.SetBooleanValue("NewButtonClicked", channelConfig.Id, false, false);
                    }
                }

                this.gleamButtonList[categoryName] = true;
            }
        }

        /// <summary>
        /// This method starts the refresh timer after a time equal to the 
        /// earliest feed time to be refreshed in the future.
        /// </summary>
        private void ScheduleRefreshTimer()
        {
            EtwTrace executingTrace = Tracing.Instance.BeginTrace(Tracing.TracePerformance, "ContentRefreshTask", "Processing method ScheduleRefreshTimer");

            int earliestRefreshInterval = 0;

            // The timer is not rearmed while a cycle is running, that is, while feeds are still
            // being read or requests are outstanding. The completion check calls this again when
            // the cycle ends, and a relaunch requested in the meantime is honoured then, because
            // relaunchRefresh stays set.
            if (!this.areAllFeedsRead || (this.requestCounter != 0))
            {
                LogInfo("Not scheduling the refresh timer as it is currently running");
                Tracing.EndTrace(executingTrace);
                return;
            }

            if (this.isStopDownloading)
            {
                LogInfo("Not scheduling the refresh timer as downloads are stopped in content refresh");
                Tracing.EndTrace(executingTrace);
                return;
            }

            // A relaunch fires at once, with the delay left at zero.
            if (this.relaunchRefresh)
            {
                LogInfo("Relaunching the refresh cyle");
            }
            else
            {
                // Example: if the earliest feed is overdue by 5000 ms the interval is -5000, and
                // with a minimum of 60000 the timer is set to 60000; an earliest time two hours
                // ahead gives 7200000. IsFirstRun is cleared only on this path, so a relaunch
                // during the first cycle keeps the first-run behaviour.
                int earliestValSinceNow = ContentRefreshTask.GetEarliestFeedRefreshInterval();
                int minimumRefreshIntervalFromSettings = ContentRefreshTask.GetMinimumRefreshIntervalFromSettings();
                if (earliestValSinceNow < minimumRefreshIntervalFromSettings)
                {
                    earliestRefreshInterval = minimumRefreshIntervalFromSettings;
                }
                else
                {
                    earliestRefreshInterval = earliestValSinceNow;
                }

                // Logging Proposed Refresh Time
                LogInfo("starting the refresh timer with " + earliestRefreshInterval.ToString(CultureInfo.InvariantCulture) + " ms interval");
                ContentRefreshTask.IsFirstRun = false;
            }

            this.refreshTimer.Change(earliestRefreshInterval, (int)Timeout.Infinite);
            Tracing.EndTrace(executingTrace);
        }

        /// <summary>
        /// Builds the stored document for one feed: a Category root, created when
        /// categoryDataXmlDoc is null, that holds this feed's element, whose items come from
        /// AddItemsToFeed. An existing element for the feed is removed and rebuilt, not updated. A
        /// failure while adding items is logged and leaves the items added so far; any other
        /// failure is logged and swallowed.
        /// </summary>
        private void ProcessRssFeedData(XDocument feedData, string categoryName, string feedName, ref XDocument categoryDataXmlDoc, ArticleDataConfig articleData)
        {
            if (feedData == null)
            {
                throw new InvalidParameterException("feedData");
            }

            if (articleData == null)
            {
                throw new InvalidParameterException("articleData");
            }

            if (categoryDataXmlDoc == null)
            {
                string xmlString = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Category name=\"" + categoryName + "\"/>";
                categoryDataXmlDoc = XDocument.Parse(xmlString);
            }

            try
            {
                LogInfo("Processing the feed for category " + categoryName + " and feed " + feedName);
                bool isCategoryAlreadyInDoc = false;
                XElement categoryElement = null;
                var categoryList = categoryDataXmlDoc.Descendants(ObsidianUtils.CategoryFeedElement).Where(Category => Category.Attribute(ObsidianUtils.CategoryAttributeName).Value == categoryName);
                IEnumerator<XElement> categoryElementListEnum = categoryList.GetEnumerator();
                while (categoryElementListEnum.MoveNext())
                {
                    categoryElement = categoryElementListEnum.Current;
                    isCategoryAlreadyInDoc = true;
                    break;
                }

                if (!isCategoryAlreadyInDoc)
                {
                    categoryElement = ContentRefreshTask.CreateCategoryElement(categoryName);
                }

                bool isFeedAlreadyInDoc = false;
                XElement feedElement = null;
                var feedList = categoryDataXmlDoc.Descendants(ObsidianUtils.FeedFeedElement).Where(Feed => Feed.Attribute(ObsidianUtils.FeedAttributeName).Value == feedName);
                IEnumerator<XElement> feedElementListEnum = feedList.GetEnumerator();
                while (feedElementListEnum.MoveNext())
                {
                    feedElement = feedElementListEnum.Current;
                    isFeedAlreadyInDoc = true;
                    break;
                }

                if (isFeedAlreadyInDoc)
                {
                    feedElement.Remove();
                }

                feedElement = ContentRefreshTask.CreateFeedElement(feedName);
                try
                {
                    this.AddItemsToFeed(ref feedElement, feedData, categoryName, articleData, feedName);
                }
                catch (Exception ex)
                {
                    LogException("ProcessRssFeedData(): Adding items to feed - " + ex.ToString());
                }
                
                // The feed is inserted before the first existing feed with a larger configured
                // index, or after the last one. Example: with the order A, B, C and a document
                // holding A and C, B goes before C. Every feed Refresh requested has a position,
                // because Refresh records the feed in feedOrder before starting the download.
                int definedPositionIndex = GetDefinedIndexOfFeed(categoryName, feedName);
                if (definedPositionIndex != -1)
                {
                    var feedElements = categoryElement.Elements(ObsidianUtils.FeedFeedElement).ToList();
                    if (feedElements.Count == 0)
                    {
                        categoryElement.Add(feedElement);
                    }
                    else 
                    {
                        for (int i = 0; i < feedElements.Count; i++)
                        {
                            XElement feedElementInCategory = feedElements[i];
                            string feedNameOfElementInDoc = feedElementInCategory.Attribute(ObsidianUtils.FeedAttributeName).Value;
                            int feedIndexOfElementInDoc = GetDefinedIndexOfFeed(categoryName, feedNameOfElementInDoc);
                            if (definedPositionIndex < feedIndexOfElementInDoc)
                            {
                                feedElementInCategory.AddBeforeSelf(feedElement);
                                break;
                            }
                            else if (i == feedElements.Count - 1)
                            {
                                categoryElement.Add(feedElement);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("ProcessRssFeedData()" + ex.ToString());
            }
        }

        /// <summary>
        /// When isFirstItem is true (ImageDownloadType.Always), every item may request its image.
        /// Otherwise only the first item in feed order is offered a download, whether or not it
        /// turns out to be valid.
        /// </summary>
        private void AddItemsToFeed(ref XElement feedElement, XDocument feedData, string categoryName, ArticleDataConfig articleData, string feedName)
        {
            if (feedElement == null)
            {
                throw new InvalidParameterException("feedElement");
            }

            if (articleData == null)
            {
                throw new InvalidParameterException("articleData");
            }

            if (feedData == null)
            {
                throw new InvalidParameterException("feedData");
            }

            if (string.IsNullOrEmpty(categoryName))
            {
                throw new InvalidParameterException("categoryName");
            }

            bool isFirstItem;
            if (articleData.DownloadImages == ImageDownloadType.Always)
            {
                isFirstItem = true; // download all images
            }
            else
            {
                isFirstItem = false; // download only the first image
            }

            // Breaking news keeps only the single item built by GetBreakingNewsFeedItem; it is not
            // sorted or trimmed and no image is requested for it.
            if (articleData.BreakingNews == true)
            {
                XElement breakingNewsFeedElement = ContentRefreshTask.GetBreakingNewsFeedItem(feedData);
                feedElement.Add(breakingNewsFeedElement);
                return; // No more processing
            }

            var itemList = feedData.Descendants(ObsidianUtils.ItemFeedElement);
            if (itemList != null)
            {
                List<XElement> feedDataItems = itemList.ToList();
                if ((feedDataItems != null) && (feedDataItems.Count > 0))
                {
                    // Used only when no item has a usable pubDate. Items get DateTime.MaxValue,
                    // then one day less for each following item, so the newest-first sort keeps
                    // feed order. Example: three items get MaxValue, MaxValue minus one day, and
                    // MaxValue minus two days.
                    DateTime proposedPubDate = DateTime.MaxValue;

                    // check for pubdate time
                    bool isPubDateExists = ContentRefreshTask.IsPubDateExists(feedDataItems);
                    
                    // fill in missing pubdateTime as needed
                    // ignoring maxItems for now because we have to sort childrenList first
                    bool isImageDownloadedAlready = false;

                    foreach (XElement item in feedDataItems)
                    {
                        XElement resultChildElement = null;
                        
                        // As itemElement is of type xml, specifically 'item'. But itemList is a collection of items, 
                        // this condition is to pick only the first item in the collection
                        if (isFirstItem || (isImageDownloadedAlready == false))
                        {
                            resultChildElement = this.ConvertFeedItemIntoDataStoreItem(item, categoryName, true, articleData, feedName);
                            isImageDownloadedAlready = true;
                        }
                        else
                        {
                            resultChildElement = this.ConvertFeedItemIntoDataStoreItem(item, categoryName, false, articleData, feedName);
                        }

                        if (resultChildElement != null)
                        {
                            if (!isPubDateExists)
                            {
                                resultChildElement.Element(ObsidianUtils.PubDateFeedElement).Value = proposedPubDate.ToString(CultureInfo.InvariantCulture);
                                proposedPubDate = proposedPubDate.AddDays(-1);
                            }

                            feedElement.Add(resultChildElement);
                        }
                    }

                    ContentRefreshTask.SortFeedElement(ref feedElement, articleData.MaxItems);
                }
            }
        }

        /// <summary>
        /// Converts the item in the XML to an XElement and
        /// Downloads the image associated with the Item element
        /// </summary>
        /// <param name="feedItem"></param>
        /// <param name="categoryName"></param>
        private XElement ConvertFeedItemIntoDataStoreItem(XElement feedItem, string categoryName, bool isDownloadImage, ArticleDataConfig articleData, string feedName)
        {
            // Returns null for an item without a title or a valid link, and AddItemsToFeed then
            // leaves it out. Otherwise the item holds, in this order: title, link, description,
            // author, comments, pubDate, image location and image attribution. If an exception
            // interrupts building, the partial item is still returned.
            if ((feedItem == null) || string.IsNullOrEmpty(categoryName) || (articleData == null) ||
                    (ContentRefreshTask.IsValidFeedItem(feedItem) == false))
            {
                return null;
            }

            XElement itemChildNode = new XElement(ObsidianUtils.ItemFeedElement);
            try
            {
                XElement title = ContentRefreshTask.CreateChildElementForItemElement(ObsidianUtils.TitleFeedElement, ObsidianUtils.TitleFeedElement, feedItem);
                title.Value = App.ResourceMgr.ProcessNonLocalizedString(title.Value, NonLocalizedStringType.FeedData);
                itemChildNode.Add(title);

                string link = ContentRefreshTask.GetChildElementValue(feedItem, ObsidianUtils.LinkFeedElement);
                string guid = ContentRefreshTask.GetChildElementValue(feedItem, ObsidianUtils.GuidFeedElement);
                link = ContentRefreshTask.GetCustomizedLink(articleData, link, guid);
                XElement itemLink = new XElement(ObsidianUtils.LinkFeedElement);
                itemLink.Value = link;
                itemChildNode.Add(itemLink);

                XElement description = ContentRefreshTask.CreateChildElementForItemElement(ObsidianUtils.DescriptionFeedElement, ObsidianUtils.DescriptionFeedElement, feedItem);
                string originalDescription = description.Value;
                XNamespace msn = Constants.MsnNamespace;
                // A description in Constants.MsnNamespace is taken as it is; only the plain
                // description goes through ProcessDescriptionElement. GetImageLocationElement
                // searches the original plain description, before HTML stripping, for an img tag.
                string msnDescription = ContentRefreshTask.GetChildElementValue(feedItem, Convert.ToString(msn + ObsidianUtils.DescriptionFeedElement, CultureInfo.InvariantCulture));
                if (!string.IsNullOrEmpty(msnDescription))
                {
                    description.Value = msnDescription;
                }
                else
                {
                    description.Value = ContentRefreshTask.ProcessDescriptionElement(originalDescription);
                }

                description.Value = App.ResourceMgr.ProcessNonLocalizedString(description.Value, NonLocalizedStringType.FeedData);
                itemChildNode.Add(description);

                XElement author = ContentRefreshTask.CreateChildElementForItemElement(ObsidianUtils.AuthorFeedElement, ObsidianUtils.AuthorFeedElement, feedItem);
                itemChildNode.Add(author);

                XElement comments = ContentRefreshTask.CreateChildElementForItemElement(ObsidianUtils.CommentsFeedElement, ObsidianUtils.CommentsFeedElement, feedItem);
                itemChildNode.Add(comments);

                XElement pubDate = ContentRefreshTask.CreateChildElementForItemElement(ObsidianUtils.PubDateFeedElement, ObsidianUtils.PubDateFeedElement, feedItem);
                itemChildNode.Add(pubDate);

                string imageUrl = string.Empty;
                string imageName = string.Empty;
                XElement imageLocation = ContentRefreshTask.GetImageLocationElement(feedItem, categoryName, articleData.Id, originalDescription, out imageUrl, out imageName);
                itemChildNode.Add(imageLocation);

                // Adding image attribution
                string enclosureUrl = ContentRefreshTask.GetValueOfAttributeForChildElement(feedItem, ObsidianUtils.EnclosureFeedElement, ObsidianUtils.UrlAttribute);
                XElement imageAttribution;
                // For the lifestyle category with an enclosure, attribution comes from the
                // matching image's alternate text. Every other item uses the Media RSS credit
                // element, found through its expanded name.
                if (string.Equals(categoryName, ObsidianUtils.LifestyleCategoryName, StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrEmpty(enclosureUrl))
                {
                    imageAttribution = new XElement(ObsidianUtils.ImageAttributionFeedElement);
                    imageAttribution.Value = ContentRefreshTask.GetAlternateTextForImage(enclosureUrl, feedItem);
                }
                else
                {
                    XNamespace msnAttributuion = "http://search.yahoo.com/mrss/";
                    imageAttribution = ContentRefreshTask.CreateChildElementForItemElement(ObsidianUtils.ImageAttributionFeedElement, Convert.ToString(msnAttributuion + ObsidianUtils.CreditElement, App.ResourceMgr.CurrentCulture), feedItem);
                }

                imageAttribution.Value = App.ResourceMgr.ProcessNonLocalizedString(imageAttribution.Value, NonLocalizedStringType.FeedData);
                itemChildNode.Add(imageAttribution);

                // The location element is filled whenever a usable URL was found, regardless of
                // isDownloadImage; the download itself is requested only for items chosen by
                // AddItemsToFeed.
                if (ContentRefreshTask.IsValidUrl(imageUrl) && !string.IsNullOrEmpty(imageName) && isDownloadImage)
                {
                    this.DownloadImageForFeedItem(imageUrl, categoryName, articleData, imageName);
                }
            }
            catch (Exception ex)
            {
                ContentRefreshTask.LogException(ex.ToString());
            }

            return itemChildNode;
        }

        /// <summary>
        /// Downloads the image from url provided and stores in storageService
        /// </summary>
        /// <param name="imageUrl"></param>
        /// <param name="categoryName"></param>
        private void DownloadImageForFeedItem(string imageUrl, string categoryName, ArticleDataConfig articleData, string imageName)
        {
            if (string.IsNullOrEmpty(imageUrl) && !Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
            {
                throw new InvalidParameterException("imageUrl");
            }

            if (string.IsNullOrEmpty(categoryName))
            {
                throw new InvalidParameterException("categoryName");
            }

            if (articleData == null)
            {
                throw new InvalidParameterException("articleData");
            }

            if (string.IsNullOrEmpty(imageName))
            {
                throw new InvalidParameterException("imageName");
            }

            // The counter is raised before the request is handed to DownloadManager, so
            // CheckIfAllDownloadsAreComplete keeps waiting for the image. When reached from a text
            // download, this runs inside ProcessDownload's lock.
            this.requestCounter++;

            if (IsSupportedImageType(imageName))
            {
                // The name is recorded as active before downloading, so CleanUpImages keeps the
                // file that SaveImage will write under it.
                AddImageToActiveList(categoryName, articleData.Name, imageName);

                // Image requests carry no trace and pass true for the cache flag. They complete
                // through the same OnDownloadComplete and end in SaveImage.
                ContentRefreshDownloadRequest downloadRequest = new ContentRefreshDownloadRequest(categoryName, articleData, new Uri(imageUrl), DownloadType.Image, imageName, this.OnDownloadComplete, true, null);
                DownloadManager.Instance.DownloadContent(downloadRequest);
            }
        }

        /// <summary>
        /// Duplicates are not checked; a name listed twice does not change the Contains test in
        /// CleanUpImages.
        /// </summary>
        private void AddImageToActiveList(string category, string feedName, string imageName)
        {
            List<string> activeImages;
            string uniqueFeedName = ContentRefreshTask.GetUniqueFeedName(feedName, category);
            if (!this.activeFeedImages.TryGetValue(uniqueFeedName, out activeImages))
            {
                activeImages = new List<string>();
                this.activeFeedImages[uniqueFeedName] = activeImages;
            }

            activeImages.Add(imageName);
        }

        /// <summary>
        /// This method clears actives images from the active image list.
        /// Active images list is refilled whenever a feeditem is processed.
        /// At the end, this list would conatin images in metadata for every feed item.
        /// This list is later used to compared with existing images in storage 
        /// and unused images are removed. this way there would be no unused residual images in storage.
        /// </summary>
        private void RemoveImageFromActiveList(string category, string feedName)
        {
            // The list is emptied but kept. A feed that then yields no images therefore has an
            // empty list, and CleanUpImages deletes all of its stored images.
            List<string> activeImages;
            string uniqueFeedName = ContentRefreshTask.GetUniqueFeedName(feedName, category);
            if (this.activeFeedImages.TryGetValue(uniqueFeedName, out activeImages))
            {
                activeImages.Clear();
            }
        }

        /// <summary>
        /// Checks If All Downloads Are Complete and clean up unused image and calls ScheduleRefreshTimer to set refresh timer.
        /// If All downloads are complete and 
        /// CheckIfAllDownloadsAreComplete unsets the refresh in progress flag and sets the timer for the next refresh cycle.
        /// </summary>
        private void CheckIfAllDownloadsAreComplete()
        {
            // Does nothing until Refresh has finished issuing requests. Once requestCounter is
            // zero, it ends the first-run trace, deletes images no longer referenced, rearms the
            // timer, removes disabled-channel data if a customization is pending, and writes usage
            // data back. If one of these steps fails, the failure is logged and the later steps
            // are skipped.
            if (!this.areAllFeedsRead)
            {
                return;
            }

            ContentRefreshTask.LogInfo("CheckIfAllDownloadsAreComplete :: checking if all downloads are complete");
            if (this.requestCounter == 0)
            {
                try
                {
                    LogInfo("All downloads are complete.");
                    if (this.firstDownloadTrace != null)
                    {
                        Tracing.EndTrace(this.firstDownloadTrace);
                        this.firstDownloadTrace = null;
                    }

                    this.CleanUpImages();
                    this.ScheduleRefreshTimer();

                    // If all feeds are refreshed we can cleanup all disabled feeds as well
                    if (this.isCleanUpDisabledButtonsData)
                    {
                        this.CleanupDisabledButtonsData();
                    }

                    ObsidianUtils.FlushUsageData(usage, App.Storage);
                }
                catch (Exception ex)
                {
                    ContentRefreshTask.LogException(ex.ToString());
                }
            }
            else
            {
                ContentRefreshTask.LogInfo("CheckIfAllDownloadsAreComplete :: NO " + this.requestCounter.ToString(CultureInfo.InvariantCulture) + " Are still pending");
            }
        }

        /// <summary>
        /// Event handler called when ChannelFlyout is closed. This relaunches the refresh cycle.
        /// </summary>
        private void OnChannelFlyoutClosed()
        {
            // If a cycle is running, ScheduleRefreshTimer returns early but relaunchRefresh stays
            // set, so the end of that cycle starts a new refresh at once.
            ContentRefreshTask.LogInfo("OnChannelFlyoutClosed received ! requesting a relaunch ");
            this.relaunchRefresh = true;
            this.ScheduleRefreshTimer();
        }

        /// <summary>
        /// Event handler called when any of the buttons are enabled or disabled. This relaunches the refresh cycle.
        /// </summary>
        private void OnButtonCustomizationComplete()
        {
            ContentRefreshTask.LogInfo("OnButtonCustomizationComplete received ! requesting a relaunch ");
            // The new disabled list takes effect at the next Refresh. Stored data of disabled
            // channels is deleted only when that cycle completes.
            DisabledButtons = ObsidianUtils.GetDisabledButtons(App.Storage);
            this.relaunchRefresh = true;
            this.isCleanUpDisabledButtonsData = true;
            this.ScheduleRefreshTimer();
        }

        /// <summary>
        /// Event handler is called when the refresh needs to be stopped.
        /// </summary>
        private void OnStopContentDownload()
        {
            // Refresh checks isStopDownloading between feeds, so a running loop stops issuing
            // requests. Downloads already issued are thrown away by OnDownloadComplete when they
            // complete.
            ContentRefreshTask.LogInfo("OnStopContentDownload in Content Refresh.");
            this.StopRefreshTimer();
            this.isStopDownloading = true;
        }

        /// <summary>
        /// Event handler called when the refresh needs to start again. This relaunches the refresh cycle.
        /// </summary>
        private void OnStartContentDownload()
        {
            // The flag must be cleared before scheduling, because ScheduleRefreshTimer will not
            // arm the timer while downloads are stopped.
            ContentRefreshTask.LogInfo("OnStartContentDownload received ! requesting a relaunch ");
            this.isStopDownloading = false; 
            this.relaunchRefresh = true;
            this.ScheduleRefreshTimer();
        }
        #endregion
    }
}
