/*
 * Shows the combined security state of the tracked features on a toolbar button. The constructor
 * subscribes to the shared events object's Initialize event. When that event fires, the control
 * attaches to the StatusChange event of each feature present at that moment and then unsubscribes
 * from Initialize. From then on, every status change recomputes CurrentState and pushes it into
 * the icon's visual state, the tooltip text and the button's automation properties. Dispose
 * detaches from the features and from Initialize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Toolbar.Blinky.Config;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Blinky
{
    /// <summary>
    /// Interaction logic for SecurityCenterButton.xaml
    /// </summary>
    public partial class SecurityCenterButton : UserControl, IDisposable
    {
        private string tooltip = string.Empty;
        private bool disposed;

        internal SecurityCenterButton()
        {
            InitializeComponent();
            App.SecEvents.Initialize += OnInitialize;
        }


        /// <summary>
        /// Takes the highest SecurityStatus by enum order among features that are not ignored and
        /// whose dependencies are satisfied, starting from Safe. If there are no such features, or
        /// none orders above Safe, the result is Safe.
        /// </summary>
        internal static SecurityStatus CurrentState 
        {
            get
            {
                SecurityStatus state = SecurityStatus.Safe;
                foreach (SecurityFeature feature in App.SecEvents.Features)
                {
                    if (!feature.Ignored && feature.SatisfyDependencies())
                    {
                        if (feature.Status > state)
                        {
                            state = feature.Status;
                        }
                    }
                }

                return state;
            }
        }


        protected bool Initialized { get; set; }

        protected string Tooltip
        {
            get { return this.tooltip; }
            set { this.tooltip = value; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its body once, guarded by disposed. Feature handlers are removed only when called
        /// through Dispose(), while the Initialize handler is removed in both cases. Removing it
        /// when it was already removed by OnInitialize does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    foreach (SecurityFeature Feature in App.SecEvents.Features)
                    {
                        Feature.StatusChange -= this.OnFeatureStatusChange;
                    }
                }

                App.SecEvents.Initialize -= OnInitialize;
                this.disposed = true;
            }
        }

        #endregion

        protected virtual void UpdateButtonDisplay()
        {
            SecurityStatus newstate = CurrentState;
            SetButtonState(newstate);
        }

        /// <summary>
        /// The enum member's name is used both as the icon's visual state name and as the button's
        /// automation item status. The icon changes only if the XAML defines a state with exactly
        /// that name.
        /// </summary>
        protected void SetButtonState(SecurityStatus newState)
        {
            this.tooltip = GetToolTip(newState);
            VisualStateManager.GoToState(this.icon, newState.ToString(),true);
            AutomationProperties.SetItemStatus(this.button, newState.ToString());
        }

        /// <summary>
        /// Also writes the chosen text to the button's automation help text as a side effect. The
        /// three Processing values share the scanning text, and any unlisted status leaves the text
        /// empty.
        /// </summary>
        private string GetToolTip(SecurityStatus buttonState)
        {
            string toolTip = string.Empty;
            switch (buttonState)
            {
                case SecurityStatus.Warning: toolTip = AppStrings.SecurityTooltipRed; break;
                case SecurityStatus.Unsafe: toolTip = AppStrings.SecurityTooltipPhishing; break;
                case SecurityStatus.Safe: toolTip = AppStrings.SecurityTooltipGreen; break;
                case SecurityStatus.Unknown: toolTip = AppStrings.SecurityTooltipUnknown; break;
                case SecurityStatus.Processing:
                case SecurityStatus.ProcessingPhishFilter:
                case SecurityStatus.ProcessingPopupBlocker: toolTip = AppStrings.SecurityTooltipScanning; break;
            }
            
            AutomationProperties.SetHelpText(this.button, toolTip);
            return toolTip;
        }

        private void OnInitialize()
        {
            this.Initialized = true;
            foreach (SecurityFeature Feature in App.SecEvents.Features)
            {
                Feature.StatusChange += this.OnFeatureStatusChange;
            }

            // LoadState raises Initialize on every load. Unsubscribing here keeps later loads from
            // attaching the feature handlers again, which would run UpdateButtonDisplay several
            // times per change.
            App.SecEvents.Initialize -= OnInitialize;
        }

        private void OnFeatureStatusChange(SecurityFeature send, SecurityStatus status)
        {
            // The sender and new status are ignored. The display is recomputed from all features,
            // so an improvement in one feature cannot hide a worse state in another.
            this.UpdateButtonDisplay();
        }
    }
}
