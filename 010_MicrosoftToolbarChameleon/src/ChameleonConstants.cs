/*
 * Holds the string keys, resource and file names, event ids and packed 32-bit color values that
 * the Chameleon code looks up by name, together with the three-level platform update enum. Every
 * member is a compile-time constant, so nothing here is computed or changed at run time.
 */
namespace Microsoft.Toolbar.Chameleon
{
    internal static class ChameleonConstants
    {
        /// <summary>
        /// The members take their default underlying values in the order written, so None is 0,
        /// Recommended is 1 and Required is 2. Reordering them changes any stored or compared
        /// numeric value.
        /// </summary>
        internal enum PlatformUpdateType
        {
            None,
            Recommended,
            Required
        }

        internal const string AppName = "Chameleon";

        internal const string IgnoreHignContrast = "IgnoreHighContras";
        internal const string ColorSelection = "ColorSelection";
        internal const string EnableColorsCheckBox = "EnableColorsCheckbox";
        internal const string ThemeSelection = "ThemeSelection";
        internal const string SoftUpdateLastReminderTime = "LastReminderTime";

        internal const string IsoChameleonPath = @"IsolatedStorage\Chameleon";
        internal const string ResourcePath = "Resources";
        internal const string ResourceAssemblyName = "ChameleonRsrc";
        internal const string QualitySettingsPath = @"SettingsFlyout\Quality";
        internal const string ParticipateRadioButtons = "ParticipateRadioButtons";
        internal const string PlatformInf = "PlatformInformation";
        internal const string PlatformUpdateString = "PlatformUpdate";
        internal const string DownloadLink = "DownloadLink";
        internal const string UpdateFileString = "Update";
        /// <summary>
        /// This is built from UpdateFileString at compile time, so "Update" becomes "Update.xml".
        /// Renaming UpdateFileString also renames the file this points to.
        /// </summary>
        internal const string UpdateFileName = UpdateFileString + ".xml";

        internal const string SettingsPanelKey = "SettingsPanel";

        // For ChameleonPM
        internal const int ChameleonColorChangedEventId = 200;
        /// <summary>
        /// The five ids run one after another from 200 to 204. Each must stay distinct so that a
        /// handler can tell the events apart.
        /// </summary>
        internal const int ChameleonThemeChangedEventId = 201;
        internal const int ChameleonUpdateEventId = 202;
        internal const int ChameleonTintChangedEventId = 203;
        internal const int ChameleonCloseFlyoutEventId = 204;

        // Search Bar Colors
        internal const uint SearchColorDarktoLight0 = 0xFF909CA3;
        /// <summary>
        /// The LighttoDark pair below holds these same two values in swapped order. Changing one
        /// gradient's value without changing the other's breaks that mirroring.
        /// </summary>
        internal const uint SearchColorDarktoLight1 = 0xFFC9D0D6;

        internal const uint SearchColorLighttoDark0 = 0xFFC9D0D6;
        internal const uint SearchColorLighttoDark1 = 0xFF909CA3;

        internal const uint SearchColorDarkGloss0 = 0x0FFFEC00;
        internal const uint SearchColorDarkGloss1 = 0x00FFA615;

        internal const uint SearchColorSelection = 0xFFFFA615;
        internal const uint SearchColorForeground = 0xFFffffff;
        internal const uint SearchColorForegroundHalf = 0x66FFFFFF;
        internal const uint SearchColorLogo = 0xFFffffff;

        internal const uint InputBoxBackground = 0xFFffffff;
        internal const uint InputBoxForeground = 0xFF444444;
    }
}
