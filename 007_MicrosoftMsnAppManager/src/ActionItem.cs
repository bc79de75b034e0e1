using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// One application of an update: its client data as it will be installed, where its package
    /// comes from, what is done with it, and where the downloaded package is kept.
    /// </summary>
    internal class ActionItem
    {
        internal ActionItem(ClientData clientData, string downloadUrl, ActionType action)
        {
            this.ClientData = clientData;
            this.DownloadUrl = downloadUrl;
            this.Action = action;
        }

        internal ClientData ClientData { get; private set; }

        /// <summary>
        /// Gets the package address; null or empty when there is nothing to download.
        /// </summary>
        internal string DownloadUrl { get; private set; }

        internal ActionType Action { get; private set; }

        /// <summary>
        /// Gets or sets the store path of the downloaded package.
        /// </summary>
        internal string FilePath { get; set; }
    }
}
