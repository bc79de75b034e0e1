/*
 * Builds and runs a security-status flyout. The constructor routes window close, window
 * deactivation and control destruction to ClosePopUp, then defers InitializeContent to the
 * dispatcher; InitializeContent builds the title, shield icon and footer and finally calls
 * Register. Register waits for an active session if none exists, otherwise creates one content
 * item per feature and subscribes both the item and a shared footer-update delegate to that
 * feature's StatusChange. UpdateFooterAndHeader recomputes the header and footer from all
 * features, and ClosePopUp removes every subscription through the accumulated unsubscribeFeatures
 * delegate before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using System.Windows.Browser;
using System.Windows.Input;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Blinky.Config;
using Microsoft.Msn.Blinky;
using Microsoft.Toolbar.Blinky.Config;

namespace Microsoft.Msn.Blinky
{
    public partial class SecurityCenterFlyout : UserControl
    {
        FlyoutContentSecurityCenter secContent;
        FooterContentSecurityCenter footer;
        IconSecurityCenter icon;
        StandardFlyout flyoutContent = new StandardFlyout();
        WindowEvents.WindowDeactivatedHandler deactivatedHandler;
        /// <summary>
        /// Starts as an empty delegate so ClosePopUp can invoke it unconditionally; Register
        /// appends one removal step per feature.
        /// </summary>
        Action unsubscribeFeatures = delegate { };

        public SecurityCenterFlyout(string buttonState)
        {
            InitializeComponent();

            // Vertical tabs and the bottom spacer are removed so the single content control fills
            // the flyout.
            this.flyoutContent.VerticalTabsVisibility = Visibility.Collapsed;
            this.flyoutContent.VerticalTabsHeaderGridVisibility = Visibility.Collapsed;
            this.flyoutContent.BottomSpacer.Height = new GridLength(0);
            this.flyoutWindow.WindowContent.Content = this.flyoutContent;

            // Close, deactivation and control destruction all lead to ClosePopUp, so cleanup runs
            // on whichever happens first.
            this.flyoutWindow.Close += new WindowObject.CloseWindow(ClosePopUp);

            // Kept in a field because a lambda can only be removed by passing the same instance,
            // which ClosePopUp does.
            this.deactivatedHandler = new WindowEvents.WindowDeactivatedHandler(
                (object o, EventArgs e) => {
                   ClosePopUp();
                } );
	    WindowEvents.Instance.WindowDeactivated += this.deactivatedHandler;

            Logging.Instance.AddElement("st", buttonState);
            App.CurrentInstance.DestroyingControl += new Action(this.ClosePopUp);
            // Content is built later on the dispatcher, so ClosePopUp may run before secContent
            // exists.
            this.Dispatcher.BeginInvoke(new Action(this.InitializeContent));
        }

        private void InitializeContent()
        {
            this.secContent = new FlyoutContentSecurityCenter();
            this.flyoutContent.FlyoutContentControl.Content = this.secContent;

            this.flyoutWindow.CloseButton.MouseEnter += new MouseEventHandler(CloseButton_MouseEnter);
            this.flyoutWindow.CloseButton.MouseLeave += new MouseEventHandler(CloseButton_MouseLeave);
            // Matches the 290 height of the Rect passed to OpenFlyout by
            // ToolbarSecurityCenterButton.ButtonClick.
            this.flyoutWindow.Height = 290;
            AutomationProperties.SetName(this.flyoutWindow.CloseButton, AppStrings.Instance["Close"]);

            // The title is fitted to its parent's width only after it loads, when that width is
            // known.
            this.flyoutContent.TitleContainerControl.Title.Loaded += new RoutedEventHandler(Title_Loaded);
            this.flyoutContent.TitleContainerControl.TitleText = AppStrings.Instance["FlyoutTitle"];
            this.flyoutContent.TitleContainerControl.TitleLink  =     new Uri(SecurityCenterConfig.Instance[SecConfig.SettingsUrl]);
            this.flyoutContent.TitleContainerControl.TitleClick +=  new TitleContainer.TitleContainerControlClick(TitleContainerControl_TitleClick);

            this.icon = new IconSecurityCenter();
            this.icon.MouseLeftButtonUp += new MouseButtonEventHandler(IconClick);
            Utilities.SetAutomationId(this.icon, "SecurityCenter", "FlyoutSheildIcon");
            this.flyoutContent.TitleContainerControl.IconArea.Content = this.icon;

            this.footer = new FooterContentSecurityCenter();
            this.footer.txtLearnMore.Text = AppStrings.Instance["LearnMoreLink"];
            this.footer.btnLearnMore.Click += new  RoutedEventHandler(this.BtnLearnMore_Click);
            Utilities.SetAutomationId(this.footer, "SecurityCenter", "FlyoutProgressBar");
            this.secContent.footerContentControl.Content = this.footer;

            // Removed again in ClosePopUp, guarded by the secContent null check there.
            WindowEvents.Instance.MouseWheel += new WindowEvents.MouseWheelHandler(this.secContent.MouseWheelEventHandler);

            // Register comes last because status changes run UpdateFooterAndHeader, which needs
            // the footer and icon created above.
            this.Register();
        }

        void Title_Loaded(object sender, RoutedEventArgs e)
        {
            if (FlyoutControlUtilities.SetTextToWidthInParent(this.flyoutContent.TitleContainerControl.Title, 0))
            {
                ToolbarToolTip.SetToolTip(this.flyoutContent.TitleContainerControl.Title, AppStrings.Instance["FlyoutTitle"]);
            }

        }

        void CloseButton_MouseEnter(object sender, MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(AppStrings.Instance["Close"]);
        }

        void CloseButton_MouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        private void Register()
        {
            // One delegate instance shared by all features, so any feature's change recomputes the
            // footer and header from every feature.
            Action<SecurityFeature, SecurityStatus> del = delegate(SecurityFeature sender, SecurityStatus status) {
                UpdateFooterAndHeader();
            };

            if (App.SecEvents != null)
            {
                // The features are made by the first session's LoadState; a flyout built before
                // any session is active registers once that has happened.
                if (PlatformApplicationBase.StateManager.ActiveSession == null)
                {
                    App.SecEvents.Initialize += this.RegisterWhenInitialized;
                    return;
                }

                if (PlatformApplicationBase.StateManager.ActiveSession != null)
                {
                    // Save and reload happen before App.SecEvents.Features is enumerated below.
                    App.SecEvents.StateManager_SaveState(PlatformApplicationBase.StateManager.ActiveSession, StateManager.SaveHint.SaveOnApplicationTermination);
                    App.SecEvents.StateManager_LoadState(PlatformApplicationBase.StateManager.ActiveSession, StateManager.LoadHint.DeleteEntry);
                }
                foreach (SecurityFeature feature in App.SecEvents.Features)
                {
                   SecurityCenterContentItem content = new SecurityCenterContentItem();
                    // Items are not added here; each inserts itself in sorted position through
                    // AddContentSorted once it reports Initialized.
                    content.Initialized += new Action<SecurityCenterContentItem>(this.AddContentSorted);

                    feature.StatusChange += new Action<SecurityFeature, SecurityStatus>(content.SetState);
                    feature.StatusChange += del;
                    // Removal passes new delegates over the same content method and the same del
                    // instance, which compare equal to the ones added.
                    this.unsubscribeFeatures += delegate
                    {
                        feature.StatusChange -= new Action<SecurityFeature, SecurityStatus>(content.SetState);
                        feature.StatusChange -= del;
                    };
                }
                // Called only after every feature has its handlers attached.
                App.SecEvents.RegisterForEvents();
            }

        }

        private void RegisterWhenInitialized()
        {
            // Detached first so a second Initialize does not register twice; Register then runs on
            // the dispatcher.
            App.SecEvents.Initialize -= this.RegisterWhenInitialized;
            this.Dispatcher.BeginInvoke(new Action(this.Register));
        }

        private void BtnLearnMore_Click(object sender, RoutedEventArgs e)
        {
            Logging.Instance.AddElement("gt", "fly");
            
            App.Navigate(SecurityCenterConfig.Instance[SecConfig.SecurityCenter]);
        }

        private void ClosePopUp()
        {
            // Unsubscribing with a new delegate works because delegates compare equal by target
            // and method. ClosePopUp detaches its own subscriptions, including those on the
            // features, and flushes logging before the flyout is closed.
            App.CurrentInstance.DestroyingControl -= new Action(this.ClosePopUp);
            // Runs all per-feature removals, then resets to empty so a repeated call has nothing
            // left to remove.
            this.unsubscribeFeatures();
            this.unsubscribeFeatures = delegate { };
            if (App.SecEvents != null)
            {
                // Covers a flyout closed while it was still waiting for the first session.
                App.SecEvents.Initialize -= this.RegisterWhenInitialized;
            }
            Logging.Instance.FlushClickStream();
            this.flyoutWindow.Close -= new WindowObject.CloseWindow(ClosePopUp);
            // secContent is still null when the flyout closes before InitializeContent has run.
            if (this.secContent != null)
            {
                WindowEvents.Instance.MouseWheel -= new WindowEvents.MouseWheelHandler(this.secContent.MouseWheelEventHandler);
            }
            WindowEvents.Instance.WindowDeactivated -= this.deactivatedHandler;
            FlyoutMgr.CloseOpenedFlyout();

        }

        private void UpdateFooterAndHeader()
        {
            double curStatus = 0;
            double TotalNumSatisfiedFeatures = 0;
            // Starting at Safe means the result is never lower than Safe in enum order. Ignored
            // features still count toward the bar, but they cannot raise maxStatus.
            SecurityStatus maxStatus = SecurityStatus.Safe;
            foreach (SecurityFeature feature in App.SecEvents.Features)
            {
                if (feature.SatisfyDependencies())
                {
                    TotalNumSatisfiedFeatures++;
                    if (feature.Status == SecurityStatus.Safe)
                    {
                       curStatus++;
                    }
                    if (maxStatus < feature.Status && !feature.Ignored)
                    {
                        maxStatus = feature.Status;
                    }
                }
            }

           // The status name is used directly as a visual state name here and as a string-key
           // suffix below, e.g. "ProgressLabel" followed by the status name.
           VisualStateManager.GoToState(this.footer.progresBar, maxStatus.ToString(), false);
            this.icon.ChangeVisualState(maxStatus);
            this.footer.txtProgressLabel.Text = AppStrings.Instance["ProgressLabel" + maxStatus.ToString()];
            // Only satisfied features count toward the bar, and only Safe ones fill it. For
            // example, 4 satisfied features with 3 Safe give 3 / 4 = 0.75. With no satisfied
            // feature the bar is empty.
            this.footer.progresBar.progressBar.Value = (TotalNumSatisfiedFeatures > 0) ? curStatus / TotalNumSatisfiedFeatures : 0;
            // Screen readers hear the title text followed by the progress label as one name.
            AutomationProperties.SetName(this.flyoutContent.TitleContainerControl.TitleButton, this.flyoutContent.TitleContainerControl.Title.Text + this.footer.txtProgressLabel.Text);

        }


        private void TitleContainerControl_TitleClick(TitleContainer sender)
        {
            App.Navigate(sender.TitleLink.AbsoluteUri);
        }

        private void IconClick(object sender, MouseButtonEventArgs e)
        {
            App.Navigate(SecurityCenterConfig.Instance[SecConfig.SettingsUrl]);
        }

        /// <summary>
        /// Removed first so each item is placed only once. The item goes before the first child it
        /// compares less than or equal to; e.g. with children A, B, C and item &lt;= B but &gt; A,
        /// it is inserted at 1, and with no such child it is appended. Children that are not
        /// SecurityCenterContentItem are skipped.
        /// </summary>
        private void AddContentSorted(SecurityCenterContentItem item)
        {
            item.Initialized -= new Action<SecurityCenterContentItem>(this.AddContentSorted);

            
            int i = 0;
            for (; i < this.secContent.Children.Count; i++)
            {
                SecurityCenterContentItem curItem = this.secContent.Children[i] as SecurityCenterContentItem;

                if (curItem != null && item.CompareTo(curItem) <= 0)
                {
                    break;
                }
            }
            // Only an item that is first at the time it is inserted gets the focus handler.
            if (i == 0)
            {
                item.Loaded += new RoutedEventHandler(this.Item_Loaded);
            }
            this.secContent.Children.Insert(i, item);
        }

        private void Item_Loaded(object sender, RoutedEventArgs e)
        {
            SecurityCenterContentItem item = sender as SecurityCenterContentItem;
            // Focus goes to the accordion toggle of the first item once it is loaded.
            if(item != null && item.vertAcord.AccordianToggleButton != null)
            item.vertAcord.AccordianToggleButton.Focus();
        }
    }
}
