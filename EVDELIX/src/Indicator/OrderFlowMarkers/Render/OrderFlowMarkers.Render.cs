/*
 * Draws each visible bar's bid and ask trades as filled circles whose radius and opacity grow with
 * the trade volume, and can label them with the volume and a guide line toward the bar. While
 * drawing, it stores one hit-test rectangle per circle. A 250 ms timer counts ticks since the last
 * mouse move. Once the mouse has rested and left Ctrl is held, a background hit test collects the
 * labels of the circles under the pointer and forces a redraw. The next draw then shows them as a
 * caption beside the pointer.
 */
using System;
using SharpDX;
using SharpDX.Direct2D1;
using EVDELIX.Indicator.OrderFlowMarkers.Classes;
using EVDELIX.Indicator.OrderFlowMarkers.Core;
using EVDELIX.Core.Render;
using EVDELIX.Common.Data;
using EVDELIX.Common;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using Rectangle = EVDELIX.Drawing.Rectangle;
using Point = System.Windows.Point;
using SharpDX.DirectWrite;
using System.Timers;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;



namespace EVDELIX.Indicator.OrderFlowMarkers.Render
{
	class OrderFlowMarkersRenderer : RendererBase<OrderFlowMarkersEngine, OrderFlowMarkersRendererParameters>
	{
		#region Field / Constructor

		/// <summary>
		/// Rebuilt on every draw under hitTestLock and read by the background hit test; each
		/// rectangle carries "volume trades" text in CustomData.
		/// </summary>
		private List<Rectangle> markerAreas = new List<Rectangle>();
		/// <summary>
		/// Started on the first draw rather than in the constructor.
		/// </summary>
		private System.Timers.Timer hitTestTimer;
		/// <summary>
		/// Reset to 0 by a mouse move and raised by each tick up to 2, then to 3 once the hit test
		/// has fired, where it stays until the next move.
		/// </summary>
		private int timerTickCounter = 0;
		/// <summary>
		/// The three lock objects are static, so they are shared by every renderer instance.
		/// </summary>
		private static readonly object timerLock = new object();
		private static readonly object hitTestLock = new object();
		private static readonly object kbdLock = new object();
		private bool timerStarted = false;
		private string marketCaption = null;
		private bool ctrlPressed = false;

		public OrderFlowMarkersRenderer(OrderFlowMarkersEngine engine, OrderFlowMarkersRendererParameters parameters) : base(engine, parameters)
		{
			hitTestTimer = new System.Timers.Timer(250);
			hitTestTimer.Elapsed += HitTestTimer_Elapsed;
		}

		#endregion


		private void HitTestTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (IsRunning == false)
				return;

