/*
 * Drives the toolbar shell through ShellHost with typed commands: click, select, event, tree,
 * instances and errors. Each command goes through Run, which appends a 50 ms wait so that work
 * started by the command settles before its printed text is checked. State is read back three
 * ways: from the printed control tree, from files in the profile's isolated storage and logs, and
 * from Probe, which calls a static method of a test type inside a named instance by reflection.
 * Start must come before any command. Each OpenSettings creates a new flyout instance (flyout1,
 * then flyout2), so tests name them by count.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>The toolbar shell (Chameleon) as the host starts it, driven with the commands a user types.</summary>
    public class ChameleonTests
    {
        /// <summary>
        /// These are the full control names that select commands must use to address the colour and
        /// theme lists inside the settings flyout.
        /// </summary>
        private const string ColorList = "Chameleon-Microsoft.Msn.Toolbar.Common.FlyoutControl.ScrollableListBox-ColorListbox";
        private const string ThemeList = "Chameleon-Microsoft.Msn.Toolbar.Common.FlyoutControl.ScrollableListBox-ThemeListbox";
        /// <summary>
        /// Bar background brushes as Probe prints them, as gradient stops of colour and offset.
        /// BlueBar is what a fresh start shows, and GreenBar is what choosing Green shows.
        /// </summary>
        private const string BlueBar = "#FF2A5C8A 0, #FF1B3D5E 1";
        private const string GreenBar = "#FF2E7D45 0, #FF1E4D2B 1";

        [Fact]
        public void StartShowsTheShellWithTheComponentsPanelsAndTheFlipButtonFlipsThem()
        {
            using ShellHost shell = new ShellHost();
            // The manifest and instance config must exist before Start, since the shell reads them
            // when it loads its components.
            ProbePanels(shell);
            Start(shell);
            // The tree printout marks hidden elements with a trailing " hidden". With two panels,
            // only panel 1 shows and the flip grid is visible.
            string tree = Run(shell, "tree toolbar");
            Assert.Contains("Button #settingsButton", tree);
            Assert.Contains("TextBlock \"panel 1\"", tree);
            Assert.DoesNotContain("panel 2", tree);
            Assert.DoesNotContain("Grid #buttonApplicationFlipGrid hidden", tree);

            // After a sign-in the flip button gleams once (kept in Flippy\Gleam); the flip stops it.
            Run(shell, "event WINDOWSLIVE_EVENTS_NODE WINDOWSLIVE_EVENTS 5001 5001 x");
            // The gleam flag is a file whose presence is the state, so the test checks that the
            // file exists rather than reading its content.
            Assert.True(File.Exists(Path.Combine(shell.Profile, "IsolatedStorage/Chameleon/VersionIndependent/Flippy/Gleam")));
            Run(shell, "click toolbar flipButton");
            tree = Run(shell, "tree toolbar");
            Assert.Contains("TextBlock \"panel 1\" hidden", tree);
            // The line end right after the quote proves that panel 2's line carries no " hidden"
            // suffix.
            Assert.Matches("TextBlock \"panel 2\"\r?\n", tree);
            Assert.Contains("no errors", Run(shell, "errors"));
        }

        [Fact]
        public void SettingsFlyoutOpensWithItsTabsOkCommitsAndLogsCancelLeavesSettings()
        {
            using ShellHost shell = new ShellHost();
            Start(shell);
            // OpenSettings returns the click output plus the tab selection. Its CreateInstance
            // line names the new instance flyout1 and its Chameleon source.
            Assert.Contains("flyout1: CreateInstance(Flyout, \"Chameleon|", OpenSettings(shell));
            // The flyout is placed at 282,36 with size 460x460 and loads with no errors.
            Assert.Matches("flyout1 \\(Chameleon\\) loaded, window 282,36 460x460, 0 errors", Run(shell, "instances"));
            Assert.Matches("TextBlock #title \"Colour\"[\\s\\S]*\"Quality\"[\\s\\S]*\"About\"", Run(shell, "tree flyout1"));

            // Green is chosen, then the Quality tab is opened and the participate option is set,
            // all before OK commits them together.
            Run(shell, "select flyout1 " + ColorList + " Green");
            Run(shell, "select flyout1 verticalTabsListBox Quality");
            Run(shell, "click flyout1 participateRadioButton");
            Run(shell, "click flyout1 okButton");
            // After OK the flyout instance remains listed, but it is hidden and closed.
            Assert.Contains("flyout1 (Chameleon) loaded, window 282,36 460x460 hidden closed", Run(shell, "instances"));
            Assert.Contains("green", shell.ProfileFile("IsolatedStorage/Chameleon/VersionIndependent/Background/ColorSelection"));
            // The participate choice is stored as a single byte of value 1.
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(shell.Profile, "IsolatedStorage/Chameleon/VersionIndependent/SettingsFlyout/Quality/ParticipateRadioButtons")));
            // The exact report line is matched, so any change in its fields, order or tab
            // separators fails the test.
            Assert.Contains("LinkIdReport\ttelemetry.example/8SE\t62\t1\t|scnon|csgr|qp1|btset", shell.ProfileFile("seaport.log"));

            // A second opening creates flyout2, not flyout1.
            OpenSettings(shell);
            Run(shell, "select flyout2 " + ColorList + " Blue");
            // A selection previews on the toolbar at once, before OK. Cancel then restores green
            // on the bar and leaves the stored choice untouched.
            Assert.Equal(BlueBar, Probe(shell, "toolbar", "Brush", "THEMEBarBackground"));
            Run(shell, "click flyout2 cancelButton");
            Assert.Equal(GreenBar, Probe(shell, "toolbar", "Brush", "THEMEBarBackground"));
            Assert.Contains("green", shell.ProfileFile("IsolatedStorage/Chameleon/VersionIndependent/Background/ColorSelection"));
        }

        [Fact]
        public void ColourThemeAndTintAreAppliedEverywhereAndKeptAndHighContrastOverridesThem()
        {
            using ShellHost shell = new ShellHost();
            Start(shell);
            // Defaults on a fresh profile: the blue bar and no theme image.
            Assert.Equal(BlueBar, Probe(shell, "toolbar", "Brush", "THEMEBarBackground"));
            Assert.Equal("none", Probe(shell, "toolbar", "ThemeImage"));
            OpenSettings(shell);
            Run(shell, "select flyout1 " + ColorList + " Green");
            Run(shell, "select flyout1 " + ThemeList + " Hills");
            Run(shell, "click flyout1 enableColors");
            // The same brush is checked in both the toolbar and the flyout, since the choice must
            // reach every instance.
            foreach (string instance in new[] { "toolbar", "flyout1" })
            {
                Assert.Equal(GreenBar, Probe(shell, instance, "Brush", "THEMEBarBackground"));
            }
            Assert.Equal("ChameleonRsrc;component/Images/HillsLeftBack.png", Probe(shell, "toolbar", "ThemeImage"));
            // The tint: the slider at 0 gives (TintHi, TintLo, TintLo) + 45 of green, with green's tint alphas.
            Assert.Equal("#20AF4B4B 1, #60AF4B4B 0", Probe(shell, "toolbar", "Brush", "themeColorDarkToLight"));
            Run(shell, "click flyout1 okButton");

            // Stopping and starting again proves that colour, theme and tint are read back from
            // storage, not merely held in memory.
            shell.Stop();
            Start(shell);
            Assert.Equal(GreenBar, Probe(shell, "toolbar", "Brush", "THEMEBarBackground"));
            Assert.Equal("ChameleonRsrc;component/Images/HillsLeftBack.png", Probe(shell, "toolbar", "ThemeImage"));
            Assert.Equal("#20AF4B4B 1, #60AF4B4B 0", Probe(shell, "toolbar", "Brush", "themeColorDarkToLight"));

            // Event 4003 turns on high contrast. Its black brushes override the stored green
            // choice for both the bar and the input box.
            Run(shell, "event TOOLBAND_EVENTS_NODE TOOLBAND_EVENTS 4003 4003");
            Assert.Equal("#FF000000 0, #FF000000 1", Probe(shell, "toolbar", "Brush", "THEMEBarBackground"));
            Assert.Equal("#FF000000", Probe(shell, "toolbar", "Brush", "THEMEColorInputBoxBackground"));
        }

        [Fact]
        public void AboutTabShowsTheVersionsAndItsLinksNavigateTheTab()
        {
            using ShellHost shell = new ShellHost();
            Start(shell);
            OpenSettings(shell);
            Run(shell, "select flyout1 verticalTabsListBox About");
            string tree = Run(shell, "tree flyout1");
            // These are the exact version strings the host reports for the toolbar, the component,
            // the runtime, the operating system and the browser.
            Assert.Contains("#toolbarVersion \"1.0.0.0\"", tree);
            Assert.Contains("#appVersion \"0.0.0.0\"", tree);
            Assert.Contains("#silverlightVersion \"4.0.60310.0\"", tree);
            Assert.Contains("#operatingSystemVersion \"6.1.7601\"", tree);
            Assert.Contains("#browserVersionTitle \"Internet Explorer:\"", tree);
            Assert.Contains("#browserVersion \"8.0\"", tree);
            // Following a link navigates tab 1 and also closes the flyout.
            Assert.Contains("tab 1: navigated to http://legal.toolbar.example/privacy", Run(shell, "click flyout1 privacyStatementButton"));
            Assert.Contains("flyout1 (Chameleon) loaded, window 282,36 460x460 hidden closed", Run(shell, "instances"));
        }

        [Fact]
        public void PlatformUpdateFromTheTaskHostShowsTheNoticeAndItsDownloadLink()
        {
            using ShellHost shell = new ShellHost();
            Start(shell);
            // Event 101 with argument 1 carries a download link. The settings flyout then opens on
            // its own Update tab, which is why OpenSettings is passed null.
            Run(shell, "event AppManagerEventNode AppManagerEventNamespace 101 1 http://download.example/setup.exe");
            OpenSettings(shell, null);
            Assert.Matches("TextBlock #title \"Update\"[\\s\\S]*TextBlock #updateTitle \"A new version of the toolbar is available.\"", Run(shell, "tree flyout1"));
            Assert.Contains("tab 1: navigated to http://download.example/setup.exe", Run(shell, "click flyout1 downloadButton"));

            // With argument 2 the notice appears on the toolbar itself, in place of the
            // application draw region.
            Run(shell, "event AppManagerEventNode AppManagerEventNamespace 101 2 http://download.example/setup.exe");
            string tree = Run(shell, "tree toolbar");
            Assert.Matches("StackPanel #binaryUpdateNotice\r?\n", tree);
            Assert.Contains("Grid #drawRegionApplication hidden", tree);
            Assert.Contains("tab 1: navigated to http://download.example/setup.exe", Run(shell, "click toolbar BinaryUpdateDownload"));
        }

        [Fact]
        public void HidingTheToolbarClosesItsFlyouts()
        {
            using ShellHost shell = new ShellHost();
            Start(shell);
            OpenSettings(shell);
            // Event 7003 with true hides the toolbar, and its open settings flyout must close with
            // it.
            Run(shell, "event WEBBROWSER 1 7003 true");
            Assert.Contains("flyout1 (Chameleon) loaded, window 282,36 460x460 hidden closed", Run(shell, "instances"));
        }

        [Fact]
        public void ColourListFollowsTheSettingsLayers()
        {
            // A downloaded instance config renames blue in place, adds red at the end and makes green the default.
            using ShellHost shell = new ShellHost();
            InstanceConfig(shell, "<Colors Default='green'><Color Id='blue' Display='Navy' /><Color Id='red' Code='rd' Display='Red' BarBackground='#FFC03030 0, #FF801010 1' /></Colors>");
            Start(shell);
            Assert.Equal(GreenBar, Probe(shell, "toolbar", "Brush", "THEMEBarBackground"));
            OpenSettings(shell);
            // The colour names are collected in tree order, so the assertion checks both which
            // entries appear and their order.
            string[] names = Regex.Matches(Run(shell, "tree flyout1"), "#ColorName \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
            // Navy keeps blue's place, the built-in entries follow, and Red is appended last.
            Assert.Equal(new[] { "Navy", "Green", "White on black", "Black on white", "Red" }, names);
            // Navy is blue renamed, so selecting it brings back the blue bar.
            Assert.Contains("selected Navy", Run(shell, "select flyout1 " + ColorList + " Navy"));
            Assert.Equal(BlueBar, Probe(shell, "toolbar", "Brush", "THEMEBarBackground"));
        }

        /// <summary>Two panel components (the tests' probe) in the manifest, their control types from the instance config.</summary>
        private static void ProbePanels(ShellHost shell)
        {
            // AppManager is present but disabled, and both probe panels load from the test
            // assembly.
            shell.ProfileFile("AppManager/CM.xml", "<ClientManifest><Applications><Toolbar>" +
                "<Application Enabled=\"0\" Name=\"AppManager\" Path=\"AppManager\" Version=\"1.0.0.0\" PlatformLowVersion=\"1.0.0.0\" PlatformHighVersion=\"9.9.9.9\" Assembly=\"AppManager\" />" +
                "<Application Enabled=\"1\" Name=\"ProbeA\" Path=\"ProbeA\" Version=\"0.0.0.0\" PlatformLowVersion=\"1.0.0.0\" PlatformHighVersion=\"9.9.9.9\" Assembly=\"Toolbar.Tests\" />" +
                "<Application Enabled=\"1\" Name=\"ProbeB\" Path=\"ProbeB\" Version=\"0.0.0.0\" PlatformLowVersion=\"1.0.0.0\" PlatformHighVersion=\"9.9.9.9\" Assembly=\"Toolbar.Tests\" />" +
                "</Toolbar></Applications></ClientManifest>");
            // Both probes are given control type P through the instance config.
            InstanceConfig(shell, "<ComponentTypes><Component Name='ProbeA' Type='P' /><Component Name='ProbeB' Type='P' /></ComponentTypes>");
        }

        /// <summary>The instance config the task host downloads (usersysinfo InstanceXML), with these setting overrides for all locales.</summary>
        private static void InstanceConfig(ShellHost shell, string overrides)
        {
            // This overwrites the whole of usersysinfo.xml, keeping only InstanceXML. The
            // Locale="*" section applies the overrides to every locale.
            shell.ProfileFile("usersysinfo.xml", "<UserSysInfo><Value Name=\"InstanceXML\">http://config.example/instance.xml</Value></UserSysInfo>");
            shell.WebFile("http://config.example/instance.xml", "<AppSettings><LMBDSettings Locale='*'><SettingOverrides>" + overrides + "</SettingOverrides></LMBDSettings></AppSettings>");
        }

        /// <summary>Starts the program and lets it load its resources and components.</summary>
        [Fact]
        public void AClickInTheToolbarDeactivatesTheSettingsFlyoutWhichClosesAndPutsTheColourBack()
        {
            using ShellHost shell = new ShellHost();
            Start(shell);
            OpenSettings(shell);
            // Green is only previewed here, since no OK follows.
            Run(shell, "select flyout1 " + ColorList + " Green");
            Assert.Equal(GreenBar, Probe(shell, "toolbar", "Brush", "THEMEBarBackground"));
            // A click in the toolbar deactivates the flyout, which closes it as if cancelled, so
            // the bar goes back to blue.
            Run(shell, "click toolbar drawRegionApplication");
            Assert.Contains("flyout1 (Chameleon) loaded, window 282,36 460x460 hidden closed", Run(shell, "instances"));
            Assert.Equal(BlueBar, Probe(shell, "toolbar", "Brush", "THEMEBarBackground"));
        }

        private static void Start(ShellHost shell)
        {
            shell.Start();
            // The 500 ms wait gives the shell time to load resources and components before the
            // first command.
            shell.Host.Execute("wait 500");
        }

        /// <summary>Opens the settings flyout, on the given tab (a component's Buttons and AutoFill tabs come before
        /// Colour) or, with null, on the tab it opens with.</summary>
        private static string OpenSettings(ShellHost shell, string tab = "Colour")
        {
            // Clicking the settings button prints a CreateInstance line. The instance name is
            // taken from it, so callers need not track flyout numbering.
            string printed = Run(shell, "click toolbar settingsButton");
            string flyout = Regex.Match(printed, @"(flyout\d+): CreateInstance").Groups[1].Value;
            // With a null tab only the click output is returned; otherwise the tab selection's
            // output is appended.
            return tab == null ? printed : printed + Run(shell, "select " + flyout + " verticalTabsListBox " + tab);
        }

        /// <summary>Runs a typed command and lets the program finish what it started; returns what it printed.</summary>
        private static string Run(ShellHost shell, string command)
        {
            string printed = shell.Host.Execute(command);
            // The wait's own printout is appended, so anything the command triggered late is
            // included in the returned text.
            return printed + shell.Host.Execute("wait 50");
        }

        /// <summary>
        /// The method is invoked with a null target, so it must be static on
        /// Toolbar.Tests.ChameleonProbe as loaded in that instance. Its result is cast to string.
        /// </summary>
        private static string Probe(ShellHost shell, string instance, string method, params object[] args) =>
            (string)shell.Host.Instance(instance).GetType("Toolbar.Tests", "Toolbar.Tests.ChameleonProbe").GetMethod(method).Invoke(null, args);
    }
}
