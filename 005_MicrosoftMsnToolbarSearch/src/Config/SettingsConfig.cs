/*
 * Singleton that holds the search task's three settings groups. Initialize must run before the
 * getters are read, since until then they return null. Initialize parses the base file and creates
 * fresh group objects. It then applies six override layers in a fixed order, and each group
 * overwrites only what the layer gives, so the last layer that sets a value wins.
 */
using System;
using System.Xml.Linq;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Toolbar.Search.Config
{
    /// <summary>
    /// The search task's settings, read from Settings/settings.xml and then layered with the
    /// resource manager's overrides (primary, distribution, instance; the last one wins).
    /// </summary>
    internal class SettingsConfig
    {
        private const string SettingsFileName = @"Settings/settings.xml";
        private const string SettingsElement = "Settings";

        /// <summary>
        /// Created eagerly with no settings; Initialize fills it.
        /// </summary>
        private static readonly SettingsConfig instance = new SettingsConfig();

        private AtlasPingSettingsConfig atlasPingSettings;
        private SeaPortLoggingSettingsConfig seaPortLoggingSettings;
        private TaskSettingsConfig taskSettings;

        private SettingsConfig()
        {
        }

        internal static SettingsConfig Instance
        {
            get { return instance; }
        }

        internal AtlasPingSettingsConfig AtlasPingSettings
        {
            get { return this.atlasPingSettings; }
        }

        internal SeaPortLoggingSettingsConfig SeaPortLoggingSettings
        {
            get { return this.seaPortLoggingSettings; }
        }

        internal TaskSettingsConfig TaskSettings
        {
            get { return this.taskSettings; }
        }

        internal void Initialize(ResourceMgr resourceMgr)
        {
            // XDocument.Parse throws on malformed text, so nothing below runs then.
            XDocument doc = XDocument.Parse(resourceMgr.GetTextFile(SettingsFileName));

            // New objects on each call, so a second Initialize starts from defaults instead of
            // stacking on the earlier result.
            this.atlasPingSettings = new AtlasPingSettingsConfig();
            this.seaPortLoggingSettings = new SeaPortLoggingSettingsConfig();
            this.taskSettings = new TaskSettingsConfig();

            // Order matters: if the base file has enable="false" and InstanceSettingOverrides has
            // enable="true", IsEnabled ends true.
            this.Update(doc.Element(SettingsElement));
            this.Update(resourceMgr.PrimaryGlobalSettingOverrides);
            this.Update(resourceMgr.PrimarySettingOverrides);
            this.Update(resourceMgr.DistribGlobalSettingsOverrides);
            this.Update(resourceMgr.DistribSettingOverrides);
            this.Update(resourceMgr.InstanceGlobalSettingsOverrides);
            this.Update(resourceMgr.InstanceSettingOverrides);
        }

        /// <summary>
        /// A null layer is skipped; a missing child element is passed on as null, which each group
        /// ignores.
        /// </summary>
        private void Update(XElement settingsElement)
        {
            if (settingsElement != null)
            {
                this.atlasPingSettings.Update(settingsElement.Element("AtlasPingSettings"));
                this.seaPortLoggingSettings.Update(settingsElement.Element("SeaPortLoggingSettings"));
                this.taskSettings.Update(settingsElement.Element("TaskSettings"));
            }
        }
    }
}
