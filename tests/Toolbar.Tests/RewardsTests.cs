// Tests of the rewards button and flyout (ObsidianApp over the rewards client) through the program as the host starts
// it, on the client state the test writes as the rewards server's (http://rewards.example/client.xml), and of the rule
// that picks the dialog or the flyout for each client state.
using System.IO;
using System.Reflection;
using Microsoft.Msn.BRManagedExtension;
using Microsoft.Msn.Msntb;
using Xunit;

namespace Toolbar.Tests
{
    /// <summary>
    /// Each test serves a client XML as the rewards server's state, starts the program with Start,
    /// then drives toolbar and flyouts with host commands. Until polls, because the tree and output
    /// change after the command returns.
    /// </summary>
    public class RewardsTests
    {
        /// <summary>
        /// Client fills {0} with the ticket count, so TotalTickets always matches the Tickets
        /// attribute. DailyTickets ("Today", 5) is what the active-user test reads back as "Today
        /// 5".
        /// </summary>
        private const string Account = "<AccountInfo><AccountData tpl=\"a\"><DailyTickets hid=\"0\" txt=\"Today\" val=\"5\" /><ProgressBar hid=\"0\" min=\"0\" max=\"10\" val=\"5\" /><TotalTickets hid=\"0\" val=\"{0}\" /></AccountData></AccountInfo>";

        /// <summary>
        /// Client fills {0} with the active message: "Offer" shows the Activate button and the line
        /// "Search five times today", while "Done" shows "Activated" and the right-hand text "You
        /// are in!". communicationID c1 is the id the output reports as "rewards interaction c1".
        /// </summary>
        private const string Promotions =
            "<Promotions><MessageGroup communicationID=\"c1\" activeMessageID=\"{0}\">" +
            "<Message state=\"new\" messageID=\"Offer\"><LeftTextBlock><Run text=\"Double points\" /><LineBreak /><Run text=\"Search five times today\" /></LeftTextBlock><Button content=\"Activate\" id=\"activate\" /></Message>" +
            "<Message state=\"done\" messageID=\"Done\"><LeftTextBlock><Run text=\"Double points\" /><LineBreak /><Run text=\"Activated\" /></LeftTextBlock><RightTextBlock><Run text=\"You are in!\" /></RightTextBlock></Message>" +
            "</MessageGroup></Promotions>";

        [Fact]
        public void ButtonShowsTheTicketCountAndOpensTheDialogTheClientStateCallsFor()
        {
            using ShellHost shell = Start(Client(3, 1234));
            // Once the client state is read, the button title shows the ticket count, 1234 here,
            // in place of its own title.
            Assert.True(shell.Until(() => shell.Host.Execute("tree toolbar").Contains("#buttonTitle \"1234\"")));

            // Terms of use changed: the button opens that dialog instead of the flyout.
            shell.Host.Execute("click toolbar Button-Standard-Rewards");
            // The dialog opens in flyout1, the first flyout the program creates in this run.
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #Text \"The rewards terms of use have changed.\"")));

            // The client leaves the program: the state event puts the button's own title back.
            shell.WebFile("http://rewards.example/client.xml", Client(2, -1));
            // After the served file changes, the rewards command's reply names a code and a value:
            // here 10008 NotEnabled for state 2, and 10001 1300 in the points test, where only the
            // ticket count changes.
            Assert.Contains("10008 NotEnabled", shell.Host.Execute("rewards"));
            Assert.True(shell.Until(() => shell.Host.Execute("tree toolbar").Contains("#buttonTitle \"Rewards\"")));
        }

        [Fact]
        public void FlyoutShowsTheValuePropositionToAUserWhoHasNotSignedUp()
        {
            using ShellHost shell = Start("<RewardsClient State=\"2\" Tickets=\"-1\" />");
            shell.Host.Execute("click toolbar Button-Standard-Rewards");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("Button #btnSignUp \"Sign up\"")));
            string tree = shell.Host.Execute("tree flyout1");
            Assert.Contains("TextBlock #offerName \"Music\"", tree);
            Assert.Contains("TextBlock #offerName \"Movies\"", tree);
            Assert.Contains("TextBlock #txtLearnMore \"Learn more\"\n", tree);
            Assert.Contains("TextBlock #txtMyAccount \"My account\" hidden", tree);
            Assert.Contains("tab 1: navigated to http://rewards.portal.example/signup", shell.Host.Execute("click flyout1 btnSignUp"));
            // Signing up navigates tab 1 and closes the flyout. The wait lets it finish unloading
            // before the state changes, so the next click creates flyout2.
            Assert.True(shell.Until(() => shell.Output.Contains("flyout1: unloaded")));
            shell.Host.Execute("wait 1000");

