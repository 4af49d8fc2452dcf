/*
 * Builds one volume profile per trading session, plus an optional rolling cumulative profile over
 * recent sessions, and writes each bar's session open, low, high, open range and profile
 * statistics into data series. Each new session is appended to a list, linked to the session
 * before it, and the cumulative profile is then trimmed to the sessions it still covers. Ticks
 * feed the current session's profile and, when enabled, the cumulative one. Realtime bars are
 * saved on every tick, while historical bars are saved one bar late, when the next bar opens.
 * Statistics are also stored on each session so the following session can publish them as
 * previous-session values.
 */
namespace EVDELIX.Indicator.VwapMarketProfile.Core
{
    #region Using declarations
    using System;
    using System.Collections.Generic;
    using EVDELIX.Common;
    using EVDELIX.Common.Data;
    using EVDELIX.Common.Profile;
    using EVDELIX.Common.Profile.Statistics;
    using EVDELIX.Common.Profile.Statistics.PocVa;
    using EVDELIX.Core;
    using EVDELIX.Core.Session;
    using EVDELIX.Indicator.VwapMarketProfile.Classes;
    using EVDELIX.Util;
    using EVDELIX.Util.Extensions;
    #endregion

    /// <summary>
    /// Vwap market profile indicator logic.
    /// </summary>
    internal class VwapMarketProfileEngine : EVDELIX.Core.EngineBase<VwapMarketProfileParameters>
    {
        #region Private fields

        /// <summary>
        /// Cut-off for the open range: while a tick's time is at or before it, the session's open
        /// range follows the session low and high. It is reset to DateTime.MinValue on start.
        /// </summary>
        private DateTime openRangeTime;
        /// <summary>
        /// Sessions in creation order; each session's index is the list count at the time it was
        /// created, so it matches its list position.
        /// </summary>
        private List<Session> allSessions;
        private VolumeProfile cumulativeProfile;
        /// <summary>
        /// The most recently added session, which receives the ticks.
        /// </summary>
        private Session currentSession;

        #endregion


        #region Properties

        public List<Session> Sessions { get { return allSessions; } }
        public VolumeProfile CumulativeVolumeProfile { get { return cumulativeProfile; } }

        #endregion


        public VwapMarketProfileEngine(NinjaScriptBaseSource source, VwapMarketProfileParameters parameters, Product[] licenseCheckProducts = null)
            : base(source, parameters, licenseCheckProducts) { }

        #region Event methods

        /// <summary>
        /// Releases the same objects as onStop, so the engine is unusable until onStart runs again.
        /// </summary>
        internal override void Free()
        {
            Disposer.FreeCollection(allSessions);
            Disposer.FreeObject(cumulativeProfile);

            allSessions = null;
            cumulativeProfile = null;
            currentSession = null;

            base.Free();
        }

        protected override bool onIsValid()
        {
            // The lists are created in onStart and nulled in onStop and Free, so this also reports
            // whether the engine is started.
            return base.onIsValid() && allSessions != null && cumulativeProfile != null;
        }

        protected override bool onStart()
        {
            if (!base.onStart())
                return false;

            // Sessions
            allSessions = new List<Session>();

            // Cumulative volume profile
            cumulativeProfile = new VolumeProfile(this, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo)
            {
                IsLive = true,
                CanCalculateStatistics = Source.HasHistoricalDataLoaded
            };

            // Cumulative statistics use their own settings, separate from the per-session
            // PocVaSettings used in SaveBarValues.
            cumulativeProfile.AddStatistics(new PocVaStatistics(cumulativeProfile, Parameters.CumulativePocVaSettings, VolumeProfileDataType.Total), false);

            // Clear open range time
            openRangeTime = DateTime.MinValue;

            // Clear current
            currentSession = null;

            return true;
        }

        /// <summary>
        /// Clearing currentSession with the list keeps onProcessTick from touching a freed session
        /// after a stop.
        /// </summary>
        protected override void onStop()
        {
            Disposer.FreeCollection(allSessions);
            Disposer.FreeObject(cumulativeProfile);
            allSessions = null;
            cumulativeProfile = null;
            currentSession = null;

            base.onStop();
        }

