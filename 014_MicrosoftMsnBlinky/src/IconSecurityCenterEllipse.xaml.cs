/*
 * Ellipse form of the status icon: it switches among its markup's visual states by security
 * status, and it also has a separate Ignore state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Blinky
{
    public partial class IconSecurityCenterEllipse : UserControl
    {
        public IconSecurityCenterEllipse()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Same mapping as the plain icon, except there is no Initialize case: Initialize falls to
        /// the default and leaves the current state unchanged. States change without transition
        /// animation.
        /// </summary>
        internal void ChangeVisualState(SecurityStatus status)
        {
            VisualState state;
            switch (status)
            {
                case SecurityStatus.AtRisk:
                    state = this.AtRisk;
                    break;
                case SecurityStatus.Phishing:
                    state = this.Phishing;
                    break;
                case SecurityStatus.Safe:
                    state = this.Safe;
                    break;
                case SecurityStatus.Unknown:
                    state = this.Unknown;
                    break;
                default:
                    state = null;
                    break;
            }

            if (state != null)
            {
                VisualStateManager.GoToState(this, state.Name, false);
            }
        }

        /// <summary>
        /// Goes straight to the Ignore state, which no SecurityStatus value maps to.
        /// </summary>
        internal void ChangeToIgnoreState()
        {
            VisualStateManager.GoToState(this, this.Ignore.Name, false);
        }
    }
}
