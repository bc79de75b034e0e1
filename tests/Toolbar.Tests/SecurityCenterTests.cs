// Tests of the security components (BlinkyApp's button and flyout, BlinkyTask) through the program as the host starts it.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Toolbar.Tests
{
    public class SecurityCenterTests
    {
        /// <summary>The security button (other toolbar controls have elements named "button" too).</summary>
        private const string Button = "drawRegionSecurityControl/button";

        [Fact]
        public void ButtonScansThenShowsTheWorstStateWithItsTooltip()
        {
            using ShellHost shell = Installed();
            shell.Start();
            // The browser's pop-up blocker is off (host settings): at risk once the scan is over.
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphWarning")));
            Assert.Equal("Security Center: a protection is off", Tooltip(shell));

            // A phishing site on the tab is worse than a protection that is off.
            shell.Host.Execute("event WEBBROWSER 1 9005 10");
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphUnsafe")));
            Assert.Equal("Security Center: this website is a reported phishing site", Tooltip(shell));
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        [Fact]
        public void FlyoutListsWorstFirstAndFixAndMoreInfoAct()
        {
            using ShellHost shell = Installed();
            shell.Start();
            string name = OpenFlyout(shell, out string flyout);
            Assert.Equal(new[] { "Pop-up Blocker", "Phishing Filter", "This Website" }, Texts(flyout, "txtTitle"));
            Assert.Equal(new[] { "At risk", "On", "Not a reported phishing site" }, Texts(flyout, "txtStatus"));
            Assert.Contains("ProgressBar #progressBar \"67%\"", flyout);

            // Fix turns the pop-up blocker on through the browser; the list and the button follow.
            Assert.Contains("browser: PopupBlocker turned on", shell.Host.Execute("click " + name + " btnFix"));
            Assert.True(shell.Until(() => shell.Host.Execute("tree " + name).Contains("ProgressBar #progressBar \"100%\"")));
            Assert.Equal("On", Texts(shell.Host.Execute("tree " + name), "txtStatus")[0]);
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphSafe")));

            // A phishing site comes first; its more-info navigates the tab (and closes the flyout).
            shell.Host.Execute("event WEBBROWSER 1 9005 10");
            Assert.True(shell.Until(() => Texts(shell.Host.Execute("tree " + name), "txtStatus")[2] == "Unsafe"));
            shell.Host.Execute("click " + name + " windowButtonClose");
            name = OpenFlyout(shell, out flyout);
            Assert.Equal("This Website", Texts(flyout, "txtTitle")[0]);
            shell.Host.Execute("click " + name + " btnAltAction");
            Assert.True(shell.Until(() => shell.Output.Contains("tab 1: navigated to http://security.example/phishing-site")));
            Assert.True(shell.Until(() => System.Text.RegularExpressions.Regex.IsMatch(shell.Host.Execute("instances"), name + @" \(Chameleon\) loaded, window \S+ \S+ hidden closed")));
        }

        [Fact]
        public void IgnoredFeatureLeavesTheWorstStateAndStaysIgnored()
        {
            using ShellHost shell = Installed();
            shell.Start();
            string name = OpenFlyout(shell, out string flyout);
            Assert.Equal("Ignore", Texts(flyout, "btnAltActionText")[0]);
            shell.Host.Execute("click " + name + " btnAltAction");
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphSafe")));
            flyout = shell.Host.Execute("tree " + name);
            Assert.Equal("Stop ignoring", Texts(flyout, "btnAltActionText")[0]);
            Assert.True(Shown(flyout, "markIgnore"));

            // Kept: a new start still leaves the ignored pop-up blocker out of the button's state.
            shell.Stop();
            shell.Start();
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphSafe")));
            name = OpenFlyout(shell, out _);
            shell.Host.Execute("click " + name + " btnAltAction");
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphWarning")));
        }

        [Fact]
        public void PhishingSiteShowsOnItsOwnTab()
        {
            using ShellHost shell = Installed();
            shell.Start();
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphWarning")));
            shell.Host.Execute("event WEBBROWSER 1 9005 10");
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphUnsafe")));
            shell.Host.Execute("tab open http://home.example/");
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphWarning")));
            shell.Host.Execute("tab activate 1");
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphUnsafe")));

            // The first tab closed, the other tab's button still follows the browser.
            shell.Host.Execute("tab activate 2");
            shell.Host.Execute("tab close 1");
            shell.Host.Execute("event SECURITYCENTER_EVENTS_NODE SECURITYCENTER_EVENTS 9003 3");
            Assert.True(shell.Until(() => Shown(shell.Host.Execute("tree toolbar"), "glyphSafe")));
        }

        [Fact]
        public void TaskHostStartsTheMonitorsAndConfiguresBlinkyTaskOnce()
        {
            using ShellHost shell = new ShellHost();
            shell.Start("listen HighlanderEventNode HighlanderEventNamespace 1");
            Assert.True(shell.Until(() => shell.Output.Contains("heard HighlanderEventNode HighlanderEventNamespace 1: 1000")));
            shell.Host.Execute("wait 500");
            Assert.Single(Regex.Matches(shell.Output, "security extension: monitors started"));
            Assert.Single(Regex.Matches(shell.Output, "HighlanderEventNamespace 1: 1000"));
            Assert.DoesNotContain("HighlanderEventNamespace 1: 1001", shell.Output);
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        /// <summary>
        /// A profile whose manifest (after its first run) holds the application manager and the components of this
        /// issue only, so the tests do not wait for the others.
        /// </summary>
        internal static ShellHost Installed()
        {
            ShellHost shell = new ShellHost();
            const string Entry = "<Application Enabled=\"1\" Name=\"{0}\" Path=\"{0}\" Version=\"1.0.0.0\" PlatformLowVersion=\"1.0.0.0\" PlatformHighVersion=\"9.9.9.9\" Assembly=\"{1}\">{2}</Application>";
            const string Dll = "<CustomDll Name=\"SecurityCenter\" Path=\"Blinky\\SecurityCenterExtension.dll\" />";
            shell.ProfileFile("AppManager/CM.xml", "<ClientManifest><Applications><Toolbar>" + string.Format(Entry, "AppManager", "AppManager", "") +
                string.Format(Entry, "Blinky", "BlinkyApp", Dll) + string.Format(Entry, "BlinkyTask", "BlinkyTask", Dll) +
                string.Format(Entry, "Search", "SearchTask", "") + "</Toolbar></Applications></ClientManifest>");
            return shell;
        }

        /// <summary>Opens the flyout from the toolbar's button; returns its instance, and its tree once its three features are listed.</summary>
        private static string OpenFlyout(ShellHost shell, out string tree)
        {
            string clicked = null, found = null;
            Assert.True(shell.Until(() => clicked != null || (shell.Host.Execute("tree toolbar").Contains("IconSecurityCenter #icon") && !Shown(shell.Host.Execute("tree toolbar"), "glyphScanning") &&
                shell.Host.Execute("click toolbar " + Button) is string output && output.Contains("CreateFlyout Chameleon.xap Blinky|") && (clicked = output) != null)));
            string name = Regex.Match(clicked, @"(flyout\d+): CreateFlyout Chameleon.xap Blinky\|").Groups[1].Value;
            Assert.True(shell.Until(() => Texts(found = shell.Host.Execute("tree " + name), "txtTitle").Length == 3));
            tree = found;
            return name;
        }

        /// <summary>The tooltip the toolbar window shows once the mouse comes onto the button.</summary>
        private static string Tooltip(ShellHost shell)
        {
            shell.Host.Execute("hover toolbar settingsButton");
            shell.Host.Execute("hover toolbar " + Button);
            return Regex.Match(shell.Host.Execute("instances"), "toolbar .*tooltip \"([^\"]*)\"").Groups[1].Value;
        }

        private static bool Shown(string tree, string name) =>
            tree.Split('\n').Any(line => line.Contains("#" + name) && !line.TrimEnd().EndsWith(" hidden"));

        private static string[] Texts(string tree, string name) =>
            tree.Split('\n').Select(line => Regex.Match(line, "#" + name + " \"(.*)\"")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();
    }
}
