using System;
using System.Globalization;
using System.Windows.Browser;

namespace Microsoft.Msn.WLManagedExtension
{
    /// <summary>
    /// State of the Windows Live ID sign-in service, as the native identity object reports it
    /// (a Windows service state or an error code).
    /// </summary>
    public enum WindowsServiceStatus : long
    {
        ServiceRunning = 4
    }

    /// <summary>
    /// Managed wrapper of the Windows Live identity object of the Windows Live DLL.
    /// </summary>
    [CLSCompliant(false)]
    public class TBIdentity : IDisposable
    {
        /// <summary>
        /// The Windows Live DLL object; every member returns its default without it.
        /// </summary>
        private ScriptObject sdk;

        public TBIdentity(ScriptObject sdk)
        {
            this.sdk = sdk;
        }

        /// <summary>
        /// Sets whether the identity signs in again by itself at the next start.
        /// </summary>
        public bool AutoSignOn
        {
            set
            {
                if (sdk != null)
                    sdk.Invoke("SetAutoSignOn", value);
            }
        }

        public bool IsUserSignedIn()
        {
            return sdk != null && Convert.ToBoolean(sdk.Invoke("IsUserSignedIn"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Opens the sign-in window at x, y; 0 when it opened, else an error code.
        /// </summary>
        public long LoginIdentityWithUI(int x, int y, string cobrandingText, string signUpUrl, long screenId)
        {
            if (sdk == null)
                return -1;
            return Convert.ToInt64(sdk.Invoke("LoginIdentityWithUI", x, y, cobrandingText, signUpUrl, screenId), CultureInfo.InvariantCulture);
        }

        public void LogoutIdentity()
        {
            if (sdk != null)
                sdk.Invoke("LogoutIdentity");
        }

        public WindowsServiceStatus GetWLIDServiceStatus()
        {
            if (sdk == null)
                return 0;
            return (WindowsServiceStatus)Convert.ToInt64(sdk.Invoke("GetWLIDServiceStatus"), CultureInfo.InvariantCulture);
        }

        public string GetUserDisplayName()
        {
            return sdk != null ? (string)sdk.Invoke("GetUserDisplayName") : null;
        }

        public string GetUserName()
        {
            return sdk != null ? (string)sdk.Invoke("GetUserName") : null;
        }

        public string GetUserCID()
        {
            return sdk != null ? (string)sdk.Invoke("GetUserCID") : null;
        }

        /// <summary>
        /// The datastore path of the user's tile picture, or null.
        /// </summary>
        public string GetUserTileURL()
        {
            return sdk != null ? (string)sdk.Invoke("GetUserTileURL") : null;
        }

        /// <summary>
        /// Hands the signed-in state to the browser for url; the host's answer (true when it
        /// opened the page itself), or null.
        /// </summary>
        public object TransferAuthStateToIE(string url, bool glink)
        {
            return sdk != null ? sdk.Invoke("TransferAuthStateToIE", url, glink) : null;
        }

        public void Dispose()
        {
            sdk = null;
        }
    }
}
