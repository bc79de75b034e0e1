using System;
using System.Windows.Browser;
using System.Globalization;
using Microsoft.Msn.PlatformExtension;

    namespace Microsoft.Msn.WLManagedExtension
    {
    /// <summary>
    /// Aggregator for managing the standalone contacts object
    /// </summary>
    /// 
    [CLSCompliant(false)]
    public class Contacts : IDisposable
    {
        /// <summary>
        /// Node type associated with Contacts ScriptObject
        /// </summary>
        private const string NodeTypeContacts = "CONTACTS";

        /// <summary>
        /// Node namespace associated with Contacts ScriptObject
        /// </summary>
        private const string NamespaceContacts = "CONTACTS_ROOT";

        /// <summary>
        /// ScriptObject reference to the Contacts (MessengerAppSDK)
        /// </summary>
        private ScriptObject nativeContacts;

        /// <summary>
        /// ScriptObject reference to the custom Contacts object (ContactsSdk)
        /// </summary>
        private ScriptObject customSdk;

        /// <summary>
        /// Constructor
        /// </summary>
        public Contacts(ScriptObject sdk)
        {
            // A null sdk leaves both references null, so NativeContacts falls back to the native
            // object directory on first use.
            if (sdk != null)
            {
                customSdk = sdk;
                nativeContacts = GetContactsObject();
            }
        }

        /// <summary>
        /// Number of contacts in the Buddy list
        /// </summary>
        public int Count
        {
            get
            {
                // Boxed zero so Count is 0, not an exception, when no contacts object can be
                // found.
                object intCount = 0;
                if (NativeContacts != null)
                    intCount = NativeContacts.Invoke("GetCount");
                return Convert.ToInt32(intCount, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Last error occurred, if any
        /// </summary>
        public long LastError
        {
            get
            {
                // Narrowed through ToInt32, so a script value outside the int range throws
                // OverflowException even though the property is long.
                long result = 0;
                if (customSdk != null)
                {
                    object localresult = customSdk.Invoke("GetLastError");
                    result = Convert.ToInt32(localresult, CultureInfo.InvariantCulture);
                }
                return result;
            }
        }

        /// <summary>
        /// ScriptObject reference to the Native contacts (MessengerAppSDK)
        /// </summary>
        public ScriptObject NativeContacts
        {
            get
            {
                // Resolved lazily because the contacts object may not exist at construction time;
                // a failed lookup is retried on every access.
                if (nativeContacts == null)
                {
                    nativeContacts = GetContactsObject();
                }

                return nativeContacts;
            }
        }

        /// <summary>
        /// Gets Contact object at the specified index
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>
        /// Contact Object
        /// </returns>
        public Contact this[int index]
        {
            get
            {
                Contact contact = null;
                // Count is read from script on every indexer call, and the range check uses it, so
                // out-of-range indices return null instead of throwing. Each call builds a new
                // Contact that the caller owns.
                if (index < this.Count && index >= 0 && NativeContacts != null)
                {
                    contact = new Contact(NativeContacts, index);
                }
                return contact;
            }
        }

        /// <summary>
        /// To verify whether the version of the Messenger installed on the user's system is supported by the control
        /// </summary>
        /// <returns>
        /// true - if the version is supported
        /// false otherwise
        /// </returns>
        public bool IsMessengerVersionSupported()
        {
            bool bIsMessengerVersionSupported = false;
            if (NativeContacts != null)
            {
                // The unboxing cast throws if script returns anything but a boolean.
                bIsMessengerVersionSupported = (bool)NativeContacts.Invoke("IsMessengerVersionSupported");
            }
            return bIsMessengerVersionSupported;
        }

        /// <summary>
        /// To verify whether the user has signed in to the Messenger 
        /// </summary>
        /// <returns>
        /// true: if the user is signed-in
        /// false otherwise
        /// </returns>
        public bool IsMessengerSignedIn()
        {
            bool bIsMessengerSignedIn = false;
            if (NativeContacts != null)
            {
                bIsMessengerSignedIn = (bool)NativeContacts.Invoke("IsMessengerSignedIn");
            }
            return bIsMessengerSignedIn;
        }

        /// <summary>
        /// To launch the MSN Messenger 
        /// </summary>
        public void LaunchMessenger()
        {
            // Asynchronous dispatch: returns before the messenger has started.
            if (NativeContacts != null)
                NativeContacts.Invoke("DispInvokeAsync0", new object[] { "LaunchMessenger" });
        }

        /// <summary>
        /// To Get the Current MSN Messenger user
        /// </summary>
        /// <returns>
        /// user if the user is signed - in else return value is empty.
        /// </returns>
        public string GetMessengerUser()
        {
            // Null when no contacts object is available, which differs from the empty value the
            // host may return when nobody is signed in.
            string strUser = null;
            if (NativeContacts != null)
            {
                strUser = (string)NativeContacts.Invoke("GetMessengerUser");
            }
            return strUser;
        }

        /// <summary>
        /// Finds out whether the given windows  user is same as the messenger user
        /// </summary>
        /// <returns>
        /// true : if the given user is same as  the Messenger user.
        /// false otherwise 
        /// </returns>
        public bool IsUserSameAsMessengerUser()
        {
            bool bIsUserSameMessengerUser = false;
            if (NativeContacts != null)
            {
                bIsUserSameMessengerUser = (bool)NativeContacts.Invoke("IsUserSameAsMessengerUser");
            }
            return bIsUserSameMessengerUser;
        }

        /// <summary>
        /// To get the number of the users online
        /// </summary>
        /// <returns>
        /// Number of Users online
        /// </returns>
        public long GetOnlineUserCount()
        {
            object intCount = 0;
            if (NativeContacts != null)
            {
                intCount = NativeContacts.Invoke("GetOnlineUserCount");
            }
            // Returned as long but converted through Int32, so values above int range overflow.
            return Convert.ToInt32(intCount, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// To set the poll interval
        /// </summary>
        /// <param name="interval">Poll Interval</param>
        public void SetMessengerPollInterval(long interval)
        {
            // The interval is passed through unchecked; its unit is whatever the script side
            // expects.
            if (NativeContacts != null)
                NativeContacts.Invoke("SetMessengerPollInterval", interval);
        }

        /// <summary>
        /// Dispose and clean up the resource
        /// </summary>
        public void Dispose()
        {
            // Clearing nativeContacts alone would not stop access: NativeContacts would fetch it
            // again, so customSdk is also cleared, though the directory fallback can still
            // re-resolve it.
            nativeContacts = null;
            customSdk = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Retrieves an object via a function call on the CustomSDK,
        /// or directly via the NativeHost
        /// </summary>
        private ScriptObject GetContactsObject() 
        {
            ScriptObject scriptObject = null;
            // The custom SDK wins when present; otherwise the object is looked up by node type and
            // namespace in the host's directory. Both paths may yield null.
            if (customSdk != null)
            {
                scriptObject = (ScriptObject)customSdk.Invoke("GetContacts");
            }
            else if (PlatformApplicationBase.NativeHost != null && PlatformApplicationBase.NativeHost.ObjectDirectory != null)
            {
                scriptObject = PlatformApplicationBase.NativeHost.ObjectDirectory.FindNode(NodeTypeContacts, NamespaceContacts);
            }
            return scriptObject;
        }

    }
}
