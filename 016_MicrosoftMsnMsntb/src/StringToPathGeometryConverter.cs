namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Turns path markup of moves and lines ("M x,y L x,y ... [Z]", invariant numbers) into a
    /// PathGeometry.
    /// </summary>
    internal class StringToPathGeometryConverter
    {
        internal PathGeometry Convert(string path)
        {
            PathGeometry geometry = new PathGeometry();
            PathFigure figure = null;
            string[] tokens = path.Replace(",", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            char command = 'M';
            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i];
                if (char.IsLetter(token[0]))
                {
                    command = char.ToUpperInvariant(token[0]);
                    if (command == 'Z')
                    {
                        if (figure != null)
                        {
                            figure.IsClosed = true;
                        }

                        continue;
                    }

                    token = token.Substring(1);
                    if (token.Length == 0)
                    {
                        token = tokens[++i];
                    }
                }

                Point point = new Point(double.Parse(token, CultureInfo.InvariantCulture), double.Parse(tokens[++i], CultureInfo.InvariantCulture));
                if (command == 'M' || figure == null)
                {
                    figure = new PathFigure { StartPoint = point };
                    geometry.Figures.Add(figure);
                    command = 'L';
                }
                else
                {
                    figure.Segments.Add(new LineSegment { Point = point });
                }
            }

            return geometry;
        }
    }
}
