namespace Microsoft.Msn.Toolbar.Common.ToolbarControls {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a control similar to textbox that will truncate the text with an ellipsis.
    /// </summary>
    [TemplatePart(Name = LAYOUTROOT, Type = typeof(Grid))]
    [TemplatePart(Name = CONTENTTEXT, Type = typeof(TextBlock))]
    [TemplatePart(Name = CONTENTTOOLTIP, Type = typeof(ToolTip))]
    public class TruncatedTextBlock : Control
    {
        /// <summary>
        /// These names must match the part names in the default template. OnApplyTemplate looks the
        /// parts up by these strings.
        /// </summary>
        private const string LAYOUTROOT = "LayoutRoot";
        private const string CONTENTTEXT = "ContentTextBlock";
        private const string CONTENTTOOLTIP = "ContentToolTip";
        private const string ELLIPSIS = "...";
        private const char WHITESPACE = ' ';

        /// <summary>
        /// Identifies the PixelPerfection property.
        /// </summary>
        public static readonly DependencyProperty PixelPerfectionProperty =
            DependencyProperty.Register("PixelPerfection", typeof(bool), typeof(TruncatedTextBlock), null);

        /// <summary>
        /// Identifies the ShowTooltip property.
        /// </summary>
        public static readonly DependencyProperty ShowTooltipProperty =
            DependencyProperty.Register("ShowTooltip", typeof(bool), typeof(TruncatedTextBlock), null);