        /// <summary>
        /// Statistics calculation is held back during history. At the transition it is switched on
        /// and the current bar is saved at once, so the last bar has values before realtime ticks
        /// arrive.
        /// </summary>
        protected override void onStateTransition()
        {
            base.onStateTransition();

            if (currentSession != null)
            {
                currentSession.Volumes.CanCalculateStatistics = true;
                SaveBarValues(CurrentBarIndex, currentSession);
            }

            cumulativeProfile.CanCalculateStatistics = true;
        }

        /// <summary>
        /// The new session is appended before CalculateCumulativeProfile runs, which relies on it
        /// being the last list item.
        /// </summary>
        protected override void onNewSession(Tick tick, SessionTimes sessionData)
        {
            base.onNewSession(tick, sessionData);

            var session = new Session(this, allSessions.Count, sessionData)
            {
                PreviousSession = currentSession
            };
            // In realtime the previous session is finished here. In history it is finished in
            // ProcessPreviousHistoricalBar, once its last bar has been saved.
            if (Source.IsProcessingRealtimeData)
            {
                if (currentSession != null)
                    currentSession.FinishSession();
            }
            allSessions.Add(session);
            currentSession = session;

            CalculateCumulativeProfile();
        }

        protected override void onNewBar(Tick tick)
        {
            base.onNewBar(tick);

            if (Source.IsProcessingHistoricalData)
                ProcessPreviousHistoricalBar();
        }

        /// <summary>
        /// Accepts out-of-session ticks too, so onProcessTick can fill or blank the data series
        /// between sessions.
        /// </summary>
        protected override bool onCanProcessTick(Tick tick, bool isInSession)
        {
            return tick != null;
        }

        protected override void onProcessTick(Tick tick)
        {
            base.onProcessTick(tick);

            if (currentSession == null)
                return;

            var session = currentSession;

            // Outside of session
            if (!IsBarInSession)
            {
                if (!Parameters.BlankBetweenSessions)
                    CopyPreviousDsValues(0);
                return;
            }

            // The start bar must be updated before CalculateOpenRangeTime, which reads Bars at
            // session.StartBar when OpenRangeFromFirstBar is set.
            if (IsFirstBarOfSession)
            {
                session.UpdateStartBar(tick.BarIndex);
                session.Open = tick.Open;
                session.OpenRange = new LowHighRange(session.Open, session.Open);
                CalculateOpenRangeTime();
            }
            session.UpdateEndBar(tick.BarIndex);

            // A negative Low or High means the value has not been set yet, so the first tick sets
            // it and later ticks widen it.
            session.Low = session.Low < 0 ? tick.Low : Math.Min(session.Low, tick.Low);
            session.High = session.High < 0 ? tick.High : Math.Max(session.High, tick.High);

            // Update session open range
            if (tick.Time <= openRangeTime)
                session.OpenRange = new LowHighRange(session.Low, session.High);

            // Add current tick volumes
            if (IsBarInSession && !session.IsDone)
                session.Volumes.Distribute(tick);

            if (Parameters.CalculateCumulativeProfile)
            {
                // Cumulative volume profile
                if (cumulativeProfile.ContainsTime(tick.Time))
                    cumulativeProfile.Distribute(tick);
            }

            if (Source.IsProcessingRealtimeData)
                SaveBarValues(tick.BarIndex, session);
        }

        #endregion

        #region Private methods

        // Save values of the previous historical bar
        private void ProcessPreviousHistoricalBar()
        {
            int barIndex = CurrentBarIndex - 1;
            if (barIndex < 0)
                return;

            var session = currentSession;
            // On a session's first bar, the closed bar may be the last bar of the previous
            // session. It is finished and saved only if it still isn't done and its index matches
            // that session's EndBar.
            if (IsFirstBarOfSession)
            {
                var previous = (Session)session.PreviousSession;
                if (previous == null)
                    return;

                if (barIndex == previous.EndBar && !previous.IsDone)
                {
                    previous.FinishSession();
                    SaveBarValues(barIndex, previous);
                    return;
                }
            }
            else if (SessionManager.IsInCurrentSession(Bars.GetBar(barIndex, null, false)))
            {
                // Statistics are enabled only for the duration of the save, so the profile is
                // evaluated once per closed bar rather than on every historical tick.
                session.Volumes.CanCalculateStatistics = true;
                SaveBarValues(barIndex, session);
                session.Volumes.CanCalculateStatistics = false;
                return;
            }

            // Bars outside any session carry the prior values forward unless the parameters ask
            // for blanks.
            if (!Parameters.BlankBetweenSessions)
                CopyPreviousDsValues(1);
        }

