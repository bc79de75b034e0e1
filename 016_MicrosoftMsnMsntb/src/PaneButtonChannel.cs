/*
 * Implements a toolbar button for MSN channel configs that either opens a standard flyout or, when
 * the config asks for no flyout, launches a program from registry settings or navigates to the
 * channel home page. The button can gleam for two reasons: as a new button not yet clicked (the
 * NewButtonClicked storage flag) or for breaking news (the BreakingNewsGleam flag). Toolbar-wide
 * events drive the gleam: breaking news broadcasts, downloaded flyout content, and
 * MsnButtonClicked, which a click on this button also fires. Dispose removes those three
 * subscriptions.
 */
using System;
using System.Windows;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// The PaneButtonChannel UserControl provides the basic set of functionality required for a
    /// toolbar button that can invoke a web URL to show a flyout.
    /// </summary>
    internal class PaneButtonChannel : PaneButtonStandard, IDisposable
    {
        /// <summary>
        /// Copied from the config at construction: whether this channel supports the new-button and
        /// breaking-news gleams.
        /// </summary>
        private bool newButtonGleamAttributeValue;
        private bool breakingNewsAttributeValue;
        /// <summary>
        /// True while the breaking-news gleam and its prefixed tooltip are shown.
        /// </summary>
        private bool gleamingBreakingNews;
        private MsnChannelConfig channelConfig;
        /// <summary>
        /// Cached NewButtonClicked flag; null means not yet read or not stored, which lets
        /// ContentDownloadedHandler read it later.
        /// </summary>
        private bool? newButtonGleamRegKey;

        /// <summary>
        /// Initializes a new instance of the PaneButtonChannel class.
        /// </summary>
        internal PaneButtonChannel(ButtonData buttonData) : base(buttonData, 78)
        {
            Loaded += OnLoaded;
            channelConfig = buttonData.Config as MsnChannelConfig;
            newButtonGleamAttributeValue = channelConfig.NewButtonGleam;
            breakingNewsAttributeValue = channelConfig.BreakingNews;
            ToolbarEvents.Instance.BreakingNewsUpdate += HandleBreakingNewsBroadcast;
            ToolbarEvents.Instance.FlyoutContentDownloaded += this.ContentDownloadedHandler;
            ToolbarEvents.Instance.MsnButtonClicked += this.StopChannelButtonGleam;
        }

        public override void Dispose()
        {
            ToolbarEvents.Instance.MsnButtonClicked -= this.StopChannelButtonGleam;
            ToolbarEvents.Instance.FlyoutContentDownloaded -= this.ContentDownloadedHandler;
            ToolbarEvents.Instance.BreakingNewsUpdate -= HandleBreakingNewsBroadcast;
            base.Dispose();
        }

        /// <summary>
        /// The new-button gleam takes precedence, so breaking news is checked at load only for
        /// channels without NewButtonGleam. A stored flag of false starts the gleam; a missing flag
        /// does nothing here.
        /// </summary>
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (newButtonGleamAttributeValue)
            {
                newButtonGleamRegKey = App.Storage.GetBooleanValue("NewButtonClicked", channelConfig.Id, false);
                if (newButtonGleamRegKey != null)
                {
                    CheckButtonGleam(newButtonGleamRegKey.Value);
                }
            }
            else if (breakingNewsAttributeValue)
            {
                HandleBreakingNewsBroadcast(ButtonConfig.Id);
            }
        }

        /// <summary>
        /// A click clears whichever gleam is showing and stores that, so the gleam does not return
        /// on reload; the breaking-news tooltip is restored to the config text.
        /// </summary>
        internal override void Button_Click(object sender, RoutedEventArgs e)
        {
            bool stopGleam = false;
            if (newButtonGleamAttributeValue && this.ButtonGleaming)
            {
                stopGleam = true;
                newButtonGleamRegKey = true;
                App.Storage.SetBooleanValue("NewButtonClicked",ButtonConfig.Id, true, false);
            }
            if (gleamingBreakingNews)
            {
                stopGleam = true;
                gleamingBreakingNews = false;
                Tooltip = ButtonConfig.Tooltip;
                App.Storage.SetBooleanValue("BreakingNewsGleam", ButtonConfig.Id, false, false);
            }
            if (stopGleam)
            {
                this.StopButtonGleam();
                // This event also reaches this instance's own StopChannelButtonGleam, because the
                // ids match.
                ToolbarEvents.Instance.FireMsnButtonClicked(this.ButtonData.Config.Id);
            }
            // Without a flyout, launching the configured program wins. The home page is used only
            // when no process was launched, and the ping is sent only after a successful launch
            // that has a ping URL.
            if (channelConfig.NoFlyout)
            {
                bool processLaunched = false;
                if (channelConfig.LaunchProcess)
                {
                    processLaunched = App.CurrentInstance.ProcessLauncher.LaunchProcessFromRegistry(channelConfig.ExeRegHive, channelConfig.ExeRegKey, channelConfig.ExeRegValue);

                    if (processLaunched && !string.IsNullOrEmpty(channelConfig.ExePingUrl))
                    {
                        ToolbarEvents.Instance.FireSendExeLaunchPing(channelConfig.ExePingUrl);
                    }
                }
                if (!processLaunched && channelConfig.Home != null)
                {
                    ObsidianHelper.Navigate(channelConfig.Home);
                }                
            }
            else
            {
                Tracing.Instance.LogTrace("TraceInfo", "ObsidianApp", "Channel Button click, open flyout");
                var dataMap = new System.Collections.Generic.Dictionary<string, string>();

                OpenFlyout("StandardFlyout", 580, 290, 
                           new System.Windows.Size(780, 290), dataMap);
            }
        }

        // If the alert attribute in the config xml is set for this button and we get a Breaking News alert targeted for it
        // we gleam the button and show a standard tooltip covering the breaking news/title of the content
        private void HandleBreakingNewsBroadcast(string buttonId)
        {
            // Storage defaults: a missing BreakingNewsEnabled counts as enabled, and a missing
            // BreakingNewsGleam counts as off. When the gleam flag is off but this button was
            // gleaming for breaking news, the gleam is stopped.
            if (ButtonConfig.Id == buttonId)
            {
                Tracing.Instance.LogTrace("TraceInfo", buttonId + " button", "Breaking news handled");
                bool? breakingNewsEnabled = App.Storage.GetBooleanValue("BreakingNewsEnabled", buttonId, true);
                if (breakingNewsEnabled ?? true)
                {
                    var gleamBreakingNews = App.Storage.GetBooleanValue("BreakingNewsGleam", buttonId, false);
                    if (gleamBreakingNews ?? false)
                    {
                        StartStateButtonGleam(ButtonGleamState.Alert);
                        gleamingBreakingNews = true;
                        Tooltip = AppStrings.Instance.GetString("BreakingNews") + " " + ButtonConfig.Tooltip;
                    }
                    else if (gleamingBreakingNews)
                    {
                        gleamingBreakingNews = false;
                        StopButtonGleam();
                    }
                }
            }
        }

        // The content for this button has downloaded - check registry to see if NewContent attribute
        // is set and our content changed - we gleam to let the user know they should click the button
        private void ContentDownloadedHandler(string data)
        {
            // The data is pipe-separated with the category first, matched case-insensitively, so
            // "abc|x" matches category "ABC". The flag is read only if OnLoaded left it null, and
            // a flag that is still missing counts as clicked, so no gleam starts.
            if (string.IsNullOrEmpty(data) == false && this.newButtonGleamAttributeValue && this.ButtonGleaming == false)
            {
                string[] tokens = data.Split(new char[] { '|' });
                if (tokens.Length > 0 && string.Equals(tokens[0], channelConfig.Category, StringComparison.OrdinalIgnoreCase))
                {
                    if (this.newButtonGleamRegKey == null)
                    {
                        this.newButtonGleamRegKey = App.Storage.GetBooleanValue("NewButtonClicked", channelConfig.Id, false);
                        this.CheckButtonGleam(this.newButtonGleamRegKey ?? true);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the new-content gleam only when the button is not already gleaming and the flag
        /// says it is unclicked.
        /// </summary>
        private void CheckButtonGleam(bool buttonClicked)
        {
            if (this.ButtonGleaming == false)
            {
                if (buttonClicked == false)
                {
                    this.StartStateButtonGleam(ButtonGleamState.New);
                }
            }
        }

        /// <summary>
        /// Clears both kinds of gleam when the broadcast names this button's id.
        /// </summary>
        private void StopChannelButtonGleam(string buttonId)
        {
            if (channelConfig.Id == buttonId)
            {
                gleamingBreakingNews = false;
                StopButtonGleam();
            }
        }
    }
}
