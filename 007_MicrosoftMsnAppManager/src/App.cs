using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using Microsoft.Msn.ApplicationMgrExtension;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// The application manager component, a task of the task host: it settles the locale, installs
    /// the applications of the first run and keeps them up to date. The task host reaches it through
    /// the component calls; the native toolbar through the scriptable object "AppManager".
    /// </summary>
    [ScriptableType]
    public class App : AppManagerComponentBase
    {
        private const string ScriptableObjectName = "AppManager";

        internal static Guid CompGuid { get; private set; }

        internal static SystemInformation SysInfo { get; private set; }

        internal static PlatformStorageFile PlatformStorage { get; private set; }

        internal static Storage StorageObject { get; private set; }

        internal static TestHelperAppManager TestHelper { get; private set; }

        internal static AppManager AppManager { get; private set; }

        internal static ApplicationSdk AppSDK
        {
            get { return AppManagerComponentBase.AppSdk; }
        }

        /// <summary>
        /// The component has no XAML resources to share.
        /// </summary>
        public override List<string> ResourceKeyList
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Starts the task: the locale is settled first (the first-run install picks the
        /// applications of that market), then the first run or the next update check is scheduled.
        /// </summary>
        public override void CreateTask(Guid componentId)
        {
            App.CompGuid = componentId;
            App.SysInfo = new SystemInformation(componentId);
            App.PlatformStorage = new PlatformStorageFile(componentId);
            App.StorageObject = new Storage(App.PlatformStorage);
            App.TestHelper = new TestHelperAppManager();
            App.AppManager = new AppManager();
            HtmlPage.RegisterScriptableObject(ScriptableObjectName, this);

            LocaleOrganizer localeOrganizer = new LocaleOrganizer();
            localeOrganizer.ConfigureLocaleComplete += this.LocaleConfigured;
            localeOrganizer.DetermineCorrectLocale();
        }

        /// <summary>
        /// Called in the task host's configure round. After the first-run install that round
        /// reloads the applications, so the first run is over and the regular checks start.
        /// </summary>
        public override void Configure(Guid componentId, ConfigureCompleteDelegate callback)
        {
            if (App.AppManager != null && App.AppManager.FirstRun)
            {
                App.AppManager.FirstRun = false;
                App.AppManager.UpdateInProgress = false;
                App.AppManager.RescheduleUpdate(false, false, true, false, false);
            }

            callback(componentId);
        }

        public override void DestroyTask()
        {
            if (App.AppManager != null)
            {
                App.AppManager.Dispose();
                App.AppManager = null;
            }

            App.TestHelper.Dispose();
            App.StorageObject.Dispose();
            App.PlatformStorage.Dispose();
            App.SysInfo.Dispose();
        }

        /// <summary>
        /// The component has no UI.
        /// </summary>
        public override FrameworkElement CreateControl(ControlType type, Dictionary<string, string> data, Guid componentId, int id)
        {
            return null;
        }

        public override void DestroyControls()
        {
        }

        /// <summary>
        /// Marks an application disabled in the client manifest, e.g. when it fails to start; it is
        /// not loaded from the next start on.
        /// </summary>
        [ScriptableMember]
        public void Disable(string appName)
        {
            AppManager.Disable(appName);
        }

        private void LocaleConfigured(Exception error, string locale)
        {
            if (!App.AppManager.CheckForFirstRun())
            {
                App.AppManager.RescheduleUpdate(false, false, true, false, false);
            }
        }
    }
}
