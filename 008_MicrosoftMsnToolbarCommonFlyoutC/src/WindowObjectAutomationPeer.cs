namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Represents public exposed WindowObject automation class.
    /// </summary>
    public class WindowObjectAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the WindowObjectAutomationPeer class.
        /// </summary>
        /// <param name="owner">The owner of it.</param>
        internal WindowObjectAutomationPeer(WindowObject owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Public exposes WindowObject class name.
        /// </summary>
        /// <returns>Class name.</returns>
        protected override string GetClassNameCore()
        {
            // This fixed class name is reported to UI Automation clients and does not depend on
            // the .NET type name.
            return "WindowObject";
        }

        /// <summary>
        /// Public exposes WindowObject automation Id.
        /// </summary>
        /// <returns>The automation ID.</returns>
        protected override string GetAutomationIdCore()
        {
            // This automation ID is fixed and shared by every instance. Its suffix tells it apart
            // from WindowExpansion's "ExpandableWindow-WindowExpansion".
            return "ExpandableWindow-Window";
        }
    }
}
