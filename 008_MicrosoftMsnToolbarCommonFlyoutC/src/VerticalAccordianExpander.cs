namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Represents a control that can expand or collapse its view.
    /// </summary>
    [TemplatePart(Name = AccordianRoot, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = AccordianHeader, Type = typeof(ContentControl))]
    [TemplatePart(Name = AccordianHeaderGrid, Type = typeof(Grid))]
    [TemplatePart(Name = AccordianContent, Type = typeof(ContentControl))]
    [TemplatePart(Name = AccordianToggle, Type = typeof(ToggleButton))]
    public class VerticalAccordianExpander : ContentControl
    {
        /// <summary>
        /// Identifies the HeaderContent dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty =
            DependencyProperty.Register("HeaderContent", typeof(object), typeof(VerticalAccordianExpander), null);

        /// <summary>
        /// Identifies the IsOpened dependency property.
        /// </summary>
        public static readonly DependencyProperty IsOpenedProperty =
            DependencyProperty.Register("IsOpened", typeof(bool), typeof(VerticalAccordianExpander), null);

        /// <summary>
        /// Identifies the ScreenReaderText dependency property.
        /// </summary>
        public static readonly DependencyProperty ScreenReaderTextProp =
            DependencyProperty.Register("ScreenReaderText", typeof(UIElement), typeof(VerticalAccordianExpander), null);

        /// <summary>
        /// Defines the accordian root.
        /// </summary>
        private const string AccordianRoot = "accordianRoot";

        /// <summary>
        /// Defines the accordian header grid.
        /// </summary>
        private const string AccordianHeaderGrid = "accordianHeaderGrid";

        /// <summary>
        /// Defines the accordian header.
        /// </summary>
        private const string AccordianHeader = "accordianHeader";

        /// <summary>
        /// Defines the accordian content.
        /// </summary>
        private const string AccordianContent = "accordianContent";

        /// <summary>
        /// Defines the accordian toggle.
        /// </summary>
        private const string AccordianToggle = "accordianToggle";

        /// <summary>
        /// Defines the expended height.
        /// </summary>
        private double contentHeight;

        /// <summary>
        /// Defines the accordian root.
        /// </summary>
        private FrameworkElement accordianRoot;

        /// <summary>
        /// Defines the accordian header grid.
        /// </summary>
        private Grid accordianHeaderGrid;

        /// <summary>
        /// Defines the accordian header.
        /// </summary>
        private ContentControl accordianHeader;

        /// <summary>
        /// Defines the accordian content.
        /// </summary>
        private ContentControl accordianContent;

        /// <summary>
        /// Defines the accordian toggle.
        /// </summary>
        private ToggleButton accordianToggle;

        /// <summary>
        /// Defines the accordian state.
        /// </summary>
        private Storyboard accordianState = new Storyboard();

        /// <summary>
        /// Defines the accordian state start.
        /// </summary>
        private EasingDoubleKeyFrame accordianStateStart = new EasingDoubleKeyFrame();

        /// <summary>
        /// Defines the accordian state end.
        /// </summary>
        private EasingDoubleKeyFrame accordianStateEnd = new EasingDoubleKeyFrame();

        /// <summary>
        /// Defines whether the header is visible.
        /// </summary>
        private bool headerVisible = true;

        /// <summary>
        /// Defines the easing.
        /// </summary>
        private double easingTime = 400;

        /// <summary>
        /// Initializes a new instance of the VerticalAccordianExpander class.
        /// </summary>
        public VerticalAccordianExpander()
        {
            // The default template is looked up by this key, and OnApplyTemplate depends on the
            // named parts in that template.
            this.DefaultStyleKey = typeof(VerticalAccordianExpander);
        }

        /// <summary>
        /// Gets or sets the header content.
        /// </summary>
        /// <value>The header content.</value>
        public object HeaderContent
        {
            get { return this.GetValue(HeaderContentProperty); }
            set { this.SetValue(HeaderContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is opened.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is opened; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpened
        {
            // Once the template supplies the toggle, its IsChecked is the source of truth and
            // IsOpenedProperty is ignored. A null (indeterminate) IsChecked reads as closed.
            get
            {
                if (this.accordianToggle != null)
                {
                    return this.accordianToggle.IsChecked == true;
                }
                else
                {
                    return (bool)this.GetValue(IsOpenedProperty);
                }
            }

            set
            {
                // Before the template is applied, the value is only stored in the dependency
                // property, and OnApplyTemplate copies it onto the toggle. After that, setting
                // IsChecked raises Checked or Unchecked, which runs the animation.
                if (this.accordianToggle != null)
                {
                    this.accordianToggle.IsChecked = value;
                }
                else
                {
                    this.SetValue(IsOpenedProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the screen reader text.
        /// </summary>
        /// <value>
        /// The screen reader text.
        /// </value>
        public UIElement ScreenReaderText
        {
            get { return (UIElement)this.GetValue(ScreenReaderTextProp); }
            set { this.SetValue(ScreenReaderTextProp, value); }
        }

        /// <summary>
        /// Gets the accordian toggle.
        /// </summary>
        /// <value>The accordian toggle button.</value>
        public ToggleButton AccordianToggleButton
        {
            get { return this.accordianToggle; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the header is visible or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if header is visible; otherwise, <c>false</c>.
        /// </value>
        public bool HeaderVisible
        {
            get
            {
                return this.headerVisible;
            }

            set
            {
                // The value is kept even when the grid does not exist yet, so OnApplyTemplate can
                // apply it later.
                this.headerVisible = value;
                if (this.accordianHeaderGrid != null)
                {
                    this.accordianHeaderGrid.Visibility = this.headerVisible ?
                    Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets or sets the easing animation time.
        /// </summary>
        /// <value>
        /// The easing animation time.
        /// </value>
        public double EasingTime
        {
            get
            {
                return this.easingTime;
            }

            set
            {
                // Only the end frame's time changes and the start frame stays at 0, so this is the
                // whole duration in milliseconds. For example, 250 gives a 250 ms slide. The new
                // time takes effect on the next Begin.
                this.easingTime = value;
                this.accordianStateEnd.KeyTime = TimeSpan.FromMilliseconds(this.easingTime);
            }
        }

        /// <summary>
        /// On apply template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The other parts are looked up only when the root is found. A template without the
            // root leaves every part null and skips the remaining wiring.
            this.accordianRoot = this.GetTemplateChild(AccordianRoot) as FrameworkElement;

            if (this.accordianRoot != null)
            {
                // The template is expected to define "MouseOver" and "Normal" visual states.
                this.MouseEnter += (object o, MouseEventArgs e) =>
                {
                    VisualStateManager.GoToState(this, "MouseOver", true);
                };

                this.MouseLeave += (object o, MouseEventArgs e) =>
                {
                    VisualStateManager.GoToState(this, "Normal", true);
                };

                this.accordianHeaderGrid = this.GetTemplateChild(AccordianHeaderGrid) as Grid;
                this.accordianHeader = this.GetTemplateChild(AccordianHeader) as ContentControl;
                // The header is not a tab stop, so the toggle is the expander's only keyboard
                // stop.
                this.accordianHeader.IsTabStop = false;
                this.accordianContent = this.GetTemplateChild(AccordianContent) as ContentControl;
                this.accordianToggle = this.GetTemplateChild(AccordianToggle) as ToggleButton;
                this.accordianToggle.IsTabStop = true;
            }

            if (this.accordianContent != null)
            {
                // The storyboard animates the content's Height between two key frames. The Checked
                // and Unchecked handlers rewrite both frame values before every Begin.
                DoubleAnimationUsingKeyFrames m = new DoubleAnimationUsingKeyFrames();
                m.BeginTime = new Nullable<TimeSpan>(TimeSpan.FromMilliseconds(0));
                Storyboard.SetTarget(this.accordianState, this.accordianContent);
                Storyboard.SetTargetProperty(this.accordianState, new PropertyPath(ContentControl.HeightProperty));
                QuarticEase quarticEase = new QuarticEase();
                quarticEase.EasingMode = EasingMode.EaseOut;

                // Both frames start at 0 here. The real heights are filled in when the toggle
                // changes.
                this.accordianStateStart.Value = 0;
                this.accordianStateStart.KeyTime = TimeSpan.FromMilliseconds(0);

                this.accordianStateEnd.Value = 0;
                this.accordianStateEnd.KeyTime = TimeSpan.FromMilliseconds(this.EasingTime);
                // With EaseOut, most of the movement happens early and it slows toward the end.
                this.accordianStateEnd.EasingFunction = quarticEase;

                m.KeyFrames.Add(this.accordianStateStart);
                m.KeyFrames.Add(this.accordianStateEnd);

                this.accordianState.Children.Add(m);
                this.accordianState.Completed += (object o, EventArgs e) =>
                {
                    // When open, Height goes back to NaN (auto), so the content follows later size
                    // changes instead of keeping the measured pixel height. When closed, it is
                    // collapsed so it takes no layout space.
                    if (this.IsOpened)
                    {
                        if (this.accordianContent != null)
                        {
                            this.accordianState.Stop();
                            this.accordianContent.Height = double.NaN;
                            this.accordianContent.UpdateLayout();
                        }
                    }
                    else
                    {
                        this.accordianContent.Visibility = Visibility.Collapsed;
                    }
                };
            }

            if (this.accordianToggle != null)
            {
                // This pushes the value stored before the template existed onto the toggle. It
                // runs before the Checked and Unchecked handlers are attached, so the initial
                // state is applied without animation.
                this.accordianToggle.IsChecked = (bool)this.GetValue(IsOpenedProperty);
                if (!this.IsOpened)
                {
                    // Starting closed sets the height to 0 at once, without animating.
                    this.accordianContent.Height = 0;
                    this.accordianContent.UpdateLayout();
                }

                this.accordianToggle.Checked += (object o, RoutedEventArgs e) =>
                {
                    this.IsOpened = true;
                    if (this.accordianContent != null)
                    {
                        // The content must be visible before it is measured, because a collapsed
                        // element measures as zero height.
                        this.accordianContent.Visibility = Visibility.Visible;
                        // Stopping first lets a reversal in mid-animation restart cleanly from the
                        // newly set start value.
                        this.accordianState.Stop();
                        this.UpdateContentHeight();
                        this.accordianStateStart.Value = 0;
                        this.accordianStateEnd.Value = this.contentHeight;
                        this.accordianState.Begin();
                    }

                    VisualStateManager.GoToState(this, "Expanded", true);
                };

                this.accordianToggle.Unchecked += (object o, RoutedEventArgs e) =>
                {
                    this.IsOpened = false;

                    if (this.accordianContent != null)
                    {
                        this.accordianState.Stop();
                        // After opening, Height is NaN, so ActualHeight is the pixel value the
                        // collapse animation can start from.
                        this.accordianStateStart.Value = this.accordianContent.ActualHeight;
                        this.accordianStateEnd.Value = 0;
                        this.accordianState.Begin();
                    }

                    VisualStateManager.GoToState(this, "Collapsed", true);
                };
            }

            // Clicking anywhere on the header row flips the toggle, as if the toggle itself were
            // clicked.
            if (this.accordianHeaderGrid != null && this.accordianToggle != null)
            {
                this.accordianHeaderGrid.IsHitTestVisible = true;
                this.accordianHeaderGrid.MouseLeftButtonDown += (object o, MouseButtonEventArgs e) =>
                {
                    this.accordianToggle.IsChecked = !this.accordianToggle.IsChecked;
                    // Focus is deferred through the dispatcher so it runs after the current mouse
                    // input has been processed.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.accordianToggle.Focus();
                    }));
                };

                this.accordianHeaderGrid.Visibility = this.HeaderVisible ?
                Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// When overridden in a derived class, returns class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer" /> subclass to return in the <see cref="M:System.Windows.UIElement.OnCreateAutomationPeer" /> method.
        /// </summary>
        /// <returns>
        /// Represents a class-specific <see cref="T:System.Windows.Automation.Peers.AutomationPeer" /> subclass to return.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new VerticalAccordionExpanderAutomationPeer(this);
        }

        /// <summary>
        /// Updates the height of the content.
        /// </summary>
        private void UpdateContentHeight()
        {
            // NaN means auto height. UpdateLayout forces a synchronous measure, so ActualHeight
            // already holds the content's natural height when it is read.
            this.accordianContent.Height = double.NaN;
            this.accordianContent.UpdateLayout();
            this.contentHeight = this.accordianContent.ActualHeight;
        }
    }
}
