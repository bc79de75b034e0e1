using System.Windows;
using Microsoft.Toolbar.Chameleon.Config;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Toolbar.Chameleon
{
    /// <summary>
    /// Constants shared across the application
    /// </summary>
    internal static partial class ChameleonConstants
    {
        /// <summary>
        /// Const for the Chamelem app name
        /// </summary>
        internal const string AppName = "Chameleon";

        // isolated storage constants
        /// <summary>
        /// ignore high contrast mode.
        /// </summary>
        internal const string IgnoreHignContrast = "IgnoreHighContras";

        /// <summary>
        /// Helps track which item on the grid is the selected one
        /// </summary>
        internal const string ColorSelection = "ColorSelection";

        /// <summary>
        /// Checkbox for the setinng of whether Chameleon is able to change colors
        /// </summary>
        internal const string EnableColorsCheckBox = "EnableColorsCheckbox";

        /// <summary>
        /// Helps track which theme is selected
        /// </summary>
        internal const string ThemeSelection = "ThemeSelection";

        /// <summary>
        /// Storage value name under which the time of the last "remind me tomorrow" choice is
        /// saved. It is written and deleted under the SettingsFlyout\Update key.
        /// </summary>
        internal const string SoftUpdateLastReminderTime = "LastReminderTime";
        /// <summary>
        /// Event ids for the Chameleon events run from 200 to 204. Each id must stay unique, so a
        /// new event should take the next free number.
        /// </summary>
        internal const int ChameleonColorChangedEventId = 200;
        internal const int ChameleonThemeChangedEventId = 201;
        internal const int ChameleonUpdateEventId = 202;
        internal const int ChameleonTintChangedEventId = 203;
        internal const int ChameleonCloseFlyoutEventId = 204;

        /// <summary>
        /// Isolated storage path to chameleon
        /// </summary>
        internal const string IsoChameleonPath = "IsolatedStorage\\Chameleon";
        /// <summary>
        /// Resource, storage and settings names are looked up by these exact strings. Renaming any
        /// of them stops earlier saved values or resources from being found.
        /// </summary>
        internal const string ResourcePath = "Resources";
        internal const string ResourceAssemblyName = "ChameleonRsrc";
        internal const string QualitySettingsPath = "SettingsFlyout\\Quality";
        internal const string ParticipateRadioButtons = "ParticipateRadioButtons";
        internal const string PlatformInf = "PlatformInformation";
        internal const string PlatformUpdateString = "PlatformUpdate";
        internal const string DownloadLink = "DownloadLink";
        internal const string UpdateFileString = "Update";
        internal const string UpdateFileName = "Update.xml";
        internal const string SettingsPanelKey = "SettingsPanel";
       

        /// <summary>
        /// Demote colors for Quick Find search text box
        /// </summary>
        internal const uint SearchColorDarktoLight0 = 0xFF909CA3;
        /// <summary>
        /// The LighttoDark pair is the DarktoLight pair in reverse order, so the two gradients
        /// mirror each other.
        /// </summary>
        internal const uint SearchColorDarktoLight1 = 0xFFC9D0D6;
        internal const uint SearchColorLighttoDark0 = 0xFFC9D0D6;
        internal const uint SearchColorLighttoDark1 = 0xFF909CA3;
        /// <summary>
        /// The two gloss values have an alpha byte of 0x0F and 0x00, so they are nearly or fully
        /// transparent.
        /// </summary>
        internal const uint SearchColorDarkGloss0 = 0x0FFFEC00;
        internal const uint SearchColorDarkGloss1 = 0x00FFA615;
        internal const uint SearchColorSelection = 0xFFFFA615; // #FFFFA615 - color of selected text
        internal const uint SearchColorForeground = 0xFFFFFFFF; // Chameleon white - #FFFFFFFF
        internal const uint SearchColorForegroundHalf = 0x66FFFFFF; // Chameleon white half transparent - #66FFFFFF
        internal const uint SearchColorLogo = 0xFFFFFFFF; // Chameleon white - #FFFFFFFF
        internal const uint InputBoxBackground = 0xFFFFFFFF;
        internal const uint InputBoxForeground = 0xFF444444;

        /// <summary>
        /// Platform update constants
        /// </summary>
        internal enum PlatformUpdateType
        {
            /// <summary>
            /// The numeric values are set explicitly, so the order of the members can change
            /// without changing what each level means.
            /// </summary>
            None = 0,
            Recommended = 1,
            Required = 2,
        }
    }
}
