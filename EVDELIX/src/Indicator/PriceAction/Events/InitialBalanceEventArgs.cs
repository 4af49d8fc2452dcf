/*
 * Event data that passes an InitialBalance to handlers as given, with no null check.
 */
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Events
{
    internal class InitialBalanceEventArgs : TimeStampedEventArgs
    {
        public InitialBalance Source { get; private set; }

        public InitialBalanceEventArgs(InitialBalance source) { Source = source; }
    }
}
