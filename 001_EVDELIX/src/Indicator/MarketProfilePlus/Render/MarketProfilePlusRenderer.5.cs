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
            // Skipped entirely when the data box is turned off in the parameters.
            if (!Parameters.AllowShowDataBox) return;

            string[] lines = new string[] { "Profile Period", "From:", "To:", "Statistics:", "Duration:", "Range:", "IB Range:", "High:", "VA High:", "POC:", "VA Low:", "Low:", "Volume:", "Volume at Price:", "TPO Slot:" };

            Session session = null;
            // An index one past the last closed session means the cursor is over the developing
            // session, which is shown only when it exists and the developing profile is enabled.
            if (sessionUnderCursor >= 0 && sessionUnderCursor < Engine.Sessions.Count) session = Engine.Sessions[sessionUnderCursor];
            else if (sessionUnderCursor == Engine.Sessions.Count && null != Engine.DevelopingSession && Parameters.ShowDevelopingProfile) session = Engine.DevelopingSession;
            if (null == session) return;

            // Session times are shifted by the configured hour offset for display only; the
            // session itself is not changed.
            DateTime start = session.FirstBarTime.AddHours(Parameters.Offset);
            DateTime end = session.LastBarTime.AddHours(Parameters.Offset);

            PocVaStatistics pvaStats = (PocVaStatistics)session.Profile.GetStatistics(VolumeProfileStatisticsType.PocMeanVa);
            // Without the POC/VA statistics nothing is drawn, although individual fields still
            // fall back to "Unavailable" when the result or value area is null.
            if (null == pvaStats) return;
            PocVaStatisticsResult result = pvaStats.Result;

            double price = RendererHelper.PriceUnderCursor;
            long priceVolume = 0;
            // Prices with no entry in the profile show 0 volume and "Unavailable" in their row.
            if (session.Profile.ContainsKey(price)) priceVolume = session.Profile[price].GetStatisticsItem(VolumeProfileStatisticsDataType.TotalVolume);

            TpoSlot slot = null;
            // The hovered slot is only used while TPO mode is enabled and the index is in range.
            if (Parameters.TpoProfileMode != TpoProfileMode.Disabled && tpoSlotUnderCursor >= 0 && tpoSlotUnderCursor < Engine.TpoSlots.Count) slot = Engine.TpoSlots[tpoSlotUnderCursor];

            InstrumentPrice instrumentPrice = Engine.InstrumentPrice;
            string[] values = new string[]
            {
                this.GetSessionLabel(session),
                string.Format("{0} {1}", start.ToShortDateString(), start.ToShortTimeString()),
                string.Format("{0} {1}", end.ToShortDateString(), end.ToShortTimeString()),
                null != result ? string.Format("POC_Volume={0},VA_Volume={1},Single_Prints={2},TOTAL_Volume={3}", result.TotalVolume, result.ValueAreaVolume, result.TotalVolume - (result.ValueAreaVolume + result.PocVolume), result.PocVolume) : "Unavailable",
                session.Duration.ToString(),
                instrumentPrice.FormatPrice(session.PriceRange.Size, true),
                instrumentPrice.FormatPrice(session.InitialBalance.Size, true),
                instrumentPrice.FormatPrice(session.PriceRange.High, true),
                null != result && null != result.ValueArea ? instrumentPrice.FormatPrice(result.ValueArea.High, true) : "Unavailable",
                null != result ? instrumentPrice.FormatPrice(result.Poc, true) : "Unavailable",
                null != result && null != result.ValueArea ? instrumentPrice.FormatPrice(result.ValueArea.Low, true) : "Unavailable",
                instrumentPrice.FormatPrice(session.PriceRange.Low, true),
                session.TotalVolume.ToString(),
                session.Profile.ContainsKey(price) ? string.Format("{0} ({1:F2}%)", priceVolume, session.TotalVolume > 0 ? (double)priceVolume / session.TotalVolume * 100.0 : 0.0) : "Unavailable",
                null != slot ? string.Format("{0} {1}", slot.StartTime.AddHours(Parameters.Offset).ToShortDateString(), slot.StartTime.AddHours(Parameters.Offset).ToShortTimeString()) : "Unavailable"
            };

            // The last label sets the row height and the width of the label column, so every row
            // has the same height.
            Size2F labelSize = RendererHelper.MeasureText(lines[lines.Length - 1], Parameters.TextFormat);
            float lineHeight = labelSize.Height + 2f;

            string headline = string.Empty;
            // The longest value string by character count stands in for the widest one, so only
            // one string is measured instead of all of them.
            for (int i = 0; i < values.Length; i++)
            {
                string text = values[i];
                if (text.Length > headline.Length) headline = text;
            }
            Size2F valueSize = RendererHelper.MeasureText(headline, Parameters.TextFormat);

            // The box is the label width plus 20%, the longest value plus 5%, and 10 pixels of
            // padding, rounded up. For example, label 80 and value 200 give ceil(96 + 210 + 10) =
            // 316.
            float maxWidth = (float)Math.Ceiling(labelSize.Width * 1.2f + valueSize.Width * 1.05f + 10f),
                height = lineHeight * lines.Length;
            // The box starts below the chart's label font height so it does not overlap the
            // panel's header text.
            float left = RendererHelper.ChartPanel.X + 5f,
                top = RendererHelper.ChartPanel.Y + (float)RendererHelper.ChartControl.Properties.LabelFont.Size + 10f;

            RendererHelper.FillRectangleWithBorder(new Rectangle(left, top, maxWidth, height), Parameters.DataBoxBrush, Parameters.BorderBrush, null);
            // Row separators start at the second row because the box border already draws the top
            // edge.
            for (int i = 1; i < lines.Length; i++)
            {
                float y = top + i * lineHeight;
                RendererHelper.DrawLine(left, y, left + maxWidth, y, Parameters.BorderBrush, 1f, LineDashStyle.Solid);
            }

            // The column divider sits at 115% of the label width, inside the 120% given to labels,
            // so right-aligned labels keep a small gap before it.
            float separator = left + (int)(labelSize.Width * 1.15f) + 1f;
            RendererHelper.DrawLine(separator, top, separator, top + height, Parameters.BorderBrush, 1f, LineDashStyle.Solid);

            for (int i = 0; i < lines.Length; i++)
            {
                Size2F textSize = RendererHelper.MeasureText(lines[i], Parameters.TextFormat);
                // Labels are right-aligned against the divider with a 3 pixel gap, while values
                // start 3 pixels after it.
                RendererHelper.DrawText(new Vector2(separator - textSize.Width - 3f, top + i * lineHeight + 1f), lines[i], Parameters.TextFormat, Parameters.DataBoxTextBrush, null);
            }

            for (int i = 0; i < values.Length; i++)
            {
                RendererHelper.DrawText(new Vector2(separator + 3f, top + i * lineHeight + 1f), values[i], Parameters.TextFormat, Parameters.DataBoxTextBrush, null);
            }
        }
    }
}
