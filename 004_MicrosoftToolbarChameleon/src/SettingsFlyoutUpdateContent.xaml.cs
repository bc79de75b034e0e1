/*
 * Shows the update-available panel of the settings flyout. Its labels and accessibility names come
 * from AppStrings, and its reminder checkbox starts from whether the soft-update reminder time has
 * expired. The owner calls CommitChanges to save or clear the reminder time. The owner may also
 * register a callback with SetCloseFlyoutCallback, which the download button invokes after opening
 * the download link.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Toolbar.Chameleon.Config;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;  

namespace Microsoft.Toolbar.Chameleon
{
    /// <summary>
    /// The update preferences that the user would see in the options window
    /// </summary>
    public partial class SettingsFlyoutUpdateContent : UserControl
    {
        /// <summary>
        /// Settings key whose resource value is the file name of the admin image, loaded from under
        /// Images/.
        /// </summary>
        private const string WindowsAdmin = "WindowsAdmin";
        /// <summary>
        /// Stays null until SetCloseFlyoutCallback is called, and CallCloseFlyoutCallback skips it
        /// in that case.
        /// </summary>
        private Action closeFlyoutCallback;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsFlyoutUpdateContent()
        {
            InitializeComponent();

            this.downloadButton.Click += new RoutedEventHandler(this.DownloadButton_Click);
            this.downloadNowTitle.Text = AppStrings.UpdateDownloadButtonText;
            AutomationProperties.SetName(downloadButton, AppStrings.UpdateDownloadButtonText);

            this.latestVersionTitle.Text = AppStrings.UpdateGetLatestText;

            this.remindTomorrowCheckBox.Content = AppStrings.UpdateRemindTomorrowText;
            AutomationProperties.SetName(remindTomorrowCheckBox, AppStrings.UpdateRemindTomorrowText);

            this.updateTitle.Text = AppStrings.UpdateAvailableText;

            // Starts checked while App reports the soft-update reminder time as not expired.
            this.remindTomorrowCheckBox.IsChecked = !App.IsSoftBinaryUpdateTimeExpired();

            this.windowsAdmin.Source = App.ResourceMgr.GetImageFile("Images/" + SettingsConfig.Instance.GetResourceStringValue(WindowsAdmin));
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The commit changes function
        /// </summary>
        internal void CommitChanges()
        {          
            // IsChecked is a nullable bool, so an indeterminate (null) state is treated like
            // unchecked and clears the stored value.
            if (this.remindTomorrowCheckBox.IsChecked == true)
            {
                // The key resolves to SettingsFlyout\Update, and the time is written with the
                // invariant culture so it reads back the same whatever the user's locale.
                App.Storage.SetStringValue("SettingsFlyout" + @"\" + ChameleonConstants.UpdateFileString,
                                     ChameleonConstants.SoftUpdateLastReminderTime,
                                     System.DateTime.Now.ToString(CultureInfo.InvariantCulture),
                                     false);        
            }
            else
            {
                App.Storage.DeleteValue("SettingsFlyout" + @"\" + ChameleonConstants.UpdateFileString,
                                     ChameleonConstants.SoftUpdateLastReminderTime,
                                     false);        
            }
        }

        /// <summary>
        /// Set the close flyout callback
        /// </summary>
        internal void SetCloseFlyoutCallback(Action callback)
        {
            this.closeFlyoutCallback = callback;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The click function for the download button
        /// </summary>
        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Start a trace that will end upon exit
            EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "SettingsFlyoutColorContent.xaml.cs", "Download Update");
            // Opens the download link and then closes the flyout, so the trace covers both steps.
            App.Navigate(App.UpdateDownloadLink, BrowserNavConstants.Default);
            this.CallCloseFlyoutCallback();
            Tracing.EndTrace(trace);
        }

        private void CallCloseFlyoutCallback()
        {
            // Guards against clicks made before any owner has registered a callback.
            if (null != this.closeFlyoutCallback)
            {
                this.closeFlyoutCallback();
            }
        }
        #endregion
    }
}
