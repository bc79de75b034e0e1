namespace Microsoft.Msn.Toolbar.Common.ToolbarControls {
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Automation;

    /// <summary>
    /// Renders a block of text in the flow panel.
    /// </summary>
    public sealed class FlowText : Control, IFlowItem
    {
        #region Fields

        /// <summary>
        /// The text property has no change callback. The inner TextBlock is refreshed only by
        /// TextSize, ReplaceText and Truncate.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(FlowText),
            null);
        private TextBlock displayText;
        private string automationId = string.Empty;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the FlowText class.
        /// </summary>
        public FlowText()
        {
            // This one TextBlock is both measured and displayed, unlike FlowLink, which keeps a
            // separate measuring block.
            displayText = new TextBlock();
            displayText.VerticalAlignment = VerticalAlignment.Bottom;
        }

       #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the underlying text block.
        /// </summary>
        public TextBlock DisplayText
        {
            get { return this.displayText; }
        }

        /// <summary>
        /// Gets or sets the style dicitionary containing the styles we set from the parent control.
        /// </summary>
        public Dictionary<string, Style> Styles { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not this text closes the current line.
        /// </summary>
        public bool ClosesLine
        {
            get { return false; }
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
                if (this.Styles != null)
                {
                    // A missing TextStyle key clears the style. A null Styles dictionary leaves
                    // the current style untouched.
                    this.displayText.Style = this.Styles.ContainsKey("TextStyle") ? this.Styles["TextStyle"] : null;
                }

                // The text is assigned before ActualWidth is read so that the size reflects the
                // current Text rather than a previously truncated value.
                this.displayText.Text = this.Text;
                return new Size(this.displayText.ActualWidth, this.displayText.ActualHeight);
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
                if (DisplayText != null)
                {
                    AutomationProperties.SetAutomationId(DisplayText, automationId);
                }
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
            // Detaching first is required because an element can have only one parent. The
            // previous parent is assumed to be a StackPanel.
            if (this.displayText.Parent != null)
            {
                ((this.displayText.Parent as StackPanel) as Panel).Children.Remove(this.displayText);
            }

            displayPanel.Children.Add(this.displayText);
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
            // DisplayText is read-only, so the nested initializer sets properties on the new
            // instance's existing TextBlock rather than replacing it.
            return new FlowText()
            {
                Text = text,
                Styles = this.Styles,
                Style = this.Style,
                DisplayText =
                {
                    FontFamily = this.DisplayText.FontFamily,
                    FontSize = this.DisplayText.FontSize,
                    FontWeight = this.DisplayText.FontWeight,
                    FontStyle = this.DisplayText.FontStyle,
                    TextDecorations = this.DisplayText.TextDecorations,
                    Foreground = this.DisplayText.Foreground
                },
                AutomationId = this.AutomationId
            };
        }

        /// <summary>
        /// Replaces the text in this item.
        /// </summary>
        /// <param name="newText">The text to use.</param>
        public void ReplaceText(string newText)
        {
            this.Text = newText;
            this.displayText.Text = newText;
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
            // The full text is kept so the removed tail can be computed after ApplyEllipsis
            // shortens displayText in place.
            string originalText = this.displayText.Text;
            // Pixel perfection is off here, so the result may end a little narrower than maxWidth.
            TruncatedTextBlock.ApplyEllipsis(this.displayText, this.displayText.Text, maxWidth, false, useEllipse, wordbreak);

            string removedText;
            // When the result is empty or only the ellipsis, nothing of the original is shown and
            // the whole original becomes the remainder.
            if (!string.IsNullOrEmpty(this.displayText.Text)
                && this.displayText.Text != "...")
            {
                // The kept prefix length is the displayed length, minus 3 for the "..." suffix
                // when an ellipsis is used. For example, "Hello world" shown as "Hello..." gives 8
                // - 3 = 5, so " world" is returned.
                removedText = originalText.Remove(0, !useEllipse ? this.displayText.Text.Length : this.displayText.Text.Length - 3);
            }
            else
            {
                removedText = originalText;
            }

            // Text is synced to what is displayed so that a later TextSize call does not restore
            // the untruncated string.
            this.Text = this.displayText.Text;
            return removedText;
        }

        #endregion Methods
    }
}
