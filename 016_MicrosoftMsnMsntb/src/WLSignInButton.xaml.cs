/*
 * Toolbar control that shows the Windows Live sign-in state and either starts sign-in or opens the
 * sign-out menu. The constructor resets the visuals to signed out and subscribes to identity
 * events. If the app already reports a signed-in user, it either logs out, when the WLID service
 * status is not running, or applies the signed-in state at once. After that, identity events drive
 * the state: login complete sets the name and tile, login failed and logout complete reset to
 * signed out, and in-progress disables the button until a later handler re-enables it. A click
 * either opens the WLSignOut flyout below the button or runs the sign-in dialog, whose status
 * chooses an install flyout or an error popup.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.Msntb;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.WLManagedExtension;

namespace Microsoft.Msn.Msntb
{
    [ScriptableType]
    [CLSCompliant(false)]
    public partial class WLSignInButton : UserControl, IDisposable
    {
        internal const int WLAuthWindowHeight = 446;
        internal const int WLAuthWindowWidth = 320;
        /// <summary>
        /// Subtracted from the button's x when a signed-in click opens the WLSignOut flyout,
        /// shifting the menu left of the button's left edge.
        /// </summary>
        private const int WLSignOutWindowXOffset = 56;
        /// <summary>
        /// Used as the y of the sign-out flyout and, added to Flyout.GetScreenY, as the y of the
        /// sign-in window, placing each that many pixels down.
        /// </summary>
        private const int SignInButtonHeight = 36;
        /// <summary>
        /// Compared with the return value of LoginIdentityWithUI; only this value leads to a check
        /// of the WLID service status.
        /// </summary>
        private const long SignInServiceErrorCode = -2147023174;
        /// <summary>
        /// Compared with the WLID service status cast to long; a match makes the sign-in assistant
        /// count as not installed.
        /// </summary>
        private const long ServiceDoesNotExistErrorCode = -2147023836;

        // Visual states
        private const string VisualStateSignedIn = "SignedIn";
        /// <summary>
        /// UpdateSignInName and InitializeControls use SignedIn.Name and SignedOut.Name from the
        /// XAML instead of these constants, so the names here must match those states.
        /// </summary>
        private const string VisualStateSignedOut = "SignedOut";

        // Initialization
        private App app;

        // App state
        private bool userSignedIn;
        /// <summary>
        /// Set by the login-complete and display-name handlers and cleared on logout; the label and
        /// the signed-in tooltip read it, and userSignedIn picks which tooltip the mouse-enter
        /// handler shows.
        /// </summary>
        private string username;

        /// <summary>
        /// InitializeControls runs before InitializeObjects so that, for a user who is already
        /// signed in, OnLoginComplete overwrites the signed-out label rather than being reset by
        /// it.
        /// </summary>
        public WLSignInButton()
        {
            InitializeComponent();
            app = App.CurrentInstance;
            InitializeControls();
            InitializeObjects();
            AutomationProperties.SetName(SignInButton, AppStrings.Instance.GetString("SignInWindowsLive"));
            SignInButton.Click += new RoutedEventHandler(WLAuthentication_Click);
        }

        #region IDisposable
        /// <summary>
        /// Removes each of the six handlers that SubscribeToIdentityEvents adds, with login-failed
        /// and logout both mapped to OnLogoutComplete; without this the event source keeps a
        /// reference to this control and keeps updating it.
        /// </summary>
        public void Dispose()
        {
            //unsubscribe from identity events
            App.WindowsLiveEvents.IdentityLoginComplete -= new WindowsLiveEvents.IdentityLoginCompleteHandler(OnLoginComplete);
            App.WindowsLiveEvents.IdentityLoginFailed -= new WindowsLiveEvents.IdentityLoginFailedHandler(OnLogoutComplete);
            App.WindowsLiveEvents.IdentityLogoutComplete -= new WindowsLiveEvents.IdentityLogoutCompleteHandler(OnLogoutComplete);
            App.WindowsLiveEvents.IdentityInProgress -= new WindowsLiveEvents.IdentityInProgressHandler(IdentityInProgress);
            App.WindowsLiveEvents.IdentityUserDisplayNameAvailable -= new WindowsLiveEvents.IdentityUserDisplayNameAvailableHandler(OnUserDisplayNameAvailable);
            App.WindowsLiveEvents.IdentityUserTileUrlAvailable -= new WindowsLiveEvents.IdentityUserTileUrlAvailableHandler(OnUserTileAvailable);
        }
        #endregion IDisposable        

        #region Private

        /// <summary>
        /// Shows the sign-in UI at screen point (x, y) and maps the result to a DialogStatusCodes
        /// value, or null when there is nothing to report. A nonzero return first checks whether
        /// the sign-in assistant is installed; if it is and the return equals
        /// SignInServiceErrorCode, the WLID service status refines the result. Any other nonzero
        /// return leaves status null.
        /// </summary>
        internal static DialogStatusCodes ShowSigninAssistantDialog(int x, int y, string cobrandingText, string signUpUrl)
        {
            DialogStatusCodes status = null;
            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "ShowSignInAssistantDialog");
            Logging.Current.LogEvent("sgn", "srt", App.ResourceMgr, App.AppVersion);

            // use flyout offsets
            long screenId = PlatformApplicationBase.GlobalId;
            TBIdentity identity = App.CurrentInstance.Identity;
            long retval = identity.LoginIdentityWithUI(
                                x,
                                y,
                                cobrandingText,
                                signUpUrl,
                                screenId
                          );

            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "ShowSignInAssistantDialog retval= " + retval);
            if (0 != retval)
            {
                IdcrlInstallStatus siasInstallStatus = App.IsSigninAssistantInstalled();
                IdcrlInstallStatus tempSiasInstallStatus = siasInstallStatus;
                // Only the not-installed and error install statuses set a status here; any other
                // value falls through with status still null.
                switch (tempSiasInstallStatus)
                {
                    case (IdcrlInstallStatus.IS_NOT_INSTALLED):
                    case (IdcrlInstallStatus.STATUS_ERROR):
                        {
                            status = DialogStatusCodes.SigninAssistantNotInstalled;
                            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "SigninAssistantNotInstalled.");
                            break;
                        }

                }

                if (status == null)
                {
                    if (retval == SignInServiceErrorCode)
                    {
                        Logging.Current.LogEvent("sgn", "suc", App.ResourceMgr, App.AppVersion);
                        Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "ShowSignInAssistantDialog Error in sign in");
                        status = DialogStatusCodes.SigninAssistantServiceStopped;

                        // Starts as service stopped; if the service reports running that result
                        // stands, otherwise the branch below picks not installed or service
                        // stopped.
                        WindowsServiceStatus serviceStatus = WindowsServiceStatus.ServiceRunning;
                        serviceStatus = identity.GetWLIDServiceStatus();
                        if (ServiceDoesNotExistErrorCode == (long)serviceStatus)
                        {
                            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "WL Sign in assistant not installed");
                            status = DialogStatusCodes.SigninAssistantNotInstalled;
                        }
                        else if (WindowsServiceStatus.ServiceRunning != serviceStatus)
                        {
                            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "WLID service not running");
                            status = DialogStatusCodes.SigninAssistantServiceStopped;
                        }
                    }
                }
            }
            // Success is logged both for a zero return and for a nonzero return that produced no
            // status.
            if (0 == retval || status == null)
            {
                Logging.Current.LogEvent("sgn", "suc", App.ResourceMgr, App.AppVersion);
            }

            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "Exiting ShowSignInAssistantDialog");
            return status;
        }

        /// <summary>
        /// Opens the sign-in window under the button. If ShowSigninAssistantDialog reports a
        /// status, it shows an install flyout for a missing assistant or a popup for anything else,
        /// and then re-enables the button. The flyout and popup get the window-relative x, without
        /// Flyout.GetScreenX.
        /// </summary>
        [ScriptableMember]
        internal void ShowSigninDialog(string cobrandingText, string signUpUrl)
        {
            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "ShowSignInDialog.");
            Button signInButton = SignInButton as Button;

            GeneralTransform transform = signInButton.TransformToVisual(PlatformApplicationBase.Current.RootVisual);
            Point p = transform.Transform(new Point(0.0, 0.0));

            // The button's left edge in the toolbar window; the sign-in window takes screen pixels.
            // With p.X 150, DpiXscale 1.5 and Flyout.GetScreenX 400, x is 100 and the sign-in
            // window opens at 500. The int cast truncates.
            int x = (int)(p.X / PlatformApplicationBase.Current.DpiXscale);
            int y = SignInButtonHeight + Flyout.GetScreenY;
            DialogStatusCodes status = ShowSigninAssistantDialog(x + Flyout.GetScreenX, y, cobrandingText, signUpUrl);

            if (status != null)
            {
                if (status == DialogStatusCodes.SigninAssistantNotInstalled)
                {
                    Page.CreateSIASInstallFlyout(x);
                }
                else
                {
                    Page.CreateDialogPopup(x, status);
                }
                // Runs only when a status was reported; on null, re-enabling is left to the
                // identity event handlers.
                EnableSigninButton();
            }
            
        }

        /// <summary>
        /// Raised on successful login and also called directly with null arguments from
        /// InitializeObjects, so it must not use source or e; the name comes from app.Identity
        /// instead.
        /// </summary>
        internal void OnLoginComplete(object source, IdentityEventArgs e)
        {
            username = app.Identity.GetUserDisplayName();
            userSignedIn = true;
            SignInButton.IsEnabled = true;
            SignInButton.IsHitTestVisible = true;
            UpdateSignInName();
        }

        /// <summary>
        /// Names longer than 7 characters are cut to their first 5 plus the localized ellipsis: a
        /// 10-character name shows 5 characters and the ellipsis, while a 7-character name shows
        /// whole. A null or empty name leaves the label as it was.
        /// </summary>
        internal void OnUserDisplayNameAvailable(object source, IdentityEventArgs e)
        {
            username = e.UserDisplayName;

            if (!string.IsNullOrEmpty(username))
            {
                string signInUserName = username;

                if (signInUserName.Length > 7)
                {
                    signInUserName = signInUserName.Substring(0, 5);
                    signInUserName += AppStrings.Instance.GetString("Ellipsis");
                }
                this.SignInUserName.Text = signInUserName;
            }
        }

        /// <summary>
        /// Looks up the tile stream in App.Storage under the URL from the event and switches to the
        /// signed-in state only when a non-empty stream was read; any exception leaves the current
        /// image and state.
        /// </summary>
        internal void OnUserTileAvailable(object source, IdentityEventArgs e)
        {
            string UserTileFile = e.UserTileUrl;

            if (!string.IsNullOrEmpty(UserTileFile))
            {
                //load the user tile
                try
                {
                    Stream sr = App.Storage.GetStreamValue(UserTileFile, true);
                    if (sr != null && sr.Length > 0)
                    {
                        BitmapImage wltileSource = new BitmapImage();
                        wltileSource.SetSource(sr);
                        this.WLTile.Source = wltileSource;
                        VisualStateManager.GoToState(this, VisualStateSignedIn, true);
                    }
                }
                catch (Exception)
                {
                    // ignore 
                }
            }
        }

        /// <summary>
        /// Also handles failed logins. It resets the fields and visuals to signed out and
        /// re-enables the button that IdentityInProgress disabled.
        /// </summary>
        internal void OnLogoutComplete(object source, IdentityEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "Logout complete event handler invoked.");

            userSignedIn = false;
            username = null;
            InitializeControls();
            EnableSigninButton();
        }

        //disable signin button while signin is in progress
        internal void IdentityInProgress(object source, IdentityEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "IdentityInProgress event handler invoked.");
            SignInButton.IsEnabled = false;
            SignInButton.IsHitTestVisible = false;
        }

        /// <summary>
        /// Subscribes before checking the current sign-in state. A signed-in app whose WLID service
        /// is not running is logged out with AutoSignOn set to true; otherwise the signed-in state
        /// is applied at once.
        /// </summary>
        private void InitializeObjects()
        {
            SubscribeToIdentityEvents();
            if (this.app.IsSignedIn())
            {
                WindowsServiceStatus serviceStatus = app.Identity.GetWLIDServiceStatus();
                if (ServiceDoesNotExistErrorCode == (long)serviceStatus || WindowsServiceStatus.ServiceRunning != serviceStatus)
                {
                    Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "LogoutIdentity invoked.");
                    app.Identity.AutoSignOn = true;
                    app.Identity.LogoutIdentity();
                }
                else
                {
                    this.OnLoginComplete(null, null);
                }
            }
            // Tooltip handlers are attached to the whole button, not to the name label.
            SignInButton.MouseEnter += SignInUserName_MouseEnter;
            SignInButton.MouseLeave += SignInUserName_MouseLeave;
        }

        private void SubscribeToIdentityEvents()
        {
            // Calls the event source's own subscription step before attaching the six handlers
            // that Dispose later removes.
            App.WindowsLiveEvents.SubscribeToIdentityEvents();
            App.WindowsLiveEvents.IdentityLoginComplete += new WindowsLiveEvents.IdentityLoginCompleteHandler(OnLoginComplete);
            App.WindowsLiveEvents.IdentityLoginFailed += new WindowsLiveEvents.IdentityLoginFailedHandler(OnLogoutComplete);
            App.WindowsLiveEvents.IdentityLogoutComplete += new WindowsLiveEvents.IdentityLogoutCompleteHandler(OnLogoutComplete);
            App.WindowsLiveEvents.IdentityInProgress += new WindowsLiveEvents.IdentityInProgressHandler(IdentityInProgress);
            App.WindowsLiveEvents.IdentityUserDisplayNameAvailable += new WindowsLiveEvents.IdentityUserDisplayNameAvailableHandler(OnUserDisplayNameAvailable);
            App.WindowsLiveEvents.IdentityUserTileUrlAvailable += new WindowsLiveEvents.IdentityUserTileUrlAvailableHandler(OnUserTileAvailable);
        }

        /// <summary>
        /// Uses the same truncation as OnUserDisplayNameAvailable, but writes a null or empty name
        /// to the label as it is. The tile URL comes from app.Identity, and the signed-in state is
        /// entered only after a tile loads; with no tile, the control keeps its earlier visual
        /// state.
        /// </summary>
        private void UpdateSignInName()
        {
            string signInUsername = username;
            if (!string.IsNullOrEmpty(signInUsername) && signInUsername.Length > 7)
            {
                signInUsername = signInUsername.Substring(0, 5);
                signInUsername += AppStrings.Instance.GetString("Ellipsis");
            }
            this.SignInUserName.Text = signInUsername;
            //load user tile
            string userTileFile = app.Identity.GetUserTileURL();

            if (!string.IsNullOrEmpty(userTileFile))
            {
                //load the user tile
                try
                {
                    Stream sr = App.Storage.GetStreamValue(userTileFile, true);
                    if (sr != null && sr.Length > 0)
                    {
                        BitmapImage wltileSource = new BitmapImage();
                        wltileSource.SetSource(sr);
                        this.WLTile.Source = wltileSource;
                        VisualStateManager.GoToState(this, SignedIn.Name, true);
                    }
                }
                catch (Exception)
                {
                    // ignore 
                }
            }
        }

        /// <summary>
        /// Sets the signed-out visuals and the default label; the tile image source is not changed
        /// here.
        /// </summary>
        private void InitializeControls()
        {
            VisualStateManager.GoToState(this, SignedOut.Name, true);
            SignInUserName.Text = AppStrings.Instance.GetString("WLSignIn");
        }

        private void EnableSigninButton()
        {
            Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "Signin button enabled");
            SignInButton.IsEnabled = true;
            SignInButton.IsHitTestVisible = true;
        }

        /// <summary>
        /// Signed-in users get the WLSignOut flyout shifted WLSignOutWindowXOffset to the left;
        /// others get the sign-in dialog with the LiveIdSignUp link and no cobranding text. With
        /// p.X 150 and DpiXscale 1.5, x is 100 and the flyout rect starts at 44. The branch follows
        /// app.IsSignedIn, not the userSignedIn field.
        /// </summary>
        private void WLAuthentication_Click(object sender, RoutedEventArgs e)
        {
            Button authButton = e.OriginalSource as Button;
            GeneralTransform transform = authButton.TransformToVisual(PlatformApplicationBase.Current.RootVisual);
            Point p = transform.Transform(new Point(0.0, 0.0));

            int x = (int)(p.X / PlatformApplicationBase.Current.DpiXscale);
            int y = SignInButtonHeight;
            if (app.IsSignedIn())
            {
                Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "Flyout creation initiated");

                // menu-related offsets:
                x -= WLSignOutWindowXOffset;

                string flyoutPage = "WLSignOut";
                int windowHeight = WLSignOut.WindowHeight;
                int windowWidth = WLSignOut.WindowWidth;
                FlyoutMgr.Instance.OpenFlyout(flyoutPage, new Rect(x, y, windowWidth, windowHeight));
            }
            else
            {
                Tracing.Instance.LogTrace("TraceInfo", "WLSignInButton.xaml.cs", "User not signed in");
                ShowSigninDialog(null, WLSettings.Instance.GetUrlForLink("LiveIdSignUp", App.CurrentInstance.Identity));
            }
        }

        // Display Sign in Tips
        private void SignInUserName_MouseEnter(object sender, MouseEventArgs e)
        {
            if (userSignedIn)
            {
                // The localized tooltip format gets the stored username as its argument, formatted
                // with the resource manager's culture.
                string tip = string.Format(App.ResourceMgr.CurrentCulture, AppStrings.Instance.GetString("WLSignedInTooltip"), username);
                WindowEvents.SetToolTipText(tip);
            }
            else
            {
                WindowEvents.SetToolTipText(AppStrings.Instance.GetString("WLSignedOutTooltip"));
            }
        }

        private void SignInUserName_MouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }
        #endregion Private
    }
}
