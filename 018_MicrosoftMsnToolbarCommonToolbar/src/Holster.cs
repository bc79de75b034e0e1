using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// The Holster, or Tackle Box, is a Panel control that contains its
    /// children in a horizontal or vertical line, as determined by the
    /// Orientation property.  The children are always placed at their
    /// natural size.
    /// </summary>
    public class Holster : Panel
    {
        /// <summary>
        /// Default spacing of 2 between children at a scale of 1.
        /// </summary>
        public Holster()
            : this(1.0, 1.0, 2.0)
        {
        }
        public Holster(double spacing)
            : this(1.0, 1, spacing)
        {
        }

        /// <summary>
        /// Creates a Holster with the given dpi scales and spacing between children.
        /// </summary>
        public Holster(double dpiXscale, double dpiYscale, double spacing)
        {
            this.dpiXscale = dpiXscale;
            this.dpiYscale = dpiYscale;
            this.spacing = spacing;
            // Cached as a Size so UpdateLocation can step by the spacing in either orientation.
            this.spacingSize = new Size(spacing, spacing);
        }

        /// <summary>
        /// How the Holster's children are oriented.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation",
            typeof(Orientation),
            typeof(Holster),
            new PropertyMetadata(OnOrientationChanged));

        /// <summary>
        /// The Orientation has changed.
        /// </summary>
        public event System.Action<Orientation> OrientationChanged = delegate { };

        /// <summary>
        /// The overflow button is added to Children the first time MeasureOverride runs, and is
        /// placed after the last child that fits.
        /// </summary>
        public UIElement Overflow { get; set; }
        public Orientation Orientation
        {
            get
            {
                return (Orientation)(this.GetValue(OrientationProperty));
            }
            set
            {
                this.SetValue(OrientationProperty, value);
            }
        }
        /// <summary>
        /// Rebuilt on every arrange pass, so it holds the children that did not fit in the most
        /// recent layout.
        /// </summary>
        public List<UIElement> OverflowChildren { get { return overFlowChildren; } }
        public UIElement DropIndicator { get; set; }
        public double DpiXScale { get { return dpiXscale; } }

        public double DpiYScale { get { return dpiYscale; } }

        /// <summary>
        /// Adding or removing the indicator changes Children, which makes the panel lay itself out
        /// again.
        /// </summary>
        public bool ShowDropIndicator
        {
            set
            {
                if (value != showDropIndicator)
                {
                    showDropIndicator = value;

                    if (value)
                    {
                        // DropIndicator must be set first; adding a null child fails.
                        this.Children.Add(DropIndicator);
                    }
                    else
                    {
                        this.Children.Remove(DropIndicator);
                    }
                }
            }
        }

        /// <summary>
        /// Set during arrange to the number of children placed before the first one sent to
        /// overflow, or to all children when none overflow.
        /// </summary>
        public int VisibleChildrenCount { get; private set; }

        /// <summary>
        /// A value of 0 puts the indicator before the first child; a value of n puts it after the
        /// n-th laid-out child.
        /// </summary>
        public int DropIndicatorPosition
        {
            set
            {
                if (value != dropIndicatorPosition)
                {
                    dropIndicatorPosition = value;

                    if (showDropIndicator)
                    {
                        //Remove and Add DropIndicator from Children
                        //so they can be rearranged in ArrangeOverride
                        this.Children.Remove(DropIndicator);
                        // Removing and re-adding the indicator forces a new layout even though the
                        // set of children stays the same.
                        this.Children.Add(DropIndicator);
                    }
                }
            }
        }

        /// <summary>
        /// Children added here that end up with zero size are not treated as overflowing, so they
        /// never go into OverflowChildren or switch the overflow button on.
        /// </summary>
        public void ExcludeFromOverflow(UIElement child)
        {
            if (child != null)
            {
                overFlowExclusion.Add(child);
            }
        }

        /// <summary>
        /// Returns the Drop Indicator Position during drag and drop.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public int GetIndicatorPosition(Point location)
        {
            // Counts the children whose midpoint lies before the pointer, stopping at
            // VisibleChildrenCount so a drop cannot land inside the overflow.
            int position = 0;

            for (int i = 0; i < this.Children.Count; i++)
            {
                var fe = this.Children[i] as FrameworkElement;
                if (fe != null && fe != this.Overflow && fe != this.DropIndicator)
                {
                    GeneralTransform gt = fe.TransformToVisual(this);
                    Point origin = gt.Transform(new Point(0, 0));
                    // The midpoint is scaled by the dpi factors so it matches the pointer
                    // location's units; for example, at a scale of 1.25, a child at X 80 that is
                    // 40 wide gives a midpoint of 125.
                    Point middle = new Point(dpiXscale * (origin.X + fe.ActualWidth / 2), dpiYscale * (origin.Y + fe.ActualHeight / 2));

                    if ((GetPosition(location) < GetPosition(middle)) || (position == VisibleChildrenCount))
                        break;
                    position++;
                }
            }
            return position;
        }
        private List<UIElement> overFlowChildren = new List<UIElement>();
        private Collection<UIElement> overFlowExclusion = new Collection<UIElement>();

        /// <summary>
        /// Someone else is in charge of the Measure process...they 
        /// call the base.MeasureOverride to perform basic processing.
        /// </summary>
        /// <param name="availableSize">the space for the panel to use</param>
        /// <returns>the desired size, based on the children's ideal size.</returns>
        /// <remarks>
        /// If the Panel is too small to fit all of its children, the
        /// extra children will not be measured.  If the Panel has an
        /// Overflow, the overflow will be measured, with
        /// OverflowChildren containing the list of children that are
        /// to be put into the Overflow.  The children will only be
        /// measured while the Overflow is visible.
        /// When the Holster is in Horizantal Orientation:
        /// AvailableSpace.Width and Size.Width referes to space or 
        /// size used in the primary direction of positioning controls.
        /// AvailableSpace.Height and Size.Height referes to space or 
        /// size used in the secondary direction of positioning controls.
        /// Inorder to have more flexibility wrt 
        ///     a. adding an elelement at the right of the Holster or
        ///     b. adding an elelement at the bottom  of the Holster (currently not used)
        /// - code was added as follows:
        /// a. maintain a invisibleSize object, where invisibleSize.Height or 
        /// invisibleSize.Width was set to 0.
        /// In case a, invisibleSize.Height was set to 0.
        /// In case b, invisibleSize.Width was set to 0. 
        /// 
        /// This same logic is repeated in ArrangeOverride.
        /// </remarks>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Space consumed along the main axis only: width when horizontal, height when
            // vertical.
            double used = 0;

            if (Overflow != null)
            {
                if (!Children.Contains(Overflow))
                {
                    Children.Add(Overflow);
                }
                Overflow.Measure(availableSize);
            }

            if (DropIndicator != null)
            {
                DropIndicator.Measure(availableSize);
            }

            bool isIndicatorLive;

            if (DropIndicator != null && showDropIndicator)
            {
                isIndicatorLive = true;
                // At position 0 the indicator takes the leading slot; otherwise the leading gap is
                // one spacing, matching ArrangeOverride.
                if (dropIndicatorPosition == 0)
                {
                    used += GetSpaceUsed(DropIndicator.DesiredSize);
                }
                else
                {
                    used += spacing;
                }
            }
            else
            {
                isIndicatorLive = false;
                used += spacing;
            }

            int index = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                UIElement child = Children[i];

                // The overflow button and the indicator are measured separately and do not take
                // part in the fit test.
                if (child == this.Overflow || child == this.DropIndicator)
                {
                    continue;
                }

                if (used < GetSpaceUsed(availableSize)) 
                {
                   //Measure and see if it still fits in Panel after
                    child.Measure(availableSize);

                    double childOffset = spacing;
                    // The indicator sits after this child, so the indicator's size replaces the
                    // spacing that would normally follow.
                    if (isIndicatorLive && index + 1 == this.dropIndicatorPosition)
                    {
                        childOffset = GetSpaceUsed(DropIndicator.DesiredSize);
                    }

                    //If the child still fits, update the used amount...
                    if (used + GetSpaceUsed(child.DesiredSize) + childOffset < GetSpaceUsed(availableSize)) 
                    {
                        used += GetSpaceUsed(child.DesiredSize) + childOffset; 
                    }
                    else
                    {
                        //Measure again
                        child.Measure(GetInvisibleSize(availableSize)); 

                        //Insert overflow control if necessary
                        InsertOverflowControl(i-1, index-1, used, availableSize, isIndicatorLive);
                        // Marks the panel full so every later child is measured at zero size.
                        used = GetSpaceUsed(availableSize);
                    }
                }
                else
                {
                    child.Measure(GetInvisibleSize(availableSize));
                }
                index++;
            }

            // Constrict this panel to the size determined by
            // our location and our container in case
            // that our size exceeds our container's size.
            if (double.IsInfinity(availableSize.Height))
            {
                // With unbounded space the panel reports what it used on its main axis and
                // double.MaxValue on the cross axis.
                availableSize.Height = (Orientation == Orientation.Vertical) ? used : double.MaxValue;
            }
            if (double.IsInfinity(availableSize.Width))
            {
                availableSize.Width = (Orientation == Orientation.Horizontal) ? used : double.MaxValue;
            }

            return availableSize;
        }

        /// <summary>
        /// Someone else is in charge of the Arrange process...they 
        /// call the base.ArrangeOverride to perform basic processing.
        /// </summary>
        /// <param name="finalSize">the space for the panel to use</param>
        /// <returns>The actual size used after arranging</returns>
        /// <remarks>
        /// Arrange children.
        /// When the Holster is in Horizantal Orientation:
        /// finalSize.Width refers to space or 
        /// size in the primary direction of positioning controls
        /// finalSize.Height refers to space or 
        /// size in the secondary direction of positioning controls.
        /// Inorder to have more flexibility wrt 
        ///     a. adding an elelement at the right of the Holster or
        ///     b. adding an elelement at the bottom  of the Holster (currently not used)
        /// - code was added as follows:
        /// a. maintain a invisibleSize object, where invisibleSize.Height or 
        /// invisibleSize.Width was set to 0.
        /// In case a, invisibleSize.Height was set to 0.
        /// In case b, invisibleSize.Width was set to 0. 
        ///
        /// Similar logic was repeated in MeasureOverride.
        /// </remarks>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Must follow the same spacing and indicator order as MeasureOverride, or arranged
            // positions will not match the measured fit.
            Point location = new Point(0, 0);
            bool hasChildrenInOverflow = false;

            // Cleared so that only the children hidden by this pass are listed.
            overFlowChildren.Clear();

            bool isIndicatorLive;
            if (DropIndicator != null)
            {
                if (this.showDropIndicator)
                {
                    isIndicatorLive = true;
                    if (this.dropIndicatorPosition == 0)
                    {
                        DropIndicator.Arrange(new Rect(location, DropIndicator.DesiredSize));
                        UpdateLocation(ref location, DropIndicator.DesiredSize);
                    }
                    else
                    {
                        UpdateLocation(ref location, spacingSize);
                    }
                }
                else
                {
                    isIndicatorLive = false;
                    // A hidden indicator is arranged into an empty rect but still leaves one
                    // spacing, as in measure.
                    DropIndicator.Arrange(invisibleRect);
                    UpdateLocation(ref location, spacingSize);
                }
            }
            else
            {
                isIndicatorLive = false;
            }

            int childIndex = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                UIElement child = Children[i];

                if (child == this.Overflow || child == this.DropIndicator)
                {
                    continue;
                }

                child.Arrange(new Rect(location, child.DesiredSize));

                UpdateLocation(ref location, child.DesiredSize);

                // The indicator is placed right after the child whose index plus one equals the
                // position.
                if (isIndicatorLive && childIndex + 1 == this.dropIndicatorPosition)
                {
                    DropIndicator.Arrange(new Rect(location, DropIndicator.DesiredSize));
                    UpdateLocation(ref location, DropIndicator.DesiredSize);
                }
                else if (GetSpaceUsed(child.DesiredSize) > 0)
                {
                    UpdateLocation(ref location, spacingSize);
                }

                if (GetSpaceUsed(child.DesiredSize) > 0)
                {
                    AddingChildToHolster(child);
                    AutomationProperties.SetItemStatus(child, "InHolster");
                }
                else if (child.Visibility != Visibility.Collapsed && !(overFlowExclusion.Contains(child)))
                {
                    if (!hasChildrenInOverflow)
                        VisibleChildrenCount = childIndex;
                    hasChildrenInOverflow = true;
                    RemovingChildFromHolster(child);
                }
                childIndex++;
            }

            if (!hasChildrenInOverflow)
                VisibleChildrenCount = childIndex;

            if (Overflow != null)
            {
                if (hasChildrenInOverflow)
                {
                    AddingChildToHolster(Overflow);
                    // The overflow button is placed at the end of the laid-out children.
                    Overflow.Arrange(new Rect(location, Overflow.DesiredSize));
                }
                else
                {
                    RemovingChildFromHolster(Overflow);
                    Overflow.Arrange(invisibleRect);
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Handle the case when a child is being removed from the holster
        /// and added to the overflow
        /// </summary>
        /// <param name="child">The child being moved to the overflow</param>
        protected virtual void RemovingChildFromHolster(UIElement child)
        {
            overFlowChildren.Add(child);
            AutomationProperties.SetItemStatus(child, "InOverflow");
        }

        /// <summary>
        /// Handle the case when a child is being added from the holster
        /// (as opposed from the overflow)
        /// </summary>
        /// <param name="child">the child being added</param>
        protected virtual void AddingChildToHolster(UIElement child)
        { }

        /// <summary>
        /// Raises the event and then invalidates the layout so that every size is measured again on
        /// the new axis.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            Holster holster = source as Holster;
            if (holster != null)
            {
                holster.OrientationChanged((Orientation)args.NewValue);
                holster.InvalidateMeasure();
                holster.InvalidateArrange();
            }
        }

        private double GetPosition(Point location)
        {
            return (Orientation == Orientation.Horizontal) ? location.X : location.Y;
        }
        private double GetSpaceUsed(Size size)
        {
            return (Orientation == Orientation.Horizontal) ? size.Width : size.Height;
        }

        /// <summary>
        /// Keeps the cross-axis size and zeroes the main axis, so the child takes up no room in the
        /// line.
        /// </summary>
        private Size GetInvisibleSize(Size size)
        {
            return (Orientation == Orientation.Horizontal) ? new Size(0, size.Height) : new Size(size.Width, 0);
        }

        private void UpdateLocation(ref Point location, Size size)
        {
            if (Orientation == Orientation.Horizontal)
                location.X += size.Width;
            else
                location.Y += size.Height;
        }

        /// <summary>
        /// Walks back from start, hiding children until the used space plus the overflow button
        /// fits; childWidth is the used total, not a single width. Example: 300 used, a 20 wide
        /// button and 310 available hides children until the total is 290 or less.
        /// </summary>
        private void InsertOverflowControl(int start, int childIndex, double childWidth, Size availableSize, bool isIndicatorLive)
        {
            if (Overflow != null)
            {
                for (int i = start; i >= 0; i--)
                {
                    if (childWidth + GetSpaceUsed(Overflow.DesiredSize) <= GetSpaceUsed(availableSize)) break;
                    UIElement child = Children[i];

                    if (child == this.Overflow || child == this.DropIndicator)
                    {
                        continue;
                    }

                    double childOffset = spacing;
                    if (isIndicatorLive && childIndex + 1 == this.dropIndicatorPosition)
                    {
                        childOffset = GetSpaceUsed(DropIndicator.DesiredSize);
                    }

                    childWidth -= GetSpaceUsed(child.DesiredSize) + childOffset;
                    child.Measure(GetInvisibleSize(availableSize));
                    // Kept in step with the children being hidden so the check on the indicator
                    // slot stays lined up with its child.
                    childIndex--;
                }
            }
        }

        private readonly double spacing = 1.0;
        private readonly Size spacingSize;
        private readonly double dpiXscale = 1.0;
        private readonly double dpiYscale = 1.0;
        private bool showDropIndicator = false;
        private int dropIndicatorPosition = 0;
        //static Rect that would be given to controls which do not have space, 
        //both horizontal or vertcial (this is used as finalSize to Arrange method of UI Element)
        private static readonly Rect invisibleRect = new Rect(0, 0, 0, 0);
    }
}
