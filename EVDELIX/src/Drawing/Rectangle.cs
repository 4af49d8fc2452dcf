/*
 * Axis-aligned rectangle stored as four float edges with inclusive bounds, so width and height add
 * one to the edge difference. Integer views truncate the float edges, while the F variants expose
 * them unchanged. Offset, Resize and Extend return new rectangles and leave this one unchanged.
 * The static object overloads accept rectangles held as untyped values, and the SharpDX
 * conversions produce position-and-size forms for drawing.
 */
using System;
using System.Linq;
using System.Windows;

namespace EVDELIX.Drawing
{
    internal class Rectangle
    {
        private float left;
        private float right;
        private float top;
        private float bottom;

        /// <summary>
        /// Arbitrary payload. The copy constructor and the rectangles returned by Offset, Resize
        /// and Extend do not carry it over.
        /// </summary>
        private object customData;

        /// <summary>
        /// The cast truncates toward zero, so 2.7 reads as 2 and -1.5 reads as -1; the same holds
        /// for Right, Top and Bottom.
        /// </summary>
        public int Left
        {
            get { return (int)left; }
            set { left = value; }
        }

        public float LeftF
        {
            get { return left; }
            set { left = value; }
        }

        public int Right
        {
            get { return (int)right; }
            set { right = value; }
        }

        public float RightF
        {
            get { return right; }
            set { right = value; }
        }

        public int Top
        {
            get { return (int)top; }
            set { top = value; }
        }

        public float TopF
        {
            get { return top; }
            set { top = value; }
        }

        public int Bottom
        {
            get { return (int)bottom; }
            set { bottom = value; }
        }

        public float BottomF
        {
            get { return bottom; }
            set { bottom = value; }
        }

        /// <summary>
        /// Averages the truncated edges with integer division: left 1.6 and right 4.9 give (1 + 4)
        /// / 2 = 2, while MiddleXF gives 3.25.
        /// </summary>
        public int MiddleX { get { return (Left + Right) / 2; } }
        public float MiddleXF { get { return (LeftF + RightF) / 2.0f; } }
        public int MiddleY { get { return (Bottom + Top) / 2; } }
        public float MiddleYF { get { return (BottomF + TopF) / 2.0f; } }

        /// <summary>
        /// Inclusive edges: left 10 and right 14 span 5 pixels. The float result is truncated
        /// afterwards.
        /// </summary>
        public int Width
        {
            get { return (int)(right - left + 1.0f); }
        }

        public int Height
        {
            get { return (int)(bottom - top + 1.0f); }
        }

        public float WidthF
        {
            get { return right - left + 1.0f; }
        }

        public float HeightF
        {
            get { return bottom - top + 1.0f; }
        }

        /// <summary>
        /// Equal edges still count as valid and give a 1-by-1 rectangle. Top must not exceed
        /// bottom, so Y grows downward.
        /// </summary>
        public bool IsValid { get { return (right - left >= 0 && bottom - top >= 0); } }

        public object CustomData { get { return customData; } set { customData = value; } }

        public Rectangle()
        {
            Left = Right = Top = Bottom = 0;
        }

        public Rectangle(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public Rectangle(float left, float right, float top, float bottom)
        {
            LeftF = left;
            RightF = right;
            TopF = top;
            BottomF = bottom;
        }

        /// <summary>
        /// A null source leaves all edges at their zero field defaults.
        /// </summary>
        public Rectangle(Rectangle other)
        {
            if (other == null) return;

            LeftF = other.LeftF;
            RightF = other.RightF;
            TopF = other.TopF;
            BottomF = other.BottomF;
        }

        public Rectangle Offset(float horizontal, float vertical)
        {
            return new Rectangle(LeftF + horizontal, RightF + horizontal, TopF + vertical, BottomF + vertical);
        }

        /// <summary>
        /// Moves each edge outward by the given amount, so each dimension grows by twice the value.
        /// For example, 0..9 with horizontal 2 becomes -2..11, and the width goes from 10 to 14.
        /// Negative values shrink the rectangle.
        /// </summary>
        public Rectangle Resize(float horizontal, float vertical)
        {
            return new Rectangle(LeftF - horizontal, RightF + horizontal, TopF - vertical, BottomF + vertical);
        }

        public Rectangle Resize(float left, float right, float top, float bottom)
        {
            return new Rectangle(LeftF - left, RightF + right, TopF - top, BottomF + bottom);
        }

        /// <summary>
        /// Returns the bounding union of both rectangles. A null or invalid other yields an
        /// unchanged copy, and the validity of this rectangle is not checked.
        /// </summary>
        public Rectangle Extend(Rectangle other)
        {
            Rectangle r = new Rectangle(this);

            if (other == null || !other.IsValid)
                return r;

            r.TopF = Math.Min(TopF, other.TopF);
            r.BottomF = Math.Max(BottomF, other.BottomF);
            r.LeftF = Math.Min(LeftF, other.LeftF);
            r.RightF = Math.Max(RightF, other.RightF);

            return r;
        }

        /// <summary>
        /// Edges are inclusive, so a point exactly on Right or Bottom counts as inside.
        /// </summary>
        public bool Contains(Point point)
        {
            return  point.X >= LeftF && 
                    point.X <= RightF && 
                    point.Y >= TopF && 
                    point.Y <= BottomF;
        }

        /// <summary>
        /// Passes the inclusive width and height, so edges 0..9 produce a SharpDX rectangle 10
        /// wide.
        /// </summary>
        public SharpDX.RectangleF ToRectangleF()
        {
            return new SharpDX.RectangleF(LeftF, TopF, WidthF, HeightF);
        }

        public SharpDX.Vector2 ToTopLeftVector()
        {
            return new SharpDX.Vector2(LeftF, TopF);
        }

        /// <summary>
        /// Inverse of the inclusive width and height: left 10 with width 5 gives right 14.
        /// </summary>
        public static Rectangle CreateFromPositionAndSize(float left, float top, float width, float height)
        {
            return new Rectangle(left, left + width - 1, top, top + height - 1);
        }

        /// <summary>
        /// Untyped counterpart of the instance ToRectangleF, for rectangles held as object.
        /// </summary>
        public static SharpDX.RectangleF ToRectangleF(object rect)
        {
            return new SharpDX.RectangleF((rect as Rectangle).LeftF, (rect as Rectangle).TopF, (rect as Rectangle).WidthF, (rect as Rectangle).HeightF);
        }

        /// <summary>
        /// These untyped helpers return null for a null source and otherwise call the instance
        /// method of the same name.
        /// </summary>
        public static Rectangle Offset(object source, float horizontal, float vertical)
        {
            return source != null ? (source as Rectangle).Offset(horizontal, vertical) : null;
        }
        public static Rectangle Resize(object source, float horizontal, float vertical)
        {
            return source != null ? (source as Rectangle).Resize(horizontal, vertical) : null;
        }
        public static Rectangle Resize(object source, float left, float right, float top, float bottom)
        {
            return source != null ? (source as Rectangle).Resize(left, right, top, bottom) : null;
        }
        public static Rectangle Extend(object source, object other)
        {
            return source != null ? (source as Rectangle).Extend(other as Rectangle) : null;
        }
    }
}
