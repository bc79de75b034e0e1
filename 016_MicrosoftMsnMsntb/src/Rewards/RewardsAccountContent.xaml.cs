/*
 * Fills the account section of the rewards flyout from an XML account-info string.
 * ApplyAccountInfo reads an AccountData root whose DailyTickets, ProgressBar and TotalTickets
 * children are each optional. It copies their hid, txt, min, max and val attributes into the
 * RewardsDailyTickets child control and into the total-tickets text. A missing element or
 * attribute leaves the matching control as it was, and malformed XML is traced and skipped. Static
 * labels come from localized strings at construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Globalization;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.BRManagedExtension;
using Microsoft.Msn.Msntb.ObsidianCommon;

using System.Xml.Linq;

namespace Microsoft.Msn.Msntb.Rewards
{
    public partial class RewardsAccountContent : UserControl
    {
        /// <summary>
        /// The raw total as given in the XML, without the label prefix that the displayed text
        /// carries.
        /// </summary>
        private string ticketsTotal;

        public RewardsAccountContent()
        {
            InitializeComponent();
            this.InitControls();
        }

        public string TicketsTotal
        {
            get
            {
                return this.ticketsTotal;
            }
            set
            {
                this.ticketsTotal = value;
                // The label and value are joined directly, so any spacing must come from the
                // localized string itself.
                this.TotalTickets.Text = AppStrings.Instance.GetString("TotalTickets") + this.ticketsTotal;
            }
        }

        internal void ApplyAccountInfo(string xmlAccountInfo)
        {
            // Empty or null input is traced and leaves every control unchanged.
            if (string.IsNullOrEmpty(xmlAccountInfo))
            {
                Tracing.Instance.LogTrace("TraceError", "RewardsAccountContent.cs", "Account info xml can't be empty!");
                return;
            }

            try
            {
                XDocument document = XDocument.Parse(xmlAccountInfo, LoadOptions.None);
                if (document != null)
                {
                    // Element on the document returns the root only if it is named AccountData.
                    // Any other root changes nothing.
                    XElement xmlAccountContent = document.Element("AccountData");
                    if (xmlAccountContent != null)
                    {
                        // The template kind is only lowercased and traced. It doesn't affect the
                        // layout.
                        XAttribute xmlTemplateKind = xmlAccountContent.Attribute("tpl");
                        if (xmlTemplateKind != null)
                        {
                            string templateKind = ((string)xmlTemplateKind).ToLower(System.Globalization.CultureInfo.CurrentCulture);
                            Tracing.Instance.LogTrace("TraceInfo", "RewardsAccountContent.cs", "tpl: " + templateKind);
                        }

                        XElement control = xmlAccountContent.Element("DailyTickets");
                        if (control != null)
                        {
                            XAttribute hidden = control.Attribute("hid");
                            if (hidden != null)
                            {
                                // Only a hid of exactly "0" shows the element. Any other value,
                                // such as "1", collapses it. Here the value toggles just the
                                // earned-text line inside DailyTickets.
                                this.DailyTickets.DailyTicketsEarned.Visibility = hidden.Value == "0" ? Visibility.Visible : Visibility.Collapsed;
                            }

                            string text = string.Empty;
                            hidden = control.Attribute("txt");
                            if (hidden != null)
                            {
                                text = (string)hidden;
                            }

                            // The value is shown only when txt is non-empty, as the text, two
                            // spaces and val. For example, txt "Today:" and val "5" give "Today:
                            // 5".
                            if (!string.IsNullOrEmpty(text))
                            {
                                hidden = control.Attribute("val");
                                if (hidden != null)
                                {
                                    this.DailyTickets.Tickets = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}  {1}", text, (string)hidden);
                                }
                            }
                        }

                        control = xmlAccountContent.Element("ProgressBar");
                        if (control != null)
                        {
                            XAttribute hidden = control.Attribute("hid");
                            if (hidden != null)
                            {
                                // The ProgressBar element's hid toggles the whole DailyTickets
                                // control, not just the bar.
                                this.DailyTickets.Visibility = hidden.Value == "0" ? Visibility.Visible : Visibility.Collapsed;
                            }

                            hidden = control.Attribute("min");
                            if (hidden != null)
                            {
                                // The explicit cast parses the attribute as an XML double, so "10"
                                // gives 10.0. Other text throws FormatException, which the
                                // XmlException handler below doesn't catch.
                                this.DailyTickets.DailyMin = (double)hidden;
                            }

                            hidden = control.Attribute("max");
                            if (hidden != null)
                            {
                                this.DailyTickets.DailyMax = (double)hidden;
                            }

                            hidden = control.Attribute("val");
                            if (hidden != null)
                            {
                                // Set after min and max so that the bar's range applies to the new
                                // value. For example, min 0, max 10 and val 12 show a full bar.
                                this.DailyTickets.TicketsProgressBar.Value = (double)hidden;
                            }
                        }

                        control = xmlAccountContent.Element("TotalTickets");
                        if (control != null)
                        {
                            XAttribute hidden = control.Attribute("hid");
                            if (hidden != null)
                            {
                                this.TotalTickets.Visibility = hidden.Value == "0" ? Visibility.Visible : Visibility.Collapsed;
                            }

                            hidden = control.Attribute("val");
                            if (hidden != null)
                            {
                                // Goes through the property so that the label text is rebuilt
                                // along with the stored total.
                                this.TicketsTotal = (string)hidden;
                            }
                        }
                    }
                }
            }
            catch (System.Xml.XmlException e)
            {
                // Only XML syntax errors reach this handler. Controls already updated before the
                // error keep their new values.
                Tracing.Instance.LogTrace("TraceError", "RewardsAccountContent.cs", "Fail to parse xml " + xmlAccountInfo + e.Message);
                return;
            }
        }

        private void InitControls()
        {
            this.TicketsReady.Text = AppStrings.Instance.GetString("TicketsReady");
            this.txtChooseReward.Text = AppStrings.Instance.GetString("ChooseReward");
        }
    }
}
