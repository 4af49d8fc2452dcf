/*
 * Event data for a gap close, with the gap's direction and full-closure flag captured once when
 * the args are built.
 */
using System;
using EVDELIX.Common;
using EVDELIX.Indicator.PriceAction.Classes;

namespace EVDELIX.Indicator.PriceAction.Events
{
    internal class GapCloseEventArgs : TimeStampedEventArgs
    {
        public Gap Source { get; private set; }
        public Direction Type { get; private set; }
        public Boolean Complete { get; private set; }

        /// <summary>
        /// Reads gap at once, so a null gap throws here.
        /// </summary>
        public GapCloseEventArgs(Gap gap)
        {
            Source = gap;
            Type = gap.Type;
            Complete = gap.CompletelyClosed;
        }
    }
}
