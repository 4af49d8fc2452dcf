/*
 * Builds a market profile by putting each incoming tick into a fixed-length TPO time slot and into
 * a session that spans a run of slots. It also keeps one cumulative session covering a calendar
 * period around the current time. onProcessTick drives the flow: it finds or creates the slot for
 * the tick and opens a new session once the tick passes the active session's end. For live ticks
 * it feeds the active and cumulative sessions and splits the session when an auto-split time is
 * crossed. SplitSession, the merge methods and AutoSplitSessions edit the shared session list
 * under a lock on it and then recalculate the sessions they touch; the resulting boundaries are
 * saved to an XML file that is loaded on start and consulted whenever a session is created.
 */
namespace EVDELIX.Indicator.MarketProfilePlus.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EVDELIX.Indicator.MarketProfilePlus.Classes;
    using EVDELIX.Util.Extensions;
    using EVDELIX.Util;
    using EVDELIX.Common;
    using EVDELIX.Common.Data;
    using EVDELIX.Common.Profile;
    using EVDELIX.Core;
    using EVDELIX.Core.Session;
    using NinjaTrader.Cbi;
    using System.Collections.Concurrent;
    using System.Windows;

    /// <summary>
    /// Slots and sessions are kept in time order, and their list positions serve as indices
    /// throughout, so inserting or removing entries changes the indices other calls rely on.
    /// </summary>
    class MarketProfilePlusEngine : EngineWithBarProfilesBase<MarketProfilePlusParameters, VolumeProfile>
	{
		#region Private members
		/// <summary>
		/// Ordered by time; each slot's TpoIndex is set to its list position when it is created.
		/// </summary>
		private List<TpoSlot> allTpoSlots;
		private List<Session> allSessions;

		/// <summary>
		/// Session boundaries persisted in the template file; CreateNewSession uses them to
		/// override the SessionManager times for a new session.
		/// </summary>
		private CustomSessionSplitList customSessionSplitList;

		/// <summary>
		/// The slot that last received a tick; it is marked done when a newer slot is created.
		/// </summary>
		private TpoSlot activeTpoSlot;
		/// <summary>
		/// The session that receives live ticks. Unlike the ActiveSession property, which returns
		/// the last list item, this field is reset by DefaultSessions and AutoSplitSessions.
		/// </summary>
		private Session activeSession;
		private Session cumulativeSession;
		/// <summary>
		/// Time of the previous live tick, compared with the current tick to detect when an
		/// auto-split time has been crossed; seeded from the last slot's start in
		/// onStateTransition.
		/// </summary>
		private DateTime lastTickTime;
		#endregion

		public MarketProfilePlusEngine(NinjaScriptBaseSource source, MarketProfilePlusParameters parameters, Product[] licenseCheckProducts = null)
			: base(source, parameters, licenseCheckProducts)
		{
			allTpoSlots = new List<TpoSlot>();
			allSessions = new List<Session>();
			customSessionSplitList = new CustomSessionSplitList();
		}

		#region Public properties

		/// <summary>
		/// All TPO slots of this engine.
		/// </summary>
		public List<TpoSlot> TpoSlots { get { return allTpoSlots; } }

		/// <summary>
		/// The current active TPO slot into which the engine inserts the incomming ticks into.
		/// </summary>
		public TpoSlot ActiveTpoSlot { get { return activeTpoSlot; } }

		/// <summary>
		/// All Sessions of this engine.
		/// </summary>
		public List<Session> Sessions { get { return allSessions; } }

		/// <summary>
		/// The last session of this engine.
		/// </summary>
		public Session ActiveSession
		{
			get
			{
				// Null while no session exists yet.
				if (allSessions.Count <= 0) return null;
				return allSessions[allSessions.Count - 1];
			}
		}

		/// <summary>
		/// The session previous to the active session.
		/// </summary>
		public Session PreviousSession
		{
			get
			{
				if (allSessions.Count <= 1) return null;
				return allSessions[allSessions.Count - 2];
			}
		}

		/// <summary>
		/// The cumulative session of this engine.
		/// </summary>
		public Session CumulativeSession { get { return cumulativeSession; } }

		/// <summary>
		/// Returns the maximum volume of all sessions.
		/// </summary>
		public long MaxVolumeOfAllSessions
		{
			// Returns 0 for an empty list, because Max throws on an empty sequence.
			get { return Sessions.Count > 0 ? Sessions.Max((Session session) => session.MaxVolume) : 0; }
		}

		#endregion

		#region Public methods
		#endregion

		#region EngineWithBarProfilesBase<TParameters, TProfile> implementation
		/// <summary>
		/// Release all resources.
		/// </summary>
		internal override void Free()
		{
			// After this, the lists are null, so onIsValid reports false and every public session
			// edit returns early.
			Disposer.FreeObject(cumulativeSession);
			Disposer.FreeCollection(allSessions);
			Disposer.FreeCollection(allTpoSlots);

			allTpoSlots = null;
			allSessions = null;

			activeTpoSlot = null;
			activeSession = null;
			cumulativeSession = null;

			base.Free();
		}

		/// <summary>
		/// The function checks if the base engine is valid and the TPO slots and sessions exist.
		/// Useful to check, if the engine is already initialized.
		/// </summary>
		/// <returns>True, if and only if the engine is already initialized.</returns>
		protected override bool onIsValid()
        {
			// Clear empties the lists without nulling them, so only Free makes the engine invalid
			// here.
			return base.onIsValid() && allTpoSlots != null && allSessions != null;
		}

		/// <summary>
		/// Creates a new bar profile associated with the given bar index on all available and needed profile levels.
		/// </summary>
		/// <param name="barIndex">The index of the bar there the profile is located.</param>
		/// <returns>The new bar profile created by the engine for that bar index.</returns>
		protected override VolumeProfile onCreateNewBarProfile(int barIndex)
		{
			// Each bar profile covers only its own bar, since start and end index are both
			// barIndex.
			return new VolumeProfile(this, barIndex, barIndex, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo);
		}
		#endregion

		#region EngineBase<TParameters> implementation

		/// <summary>
		/// Every check runs even after one fails, so all errors are reported together. Example:
		/// TpoLength 30 on a 7-minute chart gives 1800 % 420 = 120, so an error is sent.
		/// </summary>
		protected override bool onCheckRunConditions()
		{
			bool boolValue = base.onCheckRunConditions();

			if (Bars.Period.IsIntraday == false)
				return boolValue;

			// TpoLength is in minutes, while the period length is in seconds, hence the factor 60.
			if (Parameters.TpoLength * 60 % Bars.Period.GetTotalSecondsLength() != 0)
			{
                SendError(@"Your TPO length must be a multiple of chart minute prediod length.", NotificationCode.NoCode, true);
				boolValue = false;
			}

			if (Parameters.Session.Type == SessionType.Minute)
			{
				if (Bars.Period.Type == PeriodType.Minute && Bars.Period.GetTotalSecondsLength() > Parameters.Session.Value * 60)
				{
					SendError(@"Your chart period must not be longer than the session length.", NotificationCode.NoCode, true);
					boolValue = false;
				}

				// Example: a 60-minute session allows a TpoLength of 30 but rejects 45.
				if (Parameters.Session.Value % Parameters.TpoLength != 0)
				{
					SendError(@"Your Tpo Length isn't allowed (must be a divisor of session length.", NotificationCode.NoCode, true);
					boolValue = false;
				}
			}

			return boolValue;
		}

		protected override void onPropertyChangedHandler(string propertyName)
		{
			base.onPropertyChangedHandler(propertyName);

			// Property names are matched as regular expressions, so any property whose name starts
			// with Session, or TpoLength, triggers a singles recalculation for every session and
			// the cumulative one.
			if (IsProperty(propertyName, "Session.+|TpoLength", TextComparator.RegExp))
			{
				foreach (Session session in Sessions)
					session.CalculateSingles();

				if (CumulativeSession != null)
					CumulativeSession.CalculateSingles();
			}
			else if (IsProperty(propertyName, "OpenRange.+", TextComparator.RegExp))
			{
				foreach (Session session in Sessions)
					session.CalculateOpenRange();

				if (CumulativeSession != null)
					CumulativeSession.CalculateOpenRange();

			}
			else if (IsProperty(propertyName, "InitialBalance", TextComparator.RegExp))
			{
                foreach (Session session in Sessions)
                    session.CalculateInitialBalance();

				if (CumulativeSession != null)
					CumulativeSession.CalculateInitialBalance();
			}
			else if (IsProperty(propertyName, "SessionSplit", TextComparator.RegExp))
			{
				// The sessions are rebuilt from the SessionManager, so manual splits and merges
				// are discarded before the auto-split times are applied again.
				DefaultSessions();
				AutoSplitSessions();
			}
		}

		protected override void onStateTransition()
		{
			base.onStateTransition();
			// All sessions are rebuilt, auto-split, and their final boundaries are then written to
			// the split file, in that order.
			RecalculateAllSessions(true);
			AutoSplitSessions();
			CheckCustomSessionSplit();

			if (TpoSlots.Count > 0)
			{
				// Starting from the last slot lets the first live tick detect a split time crossed
				// since history ended.
				lastTickTime = TpoSlots[TpoSlots.Count - 1].StartTime;
            }
		}

		protected override bool onStart()
		{
			if (!base.onStart()) return false;

            // Clear also empties the split list, so the file must be loaded after it, not before.
            Clear();

			customSessionSplitList.LoadFromFile(GetCustomSplitsDefaultFileName());

			// Spans all time, so the first UpdateCumulativeSessionTimes call keeps it until
			// CurrentTime leaves this range, which cannot happen.
			cumulativeSession = new Session(this, DateTime.MinValue, DateTime.MaxValue) { IsUnwrapped = false, IsDone = false };

            return true;
		}

		protected override void onStop()
		{
			// The lists themselves stay populated here; only the splits and the cumulative session
			// are released.
			customSessionSplitList.Clear();
			Disposer.FreeObject(cumulativeSession);
			cumulativeSession = null;

			base.onStop();
		}

		protected override void onProcessTick(Tick tick)
		{
			base.onProcessTick(tick);

			bool sessionsHaveChanged = false;

			DateTime tickTime = tick.GetTickTime();
			TimeSpan tickTimespan;

			// With no slot containing the tick time, a new slot is computed from the tick; the
			// tick is added only when the chosen slot actually covers its time.
			activeTpoSlot = GetTpoSlotForTime(tickTime) ?? CreateNewTpoSlot(tick);
			if (activeTpoSlot.ContainsTime(tickTime))
			{
				activeTpoSlot.Add(tick);
			}

			// Split crossings are only detected for live intraday ticks. Historical data is split
			// by AutoSplitSessions instead.
			if (Source.IsProcessingRealtimeData && tick.IsHistorical == false && Bars.Period.IsIntraday)
			{
				if (lastTickTime == DateTime.MinValue)
					lastTickTime = tickTime;

				for (int i = 0; i < Parameters.AutoSplitTimes.Length; i++)
				{
					tickTimespan = Parameters.AutoSplitTimes[i];
					// The split time is placed on the tick's own date. Example: split 09:30,
					// previous tick 09:29:58, this tick 09:30:01, so a crossing is flagged.
					DateTime splitTime = new DateTime(tickTime.Year, tickTime.Month, tickTime.Day, tickTimespan.Hours, tickTimespan.Minutes, tickTimespan.Seconds);

					if (lastTickTime <= splitTime && tickTime > splitTime)
					{
						sessionsHaveChanged = true;
						break;
					}
				}

				lastTickTime = tickTime;
			}

			// For intraday bars a tick exactly at the session end still belongs to it; for other
			// bars the end is exclusive.
			if (activeSession == null || (Bars.Period.IsIntraday ? tickTime > activeSession.EndTime : tickTime >= activeSession.EndTime))
			{
				activeSession = CreateNewSession(tick);
			}

			// Ticks in a gap between sessions, or when no session could be created, go only into
			// their slot.
			if (activeSession == null || activeSession.ContainsTime(tickTime) == false)
				return;

			// Only live ticks are added to the active and cumulative sessions here.
			if (Source.IsProcessingRealtimeData && tick.IsHistorical == false)
			{
				UpdateActiveSession(tick);

				// Splitting at the newest slot makes the session end just before the slot holding
				// the split time. The split file is not saved here.
				if (sessionsHaveChanged)
					SplitSession(Sessions.Count - 1, TpoSlots.Count - 1, true);

				UpdateCumulativeSession(tick);
			}
		}
        #endregion

        #region Private methods
        #region Export, Import
        protected override void onExportToCsvFile()
		{
			string exportDescriptor = string.IsNullOrEmpty(Parameters.ChartLabel) ? "MarketProfile" : Parameters.ChartLabel;
		}		
		#endregion

		#region Database functions

		/// <summary>
		/// Unlike Free, the lists are kept and only emptied, so the engine remains valid for
		/// onStart.
		/// </summary>
		private void Clear()
		{
			customSessionSplitList.Clear();
			Disposer.FreeObject(cumulativeSession);
			Disposer.FreeCollection(allSessions);
			Disposer.FreeCollection(allTpoSlots);

			activeTpoSlot = null;
			activeSession = null;
			cumulativeSession = null;
		}

		#endregion

		#region Sessions

		private string GetCustomSplitsDefaultFileName()
		{
			// Example: with no template set, the file for a 60-minute Minute session is named from
			// the instrument's full name, then Minute, then 60, joined by dashes.
			return System.IO.Path.Combine(Parameters.TemplatesDirectory, string.Format(@"{0}-{1}-{2}.xml",
                                                                                    string.IsNullOrEmpty(Parameters.SessionSplitMergeTemplate) ? 
																					Source.Instrument.FullName : Parameters.SessionSplitMergeTemplate,
																					Parameters.Session.Type,
																					Parameters.Session.Value));
		}

		/// <summary>
		/// Rewrites the split list from the sessions now in memory and saves it, so the file
		/// mirrors every manual edit.
		/// </summary>
		private void CheckCustomSessionSplit()
		{
			customSessionSplitList.Clear();

			// All edits to the session list lock this same list object.
			lock (Sessions)
			{
				foreach (Session session in Sessions)
					customSessionSplitList.AddSplit(session.StartTime, session.EndTime);
			}

			customSessionSplitList.SaveToFile(GetCustomSplitsDefaultFileName());
		}

		/// <summary>
		/// Make the sessions by the default Splits from SessionManager
		/// </summary>
		public void DefaultSessions()
		{
			if (IsValid == false)
			{
				return;
			}

			// The sessions are rebuilt from the SessionManager times, replacing any splits or
			// merges.
			lock (Sessions)
			{
				Disposer.FreeCollection(allSessions);
				activeSession = null;

				foreach (EVDELIX.Core.Session.SessionTimes sessionTimes in SessionManager.Sessions)
				{
					if (sessionTimes == null) continue;
					// With custom times, stops at the first SessionManager session that starts
					// after the current time, leaving out later ones.
					if (Parameters.Session.UseCustomTimes && sessionTimes.Start > CurrentTime) break;
					AddNewSession(sessionTimes.Start, sessionTimes.EndTime);
				}
			}
			// The newest session becomes the one that receives live ticks.
			activeSession = allSessions.LastItem();
			RecalculateAllSessions(true);
			CheckCustomSessionSplit();
		}

		/// <summary>
		/// Split an session into two parts at a given TPO Index.
		/// </summary>
		public void SplitSession(int sessionIndex, int tpoIndex, bool fromAutoSplit = false)
		{
			// Example: if a session covers slots 10 to 20 and tpoIndex is 15, a new session from
			// the old start to the end of slot 14 is inserted at sessionIndex, and the old session
			// now starts at slot 15. tpoIndex must lie after the session's first slot and no later
			// than its last.
			if (IsValid == false)
				return;

			if (sessionIndex < 0 || sessionIndex >= Sessions.Count)
				return;

			if (tpoIndex < 1 || tpoIndex >= TpoSlots.Count)
				return;

			TpoSlot tpoSlot = TpoSlots[tpoIndex];
			Session currentSession = Sessions[sessionIndex];

			if (tpoSlot == null || currentSession == null)
				return;

			if (tpoIndex <= currentSession.StartTpoSlotIndex || tpoIndex > currentSession.EndTpoSlotIndex)
				return;

			Session newSession = new Session(this, currentSession.StartTime, TpoSlots[tpoIndex - 1].EndTime);

			newSession.IsUnwrapped = currentSession.IsUnwrapped;
			newSession.IsDone = true;//don't change break lines in case of change of sessionSplitTime

			lock (Sessions)
			{
				Sessions.Insert(sessionIndex, newSession);

				// The remainder shifts to sessionIndex + 1 because the new part is inserted in
				// front of it.
				currentSession.SetTimes(tpoSlot.StartTime, currentSession.EndTime);
			}

			RecalculateSession(newSession);
			RecalculateSession(currentSession);

			// Auto-splits skip saving; DefaultSessions and onStateTransition save once after all
			// of them.
			if (!fromAutoSplit)
				CheckCustomSessionSplit();
		}

		/// <summary>
		/// Merge an session with the left session. nothing happen if there isn't a left session.
		/// </summary>
		/// <param name="sessionIndex">The index of the session to merge.</param>
		public void MergeWithLeftSession(int sessionIndex)
		{
			Session currentSession = null;

			if (IsValid == false)
				return;
			// Index 0 has no left neighbour, so nothing happens.
			if (sessionIndex < 1)
				return;
			if (sessionIndex >= Sessions.Count)
				return;
			currentSession = Sessions[sessionIndex];

			Session leftSession = Sessions[sessionIndex - 1];

			if (currentSession == null)
				return;

			if (leftSession != null)
			{
				lock (Sessions)
				{
					// The current session takes over the left session's start and keeps its own
					// IsDone flag.
					currentSession.SetTimes(leftSession.StartTime, currentSession.EndTime);
					Disposer.FreeObject(leftSession);
					Sessions.Remove(leftSession);
					leftSession = null;
				}
				RecalculateSession(currentSession);
				CheckCustomSessionSplit();
			}
		}

		/// <summary>
		/// Merge an session with the right session. nothing happen if there isn't a right session.
		/// </summary>
		/// <param name="sessionIndex">The index of the session to merge.</param>
		public void MergeWithRightSession(int sessionIndex)
		{
			if (IsValid == false)
				return;
			if (sessionIndex < 0)
				return;

			Session rightSession = null;
			// The last session has no right neighbour, so nothing happens.
			if (sessionIndex >= Sessions.Count - 1)
				return;

			Session currentSession = Sessions[sessionIndex];
			rightSession = Sessions[sessionIndex + 1];

			if (currentSession == null)
				return;

			if (rightSession != null)
			{
				lock (Sessions)
				{
					// The merged session ends where the right one ended, so it takes that
					// session's done state.
					currentSession.IsDone = rightSession.IsDone;
					currentSession.SetTimes(currentSession.StartTime, rightSession.EndTime);
					Disposer.FreeObject(rightSession);
					Sessions.Remove(rightSession);
					rightSession = null;

				}
				RecalculateSession(currentSession);
				CheckCustomSessionSplit();
			}
		}

		public void AutoSplitSessions()
		{
			AutoSplitSessions(Parameters.AutoSplitTimes);
		}

		public void AutoSplitSessions(TimeSpan[] autoSplitTimes)
		{
			if (IsValid == false)
			{
				return;
			}

			if (autoSplitTimes.Length == 0)
				return;

			if (Sessions.Count == 0)
				return;

			if (TpoSlots.Count == 0)
				return;

			if (Bars.Period.IsIntraday == false)
				return;

			// Only Day and Minute sessions are auto-split.
			if (!Parameters.Session.Type.IsIn(SessionType.Day, SessionType.Minute))
				return;

			lock (Sessions)
			{
				Session session;
				int sessionIndex = 0;
				while (sessionIndex < Sessions.Count)
				{
					session = Sessions[sessionIndex];
					if (session != null)
					{
						// Starts at the session's second slot, because SplitSession rejects a
						// split at the first slot.
						int i = session.StartTpoSlotIndex + 1;
						DateTime splitDate;
						TpoSlot nextTpoSlot;

						while (i <= session.EndTpoSlotIndex)
						{
							nextTpoSlot = TpoSlots[i];
							if (nextTpoSlot != null)
							{
								int k = 0;
								while (k < autoSplitTimes.Length)
								{
									// The slot's time of day must bracket the split time; the
									// exact check below decides which slot gets it.
									if (nextTpoSlot.StartTime.TimeOfDay <= autoSplitTimes[k] && nextTpoSlot.EndTime.TimeOfDay >= autoSplitTimes[k])
									{
										// Seconds are dropped, so a split time of 09:30:45 is
										// treated as 09:30:00.
										splitDate = new DateTime(nextTpoSlot.StartTime.Year, nextTpoSlot.StartTime.Month, nextTpoSlot.StartTime.Day,
																 autoSplitTimes[k].Hours, autoSplitTimes[k].Minutes, 0);

										// Half-open test: for split 10:00 with slots 09:30–10:00
										// and 10:00–10:30, only the second passes, so the split
										// falls at a slot start.
										if (nextTpoSlot.StartTime <= splitDate && splitDate < nextTpoSlot.EndTime)
										{
											// The first part stays at sessionIndex, so the outer
											// loop's next index reaches the remainder.
											SplitSession(sessionIndex, i, true);
										}
									}
									k++;
								}
							}
							i++;
						}
					}
					sessionIndex++;
				}
			
				// The active session is reset to the newest one after the list has changed.
				activeSession = Sessions.Count > 0 ? Sessions[Sessions.Count - 1] : null;
			}
		}
		#endregion

		#region TPO slots

		private TpoSlot CreateNewTpoSlot(Tick tick)
		{
			DateTime start;
			DateTime end;

			if (tick == null)
			{
				return null;
			}

			if (GetTpoSlotTimes(tick, out start, out end) == false)
			{
				return null;
			}

			// A trailing invalid slot is replaced, so its index is reused by the new one.
			if (TpoSlots.Count > 0 && TpoSlots[TpoSlots.Count - 1].IsValid == false)
			{
                TpoSlots.RemoveAt(TpoSlots.Count - 1);
            }

			// Count is used as the index, so TpoIndex equals the slot's position in the list.
			TpoSlot newTpoSlot = new TpoSlot(this, TpoSlots.Count, start, end);

            // The previous slot receives no more ticks once a newer one exists.
            if(activeTpoSlot != null)
                activeTpoSlot.IsDone = true;

			TpoSlots.Add(newTpoSlot);

			// Debug output only when the feature flag is enabled.
			if (Features.Instance.MarketProfilePlus.IsEnabled)
			{
				if (TpoSlots.Count > 1)
					_WriteDebugAndPrint("Time gap detected after " + TpoSlots[TpoSlots.Count - 2].TpoIndex +
										" (TpoIndex) of type " + TpoSlots[TpoSlots.Count - 2].StartBarIndex + ", " + TpoSlots[TpoSlots.Count - 2].EndBarIndex);

				_WriteDebugAndPrint("Created new TPO slot " + newTpoSlot.TpoIndex + " with times " + newTpoSlot.StartTime + ", " + newTpoSlot.EndTime);
			}

			return newTpoSlot;
		}

		private bool GetTpoSlotTimes(Tick tick, out DateTime startTime, out DateTime endTime)
		{
			startTime = DateTime.MinValue;
			endTime = DateTime.MinValue;

			if (tick == null)
			{
				return false;
			}

			EVDELIX.Core.Session.SessionTimes activeSessionTimes = null;

			int tpoCountElongate;

			TimeSpan activeSessionDuration;

			// Defaults to the end of the last slot, or the bars' start date if no slot exists; a
			// valid session start below overrides it.
			startTime = TpoSlots.Count > 0 ? TpoSlots.LastItem().EndTime : Bars.Bars.FromDate;
			DateTime tickTime = tick.GetTickTime();

			// Non-intraday charts use one slot per calendar day.
			if (Bars.Period.IsIntraday == false)
			{
				startTime = tickTime.Date;
				endTime = startTime.Date.AddDays(1.0);
				return true;
			}

			activeSessionTimes = SessionManager.GetSession(tick, false);
			if (activeSessionTimes != null && activeSessionTimes.IsValid)
				startTime = activeSessionTimes.Start;

			// Example with TpoLength 30, session start 09:30: a tick at 10:15 gives ceil(1.5) - 1
			// = 1 or floor(1.5) = 1, so the slot runs 10:00–10:30. At exactly 10:00 the first
			// branch gives 0 (slot 09:30–10:00) and the second gives 1 (10:00–10:30).
			if (Parameters.TpoLength == Bars.Period.Value)
			{
				activeSessionDuration = tickTime - startTime;
				tpoCountElongate = (int)Math.Ceiling(activeSessionDuration.TotalMinutes / Parameters.TpoLength);
				tpoCountElongate = Math.Max(0, tpoCountElongate - 1);
			}
			else
			{
				activeSessionDuration = tickTime - startTime;
				tpoCountElongate = (int)Math.Floor(activeSessionDuration.TotalMinutes / Parameters.TpoLength);
			}

			startTime = startTime.AddMinutes(tpoCountElongate * Parameters.TpoLength);
			endTime = startTime.AddMinutes(Parameters.TpoLength);
			return true;
		}

		/// <summary>
		/// Returns the first and last slot indices inside the interval, or {-1, -1} when none
		/// qualify or start is after end.
		/// </summary>
		internal int[] GetTpoSlotsInInterval(DateTime start, DateTime end)
		{
			if (TpoSlots.Count == 0 || start > end)
				return new int[2] { -1, -1 };

			int rangeFirstIndex = -1;
			int i = 0;
			TpoSlot slot;

			while (i < TpoSlots.Count)
			{
				slot = TpoSlots[i];

				if (slot != null && (Bars.Period.IsIntraday ? slot.EndTime < start : slot.EndTime <= start) == false)
				{
					bool isInInterval;

					// Custom session times accept any overlap; otherwise a slot must lie entirely
					// within start and end.
					if (Parameters.Session.UseCustomTimes)
						isInInterval = slot.EndTime > start && slot.StartTime < end;
					else
						isInInterval = slot.StartTime >= start && slot.StartTime <= end && slot.EndTime >= start && slot.EndTime <= end;

					if (isInInterval)
					{
						rangeFirstIndex = i;
						break;
					}
				}

				i++;
			}

			if (rangeFirstIndex < 0)
				return new int[2] { -1, -1 };

			int[] result = new int[2] { rangeFirstIndex, rangeFirstIndex };

			int index = rangeFirstIndex + 1;
			// Extends the range until a slot starts after end (custom times) or ends past end,
			// with end exclusive for non-intraday bars.
			while (index < TpoSlots.Count)
			{
				slot = TpoSlots[index];

				if (Parameters.Session.UseCustomTimes)
				{
					if (slot.StartTime > end)
						break;
				}
				else if (Bars.Period.IsIntraday ? slot.EndTime > end : slot.EndTime >= end)
				{
					break;
				}

				result[1] = index;
				index++;
			}

			return result;
		}

		internal TpoSlot GetTpoSlotForTime(DateTime time)
		{
			if (allTpoSlots.Count == 0) return null;

			// Linear search returning the first slot that contains the time, or null.
			return TpoSlots.Find((TpoSlot slot) => slot.ContainsTime(time));
		}

		private int GetSessionIndex(DateTime time)
		{
			if (Sessions.Count == 0) return -1;

			// Returns -1 when no session contains the time.
			return Sessions.FindIndex((Session session) => session.ContainsTime(time));
		}

		#endregion

		#region Private helper methods
		/// <summary>
		/// Creates a new session if time is within session bounds.
		/// </summary>
		/// <param name="tick">The current tick from Price Update or Historical Tick Data.</param>
		/// <param name="isNewSession">True, if and only if the custom session splits should be applied to the new session.</param>
		private Session CreateNewSession(Tick tick, bool isNewSession = true)
		{
			if (tick == null)
				return null;

			EVDELIX.Core.Session.SessionTimes activeSessionTimes = SessionManager.GetSession(tick, true);
			if (activeSessionTimes == null || activeSessionTimes.IsValid == false)
				return null;

			DateTime startTime = activeSessionTimes.Start;
			DateTime endTime = activeSessionTimes.EndTime;

			DateTime now = tick.GetTickTime();

			// A stored custom split containing the tick time replaces the SessionManager start and
			// end.
			if (isNewSession)
			{
				int i = 0;
				CustomSessionSplit customSession;
				while (i < customSessionSplitList.Count)
				{
					customSession = customSessionSplitList[i];
					if (customSession != null)
					{
						// With TickReplay a tick exactly at the split start counts as inside;
						// otherwise the start is exclusive.
						bool isInCustomSession = Parameters.HistoricalDataSource.IsIn(HistoricalDataSource.TickReplay)
							? now >= customSession.Start && now <= customSession.End
							: now > customSession.Start && now <= customSession.End;

						if (isInCustomSession)
						{
							startTime = customSession.Start;
							endTime = customSession.End;
							break;
						}
					}

					i++;
				}
			}

			return AddNewSession(startTime, endTime);
		}

		/// <summary>
		/// Adds a new session to the sessoins list.
		/// </summary>
		/// <param name="start">The start time of the new session.</param>
		/// <param name="end">The end time of the new session.</param>
		/// <returns>The new created session.</returns>
		private Session AddNewSession(DateTime start, DateTime end)
		{
			Session session;

			// An empty or reversed range creates nothing and returns null, leaving the current
			// active session unchanged.
			if (start >= end)
				return null;

			// The previous session is marked done before the new one is appended.
			if (activeSession != null)
				activeSession.IsDone = true;

			session = new Session(this, start, end);
			{
				List<Session> sessions = Sessions;

				lock (sessions)
				{
					Sessions.Add(session);
					if (Features.Instance.MarketProfilePlus.IsEnabled)
						_WriteDebugAndPrint("Created new session " + start + ", " + end + " at " + session.StartTpoSlotIndex);

				}
			}

			return session;
		}

		/// <summary>
		/// Calculate the start and end time of the cumulative session.
		/// </summary>
		/// <param name="start">New start time.</param>
		/// <param name="end">New end time.</param>
		/// <returns>True, if and only if the cumulative session covers a calendar period.</returns>
		private bool CalculateCumulativeSessionTimes(ref DateTime start, ref DateTime end)
		{
			// The cumulative period is one unit larger than the session type: Minute maps to a
			// day, Day to a week, Week to a month, Month to a year. Year runs from the bars' start
			// to the end of time and returns false.
			if (Parameters.Session.Type == SessionType.Minute)
			{
				start = CurrentTime.Date;
				end = start.AddDays(1.0);
				return true;
			}
			else if (Parameters.Session.Type == SessionType.Day)
			{
				start = CurrentTime.Date.FirstDayOfWeek();
				end = start.AddDays(7.0);
				return true;
			}
			else if (Parameters.Session.Type == SessionType.Week)
			{
				start = CurrentTime.Date.FirstDayOfMonth();
				end = start.GetFirstDayOfAddMonths(1);
				return true;
			}
			else if (Parameters.Session.Type == SessionType.Month)
			{
				start = CurrentTime.Date.FirstDayOfYear();
				end = start.GetFirstDayOfAddYears(1);
				return true;
			}
			else if (Parameters.Session.Type == SessionType.Year)
			{
				start = Bars.Bars.FromDate;
				end = DateTime.MaxValue;
				return false;
			}

			return false;
		}

		#endregion

		private void UpdateActiveSession(Tick tick)
		{
			if (tick == null || activeSession == null)
				return;

			activeSession.AddTick(tick, activeTpoSlot);
		}

		private void UpdateCumulativeSessionTimes()
		{
			DateTime startTime = DateTime.MinValue, endTime = DateTime.MinValue;

			// Created with an empty range, so the containment test below fails and real times are
			// set at once.
			if (cumulativeSession == null)
				cumulativeSession = new Session(this, startTime, endTime);

			// The period is recomputed only when the current time has left it.
			if (cumulativeSession.ContainsTime(CurrentTime))
				return;

			CalculateCumulativeSessionTimes(ref startTime, ref endTime);

			cumulativeSession.SetTimes(startTime, endTime);
		}

		private void UpdateCumulativeSession(Tick tick)
		{

			if (tick == null)
			{
				return;
			}

			UpdateCumulativeSessionTimes();

			cumulativeSession.AddTick(tick, activeTpoSlot);
		}

		private void RecalculateAllSessions(bool rebuild = false)
		{
			foreach (Session session in Sessions)
			{
				RecalculateSession(session, rebuild);
			}
			RecalculateCumulativeSession(rebuild);
		}

		private void RecalculateActiveSession(bool rebuild = false)
		{
			RecalculateSession(activeSession, rebuild);
		}

		private void RecalculateCumulativeSession(bool rebuild = false)
		{
			UpdateCumulativeSessionTimes();

			RecalculateSession(CumulativeSession, rebuild);
		}

		private void RecalculateSession(Session session, bool rebuild = false)
		{
			if (session == null)
			{
				return;
			}

			// Rebuild runs first, then Recalculate, so a rebuild is always followed by fresh
			// derived values.
			if (rebuild)
			{
				session.Rebuild();
			}

			session.Recalculate();

		}

	}
		#endregion

}
