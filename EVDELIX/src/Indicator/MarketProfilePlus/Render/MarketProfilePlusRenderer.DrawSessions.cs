/*
 * Draws one chart frame of market profile sessions. onDrawEngine first rebuilds the TPO fonts and
 * the open-mark triangle from the current tick height. Then, while holding the engine's session
 * list lock, it computes session positions, draws each visible session and draws the labels; the
 * cumulative session, virgin lines and data box are drawn after the lock is released. Each session
 * draws its session line and colored strip, but its profiles only when its price range overlaps
 * Helper.Min to Helper.Max. visibleSessions is rebuilt each frame with the indexes of sessions
 * whose profiles were drawn.
 */
using System;
using System.Runtime.CompilerServices;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Indicator.MarketProfilePlus;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
	internal partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onDrawEngine()
		{
			UpdateVisibleSessions();

			// The formats and geometry depend on tick height, so the previous frame's ones are
			// disposed and recreated on every draw.
			if(fontTpo != null)
			{
				fontTpo.Dispose();
			}

			if(fontTpoBold != null)
			{
				fontTpoBold.Dispose();
			}

			if(openMarkGeometry != null)
			{
				openMarkGeometry.Dispose();
			}

			// Nulling matters for the short-tick branch below, which creates no fonts, so later
			// code sees null instead of disposed objects.
			fontTpo = null;
			fontTpoBold = null;
			openMarkGeometry = null;

			tpoHeight = Math.Max(1.0f, Helper.TickHeight);

			// Under 8 pixels the font size would be tpoHeight - 2, under 6, so letters are dropped
			// and each TPO becomes a square block tpoHeight wide.
			if(tpoHeight < 8)
			{
				tpoWidth = tpoHeight;

				drawLetters = false;
			}
			else
			{
				drawLetters = Parameters.CanShowLetters;

				fontTpo = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, ChartFontConstants.MarketProfile.FontFamilyName, tpoHeight - 2)
				{
					TextAlignment = TextAlignment.Center
				};

				fontTpoBold = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, ChartFontConstants.MarketProfile.FontFamilyName, FontWeight.Bold, FontStyle.Normal, tpoHeight - 2)
				{
					TextAlignment = TextAlignment.Center
				};

				// A lowercase sample character is measured to size the TPO column.
				Size2F fontSize = Helper.GetTextSize(Constants.LowerCaseATpoChar.ToString(), fontTpo);

				// The TPO font is monospaced, so one letter's width plus one pixel of padding on each
				// side fits every letter.
				tpoWidth = drawLetters ? (Int32)(fontSize.Width + 2) : tpoHeight;
			}

			// With letters the gap is a quarter of the TPO width, at least 3; for example, a width
			// of 16 gives Max(3, 4) = 4. Blocks get a 1 pixel gap, and the gap is 0 when spacing
			// is turned off.
			tpoSpace = Parameters.ShowSpaceBetweenTpos ? (drawLetters ? (Int32)Math.Max(3, tpoWidth / 4) : 1) : 0;

			totalTpoWidth = tpoWidth + tpoSpace;

			// The POC marker is the volume line width plus 4, but never under 6; a line width of 3
			// gives 7.
			sizePoc = Math.Max(6.0f, Parameters.VolumeProfileSettings.LineWidth + 4.0f);

			// The open mark is 40% of the TPO height, clamped to 4..20 and bumped to an odd size.
			// For example, tpoHeight 20 gives 8, then 9, so the triangle has its left edge from 0
			// to 8 and its tip at (6.4, 4.5).
			var openMarkSize = (Single)Math.Max(4, Math.Min(tpoHeight * 0.4, 20));

			if(openMarkSize % 2 == 0)
			{
				openMarkSize += 1;
			}

			openMarkGeometry =
				Helper.CreateGeometry
				(
					new[]
					{
						new Vector2(0, 0),
						new Vector2(0, openMarkSize - 1),
						new Vector2(openMarkSize * 0.6f + 1, openMarkSize / 2)
					},
					FigureBegin.Filled,
					FigureEnd.Closed
				);

			maxSessionsVolume = Engine.MaxVolumeOfAllSessions;

			var sessions = Engine.Sessions;

			// Positions are computed before drawing because DrawSession reads sessionPositions;
			// the lock excludes other code that locks the same list during both steps.
			lock(sessions)
			{
				CalculateAllSessionPositions();

				DrawAllSessions();

				DrawSessionLabels();
			}

			DrawCumulativeSession();
			DrawVirginLines();
			DrawDataBox();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawAllSessions()
		{
			visibleSessions.Clear();

			// Both bounds below zero means nothing is visible. If only one is negative, the loop
			// still runs and DrawSession's range checks skip the bad indexes.
			if(firstVisibleSession < 0 && lastVisibleSession < 0)
			{
				return;
			}

			for(var i = firstVisibleSession; i <= lastVisibleSession; i++)
			{
				DrawSession(i);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawSession(Int32 sessionIndex)
		{
			if(sessionIndex < 0 || sessionIndex >= Engine.Sessions.Count)
			{
				return;
			}

			// sessionPositions can be shorter than Sessions, and this check keeps the index in
			// range.
			if(sessionIndex >= sessionPositions.Count)
			{
				return;
			}

			var session = Engine.Sessions[sessionIndex];

			var sp = sessionPositions[sessionIndex];

			if(DrawSession(session, sp))
			{
				visibleSessions.Add(sessionIndex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Boolean DrawSession(Session session, SessionPositions sp)
		{
			if(session == null)
			{
				return false;
			}

			if(sp == null)
			{
				return false;
			}

			if(!IsSessionVisible(sp))
			{
				return false;
			}

			// These two are drawn before the price check, so they still appear when the profile
			// lies entirely above or below the visible prices.
			DrawSessionLine(session, sp);

			DrawColoredStrip(session, sp);

			// A session wholly outside the visible price range returns false and is not recorded
			// in visibleSessions.
			if(session.Low.Price > Helper.Max)
			{
				return false;
			}

			if(session.High.Price < Helper.Min)
			{
				return false;
			}

			DrawVolumeProfile(session, sp);

			DrawTpoProfile(session, sp);

			DrawValueArea(session, sp);

			DrawSingles(session, sp);

			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawSessionLine(Session session, SessionPositions sp)
		{
			if(session == null || sp == null || !Parameters.ShowSessionLines)
			{
				return;
			}

			var x = sp.StartX - 1;

			if(x < Helper.Area.Left)
			{
				return;
			}

			if(x > Helper.Area.Right)
			{
				return;
			}

			Helper.DrawLine(x, Helper.Area.Top, x, Helper.Area.Bottom, dxSessionStartBrush, 1.0f, LineDashStyle.Dash);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DrawColoredStrip(Session session, SessionPositions sp)
		{
			var x = 0.0f;

			if(session == null)
			{
				return;
			}

			if(sp == null)
			{
				return;
			}

			if(Parameters.ColoredStripMode == ColoredStripMode.Disabled)
			{
				return;
			}

			// The value area strip uses ColoredStrip2X; the initial balance strip below uses
			// ColoredStrip1X.
			x = sp.ColoredStrip2X;

			if(Parameters.ColoredStripMode.IsIn(ColoredStripMode.Va1AndVa2, ColoredStripMode.Both))
			{
				var pocVaVolume = (PocVaStatistics)session.Profile.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);

				if(pocVaVolume == null || pocVaVolume.Result == null)
				{
					return;
				}

				var valueAreaResult = pocVaVolume.Result;

				var valueArea1 = valueAreaResult.Va1;
				var valueArea2 = valueAreaResult.Va2;

				Double y1;
				Double y2;

				// Without Va1 or Va2, the whole value area from Low to High is painted with the
				// low brush.
				if(valueArea1 == null && valueArea2 == null)
				{
					y1 = valueAreaResult.Low.Price;
					y2 = valueAreaResult.High.Price;

					DrawColoredStripPart(sp, x, y1, y2, Parameters.ColoredVaStripSettings.DxLowBrush, false, true);
				}
				else
				{
					// Va2 is the outer band when present. The part above it starts one tick higher
					// to avoid overlap; for example, an outer high of 100.00 with tick 0.25 starts
					// the strip at 100.25.
					var outerValueArea = valueArea2 ?? valueArea1;

					y1 = (Double)outerValueArea.High + Engine.InstrumentPrice.TickSize;
					y2 = valueAreaResult.High.Price;

					DrawColoredStripPart(sp, x, y1, y2, Parameters.ColoredVaStripSettings.DxHighBrush, false, true);

					// With both bands, the gaps between Va1 and Va2 above and below are filled,
					// each stopping one tick short of Va1.
					if(valueArea1 != null && valueArea2 != null)
					{
						y1 = (Double)valueArea1.High + Engine.InstrumentPrice.TickSize;
						y2 = (Double)valueArea2.High;

						DrawColoredStripPart(sp, x, y1, y2, Parameters.ColoredVaStripSettings.DxHighBrush, false, true);

						y1 = (Double)valueArea2.Low;
						y2 = (Double)valueArea1.Low - Engine.InstrumentPrice.TickSize;

						DrawColoredStripPart(sp, x, y1, y2, Parameters.ColoredVaStripSettings.DxLowBrush, true, false);
					}

					if(valueArea1 != null)
					{
						y1 = (Double)valueArea1.Low;
						y2 = (Double)valueArea1.High;

						DrawColoredStripPart(sp, x, y1, y2, Parameters.ColoredVaStripSettings.DxVaBrush, true, true);
					}

					y1 = valueAreaResult.Low.Price;
					y2 = (Double)outerValueArea.Low - Engine.InstrumentPrice.TickSize;

					DrawColoredStripPart(sp, x, y1, y2, Parameters.ColoredVaStripSettings.DxLowBrush, false, true);
				}

				// The POC is painted last, as a single-price part over the bands.
				DrawColoredStripPart(sp, x, valueAreaResult.Poc, valueAreaResult.Poc, Parameters.ColoredVaStripSettings.DxPocBrush, true, true);
			}

			x = sp.ColoredStrip1X;

			if(!Parameters.ColoredStripMode.IsIn(ColoredStripMode.IbAndOr, ColoredStripMode.Both))
			{
				return;
			}

			var initialBalance = session.InitialBalance;
			var openingRange = session.OpenRange;

			// The negated comparison returns for any range that is not greater than zero.
			if(!(initialBalance.Range > 0))
			{
				return;
			}

			var range = initialBalance.Range;

			// Each level is the IB range times a multiplier; for example, a range of 10 with
			// ValueIBx1 0.5 gives 5. Bands are measured up from the IB low and down from the IB
			// high. They are painted x3, x2, x1, then the IB itself and the opening range, so
			// later parts overlap earlier ones.
			var level1 = range * Parameters.ColoredIbStripSettings.ValueIBx1;
			var level2 = range * Parameters.ColoredIbStripSettings.ValueIBx2;
			var level3 = range * Parameters.ColoredIbStripSettings.ValueIBx3;

			DrawColoredStripPart(sp, x, initialBalance.Low + level2, initialBalance.Low + level3, Parameters.ColoredIbStripSettings.DxIBx3Brush, false, true);
			DrawColoredStripPart(sp, x, initialBalance.High - level3, initialBalance.High - level2, Parameters.ColoredIbStripSettings.DxIBx3Brush, true, false);

			DrawColoredStripPart(sp, x, initialBalance.Low + level1, initialBalance.Low + level2, Parameters.ColoredIbStripSettings.DxIBx2Brush, false, true);
			DrawColoredStripPart(sp, x, initialBalance.High - level2, initialBalance.High - level1, Parameters.ColoredIbStripSettings.DxIBx2Brush, true, false);

			DrawColoredStripPart(sp, x, initialBalance.Low, initialBalance.Low + level1, Parameters.ColoredIbStripSettings.DxIBx1Brush, false, true);
			DrawColoredStripPart(sp, x, initialBalance.High - level1, initialBalance.High, Parameters.ColoredIbStripSettings.DxIBx1Brush, true, false);

			DrawColoredStripPart(sp, x, initialBalance.Low, initialBalance.High, Parameters.ColoredIbStripSettings.DxIBBrush, true, true);

			DrawColoredStripPart(sp, x, openingRange.Low, openingRange.High, Parameters.ColoredIbStripSettings.DxOpenRangeBrush, true, true);
		}
	}
}
