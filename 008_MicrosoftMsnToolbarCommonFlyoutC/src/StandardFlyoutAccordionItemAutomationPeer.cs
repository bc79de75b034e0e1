using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Automation peer class for the standard flyout accordion item.
    /// </summary>
    internal class StandardFlyoutAccordionItemAutomationPeer : FrameworkElementAutomationPeer
    {
        #region Fields
        /// <summary>
        /// The owner is kept so the peer can report the item's title.
        /// </summary>
        StandardFlyoutAccordionItem peerOwnerAccItem;
        #endregion

        #region Constructors
        public StandardFlyoutAccordionItemAutomationPeer(StandardFlyoutAccordionItem owner)
            : base(owner)
        {
            peerOwnerAccItem = owner;
        }
        #endregion

        #region Automation peer methods
        /// <summary>
        /// Returns the type of the class.
        /// </summary>
        /// <returns></returns>
        protected override string GetClassNameCore()
        {
            return "StandardFlyoutAccordionItem";
        }

        /// <summary>
        /// Returns the name of the control - the Accordion Item's title.
        /// </summary>
        /// <returns></returns>
        protected override string GetNameCore()
        {
            // Assistive tools announce the item by its title text.
            return peerOwnerAccItem.Title;
        }

        /// <summary>
        /// Returns the control type of this control - ListItem.
        /// </summary>
        /// <returns>ListItem control type.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as a list item, matching the item's place in a list of entries.
            return AutomationControlType.ListItem;
        }

        /// <summary>
        /// Keyboard focusable
        /// </summary>
        /// <returns></returns>
        protected override bool IsKeyboardFocusableCore()
        {
            return true;
        }

        /// <summary>
        /// IsOffScreenCore for AccordionItem
        /// </summary>
        /// <returns>True if the control is offscreen, false if not.</returns>
        protected override bool IsOffscreenCore()
        {
            // Only a ScrollViewer parent is checked. With any other parent, or with none, the item
            // is reported offscreen.
            bool visibleInScrollViewer = false;
            Rect boundingRect = this.GetBoundingRectangle();
            ScrollViewerAutomationPeer scrollPeer = this.GetParent() as ScrollViewerAutomationPeer;
            if (scrollPeer != null)
            {
                // If this item is completely contained inside of the scrollpeer, then it is on screen.
                Rect scrollviewerRect = scrollPeer.GetBoundingRectangle();
                // Full containment is required, so a partly visible item counts as offscreen.
                // Example: a viewer spanning Y 0–200 and an item spanning 180–220 gives offscreen.
                if (scrollviewerRect.Left <= boundingRect.Left &&
                    scrollviewerRect.Right >= boundingRect.Right &&
                    scrollviewerRect.Top <= boundingRect.Top &&
                    scrollviewerRect.Bottom >= boundingRect.Bottom)
                {
                    visibleInScrollViewer = true;
                }
            }

            return !visibleInScrollViewer;
        }
        #endregion
    }
}
