// Tests of the search task component (SearchTask) through the program as the host starts it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Toolbar.Tests
{
    public class SearchTaskTests
    {
        [Fact]
        public void DailyPingsAreSentWhenDueOnceAndTheNextTimeIsKeptOverARestart()
        {
            using ShellHost shell = SecurityCenterTests.Installed();
            // The instance config (downloaded from the web folder) shortens both report intervals to 10 s.
            shell.ProfileFile("usersysinfo.xml", "<UserSysInfo><Value Name=\"InstanceXML\" Type=\"string\">http://config.example/instance.xml</Value></UserSysInfo>");
            shell.WebFile("http://config.example/instance.xml", "<AppSettings><LMBDSettings Locale=\"*\"><SettingOverrides>" +
                "<SeaPortLoggingSettings dailyReportInterval=\"10000\" /><AtlasPingSettings dailyReportInterval=\"10000\" />" +
                "</SettingOverrides></LMBDSettings></AppSettings>");
            shell.Start();

            // Due: not at the first start (nothing kept yet) but one interval later, to SeaPort and to the Atlas URL.
            Assert.True(shell.Until(() => Pings(shell).Item1 >= 1 && Pings(shell).Item2 >= 1), Pings(shell).ToString());
            Assert.Matches(@"LinkIdReport\ttelemetry.example/8SE\t63\t1\tav\d+\|tmen-us\|is\|apsrch\|blen-us\|bs-1", File.ReadAllLines(Path.Combine(shell.Profile, "seaport.log")).Last());
            // The next due time is kept (encrypted in the task's storage, published for the search app).
            DateTime due = DateTime.MinValue;
            Assert.True(shell.Until(() => DateTime.TryParse(Regex.Match(shell.ProfileFile("usersysinfo.xml"), "\"SearchDailyPingDoneOnLoad\" Type=\"string\">([^<]*)<").Groups[1].Value,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out due)));
            string kept = shell.ProfileFile(Path.Combine("IsolatedStorage", "Search", "VersionIndependent", "DailyPing", "NextReportTime"));
            Assert.DoesNotContain(due.ToString(CultureInfo.InvariantCulture), kept);

            // Not due: a restart before that time sends nothing; at that time the ping goes, once.
            shell.Stop();
            (int, int) before = Pings(shell);
            shell.Start();
            (int, int) atRestart = Pings(shell);
            if (DateTime.Now < due)
            {
                Assert.Equal(before, atRestart);
            }
            Assert.True(shell.Until(() => Pings(shell).Item1 > before.Item1 && Pings(shell).Item2 > before.Item2), Pings(shell).ToString());
            Assert.True(DateTime.Now >= due);
            shell.Host.Execute("wait 1000");
            Assert.Equal((before.Item1 + 1, before.Item2 + 1), Pings(shell));
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        [Fact]
        public void FirstContactStateRelaysToTheToolbar()
        {
            using ShellHost shell = SecurityCenterTests.Installed();
            shell.Start();
            shell.Host.Execute("wait 1000");
            shell.Host.Execute("call taskhost SearchTask SetFirstContactInProgress true 2");
            shell.Host.Execute("wait 500");
            shell.Host.Execute("click toolbar settingsButton");
            shell.Host.Execute("wait 500");
            Assert.DoesNotContain("CreateFlyout Chameleon.xap Chameleon|SettingsFlyoutDateKey", shell.Output);

            shell.Host.Execute("call taskhost SearchTask SetFirstContactInProgress false 2");
            shell.Host.Execute("wait 500");
            shell.Host.Execute("click toolbar settingsButton");
            Assert.True(shell.Until(() => shell.Output.Contains("CreateFlyout Chameleon.xap Chameleon|SettingsFlyoutDateKey")));
        }

        /// <summary>Daily usage pings in the SeaPort log and Atlas pings posted to the web folder.</summary>
        private static (int, int) Pings(ShellHost shell)
        {
            string seaport = Path.Combine(shell.Profile, "seaport.log"), posts = Path.Combine(shell.Web, "post.log");
            int usage = File.Exists(seaport) ? Regex.Matches(File.ReadAllText(seaport), @"\|apsrch\|").Count : 0;
            int atlas = File.Exists(posts) ? Regex.Matches(File.ReadAllText(posts), "POST http://atlas.example/toolbar/dailyping").Count : 0;
            return (usage, atlas);
        }
    }
}
