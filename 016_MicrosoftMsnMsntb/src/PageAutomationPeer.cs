namespace Microsoft.Msn.Msntb
{
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Automation peer class for the page.
    /// </summary>
    public class PageAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the PageAutomationPeer class.
        /// </summary>
        /// <param name="owner">Page object that owns this instance.</param>
        public PageAutomationPeer(Page owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets programmatic name of the class of the image.
        /// </summary>
        /// <returns>Page</returns>
        protected override string GetClassNameCore()
        {
            // The class name and the automation id are both the literal "Page".
            return "Page";
        }

        /// <summary>
        /// Method that gets the automation id for the Page.
        /// </summary>
        /// <returns>Page_AutomationName</returns>
        protected override string GetAutomationIdCore()
        {
            // A constant id, the same for every Page instance.
            return "Page";
        }
    }
}
