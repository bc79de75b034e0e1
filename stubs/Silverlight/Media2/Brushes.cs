// Plain stand-in for the Silverlight runtime: gradient brushes, stretch modes, transforms and effects.
using System.Windows.Markup;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public sealed class GradientStop : DependencyObject
    {
        public GradientStop()
        {
        }

        /// <summary>
        /// Color and Offset are plain properties here, while in Silverlight they are dependency
        /// properties.
        /// </summary>
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : PresentationFrameworkCollection<GradientStop>
    {
        public GradientStopCollection()
        {
        }
    }

    [ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        protected GradientBrush()
        {
            this.GradientStops = new GradientStopCollection();
        }

        public GradientStopCollection GradientStops { get; private set; }
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public LinearGradientBrush()
        {
            this.EndPoint = new Point(1, 1);
        }

        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
    }

    public sealed class RadialGradientBrush : GradientBrush
    {
        public RadialGradientBrush()
        {
            this.Center = new Point(0.5, 0.5);
            this.RadiusX = 0.5;
            this.RadiusY = 0.5;
        }

        public Point Center { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    // Turns points by Angle degrees (clockwise, y down) around (CenterX, CenterY).
    public sealed class RotateTransform : Transform
    {
        public RotateTransform()
        {
        }

        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }

        internal override Point TransformPoint(Point point)
        {
            double radians = this.Angle * Math.PI / 180.0;
            double x = point.X - this.CenterX, y = point.Y - this.CenterY;
            return new Point(
                this.CenterX + x * Math.Cos(radians) - y * Math.Sin(radians),
                this.CenterY + x * Math.Sin(radians) + y * Math.Cos(radians));
        }
    }

    public sealed class ScaleTransform : Transform
    {
        public ScaleTransform()
        {
            this.ScaleX = 1.0;
            this.ScaleY = 1.0;
        }

        public double ScaleX { get; set; }
        public double ScaleY { get; set; }

        /// <summary>
        /// This scales about the origin only, because the stub lacks the CenterX and CenterY that
        /// Silverlight's ScaleTransform has.
        /// </summary>
        internal override Point TransformPoint(Point point)
        {
            return new Point(point.X * this.ScaleX, point.Y * this.ScaleY);
        }
    }

    // Moves points by (X, Y).
    public sealed class TranslateTransform : Transform
    {
        public TranslateTransform()
        {
        }

        public double X { get; set; }
        public double Y { get; set; }

        internal override Point TransformPoint(Point point)
        {
            return new Point(point.X + this.X, point.Y + this.Y);
        }
    }
}

namespace System.Windows.Media.Effects
{
    public abstract class Effect : DependencyObject
    {
        protected Effect()
        {
        }
    }

    /// <summary>
    /// Only Opacity is kept, while Silverlight's DropShadowEffect also has BlurRadius, Color,
    /// Direction and ShadowDepth.
    /// </summary>
    public sealed class DropShadowEffect : Effect
    {
        public DropShadowEffect()
        {
            this.Opacity = 1.0;
        }

        public double Opacity { get; set; }
    }
}
