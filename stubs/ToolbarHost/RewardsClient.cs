// Part of the plain stand-in for the native toolbar program: the rewards client DLL ("SearchAppExtension"), one for the
// machine. Its state is the rewards server's, read from http://rewards.example/client.xml in the web folder:
// <RewardsClient State="n" Tickets="n" InitialTab="n" Header="..." Domain="..."><AccountInfo>xml</AccountInfo>
// <Alerts>fragments</Alerts><Promotions>fragments</Promotions></RewardsClient>. Without a readable file there is no
// client (LoadExtension finds nothing). The client answers from what it last read; it reads the server again when it
// sends an interaction and when told to (typed command rewards), and raises an event for each change: points (10001),
// a promotion's active message (10004) and the client state (10008).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NativeToolbar
{
    public sealed class RewardsClient : NativeObject
    {
        private readonly ToolbarHost host;
        private readonly string file;

        private const string EventNode = "BINGREWARDS_EVENTS_NODE";
        private const string EventNs = "BINGREWARDS_EVENTS";

        /// <summary>The state names the client's events carry, from DoesNotExist (-1) on.</summary>
        private static readonly string[] StateNames = { "DoesNotExist", "Unknown", "Initializing", "NotEnabled", "TOURequired", "Normal",
            "RODElapsed", "Killed", "Error", "SoftRebootRequired", "SuspendedOutOfMarket", "SuspendedAfterFTUI" };

        private RewardsClient(ToolbarHost host, string file)
        {
            this.host = host;
            this.file = file;
            Data = XDocument.Load(file).Root;
        }

        /// <summary>The client, or null when the web folder has no readable client.xml.</summary>
        public static RewardsClient Load(ToolbarHost host)
        {
            string file = WebStandIn.MapUrl(new Uri("http://rewards.example/client.xml"));
            try
            {
                return new RewardsClient(host, file);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException || e is ArgumentException)
            {
                return null;
            }
        }

        private XElement Data { get; set; }

        public void CreateBingRewardsClient(long buttonPosition, bool isIE, string browserVersion, string browserLocale, string toolbarLocale) =>
            host.Print("rewards client created (button position " + buttonPosition + ")");

        /// <summary>Navigations are seen by the client; nothing is counted here.</summary>
        public object ProcessBrowserEvent(string url, string referrer, string cookies, bool topLevel, bool disableDetours, bool documentComplete, long contextId) => null;

        public string GetHeader() => (string)Data.Attribute("Header") ?? string.Empty;

        public void GetDomains(List<string> domains)
        {
            string domain = (string)Data.Attribute("Domain");
            if (domain != null)
            {
                domains.Add(domain);
            }
        }

        public double GetTicketCount() => (double?)Data.Attribute("Tickets") ?? -1;

        public double GetBingRewardsClientState() => (double?)Data.Attribute("State") ?? 0;

        /// <summary>The account's data and the tab to open on; nothing for a user without an account (no AccountInfo).</summary>
        public void GetBingRewardsClientAccountInfo(List<string> result)
        {
            XElement info = Data.Element("AccountInfo");
            if (info != null)
            {
                result.Add(string.Concat(info.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting))));
                result.Add((string)Data.Attribute("InitialTab") ?? "0");
            }
        }

        public void GetBingRewardsClientAlerts(List<string> alerts) => AddFragments("Alerts", alerts);

        public void GetBingRewardsClientPromotions(List<string> promotions) => AddFragments("Promotions", promotions);

        public void ProcessInteraction(string id, string element)
        {
            host.Print("rewards interaction " + id + ": " + element);
            host.Print(Sync());
        }

        public void InputIdle()
        {
        }

        /// <summary>Reads the server's state again and raises an event for each change; says what changed.</summary>
        public string Sync()
        {
            XElement old = Data;
            try
            {
                Data = XDocument.Load(file).Root;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException)
            {
                return "rewards client: server not reached, state kept";
            }
            List<string> changes = new List<string>();
            int state = (int?)Data.Attribute("State") ?? 0;
            if (state != ((int?)old.Attribute("State") ?? 0))
            {
                changes.Add(Raise(10008, state + 1 >= 0 && state + 1 < StateNames.Length ? StateNames[state + 1] : state.ToString(CultureInfo.InvariantCulture)));
            }
            string tickets = (string)Data.Attribute("Tickets");
            if (tickets != null && tickets != (string)old.Attribute("Tickets"))
            {
                changes.Add(Raise(10001, tickets));
            }
            foreach (XElement group in Data.Descendants("MessageGroup"))
            {
                string id = (string)group.Attribute("communicationID");
                XElement before = old.Descendants("MessageGroup").FirstOrDefault(g => (string)g.Attribute("communicationID") == id);
                if (before != null && (string)group.Attribute("activeMessageID") != (string)before.Attribute("activeMessageID"))
                {
                    changes.Add(Raise(10004, id + ":" + (string)group.Attribute("activeMessageID")));
                }
            }
            return "rewards client: " + (changes.Count == 0 ? "no change" : string.Join(", ", changes));
        }

        private string Raise(int id, string data)
        {
            host.Events.Raise(EventNode, EventNs, id, new object[] { (double)id, data });
            return id + " " + data;
        }

        private void AddFragments(string name, List<string> list)
        {
            XElement element = Data.Element(name);
            if (element != null)
            {
                list.AddRange(element.Elements().Select(e => e.ToString(SaveOptions.DisableFormatting)));
            }
        }
    }
}
