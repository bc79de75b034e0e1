using System; 
using System.Windows.Browser; 
using System.Globalization; 

    namespace Microsoft.Msn.WLManagedExtension 
{     
   /// <summary>
    ///  Managed object representing the JS HotmailData class.
    /// </summary>
    /// <preliminary/> 
    [CLSCompliant(false)]
   [ScriptableType]
    public class HotmailData : IDisposable
   {
       /// <summary>
        /// Used to hold the Javascript object.
        /// </summary>
        private ScriptObject hotmailData;

        /// <summary>
        /// Used to hold the Native SDK.
        /// </summary>
        private ScriptObject sdk;

       /// <summary>
       /// Constructor
       /// </summary>
       /// <param name="sdk">set the sdk.</param> 
       public HotmailData(ScriptObject sdk) 
        {
            // Without an sdk, HotmailObject can never be obtained and every member returns its
            // default.
            if (sdk != null)
            {
                this.sdk = sdk;
               hotmailData = (ScriptObject)this.sdk.Invoke("GetDeltaSyncObject");
           }
        }

        ///<summary>
        /// Maintains status of the mail data returned by the underlying platform.
        /// </summary>
       public RequestStatus LastRequestStatus
       {
            get
           {
               // REQ_NONE is reported both when no mail object exists and when script returns
               // null.
               RequestStatus result = RequestStatus.REQ_NONE;
               if (HotmailObject != null)
          {
                    object _result = HotmailObject.Invoke("GetLastRequestStatus");
                    if (_result != null)
              {
                        // The script integer is cast to the enum without range checking, so
                        // unknown codes pass through as unnamed values.
                        result = (RequestStatus)Convert.ToInt32(_result, CultureInfo.InvariantCulture);
                    }
                }

               return result;
            }
        }

       /// <summary>
       /// Get the HotMail Header.
       /// </summary>
       public string GetMailHeader()
        {
            string hotMailData = null;
            if (HotmailObject != null)
            {
                hotMailData = (string)HotmailObject.Invoke("GetHotmailData");
            }

            return hotMailData;
        }

        /// <summary>
        /// Get the  list of the Hotmail folders in the form of a protobuf
        /// </summary>
        /// <returns>
        /// List of the Hotmail folders
        /// </returns>
        public string GetFolders()
        {
            string folders = null;
           if (HotmailObject != null)
           {
               folders = (string)HotmailObject.Invoke("GetFolders");
           }
            return folders;
        }

       /// <summary>
        /// This function resets the mailbox.  This may be needed if incorrect data has been cached.
        /// </summary>
        public void ResetMailBox()
        {
            if (HotmailObject != null)
            {
                HotmailObject.Invoke("ResetMailbox");
            }
        }

        /// <summary>
        /// This function forces a refresh of the Hotmail folder hierarchy.
        /// </summary>
        public void RefreshMailbox()
        {
            if (HotmailObject != null)
            {
                // Asynchronous; completion or failure is reported by the MailDataRefreshComplete
                // or MailDataRefreshFailed events when mail events are subscribed.
                HotmailObject.Invoke("DispInvokeAsync0", new object[] { "RefreshMailbox" });
            }
        }

        /// <summary>
        /// Returns underlying script object.
        /// </summary>
       private ScriptObject HotmailObject
       {
            get
            {
               // Lazily re-fetched while the sdk is held; after Dispose both are null so it stays
               // null.
               if (hotmailData == null && sdk != null)
               {
                    hotmailData = (ScriptObject)sdk.Invoke("GetDeltaSyncObject");
                }
                return hotmailData;
            }
        }

        /// <summary>
        /// Cleans up used resources
        /// </summary>
        public void Dispose()
        {
            hotmailData = null;
            sdk = null;
            GC.SuppressFinalize(this);
        }
    }
}
