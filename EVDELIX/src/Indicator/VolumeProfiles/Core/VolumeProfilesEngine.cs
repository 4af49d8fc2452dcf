/*
 * Builds and keeps up to date three kinds of volume profiles on top of the per-bar profiles of the
 * base engine. There is one cumulative profile, a list of periodical profiles cut by bar count,
 * session, day, week, month or year, and a list of user-created manual profiles. On a state
 * transition or a relevant property change, the cumulative and periodical profiles are rebuilt
 * from the stored bar profiles, and historical ticks are otherwise ignored. Realtime ticks go to
 * every open manual profile, to the last periodical profile when the tick falls inside it, and to
 * the cumulative profile, while new realtime bars decide when the next periodical profile opens. A
 * running maximum of periodical volume is kept alongside.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.MaxSum;
using EVDELIX.Common.Profile.Statistics.NakedLines;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Common.Profile.Statistics.VolumeNodes;
using EVDELIX.Core;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.VolumeProfiles.Classes;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.NinjaScript;
using C = EVDELIX.Util.Constants.Constants;
#endregion

namespace EVDELIX.Indicator.VolumeProfiles.Core
{
    /// <summary>
    /// Contains all the required logic of volume profiles
    /// </summary>
    internal class VolumeProfilesEngine : EngineWithBarProfilesBase<VolumeProfilesParameters, VolumeProfile>
    {
        #region Private fields

        /// <summary>
        /// List of all created manual profiles
        /// </summary>
        private List<VolumeProfileWithEvo> manualProfiles;

        /// <summary>
        /// List of all created periodical profiles
        /// </summary>
        private List<VolumeProfileWithEvo> periodicalProfiles;

        /// <summary>
        /// Current working cumulative profile
        /// </summary>
        private VolumeProfile cumulativeProfile;

        /// <summary>
        /// Max value of all periodical profiles
        /// </summary>
        private long maxPeriodicalProfileValue;

        #endregion

        #region Public properties

        /// <summary>
        /// List of all created manual profiles
        /// </summary>
        public List<VolumeProfileWithEvo> ManualProfiles
        {
            // The list is created in onStart and set to null in onStop and Free, so it is only
            // available while the engine runs.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return manualProfiles; }
        }

        /// <summary>
        /// List of all created periodical profiles
        /// </summary>
        public List<VolumeProfileWithEvo> PeriodicalProfiles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return periodicalProfiles; }
        }

        /// <summary>
        /// Current working cumulative profile
        /// </summary>
        public VolumeProfile CumulativeProfile
        {
            // Null before onStart and after onStop or Free.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return cumulativeProfile; }
        }

        /// <summary>
        /// Max value of all periodical profiles
        /// </summary>
        internal long MaxPeriodicalProfileValue
        {
            // Reset to zero when the periodical profiles are rebuilt from history, and otherwise
            // only raised by UpdatePeriodicalProfileMaxValue.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return maxPeriodicalProfileValue; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeProfilesEngine"/> class.
        /// </summary>
        /// <param name="source">The NinjaScript source.</param>
        /// <param name="parameters">The parameters of the engine.</param>
        /// <param name="licenseCheckProducts">The products which will be checked for license.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VolumeProfilesEngine(NinjaScriptBaseSource source, VolumeProfilesParameters parameters, Product[] licenseCheckProducts = null)
            : base(source, parameters, licenseCheckProducts)
        {

        }

        #endregion

        #region EngineBase implementation

        /// <summary>
        /// Frees the engine resources (must be implemented in child classes).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            // Releases the profiles this engine owns, then drops the references, which also makes
            // onIsValid report the engine as unusable.
            manualProfiles.FreeCollection();
            periodicalProfiles.FreeCollection();
            cumulativeProfile.FreeObject();

            manualProfiles = null;
            periodicalProfiles = null;
            cumulativeProfile = null;

            // The base class is freed last, after the profiles that were built from its bar
            // profiles.
            base.Free();
        }

        /// <summary>
        /// Additional things to check if the engine can continue the calculation.
        /// </summary>
        /// <returns>
        /// True - all things are OK, engine can continue
        /// False - engine cannot continue
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onIsValid()
        {
            // The manual list serves as the marker that onStart has run: it is null before start
            // and after onStop or Free, and the tick handler iterates it.
            return base.onIsValid()
                   && manualProfiles != null;
        }

        /// <summary>
        /// Runs the engine.
        /// </summary>
        /// <returns>
        /// True - engine started successfully and can continue
        /// False - engine cannot continue
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onStart()
        {
            // Base start must succeed first; the profile containers below are only created when it
            // does.
            if (!base.onStart())
            {
                return false;
            }

            manualProfiles = new List<VolumeProfileWithEvo>();
            periodicalProfiles = new List<VolumeProfileWithEvo>();

            // Total volume is aggregated as volume-weighted TPO, and the end moves with new data;
            // statistics stay off here and are switched on by
            // CreateCumulativeProfileForHistoricalData after it has added the historical bar
            // profiles.
            cumulativeProfile = new VolumeProfile(this, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo)
            {
                UpdateEndWithNewData = true,
                CanCalculateStatistics = false
            };

            // The PocVa and volume node statistics of the cumulative profile take their settings
            // from the cumulative-profile parameters.
            cumulativeProfile.AddStatistics(new PocVaStatistics(cumulativeProfile,
                                                         Parameters.CumulativeProfilePocVaSettings,
                                                         VolumeProfileDataType.Total), false);

            cumulativeProfile.AddStatistics(new VolumeNodesStatistics(cumulativeProfile,
                                                         Parameters.CumulativeProfileVolumeNodesSettings,
                                                         VolumeProfileDataType.Total), false);

            return true;
        }

        /// <summary>
        /// Stops the engine.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onStop()
        {
            // Same release sequence as Free; afterwards onIsValid returns false until the next
            // onStart creates the lists again.
            manualProfiles.FreeCollection();
            periodicalProfiles.FreeCollection();
            cumulativeProfile.FreeObject();

            manualProfiles = null;
            periodicalProfiles = null;
            cumulativeProfile = null;

            base.onStop();
        }

        /// <summary>
        /// Processes the property changes.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onPropertyChangedHandler(string propertyName)
        {
            // At most one group below is handled per change, checked in order. Tick-size and text
            // settings rebuild the cumulative profile; calculation and periodicity settings
            // rebuild the periodical profiles; PocCalculationMode, SessionIteratorStyle or
            // ValueAreaPercent reload each manual profile.
            base.onPropertyChangedHandler(propertyName);

            if (IsProperty(propertyName, "NearestTickDelta|DecimalsToIgnore|TextPosition|TickDelta", TextComparator.RegExp))
            {
                // We should create new cumulative profile (we need to reload all bars)
                CreateCumulativeProfileForHistoricalData();
            }
            else if (IsProperty(propertyName, "CalculationCount", TextComparator.RegExp)
                     || IsProperty(propertyName,
                        "CalculateCumulativeProfile|CumulativeProfileCalculationMode|CalculatePeriodicalProfiles|PeriodicalProfilePeriodicity",
                        TextComparator.RegExp)
                     || IsProperty(propertyName,
                        "CalculateCumulativeProfile|CumulativeProfileCalculationMode|CalculatePeriodicalProfiles|" +
                        "PeriodicalProfilePeriodicity|PeriodicalProfilePocVaSettings|PeriodicalProfileVolumeNodesSettings",
                        TextComparator.RegExp))
            {
                // A full rebuild from the stored bar profiles, which also resets the periodical
                // maximum to zero.
                CreatePeriodicalProfilesForHistoricalData();
            }
            else if (IsProperty(propertyName, "PocCalculationMode|SessionIteratorStyle|ValueAreaPercent", TextComparator.RegExp))
            {
                // Manual profiles are reloaded in place rather than recreated, so the objects
                // returned earlier by CreateNewManualProfile stay in the list.
                foreach (var profile in ManualProfiles)
                {
                    profile.ReloadData();
                }
            }
        }

        /// <summary>
        /// Processes a state change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onStateTransition()
        {
            // The base transition runs before the rebuilds, which read the bar profiles and
            // session start bars the base class maintains.
            base.onStateTransition();

            // Both rebuilds replace whatever the profiles held with an aggregation over every
            // loaded bar.
            CreateCumulativeProfileForHistoricalData();
            CreatePeriodicalProfilesForHistoricalData();
        }

        /// <summary>
        /// Event handler for new session.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onNewSession(Tick tick, SessionTimes sessionData)
        {
            base.onNewSession(tick, sessionData);

            // Historical sessions are covered by CreateCumulativeProfileForHistoricalData, which
            // in OnlyLastSession mode starts from the last session start bar.
            if (tick.IsHistorical)
            {
                // We don't need to process historical data
                return;
            }

            // Moving StartTime to the session start is the reset for OnlyLastSession mode; in
            // OverAllData mode the start is left as it was.
            if (Parameters.CalculateCumulativeProfile &&
                Parameters.CumulativeProfileCalculationMode == CumulativeProfileCalculationMode.OnlyLastSession)
            {
                // We need to reset cumulative profile
                cumulativeProfile.StartTime = SessionManager.CurrentSession.Start;
            }
        }

        /// <summary>
        /// Event handler for new Bar update.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onNewBar(Tick tick)
        {
            base.onNewBar(tick);

            // Periodical profiles are only checked on realtime bars inside the session; historical
            // periods are built by CreatePeriodicalProfilesForHistoricalData.
            if (IsBarInSession && !tick.IsHistorical)
            {
                // We don't need to process historical data
                if (Parameters.CalculatePeriodicalProfiles)
                {
                    // IsNewSession is passed so that Session periodicity can open its next profile
                    // on the first bar of a session.
                    CheckPeriodicalProfile(tick, IsNewSession);
                }
            }
        }

        /// <summary>
        /// Event handler for new Tick or bar update.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onProcessTick(Tick tick)
        {
            VolumeProfileWithEvo periodicalProfile;

            base.onProcessTick(tick);

            // Historical ticks are skipped here because historical data reaches the profiles
            // through the rebuild methods.
            if (tick.IsHistorical)
            {
                return;
            }

            // A manual profile receives the tick while it is live, or while the tick's bar is at
            // or before its end bar. A non-live profile ending at bar 40 takes ticks of bar 40 but
            // none from bar 41.
            foreach (var profile in manualProfiles)
            {
                if (profile.IsLive || tick.BarIndex <= profile.EndBarIndex)
                {
                    profile.Distribute(tick);
                }
            }

            // Only the last periodical profile can take ticks; earlier ones were finished when
            // their successor was created.
            if (Parameters.CalculatePeriodicalProfiles && periodicalProfiles.Count > 0)
            {
                periodicalProfile = periodicalProfiles.LastItem();

                if (IsInPeriodicalProfile(periodicalProfile, tick, IsBarInSession))
                {
                    periodicalProfile.Distribute(tick);

                    // The running maximum is raised per tick only during realtime processing;
                    // otherwise it is raised when a profile is finished or at the end of a
                    // rebuild.
                    if (Source.IsProcessingRealtimeData)
                    {
                        UpdatePeriodicalProfileMaxValue(periodicalProfile);
                    }
                }
            }

            if (Parameters.CalculateCumulativeProfile)
            {
                // In OnlyLastSession mode, ticks outside the session are not distributed; in
                // OverAllData mode every realtime tick is.
                if (IsInCumulativeProfile(tick, IsBarInSession))
                {
                    cumulativeProfile.Distribute(tick);
                }
            }
        }

        /// <summary>
        /// Creates a new bar profile.
        /// </summary>
        /// <param name="barIndex">Index of the bar.</param>
        /// <returns>
        /// The new bar profile.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override VolumeProfile onCreateNewBarProfile(int barIndex)
        {
            // One profile per bar, starting and ending on that bar index; the cumulative and
            // periodical rebuilds aggregate these profiles by index.
            return new VolumeProfile(this, barIndex, barIndex, VolumeProfileDataType.Total, VolumeType.VolumeWeightedTpo);
        }

        #endregion

        #region Bar/Cumulative profiles

        /// <summary>
        /// Creates the cumulative profile for historical data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateCumulativeProfileForHistoricalData()
        {
            int barIdx, startIdx;

            // Cleared even when the cumulative profile is disabled, so switching it off leaves it
            // empty.
            CumulativeProfile.Clear();

            if (Parameters.CalculateCumulativeProfile)
            {
                // Without any session start bar, no bar profile is added.
                if (StartBarsOfSessions.Length > 0)
                {
                    startIdx = 0;

                    // OverAllData aggregates from bar 0, and OnlyLastSession from the first bar of
                    // the last session. With sessions starting at bars 0, 120 and 250 and last bar
                    // 300, the last-session profile aggregates bars 250 to 300.
                    if (Parameters.CumulativeProfileCalculationMode == CumulativeProfileCalculationMode.OnlyLastSession)
                    {
                        startIdx = StartBarsOfSessions.LastItem();
                    }

                    for (barIdx = startIdx; barIdx <= Bars.LastBarIndex; barIdx++)
                    {
                        CumulativeProfile.AddProfile((VolumeProfile)BarProfiles[barIdx]);
                    }
                }

                // Statistics are enabled only after the bar profiles have been added; the flag is
                // not touched when the cumulative profile is off.
                CumulativeProfile.CanCalculateStatistics = true;
            }
        }

        /// <summary>
        /// Determines whether the bar is in cumulative profile.
        /// </summary>
        /// <param name="tick">The tick.</param>
        /// <param name="isInSession">if set to <c>true</c> [is in session].</param>
        /// <returns>
        ///   <c>true</c> if the bar is in cumulative profile; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsInCumulativeProfile(Tick tick, bool isInSession)
        {
            // A disabled cumulative profile, or any calculation mode other than OverAllData and
            // OnlyLastSession, yields false.
            if (Parameters.CalculateCumulativeProfile)
            {
                if (Parameters.CumulativeProfileCalculationMode == CumulativeProfileCalculationMode.OverAllData)
                {
                    return true;
                }
                else if (Parameters.CumulativeProfileCalculationMode == CumulativeProfileCalculationMode.OnlyLastSession)
                {
                    return isInSession;
                }
            }

            return false;
        }

        #endregion

        #region Periodical profiles

        /// <summary>
        /// Creates the periodical profiles for historical data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreatePeriodicalProfilesForHistoricalData()
        {
            // nextStartIdx holds the first bar of the following profile for BarsCount and Session
            // periodicity. endDate holds the end of the current calendar period and is only
            // compared once a profile exists.
            VolumeProfileWithEvo periodicalProfile = null;
            int barIdx;
            int nextStartIdx = 0;
            int sessionIdx = 0;
            Tick tick;
            DateTime startDate,
                     endDate = DateTime.MinValue,
                     barTime;
            bool created;

            // The list is rebuilt from scratch on every call. The running maximum is reset
            // here as well.
            PeriodicalProfiles.Clear();
            maxPeriodicalProfileValue = 0;

            // With periodical profiles disabled, the list is left empty and the maximum stays
            // zero.
            if (!Parameters.CalculatePeriodicalProfiles)
            {
                return;
            }

            // Each bar is visited once; the branch for the chosen periodicity decides whether this
            // bar opens a new profile, and the bar profile is then added to whichever profile is
            // current.
            for (barIdx = 0; barIdx <= Bars.LastBarIndex; barIdx++)
            {
                // We use strict timing because for History tick processing, Bars.BarTime is the time of the last loaded Bar
                tick = Bars.GetBar(barIdx);
                barTime = tick.GetTickTime();
                created = false;

                if (Parameters.PeriodicalProfilePeriodicity == PeriodicityType.BarsCount)
                {
                    // With PeriodicalProfileBarsCount 5, bar 0 opens a profile for bars 0 to 4 and
                    // sets nextStartIdx to 5; bar 5 finishes it and opens bars 5 to 9, and so on.
                    if (periodicalProfile == null || barIdx >= nextStartIdx)
                    {
                        FinishPeriodicalProfile(periodicalProfile);
                        nextStartIdx = barIdx + Parameters.PeriodicalProfileBarsCount;
                        periodicalProfile = new VolumeProfileWithEvo(this, barIdx, nextStartIdx - 1, VolumeProfileDataType.Total);
                        created = true;
                    }
                }
                else if (Parameters.PeriodicalProfilePeriodicity == PeriodicityType.Session)
                {
                    // The first profile starts at bar 0, and each one ends a bar before the next
                    // entry of StartBarsOfSessions. With session starts 0, 120 and 250, bar 0
                    // opens bars 0 to 119, bar 120 opens bars 120 to 249, and bar 250 reaches the
                    // last-session case.
                    if (periodicalProfile == null || barIdx == nextStartIdx)
                    {
                        FinishPeriodicalProfile(periodicalProfile);

                        if (sessionIdx < StartBarsOfSessions.Length - 1)
                        {
                            nextStartIdx = StartBarsOfSessions[++sessionIdx];
                            periodicalProfile = new VolumeProfileWithEvo(this, barIdx, nextStartIdx - 1, VolumeProfileDataType.Total);
                            created = true;
                        }
                        else if (SessionManager.CurrentSession != null)
                        {
                            // The last session lasts until the end of the current session
                            nextStartIdx = Bars.LastBarIndex + 1;
                            // This profile uses the time bounds of the current session, with
                            // StartBarIndex set to the bar that opens it; nextStartIdx past the
                            // last bar keeps it open for the rest of the loop.
                            periodicalProfile = new VolumeProfileWithEvo(this, SessionManager.CurrentSession.Start,
                                                                         SessionManager.CurrentSession.EndTime,
                                                                         true, VolumeProfileDataType.Total);
                            periodicalProfile.StartBarIndex = barIdx;
                            created = true;
                        }
                    }
                }
                else if (Parameters.PeriodicalProfilePeriodicity == PeriodicityType.Day)
                {
                    // A bar at 14:30 opens a profile from that day's midnight to the next
                    // midnight. Since the test is strictly greater, a bar stamped exactly at the
                    // next midnight still joins the current profile.
                    if (periodicalProfile == null || barTime > endDate)
                    {
                        FinishPeriodicalProfile(periodicalProfile);
                        startDate = barTime.Date;
                        endDate = startDate.AddDays(1);
                        periodicalProfile = new VolumeProfileWithEvo(this, startDate, endDate, true, VolumeProfileDataType.Total);
                        created = true;
                    }
                }
                else if (Parameters.PeriodicalProfilePeriodicity == PeriodicityType.Week)
                {
                    // The week runs seven days from the date FirstDayOfWeek returns for the bar
                    // time, with the same strict end test as for days.
                    if (periodicalProfile == null || barTime > endDate)
                    {
                        FinishPeriodicalProfile(periodicalProfile);
                        startDate = barTime.FirstDayOfWeek();
                        endDate = startDate.AddDays(7);
                        periodicalProfile = new VolumeProfileWithEvo(this, startDate, endDate, true, VolumeProfileDataType.Total);
                        created = true;
                    }
                }
                else if (Parameters.PeriodicalProfilePeriodicity == PeriodicityType.Month)
                {
                    // Month bounds run from FirstDayOfMonth to the first day of the following
                    // month.
                    if (periodicalProfile == null || barTime > endDate)
                    {
                        FinishPeriodicalProfile(periodicalProfile);
                        startDate = barTime.FirstDayOfMonth();
                        endDate = startDate.GetFirstDayOfAddMonths(1);
                        periodicalProfile = new VolumeProfileWithEvo(this, startDate, endDate, true, VolumeProfileDataType.Total);
                        created = true;
                    }
                }
                else if (Parameters.PeriodicalProfilePeriodicity == PeriodicityType.Year)
                {
                    // Year bounds run from FirstDayOfYear to the first day of the following year.
                    if (periodicalProfile == null || barTime > endDate)
                    {
                        FinishPeriodicalProfile(periodicalProfile);
                        startDate = barTime.FirstDayOfYear();
                        endDate = startDate.GetFirstDayOfAddYears(1);
                        periodicalProfile = new VolumeProfileWithEvo(this, startDate, endDate, true, VolumeProfileDataType.Total);
                        created = true;
                    }
                }

                // Statistics are attached once per new profile, before it joins the list.
                if (created)
                {
                    AttachStatisticsToPeriodicalProfile(periodicalProfile);
                    periodicalProfiles.Add(periodicalProfile);
                }

                // Null while no profile has been opened yet; such bars are added to no profile.
                if (periodicalProfile != null)
                {
                    periodicalProfile.AddBarProfile(barIdx);
                }
            }

            // Earlier profiles fed the maximum through FinishPeriodicalProfile; the last one is
            // still open and is folded in here.
            if (periodicalProfile != null)
            {
                UpdatePeriodicalProfileMaxValue(periodicalProfile);
            }
        }

        /// <summary>
        /// Determines whether the bar is in periodical profile.
        /// </summary>
        /// <param name="profile">The periodical profile.</param>
        /// <param name="tick">The tick.</param>
        /// <param name="isInSession">if set to <c>true</c> [is in session].</param>
        /// <returns>
        ///   <c>true</c> if the bar is in periodical profile; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsInPeriodicalProfile(VolumeProfile profile, Tick tick, bool isInSession)
        {
            // A null profile never accepts a tick, and neither does any profile while periodical
            // profiles are switched off.
            if (profile == null)
            {
                return false;
            }
            PeriodicityType periodicity = Parameters.PeriodicalProfilePeriodicity;

            if (Parameters.CalculatePeriodicalProfiles)
            {
                if (periodicity == PeriodicityType.BarsCount)
                {
                    // Tests CurrentBarIndex, not the tick's bar index. With start 10 and count 5,
                    // bars 10 to 14 are inside.
                    if (CurrentBarIndex >= profile.StartBarIndex && CurrentBarIndex < profile.StartBarIndex + Parameters.PeriodicalProfileBarsCount)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (periodicity == PeriodicityType.Session)
                {
                    // Session profiles take every in-session tick; moving to the next profile is
                    // handled by CheckPeriodicalProfile on new bars.
                    return isInSession;
                }
                else if (periodicity == PeriodicityType.Day
                         || periodicity == PeriodicityType.Week
                         || periodicity == PeriodicityType.Month
                         || periodicity == PeriodicityType.Year)
                {
                    // Plain ticks must fall strictly before the profile end, and daily bars
                    // compare their trading day strictly. Other bars compare their time
                    // inclusively, so an intraday bar stamped exactly at the end still counts.
                    if (!tick.IsBar) return tick.Time < profile.CurrentEndTime;
                    else if (tick.IsDailyBar) return tick.TradingDay < profile.CurrentEndTime;
                    else return tick.GetTickTime() <= profile.CurrentEndTime;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the bar time is the end of periodical profile.
        /// </summary>
        /// <param name="tick">The last tick.</param>
        /// <param name="newSession">True if it is a new session.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckPeriodicalProfile(Tick tick, bool newSession)
        {
            bool create = false,
                 updateEndWithNewData = false;
            DateTime startTime = DateTime.MinValue,
                     endTime = DateTime.MinValue,
                     periodStart;
            VolumeProfileWithEvo periodicalProfile;
            PeriodicityType periodicity;

            // Called from onNewBar for realtime bars inside the session; it only opens profiles,
            // and tick distribution happens in onProcessTick.
            if (!Parameters.CalculatePeriodicalProfiles)
            {
                return;
            }

            periodicalProfile = PeriodicalProfiles.LastItem();
            periodicity = Parameters.PeriodicalProfilePeriodicity;

            // A new profile is considered when none exists, when the bar time is past the current
            // end, or on every bar for BarsCount, whose own rule is tested below.
            if (periodicalProfile == null
                || tick.GetTickTime() > periodicalProfile.CurrentEndTime
                || periodicity == PeriodicityType.BarsCount)
            {
                if (periodicity == PeriodicityType.BarsCount)
                {
                    // Opens on a bar index that is a multiple of PeriodicalProfileBarsCount and
                    // later than the current start. With count 5 and a profile starting at bar 7,
                    // bar 10 opens the next one. Its bounds come from that bar, and its end then
                    // moves with new data.
                    if (periodicalProfile == null
                        || (tick.BarIndex > periodicalProfile.StartBarIndex
                            && tick.BarIndex % Parameters.PeriodicalProfileBarsCount == 0))
                    {
                        create = true;
                        updateEndWithNewData = true;
                        startTime = Bars.GetStartTime(tick.BarIndex);
                        endTime = Bars.GetEndTime(tick.BarIndex);
                    }
                }
                else if (periodicity == PeriodicityType.Session)
                {
                    // Opens only on the first bar of a new session, even when the bar time is
                    // already past the current end.
                    if (newSession)
                    {
                        create = true;
                        startTime = SessionManager.CurrentSession.Start;
                        endTime = SessionManager.CurrentSession.EndTime;
                    }
                }
                else if (periodicity == PeriodicityType.Day)
                {
                    // Calendar periodicities open a profile for the period containing the bar time
                    // whenever the previous one has ended.
                    periodStart = tick.GetTickTime().Date;
                    create = true;
                    startTime = periodStart;
                    endTime = periodStart.AddDays(1);
                }
                else if (periodicity == PeriodicityType.Week)
                {
                    periodStart = tick.GetTickTime().FirstDayOfWeek();
                    create = true;
                    startTime = periodStart;
                    endTime = periodStart.AddDays(7);
                }
                else if (periodicity == PeriodicityType.Month)
                {
                    periodStart = tick.GetTickTime().FirstDayOfMonth();
                    create = true;
                    startTime = periodStart;
                    endTime = periodStart.GetFirstDayOfAddMonths(1);
                }
                else if (periodicity == PeriodicityType.Year)
                {
                    periodStart = tick.GetTickTime().FirstDayOfYear();
                    create = true;
                    startTime = periodStart;
                    endTime = periodStart.GetFirstDayOfAddYears(1);
                }
            }

            if (create)
            {
                // The previous profile is finished, and its maximum folded in, before the new one
                // becomes the last item.
                FinishPeriodicalProfile(periodicalProfile);

                periodicalProfile = new VolumeProfileWithEvo(this, startTime, endTime,
                                                             true, VolumeProfileDataType.Total);
                periodicalProfile.UpdateEndWithNewData = updateEndWithNewData;
                // StartBarIndex is what IsInPeriodicalProfile compares against for BarsCount
                // periodicity.
                if (periodicity == PeriodicityType.BarsCount)
                {
                    periodicalProfile.StartBarIndex = tick.BarIndex;
                }
                // Statistics are enabled only if the source has already loaded its historical
                // data.
                periodicalProfile.CanCalculateStatistics = Source.HasHistoricalDataLoaded;

                AttachStatisticsToPeriodicalProfile(periodicalProfile);
                periodicalProfiles.Add(periodicalProfile);
            }
        }

        /// <summary>
        /// Called when the profile has been completed.
        /// </summary>
        /// <param name="profile">The completed profile.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FinishPeriodicalProfile(VolumeProfile profile)
        {
            // Accepts null, as happens for the first profile of a rebuild; the maximum update also
            // ignores null.
            if (profile != null)
            {
                ((VolumeProfile)profile).FinishProfile();
            }
            UpdatePeriodicalProfileMaxValue(profile);
        }

        /// <summary>
        /// Attaches the statistics to given periodical profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachStatisticsToPeriodicalProfile(VolumeProfileWithEvo profile)
        {
            // Periodical profiles carry PocVa statistics with the periodical settings, plus
            // naked-line statistics built without settings.
            if (profile != null)
            {
                profile.AddStatistics(new PocVaStatistics(profile,
                                                          Parameters.PeriodicalProfilePocVaSettings,
                                                          profile.DataType), false);
                profile.AddStatistics(new NakedLinesStatistics(profile, null), false);
            }
        }

        /// <summary>
        /// Updates the maximum value of all periodical profiles.
        /// </summary>
        /// <param name="profile">The profile.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdatePeriodicalProfileMaxValue(VolumeProfile profile)
        {
            // The running maximum only grows here, and a profile without MaxSum statistics leaves
            // it unchanged. With a maximum of 800, a profile whose highest total volume is 950
            // raises it to 950; a later profile at 600 leaves it at 950.
            if (profile != null)
            {
                // This method is crucial - we call it after each new Tick for last profile
                // So we have to calculate it fast
                var maxSumStats = (MaxSumStatistics)profile.GetStatistics(VolumeProfileStatisticsType.MaxSum);
                if (maxSumStats != null)
                {
                    var maxVol = maxSumStats.Result.GetMaxValue(VolumeProfileStatisticsDataType.TotalVolume);
                    if (maxVol > maxPeriodicalProfileValue)
                    {
                        maxPeriodicalProfileValue = maxVol;
                    }
                }
            }
        }

        #endregion

        #region Manual profiles

        /// <summary>
        /// Creates a new manual profile by start & end bar indexes.
        /// </summary>
        /// <param name="startBar">The start bar.</param>
        /// <param name="endBar">The end bar.</param>
        /// <returns>
        /// The new manual profile.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VolumeProfileWithEvo CreateNewManualProfile(int startBar, int endBar)
        {
            VolumeProfileWithEvo profile;

            // Returns null when manual profiles are disabled, so callers must check the result.
            if (!Parameters.CanCreateManualProfiles)
            {
                return null;
            }

            // Bounds are normalized: a request for bars 20 to 12 builds bars 12 to 20.
            if (startBar > endBar)
            {
                VariousUtil.Swap(ref startBar, ref endBar);
            }

            profile = new VolumeProfileWithEvo(this, startBar, endBar, VolumeProfileDataType.Total);

            // Statistics are attached before ReloadData fills the profile from the data already
            // loaded.
            AttachStatisticsToManualProfile(profile);
            profile.ReloadData();

            if (Features.Instance.VolumeProfiles.IsEnabled)
            {
                _WriteDebugAndPrint(string.Format(C.Str2.CreatingPeriodicalProfile, profile.StartTime, profile.EndTime),
                                    Features.FeatureDetail.None, PrintTo.OutputTab1);
            }

            // Once in the list, the profile receives realtime ticks from onProcessTick and is
            // reloaded on relevant property changes.
            manualProfiles.Add(profile);
            return profile;
        }

        /// <summary>
        /// Creates a new manual profile by start & end times.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <returns>
        /// The new manual profile.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VolumeProfileWithEvo CreateNewManualProfile(DateTime startTime, DateTime endTime)
        {
            VolumeProfileWithEvo profile;

            // Same flow as the bar-index overload, but with time bounds; times given in reverse
            // order are swapped.
            if (!Parameters.CanCreateManualProfiles)
            {
                return null;
            }

            if (startTime > endTime)
            {
                VariousUtil.Swap(ref startTime, ref endTime);
            }

            // The profile is built from the time range alone, with no bar indexes given.
            profile = new VolumeProfileWithEvo(this, startTime, endTime,
                                               true, VolumeProfileDataType.Total);

            AttachStatisticsToManualProfile(profile);
            profile.ReloadData();

            if (Features.Instance.VolumeProfiles.IsEnabled)
            {
                _WriteDebugAndPrint(string.Format(C.Str2.CreatingPeriodicalProfile, profile.StartTime, profile.EndTime),
                                    Features.FeatureDetail.None, PrintTo.OutputTab1);
            }

            manualProfiles.Add(profile);
            return profile;
        }

        /// <summary>
        /// Removes the manual profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <returns>True if the profile was removed; otherwise false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveManualProfile(VolumeProfileWithEvo profile)
        {
            bool success;

            // The profile is freed before it is taken out of the list. A profile not in the list
            // is still freed, and the method then returns false.
            if (profile != null)
            {
                if (Features.Instance.VolumeProfiles.IsEnabled)
                {
                    _WriteDebugAndPrint(string.Format(C.Str2.RemovedPeriodicalProfile, profile.StartTime, profile.EndTime),
                                        Features.FeatureDetail.None, PrintTo.OutputTab1);
                }

                profile.FreeObject();
                success = manualProfiles.Remove(profile);
                profile = null;
            }
            else
            {
                // A null argument returns false without touching the list.
                return false;
            }

            return success;
        }

        /// <summary>
        /// Attaches the statistics to given manual profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AttachStatisticsToManualProfile(VolumeProfileWithEvo profile)
        {
            // Manual profiles use their own PocVa settings and the same naked-line statistics as
            // periodical profiles.
            if (profile != null)
            {
                profile.AddStatistics(new PocVaStatistics(profile, Parameters.ManualProfilePocVaSettings, profile.DataType), false);
                profile.AddStatistics(new NakedLinesStatistics(profile, null), false);
            }
        }

        #endregion
    }
}
