/*
 * Shows one rewards promotion built from a MessageGroup XML element. Init records the
 * communication id, wraps each Message child, then sets ActiveMessageID, and that setter picks the
 * matching message and rebuilds the UI through InitControls. InitControls clears everything, then
 * splits the LeftTextBlock runs into title and description flow lists at the first LineBreak. It
 * also puts the first RightTextBlock run into the result text and the Button element into the
 * action button, then sets visibility and the automation name. Becoming shown, button clicks and
 * link clicks all report through Interact, which puts the communication id in front of the element
 * id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.Rewards.Promotion;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Msntb.Rewards
{
    /// <summary>
    /// Win UI class for a single rewards promotion item.
    /// </summary>
    public partial class RewardsPromotionItem : UserControl
    {
        /// <summary>
        /// Automation id given to runs placed in the title, before the first LineBreak.
        /// </summary>
        private string titleAutomationId = "OfferTitle";
        /// <summary>
        /// Automation id given to runs placed in the description, after the first LineBreak.
        /// </summary>
        private string descriptionAutomationId = "OfferDescription";
        private bool showed;
        /// <summary>
        /// Goes in front of every interaction id. If the attribute is missing it stays null and the
        /// id starts with ":".
        /// </summary>
        private string communicationID;
        private string activeMessageID;
        /// <summary>
        /// Besides choosing what is shown, this also decides how TryGetElement and TryGetElements
        /// match child names.
        /// </summary>
        private RewardsPromotionMessage activeMessage;
        /// <summary>
        /// While false, parsed runs go to the title list. Once true, they go to the description
        /// list. InitControls resets it to the SimpleView value.
        /// </summary>
        private bool firstLineBreak;

        private List<RewardsPromotionMessage> messages = new List<RewardsPromotionMessage>();

        /// <summary>
        /// Title flow items, assigned to Title.ContentItems.
        /// </summary>
        private List<IFlowItem> flowItemList = new List<IFlowItem>();
        /// <summary>
        /// Description flow items, including line breaks after the first one.
        /// </summary>
        private List<IFlowItem> descriptionList = new List<IFlowItem>();

        /// <summary>
        /// Constructor for a single promotion item.
        /// </summary>
        public RewardsPromotionItem()
        {
            this.InitializeComponent();
            // SimpleView must be set before Init or ActiveMessageID for it to affect layout,
            // because InitControls reads it when it runs.
            this.SimpleView = false;
            // Button clicks carry the button's Tag as the interaction id. See PromotionClicked.
            this.BtnAction.Click += new RoutedEventHandler(this.PromotionClicked);
        }

        /// <summary>
        /// Gets or sets a value indicating whether mark for show simple feature control,
        /// layout overriden here, not from a template
        /// </summary>
        public bool SimpleView { get; set; }

        /// <summary>
        /// Gets the communicaion ID
        /// </summary>
        public string CommunicationID
        {
            get { return this.communicationID; }
        }

        /// <summary>
        /// Gets or sets the active message ID
        /// </summary>
        public string ActiveMessageID
        {
            get
            {
                return this.activeMessageID;
            }

            set
            {
                this.activeMessageID = value;
                // Reset first, so an id that matches no message leaves no active message and shows
                // no message content.
                this.activeMessage = null;

                foreach (RewardsPromotionMessage msg in this.Messages)
                {
                    // The first message with this id wins. The match ignores case, since the
                    // message stores its MessageID lower-cased.
                    if (string.Equals(this.activeMessageID, msg.MessageID, StringComparison.OrdinalIgnoreCase) && this.activeMessage == null)
                    {
                        this.activeMessage = msg;
                    }
                }

                // Runs on every set, even if the id has not changed, so setting it again rebuilds
                // the controls.
                this.InitControls();
            }
        }

        /// <summary>
        /// Gets the Active message
        /// </summary>
        public RewardsPromotionMessage ActiveMessage
        {
            get { return this.activeMessage; }
        }

        /// <summary>
        /// Gets the message list
        /// </summary>
        public List<RewardsPromotionMessage> Messages
        {
            get { return this.messages; }
        }

        /// <summary>
        /// Flag to know if the user has seen this item.
        /// If the value changes and gets to true it will automatically fire a FlyoutShown interaction.
        /// </summary>
        public bool Showed
        {
            get
            {
                return this.showed;
            }

            set
            {
                // Reports only on a change, so setting true twice reports once, while false and
                // then true reports again.
                if (this.showed != value)
                {
                    this.showed = value;

                    if (this.showed)
                    {
                        this.Interact("FlyoutShown");
                    }
                }
            }
        }

        /// <summary>
        /// Fires an Rewards interaction with the corresponding communication id
        /// </summary>
        /// <param name="elementId">Element that is being interacted with on the client side</param>
        public void Interact(string elementId)
        {
            // The interaction id is "communicationID:elementId". For example, a button tagged
            // "claim" in group "c1" gives "c1:claim".
            ToolbarEvents.Instance.FireRewardsInteraction(this.communicationID + ":" + elementId);
        }

        /// <summary>
        /// Load from Xml
        /// </summary>
        /// <param name="messageGroupElement">promotion xml element</param>
        internal void Init(XElement messageGroupElement)
        {
            // A null element leaves the item unchanged.
            if (messageGroupElement != null)
            {
                XAttribute xAttribute = messageGroupElement.Attribute("communicationID");

                if (xAttribute != null)
                {
                    this.communicationID = (string)xAttribute;
                }

                // Cleared so a repeated Init replaces the messages rather than adding to them.
                if (this.messages.Count > 0)
                {
                    this.messages.Clear();
                }

                // On the first Init no message is active, so the Message namespace is found from
                // the children themselves.
                var messageEles = this.TryGetElements(messageGroupElement, "Message");
                if (messageEles != null)
                {
                    RewardsPromotionMessage rpMessage;
                    foreach (XElement messageEle in messageEles)
                    {
                        // Each message reads and lower-cases its own attributes.
                        rpMessage = new RewardsPromotionMessage(messageEle);
                        this.messages.Add(rpMessage);
                    }
                }

                // Without this attribute ActiveMessageID is never set and InitControls does not
                // run, so the controls keep their earlier state.
                xAttribute = messageGroupElement.Attribute("activeMessageID");
                if (xAttribute != null)
                {
                    this.ActiveMessageID = (string)xAttribute;
                }
            }
        }

        /// <summary>
        /// Gets font weight from string definition
        /// </summary>
        /// <param name="fontWeightString">FontWeight</param>
        /// <returns>FontWeight enumeration</returns>
        private static FontWeight GetFontWeight(string fontWeightString)
        {
            // The table is rebuilt on each call. The lookup ignores case, so lower-cased input
            // such as "semibold" still maps to SemiBold.
            Dictionary<string, FontWeight> fontWeightMapping = new Dictionary<string, FontWeight>();
            fontWeightMapping.Add("Thin", FontWeights.Thin);
            fontWeightMapping.Add("ExtraLight", FontWeights.ExtraLight);
            fontWeightMapping.Add("Light", FontWeights.Light);
            fontWeightMapping.Add("Normal", FontWeights.Normal);
            fontWeightMapping.Add("Medium", FontWeights.Medium);
            fontWeightMapping.Add("SemiBold", FontWeights.SemiBold);
            fontWeightMapping.Add("Bold", FontWeights.Bold);
            fontWeightMapping.Add("ExtraBold", FontWeights.ExtraBold);
            fontWeightMapping.Add("Black", FontWeights.Black);
            fontWeightMapping.Add("ExtraBlack", FontWeights.ExtraBlack);

            foreach (string key in fontWeightMapping.Keys)
            {
                if (String.Equals(key, fontWeightString, StringComparison.OrdinalIgnoreCase))
                {
                    return fontWeightMapping[key];
                }
            }

            // Unknown or null names fall back to Normal.
            return FontWeights.Normal;
        }

        /// <summary>
        /// Gets font style from string definition
        /// </summary>
        /// <param name="fontStyleString">FontStyle</param>
        /// <returns>FontStyle enumeration</returns>
        private static FontStyle GetFontStyle(string fontStyleString)
        {
            // Only Italic and Normal are known. Anything else, such as "oblique", gives Normal.
            Dictionary<string, FontStyle> fontWeightMapping = new Dictionary<string, FontStyle>();
            fontWeightMapping.Add("Italic", FontStyles.Italic);
            fontWeightMapping.Add("Normal", FontStyles.Normal);

            foreach (string key in fontWeightMapping.Keys)
            {
                if (String.Equals(key, fontStyleString, StringComparison.OrdinalIgnoreCase))
                {
                    return fontWeightMapping[key];
                }
            }

            return FontStyles.Normal;
        }

        /// <summary>
        /// Gets text decoration collection from string definition
        /// </summary>
        /// <param name="textDecorationsString">TextDecorationsColection</param>
        /// <returns>TextDecorationsColection enumeration</returns>
        private static TextDecorationCollection GetTextDecorationCollection(string textDecorationsString)
        {
            // Only "underline", in any case, is recognized. Anything else returns null, which
            // leaves the text with no decorations.
            if (!string.IsNullOrEmpty(textDecorationsString))
            {
                if (string.Equals(textDecorationsString, "Underline", StringComparison.OrdinalIgnoreCase))
                {
                    return TextDecorations.Underline;
                }
            }

            return null;
        }

        /// <summary>
        /// Inits old and new style layouts
        /// </summary>
        private void InitControls()
        {
            // The old content is cleared before the lists are reused below.
            if (this.Title.ContentItems != null)
            {
                this.Title.ContentItems = null;
            }

            if (this.Description.ContentItems != null)
            {
                this.Description.ContentItems = null;
            }

            this.flowItemList.Clear();
            this.descriptionList.Clear();

            // Button content is reset to null so ParseButtonElement can decide visibility from
            // whether it was set again.
            this.BtnAction.Content = null;
            this.txtResult.Text = string.Empty;
            // Enabled again because a click on the button disables it.
            this.BtnAction.IsEnabled = true;
            // In simple view this starts as true, so every run goes to the description and every
            // LineBreak is added as a line break.
            this.firstLineBreak = this.SimpleView;

            if (this.ActiveMessage != null)
            {
                if (this.ActiveMessage.MessageElement != null)
                {
                    // These three set the button and result visibilities that the ResultGrid check
                    // below depends on.
                    this.ParseTextBlockElement();
                    this.ParseRightTextBlockElement();
                    this.ParseButtonElement();
                }
            }

            // The result area shows when either the button or the result text is visible.
            if (this.BtnAction.Visibility == Visibility.Visible || this.txtResult.Visibility == Visibility.Visible)
            {
                this.ResultGrid.Visibility = Visibility.Visible;
            }
            else
            {
                this.ResultGrid.Visibility = Visibility.Collapsed;
            }

            // Title always gets the list, even an empty one. Description is only assigned when it
            // has items and otherwise stays null from the reset above.
            this.Title.ContentItems = this.flowItemList;
            if (this.descriptionList.Count > 0)
            {
                this.Description.ContentItems = this.descriptionList;
            }

            // AUTOMATION STUFF
            ObsidianHelper.SetAutomationId(this.vertAcord, string.Empty);

            // Items with null or empty text add "." instead. Title items "Earn" and "" give
            // "Earn.", and a description item "Now" then makes "Earn..Now".
            string automationName = string.Empty;
            foreach (IFlowItem item in this.flowItemList)
            {
                automationName += string.IsNullOrEmpty(item.Text) ? "." : item.Text;
            }

            if (this.descriptionList.Count > 0)
            {
                if (!string.IsNullOrEmpty(automationName))
                {
                    automationName += ".";
                }

                foreach (IFlowItem item in this.descriptionList)
                {
                    automationName += string.IsNullOrEmpty(item.Text) ? "." : item.Text;
                }
            }

            // The joined text becomes the accessible name of the container.
            AutomationProperties.SetName(this.vertAcord, automationName);
        }

        private void ParseButtonElement()
        {
            // Only the first Button child of the active message is read.
            XElement btnElement = this.TryGetElement(this.ActiveMessage.MessageElement, "Button");

            if (btnElement != null)
            {
                // "content" takes priority, and "text" is used only when "content" is missing.
                XAttribute xAttribute = btnElement.Attribute("content");
                if (xAttribute != null)
                {
                    this.BtnAction.Content = (string)xAttribute;
                }
                else
                {
                    xAttribute = btnElement.Attribute("text");
                    if (xAttribute != null)
                    {
                        this.BtnAction.Content = (string)xAttribute;
                    }
                }

                xAttribute = btnElement.Attribute("id");
                if (xAttribute != null)
                {
                    // The id becomes the interaction id that PromotionClicked reports.
                    this.BtnAction.Tag = (string)xAttribute;
                }
            }

            // Hidden when neither attribute gave content.
            this.BtnAction.Visibility = (this.BtnAction.Content != null) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ParseTextBlockElement()
        {
            XElement textBlockElement = this.TryGetElement(this.ActiveMessage.MessageElement, "LeftTextBlock");

            if (textBlockElement != null)
            {
                // Children are handled in document order, so the position of the first LineBreak
                // decides what goes in the title.
                foreach (XElement eleChild in textBlockElement.Elements())
                {
                    this.ParseRunElement(eleChild);
                }
            }
        }

        private void ParseRightTextBlockElement()
        {
            XElement rightTextBlockElement = this.TryGetElement(this.ActiveMessage.MessageElement, "RightTextBlock");

            if (rightTextBlockElement != null)
            {
                // Only the first Run's text is shown in the result.
                XElement eleChild = this.TryGetElement(rightTextBlockElement, "Run");
                if (eleChild != null)
                {
                    XAttribute xAttribute = eleChild.Attribute("text");
                    if (xAttribute != null)
                    {
                        this.txtResult.Text = (string)xAttribute;
                    }
                }
            }

            // Visible only when that text is non-empty.
            this.txtResult.Visibility = !string.IsNullOrEmpty(this.txtResult.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ParseRunElement(XElement runElement)
        {
            if (runElement == null)
            {
                return;
            }

            // Matched by local name, so any namespace works. The first LineBreak only switches
            // output to the description. Later ones add a FlowLineBreak.
            if (runElement.Name.LocalName == "LineBreak")
            {
                if (!this.firstLineBreak)
                {
                    this.firstLineBreak = true;
                }
                else
                {
                    this.descriptionList.Add(new FlowLineBreak());
                }

                return;
            }

            // Elements other than Run and LineBreak are skipped.
            if (runElement.Name.LocalName != "Run")
            {
                return;
            }

            FlowText textRun = null;
            FlowLink linkRun = null;

            // The as-cast gives null if the resource is missing or is not a FontFamily.
            FontFamily fontFamily = App.Resources["GlobalApplicationFont"] as FontFamily;

            // A uri attribute turns the run into a link, and otherwise it is plain text.
            XAttribute xAttribute = runElement.Attribute("uri");
            if (xAttribute != null)
            {
                linkRun = new FlowLink();

                linkRun.AutomationId = !this.firstLineBreak ? this.titleAutomationId : this.descriptionAutomationId;

                // new Uri throws on an invalid or relative string. The exception leaves Init and
                // is caught per group by RewardsPromotionsContent.
                linkRun.NavigationUri = new Uri((string)xAttribute);
                // Link clicks report an empty element id, so the id is "communicationID:".
                linkRun.DisplayLink.Click += new RoutedEventHandler(this.PromotionClicked);

                linkRun.DisplayLink.FontFamily = fontFamily;
                linkRun.LinkBehaviour = 2048;
            }
            else
            {
                textRun = new FlowText();
                textRun.AutomationId = !this.firstLineBreak ? this.titleAutomationId : this.descriptionAutomationId;
                textRun.DisplayText.FontFamily = fontFamily;
            }

            // Set values
            xAttribute = runElement.Attribute("text");
            if (xAttribute != null)
            {
                if (textRun != null)
                {
                    textRun.Text = (string)xAttribute;
                }

                if (linkRun != null)
                {
                    linkRun.Text = (string)xAttribute;
                }
            }

            xAttribute = runElement.Attribute("fontSize");
            if (xAttribute != null)
            {
                // The explicit XAttribute-to-double conversion reads invariant number format and
                // throws on text it cannot parse.
                double size = (double)xAttribute;

                if (textRun != null)
                {
                    textRun.DisplayText.FontSize = size;

                    SolidColorBrush brush = null;
                    // Simple view always uses the on-dark brush. Otherwise sizes below 13 get the
                    // half-strength foreground, so 12 gives half and 13 gives full.
                    if (this.SimpleView)
                    {
                        brush = App.Resources["THEMEColorForegroundOnDark"] as SolidColorBrush;
                    }
                    else
                    {
                        string key = size < 13 ? "THEMEColorForegroundHalf" : "THEMEColorForeground";
                        brush = App.Resources[key] as SolidColorBrush;
                    }

                    if (brush != null)
                    {
                        textRun.DisplayText.Foreground = brush;
                    }
                }

                // Links get the size but keep their own colour.
                if (linkRun != null)
                {
                    linkRun.DisplayLink.FontSize = size;
                }
            }

            xAttribute = runElement.Attribute("fontWeight");
            if (xAttribute != null)
            {
                // Lower-cased here, but GetFontWeight ignores case, so any casing resolves the
                // same way.
                FontWeight fw = GetFontWeight(((string)xAttribute).ToLower(CultureInfo.CurrentCulture));

                if (textRun != null)
                {
                    textRun.DisplayText.FontWeight = fw;
                }

                if (linkRun != null)
                {
                    linkRun.DisplayLink.FontWeight = fw;
                }
            }

            xAttribute = runElement.Attribute("fontStyle");
            if (xAttribute != null)
            {
                FontStyle fs = GetFontStyle(((string)xAttribute).ToLower(CultureInfo.CurrentCulture));

                if (textRun != null)
                {
                    textRun.DisplayText.FontStyle = fs;
                }

                if (linkRun != null)
                {
                    linkRun.DisplayLink.FontStyle = fs;
                }
            }

            xAttribute = runElement.Attribute("textDecorations");
            if (xAttribute != null)
            {
                // Only plain text runs take decorations. Links ignore this attribute.
                TextDecorationCollection tdc = GetTextDecorationCollection(((string)xAttribute).ToLower(CultureInfo.CurrentCulture));
                if (textRun != null)
                {
                    textRun.DisplayText.TextDecorations = tdc;
                }
            }

            // Each run goes to the title until the first LineBreak has been seen, and to the
            // description after that.
            if (textRun != null)
            {
                if (!this.firstLineBreak)
                {
                    this.flowItemList.Add(textRun);
                }
                else
                {
                    this.descriptionList.Add(textRun);
                }
            }

            if (linkRun != null)
            {
                if (!this.firstLineBreak)
                {
                    this.flowItemList.Add(linkRun);
                }
                else
                {
                    this.descriptionList.Add(linkRun);
                }
            }
        }

        /// <summary>
        /// With an active message, the name is qualified by that message's namespace and only the
        /// first direct child with that name is returned. Otherwise the first child with a matching
        /// local name is returned, in any namespace.
        /// </summary>
        private XElement TryGetElement(XElement parent, string nodeName)
        {
            if (parent == null)
            {
                return null;
            }

            // MessageNameSpace is null only when there is no message element, so for an element
            // with no namespace this looks up the plain name.
            if (this.activeMessage != null)
            {
                if (this.activeMessage.MessageNameSpace != null)
                {
                    return parent.Element(this.activeMessage.MessageNameSpace + nodeName);
                }

                return parent.Element(nodeName);
            }

            foreach (XElement elem in parent.Elements())
            {
                if (elem.Name.LocalName == nodeName)
                {
                    return elem;
                }
            }

            return null;
        }

        /// <summary>
        /// With no active message, the first child whose local name matches decides the namespace,
        /// and every sibling with that name in that namespace is returned. Same-named siblings in
        /// other namespaces are skipped. If nothing matches, the unqualified lookup gives an empty
        /// sequence.
        /// </summary>
        private IEnumerable<XElement> TryGetElements(XElement parent, string nodeName)
        {
            if (parent == null)
            {
                return null;
            }

            if (this.activeMessage != null)
            {
                if (this.activeMessage.MessageNameSpace != null)
                {
                    return parent.Elements(this.activeMessage.MessageNameSpace + nodeName);
                }

                return parent.Elements(nodeName);
            }

            foreach (XElement elem in parent.Elements())
            {
                if (elem.Name.LocalName == nodeName && elem.Name.Namespace != null)
                {
                    return parent.Elements(elem.Name.Namespace + nodeName);
                }
            }

            return parent.Elements(nodeName);
        }

        /// <summary>
        /// Button clicks report the button's Tag as the element id and disable the button until
        /// InitControls runs again. Link clicks report an empty element id.
        /// </summary>
        private void PromotionClicked(object sender, RoutedEventArgs e)
        {
            string interactionID = string.Empty;

            if (sender == this.BtnAction)
            {
                if (this.BtnAction.Tag != null)
                {
                    interactionID = this.BtnAction.Tag.ToString();
                }

                this.Interact(interactionID);
                this.BtnAction.IsEnabled = false;
            }
            else
            {
                this.Interact(interactionID);
            }
        }
    }
}
