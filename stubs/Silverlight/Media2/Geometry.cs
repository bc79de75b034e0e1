// Plain stand-in for the Silverlight runtime: geometries and the path data mini-language (F, M, L, H, V, C, Z).
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public enum FillRule { EvenOdd, Nonzero }

    public abstract class Geometry : DependencyObject
    {
        internal Geometry()
        {
        }

        // The box around the geometry's points (empty at the origin when it has none).
        internal abstract Rect StandInBounds { get; }

        // Path data as XAML writes it ("F1 M 0,0 L 3,3 C ... Z"), parsed into a PathGeometry.
        internal static Geometry Parse(string data)
        {
            PathGeometry geometry = new PathGeometry();
            PathFigure figure = null;
            Point current = new Point(0, 0);
            List<string> tokens = Tokens(data);
            int i = 0;
            char command = ' ';
            while (i < tokens.Count)
            {
                string token = tokens[i];
                if (char.IsLetter(token[0]))
                {
                    command = token[0];
                    i++;
                }
                else if (command == ' ' || command == 'z' || command == 'Z')
                {
                    throw new FormatException("Path data '" + data + "': a number without a command.");
                }
                bool relative = char.IsLower(command);
                Point origin = relative ? current : new Point(0, 0);
                switch (char.ToUpperInvariant(command))
                {
                    case 'F':
                        geometry.FillRule = Number(tokens, ref i, data) == 0 ? FillRule.EvenOdd : FillRule.Nonzero;
                        command = ' ';
                        break;
                    case 'M':
                        current = Offset(origin, PointAt(tokens, ref i, data));
                        figure = new PathFigure();
                        figure.StartPoint = current;
                        geometry.Figures.Add(figure);
                        command = relative ? 'l' : 'L';
                        break;
                    case 'L':
                        current = Offset(origin, PointAt(tokens, ref i, data));
                        Segment(figure, data).Segments.Add(new LineSegment { Point = current });
                        break;
                    case 'H':
                        current = new Point(origin.X + Number(tokens, ref i, data), current.Y);
                        Segment(figure, data).Segments.Add(new LineSegment { Point = current });
                        break;
                    case 'V':
                        current = new Point(current.X, origin.Y + Number(tokens, ref i, data));
                        Segment(figure, data).Segments.Add(new LineSegment { Point = current });
                        break;
                    case 'C':
                        Point p1 = Offset(origin, PointAt(tokens, ref i, data));
                        Point p2 = Offset(origin, PointAt(tokens, ref i, data));
                        current = Offset(origin, PointAt(tokens, ref i, data));
                        Segment(figure, data).Segments.Add(new BezierSegment { Point1 = p1, Point2 = p2, Point3 = current });
                        break;
                    case 'Z':
                        Segment(figure, data).IsClosed = true;
                        current = figure.StartPoint;
                        break;
                    // Silverlight's path syntax also has the Q, S, T and A commands, and here
                    // those letters reach this case and throw FormatException.
                    default:
                        throw new FormatException("Path data '" + data + "': unsupported command '" + command + "'.");
                }
            }
            return geometry;
        }

        private static PathFigure Segment(PathFigure figure, string data)
        {
            if (figure == null)
                throw new FormatException("Path data '" + data + "' must start with M.");
            return figure;
        }

        private static Point Offset(Point origin, Point p)
        {
            return new Point(origin.X + p.X, origin.Y + p.Y);
        }

        private static Point PointAt(List<string> tokens, ref int i, string data)
        {
            double x = Number(tokens, ref i, data);
            return new Point(x, Number(tokens, ref i, data));
        }

        private static double Number(List<string> tokens, ref int i, string data)
        {
            if (i >= tokens.Count || char.IsLetter(tokens[i][0]))
                throw new FormatException("Path data '" + data + "': a number is missing.");
            return double.Parse(tokens[i++], NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // Commands (single letters) and numbers, split at spaces, commas and command letters.
        private static List<string> Tokens(string data)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < data.Length)
            {
                char c = data[i];
                if (char.IsWhiteSpace(c) || c == ',')
                {
                    i++;
                }
                else if (char.IsLetter(c) && c != 'e' && c != 'E')
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else
                {
                    int start = i++;
                    while (i < data.Length && (char.IsDigit(data[i]) || data[i] == '.' || data[i] == 'e' || data[i] == 'E' ||
                        ((data[i] == '-' || data[i] == '+') && (data[i - 1] == 'e' || data[i - 1] == 'E'))))
                        i++;
                    tokens.Add(data.Substring(start, i - start));
                }
            }
            return tokens;
        }
    }

    /// <summary>
    /// Silverlight's RectangleGeometry also has RadiusX and RadiusY for rounded corners, while this
    /// one keeps only Rect.
    /// </summary>
    public sealed class RectangleGeometry : Geometry
    {
        public RectangleGeometry()
        {
        }

        public Rect Rect { get; set; }

        internal override Rect StandInBounds
        {
            get { return this.Rect; }
        }
    }

    [ContentProperty("Figures")]
    public sealed class PathGeometry : Geometry
    {
        public PathGeometry()
        {
            this.Figures = new PathFigureCollection();
        }

        public PathFigureCollection Figures { get; private set; }
        public FillRule FillRule { get; set; }

        internal override Rect StandInBounds
        {
            get
            {
                double left = double.PositiveInfinity, top = double.PositiveInfinity;
                double right = double.NegativeInfinity, bottom = double.NegativeInfinity;
                foreach (PathFigure figure in this.Figures)
                {
                    foreach (Point p in figure.Points())
                    {
                        left = Math.Min(left, p.X);
                        top = Math.Min(top, p.Y);
                        right = Math.Max(right, p.X);
                        bottom = Math.Max(bottom, p.Y);
                    }
                }
                return double.IsInfinity(left) ? new Rect(0, 0, 0, 0) : new Rect(left, top, right - left, bottom - top);
            }
        }
    }

    public sealed class PathFigureCollection : PresentationFrameworkCollection<PathFigure>
    {
        public PathFigureCollection()
        {
        }
    }

    /// <summary>
    /// Silverlight's PathFigure also has IsFilled, which this stub lacks.
    /// </summary>
    [ContentProperty("Segments")]
    public sealed class PathFigure : DependencyObject
    {
        public PathFigure()
        {
            this.Segments = new PathSegmentCollection();
        }

        public Point StartPoint { get; set; }
        public PathSegmentCollection Segments { get; private set; }
        public bool IsClosed { get; set; }

        internal IEnumerable<Point> Points()
        {
            yield return this.StartPoint;
            foreach (PathSegment segment in this.Segments)
                foreach (Point p in segment.Points())
                    yield return p;
        }
    }

    public abstract class PathSegment : DependencyObject
    {
        internal PathSegment()
        {
        }

        internal abstract IEnumerable<Point> Points();
    }

    public sealed class PathSegmentCollection : PresentationFrameworkCollection<PathSegment>
    {
        public PathSegmentCollection()
        {
        }
    }

    public sealed class LineSegment : PathSegment
    {
        public LineSegment()
        {
        }

        public Point Point { get; set; }

        internal override IEnumerable<Point> Points()
        {
            yield return this.Point;
        }
    }

    // Its bounds count the control points, which enclose the curve.
    public sealed class BezierSegment : PathSegment
    {
        public BezierSegment()
        {
        }

        public Point Point1 { get; set; }
        public Point Point2 { get; set; }
        public Point Point3 { get; set; }

        internal override IEnumerable<Point> Points()
        {
            yield return this.Point1;
            yield return this.Point2;
            yield return this.Point3;
        }
    }
}
