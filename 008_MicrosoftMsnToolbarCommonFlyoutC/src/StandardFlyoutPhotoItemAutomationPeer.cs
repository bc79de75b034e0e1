using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Automation peer for the standard flyout photo item.
    /// </summary>
    public class StandardFlyoutPhotoItemAutomationPeer : FrameworkElementAutomationPeer
    {
        #region Fields
        /// <summary>
        /// The owner is kept so the peer can report its title.
        /// </summary>
        StandardFlyoutPhotoItem peerOwnerPhotoItem;
        #endregion

        internal StandardFlyoutPhotoItemAutomationPeer(StandardFlyoutPhotoItem owner)
            : base(owner)
        {
            peerOwnerPhotoItem = owner;
        }

        /// <summary>
        /// Return the flyout menu's content type for automation - "StandardFlyoutPhotoItem".
        /// </summary>
        /// <returns>StandardFlyoutPhotoItem</returns>
        protected override string GetClassNameCore()
        {
            return "StandardFlyoutPhotoItem";
        }
        
        /// <summary>
        /// Returns the photo item's title.
        /// </summary>
        /// <returns></returns>
        protected override string GetNameCore()
        {
            // This is the collection title shown above the thumbnails, and it is empty when none
            // was set.
            return peerOwnerPhotoItem.Title;
        }

        /// <summary>
        /// Returns the flyout menu's AutomationID name - "Flyout-PhotoItem".
        /// </summary>
        /// <returns>Flyout-PhotoItem</returns>
        protected override string GetAutomationIdCore()
        {
            // Every photo item reports this same automation ID, so items cannot be told apart by
            // ID.
            return "Flyout-PhotoItem";
        }
    }
}
