// Part of the plain stand-in for the native toolbar program: the extension DLLs of the main component (Windows Live and
// rewards) and the page's forms, which the browser finds on every page it loads.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace NativeToolbar
{
    public sealed partial class ToolbarHost
    {
        private WindowsLiveExtension windowsLive;
        private RewardsClient rewardsClient;

        /// <summary>The Windows Live extension; one for the machine, shared by every instance.</summary>
        public WindowsLiveExtension WindowsLive => windowsLive ?? (windowsLive = new WindowsLiveExtension(this));

        /// <summary>The extension DLL at path (Applications\...\name.dll) when it is one of the main component's, else null.</summary>
        public NativeObject ComponentExtension(string path)
        {
            switch (Path.GetFileNameWithoutExtension(path.Replace('\\', '/')).ToLowerInvariant())
            {
                case "wlextension":
                    return WindowsLive;
                case "searchappextension":
                    return rewardsClient ?? (rewardsClient = RewardsClient.Load(this));
                default:
                    return null;
            }
        }

        /// <summary>The typed command rewards: the rewards client reads its server's state again.</summary>
        private string SyncRewards() => rewardsClient == null ? "no rewards client" : rewardsClient.Sync();

        /// <summary>A new private browser window (IE's InPrivate): a new tab in private mode, which becomes the active one.</summary>
        public void OpenPrivateTab()
        {
            Later("tab", () =>
            {
                BrowserTab tab = OpenTab();
                tab.InPrivateMode = 1;
                Print("tab " + tab.Id + " opened in private mode");
                ForEachApp("CreateContext", tab.Id);
                ForEachApp("ActivateContext", tab.Id);
            });
        }

        /// <summary>Private browsing switched on or off in the tab (Firefox): the mode and PrivateChanged (9002).</summary>
        public void SetPrivateMode(BrowserTab tab, double mode)
        {
            tab.InPrivateMode = mode;
            Print("tab " + tab.Id + ": private browsing " + (mode == 0 ? "off" : "on"));
            Events.Raise("WEBBROWSER", tab.Ns, 9002, new object[] { mode });
        }

        /// <summary>
        /// Tells the toolbar about the forms of the page just loaded (FormsDetected, 1100): each input of the page with an
        /// autocomplete token the browser knows, with the browser's code for that kind of field.
        /// </summary>
        private void DetectForms(BrowserTab tab, string page)
        {
            if (page == null || !File.Exists(page))
            {
                return;
            }

            XElement fields = new XElement("FormFields");
            foreach (Match input in Regex.Matches(File.ReadAllText(page), @"<input\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string name = Attribute(input.Value, "name"), kind = Attribute(input.Value, "autocomplete");
                int code = kind == null ? -1 : Array.IndexOf(FieldKinds, kind.ToLowerInvariant());
                if (name != null && code >= 0)
                {
                    fields.Add(new XElement("Field", new XAttribute("name", name), new XAttribute("type", code + 1)));
                }
            }

            if (fields.HasElements)
            {
                Events.Raise("WEBBROWSER", tab.Ns, 1100, new object[] { fields.ToString(SaveOptions.DisableFormatting), tab.Url });
                Print("tab " + tab.Id + ": " + fields.Elements().Count() + " form field(s) found");
            }
        }

        /// <summary>The browser's field codes (1 + index): autocomplete tokens in the order of its field kinds.</summary>
        private static readonly string[] FieldKinds =
        {
            "off", "username", "current-password", "name", "given-name", "additional-name", "family-name", "organization",
            "address-line1", "address-line2", "address-level2", "address-level1", "postal-code", "x-city-state", "country",
            "email", "tel", "x-tel-1-2", "x-tel-2-2", "tel-area-code", "tel-local-prefix", "tel-local-suffix",
        };

        private static string Attribute(string tag, string name)
        {
            Match match = Regex.Match(tag, @"\b" + name + @"\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
