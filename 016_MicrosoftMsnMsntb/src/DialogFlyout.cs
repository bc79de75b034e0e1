/*
 * Builds and runs one small toolbar dialog flyout whose text, image, buttons and click actions are
 * picked from the "DialogKey" entry of the button state it is given. The constructor wires the
 * flyout window's Close event, the global window-deactivation event and the app's
 * control-destroying event to ClosePopUp, then Initialize picks one status branch and attaches the
 * matching button handlers. When the content loads, the flyout is measured at a fixed width and
 * resized to fit its height. Most button handlers do one action (storing a do-not-show flag,
 * switching private mode, navigating or launching) and then call ClosePopUp. ClosePopUp runs once
 * per instance, detaches the shared event handlers and tells the toolbar and the flyout manager
 * that the flyout closed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.Toolbar.Common;


namespace Microsoft.Msn.Msntb
{
    [System.CLSCompliant(false)]
    public partial class DialogFlyout : UserControl
    {
        /// <summary>
        /// Fixed flyout width in device-independent units; DialogFlyout_Loaded uses it both as the
        /// measuring width and as the width passed to Flyout.Resize, so the content wraps its text
        /// to this width.
        /// </summary>
        internal const int DialogFlyoutWidth = 440;

        /// <summary>
        /// Static, so it is shared by every DialogFlyout instance; GetMessengerUrl fills it on
        /// first use and reuses it after that.
        /// </summary>
        private static string messengerUrl;

        /// <summary>
        /// Parsed once from the "DialogKey" value in Initialize. It selects which branch builds the
        /// dialog, and ClosePopUp checks it again to decide whether the log must be flushed.
        /// </summary>
        private DialogStatusCodes dialogStatus;

        /// <summary>
        /// Guard that makes ClosePopUp run its body only once. Several paths can call it for the
        /// same flyout (button handler, window Close, deactivation, control destruction), and
        /// without the flag the events would be unsubscribed and the closed notifications fired
        /// more than once.
        /// </summary>
        private bool dialogClosed;
        /// <summary>
        /// Content control hosted inside flyoutWindow; it holds the image, text, checkbox, link and
        /// both buttons that Initialize configures.
        /// </summary>
        private DialogObject flyoutContent;
        /// <summary>
        /// Set to true only by the SigninAssistantNotInstalled OK handler; while true,
        /// OnFlyoutWindowDeactivated no longer closes the flyout.
        /// </summary>
        private bool ignoreDeactivate;
        /// <summary>
        /// Button state and config that opened this flyout. It supplies the DialogKey, the title
        /// used as the image's automation name, the logged button code and position, the
        /// private-browsing update links and the id reported on close.
        /// </summary>
        private ButtonData buttonData;

        /// <summary>
        /// The order matters: the content must be created and placed in the window before
        /// Initialize writes into its controls, and the close handlers are attached first so any
        /// close path after construction reaches ClosePopUp.
        /// </summary>
        internal DialogFlyout(ButtonData buttonData)
        {
            InitializeComponent();
            this.buttonData = buttonData;

            this.flyoutContent = new DialogObject();
            this.flyoutWindow.Close += new WindowObject.CloseWindow(this.ClosePopUp);
            // The window's own close button is hidden, so the flyout closes only through the
            // dialog buttons, deactivation, the window Close event or control destruction.
            this.flyoutWindow.WindowButtonClose.Visibility = Visibility.Collapsed;
            this.flyoutWindow.WindowContent.Content = this.flyoutContent;
            // Stores this instance on the window's Tag so code that only holds the window can get
            // back to the DialogFlyout.
            this.flyoutWindow.Tag = this;

            // WindowEvents.Instance is a shared singleton; this subscription keeps the flyout
            // reachable until ClosePopUp removes it.
            WindowEvents.Instance.WindowDeactivated += new WindowEvents.WindowDeactivatedHandler(this.OnFlyoutWindowDeactivated);
            App.CurrentInstance.DestroyingControl += this.ClosePopUp;
            // Sizing waits for Loaded because the content's desired height is only meaningful once
            // it is in the visual tree.
            this.flyoutContent.Loaded += this.DialogFlyout_Loaded;

            Initialize(buttonData.ButtonState);
        }

        /// <summary>
        /// Element a host should show for this flyout: the whole flyout window, not the UserControl
        /// itself.
        /// </summary>
        public UIElement RootVisual
        {
            get
            {
                return this.flyoutWindow;
            }
        }

        /// <summary>
        /// Fetches the "Messenger" link for the current identity on first use and caches it in the
        /// static field. If the lookup gives null or an empty string, nothing is cached and the
        /// next call asks again.
        /// </summary>
        private static string GetMessengerUrl()
        {
            if (string.IsNullOrEmpty(messengerUrl))
            {
                messengerUrl = WLSettings.Instance.GetUrlForLink("Messenger", App.CurrentInstance.Identity);
            }

            return messengerUrl;
        }

        /// <summary>
        /// Called once from the constructor. It resets the optional controls to hidden, applies the
        /// "whiteBlack" colour styling, then runs exactly one matching status branch that sets
        /// image, text and button labels and attaches click handlers. If the key matches none of
        /// the branches, only the hidden defaults and the styling are applied, and no click handler
        /// is attached to the OK button here.
        /// </summary>
        private void Initialize(IDictionary<string, string> data)
        {
            string value;
            // The return value is ignored; when the key is absent, value stays null and is passed
            // to StringToDialogStatusCode as is.
            data.TryGetValue("DialogKey", out value);
            this.dialogStatus = DialogStatusCodes.StringToDialogStatusCode(value);
            // Cancel, checkbox and link start hidden, and each branch shows only the ones it uses.
            this.flyoutContent.DialogCancelButton.Visibility = Visibility.Collapsed;
            this.flyoutContent.NotAgainCheckBox.Visibility = Visibility.Collapsed;
            this.flyoutContent.LinkButton.Visibility = Visibility.Collapsed;
            this.dialogClosed = false;

            this.flyoutContent.DialogOKButton.Cursor = Cursors.Hand;
            this.flyoutContent.DialogCancelButton.Cursor = Cursors.Hand;

            // Only the "whiteBlack" colour id gets the standard full button style and the theme
            // foreground brush on the checkbox, link and text; other colour ids keep the styles
            // from the markup.
            if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                var buttonsStyle = PlatformApplicationCore.Rsrc["StyleButtonStandardFull"] as Style;

                this.flyoutContent.DialogCancelButton.Style = buttonsStyle;
                this.flyoutContent.DialogOKButton.Style = buttonsStyle;

                var whiteBlackColor = App.Resources["THEMEColorForeground"] as SolidColorBrush;

                this.flyoutContent.NotAgainCheckBox.Foreground = whiteBlackColor;
                this.flyoutContent.LinkButton.Foreground = whiteBlackColor;
                this.flyoutContent.DialogText.Foreground = whiteBlackColor;
            }

            // The five private-browsing branches share one pattern: log the button code and
            // position, show the privacy icon named after the button title, show the
            // do-not-show-again checkbox and attach a status-specific OK handler that records the
            // checkbox.
            if (dialogStatus.Compare(DialogStatusCodes.StartPrivateBrowsingIE))
            {
                this.PrivateButtonLog();

                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/dialogIconPrivacy.png");
                AutomationProperties.SetName(this.flyoutContent.DialogImage, this.buttonData.Config.Title);

                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("StartPrivateBrowsingIE");
                this.flyoutContent.NotAgainCheckBox.Visibility = Visibility.Visible;
                this.flyoutContent.NotAgainCheckBox.Content = AppStrings.Instance.GetString("DontShowAgain");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogOKButton.Click += this.StartInPrivateIEDialogOKButton_Click;

                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("CancelButton");
                this.flyoutContent.DialogCancelButton.Click += this.DialogCancelButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.StartPrivateBrowsingFF))
            {
                this.PrivateButtonLog();

                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/dialogIconPrivacy.png");
                AutomationProperties.SetName(this.flyoutContent.DialogImage, this.buttonData.Config.Title);

                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("StartPrivateBrowsingFF");
                this.flyoutContent.NotAgainCheckBox.Visibility = Visibility.Visible;
                this.flyoutContent.NotAgainCheckBox.Content = AppStrings.Instance.GetString("DontShowAgain");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogOKButton.Click += this.StartInPrivateFFDialogOKButton_Click;

                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("CancelButton");
                this.flyoutContent.DialogCancelButton.Click += this.DialogCancelButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.StopPrivateBrowsingIE))
            {
                this.PrivateButtonLog();

                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/dialogIconPrivacy.png");
                AutomationProperties.SetName(this.flyoutContent.DialogImage, this.buttonData.Config.Title);

                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("StopPrivateBrowsingIE");
                this.flyoutContent.NotAgainCheckBox.Visibility = Visibility.Visible;
                this.flyoutContent.NotAgainCheckBox.Content = AppStrings.Instance.GetString("DontShowAgain");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogOKButton.Click += this.StopInPrivateIEDialogOKButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.StopPrivateBrowsingFF))
            {
                this.PrivateButtonLog();

                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/dialogIconPrivacy.png");
                AutomationProperties.SetName(this.flyoutContent.DialogImage, this.buttonData.Config.Title);

                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("StopPrivateBrowsingFF");
                this.flyoutContent.NotAgainCheckBox.Visibility = Visibility.Visible;
                this.flyoutContent.NotAgainCheckBox.Content = AppStrings.Instance.GetString("DontShowAgain");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogOKButton.Click += this.StopInPrivateFFDialogOKButton_Click;

                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("CancelButton");
                this.flyoutContent.DialogCancelButton.Click += this.DialogCancelButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.StopPrivateBrowsingFFperm))
            {
                this.PrivateButtonLog();

                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/dialogIconPrivacy.png");
                AutomationProperties.SetName(this.flyoutContent.DialogImage, this.buttonData.Config.Title);

                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("StopPrivateBrowsingFFperm");
                this.flyoutContent.NotAgainCheckBox.Visibility = Visibility.Visible;
                this.flyoutContent.NotAgainCheckBox.Content = AppStrings.Instance.GetString("DontShowAgain");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogOKButton.Click += this.StopInPrivateFFPermDialogOkButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.PrivateBrowsingNotSupported))
            {
                this.PrivateButtonLog();

                Logging.Current.SeaportAppend("el", "upg", App.ResourceMgr, App.AppVersion);

                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/dialogIconPrivacy.png");
                AutomationProperties.SetName(this.flyoutContent.DialogImage, this.buttonData.Config.Title);

                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("PrivateBrowsingNotSupported");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogOKButton.Click += this.DialogOKButton_Click;

                this.flyoutContent.LinkButton.Visibility = Visibility.Visible;
                var linkText = AppStrings.Instance.GetString("UpdateLinkText");
                this.flyoutContent.LinkText = linkText;
                AutomationProperties.SetName(this.flyoutContent.LinkButton, linkText);
                this.flyoutContent.LinkButton.Click += this.PrivateNotSupportedLinkButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.MessengerSupportedVersionNotFound))
            {
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("MessengerNotInstalled");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("DownloadMessenger");
                // This automation name is replaced by the final SetName at the end of Initialize,
                // which runs for every branch.
                AutomationProperties.SetName(this.flyoutContent.DialogOKButton, AppStrings.Instance.GetString("DownloadMessenger"));
                this.flyoutContent.DialogOKButton.Click += new RoutedEventHandler(this.DownloadMessenger);
                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetLocalImageFile("Images/iconMessage.png");
            }
            else if (dialogStatus.Compare(DialogStatusCodes.MessengerNotSignedIn))
            {
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("MessengerNotSignedIn");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogOKButton.Click += this.MsgrNotSignedInDialogOKButton_Click;

                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetLocalImageFile("Images/iconMessage.png");
            }
            else if (dialogStatus.Compare(DialogStatusCodes.MessengerRunningWithDifferentId))
            {
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("MessengerRunningWithDifferentId");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogOKButton.Click += this.DialogOKButton_Click;
                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetLocalImageFile("Images/iconMessage.png");
            }
            else if (dialogStatus.Compare(DialogStatusCodes.MessengerRunningInHighIL))
            {
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("MessengerRunningInHighIL");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogOKButton.Click += this.DialogOKButton_Click;
                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetLocalImageFile("Images/iconMessage.png");
            }
            else if (dialogStatus.Compare(DialogStatusCodes.SigninAssistantServiceStopped))
            {
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("SigninAssistantServiceStopped");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("OkButton");
                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("HelpButton");

                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Click += this.SigninAssistantSvcStoppedDialogCancelButton_Click;
                this.flyoutContent.DialogOKButton.Click += this.DialogOKButton_Click;

                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetLocalImageFile("Images/iconMessage.png");
            }
            else if (dialogStatus.Compare(DialogStatusCodes.SigninAssistantNotInstalled))
            {
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("SigninAssistantNotInstalled");
                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("ContinueButton");
                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("CloseButton");

                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Click += this.DialogCancelButton_Click;
                this.flyoutContent.DialogOKButton.Click += this.SigninAssistantNotInstalledDialogOKButton_Click;

                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetLocalImageFile("Images/iconMessage.png");
            }
            else if (dialogStatus.Compare(DialogStatusCodes.BRCStateUnknown))
            {
                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/logo.bing.png");
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("BRCStateUnknownText");

                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("GetSupportButton");
                this.flyoutContent.DialogOKButton.Click += this.BRCGetSupportButton_Click;

                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("CloseButton");
                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Click += this.DialogCancelButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.BRCInitializing))
            {
                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/logo.bing.png");
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("BRCInitializingText");

                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("CloseButton");
                this.flyoutContent.DialogOKButton.Click += this.DialogCancelButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.BRCTOUChanged))
            {
                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/logo.bing.png");
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("BRCTOUChangedText");

                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("TermsButton");
                this.flyoutContent.DialogOKButton.Click += this.BRCTOUChangedButton_Click;

                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("CloseButton");
                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Click += this.DialogCancelButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.BRCRODElapsed))
            {
                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/logo.bing.png");
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("BRCRODElapsedText");

                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("RedeemButton");
                this.flyoutContent.DialogOKButton.Click += this.BRCRedeemButton_Click;

                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("TermsButton");
                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Click += this.BRCTermsButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.BRCKilled))
            {
                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/logo.bing.png");
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("BRCKilledText");

                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("RedeemButton");
                this.flyoutContent.DialogOKButton.Click += this.BRCRedeemButton_Click;

                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("TermsButton");
                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Click += this.BRCTermsButton_Click;
            }
            else if (dialogStatus.Compare(DialogStatusCodes.BRCClientError))
            {
                this.flyoutContent.DialogImage.Source = App.ResourceMgr.GetImageFile("Images/logo.bing.png");
                this.flyoutContent.DialogText.Text = AppStrings.Instance.GetString("BRCClientErrorText");

                this.flyoutContent.DialogOKButton.Content = AppStrings.Instance.GetString("FAQButton");
                this.flyoutContent.DialogOKButton.Click += this.BRCFAQButton_Click;

                this.flyoutContent.DialogCancelButton.Content = AppStrings.Instance.GetString("GetSupportButton");
                this.flyoutContent.DialogCancelButton.Visibility = Visibility.Visible;
                this.flyoutContent.DialogCancelButton.Click += this.BRCGetSupportButton_Click;
            }

            // Runs after every branch, so the OK button's automation name is the dialog text
            // followed directly by its label. Content that is not a string turns into null through
            // the as-cast and adds nothing to the concatenation.
            AutomationProperties.SetName(this.flyoutContent.DialogOKButton, this.flyoutContent.DialogText.Text + (this.flyoutContent.DialogOKButton.Content as string));
        }

        /// <summary>
        /// Navigates only when GetNotSupportedLink returns a non-empty URL, but closes the flyout
        /// either way.
        /// </summary>
        private void PrivateNotSupportedLinkButton_Click(object sender, RoutedEventArgs e)
        {
            string url = this.GetNotSupportedLink();
            if (!string.IsNullOrEmpty(url))
            {
                ObsidianHelper.Navigate(url);
            }

            this.ClosePopUp();
        }

        /// <summary>
        /// Returns an empty string unless the button config is a PrivateButtonConfig. Otherwise it
        /// returns UpdateLinkFF when the active session's browser type is WebBrowserType.Firefox
        /// and UpdateLinkIE for any other type; either config value can itself be empty.
        /// </summary>
        private string GetNotSupportedLink()
        {
            string url = string.Empty;
            PrivateButtonConfig privateButtonConfig = this.buttonData.Config as PrivateButtonConfig;
            if (privateButtonConfig != null)
            {
                var browserType = PlatformApplicationBase.StateManager.ActiveSession.Browser.GetBrowserType();

                if (browserType == WebBrowserType.Firefox)
                {
                    url = privateButtonConfig.UpdateLinkFF;
                }
                else
                {
                    url = privateButtonConfig.UpdateLinkIE;
                }
            }

            return url;
        }

        /// <summary>
        /// Measures the content with the width fixed at 440 and a height limit of 1024, then
        /// resizes to the desired height plus 15. For example, a desired height of 120.6 becomes
        /// (int)135.6 = 135, so the flyout is 440 by 135. Focus goes to the OK button so the
        /// keyboard acts on it first.
        /// </summary>
        private void DialogFlyout_Loaded(object sender, RoutedEventArgs e)
        {
            Size infiniteMeasureLimits = new Size(DialogFlyoutWidth, 1024);
            this.flyoutWindow.WindowContent.Measure(infiniteMeasureLimits);

            Flyout.Resize(DialogFlyoutWidth, (int)(this.flyoutWindow.WindowContent.DesiredSize.Height + 15));
            this.flyoutContent.DialogOKButton.Focus();
        }

        /// <summary>
        /// LaunchMessenger already calls ClosePopUp; the second call here returns at once because
        /// dialogClosed is already set.
        /// </summary>
        private void MsgrNotSignedInDialogOKButton_Click(object sender, RoutedEventArgs e)
        {
            this.LaunchMessenger();
            this.ClosePopUp();
        }

        private void SigninAssistantNotInstalledDialogOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before the platform call so that a WindowDeactivated raised while
            // "RepairToolbar" runs does not close the flyout through OnFlyoutWindowDeactivated;
            // the explicit ClosePopUp after the call still runs.
            this.ignoreDeactivate = true;
            PlatformApplicationBase.NativeHost.Platform.Invoke("RepairToolbar", new object[0]);
            this.ClosePopUp();
        }

        private void SigninAssistantSvcStoppedDialogCancelButton_Click(object sender, RoutedEventArgs e)
        {
            ObsidianHelper.Navigate(WLSettings.Instance.GetUrlForLink("Help", App.CurrentInstance.Identity));
            this.ClosePopUp();
        }

        private void DialogOKButton_Click(object sender, RoutedEventArgs e)
        {
            this.ClosePopUp();
        }

        private void DialogCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.ClosePopUp();
        }

        /// <summary>
        /// Appends the button code under "bt" and the button position under "bp". The position is
        /// formatted with the invariant culture so the logged number does not depend on the user's
        /// regional settings.
        /// </summary>
        private void PrivateButtonLog()
        {
            Logging.Current.SeaportAppend("bt", this.buttonData.Config.ButtonCode, App.ResourceMgr, App.AppVersion);
            Logging.Current.SeaportAppend("bp", this.buttonData.ButtonPosition.ToString(CultureInfo.InvariantCulture), App.ResourceMgr, App.AppVersion);
        }

        // Start Browsing in Private Mode
        private void StartInPrivateIEDialogOKButton_Click(object sender, RoutedEventArgs e)
        {
            // GetValueOrDefault(false) treats an indeterminate (null) checkbox as unchecked, so
            // the flag is stored only for an explicit check.
            if (this.flyoutContent.NotAgainCheckBox.IsChecked.GetValueOrDefault(false))
            {
                // Saves a boolean under section "Private", key "AlreadySeenIEStartDialog"; the
                // start and stop, IE and FF dialogs each use their own key.
                App.Storage.SetBooleanValue("Private", "AlreadySeenIEStartDialog", true, true);
            }

            PlatformApplicationBase.StateManager.ActiveSession.Browser.StartPrivateMode();

            Logging.Current.SeaportAppend("el", "srt", App.ResourceMgr, App.AppVersion);

            // For this status ClosePopUp also flushes the log, so the "srt" entry appended just
            // above is sent.
            this.ClosePopUp();
        }

        /// <summary>
        /// Same steps as the IE start handler, but the do-not-show flag goes to
        /// "AlreadySeenFFStartDialog".
        /// </summary>
        private void StartInPrivateFFDialogOKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.flyoutContent.NotAgainCheckBox.IsChecked.GetValueOrDefault(false))
            {
                App.Storage.SetBooleanValue("Private", "AlreadySeenFFStartDialog", true, true);
            }

            PlatformApplicationBase.StateManager.ActiveSession.Browser.StartPrivateMode();

            Logging.Current.SeaportAppend("el", "srt", App.ResourceMgr, App.AppVersion);

            this.ClosePopUp();
        }

        // Stop Browsing in Private Mode
        private void StopInPrivateIEDialogOKButton_Click(object sender, RoutedEventArgs e)
        {
            // Only when the box is checked does this handler also fire
            // FireStopPrivateModeIEMessageIgnored, after storing the flag.
            if (this.flyoutContent.NotAgainCheckBox.IsChecked.GetValueOrDefault(false))
            {
                App.Storage.SetBooleanValue("Private", "AlreadySeenIEStopDialog", true, true);
                ToolbarEvents.Instance.FireStopPrivateModeIEMessageIgnored();
            }

            PlatformApplicationBase.StateManager.ActiveSession.Browser.StopPrivateMode();

            Logging.Current.SeaportAppend("el", "stp", App.ResourceMgr, App.AppVersion);

            this.ClosePopUp();
        }

        /// <summary>
        /// Records the checkbox choice (and fires FireStopPrivateModeIEMessageIgnored when
        /// checked), logs "stp" and closes, without calling StopPrivateMode.
        /// </summary>
        private void StopInPrivateFFPermDialogOkButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.flyoutContent.NotAgainCheckBox.IsChecked.GetValueOrDefault(false))
            {
                App.Storage.SetBooleanValue("Private", "AlreadySeenFFStopPermDialog", true, true);
                ToolbarEvents.Instance.FireStopPrivateModeIEMessageIgnored();
            }

            Logging.Current.SeaportAppend("el", "stp", App.ResourceMgr, App.AppVersion);

            this.ClosePopUp();
        }

        /// <summary>
        /// Same as the IE stop handler but with the "AlreadySeenFFStopDialog" key, and it fires no
        /// ToolbarEvents event.
        /// </summary>
        private void StopInPrivateFFDialogOKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.flyoutContent.NotAgainCheckBox.IsChecked.GetValueOrDefault(false))
            {
                App.Storage.SetBooleanValue("Private", "AlreadySeenFFStopDialog", true, true);
            }

            PlatformApplicationBase.StateManager.ActiveSession.Browser.StopPrivateMode();

            Logging.Current.SeaportAppend("el", "stp", App.ResourceMgr, App.AppVersion);

            this.ClosePopUp();
        }

        /// <summary>
        /// The BRC click handlers differ only in the rewards link name they pass to
        /// HandleRewardsButtonClick.
        /// </summary>
        private void BRCGetSupportButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleRewardsButtonClick("GetSupport");
        }

        private void BRCTOUChangedButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleRewardsButtonClick("TOUChanged");
        }

        private void BRCTermsButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleRewardsButtonClick("TermsOfUse");
        }

        private void BRCRedeemButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleRewardsButtonClick("RedemptionCenter");
        }

        private void BRCFAQButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleRewardsButtonClick("Faq");
        }

        /// <summary>
        /// Looks up the named link in the rewards settings. Only a non-empty URL triggers
        /// navigation and closing; with an empty URL nothing happens and the flyout stays open.
        /// </summary>
        private void HandleRewardsButtonClick(string linkName)
        {
            string url = SettingsConfig.Instance.RewardsSettings.Links[linkName];
            if (!string.IsNullOrEmpty(url))
            {
                ObsidianHelper.Navigate(url);
                this.ClosePopUp();
            }
        }

        /// <summary>
        /// Takes the URL from the static cache through GetMessengerUrl, then closes.
        /// </summary>
        private void DownloadMessenger(object sender, RoutedEventArgs e)
        {
            ObsidianHelper.Navigate(GetMessengerUrl());
            this.ClosePopUp();
        }

        /// <summary>
        /// Asks the current app's MessengerContacts to launch, then closes the flyout.
        /// </summary>
        private void LaunchMessenger()
        { 
            App.CurrentInstance.MessengerContacts.LaunchMessenger();
            this.ClosePopUp();           
        }

        /// <summary>
        /// Closing on deactivation makes the flyout dismiss when focus moves to another window,
        /// unless ignoreDeactivate was set.
        /// </summary>
        private void OnFlyoutWindowDeactivated(object src, EventArgs e)
        {
            if (!ignoreDeactivate)
            {
                this.ClosePopUp();
            }
        }

        /// <summary>
        /// Safe to call from any close path: the flag is set before the events are detached, so a
        /// repeated call returns at once. Removing a handler with a new delegate instance works
        /// because delegates compare equal when they share the same target and method.
        /// </summary>
        private void ClosePopUp()
        {
            if (!this.dialogClosed)
            {
                // These are the six private-browsing statuses whose branches append log entries,
                // so the buffer is flushed before the flyout goes away.
                if (this.dialogStatus.Compare(DialogStatusCodes.StopPrivateBrowsingIE) ||
                    this.dialogStatus.Compare(DialogStatusCodes.StartPrivateBrowsingFF) ||
                    this.dialogStatus.Compare(DialogStatusCodes.StartPrivateBrowsingIE) ||
                    this.dialogStatus.Compare(DialogStatusCodes.StopPrivateBrowsingFFperm) ||
                    this.dialogStatus.Compare(DialogStatusCodes.StopPrivateBrowsingFF) ||
                    this.dialogStatus.Compare(DialogStatusCodes.PrivateBrowsingNotSupported))
                {
                    // Make sure the log is sent.
                    Logging.Current.SeaportFlush();
                }

                this.dialogClosed = true;

                // Detaching from the window, WindowEvents.Instance and App.CurrentInstance lets
                // the shared objects release this flyout and stops later events from reaching it.
                this.flyoutWindow.Close -= new WindowObject.CloseWindow(this.ClosePopUp);
                WindowEvents.Instance.WindowDeactivated -= new WindowEvents.WindowDeactivatedHandler(this.OnFlyoutWindowDeactivated);

                App.CurrentInstance.DestroyingControl -= this.ClosePopUp;

                // Notify the FlyoutClosed event.
                if (this.buttonData != null && this.buttonData.Config != null)
                {
                    // Reports the closing button's config id; it is skipped when buttonData or its
                    // Config is null.
                    ToolbarEvents.Instance.FireChildChannelFlyoutClosed(this.buttonData.Config.Id);
                }

                // Inform the FlyoutManager.
                FlyoutMgr.CloseOpenedFlyout();
            }
        }
    }
}
