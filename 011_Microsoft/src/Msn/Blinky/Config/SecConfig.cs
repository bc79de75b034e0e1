namespace Microsoft.Msn.Blinky.Config
{
    /// <summary>
    /// Settings that can be read from settings.xml
    /// </summary>
    public enum SecConfig
    {
        /// <summary>
        /// Member names must match element names in settings.xml; the numbers are not used for the
        /// lookup.
        /// </summary>
        LinkFlyoutTitle = 0,
        LinkPhishingLearnMore = 1,
        LinkSiteSafetyLearnMore = 2,
        LinkUpgradeIE = 3,
        LinkUpgradeFF = 4,
        LinkSecCenterLearnMore = 5,

        /// <summary>
        /// The names the flyout and the features read the links by; aliases, so settings.xml keeps the
        /// element names above.
        /// </summary>
        SettingsUrl = LinkFlyoutTitle,
        SecurityCenter = LinkSecCenterLearnMore,
        UrlIEBlockedSite = LinkPhishingLearnMore,
        UrlDynamicTransferArticle = LinkSiteSafetyLearnMore,
        UrlIEFilter = LinkUpgradeIE,
    }
}
