namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Globalization;
    using System.Text;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// The component's usage log: entries are collected as "|key value" in a stream and sent to
    /// the SeaPort logger on a flush, after a preamble of toolbar version, locale and partner.
    /// </summary>
    public class Logging
    {
        private const int DefaultEventId = 1;

        private static Logging current;

        private StringBuilder stream = new StringBuilder();
        private SeaPortLogger logger = new SeaPortLogger();
        private string preamble;

        private Logging()
        {
        }

        public static Logging Current
        {
            get
            {
                if (current == null)
                {
                    current = new Logging();
                }

                return current;
            }
        }

        /// <summary>
        /// Drops the logger; the next Current starts a new one.
        /// </summary>
        public static void Dispose()
        {
            if (current != null)
            {
                current.logger.Dispose();
                current = null;
            }
        }

        public static void ReportEngagementLevel(string featureCode, EngagementLevel level)
        {
            SeaPortLogger.ReportFeatureEngagementLevel(featureCode, level);
        }

        public void SeaportAppend(string key, string value, ResourceMgr resourceMgr, Version version)
        {
            this.SetPreamble(resourceMgr, version);
            this.stream.Append('|').Append(key).Append(value);
        }

        public void AddButtonClick(string buttonCode, int position, bool signedIn, ResourceMgr resourceMgr, Version version)
        {
            this.SeaportAppend("bt", buttonCode, resourceMgr, version);
            this.SeaportAppend("bp", position.ToString(CultureInfo.InvariantCulture), resourceMgr, version);
            this.SeaportAppend("si", signedIn ? "1" : "0", resourceMgr, version);
        }

        public void LogEvent(string eventName, string value, ResourceMgr resourceMgr, Version version)
        {
            this.SeaportAppend(eventName, value, resourceMgr, version);
        }

        public void AddElementClick(string element)
        {
            this.stream.Append("|ec").Append(element);
        }

        /// <summary>
        /// Sends one usage record at once: feature, action, label and value, with the culture.
        /// </summary>
        public void UsageLogger_Log(string type, string feature, string action, string label, string culture, Version version, string value)
        {
            this.SetPreamble(null, version);
            string record = string.Format(CultureInfo.InvariantCulture, "|ut{0}|uf{1}|ua{2}|ul{3}|uc{4}|uv{5}", type, feature, action, label, culture, value);
            this.logger.Log(DefaultEventId, this.preamble + record);
        }

        public void SeaportFlush()
        {
            this.SeaportFlush(DefaultEventId);
        }

        public void SeaportFlush(int eventId)
        {
            if (this.stream.Length > 0)
            {
                this.logger.Log(eventId, (this.preamble ?? string.Empty) + this.stream.ToString());
                this.stream.Length = 0;
            }
        }

        private void SetPreamble(ResourceMgr resourceMgr, Version version)
        {
            if (this.preamble == null && version != null)
            {
                string locale = resourceMgr != null ? resourceMgr.CurrentCulture.Name : CultureInfo.CurrentCulture.Name;
                this.preamble = string.Format(CultureInfo.InvariantCulture, "av{0}|tm{1}|is{2}|apobs", Utilities.GetToolbarVersionForSeaport(version), locale, SystemInformation.PartnerCode);
            }
        }
    }
}
