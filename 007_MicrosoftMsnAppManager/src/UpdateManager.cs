using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.PlatformExtension;
using System.Windows.Controls;
using System.Windows.Browser;
using System.Globalization;
using System.IO;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// Compares the client manifest with the server manifest and downloads the needed cabs one at a
    /// time. The cabs are extracted into the Updates folder, and then the client manifest is
    /// rewritten.
    /// </summary>
    internal class UpdateManager : IDisposable
    {
        /// <summary>
        /// These end with a backslash so they can be prefixed directly onto file and folder names.
        /// </summary>
        internal const string IsolatedStorage = "IsolatedStorage" + "\\";
        internal const string UpdateFolder = "Updates" + "\\";
        internal const string AppPath = "AppManager" + "\\" + "Apps" + "\\";

        private const string CabFile = ".cab";
        private const string ErrorUpdateManifest = "Updating client manfiest file failed";
        private const string ErrorDownloadingList = "Downloading from action list failed";
        private const string ErrorHashCheck = "Hash check failed";

        private ClientDataParser clientDataParser; // Parser object for Client Manifest.
        private List<ActionItem> actionList; // Holds computed action list.
        private List<ActionItem> downloadList; // Holds application for which download is needed.
        private Dictionary<string, ClientData> clientDataDict; // Holds the clientdat objects contents.
        private ActionItem currDownloadAction; // Action Item which is currently being downloaded.
        private double totalDownloads; // Total number of downloads.
        /// <summary>
        /// Set only when an install or update item is added; it decides whether
        /// PreparePlatformRelaunch runs.
        /// </summary>
        private bool actionWork; // Variable determines whether any applications need to be updated or not.
        private DownloadAppManager downloadManager; // download manager
        #region Methods
        /// <summary>
        /// Constructor for the update manager. Initializes members.
        /// </summary>
        internal UpdateManager()
        {
            clientDataDict = new Dictionary<string, ClientData>();
            downloadList = new List<ActionItem>();
        }

        /// <summary>
        /// Gets the notion of Total Downloads.
        /// </summary>
        internal double TotalDownloads
        {
            get { return totalDownloads; }
        }

        /// <summary>
        /// Dispose method to release the resources.
        /// </summary>
        public void Dispose()
        {
            if (downloadManager != null)
            {
                downloadManager.Dispose();
                downloadManager = null;
            }

            GC.SuppressFinalize(this);
        }     

        /// <summary>
        /// Forces an Application Update at startup.
        /// </summary>
        /// <param name="appManager">AppManager object.</param>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("TEST")]
        internal static void ForceAppUpdate(AppManager appManager)
        {
            // Calls exist only in DEBUG or TEST builds. On first run, nothing is copied into the
            // Updates folder before UpdateApplications.
            Utilities.DeleteDirectory(UpdateFolder);

            if (!appManager.FirstRun)
            {
                App.AppSDK.CopyFolder(Utilities.ApplicationsFolder, UpdateFolder);
            }

            App.AppSDK.UpdateApplications();
        }

        /// <summary>
        /// Performs the steps needed to clean up the client.
        /// </summary>
        /// <param name="appManager">AppManager object.</param>
        internal void FinishUpdateProcess(AppManager appManager)
        {
            try
            {
                // The flag is cleared and persisted before any files change, so an interruption
                // during the steps below leaves it false.
                appManager.Update.UpdateFinished = false;
                App.AppManager.Update.WriteContents();

                if (actionWork)
                {
                    // This must run before the loop below. It adds install entries to
                    // clientDataDict and drops uninstall items from actionList.
                    PreparePlatformRelaunch(appManager);

                    foreach (ActionItem action in actionList)
                    {
                        if (action.Action == ActionType.ACTION_TYPE_UPDATE)
                        {
                            clientDataDict.Remove(action.ClientData.Name);
                            // Remove runs first so Add does not throw on an existing key; Remove
                            // on a missing key does nothing.
                            clientDataDict.Add(action.ClientData.Name, action.ClientData);
                        }
                    }
                }

                // The manifest is rewritten even when actionWork is false.
                UpdateClientManifest();

                // need to do this after the download is complete, since the data is there in the config file
                // for the Install and news toolbar, this step should happen after the update process as well.
                // In the update process we will be able to get new data
                Utilities.UpdateConfigLinks(clientDataDict.Values);

                appManager.FinishUpdate();
            }
            catch (Exception ex)
            {
                Utilities.TraceException(ex);
                appManager.CleanUp(true);
                appManager.RescheduleUpdate(true, true, false, false, appManager.FirstRun);
                Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "Finish Update Process method error");
                return;
            }
        }

        /// <summary>
        /// Performs the acutal comparison process between the contents of the Client Manifest and Server Manifest.
        /// </summary>
        /// <param name="appManager">The Application Object.</param>
        /// <returns>The differences list as a tuple list.</returns>
        internal List<ActionItem> PerformUpdateProcess(AppManager appManager)
        {
            Dictionary<string, AppData> appDataDict = new Dictionary<string, AppData>();

            // Getting the Client Manifest Parsed.
            using (PlatformStorageFileStream clientISS = Utilities.GetClientStream(App.PlatformStorage))
            {
                clientDataParser = Utilities.ParseClientManifest(clientDataDict, clientISS);
            }

            // Getting the Server Manifest Parsed.
            XMLDataParser serverParser = null;

            using (PlatformStorageFileStream serverISS = Utilities.GetServerStream(App.PlatformStorage))
            {
                Utilities.ParseServerManifest(appDataDict, serverISS, out serverParser);
            }

            // When the server asks for a platform update, no action list is composed. downloadList
            // stays empty and actionWork stays false, so the chain goes straight to
            // FinishUpdateProcess without touching actionList. On a fresh instance the method then
            // returns null.
            if (!serverParser.PlatformUpdate)
            {
                actionList = ComposeActionList(clientDataDict, appDataDict, appManager);

            }

            // Counted before the first download starts. downloadList shrinks as items finish, but
            // TotalDownloads keeps this first count.
            totalDownloads = downloadList.Count;
            Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "Total Downloads =" + totalDownloads.ToString(CultureInfo.InvariantCulture));
            // download files
            DownloadFromList(appManager);

            // This is returned while downloads may still be running. FinishUpdateProcess later
            // removes uninstall items from the same list.
            return actionList;
        }

        /// <summary>
        /// Downloads the  package using the Downloader.
        /// </summary>
        /// <param name="url">The action to be performed.</param>
        /// <param name="downloadPath">Where to download from.</param>
        /// <param name="clientData">Local copy of the client data.</param>
        /// <param name="cabExtractPath">Path to where the file needs to be extracted.</param>
        /// <param name="appManager">App Manager object.</param>
        internal void DownloadPackage(string url, string downloadPath, ClientData clientData, string cabExtractPath, AppManager appManager)
        {
            // A relative, empty or null url throws before the previous download manager is
            // touched.
            if (!System.Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                throw new FormatException("Arguements aren't formatted correctly");
            }
            // Downloads are chained, so only one manager exists at a time; the previous one is
            // disposed before it is replaced.
            if (downloadManager != null)
            {
                downloadManager.Dispose();
            }
            downloadManager = new DownloadAppManager(url, downloadPath);
            downloadManager.DownloadComplete += new DownloadAppManager.DownloadAppManagerEventHandler(DownloadPackageComplete);
            Tracing.Instance.LogTrace("TraceInfo", "Started Downloading Application "
                , clientData.Name
                + "and the url is " + url);
            downloadManager.StartDownload(DownloadType.DOWNLOAD_APP_MANAGER, appManager);
        }

        /// <summary>
        /// Event handler method when the download package is complete.
        /// </summary>
        /// <param name="parameters">defined as array of objects.</param>
        /// Parameter 1 - Failure status bool.
        /// Parameter 2 - AppManager object.
        internal void DownloadPackageComplete(params object[] parameters)
        {
            try
            {
                // parameters[0] is true when the download failed. parameters[1] is an object[]
                // whose first element is the AppManager.
                if ((bool)parameters[0])
                {
                    // If the download failed throw exception.
                    Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "Download failed");
                    throw new IOException("Download failed");
                }

                Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "Download Finished");
                // Success
                AppManager appManager = ((AppManager)((object[])parameters[1])[0]);
                // Starts the next queued download. The chain ends in FinishUpdateProcess once
                // downloadList is empty.
                DownloadFromList(appManager);
            }
            catch (Exception ex)
            {
                Utilities.TraceException(ex);
                // When no AppManager can be recovered from the parameters, the failure is only
                // traced; nothing is cleaned up or rescheduled. Any remaining entries in
                // downloadList are not downloaded.
                if (parameters.Length > 1 && ((object[])parameters[1])[0] != null)
                {
                    AppManager appManager = ((AppManager)((object[])parameters[1])[0]);
                    // A non network condition exists so clean up and quit.
                    appManager.CleanUp(true);
                    appManager.RescheduleUpdate(true, true, false, false, appManager.FirstRun);
                }
                Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, ErrorDownloadingList);
                return;
            }
        }

        /// <summary>
        /// Get the action performed on the current application.
        /// </summary>
        /// <param name="appData">The server manifest object.</param>
        /// <param name="clientData">The client manifest object.</param>
        /// <param name="appManager">App Manager object.</param>
        /// <returns>Action corresponding to current state.</returns>
        private static ActionType GetAction(AppData appData, ClientData clientData, AppManager appManager)
        {
            // If there is clientData and serverData
            bool existsState = (clientData != null);
            // If there is no clientData or the server version is newer
            bool update = (clientData == null || (clientData.Version < appData.Version));
            // Install when there is no client entry, update when the server version is strictly
            // newer, and none when the versions are equal or the client's is newer.
            ActionType action;

            // set the action based on exists and update states
            if (!existsState)
            {
                action = ActionType.ACTION_TYPE_INSTALL;
            }
            else if (existsState && update)
            {
                action = ActionType.ACTION_TYPE_UPDATE;
            }
            else
            {
                action = ActionType.ACTION_TYPE_NONE;
            }

            // An app named exactly "FirstRun" (case-sensitive) always gets no action, whatever its
            // versions.
            if (appData.Name == "FirstRun")
            {
                action = ActionType.ACTION_TYPE_NONE;
            }

            return action;
        }

        /// <summary>
        /// Updates the client data content with Server side content.
        /// </summary>
        /// <param name="appData">The AppData object.</param>
        /// <param name="clientData">Client Data object.</param>
        private static void UpdateClientData(AppData appData, ClientData clientData)
        {
            // This changes the same object held in clientDataDict, so the dictionary carries the
            // server version before its cab has been downloaded.
            clientData.Path = appData.Path;
            clientData.Version = appData.Version;
            clientData.CustomDLL = appData.CustomDLL;
            clientData.PlatformHighVersion = appData.MaxPlatfVersion;
            clientData.PlatformLowVersion = appData.MinPlatfVersion;
            clientData.Assembly = appData.Assembly;
            clientData.DistribXml = appData.DistribXml;
            clientData.InstanceXml = appData.InstanceXml;
        }

        /// <summary>
        /// Performs extract on the downloaded cab file.
        /// </summary>
        /// <param name="clientData">Client Data object.</param>
        /// <param name="action">Action Item object.</param>
        /// <param name="targetUpdateFolder">The front part of the target extract path.
        /// Different for New and Update states.</param>
        private static void PerformExtract(ClientData clientData, ActionItem action, string targetUpdateFolder)
        {
            // If the action item has no download url then return, since it is already existing.
            // Client Data was updated when the comparison was made between the client and server manifest contents.
            if (string.IsNullOrEmpty(action.DownloadUrl))
            {
                // Items with no download url never had a cab fetched, so there is nothing to
                // extract.
                return;
            }

            // First delete all the files before extract. Currently updates folder is cleaned up from top.
            App.PlatformStorage.DeleteFile(targetUpdateFolder + clientData.Name + FileExtensions.Xap);

            foreach (CustomDll customDLL in clientData.CustomDLL)
            {
                App.PlatformStorage.DeleteFile(targetUpdateFolder + customDLL.Path);
            }

            // Every cab is extracted into the same folder, so a stale cabconfig.xml is removed
            // first. If this cab lacks one, OpenFile then fails instead of reading an earlier
            // app's file.
            string cabconfigFile = targetUpdateFolder + "cabconfig.xml";
            // If for some reason a cabconfig file exists in the client data directory, we need to delete it. 
            if (App.PlatformStorage.FileExists(cabconfigFile))
            {
                App.PlatformStorage.DeleteFile(cabconfigFile);
            }

            // Extract the Cab to the expand path.
            App.AppSDK.ExtractCAB(action.FilePath, targetUpdateFolder);
            Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "Extracting Cab " + action.FilePath);

            using (PlatformStorageFileStream cabConfigStream = App.PlatformStorage.OpenFile(cabconfigFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XElement documentElements = XElement.Load(cabConfigStream);

                // The name must match exactly and the version must be equal. On a mismatch, a
                // missing Version element or a bad version string, an exception propagates to
                // FinishUpdateProcess, which cleans up and reschedules.
                if ((clientData.Name != (string)documentElements.Element("Name")
                    || clientData.Version != new Version((string)documentElements.Element("Version")))
                    )
                {
                    Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "cabconfig.xml version or name mismatch occured for " + clientData.Name);
                    throw new IOException("Cab contents mismatch");
                }
                Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "cabconfig.xml version or name check successfull for " + clientData.Name);
            }
        }

        /// <summary>
        /// Performs a data comparison between client data and app data and returs a bool. 
        /// This is a check done to enable downloads for requested applications.
        /// </summary>
        /// <param name="appData">Application data object.</param>
        /// <param name="clientData">Client Data object.</param>
        /// <returns>Returns a bool if the data matches required parameters.</returns>
        private static bool CheckDataMatch(AppData appData, ClientData clientData)
        {
            // Data is checked to see if they meet the criteria for update check to continue.
            bool appValCrit = clientData.Version <= appData.AppVersionHigh;
            bool appValCrit2 = appData.AppVersionLow <= clientData.Version;
            // This locale test is case-sensitive, unlike the one used for new apps in
            // ComposeActionList.
            bool locale = (appData.Locale == App.SysInfo.Locale) || ("*" == appData.Locale);

            if (appValCrit &&
                appValCrit2 &&
                locale)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets everything into place for the platform to pick up the new applications.
        /// </summary>
        /// <param name="appManager">App Manager object.</param>
        private void PreparePlatformRelaunch(AppManager appManager)
        {
            // Perform a back up. This method is at the client level.
            BackUp.PerformBackUp(appManager);

            // Updates is rebuilt as a copy of the Applications folder. Cabs are then extracted
            // over it and uninstalled files are removed, so it ends up holding the full target
            // set.
            Utilities.DeleteDirectory(UpdateFolder);
            App.AppSDK.CopyFolder(Utilities.ApplicationsFolder, UpdateFolder);
            string clientPath = UpdateFolder;

            // This is an index loop rather than foreach because uninstall items are removed from
            // actionList while it runs.
            for (int i = 0; i < actionList.Count; i++)
            {
                ActionItem action = actionList[i];
                Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "ActionType is " + action.Action);
                // For certain action types perform required extraction procedures.
                if (action.Action == ActionType.ACTION_TYPE_UNINSTALL)
                {
                    ClientData clientData = clientDataDict[action.ClientData.Name];
                    // This is a case where the no download request is made from server.
                    // Under that case we need to remove the files from the client so that 
                    // the update folder is in sync with client manifest.
                    Utilities.DeleteDirectory(IsolatedStorage + action.ClientData.Path + "\\");
                    foreach (CustomDll cdll in action.ClientData.CustomDLL)
                    {
                        App.PlatformStorage.DeleteFile(clientPath + cdll.Path);
                    }

                    actionList.RemoveAt(i);
                    // Steps back after RemoveAt so the item that moved into slot i is not skipped.
                    i--;
                }
                else if (action.Action == ActionType.ACTION_TYPE_UPDATE)
                {
                    ClientData clientData = clientDataDict[action.ClientData.Name];
                    PerformExtract(clientData, action, clientPath);
                }
                else if (action.Action == ActionType.ACTION_TYPE_INSTALL)
                {
                    // Install items are created only for names absent from clientDataDict, so this
                    // Add does not collide within a single pass.
                    clientDataDict.Add(action.ClientData.Name, action.ClientData);
                    ClientData clientData = clientDataDict[action.ClientData.Name];
                    PerformExtract(clientData, action, clientPath);
                }
            }
        }

        /// <summary>
        /// Updates Client Manifest File.
        /// </summary>
        private void UpdateClientManifest()
        {
            // The XML is rebuilt from the dictionary first, then written through a freshly opened
            // client stream.
            ClientManifest.UpdateDataStream(clientDataParser.XmlData, clientDataDict);
            using (PlatformStorageFileStream clientISS = Utilities.GetClientStream(App.PlatformStorage))
            {
                Utilities.WriteToClientSettings(clientDataParser, clientISS);
            }
        }

        /// <summary>
        /// Download stage of the upgrade process.
        /// </summary>
        /// <param name="appManager">App Manager object.</param>
        private void DownloadFromList(AppManager appManager)
        {
            // End of the chain. When nothing needs downloading, this runs synchronously inside
            // PerformUpdateProcess.
            if (downloadList.Count == 0)
            {
                FinishUpdateProcess(appManager);
                return;
            }
            // Items are taken in FIFO order: client-manifest entries come first in dictionary
            // order, then newly installed apps.
            currDownloadAction = downloadList[0];
            downloadList.RemoveAt(0);
            // For example, the name "Foo" gives "AppManager\Apps\Foo\Foo.cab"; PerformExtract
            // later extracts from this path.
            currDownloadAction.FilePath = AppPath + currDownloadAction.ClientData.Name + "\\" + currDownloadAction.ClientData.Name + CabFile;
            DownloadPackage(currDownloadAction.DownloadUrl, currDownloadAction.FilePath, currDownloadAction.ClientData, Utilities.ApplicationsFolder, appManager);
        }

        /// <summary>
        /// Comparison done to diff the lists for update.
        /// </summary>
        /// <param name="clientDataDict">Client Manifest list.</param>
        /// <param name="appDataDict">Server Manifest list.</param>
        /// <param name="appManager">App Manager object.</param>
        /// <returns>Action list items.</returns>
        private List<ActionItem> ComposeActionList(Dictionary<string, ClientData> clientDataDict
            , Dictionary<string, AppData> appDataDict, AppManager appManager)
        {
            List<ActionItem> actionList = new List<ActionItem>();

            // Client entries that fail CheckDataMatch get no action item at all. Entries the
            // server does not list get a NONE item.
            foreach (ClientData clientData in clientDataDict.Values)
            {
                ActionItem item;

                if (appDataDict.ContainsKey(clientData.Name))
                {
                    AppData appData = appDataDict[clientData.Name];

                    // Check if the data Matches the required critera for update
                    if (CheckDataMatch(appData, clientData))
                    {
                        ActionType action = GetAction(appData, clientData, appManager);

                        // Perform clientManifest update only if need to perform sync to the client manifest right away.
                        if (action != ActionType.ACTION_TYPE_NONE)
                        {
                            UpdateClientData(appData, clientData);
                            item = new ActionItem(clientData, appData.DownloadURL, action);
                            actionList.Add(item);
                            // An install or update with no url is recorded but not queued, and
                            // PerformExtract skips it.
                            if (!string.IsNullOrEmpty(appData.DownloadURL))
                            {
                                downloadList.Add(item);
                            }
                            actionWork = true;
                            Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "Application Update for"
                                + appData.Name
                                + " and Version is " + appData.Version);
                        }
                        else
                        {
                            // If no action is required, just add the action item so as to maintain the state for 
                            // platform service Backup.
                            actionList.Add(new ActionItem(clientData, appData.DownloadURL, action));
                        }
                    }
                }
                else
                {
                    // Entry does not exist in the server manifest.
                    // This is a legitimate scenario in case server isnt sending the information.
                    // in this case we need not do anything
                    actionList.Add(new ActionItem(clientData, null, ActionType.ACTION_TYPE_NONE));
                }
            }

            // Second pass: adds server apps missing from the client whose locale matches
            // case-insensitively or is "*".
            foreach (AppData appData in appDataDict.Values)
            {
                bool locale = ((appData.Locale.Equals(App.SysInfo.Locale, StringComparison.OrdinalIgnoreCase))
                    || (appData.Locale.Equals("*", StringComparison.OrdinalIgnoreCase)));
                bool notInClient = (!clientDataDict.ContainsKey(appData.Name));

                if (locale)
                {
                    if (notInClient)
                    {
                        ActionType action = GetAction(appData, null, appManager);

                        if (action != ActionType.ACTION_TYPE_NONE)
                        {
                            ClientData newClientData = ClientData.CreateClientDataObject(App.CompGuid
                            , appData.Name, appData.Version.ToString(), appData.Path, true, appData.CustomDLL
                            , appData.MinPlatfVersion.ToString(), appData.MaxPlatfVersion.ToString()
                            , appData.Assembly, appData.DistribXml, appData.InstanceXml);

                            ActionItem item = new ActionItem(newClientData, appData.DownloadURL, action);
                            actionList.Add(item);

                            // Mark the item to be downloaded.
                            if (!string.IsNullOrEmpty(appData.DownloadURL))
                            {
                                downloadList.Add(item);
                            }

                            actionWork = true;
                            Tracing.Instance.LogTrace("TraceInfo", Utilities.AppManagerHeader, "Adding Application"
                                + appData.Name
                                + " and Version is " + appData.Version);
                        }
                    }
                }
            }

            return actionList;
        }
        #endregion
    }

    /// <summary>
    /// Reads Environment.xml in DEBUG or TEST builds to override service links, update frequency
    /// and flags. Most members are Conditional, so calls to them are dropped in other builds.
    /// </summary>
    internal class TestHelperAppManager : IDisposable
    {
        #region Private Constants.
        private const string OutputSeperator = "--------------------------------------------------------------------";
        private const string OutString = "Action Performed on ClientManifest: ";
        private const string OutStringServer = "Action Performed on ServerManifest: ";
        private const string TestOutputPath = Utilities.AppManagerHeader + "\\" + "ClientManifestOutput.txt";
        private const string DisabledFlag = "DisableUpdate";
        private const string TestString = "TEST";
        private const string OverrideFirstRunFlag = "OverrideFirstRun";
        private const string FileName = "Environment.xml";
        private const string DefaultServerManifestFileName = "TestSM.xml";
        private const string ServerManifest = "ServerManifest";
        private const string MgmtService = "MgmtServiceUrl";
        private const string InstallerService = "InstallerServiceUrl";
        private const string UpdateFrequencyString = "UpdateFrequency";

        private string serverManifestLink;
        private string mgmtServiceLink;
        private string installerServiceUrl;
        private int updateFrequency;
        private StreamWriter testOutputWriter;
        private bool disableUpdate;
        private bool overrideFirstRun;
        private bool disableVerify;
        /// <summary>
        /// Starts true and is cleared only by ReadEnvironmentFile when the file is absent. While it
        /// is true, the output methods require OpenClientOutputTestFile to have set the writer.
        /// </summary>
        private bool environmentFileExists = true;
        #endregion

        #region Public / Internal members.
        /// <summary>
        /// Constructor for the Test helper class.
        /// </summary>
        internal TestHelperAppManager()
        {
        }

        /// <summary>
        /// Gets a value indicating if the disable update flag is set in the environment file.
        /// </summary>
        internal bool DisableUpdate
        {
            get { return this.disableUpdate; }
        }

        /// <summary>
        /// Gets a value indicating if the disable verify check is needed.
        /// </summary>
        internal bool DisableVerify
        {
            get { return this.disableVerify; }
        }

        /// <summary>
        /// Dispose method to release the resources.
        /// </summary>
        public void Dispose()
        {
            // Close sets the writer to null, so a Dispose after Close skips this.
            if (this.environmentFileExists && this.testOutputWriter != null)
            {
                this.testOutputWriter.Close();
                this.testOutputWriter.Dispose();
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Outputs a string to the test output file.
        /// </summary>
        /// <param name="output">String to be output.</param>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("TEST")]
        internal void OutputString(string output)
        {
            // Only FormatException is swallowed; I/O errors from the writer propagate.
            try
            {
                if (this.environmentFileExists)
                {
                    this.testOutputWriter.WriteLine(output);
                }
            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// Outputs the server manifest to the text document.
        /// </summary>
        /// <param name="xmlDataParser">Xml Data parser for the Client Manifest.</param>
        /// <param name="actionTaken">Action Performed.</param>
        [System.Diagnostics.Conditional("TEST"), System.Diagnostics.Conditional("DEBUG")]
        internal void OutputServerManifest(XMLDataParser xmlDataParser, string actionTaken)
        {
            try
            {
                if (this.environmentFileExists)
                {
                    this.testOutputWriter.WriteLine(OutStringServer + actionTaken);
                    xmlDataParser.XmlData.Save(testOutputWriter);
                    this.testOutputWriter.WriteLine(string.Empty);
                }
            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// Outputs the client manifest to the text document.
        /// </summary>
        /// <param name="clientDataParser">XML Data parser for the Client Manifest.</param>
        /// <param name="actionTaken">Action Performed.</param>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("TEST")]
        internal void OutputClientManifest(ClientDataParser clientDataParser, string actionTaken)
        {
            try
            {
                if (this.environmentFileExists)
                {
                    this.testOutputWriter.WriteLine(OutString + actionTaken);
                    this.testOutputWriter.WriteLine(clientDataParser.XmlData);
                }
            }
            catch (FormatException)
            {
            }
        }

        /// <summary>
        /// Closes open resources.
        /// </summary>
        [System.Diagnostics.Conditional("TEST"), System.Diagnostics.Conditional("DEBUG")]
        internal void Close()
        {
            if (this.environmentFileExists)
            {
                this.testOutputWriter.Write(OutputSeperator + "\r\n");
                testOutputWriter.Close();
                testOutputWriter.Dispose();
                testOutputWriter = null;
            }
        }

        /// <summary>
        /// Modifies the server manifest link.
        /// </summary>
        /// <param name="serverManifestLink">The server manifest endpoint.</param>
        [System.Diagnostics.Conditional("TEST"), System.Diagnostics.Conditional("DEBUG")]
        internal void SetServerManifestLink(ref string serverManifestLink)
        {
            if (this.environmentFileExists)
            {
                // Assigned unconditionally, so a missing ServerManifest element yields null. The
                // service URL setters keep the caller's value when theirs is empty.
                serverManifestLink = this.serverManifestLink;
            }
        }

        /// <summary>
        /// Modifies the management service URL which is used to send implicit user Id requests.
        /// </summary>
        /// <param name="mgmtServiceLink">The management service ID URL request.</param>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("TEST")]
        internal void SetMgmtServiceLink(ref string mgmtServiceLink)
        {
            if (this.environmentFileExists)
            {
                if (!string.IsNullOrEmpty(this.mgmtServiceLink))
                {
                    mgmtServiceLink = this.mgmtServiceLink;
                }
            }
        }

        /// <summary>
        /// Sets the local Installer Service URL to be used.
        /// </summary>
        /// <param name="installerServiceUrl">The installer service url</param>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("TEST")]
        internal void SetInstallerServiceURL(ref string installerServiceUrl)
        {
            if (this.environmentFileExists)
            {
                if (!string.IsNullOrEmpty(this.installerServiceUrl))
                {
                    installerServiceUrl = this.installerServiceUrl;
                }
            }
        }

        /// <summary>
        /// Sets the update frequency to be used by the app manager object.
        /// </summary>
        /// <param name="updateFreq">Timespan corresponding to update frequency.</param>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("TEST")]
        internal void SetUpdateFrequency(ref TimeSpan updateFreq)
        {
            if (this.environmentFileExists)
            {
                // updateFrequency is in minutes, so 90 gives 1 hour 30 minutes.
                int hours = (this.updateFrequency) / 60;
                int mins = (this.updateFrequency) % 60;
                updateFreq = new TimeSpan(hours, mins, 0);
            }
        }

        /// <summary>
        /// Replaces the server manifest stream with the default test server manifest.
        /// </summary>
        /// <param name="stream">Stream which is being used for parsing.</param>
        [System.Diagnostics.Conditional("TEST"), System.Diagnostics.Conditional("DEBUG")]
        internal void SetDefaultServerManifest(ref Stream stream)
        {
            // Replaces the stream only when OverrideFirstRun is set and TestSM.xml exists; the
            // caller owns the stream opened here.
            if (this.environmentFileExists
                && this.overrideFirstRun
                && App.PlatformStorage.FileExists("AppManager\\" + DefaultServerManifestFileName))
            {
                stream = App.PlatformStorage.OpenFile("AppManager\\" + DefaultServerManifestFileName
                    , FileMode.Open, FileAccess.Read);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads the environment file and initializes the members.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("TEST")]
        private void ReadEnvironmentFile()
        {
            // Read the environment file. If this doesnt exist, we will do nothing.
            if (App.PlatformStorage.FileExists("AppManager\\" + FileName))
            {
                // Read the environment file.
                using (PlatformStorageFileStream fileStream =
                        App.PlatformStorage.OpenFile("AppManager\\" + FileName, FileMode.Open, FileAccess.Read))
                {
                    XElement documentElements = XElement.Load(fileStream);
                    this.serverManifestLink = (string)documentElements.Element(ServerManifest);
                    // Defaults to 5 minutes when the element is missing; non-integer text throws
                    // FormatException.
                    this.updateFrequency = (documentElements.Element(UpdateFrequencyString) == null) ? 5 : (int)documentElements.Element(UpdateFrequencyString);
                    // Only the exact text "True" enables a flag, so "true" leaves it off.
                    this.disableUpdate = ((string)documentElements.Element(DisabledFlag) == "True");
                    this.overrideFirstRun = ((string)documentElements.Element(OverrideFirstRunFlag) == "True");
                    this.mgmtServiceLink = (string)documentElements.Element(MgmtService);
                    this.installerServiceUrl = (string)documentElements.Element(InstallerService);
                    this.disableVerify = ((string)documentElements.Element(Constants.DisableVerify) == "True");
                }
            }
            else
            {
                // This file doesnt exist so we will just exit.
                this.environmentFileExists = false;
            }
        }

        /// <summary>
        /// Open the test text file.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("TEST")]
        private void OpenClientOutputTestFile()
        {
            if (App.PlatformStorage.FileExists(TestOutputPath))
            {
                testOutputWriter = new StreamWriter(App.PlatformStorage.OpenFile(TestOutputPath, FileMode.Append));
            }
            else
            {
                testOutputWriter = new StreamWriter(App.PlatformStorage.CreateFile(TestOutputPath));
                testOutputWriter.BaseStream.SetLength(0);
                testOutputWriter.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            }
            // A separator and a timestamp mark the start of each run in the appended file.
            testOutputWriter.Write("\r\n" + OutputSeperator + "\r\n");
            testOutputWriter.WriteLine(DateTime.Now.ToString(CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
