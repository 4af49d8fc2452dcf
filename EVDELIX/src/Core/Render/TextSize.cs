/*
 * Holds a width and height pair for measured text; the setters are private, so the values are
 * fixed once constructed.
 */
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;

namespace EVDELIX.Core.Render {
    internal class TextSize {
        public float Width { get; private set; }
        public float Height { get; private set; }

        public TextSize()
            : this(0.0f, 0.0f) {
        }
        public TextSize(float width, float height) {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Each access builds a new 0 by 0 instance instead of sharing one.
        /// </summary>
        public static TextSize Zero { get { return new TextSize(); } }
    }
}
