using System.Xml.Linq;

namespace Microsoft.Msn.Toolbar.Search.Config
{
    /// <summary>
    /// The daily usage ping: &lt;SeaPortLoggingSettings dailyReportInterval="ms" toolbarStatusLinkId=".."
    /// defaultEventId=".."/&gt;. Attributes that are absent keep the value of the layer before.
    /// </summary>
    internal class SeaPortLoggingSettingsConfig
    {
        internal long DailyReportInterval { get; private set; }

        internal int ToolbarStatusLinkId { get; private set; }

        internal int DefaultEventId { get; private set; }

        internal void Update(XElement element)
        {
            if (element != null)
            {
                this.DailyReportInterval = (long?)element.Attribute("dailyReportInterval") ?? this.DailyReportInterval;
                this.ToolbarStatusLinkId = (int?)element.Attribute("toolbarStatusLinkId") ?? this.ToolbarStatusLinkId;
                this.DefaultEventId = (int?)element.Attribute("defaultEventId") ?? this.DefaultEventId;
            }
        }
    }
}
