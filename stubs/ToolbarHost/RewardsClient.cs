// Part of the plain stand-in for the native toolbar program: the rewards client DLL ("SearchAppExtension"). Its state
// is the rewards server's, read from http://rewards.example/client.xml in the web folder:
// <RewardsClient State="n" Tickets="n" InitialTab="n" Header="..." Domain="..."><AccountInfo>xml</AccountInfo>
// <Alerts>fragments</Alerts><Promotions>fragments</Promotions></RewardsClient>. Without a readable file there is no
// client (LoadExtension finds nothing).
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

        private RewardsClient(ToolbarHost host, string file)
        {
            this.host = host;
            this.file = file;
        }

        /// <summary>The client, or null when the web folder has no readable client.xml.</summary>
        public static RewardsClient Load(ToolbarHost host)
        {
            string file = WebStandIn.MapUrl(new Uri("http://rewards.example/client.xml"));
            try
            {
                XDocument.Load(file);
                return new RewardsClient(host, file);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException || e is ArgumentException)
            {
                return null;
            }
        }

        private XElement Data => XDocument.Load(file).Root;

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

        public void GetBingRewardsClientAccountInfo(List<string> result)
        {
            XElement info = Data.Element("AccountInfo");
            result.Add(info == null ? string.Empty : string.Concat(info.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting))));
            result.Add((string)Data.Attribute("InitialTab") ?? "0");
        }

        public void GetBingRewardsClientAlerts(List<string> alerts) => AddFragments("Alerts", alerts);

        public void GetBingRewardsClientPromotions(List<string> promotions) => AddFragments("Promotions", promotions);

        public void ProcessInteraction(string id, string element) => host.Print("rewards interaction " + id + ": " + element);

        public void InputIdle()
        {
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
