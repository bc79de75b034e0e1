/*
 * Turns a promotions XML string into a stacked list of RewardsPromotionItem controls, one for each
 * MessageGroup under a MessageGroups root. Failures are traced, not thrown. A malformed document
 * ends all parsing, while a failing group only skips that group. If no items exist afterwards, the
 * scroll viewer is hidden and the "NoPromotions" text is shown instead of the description set in
 * the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Msntb.Rewards
{
    /// <summary>
    /// Control that lists the rewards promotion items.
    /// </summary>
    public partial class RewardsPromotionsContent : UserControl
    {
        /// <summary>
        /// Constructor for Promotions Content
        /// </summary>
        public RewardsPromotionsContent()
        {
            this.InitializeComponent();
            this.Initialize();
        }

        internal void InitPromotions(string xmlPromotions)
        {
            // Empty input returns early, so the no-promotions text is not shown and the
            // description stays as it was.
            if (string.IsNullOrEmpty(xmlPromotions))
            {
                Tracing.Instance.LogTrace(
                    "TraceError",
                    "RewardsPromotionsContent.xaml.cs",
                    "Promotions xml can't be empty!");

                return;
            }

            try
            {
                // Parse throws XmlException on malformed text, which the outer catch logs.
                XDocument xDoc = XDocument.Parse(xmlPromotions);

                if (xDoc != null)
                {
                    // The root must be named MessageGroups with no namespace, and only
                    // MessageGroup children with no namespace are read.
                    XElement promotionsBase = xDoc.Element("MessageGroups");
                    if (promotionsBase != null)
                    {
                        foreach (XElement msgGroup in promotionsBase.Elements("MessageGroup"))
                        {
                            // A failing group, for example one with an invalid link uri, is logged
                            // and not added, and the remaining groups still load.
                            try
                            {
                                RewardsPromotionItem promotion = new RewardsPromotionItem();
                                promotion.Init(msgGroup);
                                this.PromotionItems.Children.Add(promotion);
                            }
                            catch (Exception e)
                            {
                                Tracing.Instance.LogTrace(
                                    "TraceError", 
                                    "RewardsPromotionsContent.xaml.cs", 
                                    "Fail to create promotion " + e.Message);
                            }
                        }
                    }
                }
            }
            catch (System.Xml.XmlException e)
            {
                Tracing.Instance.LogTrace(
                    "TraceError",
                    "RewardsPromotionsContent.xaml.cs",
                    "Fail to parse xml " + xmlPromotions + e.Message);
            }

            // This counts every child in the panel, including items from earlier calls. It catches
            // a parse failure, a wrong root name and groups that all failed.
            if (this.PromotionItems.Children.Count == 0)
            {
                this.scrollViewer.Visibility = Visibility.Collapsed;
                this.PromotionsDescription.Text = AppStrings.Instance.GetString("NoPromotions");
            }
        }

        private void Initialize()
        {
            this.PromotionsDescription.Text = AppStrings.Instance.GetString("PromotionsDescription");
        }
    }
}
