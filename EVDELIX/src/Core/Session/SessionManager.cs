/*
 * Maps incoming ticks to a trading day and to a session window, and keeps the sessions it has
 * created in a list whose last entry is the current session. GetTradingDay either asks
 * NinjaTrader's SessionIterator for the exchange trading day or rolls the day at midnight.
 * GetSession first scans the stored sessions from newest to oldest. If none contains the tick,
 * GetNewSession builds a window with CalculateSessionTimes and appends it. Each new window
 * continues from the last stored session's end, or from date anchors taken once from the first
 * tick. Whether a tick exactly on a boundary belongs to the session depends on the historical data
 * source chosen at construction.
 */
using EVDELIX.Common;
using EVDELIX.Util.Extensions;
using static EVDELIX.Common.Features;
using EVDELIX.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using EVDELIX.Common.Data;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;

namespace EVDELIX.Core.Session
{
    internal class SessionManager : LoggableObjectBase
    {
        /// <summary>
        /// Set by the first GetNewSession call, so the start anchors are taken from that tick only.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// ToArray hands out a new array, so changing it does not alter the stored session list.
        /// </summary>
        public SessionTimes[] Sessions { get { return sessions.ToArray(); } }

        private SessionIterator sessionIterator;

        private DateTime currentTradingDay;

        private DateTime currentTradingDayEndTime;

        private DateTime currentNTSessionEndTime;

        public DateTime CurrentTradingDay { get { return currentTradingDay; } }    
    
        public DateTime CurrentNTSessionEndTime { get { return currentNTSessionEndTime; } }

        public SessionTimes CurrentSession { get { return sessions.LastItem(); } }

        /// <summary>
        /// A session counts as active only after UpdateStartBarOfCurrentSession has given it a
        /// non-negative start bar.
        /// </summary>
        public bool IsCurrentSessionActive { get { return CurrentSession != null && CurrentSession.StartBar >= 0; } }

        bool includeStartTime;
        bool includeEndTime;

        /// <summary>
        /// The anchors below are only read while the session list is empty; later windows continue
        /// from the previous session's end.
        /// </summary>
        DateTime _startTime;
        DateTime _startDay;
        DateTime _startWeek;
        DateTime _startMonth;
        DateTime _startYear;

        /// <summary>
        /// Only cleared when a call asks to create a session, so a probing GetSession call with
        /// createNewSession false leaves the previous value.
        /// </summary>
        public bool IsCreatedNewSession { get; private set; }


        //settings to recalculate session times at end of session
        List<SessionTimes> sessions;
        EngineBars bars;
        SessionSettings settings;

        // Bar time stamps mark the end of a bar, so a time equal to a session end still belongs to
        // it; replayed ticks carry their own times.
        public SessionManager(EngineBars bars, SessionSettings settings, HistoricalDataSource historicalDataSource)
        {
            this.bars = bars;
            this.settings = settings;
            sessions = new List<SessionTimes>();
            sessionIterator = new SessionIterator(bars.Bars);
            // With tick replay the start boundary is inclusive and the end exclusive; with any
            // other source it is the reverse.
            includeEndTime = historicalDataSource != HistoricalDataSource.TickReplay;
            includeStartTime = !includeEndTime;
        }

        // Methods
        internal override void Free()
		{
            //cleanup
			Disposer.FreeCollection<SessionTimes>(sessions, null);
            bars = null;
            sessions = null;
            sessionIterator = null;
			settings = null;
			base.Free();
		}

		public bool IsTickOverSession(Tick tick, SessionTimes session)
		{
            // A null tick is never over a session, while a missing or invalid session is treated
            // as already over.
            if (tick == null)
                return false;

            if (session == null || !session.IsValid)
                return true;

            //check whole session
            if (session.IsDaily)
                return tick.TradingDay > session.End;

            // Example: with EndTime 16:00 and an inclusive end, a tick at 16:00 is not over the
            // session, but with an exclusive end it is.
            if (session.IncludeEndTime)
                return tick.GetTickTime() > session.EndTime;

			return tick.GetTickTime() >= session.EndTime;
		}

        public DateTime GetTradingDay(ITick tick)
        {
            return tick == null ? DateTime.MinValue : GetTradingDay(tick.GetTickTime());
        }

