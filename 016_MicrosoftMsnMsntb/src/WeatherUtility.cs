namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// The current weather of the weather service XML
    /// (&lt;weatherdata&gt;&lt;weather degreetype ...&gt;&lt;current temperature skycode observationtime .../&gt;).
    /// A temperature of double.MinValue means none was given.
    /// </summary>
    internal class WeatherData
    {
        internal double CurrentTemperature { get; set; }

        internal string DegreeType { get; set; }

        internal int SkyCode { get; set; }

        internal double FeelsLikeTemperature { get; set; }

        internal string SkyText { get; set; }

        internal string WeatherLocation { get; set; }

        internal string Attribution { get; set; }

        internal DateTime ObservationTime { get; set; }

        internal string SunMoonImage { get; set; }

        internal string WeatherImage { get; set; }

        /// <summary>
        /// 1, or -1 to mirror the sun or moon image.
        /// </summary>
        internal double SunMoonRotation { get; set; }

        internal bool ShowStarSky { get; set; }

        /// <summary>
        /// The sky behind the current weather: Sky_Day_Blue, Sky_Day_Grey, Sky_Day_Dust or Sky_Night.
        /// </summary>
        internal string SkyImage { get; set; }
    }

    /// <summary>
    /// Reads the stored weather and converts temperatures between "F" and "C".
    /// </summary>
    internal static class WeatherUtility
    {
        private static readonly Regex TemperatureText = new Regex(@"^(-?\d+(?:\.\d+)?)°([FC])$");

        /// <summary>
        /// The unit the user chose ("F" or "C"), "F" until then.
        /// </summary>
        internal static string GetUserDegreeType()
        {
            string degree = App.Storage.GetStringValue("Weather", "Degree", true);
            return string.IsNullOrEmpty(degree) ? "F" : degree;
        }

        /// <summary>
        /// The current weather of doc, or of the stored weather when doc is null; null when there
        /// is none or it is not weather XML.
        /// </summary>
        internal static WeatherData GetWeatherButtonData(XDocument doc)
        {
            try
            {
                if (doc == null)
                {
                    string stored = App.Storage.GetStringValue("Weather", "WeatherData", true);
                    if (string.IsNullOrEmpty(stored))
                    {
                        return null;
                    }

                    doc = XDocument.Parse(stored);
                }

                XElement weather = doc.Element("weatherdata").Element("weather");
                XElement current = weather.Element("current");
                WeatherData data = new WeatherData();
                double temperature;
                data.CurrentTemperature = double.TryParse((string)current.Attribute("temperature"), NumberStyles.Float, CultureInfo.InvariantCulture, out temperature) ? temperature : double.MinValue;
                data.DegreeType = (string)weather.Attribute("degreetype") ?? "F";
                int skyCode;
                int.TryParse((string)current.Attribute("skycode"), NumberStyles.Integer, CultureInfo.InvariantCulture, out skyCode);
                data.SkyCode = skyCode;

                DateTime observation;
                bool night = DateTime.TryParse((string)current.Attribute("observationtime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out observation) ? IsNight(observation) : IsNight(DateTime.Now);
                data.SunMoonImage = night ? "moon.png" : "sun.png";
                data.WeatherImage = GetWeatherImage(skyCode);
                data.SunMoonRotation = 1;
                data.ShowStarSky = night && IsClearSky(skyCode);
                data.SkyImage = night ? "Sky_Night" : IsDust(skyCode) ? "Sky_Day_Dust" : IsClearSky(skyCode) ? "Sky_Day_Blue" : "Sky_Day_Grey";
                return data;
            }
            catch (XmlException)
            {
                return null;
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }

        /// <summary>
        /// value in fromUnit converted to toUnit and rounded to a whole degree.
        /// </summary>
        internal static int ConvertTemperature(double value, string fromUnit, string toUnit)
        {
            double result = value;
            if (string.Equals(fromUnit, "F", StringComparison.OrdinalIgnoreCase) && string.Equals(toUnit, "C", StringComparison.OrdinalIgnoreCase))
            {
                result = (value - 32) * 5 / 9;
            }
            else if (string.Equals(fromUnit, "C", StringComparison.OrdinalIgnoreCase) && string.Equals(toUnit, "F", StringComparison.OrdinalIgnoreCase))
            {
                result = (value * 9 / 5) + 32;
            }

            return (int)Math.Round(result, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A shown temperature such as "68°F" in toUnit ("20°C"); any other text is returned as is.
        /// </summary>
        internal static string ConvertToNewUnits(string shownText, string toUnit)
        {
            Match match = TemperatureText.Match(shownText ?? string.Empty);
            if (!match.Success)
            {
                return shownText;
            }

            double value = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            return ConvertTemperature(value, match.Groups[2].Value, toUnit).ToString(CultureInfo.InvariantCulture) + "°" + toUnit;
        }

        internal static string GetSunMoonImage(int skyCode, DateTime now)
        {
            return IsNight(now) ? "moon.png" : "sun.png";
        }

        internal static string GetWeatherImage(int skyCode)
        {
            return "weather" + skyCode.ToString(CultureInfo.InvariantCulture) + ".png";
        }

        private static bool IsNight(DateTime time)
        {
            return time.Hour < 6 || time.Hour >= 18;
        }

        /// <summary>
        /// Sky codes of a clear or mostly clear sky.
        /// </summary>
        private static bool IsClearSky(int skyCode)
        {
            return skyCode >= 31 && skyCode <= 36;
        }

        /// <summary>
        /// Sky codes of dust, fog, haze and smoke.
        /// </summary>
        private static bool IsDust(int skyCode)
        {
            return skyCode >= 19 && skyCode <= 22;
        }
    }
}
