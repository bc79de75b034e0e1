namespace Microsoft.Toolbar.Chameleon
{
    using System.Text;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// The settings usage log: strings added while the settings flyout commits are sent to the host's
    /// usage logger as one click stream.
    /// </summary>
    internal sealed class Logging
    {
        /// <summary>
        /// Event id of the settings click stream.
        /// </summary>
        private const long SettingsEventId = 1;

        private static readonly Logging instance = new Logging();

        private readonly StringBuilder clickStream = new StringBuilder();

        /// <summary>
        /// Found on first use after construction or Dispose, so the log stays usable after a Dispose.
        /// </summary>
        private SeaPortLogger seaPortLogger;

        private Logging()
        {
        }

        internal static Logging Instance
        {
            get { return instance; }
        }

        internal void AddLogString(string logString)
        {
            this.clickStream.Append(logString);
        }

        /// <summary>
        /// Sends the strings added since the last flush, then clears them.
        /// </summary>
        internal void FlushClickStream()
        {
            if (this.clickStream.Length > 0)
            {
                if (this.seaPortLogger == null)
                {
                    this.seaPortLogger = new SeaPortLogger();
                }

                this.seaPortLogger.Log(SettingsEventId, this.clickStream.ToString());
                this.clickStream.Length = 0;
            }
        }

        /// <summary>
        /// Releases the logger node; unsent strings are dropped.
        /// </summary>
        internal void Dispose()
        {
            if (this.seaPortLogger != null)
            {
                this.seaPortLogger.Dispose();
                this.seaPortLogger = null;
            }

            this.clickStream.Length = 0;
        }
    }
}
