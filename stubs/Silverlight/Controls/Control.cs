// Plain stand-in for the Silverlight runtime: Control (templates, default styles, focus), ContentControl, UserControl, ContentPresenter.
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    // The text properties that Control, TextBlock and text elements share and that inherit down the tree.
    internal static class TextProperties
    {
        internal static readonly DependencyProperty FontSize = DependencyProperty.RegisterInherited("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0));
        internal static readonly DependencyProperty FontFamily = DependencyProperty.RegisterInherited("FontFamily", typeof(FontFamily), typeof(Control), new PropertyMetadata(new FontFamily("Portable User Interface")));
        internal static readonly DependencyProperty FontWeight = DependencyProperty.RegisterInherited("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        internal static readonly DependencyProperty FontStyle = DependencyProperty.RegisterInherited("FontStyle", typeof(FontStyle), typeof(Control), new PropertyMetadata(FontStyles.Normal));
        internal static readonly DependencyProperty Foreground = DependencyProperty.RegisterInherited("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
    }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = TextProperties.FontSize;
        public static readonly DependencyProperty FontFamilyProperty = TextProperties.FontFamily;
        public static readonly DependencyProperty FontWeightProperty = TextProperties.FontWeight;
        public static readonly DependencyProperty FontStyleProperty = TextProperties.FontStyle;
        public static readonly DependencyProperty ForegroundProperty = TextProperties.Foreground;
        /// <summary>
        /// IsEnabled is a plain local value in this stub, so disabling a control leaves its child
        /// controls enabled; Silverlight makes a child's IsEnabled false while an ancestor control
        /// is disabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty TabIndexProperty = DependencyProperty.Register("TabIndex", typeof(int), typeof(Control), new PropertyMetadata(int.MaxValue));
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Center));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), new PropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty DefaultStyleKeyProperty = DependencyProperty.Register("DefaultStyleKey", typeof(object), typeof(Control), null);

        private static Control focused;

        private bool defaultStyleApplied;
        private ControlTemplate appliedTemplate;
        private UIElement templateRoot;

        public Control()
        {
        }

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)this.GetValue(BorderBrushProperty); }
            set { this.SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)this.GetValue(BorderThicknessProperty); }
            set { this.SetValue(BorderThicknessProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)this.GetValue(PaddingProperty); }
            set { this.SetValue(PaddingProperty, value); }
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

        public bool IsEnabled
        {
            get { return (bool)this.GetValue(IsEnabledProperty); }
            set { this.SetValue(IsEnabledProperty, value); }
        }

        public bool IsTabStop
        {
            get { return (bool)this.GetValue(IsTabStopProperty); }
            set { this.SetValue(IsTabStopProperty, value); }
        }

        public int TabIndex
        {
            get { return (int)this.GetValue(TabIndexProperty); }
            set { this.SetValue(TabIndexProperty, value); }
        }

        public ControlTemplate Template
        {
            get { return (ControlTemplate)this.GetValue(TemplateProperty); }
            set { this.SetValue(TemplateProperty, value); }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)this.GetValue(HorizontalContentAlignmentProperty); }
            set { this.SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)this.GetValue(VerticalContentAlignmentProperty); }
            set { this.SetValue(VerticalContentAlignmentProperty, value); }
        }

        protected object DefaultStyleKey
        {
            get { return this.GetValue(DefaultStyleKeyProperty); }
            set { this.SetValue(DefaultStyleKeyProperty, value); }
        }

        // The root of the applied template, if any.
        internal UIElement StandInTemplateRoot
        {
            get { return this.templateRoot; }
        }

        // The control that has the focus in this plug-in instance.
        internal static Control StandInFocused
        {
            get { return focused; }
        }

        internal override IEnumerable<UIElement> StandInChildren
        {
            get
            {
                if (this.templateRoot != null)
                    yield return this.templateRoot;
            }
        }

        public bool Focus()
        {
            if (!this.IsEnabled || !this.IsTabStop || !this.IsLive || !IsShown(this))
                return false;
            if (focused == this)
                return true;
            // Focus events are raised synchronously here, before Focus returns; Silverlight raises
            // GotFocus and LostFocus asynchronously.
            Control old = focused;
            focused = this;
            if (old != null)
            {
                RoutedEventArgs lost = new RoutedEventArgs();
                lost.OriginalSource = old;
                old.RaiseLostFocus(lost);
            }
            RoutedEventArgs got = new RoutedEventArgs();
            got.OriginalSource = this;
            this.RaiseGotFocus(got);
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            if (this.templateRoot == null || this.templateRoot.StandInNameScope == null)
                return null;
            return this.templateRoot.StandInNameScope.Find(childName) as DependencyObject;
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }

        internal override void OnStandInMouseLeftButtonDown(MouseButtonEventArgs e) { this.OnMouseLeftButtonDown(e); }
        internal override void OnStandInMouseLeftButtonUp(MouseButtonEventArgs e) { this.OnMouseLeftButtonUp(e); }
        internal override void OnStandInKeyDown(KeyEventArgs e) { this.OnKeyDown(e); }
        internal override void OnStandInKeyUp(KeyEventArgs e) { this.OnKeyUp(e); }
        internal override void OnStandInGotFocus(RoutedEventArgs e) { this.OnGotFocus(e); }
        internal override void OnStandInLostFocus(RoutedEventArgs e) { this.OnLostFocus(e); }

        // Applies the default style (found by DefaultStyleKey) once, then instantiates the template when it changed,
        // and calls OnApplyTemplate.
        internal override void StandInApplyTemplate()
        {
            if (!this.defaultStyleApplied)
            {
                this.defaultStyleApplied = true;
                object key = this.DefaultStyleKey;
                Style style = key == null ? null : Xaml.XamlLoader.FindDefaultStyle(key);
                if (style != null)
                    style.ApplyTo(this);
            }
            ControlTemplate template = this.Template;
            if (template == this.appliedTemplate)
                return;
            if (this.templateRoot != null)
            {
                this.StandInRemoveChild(this.templateRoot);
                this.templateRoot = null;
            }
            this.appliedTemplate = template;
            if (template == null)
                return;
            this.BeforeTemplateApplied();
            this.templateRoot = template.StandInLoadContent(this) as UIElement;
            if (this.templateRoot != null)
                this.StandInAddChild(this.templateRoot);
            this.OnApplyTemplate();
        }

        internal virtual void BeforeTemplateApplied()
        {
        }

        // Visible through all ancestors.
        internal static bool IsShown(UIElement element)
        {
            for (UIElement e = element; e != null; e = e.StandInParent as UIElement)
                if (e.Visibility == Visibility.Collapsed)
                    return false;
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        /// <summary>
        /// ContentControl and ContentPresenter have no ContentTemplate in this stub, so content
        /// that is not an element always shows as its ToString() text; Silverlight builds it from
        /// the ContentTemplate when one is set.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), null);

        public ContentControl()
        {
        }

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        // The ContentPresenter of the applied template that shows the content.
        internal ContentPresenter StandInPresenter { get; set; }

        internal override IEnumerable<UIElement> StandInChildren
        {
            get
            {
                if (this.StandInTemplateRoot != null)
                    return base.StandInChildren;
                UIElement content = this.Content as UIElement;
                return content == null ? new UIElement[0] : new UIElement[] { content };
            }
        }

        internal override string StandInText
        {
            get
            {
                object content = this.Content;
                return content == null || content is UIElement ? null : content.ToString();
            }
        }

        internal override void OnStandInPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnStandInPropertyChanged(dp, oldValue, newValue);
            if (dp != ContentProperty)
                return;
            if (this.StandInPresenter != null)
            {
                this.StandInPresenter.Content = newValue;
                return;
            }
            this.StandInRemoveChild(oldValue as UIElement);
            this.StandInAddChild(newValue as UIElement);
        }

        // The content moves from this control to the template's ContentPresenter.
        internal override void BeforeTemplateApplied()
        {
            if (this.StandInPresenter == null)
                this.StandInRemoveChild(this.Content as UIElement);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.StandInTemplateRoot != null)
                return base.MeasureOverride(availableSize);
            return ContentPresenter.MeasureContent(this.Content, this, this.Padding, availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.StandInTemplateRoot != null)
                return base.ArrangeOverride(finalSize);
            ContentPresenter.ArrangeContent(this.Content, this.Padding, finalSize);
            return finalSize;
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), null);

        public UserControl()
        {
        }

        public UIElement Content
        {
            get { return (UIElement)this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        internal override IEnumerable<UIElement> StandInChildren
        {
            get
            {
                UIElement content = this.Content;
                return content == null ? new UIElement[0] : new UIElement[] { content };
            }
        }

        internal override void OnStandInPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnStandInPropertyChanged(dp, oldValue, newValue);
            if (dp == ContentProperty)
            {
                this.StandInRemoveChild(oldValue as UIElement);
                this.StandInAddChild(newValue as UIElement);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return ContentPresenter.MeasureContent(this.Content, this, this.Padding, availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ContentPresenter.ArrangeContent(this.Content, this.Padding, finalSize);
            return finalSize;
        }
    }

    // Shows a content object: an element as its child, anything else as text. Inside a ContentControl's template it
    // shows that control's Content.
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), null);

        public ContentPresenter()
        {
        }

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        internal override IEnumerable<UIElement> StandInChildren
        {
            get
            {
                UIElement content = this.Content as UIElement;
                return content == null ? new UIElement[0] : new UIElement[] { content };
            }
        }

        internal override string StandInText
        {
            get
            {
                object content = this.Content;
                return content == null || content is UIElement ? null : content.ToString();
            }
        }

        // Called by the XAML loader for a presenter inside a ContentControl's template.
        internal void AttachTo(ContentControl owner)
        {
            owner.StandInPresenter = this;
            this.Content = owner.Content;
        }

        internal override void OnStandInPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnStandInPropertyChanged(dp, oldValue, newValue);
            if (dp == ContentProperty)
            {
                this.StandInRemoveChild(oldValue as UIElement);
                this.StandInAddChild(newValue as UIElement);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureContent(this.Content, this, new Thickness(), availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ArrangeContent(this.Content, new Thickness(), finalSize);
            return finalSize;
        }

        internal static Size MeasureContent(object content, DependencyObject fontSource, Thickness padding, Size availableSize)
        {
            double pw = padding.Left + padding.Right, ph = padding.Top + padding.Bottom;
            Size inner = new Size(Math.Max(0, availableSize.Width - pw), Math.Max(0, availableSize.Height - ph));
            Size size;
            UIElement element = content as UIElement;
            if (element != null)
            {
                element.Measure(inner);
                size = element.DesiredSize;
            }
            else if (content != null)
            {
                // Text is measured with FontSize only; the family, weight and style that
                // Silverlight's text layout uses don't reach this measure.
                size = TextMeasure.Measure(content.ToString(), (double)fontSource.GetValue(TextProperties.FontSize), false, inner.Width);
            }
            else
            {
                size = new Size(0, 0);
            }
            return new Size(size.Width + pw, size.Height + ph);
        }

        internal static void ArrangeContent(object content, Thickness padding, Size finalSize)
        {
            UIElement element = content as UIElement;
            if (element != null)
            {
                element.Arrange(new Rect(padding.Left, padding.Top,
                    Math.Max(0, finalSize.Width - padding.Left - padding.Right),
                    Math.Max(0, finalSize.Height - padding.Top - padding.Bottom)));
            }
        }
    }
}
