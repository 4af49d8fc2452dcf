/*
 * Keeps the horizontal pixel positions for a profile chart's sessions and for the price lines that
 * run across later sessions. SessionPositions stores one session's x coordinates for its body,
 * colored strips, TPO and volume profiles and its Poc and value-area markers, and SetStartPos
 * moves them all together when the session's start moves. VirginLine holds a price, its kind, its
 * line settings and a start and end x. It stays active and open until Reach finds a later session
 * whose range holds the price, which fixes its end.
 */
using EVDELIX.Core.Render;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.MarketProfilePlus.Classes;
using EVDELIX.Indicator.MarketProfilePlus.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EVDELIX.Indicator.MarketProfilePlus.Render
{
    internal partial class MarketProfilePlusRenderer : RendererBase<MarketProfilePlusEngine, MarketProfilePlusRendererParameters>
    {
        /// <summary>
        /// Keeps the x coordinates of one drawn session against a single base, startPos, so one
        /// call can slide the whole session along the axis.
        /// </summary>
        private class SessionPositions : EVDELIX.Common.BasicObjectBase
        {
            /// <summary>
            /// Base that SetStartPos measures its shift from; the stored coordinates are taken to
            /// be laid out against this value.
            /// </summary>
            private float startPos;
            private int sessionIndex;

            public void SetStartPos(float start)                                
            {
                // The shift is the distance from the old base. With startPos 100, StartX 100 and
                // TpoProfileX 120, SetStartPos(40) gives an offset of -60, so StartX becomes 40
                // and TpoProfileX becomes 60.
                var offset = start - this.startPos;

                // Only positions move and the three widths stay as they are. Width keeps its value
                // because StartX and EndX move by the same amount.
                this.StartX                 += offset;
                this.EndX                   += offset;
                this.ColoredStrip1X         += offset;
                this.ColoredStrip2X         += offset;
                this.TpoProfileX            += offset;
                this.VolumeProfileX         += offset;
                this.Poc                    += offset;
                this.Va                     += offset;
                this.VaMean                 += offset;
                this.LinePoc                += offset;
                this.LineVaLow              += offset;
                this.LineVaHigh             += offset;
                this.LineVaMean             += offset;

                // The new base is stored last, after the shift. A second SetStartPos(40) then
                // gives an offset of zero and changes nothing.
                this.startPos = start;
            }

            /// <summary>
            /// Unlike SetStartPos, this setter changes the base without moving any coordinate. A
            /// later SetStartPos measures its offset from the new value.
            /// </summary>
            public float Start { get => startPos; set => startPos = value; }

            public int SessionIndex
            {
                get
                {
                    return this.sessionIndex;
                }
                set
                {
                    this.sessionIndex = value;
                }
            }

            public float StartX
            {
                get;
                set;
            }

            public float EndX
            {
                get;
                set;
            }

            /// <summary>
            /// Derived rather than stored: a session laid out from 40 to 160 reports 120.
            /// </summary>
            public float Width
            {
                get
                {
                    return (this.EndX - this.StartX);
                }
            }

            public float TpoProfileX
            {
                get;
                set;
            }

            public float TpoProfileWidth
            {
                get;
                set;
            }

            public float ColoredStrip1X
            {
                get;
                set;
            }

            public float ColoredStrip2X
            {
                get;
                set;
            }

            public float ColoredStripWidth
            {
                get;
                set;
            }

            public float VolumeProfileX
            {
                get;
                set;
            }

            public float VolumeProfileWidth
            {
                get;
                set;
            }

            public float Poc
            {
                get;
                set;
            }

            public float Va
            {
                get;
                set;
            }

            public float VaMean
            {
                get;
                set;
            }

            public float LinePoc
            {
                get;
                set;
            }

            public float LineVaLow
            {
                get;
                set;
            }

            public float LineVaHigh
            {
                get;
                set;
            }

            public float LineVaMean
            {
                get;
                set;
            }
        }
        /// <summary>
        /// A horizontal line at one price that begins at StartPos and stays open until a later
        /// session's range reaches its price.
        /// </summary>
        internal class VirginLine
        {
            public enum VirginLineType
            {
                Poc,
                Va1,
                Va2,
                VaMean,
                Mean,
                SingleLow,
                SingleHigh
            }
            private double price;
            private VirginLineType type;
            private float startPos;
            private float endPos;
            private bool active;
            private Drawing.LineSettings line;

            /// <summary>
            /// Every line starts active. Price, type, settings and start are fixed here, while
            /// EndPos and Active can still change afterwards.
            /// </summary>
            public VirginLine(double price, VirginLineType type, Drawing.LineSettings line, float startPos, float endPos)
            {
                this.Price = price;
                this.Type = type;
                this.Line = line;
                this.StartPos = startPos;
                this.EndPos = endPos;
                this.Active = true;
            }

            public double Price
            {
                get
                {
                    return this.price;
                }
                private set
                {
                    this.price = value;
                }
            }

            public VirginLineType Type
            {
                get
                {
                    return this.type;
                }
                private set
                {
                    this.type = value;
                }
            }

            public float StartPos
            {
                get
                {
                    return this.startPos;
                }
                private set
                {
                    this.startPos = value;
                }
            }

            /// <summary>
            /// Settable from outside as well as by Reach, unlike the other positional values.
            /// </summary>
            public float EndPos
            {
                get
                {
                    return this.endPos;
                }
                set
                {
                    this.endPos = value;
                }
            }

            public bool Active
            {
                get
                {
                    return this.active;
                }
                set
                {
                    this.active = value;
                }
            }

            public Drawing.LineSettings Line
            {
                get
                {
                    return this.line;
                }
                private set
                {
                    this.line = value;
                }
            }

            /// <summary>
            /// A line is reached when its price lies inside a later session's low-high range, ends
            /// included; it then ends at that session's right edge and is never tested again.
            /// </summary>
            public void Reach(double low, double high, float endPos)
            {
                // Inactive lines return at once, so EndPos keeps the edge of the first session
                // that reached the line. For example, a price of 100.25 against low 100.00 and
                // high 100.25 is reached, because only prices strictly outside the range are
                // skipped.
                if (!Active || Price < low || Price > high)
                    return;

                EndPos = endPos;
                Active = false;
            }
        }
    }
}
