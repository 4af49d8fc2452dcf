/*
 * Holds one coloring rule: a list of condition rows that must all pass, plus the Ask and Bid
 * brushes and the font used when they do. Setters ignore null or equal values, store a frozen
 * brush or a fresh font copy, and raise a property-changed notification. String-typed XML
 * properties round-trip the brushes and font through their serializers. Resources are created in
 * two stages: onCreateResources restores defaults for any missing brush or font, then
 * onCreateDxResources turns them into a Direct2D brush pair and a DirectWrite text format for
 * drawing.
 */
namespace EVDELIX.Indicator.OrderFlowChart.Render
{
    using EVDELIX.Common;
    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Drawing;
    using EVDELIX.Util;
    using EVDELIX.Util.Extensions;
    using EVDELIX.Util.Serializer;
    using NinjaTrader.Gui.Tools;
    using SharpDX.Direct2D1;
    using SharpDX.DirectWrite;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using Brush = System.Windows.Media.Brush;

    /// <summary>
    /// <see cref="EVDELIX.Indicator.OrderFlowChart.Render.ColoringBuilder"/> で使用します。
    /// </summary>
    [XmlType("ColoringCondition")]
    public class ColoringCondition : CopyableDrawingObjectBase
    {
        private ConditionPosition position = ConditionPosition.Anywhere;

        /// <summary>
        /// The list instance is created here and kept; the ConditionRows setter passes incoming
        /// values to SetValues on this same instance instead of swapping the reference.
        /// </summary>
        private List<ConditionRow> conditionRows = new List<ConditionRow>();

        [Resource]
        private Brush askColor = Brushes.Transparent;

        [Resource]
        private Brush bidColor = Brushes.Transparent;

        [Resource]
        private SimpleFont font = new SimpleFont("Arial", 11);

        public ColoringCondition() { }

        public ColoringCondition(ColoringCondition other) : base(other) { }

        /// <summary>
        /// 背景色を適用する場所。
        /// </summary>
        /// <value>場所。</value>
        [XmlAttribute("Position")]
        public ConditionPosition Position
        {
            get => this.position;
            set
            {
                // Assigning the current value returns early, so no change notification is raised
                // for a no-op.
                if (value == this.position)
                {
                    return;
                }

                this.position = value;
                this.OnPropertyChanged(nameof(this.Position));
            }
        }

        /// <summary>
        /// 色分け条件のリスト。
        /// </summary>
        /// <value>色分け条件のリスト。</value>
        [XmlArray(ElementName = "ConditionRows", IsNullable = false)]
        public List<ConditionRow> ConditionRows
        {
            get => this.conditionRows;
            set
            {
                // List<T> does not override Equals, so this only skips null or the very same list
                // object; a different list with identical rows still goes through SetValues and
                // raises a notification.
                if (value == null || value.Equals(this.conditionRows))
                {
                    return;
                }

                this.conditionRows.SetValues(value);
                this.OnPropertyChanged(nameof(this.ConditionRows));
            }
        }

        /// <summary>
        /// Ask の色。
        /// </summary>
        /// <value>Ask の色。</value>
        [XmlIgnore]
        public Brush AskColor
        {
            get => this.askColor;
            set
            {
                if (value == null || value.Equals(this.askColor))
                {
                    return;
                }

                // The stored brush is the result of GetFrozenBrush, not necessarily the caller's
                // instance.
                this.askColor = value.GetFrozenBrush();
                this.OnPropertyChanged(nameof(this.AskColor));
            }
        }

        /// <summary>
        /// Xml 用の Ask の色プロパティ。
        /// </summary>
        /// <value>Xml 用の Ask の色プロパティ。</value>
        [XmlElement("AskColor")]
        [Browsable(false)]
        public string AskColorXml
        {
            get => BrushSerializer.ToString(this.AskColor);
            // If the string yields null, the AskColor setter ignores it and the previous brush
            // stays.
            set => this.AskColor = (System.Windows.Media.Brush)BrushSerializer.FromString(value);
        }

        /// <summary>
        /// Bid の色。
        /// </summary>
        /// <value>Bid の色。</value>
        [XmlIgnore]
        public Brush BidColor
        {
            get => this.bidColor;
            set
            {
                if (value == null || value.Equals(this.bidColor))
                {
                    return;
                }

                this.bidColor = value.GetFrozenBrush();
                this.OnPropertyChanged(nameof(this.BidColor));
            }
        }

