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
    /// Class definition for WindowExpansion.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class WindowExpansion : UserControl
    {
        /// <summary>
        /// Represents a collapse method.
        /// </summary>
        internal delegate void CollapseExpansion();

        /// <summary>
        /// Defines a close window with expansion event.
        /// </summary>
        private Action closeWindowWithExpansion;

        /// <summary>
        /// Defines a collapse button event.
        /// </summary>
        private CollapseExpansion collapseButtonEvent;

        /// <summary>
        /// Initializes a new instance of the WindowExpansion class.
        /// </summary>
        public WindowExpansion()
        {
            this.InitializeComponent();
            // KeyDown reaches this control only while focus is inside it. Escape raises
            // CloseWindowWithExpansion.
            this.KeyDown += new KeyEventHandler(this.WindowExpansion_KeyDown);
            // The collapse button raises Collapse, which is separate from closing the window.
            this.collapseButton.Click += new RoutedEventHandler(this.CollapseButtonClick);
        }

        /// <summary>
        /// Defines a close window with expansion event.
        /// </summary>
        public event Action CloseWindowWithExpansion
        {
            // These accessors only forward to the private delegate, so only this class can raise
            // the event.
            add
            {
                this.closeWindowWithExpansion += value;
            }

            remove
            {
                this.closeWindowWithExpansion -= value;
            }
        }

        /// <summary>
        /// Defines a collapse button event.
        /// </summary>
        internal event CollapseExpansion Collapse
        {
            add
            {
                this.collapseButtonEvent += value;
            }

            remove
            {
                this.collapseButtonEvent -= value;
            }
        }

        /// <summary>
        /// Overrides System.Windows.Controls.Control.OnCreateAutomationPeer().
        /// Creates a publicly exposed automation class.
        /// </summary>
        /// <returns>Public exposed automation class.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new WindowExpansionAutomationPeer(this);
        }

        /// <summary>
        /// Called when collapse button is clicked.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event.</param>
        private void CollapseButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.collapseButtonEvent != null)
            {
                this.collapseButtonEvent();
            }
        }

        /// <summary>
        /// Called when ESC key is pressed.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event.</param>
        private void WindowExpansion_KeyDown(object sender, KeyEventArgs e)
        {
            // With no subscriber, Escape does nothing. The event is not marked handled either way,
            // so it keeps bubbling.
            if (e.Key == Key.Escape && this.closeWindowWithExpansion != null)
            {
                this.closeWindowWithExpansion();
            }
        }
    }
}
