using System;

    namespace Microsoft.Msn.WLManagedExtension
    {
    /// <summary>
    /// Stores event information for all WindowsLive / Messenger EventIds
    /// </summary>
    public class MessengerEventArgs : EventArgs
    {
        long id;
        /// <summary>
        /// -1 marks a field that the raising event does not supply; for example UnreadMailChanged
        /// carries only UnreadMailCount, the rest stay -1 or empty.
        /// </summary>
        long status = -1;
        long index = -1;
        long unreadMailCount = -1;
        string signinName = string.Empty;
        string friendlyName = string.Empty;

        public MessengerEventArgs()
            : base()
        {
        }

        /// <summary>
        /// EventId is the raw platform event code from WindowsLiveEvents, not a value of its own
        /// type.
        /// </summary>
        public MessengerEventArgs(long eventId, long status, long index, long unreadMailCount, string signinName, string friendlyName)
        {
            EventId = eventId;
            this.status = status;
            this.index = index;
            this.unreadMailCount = unreadMailCount;
            this.signinName = signinName;
            this.friendlyName = friendlyName;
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
        /// Status
        /// </summary>
        public long Status
        {
            get
            {
                return status;
            }

            set
            {
                status = value;
            }
        }

        /// <summary>
        /// Index
        /// </summary>
        public long Index
        {
            get
            {
                return index;
            }

            set
            {
                index = value;
            }
        }

        /// <summary>
        /// UnreadMailCount
        /// </summary>
        public long UnreadMailCount
        {
            get
            {
                return unreadMailCount;
            }

            set
            {
                unreadMailCount = value;
            }
        }

        /// <summary>
        /// SigninName
        /// </summary>
        public string SigninName
        {
            get
            {
                return signinName;
            }

            set
            {
                signinName = value;
            }
        }

        /// <summary>
        /// FriendlyName
        /// </summary>
        public string FriendlyName
        {
            get
            {
                return friendlyName;
            }

            set
            {
                friendlyName = value;
            }
        }
    }
}
