using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Microsoft.Msn.Toolbar.Common;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// This control represents an extendable window.
    /// </summary>
    [CLSCompliant(false)]
    public partial class ExpandableWindow : UserControl, IDisposable
    {
        #region Events

        /// <summary>
        /// Describes the signature of the close window event
        /// </summary>
        public delegate void CloseWindow();

        /// <summary>
        /// Describes the signature of the collapse event
        /// </summary>
        public delegate void CollapseExpansion();

        /// <summary>
        /// An event to inform the client the proper base window is requested to be closed.
        /// </summary>
        public event CloseWindow Close;

        /// <summary>
        /// An event to inform the client the proper base window is requested to be collapsed.
        /// </summary>
        public event CollapseExpansion Collapse;

        #endregion

        #region Variables

        /// <summary>
        /// Width of the expansion window in device independant units.
        /// </summary>
        public const double ExpansionWidth = 200;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value that is the content of the window.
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

        /// <summary>
        /// Gets the loading animation associated with this window.
        /// </summary>
        public LoadingAnimation LoadingAnimaion
        {
            get
            {
                // Exposes the inner window's animation so callers can start and stop it around
                // loads.
                return this.windowObject.LoadingAnimation;
            }
        }

        /// <summary>
        /// Gets or sets a value that is the content of the expansion window.
        /// </summary>
        public ContentControl WindowExpansionContent
        {
            get
            {
                return this.windowExpansion.windowContent;
            }

            set
            {
                this.windowExpansion.windowContent = value;
            }
        }

        /// <summary>
        /// Gets a value that represents the close button associated with thie window.
        /// </summary>
        public Button CloseButton
        {
            get
            {
                return this.windowObject.windowButtonClose;
            }
        }

        /// <summary>
        /// Gets a value that represents the expansion button associated with thie window.
        /// </summary>
        public Button CollapseButton
        {
            get
            {
                return this.windowExpansion.collapseButton;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this window has an expanded size.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                // Expansion state is read from the width alone: ExpandWindow sets it to
                // ExpansionWidth (200) and CollapseWindow sets 0, so any positive width counts as
                // expanded.
                return this.windowExpansion.Width > 0.0;
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpandableWindow"/> class.
        /// </summary>
        public ExpandableWindow()
        {
            this.InitializeComponent();
            // Starts collapsed, so the collapse button stays hidden until ExpandWindow shows it.
            this.CollapseButton.Visibility = System.Windows.Visibility.Collapsed;
            this.windowObject.Close += new WindowObject.CloseWindow(this.FireCloseWindow);
            this.windowExpansion.Collapse += new WindowExpansion.CollapseExpansion(this.FireCollapseExpansion);
            // Closing from the expansion pane raises the same Close event as the main window's
            // close request.
            this.windowExpansion.CloseWindowWithExpansion += new Action(this.FireCloseWindow);
        }

        #region Public Methods

        /// <summary>
        /// Expands this control to its expanded width.
        /// </summary>
        public void ExpandWindow()
        {
            // Width and button visibility change together, so IsExpanded and the visible collapse
            // button stay in step.
            this.windowExpansion.Width = ExpansionWidth;
            this.CollapseButton.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Collapses this control to its default width.
        /// </summary>
        public void CollapseWindow()
        {
            // A width of 0 makes IsExpanded false again.
            this.windowExpansion.Width = 0.0;
            this.CollapseButton.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Releases resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            // A new delegate for the same method matches the one added in the constructor, so that
            // handler is detached.
            this.windowObject.Close -= new WindowObject.CloseWindow(this.FireCloseWindow);
        }

        #endregion

        /// <summary>
        /// Returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/> subclass to
        /// associate with the <see cref="T:ExpandableWindow"/>.
        /// </summary>
        /// <returns>The class-specific subclass of <see cref="T:System.Windows.Automation.Peers.AutomationPeer"/>.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ExpandableWindowAutomationPeer(this);
        }

        /// <summary>
        /// This method is responsible for firing the CloseWindow event.
        /// </summary>
        private void FireCloseWindow()
        {
            // Raised only when a listener is attached.
            if (this.Close != null)
            {
                this.Close();
            }
        }

        /// <summary>
        /// This method is responsible for firing the CollapseExpansion event.
        /// </summary>
        private void FireCollapseExpansion()
        {
            // Raised only when a listener is attached.
            if (this.Collapse != null)
            {
                this.Collapse();
            }
        }
    }
}
