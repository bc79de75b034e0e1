namespace Microsoft.Msn.Msntb
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Class that encapsulates the accessibility support for the particular
    /// mail list box item.
    /// </summary>
    internal class MailListItemAutomationPeer : ListBoxItemAutomationPeer
    {
        /// <summary>
        /// Mail list box item.
        /// </summary>
        private MailListItem mailListItemPeer;

        /// <summary>
        /// Initializes a new instance of the MailListItemAutomationPeer class.
        /// </summary>
        /// <param name="owner">Mail list box item.</param>
        public MailListItemAutomationPeer(MailListItem owner)
            : base(owner)
        {
            // Kept with its concrete type so GetNameCore reads AutomationName without a cast.
            this.mailListItemPeer = owner;
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>MailListItem_ControlName</returns>
        protected override string GetClassNameCore()
        {
            return "MailListItem";
        }

        /// <summary>
        /// Method that gets the automation name for the particular listboxitem inside
        /// the flyout of thumbnails.
        /// </summary>
        /// <returns>AccessibilityTextString</returns>
        protected override string GetNameCore()
        {
            // Read each time the name is requested, so later changes to AutomationName are
            // reported.
            return this.mailListItemPeer.AutomationName;
        }
    }
}
