using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Microsoft.Msn.Toolbar.Common;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// The root of the flyout XML control.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class SmallVerticalTabFlyout : UserControl, IMouseWheelHandler
    {
        #region IMouseWheelHandler

        /// <summary>
        /// Handles a mouse wheel event.
        /// </summary>
        /// <param name="delta">The mouse wheel scrolling delta.</param>
        public void HandleMouseWheelEvent(double delta)
        {
            // The wheel delta goes first to the content, if it handles wheel events, and each
            // receiver decides whether to scroll.
            IMouseWheelHandler mwh = this.contentControl.Content as IMouseWheelHandler;
            if (mwh != null)
            {
                mwh.HandleMouseWheelEvent(delta);
            }

            // The tabs receive every delta, also when the content already scrolled with it.
            this.verticalTabs.HandleMouseWheelEvent(delta);
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SmallVerticalTabFlyout"/> class.
        /// </summary>
        public SmallVerticalTabFlyout()
        {
            InitializeComponent();
        }

        #region Public Properties

        /// <summary>
        /// Gets a value which represents the title bar container used by this flyout.
        /// </summary>
        public TitleContainer TitleContainerControl
        {
            get
            {
                return this.titleContainer;
            }
        }

        /// <summary>
        /// Gets a value which represents the vertical tab list box container used by this flyout.
        /// </summary>
        public ListBox VerticalTabsListBox
        {
            get
            {
                return this.verticalTabs.VerticalTabsListBox;
            }
        }

        /// <summary>
        /// Gets the flyout content control.
        /// </summary>
        public ContentControl FlyoutContentControl
        {
            get
            {
                return this.contentControl;
            }
        }

        /// <summary>
        /// Gets the options container content control.
        /// </summary>
        public ContentControl OptionsContainerContentControl
        {
            get
            {
                return this.optionsContainer;
            }
        }
        #endregion

        /// <summary>
        /// Returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to
        /// associate with the <see cref="T:SmallVerticalTabFlyout"/>.
        /// </summary>
        /// <returns>The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SmallVerticalTabFlyoutAutomationPeer(this);
        }
    }
}
