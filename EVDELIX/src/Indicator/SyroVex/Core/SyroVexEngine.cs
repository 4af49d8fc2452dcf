/*
 * Tracks one SyroVex per instrument and trading date: the largest order book value seen that day,
 * shown as a custom level that grows in time until it ends. Order book ticks drive it. A date
 * change resets it, a greater value at any price replaces it, and a smaller value at its own price
 * marks it done. A one-second timer moves the end time of an open value to the current time. Each
 * change is copied into a level that is found or created in CustomLevelManager under an id built
 * from the date, and is then announced through Changed.
 */
using EVDELIX.Common;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Common.Data;
using FeatureDetail = EVDELIX.Common.Features.FeatureDetail;
using EVDELIX.Core;
using EVDELIX.Indicator.SyroVex.Classes;
using EVDELIX.Indicator.SyroVex.Events;
using EVDELIX.Util;
using System;
using System.Windows.Media;

namespace EVDELIX.Indicator.SyroVex.Core
{
    /// <summary>
    /// Subscribers receive the engine's current value, which is null after a date reset.
    /// </summary>
    internal delegate void SyroVexChangeEventHandler(SyroVexEventArgs e);

    // Engine to draw SyroVex.
    internal class SyroVexEngine : EngineBase<SyroVexParameters>
    {
        //################################
        #region Definitions

        #region Private
        private SyroVexValue bbValue = null;
        /// <summary>
        /// Mirrors bbValue in the level manager. UpdateSyroVexLevel looks it up again by levelId
        /// before each update, so a stale reference here is not relied on.
        /// </summary>
        private SyroVexLevel bbLevel = null;

        /// <summary>
        /// levelId, dateString and fileName are always set together by SetValuesForNewDate. An
        /// empty dateString makes the next call report a new date.
        /// </summary>
        private string levelId = "";
        private string dateString = "";
        private string fileName = "";
        #endregion

        #region Public
        /// <summary>
        /// Raised after every level update and on a date reset.
        /// </summary>
        public event SyroVexChangeEventHandler Changed;
        #endregion

        #endregion
        //################################
        #region Properties

        public SyroVexValue Value { get { return bbValue; } }
        public SyroVexLevel SyroVexLevel { get { return bbLevel; } }

        #endregion
        //################################
        #region Methods

        public SyroVexEngine(NinjaScriptBaseSource source, SyroVexParameters parameters, Product[] licenseCheckProducts = null)
            : base(source, parameters, licenseCheckProducts)
        {
        }

        internal override void Free()
        {
            // The value is freed here while the level is only dereferenced, because the level
            // belongs to CustomLevelManager.
            Disposer.FreeObject(bbValue);
            bbValue = null;
            bbLevel = null;
            base.Free();
        }

        protected override bool onStart()
        {
            if (!base.onStart())
                return false;

            // While a value is open, the timer extends its end time once a second.
            OneSecondTimer.Instance.Tick += new OnSecondTimerHandler(OnTimerTick);
            // dateString is empty after construction or onStop, so this returns true and sets the
            // id and file name for today.
            if (SetValuesForNewDate(OneSecondTimer.GetTimeNow(), "yyyy-MM-dd"))
            {
                // If a level for today already exists, the value is rebuilt from it, so drawing
                // continues after a restart.
                bbLevel = GetExistingSyroVexLevel(levelId);
                bbValue = bbLevel == null ? null :
                    new SyroVexValue(bbLevel.StartTime, bbLevel.EndTime, bbLevel.BidAskType, bbLevel.Price, bbLevel.Value);

                if ((bbValue != null) && Features.Instance.SyroVex.IsEnabled)
                {
                    _WriteDebug(string.Format("SyroVex - onStart , Price={0} Value={1}",
                        InstrumentPrice.FormatPrice(bbValue.Price, true), bbValue.Value), FeatureDetail.None);
                }
            }

            return true;
        }

        protected override void onStop()
        {
            // Removing a fresh delegate works because delegates for the same method and instance
            // compare equal.
            OneSecondTimer.Instance.Tick -= new OnSecondTimerHandler(OnTimerTick);
            Disposer.FreeObject(bbValue);
            bbValue = null;
            bbLevel = null;
            // Clearing dateString makes the next start treat today as a new date.
            dateString = "";
            fileName = "";
            levelId = "";
            base.onStop();
        }

