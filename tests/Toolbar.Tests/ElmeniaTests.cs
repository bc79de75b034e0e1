// Tests of the suggestion drop-down (ELMENIA) through the web page the host runs it in (--page elmenia).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NativeToolbar;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>
    /// xUnit makes a new instance of this class for each test, so every test gets its own temporary
    /// root and its own host. Dispose stops that host and removes the folder.
    /// </summary>
    public sealed class ElmeniaTests : IDisposable
    {
        /// <summary>
        /// Five sections in this order, three of them capped at two items. The whole XML is wrapped
        /// in double quotes so the host's command line takes it as one argument despite its spaces.
        /// </summary>
        private const string Config = "\"<SCDropConfig><Sections><Section type='BestMatch'/><Section type='BrowseHistory' maxItems='2'/>" +
            "<Section type='SearchHistory' maxItems='2'/><Section type='SearchSuggestion' maxItems='2'/><Section type='Answer'/></Sections></SCDropConfig>\"";
        /// <summary>
        /// Has no BrowseHistory item, so that section stays hidden once loaded. Each hl value lists
        /// the offsets where the query starts in the title: with query "cn", '0,8' splits
        /// "CNN.com-cnn Breaking news" into "CN", "N.com-", "cn", "n Breaking news".
        /// </summary>
        private const string Data = "\"<SCDropData><Items>" +
            "<Item type='BestMatch'><Title hl='0,8'>CNN.com-cnn Breaking news</Title><Url>http://www.cnn.com</Url></Item>" +
            "<Item type='SearchHistory'><Title hl='0'>cn railroads</Title></Item>" +
            "<Item type='SearchHistory'><Title hl='0'>cnd to euro</Title></Item>" +
            "<Item type='SearchSuggestion'><Title hl='0'>cnn news</Title></Item>" +
            "<Item type='Answer'><Title>CN</Title><Description>Canadian National [railway] company [Encyclopedia]</Description></Item>" +
            "</Items></SCDropData>\"";
        /// <summary>
        /// Unique per instance; Start puts the profile and web folders under it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "elmenia-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Collects what the host writes while starting; only the failed-download test reads it.
        /// </summary>
        private readonly StringWriter started = new StringWriter();
        /// <summary>
        /// Null until Start is called, which is why Dispose uses the null-conditional call.
        /// </summary>
        private ToolbarHost host;

        [Fact]
        public void LoadConfigBuildsSectionsInConfiguredOrderWithLocalizedTitles()
        {
            Start();
            // Titles follow the configured order, not the type order of Config, and use the
            // requested locale. hidden: true also takes titles of sections not shown.
            Run("page LoadConfig 96 \"<SCDropConfig><Sections><Section type='Answer'/><Section type='SearchHistory'/><Section type='BestMatch'/></Sections></SCDropConfig>\" SearchBox false Down de-DE");
            Assert.Equal(new[] { "Antwort", "Suchverlauf", "Beste Übereinstimmung" }, Titles(Run("tree elmenia"), hidden: true));
            // Loading a config again replaces the sections: five titles now, in English.
            Run("page LoadConfig 96 " + Config + " SearchBox false Down en-US");
            Assert.Equal(new[] { "Best match", "Browsing history", "Search history", "Search suggestions", "Answer" }, Titles(Run("tree elmenia"), hidden: true));
        }

        [Fact]
        public void LoadShowsNonEmptySectionsWithTheQueryHighlightedAndReportsTheHeight()
        {
            Start();
            Run("page LoadConfig 96 " + Config + " SearchBox false Down en-US");
            // Each shown section is 186 high (its 19-px header, the 20-px margin and the 147-px image grid that every
            // section has), and 17 px are added: four sections give 761.
            Assert.Contains("elmenia: SetHeight(761)", Run("page Load " + Data + " cn yes"));
            string tree = Run("tree elmenia");
            // Browsing history is left out because Data has no item of that type.
            Assert.Equal(new[] { "Best match", "Search history", "Search suggestions", "Answer" }, Titles(tree, hidden: false));
            // Only unnamed text blocks match the prefix, because a named block has " #id" between
            // "TextBlock" and its text. So the first four are the best match's highlighted runs.
            Assert.Equal(new[] { "CN", "N.com-", "cn", "n Breaking news" }, Shown(tree, "TextBlock \"").Take(4).Select(Text));
            // The bracketed text at the end of the description becomes the attribution. The
            // earlier "[railway]" stays in the description.
            Assert.Contains("TextBlock #txtAnswerDesc \"Canadian National [railway] company \"", tree);
            Assert.Contains("TextBlock #txtAnswerAttribution \"[Encyclopedia]\"", tree);
        }

        [Fact]
        public void KeysMoveSelectClickAndDelete()
        {
            Start();
            Run("page LoadConfig 96 " + Config + " SearchBox false Down en-US");
            Run("page Load " + Data + " cn yes");
            // Indices run across all shown sections: best match 0, then the search-history rows.
            Assert.Contains("elmenia: ItemSelected(\"BestMatch\", \"http://www.cnn.com\", \"CNN.com-cnn Breaking news\", 0)", Run("page KeyPress DOWN"));
            Assert.Contains("elmenia: ItemSelected(\"SearchHistory\", \"\", \"cn railroads\", 1)", Run("page KeyPress DOWN"));
            Assert.Single(Shown(Run("tree elmenia"), "Border #bdrSelected"));
            // RETURN reports a click on the currently selected item, with the same index.
            Assert.Contains("elmenia: ItemClick(\"SearchHistory\", \"\", \"cn railroads\", 1)", Run("page KeyPress RETURN"));
            // DELETE reports the removed item without an index. The following entry moves up into
            // index 1 and is reported selected.
            string deleted = Run("page KeyPress DELETE");
            Assert.Contains("elmenia: DeleteItem(\"SearchHistory\", \"\", \"cn railroads\")", deleted);
            Assert.Contains("elmenia: ItemSelected(\"SearchHistory\", \"\", \"cnd to euro\", 1)", deleted);
            // An appended load rebinds the one search-history entry left to the section's first row; the second row,
            // which showed it selected, is hidden.
            Run("page Load \"<SCDropData><Items><Item type='SearchSuggestion'><Title hl='0'>sea shells</Title></Item></Items></SCDropData>\" sea no");
            string tree = Run("tree elmenia");
            // The last argument "no" appends, so the earlier items stay. Every stored hl offset is
            // now highlighted with the new query's length of 3. Offset 8 in the best match now
            // covers "cnn" and offset 0 covers "CNN".
            Assert.Equal(new[] { "CNN", ".com-", "cnn", " Breaking news", "cnd", " to euro", "cnn", " news", "sea", " shells", "CN" }, Shown(tree, "TextBlock \"").Select(Text));
            Assert.Empty(Shown(tree, "Border #bdrSelected"));
            // DELETE still acts on "cnd to euro" even though no row shows it selected.
            deleted = Run("page KeyPress DELETE");
            Assert.Contains("elmenia: DeleteItem(\"SearchHistory\", \"\", \"cnd to euro\")", deleted);
            // Search history is now empty and hidden: three sections give 3 × 186 + 17 = 575.
            Assert.Contains("elmenia: SetHeight(575)", deleted);
            Assert.Equal(new[] { "Best match", "Search suggestions", "Answer" }, Titles(Run("tree elmenia"), hidden: false));
            // Of the items left (best match 0, cnn news 1, sea shells 2, answer 3), the next DOWN
            // lands on sea shells.
            Assert.Contains("elmenia: ItemSelected(\"SearchSuggestion\", \"\", \"sea shells\", 2)", Run("page KeyPress DOWN"));
        }

        [Fact]
        public void SetWidthChangesTheWidthTitlesAreFittedTo()
        {
            Start();
            Run("page LoadConfig 96 " + Config + " SearchBox false Down en-US");
            // The width is set before Load; the titles are fitted when the data is loaded.
            Run("page SetWidth 100");
            Run("page Load " + Data + " cn yes");
            // 100 px less the 24-px remove-button column leaves 76 px: 12 characters of 6 px, the last three "...".
            Assert.Equal(new[] { "CN", "N.com-", "c..." }, Shown(Run("tree elmenia"), "TextBlock \"").Take(3).Select(Text));
            Run("page SetWidth 300");
            // After widening, reloading the same data shows the title unshortened again.
            Run("page Load " + Data + " cn yes");
            Assert.Equal(new[] { "CN", "N.com-", "cn", "n Breaking news" }, Shown(Run("tree elmenia"), "TextBlock \"").Take(4).Select(Text));
        }

        [Fact]
        public void DataParsingKeepsConfiguredTypesUpToMaxItems()
        {
            Start();
            // Only two sections are configured, and the search box is named "x".
            Run("page LoadConfig 96 \"<SCDropConfig><Sections><Section type='BestMatch'/><Section type='SearchSuggestion' maxItems='2'/></Sections></SCDropConfig>\" x false Down en-US");
            // The BrowseHistory item is dropped because no section takes that type, and "s3"
            // exceeds the suggestion cap of 2. The empty entry in hl '0,,7' is skipped, leaving
            // offsets 0 and 7.
            Run("page Load \"<SCDropData><Items><Item type='SearchSuggestion'><Title hl='0,,7'>ab and ab</Title></Item><Item type='BrowseHistory'><Title>skipped</Title></Item>" +
                "<Item type='BestMatch'><Title>first</Title></Item><Item type='BestMatch'><Title>second</Title></Item><Item type='SearchSuggestion'><Title>s2</Title></Item>" +
                "<Item type='SearchSuggestion'><Title>s3</Title></Item></Items></SCDropData>\" ab yes");
            // Best match comes first although the data lists a suggestion first, and it shows only
            // "first".
            Assert.Equal(new[] { "first", "ab", " and ", "ab", "s2" }, Shown(Run("tree elmenia"), "TextBlock \"").Select(Text));
            Assert.Contains("\"BestMatch\", \"\", \"first\", 0", Run("page KeyPress DOWN"));
            Assert.Contains("\"SearchSuggestion\", \"\", \"ab and ab\", 1", Run("page KeyPress DOWN"));
            Assert.Contains("\"SearchSuggestion\", \"\", \"s2\", 2", Run("page KeyPress DOWN"));
        }

        [Fact]
        public void SelectionWrapsThroughNoneAndFlipsInUpwardMode()
        {
            Start();
            Run("page LoadConfig 96 " + Config + " SearchBox false Down en-US");
            Run("page Load " + Data + " cn yes");
            // UP with nothing selected wraps to the last item, the answer at index 4.
            Assert.Contains("\"Answer\", \"\", \"CN\", 4", Run("page KeyPress UP"));
            // Moving past either end goes back to no selection. This is reported with an empty
            // type, the query as text and index -1.
            Assert.Contains("elmenia: ItemSelected(\"\", \"\", \"cn\", -1)", Run("page KeyPress DOWN"));
            Assert.Contains("\"BestMatch\", \"http://www.cnn.com\", \"CNN.com-cnn Breaking news\", 0", Run("page KeyPress DOWN"));
            Assert.Contains("elmenia: ItemSelected(\"\", \"\", \"cn\", -1)", Run("page KeyPress UP"));
            // In Up mode the keys are reversed, so DOWN from no selection reaches the last item.
            Run("page LoadConfig 96 " + Config + " SearchBox false Up en-US");
            Run("page Load " + Data + " cn yes");
            Assert.Contains("\"Answer\", \"\", \"CN\", 4", Run("page KeyPress DOWN"));
        }

        [Fact]
        public void FailedResourceDownloadStillCreatesThePage()
        {
            // An empty web folder leaves the page's resources unfound. The script error, with its
            // 404, is written during Start.
            Directory.CreateDirectory(Path.Combine(root, "web"));
            Start();
            // Read from the start-up output rather than through Run, whose check for "error" would
            // reject this line.
            Assert.Matches("elmenia: script error: .*404", started.ToString());
            Assert.Contains("elmenia: thePage registered", started.ToString());
            Run("page LoadConfig 96 " + Config + " SearchBox false Down en-US");
            Assert.Contains("elmenia: SetHeight(761)", Run("page Load " + Data + " cn yes"));
            Assert.Contains("elmenia: ItemSelected(\"BestMatch\"", Run("page KeyPress DOWN"));
        }

        public void Dispose()
        {
            host?.Dispose();
            try
            {
                // An IOException, for example from files still held open, is ignored so cleanup
                // cannot fail the test.
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }

        private void Start()
        {
            // Page "elmenia" makes the host run the drop-down page; its start-up output goes to
            // started.
            host = new ToolbarHost(new ToolbarHostOptions { Profile = Path.Combine(root, "profile"), Web = Path.Combine(root, "web"), Out = started, Page = "elmenia" });
            Assert.True(host.Start());
        }

        private string Run(string line)
        {
            string output = host.Execute(line);
            // Any command output containing "error" fails the test, including an error reported by
            // the page.
            Assert.DoesNotContain("error", output);
            return output;
        }

        /// <summary>The section titles of the tree, in order: all, or only those not hidden.</summary>
        private static string[] Titles(string tree, bool hidden) =>
            tree.Split('\n').Where(l => l.Contains("#txtSectionTitle") && (hidden || !l.TrimEnd().EndsWith(" hidden"))).Select(Text).ToArray();

        /// <summary>The lines of the tree, not hidden, that start with prefix.</summary>
        private static string[] Shown(string tree, string prefix) =>
            tree.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(prefix) && !l.EndsWith(" hidden")).ToArray();

        /// <summary>
        /// The greedy group spans from the first to the last quote on the line, so quotes inside
        /// the text are kept. A line without quotes gives "".
        /// </summary>
        private static string Text(string line) => Regex.Match(line, "\"(.*)\"").Groups[1].Value;
    }
}