        /// <summary>
        /// Identifies the TextDecorations property.
        /// </summary>
        public static readonly DependencyProperty TextDecorationsProperty =
            DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TruncatedTextBlock), null);

        /// <summary>
        /// Identifies the Text property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TruncatedTextBlock), new PropertyMetadata(OnTextChanged));

        /// <summary>
        /// Identifies the UseEllipsis property.
        /// </summary>
        public static readonly DependencyProperty UseEllipsisProperty =
            DependencyProperty.Register("UseEllipsis", typeof(bool), typeof(TruncatedTextBlock), null);

        /// <summary>
        /// Identifies the ToolTipStyle property.
        /// </summary>
        public static readonly DependencyProperty ToolTipStyleProperty =
            DependencyProperty.Register("ToolTipStyle", typeof(Style), typeof(TruncatedTextBlock), null);

        private TextBlock contentTextBlock;
        private ToolTip contentToolTip;
        private Grid layoutRoot;
        /// <summary>
        /// Truncation is skipped until the template parts exist. This flag is set only when
        /// LayoutRoot is found.
        /// </summary>
        private bool templateApplied;
        /// <summary>
        /// This flag makes ArrangeOverride truncate at most once per measure pass. Text and size
        /// changes set it after truncating themselves so that arrange does not repeat the work.
        /// </summary>
        private bool textArranged;

        /// <summary>
        /// Initializes a new instance of the TruncatedTextBlock class.
        /// </summary>
        public TruncatedTextBlock()
        {
            this.DefaultStyleKey = typeof(TruncatedTextBlock);
            // A size change truncates again against the new column width.
            SizeChanged += TruncatedTextBlock_SizeChanged;
        }

        /// <summary>
        /// Gets the current text of the Textblock.
        /// </summary>
        /// <value>The visible text.</value>
        public string DisplayedText
        {
            get
            {
                if (this.contentTextBlock != null)
                {
                    return this.contentTextBlock.Text;
                }

                return string.Empty;
            }
        }
        /// <summary>
        /// Gets or sets the ToolTip style.
        /// </summary>
        /// <value>The ToolTip style.</value>
        public Style ToolTipStyle
        {
            get { return (Style)GetValue(ToolTipStyleProperty); }
            set { SetValue(ToolTipStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to follow pixel perfection in MCL mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if follow pixel perfection in MCL mode; otherwise, <c>false</c>.
        /// </value>
        public bool PixelPerfection
        {
            get { return (bool)GetValue(PixelPerfectionProperty); }
            set { SetValue(PixelPerfectionProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show tooltiptext.
        /// </summary>
        /// <value><c>true</c> if show tooltip; otherwise, <c>false</c>.</value>
        public bool ShowTooltip
        {
            get { return (bool)GetValue(ShowTooltipProperty); }
            set { SetValue(ShowTooltipProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visible text.
        /// </summary>
        /// <value>The visible text.</value>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text decorations.
        /// </summary>
        /// <value>The text decorations.</value>
        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use ellipsis in truncation.
        /// </summary>
        /// <value><c>true</c> if use ellipsis; otherwise, <c>false</c>.</value>
        public bool UseEllipsis
        {
            get { return (bool)GetValue(UseEllipsisProperty); }
            set { SetValue(UseEllipsisProperty, value); }
        }

        /// <summary>
        /// Executes code after the of control template is applied during layout.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.layoutRoot = GetTemplateChild(LAYOUTROOT) as Grid;
            if (this.layoutRoot != null)
            {
                // Only the Grid's presence is checked. The text block and tooltip are then assumed
                // to exist and are dereferenced without null checks.
                this.contentTextBlock = GetTemplateChild(CONTENTTEXT) as TextBlock;
                this.contentToolTip = GetTemplateChild(CONTENTTOOLTIP) as ToolTip;
                this.templateApplied = true;
            }
        }

        /// <summary>
        /// Clamps a TextBlock's contents using ellipsis
        /// </summary>
        /// <returns>The number of times the text was changed.</returns>
        /// <param name="textBlock">The TextBlock to clamp</param>
        /// <param name="text">String to add with the ellipsis.</param>
        /// <param name="desiredWidth">Clamp size.</param>
        /// <param name="pixelPerfection">if set to <c>true</c> [pixel perfection].</param>
        /// <param name="useEllipsis">if set to <c>true</c> [use ellipsis].</param>
        /// <param name="wordBoundary">if set to <c>true</c> [word boundary].</param>
        /// <returns>
        /// Returns the number of update to the textblock.text property
        /// </returns>
        internal static int ApplyEllipsis(TextBlock textBlock, string text, double desiredWidth, bool pixelPerfection, bool useEllipsis, bool wordBoundary)
        {
            // A width of zero or less empties the text and counts no updates.
            if (desiredWidth <= 0)
            {
                textBlock.Text = string.Empty;
                return 0;
            }

            textBlock.Text = text;
            if (textBlock.ActualWidth <= desiredWidth)
            {
                return 0;
            }

            // First try to guess how many characters to remove.
            int removeCount = 0;
            double clipLen = textBlock.ActualWidth - desiredWidth;
            // The first guess treats each character as FontSize wide. For example, 300 wide with a
            // desired width of 240 at size 12 gives a clip of 60, so 5 characters are removed.
            int numChars = (int)(System.Math.Ceiling(clipLen / textBlock.FontSize));

            // Condition, if number of characters is less than the total length of string
            if (numChars >= text.Length)
            {
                // When the guess would remove the whole string, it is rebuilt from the front
                // instead.
                return ApplyEllipsisFromStartOfString(textBlock, text, desiredWidth, useEllipsis, wordBoundary);
            }

            textBlock.Text = text.Substring(0, text.Length - numChars) + (useEllipsis ? ELLIPSIS : string.Empty);
            // With word breaking the text is cut back to the last space, and the characters
            // dropped after it are added to the count.
            removeCount = wordBoundary ? BreakStringOnWord(textBlock, text) + numChars : numChars;

            int textUpdateCount = 1;

            // Now remove in steps based on the current ratio of
            // clipLen to the number of characters removed.
            double marginOfChange = clipLen / removeCount;
            clipLen = textBlock.ActualWidth - desiredWidth;
            if (clipLen <= 0)
            {
                return textUpdateCount;
            }

            // A second estimate uses that ratio. Being 20 over at 12 per character removes ceil(20
            // / 12) = 2 more.
            removeCount += (int)(System.Math.Ceiling(clipLen / marginOfChange));

            // Condition, if number of characters is less than the total length of string
            if (removeCount >= text.Length)
            {
                return ApplyEllipsisFromStartOfString(textBlock, text, desiredWidth, useEllipsis, wordBoundary);
            }

            textBlock.Text = text.Substring(0, text.Length - removeCount) + (useEllipsis ? ELLIPSIS : string.Empty);
            removeCount = wordBoundary ? BreakStringOnWord(textBlock, text) + removeCount : removeCount;
            textUpdateCount++;

            // Sometimes ellipses are longer than normal glyphs so we
            // need to remove characters one by one additionally if we
            // are being pixel perfect. This also addresses the issue
            // where sometimes the width of the text block may be off
            // by a pixel or two. So we make sure here that the width
            // is less than or equal to the desired width.
            clipLen = textBlock.ActualWidth - desiredWidth;
            if (clipLen <= 0)
            {
                // Pixel perfection grows the text back one character at a time while it is
                // narrower than desired, then takes one back if that overshot.
                if (pixelPerfection)
                {
                    // The truncation has caused the string to shrink avoid making it empty bug 2016447
                    while (textBlock.ActualWidth < desiredWidth)
                    {
                        removeCount--;
                        textBlock.Text = text.Substring(0, text.Length - removeCount) + (useEllipsis ? ELLIPSIS : string.Empty);
                        textUpdateCount++;
                    }

                    if (textBlock.ActualWidth > desiredWidth)
                    {
                        removeCount++;
                        textBlock.Text = text.Substring(0, text.Length - removeCount) + (useEllipsis ? ELLIPSIS : string.Empty);
                        textUpdateCount++;
                    }
                }

                return textUpdateCount;
            }

            while (textBlock.ActualWidth > desiredWidth)
            {
                clipLen = textBlock.ActualWidth - desiredWidth;
                removeCount += (int)System.Math.Ceiling(clipLen / marginOfChange);
                // The count may pass the text length by one. Substring below still works while
                // removeCount is at most text.Length.
                if (removeCount > text.Length)
                {
                    // Remove only maximum words from a string
                    removeCount--;
                    if (removeCount > text.Length)
                    {
                        // No space left to take care of
                        textBlock.Text = string.Empty;
                        return textUpdateCount;
                    }
                }

                textBlock.Text = text.Substring(0, text.Length - removeCount) + (useEllipsis ? ELLIPSIS : string.Empty);
                removeCount = wordBoundary ? BreakStringOnWord(textBlock, text) + removeCount : removeCount;
                textUpdateCount++;

                // This cap of 50 updates bounds the loop even if the width never drops below the
                // target.
                if (textUpdateCount > 50)
                {
                    return textUpdateCount;
                }
            }

            if (pixelPerfection)
            {
                // The truncation has caused the string to shrink avoid making it empty bug 2016447
                while (textBlock.ActualWidth < desiredWidth)
                {
                    removeCount--;
                    textBlock.Text = text.Substring(0, text.Length - removeCount) + (useEllipsis ? ELLIPSIS : string.Empty);
                    textUpdateCount++;
                }

                if (textBlock.ActualWidth > desiredWidth)
                {
                    removeCount++;
                    textBlock.Text = text.Substring(0, text.Length - removeCount) + (useEllipsis ? ELLIPSIS : string.Empty);
                    textUpdateCount++;
                }
            }

            return textUpdateCount;
        }

        /// <summary>
        /// Provides the behavior for the Arrange pass of Silverlight layout. Classes can override this method to define their own Arrange pass behavior.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size arrangeOverrideResult = base.ArrangeOverride(finalSize);
            if (!this.textArranged)
            {
                // The first arrange after a measure truncates using the column width that arrange
                // has just produced.
                UpdateTrucatedText(this.Text);
                this.textArranged = true;
            }

            return arrangeOverrideResult;
        }

        /// <summary>
        /// Provides the behavior for the Measure pass of Silverlight layout. Classes can override this method to define their own Measure pass behavior.
        /// </summary>
        /// <param name="availableSize">The available size that parent can give to this child element. Can be infinity (a value of double.PositiveInfinity)
        /// when parent can size to content</param>
        /// <returns>
        /// The size that is required by the child element.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Every measure pass allows the following arrange to truncate again.
            this.textArranged = false;
            Size measureOverrideResult = base.MeasureOverride(availableSize);
            return measureOverrideResult;
        }

        /// <summary>
        /// Applies the ellipsis from start of string.
        /// </summary>
        /// <param name="textBlock">The text block.</param>
        /// <param name="text">The text.</param>
        /// <param name="desiredWidth">Width of the desired.</param>
        /// <param name="useEllipsis">if set to <c>true</c> [use ellipsis].</param>
        /// <param name="wordBoundary">if set to <c>true</c> [word boundary].</param>
        /// <returns>Returns the number of update to the textblock.text property</returns>
        private static int ApplyEllipsisFromStartOfString(TextBlock textBlock, string text, double desiredWidth,
            bool useEllipsis, bool wordBoundary)
        {
            // Here removeCount is the length of the prefix kept, not the number of characters
            // removed. The prefix grows by 2 per step until it reaches the desired width.
            int removeCount = 1;
            int textUpdateCount = 0;
            textBlock.Text = string.Empty;

            while (textBlock.ActualWidth < desiredWidth)
            {
                textBlock.Text = text.Substring(0, removeCount) + (useEllipsis ? ELLIPSIS : string.Empty);
                textUpdateCount++;

                if (textUpdateCount > 50)
                {
                    return textUpdateCount;
                }

                removeCount += 2;
                if (removeCount > text.Length)
                {
                    // This clamps the prefix to the text length once the step of 2 overshoots, so
                    // Substring stays in range on the next pass.
                    removeCount--;
                }
            }

            if (textBlock.ActualWidth > desiredWidth)
            {
                if (!wordBoundary)
                {
                    // The prefix shrinks one character at a time until it fits. Reaching zero
                    // leaves the text empty.
                    while (textBlock.ActualWidth > desiredWidth)
                    {
                        removeCount--;
                        if (removeCount > 0)
                        {
                            textBlock.Text = text.Substring(0, removeCount) + (useEllipsis ? ELLIPSIS : string.Empty);
                        }
                        else
                        {
                            // Removing all white space
                            textBlock.Text = string.Empty;
                        }
                    }
                }
                else
                {
                    // Remove word boundaries
                    BreakStringOnWord(textBlock, text);
                }
            }

            return textUpdateCount;
        }

        /// <summary>
        /// Breaks the string on WHITESPACE. If there is no WHITESPACE then it returns an empty string.
        /// </summary>
        /// <param name="textBlock">The text block.</param>
        /// <param name="text">The text.</param>
        /// <returns>Returns the number of characters removed from a string</returns>
        private static int BreakStringOnWord(TextBlock textBlock, string text)
        {
            // The scan starts at the last character and stops before index 0, so a space in the
            // first position is never found as a boundary.
            int removCount = textBlock.Text.Length - 1;
            int lengthDifference = 0;
            bool wordBoundaryPresent = false;

            // Work from the end to prevent orphaned characters.
            for (; removCount > 0; removCount--)
            {
                if (textBlock.Text[removCount] == WHITESPACE)
                {
                    wordBoundaryPresent = true;
                    break;
                }

                lengthDifference++;
            }

            if (wordBoundaryPresent)
            {
                // The result is cut from the original text up to and including the space, so any
                // ellipsis present is dropped. For example, "ab cd..." becomes "ab ".
                textBlock.Text = text.Substring(0, removCount + 1);
            }
            else
            {
                // Text with no space is emptied entirely rather than split mid-word.
                textBlock.Text = string.Empty;
            }

            // The return value is the number of characters after the space, or after index 0 when
            // no space was found.
            return lengthDifference;
        }

        /// <summary>
        /// Called when the Text is changed
        /// </summary>
        /// <param name="sender">An object used to hold the setter information</param>
        /// <param name="e">Holds new and old property values.</param>
        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TruncatedTextBlock textBlock = sender as TruncatedTextBlock;
            if (textBlock != null)
            {
                textBlock.UpdateTrucatedText(e.NewValue as string);
                textBlock.textArranged = true;
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the TruncatedTextBlock control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void TruncatedTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateTrucatedText(this.Text);
            this.textArranged = true;
        }

        /// <summary>
        /// Updates the truncated text.
        /// </summary>
        /// <param name="newText">The new text.</param>
        private void UpdateTrucatedText(string newText)
        {
            if (!this.templateApplied)
            {
                return;
            }

            TruncatedTextBlock.ApplyEllipsis(
                this.contentTextBlock,
                newText,
                this.layoutRoot.ColumnDefinitions[0].ActualWidth - this.contentTextBlock.Margin.Left - this.contentTextBlock.Margin.Right,
                this.PixelPerfection,
                this.UseEllipsis,
                false);

            // The tooltip carries the full text only when truncation changed it and ShowTooltip is
            // set. Otherwise it is cleared and collapsed.
            if (this.contentTextBlock.Text != newText && this.ShowTooltip)
            {
                this.contentToolTip.Content = newText;
                this.contentToolTip.Visibility = Visibility.Visible;
            }
            else
            {
                this.contentToolTip.Content = string.Empty;
                this.contentToolTip.Visibility = Visibility.Collapsed;
            }
        }
    }
}
