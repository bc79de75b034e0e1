namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Represents public exposed WindowExpansion automation class.
    /// </summary>
    public class WindowExpansionAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the WindowExpansionAutomationPeer class.
        /// </summary>
        /// <param name="owner">The owner of it.</param>
        internal WindowExpansionAutomationPeer(WindowExpansion owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Public exposes WindowExpansion class name.
        /// </summary>
        /// <returns>Class name.</returns>
        protected override string GetClassNameCore()
        {
            return "WindowExpansion";
        }

        /// <summary>
        /// Public exposes WindowExpansion automation Id.
        /// </summary>
        /// <returns>The automation ID.</returns>
        protected override string GetAutomationIdCore()
        {
            // This automation ID is fixed and the same for every instance. Its suffix tells it
            // apart from WindowObject's "ExpandableWindow-Window".
            return "ExpandableWindow-WindowExpansion";
        }
    }
}