        // Save builder data series values
        private void SaveBarValues(int barIndex, Session session)
        {
            if (session == null)
                return;

            // Session
            SetDsValueAt(DataSeriesType.SessionOpen, barIndex, session.Open);
            SetDsValueAt(DataSeriesType.SessionLow, barIndex, session.Low);
            SetDsValueAt(DataSeriesType.SessionHigh, barIndex, session.High);
            SetDsValueAt(DataSeriesType.OpenRangeLow, barIndex, session.OpenRange.Low);
            SetDsValueAt(DataSeriesType.OpenRangeHigh, barIndex, session.OpenRange.High);

            // Session statistics
            PocVaStatistics pocvaStatistics = (PocVaStatistics)session.Volumes.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);
            // Without valid statistics the method returns here, so the previous-session series are
            // also left unset for this bar.
            if (pocvaStatistics == null || !pocvaStatistics.IsValid)
                return;

            var settings = Parameters.PocVaSettings;
            // Each statistic is written only when enabled and positive (or non-null for ranges).
            // The session field keeps its last written value, which later becomes this session's
            // previous-session value.
            if (settings.CalculatePoc && pocvaStatistics.Result.Poc > 0)
            {
                session.Poc = pocvaStatistics.Result.Poc;
                SetDsValueAt(DataSeriesType.Poc, barIndex, session.Poc);
            }

            if (settings.CalculateMean && pocvaStatistics.Result.Mean > 0)
            {
                session.Mean = pocvaStatistics.Result.Mean;
                SetDsValueAt(DataSeriesType.Mean, barIndex, session.Mean);
            }

            if (settings.CalculateVaMean && pocvaStatistics.Result.VaMean > 0)
            {
                session.VaMean = pocvaStatistics.Result.VaMean;
                SetDsValueAt(DataSeriesType.VaMean, barIndex, session.VaMean);
            }

            if (settings.CalculateVa1 && pocvaStatistics.Result.Va1 != null)
            {
                // Stores a new LowHighRange built from the result rather than the result object
                // itself.
                session.Va1 = new LowHighRange((LowHighRange)pocvaStatistics.Result.Va1);
                SetDsValueAt(DataSeriesType.Va1Low, barIndex, session.Va1.Low);
                SetDsValueAt(DataSeriesType.Va1High, barIndex, session.Va1.High);
            }

            if (settings.CalculateVa2 && pocvaStatistics.Result.Va2 != null)
            {
                session.Va2 = new LowHighRange((LowHighRange)pocvaStatistics.Result.Va2);
                SetDsValueAt(DataSeriesType.Va2Low, barIndex, session.Va2.Low);
                SetDsValueAt(DataSeriesType.Va2High, barIndex, session.Va2.High);
            }

            // Previous session
            var previous = (Session)session.PreviousSession;
            if (previous == null)
                return;

            if (settings.CalculatePoc && previous.Poc > 0)
                SetDsValueAt(DataSeriesType.LastPoc, barIndex, previous.Poc);

            if (settings.CalculateMean && previous.Mean > 0)
                SetDsValueAt(DataSeriesType.LastMean, barIndex, previous.Mean);

            if (settings.CalculateVaMean && previous.VaMean > 0)
                SetDsValueAt(DataSeriesType.LastVaMean, barIndex, previous.VaMean);

            if (settings.CalculateVa1 && previous.Va1 != null)
            {
                SetDsValueAt(DataSeriesType.LastVa1Low, barIndex, previous.Va1.Low);
                SetDsValueAt(DataSeriesType.LastVa1High, barIndex, previous.Va1.High);
            }

            if (settings.CalculateVa2 && previous.Va2 != null)
            {
                SetDsValueAt(DataSeriesType.LastVa2Low, barIndex, previous.Va2.Low);
                SetDsValueAt(DataSeriesType.LastVa2High, barIndex, previous.Va2.High);
            }
        }

        /// <summary>
        /// Measures the open range from the first bar's time or from the scheduled session start,
        /// whichever the parameters select.
        /// </summary>
        private void CalculateOpenRangeTime()
        {
            openRangeTime = DateTime.MinValue;
            if (currentSession == null)
                return;

            var session = currentSession;
            if (Parameters.OpenRangeFromFirstBar)
                openRangeTime = Bars[session.StartBar].Time.AddMinutes(Parameters.OpenRangeLength);
            else
                openRangeTime = session.StartTime.AddMinutes(Parameters.OpenRangeLength);
        }

