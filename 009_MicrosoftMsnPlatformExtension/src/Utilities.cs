using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Browser;

namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Provides static methods that assist with producing Url data according to Search
    /// Box needs.
    /// </summary>
    public static partial class Utilities
    {
        const string BackSlash = "\\";

        /// <summary>
        /// This method will be used to set the windowless controls' Automation Property
        /// </summary>
        /// <param name="obj">Name of the window less object</param>
        /// <param name="automationPrefix">The Automation Prefix</param>
        /// <param name="friendlyName">FriendlyName</param>
        public static void SetAutomationId(DependencyObject obj, string automationPrefix, string friendlyName)
        {
            // Produces "prefix-Full.Type.Name-friendly", so two elements of the same type need
            // distinct friendly names.
            string automationID = string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2}", automationPrefix, obj.GetType().ToString(), friendlyName);
            AutomationProperties.SetAutomationId(obj, automationID);
        }

        //This method will be used to create directories from the directory string passed in.
        //The starting directory is constructed from startOffset and is appended with subsequent directories 
        //atleast till the length - offSet.
        [CLSCompliant(false)]
        public static void CreateDirectories(String fileLocation, int offSet, int startOffset, PlatformStorageFile platformStorage)
        {
            // Empty segments from doubled or leading backslashes are dropped before indexing.
            String[] splittedValues = fileLocation.Split(new String[] { BackSlash }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder dirBuilder = new StringBuilder();
            // For "\a\b\c\f.txt" with offSet 1 and startOffset 0, this creates "\a", "\a\b",
            // "\a\b\c" and leaves the file name out.
            for (int i = startOffset; i < splittedValues.Length - offSet; i++)
            {
                dirBuilder.Append(BackSlash);
                dirBuilder.Append(splittedValues[i]);
                if (!platformStorage.DirectoryExists(dirBuilder.ToString()))
                {
                    platformStorage.CreateDirectory(dirBuilder.ToString());
                }
            }
        }

        /// <summary>
        /// Append additional parameters to query String. 
        /// Also takes care of not appending "&" and "?" if they
        /// already exist or if they don't need to be present.
        /// </summary>
        /// <param name="originalLink">Original Url to which parameters are to be appended</param>
        /// <param name="additionalParams">Params to be appended. If empty or null then return string is not altered</param>
        /// <returns>Original link with additional queryString Params</returns>
        public static string AppendQueryParams(String originalLink, string additionalParams)
        {
            if (!String.IsNullOrEmpty(additionalParams))
            {
                // originalLink must be an absolute URI or this constructor throws.
                Uri link = new Uri(originalLink);

                // Does not contain the '?' yet
                if (link.Query.Length == 0)
                {
                    originalLink = originalLink + "?" + additionalParams;
                }
                else
                {
                    // Already contains the '?' and now called 2nd time, only need to add the 
                    // params.
                    if (link.Query.Length == 1)
                    {
                        originalLink = originalLink + additionalParams;
                    }
                    // Based on observation, this one usually takes the route since there are
                    // already several parameters that were added earlier.
                    else
                    {
                        // A link with a fragment gets the parameters appended after the fragment,
                        // because the text is concatenated rather than rebuilt.
                        originalLink = originalLink + "&" + additionalParams;
                    }
                }
            }

            return originalLink;
        }

        /// <summary>
        /// Format <code>Version</code> object into a string complying to seaport 
        /// standards. Major, Minor, Build, and Privatebuild, which constitute to a 
        /// <code>Version</code> object, can be max upto 2, 2, 4, 2 respectively 
        /// in current seaport standards as of (feb 02, 2011). Therefore the Version
        /// string should take the form [x01][x02][x04][x02] where x_digits constitutes to 
        /// complete the Version object format. 
        /// That is, prepend atleast 2 zeros to Major, Minor, and PrivateBuild, and 
        /// 4 zeros to Build number
        /// ex: Version 6.0.1921.0
        ///  is converted into 0600192100
        /// </summary>
        /// <returns></returns>
        public static string GetToolbarVersionForSeaport(Version version)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(version.Major.ToString("D2", CultureInfo.InvariantCulture));
            sb.Append(version.Minor.ToString("D2", CultureInfo.InvariantCulture));
            // Values wider than the pad, such as Build 12345, are not truncated and lengthen the
            // string.
            sb.Append(version.Build.ToString("D4", CultureInfo.InvariantCulture));
            // Revision is -1 for a two- or three-part Version, which formats as "-01".
            sb.Append(version.Revision.ToString("D2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        /// <summary>
        /// Extension method on a <code>Uri</code> type to load the querystrings onto a key-value
        /// lookup.
        /// </summary>
        /// <param name="source">Uri containing Query String</param>
        /// <returns>KeyValuePairs of the requested querystring</returns>
        public static ILookup<string, string> ParseQueryString(this Uri source)
        {
            string query = source.Query.StartsWith("?", StringComparison.Ordinal) ? source.Query.Remove(0, 1) : source.Query;
            string[] querySplit = query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            var querySplitKeyValue = from s in querySplit
                                     select s.Split('=');

            // A key without "=" maps to an empty string; repeated keys keep all their values in
            // the lookup.
            return querySplitKeyValue.ToLookup(s => HttpUtility.UrlDecode(s[0]), s => s.Length > 1 ? HttpUtility.UrlDecode(s[1]) : string.Empty);
        }

        /// <summary>
        /// This method will be used to format the trace message
        /// Channel :: ChannelName Feed::FeedName Description :: DescriptionName
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="feedName"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static string FormatTraceMessage(string channelName, string feedName, string description)
        {
            if (string.IsNullOrEmpty(feedName))
            {
                return string.Format(CultureInfo.InvariantCulture, "Channel :: {0} Description :: {1} ", channelName, description);
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "Channel :: {0} Feed :: {1} Description :: {2} ", channelName, feedName, description);
            }
        }

        /// <summary>
        /// Method to get CEIP Setting
        /// </summary>
        /// <returns></returns>
        public static bool GetCEIPSetting(SystemInformation sysinfo)
        {
            bool settingStatus = false;
            string primaryUserSid = sysinfo.Read("PrimaryUser");
            if (!string.IsNullOrEmpty(primaryUserSid))
            {
                string userCEIPSetting = sysinfo.Read("EnableCEIP");
                if (userCEIPSetting == "1")
                { 
                    settingStatus = true; 
                }
            }
            return settingStatus;
        }
    }
}