        /// <summary>
        /// Xml 用の Bid の色プロパティ。
        /// </summary>
        /// <value>Xml 用の Bid の色プロパティ。</value>
        [Browsable(false)]
        [XmlElement("BidColor")]
        public string BidColorXml
        {
            get => BrushSerializer.ToString(this.BidColor);
            // As with AskColorXml, a null result from the serializer leaves BidColor unchanged.
            set => this.BidColor = (System.Windows.Media.Brush)BrushSerializer.FromString(value);
        }

        /// <summary>
        /// フォント。
        /// </summary>
        /// <value>フォント。</value>
        [XmlIgnore]
        public SimpleFont Font
        {
            get => this.font;
            set
            {
                if (value == null || value.Equals(this.font))
                {
                    return;
                }

                // A new SimpleFont is built from Family, Bold, Italic and Size, so this condition
                // never holds the caller's font object; any other property of the source font is
                // not carried over.
                this.font = new SimpleFont()
                {
                    Family = value.Family,
                    Bold = value.Bold,
                    Italic = value.Italic,
                    Size = value.Size,
                };

                this.OnPropertyChanged(nameof(this.Font));
            }
        }

        /// <summary>
        /// Xml 用のフォントプロパティ。
        /// </summary>
        /// <value>Xml 用のフォントプロパティ。</value>
        [XmlAttribute("Font")]
        [Browsable(false)]
        public string FontXml
        {
            get => SimpleFontSerializer.ToString(this.Font);

            // A null result from the serializer is ignored by the Font setter, keeping the current
            // font.
            set => this.Font = (SimpleFont)SimpleFontSerializer.FromString(value);
        }

        /// <summary>
        /// Ask の色。
        /// </summary>
        /// <value>Ask の色。</value>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxAskColor { get; private set; }

        /// <summary>
        /// Bid の色。
        /// </summary>
        /// <value>Bid の色。</value>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBidColor { get; private set; }

        /// <summary>
        /// フォント。
        /// </summary>
        /// <value>フォント。</value>
        [DxResource]
        internal TextFormat DxFont { get; private set; }

        /// <inheritdoc/>
        internal override void Free()
        {
            // The rows are freed while the list reference is still set; only then are the list and
            // the brush and font fields cleared.
            Disposer.FreeCollection(conditionRows);

            this.conditionRows = null;

            this.askColor = null;

            this.bidColor = null;

            this.font = null;

            base.Free();
        }

        /// <inheritdoc/>
        protected override bool onCopyFrom(object other)
        {
            // Nothing is copied unless the base copy succeeds and the source is a
            // ColoringCondition; otherwise false is returned.
            if (!base.onCopyFrom(other) || !(other is ColoringCondition cond))
            {
                return false;
            }

            this.Position = cond.Position;

            this.AskColor = cond.AskColor;

            this.BidColor = cond.BidColor;

            // Goes through the Font setter, so this object gets its own SimpleFont rather than
            // sharing the source's.
            this.Font = cond.Font;

            // Rows are cleared and rebuilt with new ConditionRow copies, so the two conditions
            // never share row objects; editing a row in one does not change the other.
            this.ConditionRows.Clear();

            foreach (var item in cond.ConditionRows)
            {
                this.ConditionRows.Add(new ConditionRow(item));
            }

            return true;
        }

        /// <inheritdoc/>
        protected override void onCreateResources()
        {
            base.onCreateResources();

            // Uses the same defaults as the field initializers: transparent brushes and 11-point
            // Arial. This matters after Free has set these fields to null.
            if (this.AskColor == null)
            {
                this.AskColor = Brushes.Transparent;
            }

            if (this.BidColor == null)
            {
                this.BidColor = Brushes.Transparent;
            }

            if (this.Font == null)
            {
                this.Font = new SimpleFont("Arial", 11);
            }
        }

        /// <inheritdoc/>
        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);

            // Expects AskColor, BidColor and Font to be non-null, which is what onCreateResources
            // guarantees.
            this.DxAskColor = this.AskColor.ToDxBrush(target);

            this.DxBidColor = this.BidColor.ToDxBrush(target);

            this.DxFont = this.Font.ToDirectWriteTextFormat();
        }

        /// <summary>
        /// 色付け対象かどうかを判定します。
        /// </summary>
        /// <param name="value1">条件に設定された値1。</param>
        /// <param name="value2">条件に設定された値2。</param>
        /// <returns>色付け対象なら true、そうでなければ false。</returns>
        public bool Evaluate(long value1, long value2)
        {
            // Rows are combined with logical AND and stop at the first failure. For example, with
            // rows A (passes) and B (fails), false is returned at B and any later rows are not
            // evaluated. An empty list returns true, so every cell is colored.
            foreach (var condRow in this.ConditionRows)
            {
                if (!condRow.Evaluate(value1, value2))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
