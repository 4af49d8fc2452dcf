/*
 * A Market Analyzer column that picks one custom price level from the engine's level list and
 * shows its price, its signed or absolute distance from the current price, or its caption.
 * Whenever the engine reports new levels, or the column enters realtime, CreateLevelsList collects
 * the levels active at the engine's current time, filtered by type, ID and file. GetWatchedLevel
 * then ranks them by distance and keeps the one at position LevelOrder. onSetCurrentValue rebuilds
 * the list when a future level starts or an active one ends, and writes the displayed value.
 * Alerts can be limited to one per level for each alert condition by recording level Guids.
 */
#region using statements

using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Core;
using EVDELIX.Core.MarketAnalyzer;
using EVDELIX.Indicator.CustomLevels.Core;
using EVDELIX.MarketAnalyzer;
using EVDELIX.Util.Converter;
using EVDELIX.Util.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;

#endregion
// This namespace holds Market Analyzer columns in this folder and is required. Do not change it.
namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
    /// <summary>
    /// Only the level stored in currentLevel is shown and alerted on; the levels dictionary is
    /// shared between engine callbacks and value updates under a lock.
    /// </summary>
    public class TC_CustomLevels : MarketProfitPackMarketAnalyzerColumnBase
    {
        protected const string WAITING = "-WAITING-";
        protected const string UNSET_TEXT = "";
        
        /// <summary>
        /// Keyed by the level's closest price when the list was built, so it holds at most one
        /// level per key price; ranking recomputes distances from the level itself.
        /// </summary>
        private Dictionary<double, BasicCustomLevel> levels = new Dictionary<double, BasicCustomLevel>();

        /// <summary>
        /// For each alert condition, the Guids of the levels it has already fired on; written only
        /// when OnlyOneAlertPerLevel is set.
        /// </summary>
        private Dictionary<TraderCopAlertCondition, HashSet<Guid>> usedGuids = new Dictionary<TraderCopAlertCondition, HashSet<Guid>>();
        private BasicCustomLevel currentLevel;
        /// <summary>
        /// hasInactiveLevel and inactiveLevelTime record the earliest start time of a level that
        /// had not yet begun when the list was built.
        /// </summary>
        private bool hasInactiveLevel;
        private DateTime inactiveLevelTime;
        /// <summary>
        /// Earliest end time among the levels that were active at build time; passing it forces a
        /// rebuild.
        /// </summary>
        private DateTime activeLevelEndTime = DateTime.MaxValue;

        #region PROPERTIES

        internal CustomLevelsParameters Parameters => (CustomLevelsParameters)base.Parameters;
        internal CustomLevelsEngine Engine => (CustomLevelsEngine)base.Engine;

        //-------------------------- SETTINGS -----------------------------------------

        [Display(GroupName = "(1) Settings", Name = "Multi price per level", Order = 0)]
        [Range(1, 100000)]
        [CustomCopy(true)]
        public int MultiPricePerLevelForDistance { get; set; }

        /// <summary>
        /// Changing this refreshes the whole property grid so AbsoluteValue can appear or hide.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Value type", Order = 1)]
        [CustomCopy(true)]
        [RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        public ColumnValueType ValueType { get; set; }
        
        [Display(GroupName = "(1) Settings", Name = "Absolute value", Order = 2)]
        [CustomCopy(true)]
        [DynamicProperty]
        public bool AbsoluteValue { get; set; }

        [Display(GroupName = "(1) Settings", Name = "Check Syrovex levels", Order = 3)]
        [CustomCopy(true)]
        public bool CheckSyroVexLevels { get; set; }

        [Display(GroupName = "(1) Settings", Name = "Check linked levels", Order = 4)]
        [CustomCopy(true)]
        public bool CheckLinkedLevels { get; set; }

        [Display(GroupName = "(1) Settings", Name = "Check zone edges", Order = 5)]
        [CustomCopy(true)]
        public bool CheckZoneEdges { get; set; }
        
        /// <summary>
        /// One-based rank by distance: 1 is the nearest level, 2 the next nearest, and so on.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Level order", Order = 6)]
        [Range(1, System.Int32.MaxValue)]
        [CustomCopy(true)]
        public int LevelOrder { get; set; }

        /// <summary>
        /// An empty value disables the ID filter; otherwise only levels whose LevelId matches
        /// exactly are kept. LevelFile filters the same way on the level's file name.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Level ID", Order = 7)]
        [CustomCopy(true)]
        public string LevelId { get; set; }

        [Display(GroupName = "(1) Settings", Name = "Level file", Order = 8)]
        [CustomCopy(true)]
        public string LevelFile { get; set; }

        //---------------------- ALERT SETTINGS ---------------------------

        [Display(GroupName = "(1) Settings", Name = "Only one alert per level", Order = 9)]
        [CustomCopy(true)]
        public bool OnlyOneAlertPerLevel { get; set; }
        
        /// <summary>
        /// Has no backing field; the value lives in the engine parameters object.
        /// </summary>
        [Display(GroupName = "(1) Settings", Name = "Email address", Order = 9)]
        [ObjectProperty]
        [CustomCopy(true)]
        public string EmailAddress { get => Parameters.EmailAddress; set => Parameters.EmailAddress = value; }

        #endregion

        protected override void onSetDefaultValues()
        {
            base.onSetDefaultValues();
            defaultCalculated = false;
            defaultValue = UNSET_VALUE;
            IsDataSeriesRequired = true;
            IsTickReplay = false;
            MultiPricePerLevelForDistance = 1;
            ValueType = ColumnValueType.Distance;
            AbsoluteValue = false;
            CheckSyroVexLevels = false;
            CheckLinkedLevels = true;
            CheckZoneEdges = false;
            LevelOrder = 1;
            LevelId = "";
            OnlyOneAlertPerLevel = true;
        }

        internal override EVDELIX.Core.IEngineParameters onCreateParameters() => new CustomLevelsParameters();
        /// <summary>
        /// The engine is built from the column's Source and Parameters for the TraderCop product.
        /// </summary>
        internal override IEngine onCreateEngine() => new CustomLevelsEngine(Source, Parameters, new[] { Product.TraderCop });

        protected override void onRegisterEngine()
        {
            base.onRegisterEngine();
            // Subscribed here and removed in onUnregisterEngine before the base call, so the
            // handler is detached while the engine is still set.
            Engine.LevelsUpdated += OnLevelsUpdatedHandler;
        }

        protected override void onUnregisterEngine()
        {
            Engine.LevelsUpdated -= OnLevelsUpdatedHandler;
            base.onUnregisterEngine();
        }
        
        protected override void onClear()
        {
            base.onClear();
            lock (levels)
            {
                levels.Clear();
            }
            currentLevel = null;
            hasInactiveLevel = false;
            // The list scan only ever lowers these two times, so they must start from
            // DateTime.MaxValue.
            inactiveLevelTime = DateTime.MaxValue;
            activeLevelEndTime = DateTime.MaxValue;
        }

        protected override void onStateRealtime()
        {
            base.onStateRealtime();
            // Builds and evaluates the list at once rather than waiting for the next engine
            // update.
            OnLevelsUpdatedHandler();
        }

        protected override void onSetCurrentValue()
        {
            // A level that was in the future when the list was built has now started, or a listed
            // level has ended, so the list must be rebuilt.
            if ((hasInactiveLevel && Engine.CurrentTime >= inactiveLevelTime) || Engine.CurrentTime > activeLevelEndTime)
                CreateLevelsList();

            // Ranking depends only on price, so it is redone only when the price moved or no level
            // is held yet.
            if (Engine.CurrentPrice != Engine.PreviousPrice || !calculated)
                GetWatchedLevel();

            calculated = currentLevel != null;
            if (!calculated)
            {
                // With no level yet but a future level pending, the cell shows empty text and
                // counts as calculated.
                if (hasInactiveLevel)
                {
                    calculated = true;
                    SetCurrentText("");
                }
                return;
            }


            switch (ValueType)
            {
                case ColumnValueType.Price:
                    SetCurrentValue(GetLevelClosestPrice(currentLevel, Engine.CurrentPrice));
                    break;
                case ColumnValueType.Distance:
                    // The distance keeps its sign unless AbsoluteValue is set;
                    // MultiPricePerLevelForDistance is the same factor used when ranking.
                    var value = Engine.InstrumentPrice.Distance(
                        GetLevelClosestPrice(currentLevel, Engine.CurrentPrice), 
                        Engine.CurrentPrice, 
                        MultiPricePerLevelForDistance);
                    SetCurrentValue((AbsoluteValue) ? Math.Abs(value) : value);
                    break;
                case ColumnValueType.Caption:
                    SetCurrentText(currentLevel.GetLevelCaption(Engine));
                    break;
                default: return;
            }
        }

        protected override void onAfterDataProcessing()
        {
            base.onAfterDataProcessing();
            UpdateResult();
        }

        #region ENGINE METHODS

        private void OnLevelsUpdatedHandler()
        {
            CreateLevelsList();
            GetWatchedLevel();
            // Pushes the new result out right away via UpdateResult.
            onAfterDataProcessing();
        }

        private void CreateLevelsList()
        {
            Clear();
            var useLevelId = !String.IsNullOrEmpty(LevelId);
            var useLevelFile = !String.IsNullOrEmpty(LevelFile);
            
            var lockTaken = false;
            // The lock object is held in a local so Monitor.Exit releases the same instance that
            // was entered.
            var tmpLevels = levels;
            try
            {
                Monitor.Enter(tmpLevels, ref lockTaken);
                foreach (var level in Engine.CustomLevels)
                {
                    var levelTime = level.GetStartTime();
                    // Levels starting later than now are not listed, but the earliest such start
                    // is remembered so onSetCurrentValue rebuilds when it arrives.
                    if (Engine.CurrentTime < levelTime && levelTime < inactiveLevelTime)
                    {
                        hasInactiveLevel = true;
                        inactiveLevelTime = levelTime;
                    }

                    if (Engine.CurrentTime < levelTime || Engine.CurrentTime > level.GetEndTime())
                        continue;
                    if (level.GetEndTime() < activeLevelEndTime)
                        activeLevelEndTime = level.GetEndTime();
                    // SyroVex levels are listed only if CheckSyroVexLevels is set, chart levels
                    // always; levels of any other type are skipped.
                    if (level.Type == LevelType.SyroVex)
                    {
                        if (CheckSyroVexLevels) TryAddLevelToList(level, Engine.CurrentPrice, useLevelId, useLevelFile);
                    }
                    else if (level.Type == LevelType.Chart)
                    {
                        TryAddLevelToList(level, Engine.CurrentPrice, useLevelId, useLevelFile);
                        if (CheckLinkedLevels)
                        {
                            // Linked levels are listed within the chart level's active window,
                            // without their own start or end check.
                            var chartLevel = level as ChartLevel;
                            foreach (var linkedLevels in chartLevel.LinkedLevels)
                                TryAddLevelToList(linkedLevels, Engine.CurrentPrice, useLevelId, useLevelFile);
                        }
                    }
                }
            } 
            finally
            {
                if (lockTaken) Monitor.Exit(tmpLevels);
            }
        }

        private double GetLevelClosestPrice(BasicCustomLevel level, double price)
        {
            // Returns -1 for a null level.
            if (level == null) return -1;

            // Inside the zone, or with edge checking off, the level's own price is used. Example:
            // zone 100–104, level 102; price 106 gives 104, price 97 gives 100, price 103 gives
            // 102.
            if (CheckZoneEdges)
            {
                if (price > level.ZonePriceHigh) return level.ZonePriceHigh;
                if (price < level.ZonePriceLow) return level.ZonePriceLow;
            }

            return level.Price;
        }

        private void TryAddLevelToList(BasicCustomLevel level, double price, bool useLevelId = false, bool useLevelFile = false)
        {
            if (level == null) return;

            // A level passes only if it matches both filters that are in use.
            if (useLevelId)
                if (level.LevelId != LevelId) return;
            if (useLevelFile)
                if (level.GetLevelFileName() != LevelFile) return;


            levels.AddOrSkip(GetLevelClosestPrice(level, price), level);
        }

        private void GetWatchedLevel()
        {
            calculated = false;
            currentLevel = null;
            if (levels.Count == 0) return;

            // Keyed by the absolute distance, so among levels at the same distance only one can be
            // ranked.
            var sortedLevels = new SortedList<int, BasicCustomLevel>();
            lock (levels)
            {
                foreach (double levelPrice in levels.Keys)
                {
                    var order = Engine.InstrumentPrice.Distance(GetLevelClosestPrice(levels[levelPrice], Engine.CurrentPrice), Engine.CurrentPrice, MultiPricePerLevelForDistance);
                    sortedLevels.AddOrSkip(Math.Abs(order), levels[levelPrice]);
                }
            }

            // Example: distances 12, 3 and 7 sort to keys 3, 7, 12; LevelOrder 2 selects the level
            // at distance 7. With fewer levels than LevelOrder, no level is selected.
            if (LevelOrder <= sortedLevels.Count)
                currentLevel = sortedLevels[sortedLevels.Keys[LevelOrder - 1]];
            calculated = currentLevel != null;
        }


        protected override bool onCanTriggerAlert(TraderCopAlertCondition alert)
        {
            if (alert == null) return false;
            if (currentLevel == null) return false;

            // With the option off, or for a condition that has never fired, the alert is allowed.
            if (OnlyOneAlertPerLevel) 
            {
                if (usedGuids.ContainsKey(alert))
                {
                    // Blocks the alert if this condition already fired for the current level's
                    // Guid; a different level gets through.
                    return !usedGuids[alert].Contains(currentLevel.Guid);
                }
            }

            return true;
        }

        protected override void onAlertTriggered(TraderCopAlertCondition alert)
        {
            if (alert == null) return;
            if (currentLevel == null) return;
            // Guids are recorded only when the one-alert-per-level option is set, matching the
            // check in onCanTriggerAlert.
            if (!OnlyOneAlertPerLevel) return;

            if (!usedGuids.ContainsKey(alert))
                usedGuids.Add(alert, new HashSet<Guid>());
            usedGuids[alert].Add(currentLevel.Guid);
        }

        internal override List<Placeholder> onGetAlertPlaceholders(TraderCopAlertCondition alert)
        {
            var returnList = base.onGetAlertPlaceholders(alert);
            if (currentLevel != null)
            {
                // Adds the level's own placeholders plus its caption, but only while a level is
                // selected.
                returnList.AddValues(currentLevel.GetPlaceholders(Engine));
                returnList.AddValues(Placeholders.LevelCaption.Create(currentLevel.GetLevelCaption(Engine)));
            }
            return returnList;
        }

        #endregion

        #region UI LOGIC
        protected override string onColumnGetValueText()
        {
            // Price is formatted as a price, distance as a plain value and caption as text; an
            // unknown type shows UNSET_TEXT.
            switch (ValueType)
            {
                case ColumnValueType.Price: return FormatValue(FormatType.Price);
                case ColumnValueType.Distance: return FormatValue(FormatType.Value);
                case ColumnValueType.Caption: return FormatValue(FormatType.Text);
                default: return UNSET_TEXT;
            }
        }

        protected override bool onIsPropertyVisible(string property)
        {
            // AbsoluteValue matters only for distances, so it is shown only for that value type.
            if (property == nameof(AbsoluteValue))
                return ValueType == ColumnValueType.Distance;
            return base.onIsPropertyVisible(property);
        }
        #endregion
        #region ENUMS AND STRUCTS
        /// <summary>
        /// Chooses what the column shows; the named converter is applied to this enum in the
        /// property grid.
        /// </summary>
        [TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
        public enum ColumnValueType
        {
            [Data("Price")]
            Price,
            [Data("Distance")]
            Distance,
            [Data("Caption")]
            Caption
        }
        #endregion

        #region LICENSES

        /// <summary>
        /// The column is tied to the TraderCop product, whose label serves as the license product
        /// name.
        /// </summary>
        public static Product LicenseProductCode => Product.TraderCop;
        public static string LicenseProductName => LicenseProductCode.GetLabel();
        #endregion
    }
}
