/*
 * Carries a new bar's overall index, its index within the session and whether it lies inside a
 * session, as event data that can only be set through the constructor.
 */
using EVDELIX.Common;

namespace EVDELIX.Indicator.Core.Events
{
    class EngineNewBarEventArgs : TimeStampedEventArgs
    {
        public int BarIndex { get; private set; }

        public int SessionBarIndex { get; private set; }

        public bool IsInSession { get; private set; }

        public EngineNewBarEventArgs(int barIndex, int sessionBarIndex, bool isInSession)
        {
            BarIndex = barIndex;
            SessionBarIndex = sessionBarIndex;
            IsInSession = isInSession;
        }
    }
}
