namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Represents a navigation window -- in addition to center window or expansion window.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class WindowObject : UserControl
    {
        /// <summary>
        ///  Represents a close window delegation.
        /// </summary>
        public delegate void CloseWindow();

        /// <summary>
        ///  Defines a close window event.
        /// </summary>
        private CloseWindow closeWindowEvent;

        /// <summary>
        /// Initializes a new instance of the WindowObject class.
        /// </summary>
        public WindowObject()
        {
            this.InitializeComponent();
            // Escape goes through the same path as the close button. It works only while focus is
            // inside this control.
            this.KeyDown += new KeyEventHandler(this.WindowObject_KeyDown);
        }

        /// <summary>
        /// Defines a close window event.
        /// </summary>
        public event CloseWindow Close
        {
            add
            {
                this.closeWindowEvent += value;
            }

            remove
            {
                this.closeWindowEvent -= value;
            }
        }

        /// <summary>
        /// Gets the loadingAnimation.
        /// </summary>
        /// <value>
        /// The LoadingAnimation.
        /// </value>
        public LoadingAnimation LoadingAnimation
        {
            get
            {
                return this.loadingAnimation;
            }
        }

        /// <summary>
        /// Gets or sets the windowContent.
        /// </summary>
        /// <value>
        /// The WindowContent.
        /// </value>
        public ContentControl WindowContent
        {
            get
            {
                return this.windowContent;
            }

            set
            {
                // The setter replaces only the field reference; the element already in the visual
                // tree is unchanged.
                this.windowContent = value;
            }
        }

        /// <summary>
        /// Gets the close button control.
        /// </summary>
        /// <value>
        /// The close button control.
        /// </value>
        public Button CloseButton
        {
            get
            {
                // CloseButton and WindowButtonClose return the same button.
                return this.windowButtonClose;
            }
        }

        public Button WindowButtonClose
        {
            get
            {
                return windowButtonClose;
            }
        }

        /// <summary>
        /// Overrides System.Windows.Controls.Control.OnCreateAutomationPeer().
        /// Creates a publicly exposed automation class.
        /// </summary>
        /// <returns> Public exposed automation class.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new WindowObjectAutomationPeer(this);
        }

        /// <summary>
        /// Called when the close button is clicked.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event.</param>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Without subscribers, a click or Escape does nothing.
            if (this.closeWindowEvent != null)
            {
                this.closeWindowEvent();
            }
        }

        /// <summary>
        /// Called when escape key is pressed for WindowObject itself.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event.</param>
        private void WindowObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Null event args are passed, which CloseButtonClick never reads.
                this.CloseButtonClick(sender, null);
            }
        }
    }
}
