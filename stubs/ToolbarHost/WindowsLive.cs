// Part of the plain stand-in for the native toolbar program: the Windows Live extension DLL ("WLExtension"): the user's
// Windows Live ID, the Messenger client with its contacts, and the inbox. The account is the server's data, read from
// http://live.example/account.xml in the web folder:
// <Account Name DisplayName Cid [Tile]><Messenger SignedIn="true|false" /><Contact SigninName FriendlyName Status />...
// <Mail><Message From Date Subject New Priority Attachment />...</Mail></Account>
// (no Messenger element: Messenger is not installed). The user is signed out at start and signs in and out with the
// typed commands "wl signin", "wl signout"; "wl messenger none|signedout|signedin [user]" and
// "wl contact <signin name> <status>" change the Messenger client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NativeToolbar
{
    /// <summary>The extension object the toolbar gets from LoadExtension: identity calls and the contacts and mail objects.</summary>
    public sealed class WindowsLiveExtension : NativeObject
    {
        private const string EventNode = "WINDOWSLIVE_EVENTS_NODE", EventNs = "WINDOWSLIVE_EVENTS";
        private const double ServiceRunning = 4, SignedInStatus = 256, SignedOutStatus = 512;
        private readonly ToolbarHost host;
        private readonly MessengerContacts contacts;
        private readonly DeltaSyncMail mail;
        private bool signedIn;

        public WindowsLiveExtension(ToolbarHost host)
        {
            this.host = host;
            contacts = new MessengerContacts(this);
            mail = new DeltaSyncMail(this);
            XElement account = Account();
            XElement messenger = account?.Element("Messenger");
            MessengerInstalled = messenger != null;
            MessengerUser = messenger != null && (bool?)messenger.Attribute("SignedIn") == true ? (string)account.Attribute("Name") : null;
        }

        public bool MessengerInstalled { get; private set; }

        /// <summary>Who Messenger is signed in as; null when it is signed out.</summary>
        public string MessengerUser { get; private set; }

        public string UserName => signedIn ? (string)Account()?.Attribute("Name") : null;

        /// <summary>The account of the web folder, or null.</summary>
        public XElement Account()
        {
            string file = WebStandIn.MapUrl(new Uri("http://live.example/account.xml"));
            return file != null && File.Exists(file) ? XDocument.Load(file).Root : null;
        }

        public MessengerContacts GetContacts() => contacts;

        public DeltaSyncMail GetDeltaSyncObject() => mail;

        /// <summary>1 when the last Messenger call failed because Messenger runs elevated; never here.</summary>
        public double GetLastError() => 0;

        public bool IsUserSignedIn() => signedIn;

        /// <summary>Opens the sign-in window at screen x, y; the user completes it with "wl signin".</summary>
        public double LoginIdentityWithUI(int x, int y, string cobrandingText, string signUpUrl, long screenId)
        {
            // The sign-in window is the sign-in assistant's: without it (host setting SigninAssistantInstallStatus 0) it fails.
            if (host.Settings.Host.TryGetValue("SigninAssistantInstallStatus", out object installed) && System.Convert.ToDouble(installed) == 0)
            {
                host.Print("Windows Live sign-in failed: the sign-in assistant is not installed");
                return -1;
            }
            host.Print("Windows Live sign-in window opens at " + x + "," + y + " (sign up: " + signUpUrl + "); complete it with: wl signin");
            Raise(5006, string.Empty);
            return 0;
        }

        public void LogoutIdentity() => SignOut();

        public void SetAutoSignOn(bool autoSignOn)
        {
        }

        public double GetWLIDServiceStatus() => ServiceRunning;

        public string GetUserName() => UserName;

        public string GetUserDisplayName() => signedIn ? (string)Account()?.Attribute("DisplayName") : null;

        public string GetUserCID() => signedIn ? (string)Account()?.Attribute("Cid") : null;

        public string GetUserTileURL() => signedIn ? (string)Account()?.Attribute("Tile") : null;

        /// <summary>No session change is needed for the page: the toolbar opens it itself.</summary>
        public bool TransferAuthStateToIE(string url, bool glink) => false;

        /// <summary>The typed command "wl ...".</summary>
        public void Command(string[] words)
        {
            switch (words[1])
            {
                case "signin":
                    XElement account = Account();
                    if (account == null)
                    {
                        host.Print("no Windows Live account: http://live.example/account.xml is not in the web folder");
                        return;
                    }
                    signedIn = true;
                    host.Print("signed in to Windows Live as " + (string)account.Attribute("Name"));
                    Raise(5001, string.Empty);
                    Raise(5004, (string)account.Attribute("DisplayName") ?? string.Empty);
                    break;
                case "signout":
                    SignOut();
                    break;
                case "messenger" when words.Length >= 3:
                    MessengerInstalled = words[2] != "none";
                    MessengerUser = words[2] == "signedin" ? (words.Length > 3 ? words[3] : UserName) : null;
                    host.Print("Messenger " + (MessengerInstalled ? MessengerUser == null ? "signed out" : "signed in as " + MessengerUser : "not installed"));
                    RaiseMessenger(5201, MessengerUser == null ? SignedOutStatus : SignedInStatus, -1, MessengerUser ?? "NULL", string.Empty);
                    if (MessengerUser != null)
                    {
                        RaiseMessenger(5203, SignedInStatus, -1, MessengerUser, string.Empty);
                    }
                    break;
                case "contact" when words.Length == 4:
                    int index = contacts.IndexOf(words[2]);
                    contacts.Statuses[words[2]] = double.Parse(words[3], System.Globalization.CultureInfo.InvariantCulture);
                    RaiseMessenger(5200, contacts.GetStatus(index), index, words[2], contacts.GetFriendlyName(index));
                    host.Print("contact " + words[2] + " status " + words[3]);
                    break;
                default:
                    host.Print("usage: wl signin | wl signout | wl messenger none|signedout|signedin [user] | wl contact <signin name> <status>");
                    break;
            }
        }

        private void SignOut()
        {
            signedIn = false;
            host.Print("signed out of Windows Live");
            Raise(5003, string.Empty);
        }

        private void Raise(int id, string data) => host.Events.Raise(EventNode, EventNs, id, new object[] { (double)id, data });

        private void RaiseMessenger(int id, double status, double index, string signinName, string friendlyName) =>
            host.Events.Raise(EventNode, EventNs, id, new object[] { (double)id, status, index, signinName, friendlyName });

        /// <summary>The Messenger client's contact list (the account's contacts while Messenger runs as the user).</summary>
        public sealed class MessengerContacts : NativeObject
        {
            private readonly WindowsLiveExtension live;

            public MessengerContacts(WindowsLiveExtension live)
            {
                this.live = live;
            }

            /// <summary>Statuses changed with "wl contact", by sign-in name.</summary>
            public Dictionary<string, double> Statuses { get; } = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

            private List<XElement> List() =>
                live.MessengerUser == null ? new List<XElement>() : live.Account()?.Elements("Contact").ToList() ?? new List<XElement>();

            public int IndexOf(string signinName) => List().FindIndex(c => string.Equals((string)c.Attribute("SigninName"), signinName, StringComparison.OrdinalIgnoreCase));

            public double GetCount() => List().Count;

            public string GetFriendlyName(int index) => index >= 0 && index < List().Count ? (string)List()[index].Attribute("FriendlyName") : null;

            public string GetSigninName(int index) => index >= 0 && index < List().Count ? (string)List()[index].Attribute("SigninName") : null;

            public double GetStatus(int index)
            {
                string name = GetSigninName(index);
                if (name == null)
                {
                    return 0;
                }
                return Statuses.TryGetValue(name, out double status) ? status : (double?)List()[index].Attribute("Status") ?? 1;
            }

            public bool IsMessengerVersionSupported() => live.MessengerInstalled;

            public bool IsMessengerSignedIn() => live.MessengerUser != null;

            public bool IsUserSameAsMessengerUser() => live.MessengerUser != null && string.Equals(live.MessengerUser, live.UserName, StringComparison.OrdinalIgnoreCase);

            public string GetMessengerUser() => live.MessengerUser ?? string.Empty;

            /// <summary>Contacts whose status has a bit of 0x7E (online, busy, away ...).</summary>
            public double GetOnlineUserCount() => Enumerable.Range(0, List().Count).Count(i => ((long)GetStatus(i) & 0x7E) != 0);

            public void SetMessengerPollInterval(long interval)
            {
            }

            public void DispInvokeAsync(string method, object[] args)
            {
                if (method == "LaunchIMWithText")
                {
                    int index = System.Convert.ToInt32(args[0], System.Globalization.CultureInfo.InvariantCulture);
                    live.host.Print("Messenger conversation with " + GetSigninName(index) + ": " + args[1]);
                }
            }

            public void DispInvokeAsync0(string method)
            {
                if (method == "LaunchMessenger")
                {
                    live.host.Print("Messenger window opens");
                }
            }
        }

        /// <summary>The signed-in user's inbox: the Message elements of the account's Mail.</summary>
        public sealed class DeltaSyncMail : NativeObject
        {
            private readonly WindowsLiveExtension live;

            public DeltaSyncMail(WindowsLiveExtension live)
            {
                this.live = live;
            }

            public double GetLastRequestStatus() => 0;

            public string GetHotmailData()
            {
                XElement mail = live.signedIn ? live.Account()?.Element("Mail") : null;
                return mail?.ToString(SaveOptions.DisableFormatting);
            }

            public string GetFolders() => null;

            public void ResetMailbox()
            {
            }

            public void DispInvokeAsync0(string method)
            {
                if (method == "RefreshMailbox")
                {
                    live.host.Events.Raise(EventNode, EventNs, 5100, new object[] { 5100.0, string.Empty });
                }
            }
        }
    }
}
