/*
 * Provides the abstract base for Market Analyzer columns that hand the calculation to an engine
 * and show a numeric value or a text in their cell. OnStateChange sends each NinjaTrader state to
 * a private handler. That handler calls a matching virtual hook for the subclass and then the
 * engine: Configure creates the engine, DataLoaded starts it and subscribes to its events, and
 * Terminated unsubscribes, stops and frees it. Subclasses supply parameters and the engine through
 * onCreateParameters and onCreateEngine, store their result with SetCurrentValue or SetCurrentText
 * inside onSetCurrentValue, and turn it into text in onColumnGetValueText. UpdateResult passes
 * that result to Refresh, which recolors the cell from the Cells conditions and checks the Alerts
 * conditions during realtime. CopyTo carries the conditions and properties marked with
 * CustomCopyAttribute over to another instance.
 */
#region Using declarations
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.MarketAnalyzerColumns;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using static EVDELIX.Common.Features;
using EVDELIX.Indicator.Core;
using EVDELIX.Indicator.Core.Events;
using EVDELIX.MarketAnalyzer;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
#endregion

namespace EVDELIX.Core.MarketAnalyzer;

/// <summary>
/// IDynamicProperties lets the property grid ask IsPropertyEnabled and IsPropertyVisible about each
/// property, and IInternalIdProvider exposes the id that CopyTo reads from its target.
/// </summary>
[TypeConverter("EVDELIX.Util.Converter.MarketAnalyzerColumnConverter")]
public abstract class MarketProfitPackMarketAnalyzerColumnBase : MarketAnalyzerColumn, ISource, IDynamicProperties,
    IInternalIdProvider
{
    #region Constants

    /// <summary>
    /// Returned by ColumnGetValueText and FormatCurrentTextValue when the engine is inactive and
    /// reports itself as not licensed.
    /// </summary>
    protected const string NOT_LICENSED = "-LICENSE-";

    protected const string ERROR = "-ERROR-";

    protected const string NO_DATA = "-NO DATA-";

    /// <summary>
    /// Returned instead of a value when the engine is inactive but licensed.
    /// </summary>
    protected const string NOT_CALCULATED = "---";

    protected const string NOT_CLOSED = "X";
    
    /// <summary>
    /// Sentinel for "no value yet": SetDefaultValues stores it, ColumnGetValueText shows "-" for
    /// it, cell coloring skips it, and ApplyAlertConstraints resets every alert instead of checking
    /// them.
    /// </summary>
    protected const double UNSET_VALUE = -double.MaxValue;
    
    /// <summary>
    /// Sentinel for a result that has no display: ColumnGetValueText shows empty text for it, and
    /// cell conditions are not applied.
    /// </summary>
    protected const double UNDEFINED_VALUE = double.MaxValue;

    #endregion

    #region Parameters

    /// <summary>
    /// Stays -1 until the first OnStateChange takes an id from Globals; LogSource includes it, and
    /// CopyTo logs it next to the target's id.
    /// </summary>
    private long internalId = -1;

    #endregion

    #region Variables

    /// <summary>
    /// Set to true only at the end of a successful StateConfigureHandler. CustomCopyTo restores the
    /// default colors only when it is true, and termination releases the data series and calls
    /// LateRelease only when it is true.
    /// </summary>
    private bool isConfigured;

    /// <summary>
    /// Created lazily in OnStateChange and then receives every state change and every bar, tick,
    /// depth and connection event; LateRelease frees it.
    /// </summary>
    private NinjaScriptBaseSource source;

    /// <summary>
    /// Built by SetDefaultValues from the constructor onward; only LateRelease called with finish
    /// frees it.
    /// </summary>
    private IEngineParameters parameters;

    /// <summary>
    /// Created in Configure and nulled in Terminated after it has been stopped and freed.
    /// </summary>
    private IEngine engine;

    private List<TraderCopAlertCondition> alertConditions = new List<TraderCopAlertCondition>();

    private List<TraderCopCellCondition> cellConditions = new List<TraderCopCellCondition>();

    /// <summary>
    /// Cleared in SetDefaults and set once the transition handler finishes with a valid engine.
    /// </summary>
    private bool isInitialized;

    #endregion


    #region In Cell

    private string columnName = "";

    /// <summary>
    /// Value and text passed to the previous Refresh call; cell conditions are applied again only
    /// when the new pair differs from this one.
    /// </summary>
    private double? oldValue;

    private string oldText;

    #endregion

    #region Default

    /// <summary>
    /// While false, ColumnGetValueText shows "-", FormatCurrentTextValue returns "-", and alerts
    /// are reset instead of checked; Clear copies defaultCalculated into it.
    /// </summary>
    protected bool calculated;

    protected bool defaultCalculated;

    /// <summary>
    /// ClearCurrentValue writes this into CurrentValue, so a cleared result reads as UNSET_VALUE
    /// unless a subclass changes it.
    /// </summary>
    protected double defaultValue = UNSET_VALUE;

    protected string defaultText = "";

    /// <summary>
    /// Frozen copies of the user's colors, taken in Configure; ApplyCellConstraints and
    /// CustomCopyTo put them back before any cell color is applied or copied.
    /// </summary>
    private Brush defaultBackColor;

    private Brush defaultTextColor;

    #endregion

    #region State implementation

    /// <summary>
    /// The id and the source are created before the dispatch so that the handlers and LogSource can
    /// use them. Any exception from a handler or from the source is logged and not rethrown.
    /// </summary>
    protected override void OnStateChange()
    {
        try
        {
            if (internalId < 0)
            {
                internalId = Globals.GetMarketAnalyzerColumnInternalId();
            }

            if (source == null)
            {
                source = new NinjaScriptBaseSource(this);
            }

            Logger.Instance.DebugAndPrint(LogSource,
                string.Format("#{0}(State.{1}): BEGIN", MethodBase.GetCurrentMethod().Name, State), FeatureDetail.EnterExit,
                PrintTo.OutputTab1);

            switch (State)
            {
                case State.SetDefaults:
                    StateSetDefaultsHandler();

                    break;
                case State.Configure:
                    StateConfigureHandler();

                    break;
                case State.Active:
                    StateActiveHandler();

                    break;
                case State.DataLoaded:
                    StateDataLoadedHandler();

                    break;
                case State.Historical:
                    StateHistoricalHandler();

                    break;
                case State.Transition:
                    StateTransitionHandler();

                    break;
                case State.Realtime:
                    StateRealtimeHandler();

                    break;
                case State.Terminated:
                    StateTerminatedHandler();

                    break;
            }

            // The source receives the state after the column's handler, and so after the engine's
            // state hook, has run for it.
            source?.OnStateChange(State);

            Logger.Instance.DebugAndPrint(LogSource,
                string.Format("#{0}(State.{1}): END", MethodBase.GetCurrentMethod().Name, State), FeatureDetail.EnterExit,
                PrintTo.OutputTab1);
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    #endregion

    /// <summary>
    /// Connection, bar, tick and depth events are passed unchanged to the source created in
    /// OnStateChange.
    /// </summary>
    protected override void OnConnectionStatusUpdate(ConnectionStatusEventArgs connectionStatusUpdate)
    {
        Source.OnConnectionStatusUpdate(connectionStatusUpdate);
    }


    #region Copy implementation

    /// <summary>
    /// A null target only logs. The target's internal id is read for logging only. After the copy,
    /// if this instance's source is gone or terminated, LateRelease without finish frees its engine
    /// and source but keeps parameters and conditions.
    /// </summary>
    public override void CopyTo(NinjaScript ninjaScript)
    {
        long num;

        if (ninjaScript == null)
        {
            Logger.Instance.DebugAndPrint(LogSource, $"#Details: [internalId={internalId}]",
                FeatureDetail.SourceToRelease,
                PrintTo.OutputTab1);

            return;
        }

        try
        {
            // A target that does not implement IInternalIdProvider is logged with id -1.
            if (ninjaScript is not IInternalIdProvider internalIdProvider)
            {
                num = -1L;
            }
            else
            {
                num = internalIdProvider.InternalId;
            }

            var externalInternalId = num;
            Logger.Instance.DebugAndPrint(LogSource,
                $"#CopyTo: [type={ninjaScript.GetType().Name}, externalInternalId={externalInternalId}, internalId={internalId}]",
                FeatureDetail.SourceToRelease,
                PrintTo.OutputTab1);

            Logger.Instance.DebugAndPrint(LogSource,
                $"#CopyTo: [externalInternalId={externalInternalId}, internalId={internalId}]",
                FeatureDetail.SourceToRelease,
                PrintTo.OutputTab1);

            CustomCopyTo(ninjaScript);

            Logger.Instance.DebugAndPrint(LogSource,
                $"#CopyTo: [internalId={internalId}, type={ninjaScript.GetType().Name}, externalInternalId={externalInternalId}]",
                FeatureDetail.SourceToRelease,
                PrintTo.OutputTab1);

            if (Source == null || Source.IsTerminated)
            {
                LateRelease();
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    /// <summary>
    /// The configured default colors go back in first, so the copy receives the user's colors
    /// rather than the ones a matching cell condition applied.
    /// </summary>
    private void CustomCopyTo(object destination)
    {
        if (destination == null)
        {
            return;
        }

        if (isConfigured)
        {
            BackColor = defaultBackColor;
            ForeColor = defaultTextColor;
        }

        // DefaultAlerts and DefaultCells are marked not browsable while base.CopyTo runs and
        // browsable again afterwards; the loop below fills their contents through CustomCopy.
        EVDELIX.Common.Binding.ChangePropertyBrowsable(this, "DefaultAlerts", false);
        EVDELIX.Common.Binding.ChangePropertyBrowsable(this, "DefaultCells", false);

        base.CopyTo(destination as NinjaScript);

        EVDELIX.Common.Binding.ChangePropertyBrowsable(this, "DefaultAlerts", true);
        EVDELIX.Common.Binding.ChangePropertyBrowsable(this, "DefaultCells", true);

        // Each public property of the destination that has a setter goes to CustomCopy; an
        // exception on one property is logged, and the loop goes on with the next.
        var properties = destination.GetType().GetProperties();
        var array = properties;
        foreach (var pi in array)
        {
            if (pi.SetMethod == null)
            {
                continue;
            }

            try
            {
                CustomCopy(destination, pi);
            }
            catch (Exception ex2)
            {
                Logger.Instance.DebugAndPrint(LogSource,
                    "#CopyTo (property: " + pi.Name + "): ERROR: " + ex2.Message, FeatureDetail.SourceToRelease,
                    PrintTo.OutputTab1);
            }
        }
    }

    /// <summary>
    /// Hook for properties marked with CustomCopyAttribute that is not generic; return true once
    /// the subclass has copied the property itself, or false so that CustomCopy logs it as skipped.
    /// </summary>
    protected virtual bool onCustomCopyTo(object destination, PropertyInfo property)
    {
        return false;
    }

    /// <summary>
    /// Picks the action by the destination property's name and reads the values from this instance.
    /// DefaultAlerts and DefaultCells on the destination are cleared and refilled with the
    /// condition objects held in this instance's Alerts and Cells. Any other property is copied
    /// only when it carries CustomCopyAttribute.
    /// </summary>
    private bool CustomCopy(object destination, PropertyInfo property)
    {
        if (destination == null || property == null)
        {
            return false;
        }

        var name = property.Name;

        if (name == "IsDataSeriesRequired")
        {
            property.SetValue(destination, IsDataSeriesRequired);
        }
        else if (name == "DefaultAlerts")
        {
            ((IList)property.GetValue(destination)).Clear();
            foreach (var alert in Alerts)
            {
                ((IList)property.GetValue(destination)).Add(alert);
            }
        }
        else if (name == "DefaultCells")
        {
            ((IList)property.GetValue(destination)).Clear();
            foreach (var cell in Cells)
            {
                ((IList)property.GetValue(destination)).Add(cell);
            }
        }
        else
        {
            var customCopyAttribute = property.GetCustomAttribute<CustomCopyAttribute>();
            if (customCopyAttribute == null)
            {
                return false;
            }

            // A generic copy reads the value from this instance through the destination's
            // PropertyInfo. If this instance is not of the property's declaring type, the call
            // throws, and the loop in CustomCopyTo logs the exception.
            if (customCopyAttribute.IsGenericCopy)
            {
                property.SetValue(destination, property.GetValue(this));
            }
            else if (!onCustomCopyTo(destination, property))
            {
                Logger.Instance.DebugAndPrint(LogSource,
                    "#CustomCopyTo SKIPPED_CUSTOM_COPY_ATTRIBUTE: " + property.Name,
                    FeatureDetail.SourceToRelease,
                    PrintTo.OutputTab1);
                return false;
            }
        }

        Logger.Instance.DebugAndPrint(LogSource,
            "#CustomCopyTo COPIED: " + property.Name,
            FeatureDetail.SourceToRelease,
            PrintTo.OutputTab1);
        return true;
    }

    #endregion

    protected override void OnBarUpdate()
    {
        Source.OnBarUpdate();
    }

    protected override void OnMarketData(MarketDataEventArgs marketDataUpdate)
    {
        Source.OnMarketData(marketDataUpdate);
    }

    protected override void OnMarketDepth(MarketDepthEventArgs marketDepthUpdate)
    {
        Source.OnMarketDepth(marketDepthUpdate);
    }

    /// <summary>
    /// The numeric value from the host is ignored; the cell text always comes from
    /// ColumnGetValueText.
    /// </summary>
    public override string Format(double value)
    {
        return ColumnGetValueText();
    }

    /// <summary>
    /// Rebuilt on every access from the runtime type, the instrument, the name, the active
    /// workspace and the id, and used as the prefix of each log entry.
    /// </summary>
    protected string LogSource =>
        string.Format("{0}({1}){2} - [{3}, id={4}]", GetType().Name,
            Instrument != null ? Instrument.FullName : string.Empty, Name,
            NTUtil.GetActiveWorkspaceName(), InternalId);

    /// <summary>
    /// Wraps columnName, so a subclass named Volume that is created without a name gets
    /// "FormatName(Volume)"; SetDefaultValues assigns this to Name.
    /// </summary>
    protected virtual string FormatName()
    {
        return $"{nameof(FormatName)}({columnName})";
    }

    [Browsable(false)]
    [XmlIgnore]
    public long InternalId => internalId;

    internal NinjaScriptBaseSource Source => source;

    internal IEngineParameters Parameters => parameters;

    internal IEngine Engine => engine;

    /// <summary>
    /// Mark whether CurrentValue or CurrentText holds the live result; Refresh and
    /// ColumnGetValueText choose between them by these flags.
    /// </summary>
    private bool IsCurrentValueSet { get; set; }

    private bool IsCurrentTextSet { get; set; }
    
    public override string DisplayName => Name;

    /// <summary>
    /// Runs SetDefaultValues, and with it the virtual onCreateParameters, before the constructor
    /// body of the derived class has run. That override must therefore work without any state set
    /// up by the subclass constructor, and a null result throws out of construction.
    /// </summary>
    protected MarketProfitPackMarketAnalyzerColumnBase(string name = null)
    {
        ObjectManager.Instance.RegisterObject(this);

        isConfigured = false;

        columnName = name ?? GetType().Name;

        SetDefaultValues();

        Logger.Instance.DebugAndPrint(LogSource,
            $"#CTR: [internalId={InternalId}, logSource={nameof(MarketProfitPackMarketAnalyzerColumnBase)}]",
            FeatureDetail.EnterExit,
            PrintTo.OutputTab1);
    }

    /// <summary>
    /// Without finish, only the engine and the source are freed. With finish, the parameters and
    /// both condition lists are also freed and nulled, and the default brushes are dropped.
    /// </summary>
    private void LateRelease(bool finish = false)
    {
        EVDELIX.Common.Disposer.FreeAndNullObject(ref engine);
        EVDELIX.Common.Disposer.FreeAndNullObject(ref source);

        if (!finish)
        {
            return;
        }

        EVDELIX.Common.Disposer.FreeAndNullObject(ref parameters);

        EVDELIX.Common.Disposer.FreeCollection(Alerts);
        EVDELIX.Common.Disposer.FreeCollection(Cells);

        Alerts = null;
        Cells = null;

        defaultBackColor = null;
        defaultTextColor = null;
    }

    #region Events

    protected virtual void onStateSetDefaults()
    {
    }

    protected virtual void onStateConfigure()
    {
    }

    protected virtual void onStateActive()
    {
    }

    protected virtual void onStateDataLoaded()
    {
    }

    protected virtual void onStateHistorical()
    {
    }

    protected virtual void onStateTransition()
    {
    }

    protected virtual void onStateRealtime()
    {
    }

    protected virtual void onStateTerminated()
    {
    }

    #region Engine

    /// <summary>
    /// Called from SetDefaultValues during construction; returning null throws.
    /// </summary>
    internal abstract IEngineParameters onCreateParameters();

    protected virtual void onSetDefaultValues()
    {
    }

    protected virtual void onClear()
    {
    }

    protected virtual void onRegisterEngine()
    {
    }

    protected virtual void onUnregisterEngine()
    {
    }

    /// <summary>
    /// Called in Configure right after Clear; a null result makes StateConfigureHandler log an
    /// error and leave isConfigured false.
    /// </summary>
    internal abstract IEngine onCreateEngine();

    #endregion

    protected virtual void onBeforeDataProcessing()
    {
    }

    protected virtual void onAfterDataProcessing()
    {
    }

    protected virtual void onNewSession()
    {
    }

    protected virtual void onNewBar()
    {
    }

    protected virtual void onCloseBar()
    {
    }

    protected virtual void onSessionStarted()
    {
    }

    protected virtual void onLicenseChecked()
    {
    }

    /// <summary>
    /// Called by UpdateResult only when the engine is valid and has a current bar; the override
    /// should store the result through SetCurrentValue or SetCurrentText.
    /// </summary>
    protected abstract void onSetCurrentValue();

    /// <summary>
    /// Called by ColumnGetValueText only for a calculated result that is not a sentinel; the
    /// returned text is wrapped in angle brackets while the source is not processing realtime data.
    /// </summary>
    protected abstract string onColumnGetValueText();

    internal virtual List<EVDELIX.Common.Placeholder> onGetAlertPlaceholders(TraderCopAlertCondition alert)
    {
        return new List<EVDELIX.Common.Placeholder>();
    }

    /// <summary>
    /// Lets a subclass reject an alert before its condition is evaluated; a rejected alert is not
    /// checked for that refresh.
    /// </summary>
    protected virtual bool onCanTriggerAlert(TraderCopAlertCondition alert)
    {
        return true;
    }

    protected virtual void onAlertTriggered(TraderCopAlertCondition alert)
    {
    }

    /// <summary>
    /// Fallbacks that IsPropertyVisible and IsPropertyEnabled use for every property they don't
    /// decide themselves.
    /// </summary>
    protected virtual bool onIsPropertyVisible(string property)
    {
        return true;
    }

    protected virtual bool onIsPropertyEnabled(string property)
    {
        return true;
    }

    #endregion

    #region Parameters

    #region Alerts

    /// <summary>
    /// The setter ignores null. Otherwise it clears the current list and adds a new
    /// TraderCopAlertCondition built from each incoming condition; if anything throws, the list is
    /// freed through Disposer.
    /// </summary>
    [DynamicProperty]
    [PropertyEditor("NinjaTrader.Gui.Tools.CollectionEditor")]
    [Display(Name = "Alert",
        Prompt = "1 alert|{0} alerts|Add alert..|Edit alert...|Edit alerts...",
        GroupName = "Conditions",
        Order = 1)]
    public List<TraderCopAlertCondition> Alerts
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => alertConditions;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            try
            {
                if (value != null)
                {
                    alertConditions.Clear();
                    foreach (var condition in value)
                    {
                        alertConditions.Add(new TraderCopAlertCondition(condition));
                    }
                }
            }
            catch
            {
                EVDELIX.Common.Disposer.FreeCollection(alertConditions);
            }
        }
    }

    #endregion

    #region Cells

    /// <summary>
    /// The setter ignores null and otherwise replaces the contents through SetValues; an exception
    /// frees the list through Disposer.
    /// </summary>
    [DynamicProperty]
    [PropertyEditor("NinjaTrader.Gui.Tools.CollectionEditor")]
    [Display(Name = "Cell",
        Prompt = "1 cell|{0} cells|Add cell..|Edit cell...|Edit cells...",
        GroupName = "Conditions",
        Order = 2)]
    public List<TraderCopCellCondition> Cells
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => cellConditions;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            try
            {
                if (value != null)
                {
                    cellConditions.SetValues(value);
                }
            }
            catch
            {
                EVDELIX.Common.Disposer.FreeCollection(cellConditions);
            }
        }
    }

    #endregion

    #endregion

    #region State handlers

    /// <summary>
    /// Called from the constructor, so the parameters, the name and the initial UNSET_VALUE result
    /// exist before any state change.
    /// </summary>
    internal void SetDefaultValues()
    {
        parameters = null;

        parameters = onCreateParameters();

        if (parameters == null)
        {
            var ex = new Exception($"{nameof(parameters)} can not be null on {nameof(SetDefaultValues)}");
            Logger.Instance.Error(LogSource, ex);
            throw ex;
        }

        Name = FormatName();

        SetCurrentValue(UNSET_VALUE);

        onSetDefaultValues();
    }

    /// <summary>
    /// Called at the start of Configure and when a license check finds no valid engine.
    /// </summary>
    internal void Clear()
    {
        ClearResult();

        calculated = defaultCalculated;

        onClear();
    }
    
    #region Result

    /// <summary>
    /// Does nothing before the Historical state. With a valid engine that has a current bar, the
    /// subclass fills in the result; otherwise the status text from ColumnGetValueText becomes a
    /// text result. Cell conditions are then applied only when historical data is not being
    /// processed, and alerts only when realtime data is.
    /// </summary>
    protected void UpdateResult()
    {
        try
        {
            if (State < State.Historical)
            {
                return;
            }

            ClearResult();

            if (engine.IsValid && engine.CurrentBarIndex >= 0)
            {
                onSetCurrentValue();
            }
            else
            {
                SetCurrentText(ColumnGetValueText());
            }

            Refresh(!Source.IsProcessingHistoricalData, Source.IsProcessingRealtimeData);
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    protected void ClearCurrentValue()
    {
        CurrentValue = defaultValue;
    }

    /// <summary>
    /// Clears the text to defaultText and makes the value the live result.
    /// </summary>
    protected void SetCurrentValue(double value)
    {
        ClearCurrentText();

        CurrentValue = value;
        IsCurrentValueSet = true;
        IsCurrentTextSet = false;
    }

    /// <summary>
    /// Encodes three states: 1 when yesCondition is set, 2 when only lastCondition is set, and 0
    /// otherwise, so yes wins when both are true. FormatValue with YesNo shows "NO" for 0 and "YES"
    /// for 1 or 2.
    /// </summary>
    protected void SetCurrentValue(bool yesCondition = false, bool lastCondition = false)
    {
        ClearCurrentText();

        if (yesCondition)
        {
            CurrentValue = 1;
        }
        else if (lastCondition)
        {
            CurrentValue = 2;
        }
        else
        {
            CurrentValue = 0;
        }

        IsCurrentValueSet = true;
        IsCurrentTextSet = false;
    }

    protected void ClearCurrentText()
    {
        CurrentText = defaultText;
    }

    /// <summary>
    /// The text passes through FormatCurrentTextValue, so an inactive engine, a missing current bar
    /// or an uncalculated result replaces it with a status string.
    /// </summary>
    protected void SetCurrentText(string text)
    {
        ClearCurrentValue();

        CurrentText = FormatCurrentTextValue(text);
        IsCurrentValueSet = false;
        IsCurrentTextSet = true;
    }

    /// <summary>
    /// Leaves the value flag set, so a Refresh after clearing reports defaultValue together with
    /// the text from ColumnGetValueText.
    /// </summary>
    protected void ClearResult()
    {
        ClearCurrentValue();
        ClearCurrentText();

        IsCurrentValueSet = true;
        IsCurrentTextSet = false;
    }

    #endregion

    /// <summary>
    /// By default the column loads 50 bars of 30-minute data and is evaluated on each tick.
    /// </summary>
    private void StateSetDefaultsHandler()
    {
        try
        {
            Calculate = Calculate.OnEachTick;
            IsEditable = false;

            IsDataSeriesRequired = true;

            MaximumBarsLookBack = MaximumBarsLookBack.Infinite;
            BarsPeriod = new BarsPeriod
            {
                BarsPeriodType = BarsPeriodType.Minute,
                Value = 30
            };
            RangeType = RangeType.Bars;
            DaysBack = 0;
            BarsToLoad = 50;

            isInitialized = false;
            isConfigured = false;

            onStateSetDefaults();
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    /// <summary>
    /// The order of steps matters here. Clear runs before any engine exists. The engine must exist
    /// before the source creates its unit bars series and before onRegisterEngine runs.
    /// isConfigured becomes true only if every step succeeds.
    /// </summary>
    private void StateConfigureHandler()
    {
        try
        {
            Logger.Instance.Log(LogSource, "#StateConfigureHandler: BEGIN");

            Clear();

            engine = onCreateEngine();

            if (engine == null)
            {
                throw new Exception("Invalid state");
            }

            Source.TryCreateUnitBarsDataSeries();

            // Frozen copies of the current user colors become the defaults that cell coloring
            // reverts to.
            defaultBackColor = DrawingUtil.GetFrozenBrush(BackColor, null);
            defaultTextColor = DrawingUtil.GetFrozenBrush(ForeColor, null);

            onRegisterEngine();

            onStateConfigure();

            isConfigured = true;
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    private void StateActiveHandler()
    {
        if (engine == null)
        {
            return;
        }

        try
        {
            onStateActive();

            engine.OnStateActive();
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    /// <summary>
    /// Depth registration and the event subscriptions happen only when Start succeeds and the
    /// engine is then active. The subclass hook and engine.OnStateDataLoaded run in either case.
    /// </summary>
    private void StateDataLoadedHandler()
    {
        if (engine == null)
        {
            return;
        }

        try
        {
            if (engine.Start() && engine.IsActive)
            {
                if (Parameters.SupportsMarketDepthData)
                {
                    Source.RegisterMarketDepth();
                }

                engine.BeforeDataProcessing += OnBeforeDataProcessingHandler;
                engine.AfterDataProcessing += OnAfterDataProcessingHandler;
                engine.NewSession += OnNewSessionHandler;
                engine.NewBar += OnNewBarHandler;
                engine.CloseBar += OnCloseBarHandler;
                engine.SessionStarted += OnSessionStartedHandler;
                engine.LicenseChecked += OnLicenseCheckedHandler;
            }

            onStateDataLoaded();

            engine.OnStateDataLoaded();
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    private void StateHistoricalHandler()
    {
        if (engine == null)
        {
            return;
        }

        try
        {
            onStateHistorical();

            engine.OnStateHistorical();
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    /// <summary>
    /// An engine that isn't valid skips the transition hooks, so isInitialized stays false.
    /// </summary>
    private void StateTransitionHandler()
    {
        if (engine == null || !engine.IsValid)
        {
            return;
        }

        try
        {
            onStateTransition();

            engine.OnStateTransition();

            isInitialized = true;
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    /// <summary>
    /// The first result is computed when the column enters realtime.
    /// </summary>
    private void StateRealtimeHandler()
    {
        if (engine == null)
        {
            return;
        }

        try
        {
            onStateRealtime();

            engine.OnStateRealtime();

            UpdateResult();
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    /// <summary>
    /// The order is the subclass hook, then the release of depth data and the unit bars series
    /// (only when configured), then onUnregisterEngine, then the event unsubscription, Stop and
    /// Free. LateRelease then runs only when the column was configured and Bars is loaded.
    /// </summary>
    private void StateTerminatedHandler()
    {
        try
        {
            onStateTerminated();

            if (engine != null)
            {
                if (isConfigured)
                {
                    if (Parameters.SupportsMarketDepthData)
                    {
                        engine.Source.UnregisterMarketDepth();
                    }

                    engine.Source.TryReleaseUnitBarsDataSeries();
                }

                onUnregisterEngine();

                engine.BeforeDataProcessing -= OnBeforeDataProcessingHandler;
                engine.AfterDataProcessing -= OnAfterDataProcessingHandler;
                engine.NewSession -= OnNewSessionHandler;
                engine.NewBar -= OnNewBarHandler;
                engine.CloseBar -= OnCloseBarHandler;
                engine.SessionStarted -= OnSessionStartedHandler;
                engine.LicenseChecked -= OnLicenseCheckedHandler;

                engine.Stop();

                ((BasicObjectBase)engine).Free();

                engine = null;
            }

            if (isConfigured && Bars != null)
            {
                LateRelease();
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    #endregion

    #region IEngineInvocator implementation

    private void OnBeforeDataProcessingHandler(Tick tick, bool isInSession)
    {
        onBeforeDataProcessing();
    }

    private void OnAfterDataProcessingHandler(Tick tick, bool isInSession)
    {
        onAfterDataProcessing();
    }

    private void OnNewSessionHandler()
    {
        onNewSession();
    }

    // Method called when a new bar is received.
    private void OnNewBarHandler(EngineNewBarEventArgs args)
    {
        onNewBar();
    }

    // Method called when a new bar is closed.
    private void OnCloseBarHandler()
    {
        onCloseBar();
    }

    // Method called when a new session is started.
    private void OnSessionStartedHandler()
    {
        onSessionStarted();
    }

    // Method called when license has been checked.
    private void OnLicenseCheckedHandler()
    {
        // A license check without a valid engine resets the result, so the cell falls back to
        // status text.
        if (Engine == null || !Engine.IsValid)
        {
            Clear();
        }

        onLicenseChecked();
    }

    #endregion

    #region

    /// <summary>
    /// Passes the value with its formatted text, or a null value with the stored text, depending on
    /// which result flag is set.
    /// </summary>
    protected void Refresh(bool applyCells, bool applyAlerts)
    {
        if (IsCurrentValueSet)
        {
            Refresh(applyCells, applyAlerts, CurrentValue, ColumnGetValueText());
        }
        else if (IsCurrentTextSet)
        {
            Refresh(applyCells, applyAlerts, null, CurrentText);
        }
    }

    /// <summary>
    /// Cells are applied again only when the value or text has changed since the last call, but
    /// alerts are checked on every call where applyAlerts is true. For example, two realtime ticks
    /// that both give value 5 recolor once but evaluate the alerts twice.
    /// </summary>
    protected void Refresh(bool applyCells, bool applyAlerts, double? value, string text)
    {
        try
        {
            if (value != oldValue || text != oldText)
            {
                oldValue = value;
                oldText = text;

                if (applyCells)
                {
                    ApplyCellConstraints(value, text);
                }
            }

            if (applyAlerts)
            {
                ApplyAlertConstraints(value, text);
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    /// <summary>
    /// The defaults go back first, so the colors revert when no cell matches. A sentinel value
    /// keeps the defaults. Cells are checked in list order, and the last match sets the colors.
    /// </summary>
    private void ApplyCellConstraints(double? value, string text)
    {
        try
        {
            base.BackColor = defaultBackColor;
            base.ForeColor = defaultTextColor;

            if (value != null && value is UNSET_VALUE or UNDEFINED_VALUE)
            {
                return;
            }

            foreach (var cell in Cells)
            {
                if (cell.Check(value, text))
                {
                    base.BackColor = cell.BackgroundColor;
                    base.ForeColor = cell.ForegroundColor;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(LogSource, ex);
        }
    }

    /// <summary>
    /// Runs only while a valid engine processes realtime data.
    /// </summary>
    private void ApplyAlertConstraints(double? value, string text)
    {
        if (Engine == null || !Engine.IsValid || !Engine.Source.IsProcessingRealtimeData)
        {
            return;
        }

        // An uncalculated or unset result resets every alert and triggers none.
        if (!calculated || CurrentValue == UNSET_VALUE)
        {
            foreach (var alertcondition in alertConditions)
            {
                alertcondition.Reset(Engine);
            }

            return;
        }
        
        double? refValue = value;
        string refText = text;

        // Loops over an array copy, so changes to Alerts during triggering don't affect this pass.
        // An alert that isn't realtime is considered only on the first tick of a bar.
        foreach (var alert in Alerts.ToArray())
        {
            if (!alert.IsRealtime && !Engine.IsFirstTickOfBar)
            {
                continue;
            }

            if (!onCanTriggerAlert(alert))
            {
                continue;
            }
            
            if (!alert.Check(Engine, value, text))
            {
                continue;
            }

            // Add the placholders
            var placeholders = new List<Placeholder>(alert.GetPlaceholders(Engine, refValue, refText));

            placeholders.AddValues(onGetAlertPlaceholders(alert));

            // Then trigger
            Engine.TriggerAlert(alert.Id, DateTime.Now, alert.Priority, alert.Message, alert.SoundFile, alert.BackgroundColor,
                alert.ForegroundColor, placeholders, true, alert.SendEmail, alert.EmailAddress, alert.EmailSubject,
                alert.EmailMessage);

            onAlertTriggered(alert);
        }
    }

    protected enum FormatType
    {
        Value,
        Price,
        YesNo,
        Time,
        BidAsk,
        Text
    }

    /// <summary>
    /// Value truncates toward zero, so 3.7 shows as "3". Price uses the instrument's price
    /// formatting. BidAsk casts the value to the BidAsk enum and shows its label. Time converts the
    /// integer with ToTime and clamps negative parts to zero before printing hh:mm:ss. Text shows
    /// "-" unless a text result is set.
    /// </summary>
    protected string FormatValue(FormatType type)
    {
        switch (type)
        {
            case FormatType.Value:
                return ((long)CurrentValue).ToString();

            case FormatType.Price:
                return Engine.InstrumentPrice.FormatPrice(CurrentValue, true);

            case FormatType.YesNo:
                {
                    if (CurrentValue <= 0)
                    {
                        return "NO";
                    }

                    if (CurrentValue == 1)
                    {
                        return "YES";
                    }

                    return "YES";
                }

            case FormatType.BidAsk:
                {
                    return ((EVDELIX.Common.Data.BidAsk)(int)CurrentValue).GetLabel();
                }
            case FormatType.Time:
            {
                var time = ((int)CurrentValue).ToTime();

                var hours = Math.Max(0, time.Hours);
                var mins = Math.Max(0, time.Minutes);
                var secs = Math.Max(0, time.Seconds);

                return string.Format("{0:00}:{1:00}:{2:00}", hours, mins, secs);
            }

            case FormatType.Text:
            {
                if (!IsCurrentTextSet)
                {
                    return "-";
                }

                return CurrentText ?? "-";
            }

            default:
                return "-";
        }
    }

    /// <summary>
    /// Checked in this order: no engine gives empty text; an inactive engine gives "---" if
    /// licensed or "-LICENSE-" if not; no current bar gives empty text; an uncalculated or unset
    /// result gives "-"; an undefined result gives empty text; anything else uses the subclass
    /// text. Only the last three are wrapped when the source is not processing realtime data, so 12
    /// shows as "&lt;12&gt;".
    /// </summary>
    private string ColumnGetValueText()
    {
        string text = "";
        bool flag = false;

        if (engine == null)
        {
            return text;
        }

        if (!engine.IsActive)
        {
            if (engine.IsLicensed)
            {
                return NOT_CALCULATED;
            }

            return NOT_LICENSED;
        }

        if (engine.CurrentBarIndex < 0)
        {
            return "";
        }

        if (!calculated)
        {
            text = "-";
            flag = true;
        }
        else if (IsCurrentValueSet)
        {
            if (CurrentValue == UNSET_VALUE)
            {
                text = "-";
                flag = true;
            }
            else if (CurrentValue == UNDEFINED_VALUE)
            {
                text = "";
                flag = true;
            }
        }

        if (!flag)
        {
            text = onColumnGetValueText();
        }

        if (Source.IsProcessingRealtimeData)
        {
            return text;
        }

        return $"<{text}>";
    }

    /// <summary>
    /// Makes the same status checks as ColumnGetValueText, but has no sentinel handling and adds no
    /// angle brackets.
    /// </summary>
    private string FormatCurrentTextValue(string text)
    {
        if (engine == null)
        {
            return "";
        }

        if (!engine.IsActive)
        {
            if (engine.IsLicensed)
            {
                return NOT_CALCULATED;
            }

            return NOT_LICENSED;
        }

        if (engine.CurrentBarIndex < 0)
        {
            return "";
        }

        if (!calculated)
        {
            return "-";
        }

        return text;
    }

    #endregion
    #region DynamicProperties

    /// <summary>
    /// A null descriptor counts as disabled. AccentColor and ReferenceTrigger follow the
    /// parameters' historical data capabilities, and every other property goes to
    /// onIsPropertyEnabled.
    /// </summary>
    public bool IsPropertyEnabled(PropertyDescriptor property)
    {
        if (property == null)
        {
            return false;
        }

        if (property.Name == "AccentColor")
        {
            return Parameters.SupportsHistoricalData;
        }

        if (property.Name == "ReferenceTrigger")
        {
            return Parameters.CanProcessHistoricalData;
        }

        return onIsPropertyEnabled(property.Name);
    }

    /// <summary>
    /// A null descriptor counts as hidden; every other property goes to onIsPropertyVisible.
    /// </summary>
    public bool IsPropertyVisible(PropertyDescriptor property)
    {
        if (property == null)
        {
            return false;
        }

        return onIsPropertyVisible(property.Name);
    }

    #endregion
}
