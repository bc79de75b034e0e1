using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Msn.Msntb;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.WLManagedExtension;

namespace Microsoft.Msn.Msntb.WindowsLive
{
    /// <summary>
    /// A subclass of the PaneButtonStandardGleam that is used for WL common buttons
    /// </summary>
    internal class PaneButtonWLCommon : PaneButtonStandardGleam, IDisposable
    {
        /// <summary>
        /// ShareEmail Windows Live button Id
        /// </summary>
        internal const string ShareEmailButtonId = "ShareEmail";

        /// <summary>
        /// ShareMsgr Windows Live button Id
        /// </summary>
        internal const string ShareMessengerButtonId = "ShareMsgr";

        /// <summary>
        /// Messenger Windows Live button Id
        /// </summary>
        internal const string MessengerButtonId = "Messenger";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="buttonData">ButtonData of the button</param>
        internal PaneButtonWLCommon(ButtonData buttonData)
            : base(buttonData, 78d)
        {
            // Only the Messenger button placed in the overflow container subscribes to state
            // updates, so only that instance refreshes its count from ButtonState.
            if (ButtonConfig.Id == MessengerButtonId && buttonData.Container == ButtonData.ButtonContainer.Overflow)
            {
                ButtonData.StateUpdated += this.UpdateMessengerState;
            }
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// This method handles the button click
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event parameters</param>
        internal override void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button's origin is mapped into root visual coordinates so that the flyout or
            // dialog lines up under the button.
            GeneralTransform transform = ((UIElement)button).TransformToVisual(((Application)PlatformApplicationBase.Current).RootVisual);
            Point xy = transform.Transform(new Point(0, 0));

            // Any open flyout is closed first, so it is gone before a dialog or the IM flyout
            // opens.
            FlyoutMgr.Close();

            // Dividing by DpiXscale removes display scaling, and the cast truncates. For example,
            // X = 301 at scale 1.5 gives 200.
            bool handled = ProcessButtonClick(ButtonData, (int)(xy.X / PlatformApplicationBase.Current.DpiXscale));
            // ShareMsgr returns false only when the user is signed in and all preconditions pass.
            // A failed check or a sign-in prompt leaves handled true, so no IM flyout opens.
            if (!handled && ButtonConfig.Id == ShareMessengerButtonId)
            {
                this.LaunchIMFlyout();
            }
        }

