using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Microsoft.Msn.Toolbar.Common;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// The root of the flyout XML control.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class StandardFlyout : UserControl, IMouseWheelHandler
    {
        #region Private Members

        /// <summary>
        /// Holds the default height of the Bottom spacer
        /// This hight is needed to restore the original height, if the statusControl is once null
        /// and was set to a GridLength.Auto value as default.
        /// </summary>
        private GridLength bottomSpacerDefaultHeight;

        /// <summary>
        /// Holds the height for autoHeight.
        /// </summary>
        private GridLength autoHeight;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value which represents the options container content.
        /// </summary>
        public ContentControl OptionsContainerControl
        {
            get
            {
                return this.optionsContainerControl;
            }

            set
            {
                // Replaces only the field this property reads; the element already placed in the
                // layout stays where it is.
                this.optionsContainerControl = value;
            }
        }

        /// <summary>
        /// Gets a value which represents the title bar container.
        /// </summary>
        public TitleContainer TitleContainerControl
        {
            get
            {
                return this.titleContainerControl;
            }
        }

        /// <summary>
        /// Gets a value which represents the vertical tab list.
        /// </summary>
        public ListBox VerticalTabsListBox
        {
            get
            {
                return this.verticalTabs.VerticalTabsListBox;
            }
        }

        /// <summary>
        /// Gets or sets the flyout content control.
        /// </summary>
        public ContentControl FlyoutContentControl
        {
            get
            {
                return this.contentControl;
            }

            set
            {
                // Replaces only the field this property reads; the element already placed in the
                // layout stays where it is.
                this.contentControl = value;
            }
        }

        /// <summary>
        /// Gets the flyout delayed content control.
        /// </summary>
        public TextBlock ContentDelayed
        {
            get
            {
                return this.contentDelayed;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the visibility of the flyout message panel.
        /// </summary>
        public Visibility AlertMessageControlVisibility
        {
            get
            {
                return this.alertMessage.Visibility;
            }

            set
            {
                this.alertMessage.Visibility = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the visibility of the vertical tabs.
        /// </summary>
        public Visibility VerticalTabsVisibility
        {
            get
            {
                return this.verticalTabs.Visibility;
            }

            set
            {
                this.verticalTabs.Visibility = value;
            }
        }

        /// <summary>
        /// Gets the vertical tabs header.
        /// </summary>
        public ContentControl VerticalTabsHeaderContentControl
        {
            get
            {
                return this.verticalTabsHeaderContentControl;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the visibility of the vertical tabs header grid.
        /// </summary>
        public Visibility VerticalTabsHeaderGridVisibility
        {
            get
            {
                return this.verticalTabsHeaderGrid.Visibility;
            }

            set
            {
                this.verticalTabsHeaderGrid.Visibility = value;
            }
        }

        /// <summary>
        /// Gets the height property of the message panel.
        /// </summary>
        public double AlertMessageControlHeight
        {
            get
            {
                // Returns the explicit Height, which is NaN unless one was set; it is not the
                // rendered size.
                return this.alertMessage.Height;
            }
        }

        /// <summary>
        /// Gets the message panel title button.
        /// </summary>
        public Button AlertTitleButton
        {
            get
            {
                return this.alertTitleButton;
            }
        }

        /// <summary>
        /// Gets a value which represents the title block of the flyout message control.
        /// </summary>
        public TextBlock AlertTitleControl
        {
            get
            {
                return this.alertTitle;
            }
        }

        /// <summary>
        /// Gets a value which represents the bottom row space divider.
        /// </summary>
        public RowDefinition BottomSpacer
        {
            get
            {
                return this.bottomSpacer;
            }
        }

        /// <summary>
        /// Gets the height of the autoHeight property.
        /// </summary>
        private GridLength AutoHeight
        {
            get
            {
                return this.autoHeight;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardFlyout"/> class.
        /// </summary>
        public StandardFlyout()
        {
            // Must run first: the fields used below are created here, and the spacer height
            // recorded afterwards is the default that SetStatusContent restores.
            this.InitializeComponent();

            // Weird.  We get tab-focus now?  Have to do it ourselves.
            this.titleContainerControl.GotFocus += new RoutedEventHandler(this.TitleContainerControl_GotFocus);
            // Store default height
            this.bottomSpacerDefaultHeight = this.BottomSpacer.Height;
        }

        #region Public methods
        /// <summary>
        /// Configures this control for status content.
        /// </summary>
        /// <param name="statusContent">The status content to show.</param>
        public void SetStatusContent(object statusContent)
        {
            // Assigned before the null check, so passing null also clears any earlier status
            // content.
            this.statusContainerControl.Content = statusContent;

            if (statusContent == null)
            {
                // Without status content, the container is hidden, the spacer gets back its
                // default height and the plain background shows in its place.
                this.statusContainerControl.Visibility = Visibility.Collapsed;
                this.BottomSpacer.Height = this.bottomSpacerDefaultHeight;
                this.statusAreaBackground.Visibility = Visibility.Visible;
            }
            else
            {
                // With status content the container shows and the background is hidden, so the two
                // are never visible together.
                this.statusContainerControl.Visibility = Visibility.Visible;
                this.BottomSpacer.Height = this.AutoHeight;
                this.statusAreaBackground.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region IMouseWheelHandler
        /// <summary>
        /// The mouse wheel event handler.
        /// </summary>
        /// <param name="delta">Amount to scroll.</param>
        public void HandleMouseWheelEvent(double delta)
        {
            // The wheel delta goes first to the content, if it handles wheel events; the tabs
            // receive every delta afterwards.
            IMouseWheelHandler mwh = this.contentControl.Content as IMouseWheelHandler;
            if (mwh != null)
            {
                mwh.HandleMouseWheelEvent(delta);
            }

            this.verticalTabs.HandleMouseWheelEvent(delta);
        }
        #endregion

        /// <summary>
        /// Reposess focus from the button when the title container gets tab-focus.
        /// </summary>
        /// <param name="sender">Irrelevant.</param>
        /// <param name="e">Irrelevant.</param>
        private void TitleContainerControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Control can be null here if the xml doesn't ask for a title.
            if (this.titleContainerControl.TitleButton != null)
            {
                // Focus moves on to the title button, so tabbing into the title container lands on
                // the button.
                this.titleContainerControl.TitleButton.Focus();
            }
        }
    }
}
