/*
 * Exposes the daily ticket panel's minimum, maximum and earned text as properties. DailyMin and
 * DailyMax write straight through to the progress bar's bounds and mirror each value as
 * current-culture text in the labels beside the bar. For example, 1.5 shows as "1,5" in a
 * comma-decimal culture. Tickets stores its string and displays it unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Globalization;

namespace Microsoft.Msn.Msntb.Rewards
{
    public partial class RewardsDailyTickets : UserControl
    {
        private string ticketsEarned;

        public RewardsDailyTickets()
        {
            InitializeComponent();
        }

        public double DailyMin
        {
            get
            {
                // There is no backing field. The bar itself holds the value.
                return this.TicketsProgressBar.Minimum;
            }
            set
            {
                this.TicketsProgressBar.Minimum = value;
                this.DailyTicketsMin.Text = value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        public double DailyMax
        {
            get
            {
                return this.TicketsProgressBar.Maximum;
            }
            set
            {
                this.TicketsProgressBar.Maximum = value;
                this.DailyTicketsMax.Text = value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        public string Tickets
        {
            get
            {
                return this.ticketsEarned;
            }
            set
            {
                this.ticketsEarned = value;
                this.DailyTicketsEarned.Text = this.ticketsEarned;
            }
        }
    }
}
