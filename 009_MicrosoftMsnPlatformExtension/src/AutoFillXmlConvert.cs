/*
 * Turns an auto-fill dictionary XML string into a list of text lines, one for each
 * AutoFillDictEntry element. It streams through the document with an XmlReader and formats each
 * entry's entryId and entryType attributes into one line.
 */
using System;
using System.Windows.Browser;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text;

namespace Microsoft.Msn.PlatformExtension
{
    public class AutoFillXmlConvert
    {
        #region Constant Values

        private const string InitialFormat = "\t\t\t\t";
        private const string SecondaryFormat = "\n ";

        #endregion

        /// <summary>
        /// Example: &lt;AutoFillDictEntry entryId="7" entryType="Name"/&gt; becomes
        /// "7\t\t\t\tName\n ". A missing attribute makes GetAttribute return null, and appending
        /// null adds nothing to the line.
        /// </summary>
        public static List<string> Convert(string xmlData)
        {
            List<string> result = new List<string>();

            try
            {
                // A null xmlData makes the StringReader constructor throw ArgumentNullException,
                // which the XmlException handler below does not catch.
                XmlReader reader = XmlReader.Create(new StringReader(xmlData));
                reader.MoveToContent();

                // Parse each of the nodes.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "AutoFillDictEntry")
                    {
                        StringBuilder sb = new StringBuilder();
                        string attributeId = reader.GetAttribute("entryId");
                        string attributeType = reader.GetAttribute("entryType");

                        sb.Append(attributeId).Append(InitialFormat).Append(attributeType).Append(SecondaryFormat);

                        result.Add(sb.ToString());
                    }
                }

                reader.Close();
            }

            // Don't throw anymore. Will cause the app to break
            catch (XmlException)
            {
            }

            // Malformed XML stops the parse without an error, and the entries read before the bad
            // spot are still returned, so an empty list can mean either no entries or broken
            // input.
            return result;
        }
    }
}
