/*
 * The engine contract that tick processing, bar and session events, data series and alerts go
 * through, plus the parameters an engine is configured from. Ticks enter through ProcessNewTick.
 * Subscribers hear about new bars, sessions, license checks and data processing through events,
 * and read the current bar, price, time and session position from properties. Per-bar values live
 * in DataSeries keyed by DataSeriesType and are handled through the Get, Set and Reset accessors.
 * The OnState methods are named after NinjaScript states.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using EVDELIX.Common;
using EVDELIX.Common.Condition;
using EVDELIX.Common.Data;
using EVDELIX.Core.Session;

namespace EVDELIX.Core
{
    internal delegate void NotificationHandler(Notification notification);
    internal delegate void EngineNewBarEventHandler(EVDELIX.Indicator.Core.Events.EngineNewBarEventArgs e);
    internal delegate void EngineCloseBarEventHandler();
    internal delegate void EngineNewSessionEventHandler();
    internal delegate void EngineSessionStartedEventHandler();
    internal delegate void EngineCloseSessionEventHandler();
    internal delegate void EngineLicenseCheckEventHandler();
    /// <summary>
    /// BeforeDataProcessing and AfterDataProcessing both use this signature, which passes the tick
    /// and whether it is in session.
    /// </summary>
    internal delegate void EngineDataProcessedEventHandler(Tick tick, bool isInSession);

    /// <summary>
    /// Through its inherited interfaces, an engine also supplies its NinjaScript source, product
    /// identity, an internal id and a validity flag.
    /// </summary>
    internal interface IEngine : ISourceProvider, IProductProvider, IInternalIdProvider, IValid
    {
        event NotificationHandler Notification;

        event EngineNewBarEventHandler NewBar;
        event EngineCloseBarEventHandler CloseBar;

        event EngineNewSessionEventHandler NewSession;
        event EngineSessionStartedEventHandler SessionStarted;

        event EngineLicenseCheckEventHandler LicenseChecked;
        event EngineDataProcessedEventHandler BeforeDataProcessing;
        event EngineDataProcessedEventHandler AfterDataProcessing;

        EngineBars Bars { get; }
        string Workspace { get; }
        SessionManager SessionManager { get; }
        InstrumentPrice InstrumentPrice { get; }

        PeriodType[] SupportedPeriodTypes { get; }

        DataSeriesType[] SupportedDataSeriesTypes { get; }
        DataSeriesType[] SupportedOHLCDataSeriesTypes { get; }

        Dictionary<DataSeriesType, DataSeries> DataSeries { get; }

        List<Notification> Notifications { get; }

        int[] StartBarsOfSessions { get; }

        int CurrentBarIndex { get; }

        double CurrentPrice { get; }
        double PreviousPrice { get; }

        DateTime CurrentTime { get; }

        long CurrentBarVolume { get; }

        bool IsNewSession { get; }
        bool IsNewBar { get; }
        bool IsBarInSession { get; }
        bool IsFirstBarOfSession { get; }
        bool IsFirstTickOfBar { get; }


        int SessionBarsCount { get; }
        int SessionBarIndex { get; }

        bool IsRunning { get; }
        bool IsActive { get; }
        bool IsLicensed { get; }

        bool Start();
        void Stop();

        void ProcessNewTick(ITick tick);

        void OnStateActive();
        void OnStateDataLoaded();
        void OnStateHistorical();
        void OnStateTransition();
        void OnStateRealtime();

        /// <summary>
        /// Each data-series accessor comes in two forms: an At form that takes an explicit
        /// barIndex, and a form that takes only the series.
        /// </summary>
        double GetDsValueAt(DataSeriesType ds, int barIndex);
        double GetDsValue(DataSeriesType ds);

        void ResetDsValueAt(DataSeriesType ds, int barIndex);
        void ResetDsValue(DataSeriesType ds);

        void SetDsValueAt(DataSeriesType ds, int barIndex, double value);
        void SetDsValue(DataSeriesType ds, double value);

        void CopyPreviousDsValues(int barsAgo = 0);

        /// <summary>
        /// Only the id, time, priority, message, sound file and the two brushes are required.
        /// Placeholders default to null and triggerCondition to true. Email is off by default, with
        /// empty address, subject and message.
        /// </summary>
        void TriggerAlert(string id,
            DateTime time,
            AlertPriority priority,
            string message,
            string soundFile,
            Brush backColor, Brush textColor,
            ICollection<Placeholder> placeholders = null,
            bool triggerCondition = true,
            bool sendEmail = false,
            string emailAddress = "",
            string emailSubject = "",
            string emailMessage = "");

        void ExportToCsvFile();
    }

    /// <summary>
    /// Configuration for an engine: which data kinds it supports, whether it processes historical
    /// data, period type and session checks, the historical source, and a price-per-level
    /// multiplicator. Product, session and chart label settings come through the inherited
    /// interfaces.
    /// </summary>
    internal interface IEngineParameters : IProductProvider, ISessionProvider, IChartLabelProvider
    {
        bool SupportsHistoricalData { get; }
        bool SupportsRealtimeData { get; }
        bool SupportsMarketDepthData { get; }

        bool ProcessHistoricalData { get; }
        bool CanProcessHistoricalData { get; }

        bool CheckForSupportedPeriodTypes { get; }

        bool CheckForSessions { get; }

        HistoricalDataSource HistoricalDataSource { get; }

        /// <summary>
        /// Apart from inherited members, this is the only settable member of IEngineParameters.
        /// </summary>
        int PricePerLevelMultiplicator { get; set; }
    }
}
