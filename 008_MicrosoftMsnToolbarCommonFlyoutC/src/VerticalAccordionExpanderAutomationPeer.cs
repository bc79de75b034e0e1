using System.Windows;
using System.Windows.Automation.Peers;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Exposes <see cref="VerticalAccordianExpander"/> types to UI Automation.
    /// </summary>
    public class VerticalAccordionExpanderAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VerticalAccordionExpanderAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="VerticalAccordianExpander"/> to associate with this
        /// automation object.</param>
        public VerticalAccordionExpanderAutomationPeer(VerticalAccordianExpander owner)
            : base(owner)
        {
        }
    }
}
