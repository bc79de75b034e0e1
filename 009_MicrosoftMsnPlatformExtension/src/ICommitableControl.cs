namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A settings control whose changes are applied only when the user confirms them.
    /// </summary>
    public interface ICommitableControl
    {
        /// <summary>
        /// Applies the pending changes.
        /// </summary>
        void CommitChanges();

        /// <summary>
        /// Gets the key/value pairs to log for the changes.
        /// </summary>
        /// <returns>the log entries</returns>
        List<KeyValuePair<string, string>> GetSeaPortLogStream();

        /// <summary>
        /// Gives the control the callback that closes the flyout it is shown in.
        /// </summary>
        /// <param name="closeFlyoutCallback">the callback</param>
        void SetCloseFlyoutCallback(Action closeFlyoutCallback);

        /// <summary>
        /// Gets the description of the control's button.
        /// </summary>
        /// <returns>the description</returns>
        string GetButtonDescription();
    }
}
