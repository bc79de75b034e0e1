// Plain stand-in for the Silverlight runtime: ScrollViewer, Image, Viewbox, tool tips and range controls.
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    // The content is measured without limits (its extent) and shown through the viewport, moved by the offsets.
    public sealed class ScrollViewer : ContentControl
    {
        private double horizontalOffset;
        private double verticalOffset;
        private Size extent;
        private Size viewport;

        public ScrollViewer()
        {
        }

        public double HorizontalOffset { get { return this.horizontalOffset; } }
        public double VerticalOffset { get { return this.verticalOffset; } }
        public double ViewportWidth { get { return this.viewport.Width; } }
        public double ViewportHeight { get { return this.viewport.Height; } }
        public double ScrollableWidth { get { return Math.Max(0, this.extent.Width - this.viewport.Width); } }
        public double ScrollableHeight { get { return Math.Max(0, this.extent.Height - this.viewport.Height); } }

        public void ScrollToHorizontalOffset(double offset)
        {
            this.horizontalOffset = FrameworkElement.Clamp(offset, 0, this.ScrollableWidth);
            this.InvalidateArrange();
        }

        public void ScrollToVerticalOffset(double offset)
        {
            this.verticalOffset = FrameworkElement.Clamp(offset, 0, this.ScrollableHeight);
            this.InvalidateArrange();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ScrollViewerAutomationPeer(this);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Both directions are measured without limit, and no scroll bars take up room.
            // Silverlight's ScrollViewer draws scroll bars, and in a direction whose scroll bar is
            // Disabled it limits the content to the viewport.
            this.extent = ContentPresenter.MeasureContent(this.Content, this, this.Padding, new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(Math.Min(this.extent.Width, availableSize.Width), Math.Min(this.extent.Height, availableSize.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.viewport = finalSize;
            this.horizontalOffset = FrameworkElement.Clamp(this.horizontalOffset, 0, this.ScrollableWidth);
            this.verticalOffset = FrameworkElement.Clamp(this.verticalOffset, 0, this.ScrollableHeight);
            UIElement content = this.Content as UIElement;
            if (content != null)
            {
                Thickness p = this.Padding;
                content.Arrange(new Rect(p.Left - this.horizontalOffset, p.Top - this.verticalOffset,
                    Math.Max(0, Math.Max(this.extent.Width, finalSize.Width) - p.Left - p.Right),
                    Math.Max(0, Math.Max(this.extent.Height, finalSize.Height) - p.Top - p.Bottom)));
            }
            return finalSize;
        }
    }

    // Sized from its source's pixels as Stretch says; a source that fails to open raises ImageFailed.
    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(new PropertyChangedCallback(OnSourceChanged)));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public Image()
        {
        }

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public ImageSource Source
        {
            get { return (ImageSource)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)this.GetValue(StretchProperty); }
            set { this.SetValue(StretchProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            BitmapSource bitmap = this.Source as BitmapSource;
            if (bitmap == null || !bitmap.StandInOpened)
                return new Size(0, 0);
            return Viewbox.Scale(new Size(bitmap.StandInPixelWidth, bitmap.StandInPixelHeight), availableSize, this.Stretch);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        // What the tree shows of an image: the file name of its source.
        internal override string StandInText
        {
            get
            {
                BitmapImage bitmap = this.Source as BitmapImage;
                return bitmap == null || bitmap.UriSource == null ? null : IO.Path.GetFileName(bitmap.UriSource.OriginalString);
            }
        }

        private void SourceSettled()
        {
            BitmapSource bitmap = this.Source as BitmapSource;
            if (bitmap == null)
                return;
            this.InvalidateMeasure();
            if (bitmap.StandInError != null && this.ImageFailed != null)
            {
                ExceptionRoutedEventArgs e = new ExceptionRoutedEventArgs(bitmap.StandInError);
                e.OriginalSource = this;
                this.ImageFailed(this, e);
            }
        }

        // Follows the new source; one that already failed is reported (queued) as well.
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image image = (Image)d;
            BitmapSource old = e.OldValue as BitmapSource;
            if (old != null)
                old.StandInSettled -= image.SourceSettled;
            BitmapSource bitmap = e.NewValue as BitmapSource;
            if (bitmap == null)
                return;
            bitmap.StandInSettled += image.SourceSettled;
            if (bitmap.StandInError != null)
                image.Dispatcher.BeginInvoke(new Action(delegate
                {
                    if (image.Source == bitmap)
                        image.SourceSettled();
                }));
        }
    }

    // Scales its child to the room it gets, as Stretch says; the child keeps its own measured size.
    [ContentProperty("Child")]
    public sealed class Viewbox : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Viewbox), null);
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Viewbox), new PropertyMetadata(Stretch.Uniform));

        public Viewbox()
        {
        }

        public UIElement Child
        {
            get { return (UIElement)this.GetValue(ChildProperty); }
            set { this.SetValue(ChildProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)this.GetValue(StretchProperty); }
            set { this.SetValue(StretchProperty, value); }
        }

        internal override IEnumerable<UIElement> StandInChildren
        {
            get { return this.Child == null ? new UIElement[0] : new UIElement[] { this.Child }; }
        }

        internal override void OnStandInPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnStandInPropertyChanged(dp, oldValue, newValue);
            if (dp == ChildProperty)
            {
                this.StandInRemoveChild(oldValue as UIElement);
                this.StandInAddChild(newValue as UIElement);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.Child == null)
                return new Size(0, 0);
            this.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return Scale(this.Child.DesiredSize, availableSize, this.Stretch);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The child is placed at its own size in the top left corner, with no scale applied.
            // Silverlight's Viewbox instead draws the child scaled to the Stretch size.
            if (this.Child != null)
                this.Child.Arrange(new Rect(0, 0, this.Child.DesiredSize.Width, this.Child.DesiredSize.Height));
            return finalSize;
        }

        // The size natural takes in available under stretch (an infinite side does not limit).
        internal static Size Scale(Size natural, Size available, Stretch stretch)
        {
            if (stretch == Stretch.None || natural.Width <= 0 || natural.Height <= 0)
                return natural;
            double sx = double.IsInfinity(available.Width) ? double.NaN : available.Width / natural.Width;
            double sy = double.IsInfinity(available.Height) ? double.NaN : available.Height / natural.Height;
            if (double.IsNaN(sx) && double.IsNaN(sy))
                return natural;
            if (double.IsNaN(sx))
                sx = sy;
            else if (double.IsNaN(sy))
                sy = sx;
            if (stretch == Stretch.Uniform)
                sx = sy = Math.Min(sx, sy);
            else if (stretch == Stretch.UniformToFill)
                sx = sy = Math.Max(sx, sy);
            return new Size(natural.Width * sx, natural.Height * sy);
        }
    }

    public class ToolTip : ContentControl
    {
        public ToolTip()
        {
        }
    }

    // Keeps the tool tip of an element.
    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);

        /// <summary>
        /// The value is only stored, and nothing here ever shows it. Silverlight opens the tool tip
        /// when the pointer rests on the element.
        /// </summary>
        public static void SetToolTip(DependencyObject element, object value)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.SetValue(ToolTipProperty, value);
        }
    }

    public class ProgressBar : RangeBase
    {
        public ProgressBar()
        {
            this.Maximum = 100;
        }

        // What the user sees of a progress bar: how full it is, as a whole percentage ("NaN%" for no value).
        internal override string StandInText
        {
            get
            {
                double range = this.Maximum - this.Minimum;
                double share = range > 0 ? (this.Value - this.Minimum) / range : 0;
                return Math.Round(share * 100).ToString(Globalization.CultureInfo.InvariantCulture) + "%";
            }
        }
    }

    public class Slider : RangeBase
    {
        public Slider()
        {
            this.Maximum = 10;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    // Value stays within Minimum and Maximum; the value asked for is kept and comes back when the range allows it.
    public abstract class RangeBase : Control
    {
        private double minimum;
        private double maximum = 1;
        private double requested;
        private double value;

        protected RangeBase()
        {
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Minimum
        {
            get { return this.minimum; }
            set { this.minimum = value; this.Coerce(); }
        }

        public double Maximum
        {
            get { return Math.Max(this.minimum, this.maximum); }
            set { this.maximum = value; this.Coerce(); }
        }

        public double Value
        {
            get { return this.value; }
            // Any double is accepted here, including NaN and infinities. Silverlight's RangeBase
            // throws ArgumentException for such values of Minimum, Maximum and Value.
            set { this.requested = value; this.Coerce(); }
        }

        private void Coerce()
        {
            double old = this.value;
            this.value = Math.Max(this.minimum, Math.Min(this.Maximum, this.requested));
            if (this.value == old)
                return;
            this.InvalidateMeasure();
            if (this.ValueChanged != null)
            {
                RoutedPropertyChangedEventArgs<double> e = new RoutedPropertyChangedEventArgs<double>(old, this.value);
                e.OriginalSource = this;
                this.ValueChanged(this, e);
            }
        }
    }
}
