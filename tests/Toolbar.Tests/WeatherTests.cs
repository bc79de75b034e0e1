// Tests of the weather button, its flyout and settings, and the weather refresh task through the program as the host
// starts it, on weather and location files in the web folder; and of the rules of temperature conversion and refresh
// scheduling.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>
    /// Tests set up the profile and web folder with Prepare, add files with Web or Store, and call
    /// shell.Start themselves. Stored files are read raw, so checks compare their ends, and DueIn
    /// skips the first character, like the one-byte prefix Store writes.
    /// </summary>
    public class WeatherTests
    {
        /// <summary>
        /// Location codes as they appear in the service files. The data file names below write the
        /// ':' as '_'.
        /// </summary>
        private const string Seattle = "wc:USWA0395";
        private const string Paris = "wc:FRXX0076";

        [Fact]
        public void ButtonAndFlyoutShowTheWeatherOfTheFoundLocationAndItsLinksNavigate()
        {
            using ShellHost shell = Prepare();
            shell.Start();
            // The 68 comes from Seattle's data file in °F, the unit the first download asks for
            // (weadegreetype=F).
            Assert.True(shell.Until(() => Button(shell) == "68°F"));
            Assert.Contains("Image #buttonImage \"paneMSNIconWeather32.png\"", shell.Host.Execute("tree toolbar"));

            shell.Host.Execute("click toolbar Button-Standard-Weather");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("#TemperatureCurrent \"68°F\"")));
            string tree = shell.Host.Execute("tree flyout1");
            Assert.Contains("TextBlock #currentConditions \"Sunny\"", tree);
            Assert.Contains("TextBlock #TemperatureFeelsLike \"70°F\"", tree);
            Assert.Contains("TextBlock #Location \"Seattle, WA\"", tree);
            // The observation time 14:00:00 shows as 2:00 PM, and \s allows any space before PM.
            // The doubled backslashes match a literal backslash-r backslash-n in the tree text
            // between the time and the attribution.
            Assert.Matches("TextBlock #ObservationTime \"Observed at 2:00\\sPM\\.\\\\r\\\\nData from Weather Service\"", tree);
            // The trailing newline checks that daySky has no hidden mark after its name, while
            // nightSky has one.
            Assert.Contains("Rectangle #daySky\n", tree);
            Assert.Contains("Rectangle #nightSky hidden", tree);
            // Each day reads high, then low. The data's day names are shown in capitals.
            Assert.Equal(new[] { "MONDAY 68°F 50°F Sunny", "TUESDAY 66°F 52°F Cloudy", "WEDNESDAY 59°F 48°F Rain", "THURSDAY 55°F 45°F Cloudy", "FRIDAY 61°F 46°F Sunny" }, Forecast(tree));

            // The location code is URL-encoded in the link, with ':' as %3A.
            Assert.Contains("navigated to http://weather.portal.example/tenday?wealocations=wc%3AUSWA0395", shell.Host.Execute("click flyout1 tenDayForecastRegion3"));
            shell.Host.Execute("wait 500");
            // Reopened after the navigation, the flyout is addressed as flyout2.
            shell.Host.Execute("click toolbar Button-Standard-Weather");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout2").Contains("#TemperatureCurrent \"68°F\"")));
            Assert.Contains("navigated to http://weather.portal.example/local?wealocations=wc%3AUSWA0395", shell.Host.Execute("click flyout2 todaysWeatherRegion"));
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        [Fact]
        public void SettingsChangeTheUnitAndSearchAndPickALocation()
        {
            using ShellHost shell = Prepare();
            // Paris gives two places in different units, and Nowhere gives an empty list. Paris's
            // data file asks for weadegreetype=C because the unit is switched before the pick.
            Web(shell, "find.aspx_weasearchstr=Paris&culture=en-US",
                "<weatherdata><weather weatherlocationcode=\"wc:FRXX0076\" weatherlocationname=\"Paris, France\" degreetype=\"C\"><current temperature=\"25\" skycode=\"30\" /></weather>" +
                "<weather weatherlocationcode=\"wc:USTX1022\" weatherlocationname=\"Paris, TX\" degreetype=\"F\"><current temperature=\"95\" skycode=\"32\" /></weather></weatherdata>");
            Web(shell, "find.aspx_weasearchstr=Nowhere&culture=en-US", "<weatherdata />");
            Web(shell, "data.aspx_wealocations=wc_FRXX0076&weadegreetype=C&culture=en-US", Weather(Paris, "Paris, France", "C", 25));
            shell.Start();
            Assert.True(shell.Until(() => Button(shell) == "68°F"));
            shell.Host.Execute("click toolbar Button-Standard-Weather");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("#TemperatureCurrent \"68°F\"")));

            // °C: every shown temperature, the button's too, and the stored choice.
            shell.Host.Execute("click flyout1 settingsButton");
            shell.Host.Execute("click flyout1 Celcius");
            // Switching the unit converts every shown value. The feels-like 70 °F becomes 21.1,
            // shown as 21 °C, and Monday's 68/50 becomes 20/10.
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("#TemperatureCurrent \"20°C\"")));
            string tree = shell.Host.Execute("tree flyout1");
            Assert.Contains("#TemperatureFeelsLike \"21°C\"", tree);
            Assert.Equal("MONDAY 20°C 10°C Sunny", Forecast(tree)[0]);
            Assert.True(shell.Until(() => Button(shell) == "20°C"));
            // EndsWith passes over the length prefix ahead of the stored string.
            Assert.EndsWith("C", Stored(shell, "Degree"));

            // A search lists the places found with their temperature in °C; none found says so.
            shell.Host.Execute("click flyout1 CityZip");
            shell.Host.Execute("type flyout1 CityZip Paris");
            shell.Host.Execute("click flyout1 SearchButton");
            Assert.True(shell.Until(() => Rows(shell).Length == 2));
            // Paris, TX arrives as 95 °F and shows (95 - 32) × 5 / 9 = 35. Paris, France stays at
            // 25.
            Assert.Equal(new[] { "Paris, France 25", "Paris, TX 35" }, Rows(shell));

            // Picking one stores it, updates the button and the flyout and adds it to the previous locations.
            shell.Host.Execute("click flyout1 WeatherLocation/Location");
            Assert.True(shell.Until(() => Button(shell) == "25°C"));
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #Location \"Paris, France\"")));
            Assert.EndsWith(Paris, Stored(shell, "Code"));
            // History entries take the form name@code@digits, with the older Seattle before the
            // new Paris.
            Assert.Matches("Seattle, WA@wc:USWA0395@\\d+.*Paris, France@wc:FRXX0076@\\d+", Stored(shell, "LocationHistory"));

            // Five Back presses clear the "Paris" typed earlier. Enter then searches as the button
            // does.
            for (int i = 0; i < "Paris".Length; i++)
            {
                shell.Host.Execute("key flyout1 CityZip Back");
            }
            shell.Host.Execute("type flyout1 CityZip Nowhere");
            shell.Host.Execute("key flyout1 CityZip Enter");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #NoResults \"No locations found\"")));

            // Reopened, the settings list the previous locations.
            shell.Host.Execute("click flyout1 settingsButton");
            shell.Host.Execute("click flyout1 settingsButton");
            Assert.Equal(new[] { "Paris, France", "Seattle, WA" }, Rows(shell));
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        [Fact]
        public void PickingAPlaceWhoseWeatherFailsShowsNoWeatherInsteadOfThePreviousPlace()
        {
            using ShellHost shell = Prepare();
            // Lyon is found, but it has no data file, so its weather download fails.
            Web(shell, "find.aspx_weasearchstr=Lyon&culture=en-US",
                "<weatherdata><weather weatherlocationcode=\"wc:FRXX0055\" weatherlocationname=\"Lyon, France\" degreetype=\"C\"><current temperature=\"18\" skycode=\"30\" /></weather></weatherdata>");
            shell.Start();
            Assert.True(shell.Until(() => Button(shell) == "68°F"));
            shell.Host.Execute("click toolbar Button-Standard-Weather");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("#TemperatureCurrent \"68°F\"")));
            shell.Host.Execute("click flyout1 settingsButton");
            shell.Host.Execute("type flyout1 CityZip Lyon");
            shell.Host.Execute("click flyout1 SearchButton");
            Assert.True(shell.Until(() => Rows(shell).Length == 1));

            shell.Host.Execute("click flyout1 WeatherLocation/Location");
            // The button falls back to the title Weather rather than keeping Seattle's 68°F.
            Assert.True(shell.Until(() => Button(shell) == "Weather"));
            Assert.Contains("TextBlock #NoWeather \"The weather service is not available.\"", shell.Host.Execute("tree flyout1"));
            // The failed place is still stored as the location, and no weather data file remains.
            Assert.EndsWith("wc:FRXX0055", Stored(shell, "Code"));
            Assert.Null(Stored(shell, "WeatherData"));
        }

        [Fact]
        public void RefreshTaskRetriesAFailedDownloadAfterItsFailureInterval()
        {
            using ShellHost shell = Prepare(withData: false);
            // usersysinfo.xml points the instance settings at a config URL. That file sets
            // FailureRefreshInterval to 2000.
            shell.ProfileFile("usersysinfo.xml", "<UserSysInfo><Value Name=\"InstanceXML\" Type=\"string\">http://config.example/instance.xml</Value></UserSysInfo>");
            shell.WebFile("http://config.example/instance.xml", "<AppSettings><LMBDSettings Locale=\"*\"><SettingOverrides>" +
                "<WeatherSettings FailureRefreshInterval=\"2000\" /></SettingOverrides></LMBDSettings></AppSettings>");
            shell.Start();

            // The location comes from the reverse IP service; the weather download fails and is due again in 2 s.
            Assert.True(shell.Until(() => Stored(shell, "NextWeatherRefreshTime") != null));
            Assert.EndsWith(Seattle, Stored(shell, "Code"));
            Assert.Null(Stored(shell, "WeatherData"));
            Assert.Equal("Weather", Button(shell));

            // The data file appears only after the failure, so the button reaching 68°F shows that
            // a retry ran.
            Web(shell, "data.aspx_wealocations=wc_USWA0395&weadegreetype=F&culture=en-US", Weather(Seattle, "Seattle, WA", "F", 68));
            Assert.True(shell.Until(() => Button(shell) == "68°F"));
            Assert.Contains("weatherlocationname=\"Seattle, WA\"", Stored(shell, "WeatherData"));
            // After a success the next refresh is more than 50 minutes away, far beyond the 2 s
            // used after a failure.
            Assert.True(shell.Until(() => DueIn(shell) > TimeSpan.FromMinutes(50)));
        }

        [Fact]
        public void ReverseIpAnswerThatIsNotXmlGivesTheDefaultLocationsWeather()
        {
            using ShellHost shell = Prepare(withData: false);
            // Overwrites Prepare's reverse IP answer with plain text. The New York code,
            // wc:USNY0996, is then stored and its weather downloaded.
            File.WriteAllText(Path.Combine(shell.Web, "location.example", "reverseip_service=weather"), "Service unavailable");
            Web(shell, "data.aspx_wealocations=wc_USNY0996&weadegreetype=F&culture=en-US", Weather("wc:USNY0996", "New York, NY", "F", 41));
            shell.Start();
            Assert.True(shell.Until(() => Button(shell) == "41°F"));
            Assert.EndsWith("wc:USNY0996", Stored(shell, "Code"));
        }

        [Fact]
        public void RefreshIsDueAtTheStoredTime()
        {
            using ShellHost shell = Prepare();
            // Store writes the values as BinaryWriter strings. The time uses InvariantCulture, the
            // format DueIn parses.
            Store(shell, "Code", Seattle);
            Store(shell, "NextWeatherRefreshTime", DateTime.Now.AddSeconds(8).ToString(CultureInfo.InvariantCulture));
            shell.Start();
            // After 1.5 s, well before the stored time 8 s ahead, nothing has been downloaded yet.
            shell.Host.Execute("wait 1500");
            Assert.Null(Stored(shell, "WeatherData"));
            Assert.True(shell.Until(() => Button(shell) == "68°F"));
            // Once the refresh runs, the next one is set more than 50 minutes ahead.
            Assert.True(DueIn(shell) > TimeSpan.FromMinutes(50));
        }

        [Fact]
        public void TemperaturesConvertBetweenTheUnitsToWholeDegrees()
        {
            // WeatherUtility's methods are non-public and static, so the test reaches them by
            // reflection.
            Type utility = typeof(Microsoft.Msn.Msntb.App).Assembly.GetType("Microsoft.Msn.Msntb.WeatherUtility");
            object Convert(string method, params object[] args) => utility.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            // Assert.Equal compares an int with the boxed result, so the result must itself be an
            // int. Here (68 - 32) × 5 / 9 = 20.
            Assert.Equal(20, Convert("ConvertTemperature", 68.0, "F", "C"));
            Assert.Equal(95, Convert("ConvertTemperature", 35.0, "C", "F"));
            // -40 is the same in both units.
            Assert.Equal(-40, Convert("ConvertTemperature", -40.0, "F", "C"));
            // 31 °F is -0.56 °C, which becomes -1: the value rounds to the nearest degree instead
            // of cutting toward zero.
            Assert.Equal(-1, Convert("ConvertTemperature", 31.0, "F", "C"));
            Assert.Equal(21, Convert("ConvertTemperature", 21.0, "C", "C"));
            // ConvertToNewUnits reads the number before the unit mark: -20 °C becomes -20 × 9 / 5
            // + 32 = -4 °F. Text without a number, such as N/A, comes back unchanged.
            Assert.Equal("20°C", Convert("ConvertToNewUnits", "68°F", "C"));
            Assert.Equal("-4°F", Convert("ConvertToNewUnits", "-20°C", "F"));
            Assert.Equal("N/A", Convert("ConvertToNewUnits", "N/A", "C"));
        }

        /// <summary>A fresh profile; the reverse IP service finds Seattle, whose weather (unless withData is false) is in the web folder.</summary>
        private static ShellHost Prepare(bool withData = true)
        {
            ShellHost shell = new ShellHost();
            // The reverse IP answer sits in location.example as a file named by its query, and
            // reports Seattle with status OKAY.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(shell.Web, "location.example")).FullName, "reverseip_service=weather"),
                "<response><status type=\"OKAY\" /><items><item id=\"wc:USWA0395\" name=\"Seattle, WA\" /></items></response>");
            if (withData)
            {
                // The data file name follows the request: the code with '_' for ':', degree F and
                // culture en-US.
                Web(shell, "data.aspx_wealocations=wc_USWA0395&weadegreetype=F&culture=en-US", Weather(Seattle, "Seattle, WA", "F", 68));
            }
            return shell;
        }

        /// <summary>
        /// Feels-like is the temperature plus 2. The five forecast days stay the same whatever the
        /// code, name or degree.
        /// </summary>
        private static string Weather(string code, string name, string degree, int temperature) =>
            "<weatherdata><weather weatherlocationcode=\"" + code + "\" weatherlocationname=\"" + name + "\" degreetype=\"" + degree + "\" attribution=\"Data from Weather Service\">" +
            "<current temperature=\"" + temperature + "\" skycode=\"32\" skytext=\"Sunny\" observationtime=\"14:00:00\" feelslike=\"" + (temperature + 2) + "\" />" +
            "<forecast day=\"Monday\" low=\"50\" high=\"68\" skycodeday=\"32\" skytextday=\"Sunny\" />" +
            "<forecast day=\"Tuesday\" low=\"52\" high=\"66\" skycodeday=\"26\" skytextday=\"Cloudy\" />" +
            "<forecast day=\"Wednesday\" low=\"48\" high=\"59\" skycodeday=\"11\" skytextday=\"Rain\" />" +
            "<forecast day=\"Thursday\" low=\"45\" high=\"55\" skycodeday=\"26\" skytextday=\"Cloudy\" />" +
            "<forecast day=\"Friday\" low=\"46\" high=\"61\" skycodeday=\"32\" skytextday=\"Sunny\" /></weather></weatherdata>";

        /// <summary>A file of the weather service (its name is the URL's path and query, as the host maps them).</summary>
        private static void Web(ShellHost shell, string name, string text) =>
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(shell.Web, "weather.example")).FullName, name), text);

        private static string StoragePath(ShellHost shell, string name) => Path.Combine(shell.Profile, "IsolatedStorage", "Obsidian", "VersionIndependent", "Weather", name);

        /// <summary>
        /// Returns null when the file is absent, which tests use to mean nothing has been stored
        /// yet.
        /// </summary>
        private static string Stored(ShellHost shell, string name) => File.Exists(StoragePath(shell, name)) ? File.ReadAllText(StoragePath(shell, name)) : null;

        private static void Store(ShellHost shell, string name, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StoragePath(shell, name)));
            using BinaryWriter writer = new BinaryWriter(File.Create(StoragePath(shell, name)));
            // BinaryWriter writes the string with a length prefix, which is one byte for strings
            // under 128 bytes.
            writer.Write(value);
        }

        /// <summary>
        /// Substring(1) skips the one-byte length prefix before the stored time; the current time
        /// is then subtracted from the parsed value.
        /// </summary>
        private static TimeSpan DueIn(ShellHost shell) =>
            DateTime.Parse(Stored(shell, "NextWeatherRefreshTime").Substring(1), CultureInfo.InvariantCulture) - DateTime.Now;

        /// <summary>
        /// The lazy skip finds the first #buttonTitle after PaneButtonWeather, so another button's
        /// title is not taken. With no match, Groups[1].Value is an empty string.
        /// </summary>
        private static string Button(ShellHost shell) =>
            Regex.Match(shell.Host.Execute("tree toolbar"), "PaneButtonWeather\n(?:.*\n)*?.*#buttonTitle \"([^\"]*)\"").Groups[1].Value;

        /// <summary>Each forecast day as "DAY high low conditions".</summary>
        private static string[] Forecast(string tree) =>
            Regex.Matches(tree, "#ForecastDay \"(\\w+)\"\n.*#TemperatureHigh \"([^\"]*)\"\n.*#TemperatureLow \"([^\"]*)\"\n.*#WeatherCondition \"([^\"]*)\"")
                .Select(m => string.Join(" ", m.Groups.Values.Skip(1).Select(g => g.Value))).ToArray();

        /// <summary>The rows of the settings' location list as "name temperature" (or "name" without one).</summary>
        private static string[] Rows(ShellHost shell) =>
            Regex.Matches(shell.Host.Execute("tree flyout1"), "SettingsFlyoutControlWeatherListBoxItem\n.*\n.*#Location \"([^\"]*)\"\n(?:.*\n){3}.*#Temperature(?: \"([^\"]*)\")?")
                .Select(m => (m.Groups[1].Value + " " + m.Groups[2].Value).Trim()).ToArray();
    }
}
