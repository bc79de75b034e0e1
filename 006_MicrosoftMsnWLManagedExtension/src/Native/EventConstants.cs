namespace Microsoft.Msn.WLManagedExtension.Native
{
    /// <summary>
    /// Event ids the host raises on the Windows Live events node (the same numbers as
    /// PlatformEvents' Windows Live and messenger events).
    /// </summary>
    public static class EventConstants
    {
        public enum WLID_EVENT_TYPE
        {
            WLID_EVENT_LOGIN_COMPLETE = 5001,
            WLID_EVENT_LOGIN_FAILED = 5002,
            WLID_EVENT_LOGOUT_COMPLETE = 5003,
            WLID_EVENT_USER_DISPLAYNAME = 5004,
            WLID_EVENT_USER_TILEURL = 5005,
            WLID_EVENT_LOGIN_PROGRESS_POPUP = 5006
        }

        public enum EVENT_TYPE
        {
            EVENT_MAIL_REFRESH_COMPLETE = 5100,
            EVENT_MAIL_REFRESH_FAILED = 5101,
            EVENT_STATUS_CHANGED = 5200,
            EVENT_MESSENGER_STATUS_CHANGED = 5201,
            EVENT_UNREADEMAIL_CHANGED = 5202,
            EVENT_MSGRUSER_ONLINE = 5203
        }
    }
}
