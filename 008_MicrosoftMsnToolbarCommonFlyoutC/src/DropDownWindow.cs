using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Microsoft.Msn.Toolbar.Common;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// This control represents a drop-down menu window which is used by the xml control system for toolbar services.
    /// </summary>
    [CLSCompliant(false)]
    public partial class DropDownWindow : UserControl, IDisposable
    {
        #region Events

        /// <summary>
        /// An event to inform the parent a request to close this window has been recieved.
        /// </summary>
        public event Action CloseWindow;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value that is the content of the DropDownWindow.
        /// </summary>
        public ContentControl WindowContent
        {
            get
            {
                return this.windowObject.windowContent;
            }

            set
            {
                this.windowObject.windowContent = value;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownWindow"/> class.
        /// </summary>
        public DropDownWindow()
        {
            this.InitializeComponent();
            // The built-in close button is hidden, so this window closes only when the inner
            // window raises Close, which is forwarded as CloseWindow.
            this.windowObject.windowButtonClose.Visibility = System.Windows.Visibility.Collapsed;
            // The handler holds a reference to this control until Dispose removes it, so owners
            // should call Dispose when done with the window.
            this.windowObject.Close += new WindowObject.CloseWindow(this.WindowObject_Close);
        }

        #region Public Methods

        /// <summary>
        /// Releases resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            // A new delegate for the same target and method matches the one added in the
            // constructor, so it is removed.
            this.windowObject.Close -= new WindowObject.CloseWindow(this.WindowObject_Close);
        }

        #endregion

        /// <summary>
        /// Returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to
        /// associate with the <see cref="T:DropDownWindow"/>.
        /// </summary>
        /// <returns>The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new DropDownWindowAutomationPeer(this);
        }

        /// <summary>
        /// Handles the Close event of the windowObject.
        /// </summary>
        private void WindowObject_Close()
        {
            // Raised only when a listener is attached; with none, the close request has no effect.
            if (this.CloseWindow != null)
            {
                this.CloseWindow();
            }
        }
    }
}
