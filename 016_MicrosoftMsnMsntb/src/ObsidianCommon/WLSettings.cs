namespace Microsoft.Msn.Msntb.ObsidianCommon
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Microsoft.Msn.Msntb.Config;
    using Microsoft.Msn.WLManagedExtension;

    /// <summary>
    /// The Windows Live pages the buttons open, by name: the Link children of the settings'
    /// WindowsLive element (ComposeMail, Help, LiveHome, LiveIdSignUp, Messenger, Profile, SIAS32,
    /// SIAS64).
    /// </summary>
    public class WLSettings
    {
        private static readonly WLSettings instance = new WLSettings();

        private Dictionary<string, string> links = new Dictionary<string, string>();

        private WLSettings()
        {
        }

        public static WLSettings Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The page of that name, or null. The pages do not depend on who is signed in.
        /// </summary>
        public string GetUrlForLink(string name, TBIdentity identity)
        {
            string url;
            return this.links.TryGetValue(name, out url) ? url : null;
        }

        internal void Update(XElement element)
        {
            SettingsConfig.ReadLinks(element, this.links);
        }
    }
}
