/*
 * Shared enumerations used across the package: product codes with their licensing attributes,
 * trade placement and value filter modes, the data series an engine can offer, direction,
 * current-versus-last values, and notification types and codes. Most are bound to
 * EnumDataConverter and tag each member with a Data text. Members take implicit values in
 * declaration order, so inserting or reordering one shifts every value after it.
 */
using System.ComponentModel;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core.License;
using EVDELIX.Util.Converter;

namespace EVDELIX.Common
{
    /// <summary>
    /// Available product codes in package
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum Product
    {
        /// <summary>
        /// None is the zero value, so an unset Product field reads as None.
        /// </summary>
        [Data("None")]
        None,

        /// <summary>
        /// This member carries a LinkedTo attribute besides its Data text, but no Licensed
        /// attribute.
        /// </summary>
        [Data("Custom Levels")]
        [LinkedTo("TraderCop / CLS")]
        CustomLevels,

        [Data("Large Bar")]
        LargeBar,

        [Data("Tape Reader")]
        TapeReader,

        /// <summary>
        /// The thirteen members from SyroVex through CLS_AltezoLevels are all marked Licensed.
        /// None, CustomLevels, LargeBar, TapeReader, Expert and SatchmoIndicator are not.
        /// </summary>
        [Data("SyroVex")]
        [Licensed]
        SyroVex,

        [Data("Div Delta")]
        [Licensed]
        DivDelta,

        [Data("Order Flow Chart")]
        [Licensed]
        OrderFlowChart,

        [Data("VWAP Market Profile")]
        [Licensed]
        VwapMarketProfile,

        [Data("Market Profile Plus")]
        [Licensed]
        MarketProfilePlus,

        [Data("Price Action")]
        [Licensed]
        PriceAction,

        /// <summary>
        /// This is the only member that lists both LicenseTypes.Default and
        /// LicenseTypes.Subscription. TrendWizard, OrderFlowMarkers and the three CLS_ members list
        /// only Subscription. The remaining licensed members list no LicenseTypes.
        /// </summary>
        [Data("Trader Cop")]
        [Licensed]
        [LicenseTypes(LicenseTypes.Default, LicenseTypes.Subscription)]
        TraderCop,

        [Data("Volume Profiles")]
        [Licensed]
        VolumeProfiles,

        [Data("Trend Wizard")]
        [Licensed]
        [LicenseTypes(LicenseTypes.Subscription)]
        TrendWizard,

        [Data("Order Flow Markers")]
        [Licensed]
        [LicenseTypes(LicenseTypes.Subscription)]
        OrderFlowMarkers,

        [Data("Forex-Expert")]
        [Licensed]
        [LicenseTypes(LicenseTypes.Subscription)]
        CLS_ForexExpert,

        [Data("Live Trading Asistent")]
        [Licensed]
        [LicenseTypes(LicenseTypes.Subscription)]
        CLS_LiveTradingAsistent,

        [Data("Altezo Levels")]
        [Licensed]
        [LicenseTypes(LicenseTypes.Subscription)]
        CLS_AltezoLevels,

        /// <summary>
        /// Expert and SatchmoIndicator follow the licensed block but carry only a Data text.
        /// </summary>
        [Data("Expert")]
        Expert,

        [Data("Satchmo Indicator")]
        SatchmoIndicator,
    }

    /// <summary>
    /// Available trade placement modes
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum TradePlacementMode
    {
        /// <summary>
        /// BidAsk (0) is the default placement mode.
        /// </summary>
        [Data("Bid/Ask")]
        BidAsk,

        [Data("Up/Down tick")]
        UpDownTick,

        [Data("Ticks count")]
        TicksCount,
    }

    [TypeConverter(typeof(EnumDataConverter))]
    public enum ValueFilterMode
    {
        /// <summary>
        /// None (0) is the default. The four other members carry the comparison symbol they stand
        /// for, for example LargerThanOrEqual with "&gt;=".
        /// </summary>
        [Data("None")]
        None,

        [Data(">")]
        LargerThan,

        [Data("<")]
        SmallerThan,

        [Data(">=")]
        LargerThanOrEqual,

        [Data("<=")]
        SmallerThanOrEqual,
    }

    /// <summary>
    /// The data series an engine offers: per-bar volumes and deltas, and session profile values.
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum DataSeriesType
    {
        /// <summary>
        /// The enum has 27 members valued 0 to 26, with None as the zero default. Poc (8) through
        /// Mean (14) have Last counterparts from LastPoc (15) to LastMean (21).
        /// </summary>
        [Data("None")] None,
        [Data("Delta")] Delta,
        [Data("Cumulative delta")] CumulativeDelta,
        [Data("Bid volume")] BidVolume,
        [Data("Ask volume")] AskVolume,
        [Data("Total volume")] TotalVolume,
        [Data("Cumulative volume")] CumulativeVolume,
        [Data("Momentum signal")] MomentumSignal,
        [Data("POC")] Poc,
        [Data("VA1 low")] Va1Low,
        [Data("VA1 high")] Va1High,
        [Data("VA2 low")] Va2Low,
        [Data("VA2 high")] Va2High,
        [Data("VA mean")] VaMean,
        [Data("Mean")] Mean,
        [Data("Last POC")] LastPoc,
        [Data("Last VA1 low")] LastVa1Low,
        [Data("Last VA1 high")] LastVa1High,
        [Data("Last VA2 low")] LastVa2Low,
        [Data("Last VA2 high")] LastVa2High,
        [Data("Last VA mean")] LastVaMean,
        [Data("Last mean")] LastMean,
        [Data("Session open")] SessionOpen,
        [Data("Session high")] SessionHigh,
        [Data("Session low")] SessionLow,
        [Data("Open range high")] OpenRangeHigh,
        [Data("Open range low")] OpenRangeLow,
    }

    /// <summary>
    /// Direction of a gap or pivot.
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum Direction
    {
        /// <summary>
        /// Up (0) is the default direction.
        /// </summary>
        [Data("Up")] Up,
        [Data("Down")] Down,
    }

    /// <summary>
    /// Which value of a session is meant: the developing one or the last completed one.
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum ValueVariant
    {
        /// <summary>
        /// Current is 0, so an unset ValueVariant means Current.
        /// </summary>
        [Data("Current")] Current,
        [Data("Last")] Last,
    }

    /// <summary>
    /// Severity of a notification.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Unlike the enums above, NotificationType and NotificationCode have no TypeConverter or
        /// Data texts. Alert (0) is the default type.
        /// </summary>
        Alert,
        Information,
        Warning,
        Error,
    }

    /// <summary>
    /// What a notification reports.
    /// </summary>
    public enum NotificationCode
    {
        /// <summary>
        /// NoCode (0) is the default code.
        /// </summary>
        NoCode,
        NoDataAvailable,
        GeneralError,
    }

    /// <summary>
    /// How a data source is released once its time is due.
    /// </summary>
    internal delegate void LateReleaseMethod();
}
