/*
 * Bridges native Windows Live notifications to .NET events. The constructor registers this
 * instance as a ManagedRemoteObject under a new GUID. Each of the three Subscribe methods then
 * asks the host's EventRegistrar to call one of the three ScriptableMember handlers for a fixed
 * set of event ids. Each handler casts the numeric id to the matching native enum, wraps the
 * payload in an EventArgs object and raises the matching .NET event if a handler is attached. The
 * three subscribed flags keep each group from being subscribed twice and tell Dispose which groups
 * to undo before it unregisters the remote object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Browser;
using Microsoft.Msn.PlatformExtension;

                namespace Microsoft.Msn.WLManagedExtension
{
    /// <summary>
    /// Raises events for all WindowsLive / Identity / Messenger / Mail EventIds
    /// </summary>
    [ScriptableType]
    public class WindowsLiveEvents : IDisposable
    {
        /// <summary>
        /// The same node type and namespace pair goes into every Notify_Subscribe and
        /// Notify_Unsubscribe call, so each unsubscribe names the same node as its subscribe.
        /// </summary>
        private const string NodeTypeWindowsLiveEvents = "WINDOWSLIVE_EVENTS_NODE";
        private const string NamespaceWindowsLiveEvents = "WINDOWSLIVE_EVENTS";
        /// <summary>
        /// Name passed to Register; each instance pairs it with its own GUID.
        /// </summary>
        private const string WindowsLiveEventsListener = "WindowsLiveEventsListener";

        /// <summary>
        /// Null after Dispose. Every Subscribe method and Dispose test it first, so calling them on
        /// a disposed instance does nothing.
        /// </summary>
        private ManagedRemoteObject windowsLiveEventsObject;
        /// <summary>
        /// True only while Dispose is unsubscribing; a Dispose call that arrives during that
        /// teardown returns at once instead of repeating it.
        /// </summary>
        private bool disposing=false;

        /// <summary>
        /// One flag per event group. Each is set before its Notify_Subscribe calls and cleared in
        /// Dispose, so a group is subscribed at most once, and Dispose unsubscribes only groups
        /// that were subscribed.
        /// </summary>
        private bool identityEventsSubscribed = false;
        private bool messengerEventsSubscribed = false;
        private bool mailEventsSubscribed = false;

        /// <summary>
        /// Registration happens in the constructor, so the Subscribe methods can be called right
        /// away; no native event is delivered until one of them is called.
        /// </summary>
        public WindowsLiveEvents()
        {
            SetupEventRegistration();
        }

        /// <summary>
        /// void IdentityLoginComplete(object source, IdentityEventArgs e)
        /// </summary>
        public event IdentityLoginCompleteHandler IdentityLoginComplete;
        /// <summary>
        /// void IdentityLogoutComplete(object source, IdentityEventArgs e)
        /// </summary>
        public event IdentityLogoutCompleteHandler IdentityLogoutComplete;
        /// <summary>
        /// void IdentityLoginFailed(object source, IdentityEventArgs e)
        /// </summary>
        public event IdentityLoginFailedHandler IdentityLoginFailed;
        /// <summary>
        /// void IdentityInProgress(object source, IdentityEventArgs e)
        /// </summary>
        public event IdentityInProgressHandler IdentityInProgress;
        /// <summary>
        /// void IdentityUserDisplayNameAvailable(object source, IdentityEventArgs e)
        /// </summary>
        public event IdentityUserDisplayNameAvailableHandler IdentityUserDisplayNameAvailable;
        /// <summary>
        /// void IdentityUserTileUrlAvailable(object source, IdentityEventArgs e)
        /// </summary>
        public event IdentityUserTileUrlAvailableHandler IdentityUserTileUrlAvailable;

        
        /// <summary>
        /// void ContactStatusChanged(object source, MessengerEventArgs e)
        /// </summary>
        public event ContactStatusChangedHandler ContactStatusChanged;
        /// <summary>
        /// void MessengerStatusChanged(object source, MessengerEventArgs e)
        /// </summary>
        public event MessengerStatusChangedHandler MessengerStatusChanged;
        /// <summary>
        /// void UnreadMailChanged(object source, MessengerEventArgs e)
        /// </summary>
        public event UnreadMailChangedHandler UnreadMailChanged;
        /// <summary>
        /// void MessengerClientUserOnline(object source, MessengerEventArgs e)
        /// </summary>
        public event MessengerClientUserOnlineHandler MessengerClientUserOnline;

        /// <summary>
        /// void MailDataRefreshComplete(object source, MailEventArgs e)
        /// </summary>
        public event MailDataRefreshCompleteHandler MailDataRefreshComplete;
        /// <summary>
        /// void MailDataRefreshFailed(object source, MailEventArgs e)
        /// </summary>
        public event MailDataRefreshFailedHandler MailDataRefreshFailed;
                
        /// <summary>
        /// Subscribes the six identity event ids, all routed to OnIdentityEventRecieved by name.
        /// The name string must keep matching that handler's method name.
        /// </summary>
        public void SubscribeToIdentityEvents()
        {
            if (windowsLiveEventsObject != null &&
                !identityEventsSubscribed)
            {
                // The flag is set before the calls. If one of them throws, the group still counts
                // as subscribed, and Dispose will later try to unsubscribe all six ids.
                identityEventsSubscribed = true;
                // Only the remote object is checked before these calls;
                // PlatformApplicationBase.NativeHost and its EventRegistrar must already be
                // available.
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnIdentityEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGIN_COMPLETE);
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnIdentityEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGIN_FAILED);
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnIdentityEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGOUT_COMPLETE);
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnIdentityEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_USER_DISPLAYNAME);
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnIdentityEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_USER_TILEURL);
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnIdentityEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGIN_PROGRESS_POPUP);
            }
        }

        /// <summary>
        /// Subscribes the four messenger event ids, all delivered to OnMessengerEventRecieved with
        /// its five-argument signature.
        /// </summary>
        public void SubscribeToMessengerEvents()
        {
            if (windowsLiveEventsObject != null && 
                !messengerEventsSubscribed)
            {
                messengerEventsSubscribed = true;

                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnMessengerEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_STATUS_CHANGED);
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnMessengerEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_MESSENGER_STATUS_CHANGED);
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnMessengerEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_UNREADEMAIL_CHANGED);
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnMessengerEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_MSGRUSER_ONLINE);
            }
        }

        /// <summary>
        /// Subscribes the two mail refresh ids, both delivered to OnMailEventRecieved.
        /// </summary>
        public void SubscribeToMailEvents()
        {
            if (windowsLiveEventsObject != null &&
                !mailEventsSubscribed)
            {
                mailEventsSubscribed = true;

                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnMailEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_MAIL_REFRESH_COMPLETE);
                PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(windowsLiveEventsObject, "OnMailEventRecieved", NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_MAIL_REFRESH_FAILED);
            }
        }

        /// <summary>
        /// Called by the host through the scriptable bridge. data1 holds the display name for the
        /// display-name event and the tile URL for the tile-URL event; the other four identity
        /// events ignore it.
        /// </summary>
        [ScriptableMemberAttribute]
        public void OnIdentityEventRecieved(long eventId, string data1)
        {
            // An id outside the six cases matches nothing and is dropped without raising an event.
            // For example, WLID_EVENT_USER_DISPLAYNAME with data1 "Sample" raises
            // IdentityUserDisplayNameAvailable with UserDisplayName "Sample" and UserTileUrl
            // empty.
            switch ((Native.EventConstants.WLID_EVENT_TYPE)eventId) {
                case Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGIN_COMPLETE:
                    // Each event is raised only when at least one handler is attached, so no args
                    // object is built otherwise.
                    if (IdentityLoginComplete != null)
                        IdentityLoginComplete(this, new IdentityEventArgs(eventId, string.Empty, string.Empty));
                    break;
                case Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGIN_FAILED:
                    if (IdentityLoginFailed!= null)
                        IdentityLoginFailed(this, new IdentityEventArgs(eventId, string.Empty, string.Empty));
                    break;
                case Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGIN_PROGRESS_POPUP:
                    if (IdentityInProgress != null)
                        IdentityInProgress(this, new IdentityEventArgs(eventId, string.Empty, string.Empty));
                    break;
                case Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGOUT_COMPLETE:
                    if (IdentityLogoutComplete != null)
                        IdentityLogoutComplete(this, new IdentityEventArgs(eventId, string.Empty, string.Empty));
                    break;
                case Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_USER_DISPLAYNAME:
                    // data1 goes into the display-name slot, the second constructor argument.
                    if (IdentityUserDisplayNameAvailable != null)
                        IdentityUserDisplayNameAvailable(this, new IdentityEventArgs(eventId, data1, string.Empty));
                    break;
                case Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_USER_TILEURL:
                    // data1 goes into the tile-URL slot, the third constructor argument, and the
                    // display name stays empty.
                    if (IdentityUserTileUrlAvailable != null)
                        IdentityUserTileUrlAvailable(this, new IdentityEventArgs(eventId, string.Empty, data1));
                    break;
            }
        }

        /// <summary>
        /// data1 fills Status, data2 Index, data3 SigninName and data4 FriendlyName; unread-mail
        /// events carry only data1, as UnreadMailCount.
        /// </summary>
        [ScriptableMemberAttribute]
        public void OnMessengerEventRecieved(long eventId, long data1, long data2, string data3, string data4)
        {
            // Ids not listed fall through and are ignored. For example, EVENT_STATUS_CHANGED with
            // data1 2 and data2 5 yields Status 2, Index 5 and UnreadMailCount -1, with SigninName
            // and FriendlyName taken from data3 and data4.
            switch ((Native.EventConstants.EVENT_TYPE)eventId)
            {
                // The three contact and user cases build the args the same way and differ only in
                // which event they raise.
                case Native.EventConstants.EVENT_TYPE.EVENT_STATUS_CHANGED:
                    if (ContactStatusChanged != null)
                        ContactStatusChanged(this, new MessengerEventArgs(eventId, data1, data2, -1, data3, data4));
                    break;
                case Native.EventConstants.EVENT_TYPE.EVENT_MESSENGER_STATUS_CHANGED:
                    if (MessengerStatusChanged != null)
                        MessengerStatusChanged(this, new MessengerEventArgs(eventId, data1, data2, -1, data3, data4));
                    break;
                case Native.EventConstants.EVENT_TYPE.EVENT_UNREADEMAIL_CHANGED:
                    // Here data1 is the unread count, so it goes into the fourth slot. Status and
                    // Index become -1, both strings are empty, and data2 to data4 are discarded.
                    if (UnreadMailChanged != null)
                        UnreadMailChanged(this, new MessengerEventArgs(eventId, -1, -1, data1, string.Empty, string.Empty));
                    break;
                case Native.EventConstants.EVENT_TYPE.EVENT_MSGRUSER_ONLINE:
                    if (MessengerClientUserOnline != null)
                        MessengerClientUserOnline(this, new MessengerEventArgs(eventId, data1, data2, -1, data3, data4));
                    break;
            }
        }

        /// <summary>
        /// data reaches MailHeaders unchanged for both outcomes; any other id is ignored.
        /// </summary>
        [ScriptableMemberAttribute]
        public void OnMailEventRecieved(long eventId, string data)
        {
            switch ((Native.EventConstants.EVENT_TYPE)eventId)
            {
                case Native.EventConstants.EVENT_TYPE.EVENT_MAIL_REFRESH_COMPLETE:
                    if (MailDataRefreshComplete != null)
                        MailDataRefreshComplete(this, new MailEventArgs(eventId, data));
                    break;
                case Native.EventConstants.EVENT_TYPE.EVENT_MAIL_REFRESH_FAILED:
                    if (MailDataRefreshFailed != null)
                        MailDataRefreshFailed(this, new MailEventArgs(eventId, data));
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes only the groups whose flags are set, then calls UnsubscribeAll and
        /// unregisters the remote object. A second call finds the object null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!disposing)
            {
                if(windowsLiveEventsObject != null)  
                {
                    // Set before any registrar call, so a Dispose call made during the teardown is
                    // turned away by the outer check.
                    disposing = true;

                    if (identityEventsSubscribed)
                    {
                        // Each flag is cleared before its unsubscribe calls, the same order the
                        // Subscribe methods use when setting it. The ids listed match the ones
                        // subscribed for that group.
                        identityEventsSubscribed = false;
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGIN_COMPLETE);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGIN_FAILED);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGOUT_COMPLETE);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_USER_DISPLAYNAME);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_USER_TILEURL);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.WLID_EVENT_TYPE.WLID_EVENT_LOGIN_PROGRESS_POPUP);
                    }

                    // Unsubscribes the same four messenger ids that SubscribeToMessengerEvents
                    // registered.
                    if (messengerEventsSubscribed)
                    {
                        messengerEventsSubscribed = false;
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_STATUS_CHANGED);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_MESSENGER_STATUS_CHANGED);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_UNREADEMAIL_CHANGED);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_MSGRUSER_ONLINE);
                    }

                    // Unsubscribes the two mail ids that SubscribeToMailEvents registered.
                    if (mailEventsSubscribed)
                    {
                        mailEventsSubscribed = false;
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_MAIL_REFRESH_COMPLETE);
                        PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Unsubscribe(windowsLiveEventsObject, NodeTypeWindowsLiveEvents, NamespaceWindowsLiveEvents, Native.EventConstants.EVENT_TYPE.EVENT_MAIL_REFRESH_FAILED);
                    }

                    // UnsubscribeAll runs after the per-id calls and runs even when no group was
                    // subscribed.
                    PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll(windowsLiveEventsObject);
                    // Unregister and the null assignment come last. SetupEventRegistration runs
                    // only from the constructor, so after this the Subscribe methods and later
                    // Dispose calls do nothing.
                    windowsLiveEventsObject.Unregister();
                    windowsLiveEventsObject = null;
                
                    // Cleared so the flag covers only the teardown; a later Dispose is still
                    // stopped by the null object.
                    disposing = false;
                }
            }
        }

        /// <summary>
        /// Creates the remote object only if none exists and registers this instance, the class
        /// marked ScriptableType, as its target. Its name is WindowsLiveEventsListener and its id
        /// is a new GUID.
        /// </summary>
        private void SetupEventRegistration()
        {
            if (windowsLiveEventsObject == null)
            {
                windowsLiveEventsObject = new ManagedRemoteObject();
                // A fresh GUID is made for each registration, so two instances never share an id.
                windowsLiveEventsObject.Register(this, WindowsLiveEventsListener, Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Each event has its own delegate type, all taking a source and an args object; the args
        /// type follows the group. The six identity delegates take IdentityEventArgs.
        /// </summary>
        public delegate void IdentityLoginCompleteHandler(object source, IdentityEventArgs e);
        public delegate void IdentityLogoutCompleteHandler(object source, IdentityEventArgs e);
        public delegate void IdentityLoginFailedHandler(object source, IdentityEventArgs e);
        public delegate void IdentityInProgressHandler(object source, IdentityEventArgs e);
        public delegate void IdentityUserDisplayNameAvailableHandler(object source, IdentityEventArgs e);
        public delegate void IdentityUserTileUrlAvailableHandler(object source, IdentityEventArgs e);
        /// <summary>
        /// The four messenger delegates take MessengerEventArgs; fields that an event does not
        /// supply are left at -1 or empty.
        /// </summary>
        public delegate void ContactStatusChangedHandler(object source, MessengerEventArgs e);
        public delegate void MessengerStatusChangedHandler(object source, MessengerEventArgs e);
        public delegate void UnreadMailChangedHandler(object source, MessengerEventArgs e);
        public delegate void MessengerClientUserOnlineHandler(object source, MessengerEventArgs e);
        /// <summary>
        /// The two mail delegates take MailEventArgs, whose MailHeaders holds the string passed to
        /// OnMailEventRecieved.
        /// </summary>
        public delegate void MailDataRefreshCompleteHandler(object source, MailEventArgs e);
        public delegate void MailDataRefreshFailedHandler(object source, MailEventArgs e);

    }
}
