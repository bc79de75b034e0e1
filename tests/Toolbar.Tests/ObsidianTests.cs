// Tests of the main component (ObsidianApp with its Windows Live and rewards extensions) through the program as the
// host starts it, and of its rules (button order and overflow, drop position, AutoFill fields, contact cache string).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Msn.Msntb;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>
    /// Uses no shared fixture: each test starts its own ShellHost through Start and disposes it
    /// with using.
    /// </summary>
    public class ObsidianTests
    {
        /// <summary>
        /// The mail has one message marked New, which matches the Mail counter of 1 expected after
        /// sign-in. The Cid appears in the profile address the sign-out menu opens.
        /// </summary>
        private const string Account =
            "<Account Name=\"alice@live.example\" DisplayName=\"Alice\" Cid=\"a1b2\"><Messenger SignedIn=\"true\" />" +
            "<Contact SigninName=\"bob@live.example\" FriendlyName=\"Bob\" Status=\"2\" />" +
            "<Contact SigninName=\"carol@live.example\" FriendlyName=\"Carol\" Status=\"34\" />" +
            "<Contact SigninName=\"dave@live.example\" FriendlyName=\"Dave\" Status=\"1\" />" +
            "<Mail><Message From=\"Bob\" Date=\"12/1/2011\" Subject=\"Lunch\" New=\"true\" /><Message From=\"Carol\" Date=\"11/30/2011\" Subject=\"Photos\" Attachment=\"true\" /></Mail></Account>";

        /// <summary>
        /// Default band titles. Rewards is absent because it is hidden by default, and several
        /// titles differ from the button ids (Mail for Hotmail, IM for ShareMsgr, E-mail for
        /// ShareEmail).
        /// </summary>
        private static readonly string[] SettingsOrder = { "News", "Weather", "Mail", "Messenger", "IM", "E-mail", "AutoFill", "Private", "Games", "Stocks" };

        [Fact]
        public void ToolbarShowsTheSettingsButtonsInOrderAndTheRestUnderMore()
        {
            using ShellHost shell = Start("<Value Name=\"ToolbarWidth\" Type=\"double\">600</Value>");
            // Titles does not skip hidden lines, so the band's tree lists all ten titles even at
            // 600 wide.
            Assert.Equal(SettingsOrder, Titles(shell.Host.Execute("tree toolbar")));

            shell.Host.Execute("click toolbar Button-Standard-OverFlowMore");
            // Flyouts are named flyout1, flyout2 and so on in the order they are created, so the
            // first flyout opened in a fresh shell is flyout1.
            Assert.True(shell.Until(() => Titles(shell.Host.Execute("tree flyout1")).Length == 4));
            Assert.Equal(new[] { "AutoFill", "Private", "Games", "Stocks" }, Titles(shell.Host.Execute("tree flyout1")));

            // A button opened from the More flyout opens its own flyout.
            shell.Host.Execute("click flyout1 Button-Standard-Stocks");
            // The second flyout is created for the Stocks button, and its id and position appear
            // in the CreateFlyout line.
            Assert.True(shell.Until(() => shell.Output.Contains("flyout2: CreateFlyout Chameleon.xap Obsidian|ButtonConfigId|Stocks|ButtonPosition|10|")));
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout2").Contains("StocksFlyout")));
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        [Fact]
        public void DraggedButtonTakesTheSlotItIsDroppedOnAndKeepsIt()
        {
            using ShellHost shell = Start();
            // DragEnter answers True when the dragged button is accepted.
            Assert.Contains("True", shell.Host.Execute("call toolbar DragDropBridge DragEnter Games"));
            // 170 is between Weather and Mail.
            shell.Host.Execute("call toolbar DragDropBridge DragOver 170 10");
            shell.Host.Execute("call toolbar DragDropBridge Drop Games 170 10");
            string[] moved = { "News", "Weather", "Games", "Mail", "Messenger", "IM", "E-mail", "AutoFill", "Private", "Stocks" };
            Assert.True(shell.Until(() => Titles(shell.Host.Execute("tree toolbar")).SequenceEqual(moved)));

            // Restarting the same shell shows that the new order was stored in the profile.
            shell.Stop();
            shell.Start();
            Assert.True(shell.Until(() => Titles(shell.Host.Execute("tree toolbar")).SequenceEqual(moved)));
        }

        [Fact]
        public void ButtonCustomizationIsCommittedOnOkAndDefaultsCanBeRestored()
        {
            using ShellHost shell = Start();
            OpenSettings(shell, "flyout1");
            // Index 2 is Mail; moving it up puts it above Weather.
            shell.Host.Execute("select flyout1 ButtonList 2");
            shell.Host.Execute("click flyout1 MoveButtonUp");
            shell.Host.Execute("wait 200");
            // ButtonItem0 is News, unticked. ButtonItem10, the eleventh entry, is Rewards, ticked,
            // which is why it ends the customized order.
            shell.Host.Execute("click flyout1 ButtonItem0/ButtonEnabled");
            shell.Host.Execute("click flyout1 ButtonItem10/ButtonEnabled");
            // Nothing reaches the band before OK.
            Assert.Equal(SettingsOrder, Titles(shell.Host.Execute("tree toolbar")));
            shell.Host.Execute("click flyout1 okButton");
            string[] customized = { "Mail", "Weather", "Messenger", "IM", "E-mail", "AutoFill", "Private", "Games", "Stocks", "Rewards" };
            Assert.True(shell.Until(() => Titles(shell.Host.Execute("tree toolbar")).SequenceEqual(customized)));

            // The settings open in a new flyout, flyout2, since flyout1 was the first.
            OpenSettings(shell, "flyout2");
            shell.Host.Execute("click flyout2 RestoreDefaults");
            shell.Host.Execute("click flyout2 okButton");
            Assert.True(shell.Until(() => Titles(shell.Host.Execute("tree toolbar")).SequenceEqual(SettingsOrder)));
        }

        [Fact]
        public void WindowsLiveSignsInAndOutFromTheSignInButton()
        {
            using ShellHost shell = Start();
            Assert.Contains("TextBlock #SignInUserName \"Sign in\"", shell.Host.Execute("tree toolbar"));
            Assert.Contains("Windows Live sign-in window opens at", shell.Host.Execute("click toolbar SignInButton"));
            shell.Host.Execute("wl signin");
            Assert.True(shell.Until(() => shell.Host.Execute("tree toolbar").Contains("TextBlock #SignInUserName \"Alice\"")));

            // Signed in, the button opens the sign-out menu; its profile link and sign out.
            shell.Host.Execute("click toolbar SignInButton");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("\"View profile\"")));
            shell.Host.Execute("click flyout1 ProfileButton");
            // The profile address is built from the account's Cid.
            Assert.True(shell.Until(() => shell.Output.Contains("tab 1: navigated to http://profile.live.example/cid-a1b2")));
            shell.Host.Execute("click toolbar SignInButton");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout2").Contains("\"Sign out\"")));
            // Each SignInButton click creates a new flyout, so the sign-out menu is in flyout2.
            Assert.Contains("signed out of Windows Live", shell.Host.Execute("click flyout2 SignOutButton"));
            Assert.True(shell.Until(() => shell.Host.Execute("tree toolbar").Contains("TextBlock #SignInUserName \"Sign in\"")));
        }

        [Fact]
        public void MessengerMailAndSharingWorkForTheSignedInUser()
        {
            using ShellHost shell = Start();
            // Navigating first gives the sharing buttons a page address to send.
            shell.Host.Execute("navigate http://news.example/story");
            shell.Host.Execute("wl signin");
            Assert.True(shell.Until(() => Counter(shell, "Messenger") == "2" && Counter(shell, "Mail") == "1"));

            // The IM flyout lists the contacts, online first; a contact gets the page's address.
            shell.Host.Execute("click toolbar Button-Standard-ShareMsgr");
            // Waits until all three contacts are listed before checking their order.
            Assert.True(shell.Until(() => Regex.Matches(shell.Host.Execute("tree flyout1"), "#userName \"(\\w+)\"").Count == 3));
            Assert.Equal(new[] { "Bob", "Carol", "Dave" }, Regex.Matches(shell.Host.Execute("tree flyout1"), "#userName \"(\\w+)\"").Select(m => m.Groups[1].Value));
            // Index 1 is Carol; Enter opens the conversation with the current page's address.
            shell.Host.Execute("select flyout1 contactList 1");
            Assert.Contains("Messenger conversation with carol@live.example: http://news.example/story", shell.Host.Execute("key flyout1 contactList Enter"));

            // The mail flyout lists the inbox.
            shell.Host.Execute("click toolbar Button-Standard-Hotmail");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout2").Contains("TextBlock #MailSubject \"Photos\"")));
            Assert.Contains("TextBlock #MailSender \"Bob\"", shell.Host.Execute("tree flyout2"));

            // Sharing by mail opens the compose page with the page in the body.
            Assert.Contains("navigated to http://mail.live.example/compose?body=", shell.Host.Execute("click toolbar Button-Standard-ShareEmail"));

            // Each failing precondition has its dialog; with all met the button starts Messenger.
            Assert.Equal("Messenger is not installed.", Dialog(shell, "wl messenger none", "Messenger", "flyout3"));
            Assert.Equal("You are not signed in to Messenger.", Dialog(shell, "wl messenger signedout", "ShareMsgr", "flyout4"));
            Assert.Equal("Messenger is signed in with a different ID.", Dialog(shell, "wl messenger signedin zoe@live.example", "Messenger", "flyout5"));
            shell.Host.Execute("wl messenger signedin");
            Assert.Contains("Messenger window opens", shell.Host.Execute("click toolbar Button-Standard-Messenger"));
        }

        [Fact]
        public void AutoFillSetsUpAProfileThenFillsTheForm()
        {
            using ShellHost shell = Start();
            // Served at that address from the web folder. Two inputs carry an autocomplete hint
            // and the coupon field has none.
            shell.WebFile("http://shop.example/checkout", "<html><title>Checkout</title><input name=\"fname\" autocomplete=\"given-name\"><input name=\"mail\" autocomplete=\"email\"><input name=\"coupon\"></html>");
            shell.Host.Execute("navigate http://shop.example/checkout");

            // Without a profile the button opens the AutoFill settings, where one is made and kept.
            shell.Host.Execute("click toolbar Button-Standard-AutoFill");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("Button #getStartedButton \"Get started\"")));
            shell.Host.Execute("click flyout1 getStartedButton");
            shell.Host.Execute("type flyout1 FirstNameControl Ann");
            shell.Host.Execute("type flyout1 EmailControl ann@mail.example");
            shell.Host.Execute("click flyout1 okButton");
            // The settings flyout is closed after OK.
            Assert.True(shell.Until(() => shell.Host.Execute("instances").Contains("flyout1 (Chameleon) loaded, window 282,36 460x460 hidden closed")));

            // With a profile the detected form is filled through the browser.
            Assert.Equal("Fill this form", Tooltip(shell, "AutoFill"));
            string filled = shell.Host.Execute("click toolbar Button-Standard-AutoFill");
            // The click outputs the filled fields with the values from the new profile.
            Assert.Contains("<Field name=\"fname\" value=\"Ann\" type=\"5\" />", filled);
            Assert.Contains("<Field name=\"mail\" value=\"ann@mail.example\" type=\"16\" />", filled);

            // A page without a form changes the button back.
            shell.Host.Execute("navigate http://news.example/");
            Assert.Equal("No form to fill on this page", Tooltip(shell, "AutoFill"));
            // With no form on the current page, the click reports the last form's address with
            // NoIdentifiers.
            Assert.Contains("AutoFill(http://shop.example/checkout, NoIdentifiers)", shell.Host.Execute("click toolbar Button-Standard-AutoFill"));

            // The profile is kept: the settings show it again.
            OpenSettings(shell, "flyout2");
            // The AutoFill tab of the settings shows the stored profile again.
            shell.Host.Execute("select flyout2 verticalTabsListBox AutoFill");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout2").Contains("TextBox #FirstNameControl \"Ann\"")));
        }

        [Fact]
        public void PrivateButtonStartsAndStopsPrivateBrowsingWithItsDialog()
        {
            using ShellHost shell = Start();
            shell.Host.Execute("click toolbar Button-Standard-Private");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("Start InPrivate browsing?")));
            shell.Host.Execute("click flyout1 notAgainCheckBox");
            shell.Host.Execute("click flyout1 OkButton");
            // Ticking "don't show again" before OK is what lets the later click start at once
            // without a dialog.
            Assert.True(shell.Until(() => shell.Output.Contains("toolbar: ActivateContext(2)")));

            // In the private window the button offers to stop. The flyout manager drops an open
            // request while it still counts the start dialog as opening, so the test lets it settle.
            Assert.True(shell.Until(() => shell.Output.Contains("flyout1: unloaded")));
            shell.Host.Execute("wait 1000");
            shell.Host.Execute("click toolbar Button-Standard-Private");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout2").Contains("To stop InPrivate browsing, close this window.")));

            // "Don't show again" is kept: from a normal window the button starts at once.
            shell.Host.Execute("tab activate 1");
            shell.Host.Execute("click toolbar Button-Standard-Private");
            Assert.True(shell.Until(() => shell.Output.Contains("tab 3 opened in private mode")));
            // No third flyout appears because the start dialog is no longer shown.
            Assert.DoesNotContain("flyout3", shell.Host.Execute("instances"));
        }

        [Fact]
        public void JewelAndNoFlyoutButtonLaunchOrNavigateAndSignInAssistantFlyoutLinks()
        {
            using ShellHost shell = Start("<Value Name=\"SigninAssistantInstallStatus\" Type=\"double\">0</Value>",
                "<Registry><Key Path=\"HKLM\\Software\\Games\"><Value Name=\"Launcher\">games.exe</Value></Key></Registry>");
            // RegisterPrefix is process-wide and stays for later tests; it returns false, without
            // replacing the recorder, when the prefix is already registered.
            WebRequest.RegisterPrefix("http://ping.portal.example/", new PingRecorder());
            Assert.Contains("launch the program named in HKLM\\Software\\Games\\Launcher", shell.Host.Execute("click toolbar Button-Standard-Games"));
            // The Games click also pings the portal, which the recorder notes.
            Assert.True(shell.Until(() => PingRecorder.Requests.Contains(new Uri("http://ping.portal.example/games"))));
            Assert.Contains("tab 1: navigated to http://portal.example/", shell.Host.Execute("click toolbar gridJewel/button"));

            // Without the sign-in assistant, signing in shows how to get it.
            shell.Host.Execute("click toolbar SignInButton");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #txtInstallSIAS \"To sign in, install the sign-in assistant.\"")));
            Assert.Contains("tab 1: navigated to http://download.live.example/signin-assistant-x64", shell.Host.Execute("click flyout1 btnDownload"));
        }

        [Fact]
        public void ButtonOrderFollowsTheStoredOrderAndWhatDoesNotFitGoesUnderMore()
        {
            using ShellHost shell = Start();
            // Ids in the settings' order, with Rewards left out as hidden by default.
            Assert.Equal("News,Weather,Hotmail,Messenger,ShareMsgr,ShareEmail,AutoFill,Private,Games,Stocks", Probe(shell, "EnabledButtonOrder"));
            // Stored order first, the rest after in the settings' order; hidden buttons left out.
            Probe(shell, "Store", "Order", new[] { "Stocks", "Games", "News" });
            Probe(shell, "Store", "Disabled", new[] { "Weather", "Rewards", "Entertainment" });
            // The stored order comes first, then the rest in the settings' order. Disabled ids are
            // dropped, so Weather goes, and Rewards and Entertainment were not shown anyway.
            Assert.Equal("Stocks,Games,News,Hotmail,Messenger,ShareMsgr,ShareEmail,AutoFill,Private", Probe(shell, "EnabledButtonOrder"));

            // Buttons 78 wide with 2 between: 7 fit 600 with the More button, 3 of 10 go under it; all fit 1000.
            Assert.Equal(3, Probe(shell, "Overflowing", 600.0, 10, 78.0));
            // Ten buttons with nine 2-pixel gaps take 10 × 78 + 9 × 2 = 798 pixels, within 1000.
            Assert.Equal(0, Probe(shell, "Overflowing", 1000.0, 10, 78.0));
        }

        [Fact]
        public void DropAfterTheLastButtonLandsRightAfterIt()
        {
            using ShellHost shell = Start();
            // Rewards is hidden by default; dropped after the last button it comes after Stocks and stays hidden.
            shell.Host.Execute("call toolbar DragDropBridge Drop Rewards 1000 10");
            // Polls the stored order file until it is written, then checks that Rewards and
            // Entertainment follow Stocks.
            Assert.True(shell.Until(() => shell.ProfileFile("IsolatedStorage/Obsidian/VersionIndependent/ButtonOverride/Order").Contains("Stocks")));
            Assert.Matches("Stocks\\W+Rewards\\W+Entertainment", shell.ProfileFile("IsolatedStorage/Obsidian/VersionIndependent/ButtonOverride/Order"));
            // The band is unchanged because Rewards stays hidden.
            Assert.Equal(SettingsOrder, Titles(shell.Host.Execute("tree toolbar")));
            Assert.Contains("no errors", shell.Host.Execute("errors"));
        }

        [Fact]
        public void BandButtonDroppedAtTheTopOfMoreComesFirstUnderIt()
        {
            using ShellHost shell = Start("<Value Name=\"ToolbarWidth\" Type=\"double\">600</Value>");
            // Hovering after the last button on the band opens the More flyout.
            shell.Host.Execute("call toolbar DragDropBridge DragOver 500 10");
            Assert.True(shell.Until(() => Titles(shell.Host.Execute("tree flyout1")).Length == 4));
            // Coordinates 10,5 are at the top of the More flyout's list.
            shell.Host.Execute("call flyout1 DragDropBridge Drop News 10 5");
            // News goes first and the list still has four entries: AutoFill, which headed it
            // before, is no longer listed.
            Assert.True(shell.Until(() => Titles(shell.Host.Execute("tree flyout1")).SequenceEqual(new[] { "News", "Private", "Games", "Stocks" })));
        }

        [Fact]
        public void AutoFillMapsTheFormFieldsToTheProfile()
        {
            using ShellHost shell = Start();
            // The profile is given as name/value pairs.
            string xml = (string)Probe(shell, "AutoFillXml",
                "<FormFields><Field name=\"n\" type=\"4\" /><Field name=\"u\" type=\"2\" /><Field name=\"c\" type=\"11\" /><Field name=\"p\" type=\"20\" /><Field name=\"x\" type=\"1\" /></FormFields>",
                new[] { "FirstName", "Ann", "LastName", "Lee", "City", "Oslo", "HomePhone1_3", "555" });
            // Type 4 joins the first and last name with a space.
            Assert.Contains("<Field name=\"n\" value=\"Ann Lee\" type=\"4\" />", xml);
            Assert.Contains("<Field name=\"c\" value=\"Oslo\" type=\"11\" />", xml);
            Assert.Contains("<Field name=\"p\" value=\"555\" type=\"20\" />", xml);
            // Fields whose types get no value from this profile are left out of the XML.
            Assert.DoesNotContain("name=\"u\"", xml);
            Assert.DoesNotContain("name=\"x\"", xml);
        }

        [Fact]
        public void CachedContactStringKeepsTheContactAndEscapesPipesAndTildes()
        {
            CachedContact contact = new CachedContact(3, "ann|x@live.example", "Ann", 34);
            // The fields are id, sign-in name, friendly name and status, separated by "~"; a "|"
            // in a field becomes "&pipe;".
            Assert.Equal("3~ann&pipe;x@live.example~Ann~34", contact.ToString());
            CachedContact back = CachedContact.FromString(contact.ToString());
            Assert.Equal(contact.ToString(), back.ToString());
            CachedContact tilde = new CachedContact(4, "bo@live.example", "Bo~Work", 2);
            // A "~" inside a field becomes "&tilde;" so it is not read as a separator, and
            // FromString turns it back.
            Assert.Equal("4~bo@live.example~Bo&tilde;Work~2", tilde.ToString());
            Assert.Equal(tilde.ToString(), CachedContact.FromString(tilde.ToString()).ToString());
        }

        private static ShellHost Start(string hostSettings = null, string registry = null)
        {
            ShellHost shell = new ShellHost();
            // Registry and host settings are written before shell.Start, so they are in the
            // profile when the program starts.
            if (registry != null)
            {
                shell.ProfileFile("registry.xml", registry);
            }
            if (hostSettings != null)
            {
                shell.ProfileFile("hostsettings.xml", "<HostSettings><Host>" + hostSettings + "</Host></HostSettings>");
            }
            // Account data that the wl signin command uses.
            shell.WebFile("http://live.example/account.xml", Account);
            shell.Start();
            // The shell counts as ready once the Stocks title, last in the default order, is on
            // the band.
            Assert.True(shell.Until(() => shell.Host.Execute("tree toolbar").Contains("#buttonTitle \"Stocks\"")));
            return shell;
        }

        /// <summary>The toolbar's button titles in order (the More button has none).</summary>
        private static string[] Titles(string tree) => Regex.Matches(tree, "#buttonTitle \"([^\"]+)\"").Select(m => m.Groups[1].Value).ToArray();

        /// <summary>The tooltip the toolbar's button of that id shows when hovered.</summary>
        private static string Tooltip(ShellHost shell, string id) => (string)Probe(shell, "Tooltip", id);

        private static string Counter(ShellHost shell, string title)
        {
            // Finds the title, then lazily the first counter text block after it. Group 3 matches
            // when that line ends in " hidden".
            Match match = Regex.Match(shell.Host.Execute("tree toolbar"), "#buttonTitle \"" + title + "\"\\n(?:.*\\n)*?\\s*TextBlock #buttonCounterText( \"(\\w+)\")?( hidden)?");
            // Gives null for a hidden counter and the quoted text otherwise. This is "" when the
            // counter has no text or the title is not found.
            return match.Groups[3].Success ? null : match.Groups[2].Value;
        }

        private static void OpenSettings(ShellHost shell, string flyout)
        {
            shell.Host.Execute("click toolbar settingsButton");
            // The caller names the flyout that this click will create, following the
            // creation-order numbering.
            Assert.True(shell.Until(() => shell.Host.Execute("tree " + flyout).Contains("#ButtonCustomizationHeader")));
        }

        private static string Dialog(ShellHost shell, string command, string button, string flyout)
        {
            shell.Host.Execute(command);
            shell.Host.Execute("click toolbar Button-Standard-" + button);
            Assert.True(shell.Until(() => shell.Host.Execute("tree " + flyout).Contains("TextBlock #Text")));
            // Gives "" if the dialog text block has no quoted text.
            return Regex.Match(shell.Host.Execute("tree " + flyout), "TextBlock #Text \"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>
        /// Unlike ProbeHost.Probe, this does not unwrap TargetInvocationException, so a failing
        /// probe surfaces wrapped.
        /// </summary>
        private static object Probe(ShellHost shell, string method, params object[] args) =>
            shell.Host.Instance("toolbar").GetType("Toolbar.Tests", "Toolbar.Tests.ObsidianProbe").GetMethod(method).Invoke(null, args);

        /// <summary>Notes the requests to the ping host; the host's web folder answers them.</summary>
        private sealed class PingRecorder : IWebRequestCreate
        {
            /// <summary>
            /// Static and never cleared, so it holds requests from every test that ran. The
            /// concurrent queue lets the program's threads add while the test thread reads.
            /// </summary>
            internal static readonly ConcurrentQueue<Uri> Requests = new ConcurrentQueue<Uri>();

            public WebRequest Create(Uri uri)
            {
                Requests.Enqueue(uri);
                return new NativeToolbar.WebStandIn().Create(uri);
            }
        }
    }
}
