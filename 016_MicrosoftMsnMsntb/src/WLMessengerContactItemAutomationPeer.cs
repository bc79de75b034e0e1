namespace Microsoft.Msn.Msntb
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Class that encapsulates the accessibility support for the particular
    /// WLMessenger hoststrip item.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Required for accessibility support.")]
    internal class WLMessengerContactItemAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the WLMessengerContactItemAutomationPeer class.
        /// </summary>
        /// <param name="owner">WLMessenger hoststrip item.</param>
        public WLMessengerContactItemAutomationPeer(WLMessengerContactItem owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>WLMessengerContactItem_ControlName</returns>
        protected override string GetClassNameCore()
        {
            // Fixed class name, matching the owner type's name.
            return "WLMessengerContactItem";
        }

        /// <summary>
        /// Method that gets the automation name for the particular hoststrip item.
        /// </summary>
        /// <returns>AccessibilityTextString</returns>
        protected override string GetNameCore()
        {
            // The cast cannot fail, because the constructor accepts only a WLMessengerContactItem
            // as owner. The name is whatever userName currently shows.
            WLMessengerContactItem item = (WLMessengerContactItem)this.Owner;
            return item.userName.Text;
        }
    }
}
