namespace Microsoft.Msn.Msntb.ObsidianCommon.WindowsLive
{
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// One message of the inbox.
    /// </summary>
    internal class WLMailMessage
    {
        internal string Sender { get; set; }

        internal string Date { get; set; }

        internal string Subject { get; set; }

        internal bool IsNew { get; set; }

        internal bool IsHighPriority { get; set; }

        internal bool HasAttachment { get; set; }
    }

    /// <summary>
    /// The signed-in user's inbox as the Windows Live mail object reports it.
    /// </summary>
    internal class WLMailContent
    {
        internal WLMailContent()
        {
            this.Messages = new List<WLMailMessage>();
        }

        internal List<WLMailMessage> Messages { get; private set; }

        internal int UnreadEmails { get; set; }
    }

    /// <summary>
    /// Reads the inbox headers of the Windows Live mail object:
    /// &lt;Mail&gt;&lt;Message From Date Subject New Priority Attachment/&gt;...&lt;/Mail&gt;.
    /// </summary>
    internal class WLMailHelper
    {
        private static readonly WLMailHelper instance = new WLMailHelper();

        private WLMailHelper()
        {
        }

        internal static WLMailHelper Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The inbox, or null when there is no mail data.
        /// </summary>
        internal WLMailContent GetWLMailContent()
        {
            string headers = App.CurrentInstance.HotmailData.GetMailHeader();
            if (string.IsNullOrEmpty(headers))
            {
                return null;
            }

            XDocument doc;
            try
            {
                doc = XDocument.Parse(headers);
            }
            catch (XmlException)
            {
                return null;
            }

            WLMailContent content = new WLMailContent();
            foreach (XElement message in doc.Root.Elements("Message"))
            {
                WLMailMessage mail = new WLMailMessage
                {
                    Sender = (string)message.Attribute("From"),
                    Date = (string)message.Attribute("Date"),
                    Subject = (string)message.Attribute("Subject"),
                    IsNew = (bool?)message.Attribute("New") ?? false,
                    IsHighPriority = (bool?)message.Attribute("Priority") ?? false,
                    HasAttachment = (bool?)message.Attribute("Attachment") ?? false
                };
                content.Messages.Add(mail);
                if (mail.IsNew)
                {
                    content.UnreadEmails++;
                }
            }

            return content;
        }
    }
}
