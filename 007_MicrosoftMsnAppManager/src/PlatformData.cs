using System;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// A class to contain the data for each platform individual
    /// </summary>
    internal class PlatformData
    {
        #region Members
        private Version version;
        private Version platformMin;
        private Version platformMax;
        private string downloadUrl;
        private PlatformUpdateType updateType;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformData"/> class.
        /// </summary>
        /// <param name="name">The name of the application</param>
        /// <param name="version">The version of the app as as string</param>
        /// <param name="platformMin">The min version of the platform </param>
        /// <param name="platformMax">The max version of the platform</param>
        /// <param name="downloadUrl">The download URL </param>
        internal PlatformData(string name, string version, string platformMin, string platformMax, string downloadUrl, string updateType, string helpUrl, string reschedule)
        {
            bool nameNull = string.IsNullOrEmpty(name);
            bool downloadURLNull = string.IsNullOrEmpty(downloadUrl);
            bool versionNull = string.IsNullOrEmpty(version);
            bool platformMaxNull = string.IsNullOrEmpty(platformMax);
            bool platformMinNull = string.IsNullOrEmpty(platformMin);
            bool updateTypeNull = string.IsNullOrEmpty(updateType);
            bool helpURLNull = string.IsNullOrEmpty(helpUrl);

            // A relative URL also passes; the check only rejects strings that are malformed for
            // either kind.
            bool badDownloadUri = !Uri.IsWellFormedUriString(downloadUrl, UriKind.RelativeOrAbsolute);
            // Every argument except reschedule must be present, and helpUrl is validated but never
            // stored.
            if (nameNull || downloadURLNull || versionNull || platformMaxNull ||
                platformMinNull || badDownloadUri || updateTypeNull || helpURLNull)
            {
                throw new ArgumentException("Passed in arguements are null or empty string");
            }

            // Version parsing throws on malformed strings, so a bad entry fails during
            // construction.
            this.version = new Version(version);
            this.platformMin = new Version(platformMin);
            this.platformMax = new Version(platformMax);
            this.downloadUrl = downloadUrl;
            this.updateType = Utilities.ParsePlatformUpdateType(updateType);

            // Equal min and max are allowed, and that pins a single platform version.
            bool maxlessThanMin = this.platformMax < this.platformMin;
            if (maxlessThanMin)
            {
                throw new ArgumentException("Version numbers must follow order min <= max");
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets Application Version
        /// </summary>
        internal Version Version
        {
            get
            {
                return this.version;
            }
        }

        /// <summary>
        /// Gets Minimum Platform Version 
        /// </summary>
        internal Version PlatformMin
        {

            get
            {
                return this.platformMin;
            }
        }

        /// <summary>
        /// Gets Maximum Platform Version  
        /// </summary>
        internal Version PlatformMax
        {

            get
            {
                return this.platformMax;
            }
        }

        /// <summary>
        /// Gets The URL to Download from
        /// </summary>
        internal string DownloadURL
        {
            get
            {
                return this.downloadUrl;
            }
        }

        /// <summary>
        /// Gets Automatic or Manual
        /// </summary>
        internal PlatformUpdateType UpdateType
        {
            get
            {
                return this.updateType;
            }
        }

        #endregion
    }
}
