/*
 * Holds one market data point, either a single trade tick or an OHLC bar, depending on the
 * TickType set at construction. The Price setter keeps the OHLC fields in step with that type.
 * onCopyFrom copies every field from another Tick in an order that relies on the setter.
 * GetTickTime and ToString choose the time and format by kind. The TickPlacement extensions sort
 * placements into bid side, ask side or inside the spread, and map them to BidAsk.
 */
using System;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Common.Data {
    internal class Tick : CopyableObjectBase, ITick {
        public TickType TickType { get; private set; }
        public int BarIndex { get; private set; }
        public DateTime Time { get; set; }
        public DateTime TradingDay { get; set; }
        public bool IsHistorical { get; set; }

        /// <summary>
        /// Backing field for Price, which the copy constructor writes directly.
        /// </summary>
        private double price;
        public double Price {
            get { return price; }
            set {
                price = value;
                // A tick's single price is its whole range, so setting 1.25 makes Open, Close, Low
                // and High all 1.25. For a bar only Close moves, and Open, Low and High keep their
                // values. For any other TickType only the field changes.
                if (IsTick) {
                    Open = price;
                    Close = price;
                    Low = price;
                    High = price;
                } else if (IsBar) {
                    Close = price;
                }
            }
        }

        public long Volume { get; set; }
        public long OriginalVolume { get; set; }
        public TickPlacement TickPlacement { get; set; }
        public double Bid { get; set; }
        public double Ask { get; set; }

        public bool IsOpenTick { get; set; }
        public DateTime StartTime { get; set; }

        public double Open { get; set; }
        public double Close { get; set; }
        public double Low { get; set; }
        public double High { get; set; }
        public bool IsDailyBar { get; set; }

        public bool IsBar {
            get { return TickType == TickType.Bar; }
        }

        public bool IsTick {
            get { return TickType == TickType.Tick; }
        }

        /// <summary>
        /// When Open equals Close, both IsDown and IsUp are false.
        /// </summary>
        public bool IsDown {
            get { return Open > Close; }
        }

        public bool IsUp {
            get { return Open < Close; }
        }

        public bool IsTemporary { get; set; }
        public string Source { get; set; }

        public Tick(TickType tickType, int barIndex) {
            TickType = tickType;
            BarIndex = barIndex;
        }

        public Tick(Tick other, int? barIndex = null) : base(other) {
            // Assigns the field rather than Price, so Open, Close, Low and High are not touched
            // here.
            price = -1;
            if (barIndex != null) UpdateBarIndex((int)barIndex);
        }

        public void UpdateBarIndex(int index) {
            BarIndex = index;
        }

        public DateTime GetTickTime() {
            // Daily bars are dated by their trading day instead of Time.
            if(IsDailyBar) return TradingDay;
            return Time;
        }

        public override string ToString() {
            // Bars list their OHLC values, while ticks list TickPlacement instead; any other
            // TickType yields an empty string.
            if(TickType == TickType.Bar) {
                return String.Format("[{0}] Time: {1}, Price: {2}, Vol: {3}, Open: {4}, Close: {5}, Low: {6}, High: {7}, Bid: {8}, Ask: {9}, IsHistorical: {10}, IsDailyBar: {11}, TradingDay: {12}, t:{13}, v:{14}", this.BarIndex, this.GetTickTime(), this.Price, this.Volume, this.Open, this.Close, this.Low, this.High, this.Bid, this.Ask, this.IsHistorical, this.IsDailyBar, this.TradingDay, this.Time, this.OriginalVolume);
            } else if(TickType == TickType.Tick) {
                return String.Format("[{0}] Time: {1}, Price: {2}, Vol: {3}, Bid: {4}, Ask: {5}, IsHistorical: {6}, TickPlacement: {7}, TradingDay: {8}, OriginalVolume: {9}", this.BarIndex, this.GetTickTime(), this.Price, this.Volume, this.Bid, this.Ask, this.IsHistorical, this.TickPlacement, this.TradingDay, this.OriginalVolume);
            } else return "";
        }

        protected override bool onCopyFrom(object other) {
            if(base.onCopyFrom(other) == false) return false;
            var otherTick = other as Tick;

            // TickType is copied before Price so the setter updates OHLC by the copied type. Price
            // is set before Open, Close, Low and High so their copied values replace what the
            // setter wrote.
            TickType = otherTick.TickType;
            BarIndex = otherTick.BarIndex;
            IsHistorical = otherTick.IsHistorical;
            IsOpenTick = otherTick.IsOpenTick;
            IsDailyBar = otherTick.IsDailyBar;
            Source = otherTick.Source;

            Time = otherTick.Time;
            TradingDay = otherTick.TradingDay;
            Volume = otherTick.Volume;
            Bid = otherTick.Bid;
            StartTime = otherTick.StartTime;
            Ask = otherTick.Ask;
            Price = otherTick.Price;
            Open = otherTick.Open;
            Close = otherTick.Close;
            Low = otherTick.Low;
            High = otherTick.High;
            TickPlacement = otherTick.TickPlacement;
            OriginalVolume = otherTick.OriginalVolume;
            IsTemporary = otherTick.IsTemporary;
            return true;
        }
    }

    internal static class TickPlacementExtensions {
        public static bool IsBid(this TickPlacement value) {
            // The bid side is AtBid or BelowBid; IsAsk likewise covers AtAsk and AboveAsk.
            return value.IsIn(TickPlacement.AtBid, TickPlacement.BelowBid);
        }

        public static bool IsAsk(this TickPlacement value) {
            return value.IsIn(TickPlacement.AtAsk, TickPlacement.AboveAsk);
        }

        public static bool IsInSpread(this TickPlacement value) {
            return value == TickPlacement.BetweenBidAsk;
        }

        public static bool IsPlaceable(this TickPlacement value) {
            // BetweenBidAsk, and any placement outside those two groups, is not placeable.
            return value.IsAsk() || value.IsBid();
        }

        public static BidAsk GetBidAsk(this TickPlacement value) {
            // The bid test runs first; placements in neither group map to None.
            if(value.IsBid()) return BidAsk.Bid;
            if(value.IsAsk()) return BidAsk.Ask;
            return BidAsk.None;
        }
    }

}
