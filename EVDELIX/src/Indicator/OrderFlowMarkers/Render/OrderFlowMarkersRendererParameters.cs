/*
 * Holds the visual settings for the order flow markers renderer: mark size bounds, mark distance,
 * switches for trades and the guide line, an optional start/end time window, and the WPF brushes
 * and fonts for trades and marker captions. Every setter returns early on an unchanged value and
 * otherwise stores it and raises a property-change notification under the property's own name.
 * onCreateResources fills in default brushes and fonts for any still unset, and
 * onCreateDxResources turns each of them into a Direct2D brush or DirectWrite text format. The
 * conversion reads every brush and font property, so they must be non-null by then, which
 * onCreateResources ensures when it runs first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.OrderFlowMarkers.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using NinjaTrader.Gui.Tools;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using Brush = System.Windows.Media.Brush;

// ReSharper disable once CheckNamespace

namespace EVDELIX.Indicator.OrderFlowMarkers.Render
{
    /// <summary>
    /// Binds the renderer settings to OrderFlowMarkersParameters and OrderFlowMarkersEngine through
    /// the generic base, which receives the parameters object in the constructor.
    /// </summary>
    internal class OrderFlowMarkersRendererParameters : RendererParametersBase<OrderFlowMarkersParameters, OrderFlowMarkersEngine>
    {
        /// <summary>
        /// Backing fields for the two mark size bounds; both start at zero until assigned, and
        /// neither setter checks them against the other.
        /// </summary>
        private int minimalMarkSize;
        private int maximalMarkSize;

        public OrderFlowMarkersRendererParameters(OrderFlowMarkersParameters parameters) : base(parameters) { }
        #region resources
        /// <summary>
        /// The brush and font backing fields start null; onCreateResources treats null as "not set
        /// yet" and assigns its defaults only then.
        /// </summary>
        [Resource]
        private Brush askTradesColor;
        [Resource]
        private Brush bidTradesColor;
        [Resource]
        private Brush tradesTextColor;
        [Resource]
        private Brush markerCaptionBackgroundColor;
        [Resource]
        private Brush markerCaptionTextColor;
        [Resource]
        private SimpleFont tradeVolumeFont;
        [Resource]
        private SimpleFont markerCaptionFont;
        #endregion
        #region public properties
        /// <summary>
        /// Always reports true to the base class; the getter ignores every instance field.
        /// </summary>
        public override bool SupportsVisualSettings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return true; }
        }
        public int MinimalMarkSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return minimalMarkSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Skipping an equal value means listeners are notified only on a real change; the
                // same guard is repeated in every setter below.
                if (value == minimalMarkSize)
                    return;
                minimalMarkSize = value;
                OnPropertyChanged(nameof(MinimalMarkSize));
            }
        }
        public int MaximalMarkSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return maximalMarkSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == maximalMarkSize)
                    return;
                maximalMarkSize = value;
                OnPropertyChanged(nameof(MaximalMarkSize));
            }
        }
        /// <summary>
        /// Switch read through ShowTrades; like the other plain fields it defaults to false until
        /// set.
        /// </summary>
        private bool showTrades;
        public bool ShowTrades
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return showTrades; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == showTrades)
                    return;
                showTrades = value;
                OnPropertyChanged(nameof(ShowTrades));
            }
        }
        private bool showGuideLine;
        public bool ShowGuideLine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return showGuideLine; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == showGuideLine)
                    return;
                showGuideLine = value;
                OnPropertyChanged(nameof(ShowGuideLine));
            }
        }
        /// <summary>
        /// Distance setting exposed as MarkDistance; any int is accepted, including zero and
        /// negatives, since the setter has no range check.
        /// </summary>
        private int markDistance;
        public int MarkDistance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return markDistance; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == markDistance)
                    return;
                markDistance = value;
                OnPropertyChanged(nameof(MarkDistance));
            }
        }
        public Brush AskTradesColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return askTradesColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // A null assignment is ignored and keeps the previous brush, so once set the
                // property cannot go back to null through this setter.
                if (value == null)
                    return;
                if (value.Equals(askTradesColor))
                    return;
                // Stores the result of GetFrozenBrush instead of the caller's instance, so the
                // brush the caller passed in is not the object kept here.
                askTradesColor = value.GetFrozenBrush();
                OnPropertyChanged(nameof(AskTradesColor));
            }
        }
        public Brush BidTradesColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return bidTradesColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Same null and equality guards as AskTradesColor, so a null bid colour leaves the
                // current one in place.
                if (value == null)
                    return;
                if (value.Equals(bidTradesColor))
                    return;
                bidTradesColor = value.GetFrozenBrush();
                OnPropertyChanged(nameof(BidTradesColor));
            }
        }
        public Brush TradesTextColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return tradesTextColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Null is ignored here too; before onCreateResources runs the getter can still
                // return null because the field starts unset.
                if (value == null)
                    return;
                if (value.Equals(tradesTextColor))
                    return;
                tradesTextColor = value.GetFrozenBrush();
                OnPropertyChanged(nameof(TradesTextColor));
            }
        }
        public Brush MarkerCaptionBackgroundColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return markerCaptionBackgroundColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Ignores null and unchanged values; the stored brush is a GetFrozenBrush result
                // like the other colours.
                if (value == null)
                    return;
                if (value.Equals(markerCaptionBackgroundColor))
                    return;
                markerCaptionBackgroundColor = value.GetFrozenBrush();
                OnPropertyChanged(nameof(MarkerCaptionBackgroundColor));
            }
        }
        public Brush MarkerCaptionTextColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return markerCaptionTextColor; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Ignores null and unchanged values; later read by onCreateDxResources to build
                // DxBrushMarkerCaptionText.
                if (value == null)
                    return;
                if (value.Equals(markerCaptionTextColor))
                    return;
                markerCaptionTextColor = value.GetFrozenBrush();
                OnPropertyChanged(nameof(MarkerCaptionTextColor));
            }
        }
        public SimpleFont TradeVolumeFont
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return tradeVolumeFont; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // A null font is ignored, so the previous font stays in effect.
                if (value == null)
                    return;
                if (value.Equals(tradeVolumeFont))
                    return;
                // Builds a new SimpleFont from the family, bold, italic and size of the incoming
                // one, so later edits to the caller's object do not change the stored font; any
                // other SimpleFont state is not carried over.
                tradeVolumeFont = new SimpleFont
                {
                    Family = value.Family,
                    Bold = value.Bold,
                    Italic = value.Italic,
                    Size = value.Size,
                };
                OnPropertyChanged(nameof(TradeVolumeFont));
            }
        }
        public SimpleFont MarkerCaptionFont
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return markerCaptionFont; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Same null and equality guards as TradeVolumeFont.
                if (value == null)
                    return;
                if (value.Equals(markerCaptionFont))
                    return;
                // Copies only family, bold, italic and size into a fresh instance, as
                // TradeVolumeFont does.
                markerCaptionFont = new SimpleFont
                {
                    Family = value.Family,
                    Bold = value.Bold,
                    Italic = value.Italic,
                    Size = value.Size,
                };
                OnPropertyChanged(nameof(MarkerCaptionFont));
            }
        }
        /// <summary>
        /// Switch exposed as UseTimeRange; the setter only stores it and notifies, and nothing in
        /// this class reads it together with StartTime or EndTime.
        /// </summary>
        private bool useTimeRange;
        public bool UseTimeRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return useTimeRange; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == useTimeRange)
                    return;
                useTimeRange = value;
                OnPropertyChanged(nameof(UseTimeRange));
            }
        }
        private DateTime startTime;
        public DateTime StartTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return startTime; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs from the stored one
                // only in Kind counts as unchanged and is not stored.
                if (value.Equals(startTime))
                    return;
                // Rebuilding from Ticks keeps the clock value but gives DateTimeKind.Unspecified;
                // for example a UTC 09:30 is stored as an unspecified 09:30 with no conversion.
                startTime = new DateTime(value.Ticks);
                OnPropertyChanged(nameof(StartTime));
            }
        }
        private DateTime endTime;
        public DateTime EndTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return endTime; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value.Equals(endTime))
                    return;
                // Same tick copy as StartTime, so EndTime is also stored with
                // DateTimeKind.Unspecified; no check keeps it after StartTime.
                endTime = new DateTime(value.Ticks);
                OnPropertyChanged(nameof(EndTime));
            }
        }
        #endregion
        #region dx resources
        /// <summary>
        /// The Direct2D counterparts of the colours and fonts have private setters and are assigned
        /// only in onCreateDxResources, so they stay null until that method has run.
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushAskTrades { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushBidTrades { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushTradesText { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        /// <summary>
        /// A DirectWrite format built from TradeVolumeFont; unlike the brushes it is not tied to a
        /// render target.
        /// </summary>
        [DxResource]
        internal TextFormat DxFontTradeVolume { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushMarkerCaptionBackground { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushMarkerCaptionText { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        [DxResource]
        internal TextFormat DxFontMarkerCaption { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
		#endregion
		#region methods
        /// <summary>
        /// Runs the base step first, then assigns defaults through the public setters, so each
        /// default is frozen or copied and raises a change notification like any user value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateResources()
        {
            base.onCreateResources();
            // Only unset values are replaced; for example a fresh instance ends with LimeGreen
            // asks, Red bids, Black trade text, a Beige caption background with Black caption
            // text, and Verdana at sizes 10 and 12.
            if (AskTradesColor == null)
                AskTradesColor = Brushes.LimeGreen;
            if (BidTradesColor == null)
                BidTradesColor = Brushes.Red;
            if (TradesTextColor == null)
                TradesTextColor = Brushes.Black;
            if (MarkerCaptionBackgroundColor == null)
                MarkerCaptionBackgroundColor = Brushes.Beige;
            if (MarkerCaptionTextColor == null)
                MarkerCaptionTextColor = Brushes.Black;
            // Passing a new SimpleFont through the setter stores a second copy of it, built from
            // family, bold, italic and size.
            if (TradeVolumeFont == null)
                TradeVolumeFont = new SimpleFont("Verdana", 10);
            if (MarkerCaptionFont == null)
                MarkerCaptionFont = new SimpleFont("Verdana", 12);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateDxResources(RenderTarget target)
        {
            // The five brushes are created against the given render target, so they are rebuilt
            // with each call for that target, while the two text formats depend only on the fonts.
            base.onCreateDxResources(target);
            DxBrushAskTrades = AskTradesColor.ToDxBrush(target);
            DxBrushBidTrades = BidTradesColor.ToDxBrush(target);
            DxBrushTradesText = TradesTextColor.ToDxBrush(target);
            // A null TradeVolumeFont would fail here, which is why the defaults in
            // onCreateResources have to be in place before this runs.
            DxFontTradeVolume = TradeVolumeFont.ToDirectWriteTextFormat();
            DxBrushMarkerCaptionBackground = MarkerCaptionBackgroundColor.ToDxBrush(target);
            DxBrushMarkerCaptionText = MarkerCaptionTextColor.ToDxBrush(target);
            DxFontMarkerCaption = MarkerCaptionFont.ToDirectWriteTextFormat();
        }
        #endregion
    }
}