		//calculate and set current trading day 
        public DateTime GetTradingDay(DateTime time)
        {
			////NINJA trading hours
            if (settings.UseNTTradingHours)
            {
                // The iterator is only re-queried when it reports a new session; otherwise the
                // cached trading day is returned.
                if (sessionIterator.IsNewSession(time, includeEndTime))
                {
                    sessionIterator.CalculateTradingDay(time, includeEndTime);
                    currentTradingDay = sessionIterator.ActualTradingDayExchange;
                    currentTradingDayEndTime = sessionIterator.ActualTradingDayEndLocal;
                    currentNTSessionEndTime = sessionIterator.ActualSessionEnd;

                    _WriteDebugAndPrint($"NT tick {time} GetTradingDay {currentTradingDay.ToShortDateString()} (ActualBegin {sessionIterator.ActualSessionBegin} - ActualEnd {currentNTSessionEndTime} - ActualTradingDayEnd {currentTradingDayEndTime})", FeatureDetail.Session, PrintTo.OutputTab1);
                }
                return currentTradingDay;
            }

            // Calendar-day fallback: currentTradingDayEndTime starts at DateTime.MinValue, so the
            // first call with any later time starts a new day. With an inclusive end, a tick at
            // exactly 00:00 still belongs to the previous day.
            bool isNewTradingDay = includeEndTime
                ? time > currentTradingDayEndTime
                : time >= currentTradingDayEndTime;

            if (!isNewTradingDay)
                return currentTradingDay;

            currentTradingDay = time.Date;
            currentTradingDayEndTime = currentTradingDay.AddDays(1);

			_WriteDebugAndPrint($"NT tick {time} GetTradingDay {currentTradingDay.ToShortDateString()}", FeatureDetail.Session, PrintTo.OutputTab1);
			return currentTradingDay;
        }

       public void UpdateStartBarOfCurrentSession(int barIndex)
        {
            // Bar indexes outside the loaded bars, or a missing or invalid current session, are
            // ignored without an error.
            if(barIndex >= 0 && barIndex <= bars.LastBarIndex && CurrentSession != null)
				if (CurrentSession.IsValid)
	                CurrentSession.UpdateStartBar(barIndex);
        }

        public void UpdateEndBarOfCurrentSession(int barIndex)
        {
            if (barIndex >= 0 && barIndex <= bars.LastBarIndex && CurrentSession != null)
				if (CurrentSession.IsValid)
	                CurrentSession.UpdateEndBar(barIndex);
        }

        public bool IsInCurrentSession(ITick tick)
        {
			return IsInSession(tick, CurrentSession);
        }

        public bool IsInSession(ITick tick, SessionTimes session)
        {
            //empty session, is not started since now
            if (tick == null || session == null || !session.IsValid)
                return false;

            //using bars
            if (tick is Tick && ((Tick)tick).BarIndex >= session.StartBar && ((Tick)tick).BarIndex <= session.EndBar)
                return true;

            DateTime chartTime = session.IsDaily ? tick.TradingDay : tick.GetTickTime();

            // Daily sessions compare only dates, and both ends are inclusive.
            if (session.IsDaily)
            {
                DateTime chartDay = chartTime.Date;
                return chartDay >= session.Start && chartDay <= session.End;
            }

            //using real times
            bool s = session.IncludeStartTime ? chartTime >= session.Start : chartTime > session.Start;
            bool e = session.IncludeEndTime ? chartTime <= session.End : chartTime < session.End;
            return s && e;

        }

        public SessionTimes GetSession(ITick tick, bool createNewSession = true)
        {
            if (tick == null || settings == null)
                return SessionTimes.Invalid;
			
			//return the current session
			for (int i = sessions.Count - 1; i >= 0; i--)
            {
				// Null entries are skipped. The scan stops at the first session that ended before
				// the tick, because the search only goes back through older sessions.
				var sessionTest = sessions[i];
				if (sessionTest == null)
					continue;

				//tick is after this session, a new session is needed
				if (sessionTest.EndTime < tick.GetTickTime())
					break;

				if (IsInSession(tick, sessionTest))
					return sessionTest;
            }
			
			return GetNewSession(tick, createNewSession);
           
        }

		SessionTimes GetNewSession(ITick tick, bool createNewSession = true)
		{
			SessionTimes session;

            // The flag is reset up front so that every early return leaves it false.
            if (createNewSession)
                IsCreatedNewSession = false;

            if (!initialized)
            {
                RecalculateStartTimes(tick);
                initialized = true;
            }

            // Checked after the anchors are set, so even a tick with no time can initialize them.
            if (tick.GetTickTime() == DateTime.MinValue || settings == null)
                return SessionTimes.Invalid;

            session = CalculateSessionTimes(tick);

			// Without createNewSession the computed window is returned but not stored, so the
			// caller can preview it.
			if (!createNewSession || !session.IsValid)
				return session;
            
			sessions.Add(session);

			IsCreatedNewSession = true;
			
			return session;
		}

		// Recalculate next start time
		void RecalculateStartTimes(ITick tick)
		{
            // Minute sessions and custom times anchor on the raw tick time; every other type
            // anchors on the tick's trading day.
            _startTime = settings.Type == SessionType.Minute || settings.UseCustomTimes
                ? tick.GetTickTime()
                : tick.TradingDay;
            _startDay = _startTime.Date;

			_startWeek = _startTime.FirstDayOfWeek().Date;
			_startMonth = new DateTime(_startTime.Year, _startTime.Month, 1, 0, 0, 0, DateTimeKind.Local);
			_startYear = new DateTime(_startTime.Year, 1, 1, 0, 0, 0, DateTimeKind.Local);
		}

