// Plain stand-in for the Silverlight runtime: TextBlock, measured from its character count and font size.
using System.Collections.Generic;
using System.Text;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    // Text measure without fonts: each character is FontSize x 0.5 wide, each line FontSize x 1.3 high.
    internal static class TextMeasure
    {
        /// <summary>
        /// For example, "Hello world" at FontSize 20 without wrapping is 11 characters x 10 = 110
        /// wide and 26 high. With wrapping and a width of 60, a line holds 6 characters, so the
        /// text breaks into "Hello" and "world", giving 50 wide and 52 high. Silverlight measures
        /// the glyphs of the real font instead.
        /// </summary>
        internal static Size Measure(string text, double fontSize, bool wrap, double maxWidth)
        {
            double charWidth = fontSize * 0.5;
            int lines = 0;
            int widest = 0;
            int maxChars = wrap && !double.IsInfinity(maxWidth) && charWidth > 0 ? Math.Max(1, (int)Math.Floor(maxWidth / charWidth)) : int.MaxValue;
            foreach (string paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                if (maxChars == int.MaxValue || paragraph.Length <= maxChars)
                {
                    lines++;
                    widest = Math.Max(widest, paragraph.Length);
                    continue;
                }
                int line = 0;
                foreach (string word in paragraph.Split(' '))
                {
                    int length = word.Length;
                    int needed = line == 0 ? length : line + 1 + length;
                    if (needed <= maxChars)
                    {
                        line = needed;
                        continue;
                    }
                    if (line > 0)
                    {
                        lines++;
                        widest = Math.Max(widest, line);
                    }
                    while (length > maxChars)
                    {
                        lines++;
                        widest = maxChars;
                        length -= maxChars;
                    }
                    line = length;
                }
                lines++;
                widest = Math.Max(widest, line);
            }
            return new Size(widest * charWidth, Math.Max(1, lines) * fontSize * 1.3);
        }
    }

    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty FontSizeProperty = TextProperties.FontSize;
        public static readonly DependencyProperty FontFamilyProperty = TextProperties.FontFamily;
        public static readonly DependencyProperty FontWeightProperty = TextProperties.FontWeight;
        public static readonly DependencyProperty FontStyleProperty = TextProperties.FontStyle;
        public static readonly DependencyProperty ForegroundProperty = TextProperties.Foreground;
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TextBlock), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), null);

        private InlineCollection inlines;
        private bool syncing;
        private double measureWidth = double.PositiveInfinity;

        public TextBlock()
        {
        }

        // The runs of the text; Text is their concatenation, and setting Text replaces them with one run.
        public InlineCollection Inlines
        {
            get
            {
                if (this.inlines == null)
                {
                    this.inlines = new InlineCollection(this, this.OnInlinesChanged);
                    this.syncing = true;
                    if (this.Text.Length > 0)
                        this.inlines.Add(new Run { Text = this.Text });
                    this.syncing = false;
                }
                return this.inlines;
            }
        }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value ?? string.Empty); }
        }

        public double FontSize
        {
            get { return (double)this.GetValue(FontSizeProperty); }
            set { this.SetValue(FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)this.GetValue(FontFamilyProperty); }
            set { this.SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)this.GetValue(FontWeightProperty); }
            set { this.SetValue(FontWeightProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)this.GetValue(FontStyleProperty); }
            set { this.SetValue(FontStyleProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)this.GetValue(ForegroundProperty); }
            set { this.SetValue(ForegroundProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)this.GetValue(TextWrappingProperty); }
            set { this.SetValue(TextWrappingProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)this.GetValue(TextAlignmentProperty); }
            set { this.SetValue(TextAlignmentProperty, value); }
        }

        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)this.GetValue(TextDecorationsProperty); }
            set { this.SetValue(TextDecorationsProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)this.GetValue(PaddingProperty); }
            set { this.SetValue(PaddingProperty, value); }
        }

        internal override string StandInText
        {
            get { return this.Text; }
        }

        private void OnInlinesChanged()
        {
            if (this.syncing)
                return;
            this.syncing = true;
            try
            {
                this.Text = this.inlines.StandInText;
            }
            finally
            {
                this.syncing = false;
            }
            this.InvalidateMeasure();
        }

        internal override void OnStandInPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnStandInPropertyChanged(dp, oldValue, newValue);
            // A TextBlock in no tree is measured at once, so its ActualWidth/ActualHeight follow its text (as in Silverlight).
            if (this.StandInParent == null)
            {
                this.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                this.Arrange(new Rect(0, 0, this.DesiredSize.Width, this.DesiredSize.Height));
            }
            else if (dp == TextProperty || dp == FontSizeProperty || dp == TextWrappingProperty || dp == PaddingProperty)
            {
                // In a tree too: the new text is measured at once with the width the last layout offered.
                Size size = this.MeasureOverride(new Size(this.measureWidth, double.PositiveInfinity));
                this.SetRenderSize(new Size(double.IsNaN(this.Width) ? size.Width : this.Width, double.IsNaN(this.Height) ? size.Height : this.Height));
            }
            if (dp != TextProperty || this.syncing || this.inlines == null)
                return;
            this.syncing = true;
            try
            {
                this.inlines.Clear();
                if (!string.IsNullOrEmpty((string)newValue))
                    this.inlines.Add(new Run { Text = (string)newValue });
            }
            finally
            {
                this.syncing = false;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            this.measureWidth = availableSize.Width;
            Thickness p = this.Padding;
            double pw = p.Left + p.Right, ph = p.Top + p.Bottom;
            // Only the text, font size, wrapping and padding decide the size here, and font
            // family, weight and style change nothing, unlike Silverlight, where the text size
            // depends on the chosen font.
            Size text = TextMeasure.Measure(this.Text, this.FontSize, this.TextWrapping == TextWrapping.Wrap, Math.Max(0, availableSize.Width - pw));
            return new Size(text.Width + pw, text.Height + ph);
        }

        /// <summary>
        /// TextAlignment plays no part here and the final size is simply taken, while Silverlight
        /// places each line by its alignment.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }
    }
}
