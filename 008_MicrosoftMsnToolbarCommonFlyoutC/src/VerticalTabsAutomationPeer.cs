namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Represents public exposed VerticalTab automation class.
    /// </summary>
    public class VerticalTabsAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the VerticalTabsAutomationPeer class.
        /// </summary>
        /// <param name="owner">The owner of it.</param>
        internal VerticalTabsAutomationPeer(VerticalTabs owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Public exposes VerticalTabs class name.
        /// </summary>
        /// <returns>class name.</returns>
        protected override string GetClassNameCore()
        {
            // This fixed class name is reported to UI Automation clients and does not depend on
            // the .NET type name.
            return "VerticalTabs";
        }
    }
}
