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
        /// Display text in each Data attribute is what EnumDataConverter shows; renaming a member
        /// changes persisted settings, while changing the text changes only the label.
        /// </summary>
        [Data("None")]
        None,

        [Data("Custom Levels")]
        [LinkedTo("TraderCop / CLS")]
        CustomLevels,

        [Data("Large Bar")]
        LargeBar,

        [Data("Tape Reader")]
        TapeReader,

        /// <summary>
        /// Licensed without LicenseTypes marks a product; members that list LicenseTypes restrict
        /// which licence kinds apply.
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
        /// TraderCop accepts both Default and Subscription licences, unlike the later
        /// subscription-only products.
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

        /// <summary>
        /// The display text keeps the spelling of the member name so both stay in step.
        /// </summary>
        [Data("Live Trading Asistent")]
        [Licensed]
        [LicenseTypes(LicenseTypes.Subscription)]
        CLS_LiveTradingAsistent,

        [Data("Altezo Levels")]
        [Licensed]
        [LicenseTypes(LicenseTypes.Subscription)]
        CLS_AltezoLevels,
    }

    /// <summary>
    /// Available trade placement modes
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum TradePlacementMode
    {
        [Data("Bid/Ask")]
        BidAsk,

        [Data("Up/Down tick")]
        UpDownTick,

        [Data("Ticks count")]
        TicksCount,
    }

    /// <summary>
    /// Filter modes compare a value with a threshold; None disables filtering.
    /// </summary>
    [TypeConverter(typeof(EnumDataConverter))]
    public enum ValueFilterMode
    {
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
}
