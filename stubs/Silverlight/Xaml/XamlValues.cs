// Plain stand-in for the Silverlight runtime: XAML namescopes and the text-to-value conversions of attribute values.
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Xaml
{
    // The x:Name table of one XAML file (or one template instance).
    internal sealed class NameScope
    {
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        internal void Register(string name, object value)
        {
            if (this.names.ContainsKey(name))
                throw new ArgumentException("The name '" + name + "' is already defined in this namescope.");
            this.names[name] = value;
        }

        internal object Find(string name)
        {
            object value;
            return name != null && this.names.TryGetValue(name, out value) ? value : null;
        }
    }

    internal static class XamlValues
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        // Converts a value (usually XAML text) to type; throws FormatException/InvalidCastException when it cannot.
        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || type == null || type.IsInstanceOfType(value))
                return value;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return ConvertTo(value, underlying);
            string text = value as string;
            if (text == null)
            {
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
                    return Convert.ChangeType(value, type, Invariant);
                if (type.IsEnum && value is IConvertible)
                    return Enum.ToObject(type, value);
                if (value is Color && type.IsAssignableFrom(typeof(SolidColorBrush)))
                    return new SolidColorBrush((Color)value);
                object viaOperator = FromOperatorOrConstructor(value, type);
                if (viaOperator != null)
                    return viaOperator;
                throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + type.Name + ".");
            }
            return FromText(text, type);
        }

        private static object FromText(string text, Type type)
        {
            string t = text.Trim();
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, t, true);
            if (type == typeof(double))
                return ParseDouble(t);
            if (type == typeof(float))
                return (float)ParseDouble(t);
            if (type == typeof(bool))
                return bool.Parse(t);
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(t, type, Invariant);
            if (type == typeof(Thickness))
            {
                double[] n = Numbers(t);
                if (n.Length == 1) return new Thickness(n[0]);
                if (n.Length == 2) return new Thickness(n[0], n[1], n[0], n[1]);
                if (n.Length == 4) return new Thickness(n[0], n[1], n[2], n[3]);
                throw new FormatException("Bad Thickness '" + text + "'.");
            }
            if (type == typeof(CornerRadius))
            {
                double[] n = Numbers(t);
                if (n.Length == 1) return new CornerRadius(n[0]);
                if (n.Length == 4) return new CornerRadius(n[0], n[1], n[2], n[3]);
                throw new FormatException("Bad CornerRadius '" + text + "'.");
            }
            if (type == typeof(GridLength))
            {
                if (string.Equals(t, "Auto", StringComparison.OrdinalIgnoreCase))
                    return GridLength.Auto;
                if (t.EndsWith("*", StringComparison.Ordinal))
                    return new GridLength(t.Length == 1 ? 1.0 : ParseDouble(t.Substring(0, t.Length - 1)), GridUnitType.Star);
                return new GridLength(ParseDouble(t));
            }
            if (type == typeof(Point))
            {
                double[] n = Numbers(t);
                if (n.Length != 2) throw new FormatException("Bad Point '" + text + "'.");
                return new Point(n[0], n[1]);
            }
            if (type == typeof(Size))
            {
                double[] n = Numbers(t);
                if (n.Length != 2) throw new FormatException("Bad Size '" + text + "'.");
                return new Size(n[0], n[1]);
            }
            if (type == typeof(Rect))
            {
                double[] n = Numbers(t);
                if (n.Length != 4) throw new FormatException("Bad Rect '" + text + "'.");
                return new Rect(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Color))
                return ParseColor(t);
            if (type == typeof(Brush) || type == typeof(SolidColorBrush))
                return new SolidColorBrush(ParseColor(t));
            if (type == typeof(Uri))
                return new Uri(t, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan))
                return ParseTimeSpan(t);
            if (type == typeof(Duration))
            {
                if (string.Equals(t, "Automatic", StringComparison.OrdinalIgnoreCase)) return Duration.Automatic;
                if (string.Equals(t, "Forever", StringComparison.OrdinalIgnoreCase)) return Duration.Forever;
                return new Duration(ParseTimeSpan(t));
            }
            if (type == typeof(FontFamily))
                return new FontFamily(t);
            if (type == typeof(FontWeight))
                return FontWeights.Parse(t);
            if (type == typeof(FontStyle))
            {
                if (string.Equals(t, "Italic", StringComparison.OrdinalIgnoreCase)) return FontStyles.Italic;
                if (string.Equals(t, "Normal", StringComparison.OrdinalIgnoreCase)) return FontStyles.Normal;
                throw new FormatException("Bad FontStyle '" + text + "'.");
            }
            if (type == typeof(Cursor))
            {
                PropertyInfo p = typeof(Cursors).GetProperty(t, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (p == null) throw new FormatException("Unknown Cursor '" + text + "'.");
                return p.GetValue(null);
            }
            if (type == typeof(TextDecorationCollection))
            {
                if (string.Equals(t, "Underline", StringComparison.OrdinalIgnoreCase)) return TextDecorations.Underline;
                if (string.Equals(t, "None", StringComparison.OrdinalIgnoreCase)) return null;
                throw new FormatException("Bad TextDecorations '" + text + "'.");
            }
            if (type == typeof(XmlLanguage))
                return XmlLanguage.GetLanguage(t);
            if (type.FullName == "System.Windows.Media.ImageSource")
            {
                Type bitmap = typeof(UIElement).Assembly.GetType("System.Windows.Media.Imaging.BitmapImage");
                if (bitmap != null)
                    return Activator.CreateInstance(bitmap, new Uri(t, UriKind.RelativeOrAbsolute));
            }
            object converted = FromOperatorOrConstructor(text, type);
            if (converted != null)
                return converted;
            throw new FormatException("Cannot convert '" + text + "' to " + type.Name + ".");
        }

        // A static Parse(string), a constructor taking the value (or a string and a params array), or an implicit
        // operator from a type the value converts to (for stand-in value types such as KeyTime or PropertyPath).
        private static object FromOperatorOrConstructor(object value, Type type)
        {
            string text = value as string;
            if (text != null)
            {
                MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string) }, null);
                if (parse != null && type.IsAssignableFrom(parse.ReturnType))
                    return parse.Invoke(null, new object[] { text });
            }
            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                ParameterInfo[] ps = ctor.GetParameters();
                if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value))
                    return ctor.Invoke(new[] { value });
                if (ps.Length == 2 && ps[0].ParameterType.IsInstanceOfType(value) && ps[1].ParameterType == typeof(object[]))
                    return ctor.Invoke(new[] { value, new object[0] });
            }
            foreach (MethodInfo op in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (op.Name != "op_Implicit" || op.ReturnType != type)
                    continue;
                Type from = op.GetParameters()[0].ParameterType;
                if (from == type)
                    continue;
                try
                {
                    return op.Invoke(null, new[] { ConvertTo(value, from) });
                }
                catch (FormatException)
                {
                }
                catch (InvalidCastException)
                {
                }
            }
            return null;
        }

        internal static double ParseDouble(string text)
        {
            if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "NaN", StringComparison.OrdinalIgnoreCase))
                return double.NaN;
            if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                return double.PositiveInfinity;
            if (string.Equals(text, "-Infinity", StringComparison.OrdinalIgnoreCase))
                return double.NegativeInfinity;
            return double.Parse(text, NumberStyles.Float, Invariant);
        }

        private static double[] Numbers(string text)
        {
            string[] parts = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] numbers = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                numbers[i] = ParseDouble(parts[i]);
            return numbers;
        }

        internal static TimeSpan ParseTimeSpan(string text)
        {
            if (text.IndexOf(':') < 0)
                return TimeSpan.FromDays(double.Parse(text, NumberStyles.Float, Invariant));
            return TimeSpan.Parse(text, Invariant);
        }

        internal static Color ParseColor(string text)
        {
            if (text.StartsWith("#", StringComparison.Ordinal))
            {
                string hex = text.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    string wide = string.Empty;
                    foreach (char c in hex)
                        wide += new string(c, 2);
                    hex = wide;
                }
                uint v = uint.Parse(hex, NumberStyles.HexNumber, Invariant);
                if (hex.Length == 6)
                    return Color.FromArgb(0xFF, (byte)(v >> 16), (byte)(v >> 8), (byte)v);
                if (hex.Length == 8)
                    return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
                throw new FormatException("Bad colour '" + text + "'.");
            }
            PropertyInfo named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null)
                throw new FormatException("Unknown colour '" + text + "'.");
            return (Color)named.GetValue(null);
        }
    }
}
