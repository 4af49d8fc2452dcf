/*
 * Detects ask and bid imbalances between neighbouring price rows of an order flow bar, turns each
 * imbalanced price into a pending absorption zone, and confirms, unconfirms or drops zones as
 * price moves against each zone's confirm and remove levels. Calculate is the per-row entry point:
 * it refreshes imbalance flags for the row and its neighbours, ImbalanceChanged adds or removes
 * zones from those flags, and ProcessAbsorbtion then checks every zone against the row's price.
 * The sync lock guards the zone list that this update path shares with RenderPattern, which
 * outlines confirmed zones across the bar area. HasAnyAbsorbtion reports whether a confirmed zone
 * exists on each side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using EVDELIX.Common;
using EVDELIX.Common.Condition;
using EVDELIX.Common.Data;
using EVDELIX.Common.Profile;
using EVDELIX.Core;
using EVDELIX.Indicator.OrderFlowChart.Classes;
using EVDELIX.Indicator.OrderFlowChart.Core;
using EVDELIX.Indicator.OrderFlowChart.Render;
using NinjaTrader.NinjaScript.Indicators.Altezo;
using Rectangle = EVDELIX.Drawing.Rectangle;

namespace EVDELIX.Indicator.OrderFlowChart.Patterns.Absorbtion
{
	class PatternAbsorbtion : ObjectBase, IOrderFlowPattern
	{
		readonly object sync;
		OrderFlowChartEngine engine;
		PatternAbsorbtionParameters parameters;
		/// <summary>
		/// Per-tick ask and bid imbalance flags, created on the first Calculate for a tick and kept
		/// until Free.
		/// </summary>
		SortedPricesList<ImbalanceRow> imbalanceRows;
		/// <summary>
		/// Zones keyed by price, at most one per price; ImbalanceChanged adds them with TryAdd and
		/// removes one only when its side matches the lost imbalance.
		/// </summary>
		SortedPricesList<TradesAbsorbtion> absorbtions;

		public static string PatternName { get; } = "ABSORBTION";

		public bool IsActive => parameters.IsActive;

		public bool IsVisible => parameters.IsVisible;

		public PatternAbsorbtionParameters Parameters => parameters;

		public PatternAbsorbtion(object engine)
		{
			sync = new object();
			this.engine = (OrderFlowChartEngine)engine;
			var chartEngine = this.engine;
			parameters = ((EVDELIX_OrderFlowChart)chartEngine.Source.SourceObject).PatternAbsorbtionParameters;
			imbalanceRows = new SortedPricesList<ImbalanceRow>(chartEngine);
			absorbtions = new SortedPricesList<TradesAbsorbtion>(chartEngine);
		}

		internal override void Free()
		{
			Disposer.FreeObject(imbalanceRows, null);
			Disposer.FreeObject(absorbtions, null);
			engine = null;
			parameters = null;
			imbalanceRows = null;
			absorbtions = null;
			base.Free();
		}

		public void Calculate(OrderFlowBar processedBar, OrderFlowRow processedRow)
		{
			if (!IsActive)
				return;
			if (processedBar == null || processedRow == null)
				return;

			OrderFlowBar bar = processedBar;
			OrderFlowRow rowAbove = null;
			OrderFlowRow rowBelow = null;
			// The Check methods index this tick's entry directly, so it must exist before they
			// run.
			if (!imbalanceRows.ContainsKey(processedRow.Tick))
			{
				imbalanceRows.Add(processedRow.Tick, new ImbalanceRow());
			}

			// An ask imbalance compares a row's ask with the bid one tick below. The row below's
			// bid imbalance depends on this row's ask, so it is re-evaluated here too.
			if (processedRow.Tick > bar.Rows.LowestKey)
				rowBelow = bar.Rows[processedRow.Tick - 1];
			CheckForAskImbalance(processedRow, rowBelow);
			if (rowBelow != null)
				CheckForBidImbalance(rowBelow, processedRow);

			// A bid imbalance compares a row's bid with the ask one tick above, so the row above's
			// ask imbalance is re-evaluated as well.
			if (processedRow.Tick < bar.Rows.HighestKey)
				rowAbove = bar.Rows[processedRow.Tick + 1];
			CheckForBidImbalance(processedRow, rowAbove);
			if (rowAbove != null)
				CheckForAskImbalance(rowAbove, processedRow);

			// Runs after the imbalance updates so zones added for this row are checked against its
			// price at once.
			ProcessAbsorbtion(processedRow.Price);
		}

		public void HasAnyAbsorbtion(out bool askAbsorbtion, out bool bidAbsorbtion)
		{
			askAbsorbtion = false;
			bidAbsorbtion = false;
			foreach (TradesAbsorbtion a in absorbtions)
			{
				if (a.Confirmed)
				{
					if (a.Type == BidAsk.Ask)
					{
						askAbsorbtion = true;
					}
					else
					if (a.Type == BidAsk.Bid)
					{
						bidAbsorbtion = true;
					}
				}
				if (askAbsorbtion && bidAbsorbtion)
					break;
			}
		}

		void CheckForAskImbalance(OrderFlowRow processedRow, OrderFlowRow rowBelow)
		{
			// On a bar's lowest row the flag is cleared without calling ImbalanceChanged, so any
			// existing zone at that price is kept.
			if (rowBelow == null)
			{
				imbalanceRows[processedRow.Tick].AskImbalance = false;
				return;
			}
			// Example with Ratio 3 and Filter 50: ask 300 over a bid of 90 below gives 300 >= 270
			// and 300 >= 50, so true; over a bid of 120 it gives 300 < 360, so false.
			if (!(processedRow.AskVolume >= rowBelow.BidVolume * Parameters.Ratio) || processedRow.AskVolume < Parameters.Filter)
			{
				imbalanceRows[processedRow.Tick].AskImbalance = false;
			}
			else
			{
				imbalanceRows[processedRow.Tick].AskImbalance = true;
			}
			// Called on every evaluation, not only when the flag flips; a repeated true goes
			// through TryAdd.
			ImbalanceChanged(processedRow, BidAsk.Ask, imbalanceRows[processedRow.Tick].AskImbalance);
		}

		void CheckForBidImbalance(OrderFlowRow processedRow, OrderFlowRow rowAbove)
		{
			if (rowAbove == null)
			{
				imbalanceRows[processedRow.Tick].BidImbalance = false;
				return;
			}
			if (!(processedRow.BidVolume >= rowAbove.AskVolume * Parameters.Ratio) || processedRow.BidVolume < Parameters.Filter)
			{
				imbalanceRows[processedRow.Tick].BidImbalance = false;
			}
			else
			{
				imbalanceRows[processedRow.Tick].BidImbalance = true;
			}

			ImbalanceChanged(processedRow, BidAsk.Bid, imbalanceRows[processedRow.Tick].BidImbalance);
		}

		void ImbalanceChanged(OrderFlowRow row, BidAsk imbalanceType, bool imbalanceValue)
		{
			if (row == null)
				return;
			lock (sync)
			{
				if (imbalanceValue)
				{
					if (imbalanceType == BidAsk.Ask)
						absorbtions.TryAdd(row.Price, new TradesAbsorbtion(engine, row.Price, BidAsk.Ask, Parameters.Spread));
					else if (imbalanceType == BidAsk.Bid)
						absorbtions.TryAdd(row.Price, new TradesAbsorbtion(engine, row.Price, BidAsk.Bid, Parameters.Spread));
				}
				else
				{
					// Losing the imbalance at a price drops its zone of the same side, whether it
					// was confirmed or not.
					if (absorbtions.ContainsKey(row.Price) && absorbtions[row.Price].Type == imbalanceType)
						absorbtions.Remove(row.Price);
				}
			}
		}

		void ProcessAbsorbtion(double price)
		{
			bool lockTaken = false;
			try
			{
				// lockTaken lets the finally block release the monitor only if it was acquired.
				Monitor.Enter(sync, ref lockTaken);
				// Cast gives access to TriggerAlert, InternalId and price formatting.
				var chartEngine = (EngineBase<OrderFlowChartParameters>)engine;
				// manage confirmations
				for (int i = 0; i < absorbtions.Count; i++)
				{
					TradesAbsorbtion o = absorbtions.GetValueAt(i);
					if (o == null)
						continue;
					if (o.Type == BidAsk.Ask)
					{
						// An ask zone confirms once price is at or below its confirm level; the
						// alert fires only on this unconfirmed-to-confirmed step.
						if (!o.Confirmed && price <= o.ConfirmPrice.Price)
						{
							if (Parameters.PatternAbsorbtionAlertMode == PatternAbsorbtionAlertMode.Realtime && Parameters.AlertAskAbsorbtion)
							{
								// send new absobrbtion alert
								chartEngine.TriggerAlert(
									"AbsorbtionAlert_" + chartEngine.InternalId,
									DateTime.Now,
									AlertPriority.Medium,
									"Ask absorbtion at " + chartEngine.InstrumentPrice.FormatPrice(o.Price.Price, true),
									Parameters.AlertAskAbsorbtionSoundFile,
									Brushes.PaleGreen,
									Brushes.Black,
									null,
									true,
									false,
									string.Empty,
									string.Empty,
									string.Empty);
							}
							o.Confirmed = true;
						}
						// Moving back above the confirm level unconfirms the zone, so a later
						// return re-confirms it and can alert again.
						if (price > o.ConfirmPrice.Price)
						{
							o.Confirmed = false;
						}
						if (price >= o.RemovePrice.Price)
						{
							// Decrementing i keeps the loop on the element that RemoveAt shifted
							// into this index.
							absorbtions.RemoveAt(i);
							i--;
							continue;
						}
					}
					else if (o.Type == BidAsk.Bid)
					{
						// Bid zones mirror ask zones: they confirm at or above the confirm level
						// and are dropped at or below the remove level.
						if (!o.Confirmed && price >= o.ConfirmPrice.Price)
						{
							if (Parameters.PatternAbsorbtionAlertMode == PatternAbsorbtionAlertMode.Realtime && Parameters.AlertBidAbsorbtion)
							{
								// send new absobrbtion alert
								chartEngine.TriggerAlert(
									"AbsorbtionAlert_" + chartEngine.InternalId,
									DateTime.Now,
									AlertPriority.Medium,
									"Bid absorbtion at " + chartEngine.InstrumentPrice.FormatPrice(o.Price.Price, true),
									Parameters.AlertBidAbsorbtionSoundFile,
									Brushes.Pink,
									Brushes.Black,
									null,
									true,
									false,
									string.Empty,
									string.Empty,
									string.Empty);
							}
							o.Confirmed = true;
						}
						if (price < o.ConfirmPrice.Price)
						{
							o.Confirmed = false;
						}
						if (price <= o.RemovePrice.Price)
						{
							absorbtions.RemoveAt(i);
							i--;
							continue;
						}
					}
				}
			}
			finally
			{
				if (lockTaken) Monitor.Exit(sync);
			}
		}

		public void RenderPattern(OrderFlowChartRenderer renderer, OrderFlowBar bar, Rectangle area)
		{
			if (bar == null)
				return;
			if (renderer == null)
				return;
			if (area == null)
				return;
			if (!area.IsValid)
				return;
			// Visibility and brushes come from the renderer's parameters, while IsActive reads
			// this instance's parameters.
			var p = renderer.Parameters.PatternAbsorbtionParameters;
			if (p == null)
				return;
			if (!IsActive)
				return;
			if (!p.IsVisible)
				return;
			SharpDX.Direct2D1.Brush brush = null;
			float x1, y1;
			object sc;
			sc = sync;
			lock (sc)
			{
				float pocWidth = renderer.Parameters.POCStyle.Width;
				// Ticks of the bar's POC rows; a confirmed zone on one of them gets the POC line
				// width as its Resize amounts, otherwise zero.
				int[] y = bar.POCs.Select(r => r.Tick).ToArray();
				foreach (var trade in absorbtions)
				{
					if (!trade.Confirmed)
						continue;
					// Despite their names, x1 and y1 are the top and bottom Y positions of the
					// zone's price; the rectangle spans the full width of the area.
					x1 = renderer.Helper.GetYPosTop(trade.Price.Price);
					y1 = renderer.Helper.GetYPosBottom(trade.Price.Price);
					if (trade.Type == BidAsk.Ask)
						brush = p.DxAskAbsorbtion;
					else
						brush = p.DxBidAbsorbtion;
					float dia = y.Contains(trade.Price.Tick) ? pocWidth : 0f;
					Rectangle rect = new Rectangle(area.LeftF, area.RightF, x1, y1).Resize(dia, dia);
					renderer.Helper.DrawRectangle(rect, brush, false, p.Width, p.DashStyle);
				}
			}
		}
	}
}
