using System;
using System.Globalization;
using System.Xml.Linq;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Msntb.Rewards.Promotion
{
    /// <summary>
    /// Base class all message types should use.
    /// </summary>
    public class RewardsPromotionMessage
    {
        private string state;
        private string templateID;
        private string layout;
        private string messageID;
        private System.Xml.Linq.XElement msgElement;

        /// <summary>
        /// Constructor for RewardsPromotionMessage message
        /// </summary>
        /// <param name="messageElement">Xml element for the message</param>
        internal RewardsPromotionMessage(XElement messageElement)
        {
            // A null element leaves every field and MessageNameSpace null.
            if (messageElement != null)
            {
                this.msgElement = messageElement;
                XAttribute xAttribute = messageElement.Attribute("state");
                if (xAttribute != null)
                {
                    // All attribute values are lower-cased with the invariant culture, so anything
                    // compared against them must be lower-case too. For example, messageID "Msg1"
                    // is stored as "msg1".
                    this.state = ((string)xAttribute).ToLower(CultureInfo.InvariantCulture);
                }

                xAttribute = messageElement.Attribute("templateID");
                if (xAttribute != null)
                {
                    this.templateID = ((string)xAttribute).ToLower(CultureInfo.InvariantCulture);
                }

                xAttribute = messageElement.Attribute("layout");
                if (xAttribute != null)
                {
                    this.layout = ((string)xAttribute).ToLower(CultureInfo.InvariantCulture);
                }

                xAttribute = messageElement.Attribute("messageID");
                if (xAttribute != null)
                {
                    this.messageID = ((string)xAttribute).ToLower(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Gets the state for the message.
        /// </summary>
        public string State
        {
            get { return this.state; }
        }

        /// <summary>
        /// Gets the template ID for the message.
        /// </summary>
        public string TemplateID
        {
            get { return this.templateID; }
        }

        /// <summary>
        /// Gets the layout for the message.
        /// </summary>
        public string Layout
        {
            get { return this.layout; }
        }

        /// <summary>
        /// Gets the ID for the message.
        /// </summary>
        public string MessageID
        {
            get { return this.messageID; }
        }

        /// <summary>
        /// Gets the element for the message.
        /// </summary>
        public System.Xml.Linq.XElement MessageElement
        {
            get { return this.msgElement; }
        }

        /// <summary>
        /// Gets the Namespace for xml configuration file
        /// </summary>
        public XNamespace MessageNameSpace
        {
            get
            {
                // A message without a namespace returns XNamespace.None, not null. Callers then
                // combine None with a name, which gives the plain name.
                if (this.msgElement == null || this.msgElement.Name == null)
                {
                    return null;
                }

                return this.msgElement.Name.Namespace;
            }
        }
    }
}
