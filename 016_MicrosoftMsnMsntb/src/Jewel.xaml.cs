namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Microsoft.Msn.Msntb.Config;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// A class representing the code behind for a jewel
    /// </summary>
    public partial class Jewel : UserControl, IDisposable
    {
        /// <summary>
        /// Event id passed to SeaportFlush when a non-flyout jewel click is logged.
        /// </summary>
        private const int JewelClickSeaportEventId = 2;

        /// <summary>
        /// Configuration for this jewel
        /// </summary>
        private MsnChannelConfig config;

        /// <summary>
        /// Initializes a new instance of the Jewel class
        /// </summary>
        public Jewel()
        {
            // InitializeComponent must run first because it creates button, gridJewel and
            // jewelImage, which the next lines use.
            this.InitializeComponent();
            this.config = config = SettingsConfig.Instance.JewelSettingsConfig;
            this.button.Click += new RoutedEventHandler(this.Button_Click);
            this.gridJewel.Width = this.config.JewelWidth;
            ToolbarToolTip.SetToolTip(this, this.config.Tooltip);
            this.jewelImage.Source = App.ResourceMgr.GetImageFile("Images/" + this.config.Image);

            //// Subscribe to channel events
            ToolbarEvents.Instance.ChildChannelFlyoutClosed += this.ChildChannelFlyoutClosed;
        }

        /// <summary>
        /// Unsubscribe to channel events
        /// </summary>
        public void Dispose()
        {
            // The ToolbarEvents singleton holds this handler until it is removed here. A jewel
            // that is discarded without calling Dispose keeps receiving ChildChannelFlyoutClosed.
            ToolbarEvents.Instance.ChildChannelFlyoutClosed -= this.ChildChannelFlyoutClosed;
        }

        /// <summary>
        /// Handles the jewel button click
        /// </summary>
        /// <param name="sender">Source of event</param>
        /// <param name="e">Event arguments</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.config.NoFlyout)
            {
                // For non-flyout buttons direct navigation occurs
                bool processLaunched = false;
                // processLaunched stays false when LaunchProcess is off, so the code falls through
                // to navigation.
                if (this.config.LaunchProcess)
                {
                    // Launch the exe before navigating if configured
                    processLaunched = App.CurrentInstance.ProcessLauncher.LaunchProcessFromRegistry(this.config.ExeRegHive, this.config.ExeRegKey, this.config.ExeRegValue);
                    // The ping is sent only after a successful launch and only when a ping URL is
                    // configured.
                    if (processLaunched && !string.IsNullOrEmpty(this.config.ExePingUrl))
                    {
                        ToolbarEvents.Instance.FireSendExeLaunchPing(this.config.ExePingUrl);
                    }
                }

                // A successful launch takes the place of navigation. With no launch and a null
                // Home nothing happens and no click is logged.
                if (!processLaunched && this.config.Home != null)
                {
                    // If the process wasn't launched, navigate to the configured url
                    ObsidianHelper.Navigate(this.config.Home);

                    // Log the click
                    Logging.Current.SeaportAppend("bt", this.config.ButtonCode, App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportAppend("bp", "0", App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportFlush(JewelClickSeaportEventId);
                }
            }
            else
            {
                // only open the flyout if the cur flyout is not already open.
                Tracing.Instance.LogTrace("TraceInfo", "ObsidianApp", "Jewel Button click, open flyout");
                // A click on the jewel that is already the depressed button does nothing, so
                // repeated clicks do not reopen its flyout.
                if (Page.CurrentPage.CurrentDepressedButtonId != this.config.Id)
                {
                    Page.CurrentPage.CurrentDepressedButtonId = this.config.Id;
                    VisualStateManager.GoToState(this.button, "PressSelected", false);

                    // Send button's position inside of the layout and the current time for latency logging
                    Dictionary<string, string> data = new Dictionary<string, string>();

                    // Location of the parent pane
                    var parentLocation = this.button.TransformToVisual(PlatformApplicationBase.Current.RootVisual);
                    // p is the button's top-left corner in root-visual pixels.
                    Point p = parentLocation.Transform(new Point(0, 0));

                    // Transform pixels to dips
                    p.X = p.X / PlatformApplicationBase.Current.DpiXscale;

                    // Only X is divided by DpiXscale: 150 pixels at scale 1.5 gives 100 dips, and
                    // the int cast then drops any fraction. The flyout opens at a fixed y of 36
                    // with a 580x290 box that may grow to 780x290.
                    FlyoutMgr.Instance.OpenFlyout(
                        "StandardFlyout",
                        data,
                        this.config.Id,
                        0,
                        new Rect((int)p.X, 36, 580, 290),
                        new Size(780, 290),
                        DateTime.Now);
                }
                else
                {
                    Tracing.Instance.LogTrace("TraceInfo", "ObsidianApp", this.config.Id + ": Jewel flyout was already opened so we will not open it again");
                }
            }
        }

        /// <summary>
        /// Button highlighting should be removed when flyout closed
        /// </summary>
        /// <param name="obj">Not used</param>
        private void ChildChannelFlyoutClosed(string obj)
        {
            // Runs when any child channel flyout closes, not only this jewel's.
            VisualStateManager.GoToState(this.button, "Unhighlighted", false);
        }
    }
}
