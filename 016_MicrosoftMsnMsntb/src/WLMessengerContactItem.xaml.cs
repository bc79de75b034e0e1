using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Microsoft.Msn.WLManagedExtension;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Interaction logic for WLMessengerContactItem
    /// </summary>
    [System.CLSCompliantAttribute(false)]
    public partial class WLMessengerContactItem : UserControl
    {
        /// <summary>
        /// set up control
        /// </summary>
        public WLMessengerContactItem()
        {
            // Loads the status shapes, user name and the Online, Away, Busy and Offline states.
            this.InitializeComponent();
        }

        /// <summary>
        /// This method returns the automation peer for this item
        /// </summary>
        /// <returns>Automation peer</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This method cannot be static as it overrides the base class method")]
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Each contact is exposed to automation through WLMessengerContactItemAutomationPeer
            // instead of the default UserControl peer.
            return new WLMessengerContactItemAutomationPeer(this);
        }
    }
}
