/*
 * Draws the TPO profile of one session and, separately, the cumulative session. DrawTpoProfile
 * walks every price tick inside both the session range and the visible price range, and for each
 * TPO slot listed at that tick places a block or letter in a column to the right of
 * sp.TpoProfileX. Session open and close, period opens and the live last price get their own
 * letters, brushes or marks. DrawCumulativeSession only checks its switches and hands the engine's
 * cumulative session to DrawSession.
 */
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
		/// <summary>
		/// Exits early when the mode is disabled or the profile lies wholly left or right of the
		/// chart area, then draws row by row using the renderer's tpoWidth, tpoHeight,
		/// totalTpoWidth and drawLetters.
		/// </summary>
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

			int maxTpoSlotsCountTicks = GetMaxTpoSlotsCount(session, true);

			if (sp.TpoProfileX > Helper.Area.Right)
				return;

			if (sp.TpoProfileX + sp.TpoProfileWidth < Helper.Area.Left)
				return;

			// Only ticks that are both in the session and on screen are visited; e.g. session low
			// 100 and visible minimum 105 start the loop at 105.
			int minTicks = Math.Max(session.Low.Tick, Engine.InstrumentPrice.ToTicks(Helper.Min));
			int maxTicks = Math.Min(session.High.Tick, Engine.InstrumentPrice.ToTicks(Helper.Max));

			List<int> ticks;

			for (int tick = minTicks; tick <= maxTicks; tick++)
			{
				// A tick with no slot list or an empty one draws nothing.
				if (!session.TpoSlots.ContainsKey(tick))
					continue;

				ticks = session.TpoSlots[tick];
				if (ticks.Count == 0)
					continue;

				double price = Engine.InstrumentPrice.ToPrice(tick);
				float y = Helper.GetYPosTop(price);

				// columns scrolled off the left edge of the chart are skipped
				int firstVisibleColumn = sp.TpoProfileX < Helper.Area.Left
					? (int)((Helper.Area.Left - sp.TpoProfileX) / totalTpoWidth)
					: 0;

				// Example of the skipped columns: Area.Left 100, TpoProfileX 40 and totalTpoWidth
				// 12 give (100 - 40) / 12 = 5 columns.
				for (int i = 0; i < ticks.Count; i++)
				{
					int tpo = ticks[i];

					TpoSlot slot = Engine.TpoSlots[tpo];
					if (slot == null)
						continue;

					// Unwrapped sessions place each slot by its index offset from the session's first
					// slot, so a price with no print in a period leaves a gap; other sessions
					// pack the slots at this price left to right.
					int column = session.IsUnwrapped ? tpo - session.StartTpoSlotIndex : i;
					if (column < firstVisibleColumn)
						continue;

					float x = sp.TpoProfileX + column * totalTpoWidth;
					// Once a block would start past the right edge, the remaining slots at this
					// price are not drawn.
					if (x > Helper.Area.Right)
						break;

					// With space between TPOs, one pixel is taken off the height as a gap between rows, but
					// the block is never less than one pixel high.
					Rectangle rect = Rectangle.CreateFromPositionAndSize(x, y, tpoWidth, Math.Max(1f, tpoHeight - (Parameters.ShowSpaceBetweenTpos ? 1 : 0)));

					bool isPeriodOpen = tick == slot.Open.Tick;
					bool isPeriodClose = tick == slot.Close.Tick;
					// The session open needs the first entry at this price to be the session's
					// first slot and this tick to be that slot's open.
					bool isSessionOpen = i == 0 && tpo == session.StartTpoSlotIndex && isPeriodOpen;
					bool isSessionClose = tpo == session.EndTpoSlotIndex && isPeriodClose;

					bool isBold = !session.IsDone && isSessionClose;
					bool drawPeriodOpen = Parameters.HighlightTpoOpenPrice && isPeriodOpen;
					bool drawSessionOpen = Parameters.ShowOpenLetter && isSessionOpen;
					bool highlightClose = Parameters.HighlightLastPrice && !session.IsDone && isSessionClose;
					bool drawCloseMark = Parameters.ShowCloseLetter && !session.IsUnwrapped && session.IsDone && isSessionClose;

					// A finished unwrapped session marks each period's close in place; a finished
					// wrapped one gets its close letter in the next column through drawCloseMark;
					// a live session marks its close in place unless the last-price highlight is
					// shown.
					bool drawClose;
					if (!Parameters.ShowCloseLetter)
						drawClose = false;
					else if (session.IsDone)
						drawClose = session.IsUnwrapped && isPeriodClose;
					else
						drawClose = !highlightClose && (isSessionClose || (session.IsUnwrapped && isPeriodClose));

					string text;

					// The open letter wins over the close letter, which wins over the slot's own
					// letter and color.
					if (drawSessionOpen)
					{
						brush = Parameters.DxBrushOpen;
						text = Parameters.OpenLetter.ToString();
					}
					else if (drawClose)
					{
						brush = Parameters.DxBrushClose;
						text = Parameters.CloseLetter.ToString();
					}
					else
					{
						brush = GetTpoColor(tpo, session);
						text = GetTpoLetter(tpo, session);
					}

					if (drawLetters)
					{
						if (highlightClose)
							Helper.FillRectangleWithBorder(rect.Offset(1f, 1f).Resize(-1f, -1f), Parameters.DxBrushLastPriceHighlight, dxBrushBlack, null);

						Helper.DrawText(rect.Offset(0f, -1f), text, isBold ? fontTpoBold : fontTpo, brush, null);

						if (drawPeriodOpen)
						{
							// The open-mark geometry is drawn relative to the block's top-left
							// corner, so the transform is shifted there and then restored, or
							// later drawing would be offset.
							SharpDX.Matrix3x2 transform = Helper.RenderTarget.Transform;
							Helper.RenderTarget.Transform = SharpDX.Matrix3x2.Translation(rect.ToTopLeftVector());
							Helper.DrawGeometry(openMarkGeometry, brush, null, true, 1f, LineDashStyle.Solid);
							Helper.RenderTarget.Transform = transform;
							Helper.DrawRectangle(rect, brush, false, 1f, LineDashStyle.Solid);
						}
					}
					else
					{
						brush = highlightClose ? Parameters.DxBrushLastPriceHighlight : brush;
						Helper.FillRectangle(rect, brush, null);

						// In block mode the period open is an X of two diagonals, drawn only when
						// blocks are taller than 3 pixels; a brush of the same color is created
						// and disposed for it.
						if (drawPeriodOpen && tpoHeight > 3f)
						{
							Brush open = new SolidColorBrush(Helper.RenderTarget, ((SolidColorBrush)brush).Color);

							try
							{
								Helper.DrawLine(rect.Left, rect.Top, rect.Right, rect.Bottom, open, 1f, LineDashStyle.Solid);
								Helper.DrawLine(rect.Left, rect.Bottom, rect.Right, rect.Top, open, 1f, LineDashStyle.Solid);
							}
							finally
							{
								if (open != null)
									open.Dispose();
							}
						}
					}

					// The close mark goes one column to the right, and the break stops drawing
					// further slots at this price.
					if (drawCloseMark)
					{
						rect = rect.Offset(totalTpoWidth, 0f);
						brush = Parameters.DxBrushClose;

						if (drawLetters)
							Helper.DrawText(rect, Parameters.CloseLetter.ToString(), fontTpo, brush, null);
						else
							Helper.FillRectangle(rect, brush, null);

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

			if (!Parameters.ShowCumulativeSession)
				return;

			// In overlay mode (bars shown) the combined profile is not drawn here.
			if (Parameters.ShowBars)
				return;

			DrawSession(Engine.CumulativeSession, cumulativePositions);
		}
	}
}
