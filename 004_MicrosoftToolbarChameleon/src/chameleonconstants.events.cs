using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Toolbar.Chameleon
{
    /// <summary>
    /// Event ids the shell subscribes to and raises, as enums.
    /// </summary>
    internal static partial class ChameleonConstants
    {
        /// <summary>
        /// The browser's high-contrast events; the value is also the event id the handler receives.
        /// </summary>
        internal enum StandardColorByMsie
        {
            WhiteOnBlack = PlatformEvents.HighContrastBlack,
            BlackOnWhite = PlatformEvents.HighContrastWhite,
            CustomHighContrastColor = PlatformEvents.HighContrastDefault,
        }

        /// <summary>
        /// Events on the Chameleon event namespace.
        /// </summary>
        internal enum ChameleonEvents
        {
            CHAMELEON_COLOR_CHANGED = ChameleonColorChangedEventId,
            CHAMELEON_THEME_CHANGED = ChameleonThemeChangedEventId,
            CHAMELEON_PLATFORM_UPDATE = ChameleonUpdateEventId,
            CHAMELEON_TINT_WEIGHT_CHANGE = ChameleonTintChangedEventId,
            CHAMELEON_CLOSE_ALL_FLYOUTS = ChameleonCloseFlyoutEventId,
        }

        /// <summary>
        /// Events the search component raises about its first-contact page.
        /// </summary>
        internal enum FirstContactEvents
        {
            FIRSTCONTACT_STATE_CHANGED = PlatformExtensionCommon.FirstContactProgressChangedEventId,
        }
    }
}
