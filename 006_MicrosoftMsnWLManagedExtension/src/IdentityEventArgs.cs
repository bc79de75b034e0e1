/*
 * Carries the payload for one identity event raised by WindowsLiveEvents: the numeric event id
 * plus a display name or a user tile URL. OnIdentityEventRecieved fills at most one of the two
 * strings and passes string.Empty for the other.
 */
using System;

    namespace Microsoft.Msn.WLManagedExtension
    {
    /// <summary>
    /// Stores event information for all WindowsLive / Identity EventIds
    /// </summary>
    public class IdentityEventArgs : EventArgs
    {
        long id;
        /// <summary>
        /// Both strings start empty, so a default-constructed instance returns empty strings rather
        /// than null.
        /// </summary>
        string userDisplayName = string.Empty;
        string userTileUrl = string.Empty;

        public IdentityEventArgs()
            : base()
        {
        }

        /// <summary>
        /// Both strings are stored as given, so a null argument replaces the empty-string default
        /// and the properties then return null.
        /// </summary>
        public IdentityEventArgs(long eventId, string userDisplayName, string userTileUrl)
        {
            EventId = eventId;
            this.userDisplayName = userDisplayName;
            this.userTileUrl = userTileUrl;
        }

        /// <summary>
        /// Event Id
        /// </summary>
        public long EventId
        {
            get
            {
                return id;
            }

            set
            {
                id = value;
            }
        }

        /// <summary>
        /// UserDisplayName
        /// </summary>
        public string UserDisplayName
        {
            get
            {
                return userDisplayName;
            }

            set
            {
                userDisplayName = value;
            }
        }

        /// <summary>
        /// User Tile URL
        /// </summary>
        public string UserTileUrl
        {
            get
            {
                return userTileUrl;
            }

            set
            {
                userTileUrl = value;                
            }
        }
    }
}
