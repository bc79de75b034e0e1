// Plain stand-in for the Silverlight runtime: the basic media types (colours, brushes, fonts, transforms, tree helper).
using System.Collections.Generic;
using System.Globalization;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color c = new Color();
            c.A = a;
            c.R = r;
            c.G = g;
            c.B = b;
            return c;
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.A == right.A && left.R == right.R && left.G == right.G && left.B == right.B;
        }

        public static bool operator !=(Color left, Color right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && (Color)obj == this;
        }

        public override int GetHashCode()
        {
            return (this.A << 24) | (this.R << 16) | (this.G << 8) | this.B;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", this.A, this.R, this.G, this.B);
        }
    }

    /// <summary>
    /// This stub has only four named colours, while Silverlight's Colors has more, such as Red and
    /// Blue.
    /// </summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(0xFF, 0x00, 0x00, 0x00); } }
        public static Color Orange { get { return Color.FromArgb(0xFF, 0xFF, 0xA5, 0x00); } }
        public static Color Transparent { get { return Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF); } }
        public static Color White { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
    }

    public abstract class Brush : DependencyObject
    {
        protected Brush()
        {
        }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);

        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }

        public Color Color
        {
            get { return (Color)this.GetValue(ColorProperty); }
            set { this.SetValue(ColorProperty, value); }
        }

        public override string ToString()
        {
            return this.Color.ToString();
        }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            this.Source = familyName;
        }

        /// <summary>
        /// Source is internal here, while Silverlight's FontFamily exposes it publicly.
        /// </summary>
        internal string Source { get; private set; }

        public override bool Equals(object o)
        {
            FontFamily other = o as FontFamily;
            return other != null && string.Equals(other.Source, this.Source, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (this.Source ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return this.Source;
        }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        protected GeneralTransform()
        {
        }

        public Point Transform(Point point)
        {
            return this.TransformPoint(point);
        }

        // The point mapping; the identity unless a transform overrides it.
        internal virtual Point TransformPoint(Point point)
        {
            return point;
        }
    }

    public abstract class Transform : GeneralTransform
    {
        protected Transform()
        {
        }
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            UIElement element = reference as UIElement;
            return element == null ? 0 : new List<UIElement>(element.StandInChildren).Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            UIElement element = reference as UIElement;
            if (element == null)
                throw new ArgumentOutOfRangeException("childIndex");
            return new List<UIElement>(element.StandInChildren)[childIndex];
        }
    }
}