        /// <summary>
        /// Remove operations are ignored, so a pulled order never starts or ends a SyroVex; only a
        /// smaller value arriving on the same price marks it done.
        /// </summary>
        protected override void onProcessOrderBookTick(OrderBookTick tick)
        {
            // Remove operations are ignored.
            if (tick.Operation == OrderBookTick.DomOperation.Remove)
                return;

            var time = tick.GetTickTime();

            // A new day starts a new SyroVex.
            if (SetValuesForNewDate(time, "yyyy-MM-dd"))
            {
                // The old value is closed before it is dropped, and Changed then carries null.
                if (bbValue != null)
                    bbValue.IsDone = true;
                bbValue = null;
                bbLevel = null;
                callChangedEvent();
            }

            // The level of the current value is missing, create it again.
            if ((GetExistingSyroVexLevel(levelId) == null) && (bbValue != null))
            {
                if (Features.Instance.SyroVex.IsEnabled)
                {
                    _WriteDebug(string.Format("SyroVex.Core: onProcessOrderBookTick restoreLevel: Price={0} Value={1}",
                        InstrumentPrice.FormatPrice(bbValue.Price, true), bbValue.Value), FeatureDetail.None);
                }
                UpdateSyroVexLevel();
            }

            if (bbValue == null)
            {
                // After this call bbValue is non-null, so the comparisons below cannot dereference
                // null.
                CreateSyroVexValue(tick);
                if (Features.Instance.SyroVex.IsEnabled)
                {
                    _WriteDebug(string.Format("SyroVex.Core: onProcessOrderBookTick createSyroVex: Price={0} Value={1}",
                        InstrumentPrice.FormatPrice(tick.Price, true), tick.Value), FeatureDetail.None);
                }
            }

            // A greater value replaces the current one.
            if (tick.Value > bbValue.Value)
            {
                if (Features.Instance.SyroVex.IsEnabled)
                {
                    _WriteDebug(string.Format("SyroVex.Core: onProcessOrderBookTick newSyroVex: Price={0} OldValue={1} NewValue={2}",
                        InstrumentPrice.FormatPrice(tick.Price, true), bbValue.Value, tick.Value), FeatureDetail.None);
                }
                // A replacement happens at any price, even when the current value is done. For
                // example, if the current value is 50 at price A, a tick of 80 at price B makes B
                // the SyroVex with 80.
                CreateSyroVexValue(tick);
                return;
            }

            // The value on the same price became smaller, so the SyroVex is done.
            if (
                InstrumentPrice.EqualPrices(tick.Price, bbValue.Price) &&
                (tick.Value < bbValue.Value) &&
                !bbValue.IsDone
            )
            {
                if (Features.Instance.SyroVex.IsEnabled)
                {
                    _WriteDebug(string.Format("SyroVex.Core: onProcessOrderBookTick doneSyroVex: Price={0} Value={1} TickValue={2}",
                        InstrumentPrice.FormatPrice(tick.Price, true), bbValue.Value, tick.Value), FeatureDetail.None);
                }
                // For example, if the current value is 80 at price B, a tick of 60 at B ends it at
                // the tick time. A tick of 60 at another price changes nothing.
                bbValue.UpdateEndTime(time);
                bbValue.IsDone = true;
                UpdateSyroVexLevel();
            }
        }

        /// <summary>
        /// Extends only an open value. Once IsDone is set, only a new greater value restarts the
        /// updates.
        /// </summary>
        private void OnTimerTick(OneSecondTimerEventArgs args)
        {
            if ((bbValue == null) || bbValue.IsDone)
                return;

            // In playback the playback clock is used instead of the timer's own time.
            if (NTUtil.IsConnectedPlayback())
            {
                bbValue.UpdateEndTime(NinjaTrader.Cbi.Connection.PlaybackConnection.Now);
                UpdateSyroVexLevel();
            }
            else if (args.DataConnected)
            {
                bbValue.UpdateEndTime(args.Time);
                UpdateSyroVexLevel();
            }
            else
            {
                // Without a data connection the value is closed but the level is not updated. It
                // keeps its last end time, and no Changed event is raised.
                bbValue.IsDone = true;
            }
        }

