namespace Microsoft.Msn.Toolbar.Common.ToolbarControls {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using Microsoft.Msn.Toolbar.Common;
    using Microsoft.Msn.PlatformExtension;
    using System.Threading;
    using System.Windows.Resources;
    using System.Linq;

    /// <summary>
    /// Renders a link in the flow panel.
    /// </summary>
    public sealed class FlowLink : Control, IFlowItem
    {
        #region Fields

        /// <summary>
        /// Registered without metadata, so setting these properties raises no change callback. They
        /// are copied onto the hyperlink only by SyncDisplayAndMeasureControls.
        /// </summary>
        public static readonly DependencyProperty NavigationUriProperty = DependencyProperty.Register("NavigationUri", typeof(Uri), typeof(FlowLink), null);
        public static readonly DependencyProperty TargetWindowProperty = DependencyProperty.Register("TargetWindow", typeof(string), typeof(FlowLink), null);
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(FlowLink),
            null);
        private HyperlinkButton displayLink;
        /// <summary>
        /// This block is never added to a panel. It exists only to measure Text with the link's
        /// font settings, because the HyperlinkButton's own size depends on its padding and
        /// template.
        /// </summary>
        private TextBlock measuringBlock = new TextBlock();
        private string automationId = string.Empty;
        /// <summary>
        /// Passed unchanged to Browser.Navigate on click. CreateClone copies it so that both halves
        /// of a link split across lines navigate the same way.
        /// </summary>
        private long navigationSetting = 1L;

        
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the FlowLink class.
        /// </summary>
        public FlowLink()
        {
            // A single hyperlink instance is created per FlowLink and reused. AddToPanel moves
            // this one element between panels rather than creating a new one.
            displayLink = new HyperlinkButton();
            displayLink.VerticalAlignment = VerticalAlignment.Bottom;
            displayLink.Click += DisplayLink_Click;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the underlying hyperlink.
        /// </summary>
        public HyperlinkButton DisplayLink
        {
            get { return this.displayLink; }
        }

        /// <summary>
        /// Gets or sets the style dicitionary containing the styles we set from the parent control.
        /// </summary>
        public Dictionary<string, Style> Styles { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not this link closes the current line.
        /// </summary>
        public bool ClosesLine
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the URI to navigate to when the hyperlink is clicked.
        /// </summary>
        public Uri NavigationUri
        {
            get { return (Uri)GetValue(NavigationUriProperty); }
            set { SetValue(NavigationUriProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the target window or frame to display the content
        /// that is associated with a Uri.
        /// </summary>
        public string TargetWindow
        {
            get { return (string)GetValue(TargetWindowProperty); }
            set { SetValue(TargetWindowProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text to render.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets the size that this item will render.
        /// </summary>
        public Size TextSize
        {
            get
            {
                // The sync must come first so the measuring block picks up the current LinkStyle
                // and Text. Without it the size reflects whatever the previous layout pass left
                // behind.
                SyncDisplayAndMeasureControls();
                return new Size(this.measuringBlock.ActualWidth, this.measuringBlock.ActualHeight);
            }
        }

        /// <summary>
        /// Gets or sets an Id to identify links stored in a dicitonary.
        /// </summary>
        public string AutomationId
        {
            get { return automationId; }
            set
            {
                automationId = value;
                if (DisplayLink != null)
                {
                    // The check guards against the setter running before the constructor has
                    // assigned displayLink, as an object initializer on a derived construction
                    // could otherwise do.
                    AutomationProperties.SetAutomationId(DisplayLink, automationId);
                }
            }
        }

        /// <summary>
        /// Gets or sets how the link should behave when clicked.
        /// </summary>
        public long LinkBehaviour
        {
            get 
            {
                return navigationSetting;
            }
            set
            {
                navigationSetting = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Displays this item in a given display panel.
        /// </summary>
        /// <param name="displayPanel">The panel to display this item in.</param>
        public void AddToPanel(Panel displayPanel)
        {
            // The link is synced before it is shown so that its content, style and navigation
            // target match the current property values.
            this.SyncDisplayAndMeasureControls();

            // A UIElement may have only one parent, so the link is detached from its previous line
            // before being added again. The previous parent is assumed to be a StackPanel, which
            // TextFlowPanel always provides.
            if (displayLink.Parent != null)
            {
                ((displayLink.Parent as StackPanel) as Panel).Children.Remove(displayLink);
            }

            displayPanel.Children.Add(displayLink);
        }

        /// <summary>
        /// Creates a clone of this item with new text.
        /// </summary>
        /// <remarks>
        /// Cloned items do not need to reference the same underlying control and only need to be
        /// semantically comparable.
        /// </remarks>
        /// <param name="text">The text to use for the clone.</param>
        /// <returns>The cloned item.</returns>
        public IFlowItem CreateClone(string text)
        {
            // The clone copies font and foreground values from the hyperlink explicitly. Style
            // alone would not carry values that were set locally on this instance's DisplayLink.
            FlowLink newFlowLink = new FlowLink();
            newFlowLink.Text = text;
            newFlowLink.TargetWindow = this.TargetWindow;
            newFlowLink.NavigationUri = this.NavigationUri;
            newFlowLink.Styles = this.Styles;
            newFlowLink.Style = this.Style;
            newFlowLink.DisplayLink.FontFamily = this.DisplayLink.FontFamily;
            newFlowLink.DisplayLink.FontSize = this.DisplayLink.FontSize;
            newFlowLink.DisplayLink.FontWeight = this.DisplayLink.FontWeight;
            newFlowLink.DisplayLink.FontStyle = this.DisplayLink.FontStyle;
            newFlowLink.DisplayLink.Foreground = this.DisplayLink.Foreground;
            newFlowLink.LinkBehaviour = this.LinkBehaviour;
            newFlowLink.AutomationId = this.AutomationId;
            // A click on the continuation clicks this link, so it navigates once and runs the
            // Click handlers callers attached to this DisplayLink.
            newFlowLink.DisplayLink.Click -= newFlowLink.DisplayLink_Click;
            newFlowLink.DisplayLink.Click += (sender, e) => ((IInvokeProvider)new HyperlinkButtonAutomationPeer(this.displayLink)).Invoke();

            return newFlowLink;
        }

        /// <summary>
        /// Replaces the text in this item.
        /// </summary>
        /// <param name="newText">The text to use.</param>
        public void ReplaceText(string newText)
        {
            this.Text = newText;
            // All three copies of the text are updated together. TextSize and AddToPanel would
            // resync from Text anyway, but this keeps the measured and displayed values consistent
            // in between.
            this.measuringBlock.Text = newText;
            this.displayLink.Content = newText;
        }

        /// <summary>
        /// Truncates this item to fit in a given width.
        /// </summary>
        /// <param name="maxWidth">The maximum width the final item can occupy.</param>
        /// <param name="useEllipse">Whether an ellipsis should be used to signify that the item is truncated.</param>
        /// <param name="wordbreak">Whether to truncate on a word boundry.</param>
        /// <returns>The part of the text that is removed.</returns>
        public string Truncate(double maxWidth, bool useEllipse, bool wordbreak)
        {
            // Links are not split. If the measured width exceeds maxWidth the whole text is
            // removed and returned, otherwise nothing is removed.
            SyncDisplayAndMeasureControls();

            // This captures the text as it stands after the sync. When the link does not fit, this
            // whole string is the remainder that the caller clones onto the next line.
            string removedText = this.measuringBlock.Text;

            if (measuringBlock.ActualWidth > maxWidth)
            {
                // Emptying Text leaves nothing of the link on this line. The caller still adds the
                // empty link to the panel.
                this.Text = string.Empty;
                return removedText;
            }
            else
            {
                this.Text = measuringBlock.Text;
                return string.Empty;
            }
        }

        /// <summary>
        /// Handles the Click event of the DisplayLink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void DisplayLink_Click(object sender, RoutedEventArgs e)
        {
            // The target is read from the hyperlink, which was set during the last sync, not from
            // NavigationUri directly. A URI changed after the last sync is therefore not used
            // until the next sync.
            Uri navigateUri = this.displayLink.NavigateUri;
            if (navigateUri != null)
            {
                // Trident will return a 0x80070002 because the referrer URI changed since the last page
                // refresh.  If we delay matters a bit, we avoid this issue.
                System.Threading.Thread.Sleep(1000);
                // AbsoluteUri requires an absolute URI. A relative NavigationUri throws
                // InvalidOperationException here.
                PlatformApplicationBase.StateManager.ActiveSession.Browser.Navigate(navigateUri.AbsoluteUri, this.navigationSetting);
            }

            return;
        }

        /// <summary>
        /// Syncs the measruing and display control with the same information.
        /// </summary>
        private void SyncDisplayAndMeasureControls()
        {
            if (this.Styles != null)
            {
                // A missing LinkStyle key clears the style instead of keeping the old one. When
                // Styles is null, whatever style was set previously is left in place.
                this.displayLink.Style = this.Styles.ContainsKey("LinkStyle") ? this.Styles["LinkStyle"] : null;
            }

            this.displayLink.Content = this.Text;
            // Padding is zeroed so that the hyperlink's rendered width matches the unpadded
            // measuring block that TextSize reports.
            this.displayLink.Padding = new Thickness(0);
            this.displayLink.TargetName = this.TargetWindow;
            this.displayLink.NavigateUri = this.NavigationUri;
            // Font values are read from the link after its style has been applied, so the
            // measurement uses the styled font.
            this.measuringBlock.FontFamily = this.displayLink.FontFamily;
            this.measuringBlock.FontSize = this.displayLink.FontSize;
            this.measuringBlock.FontStyle = this.displayLink.FontStyle;
            this.measuringBlock.FontWeight = this.displayLink.FontWeight;
            this.measuringBlock.Text = this.Text;

            return;
        }

        #endregion Methods
    }
}
