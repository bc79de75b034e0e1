namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Values shared by the buttons, flyouts and the Windows Live extension.
    /// </summary>
    internal static class ToolbarConstants
    {
        /// <summary>
        /// What changed for the stocks ticker; sent by name through StockTickerSettingsChange.
        /// </summary>
        internal enum StockActions
        {
            Init,
            Enable,
            Refresh,
            Disable,
            TickerShown,
            TickerRemoved,
            V8Companies,
            V8RemoveCompany
        }

        /// <summary>
        /// A messenger status as the Windows Live extension reports it: a contact's presence
        /// (online when it has a bit of 0x7E), or the user's own sign-in state.
        /// </summary>
        internal enum MessengerStatus
        {
            Offline = 1,
            Online = 2,
            Invisible = 6,
            Busy = 10,
            BeRightBack = 14,
            Idle = 18,
            Away = 34,
            OnThePhone = 50,
            OutToLunch = 66,
            SignedIn = 256,
            SignOut = 512
        }

        /// <summary>
        /// The user's own messenger sign-in state: the same values as MessengerStatus.SignedIn and
        /// SignOut, since both arrive in the same messenger status event.
        /// </summary>
        internal enum WindowsLiveMessenger
        {
            MWLA_SIGNEDIN = MessengerStatus.SignedIn,
            MWLA_SIGNEDOUT = MessengerStatus.SignOut
        }
    }
}
