/*
 * Where a trade falls relative to bid and ask; Unknown is zero.
 */
namespace EVDELIX.Common.Data
{
    internal enum TickPlacement
    {
        Unknown = 0,
        BelowBid,
        AtBid,
        BetweenBidAsk,
        AtAsk,
        AboveAsk,
    }
}
