using System;
using System.Windows.Browser;

// Class not compliant with CLS : generic and public member functions
[assembly: System.CLSCompliant(true)]

    namespace Microsoft.Msn.WLManagedExtension
    {
    /// <summary>
    /// Contact properties
    /// </summary>
    [CLSCompliant(false)]
    public class Contact : IDisposable
    {
        /// <summary>
        /// The javascript object hosting the contacts
        /// </summary>
        private ScriptObject nativeContacts;
        /// <summary>
        /// Index of the contact
        /// </summary>
        private long index = -1;

        /// <summary>
        /// Constructor
        /// </summary> /// <param name="contacts">Javascript object hosting the contact</param> /// <param name="contactIndex">Contact index</param>
        public Contact(ScriptObject contacts, long contactIndex)
        {
            // With a null host object the index stays -1 and every getter below returns its
            // default without calling script.
            if (contacts != null)
            {
                nativeContacts = contacts;
                index = contactIndex;
            }
        }
         
         /// <summary>
        /// Friendly Name of the contact
        /// </summary>
        public string FriendlyName
        {
            get
            {
                // Null when the contact has no host object; the script result is cast straight to
                // string, so a non-string return throws.
                string friendlyName = null;
                if (nativeContacts != null)
                {
                    object[] args = { index };
                    friendlyName = (string)nativeContacts.Invoke("GetFriendlyName", args);                    
                }
                return friendlyName;
            }
        }

        /// <summary>
        /// Signin Name of the contact
        /// </summary>
        public string SigninName
        {
            get
            {
                string signinName = null;
                if (nativeContacts != null)
                {
                    object[] args = { index };
                    signinName = (string)nativeContacts.Invoke("GetSigninName", args);
                }
                return signinName;
            }
        }

        /// <summary>
        /// User's status
        /// </summary>
        public uint StatusCode
        {
            get
            {
                // Boxed zero so a contact without a host object reports status 0 rather than
                // failing the conversion.
                object status = 0;
                if (nativeContacts != null)
                {
                    object[] args = { index };
                    status = nativeContacts.Invoke("GetStatus", args);
                }
                // Convert.ToUInt32 throws OverflowException if the script returns a negative
                // number, and InvariantCulture keeps string results from depending on the user's
                // locale.
                return Convert.ToUInt32(status, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Launch the Instant Messenger with a contact
        /// </summary>
        /// <param name="strText">Message Text</param>
        public void LaunchIMWithText(string strText)
        {
            // A null message is silently dropped; the call goes through DispInvokeAsync, so this
            // returns before the chat opens and reports no result.
            if (strText != null && nativeContacts != null)
                nativeContacts.Invoke(
                                        "DispInvokeAsync",
                                        new object[] { "LaunchIMWithText", new object[] { index, strText } });
        }

        /// <summary>
        /// Dispose and clean up the resource used by the Contact instance
        /// </summary>
        public void Dispose()
        {
            // Only drops the reference; later property reads then return their null or zero
            // defaults.
            nativeContacts = null;
            GC.SuppressFinalize(this);
        }

    }
}
