// Plain stand-in for the Silverlight runtime: TextBox (text, selection, typing, TextChanged).
using System.Windows.Input;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
        internal TextChangedEventArgs()
        {
        }
    }

    // Typed characters replace the selection and move the caret after them; Back and Delete remove text. Mouse presses
    // are marked handled, as the text box takes them for the caret.
    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(new PropertyChangedCallback(OnTextChanged)) { DefaultValue = string.Empty });

        private int selectionStart;
        private int selectionLength;

        public TextBox()
        {
        }

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value ?? string.Empty); }
        }

        /// <summary>
        /// MaxLength and IsReadOnly are plain properties in this stub, so they cannot be bound,
        /// styled or set through SetValue, unlike Silverlight, where both are dependency properties
        /// of TextBox.
        /// </summary>
        public int MaxLength { get; set; }
        public bool IsReadOnly { get; set; }

        public string SelectedText
        {
            get
            {
                return this.Text.Substring(this.selectionStart, this.selectionLength);
            }
            set
            {
                this.Replace(value ?? string.Empty);
            }
        }

        public void Select(int start, int length)
        {
            if (start < 0 || length < 0)
                throw new ArgumentOutOfRangeException(start < 0 ? "start" : "length");
            int textLength = this.Text.Length;
            this.selectionStart = Math.Min(start, textLength);
            this.selectionLength = Math.Min(length, textLength - this.selectionStart);
        }

        internal override string StandInText
        {
            get { return this.Text; }
        }

        // Each character: KeyDown, the character goes in (unless read-only, disabled or at MaxLength), KeyUp.
        internal override bool StandInTypeText(string text)
        {
            this.Focus();
            foreach (char c in text ?? string.Empty)
            {
                KeyEventArgs down = KeyEventArgs.ForCharacter(c);
                down.OriginalSource = this;
                this.RaiseKeyDown(down);
                if (!char.IsControl(c) && !this.IsReadOnly && this.IsEnabled &&
                    (this.MaxLength <= 0 || this.Text.Length - this.selectionLength < this.MaxLength))
                {
                    this.Replace(c.ToString());
                }
                KeyEventArgs up = KeyEventArgs.ForCharacter(c);
                up.OriginalSource = this;
                this.RaiseKeyUp(up);
            }
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || this.IsReadOnly || !this.IsEnabled)
                return;
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                if (this.selectionLength == 0)
                {
                    if (e.Key == Key.Back && this.selectionStart > 0)
                        this.Select(this.selectionStart - 1, 1);
                    else if (e.Key == Key.Delete)
                        this.Select(this.selectionStart, 1);
                }
                if (this.selectionLength > 0)
                    this.Replace(string.Empty);
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            e.Handled = true;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Thickness p = this.Padding, b = this.BorderThickness;
            double w = p.Left + p.Right + b.Left + b.Right, h = p.Top + p.Bottom + b.Top + b.Bottom;
            Size text = TextMeasure.Measure(this.Text, this.FontSize, false, double.PositiveInfinity);
            return new Size(text.Width + w, text.Height + h);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        private void Replace(string inserted)
        {
            string text = this.Text;
            int start = this.selectionStart;
            string replaced = text.Substring(0, start) + inserted + text.Substring(start + this.selectionLength);
            this.selectionStart = start + inserted.Length;
            this.selectionLength = 0;
            this.Text = replaced;
        }

        // A new text keeps the caret within it and raises TextChanged.
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = (TextBox)d;
            int length = ((string)e.NewValue ?? string.Empty).Length;
            box.selectionStart = Math.Min(box.selectionStart, length);
            box.selectionLength = Math.Min(box.selectionLength, length - box.selectionStart);
            if (box.TextChanged != null)
            {
                TextChangedEventArgs args = new TextChangedEventArgs();
                args.OriginalSource = box;
                box.TextChanged(box, args);
            }
        }
    }
}
