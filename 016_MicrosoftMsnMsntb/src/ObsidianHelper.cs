namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Globalization;
    using System.Windows;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// Class to hold helper methods for the application
    /// </summary>
    [System.CLSCompliant(false)]
    public class ObsidianHelper
    {
        /// <summary>
        /// Handles navigation to a different tab
        /// </summary>
        /// <param name="url">destination</param>
        internal static void Navigate(string url)
        {
            PlatformApplicationBase.StateManager.ActiveSession.Browser.Navigate(url);
        }

        /// <summary>
        /// Sets the framework element AutomationID to a concatenation of
        /// the assembly name and the string passed in.
        /// </summary>
        /// <param name="obj">dependency object (framework element)</param>
        /// <param name="friendlyName">friendlyname passed in</param>
        internal static void SetAutomationId(DependencyObject obj, string friendlyName)
        {
            Utilities.SetAutomationId(obj, "ObsidianApp", friendlyName);
        }

        /// <summary>
        /// Appends query params (such as partner code, country code, etc) to a url with the correct '?' or '&' separators.
        /// This call assumes that if a '?' already exists in the url then even the last character is not the query separator.
        /// Therefore, a '&' will be used if a "?" has already been found.
        /// If the query consists of a lone '?' the params are appended directly.
        /// </summary>
        /// <param name="originalLink">link to append query string to</param>
        /// <param name="additionalParams">query string to append</param>
        /// <returns>the url with the query string appended appropriately</returns>
        internal static string AppendQueryParams(string originalLink, string additionalParams)
        {
            // Only the first query param to be appended should be preceded with '?' if there's no
            // existing query parameter, all others should be preceded by '&'.
            // if additionalparams is empty or null then no change is made to originalLink
            if (!string.IsNullOrEmpty(additionalParams))
            {
                // Uri needs an absolute URL: a relative or malformed link throws
                // UriFormatException and a null one throws ArgumentNullException. Query includes
                // its leading '?'. With "x=1", a link with no query gains "?x=1", a bare trailing
                // '?' (length 1) gains "x=1", and a link ending "?y=2" becomes "?y=2&x=1".
                Uri uri = new Uri(originalLink);

                // If there's no query string then we use ? as separator, otherwise use &
                switch (uri.Query.Length)
                {
                    case 0:
                        originalLink = originalLink + "?" + additionalParams;
                        break;

                    case 1:
                        originalLink = originalLink + additionalParams;
                        break;

                    default:
                        originalLink = originalLink + "&" + additionalParams;
                        break;
                }
            }

            return originalLink;
        }

        /// <summary>
        /// Figure out the OS is Windows XP
        /// </summary>
        /// <returns>True for Windows XP or else return false</returns>
        internal static bool IsWinXP()
        {
            bool winXp = false;

            string[] tokens = App.SystemInformation.OSVersion.Split('.');

            int minorVersionNum;
            int majorVersionNum;

            // OSVersion must have at least two dot-separated numeric fields. Fewer throws
            // IndexOutOfRangeException and non-digits throw FormatException. "5.1.2600" gives 5
            // and 1 and returns true; "6.1.7600" returns false.
            minorVersionNum = int.Parse(tokens[0], CultureInfo.InvariantCulture);
            majorVersionNum = int.Parse(tokens[1], CultureInfo.InvariantCulture);

            if (minorVersionNum == 5 && majorVersionNum == 1)
            {
                winXp = true;
            }

            return winXp;
        }
    }
}
