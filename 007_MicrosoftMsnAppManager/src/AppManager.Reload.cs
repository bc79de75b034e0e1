using System;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.AppManager
{
    public partial class AppManager
    {
        /// <summary>
        /// After the first-run install: on the UI thread, asks the task host to reload the
        /// applications of the new client manifest, then tells the toolbar the manifest changed.
        /// </summary>
        internal void DispatchReloadApplications()
        {
            PlatformApplicationBase.Dispatcher.BeginInvoke(new Action(this.ReloadApplications));
        }

        private void ReloadApplications()
        {
            PlatformApplicationBase.Current.ReloadApplications(App.CompGuid);
            if (this.reloadManifestEvent != null)
            {
                this.reloadManifestEvent.RaiseEvent(PlatformExtensionCommon.ClientManifestUpdatedEventId, new object[] { true });
            }
        }
    }
}
