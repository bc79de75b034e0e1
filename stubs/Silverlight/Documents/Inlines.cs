// Plain stand-in for the Silverlight runtime: text elements (runs) and the inline collection of a TextBlock.
using System.Text;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    // Text properties inherit from the element whose inlines hold this one.
    public abstract class TextElement : DependencyObject
    {
        /// <summary>
        /// Only Foreground is given in this stub; Silverlight's TextElement also has FontSize,
        /// FontFamily, FontWeight, FontStyle and FontStretch.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = TextProperties.Foreground;

        internal TextElement()
        {
        }

        public Brush Foreground
        {
            get { return (Brush)this.GetValue(ForegroundProperty); }
            set { this.SetValue(ForegroundProperty, value); }
        }

        internal InlineCollection StandInCollection { get; set; }

        internal override DependencyObject InheritanceParent
        {
            get { return this.StandInCollection == null ? null : this.StandInCollection.Owner; }
        }
    }

    public abstract class Inline : TextElement
    {
        internal Inline()
        {
        }

        internal abstract string StandInText { get; }
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(Run), new PropertyMetadata(new PropertyChangedCallback(OnTextChanged)) { DefaultValue = string.Empty });

        public Run()
        {
        }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value ?? string.Empty); }
        }

        internal override string StandInText
        {
            get { return this.Text; }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Run run = (Run)d;
            if (run.StandInCollection != null)
                run.StandInCollection.OnStandInChanged();
        }
    }

    // The inlines of a text element owner (a TextBlock); the owner is told after every change, its runs' texts included.
    public sealed class InlineCollection : PresentationFrameworkCollection<Inline>
    {
        private readonly Action changed;

        internal InlineCollection(DependencyObject owner, Action changed)
        {
            this.Owner = owner;
            this.changed = changed;
        }

        internal DependencyObject Owner { get; private set; }

        // The text of all inlines, in order.
        internal string StandInText
        {
            get
            {
                StringBuilder text = new StringBuilder();
                foreach (Inline inline in this)
                    text.Append(inline.StandInText);
                return text.ToString();
            }
        }

        internal override void OnStandInAdding(Inline item)
        {
            if (item.StandInCollection != null)
                throw new InvalidOperationException("Element is already the child of another element.");
        }

        internal override void OnStandInAdded(Inline item)
        {
            item.StandInCollection = this;
        }

        internal override void OnStandInRemoved(Inline item)
        {
            item.StandInCollection = null;
        }

        internal override void OnStandInChanged()
        {
            if (this.changed != null)
                this.changed();
        }
    }
}
