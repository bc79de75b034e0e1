using System.Xml.Linq;

namespace Microsoft.Msn.Toolbar.Search.Config
{
    /// <summary>
    /// The daily Atlas ping: &lt;AtlasPingSettings enable=".." dailyReportInterval="ms" url=".."/&gt;.
    /// Attributes that are absent keep the value of the layer before.
    /// </summary>
    internal class AtlasPingSettingsConfig
    {
        internal bool IsEnabled { get; private set; }

        internal long DailyReportInterval { get; private set; }

        internal string AtlasPingUrl { get; private set; }

        internal void Update(XElement element)
        {
            if (element != null)
            {
                this.IsEnabled = (bool?)element.Attribute("enable") ?? this.IsEnabled;
                this.DailyReportInterval = (long?)element.Attribute("dailyReportInterval") ?? this.DailyReportInterval;
                this.AtlasPingUrl = (string)element.Attribute("url") ?? this.AtlasPingUrl;
            }
        }
    }
}
