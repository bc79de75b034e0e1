// Plain stand-in for the Silverlight runtime: Panel, Grid (pixel/auto/star rows and columns), StackPanel and Border.
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Lays out children in the manner of the Silverlight panels: a StackPanel lines them up along
    /// its orientation, a Border insets its one child by border thickness plus padding, and a Grid
    /// sizes pixel, auto and star tracks. Grid measures in two passes, columns first with unbounded
    /// height and then rows with the column widths known. It keeps the measured track sizes in
    /// arrays for ArrangeOverride, so before any measure its non-star tracks fall back to their
    /// pixel value or zero. Row and column definitions point back to their Grid, so a change to
    /// them or to their collections invalidates its measure. A child whose Row or Column lies
    /// outside the tracks is clamped into range, and its span is cut at the last track.
    /// </summary>
    public enum Orientation { Vertical, Horizontal }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        /// <summary>
        /// In this file the brush is only stored and read back, and nothing here paints it, while
        /// Silverlight fills the panel's area with it.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        private readonly UIElementCollection children;

        protected Panel()
        {
            this.children = new UIElementCollection(this);
        }

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }

        public UIElementCollection Children
        {
            get { return this.children; }
        }

        internal override IEnumerable<UIElement> StandInChildren
        {
            get { return this.children; }
        }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);

        public StackPanel()
        {
        }

        public Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool horizontal = this.Orientation == Orientation.Horizontal;
            Size childAvailable = horizontal
                ? new Size(double.PositiveInfinity, availableSize.Height)
                : new Size(availableSize.Width, double.PositiveInfinity);
            double along = 0, across = 0;
            foreach (UIElement child in this.Children)
            {
                child.Measure(childAvailable);
                Size d = child.DesiredSize;
                along += horizontal ? d.Width : d.Height;
                across = Math.Max(across, horizontal ? d.Height : d.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = this.Orientation == Orientation.Horizontal;
            double offset = 0;
            foreach (UIElement child in this.Children)
            {
                Size d = child.DesiredSize;
                if (horizontal)
                {
                    child.Arrange(new Rect(offset, 0, d.Width, finalSize.Height));
                    offset += d.Width;
                }
                else
                {
                    child.Arrange(new Rect(0, offset, finalSize.Width, d.Height));
                    offset += d.Height;
                }
            }
            return finalSize;
        }
    }

    public sealed class RowDefinition : DependencyObject
    {
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(RowDefinition), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(RowDefinition), new PropertyMetadata(double.PositiveInfinity));

        public RowDefinition()
        {
        }

        public GridLength Height
        {
            get { return (GridLength)this.GetValue(HeightProperty); }
            set { this.SetValue(HeightProperty, value); }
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

        public double ActualHeight { get; internal set; }

        internal Grid Owner { get; set; }

        internal override void OnStandInPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (this.Owner != null)
                this.Owner.InvalidateMeasure();
        }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(ColumnDefinition), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(ColumnDefinition), new PropertyMetadata(double.PositiveInfinity));

        public ColumnDefinition()
        {
        }

        public GridLength Width
        {
            get { return (GridLength)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }

        public double MinWidth
        {
            get { return (double)this.GetValue(MinWidthProperty); }
            set { this.SetValue(MinWidthProperty, value); }
        }

        public double MaxWidth
        {
            get { return (double)this.GetValue(MaxWidthProperty); }
            set { this.SetValue(MaxWidthProperty, value); }
        }

        public double ActualWidth { get; internal set; }

        internal Grid Owner { get; set; }

        internal override void OnStandInPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (this.Owner != null)
                this.Owner.InvalidateMeasure();
        }
    }

    public sealed class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition>
    {
        private readonly Grid owner;

        internal RowDefinitionCollection(Grid owner)
        {
            this.owner = owner;
        }

        internal override void OnStandInAdded(RowDefinition item) { item.Owner = this.owner; }
        internal override void OnStandInRemoved(RowDefinition item) { item.Owner = null; }
        internal override void OnStandInChanged() { this.owner.InvalidateMeasure(); }
    }

    public sealed class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition>
    {
        private readonly Grid owner;

        internal ColumnDefinitionCollection(Grid owner)
        {
            this.owner = owner;
        }

        internal override void OnStandInAdded(ColumnDefinition item) { item.Owner = this.owner; }
        internal override void OnStandInRemoved(ColumnDefinition item) { item.Owner = null; }
        internal override void OnStandInChanged() { this.owner.InvalidateMeasure(); }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        private readonly RowDefinitionCollection rows;
        private readonly ColumnDefinitionCollection columns;
        private double[] measuredColumns = new double[0];
        private double[] measuredRows = new double[0];

        public Grid()
        {
            this.rows = new RowDefinitionCollection(this);
            this.columns = new ColumnDefinitionCollection(this);
        }

        public RowDefinitionCollection RowDefinitions
        {
            get { return this.rows; }
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return this.columns; }
        }

        public static int GetRow(UIElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(UIElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(UIElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(UIElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(UIElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(UIElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(UIElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        private struct Track
        {
            public GridLength Length;
            public double Min;
            public double Max;
            public double Size;
        }

        private struct Cell
        {
            public UIElement Child;
            public int Column, ColumnSpan, Row, RowSpan;
        }

        private Track[] ColumnTracks()
        {
            if (this.columns.Count == 0)
                return new[] { new Track { Length = new GridLength(1, GridUnitType.Star), Max = double.PositiveInfinity } };
            Track[] tracks = new Track[this.columns.Count];
            for (int i = 0; i < tracks.Length; i++)
                tracks[i] = new Track { Length = this.columns[i].Width, Min = this.columns[i].MinWidth, Max = this.columns[i].MaxWidth };
            return tracks;
        }

        private Track[] RowTracks()
        {
            if (this.rows.Count == 0)
                return new[] { new Track { Length = new GridLength(1, GridUnitType.Star), Max = double.PositiveInfinity } };
            Track[] tracks = new Track[this.rows.Count];
            for (int i = 0; i < tracks.Length; i++)
                tracks[i] = new Track { Length = this.rows[i].Height, Min = this.rows[i].MinHeight, Max = this.rows[i].MaxHeight };
            return tracks;
        }

        private List<Cell> Cells(int columnCount, int rowCount)
        {
            List<Cell> cells = new List<Cell>();
            foreach (UIElement child in this.Children)
            {
                Cell c = new Cell { Child = child };
                c.Column = Math.Min(Math.Max(0, GetColumn(child)), columnCount - 1);
                c.Row = Math.Min(Math.Max(0, GetRow(child)), rowCount - 1);
                c.ColumnSpan = Math.Max(1, Math.Min(GetColumnSpan(child), columnCount - c.Column));
                c.RowSpan = Math.Max(1, Math.Min(GetRowSpan(child), rowCount - c.Row));
                cells.Add(c);
            }
            return cells;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Track[] cols = this.ColumnTracks();
            Track[] rows = this.RowTracks();
            List<Cell> cells = this.Cells(cols.Length, rows.Length);

            // Columns first (children measured with unbounded height), then rows with the column widths known.
            double desiredWidth = Solve(cols, availableSize.Width, cells, true, delegate(Cell c, double width)
            {
                c.Child.Measure(new Size(width, double.PositiveInfinity));
                return c.Child.DesiredSize.Width;
            });
            double desiredHeight = Solve(rows, availableSize.Height, cells, false, delegate(Cell c, double height)
            {
                c.Child.Measure(new Size(Sum(cols, c.Column, c.ColumnSpan), height));
                return c.Child.DesiredSize.Height;
            });
            foreach (Cell c in cells)
                c.Child.Measure(new Size(Sum(cols, c.Column, c.ColumnSpan), Sum(rows, c.Row, c.RowSpan)));

            this.measuredColumns = Sizes(cols);
            this.measuredRows = Sizes(rows);
            return new Size(desiredWidth, desiredHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Track[] cols = this.ColumnTracks();
            Track[] rows = this.RowTracks();
            Stretch(cols, this.measuredColumns, finalSize.Width);
            Stretch(rows, this.measuredRows, finalSize.Height);
            for (int i = 0; i < this.columns.Count && i < cols.Length; i++)
                this.columns[i].ActualWidth = cols[i].Size;
            for (int i = 0; i < this.rows.Count && i < rows.Length; i++)
                this.rows[i].ActualHeight = rows[i].Size;
            foreach (Cell c in this.Cells(cols.Length, rows.Length))
            {
                c.Child.Arrange(new Rect(
                    Sum(cols, 0, c.Column), Sum(rows, 0, c.Row),
                    Sum(cols, c.Column, c.ColumnSpan), Sum(rows, c.Row, c.RowSpan)));
            }
            return finalSize;
        }

        // Sizes the tracks of one direction: pixel tracks take their value, auto tracks their largest child, star
        // tracks share what is left (or, when unbounded, their children's size in proportion to their weights).
        // Returns the desired size: star tracks desire their children's size, not their share.
        private static double Solve(Track[] tracks, double available, List<Cell> cells, bool columns, Func<Cell, double, double> measure)
        {
            for (int i = 0; i < tracks.Length; i++)
            {
                GridLength l = tracks[i].Length;
                tracks[i].Size = l.IsAbsolute ? FrameworkElement.Clamp(l.Value, tracks[i].Min, tracks[i].Max) : tracks[i].Min;
            }
            double fixedTotal = 0;
            double starWeight = 0;
            foreach (Track t in tracks)
            {
                if (t.Length.IsStar)
                    starWeight += t.Length.Value;
            }
            // Auto tracks (and children spanning only pixel/auto tracks).
            foreach (Cell c in cells)
            {
                int start = columns ? c.Column : c.Row, span = columns ? c.ColumnSpan : c.RowSpan;
                bool hasAuto = false, hasStar = false;
                for (int i = start; i < start + span; i++)
                {
                    hasAuto |= tracks[i].Length.IsAuto;
                    hasStar |= tracks[i].Length.IsStar;
                }
                if (hasStar)
                    continue;
                double need = measure(c, hasAuto ? double.PositiveInfinity : Sum(tracks, start, span));
                if (!hasAuto)
                    continue;
                double have = Sum(tracks, start, span);
                if (need > have)
                {
                    // A child spanning several auto tracks widens only the last auto track of its
                    // span, and that track takes the whole shortfall; Silverlight's Grid spreads
                    // the extra size over the spanned tracks instead.
                    for (int i = start + span - 1; i >= start; i--)
                    {
                        if (tracks[i].Length.IsAuto)
                        {
                            tracks[i].Size = FrameworkElement.Clamp(tracks[i].Size + need - have, tracks[i].Min, tracks[i].Max);
                            break;
                        }
                    }
                }
            }
            foreach (Track t in tracks)
            {
                if (!t.Length.IsStar)
                    fixedTotal += t.Size;
            }
            if (starWeight <= 0)
                return fixedTotal;
            if (!double.IsInfinity(available))
            {
                double share = Math.Max(0, available - fixedTotal) / starWeight;
                for (int i = 0; i < tracks.Length; i++)
                {
                    if (tracks[i].Length.IsStar)
                        tracks[i].Size = FrameworkElement.Clamp(share * tracks[i].Length.Value, tracks[i].Min, tracks[i].Max);
                }
            }
            // Each star track needs its children's size (measured in their share when bounded); then all of them
            // grow to the same size per weight. Unbounded, the star tracks take that size.
            double unit = 0;
            foreach (Cell c in cells)
            {
                int start = columns ? c.Column : c.Row, span = columns ? c.ColumnSpan : c.RowSpan;
                bool hasStar = false;
                double weight = 0, others = 0;
                for (int i = start; i < start + span; i++)
                {
                    if (tracks[i].Length.IsStar)
                    {
                        hasStar = true;
                        weight += tracks[i].Length.Value;
                    }
                    else
                    {
                        others += tracks[i].Size;
                    }
                }
                if (!hasStar)
                    continue;
                double need = measure(c, double.IsInfinity(available) ? double.PositiveInfinity : Sum(tracks, start, span)) - others;
                if (weight > 0 && need > 0)
                    unit = Math.Max(unit, need / weight);
            }
            double desired = fixedTotal;
            for (int i = 0; i < tracks.Length; i++)
            {
                if (!tracks[i].Length.IsStar)
                    continue;
                double size = FrameworkElement.Clamp(unit * tracks[i].Length.Value, tracks[i].Min, tracks[i].Max);
                if (double.IsInfinity(available))
                    tracks[i].Size = size;
                desired += size;
            }
            return desired;
        }

        // Arrange: non-star tracks keep their measured size; star tracks share the final size.
        private static void Stretch(Track[] tracks, double[] measured, double final)
        {
            double fixedTotal = 0, starWeight = 0;
            for (int i = 0; i < tracks.Length; i++)
            {
                if (tracks[i].Length.IsStar)
                {
                    starWeight += tracks[i].Length.Value;
                }
                else
                {
                    tracks[i].Size = i < measured.Length ? measured[i] : (tracks[i].Length.IsAbsolute ? tracks[i].Length.Value : 0);
                    fixedTotal += tracks[i].Size;
                }
            }
            double share = starWeight > 0 ? Math.Max(0, final - fixedTotal) / starWeight : 0;
            for (int i = 0; i < tracks.Length; i++)
            {
                if (tracks[i].Length.IsStar)
                    tracks[i].Size = FrameworkElement.Clamp(share * tracks[i].Length.Value, tracks[i].Min, tracks[i].Max);
            }
        }

        private static double Sum(Track[] tracks, int start, int count)
        {
            double total = 0;
            for (int i = start; i < start + count && i < tracks.Length; i++)
                total += tracks[i].Size;
            return total;
        }

        private static double[] Sizes(Track[] tracks)
        {
            double[] sizes = new double[tracks.Length];
            for (int i = 0; i < tracks.Length; i++)
                sizes[i] = tracks[i].Size;
            return sizes;
        }
    }

    /// <summary>
    /// In this file Background, BorderBrush and CornerRadius are only stored, and just
    /// BorderThickness and Padding enter the layout through Inset, while Silverlight also paints
    /// the border and its background with them.
    /// </summary>
    [ContentProperty("Child")]
    public sealed class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public Border()
        {
        }

        public UIElement Child
        {
            get { return (UIElement)this.GetValue(ChildProperty); }
            set { this.SetValue(ChildProperty, value); }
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

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)this.GetValue(CornerRadiusProperty); }
            set { this.SetValue(CornerRadiusProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)this.GetValue(PaddingProperty); }
            set { this.SetValue(PaddingProperty, value); }
        }

        internal override IEnumerable<UIElement> StandInChildren
        {
            get
            {
                UIElement child = this.Child;
                return child == null ? new UIElement[0] : new UIElement[] { child };
            }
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

        private Thickness Inset
        {
            get
            {
                Thickness b = this.BorderThickness, p = this.Padding;
                return new Thickness(b.Left + p.Left, b.Top + p.Top, b.Right + p.Right, b.Bottom + p.Bottom);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return ContentPresenter.MeasureContent(this.Child, this, this.Inset, availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ContentPresenter.ArrangeContent(this.Child, this.Inset, finalSize);
            return finalSize;
        }
    }
}
