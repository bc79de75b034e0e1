using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Microsoft.Msn.Toolbar.Common;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Exposes <see cref="DropDownWindow"/> types to UI Automation.
    /// </summary>
    public class DropDownWindowAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Internal, so instances come only from DropDownWindow.OnCreateAutomationPeer.
        /// </summary>
        internal DropDownWindowAutomationPeer(DropDownWindow owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the name of the class that this object is associated with.
        /// </summary>
        /// <returns>The name of the class that this object is associated with.</returns>
        protected override string GetClassNameCore()
        {
            // UI Automation clients see this fixed class name.
            return "DropDownWindow";
        }
    }
}
