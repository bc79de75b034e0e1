/*
 * Reads a ghosting XML string into one shared SepParser and exposes the query, domain, vertical,
 * page index and three yes/no flags through read-only properties. ParsePropertyString is the only
 * method that changes these values, so callers read the properties after calling it. Every call
 * either fills in all fields or resets all of them.
 */
using System;
using System.Xml.Linq;
using System.Globalization;

namespace Microsoft.Msn.Toolbar.Search
{
    [System.CLSCompliant(false)]
    public class SepParser
    {
        /// <summary>
        /// Created lazily on first access, with no locking around the null check.
        /// </summary>
        private static SepParser instance;
        public static SepParser Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SepParser();
                }

                return instance;
            }
        }

        private string queryKeywords = string.Empty;
        public string QueryKeywords { get { return queryKeywords; } }

        private string domain = string.Empty;
        public string Domain { get { return domain; } }

        private string vertical = string.Empty;
        public string Vertical { get { return vertical; } }

        /// <summary>
        /// Starts at 1, but a failed parse sets it to 0.
        /// </summary>
        private int first = 1;
        public int FirstIndex { get { return first; } }

        private bool needToGleam = false;
        public bool NeedToGleam { get { return needToGleam; } }

        private bool checkCashback = false;
        public bool CheckCashback { get { return checkCashback; } }

        private bool expandSearchApp = false;
        public bool ExpandSearchApp { get { return expandSearchApp; } }

        private SepParser()
        {
        }

        /// <summary>
        /// The root element must be "ghosting" and all seven child elements must be present;
        /// otherwise nothing is accepted. The three flags are true only for the exact lowercase
        /// text "yes".
        /// </summary>
        public bool ParsePropertyString(string propValue)
        {
            bool hasGhostingInfo = false;

            if (!string.IsNullOrEmpty(propValue))
            {
                try
                {
                    XDocument xDoc = XDocument.Parse(propValue);
                    XElement ghostingElement = xDoc.Element("ghosting");
                    if (ghostingElement != null)
                    {
                        XElement query = ghostingElement.Element("query");
                        XElement domain = ghostingElement.Element("domain");
                        XElement vertical = ghostingElement.Element("vertical");
                        XElement gleam = ghostingElement.Element("gleam");
                        XElement cashback = ghostingElement.Element("cashback");
                        XElement page = ghostingElement.Element("page");
                        XElement slide = ghostingElement.Element("slide");

                        if (query != null && domain != null && vertical != null && gleam != null && cashback != null && page != null && slide != null)
                        {
                            this.queryKeywords = query.Value;
                            this.domain = domain.Value;
                            this.vertical = vertical.Value;
                            this.needToGleam = gleam.Value == "yes";
                            this.checkCashback = cashback.Value == "yes";
                            // A page value that is not a whole number throws here, after the
                            // earlier fields are already set; the catch then leaves the result
                            // false, so the reset below clears those fields as well.
                            this.first = int.Parse(page.Value, CultureInfo.InvariantCulture);
                            this.expandSearchApp = slide.Value == "yes";

                            hasGhostingInfo = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Handles empty input, bad XML, missing elements and parse errors, so no values from
            // an earlier call or a half-finished parse remain.
            if (!hasGhostingInfo)
            {
                this.queryKeywords = string.Empty;
                this.domain = string.Empty;
                this.vertical = string.Empty;
                this.needToGleam = false;
                this.checkCashback = false;
                this.first = 0;
                this.expandSearchApp = false;
            }

            return hasGhostingInfo;
        }
    }
}
