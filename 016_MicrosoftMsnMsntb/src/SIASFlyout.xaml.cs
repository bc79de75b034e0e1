using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Msntb.ObsidianCommon;
using System.Windows.Automation;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Flyout offering the Hotmail and Messenger download.
    /// </summary>
    [CLSCompliant(false)]
    public partial class SIASFlyout : UserControl
    {
        /// <summary>
        /// This code is written to the Seaport log each time the download button is clicked.
        /// </summary>
        internal const string DownloadButtonCode = "dld";
        #region Fields
        /// <summary>
        /// ClosePopUp can be reached from four places: control destruction, window deactivation,
        /// the window's Close event and the Later button. This flag makes the teardown run once.
        /// </summary>
        private bool flyoutDeactivated = false;
        private StandardFlyout flyoutContent = new StandardFlyout();
        private SIASContent siasContent = new SIASContent();
        #endregion

        #region Constructors
        /// <summary>
        /// Setup the flyout and configure for the no profile scenario
        /// </summary>
        /// <param name="buttonData">The data of the toolbar button</param>
        internal SIASFlyout(ButtonData buttonData)
        {
            InitializeComponent();

            // The content must be placed here before PopulateContent runs. PopulateContent reads
            // it back from FlyoutContentControl.Content and would get null otherwise.
            flyoutWindow.WindowContent.Content = this.flyoutContent;
            this.flyoutContent.FlyoutContentControl.Content = this.siasContent;
            this.flyoutContent.TitleContainerControl.IconCursor = Cursors.Arrow;
            this.flyoutContent.TitleContainerControl.TitleCursor = Cursors.Arrow;
            this.flyoutContent.TitleContainerControl.TitleButton.IsTabStop = false;
            // Each of these three subscriptions is removed again in ClosePopUp.
            App.CurrentInstance.DestroyingControl += this.ClosePopUp;
            WindowEvents.Instance.WindowDeactivated += this.OnFlyoutWindowDeactivated;
            flyoutWindow.Close += this.ClosePopUp;
            flyoutWindow.Height = 290;
            this.flyoutContent.VerticalTabsVisibility = System.Windows.Visibility.Collapsed;
            this.flyoutContent.VerticalTabsHeaderGridVisibility = System.Windows.Visibility.Collapsed;
            GridLength g = new GridLength(2);
            flyoutContent.BottomSpacer.Height = g;
            this.PopulateContent();
            this.PopulateHeader();

            // For the "whiteBlack" and "blackWhite" colour IDs, both buttons use the theme's
            // on-dark foreground. If that resource is missing, the cast yields a null brush.
            if (String.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack") ||
                String.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                this.siasContent.btnDownload.Foreground = App.Resources["THEMEColorForegroundOnDark"] as SolidColorBrush;
                this.siasContent.btnLater.Foreground = App.Resources["THEMEColorForegroundOnDark"] as SolidColorBrush;
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Method invoked when the flyout is deactivated.
        /// </summary>
        /// <param name="src"> Object that raised the event.</param>
        /// <param name="e"> Arguments.</param>
        private void OnFlyoutWindowDeactivated(object src, EventArgs e)
        {
            // Losing window activation closes the flyout the same way the Later button does.
            this.ClosePopUp();
        }

        /// <summary>
        /// The function creates the flyout header
        /// </summary>
        private void PopulateHeader()
        {
            this.flyoutWindow.CloseButton.MouseEnter += this.CloseButton_MouseEnter;
            this.flyoutWindow.CloseButton.MouseLeave += this.CloseButton_MouseLeave;

            AutomationProperties.SetName(this.flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));

            this.flyoutContent.TitleContainerControl.IconImage = App.ResourceMgr.GetImageFile(@"Images/logo.live.png");
            this.flyoutContent.TitleContainerControl.TitleText = AppStrings.Instance.GetString("GetStartedWindowsLive");
        }

        /// <summary>
        /// The function creates the flyout content
        /// </summary>
        private void PopulateContent()
        {
            // The cast depends on the constructor having assigned siasContent as the content
            // first. If it has not, theContent is null and the next line throws.
            SIASContent theContent = this.flyoutContent.FlyoutContentControl.Content as SIASContent;
            theContent.imgHotmail.Source = App.ResourceMgr.GetImageFile(@"Images/WLHotmail_32x32.png");
            theContent.imgMessenger.Source = App.ResourceMgr.GetImageFile(@"Images/WLMessenger_32x32.png");
            // This handler is never detached, so the download button takes focus every time it
            // loads.
            theContent.btnDownload.Loaded += this.BtnDownload_Loaded;
            theContent.btnDownload.Content = AppStrings.Instance.GetString("Download");
            theContent.btnLater.Content = AppStrings.Instance.GetString("Later");
            theContent.btnDownload.Click += this.DownloadButton_Click;

            // Show a tooltip when the mouse is over a button
            theContent.btnDownload.MouseEnter += new MouseEventHandler(this.DownloadButton_MouseEnter);
            theContent.btnLater.MouseEnter += new MouseEventHandler(this.LaterButton_MouseEnter);

            theContent.btnLater.Click += this.LaterButton_Click;

            // Clear the tooltip when the mouse moves away from a button.
            theContent.btnDownload.MouseLeave += new MouseEventHandler(this.DownloadButton_MouseLeave);
            theContent.btnLater.MouseLeave += new MouseEventHandler(this.LaterButton_MouseLeave);
        }

        /// <summary>
        /// Method which closes the popup
        /// </summary>
        private void ClosePopUp()
        {
            // The flag is set before anything else, so any call that arrives while closing returns
            // at once.
            if (!flyoutDeactivated)
            {
                flyoutDeactivated = true;
                WindowEvents.Instance.WindowDeactivated -= this.OnFlyoutWindowDeactivated;
                // Removing a newly created delegate works because delegate removal matches on
                // target and method, not on instance.
                App.CurrentInstance.DestroyingControl -= new Action(this.ClosePopUp);
                flyoutWindow.Close -= new WindowObject.CloseWindow(this.ClosePopUp);
                // The close event is logged and flushed before the flyout is closed.
                Logging.Current.LogEvent("sgf", "suc", App.ResourceMgr, App.AppVersion);
                Logging.Current.SeaportFlush();
                FlyoutMgr.CloseOpenedFlyout();
            }
        }

        /// <summary> 
        /// Used to clear the close button tooltip when the mouse is no longer over it.
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="e"> The event data.</param>
        private void CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        /// <summary> 
        /// Used to show the close button tooltip when the mouse is over it.
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="e"> The event data.</param>
        private void CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(AppStrings.Instance.GetString("CloseButtonTooltip"));
        }

        /// <summary>
        /// Handle entering the MouseButton 
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="e"> The event data.</param>
        private void DownloadButton_MouseEnter(object sender, MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(AppStrings.Instance.GetString("Download"));
        }

        /// <summary>
        /// Handles leaving the MouseButton
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="e"> The event data.</param>
        private void DownloadButton_MouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        /// <summary>
        /// Handle entering the MouseButton 
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="e"> The event data.</param>
        private void LaterButton_MouseEnter(object sender, MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(AppStrings.Instance.GetString("Later"));
        }

        /// <summary>
        /// Handles leaving the MouseButton
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="e"> The event data.</param>
        private void LaterButton_MouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        /// <summary>
        /// Handle the loaded event for the download button
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event data</param>
        private void BtnDownload_Loaded(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            if (button != null)
            {
                button.Focus();
            }
        }

        /// <summary>
        /// Called when the download button is clicked.
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="e"> The event data.</param>
        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // The click is appended to the log here, but not flushed. ClosePopUp is where this
            // class flushes.
            Logging.Current.SeaportAppend("el", DownloadButtonCode, App.ResourceMgr, App.AppVersion);

            // Launch the correct SIAS url
            if (App.SystemInformation.Is64BitOS)
            {
                App.CurrentInstance.OpenLink(WLSettings.Instance.GetUrlForLink("SIAS64", App.CurrentInstance.Identity), true);
            }
            else
            {
                App.CurrentInstance.OpenLink(WLSettings.Instance.GetUrlForLink("SIAS32", App.CurrentInstance.Identity), true);
            }
        }

        /// <summary>
        /// Called when the later button is clicked.
        /// </summary>
        /// <param name="sender"> The source of the event.</param>
        /// <param name="e"> The event data.</param>
        private void LaterButton_Click(object sender, RoutedEventArgs e)
        {
            this.ClosePopUp();
        }
        #endregion
    }
}
