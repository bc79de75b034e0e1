// Tests of the channel buttons and their flyouts (ObsidianApp) with the content refresh task, through the program as
// the host starts it, on feeds written into the web folder; and of the rules of feed item parsing, sort order and
// refresh scheduling.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>
    /// Every test builds its program through Start, which serves the instance config with the
    /// Headlines button and the default feeds, then waits for the button to appear. Tests then read
    /// the toolbar tree, the stored content files and the refresh schedule.
    /// </summary>
    public class ChannelTests
    {
        /// <summary>
        /// Every Rss feed declares this namespace, so items can carry msn:description and
        /// msn:thumbnail.
        /// </summary>
        private const string Msn = "xmlns:msn=\"http://feeds.example/rss/msn\"";

        /// <summary>A channel button (id Headlines, category World) with an articles, a video, a photos and a breaking-news feed.</summary>
        private const string Headlines =
            "<Button Id=\"Headlines\" Type=\"MSNChannel\" Title=\"Headlines\" Tooltip=\"World news\" ButtonCode=\"hl\" Default=\"true\" NewButtonGleam=\"true\"" +
            " Category=\"World\" Home=\"http://world.example/\" FlyoutHeader=\"World\" ContentType=\"ArticleData\" BreakingNews=\"true\">" +
            "<ArticleData Id=\"TopStories\" Name=\"Top\" DisplayType=\"Normal\" Url=\"http://feeds.example/world/top.rss\" AdditionalLinkParameters=\"src=tb\" MaxItems=\"2\" />" +
            "<ArticleData Id=\"Clips\" Name=\"Clips\" DisplayType=\"Video\" Url=\"http://feeds.example/world/clips.rss\" />" +
            "<ArticleData Id=\"Pictures\" Name=\"Pictures\" DisplayType=\"Photos\" Url=\"http://feeds.example/world/pictures.rss\" DownloadImages=\"Always\" />" +
            "<ArticleData Id=\"Alert\" Name=\"Alert\" BreakingNews=\"true\" Url=\"http://feeds.example/world/breaking.rss\" Ttl=\"1000\" />{0}</Button>";

        /// <summary>
        /// This is a path relative to the profile. The content task writes each feed under a
        /// category folder (World, Portal), and also RefreshSchedule.xml here.
        /// </summary>
        private const string Content = "IsolatedStorage/Obsidian/1.0.0.0/Content/";

        [Fact]
        public void ChannelFlyoutShowsAFeedPerTabWithTheBreakingNewsStripAndAnItemClickNavigates()
        {
            using ShellHost shell = Start();
            // New content and breaking news gleam the button until it is clicked.
            Assert.True(shell.Until(() => Gleam(shell) != null && Regex.IsMatch(Tooltip(shell), "^BREAKING:\\s+World news$")));
            // The click clears the gleam and drops the BREAKING prefix from the tooltip.
            shell.Host.Execute("click toolbar Button-Standard-Headlines");
            Assert.Null(Gleam(shell));
            Assert.Equal("World news", Tooltip(shell));

            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("#title \"Bridge opens\"")));
            string tree = shell.Host.Execute("tree flyout1");
            // Titles appear in order: the header, then the tab names, then Top's items. Bridge
            // opens (11:00) comes before Harbour reopens (09:00). Old news is cut by MaxItems 2,
            // and the item without a link was dropped.
            Assert.Equal(new[] { "World", "Top", "Clips", "Pictures", "Bridge opens", "Harbour reopens" }, Matches(tree, "TextBlock #title \"([^\"]+)\""));
            Assert.Matches("TextBlock #alertTitle \"BREAKING:\\s+Summit agreed\"", tree);

            // Tabs are selected by index: 1 is Clips (video) and 2 is Pictures (photos).
            shell.Host.Execute("select flyout1 verticalTabsListBox 1");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("StandardFlyoutVideoContent")));
            Assert.Contains("TextBlock #title \"Storm clip\"", shell.Host.Execute("tree flyout1"));
            shell.Host.Execute("select flyout1 verticalTabsListBox 2");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #imageCollectionTitle \"Northern lights\"")));

            shell.Host.Execute("select flyout1 verticalTabsListBox 0");
            // Clicking the first item navigates to its link with AdditionalLinkParameters appended
            // (src=tb), and the flyout closes.
            shell.Host.Execute("click flyout1 Flyout-AccordionItem-0/description");
            Assert.True(shell.Until(() => shell.Output.Contains("flyout1: window closed")));
            Assert.Contains("tab 1: navigated to http://world.example/bridge?src=tb", shell.Output);
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        [Fact]
        public void JewelMenuShowsTheFeedsOfItsOwnCategory()
        {
            using ShellHost shell = Start(jewel: "<Jewel NoFlyout=\"false\" Category=\"Portal\" FlyoutHeader=\"Portal\" ContentType=\"ArticleData\">" +
                "<ArticleData Id=\"Lead\" Name=\"Lead\" Url=\"http://feeds.example/world/top.rss\" /></Jewel>");
            // The jewel reuses TopStories' URL but is stored under its own category, as
            // Portal/Lead.xml.
            Assert.True(shell.Until(() => File.Exists(Path.Combine(shell.Profile, Content, "Portal/Lead.xml"))));
            shell.Host.Execute("click toolbar gridJewel/button");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("#title \"Bridge opens\"")));
            // The first two titles are the jewel's FlyoutHeader and its one tab.
            Assert.Equal(new[] { "Portal", "Lead" }, Matches(shell.Host.Execute("tree flyout1"), "TextBlock #title \"([^\"]+)\"").Take(2));
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        [Fact]
        public void BreakingNewsSwitchTurnsTheStripAndTheGleamOff()
        {
            using ShellHost shell = Start();
            Assert.True(shell.Until(() => Gleam(shell) != null && Tooltip(shell).StartsWith("BREAKING:")));
            shell.Host.Execute("click toolbar Button-Standard-Headlines");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("Summit agreed\"")));
            shell.Host.Execute("click flyout1 settingsButton");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("CheckBox #chkBreakingNews")));
            // Unchecking breaking news here is the switch under test. The flyout is then closed,
            // so the next click opens flyout2.
            shell.Host.Execute("click flyout1 chkBreakingNews");
            shell.Host.Execute("click flyout1 windowButtonClose");

            // New breaking news arrives: stored, but the button does not gleam and the flyout shows no strip.
            shell.WebFile("http://feeds.example/world/breaking.rss", Rss("<item><title>Talks end</title><link>http://world.example/talks</link></item>"));
            // The test waits until the content task has stored the new breaking item.
            Assert.True(shell.Until(() => shell.ProfileFile(Content + "World/Alert.xml").Contains("Talks end")));
            // The pause gives the toolbar time to react to the stored item before the test asserts
            // that no gleam appeared.
            shell.Host.Execute("wait 500");
            Assert.Null(Gleam(shell));
            shell.Host.Execute("click toolbar Button-Standard-Headlines");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout2").Contains("#title \"Bridge opens\"")));
            Assert.Contains("Grid #alertMessage hidden", shell.Host.Execute("tree flyout2"));
        }

        [Fact]
        public void EmptyTabFillsWhenTheContentTaskDownloadsItsFeed()
        {
            // Articles without pictures: only the feed's own data arrives for the tab.
            using ShellHost shell = Start(firstRunWait: 8000, web: s => s.WebFile("http://feeds.example/world/top.rss", Rss(Item("Bridge opens", "Sun, 13 Dec 2026 11:00:00 GMT"))));
            // The first run is delayed by 8000 ms, so the flyout opens before any feed is
            // downloaded.
            shell.Host.Execute("click toolbar Button-Standard-Headlines");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #title \"Pictures\"")));
            // At this point the tab names exist but no item content does.
            Assert.DoesNotContain("StandardFlyoutAccordionContent", shell.Host.Execute("tree flyout1"));

            // The open flyout fills in once the task stores the feed, without being reopened.
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #title \"Bridge opens\"")));
            // Stored files are named by the ArticleData Id (TopStories) inside the button's
            // Category folder (World).
            Assert.True(File.Exists(Path.Combine(shell.Profile, Content, "World", "TopStories.xml")));
        }

        [Fact]
        public void FeedItemsAreParsedAndSortedAsTheirFeedsSay()
        {
            // A listed feed of the settings, in no order, sorted newest first by the flyout.
            string picks = "<ArticleData Id=\"Picks\" Name=\"Picks\" Type=\"Static\" SortOrder=\"desc\"><StaticData><Feed name=\"Picks\">" +
                Item("Early", "2026-12-01") + Item("Late", "2026-12-10") + Item("Middle", "2026-12-05") + "</Feed></StaticData></ArticleData>";
            using ShellHost shell = Start(extraFeeds: picks);
            Assert.True(shell.Until(() => File.Exists(Path.Combine(shell.Profile, Content, "World", "TopStories.xml"))));

            // The task keeps the valid items (title and link), newest first, at most MaxItems; descriptions as text,
            // the content namespace's description first, the first item's picture stored and named by the item.
            string top = shell.ProfileFile(Content + "World/TopStories.xml");
            // The default top.rss holds Harbour (13 Dec 09:00), No link, Old news (6 Dec) and
            // Bridge (13 Dec 11:00). No link is dropped, the rest are sorted newest first to
            // Bridge, Harbour, Old, and MaxItems 2 cuts Old.
            Assert.Equal(new[] { "Bridge opens", "Harbour reopens" }, Matches(top, "<title>([^<]*)</title>"));
            // Bridge takes msn:description over its plain description. Harbour's HTML is reduced
            // to the text "Ships return & trade", which is stored escaped as &amp;.
            Assert.Equal(new[] { "A new bridge", "Ships return &amp; trade" }, Matches(top, "<description>([^<]*)</description>"));
            Assert.Equal(new[] { "http://world.example/bridge?src=tb", "http://world.example/harbour?src=tb" }, Matches(top, "<link>([^<]*)</link>"));
            // The stored image path uses backslashes. The file name is matched only as hex digits
            // and hyphens with .jpg.
            string image = Regex.Match(top, @"<imageLocation>Content\\World\\TopStories_Images\\([0-9a-f-]+\.jpg)</imageLocation>").Groups[1].Value;
            // The image file appears only after its separate download, so the test polls for it.
            Assert.True(shell.Until(() => File.Exists(Path.Combine(shell.Profile, Content, "World", "TopStories_Images", image))));

            shell.Host.Execute("click toolbar Button-Standard-Headlines");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #title \"Picks\"")));
            // Picks is tab 3 because extraFeeds is inserted after the other feeds, and the
            // breaking Alert feed gets no tab.
            shell.Host.Execute("select flyout1 verticalTabsListBox 3");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("#title \"Middle\"")));
            // The five titles skipped are the header plus Top, Clips, Pictures and Picks.
            // Descending sort then gives 10th, 5th, 1st.
            Assert.Equal(new[] { "Late", "Middle", "Early" }, Matches(shell.Host.Execute("tree flyout1"), "TextBlock #title \"([^\"]+)\"").Skip(5));
        }

        [Fact]
        public void FeedsAreRefreshedAsTheirTtlSaysAndFailuresWaitLongerEachTime()
        {
            // Brief sets MinTtl to 300000. Gone has no web file, so its download fails.
            string more = "<ArticleData Id=\"Brief\" Name=\"Brief\" Url=\"http://feeds.example/world/brief.rss\" MinTtl=\"300000\" />" +
                "<ArticleData Id=\"Gone\" Name=\"Gone\" Url=\"http://feeds.example/world/gone.rss\" />";
            // Start time is taken before startup, which is why each range below allows up to 1.5
            // minutes above the expected wait.
            DateTime start = DateTime.Now;
            using ShellHost shell = Start(extraFeeds: more, web: s =>
            {
                // Top's feed ttl is 20, and the schedule is expected near 20 minutes.
                s.WebFile("http://feeds.example/world/top.rss", Rss("<ttl>20</ttl>" + Item("Bridge opens", "Sun, 13 Dec 2026 11:00:00 GMT")));
                // Brief's ttl of 1 is below its MinTtl, so a wait near 5 minutes is expected
                // instead.
                s.WebFile("http://feeds.example/world/brief.rss", Rss("<ttl>1</ttl>" + Item("Brief", "Sun, 13 Dec 2026 11:00:00 GMT")));
            });
            // The test waits until all four feeds are scheduled more than a minute ahead, meaning
            // each has had its first attempt.
            Assert.True(shell.Until(() => new[] { "World_Top", "World_Brief", "World_Clips", "World_Gone" }.All(feed => Due(shell, feed) - start > TimeSpan.FromMinutes(1))));

            // The feed's ttl (minutes); one below MinTtl waits MinTtl; none gives the setting's Ttl (30 min).
            Assert.InRange(Due(shell, "World_Top") - start, TimeSpan.FromMinutes(19.9), TimeSpan.FromMinutes(21.5));
            Assert.InRange(Due(shell, "World_Brief") - start, TimeSpan.FromMinutes(4.9), TimeSpan.FromMinutes(6.5));
            Assert.InRange(Due(shell, "World_Clips") - start, TimeSpan.FromMinutes(29.9), TimeSpan.FromMinutes(31.5));
            // A failed download is tried again after 10 minutes, then after twice as long each time it fails again.
            Assert.InRange(Due(shell, "World_Gone") - start, TimeSpan.FromMinutes(9.9), TimeSpan.FromMinutes(11.5));
            // The first failure's wait is stored as 600000 ms, which is 10 minutes.
            Assert.Contains("<OnErrorRefreshWaitTime>600000</OnErrorRefreshWaitTime>", Schedule(shell));

            // The host is stopped before the schedule file is edited, so the program does not
            // overwrite the edit.
            shell.Stop();
            // Gone's NextRefreshTime is set one minute in the past, in invariant culture as Due
            // parses it, so the feed is due as soon as the host starts.
            string schedule = Regex.Replace(Schedule(shell), @"(<World_Gone>\s*<NextRefreshTime>)[^<]*", "${1}" + DateTime.Now.AddMinutes(-1).ToString(System.Globalization.CultureInfo.InvariantCulture));
            MemoryStream value = new MemoryStream();
            // The schedule is a length-prefixed string as BinaryWriter writes it, the same form
            // Schedule reads back.
            new BinaryWriter(value).Write(schedule);
            File.WriteAllBytes(Path.Combine(shell.Profile, Content, "RefreshSchedule.xml"), value.ToArray());
            start = DateTime.Now;
            shell.Start();
            // A second failure doubles the stored wait to 1200000 ms, which is 20 minutes.
            Assert.True(shell.Until(() => Schedule(shell).Contains("<OnErrorRefreshWaitTime>1200000</OnErrorRefreshWaitTime>")));
            Assert.InRange(Due(shell, "World_Gone") - start, TimeSpan.FromMinutes(19.9), TimeSpan.FromMinutes(21.5));
        }

        /// <summary>Starts the program with the Headlines button and its feeds in the web folder (the task's first run after firstRunWait ms).</summary>
        private static ShellHost Start(int firstRunWait = 500, string extraFeeds = "", Action<ShellHost> web = null, string jewel = "")
        {
            ShellHost shell = new ShellHost();
            shell.ProfileFile("usersysinfo.xml", "<UserSysInfo><Value Name=\"InstanceXML\" Type=\"string\">http://config.example/instance.xml</Value></UserSysInfo>");
            // Headlines' {0} receives extraFeeds after the Alert feed. The jewel follows the
            // Buttons element. ContentRefreshSettings sets the first-run delay from firstRunWait.
            shell.WebFile("http://config.example/instance.xml", "<AppSettings><LMBDSettings Locale=\"*\"><SettingOverrides><Buttons>" + string.Format(Headlines, extraFeeds) +
                "</Buttons>" + jewel + "<ContentRefreshSettings FirstRunWaitTime=\"" + firstRunWait + "\" SubsequentRunWaitTime=\"500\" MinimumRefreshInterval=\"1000\" /></SettingOverrides></LMBDSettings></AppSettings>");
            // The default top feed mixes a linkless item, an old item, HTML and msn descriptions
            // and an enclosure, for the parsing checks.
            shell.WebFile("http://feeds.example/world/top.rss", Rss(
                "<item><title>Harbour reopens</title><link>http://world.example/harbour</link><description>&lt;p&gt;Ships &lt;b&gt;return&lt;/b&gt; &amp;amp; trade&lt;/p&gt;</description>" +
                "<pubDate>Sun, 13 Dec 2026 09:00:00 GMT</pubDate><enclosure url=\"http://img.example/harbour.jpg\" /></item>" +
                "<item><title>No link</title><description>dropped</description></item>" +
                "<item><title>Old news</title><link>http://world.example/old</link><pubDate>Sun, 06 Dec 2026 09:00:00 GMT</pubDate></item>" +
                "<item><title>Bridge opens</title><link>http://world.example/bridge</link><msn:description>A new bridge</msn:description><description>Other</description>" +
                "<pubDate>Sun, 13 Dec 2026 11:00:00 GMT</pubDate></item>"));
            shell.WebFile("http://feeds.example/world/clips.rss", Rss("<item><title>Storm clip</title><link>http://video.example/storm</link><msn:thumbnail url=\"http://img.example/storm.jpg\" /></item>"));
            shell.WebFile("http://feeds.example/world/pictures.rss", Rss("<item><title>Northern lights</title><link>http://photo.example/lights</link><enclosure url=\"http://img.example/lights.jpg\" /></item>"));
            shell.WebFile("http://feeds.example/world/breaking.rss", Rss("<item><title>Summit agreed</title><link>http://world.example/summit</link></item>"));
            foreach (string name in new[] { "harbour", "storm", "lights" })
            {
                // Creating an existing directory again does nothing, so repeating the call each
                // pass is harmless.
                Directory.CreateDirectory(Path.Combine(shell.Web, "img.example"));
                // All three images share the same PNG bytes.
                File.WriteAllBytes(shell.WebPath("http://img.example/" + name + ".jpg"), Png);
            }
            // The callback runs after the defaults, so it can replace a default feed such as
            // top.rss.
            web?.Invoke(shell);
            shell.Start();
            // The program counts as ready once the Headlines button title is in the tree.
            Assert.True(shell.Until(() => shell.Host.Execute("tree toolbar").Contains("#buttonTitle \"Headlines\"")));
            return shell;
        }

        private static string Rss(string items) => "<rss version=\"2.0\" " + Msn + "><channel><title>World</title>" + items + "</channel></rss>";

        private static string Item(string title, string date) =>
            "<item><title>" + title + "</title><link>http://world.example/" + title.ToLowerInvariant().Replace(' ', '-') + "</link><pubDate>" + date + "</pubDate></item>";

        /// <summary>
        /// This returns capture group 1 of each match, in text order.
        /// </summary>
        private static string[] Matches(string text, string pattern) => Regex.Matches(text, pattern).Select(m => m.Groups[1].Value).ToArray();

        /// <summary>The gleam the Headlines button shows (New, Alert) or null.</summary>
        private static string Gleam(ShellHost shell)
        {
            // The pattern depends on the tree's exact layout: two lines between the New and Alert
            // state lines, then five lines before the Headlines title, all separated by bare \n.
            Match states = Regex.Match(shell.Host.Execute("tree toolbar"),
                "#buttonNewStateSide( hidden)?\n.*\n.*#buttonAlertStateSide( hidden)?\n.*\n.*\n.*\n.*\n.*#buttonTitle \"Headlines\"");
            // A group succeeds when its " hidden" suffix is present, so a failed group means that
            // side is shown. New wins when both are shown; for example, New hidden with Alert
            // shown gives "Alert".
            return !states.Groups[1].Success ? "New" : !states.Groups[2].Success ? "Alert" : null;
        }

        /// <summary>
        /// This invokes ObsidianProbe's static Tooltip inside the toolbar instance for the button
        /// id Headlines.
        /// </summary>
        private static string Tooltip(ShellHost shell) => (string)shell.Host.Instance("toolbar").GetType("Toolbar.Tests", "Toolbar.Tests.ObsidianProbe")
            .GetMethod("Tooltip").Invoke(null, new object[] { "Headlines" });

        private static string Schedule(ShellHost shell)
        {
            string path = Path.Combine(shell.Profile, Content, "RefreshSchedule.xml");
            // A missing file gives an empty string, so callers that search the text simply find
            // nothing.
            return File.Exists(path) ? new BinaryReader(new MemoryStream(File.ReadAllBytes(path))).ReadString() : string.Empty;
        }

        /// <summary>
        /// The time is parsed in invariant culture, matching how the test writes it back.
        /// </summary>
        private static DateTime Due(ShellHost shell, string feed) => DateTime.Parse(
            Regex.Match(Schedule(shell), "<" + feed + ">\\s*<NextRefreshTime>([^<]*)<").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>A 1x1 PNG.</summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
    }
}
