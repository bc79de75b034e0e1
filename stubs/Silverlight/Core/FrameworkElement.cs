// Plain stand-in for the Silverlight runtime: FrameworkElement (sizes, margins, alignment, names, resources, layout).
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows
{
    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(new PropertyChangedCallback(OnStyleChanged)));
        public static readonly DependencyProperty LanguageProperty = DependencyProperty.RegisterInherited("Language", typeof(XmlLanguage), typeof(FrameworkElement), null);
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);
        public static readonly DependencyProperty FlowDirectionProperty = DependencyProperty.RegisterInherited("FlowDirection", typeof(FlowDirection), typeof(FrameworkElement), null);

        private ResourceDictionary resources;
        private Size unclippedDesiredSize;

        protected FrameworkElement()
        {
        }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        public double Width
        {
            get { return (double)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)this.GetValue(HeightProperty); }
            set { this.SetValue(HeightProperty, value); }
        }

        public double MinWidth
        {
            get { return (double)this.GetValue(MinWidthProperty); }
            set { this.SetValue(MinWidthProperty, value); }
        }

        public double MinHeight
        {
            get { return (double)this.GetValue(MinHeightProperty); }
            set { this.SetValue(MinHeightProperty, value); }
        }

        public double MaxHeight
        {
            get { return (double)this.GetValue(MaxHeightProperty); }
            set { this.SetValue(MaxHeightProperty, value); }
        }

        public double ActualWidth
        {
            get { return this.RenderSize.Width; }
        }

        public double ActualHeight
        {
            get { return this.RenderSize.Height; }
        }

        public Thickness Margin
        {
            get { return (Thickness)this.GetValue(MarginProperty); }
            set { this.SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)this.GetValue(HorizontalAlignmentProperty); }
            set { this.SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)this.GetValue(VerticalAlignmentProperty); }
            set { this.SetValue(VerticalAlignmentProperty, value); }
        }

        public string Name
        {
            get { return (string)this.GetValue(NameProperty); }
            set { this.SetValue(NameProperty, value); }
        }

        public object Tag
        {
            get { return this.GetValue(TagProperty); }
            set { this.SetValue(TagProperty, value); }
        }

        public Style Style
        {
            get { return (Style)this.GetValue(StyleProperty); }
            set { this.SetValue(StyleProperty, value); }
        }

        public XmlLanguage Language
        {
            get { return (XmlLanguage)this.GetValue(LanguageProperty); }
            set { this.SetValue(LanguageProperty, value); }
        }

        public Cursor Cursor
        {
            get { return (Cursor)this.GetValue(CursorProperty); }
            set { this.SetValue(CursorProperty, value); }
        }

        public FlowDirection FlowDirection
        {
            get { return (FlowDirection)this.GetValue(FlowDirectionProperty); }
            set { this.SetValue(FlowDirectionProperty, value); }
        }

        public DependencyObject Parent
        {
            get { return this.StandInParent; }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (this.resources == null)
                {
                    this.resources = new ResourceDictionary();
                    this.resources.Owner = this;
                }
                return this.resources;
            }
            set
            {
                this.resources = value;
                if (value != null)
                    value.Owner = this;
            }
        }

        internal bool HasResources
        {
            get { return this.resources != null; }
        }

        public object FindName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            for (UIElement e = this; e != null; e = e.StandInParent as UIElement)
            {
                if (e.StandInNameScope != null)
                    return e.StandInNameScope.Find(name);
            }
            return null;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            Size desired = new Size(0, 0);
            foreach (UIElement child in this.StandInChildren)
            {
                child.Measure(availableSize);
                desired.Width = Math.Max(desired.Width, child.DesiredSize.Width);
                desired.Height = Math.Max(desired.Height, child.DesiredSize.Height);
            }
            return desired;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.StandInChildren)
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }

        // Control applies its template here (before measuring), as Silverlight does during layout.
        internal virtual void StandInApplyTemplate()
        {
        }

        internal override Size MeasureCore(Size availableSize)
        {
            this.StandInApplyTemplate();
            Thickness m = this.Margin;
            double mw = m.Left + m.Right, mh = m.Top + m.Bottom;
            double minW, maxW, minH, maxH;
            this.Limits(out minW, out maxW, out minH, out maxH);
            Size inner = new Size(
                Clamp(Math.Max(0, availableSize.Width - mw), minW, maxW),
                Clamp(Math.Max(0, availableSize.Height - mh), minH, maxH));
            Size desired = this.MeasureOverride(inner);
            double w = Clamp(Finite(desired.Width), minW, maxW);
            double h = Clamp(Finite(desired.Height), minH, maxH);
            this.unclippedDesiredSize = new Size(w, h);
            w = Math.Min(w + mw, availableSize.Width);
            h = Math.Min(h + mh, availableSize.Height);
            return new Size(Math.Max(0, w), Math.Max(0, h));
        }

        internal override void ArrangeCore(Rect finalRect)
        {
            Thickness m = this.Margin;
            double clientW = Math.Max(0, finalRect.Width - m.Left - m.Right);
            double clientH = Math.Max(0, finalRect.Height - m.Top - m.Bottom);
            double minW, maxW, minH, maxH;
            this.Limits(out minW, out maxW, out minH, out maxH);
            double w = clientW, h = clientH;
            if (this.HorizontalAlignment != HorizontalAlignment.Stretch || w < this.unclippedDesiredSize.Width)
                w = this.unclippedDesiredSize.Width;
            if (this.VerticalAlignment != VerticalAlignment.Stretch || h < this.unclippedDesiredSize.Height)
                h = this.unclippedDesiredSize.Height;
            w = Clamp(w, minW, maxW);
            h = Clamp(h, minH, maxH);
            Size render = this.ArrangeOverride(new Size(w, h));
            render = new Size(Clamp(Finite(render.Width), 0, maxW), Clamp(Finite(render.Height), 0, maxH));
            double x = finalRect.X + m.Left, y = finalRect.Y + m.Top;
            double freeW = clientW - render.Width, freeH = clientH - render.Height;
            switch (this.HorizontalAlignment)
            {
                case HorizontalAlignment.Right: x += freeW; break;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch: x += freeW / 2; break;
            }
            switch (this.VerticalAlignment)
            {
                case VerticalAlignment.Bottom: y += freeH; break;
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch: y += freeH / 2; break;
            }
            this.StandInOffset = new Point(x, y);
            this.SetRenderSize(render);
        }

        private void Limits(out double minW, out double maxW, out double minH, out double maxH)
        {
            minW = Finite(this.MinWidth);
            // This stub has no MaxWidth, so unless Width is set the width bound is infinity,
            // whereas Silverlight also caps the width at MaxWidth.
            maxW = double.PositiveInfinity;
            double width = this.Width;
            if (!double.IsNaN(width))
                minW = maxW = Clamp(width, minW, maxW);
            minH = Finite(this.MinHeight);
            maxH = Math.Max(minH, double.IsNaN(this.MaxHeight) ? double.PositiveInfinity : this.MaxHeight);
            double height = this.Height;
            if (!double.IsNaN(height))
                minH = maxH = Clamp(height, minH, maxH);
        }

        internal static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        private static double Finite(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value) ? 0 : Math.Max(0, value);
        }

        internal void RaiseLoaded()
        {
            if (this.Loaded != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();
                e.OriginalSource = this;
                this.Loaded(this, e);
            }
        }

        /// <summary>
        /// The previous size is accepted but dropped, because the event arguments here hold only
        /// NewSize.
        /// </summary>
        internal void RaiseSizeChanged(Size previous, Size current)
        {
            if (this.SizeChanged != null)
            {
                SizeChangedEventArgs e = new SizeChangedEventArgs(current);
                e.OriginalSource = this;
                this.SizeChanged(this, e);
            }
        }

        internal bool RaiseLayoutUpdated()
        {
            if (this.LayoutUpdated == null)
                return false;
            this.LayoutUpdated(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// The new style's setters are written once, when Style changes; values set by a replaced
        /// style stay set, whereas Silverlight drops them when the style changes.
        /// </summary>
        private static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Style style = e.NewValue as Style;
            if (style != null)
                style.ApplyTo((FrameworkElement)d);
        }
    }
}
