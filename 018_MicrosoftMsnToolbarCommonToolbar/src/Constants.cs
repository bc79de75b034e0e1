namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Contains constants that can be used in this assembly.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The default height of the toolbar
        /// </summary>
        public const double ToolbarHeight = 36;

        /// <summary>
        /// The hard coded height of the window that the channel flyout is rendered in.
        /// </summary>
        public const int ChannelFlyoutWindowHeight = 290;

        /// <summary>
        /// The hard coded width of the window that the channel flyout is rendered in.
        /// </summary>
        public const int ChannelFlyoutWindowWidth = 580;

        /// <summary>
        /// Extra margin to take off the width of the kobe frame.
        /// </summary>
        public const int OverflowFlyoutMargin = 6;

        /// <summary>
        /// The wide of the overflow flyout window.
        /// </summary>
        public const int OverflowFlyoutWidth = 105;

        /// <summary>
        /// Color value for high contrast mode that means white on black.
        /// </summary>
        public const string HighContrastColorWhiteBlack = "whiteBlack";

        /// <summary>
        /// Color value for high contrast mode that means black on white.
        /// </summary>
        public const string HighContrastColorBlackWhite = "blackWhite";

        /// <summary>
        /// XML namespace of the msn elements of an RSS feed item (msn:thumb, msn:description).
        /// </summary>
        public const string MsnNamespace = "http://feeds.example/rss/msn";

        /// <summary>
        /// XML namespace of the msn content elements of an RSS feed item (image, with src and alternate text).
        /// </summary>
        public const string MsnContentNameSpace = "http://feeds.example/rss/msncontent";

        /// <summary>
        /// Element of the application manager's environment file that turns the package check off ("True").
        /// </summary>
        public const string DisableVerify = "DisableVerify";
    }
}
