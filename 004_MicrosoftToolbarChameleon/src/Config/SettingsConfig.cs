using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Toolbar.Chameleon.Config
{
    /// <summary>
    /// The shell's part of the task host's SettingsConfig (010/src/Config/SettingsConfig.cs, built here too): the
    /// colours, themes, resource strings and flyout settings the shell reads, from every layer Initialize applies.
    /// </summary>
    public partial class SettingsConfig
    {
        MswinextSettingsConfig mswinextSettings = new MswinextSettingsConfig();
        bool supressDeactivate;
        string defaultColor;

        Dictionary<string, string> resourceStrings = new Dictionary<string, string>();
        // Kept in document order: the Colour tab lists them in this order.
        Dictionary<string, ColorConfig> colors = new Dictionary<string, ColorConfig>();
        Dictionary<string, ThemeConfig> themes = new Dictionary<string, ThemeConfig>();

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

        /// <summary>
        /// The Value of the Resource with this Id, or null when no layer defines it.
        /// </summary>
        internal string GetResourceStringValue(string id)
        {
            string value;
            this.resourceStrings.TryGetValue(id, out value);
            return value;
        }

        // Cleared with the component entries, so a repeated Initialize does not keep entries that no layer
        // defines any more.
        partial void ClearShellSettings()
        {
            this.resourceStrings.Clear();
            this.colors.Clear();
            this.themes.Clear();
        }

        // For any resource id, colour or theme the last layer that sets it wins.
        partial void UpdateShellSettings(XElement settingsElement)
        {
            XElement resourceSettingsElement = settingsElement.Element("Resources");
            if (resourceSettingsElement != null)
            {
                foreach (XElement resource in resourceSettingsElement.Elements("Resource"))
                {
                    this.resourceStrings[resource.Attribute("Id").Value] = (string)resource.Attribute("Value");
                }
            }

            this.GetColorSettings(settingsElement);

            this.mswinextSettings.Update(settingsElement);

            XElement supressDeactivateElement = settingsElement.Element("SupressDeactivate");
            if (supressDeactivateElement != null)
            {
                this.supressDeactivate = (bool)supressDeactivateElement;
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