			lock (timerLock)
			{
				// Counting from 0 after a move, the third tick sees 2, so the hit test fires once,
				// about 500 to 750 ms after the mouse stops.
				if (timerTickCounter == 2)
				{
					lock (kbdLock)
					{
						if (ctrlPressed == true)
						{
							Task.Factory.StartNew(() =>	DoMarkersHitTest(Helper.MousePosition));
						}
					}

					// Moving past 2 keeps later ticks from repeating the test while the mouse
					// stays still.
					timerTickCounter++;
				}

				else
				{					
					if (timerTickCounter < 2)
						timerTickCounter++;
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool task, taking the list count and the scan under the same lock the
		/// draw uses to rebuild the list.
		/// </summary>
		private void DoMarkersHitTest(Point mouse)
		{
			int areaCount = 0;

			lock (hitTestLock)
			{
				areaCount = markerAreas.Count;
			}

			if (areaCount == 0)
				return;

			// Overlapping circles all contribute, so the caption joins every matching label, each
			// followed by a space.
			marketCaption = string.Empty;

			lock (hitTestLock)
			{
				foreach (Rectangle area in markerAreas)
				{
					if (area.Contains(mouse))
					{
						if (area.CustomData != null)
							marketCaption += (string)area.CustomData + " ";
					}
				}
			}

			// Redraws only when at least one circle was hit, since the caption is painted by
			// DrawMarkers.
			if (marketCaption != string.Empty)
				Helper.ForcedRefresh();
		}


		protected override void onDrawEngine()
		{
			base.onDrawEngine();

			if(timerStarted == false)
			{
				timerStarted = true;
				
				hitTestTimer.Start();				
			}
			
			DrawMarkers();
			
			
		}

		/// <summary>
		/// Any movement restarts the rest count and hides the caption until the mouse rests again.
		/// </summary>
		protected override void onMouseMove(System.Windows.Input.MouseEventArgs args)
		{
			lock (timerLock)
			{
				timerTickCounter = 0;				
				marketCaption = string.Empty;
			}
		}

		/// <summary>
		/// The flag is cleared on every key press and set again only while left Ctrl is down.
		/// </summary>
		protected override void onKeyDown(System.Windows.Input.KeyEventArgs args)
		{
			lock (kbdLock)
			{
				ctrlPressed = false;

				if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
				{
					ctrlPressed = true;					

					// A counter above 2 means the rest delay has already passed, so the test runs
					// at once instead of waiting for a tick that will not fire it.
					if (timerTickCounter > 2)
					{
						Task.Factory.StartNew(() => DoMarkersHitTest(Helper.MousePosition));
					}
				}
			}
		}
		protected override void onKeyUp(System.Windows.Input.KeyEventArgs args)
		{					
			lock (kbdLock)
			{
				if (ctrlPressed == true)
				{
					// The redraw erases the caption once left Ctrl is released.
					if(Keyboard.IsKeyUp(System.Windows.Input.Key.LeftCtrl))
					{
						ctrlPressed = false;
						marketCaption = string.Empty;

						Helper.ForcedRefresh();
					}
				}
			}
		}	

		/// <summary>
		/// Pixel height of one tick at this price, clamped to 10..40; for example, 6 px gives 10
		/// and 55 px gives 40.
		/// </summary>
		private float GetRowHeight(double price)
		{			
			return (float) Math.Max(10, Math.Min(Helper.GetYPos(price) - Helper.GetYPos(price + Engine.InstrumentPrice.TickSize), 40));
		}

		private void DrawMarkers()
		{
			int y;
			Ellipse ellipse;
			float radius, opacity;
			TextFormat txtFmtTradeVolume = Parameters.DxFontTradeVolume as TextFormat;
			MarkersSessionValues generalValues = null;

			float dynamicRadius = 1f, dynamicMinTrade = 1f;
			float overlayRadiusDelta = txtFmtTradeVolume.FontSize / 2;
			float tradeVolumneBackgroundHeight = txtFmtTradeVolume.FontSize;

			Size2F textSizeTradeVolumePeer = new Size2F(200, tradeVolumneBackgroundHeight);
			txtFmtTradeVolume.TextAlignment = TextAlignment.Center;

			// With fixed bounds, MinimalTrade maps to MinimalMarkSize and opacity 0.2, and
			// MaximalTrade maps to MaximalMarkSize and 0.9. For sizes 4..20 and trades 10..90, the
			// factors are 0.2 and 0.00875, so volume 50 gives radius 12 and opacity 0.55. In other
			// modes the factors start at 1.
			if (Engine.Parameters.MaximalTradeMode == FilterTradeMode.CustomValue)
			{				
				dynamicRadius = (Parameters.MaximalMarkSize - Parameters.MinimalMarkSize) / (float)(Engine.Parameters.MaximalTrade - Engine.Parameters.MinimalTrade);
				dynamicMinTrade = 0.7f / (Engine.Parameters.MaximalTrade - Engine.Parameters.MinimalTrade);				
			}

			lock (hitTestLock)
			{
				markerAreas.Clear();

				// Starts one bar before the first visible bar, clamped at 0.
				for (int barIndex = Math.Max(0, Helper.FirstVisibleBar - 1); barIndex <= Helper.LastVisibleBar; barIndex++)
				{
					TradesBar tradesBar;
					Engine.TradesBars.TryGetValue(barIndex, out tradesBar);

					if (tradesBar != null)
					{						
						// Only the time of day is compared, so the range applies to every day.
						if (Parameters.UseTimeRange == false || tradesBar.Time.ToTime() >= Parameters.StartTime.ToTime() && tradesBar.Time.ToTime() <= Parameters.EndTime.ToTime())
						{
							// The factors are recomputed only when a bar belongs to a different
							// session object than the previous one. A zero span gives every circle
							// the minimal size and opacity 0.2.
							if (Engine.Parameters.MaximalTradeMode == FilterTradeMode.SessionBiggestTrade && generalValues != tradesBar.SessionValues)
							{
								generalValues = (MarkersSessionValues) tradesBar.SessionValues;
								var sessionSpan = tradesBar.SessionValues.MaxTradeVolume - Engine.Parameters.MinimalTrade;
								dynamicRadius = sessionSpan != 0 ? (Parameters.MaximalMarkSize - Parameters.MinimalMarkSize) / (float)sessionSpan : 0f;
								dynamicMinTrade = sessionSpan != 0 ? 0.7f / sessionSpan : 0f;
							}							

							int x = Helper.GetXPos(barIndex);

							foreach(RowTrades row in tradesBar.RenderingOrderTrades)
							{
								// Rows with volume above MaximalTrade are skipped, as are all
								// positive rows when the bounds are empty or inverted.
								y = Helper.GetYPosMiddle(row.Price);

								// Trade not in range
								if (row.MaxTradeVolume > 0 && Engine.Parameters.MaximalTradeMode == FilterTradeMode.CustomValue && (row.MaxTradeVolume > Engine.Parameters.MaximalTrade || Engine.Parameters.MinimalTrade >= Engine.Parameters.MaximalTrade))
									continue;

								radius = (row.MaxTradeVolume - Engine.Parameters.MinimalTrade) * dynamicRadius + Parameters.MinimalMarkSize;

								opacity = (row.MaxTradeVolume - Engine.Parameters.MinimalTrade) * dynamicMinTrade + 0.2f;

                                if (row.Type == BidAsk.Ask)
                                {
									// Ask circles sit MarkDistance to the right of the bar and bid
									// circles the same distance to the left.
									ellipse = new Ellipse(new SharpDX.Vector2(x + Parameters.MarkDistance, y), radius, radius);

									(Parameters.DxBrushAskTrades as SharpDX.Direct2D1.Brush).Opacity = opacity;
									Helper.FillEllipse(ellipse, Parameters.DxBrushAskTrades as SharpDX.Direct2D1.Brush);

									if (Parameters.ShowTrades == true)
									{	
										// The 200-wide centered text box starts 100 px left of the
										// circle centre, so the volume text is centered on the
										// circle, and it is raised by half the font size.
										Helper.DrawText(new Vector2((float)(x - 100 + Parameters.MarkDistance), y - overlayRadiusDelta), row.MaxTradeVolume.ToString(), txtFmtTradeVolume, textSizeTradeVolumePeer,  Parameters.DxBrushTradesText as SharpDX.Direct2D1.Brush);
									}

									if (Parameters.ShowGuideLine == true)
									{
										// Guideline
										Helper.DrawLine(new Vector2(x + Parameters.MarkDistance - radius, y), new Vector2(x, y), Parameters.DxBrushAskTrades as SharpDX.Direct2D1.Brush, 1, Drawing.LineDashStyle.Solid);
									}

                                    // Save for hittest										
                                    Rectangle rect = new Rectangle(x + Parameters.MarkDistance - radius, x + Parameters.MarkDistance + radius, y - radius, y + radius);
                                    // This text becomes part of the hover caption.
                                    rect.CustomData = row.MaxTradeVolume + " " + row.TradesString;
                                    markerAreas.Add(rect);
                                }

                                if (row.Type == BidAsk.Bid)
                                {
									ellipse = new Ellipse(new SharpDX.Vector2(x - Parameters.MarkDistance, y), radius, radius);

									(Parameters.DxBrushBidTrades as SharpDX.Direct2D1.Brush).Opacity = opacity;
									Helper.FillEllipse(ellipse, Parameters.DxBrushBidTrades as SharpDX.Direct2D1.Brush);

									if (Parameters.ShowTrades == true)
									{
										Helper.DrawText(new Vector2((float)(x - 100 - Parameters.MarkDistance), y - overlayRadiusDelta), row.MaxTradeVolume.ToString(), txtFmtTradeVolume, textSizeTradeVolumePeer, Parameters.DxBrushTradesText as SharpDX.Direct2D1.Brush);
									}

									if (Parameters.ShowGuideLine == true)
									{
										// Guideline
										Helper.DrawLine(new Vector2(x - Parameters.MarkDistance + radius, y), new Vector2(x, y), Parameters.DxBrushBidTrades as SharpDX.Direct2D1.Brush, 1, Drawing.LineDashStyle.Solid);
									}

                                    // Save for hittest										
                                    Rectangle rect = new Rectangle(x - Parameters.MarkDistance - radius, x - Parameters.MarkDistance + radius, y - radius, y + radius);
                                    rect.CustomData = row.MaxTradeVolume + " " + row.TradesString;
                                    markerAreas.Add(rect);
                                }
                            }
						}
					}
				}

				// Placed 10 px right of and below the pointer on a background padded 5 px at the
				// sides and 3 px on top.
				lock (timerLock)
				{
					if (!string.IsNullOrEmpty(marketCaption))
					{
						int x;

						Size2F textSizeCaption = Helper.GetTextSize(marketCaption, Parameters.DxFontMarkerCaption as TextFormat);

						Point p = Helper.MousePosition;
						y = (int)p.Y + 10;
						x = (int)p.X + 10;

						Helper.FillRectangle(new Rectangle(x - 5, x + textSizeCaption.Width + 5, y - 3, y + textSizeCaption.Height - (Parameters.DxFontMarkerCaption as TextFormat).FontSize), Parameters.DxBrushMarkerCaptionBackground as SharpDX.Direct2D1.Brush, null);
						Helper.DrawText(new Vector2(x, y), marketCaption, Parameters.DxFontMarkerCaption as TextFormat, textSizeCaption, Parameters.DxBrushMarkerCaptionText as SharpDX.Direct2D1.Brush);
					}
				}
			}
		}

		protected override void onPropertyChangedHandler(string propertyName)
		{
			// Property names are matched as regular expressions containing each parameter name, so
			// nested or prefixed names also trigger a recalculation of the session values.
			if (IsProperty(propertyName, ".*?" + nameof(Parameters.UseTimeRange) + ".*?", TextComparator.RegExp) ||
				IsProperty(propertyName, ".*?" + nameof(Engine.Parameters.MaximalTradeMode) + ".*?", TextComparator.RegExp) ||
				IsProperty(propertyName, ".*?" + nameof(Engine.Parameters.MinimalTrade) + ".*?", TextComparator.RegExp) ||
				IsProperty(propertyName, ".*?" + nameof(Engine.Parameters.MaximalTrade) + ".*?", TextComparator.RegExp))
			{
				Engine.RecalculateSessionValues();
			}

			else if (IsProperty(propertyName, ".*?SESSION_RESET.*?", TextComparator.RegExp))
			{
				// Only the session reset is passed on to the base handler; other property changes
				// are not.
				base.onPropertyChangedHandler(propertyName);			
			}
		}
	}
}
