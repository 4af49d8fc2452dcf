/*
 * Describes one trading session as a start and end time plus the first and last bar indexes seen
 * inside it. Callers record bars by calling UpdateStartBar and then UpdateEndBar as bars arrive,
 * and the bar range feeds BarsCount and the membership tests. Daily sessions compare calendar
 * dates inclusively, while intraday ones honour per-end inclusion flags.
 */
using System;
using EVDELIX.Common;
using EVDELIX.Common.Data;

namespace EVDELIX.Core.Session
{
    partial class SessionTimes : BasicObjectBase
    {
        /// <summary>
        /// Both ends are MinValue, so IsValid is false and ContainsData is false.
        /// </summary>
        public static SessionTimes Invalid = new SessionTimes(DateTime.MinValue, DateTime.MinValue);
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
        /// <summary>
        /// A daily session ending on day D runs until midnight starting D+1.
        /// </summary>
        public DateTime EndTime { get { return IsDaily ? End.AddDays(1) : End; } }
        public bool IsDaily { get; private set; }
        public bool IsValid { get { return Start != DateTime.MinValue && End != DateTime.MinValue; } }
        public bool ContainsData { get { return IsValid && BarsCount > 0; } }

        public int StartBar { get; private set; }
        public int EndBar { get; private set; }
        /// <summary>
        /// StartBar 10 and EndBar 14 give 5 bars; while either is still -1 the count is 0.
        /// </summary>
        public int BarsCount { get { return StartBar >= 0 && EndBar >= 0 ? EndBar - StartBar + 1 : 0; } }

        public bool IncludeStartTime { get; private set; }
        public bool IncludeEndTime { get; private set; }

        public SessionTimes(DateTime start, DateTime end) : this(start, end, true, true)
        {
            // Daily sessions are always inclusive at both ends.
            IsDaily = true;
        }

        public SessionTimes(DateTime start, DateTime end, bool includeStartTime, bool includeEndTime)
        {
            Start = start;
            End = end;
            IncludeStartTime = includeStartTime;
            IncludeEndTime = includeEndTime;
            StartBar = -1;
            EndBar = -1;
        }

        public void UpdateStartBar(int barIndex)
        {
            // Only the first recorded bar sticks; later calls are ignored.
            if (StartBar < 0)
                StartBar = barIndex;
        }
        public void UpdateEndBar(int barIndex)
        {
            // While StartBar is still -1, any index from -1 up is accepted.
            if (barIndex < StartBar)
                return;
            EndBar = barIndex;
        }

        public bool ContainsTime(DateTime time, IEngine engine = null)
        {
            if (IsDaily)
            {
                var dt = time.Date;
                return dt >= Start && dt <= End;
            }

            var startOk = IncludeStartTime ? time >= Start : time > Start;
            var endOk = IncludeEndTime ? time <= End : time < End;
            // When the time passes End, it can still count if it falls before the engine's end
            // time of the last recorded bar.
            if (engine != null && !endOk && EndBar >= 0)
                endOk = time < engine.Bars.GetEndTime(EndBar);
            return startOk && endOk;
        }

        public bool ContainsTimeOrBarIndex(DateTime time, int barIndex = -1)
        {
            // The bar range is tried first; otherwise the time is tested without an engine.
            if (barIndex >= StartBar && barIndex <= EndBar)
                return true;
            return ContainsTime(time);
        }
    }
}