            // Suspended after the first-run invitation, the flyout invites again and tells the client it was shown.
            shell.WebFile("http://rewards.example/client.xml", "<RewardsClient State=\"10\" Tickets=\"-1\" />");
            // The rewards command makes the program take state 10 before the button is clicked
            // again.
            shell.Host.Execute("rewards");
            shell.Host.Execute("click toolbar Button-Standard-Rewards");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout2").Contains("Button #btnSignUp \"Sign up\"")));
            // The interaction id reported here does not appear in the served XML, which carries no
            // promotions.
            Assert.Contains("rewards interaction rewards.invite.v1: FlyoutShown", shell.Output);
        }

        [Fact]
        public void FlyoutShowsTheAccountAndPromotionsTabsToAnActiveUserWithTheFooterLinks()
        {
            using ShellHost shell = Start(Client(4, 1234));
            shell.Host.Execute("click toolbar Button-Standard-Rewards");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #TotalTickets \"Total tickets: 1234\"")));
            string tree = shell.Host.Execute("tree flyout1");
            Assert.Contains("TextBlock #DailyTicketsEarned \"Today  5\"", tree);
            Assert.Contains("TextBlock #txtLearnMore \"Learn more\" hidden", tree);

            // Tab index 1 holds the promotions. Its Activate button comes from the "Offer" message
            // that Client makes active by default.
            shell.Host.Execute("select flyout1 RewardsTabs 1");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("Button #BtnAction \"Activate\"")));
            Assert.Contains("TextBlock \"Search five times today\"", shell.Host.Execute("tree flyout1"));
            // Showing the promotion reports FlyoutShown under the message group's communicationID.
            Assert.Contains("rewards interaction c1: FlyoutShown", shell.Output);
            Assert.Contains("tab 1: navigated to http://rewards.portal.example/redeem", shell.Host.Execute("click flyout1 btnRedemptionCenter"));
        }

        [Fact]
        public void PromotionActionReachesTheClientAndTheResultShows()
        {
            using ShellHost shell = Start(Client(4, 1234));
            shell.Host.Execute("click toolbar Button-Standard-Rewards");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("#RewardsTabs")));
            shell.Host.Execute("select flyout1 RewardsTabs 1");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("Button #BtnAction \"Activate\"")));

            // The server takes the activation and moves the promotion on to its result.
            shell.WebFile("http://rewards.example/client.xml", Client(4, 1234, "Done"));
            shell.Host.Execute("click flyout1 BtnAction");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("TextBlock #txtResult \"You are in!\"")));
            Assert.Contains("rewards interaction c1: activate", shell.Output);
            Assert.Contains("TextBlock \"Activated\"", shell.Host.Execute("tree flyout1"));
        }

        [Fact]
        public void PointEventsUpdateTheOpenFlyoutAndTheButton()
        {
            using ShellHost shell = Start(Client(4, 1234));
            shell.Host.Execute("click toolbar Button-Standard-Rewards");
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("\"Total tickets: 1234\"")));

            shell.WebFile("http://rewards.example/client.xml", Client(4, 1300));
            Assert.Contains("10001 1300", shell.Host.Execute("rewards"));
            Assert.True(shell.Until(() => shell.Host.Execute("tree flyout1").Contains("\"Total tickets: 1300\"")));
            Assert.True(shell.Until(() => shell.Host.Execute("tree toolbar").Contains("#buttonTitle \"1300\"")));
        }

        [Fact]
        public void HeaderThatComesBackAfterBeingEmptyIsAddedAgain()
        {
            // Added is counted further down: Split returning 3 pieces means it occurred exactly
            // twice, once at start and once when "h1" came back. The round with the empty header
            // adds none.
            const string Added = "tab 1: AddRequestHeaders(X-SearchRewards, h1)";
            using ShellHost shell = Start("<RewardsClient State=\"4\" Tickets=\"5\" Header=\"h1\" Domain=\"search.example\" />");
            Assert.True(shell.Until(() => shell.Output.Contains(Added)));

            foreach (string header in new[] { "", "h1" })
            {
                shell.WebFile("http://rewards.example/client.xml", "<RewardsClient State=\"4\" Tickets=\"5\" Header=\"" + header + "\" Domain=\"search.example\" />");
                shell.Host.Execute("rewards");
                // Raising state-changed event 10002 after each served change makes the program act
                // on the new header value.
                shell.Host.Execute("event BINGREWARDS_EVENTS_NODE BINGREWARDS_EVENTS 10002 10002 changed");
                // The pause lets the empty-header round finish before "h1" is served again.
                shell.Host.Execute("wait 100");
            }
            Assert.True(shell.Until(() => shell.Output.Split(Added).Length == 3));
            Assert.Contains("tab 1: AddDomains(False, search.example)", shell.Output);
        }

        /// <summary>
        /// The private chooser is called by reflection for each state. Assert.Same requires it to
        /// return the very object the matching DialogStatusCodes property returns, and null for
        /// states that open the flyout. Error and SoftRebootRequired share one dialog.
        /// </summary>
        [Theory]
        [InlineData(ClientState.Error, "BRCClientError")]
        [InlineData(ClientState.SoftRebootRequired, "BRCClientError")]
        [InlineData(ClientState.Unknown, "BRCStateUnknown")]
        [InlineData(ClientState.Initializing, "BRCInitializing")]
        [InlineData(ClientState.TOURequired, "BRCTOUChanged")]
        [InlineData(ClientState.RODElapsed, "BRCRODElapsed")]
        [InlineData(ClientState.Killed, "BRCKilled")]
        [InlineData(ClientState.NotSignedUp, null)]
        [InlineData(ClientState.Active, null)]
        [InlineData(ClientState.SuspendedOutOfMarket, null)]
        [InlineData(ClientState.SuspendedAfterFTUI, null)]
        public void ClientStateChoosesTheDialogOrTheFlyout(ClientState state, string dialog)
        {
            // No dialog (null) means the flyout opens.
            object expected = dialog == null ? null : typeof(DialogStatusCodes).GetProperty(dialog, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // PaneButtonRewards is looked up by name in the assembly that holds DialogStatusCodes.
            MethodInfo choose = typeof(DialogStatusCodes).Assembly.GetType("Microsoft.Msn.Msntb.PaneButtonRewards").GetMethod("ProcessBingRewardsClientState", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Same(expected, choose.Invoke(null, new object[] { state }));
        }

        /// <summary>
        /// For example, Client(4, 1234) gives State="4" Tickets="1234" InitialTab="0", an account
        /// with TotalTickets 1234, and promotions whose active message is "Offer".
        /// </summary>
        private static string Client(int state, int tickets, string activeMessage = "Offer") =>
            "<RewardsClient State=\"" + state + "\" Tickets=\"" + tickets + "\" InitialTab=\"0\">" + string.Format(Account, tickets) + string.Format(Promotions, activeMessage) + "</RewardsClient>";

        /// <summary>The program with the rewards button shown (only Entertainment hidden) over the client given.</summary>
        private static ShellHost Start(string client)
        {
            ShellHost shell = new ShellHost();
            // The Disabled override is written as a count of one followed by the one name.
            // BinaryWriter writes the int as four bytes and the string with a length prefix.
            MemoryStream hidden = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(hidden);
            writer.Write(1);
            writer.Write("Entertainment");
            // The file goes into the profile's isolated storage before Start, so the program finds
            // it at launch and keeps every button but Entertainment, including the rewards button.
            string disabled = Path.Combine(shell.Profile, "IsolatedStorage", "Obsidian", "VersionIndependent", "ButtonOverride", "Disabled");
            Directory.CreateDirectory(Path.GetDirectoryName(disabled));
            File.WriteAllBytes(disabled, hidden.ToArray());
            // The client state is served before Start, so the program's first read already sees
            // it.
            shell.WebFile("http://rewards.example/client.xml", client);
            shell.Start();
            // Tests use the shell only after the rewards button is in the toolbar tree. The caller
            // owns the returned shell and disposes it through using.
            Assert.True(shell.Until(() => shell.Host.Execute("tree toolbar").Contains("PaneButtonRewards")));
            return shell;
        }
    }
}
