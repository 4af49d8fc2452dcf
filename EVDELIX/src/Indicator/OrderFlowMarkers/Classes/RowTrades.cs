/*
 * Collects the trades that fall on one price row of a footprint bar, starting from a first tick
 * and extended by later volumes. The constructor records the tick's price and side, then passes
 * its volume through AddTrade. AddTrade keeps the volume list, a slash-joined text of the volumes
 * and the running maximum in step.
 */
#region Using declarations

using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#endregion

namespace EVDELIX.Indicator.OrderFlowMarkers.Classes
{
	/// <summary>
	/// Footprint bar row
	/// </summary>
	internal class RowTrades : BasicObjectBase
	{
		#region MEMBERS

		private double price;
		private List<long> trades;
		private long maxTradeVolume;
		private string tradesString;
		private BidAsk bidAskType;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// price
		/// </summary>
		public double Price
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.price; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.price = value; }
		}

		/// <summary>
		/// String trades Text
		/// </summary>
		public string TradesString
		{
			// Appends the price after the joined volumes, so ticks of 5 and then 3 at price 100.25
			// give "5/3/100.25".
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.tradesString + "/" + Price; }
		}

		/// <summary>
		/// trade volume
		/// </summary>
		public List<long> Trades
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.trades; }
		}

		public long MaxTradeVolume
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.maxTradeVolume; }
		}

		public BidAsk Type
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.bidAskType; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.bidAskType = value; }
		}

		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RowTrades(Tick tick)
		{
			this.trades = new List<long>();
			this.price = tick.Price;
			// Ask is tested before Bid, and a tick that is neither gets None; only this first tick
			// sets the side, since AddTrade leaves it unchanged.
			this.bidAskType = tick.TickPlacement.IsAsk() ? BidAsk.Ask : tick.TickPlacement.IsBid() ? BidAsk.Bid : BidAsk.None;
			AddTrade(tick.Volume);
		}

		#region METHODS

		/// <summary>
		/// add trade volume
		/// </summary>
		/// <param name="volume"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddTrade(long volume)
		{
			this.trades.Add(volume);
			// The first volume starts the text without a leading slash, and each later volume is
			// appended after a slash.
			this.tradesString = string.IsNullOrEmpty(this.tradesString) ? volume.ToString() : tradesString + "/" + volume.ToString();
			// The maximum starts at zero, so it never drops below zero; with volumes 5 and then 3
			// it stays 5.
			this.maxTradeVolume = Math.Max(maxTradeVolume, volume);
		}


		#endregion
	}
}
