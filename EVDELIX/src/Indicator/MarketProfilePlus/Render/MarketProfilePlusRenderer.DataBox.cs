/*
 * Draws a data box in the chart's top-left corner for the session under the cursor, showing its
 * times, range, initial balance, high and low, POC and value area, volumes, the volume at the
 * hovered price and the hovered TPO slot's start. DrawDataBox picks the session and TPO slot from
 * the renderer's sessionUnderCursor and tpoSlotUnderCursor indexes and reads POC/VA statistics
 * from the session profile. It builds a label array and a value array, sizes the box from the
 * longest text of each, then draws the background, row lines, a column separator, right-aligned
 * labels and left-aligned values. Nothing is drawn when the box is turned off, no session matches,
 * or the statistics object is null.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using EVDELIX.Common;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using InstrumentPrice = EVDELIX.Common.InstrumentPrice;
using Rectangle = EVDELIX.Drawing.Rectangle;
using LineDashStyle = EVDELIX.Drawing.LineDashStyle;
using Session = EVDELIX.Indicator.MarketProfilePlus.Classes.Session;
using TpoSlot = EVDELIX.Indicator.MarketProfilePlus.Classes.TpoSlot;
using PocVaStatistics = EVDELIX.Common.Profile.Statistics.PocVa.PocVaStatistics;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        void DrawDataBox()
        {
            if (!Parameters.ShowDataBox) return;

            // Labels pair by index with the values array below, so both must keep the same count
            // and order; the box height comes from lines.Length.
            string[] lines = new string[] { "Profile Period", "From:", "To:", "Statistics:", "Duration:", "Range:", "IB Range:", "High:", "VA High:", "POC:", "VA Low:", "Low:", "Volume:", "Volume at Price:", "TPO Slot:" };

            Session session = null;
            // An index equal to Sessions.Count, one past the last regular session, selects the
            // cumulative session only when it exists and is enabled; any other out-of-range index
            // leaves session null.
            if (sessionUnderCursor >= 0 && sessionUnderCursor < Engine.Sessions.Count) session = Engine.Sessions[sessionUnderCursor];
            else if (sessionUnderCursor == Engine.Sessions.Count && null != Engine.CumulativeSession && Parameters.ShowCumulativeSession) session = Engine.CumulativeSession;
            if (null == session) return;

            // The hour offset shifts only displayed times; the Duration row subtracts the
            // unshifted times, which gives the same span.
            DateTime start = session.StartTime.AddHours(Parameters.DateTimeDisplayOffset);
            DateTime end = session.EndTime.AddHours(Parameters.DateTimeDisplayOffset);

            PocVaStatistics pvaStats = (PocVaStatistics)session.Profile.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);
            if (null == pvaStats) return;
            PocVaStatisticsResult result = pvaStats.Result;

            double price = Helper.PriceUnderCursor;
            long priceVolume = 0;
            // Stays 0 unless the profile has an entry at exactly the hovered price.
            if (session.Profile.ContainsKey(price)) priceVolume = session.Profile[price].GetVolumeValue(VolumeProfileStatisticsDataType.TotalVolume);

            TpoSlot slot = null;
            // The slot stays null when TPO mode is disabled or the index is out of range, so the
            // last row shows "Unavailable".
            if (Parameters.TpoProfileMode != TpoProfileMode.Disabled && tpoSlotUnderCursor >= 0 && tpoSlotUnderCursor < Engine.TpoSlots.Count) slot = Engine.TpoSlots[tpoSlotUnderCursor];

            InstrumentPrice instrumentPrice = Engine.InstrumentPrice;
            long pocVolume = null != result && session.Profile.ContainsKey(result.Poc) ? session.Profile[result.Poc].GetVolumeValue(VolumeProfileStatisticsDataType.TotalVolume) : 0;
            // Sums total volume over every profile row whose price lies inside Va1, both ends
            // included.
            long vaVolume = null != result && null != result.Va1 ? session.Profile.Where(r => r.Price >= result.Va1.Low && r.Price <= result.Va1.High).Sum(r => r.GetVolumeValue(VolumeProfileStatisticsDataType.TotalVolume)) : 0;
            // Rows match the labels above. Single_Prints is the total minus vaVolume plus
            // pocVolume, e.g. total 1000, VA 700, POC 150 gives 150.
            string[] values = new string[]
            {
                this.GetSessionLabel(session),
                string.Format("{0} {1}", start.ToShortDateString(), start.ToShortTimeString()),
                string.Format("{0} {1}", end.ToShortDateString(), end.ToShortTimeString()),
                null != result ? string.Format("POC_Volume={0},VA_Volume={1},Single_Prints={2},TOTAL_Volume={3}", pocVolume, vaVolume, session.TotalVolume - (vaVolume + pocVolume), session.TotalVolume) : "Unavailable",
                (session.EndTime - session.StartTime).ToString(),
                instrumentPrice.FormatPrice(session.Range.Range, true),
                instrumentPrice.FormatPrice(session.InitialBalance.Range, true),
                instrumentPrice.FormatPrice(session.Range.High, true),
                null != result && null != result.Va1 ? instrumentPrice.FormatPrice(result.Va1.High, true) : "Unavailable",
                null != result ? instrumentPrice.FormatPrice(result.Poc, true) : "Unavailable",
                null != result && null != result.Va1 ? instrumentPrice.FormatPrice(result.Va1.Low, true) : "Unavailable",
                instrumentPrice.FormatPrice(session.Range.Low, true),
                session.TotalVolume.ToString(),
                session.Profile.ContainsKey(price) ? string.Format("{0} ({1:F2}%)", priceVolume, session.TotalVolume > 0 ? (double)priceVolume / session.TotalVolume * 100.0 : 0.0) : "Unavailable",
                null != slot ? string.Format("{0} {1}", slot.StartTime.AddHours(Parameters.DateTimeDisplayOffset).ToShortDateString(), slot.StartTime.AddHours(Parameters.DateTimeDisplayOffset).ToShortTimeString()) : "Unavailable"
            };

            // The longest label by character count sets the row height and the width of the label
            // column, so every row has the same height and every label fits.
            Size2F labelSize = Helper.GetTextSize(lines.OrderByDescending(line => line.Length).First(), Parameters.DxFontDataBox);
            // Adds 2 pixels of spacing to each row.
            float lineHeight = labelSize.Height + 2f;

            // Picks the value with the most characters, measured below like the longest label.
            string headline = string.Empty;
            for (int i = 0; i < values.Length; i++)
            {
                string text = values[i];
                if (text.Length > headline.Length) headline = text;
            }
            Size2F valueSize = Helper.GetTextSize(headline, Parameters.DxFontDataBox);

            // With a label width of 80 and a value width of 200, this gives ceil(96 + 210 + 10) =
            // 316; the height covers all 15 rows.
            float maxWidth = (float)Math.Ceiling(labelSize.Width * 1.2f + valueSize.Width * 1.05f + 10f),
                height = lineHeight * lines.Length;
            // Starts below the chart's label font height plus 10 pixels so the box clears the top
            // labels.
            float left = Helper.ChartPanel.X + 5f,
                top = Helper.ChartPanel.Y + (float)Helper.ChartControl.Properties.LabelFont.Size + 10f;

            Helper.FillRectangleWithBorder(Rectangle.CreateFromPositionAndSize(left, top, maxWidth, height), Parameters.DxBrushDataBoxBack, Parameters.DxBrushDataBoxLines, null);
            // Starts at 1 because the border already draws the top edge; each line separates two
            // rows.
            for (int i = 1; i < lines.Length; i++)
            {
                float y = top + i * lineHeight;
                Helper.DrawLine(left, y, left + maxWidth, y, Parameters.DxBrushDataBoxLines, 1f, LineDashStyle.Solid);
            }

            // With a label width of 80, the separator sits at 92 + 1 = 93 pixels from the box's
            // left edge.
            float separator = left + (int)(labelSize.Width * 1.15f) + 1f;
            Helper.DrawLine(separator, top, separator, top + height, Parameters.DxBrushDataBoxLines, 1f, LineDashStyle.Solid);

            for (int i = 0; i < lines.Length; i++)
            {
                Size2F textSize = Helper.GetTextSize(lines[i], Parameters.DxFontDataBox);
                // Each label is measured so its right edge ends 3 pixels before the separator.
                Helper.DrawText(new Vector2(separator - textSize.Width - 3f, top + i * lineHeight + 1f), lines[i], Parameters.DxFontDataBox, Parameters.DxBrushDataBoxText, null);
            }

            for (int i = 0; i < values.Length; i++)
            {
                // Values start 3 pixels after the separator, with the same 1-pixel top inset as
                // the labels.
                Helper.DrawText(new Vector2(separator + 3f, top + i * lineHeight + 1f), values[i], Parameters.DxFontDataBox, Parameters.DxBrushDataBoxText, null);
            }
        }
    }
}