        /// <summary>
        /// Keeps the cumulative profile to the last CumulativeProfileSessionsCount sessions.
        /// Example with a count of 3 and a new session at index 5: sessions 4 and 3 give the price
        /// range, anything outside it is removed, and session 2's volumes are subtracted, leaving
        /// sessions 3 to 5.
        /// </summary>
        private void CalculateCumulativeProfile()
        {
            if (!Parameters.CalculateCumulativeProfile || allSessions.LastItem() == null)
                return;

            double start = -1, end = -1;
            int index = allSessions.LastIndex();
            // Starts at 1 because the newest session has no ticks yet. Stops at index 0, so early
            // sessions use fewer predecessors.
            for (int i = 1; i < Parameters.CumulativeProfileSessionsCount && index >= i; i++)
            {
                var session = allSessions[index - i];
                start = start < 0 ? session.Low : Math.Min(start, session.Low);
                end = end < 0 ? session.High : Math.Max(end, session.High);
            }

            // When there is no predecessor, or the count is 1 or less, start and end stay at -1
            // and nothing is trimmed.
            if (start >= 0 && end >= 0)
                cumulativeProfile.RemoveOutsideOfRange(start, end);

            // Subtraction starts only once more than the count of sessions exist. Example: with a
            // count of 3, index 3 subtracts session 0.
            if (index >= Parameters.CumulativeProfileSessionsCount)
                cumulativeProfile.SubtractProfile(allSessions[index - Parameters.CumulativeProfileSessionsCount].Volumes);
        }

        // Export to Csv file
        protected override void onExportToCsvFile()
        {
            // The file name carries the current local time, so each export creates a new file.
            string path = VariousUtil.GetPath(Constants.Path_Export, string.Format("MarketProfile Vwap_{0:yyyyMMdd HHmmss}.csv", DateTime.Now));
            try
            {
                using (var writer = new System.IO.StreamWriter(path))
                {
                    writer.WriteLine("Session;Open Time;Close Time;Open Bar;Close Bar;Open;High;Low;\"Va1 Low\";\"Va1 High\";\"Va2 Low\";\"Va2 High\";\"Open Range Low\";\"Open Range High\";POC;Mean;\"VaMean\";POC Mean Va1 Low;POC Mean Va1 High;POC Mean Va2 Low;POC Mean Va2 High");
                    // Locks the session list during the export.
                    lock (Sessions)
                    {
                        foreach (var session in Sessions)
                        {
                            writer.WriteLine("{0};{1:yyyy-MM-dd HH:mm:ss};{2:yyyy-MM-dd HH:mm:ss};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12};{13};{14};{15};{16}",
                                             session.Index, session.StartTime, session.EndTime, session.StartBar, session.EndBar, session.Open, session.High, session.Low,
                                             session.Va1?.Low, session.Va1?.High, session.Va2?.Low, session.Va2?.High,
                                             session.OpenRange.Low, session.OpenRange.High, session.Poc, session.Mean, session.VaMean);
                            // Per-bar rows leave the session columns empty so their POC, Mean and
                            // VaMean values fall under those header columns, followed by the bar's
                            // Va1 and Va2 bounds.
                            for (int i = session.StartBar; i <= session.EndBar; i++)
                            {
                                writer.WriteLine("{0};;;;;;;;;;;;;;{1};{2};{3};{4};{5};{6};{7}",
                                                 i, GetDsValueAt(DataSeriesType.Poc, i), GetDsValueAt(DataSeriesType.Mean, i), GetDsValueAt(DataSeriesType.VaMean, i),
                                                 GetDsValueAt(DataSeriesType.Va1Low, i), GetDsValueAt(DataSeriesType.Va1High, i),
                                                 GetDsValueAt(DataSeriesType.Va2Low, i), GetDsValueAt(DataSeriesType.Va2High, i));
                            }
                        }
                    }
                    writer.Close();
                }
            }
            catch (Exception exception)
            {
                // A failed write or path is reported through the error writer rather than thrown
                // to the caller.
                _WriteError(exception, "");
            }
        }

        #endregion
    }
}
