using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Button which allows the user to add a new stock
    /// </summary>
    public partial class FlyoutControlStocksAddItem : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FlyoutControlStocksAddItem()
        {
            this.InitializeComponent();
        }

        #region Overrides
        /// <summary>
        /// When overridden in a derived class, is implemented to create UI Automation peers for this type.
        /// </summary>
        /// <returns>A UI Automation peer for this type.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Accessibility clients see the add button through this dedicated peer rather than the
            // default UserControl peer.
            return new FlyoutControlStocksAddItemAutomationPeer(this);
        }
        #endregion
    }
}
