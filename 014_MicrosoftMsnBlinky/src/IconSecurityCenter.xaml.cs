/*
 * Icon control that shows a security status by switching among visual states defined in its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Blinky
{
    public partial class IconSecurityCenter : UserControl
    {
        public IconSecurityCenter()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Maps each SecurityStatus value to the visual state of the same name and jumps to it
        /// without transition animation. Any other value leaves the current state unchanged. For
        /// example, Phishing moves the icon to the Phishing state, while a value outside the five
        /// cases does nothing.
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
                case SecurityStatus.Initialize:
                    state = this.Initialize;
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
    }
}
