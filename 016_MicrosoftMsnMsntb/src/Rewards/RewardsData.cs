/*
 * Plain holder for rewards flags and daily and total ticket counts, with settable properties and
 * no logic.
 */
namespace Microsoft.Msn.Msntb.Rewards
{
    internal class RewardsData
    {
        internal bool Activated { get; set; }

        internal bool HasPromotion { get; set; }

        internal int TicketsMinDaily { get; set; }

        internal int TicketsMaxDaily { get; set; }

        internal int TicketsEarnedDaily { get; set; }

        internal int TicketsTotal { get; set; }
    }
}
