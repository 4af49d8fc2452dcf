/*
 * Exposes the indicator's settings to a property grid and wires up its parts through factory
 * overrides that the base class calls. Each public property has no field of its own: it reads and
 * writes a shared parameters object reached through a cast of a base member. onIsPropertyEnabled
 * greys out switches from licence checks and from the current ShowChartLevels value. The create
 * methods hand each built object to the next, so one Parameters instance ends up shared by the
 * engine and the renderer parameters.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core;
using EVDELIX.Core.Indicator;
using EVDELIX.Core.License;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.CustomLevels.Core;
using EVDELIX.Indicator.CustomLevels.Render;
using EVDELIX.Util.Extensions;

// This namespace holds indicators and is required. Do not change it.
// ReSharper disable once CheckNamespace

namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
    public class EVDELIX_CustomLevels : MarketProfitPackIndicatorBase
    {
        /// <summary>
        /// EmailAddress is the only property here that is stored in Parameters. Every other
        /// property forwards to RendererParameters.
        /// </summary>
        [VisualSettings(EVDELIX.Gui.VisualSettings.VisualSettingsExtendedType.Email)]
        [Display(GroupName = "(1) Settings", Name = "Email address", Order = 1)]
        public string EmailAddress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Parameters.EmailAddress;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => Parameters.EmailAddress = value;
        }



        #region Renderer properties
        /// <summary>
        /// Repaint makes the grid redraw when this value changes. That matters because
        /// onIsPropertyEnabled enables the two linked-level switches only while this is true.
        /// </summary>
        [VisualSettings]
        [Display(GroupName = "(2) Display", Name = "Show chart levels", Order = 1)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowChartLevels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => RendererParameters.ShowChartLevels;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RendererParameters.ShowChartLevels = value;
        }

        [VisualSettings]
        [Display(GroupName = "(2) Display", Name = "Show all linked levels", Order = 2)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowAllLinkedLevels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => RendererParameters.ShowAllLinkedLevels;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RendererParameters.ShowAllLinkedLevels = value;
        }

        [VisualSettings]
        [Display(GroupName = "(2) Display", Name = "Show linked levels for level under cursor", Order = 3)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowLinkedLevelsForLevelUnderCursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => RendererParameters.ShowLinkedLevelsForLevelUnderCursor;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RendererParameters.ShowLinkedLevelsForLevelUnderCursor = value;
        }

        [VisualSettings]
        [Display(GroupName = "(2) Display", Name = "Show SyroVex levels", Order = 4)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowSyroVexLevels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => RendererParameters.ShowSyroVexLevels;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RendererParameters.ShowSyroVexLevels = value;
        }

        [VisualSettings]
        [Display(GroupName = "(2) Display", Name = "Show active alerts for level under cursor", Order = 5)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowActiveAlertsForLevelUnderCursor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => RendererParameters.ShowActiveAlertsForLevelUnderCursor;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RendererParameters.ShowActiveAlertsForLevelUnderCursor = value;
        }

        /// <summary>
        /// Unlike the switches above, this property has no Repaint attribute. No other property's
        /// enabled state depends on it.
        /// </summary>
        [VisualSettings]
        [Display(GroupName = "(2) Display", Name = "Auto show new file levels", Order = 6)]
        public bool AutoShowNewFileLevels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => RendererParameters.AutoShowNewFileLevels;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RendererParameters.AutoShowNewFileLevels = value;
        }

        /// <summary>
        /// This property sits in the renderer region and is stored in RendererParameters, but the
        /// grid shows it under the "(1) Settings" group.
        /// </summary>
        [VisualSettings(EVDELIX.Gui.VisualSettings.VisualSettingsExtendedType.HotKey)]
        [Display(GroupName = "(1) Settings", Name = "Add/edit level hot key", Order = 7)]
        public string AddEditLevelHotKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => RendererParameters.AddEditLevelHotKey;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => RendererParameters.AddEditLevelHotKey = value;
        }
        #endregion


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool onIsPropertyEnabled(string property)
        {
            // Two products gate the switches below: Product.SyroVex unlocks the SyroVex display and
            // Product.TraderCop unlocks the linked-level and file-level switches. Both are checked
            // on every call, so a licence change is seen the next time the grid asks.
            bool explorerIsLicensed = EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.SyroVex);
            bool customLevelsIsLicensed = EvdelixLicenseManager.Instance.SimplyVerifyLicense(Product.TraderCop);

            // Property names are compared as literal strings. Renaming a property without updating
            // its string here silently drops it to the base rule.
            if (property == "ShowSyroVexLevels")
            {
                return explorerIsLicensed;
            }
            if (property == "ShowAllLinkedLevels" ||
                property == "ShowLinkedLevelsForLevelUnderCursor")
            {
                // Example: with ShowChartLevels false and a valid licence, both linked-level
                // switches are greyed out. Turning ShowChartLevels on triggers a repaint, which
                // re-enables them.
                return ShowChartLevels && customLevelsIsLicensed;
            }
            if (property == "AutoShowNewFileLevels")
            {
                return customLevelsIsLicensed;
            }

            // Any other property, including EmailAddress and AddEditLevelHotKey, falls back to the
            // base class rule.
            return base.onIsPropertyEnabled(property);
        }

        /// <summary>
        /// These new members hide the base ones and cast them on every access. An explicit cast
        /// throws InvalidCastException if the base object has another type, and a null passes
        /// through as null.
        /// </summary>
        internal new CustomLevelsParameters Parameters => (CustomLevelsParameters) base.Parameters;
        internal new CustomLevelsEngine Engine => (CustomLevelsEngine) base.Engine;

        internal new CustomLevelsRendererParameters RendererParameters => (CustomLevelsRendererParameters) base.RendererParameters;
        internal new CustomLevelsRenderer Renderer => (CustomLevelsRenderer) base.Renderer;

        /// <summary>
        /// Needed to display product name.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public static Product LicenseProductCode => Product.CustomLevels;

        /// <summary>
        /// Needed to display product name.
        /// Do not change it.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public static string LicenseProductName => LicenseProductCode.GetLabel();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EVDELIX_CustomLevels()
        {
        }

        /// <summary>
        /// The four create methods are factories for the base class, and their arguments fix an
        /// order. Parameters must exist before the engine and the renderer parameters. Engine and
        /// RendererParameters must exist before the renderer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override IEngineParameters onCreateParameters()
        {
            return new CustomLevelsParameters();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override IEngine onCreateEngine()
        {
            // The engine receives Source and the same Parameters instance the grid edits, so
            // engine settings such as EmailAddress reach it through that shared object. The third
            // argument is passed as null.
            return new CustomLevelsEngine(Source, Parameters, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override IRendererParameters onCreateRendererParameters()
        {
            // The renderer parameters are built around the Parameters instance, which links the
            // two settings objects.
            return new CustomLevelsRendererParameters(Parameters);
        }

        /// <summary>
        /// This runs after the base class has created the renderer parameters, so
        /// RendererParameters is already populated when it is passed in here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override IRenderer onCreateRenderer()
        {
            // rendererParameters are created in baseClass
            return new CustomLevelsRenderer(Engine, RendererParameters);
        }
    }
}
