namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Represents public exposed VerticalTabItem automation class.
    /// </summary>
    public class VerticalTabsItemAutomationPeer : ListBoxItemAutomationPeer
    {
        /// <summary>
        /// Defines the owning tab item.
        /// </summary>
        private VerticalTabsItem verticalTabsItemPeer;

        /// <summary>
        /// Initializes a new instance of the VerticalTabsItemAutomationPeer class.
        /// </summary>
        /// <param name="owner">The owner of it.</param>
        internal VerticalTabsItemAutomationPeer(VerticalTabsItem owner)
            : base(owner)
        {
            // The typed owner is kept so GetNameCore can read AutomationName without casting
            // Owner.
            this.verticalTabsItemPeer = owner;
        }

        /// <summary>
        /// Public exposes VerticalTabItem class name.
        /// </summary>
        /// <returns>class name.</returns>
        protected override string GetClassNameCore()
        {
            return "VerticalTabsItem";
        }

        /// <summary>
        /// Public exposes VerticalTabItem automation name.
        /// </summary>
        /// <returns>automation name.</returns>
        protected override string GetNameCore()
        {
            // The name comes from AutomationName, not Title, so a screen reader announces what the
            // caller set there, which can differ from the visible text.
            return this.verticalTabsItemPeer.AutomationName;
        }
    }
}
