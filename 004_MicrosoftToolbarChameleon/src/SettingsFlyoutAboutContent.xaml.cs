using System;

using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Toolbar.Chameleon.Config;

using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Microsoft.Toolbar.Chameleon
{
    public partial class SettingsFlyoutAboutContent : UserControl
    {
        private const int ButtonTextBuffer = 20;

        /// <summary>
        /// These constants are resource keys, not addresses: the click handlers pass them to
        /// SettingsConfig to get the actual URL.
        /// </summary>
        private const string FeedbackUrl = @"FeedbackUrl";
        private string silverlightVersionTitleText;
        /// <summary>
        /// Kept because the browser title is built at runtime, so the Loaded handler needs this
        /// stored text for the tooltip.
        /// </summary>
        private string browserVersionTitleText;

        private const string TermsOfUseUrl = @"TermsOfUseUrl";
        private const string PrivacyStatementUrl = @"PrivacyStatementUrl";
        /// <summary>
        /// Null until SetCloseFlyoutCallback is called; until then, clicks navigate but leave the
        /// flyout open.
        /// </summary>
        private Action closeFlyoutCallback;

        public SettingsFlyoutAboutContent()
        {
            // Required to initialize variables
            InitializeComponent();

            // Handlers are attached once per instance, here in the constructor, right after the
            // XAML elements exist.
            this.privacyStatementButton.Click += new RoutedEventHandler(this.PrivacyStatementButtonClick);
            this.feedbackButton.Click += new RoutedEventHandler(this.FeedbackButtonClick);
            this.helpButton.Click += new RoutedEventHandler(this.HelpButtonClick);
            this.termsOfUseButton.Click += new RoutedEventHandler(this.TermsOfUseButtonClick);
            this.Loaded += new RoutedEventHandler(SettingsFlyoutAboutContent_Loaded);

            this.toolbarVersionTitle.Text = AppStrings.AboutToolbarVersionTitle;
            this.operatingSystemVersionTitle.Text = AppStrings.AboutOperatingSystemVersionTitle;

            // The title is the browser info with a colon appended, for example "Browser" becomes
            // "Browser:".
            this.browserVersionTitleText = PlatformApplicationBase.StateManager.ActiveSession.Browser.GetBrowserInfo() + @":";
            this.browserVersionTitle.Text =  this.browserVersionTitleText;
            this.browserVersion.Text = PlatformApplicationBase.StateManager.ActiveSession.Browser.GetBrowserVersion();

            this.copyrightTitle.Text = AppStrings.AboutCopyrightText;

            this.toolbarVersion.Text = App.SysInfo.PlatformVersion;
            this.operatingSystemVersion.Text = App.SysInfo.OSVersion;

            feedbackText.Text = AppStrings.FeedbackText;
            // The automation name is set to the same string so UI Automation reports the label
            // that is shown.
            AutomationProperties.SetName(feedbackText, AppStrings.FeedbackText);

            helpText.Text = AppStrings.HelpText;
            AutomationProperties.SetName(helpText, AppStrings.HelpText);

            termsOfUseText.Text = AppStrings.TermsOfUseText;
            AutomationProperties.SetName(termsOfUseText, AppStrings.TermsOfUseText);

            privacyText.Text = AppStrings.PrivacyStatementText;
            AutomationProperties.SetName(privacyText, AppStrings.PrivacyStatementText);

            // Handle situtations where WerSet or other more advanced Silverlight deploy methods may result in a null version
            Version silverlightVersion = null;
            // The Version constructor throws ArgumentException for null or too few parts,
            // FormatException for non-numeric parts and OverflowException for parts beyond Int32.
            // Each catch leaves silverlightVersion null, which the check below treats as unknown.
            try
            {
                silverlightVersion = new Version(App.SysInfo.SLVersion);
            }
            catch (System.ArgumentException) // Protection against null values
            {
            }
            catch (System.FormatException) // Protection against invalid values
            {
            }
            catch (System.OverflowException) // Protection agains really big values
            {
            }

            // A version that parses but has major and minor both zero, such as "0.0.1", also
            // counts as unknown. The row then takes the UI engine title and repeats the toolbar
            // version.
            if (silverlightVersion == null || (silverlightVersion.Major == 0 && silverlightVersion.Minor == 0))
            {
                this.silverlightVersionTitleText = AppStrings.AboutUIEngineVersionTitle;
                this.silverlightVersionTitle.Text = this.silverlightVersionTitleText;
                this.silverlightVersion.Text = this.toolbarVersion.Text;
            }
            else
            {
                this.silverlightVersionTitleText = AppStrings.AboutSilverlightVersionTitle;
                this.silverlightVersionTitle.Text = this.silverlightVersionTitleText;
                this.silverlightVersion.Text = silverlightVersion.ToString();
            }

            appVersionTitle.Text = AppStrings.AboutToolbarAppUpdateVersionTitle;
            appVersion.Text = App.AppVersion.ToString();

            if (appVersion.Text == toolbarVersion.Text)
            {
                appVersion.Visibility = Visibility.Collapsed;
                appVersionTitle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaces any earlier callback; passing null turns closing off again.
        /// </summary>
        internal void SetCloseFlyoutCallback(Action callback)
        {
            closeFlyoutCallback = callback;
        }

        /// <summary>
        /// Width fitting happens on Loaded, not in the constructor, so that each label is in the
        /// tree with a parent to measure against.
        /// </summary>
        private void SettingsFlyoutAboutContent_Loaded(object sender, RoutedEventArgs e)
        {
            // A zero is passed to every fitting call, and each bool result decides whether a
            // tooltip is attached.
            if (FlyoutControlUtilities.SetTextToWidthInParent(this.toolbarVersionTitle, 0))
            {
                ToolbarToolTip.SetToolTip(this.toolbarVersionTitle, AppStrings.AboutToolbarVersionTitle);
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.appVersionTitle, 0))
            {
                ToolbarToolTip.SetToolTip(this.appVersionTitle, AppStrings.AboutToolbarAppUpdateVersionTitle);
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.silverlightVersionTitle, 0))
            {
                ToolbarToolTip.SetToolTip(this.silverlightVersionTitle, AppStrings.AboutSilverlightVersionTitle);
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.operatingSystemVersionTitle, 0))
            {
                ToolbarToolTip.SetToolTip(this.operatingSystemVersionTitle, AppStrings.AboutOperatingSystemVersionTitle);
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.browserVersionTitle, 0))
            {
                ToolbarToolTip.SetToolTip(this.browserVersionTitle, this.browserVersionTitleText);
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.feedbackText, 0))
            {
                ToolbarToolTip.SetToolTip(this.feedbackText, AppStrings.FeedbackText);
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.helpText, 0))
            {
                ToolbarToolTip.SetToolTip(this.helpText, AppStrings.HelpText);
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.termsOfUseText, 0))
            {
                ToolbarToolTip.SetToolTip(this.termsOfUseText, AppStrings.TermsOfUseText);
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.privacyText, 0))
            {
                ToolbarToolTip.SetToolTip(this.privacyText, AppStrings.PrivacyStatementText);
            }
        }

        private void FeedbackButtonClick(object sender, RoutedEventArgs e)
        {
            // The key resolves through SettingsConfig resource strings, and the page opens with
            // the default navigation option.
            App.Navigate(SettingsConfig.Instance.GetResourceStringValue(FeedbackUrl), BrowserNavConstants.Default);
            // The flyout closes only after navigation has been requested.
            CallCloseFlyoutCallback();
        }

        private void HelpButtonClick(object sender, RoutedEventArgs e)
        {
            // Unlike the other buttons, this key is written inline rather than held in a constant.
            App.Navigate(SettingsConfig.Instance.GetResourceStringValue("HelpUrl"), BrowserNavConstants.Default);
            CallCloseFlyoutCallback();
        }

        private void TermsOfUseButtonClick(object sender, RoutedEventArgs e)
        {
            App.Navigate(SettingsConfig.Instance.GetResourceStringValue(TermsOfUseUrl), BrowserNavConstants.Default);
            CallCloseFlyoutCallback();
        }

        private void PrivacyStatementButtonClick(object sender, RoutedEventArgs e)
        {
            App.Navigate(SettingsConfig.Instance.GetResourceStringValue(PrivacyStatementUrl), BrowserNavConstants.Default);
            CallCloseFlyoutCallback();
        }

        private void CallCloseFlyoutCallback()
        {
            // The null check lets the buttons work when no callback has been set.
            if (closeFlyoutCallback != null)
            {
                closeFlyoutCallback();
            }
        }
    }
}
