using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Toolbar.Chameleon.Config
{
    /// <summary>
    /// Process-wide settings holder reached through Instance; Initialize must run before
    /// the settings are read, or they stay empty or null. The shell's copy of the task host's
    /// SettingsConfig, with the colours, themes and resource strings the shell reads.
    /// </summary>
    public class SettingsConfig
    {
        static readonly SettingsConfig instance = new SettingsConfig();
        const string SettingsFileName = @"Settings/Settings.xml";
        const string SettingsElement = "Settings";
        const string SeaPortLoggingSettingsElement = "SeaPortLoggingSettings";

        bool initialized;
        SeaPortLoggingSettingsConfig seaPortLoggingSettings;
        MswinextSettingsConfig mswinextSettings = new MswinextSettingsConfig();
        bool supressDeactivate;
        string defaultColor;

        Dictionary<string, List<ControlType>> controlTypes = new Dictionary<string, List<ControlType>>();
        Dictionary<string, string> resourceStrings = new Dictionary<string, string>();
        // Kept in document order: the Colour tab lists them in this order.
        Dictionary<string, ColorConfig> colors = new Dictionary<string, ColorConfig>();
        Dictionary<string, ThemeConfig> themes = new Dictionary<string, ThemeConfig>();

        SettingsConfig()
        {
        }

        internal static SettingsConfig Instance
        {
            get { return SettingsConfig.instance; }
        }

        internal SeaPortLoggingSettingsConfig SeaPortLoggingSettings
        {
            get { return this.seaPortLoggingSettings; }
        }

        internal Dictionary<string, List<ControlType>> ControlTypes
        {
            get { return this.controlTypes; }
        }

        internal Dictionary<string, ColorConfig> Colors
        {
            get { return this.colors; }
        }

        internal Dictionary<string, ThemeConfig> Themes
        {
            get { return this.themes; }
        }

        /// <summary>
        /// Id of the colour used when none is saved or the saved one is unknown.
        /// </summary>
        internal string DefaultColor
        {
            get { return this.defaultColor; }
        }

        internal MswinextSettingsConfig MswinextSettings
        {
            get { return this.mswinextSettings; }
        }

        /// <summary>
        /// True when flyouts must not close on deactivation.
        /// </summary>
        internal bool SupressDeactivate
        {
            get { return this.supressDeactivate; }
        }

        internal void Initialize()
        {
            this.initialized = false;
            string settingsText = App.ResourceMgr.GetTextFile(SettingsFileName);

            // Throws on malformed XML before any state changes, leaving initialized false.
            XDocument doc = XDocument.Parse(settingsText);

            // Cleared first so a repeated Initialize does not keep entries that no layer
            // defines any more.
            this.controlTypes.Clear();
            this.resourceStrings.Clear();
            this.colors.Clear();
            this.themes.Clear();
            this.Create(doc);
            // Overrides are applied in this order, so for any component name, resource id, colour
            // or theme the last layer that sets it wins.
            this.Update(App.ResourceMgr.PrimaryGlobalSettingOverrides);
            this.Update(App.ResourceMgr.PrimarySettingOverrides);
            this.Update(App.ResourceMgr.DistribGlobalSettingsOverrides);
            this.Update(App.ResourceMgr.DistribSettingOverrides);
            this.Update(App.ResourceMgr.InstanceGlobalSettingsOverrides);
            this.Update(App.ResourceMgr.InstanceSettingOverrides);
            this.initialized = true;

            // Make changes effective
            App.ResourceMgr.BroadcastResourceMarkupChange();
        }

        /// <summary>
        /// The Value of the Resource with this Id, or null when no layer defines it.
        /// </summary>
        internal string GetResourceStringValue(string id)
        {
            string value;
            this.resourceStrings.TryGetValue(id, out value);
            return value;
        }

        void GetResourceSettings(XElement settingsElement)
        {
            XElement resourceSettingsElement = settingsElement.Element("Resources");
            if (resourceSettingsElement != null)
            {
                IEnumerable<XElement> resources = resourceSettingsElement.Elements("Resource");

                foreach (XElement resource in resources)
                {
                    // Each Resource needs an Id and a Value attribute, or this throws a
                    // NullReferenceException.
                    string id = resource.Attribute("Id").Value;
                    string value = resource.Attribute("Value").Value;
                    this.resourceStrings[id] = value;

                    switch (id)
                    {
                        case "OCID":
                            // These values are written into static SystemInformation fields, so
                            // each override layer overwrites them for the whole process.
                            SystemInformation.OCID = value;
                            break;
                        case "PC":
                            SystemInformation.PartnerCode = value;
                            break;
                        case "DefaultManagerFormCode":
                            SystemInformation.DefaultManagerFormCode = value;
                            break;
                        case "CashbackFormCode":
                            SystemInformation.CashbackFormCode = value;
                            break;
                        case "SearchBoxFormCode":
                            SystemInformation.SearchBoxFormCode = value;
                            break;
                        case "SearchGhostFormCode":
                            SystemInformation.SearchGhostFormCode = value;
                            break;
                        case "SearchHistoryFormCode":
                            SystemInformation.SearchHistoryFormCode = value;
                            break;
                        case "SearchSuggestionsFormCode":
                            SystemInformation.SearchSuggestionsFormCode = value;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        void Create(XDocument settingsDoc)
        {
            if (settingsDoc == null)
            {
                throw new ArgumentNullException("settingsDoc");
            }

            // A root element not named Settings yields null, and Update then does nothing, so no
            // layer applies from the base file.
            XElement settingsElement = settingsDoc.Element(SettingsConfig.SettingsElement);
            this.Update(settingsElement);
        }

        void Update(XElement settingsElement)
        {
            if (settingsElement != null)
            {
                this.GetResourceSettings(settingsElement);

                this.GetComponentSettings(settingsElement);

                this.GetColorSettings(settingsElement);

                this.mswinextSettings.Update(settingsElement);

                XElement supressDeactivateElement = settingsElement.Element("SupressDeactivate");
                if (supressDeactivateElement != null)
                {
                    this.supressDeactivate = (bool)supressDeactivateElement;
                }

                // The first layer that reaches this point creates the logging settings; every
                // later layer only updates that same object.
                if (this.seaPortLoggingSettings == null)
                {
                    this.seaPortLoggingSettings = SeaPortLoggingSettingsConfig.Create(settingsElement);
                }
                else
                {
                    this.seaPortLoggingSettings.Update(settingsElement);
                }
            }
        }

        void GetComponentSettings(XElement settings)
        {
            XElement componentNames = settings.Element("ComponentTypes");

            if (componentNames != null)
            {
                foreach (XElement componentName in componentNames.Elements("Component"))
                {
                    // A missing Name attribute gives a null key, which makes the dictionary
                    // indexer throw; a repeated Name keeps only the last Type.
                    string name = (string)componentName.Attribute("Name");
                    this.controlTypes[name] = ClientData.ParseControl((string)componentName.Attribute("Type"));
                }
            }
        }

        /// <summary>
        /// &lt;Colors Default="id"&gt;&lt;Color Id=".." .../&gt;&lt;/Colors&gt; and &lt;Themes&gt;&lt;Theme Id=".." .../&gt;&lt;/Themes&gt;:
        /// an entry updates the one with the same Id in place (attributes it does not give are kept), a new Id is
        /// added at the end.
        /// </summary>
        void GetColorSettings(XElement settings)
        {
            XElement colorsElement = settings.Element("Colors");
            if (colorsElement != null)
            {
                string defaultId = (string)colorsElement.Attribute("Default");
                if (!string.IsNullOrEmpty(defaultId))
                {
                    this.defaultColor = defaultId;
                }

                foreach (XElement colorElement in colorsElement.Elements("Color"))
                {
                    ColorConfig earlier;
                    this.colors.TryGetValue((string)colorElement.Attribute("Id"), out earlier);
                    ColorConfig color = ColorConfig.Create(colorElement, earlier);
                    this.colors[color.Id] = color;
                }
            }

            XElement themesElement = settings.Element("Themes");
            if (themesElement != null)
            {
                foreach (XElement themeElement in themesElement.Elements("Theme"))
                {
                    ThemeConfig earlier;
                    this.themes.TryGetValue((string)themeElement.Attribute("Id"), out earlier);
                    ThemeConfig theme = ThemeConfig.Create(themeElement, earlier);
                    this.themes[theme.Id] = theme;
                }
            }
        }
    }
}
