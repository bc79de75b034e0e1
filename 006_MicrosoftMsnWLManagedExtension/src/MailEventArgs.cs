/*
 * Carries the payload for a mail refresh event: the event id and the string the native host sent
 * with it. OnMailEventRecieved passes that string through unchanged, whether the refresh completed
 * or failed.
 */
using System;

    namespace Microsoft.Msn.WLManagedExtension
    {
    /// <summary>
    /// Stores event information for all WindowsLive / Mail EventIds
    /// </summary>
    public class MailEventArgs : EventArgs
    {
        long id;
        /// <summary>
        /// Empty by default; the two-argument constructor stores its argument as given, null
        /// included.
        /// </summary>
        string mailHeaders = string.Empty;

        public MailEventArgs()
            : base()
        {
        }

        public MailEventArgs(long eventId, string mailHeaders)
        {
            EventId = eventId;
            this.mailHeaders = mailHeaders;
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
        /// MailHeaders
        /// </summary>
        public string MailHeaders
        {
            get
            {
                return mailHeaders;
            }

            set
            {
                mailHeaders = value;
            }
        }
    }
}
