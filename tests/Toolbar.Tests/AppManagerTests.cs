/*
 * Exercises the application manager through a ShellHost that holds a profile folder and a web
 * folder. Helpers write the client manifest (AppManager/CM.xml) into the profile and publish the
 * server manifest and packages as cabinets at web links. Each test writes these files before
 * Start, then polls with Until for printed output or a counter. Only then does it read CM.xml back
 * through InstalledApp. Tests that restart the host call Stop before they change web files, and
 * call CheckSoon before each Start that expects an update check.
 */
using System.Xml.Linq;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>The application manager component (first run, locale, updates, disabling) as the host starts it.</summary>
    public class AppManagerTests
    {
        /// <summary>
        /// The update check downloads its server manifest from this link, so every test that
        /// publishes SM.xml publishes it here.
        /// </summary>
        private const string UpdateLink = "http://update.toolbar.example/manifest/AppMgr_Manifest.cab";

        private static string App(string name, string version, string extra = "") =>
            "<Application Enabled=\"1\" Name=\"" + name + "\" Path=\"" + name + "\" Version=\"" + version + "\" Assembly=\"" + name +
            "\" PlatformLowVersion=\"1.0.0.0\" PlatformHighVersion=\"9.9.9.9\" " + extra + " />";

        /// <summary>
        /// The root is ClientManifest for the installed side and ServerManifest for the update
        /// side; the Applications/Toolbar nesting is the same in both.
        /// </summary>
        private static string Manifest(string root, params string[] apps) =>
            "<" + root + "><Applications><Toolbar>" + string.Concat(apps) + "</Toolbar></Applications></" + root + ">";

        private static string Package(string name) => "http://packages.example/" + name + ".cab";

        /// <summary>
        /// The AppManager entry always comes first. The other apps are spliced in by replacing the
        /// closing Toolbar tag, which occurs once in Manifest's output.
        /// </summary>
        private static void Installed(ShellHost shell, params string[] apps) =>
            shell.ProfileFile("AppManager/CM.xml", Manifest("ClientManifest", App("AppManager", "1.0.0.0")).Replace("</Toolbar>", string.Concat(apps) + "</Toolbar>"));

        /// <summary>
        /// The .xap holds just "name version", so a test can tell which package was installed by
        /// reading the file text.
        /// </summary>
        private static void WebPackage(ShellHost shell, string name, string version) =>
            shell.WebCabinet(Package(name), name + ".xap", name + " " + version, "cabconfig.xml", "<CabConfig><Name>" + name + "</Name><Version>" + version + "</Version></CabConfig>");

        /// <summary>
        /// CM.xml is reparsed on each call, so the result reflects the manifest as rewritten by the
        /// program at that moment. A null return is how tests assert that a component was not
        /// installed or was removed.
        /// </summary>
        private static XElement InstalledApp(ShellHost shell, string name)
        {
            foreach (XElement app in XElement.Parse(shell.ProfileFile("AppManager/CM.xml")).Descendants("Application"))
            {
                if ((string)app.Attribute("Name") == name)
                {
                    return app;
                }
            }

            return null;
        }

        [Fact]
        public void FirstRunBuildsTheManifestForTheMarketOfTheBrowserLanguage()
        {
            using ShellHost shell = new ShellHost();
            // The Locale value has Type null and only the browser language "de" is given, so first
            // run must derive the market itself.
            shell.ProfileFile("hostsettings.xml", "<HostSettings><SystemInformation><Value Name=\"Locale\" Type=\"null\" /></SystemInformation>" +
                "<Host><Value Name=\"BrowserLanguage\">de</Value></Host></HostSettings>");
            // The listen command makes the host print a "heard" line when event 2 of that
            // namespace fires, and the test waits on that line.
            shell.Start("listen AppManagerEventNode AppManagerEventNamespace 2");

            Assert.True(shell.Until(() => shell.Output.Contains("heard AppManagerEventNode AppManagerEventNamespace 2: True")));
            Assert.Null(InstalledApp(shell, "FirstRun"));
            // The two-letter language is widened to a market, so "de" becomes "de-de" and is
            // written as a typed string.
            Assert.Contains("<Value Name=\"Locale\" Type=\"string\">de-de</Value>", shell.ProfileFile("usersysinfo.xml"));
            // AppManager keeps its own entry enabled through first run.
            Assert.Equal("1", (string)InstalledApp(shell, "AppManager").Attribute("Enabled"));
        }

        [Fact]
        public void UpdateInstallsNewAndNewerComponentsOfTheMarketAndKeepsTheOthers()
        {
            using ShellHost shell = new ShellHost();
            Installed(shell, App("Newer", "1.0.0.0"), App("Same", "1.0.0.0"));
            // Newer is offered at a higher version, Same at the installed version, Added only for
            // en-us and Elsewhere only for de-de. Only Newer and Added get cabinets, so a download
            // of Same or Elsewhere would find no package.
            shell.WebCabinet(UpdateLink, "SM.xml", Manifest("ServerManifest", App("AppManager", "1.0.0.0"),
                App("Newer", "2.0.0.0", "DownloadURL=\"" + Package("Newer") + "\""),
                App("Same", "1.0.0.0", "DownloadURL=\"" + Package("Same") + "\""),
                App("Added", "1.0.0.0", "Locale=\"en-us\" DownloadURL=\"" + Package("Added") + "\""),
                App("Elsewhere", "1.0.0.0", "Locale=\"de-de\" DownloadURL=\"" + Package("Elsewhere") + "\"")));
            WebPackage(shell, "Newer", "2.0.0.0");
            WebPackage(shell, "Added", "1.0.0.0");
            shell.CheckSoon();
            shell.Start();

            // TriggerApplicationUpdate in the output marks the end of the update pass; every check
            // below depends on waiting for it.
            Assert.True(shell.Until(() => shell.Output.Contains("TriggerApplicationUpdate")));
            Assert.Equal("2.0.0.0", (string)InstalledApp(shell, "Newer").Attribute("Version"));
            Assert.Equal("1.0.0.0", (string)InstalledApp(shell, "Same").Attribute("Version"));
            // Added (en-us) is installed while Elsewhere (de-de) is not, so only components of the
            // profile's market are taken.
            Assert.NotNull(InstalledApp(shell, "Added"));
            Assert.Null(InstalledApp(shell, "Elsewhere"));
            // An upgraded component's package is unpacked under Applications, while a newly added
            // one goes under Updates.
            Assert.Equal("Newer 2.0.0.0", shell.ProfileFile("Applications/Newer.xap"));
            Assert.Equal("Added 1.0.0.0", shell.ProfileFile("Updates/Added.xap"));
            // The update check also posts a CheckForUpdates SOAP request, which the web folder
            // records in post.log.
            Assert.Contains("SOAPAction: Microsoft.Msn.Everywhere.ManagementService/CheckForUpdates", System.IO.File.ReadAllText(System.IO.Path.Combine(shell.Web, "post.log")));
        }

        [Fact]
        public void MissingOrBrokenPackageIsCountedAndRetriedAtTheNextCheck()
        {
            using ShellHost shell = new ShellHost();
            Installed(shell, App("Newer", "1.0.0.0"));
            // No cabinet is published at Package("Newer") yet, so the first pass finds nothing to
            // download.
            shell.WebCabinet(UpdateLink, "SM.xml", Manifest("ServerManifest", App("AppManager", "1.0.0.0"), App("Newer", "2.0.0.0", "DownloadURL=\"" + Package("Newer") + "\"")));

            // First pass: no file at the link, so the failure count becomes 1. Second pass: the
            // text "not a cabinet" is written at the end of the first pass, so the count becomes
            // 2. After each pass the installed version must still be 1.0.0.0.
            foreach (int failures in new[] { 1, 2 })
            {
                shell.CheckSoon();
                shell.Start();
                Assert.True(shell.Until(() => shell.FailedUpdates() == failures));
                Assert.Equal("1.0.0.0", (string)InstalledApp(shell, "Newer").Attribute("Version"));
                // The host is stopped before the web file changes, so the next Start begins a
                // fresh check.
                shell.Stop();
                shell.WebFile(Package("Newer"), "not a cabinet");
            }

            WebPackage(shell, "Newer", "2.0.0.0");
            shell.CheckSoon();
            shell.Start();
            Assert.True(shell.Until(() => shell.Output.Contains("TriggerApplicationUpdate")));
            Assert.Equal("2.0.0.0", (string)InstalledApp(shell, "Newer").Attribute("Version"));
            Assert.True(shell.Until(() => shell.FailedUpdates() == 0));
        }

        [Fact]
        public void DisablingAComponentMarksItInTheManifest()
        {
            using ShellHost shell = new ShellHost();
            Installed(shell, App("Newer", "1.0.0.0"));
            shell.Start();

            // The call is retried inside Until because it only returns "returned null" once the
            // task host has AppManager loaded. After it succeeds, Newer is marked Enabled="0"
            // while AppManager stays enabled.
            Assert.True(shell.Until(() => shell.Host.Execute("call taskhost AppManager Disable Newer").Contains("AppManager.Disable returned null")));
            Assert.Equal("0", (string)InstalledApp(shell, "Newer").Attribute("Enabled"));
            Assert.Equal("1", (string)InstalledApp(shell, "AppManager").Attribute("Enabled"));
        }
    }
}
