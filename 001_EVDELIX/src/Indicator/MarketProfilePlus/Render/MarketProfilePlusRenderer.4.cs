using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using SharpDX.Direct2D1;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using EVDELIX.Indicator.MarketProfilePlus.Core;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
	internal partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Throwing out just requires more cycles.")]
		private void DrawTpoProfile(Session session, SessionPositions sp)
		{
			Brush brush = null;

			if (session == null)
				return;

			if (sp == null)
				return;

			if (Parameters.TpoProfileMode == TpoProfileMode.Disabled)
				return;

			// Sessions lying wholly outside the chart horizontally draw nothing.
			int maxTpoSlotsCountTicks = GetMaxTpoSlotsCount(session, true);

			if (sp.sessionStartX > RendererHelper.ChartBounds.Right)
				return;

			if (sp.sessionStartX + sp.sessionWidth < RendererHelper.ChartBounds.Left)
				return;

			// Only price levels inside both the session range and the visible price range are
			// walked.
			int minTicks = Math.Max(RendererHelper.ToTicks(session.MinPrice), Engine.Instrument.PriceToTicks(RendererHelper.MinPrice));
			int maxTicks = Math.Min(RendererHelper.ToTicks(session.MaxPrice), Engine.Instrument.PriceToTicks(RendererHelper.MaxPrice));

			List<int> ticks;

			for (int tick = minTicks; tick <= maxTicks; tick++)
			{
				if (!session.TpoSlots.ContainsKey(tick))
					continue;

				ticks = session.TpoSlots[tick];
				if (ticks.Count == 0)
					continue;

				double price = Engine.Instrument.TicksToPrice(tick);
				float y = RendererHelper.GetPixelsFromPrice(price);

				// columns scrolled off the left edge of the chart are skipped
				int firstVisibleColumn = sp.sessionStartX < RendererHelper.ChartBounds.Left
					? (int)((RendererHelper.ChartBounds.Left - sp.sessionStartX) / totalTpoWidth)
					: 0;

				for (int i = 0; i < ticks.Count; i++)
				{
					int tpo = ticks[i];

					TpoSlot slot = Engine.TpoSlots[tpo];
					if (slot == null)
						continue;

					// Split sessions place each slot by its index offset from the session's first
					// slot, so a price with no print in a period leaves a gap; unsplit sessions
					// pack the slots at this price left to right.
					int column = session.IsSplit ? tpo - session.FirstTpoIndex : i;
					if (column < firstVisibleColumn)
						continue;

					float x = sp.sessionStartX + column * totalTpoWidth;
					if (x > RendererHelper.ChartBounds.Right)
						break;

					// With a border, one pixel is taken off the height as a gap between rows, but
					// the block is never less than one pixel high.
					Rectangle rect = new Rectangle(x, y, tpoWidth, Math.Max(1f, tpoHeight - (Parameters.ShowBorder ? 1 : 0)));

					bool isPeriodOpen = tick == RendererHelper.ToTicks(slot.Open);
					bool isPeriodClose = tick == RendererHelper.ToTicks(slot.Close);
					// The session open needs i == 0 as well, so it can only mark the first slot
					// drawn at that price, and only when that slot's open falls on this tick.
					bool isSessionOpen = i == 0 && tpo == session.FirstTpoIndex && isPeriodOpen;
					bool isSessionClose = tpo == session.LastTpoIndex && isPeriodClose;

					bool isBold = !session.IsFinished && isSessionClose;
					bool drawPeriodOpen = Parameters.ShowPeriodOpens && isPeriodOpen;
					bool drawSessionOpen = Parameters.ShowSessionOpen && isSessionOpen;
					bool highlightClose = Parameters.HighlightClose && !session.IsFinished && isSessionClose;
					bool drawCloseMark = Parameters.ShowClose && !session.IsSplit && session.IsFinished && isSessionClose;

					bool drawClose;
					if (!Parameters.ShowClose)
						drawClose = false;
					else if (session.IsFinished)
						drawClose = session.IsSplit && isPeriodClose;
					else
						drawClose = !highlightClose && (isSessionClose || (session.IsSplit && isPeriodClose));

					string text;

					if (drawSessionOpen)
					{
						brush = Parameters.OpenBrush;
						text = Parameters.OpenChar.ToString();
					}
					else if (drawClose)
					{
						brush = Parameters.CloseBrush;
						text = Parameters.CloseChar.ToString();
					}
					else
					{
						brush = GetTpoColor(tpo, session);
						text = GetTpoLetter(tpo, session);
					}

					if (drawLetters)
					{
						if (highlightClose)
							RendererHelper.FillRectangleWithBorder(rect.Offset(1f, 1f).Deflate(1f, 1f), Parameters.CloseHighlightBrush, dxBrushBlack, null);

						RendererHelper.DrawText(rect.Offset(0f, -1f), text, isBold ? fontTpoBold : fontTpo, brush, null);

						if (drawPeriodOpen)
						{
							// The open-mark geometry is drawn relative to the slot's top-left
							// corner; the earlier transform is put back so later drawing is not
							// shifted.
							SharpDX.Matrix3x2 transform = RendererHelper.Target.Transform;
							RendererHelper.Target.Transform = SharpDX.Matrix3x2.Translation(rect.TopLeft);
							RendererHelper.DrawGeometry(openMarkGeometry, brush, null, true, 1f, LineDashStyle.Solid);
							RendererHelper.Target.Transform = transform;
							RendererHelper.DrawRectangle(rect, brush, false, 1f, LineDashStyle.Solid);
						}
					}
					else
					{
						brush = highlightClose ? Parameters.CloseHighlightBrush : brush;
						RendererHelper.FillRectangle(rect, brush, null);

						// Below four pixels high the cross would cover the block, so period opens
						// are marked only on taller blocks.
						if (drawPeriodOpen && tpoHeight > 3f)
						{
							// The cross uses a clone of the block brush, which is disposed even if
							// drawing throws.
							Brush open = brush.Clone(RendererHelper.Target);

							try
							{
								RendererHelper.DrawLine(rect.Left, rect.Top, rect.Right, rect.Bottom, open, 1f, LineDashStyle.Solid);
								RendererHelper.DrawLine(rect.Left, rect.Bottom, rect.Right, rect.Top, open, 1f, LineDashStyle.Solid);
							}
							finally
							{
								if (open != null)
									open.Dispose();
							}
						}
					}

					if (drawCloseMark)
					{
						rect = rect.Offset(totalTpoWidth, 0f);
						brush = Parameters.CloseBrush;

						if (drawLetters)
							RendererHelper.DrawText(rect, Parameters.CloseChar.ToString(), fontTpo, brush, null);
						else
							RendererHelper.FillRectangle(rect, brush, null);

						// The close mark sits one column past this slot, so nothing further is
						// drawn on this row after it.
						break;
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Throwing out just requires more cycles.")]
		private void DrawCumulativeSession()
		{
			if (Engine.CumulativeSession == null)
				return;

			if (cumulativePositions == null)
				return;

			if (!Parameters.IsCurrentSession)
				return;

			// With session breaks on, the combined profile is not drawn here.
			if (Parameters.CumulativeSessionsUseSessionBreaks)
				return;

			DrawSession(Engine.CumulativeSession, (SessionPositions)cumulativePositions);
		}
	}
}
