namespace Microsoft.Msn.Msntb.ObsidianCommon
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// The component's localized strings: the &lt;String Id="key"&gt;text&lt;/String&gt; elements of
    /// Settings/AppStrings.xml in the resources.
    /// </summary>
    public class AppStrings
    {
        private const string AppStringsFileName = "Settings/AppStrings.xml";

        private static readonly AppStrings instance = new AppStrings();

        private Dictionary<string, string> strings = new Dictionary<string, string>();

        private AppStrings()
        {
        }

        public static AppStrings Instance
        {
            get { return instance; }
        }

        public void Initialize(ResourceMgr resourceMgr)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            string text = resourceMgr.GetTextFile(AppStringsFileName);
            if (!string.IsNullOrEmpty(text))
            {
                foreach (XElement element in XDocument.Parse(text).Root.Elements("String"))
                {
                    table[(string)element.Attribute("Id")] = element.Value;
                }
            }

            this.strings = table;
        }

        /// <summary>
        /// The string of that key; the key itself when the file has none, so a missing string
        /// shows rather than failing.
        /// </summary>
        public string GetString(string id)
        {
            string value;
            return this.strings.TryGetValue(id, out value) ? value : id;
        }
    }
}
