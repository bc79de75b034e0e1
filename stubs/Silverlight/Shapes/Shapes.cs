// Plain stand-in for the Silverlight runtime: shapes (they fill the room they are given; a path also has its data's size).
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Shape), new PropertyMetadata(1.0));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Shape), null);

        protected Shape()
        {
        }

        public Brush Fill
        {
            get { return (Brush)this.GetValue(FillProperty); }
            set { this.SetValue(FillProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)this.GetValue(StrokeProperty); }
            set { this.SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)this.GetValue(StrokeThicknessProperty); }
            set { this.SetValue(StrokeThicknessProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)this.GetValue(StretchProperty); }
            set { this.SetValue(StretchProperty, value); }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }
    }

    public sealed class Rectangle : Shape
    {
        public Rectangle()
        {
            this.Stretch = Stretch.Fill;
        }

        /// <summary>
        /// These are plain CLR properties in this stub, while Silverlight declares RadiusX and
        /// RadiusY as dependency properties with RadiusXProperty and RadiusYProperty fields.
        /// </summary>
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(0, 0);
        }
    }

    public sealed class Ellipse : Shape
    {
        public Ellipse()
        {
            this.Stretch = Stretch.Fill;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(0, 0);
        }
    }

    public sealed class Path : Shape
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(Path), null);

        public Path()
        {
        }

        public Geometry Data
        {
            get { return (Geometry)this.GetValue(DataProperty); }
            set { this.SetValue(DataProperty, value); }
        }

        // Without stretch the path reaches to its data's right and bottom edges; with it, to its data's size.
        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.Data == null)
                return new Size(0, 0);
            Rect bounds = this.Data.StandInBounds;
            Size natural = this.Stretch == Stretch.None
                ? new Size(Math.Max(0, bounds.Right), Math.Max(0, bounds.Bottom))
                : new Size(bounds.Width, bounds.Height);
            return Controls.Viewbox.Scale(natural, availableSize, this.Stretch);
        }
    }
}
