namespace Microsoft.Msn.Msntb
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Class that encapsulates the accessibility support for the particular
    /// ButtonCustomization image List box item.
    /// </summary>
    internal class ButtonCustomizationListboxItemAutomationPeer : ListBoxItemAutomationPeer
    {
        /// <summary>
        /// ButtonCustomization list box item.
        /// </summary>
        private SettingsFlyoutButtonCustomizationListBoxItem buttonCustomizationListboxItemPeer;

        /// <summary>
        /// Initializes a new instance of the ButtonCustomizationListboxItemAutomationPeer class.
        /// </summary>
        /// <param name="owner">ButtonCustomization list box item.</param>
        public ButtonCustomizationListboxItemAutomationPeer(SettingsFlyoutButtonCustomizationListBoxItem owner)
            : base(owner)
        {
            // Kept with its concrete type so GetNameCore reads AutomationName without a cast.
            this.buttonCustomizationListboxItemPeer = owner;
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>ButtonCustomizationListBoxItem_ControlName</returns>
        protected override string GetClassNameCore()
        {
            // A fixed class name is reported to automation clients, regardless of the runtime
            // type.
            return "SettingsFlyoutButtonCustomizationListBoxItem";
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
            return this.buttonCustomizationListboxItemPeer.AutomationName;
        }
    }
}
