// Plain stand-in for the Silverlight runtime: UIElement (tree links, layout entry points, input events, stand-in hooks).
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty UseLayoutRoundingProperty = DependencyProperty.Register("UseLayoutRounding", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty OpacityMaskProperty = DependencyProperty.Register("OpacityMask", typeof(Brush), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register("Effect", typeof(Effect), typeof(UIElement), null);

        private static readonly UIElement[] NoChildren = new UIElement[0];

        private Size desiredSize;

        // The sizes measured since the element last changed, with the desired size each gave: a parent that measures
        // its children several times (as Grid does) does not measure unchanged subtrees again.
        private readonly List<KeyValuePair<Size, Size>> measured = new List<KeyValuePair<Size, Size>>();
        private Size renderSize;
        private Size lastReportedSize;

        protected UIElement()
        {
        }

        public Visibility Visibility
        {
            get { return (Visibility)this.GetValue(VisibilityProperty); }
            set { this.SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)this.GetValue(OpacityProperty); }
            set { this.SetValue(OpacityProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)this.GetValue(RenderTransformProperty); }
            set { this.SetValue(RenderTransformProperty, value); }
        }

        public Point RenderTransformOrigin
        {
            get { return (Point)this.GetValue(RenderTransformOriginProperty); }
            set { this.SetValue(RenderTransformOriginProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)this.GetValue(IsHitTestVisibleProperty); }
            set { this.SetValue(IsHitTestVisibleProperty, value); }
        }

        public bool UseLayoutRounding
        {
            get { return (bool)this.GetValue(UseLayoutRoundingProperty); }
            set { this.SetValue(UseLayoutRoundingProperty, value); }
        }

        public Brush OpacityMask
        {
            get { return (Brush)this.GetValue(OpacityMaskProperty); }
            set { this.SetValue(OpacityMaskProperty, value); }
        }

        public Geometry Clip
        {
            get { return (Geometry)this.GetValue(ClipProperty); }
            set { this.SetValue(ClipProperty, value); }
        }

        public Effect Effect
        {
            get { return (Effect)this.GetValue(EffectProperty); }
            set { this.SetValue(EffectProperty, value); }
        }

        public Size DesiredSize
        {
            get { return this.Visibility == Visibility.Collapsed ? new Size(0, 0) : this.desiredSize; }
        }

        public Size RenderSize
        {
            get { return this.renderSize; }
        }

        // ---- tree ----

        // The parent in the element tree (logical and visual: the stand-in keeps one tree).
        internal DependencyObject StandInParent { get; set; }

        internal override DependencyObject InheritanceParent
        {
            get { return this.StandInParent; }
        }

        // Offset of this element's top-left corner from its parent's, set by Arrange.
        internal Point StandInOffset { get; set; }

        // True while the element is in a tree under the RootVisual (Loaded has been queued for it).
        internal bool IsLive { get; set; }

        // The namescope this element owns (XAML file root or template root), if any.
        internal Xaml.NameScope StandInNameScope { get; set; }

        // The children a user sees (DumpTree) and that layout, Loaded and VisualTreeHelper walk. Override for each
        // element type that has children.
        internal virtual IEnumerable<UIElement> StandInChildren
        {
            get { return NoChildren; }
        }

        // The text the element shows (TextBlock.Text, TextBox.Text, string content ...), or null.
        internal virtual string StandInText
        {
            get { return null; }
        }

        // A user click on this element: ButtonBase raises Click (overridden there); others get MouseLeftButtonDown/Up.
        internal virtual void OnStandInClick()
        {
            MouseButtonEventArgs down = new MouseButtonEventArgs();
            down.OriginalSource = this;
            this.RaiseMouseLeftButtonDown(down);
            MouseButtonEventArgs up = new MouseButtonEventArgs();
            up.OriginalSource = this;
            this.RaiseMouseLeftButtonUp(up);
        }

        // Selects an item (index number or item text) of a selector; false when this element cannot or has no such item.
        internal virtual bool StandInSelect(string item)
        {
            return false;
        }

        // Types text into a text box (sets the text, raises TextChanged); false when this element is no text box.
        internal virtual bool StandInTypeText(string text)
        {
            return false;
        }

        // Makes child a child of this element: sets its parent, and when this element is in the live tree queues
        // Loaded for the child's subtree and a layout pass. Throws when child already has a parent (as Silverlight).
        internal void StandInAddChild(UIElement child)
        {
            if (child == null)
                return;
            this.VerifyStandInAccess();
            if (child.StandInParent != null && child.StandInParent != this)
                throw new InvalidOperationException("Element is already the child of another element.");
            child.StandInParent = this;
            if (this.IsLive)
                LayoutManager.MarkLive(child);
            this.InvalidateMeasure();
        }

        // Undoes StandInAddChild: clears the parent, queues Unloaded for the subtree when it was live.
        internal void StandInRemoveChild(UIElement child)
        {
            if (child == null || child.StandInParent != this)
                return;
            this.VerifyStandInAccess();
            child.StandInParent = null;
            if (child.IsLive)
                LayoutManager.MarkDead(child);
            this.InvalidateMeasure();
        }

        internal override void VerifyStandInAccess()
        {
            if (this.IsLive && !this.Dispatcher.CheckAccess())
                throw new UnauthorizedAccessException("Invalid cross-thread access.");
        }

        internal override void OnStandInPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            // An inherited value (font, ...) changes for the whole subtree.
            if (dp.Inherits)
                this.ForgetMeasures();
            this.InvalidateMeasure();
        }

        private void ForgetMeasures()
        {
            this.measured.Clear();
            foreach (UIElement child in this.StandInChildren)
                child.ForgetMeasures();
        }

        // ---- layout ----

        public void Measure(Size availableSize)
        {
            if (this.Visibility == Visibility.Collapsed)
            {
                this.desiredSize = new Size(0, 0);
                return;
            }
            foreach (KeyValuePair<Size, Size> known in this.measured)
            {
                if (known.Key.Width.Equals(availableSize.Width) && known.Key.Height.Equals(availableSize.Height))
                {
                    this.desiredSize = known.Value;
                    return;
                }
            }
            Size size = this.MeasureCore(availableSize);
            this.desiredSize = new Size(Finite(size.Width), Finite(size.Height));
            this.measured.Add(new KeyValuePair<Size, Size>(availableSize, this.desiredSize));
            if (this.measured.Count > 4)
                this.measured.RemoveAt(0);
        }

        public void Arrange(Rect finalRect)
        {
            if (this.Visibility == Visibility.Collapsed)
            {
                this.StandInOffset = new Point(finalRect.X, finalRect.Y);
                this.SetRenderSize(new Size(0, 0));
                return;
            }
            this.ArrangeCore(finalRect);
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size(0, 0);
        }

        internal virtual void ArrangeCore(Rect finalRect)
        {
            this.StandInOffset = new Point(finalRect.X, finalRect.Y);
            this.SetRenderSize(new Size(finalRect.Width, finalRect.Height));
        }

        internal void SetRenderSize(Size size)
        {
            this.renderSize = size;
            if (size.Width != this.lastReportedSize.Width || size.Height != this.lastReportedSize.Height)
            {
                Size old = this.lastReportedSize;
                this.lastReportedSize = size;
                LayoutManager.SizeChanged(this, old);
            }
        }

        public void InvalidateMeasure()
        {
            for (UIElement e = this; e != null; e = e.StandInParent as UIElement)
                e.measured.Clear();
            if (this.IsLive)
                LayoutManager.Invalidate();
        }

        public void InvalidateArrange()
        {
            this.InvalidateMeasure();
        }

        public void UpdateLayout()
        {
            LayoutManager.UpdateLayout(this);
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Point me = this.StandInAbsoluteOffset();
            Point other = visual == null ? new Point(0, 0) : visual.StandInAbsoluteOffset();
            return new OffsetTransform(me.X - other.X, me.Y - other.Y);
        }

        internal Point StandInAbsoluteOffset()
        {
            double x = 0, y = 0;
            for (UIElement e = this; e != null; e = e.StandInParent as UIElement)
            {
                x += e.StandInOffset.X;
                y += e.StandInOffset.Y;
            }
            return new Point(x, y);
        }

        private static double Finite(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value) ? 0 : Math.Max(0, value);
        }

        // No automation peer unless a subclass makes one.
        protected virtual AutomationPeer OnCreateAutomationPeer()
        {
            return null;
        }

        // ---- input ----

        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        internal void RaiseMouseEnter(MouseEventArgs e)
        {
            if (this.MouseEnter != null)
                this.MouseEnter(this, e);
        }

        internal void RaiseMouseLeave(MouseEventArgs e)
        {
            if (this.MouseLeave != null)
                this.MouseLeave(this, e);
        }

        // Bubbles from this element up the tree until a handler sets Handled.
        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            for (UIElement el = this; el != null && !e.Handled; el = el.StandInParent as UIElement)
            {
                el.OnStandInMouseLeftButtonDown(e);
                if (!e.Handled && el.MouseLeftButtonDown != null)
                    el.MouseLeftButtonDown(el, e);
            }
        }

        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            for (UIElement el = this; el != null && !e.Handled; el = el.StandInParent as UIElement)
            {
                el.OnStandInMouseLeftButtonUp(e);
                if (!e.Handled && el.MouseLeftButtonUp != null)
                    el.MouseLeftButtonUp(el, e);
            }
        }

        internal void RaiseKeyDown(KeyEventArgs e)
        {
            for (UIElement el = this; el != null && !e.Handled; el = el.StandInParent as UIElement)
            {
                el.OnStandInKeyDown(e);
                if (!e.Handled && el.KeyDown != null)
                    el.KeyDown(el, e);
            }
        }

        internal void RaiseKeyUp(KeyEventArgs e)
        {
            for (UIElement el = this; el != null && !e.Handled; el = el.StandInParent as UIElement)
            {
                el.OnStandInKeyUp(e);
                if (!e.Handled && el.KeyUp != null)
                    el.KeyUp(el, e);
            }
        }

        internal void RaiseGotFocus(RoutedEventArgs e)
        {
            for (UIElement el = this; el != null; el = el.StandInParent as UIElement)
            {
                el.OnStandInGotFocus(e);
                if (el.GotFocus != null)
                    el.GotFocus(el, e);
            }
        }

        internal void RaiseLostFocus(RoutedEventArgs e)
        {
            for (UIElement el = this; el != null; el = el.StandInParent as UIElement)
            {
                el.OnStandInLostFocus(e);
                if (el.LostFocus != null)
                    el.LostFocus(el, e);
            }
        }

        // Class handlers, run before the instance handlers at each element (Control maps them to its On* virtuals).
        internal virtual void OnStandInMouseLeftButtonDown(MouseButtonEventArgs e) { }
        internal virtual void OnStandInMouseLeftButtonUp(MouseButtonEventArgs e) { }
        internal virtual void OnStandInKeyDown(KeyEventArgs e) { }
        internal virtual void OnStandInKeyUp(KeyEventArgs e) { }
        internal virtual void OnStandInGotFocus(RoutedEventArgs e) { }
        internal virtual void OnStandInLostFocus(RoutedEventArgs e) { }

        private sealed class OffsetTransform : GeneralTransform
        {
            private readonly double x;
            private readonly double y;

            public OffsetTransform(double x, double y)
            {
                this.x = x;
                this.y = y;
            }

            internal override Point TransformPoint(Point point)
            {
                return new Point(point.X + this.x, point.Y + this.y);
            }
        }
    }
}
