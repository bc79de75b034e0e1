using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Automation peer for the standard flyout photo content.
    /// </summary>
    public class StandardFlyoutPhotoContentAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Internal, so peers are created only through OnCreateAutomationPeer.
        /// </summary>
        internal StandardFlyoutPhotoContentAutomationPeer(StandardFlyoutPhotoContent owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Return the flyout menu's content type for automation - "StandardFlyoutPhotoContent".
        /// </summary>
        /// <returns>StandardFlyoutPhotoContent</returns>
        protected override string GetClassNameCore()
        {
            // This is a fixed string, so renaming the class does not change what automation
            // reports.
            return "StandardFlyoutPhotoContent";
        }

        /// <summary>
        /// Returns the flyout menu's AutomationID name - "Flyout-PhotoContent".
        /// </summary>
        /// <returns>Flyout-PhotoContent</returns>
        protected override string GetAutomationIdCore()
        {
            // Every instance reports this same automation ID.
            return "Flyout-PhotoContent";
        }
    }
}
