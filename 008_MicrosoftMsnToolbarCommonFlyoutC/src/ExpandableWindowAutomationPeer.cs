using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Microsoft.Msn.Toolbar.Common;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Exposes <see cref="ExpandableWindow"/> types to UI Automation.
    /// </summary>
    public class ExpandableWindowAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Internal, so instances come only from ExpandableWindow.OnCreateAutomationPeer.
        /// </summary>
        internal ExpandableWindowAutomationPeer(ExpandableWindow owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the class that this object is associated with.
        /// </summary>
        /// <returns>The name of the class that this object is associated with.</returns>
        protected override string GetClassNameCore()
        {
            return "ExpandableWindow";
        }

        /// <summary>
        /// Gets the UI Automation control ID of the object that this object is associated with.
        /// </summary>
        /// <returns>The UI Automation control ID of the object that this object is associated
        /// with.</returns>
        protected override string GetAutomationIdCore()
        {
            // Fixed value, so every ExpandableWindow reports the same automation ID; it can be
            // found by this ID, but two instances cannot be told apart by it.
            return "ExpandableWindow";
        }
    }
}