        /// <summary>
        /// This method updates the Messenger button counter (online friends count)
        /// </summary>
        /// <param name="count">online friends count</param>
        internal void UpdateMessengerButtonCount(int count)
        {
            string counterText;
            // Counts above 99 show the NinetyNinePlus string instead of digits. For example, 100
            // shows that string and 99 shows "99".
            if (count > 99)
            {
                counterText = AppStrings.Instance.GetString("NinetyNinePlus");
            }
            else
            {
                counterText = count.ToString(CultureInfo.InvariantCulture);
            }

            buttonCounterText.Text = counterText;
            VisualStateManager.GoToState(this, ShowCount.Name, true);
            // Automation status always carries the exact count, even when the visible text is
            // capped. For example, it reports "150".
            AutomationProperties.SetItemStatus(buttonCounterText, count.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// This method hides the Msgr button counter
        /// </summary>
        internal void ResetMessengerButtonCount()
        {
            VisualStateManager.GoToState(this, HideCount.Name, true);
            // Screen readers get "0" rather than the last count once the counter is hidden.
            AutomationProperties.SetItemStatus(buttonCounterText, "0");
        }

        /// <summary>
        /// This method opens email client on email page
        /// </summary>
        private static void EmailPage()
        {
            // EndTrace below runs whether or not a session or browser exists.
            EtwTrace context = Tracing.Instance.BeginTrace("TracePerformance", "EmailThisPage", "Button clicked");
            
            if (PlatformApplicationBase.StateManager.ActiveSession != null)
            {
                Microsoft.Msn.PlatformExtension.WebBrowser wb = PlatformApplicationBase.StateManager.ActiveSession.Browser;
                if (wb != null)
                {
                    string title = wb.GetTitle();
                    // An empty or null title is passed to Format unescaped and formats as empty.
                    if (!string.IsNullOrEmpty(title))
                    {
                        title = Uri.EscapeDataString(title);
                    }

                    string encodedUrl = string.Empty;
                    string url = wb.GetUrl();
                    if (!string.IsNullOrEmpty(url))
                    {
                        // URLs longer than 1000 characters are replaced by the UrlExceedsMaxLength
                        // text, which is then escaped like a URL.
                        if (url.Length > 1000)
                        {
                            url = AppStrings.Instance.GetString("UrlExceedsMaxLength");
                        }

                        encodedUrl = Uri.EscapeDataString(url);
                    }

                    string bodyText = string.Format(CultureInfo.InvariantCulture, AppStrings.Instance.GetString("EmailBody"), title, encodedUrl);

                    // The whole body is escaped again after Format, so the title and URL are
                    // escaped twice. A space becomes %20, then %2520.
                    string emailLink = WLSettings.Instance.GetUrlForLink("ComposeMail", App.CurrentInstance.Identity) + Uri.EscapeDataString(bodyText);
                    App.CurrentInstance.OpenLink(emailLink, false);
                }
            }

            Tracing.EndTrace(context);
        }

        /// <summary>
        /// This method handles launching messenger client
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Error of incorrect type coming from native code")]
        private static DialogStatusCodes LaunchMessenger()
        {
            DialogStatusCodes statusCode = null;

            Contacts contactsManager = App.CurrentInstance.MessengerContacts;

            contactsManager.LaunchMessenger();
            // Only LastError 1 produces a dialog. Any other value returns null, meaning nothing is
            // shown.
            if (contactsManager.LastError == 1)
            {
                statusCode = DialogStatusCodes.MessengerRunningInHighIL;
            }

            return statusCode;
        }

        /// <summary>
        /// This method checks for preconditions and throws error dialogs when a condition fails
        /// </summary>
        /// <returns>Status Code for the error dialog</returns>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Error of incorrect type coming from native code")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Just want to call the native code")]
        private static DialogStatusCodes CheckPreConditions()
        {
            DialogStatusCodes statusCode = null;

            Contacts contactsManager = App.CurrentInstance.MessengerContacts;

            System.Windows.Browser.ScriptObject nativeContactsManager = contactsManager.NativeContacts;
            // A null native contacts object is reported as MessengerRunningInHighIL.
            if (nativeContactsManager != null && contactsManager != null)
            {
                // Checks run in order (version, sign-in, same user), and the first failure decides
                // the dialog. A null result means every check passed.
                bool isMessengerVersionSupported = contactsManager.IsMessengerVersionSupported();
                if (isMessengerVersionSupported)
                {
                    if (contactsManager.IsMessengerSignedIn())
                    {
                        if (!contactsManager.IsUserSameAsMessengerUser())
                        {
                            statusCode = DialogStatusCodes.MessengerRunningWithDifferentId;
                        }
                    }
                    else
                    {
                        statusCode = DialogStatusCodes.MessengerNotSignedIn;
                    }
                }
                else
                {
                    statusCode = DialogStatusCodes.MessengerSupportedVersionNotFound;
                }
            }
            else
            {
                statusCode = DialogStatusCodes.MessengerRunningInHighIL;
            }

            nativeContactsManager = null;

            return statusCode;
        }

        /// <summary>
        /// Logs to the seaport
        /// </summary>
        /// <param name="buttonData">Button data</param>
        /// <param name="signedIn">Boolean indicating to the app logger if user is in signed in state</param>
        private static void LogToSeaPort(ButtonData buttonData, bool signedIn)
        {
            Logging.Current.AddButtonClick(buttonData.Config.ButtonCode, buttonData.ButtonPosition, signedIn, App.ResourceMgr, App.AppVersion);
            Logging.Current.SeaportFlush();
        }

        /// <summary>
        /// Processes the event, e.g. launch SignIn dialog, create flyout window or perform button's behavior.
        /// </summary>
        /// <param name="buttonData">Button's data</param>
        /// <param name="flyoutXPos">X coordinate of the flyout</param>
        /// <returns>True if processed, false if this event needs to be propagated to WL extension</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Microsoft.Msn.Msntb.WindowsLive.WLSignInButton.ShowSigninAssistantDialog(System.Int32,System.Int32,System.String,System.String)", Justification = "To get the Signup URL we have to pass the parameter")]
        private bool ProcessButtonClick(ButtonData buttonData, int flyoutXPos)
        {
            bool handled = true;
            DialogStatusCodes statusCode = null;

            bool currentUserSignedIn = App.CurrentInstance.IsSignedIn();

            // A signed-out click is logged, then the sign-in assistant opens. handled stays true,
            // so no IM flyout follows.
            if (!currentUserSignedIn)
            {
                LogToSeaPort(buttonData, currentUserSignedIn);

                FlyoutMgr.Close();
                // The sign-in window takes screen pixels: 36 units below the toolbar, under the
                // button.
                int flyoutYPos = 36 + Flyout.GetScreenY;
                statusCode = WLSignInButton.ShowSigninAssistantDialog(flyoutXPos + Flyout.GetScreenX, flyoutYPos, null, WLSettings.Instance.GetUrlForLink("LiveIdSignUp", App.CurrentInstance.Identity));
            }
            else
            {
                switch (buttonData.Config.Id)
                {
                case ShareEmailButtonId:
                    EmailPage();
                    break;

                case ShareMessengerButtonId:
                    statusCode = CheckPreConditions();
                    // The IM flyout is opened by Button_Click, not here.
                    if (statusCode == null)
                    {
                        // Since LaunchIMFlyout() is trying to launch another flyout we need to return false here
                        handled = false;
                    }

                    break;

                case MessengerButtonId:
                    statusCode = CheckPreConditions();
                    if (statusCode == null)
                    {
                        FlyoutMgr.Close();
                        statusCode = LaunchMessenger();
                    }

                    break;

                default:
                    handled = false;
                    break;
                }

                // Only handled clicks are logged here. A ShareMsgr click that passed its checks,
                // and unknown IDs, are not logged.
                if (handled)
                {
                    LogToSeaPort(buttonData, currentUserSignedIn);
                }
            }

            // This covers statuses from both the sign-in assistant and the precondition checks.
            if (statusCode != null)
            {
                OpenDialogPopup(statusCode);
            }

            return handled;
        }

        /// <summary>
        /// This method launches the IM flyout.
        /// Before launching the IM flyout, any cached contacts are passed to it.
        /// </summary>
        private void LaunchIMFlyout()
        {
            Dictionary<string, string> arguments = new Dictionary<string, string>();
            // Cached contacts are passed serialized so the flyout can show them immediately.
            arguments["CachedContacts"] = MessengerStateHandler.Instance.GetSerializedCachedContacts();

            this.OpenFlyout("ImThisPageFlyout", 300, 400, arguments);
        }

        /// <summary>
        /// This method updates the state for the messenger button
        /// </summary>
        private void UpdateMessengerState()
        {
            string onlineContactCount;
            // A null ButtonState or a missing key leaves the counter unchanged. int.Parse throws
            // on a non-numeric value.
            if (this.ButtonData.ButtonState != null && this.ButtonData.ButtonState.TryGetValue("OnlineContactCountStateKey", out onlineContactCount))
            {
                this.UpdateMessengerButtonCount(int.Parse(onlineContactCount, CultureInfo.InvariantCulture));
            }
        }
    }
}