		SessionTimes CalculateSessionTimes(ITick tick)
		{
            if (tick == null || settings == null)
                return SessionTimes.Invalid;

            DateTime time = settings.IsDailySession ? tick.TradingDay : tick.GetTickTime();

            if (time == DateTime.MinValue)
                return SessionTimes.Invalid;

			DateTime start = DateTime.MinValue;
			DateTime end = DateTime.MinValue;

			if (settings.UseCustomTimes)
			{
				// Custom windows are built on the date of the tick, shifted by CustomStartDay
				// minus one days. Example: start day 1, end day 1, 18:00 to 09:00 gives an end on
				// the following day.
				start = new DateTime(time.Year, time.Month, time.Day, settings.CustomStartTime.Hours, settings.CustomStartTime.Minutes, settings.CustomStartTime.Seconds);
				end = new DateTime(time.Year, time.Month, time.Day, settings.CustomEndTime.Hours, settings.CustomEndTime.Minutes, settings.CustomEndTime.Seconds);

				if (settings.CustomStartDay > 1)
					start = start.AddDays(settings.CustomStartDay - 1);

				if (settings.CustomEndDay > settings.CustomStartDay)
					end = end.AddDays(settings.CustomEndDay - 1);
				else if (settings.CustomEndDay == settings.CustomStartDay && settings.CustomEndTime <= settings.CustomStartTime)
					//session ends on the next day
					end = end.AddDays(1);

				return new SessionTimes(start, end, includeStartTime, !includeStartTime);
			}

			if (settings.Type == SessionType.Minute)
			{
				//INITIAL SESSION, METHODS ARE CALLED LATER
				if (sessions.Count > 0)
					start = sessions[sessions.Count - 1].EndTime;
				else
					start = _startDay;
				
				// The window steps forward from its anchor until the next step would reach the
				// tick. Example: Value 15, anchor 09:00, tick 09:40 gives a window from 09:30 to
				// 09:45. A tick at 09:45 also lands in that window, because the comparison is
				// strict.
				while (start.AddMinutes(settings.Value) < time)
					start = start.AddMinutes(settings.Value);
				
				//start is set in while-exit, end is set + timespan
				end = start.AddMinutes(settings.Value);
				return new SessionTimes(start, end, includeStartTime, !includeStartTime);
			}

			if (settings.Type == SessionType.Day)
			{
				if (sessions.Count > 0)
					start = sessions[sessions.Count - 1].EndTime;
				else
					start = _startDay;

				// Here the comparison is <=, so a tick on a block boundary starts the next block.
				// Example: Value 3, anchor day D, tick on day D+4 gives start D+3 and end D+5.
				while (start.AddDays(settings.Value) <= time)
					start = start.AddDays(settings.Value);

				// With Value 1 the end equals the start, and the inclusive date comparison covers
				// that single day.
				end = start.AddDays(settings.Value - 1);
				return new SessionTimes(start, end);
			}

			if (settings.Type == SessionType.Week)
			{
				if (sessions.Count > 0)
					start = sessions[sessions.Count - 1].EndTime;
				else
					start = _startWeek;

				// Same stepping as days, in blocks of Value times seven days.
				while (start.AddDays(settings.Value * 7) <= time)
					start = start.AddDays(settings.Value * 7);

				//7*value - 1, since we have to cover entirely the last day of interval
				end = start.AddDays(settings.Value * 7 - 1);
				return new SessionTimes(start, end);
			}

			if (settings.Type == SessionType.Month)
			{
				if (sessions.Count > 0)
					start = sessions[sessions.Count - 1].EndTime;
				else
					start = _startMonth;

				// The loop advances month blocks while the next block start is not after the time.
				// The end is the day before the first block start it did not reach.
				var nextInterval = start.GetFirstDayOfAddMonths(settings.Value);
				while (nextInterval <= time)
				{
					start = nextInterval;
					nextInterval = start.GetFirstDayOfAddMonths(settings.Value);
				}

				end = nextInterval.AddDays(-1);
				return new SessionTimes(start, end);
			}

			if (settings.Type == SessionType.Year)
			{
				if (sessions.Count > 0)
					start = sessions[sessions.Count - 1].EndTime;
				else
					start = _startYear;

				// Same stepping as months, in blocks of Value years.
				var nextInterval = start.GetFirstDayOfAddYears(settings.Value);
				while (nextInterval <= time)
				{
					start = nextInterval;
					nextInterval = start.GetFirstDayOfAddYears(settings.Value);
				}

				end = nextInterval.AddDays(-1);
				return new SessionTimes(start, end);
			}

			// Any other session type yields an invalid session, which GetNewSession does not
			// store.
			return SessionTimes.Invalid;
		}
	}
}
