using System;
using System.Collections.Generic;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// One application of the server manifest: what the client manifest gets for it, the market it
    /// is for, where its package is and which installed versions it updates.
    /// </summary>
    internal class AppData
    {
        internal string Name { get; set; }

        internal string Path { get; set; }

        /// <summary>
        /// Gets or sets the market the entry is for, or "*" for every market.
        /// </summary>
        internal string Locale { get; set; }

        internal string Assembly { get; set; }

        internal string DistribXml { get; set; }

        internal string InstanceXml { get; set; }

        /// <summary>
        /// Gets or sets the package address; null when the entry has no package.
        /// </summary>
        internal string DownloadURL { get; set; }

        internal Version Version { get; set; }

        internal Version MinPlatfVersion { get; set; }

        internal Version MaxPlatfVersion { get; set; }

        /// <summary>
        /// Gets or sets the lowest installed version this entry applies to.
        /// </summary>
        internal Version AppVersionLow { get; set; }

        /// <summary>
        /// Gets or sets the highest installed version this entry applies to.
        /// </summary>
        internal Version AppVersionHigh { get; set; }

        internal List<CustomDll> CustomDLL { get; set; }
    }
}
