using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

// NinjaTrader 8
using NinjaTrader.NinjaScript.Indicators;
using NinjaTrader.Gui.Chart;
// SharpDX
using SharpDX;
using SharpDX.Direct2D1;
// EVDELIX.Core
using EVDELIX.Core.Render;
using EVDELIX.Common;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using EVDELIX.Indicator.MarketProfilePlus.Core;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
	/// <summary>
	/// Renderer of Market Profile Plus
	/// </summary>
	internal partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
	{



		/// <summary>
		/// Returns corresponding brush to TPO slots
		/// </summary>
		/// <param name="tpoIndex"></param>
		/// <param name="session"></param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		SharpDX.Direct2D1.Brush GetTpoColor(int tpoIndex, Session session)
		{
			// TpoProfileMode.SameColor
			if (Parameters.TpoProfileMode == TpoProfileMode.SameColor) return Parameters.DxBrushText;
			// Invalid / Unknown TPO index
			if (tpoIndex < 0 || tpoIndex >= Engine.TpoSlots.Count) return dxBrushInverse;
			// Invalid session
			if (session == null || !session.IsValid) return dxBrushInverse;
			// TPO slot
			TpoSlot tpo = Engine.TpoSlots[tpoIndex];
			// Invalid TPO
			if (tpo == null) return dxBrushInverse;
			// TpoProfileMode.AsCandleBars
			if (Parameters.TpoProfileMode == TpoProfileMode.AsCandleBars)
			{
				// A slot whose open equals its close uses the inverse brush, the same as an
				// invalid slot.
				PriceTickPair open = tpo.Open;
				PriceTickPair close = tpo.Close;
				if (open > close) return Helper.ChartBars.Properties.ChartStyle.DownBrushDX;
				if (open < close) return Helper.ChartBars.Properties.ChartStyle.UpBrushDX;
				return dxBrushInverse;
			}
			// TpoProfileMode.DifferentColors
			if (Parameters.TpoProfileMode != TpoProfileMode.DifferentColors) return dxBrushInverse;
			if (Parameters.DxBrushTpoList.Count == 0) return dxBrushInverse;
			int colorIndex;
			if (Parameters.TpoLettersByTime && Engine.Bars.Period.IsIntraday)
			{
				colorIndex = tpo.TpoIndex;
			}
			else
			{
				// Colours restart at the first TPO of each session, so slot 0 of every session
				// gets the first brush unless colours follow the letters by time.
				colorIndex = tpo.TpoIndex - session.StartTpoSlotIndex;
			}
			// Guards against a TPO index below the session start, which would give a negative
			// modulo result.
			colorIndex = Math.Max(0, colorIndex);
			// Colours rotate through the list, e.g. with 3 brushes index 4 uses brush 1.
			return Parameters.DxBrushTpoList[colorIndex % Parameters.DxBrushTpoList.Count];
		}



		[MethodImpl(MethodImplOptions.NoInlining)]
		bool IsSessionVisible(SessionPositions sp)
		{
			// A session counts as visible when any part of it overlaps the panel from X to W.
			return (sp.EndX > Helper.ChartPanel.X && sp.StartX < Helper.ChartPanel.W);
		}

		/// <summary>
		/// Calculates all session positions
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void CalculateAllSessionPositions()
		{
			// Initialize
			Disposer.FreeCollection(sessionPositions, null);

			// Free backup
			Disposer.FreeObject(cumulativePositions, null);
			cumulativePositions = null;

			// Resetting to -1 means "none visible" when the chart or engine is not ready.
			firstVisibleSession = lastVisibleSession = -1;

			if (!IsValid) return;
			if (!Engine.IsValid || Engine.ActiveSession == null) return;

			// Right edge of the profiles
			float x = Helper.GetXPos(Engine.ActiveSession.EndTime);

			// Cumulative profile
			if (!Parameters.ShowBars && Parameters.ShowCumulativeSession)
			{
				cumulativePositions = CalculateSessionPositions(Engine.CumulativeSession, 0);
				if (cumulativePositions != null)
				{
					SessionPositions cp = cumulativePositions;
					// This gets the index one past the last real session, so it does not clash
					// with any session index.
					cp.SessionIndex = Engine.Sessions.Count;
					// The cumulative profile takes the right-most slot, and the sessions are
					// stacked to its left.
					cp.SetStartPos(x - cp.Width);
					x = cp.StartX;
				}
			}

			// Sessions, from the last one to the first one
			for (int i = Engine.Sessions.Count - 1; i >= 0; --i)
			{
				// Session
				Session s = Engine.Sessions[i];
				// Session positions
				SessionPositions sp = CalculateSessionPositions(s, 0);
				if (sp != null)
				{
					sp.SessionIndex = i;
					// In overlay mode (bars shown) each session is placed at its own end time, so x is not carried
					// from one session to the next.
					if (Parameters.ShowBars)
					{
						sp.SetStartPos(Helper.GetXPos(s.EndTime));
					}
					else
					{
						sp.SetStartPos(x - sp.Width);
						x = sp.StartX;
					}
				}
				// Null entries are inserted too, so sessionPositions stays aligned with
				// Engine.Sessions by index.
				sessionPositions.Insert(0, sp);

				// Invalid session positions
				if (sp == null) continue;

				// The last visible session
				if (sp.StartX <= Helper.ChartPanel.W && lastVisibleSession < 0) lastVisibleSession = i;
				// The first visible session
				if (sp.StartX < Helper.ChartPanel.W && sp.EndX >= Helper.ChartPanel.X) firstVisibleSession = i;
			}
		}

	}



}
