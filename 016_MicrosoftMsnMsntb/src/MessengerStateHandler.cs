namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Microsoft.Msn.Msntb.WindowsLive;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Microsoft.Msn.WLManagedExtension;

    /// <summary>
    /// Implementation for handler class
    /// </summary>
    public class MessengerStateHandler : IDisposable
    {
        /// <summary>
        /// Bit flag specifying UserOnline
        /// </summary>
        private long flagUserOnline = 0x7E;

        /// <summary>
        /// Self is added or not
        /// </summary>
        private bool selfAdded;

        /// <summary>
        /// Is the os Windows XP
        /// </summary>
        private bool winXp;

        /// <summary>
        /// Single instance MessengerStateHandler
        /// </summary>
        private static MessengerStateHandler instance = new MessengerStateHandler();

        /// <summary>
        /// Dictionary of currently online contacts
        /// </summary>
        private Dictionary<string, ToolbarConstants.MessengerStatus> onlineUsers = new Dictionary<string, ToolbarConstants.MessengerStatus>();

        /// <summary>
        /// Dictionary of all the contacts (in the order they are shown)
        /// </summary>
        private Dictionary<string, CachedContact> cachedContacts = new Dictionary<string, CachedContact>();

        /// <summary>
        /// Messenger button object
        /// </summary>
        private PaneButtonWLCommon messengerButton;

        /// <summary>
        /// flag indicating whether messenger client is signed in
        /// </summary>
        private bool messengerSignedIn;

        /// <summary>
        /// Initializes a new instance of the MessengerStateHandler class
        /// </summary>
        private MessengerStateHandler()
        {
        }

        /// <summary>
        /// Gets the Single instance of MessengerStateHandler
        /// </summary>
        internal static MessengerStateHandler Instance
        {
            // One shared handler. MessengerButton is set when a Messenger button is built; without
            // one (not configured or hidden) the contacts are still tracked, with no count shown.
            get { return instance; }
        }

        /// <summary>
        /// Sets MessengerButton instance
        /// </summary>
        internal PaneButtonWLCommon MessengerButton { set { this.messengerButton = value; } }

        /// <summary>
        /// Gets the number of online contacts
        /// </summary>
        internal int? OnlineCount
        {
            get
            {
                // Null rather than 0 while messenger is not signed in, so callers can tell an
                // unknown count from no contacts online. The count excludes self even when
                // selfAdded is set.
                int? count = null;
                if (this.messengerSignedIn)
                {
                    count = this.onlineUsers.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// Implementation for Dispose function
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe to windows live identity events
            App.WindowsLiveEvents.IdentityLoginComplete -= this.OnLoginComplete;
            // A login failure is handled like a logout, so both events are removed from
            // OnLogoutComplete.
            App.WindowsLiveEvents.IdentityLoginFailed -= this.OnLogoutComplete;
            App.WindowsLiveEvents.IdentityLogoutComplete -= this.OnLogoutComplete;

            // Unsubscribing the event handlers for messenger events
            App.WindowsLiveEvents.MessengerStatusChanged -= this.OnMessengerStatusChanged;
            // Removing handlers that were never added, as on XP, has no effect.
            App.WindowsLiveEvents.ContactStatusChanged -= this.OnContactStatusChanged;
            App.WindowsLiveEvents.MessengerClientUserOnline -= this.OnMessengerClientOnline;
        }

        /// <summary>
        /// To initialize the MessengerStateHandler class
        /// </summary>
        internal void Initialize()
        {
            // winXp must be set before SubscribeToMessengerEvents and UpdateAvailableContacts,
            // because both read it to skip messenger work on XP.
            this.winXp = ObsidianHelper.IsWinXP();
            this.SubscribeToIdentityEvents();
            this.SubscribeToMessengerEvents();
            // Covers a user who is already signed in when the handler starts; later sign-ins
            // arrive through OnLoginComplete.
            if (App.CurrentInstance.IsSignedIn())
            {
                this.UpdateAvailableContacts();
            }
        }

        /// <summary>
        /// Returns the serialized form of the contacts cache
        /// </summary>
        /// <returns>Serialized data</returns>
        internal string GetSerializedCachedContacts()
        {
            StringBuilder stringBuilder = new StringBuilder();
            Dictionary<string, CachedContact>.ValueCollection cachedCollection = this.cachedContacts.Values;

            if (cachedCollection != null)
            {
                int valueCount = cachedCollection.Count;
                foreach (CachedContact value in cachedCollection)
                {
                    // valueCount counts the items still to come, so '^' goes between entries but
                    // not after the last: entries a, b and c give "a^b^c".
                    valueCount--;
                    if (value != null)
                    {
                        stringBuilder.Append(value.ToString());

                        // As long as we aren't the last item, we need to add the inter-contact delimiter '^'
                        // after we have printed: <userid>,<index>,<freindlyname>,<status>.
                        if (valueCount > 0)
                        {
                            stringBuilder.Append("^");
                        }
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Callback for user signin in toolbar
        /// </summary>
        /// <param name="source">Instance of source class for event</param>
        /// <param name="e">Event arguments of the identity event</param>
        private void OnLoginComplete(object source, IdentityEventArgs e)
        {
            this.UpdateAvailableContacts();
        }

        /// <summary>
        /// Callback for user signout in toolbar
        /// </summary>
        /// <param name="source">Instance of source class for event</param>
        /// <param name="e">Event arguments of the identity event</param>
        private void OnLogoutComplete(object source, IdentityEventArgs e)
        {
            this.ResetMessengerState();
        }

        /// <summary>
        /// Resets the state of messenger handler and messenger button
        /// </summary>
        private void ResetMessengerState()
        {
            // Messenger button is always disabled on XP.
            if (this.winXp)
            {
                // On XP messenger events are never subscribed and UpdateAvailableContacts returns
                // early, so there is no state to clear.
                return;
            }

            // Reset all the state in messenger button and handler
            if (this.messengerButton != null)
            {
                this.messengerButton.ResetMessengerButtonCount();
            }
            // Clearing both dictionaries lets the next UpdateAvailableContacts reload the full
            // contact list, because it loads only when both are empty.
            this.selfAdded = false;
            this.onlineUsers.Clear();
            this.cachedContacts.Clear();
            this.messengerSignedIn = false;
        }

        /// <summary>
        /// Handler for Contact status changed event handler
        /// </summary>
        /// <param name="source">Source of the event</param>
        /// <param name="e">Messenger event arguments</param>
        private void OnContactStatusChanged(object source, MessengerEventArgs e)
        {
            string loggedInfo = string.Format(CultureInfo.InvariantCulture, "OnContactStatusChanged user name: {0}, status: {1}", e.SigninName, e.Status);
            Tracing.Instance.LogTrace("TraceInfo", "MessengerStateHandler.cs", loggedInfo);

            // The indexer throws KeyNotFoundException for a contact that is not yet cached. That
            // case adds the contact instead of updating it.
            try
            {
                // Update the cached contact if it is already known
                this.cachedContacts[e.SigninName].Status = (ToolbarConstants.MessengerStatus)(int)e.Status;
                this.cachedContacts[e.SigninName].Index = e.Index;
                this.cachedContacts[e.SigninName].FriendlyName = e.FriendlyName;
            }
            catch (KeyNotFoundException)
            {
                this.cachedContacts.Add(e.SigninName, new CachedContact(e.Index, e.SigninName, e.FriendlyName, e.Status));
            }

            try
            {
                // A status counts as online when it shares any bit with flagUserOnline: 2 & 0x7E
                // is 2, so online; 1 & 0x7E is 0, so offline.
                if (!this.IsUserOnline(e.Status))
                {
                    this.onlineUsers.Remove(e.SigninName);
                }
                else
                {
                    this.onlineUsers[e.SigninName] = (ToolbarConstants.MessengerStatus)(int)e.Status;
                }
            }
            catch (KeyNotFoundException)
            {
                if (this.IsUserOnline(e.Status))
                {
                    this.onlineUsers.Add(e.SigninName, (ToolbarConstants.MessengerStatus)(int)e.Status);
                }
            }

            // Once messenger has reported this user signed in, self is added to the online
            // contacts: 3 online contacts plus self shows 4.
            int onlineContactsCount = this.onlineUsers.Count;
            if (this.selfAdded)
            {
                onlineContactsCount += 1;
            }

            if (this.messengerButton != null)
            {
                this.messengerButton.UpdateMessengerButtonCount(onlineContactsCount);
            }
        }

        /// <summary>
        /// Handler for Messenger status changed event handler
        /// </summary>
        /// <param name="source">Source of the event</param>
        /// <param name="e">Messenger event arguments</param>
        private void OnMessengerStatusChanged(object source, MessengerEventArgs e)
        {
            string loggedInfo = string.Format(CultureInfo.InvariantCulture, "OnMessengerStatusChanged user name: {0}, status: {1}", e.SigninName, e.Status);
            Tracing.Instance.LogTrace("TraceInfo", "MessengerStateHandler.cs", loggedInfo);

            // e.Status is a long, so the enum cases are cast to long to match it.
            switch (e.Status)
            {
                case (long)ToolbarConstants.MessengerStatus.SignedIn:
                // Only SignedIn and SignOut are acted on; any other status of the user's own
                // account is ignored here.
                this.messengerSignedIn = true;

                    // Add self to the list of contacts and total count
                    if (e.SigninName != "NULL")
                    {
                        this.selfAdded = true;
                        CachedContact user;
                        // The cached entry for the user's own sign-in name is updated, or added if
                        // missing, so self appears in the serialized contacts.
                        try
                        {
                            user = this.cachedContacts[e.SigninName];
                            if (user != null)
                            {
                                user.Status = (ToolbarConstants.MessengerStatus)(int)e.Status;
                                user.Index = e.Index;
                                user.FriendlyName = e.FriendlyName;
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            this.cachedContacts.Add(e.SigninName, new CachedContact(e.Index, e.SigninName, e.FriendlyName, e.Status));
                        }
                    }

                    break;

                case (long)ToolbarConstants.MessengerStatus.SignOut:
                this.ResetMessengerState();
                    break;
            }
        }

        /// <summary>
        /// Handler for Messenger client online event handler
        /// </summary>
        /// <param name="source">Source of the event</param>
        /// <param name="e">Messenger event arguments</param>
        private void OnMessengerClientOnline(object source, MessengerEventArgs e)
        {
            string message = string.Format(CultureInfo.InvariantCulture, "user name: {0}, status: {1}", e.SigninName, e.Status);
            EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "MessengerClientOnline", message);
            // The whole reload runs inside the performance trace, so its duration is recorded.
            this.UpdateAvailableContacts();
            Tracing.EndTrace(trace);
        }

        /// <summary>
        /// Subscribes to Windows Live identity events
        /// </summary>
        private void SubscribeToIdentityEvents()
        {
            App.WindowsLiveEvents.SubscribeToIdentityEvents();
            App.WindowsLiveEvents.IdentityLoginComplete += this.OnLoginComplete;
            App.WindowsLiveEvents.IdentityLoginFailed += this.OnLogoutComplete;
            App.WindowsLiveEvents.IdentityLogoutComplete += this.OnLogoutComplete;
        }

        /// <summary>
        /// Subscribes to Windows Live Messenger Client events
        /// </summary>
        private void SubscribeToMessengerEvents()
        {
            // On XP no messenger events are subscribed, which is why the other methods can skip
            // their state work there.
            if (!this.winXp)
            {
                App.WindowsLiveEvents.SubscribeToMessengerEvents();
                App.WindowsLiveEvents.MessengerStatusChanged += this.OnMessengerStatusChanged;
                App.WindowsLiveEvents.ContactStatusChanged += this.OnContactStatusChanged;
                App.WindowsLiveEvents.MessengerClientUserOnline += this.OnMessengerClientOnline;
            }
        }

        /// <summary>
        /// Updates the available contacts list to keep it current
        /// </summary>
        private void UpdateAvailableContacts()
        {
            if (this.winXp)
            {
                return;
            }

            // When contacts is null, or the version or user check fails, nothing changes,
            // including messengerSignedIn.
            Contacts contacts = App.CurrentInstance.MessengerContacts;

            // Possibility that users has signed out from messenger or logged out
            // of toolbar, thus messenger is stopped
            try
            {
                // Possibility that of toolbar and messenger user id mismatch, where 
                // user toolbar signed in but messenger user is different
                if (contacts != null && contacts.IsMessengerVersionSupported() && contacts.IsUserSameAsMessengerUser())
                {
                    this.messengerSignedIn = true;

                    // When the tab is created the online users and all the cached contacts are cleared
                    if (this.onlineUsers.Count == 0 && this.cachedContacts.Count == 0)
                    {
                        // Reached only when both dictionaries are empty, at start or after a
                        // reset. Otherwise the cached data is kept and only the button count is
                        // refreshed.
                        int count = contacts.Count;

                        while (count > 0)
                        {
                            // Walks from the last index down to 0, and each CachedContact keeps
                            // its index in the messenger list. Add throws ArgumentException on a
                            // repeated sign-in name.
                            int currentIndex = --count;
                            if (currentIndex >= 0)
                            {
                                Contact contact = contacts[currentIndex];
                                ToolbarConstants.MessengerStatus status = (ToolbarConstants.MessengerStatus)(int)contact.StatusCode;
                                string signinName = contact.SigninName;
                                this.cachedContacts.Add(signinName, new CachedContact(currentIndex, signinName, contact.FriendlyName, (long)status));

                                if (this.IsUserOnline((int)status))
                                {
                                    this.onlineUsers.Add(signinName, status);
                                }
                            }
                        }
                    }

                    if (this.messengerButton != null)
                    {
                        this.messengerButton.UpdateMessengerButtonCount(this.onlineUsers.Count);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Do nothing, this can happen if messenger is either in the process
                // of logging out or in the process is about to shutdown
            }
        }

        /// <summary>
        /// Is the User Online
        /// </summary>
        /// <param name="status">Messenger status</param>
        /// <returns>user online or not</returns>
        private bool IsUserOnline(long status)
        {
            // Check if user is online or not based upon the flags in masking
            return (status & this.flagUserOnline) > 0;
        }
    }
}
