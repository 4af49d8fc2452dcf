/*
 * Maps the mouse position on the chart to a session and a TPO slot, builds the date and time label
 * text for a session, and keeps the hover state current. On each mouse move the session and slot
 * under the pointer are stored in sessionUnderCursor and tpoSlotUnderCursor and a refresh is
 * requested. GetSessionAndTpoSlotOnPosition reads sessionUnderCursor back when x lies past the
 * last session, so a stored value can carry over between moves. Session labels depend on the
 * session type, custom times, whether the session is partial, and whether it is the cumulative
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using SharpDX;
using SharpDX.Direct2D1;
using Rectangle = EVDELIX.Drawing.Rectangle;
using System.Windows.Input;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
    {
        /// <summary>
        /// Returns a two-element array holding the session index and the TPO slot; either is -1
        /// when nothing matches. x is checked against the horizontal spans in the stored session
        /// positions, and price against the session's high and low.
        /// </summary>
        private int[] GetSessionAndTpoSlotOnPosition(double x, double price)
        {
            int[] result;
            Session session;
            List<Int32> tpoSlotsIndex;
            SessionPositions positions;
            SessionPositions lastSessionPositions;
            int priceIndex;
            int tpoSlot;
            int tpoSlotIndex;

            result = new[] {-1, -1};

            if (!IsValid || !Engine.IsValid || Engine.Sessions.Count == 0 || Engine.TpoSlots.Count == 0)
                return result;

            positions = null;

            //Se estiver na área do perfil acumulado
            if (Parameters.ShowCumulativeSession && cumulativePositions != null &&
                x >= cumulativePositions.StartX &&
                x < cumulativePositions.EndX)
            {
                // The cumulative profile gets the index one past the last real session, so it
                // never clashes with a real session index.
                result[0] = Engine.Sessions.Count;
                positions = cumulativePositions;
            }
            else
            {
                // Position entries are looked up by index alongside the engine's sessions, so a
                // count mismatch means they are out of step and the lookup stops.
                if (sessionPositions.Count != Engine.Sessions.Count)
                    return result;

                lastSessionPositions = sessionPositions[sessionPositions.Count - 1];
                if (lastSessionPositions == null)
                    return result;

                if (x > lastSessionPositions.EndX)
                {
                    // Past the right edge the previous session is kept, but positions stays null,
                    // so the check below returns before any slot lookup and the slot stays -1.
                    result[0] = sessionUnderCursor;
                }
                else
                {
                    //Aqui verifica em qual sessão está o cursor
                    for (int i = 0; i < sessionPositions.Count; i++)
                    {
                        if (sessionPositions[i] == null)
                            continue;

                        if (x >= sessionPositions[i].StartX && x < sessionPositions[i].EndX)
                        {
                            result[0] = sessionPositions[i].SessionIndex;
                            positions = sessionPositions[i];
                            break;
                        }
                    }
                }
            }

            if (result[0] < 0 || Parameters.TpoProfileMode == TpoProfileMode.Disabled)
                return result;

            session = GetSessionOfIndex(result[0]);
            if (session == null || positions == null)
                return result;

            if (price < session.Low.Price || price > session.High.Price)
                return result;

            if (x < positions.TpoProfileX || x > positions.TpoProfileX + positions.TpoProfileWidth)
                return result;

            // session.TpoSlots is keyed by tick index, and each entry lists the slot indexes
            // present at that price row.
            priceIndex = Engine.InstrumentPrice.ToTicks(price);
            if (!session.TpoSlots.ContainsKey(priceIndex))
                return result;

            tpoSlotsIndex = session.TpoSlots[priceIndex];
            if (tpoSlotsIndex == null)
                return result;

            if (session.IsUnwrapped)
            {
                // In unwrapped mode each column is an absolute slot counted from the session
                // start: with totalTpoWidth 10, x 35 pixels right of TpoProfileX and
                // StartTpoSlotIndex 4, the slot is 4 + 3 = 7, kept only if that price row contains
                // slot 7.
                tpoSlot = session.StartTpoSlotIndex + (int) ((x - positions.TpoProfileX)/totalTpoWidth);
                if (tpoSlot < session.StartTpoSlotIndex || tpoSlot > session.EndTpoSlotIndex)
                    return result;

                result[1] = tpoSlotsIndex.Contains(tpoSlot) ? tpoSlot : -1;
                return result;
            }

            // Otherwise the row's slots are packed from the left, so the column picks the nth list
            // entry: with x 25 pixels in and width 10, column 2 gives the third entry, or -1 if
            // the row has fewer than three.
            tpoSlotIndex = (int) Math.Floor((x - positions.TpoProfileX)/totalTpoWidth);
            result[1] = tpoSlotIndex >= 0 && tpoSlotIndex < tpoSlotsIndex.Count ? tpoSlotsIndex[tpoSlotIndex] : -1;
            return result;
        }

        public string GetSessionLabel(Session session)
        {
            bool isSelectedSession;
            DateTime date;
            DateTime dateFinish;
            bool isPartialSession;
            SessionType sessionType;
            bool useDaylightSavingSessions;
            bool isIntraday;
            int j;

            if (session == null || !session.IsValid)
                return "";

            // The cumulative session is treated as the selected one and gets a span or summary
            // label instead of a single start time.
            isSelectedSession = session == Engine.CumulativeSession;

            // The display offset is in hours and shifts both ends of the session before
            // formatting.
            date = session.StartTime.AddHours((double) Parameters.DateTimeDisplayOffset);
            dateFinish = session.EndTime.AddHours((double) Parameters.DateTimeDisplayOffset);

            // A session counts as partial unless its start matches a start of the session
            // manager's sessions.
            isPartialSession = true;
            for (j = 0; j < Engine.SessionManager.Sessions.Length; j++)
            {
                if (session.StartTime == Engine.SessionManager.Sessions[j].Start)
                {
                    isPartialSession = false;
                    break;
                }
            }

            sessionType = Engine.Parameters.Session.Type;
            useDaylightSavingSessions = Engine.Parameters.Session.UseNTTradingHours;
            isIntraday = Engine.Bars.Period.IsIntraday;

            // Custom session times take precedence over every session type below.
            if (Engine.Parameters.Session.UseCustomTimes)
            {
                if (isSelectedSession)
                    return date.Date.ToShortDateString();

                if (isPartialSession)
                    return date.ToShortTimeString();

                return date.ToShortDateString() + " - " + date.ToShortTimeString();
            }

            if (sessionType == SessionType.Day)
            {
                if (isSelectedSession)
                    return date.Date.ToShortDateString() + " - " + dateFinish.Date.ToShortDateString();

                if (isIntraday && (isPartialSession || useDaylightSavingSessions))
                    return date.ToShortDateString() + " - " + date.ToShortTimeString();

                return date.ToShortDateString();
            }

            if (sessionType == SessionType.Week)
            {
                // For weeks the cumulative label is the month number followed by the year.
                if (isSelectedSession)
                    return date.Month.ToString() + " - " + date.Year.ToString();

                if (isIntraday && (isPartialSession || useDaylightSavingSessions))
                    return date.ToShortDateString() + " - " + date.ToShortTimeString();

                return date.ToShortDateString();
            }

            if (sessionType == SessionType.Month)
            {
                if (isSelectedSession)
                    return date.ToString("ddd - dd MMM");

                // Full month sessions share the selected format, while partial ones add the
                // two-digit year.
                if (!isPartialSession)
                    return date.ToString("ddd - dd MMM");

                return date.ToString("ddd - dd MMM yy");
            }

            if (sessionType == SessionType.Year)
            {
                if (isPartialSession)
                    return date.ToString("ddd - dd MMM yy");

                return date.ToString("ddd - dd MMM");
            }

            // Any other session type gets no label.
            return string.Empty;
        }

        protected override void onMouseMove(MouseEventArgs args)
        {
            int[] sessionAndTpoSlot;

            sessionAndTpoSlot = GetSessionAndTpoSlotFromPoint(Helper.MousePosition);

            // The stored values feed the next redraw and the fallback used when the pointer is
            // right of all sessions.
            sessionUnderCursor = sessionAndTpoSlot[0];
            tpoSlotUnderCursor = sessionAndTpoSlot[1];

            CallRefresh();
        }

        protected override void onDrawChartDebug()
        {
            // Debug drawing is delegated to DrawDebugInfo.
            DrawDebugInfo();
        }
    }
}
