/*
 * Implements the toolbar's security button. It starts in the Scanning state and becomes clickable
 * only when the scanning animation completes; from then on it shows CurrentState. It registers
 * itself as a scriptable remote object subscribed to the same node type and namespace that
 * SecurityFeature broadcasts ignore changes on, so a broadcast ignore change refreshes every
 * feature and the button. A click records engagement and opens the flyout, and on first load the
 * security events are registered.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Browser;
using System.Security.Cryptography;

using Microsoft.Toolbar.Blinky.Config;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.PlatformExtension;


namespace Microsoft.Msn.Blinky
{
    public class ToolbarSecurityCenterButton : SecurityCenterButton
    {
       private ManagedRemoteObject mro = new ManagedRemoteObject();
       /// <summary>
       /// True until the scan storyboard completes; it blocks UpdateButtonDisplay and tells Dispose
       /// whether the Completed handler is still attached.
       /// </summary>
       private bool scanning = true;
       private new const string FeatureEngagePath = "FeatureEngagement";
       #region Form   
        public ToolbarSecurityCenterButton() 
        {            
            SetButtonState(SecurityStatus.Scanning);

            AutomationProperties.SetName(this.button, AppStrings.Instance["FlyoutTitle"]);
            this.button.MouseEnter += new MouseEventHandler(ButtonMouseEnter);
            this.button.MouseLeave += new MouseEventHandler(ButtonMouseLeave);
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.icon.Scanning.Storyboard.Completed += new EventHandler(this.ScanningFinish);
            // A fresh GUID gives each button instance its own registration name.
            this.mro.Register(this, "BlinkyListener", System.Guid.NewGuid().ToString());
            // Same node type and namespace that SecurityFeature.RaiseIgnoreUpdatedEvent broadcasts
            // on.
            PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Subscribe(
                this.mro, 
                "OnIgnoreChanged", 
                "BlinkyNodeType", 
                "BlinkyNameSpace", 
                0);
            // Discovered is reported on each construction until ButtonClick stores the Engaged
            // flag as true.
            bool? isFeatureEngagedLoggedOnce = App.Storage.GetBooleanValue(ToolbarSecurityCenterButton.FeatureEngagePath, EngagementLevel.Engaged.ToString(), true);
            if (!isFeatureEngagedLoggedOnce.HasValue || !isFeatureEngagedLoggedOnce.Value)
            {
                Logging.ReportEngagementLevel(EngagementLevel.Discovered);
            }            
        }
        
        #endregion
        [ScriptableMember()]
        public void OnIgnoreChanged(string data)
        {
            foreach (SecurityFeature feature in App.SecEvents.Features)
            {
                // Marking features dirty makes their next Ignored read go back to storage.
                feature.IgnoreUpdated();
            }
            this.SetButtonState(ToolbarSecurityCenterButton.CurrentState);
            SecurityCenterEvents.UpdateDailyLoggingStatus();
        }

        #region Updates
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.button.MouseEnter -= new MouseEventHandler(ButtonMouseEnter);
                    this.button.MouseLeave -= new MouseEventHandler(ButtonMouseLeave);
					this.button.Click -= new RoutedEventHandler(this.ButtonClick);
                    this.Loaded  -= new RoutedEventHandler(this.OnLoaded);
                    // ScanningFinish already detached this handler once scanning ended.
                    if (this.scanning)
                    {
                        this.icon.Scanning.Storyboard.Completed -= new EventHandler(this.ScanningFinish);
                    }
                    if (this.mro != null)
                    {
                        // The remote object is unsubscribed before it is disposed, and nulling it
                        // prevents a second release.
                        PlatformApplicationBase.NativeHost.EventRegistrar.UnsubscribeAll(this.mro);
                        this.mro.Dispose();
                        this.mro = null;
                    }
                }
            }
            finally
            {
                // In finally so the base disposal runs even if the unsubscribing above throws.
                base.Dispose(disposing);
            }
        }
        
		
        protected override void UpdateButtonDisplay()
        {
           SecurityStatus buttonStatus = ToolbarSecurityCenterButton.CurrentState;
            // While scanning, the scanning state set in the constructor stays on screen.
            if(!scanning)
            {
				SetButtonState(buttonStatus);
			}
        }
        
        private void ScanningFinish(object sender, EventArgs e)
        {
            this.icon.Scanning.Storyboard.Completed -= new EventHandler(this.ScanningFinish);
            this.scanning = false;
            // Clicks are attached only here, so the flyout cannot open during the scan.
            this.button.Click += new RoutedEventHandler(this.ButtonClick);
            SetButtonState(SecurityStatus.ScanComplete);
            // scanning is now false, so this replaces ScanComplete with CurrentState.
            UpdateButtonDisplay();
        }
        #endregion Updates

        #region Events

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            Logging.ReportEngagementLevel(EngagementLevel.Engaged);
            App.Storage.SetBooleanValue(ToolbarSecurityCenterButton.FeatureEngagePath, EngagementLevel.Engaged.ToString(), true, true);

            // Aligns the 580-wide flyout with the right edge of the root visual; e.g. a width of
            // 1280 gives x = 700.
            int x = (int)(((Application)PlatformApplicationBase.Current).RootVisual.RenderSize.Width - 580);
            int y = 36;
            Tracing.Instance.LogTrace("TraceInfo", "SecurityCenterButton.xaml.cs", "ButtonClick");

            Dictionary<string, string> keyPairs = new Dictionary<string,string>();
            keyPairs["CurrentButtonState"] = CurrentState.ToString();

            App.FlyoutMgr.OpenFlyout("Blinky", keyPairs, new Rect(x, y, 580, 290));

        }

        

        private void ButtonMouseEnter(object sender, MouseEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", "SecurityCenterButton.xaml.cs", "ButtonMouseEnter Enter");
          
            WindowEvents.SetToolTipText(this.Tooltip);
        }

        private void ButtonMouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
            Tracing.Instance.LogTrace("TraceInfo", "SecurityCenterButton.xaml.cs", "ButtonMouseLeave Exit");
        }
                
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detached so the reload and registration below run only on the first load.
            this.Loaded -= new RoutedEventHandler(this.OnLoaded);
            if (App.SecEvents != null)
            {
                // Session state is saved and reloaded only when a session is active and the
                // control is not yet Initialized.
                if (PlatformApplicationBase.StateManager.ActiveSession != null
                      && !this.Initialized)
                {
                    App.SecEvents.StateManager_SaveState(PlatformApplicationBase.StateManager.ActiveSession, StateManager.SaveHint.SaveOnApplicationTermination);
                    App.SecEvents.StateManager_LoadState(PlatformApplicationBase.StateManager.ActiveSession, StateManager.LoadHint.DeleteEntry);
                }
                App.SecEvents.RegisterForEvents();
                this.UpdateButtonDisplay();
            }
        }
        #endregion
    }
}
