// Plain stand-in for the Silverlight runtime: the basic value types and enums of System.Windows.
using System.Globalization;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { Wrap = 1, NoWrap = 2 }
    public enum GridUnitType { Auto, Pixel, Star }

    public struct Point
    {
        public Point(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.X, this.Y);
        }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            if (width < 0 || height < 0)
                throw new ArgumentException("Width and Height must be non-negative.");
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Only the constructor rejects a negative Width or Height. These setters keep any value,
        /// unlike Silverlight, whose Size setters throw an ArgumentException for a negative one.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.Width, this.Height);
        }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            if (width < 0 || height < 0)
                throw new ArgumentException("Width and Height must be non-negative.");
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public Rect(Point location, Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// As with Size, only the constructor checks for a negative size. A negative Width or
        /// Height set here is kept, whereas Silverlight's Rect setters throw an ArgumentException.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return this.X; } }
        public double Top { get { return this.Y; } }
        public double Right { get { return this.X + this.Width; } }
        public double Bottom { get { return this.Y + this.Height; } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", this.X, this.Y, this.Width, this.Height);
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", this.Left, this.Top, this.Right, this.Bottom);
        }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius)
            : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius)
        {
        }

        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft)
        {
            this.TopLeft = topLeft;
            this.TopRight = topRight;
            this.BottomRight = bottomRight;
            this.BottomLeft = bottomLeft;
        }

        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct GridLength
    {
        private readonly double value;
        private readonly GridUnitType unitType;

        public GridLength(double pixels)
            : this(pixels, GridUnitType.Pixel)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            this.value = type == GridUnitType.Auto ? 1.0 : value;
            this.unitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1.0, GridUnitType.Auto); }
        }

        public double Value { get { return this.value; } }
        public GridUnitType GridUnitType { get { return this.unitType; } }
        public bool IsAuto { get { return this.unitType == GridUnitType.Auto; } }
        public bool IsStar { get { return this.unitType == GridUnitType.Star; } }
        public bool IsAbsolute { get { return this.unitType == GridUnitType.Pixel; } }

        public override string ToString()
        {
            if (this.IsAuto)
                return "Auto";
            if (this.IsStar)
                return this.value.ToString(CultureInfo.InvariantCulture) + "*";
            return this.value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public struct Duration
    {
        private readonly TimeSpan? timeSpan;
        private readonly bool forever;

        public Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
            this.forever = false;
        }

        private Duration(bool forever)
        {
            this.timeSpan = null;
            this.forever = forever;
        }

        public static Duration Automatic { get { return new Duration(false); } }
        public static Duration Forever { get { return new Duration(true); } }
        public bool HasTimeSpan { get { return this.timeSpan.HasValue; } }
        public TimeSpan TimeSpan
        {
            get
            {
                if (!this.timeSpan.HasValue)
                    throw new InvalidOperationException("This Duration has no TimeSpan.");
                return this.timeSpan.Value;
            }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }

        public override string ToString()
        {
            return this.timeSpan.HasValue ? this.timeSpan.Value.ToString() : (this.forever ? "Forever" : "Automatic");
        }
    }

    public struct FontWeight
    {
        internal FontWeight(int weight)
        {
            this.Weight = weight;
        }

        internal int Weight { get; private set; }

        public static bool operator ==(FontWeight left, FontWeight right) { return left.Weight == right.Weight; }
        public static bool operator !=(FontWeight left, FontWeight right) { return left.Weight != right.Weight; }
        public override bool Equals(object obj) { return obj is FontWeight && ((FontWeight)obj).Weight == this.Weight; }
        public override int GetHashCode() { return this.Weight; }
        public override string ToString() { return FontWeights.NameOf(this.Weight); }
    }

    public static class FontWeights
    {
        public static FontWeight Thin { get { return new FontWeight(100); } }
        public static FontWeight ExtraLight { get { return new FontWeight(200); } }
        public static FontWeight Light { get { return new FontWeight(300); } }
        public static FontWeight Normal { get { return new FontWeight(400); } }
        public static FontWeight Medium { get { return new FontWeight(500); } }
        public static FontWeight SemiBold { get { return new FontWeight(600); } }
        public static FontWeight Bold { get { return new FontWeight(700); } }
        public static FontWeight ExtraBold { get { return new FontWeight(800); } }
        public static FontWeight Black { get { return new FontWeight(900); } }
        public static FontWeight ExtraBlack { get { return new FontWeight(950); } }

        private static readonly string[] Names = { "Thin", "ExtraLight", "Light", "Normal", "Medium", "SemiBold", "Bold", "ExtraBold", "Black", "ExtraBlack" };

        internal static string NameOf(int weight)
        {
            foreach (string name in Names)
                if (Parse(name).Weight == weight)
                    return name;
            return weight.ToString(CultureInfo.InvariantCulture);
        }

        internal static FontWeight Parse(string text)
        {
            var p = typeof(FontWeights).GetProperty(text.Trim(), Reflection.BindingFlags.Public | Reflection.BindingFlags.Static | Reflection.BindingFlags.IgnoreCase);
            if (p == null)
                throw new FormatException("Unknown FontWeight '" + text + "'.");
            return (FontWeight)p.GetValue(null);
        }
    }

    public struct FontStyle
    {
        internal FontStyle(int style)
        {
            this.Style = style;
        }

        internal int Style { get; private set; }

        public static bool operator ==(FontStyle left, FontStyle right) { return left.Style == right.Style; }
        public static bool operator !=(FontStyle left, FontStyle right) { return left.Style != right.Style; }
        public override bool Equals(object obj) { return obj is FontStyle && ((FontStyle)obj).Style == this.Style; }
        public override int GetHashCode() { return this.Style; }
        public override string ToString() { return this.Style == 0 ? "Normal" : "Italic"; }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle(0); } }
        public static FontStyle Italic { get { return new FontStyle(2); } }
    }
}
