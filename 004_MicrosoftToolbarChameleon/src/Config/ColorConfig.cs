/*
 * Turns one Color element of a settings layer into a colour scheme: scalar attributes, brush
 * colours written as hexadecimal ARGB, and gradients written as comma-separated colour and offset
 * pairs. Only Create builds schemes; it reads each attribute through ReadColor or ReadStops. When
 * an attribute is absent, it falls back to the same property of the scheme built from an earlier
 * layer. Calling Create once per layer in order, passing in the previous result, makes the last
 * layer that gives an attribute win.
 */
namespace Microsoft.Toolbar.Chameleon.Config
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Media;
    using System.Xml.Linq;

    /// <summary>
    /// One colour scheme of Settings.xml: &lt;Color Id Code Display HighContrast TintLo TintHi .../&gt;. Each
    /// brush colour is an attribute "#AARRGGBB"; each gradient an attribute "#AARRGGBB offset, #AARRGGBB offset, ...".
    /// A gradient must have at least as many stops as the App.xaml brush it is copied into. A later settings layer
    /// may give only some attributes of a scheme; the others keep the earlier layer's values.
    /// </summary>
    public class ColorConfig
    {
        /// <summary>
        /// Private so that schemes come only from Create. A bare instance serves as the base when
        /// there is no earlier layer, giving null strings, false, 0.0 and the default Color, whose
        /// four channels are 0 (transparent).
        /// </summary>
        private ColorConfig()
        {
        }

        /// <summary>
        /// Never inherited from the earlier scheme: it is always the element's own Id attribute, or
        /// null when the element has none.
        /// </summary>
        internal string Id { get; private set; }

        internal string Code { get; private set; }

        internal string Display { get; private set; }

        /// <summary>
        /// A high-contrast scheme cannot be tinted.
        /// </summary>
        internal bool HighContrast { get; private set; }

        /// <summary>
        /// The channel range the tint slider walks through.
        /// </summary>
        internal double TintLo { get; private set; }

        internal double TintHi { get; private set; }

        /// <summary>
        /// Each Color property below comes from the #AARRGGBB attribute of the same name, or else
        /// keeps the earlier layer's value. When no layer gives it, it stays transparent.
        /// </summary>
        internal Color Cursor { get; private set; }

        internal Color PillCountForeground { get; private set; }

        internal Color OpacityMask { get; private set; }

        internal Color Border0 { get; private set; }

        internal Color Border1 { get; private set; }

        internal Color ColorDefault { get; private set; }

        internal Color Dark { get; private set; }

        internal Color Selection { get; private set; }

        internal Color Foreground { get; private set; }

        internal Color ForegroundHalf { get; private set; }

        internal Color ForegroundOnWhite { get; private set; }

        internal Color ForegroundOnDark { get; private set; }

        internal Color ForegroundShadow { get; private set; }

        internal Color Background { get; private set; }

        internal Color HighlightA { get; private set; }

        internal Color HighlightB { get; private set; }

        internal Color AlertCenter { get; private set; }

        internal Color AlertSide { get; private set; }

        internal Color NewButtonCenter { get; private set; }

        internal Color NewButtonSide { get; private set; }

        internal Color Negative { get; private set; }

        internal Color Positive { get; private set; }

        internal Color ButtonFlatBackground { get; private set; }

        internal Color Logo { get; private set; }

        /// <summary>
        /// Alphas and offsets of the tint gradient; at least two stops.
        /// </summary>
        internal List<GradientStop> TintOpacity { get; private set; }

        /// <summary>
        /// Each list below holds the stops from the attribute of the same name. When no layer gives
        /// that attribute, the list is empty rather than null.
        /// </summary>
        internal List<GradientStop> SelectionHalf { get; private set; }

        internal List<GradientStop> Gloss { get; private set; }

        internal List<GradientStop> PillCountBackground { get; private set; }

        internal List<GradientStop> SlidebuttonMouseOver { get; private set; }

        internal List<GradientStop> ButtonOpacity { get; private set; }

        internal List<GradientStop> LeftGloss { get; private set; }

        internal List<GradientStop> RightGloss { get; private set; }

        internal List<GradientStop> TintSlider { get; private set; }

        internal List<GradientStop> StandardDarkToLight { get; private set; }

        internal List<GradientStop> StandardLightToDark { get; private set; }

        internal List<GradientStop> BarBackground { get; private set; }

        internal List<GradientStop> FlyoutBackground { get; private set; }

        internal List<GradientStop> FlyoutBackgroundSecondary { get; private set; }

        internal List<GradientStop> FlyoutItem { get; private set; }

        /// <summary>
        /// The scheme of element e; what e does not give is taken from earlier (the same Id of an earlier layer),
        /// or is transparent / has no stops when earlier is null.
        /// </summary>
        internal static ColorConfig Create(XElement e, ColorConfig earlier)
        {
            // b stands in for the earlier layer, so every fallback below can read it without a
            // null check.
            ColorConfig b = earlier ?? new ColorConfig();
            // A new object is built and earlier is left unchanged, so any reference to the earlier
            // scheme still sees its old values. Example: if earlier has Code "a" and Display "A",
            // an element giving only Display="B" yields Code "a" and Display "B". The nullable
            // casts return null for a missing attribute, so ?? falls back, but they throw
            // FormatException on text that is not a valid bool or double.
            return new ColorConfig
            {
                Id = (string)e.Attribute("Id"),
                Code = (string)e.Attribute("Code") ?? b.Code,
                Display = (string)e.Attribute("Display") ?? b.Display,
                HighContrast = (bool?)e.Attribute("HighContrast") ?? b.HighContrast,
                TintLo = (double?)e.Attribute("TintLo") ?? b.TintLo,
                TintHi = (double?)e.Attribute("TintHi") ?? b.TintHi,
                Cursor = ReadColor(e, "Cursor", b.Cursor),
                PillCountForeground = ReadColor(e, "PillCountForeground", b.PillCountForeground),
                OpacityMask = ReadColor(e, "OpacityMask", b.OpacityMask),
                Border0 = ReadColor(e, "Border0", b.Border0),
                Border1 = ReadColor(e, "Border1", b.Border1),
                ColorDefault = ReadColor(e, "ColorDefault", b.ColorDefault),
                Dark = ReadColor(e, "Dark", b.Dark),
                Selection = ReadColor(e, "Selection", b.Selection),
                Foreground = ReadColor(e, "Foreground", b.Foreground),
                ForegroundHalf = ReadColor(e, "ForegroundHalf", b.ForegroundHalf),
                ForegroundOnWhite = ReadColor(e, "ForegroundOnWhite", b.ForegroundOnWhite),
                ForegroundOnDark = ReadColor(e, "ForegroundOnDark", b.ForegroundOnDark),
                ForegroundShadow = ReadColor(e, "ForegroundShadow", b.ForegroundShadow),
                Background = ReadColor(e, "Background", b.Background),
                HighlightA = ReadColor(e, "HighlightA", b.HighlightA),
                HighlightB = ReadColor(e, "HighlightB", b.HighlightB),
                AlertCenter = ReadColor(e, "AlertCenter", b.AlertCenter),
                AlertSide = ReadColor(e, "AlertSide", b.AlertSide),
                NewButtonCenter = ReadColor(e, "NewButtonCenter", b.NewButtonCenter),
                NewButtonSide = ReadColor(e, "NewButtonSide", b.NewButtonSide),
                Negative = ReadColor(e, "Negative", b.Negative),
                Positive = ReadColor(e, "Positive", b.Positive),
                ButtonFlatBackground = ReadColor(e, "ButtonFlatBackground", b.ButtonFlatBackground),
                Logo = ReadColor(e, "Logo", b.Logo),
                TintOpacity = ReadStops(e, "TintOpacity", b.TintOpacity),
                SelectionHalf = ReadStops(e, "SelectionHalf", b.SelectionHalf),
                Gloss = ReadStops(e, "Gloss", b.Gloss),
                PillCountBackground = ReadStops(e, "PillCountBackground", b.PillCountBackground),
                SlidebuttonMouseOver = ReadStops(e, "SlidebuttonMouseOver", b.SlidebuttonMouseOver),
                ButtonOpacity = ReadStops(e, "ButtonOpacity", b.ButtonOpacity),
                LeftGloss = ReadStops(e, "LeftGloss", b.LeftGloss),
                RightGloss = ReadStops(e, "RightGloss", b.RightGloss),
                TintSlider = ReadStops(e, "TintSlider", b.TintSlider),
                StandardDarkToLight = ReadStops(e, "StandardDarkToLight", b.StandardDarkToLight),
                StandardLightToDark = ReadStops(e, "StandardLightToDark", b.StandardLightToDark),
                BarBackground = ReadStops(e, "BarBackground", b.BarBackground),
                FlyoutBackground = ReadStops(e, "FlyoutBackground", b.FlyoutBackground),
                FlyoutBackgroundSecondary = ReadStops(e, "FlyoutBackgroundSecondary", b.FlyoutBackgroundSecondary),
                FlyoutItem = ReadStops(e, "FlyoutItem", b.FlyoutItem),
            };
        }

        /// <summary>
        /// "#AARRGGBB"; earlier when the attribute is missing.
        /// </summary>
        private static Color ReadColor(XElement e, string name, Color earlier)
        {
            // An attribute that is present but empty counts as missing and keeps the earlier
            // colour. Whitespace-only text does not count as missing, and it fails in ParseColor.
            string text = (string)e.Attribute(name);
            return string.IsNullOrEmpty(text) ? earlier : ParseColor(text);
        }

        private static Color ParseColor(string text)
        {
            // Leading '#' characters are removed and the rest is read as one hexadecimal number.
            // Fewer than eight digits leave the high bytes zero, so "FF0000" gives alpha 0. A
            // value above FFFFFFFF throws OverflowException.
            uint argb = uint.Parse(text.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // Each byte is cut out by shifting and truncating: "#80FF0000" is 0x80FF0000, giving
            // A=0x80 (128), R=255, G=0 and B=0.
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>
        /// "#AARRGGBB offset, ..."; earlier (or no stops) when the attribute is missing.
        /// </summary>
        private static List<GradientStop> ReadStops(XElement e, string name, List<GradientStop> earlier)
        {
            string text = (string)e.Attribute(name);
            if (string.IsNullOrEmpty(text))
            {
                // The earlier layer's list object itself is returned, not a copy, so both schemes
                // share it. The new empty list covers a first layer that lacks the attribute.
                return earlier ?? new List<GradientStop>();
            }

            List<GradientStop> stops = new List<GradientStop>();
            // Commas separate stops and empty pieces are skipped, so a trailing comma is allowed.
            // Example: "#FF000000 0, #FFFFFFFF 1" gives opaque black at offset 0 and opaque white
            // at offset 1.
            foreach (string stop in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Spaces separate the colour from the offset; repeated spaces are ignored, and so
                // is any part after the second.
                string[] parts = stop.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // A stop with no offset part throws IndexOutOfRangeException. The offset is read
                // with the invariant culture, so it must use a dot, as in 0.5.
                stops.Add(new GradientStop { Color = ParseColor(parts[0]), Offset = double.Parse(parts[1], CultureInfo.InvariantCulture) });
            }

            // A given attribute replaces the earlier layer's whole list; its stops are never
            // merged with the earlier ones.
            return stops;
        }
    }
}
