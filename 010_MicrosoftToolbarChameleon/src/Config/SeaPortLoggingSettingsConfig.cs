/*
 * Holds the SeaPort logging destination, interaction link id and enabled flag, with built-in
 * defaults. Create builds an instance and applies Update, which reads the SeaPortLoggingSettings
 * child element and changes only the values whose attributes are present.
 */
namespace Microsoft.Toolbar.Chameleon.Config
{
    using System.Xml.Linq;

    public class SeaPortLoggingSettingsConfig
    {
        private string destination = "telemetry.example/8SE";
        private int toolbarInteractionLinkId = 62;
        private bool isEnabled = true;

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private SeaPortLoggingSettingsConfig()
        {
        }

        public string Destination
        {
            get
            {
                return this.destination;
            }
        }

        public int ToolbarInteractionLinkId
        {
            get
            {
                return this.toolbarInteractionLinkId;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
        }

        internal static SeaPortLoggingSettingsConfig Create(XElement settingsElement)
        {
            SeaPortLoggingSettingsConfig newSettingsConfig = new SeaPortLoggingSettingsConfig();
            newSettingsConfig.Update(settingsElement);
            return newSettingsConfig;
        }

        internal void Update(XElement settingsElement)
        {
            if (null != settingsElement)
            {
                // A missing child element, or a null settingsElement, keeps every current value.
                XElement seaportLoggingSettings = settingsElement.Element("SeaPortLoggingSettings");
                if (null != seaportLoggingSettings)
                {
                    XAttribute xnDestionation = null;
                    xnDestionation = seaportLoggingSettings.Attribute("destination");
                    if (null != xnDestionation)
                    {
                        this.destination = xnDestionation.Value;
                        // An empty destination attribute falls back to the default.
                        if (string.IsNullOrEmpty(this.destination))
                        {
                            this.destination = "telemetry.example/8SE";
                        }
                    }

                    xnDestionation = seaportLoggingSettings.Attribute("toolbarInteractionLinkId");
                    if (null != xnDestionation)
                    {
                        // An unparsable id resets to the default, since TryParse would otherwise
                        // leave 0.
                        if (!int.TryParse(xnDestionation.Value, out toolbarInteractionLinkId))
                        {
                            this.toolbarInteractionLinkId = 62;
                        }
                    }

                    xnDestionation = seaportLoggingSettings.Attribute("enable");
                    if (null != xnDestionation)
                    {
                        // Any text that does not parse as true or false, such as "yes", disables
                        // logging.
                        if (!bool.TryParse(xnDestionation.Value, out isEnabled))
                        {
                            this.isEnabled = false;
                        }
                    }
                }
            }
        }
    }
}