        private void CreateSyroVexValue(OrderBookTick tick)
        {
            // The new value replaces the old one, and its price, times, type and value are pushed
            // to today's level.
            bbValue = new SyroVexValue(tick);
            UpdateSyroVexLevel();
        }

        private void UpdateSyroVexLevel()
        {
            // The level is searched again on each call, so a level removed from the manager is
            // recreated instead of being edited.
            bbLevel = GetExistingSyroVexLevel(levelId);

            if (bbLevel != null)
            {
                // Field changes are grouped between BeginChanges and EndChanges. Caption, line and
                // file name are kept as set at creation.
                bbLevel.BeginChanges();
                {
                    bbLevel.Price = bbValue.Price;

                    bbLevel.StartTime = bbValue.StartTime;
                    bbLevel.EndTime = bbValue.EndTime;
                    bbLevel.BidAskType = bbValue.Type;
                    bbLevel.Value = bbValue.Value;
                    //##################################
                    // The rest are not changing because already defined.
                }
                bbLevel.EndChanges();
            }
            else
            {
                // The caption uses placeholders for the date and value rather than literal text.
                var newCaption = new CustomLevelCaption()
                {
                    Position = CustomLevelCaptionPosition.Right,
                    Text = string.Format("SyroVex {0}, {1}",
                        Placeholders.SyroVexDate.Holder,
                        Placeholders.SyroVexValue.Holder),
                };

                SyroVexEngine thisEngine = this;

                var newSyroVexLevel = new SyroVexLevel()
                {
                    Instrument = Source.InstrumentName,
                    LevelId = levelId,
                    Caption = newCaption,
                    Line = new Drawing.LineSettings(Brushes.Gray, 2f, Drawing.LineDashStyle.Dash),
                    FileName = fileName,
                    Guid = Guid.NewGuid(),

                    Price = bbValue.Price,

                    StartTime = bbValue.StartTime,
                    EndTime = bbValue.EndTime,
                    BidAskType = bbValue.Type,
                    Value = bbValue.Value,
                };

                // bbLevel must be assigned before Add, because Add is passed the field.
                thisEngine.bbLevel = newSyroVexLevel;
                CustomLevelManager.Instance.Add(bbLevel, true);
            }
            callChangedEvent();
        }

        private bool SetValuesForNewDate(DateTime time, string dateFormat = "yyyy-MM-dd")
        {
            // Returns true only when the formatted date differs from the stored one. Under
            // "yyyy-MM-dd", ticks on the same calendar day return false.
            string newDateString = FormatDate(time, dateFormat);
            if (dateString != newDateString)
            {
                dateString = newDateString;
                levelId = FormatLevelId(dateString);
                fileName = FormatFileName(dateString);
                return true;
            }
            return false;
        }

        private string FormatDate(DateTime time, string dateFormat = "yyyy-MM-dd")
        {
            // time.Date drops the time of day, so only the calendar date reaches the string.
            return time.Date.ToString(dateFormat);
        }

        private string FormatLevelId(DateTime time, string dateFormat = "yyyy-MM-dd")
        {
            return string.Format("SyroVexDateTake:{0}", FormatDate(time, dateFormat));
        }

        private string FormatLevelId(string dateString)
        {
            // The id is "SyroVexDateTake:" followed by the date string, so each date maps to one
            // level per instrument.
            return string.Format("SyroVexDateTake:{0}", dateString);
        }

        private string FormatFileName(DateTime time, string dateFormat = "yyyy-MM-dd")
        {
            return FormatFileName(FormatDate(time, dateFormat));
        }

        private string FormatFileName(string dateString)
        {
            // The file name is the path prefix followed by the date string.
            return Constants.Path_SyroVexPrefix + dateString;
        }

        private SyroVexLevel GetExistingSyroVexLevel(string levelId)
        {
            // Filters by SyroVex type, instrument and level id. The first match is used and the
            // others are ignored.
            var levels = CustomLevelManager.Instance.FilterByLevelId(LevelType.SyroVex, Source.InstrumentName, levelId, "");
            if (levels.Length > 0)
                return (SyroVexLevel)levels[0];

            return null;
        }

        private void callChangedEvent()
        {
            // The handler is copied locally so that an unsubscribe between the null check and the
            // call cannot cause a call on null.
            var handler = Changed;
            if (handler != null)
                handler(new SyroVexEventArgs(bbValue));
        }

        #endregion
    }
}
