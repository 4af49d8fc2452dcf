/*
 * Holds the display settings for the TrendWizard renderer: toggles for the mark outline and price
 * highlight, mark and highlight sizes, the highlight style, and three colors. Each property setter
 * ignores a value equal to the current one and raises a property-change notification only on a
 * real change. onCreateResources gives any unset color a default. onCreateDxResources then turns
 * the colors into Direct2D brushes for a given render target, plus two highlight brushes built
 * from HighlightOpacity.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Indicator.TrendWizard.Classes;
using EVDELIX.Indicator.TrendWizard.Core;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using SharpDX.Direct2D1;
using Brush = System.Windows.Media.Brush;

namespace EVDELIX.Indicator.TrendWizard.Render
{
    internal class TrendWizardRendererParameters : RendererParametersBase<TrendWizardParameters, TrendWizardEngine>
    {
        public TrendWizardRendererParameters(TrendWizardParameters parameters) : base(parameters) { }

        #region Fields
        private bool showMarkOutline;
        private bool showPriceHighlight;
        private int markSize;
        private int highlightOpacity;
        private int highlightWidth;
        private int highlightHeight;
        private HighlightType highlightType;
        private int highlightLineWidth;
        private LineDashStyle highlightLineDashStyle;
        /// <summary>
        /// WPF brushes set through ColorBuy, ColorSell and ColorOutline; they are the source for
        /// every Direct2D brush below.
        /// </summary>
        [Resource]
        private Brush colorBuy;
        [Resource]
        private Brush colorSell;
        [Resource]
        private Brush colorOutline;

        #region DxResources

        /// <summary>
        /// Direct2D counterparts of the colors; in this class they are assigned only in
        /// onCreateDxResources, so they stay null until it runs for a target.
        /// </summary>
        private SharpDX.Direct2D1.Brush dxBrushBuy;
        private SharpDX.Direct2D1.Brush dxBrushSell;
        private SharpDX.Direct2D1.Brush dxBrushBuyHighlight;
        private SharpDX.Direct2D1.Brush dxBrushSellHighlight;
        private SharpDX.Direct2D1.Brush dxBrushOutline;
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Always true for this renderer, with no condition.
        /// </summary>
        public override bool SupportsVisualSettings
        {
            get { return true; }
        }

        public bool ShowMarkOutline
        {
            get { return showMarkOutline; }
            set
            {
                // The equality guard keeps listeners from being notified when a setting is
                // assigned its current value; every setter in this class follows the same pattern.
                if (value == showMarkOutline) return;
                showMarkOutline = value;
                OnPropertyChanged(nameof(ShowMarkOutline));
            }
        }

        public bool ShowPriceHighlight
        {
            get { return showPriceHighlight; }
            set
            {
                if (value == showPriceHighlight) return;
                showPriceHighlight = value;
                OnPropertyChanged(nameof(ShowPriceHighlight));
            }
        }

        /// <summary>
        /// The range is declared only as an attribute; the setter itself stores any value it
        /// receives.
        /// </summary>
        [Range(5, int.MaxValue)]
        public int MarkSize
        {
            get { return markSize; }
            set
            {
                if (value == markSize) return;
                markSize = value;
                OnPropertyChanged(nameof(MarkSize));
            }
        }

        /// <summary>
        /// Read in onCreateDxResources as 100 minus this value, so only values from 0 to 100 keep
        /// that argument within 0 to 100.
        /// </summary>
        [Range(0, 100)]
        public int HighlightOpacity
        {
            get { return highlightOpacity; }
            set
            {
                if (value == highlightOpacity) return;
                highlightOpacity = value;
                OnPropertyChanged(nameof(HighlightOpacity));
            }
        }

        [Range(1, int.MaxValue)]
        public int HighlightWidth
        {
            get { return highlightWidth; }
            set
            {
                if (value == highlightWidth) return;
                highlightWidth = value;
                OnPropertyChanged(nameof(HighlightWidth));
            }
        }

        [Range(1, int.MaxValue)]
        public int HighlightHeight
        {
            get { return highlightHeight; }
            set
            {
                if (value == highlightHeight) return;
                highlightHeight = value;
                OnPropertyChanged(nameof(HighlightHeight));
            }
        }

        public HighlightType HighlightType
        {
            get { return highlightType; }
            set
            {
                if (value == highlightType) return;
                highlightType = value;
                OnPropertyChanged(nameof(HighlightType));
            }
        }

        /// <summary>
        /// Unlike the other size settings, this one declares no range attribute.
        /// </summary>
        public int HighlightLineWidth
        {
            get { return highlightLineWidth; }
            set
            {
                if (value == highlightLineWidth) return;
                highlightLineWidth = value;
                OnPropertyChanged(nameof(HighlightLineWidth));
            }
        }

        public LineDashStyle HighlightLineDashStyle
        {
            get { return highlightLineDashStyle; }
            set
            {
                if (value == highlightLineDashStyle) return;
                highlightLineDashStyle = value;
                OnPropertyChanged(nameof(HighlightLineDashStyle));
            }
        }

        public Brush ColorBuy
        {
            get { return colorBuy; }
            set
            {
                // A null brush is ignored, so once set, a color can never be cleared back to null
                // through this property.
                if (value == null || value.Equals(colorBuy)) return;
                // Stores what GetFrozenBrush returns rather than the given brush, and compares
                // later values against that stored result.
                colorBuy = value.GetFrozenBrush();
                OnPropertyChanged(nameof(ColorBuy));
            }
        }

        public Brush ColorOutline
        {
            get { return colorOutline; }
            set
            {
                if (value == null || value.Equals(colorOutline)) return;
                colorOutline = value.GetFrozenBrush();
                OnPropertyChanged(nameof(ColorOutline));
            }
        }

        public Brush ColorSell
        {
            get { return colorSell; }
            set
            {
                if (value == null || value.Equals(colorSell)) return;
                colorSell = value.GetFrozenBrush();
                OnPropertyChanged(nameof(ColorSell));
            }
        }

        #region DxResources

        /// <summary>
        /// The setter is private, so only this class can replace the brush.
        /// </summary>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushBuy
        {
            get { return dxBrushBuy; }
            private set { dxBrushBuy = value; }
        }

        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushSell
        {
            get { return dxBrushSell; }
            private set { dxBrushSell = value; }
        }

        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushBuyHighlight
        {
            get { return dxBrushBuyHighlight; }
            private set { dxBrushBuyHighlight = value; }
        }

        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushSellHighlight
        {
            get { return dxBrushSellHighlight; }
            private set { dxBrushSellHighlight = value; }
        }

        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBrushOutline
        {
            get { return dxBrushOutline; }
            private set { dxBrushOutline = value; }
        }
        #endregion
        #endregion

        #region Method

        #region Resources methods

        protected override void onCreateResources()
        {
            base.onCreateResources();
            // Defaults apply only to colors still null. Assigning them through the setters also
            // raises change notifications.
            if (ColorBuy == null) 
                ColorBuy = Brushes.LightSkyBlue;
            if (ColorSell == null)
                ColorSell = Brushes.Red;
            if (ColorOutline == null)
                ColorOutline = Brushes.Black;
        }

        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);
            // These calls read the colors directly, so they depend on each color already holding a
            // brush, as onCreateResources ensures.
            DxBrushBuy = ColorBuy.ToDxBrush(target);
            DxBrushSell = ColorSell.ToDxBrush(target);
            DxBrushOutline = ColorOutline.ToDxBrush(target);
            // The highlight brushes are built from the same colors with 100 minus HighlightOpacity
            // as the extra argument. For example, an opacity of 30 passes 70, and an opacity of 0
            // passes 100. Changing HighlightOpacity does not alter these brushes until this method
            // runs again.
            DxBrushBuyHighlight = ColorBuy.ToDxBrush(target, 100-HighlightOpacity);
            DxBrushSellHighlight = ColorSell.ToDxBrush(target, 100 - HighlightOpacity);
        }
        #endregion


        #endregion
    }
}
