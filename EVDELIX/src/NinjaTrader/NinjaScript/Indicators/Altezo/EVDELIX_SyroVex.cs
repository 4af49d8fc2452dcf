using NinjaTrader.Cbi;
using EVDELIX.Indicator.SyroVex.Core;
using EVDELIX.Indicator.SyroVex.Render;
using EVDELIX.Util.Extensions;

namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
    /// <summary>
    /// SyroVex indicator.
    /// </summary>
    public class EVDELIX_SyroVex : EVDELIX.Core.Indicator.MarketProfitPackIndicatorBase
    {
        #region Properties

        /// <summary>
        /// Gets indicator parameters.
        /// </summary>
        internal new SyroVexParameters Parameters => (SyroVexParameters)base.Parameters;

        /// <summary>
        /// Gets the indicator engine.
        /// </summary>
        internal new SyroVexEngine Engine => (SyroVexEngine)base.Engine;

        /// <summary>
        /// Gets indicator renderer parameters.
        /// </summary>
        internal new SyroVexRendererParameters RendererParameters => (SyroVexRendererParameters)base.RendererParameters;

        /// <summary>
        /// Gets the indicator renderer.
        /// </summary>
        internal new SyroVexRenderer Renderer => (SyroVexRenderer)base.Renderer;

        /// <summary>
        /// Gets the license product code.
        /// </summary>
        public static EVDELIX.Common.Product LicenseProductCode => EVDELIX.Common.Product.SyroVex;

        /// <summary>
        /// Gets the license product name.
        /// </summary>
        public static string LicenseProductName => LicenseProductCode.GetLabel();

        #endregion

        #region Constructors

        public EVDELIX_SyroVex() : base()
        { }

        #endregion

        #region Engine

        /// <summary>
        /// Creates an indicator parameters instance.
        /// </summary>
        /// <returns>An indicator parameters instance</returns>
        internal override EVDELIX.Core.IEngineParameters onCreateParameters()
        {
            // The returned type must be SyroVexParameters, because the Parameters property casts
            // base.Parameters to it on every access.
            return new SyroVexParameters();
        }

        /// <summary>
        /// Creates an indicator engine.
        /// </summary>
        /// <returns>An indicator engine instance</returns>
        internal override EVDELIX.Core.IEngine onCreateEngine()
        {
            // Passes null as the third engine argument. Parameters is cast from the base instance,
            // so onCreateParameters must already have run.
            return new SyroVexEngine(Source, Parameters, null);
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Creates an indicator renderer parameters instance.
        /// </summary>
        /// <returns>Renderer parameters</returns>
        internal override EVDELIX.Core.Render.IRendererParameters onCreateRendererParameters()
        {
            // The renderer parameters are built from Parameters, so the base must have created the
            // engine parameters (onCreateParameters) before this runs; otherwise the cast in the
            // Parameters property fails or yields null.
            return new SyroVexRendererParameters(Parameters);
        }

        /// <summary>
        /// Creates an indicator renderer instance.
        /// </summary>
        /// <returns>An indicator renderer instance</returns>
        internal override EVDELIX.Core.Render.IRenderer onCreateRenderer()
        {
            // Depends on both Engine and RendererParameters being created first; each accessor
            // casts the base instance, so a base type other than SyroVexEngine or
            // SyroVexRendererParameters throws InvalidCastException here.
            return new SyroVexRenderer(Engine, RendererParameters);
        }

        #endregion

        #region UI properties

        /// <summary>
        /// Indicates whether the indicator property is visible in the UI.
        /// </summary>
        /// <param name="property">Property</param>
        /// <returns>True is visible</returns>
        protected override bool onIsPropertyVisible(string property)
        {
            // Defers entirely to the base, so this indicator shows the same settings the shared
            // base shows.
            return base.onIsPropertyVisible(property);
        }

        /// <summary>
        /// Indicates whether the indicator property is enabled in the UI.
        /// </summary>
        /// <param name="property">Property</param>
        /// <returns>True is enabled</returns>
        protected override bool onIsPropertyEnabled(string property)
        {
            // Defers entirely to the base; which settings are editable is decided there.
            return base.onIsPropertyEnabled(property);
        }

        #endregion
    }
}
