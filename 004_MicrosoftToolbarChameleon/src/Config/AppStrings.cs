/*
 * Keeps a table of user interface strings keyed by Id, read from an XML file of the loaded
 * resources, and hands each one out through its own read-only property. Initialize must run once
 * the resources are available, and again whenever they change. Each run builds a fresh table from
 * the file and swaps it in whole. Every property calls GetString with its own name as the Id, so
 * the property name and the file's Id attribute must match exactly, with the dictionary's ordinal,
 * case-sensitive comparison.
 */
namespace Microsoft.Toolbar.Chameleon.Config
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// The shell's user interface strings: Settings/AppStrings.xml of the resources,
    /// &lt;AppStrings&gt;&lt;String Id="..."&gt;text&lt;/String&gt;...&lt;/AppStrings&gt;.
    /// </summary>
    internal static class AppStrings
    {
        private const string AppStringsFileName = @"Settings/AppStrings.xml";

        /// <summary>
        /// Starts empty, so every property returns null until Initialize has run. Initialize
        /// replaces this reference rather than filling it, and nothing else writes to it.
        /// </summary>
        private static Dictionary<string, string> stringTable = new Dictionary<string, string>();

        /// <summary>
        /// Like every string property here, this returns null instead of throwing when the current
        /// table has no entry with this Id.
        /// </summary>
        internal static string OkButtonText
        {
            get { return GetString("OkButtonText"); }
        }

        internal static string CancelButtonText
        {
            get { return GetString("CancelButtonText"); }
        }

        internal static string CloseButtonTooltipText
        {
            get { return GetString("CloseButtonTooltipText"); }
        }

        internal static string HelpButtonTooltipText
        {
            get { return GetString("HelpButtonTooltipText"); }
        }

        internal static string SettingsFlyoutTitle
        {
            get { return GetString("SettingsFlyoutTitle"); }
        }

        internal static string UpdateTitle
        {
            get { return GetString("UpdateTitle"); }
        }

        internal static string ButtonsTitle
        {
            get { return GetString("ButtonsTitle"); }
        }

        internal static string SearchTitle
        {
            get { return GetString("SearchTitle"); }
        }

        internal static string AutoFillTitle
        {
            get { return GetString("AutoFillTitle"); }
        }

        internal static string ColorTitle
        {
            get { return GetString("ColorTitle"); }
        }

        internal static string QualityTitle
        {
            get { return GetString("QualityTitle"); }
        }

        internal static string AboutTitle
        {
            get { return GetString("AboutTitle"); }
        }

        internal static string ColorSliderTitleText
        {
            get { return GetString("ColorSliderTitleText"); }
        }

        internal static string ColorThemeTitleText
        {
            get { return GetString("ColorThemeTitleText"); }
        }

        internal static string ColorEnableColorsCheckboxText
        {
            get { return GetString("ColorEnableColorsCheckboxText"); }
        }

        internal static string ColorNoneTheme
        {
            get { return GetString("ColorNoneTheme"); }
        }

        internal static string AboutToolbarVersionTitle
        {
            get { return GetString("AboutToolbarVersionTitle"); }
        }

        internal static string AboutToolbarAppUpdateVersionTitle
        {
            get { return GetString("AboutToolbarAppUpdateVersionTitle"); }
        }

        internal static string AboutSilverlightVersionTitle
        {
            get { return GetString("AboutSilverlightVersionTitle"); }
        }

        internal static string AboutUIEngineVersionTitle
        {
            get { return GetString("AboutUIEngineVersionTitle"); }
        }

        internal static string AboutOperatingSystemVersionTitle
        {
            get { return GetString("AboutOperatingSystemVersionTitle"); }
        }

        internal static string AboutCopyrightText
        {
            get { return GetString("AboutCopyrightText"); }
        }

        internal static string FeedbackText
        {
            get { return GetString("FeedbackText"); }
        }

        internal static string HelpText
        {
            get { return GetString("HelpText"); }
        }

        internal static string TermsOfUseText
        {
            get { return GetString("TermsOfUseText"); }
        }

        internal static string PrivacyStatementText
        {
            get { return GetString("PrivacyStatementText"); }
        }

        internal static string UpdateAvailableText
        {
            get { return GetString("UpdateAvailableText"); }
        }

        internal static string UpdateGetLatestText
        {
            get { return GetString("UpdateGetLatestText"); }
        }

        internal static string UpdateRemindTomorrowText
        {
            get { return GetString("UpdateRemindTomorrowText"); }
        }

        internal static string UpdateDownloadButtonText
        {
            get { return GetString("UpdateDownloadButtonText"); }
        }

        internal static string QualityDescriptionText
        {
            get { return GetString("QualityDescriptionText"); }
        }

        internal static string QualityParticipateText
        {
            get { return GetString("QualityParticipateText"); }
        }

        internal static string QualityDoNotParticipateText
        {
            get { return GetString("QualityDoNotParticipateText"); }
        }

        /// <summary>
        /// Reads the strings of the current resources; called each time the resources load.
        /// </summary>
        internal static void Initialize()
        {
            // Filling a local table first means a parse error leaves the previous strings in
            // place, because stringTable is only reassigned after the whole file has been read.
            Dictionary<string, string> table = new Dictionary<string, string>();
            // XDocument.Parse throws XmlException on malformed text, and that exception passes on
            // to whoever called Initialize.
            XDocument doc = XDocument.Parse(App.ResourceMgr.GetTextFile(AppStringsFileName));
            // Descendants matches String elements at any depth, not only direct children of
            // AppStrings. Value joins all the text inside the element, so any nested markup in a
            // string is flattened to its text.
            foreach (XElement stringElement in doc.Descendants("String"))
            {
                // A repeated Id keeps the last value in document order.
                table[(string)stringElement.Attribute("Id")] = stringElement.Value;
            }

            // A single reference assignment, so a property read sees either the whole old table or
            // the whole new one. Ids that are no longer in the new file disappear.
            stringTable = table;
        }

        /// <summary>
        /// The string with this Id, or null when the file has none (or was not read yet).
        /// </summary>
        private static string GetString(string id)
        {
            string value;
            // TryGetValue sets value to null when the Id is absent, and that null is what the
            // properties return.
            stringTable.TryGetValue(id, out value);
            return value;
        }
    }
}
