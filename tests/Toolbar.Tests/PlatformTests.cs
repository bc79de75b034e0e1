/*
 * Each test drives a scenario inside instances that the shared ProbeHost fixture started, named
 * "toolbar" or "taskhost", and compares what the probe returns with an expected string, often
 * semicolon- or bar-joined. The "probe" collection gives every test the same fixture, so the
 * instances, the profile folder and the output writer are shared across these tests. Some tests
 * need a set order of calls: the subscription comes before the broadcast, and web files are served
 * before the configs load.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Msn.PlatformExtension;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>The platform rules, through the project's own classes inside an instance the host started.</summary>
    [Collection("probe")]
    public class PlatformTests
    {
        private readonly ProbeHost probe;

        public PlatformTests(ProbeHost probe)
        {
            // The fixture is injected by xUnit through the "probe" collection, not created per
            // test.
            this.probe = probe;
        }

        [Fact]
        public void StorageValuesRoundTrip()
        {
            // Each field of the expected string is one value the probe stored and read back in the
            // toolbar instance.
            Assert.Equal("text;-42;2.5;True;True;a,b,c;hidden words;True", probe.Probe("toolbar", "StorageRoundTrip"));
            // Single() fails the test if the profile holds no file named Secret or more than one.
            string secret = Directory.GetFiles(probe.Profile, "Secret", SearchOption.AllDirectories).Single();
            // The secret value must not appear as plain text in the file it was stored in.
            Assert.DoesNotContain("hidden words", File.ReadAllText(secret));
        }

        [Fact]
        public void StoreCreatesListsAndDeletes()
        {
            Assert.Equal("4;B/one.txt;False;False;False;True", probe.Probe("toolbar", "StoreOperations"));
        }

        [Fact]
        public void ClientManifestSkipsNothingAndReadsDisabledEntries()
        {
            string xml = "<CM><Applications><Toolbar>" +
                "<Application Enabled=\"1\" Name=\"Obsidian\" Path=\"Obsidian\" Version=\"1.0.0.0\" PlatformLowVersion=\"1.0.0.0\" PlatformHighVersion=\"9.9.9.9\" Assembly=\"ObsidianApp\"><CustomDll Name=\"WL\" Path=\"wl.dll\" /></Application>" +
                "<Application Enabled=\"0\" Name=\"Blinky\" Path=\"Blinky\" Version=\"1.2.0.0\" PlatformLowVersion=\"1.0.0.0\" PlatformHighVersion=\"9.9.9.9\" Assembly=\"BlinkyApp\" />" +
                "</Toolbar></Applications></CM>";
            // The out value is discarded; only the returned map, keyed by application Name, is
            // checked.
            var apps = ClientManifest.PopulateClientDataStructure(new MemoryStream(Encoding.UTF8.GetBytes(xml)), out _);
            Assert.True(apps["Obsidian"].Enabled);
            Assert.Equal("ObsidianApp", apps["Obsidian"].Assembly);
            // A disabled entry (Enabled="0") is still read into the map, with its own version.
            Assert.False(apps["Blinky"].Enabled);
            Assert.Equal("1.2.0.0", apps["Blinky"].Version.ToString());
            // Renaming Blinky gives two applications named Obsidian; ThrowsAny also accepts
            // exception types derived from XmlException.
            string twice = xml.Replace("Name=\"Blinky\"", "Name=\"Obsidian\"");
            Assert.ThrowsAny<System.Xml.XmlException>(() => ClientManifest.PopulateClientDataStructure(new MemoryStream(Encoding.UTF8.GetBytes(twice)), out _));
        }

        [Fact]
        public void BroadcastReachesSubscriberInAnotherInstance()
        {
            // The subscription goes in first, on the toolbar instance, so that it exists before
            // the task host broadcasts on the same node, namespace and id.
            probe.Probe("toolbar", "Subscribe", "ProbeNode", "ProbeNs", 4242);
            probe.Probe("taskhost", "Broadcast", "ProbeNode", "ProbeNs", 4242, "from the task host");
            // The 200 wait gives the message time to cross between instances before Received is
            // read.
            probe.Host.Execute("wait 200");
            Assert.Equal("from the task host", probe.Probe("toolbar", "Received"));
            // Null here shows that the sending instance did not receive its own broadcast.
            Assert.Null(probe.Probe("taskhost", "Received"));
        }

        [Fact]
        public void ResourceMgrLayersTheSectionsOfTheLocale()
        {
            // The placeholders are locale, brand, element name and element text of one settings
            // section.
            string section = "<LMBDSettings Locale=\"{0}\" Brand=\"{1}\"><SettingOverrides><{2}>{3}</{2}></SettingOverrides></LMBDSettings>";
            probe.WebFile("config.example/instance.xml", "<AppSettings>" + string.Format(section, "*", "*", "Size", "Large") +
                string.Format(section, "fr-fr", "Other", "Size", "Small") + string.Format(section, "fr-fr", "Bing", "Size", "Medium") + "</AppSettings>");
            probe.WebFile("config.example/distrib.xml", "<AppSettings>" + string.Format(section, "en-us", "*", "Mode", "Day") + "</AppSettings>");
            string loaded = (string)probe.Probe("toolbar", "LoadConfigs", "http://config.example/instance.xml", "http://config.example/distrib.xml", "fr-fr");
            // Size=Small, from the fr-fr section of brand Other, and Mode=Day, from the en-us
            // section, are absent from the expected string.
            Assert.Equal("Color=Blue;Greeting=Bonjour;-;-;Size=Large;Size=Medium;fr-FR", loaded);
        }

        [Fact]
        public void FlyoutDataCarriesComponentPairsAndWidth()
        {
            // Clearing first means the Contains check below sees only what this call writes.
            probe.Out.GetStringBuilder().Clear();
            probe.Host.Instance("toolbar").Run(() => probe.Probe("toolbar", "CreateFlyout"));
            Assert.Contains("CreateFlyout Chameleon.xap Probe|a|1|b|x|FlyoutWidth|300.5", probe.Out.ToString());
        }
    }
}
