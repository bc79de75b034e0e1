namespace Microsoft.Msn.Msntb.Config
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// Kinds of toolbar buttons, the Type attribute of a Button element. Channel and BingRewards
    /// are the names the flyout code uses for MSNChannel and Rewards.
    /// </summary>
    public enum ButtonConfigType
    {
        MSNChannel,
        Channel = MSNChannel,
        Stocks,
        Weather,
        Rewards,
        BingRewards = Rewards,
        WindowsLiveCommon,
        ToolsButton,
        PrivateBrowse
    }

    /// <summary>
    /// One toolbar button of the settings. Buttons sort by CurrentOrder.
    /// </summary>
    public class ButtonConfigBase : IComparable
    {
        public ButtonConfigBase(string id, string image, ResourceMgr resourceMgr, SystemInformation systemInformation)
        {
            this.Id = id;
            this.Image = image;
        }

        public string Id { get; private set; }

        public ButtonConfigType Type { get; internal set; }

        public string Title { get; internal set; }

        public string Tooltip { get; internal set; }

        public string Image { get; internal set; }

        public string ButtonCode { get; internal set; }

        public string ComponentName { get; internal set; }

        /// <summary>
        /// The position in the settings' button list.
        /// </summary>
        public int InitialOrder { get; internal set; }

        /// <summary>
        /// The position the user gave the button; starts as InitialOrder.
        /// </summary>
        public int CurrentOrder { get; set; }

        /// <summary>
        /// Whether the button is shown when the user has not chosen (Default attribute).
        /// </summary>
        public bool DefaultButton { get; internal set; }

        public bool NewButtonGleam { get; internal set; }

        public int CompareTo(object obj)
        {
            ButtonConfigBase other = obj as ButtonConfigBase;
            return other == null ? 1 : this.CurrentOrder.CompareTo(other.CurrentOrder);
        }

        /// <summary>
        /// Reads the attributes an override layer gives; missing ones keep their value.
        /// </summary>
        internal virtual void Update(XElement element)
        {
            this.Title = SettingsConfig.Read(element, "Title", this.Title);
            this.Tooltip = SettingsConfig.Read(element, "Tooltip", this.Tooltip);
            this.Image = SettingsConfig.Read(element, "Image", this.Image);
            this.ButtonCode = SettingsConfig.Read(element, "ButtonCode", this.ButtonCode);
            this.ComponentName = SettingsConfig.Read(element, "ComponentName", this.ComponentName);
            this.DefaultButton = SettingsConfig.Read(element, "Default", this.DefaultButton);
            this.NewButtonGleam = SettingsConfig.Read(element, "NewButtonGleam", this.NewButtonGleam);
        }
    }

    /// <summary>
    /// A channel button (and the jewel): a category of content with its flyout, or a page or
    /// program it opens without one.
    /// </summary>
    public class MsnChannelConfig : ButtonConfigBase
    {
        public MsnChannelConfig(string id, string image, ResourceMgr resourceMgr, SystemInformation systemInformation)
            : base(id, image, resourceMgr, systemInformation)
        {
        }

        public string Category { get; private set; }

        public string Home { get; private set; }

        public bool NoFlyout { get; private set; }

        /// <summary>
        /// True when the button launches the program named by the Exe registry value.
        /// </summary>
        public bool LaunchProcess { get; private set; }

        public string ExeRegHive { get; private set; }

        public string ExeRegKey { get; private set; }

        public string ExeRegValue { get; private set; }

        public string ExePingUrl { get; private set; }

        public bool BreakingNews { get; private set; }

        public string AdditionalLinkParams { get; private set; }

        public string Logo { get; private set; }

        public string FlyoutHeader { get; private set; }

        public ChannelContentType ChannelContentType { get; private set; }

        public string DefaultItemImage { get; private set; }

        public double JewelWidth { get; private set; }

        internal override void Update(XElement element)
        {
            base.Update(element);
            this.Category = SettingsConfig.Read(element, "Category", this.Category);
            this.Home = SettingsConfig.Read(element, "Home", this.Home);
            this.NoFlyout = SettingsConfig.Read(element, "NoFlyout", this.NoFlyout);
            this.BreakingNews = SettingsConfig.Read(element, "BreakingNews", this.BreakingNews);
            this.AdditionalLinkParams = SettingsConfig.Read(element, "AdditionalLinkParams", this.AdditionalLinkParams);
            this.Logo = SettingsConfig.Read(element, "Logo", this.Logo);
            this.FlyoutHeader = SettingsConfig.Read(element, "FlyoutHeader", this.FlyoutHeader);
            this.ChannelContentType = SettingsConfig.Read(element, "ContentType", this.ChannelContentType);
            this.DefaultItemImage = SettingsConfig.Read(element, "DefaultItemImage", this.DefaultItemImage);
            this.JewelWidth = SettingsConfig.Read(element, "JewelWidth", this.JewelWidth);

            XElement exe = element.Element("Exe");
            if (exe != null)
            {
                this.ExeRegHive = SettingsConfig.Read(exe, "Hive", this.ExeRegHive);
                this.ExeRegKey = SettingsConfig.Read(exe, "Key", this.ExeRegKey);
                this.ExeRegValue = SettingsConfig.Read(exe, "Value", this.ExeRegValue);
                this.ExePingUrl = SettingsConfig.Read(exe, "PingUrl", this.ExePingUrl);
            }

            this.LaunchProcess = !string.IsNullOrEmpty(this.ExeRegHive) && !string.IsNullOrEmpty(this.ExeRegKey) && !string.IsNullOrEmpty(this.ExeRegValue);
        }
    }

    /// <summary>
    /// Where a channel's flyout content comes from: the ArticleData feeds of the settings, or the
    /// bundled content/&lt;category&gt;/data.xml.
    /// </summary>
    public enum ChannelContentType
    {
        ArticleData,
        StaticData
    }

    /// <summary>
    /// A tools button; Category names the tool ("AutoFill").
    /// </summary>
    public class ToolsButtonConfig : ButtonConfigBase
    {
        public ToolsButtonConfig(string id, string image, ResourceMgr resourceMgr, SystemInformation systemInformation)
            : base(id, image, resourceMgr, systemInformation)
        {
        }

        public string Category { get; private set; }

        internal override void Update(XElement element)
        {
            base.Update(element);
            this.Category = SettingsConfig.Read(element, "Category", this.Category);
        }
    }

    /// <summary>
    /// A Windows Live button (mail, messenger, share).
    /// </summary>
    public class WLButtonConfig : ButtonConfigBase
    {
        public WLButtonConfig(string id, string image, ResourceMgr resourceMgr, SystemInformation systemInformation)
            : base(id, image, resourceMgr, systemInformation)
        {
        }

        public string Logo { get; private set; }

        public string FlyoutHeader { get; private set; }

        internal override void Update(XElement element)
        {
            base.Update(element);
            this.Logo = SettingsConfig.Read(element, "Logo", this.Logo);
            this.FlyoutHeader = SettingsConfig.Read(element, "FlyoutHeader", this.FlyoutHeader);
        }
    }

    /// <summary>
    /// The private browsing button, with the pages that tell how to get a browser that has it.
    /// </summary>
    public class PrivateButtonConfig : ButtonConfigBase
    {
        public PrivateButtonConfig(string id, string image, ResourceMgr resourceMgr, SystemInformation systemInformation)
            : base(id, image, resourceMgr, systemInformation)
        {
        }

        public string UpdateLinkIE { get; private set; }

        public string UpdateLinkFF { get; private set; }

        internal override void Update(XElement element)
        {
            base.Update(element);
            this.UpdateLinkIE = SettingsConfig.Read(element, "UpdateLinkIE", this.UpdateLinkIE);
            this.UpdateLinkFF = SettingsConfig.Read(element, "UpdateLinkFF", this.UpdateLinkFF);
        }
    }

    public class WeatherButtonConfig : ButtonConfigBase
    {
        public WeatherButtonConfig(string id, string image, ResourceMgr resourceMgr, SystemInformation systemInformation)
            : base(id, image, resourceMgr, systemInformation)
        {
        }
    }

    public class StocksButtonConfig : ButtonConfigBase
    {
        public StocksButtonConfig(string id, string image, ResourceMgr resourceMgr, SystemInformation systemInformation)
            : base(id, image, resourceMgr, systemInformation)
        {
        }
    }

    public class RewardsButtonConfig : ButtonConfigBase
    {
        public RewardsButtonConfig(string id, string image, ResourceMgr resourceMgr, SystemInformation systemInformation)
            : base(id, image, resourceMgr, systemInformation)
        {
        }
    }
}
