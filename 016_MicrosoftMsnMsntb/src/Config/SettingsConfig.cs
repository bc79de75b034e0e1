namespace Microsoft.Msn.Msntb.Config
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Linq;
    using Microsoft.Msn.Msntb.ObsidianCommon;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// The component's settings: the buttons and each feature's settings. They are the
    /// SettingOverrides of the resource manager's layers (the global, then the locale section of
    /// Settings/appsettings.xml, then the downloaded distributor and instance configs), applied in
    /// that order: a later layer changes the attributes it gives, adds buttons and feeds, and may
    /// replace a list. Settings XML:
    /// &lt;Buttons&gt;&lt;Button Id Type ...&gt;[&lt;Exe/&gt;][&lt;ArticleData/&gt;...]&lt;/Button&gt;...&lt;/Buttons&gt;,
    /// &lt;Jewel Id .../&gt;, &lt;WeatherSettings/&gt;, &lt;StockSettings/&gt;, &lt;RewardsSettings/&gt;,
    /// &lt;DownloadManagerSettings/&gt;, &lt;ContentRefreshSettings/&gt;, &lt;WindowsLive/&gt;.
    /// </summary>
    public class SettingsConfig
    {
        private static readonly SettingsConfig instance = new SettingsConfig();

        private ResourceMgr resourceMgr;
        private SystemInformation systemInformation;

        private SettingsConfig()
        {
            this.Reset();
        }

        public static SettingsConfig Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Every configured button, in the settings' order.
        /// </summary>
        public List<ButtonConfigBase> ButtonList { get; private set; }

        /// <summary>
        /// The buttons by id.
        /// </summary>
        public Dictionary<string, ButtonConfigBase> Buttons { get; private set; }

        /// <summary>
        /// The channel buttons by category.
        /// </summary>
        public Dictionary<string, MsnChannelConfig> MsnChannels { get; private set; }

        /// <summary>
        /// The feeds of each channel category.
        /// </summary>
        public Dictionary<string, List<ArticleDataConfig>> ArticleDataSources { get; private set; }

        public MsnChannelConfig JewelSettingsConfig { get; private set; }

        public WeatherSettingsConfig WeatherSettings { get; private set; }

        public StockSettingsConfig StockSettings { get; private set; }

        public RewardsSettingsConfig RewardsSettings { get; private set; }

        public DownloadManagerSettingsConfig DownloadMangerSettings { get; private set; }

        public ContentRefreshSettingsConfig ContentRefreshSettings { get; private set; }

        /// <summary>
        /// The id of the first configured button of that type, or null.
        /// </summary>
        public static string GetButtonID(ButtonConfigType type)
        {
            foreach (ButtonConfigBase button in instance.ButtonList)
            {
                if (button.Type == type)
                {
                    return button.Id;
                }
            }

            return null;
        }

        public void Initialize(ResourceMgr resourceMgr, SystemInformation systemInformation)
        {
            this.resourceMgr = resourceMgr;
            this.systemInformation = systemInformation;
            this.Reset();
            this.Update(resourceMgr.PrimaryGlobalSettingOverrides);
            this.Update(resourceMgr.PrimarySettingOverrides);
            this.Update(resourceMgr.DistribGlobalSettingsOverrides);
            this.Update(resourceMgr.DistribSettingOverrides);
            this.Update(resourceMgr.InstanceGlobalSettingsOverrides);
            this.Update(resourceMgr.InstanceSettingOverrides);
        }

        internal static string Read(XElement element, string name, string value)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? attribute.Value : value;
        }

        internal static int Read(XElement element, string name, int value)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? int.Parse(attribute.Value, CultureInfo.InvariantCulture) : value;
        }

        internal static double Read(XElement element, string name, double value)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? double.Parse(attribute.Value, CultureInfo.InvariantCulture) : value;
        }

        internal static bool Read(XElement element, string name, bool value)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? bool.Parse(attribute.Value) : value;
        }

        internal static T Read<T>(XElement element, string name, T value) where T : struct
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? (T)Enum.Parse(typeof(T), attribute.Value, true) : value;
        }

        /// <summary>
        /// Name/Url pairs of the Link children of element, added to links.
        /// </summary>
        internal static void ReadLinks(XElement element, Dictionary<string, string> links)
        {
            foreach (XElement link in element.Elements("Link"))
            {
                links[(string)link.Attribute("Name")] = (string)link.Attribute("Url");
            }
        }

        private void Reset()
        {
            this.ButtonList = new List<ButtonConfigBase>();
            this.Buttons = new Dictionary<string, ButtonConfigBase>();
            this.MsnChannels = new Dictionary<string, MsnChannelConfig>();
            this.ArticleDataSources = new Dictionary<string, List<ArticleDataConfig>>();
            this.JewelSettingsConfig = new MsnChannelConfig("Jewel", null, this.resourceMgr, this.systemInformation);
            this.WeatherSettings = new WeatherSettingsConfig();
            this.StockSettings = new StockSettingsConfig();
            this.RewardsSettings = new RewardsSettingsConfig();
            this.DownloadMangerSettings = new DownloadManagerSettingsConfig();
            this.ContentRefreshSettings = new ContentRefreshSettingsConfig();
        }

        private void Update(XElement settings)
        {
            if (settings == null)
            {
                return;
            }

            XElement buttons = settings.Element("Buttons");
            if (buttons != null)
            {
                foreach (XElement button in buttons.Elements("Button"))
                {
                    this.UpdateButton(button);
                }
            }

            XElement element = settings.Element("Jewel");
            if (element != null)
            {
                if (element.Attribute("Id") != null)
                {
                    this.JewelSettingsConfig = new MsnChannelConfig((string)element.Attribute("Id"), null, this.resourceMgr, this.systemInformation);
                }

                this.JewelSettingsConfig.Update(element);
                this.AddChannel(this.JewelSettingsConfig, element);
            }

            element = settings.Element("WeatherSettings");
            if (element != null)
            {
                this.WeatherSettings.Update(element);
            }

            element = settings.Element("StockSettings");
            if (element != null)
            {
                this.StockSettings.Update(element);
            }

            element = settings.Element("RewardsSettings");
            if (element != null)
            {
                this.RewardsSettings.Update(element);
            }

            element = settings.Element("DownloadManagerSettings");
            if (element != null)
            {
                this.DownloadMangerSettings.Update(element);
            }

            element = settings.Element("ContentRefreshSettings");
            if (element != null)
            {
                this.ContentRefreshSettings.Update(element);
            }

            element = settings.Element("WindowsLive");
            if (element != null)
            {
                WLSettings.Instance.Update(element);
            }
        }

        /// <summary>
        /// A new id adds a button at the end of the list; a known id updates that button. Its
        /// ArticleData children replace the feeds of its category.
        /// </summary>
        private void UpdateButton(XElement element)
        {
            string id = (string)element.Attribute("Id");
            ButtonConfigBase button;
            if (!this.Buttons.TryGetValue(id, out button))
            {
                ButtonConfigType type = Read(element, "Type", ButtonConfigType.MSNChannel);
                string image = (string)element.Attribute("Image");
                switch (type)
                {
                    case ButtonConfigType.MSNChannel:
                        button = new MsnChannelConfig(id, image, this.resourceMgr, this.systemInformation);
                        break;
                    case ButtonConfigType.Weather:
                        button = new WeatherButtonConfig(id, image, this.resourceMgr, this.systemInformation);
                        break;
                    case ButtonConfigType.Stocks:
                        button = new StocksButtonConfig(id, image, this.resourceMgr, this.systemInformation);
                        break;
                    case ButtonConfigType.Rewards:
                        button = new RewardsButtonConfig(id, image, this.resourceMgr, this.systemInformation);
                        break;
                    case ButtonConfigType.WindowsLiveCommon:
                        button = new WLButtonConfig(id, image, this.resourceMgr, this.systemInformation);
                        break;
                    case ButtonConfigType.ToolsButton:
                        button = new ToolsButtonConfig(id, image, this.resourceMgr, this.systemInformation);
                        break;
                    case ButtonConfigType.PrivateBrowse:
                        button = new PrivateButtonConfig(id, image, this.resourceMgr, this.systemInformation);
                        break;
                }

                button.Type = type;
                button.InitialOrder = this.ButtonList.Count;
                button.CurrentOrder = button.InitialOrder;
                this.ButtonList.Add(button);
                this.Buttons[id] = button;
            }

            button.Update(element);
            this.AddChannel(button as MsnChannelConfig, element);
        }

        /// <summary>
        /// Registers a channel (a button's or the jewel's) under its category; its ArticleData
        /// children replace the feeds of that category.
        /// </summary>
        private void AddChannel(MsnChannelConfig channel, XElement element)
        {
            if (channel != null && !string.IsNullOrEmpty(channel.Category))
            {
                this.MsnChannels[channel.Category] = channel;
                List<ArticleDataConfig> feeds = new List<ArticleDataConfig>();
                foreach (XElement feed in element.Elements("ArticleData"))
                {
                    feeds.Add(new ArticleDataConfig(feed));
                }

                if (feeds.Count > 0 || !this.ArticleDataSources.ContainsKey(channel.Category))
                {
                    this.ArticleDataSources[channel.Category] = feeds;
                }
            }
        }
    }
}
