/*
 * Holds the trade placement and trade filter settings of the order flow markers engine, bound to
 * the OrderFlowMarkers product through the base constructor. Each setter stores the new value and
 * raises OnPropertyChanged only when the value differs from the stored one, so assigning the same
 * value again raises nothing. MaximalTrade is clamped against MinimalTrade at the moment it is
 * set. The default values switch the historical data source to tick replay.
 */
#region Using declarations

using EVDELIX.Common;
using EVDELIX.Core;
using EVDELIX.Indicator.OrderFlowMarkers.Classes;
using System;
using System.Runtime.CompilerServices;

#endregion

namespace EVDELIX.Indicator.OrderFlowMarkers.Core
{
	/// <summary>
	/// Footprint parameters
	/// </summary>
	internal partial class OrderFlowMarkersParameters : EngineParametersBase<OrderFlowMarkersEngine>
	{
		#region MEMBERS

		private TradePlacementMode tradePlacementMode;
		private int minimalTrade;
		private FilterTradeMode maximalTradeMode;
		private int maximalTrade;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Trade placement
		/// </summary>
		public TradePlacementMode TradePlacementMode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.tradePlacementMode; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Skipping equal values avoids change notifications when nothing actually changed.
				if (value != this.tradePlacementMode)
				{
					this.tradePlacementMode = value;
					this.OnPropertyChanged(nameof(TradePlacementMode));

				}
			}
		}

		/// <summary>
		/// Minimal trade volume
		/// </summary>
		public int MinimalTrade
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.minimalTrade; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value != this.minimalTrade)
				{
					this.minimalTrade = value;
					this.OnPropertyChanged(nameof(MinimalTrade));
				}
			}
		}

		/// <summary>
		/// Maximal trade filter mode
		/// </summary>
		public FilterTradeMode MaximalTradeMode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.maximalTradeMode; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value != this.maximalTradeMode)
				{
					this.maximalTradeMode = value;
					this.OnPropertyChanged(nameof(MaximalTradeMode));

				}
			}
		}

		/// <summary>
		/// Maximal trade volume
		/// </summary>
		public int MaximalTrade
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.maximalTrade; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value != this.maximalTrade)
				{
					// The stored maximum is never below the current MinimalTrade. For example,
					// with MinimalTrade 10, setting 4 stores 10. The clamp runs only here and is
					// not repeated when MinimalTrade changes.
					this.maximalTrade = Math.Max(value, MinimalTrade);
					this.OnPropertyChanged(nameof(MaximalTrade));
				}
			}
		}


		#endregion

		#region PARAMETERS BASE


		/// <summary>
		/// Passes the product identifier to the base constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public OrderFlowMarkersParameters() : base(Product.OrderFlowMarkers) { }

		/// <summary>
		/// default values
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onDefaultValues()
		{
			// The base defaults run first, so the tick replay source assigned next is the value
			// left in place.
			base.onDefaultValues();
			this.HistoricalDataSource = HistoricalDataSource.TickReplay;
		}

		#endregion
	}
}
