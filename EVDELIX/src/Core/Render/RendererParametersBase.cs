using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using EVDELIX.Drawing;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using static EVDELIX.Common.Features;
using NinjaTrader.NinjaScript;

namespace EVDELIX.Core.Render {
    /// <summary>
    /// Defines core data elements required by the renderer to draw indicator's content. An instance of this class is shared between <see cref="IEngine"/> and <see cref="IRenderer"/>.
    /// </summary>
    /// <remarks>
    /// Developer, please bear in mind that an object of this class is shared between the indicator and the renderer. Instead of keeping the definition for some of the settings in the renderer class AND in the parameters class, it is suggested to keep them here, especially if both: the renderer and the engine need to operate on common settings.
    /// 
    /// In order to make this class more clean, we recommend to put any computational logic to the engine class, but keep all declarations of data series and other visualization elements here.
    /// </remarks>
    internal abstract class RendererParametersBase<TParameters, TEngine> : DrawingObjectBase, IRendererParameters
        where TParameters : class, IEngineParameters
        where TEngine : class, IEngine {

        // data

        /// <summary>
        /// Reference to the engine's parameters object. Used to communicate data from the engine to the renderer.
        /// </summary>
        private TParameters engineParameters;

        /// <summary>
        /// Reference to the engine object to allow the renderer call methods on the engine when necessary.
        /// </summary>
        private TEngine engine;

        [Resource]
        private Dictionary<DataSeriesType, DataSeriesRendererSettings> dataSeriesSettings;

        // settings

        private bool showBars;

        private bool showSessionsStarts;

        /// <summary>
        /// Gets a value indicating whether this instance supports visual settings.
        /// </summary>
        /// <value><c>true</c> if this instance supports visual settings; otherwise, <c>false</c>.</value>
        public virtual bool SupportsVisualSettings { get { return false; } }

        /// <summary>
        /// Gets or sets a value indicating whether bars are shown.
        /// </summary>
        /// <value><c>true</c> to show bars; otherwise, <c>false</c>.</value>
        public bool ShowBars { get { return showBars; } set { showBars = value; } }

        public bool ShowSessionsStarts { get { return showSessionsStarts; } set { showSessionsStarts = value; } }

        /// <summary>
        /// Gets the collection containing information about data series used by the indicator.
        /// </summary>
        /// <value>The data series settings.</value>
        public Dictionary<DataSeriesType, DataSeriesRendererSettings> DataSeriesSettings { get { return dataSeriesSettings; } }

        /// <summary>
        /// Gets a reference to the engine's parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public TParameters EngineParameters { get { return engineParameters; } }

        /// <summary>
        /// Gets or sets a reference to the engine object.
        /// </summary>
        /// <value>The engine.</value>
        public IEngine Engine {
            get {
                return (IEngine)engine;
            }
            set {
                // Assigning the engine already attached returns early, so the register hook never
                // fires twice for the same engine.
                if(value == engine) {
                    return;
                } else if(value == null) {
                    // Assigning null detaches the current engine and runs the unregister hook, but
                    // only when an engine is attached.
                    EngineUnregister();
                } else 
                    EngineRegister(value);
            }
        }

        protected RendererParametersBase(TParameters engineParameters) {
            this.engineParameters = engineParameters;
            DefaultValues();
        }

        #region DrawingObjectBase Methods

        /// <summary>
        /// Frees the child settings before dropping the engine links and before the base class
        /// releases its own state.
        /// </summary>
        internal override void Free() {
            Disposer.FreeDictionary(dataSeriesSettings, null, null);
            dataSeriesSettings = null;

            engineParameters = null;
            engine = null;

            base.Free();
        }

        #endregion

        #region Engine Attachment

        /// <summary>
        /// Bars and session starts are both shown by default; derived classes add their own
        /// defaults in onDefaultValues.
        /// </summary>
        private void DefaultValues() {
            ShowBars = true;
            ShowSessionsStarts = true;
            onDefaultValues();
        }

        private void EngineRegister(IEngine value) {
            _WriteDebugAndPrint("EngineRegister():enter", FeatureDetail.EnterExit, PrintTo.OutputTab1);
            // An engine that is not a TEngine is ignored: the field keeps its previous engine and
            // onEngineRegister is not called.
            if(value != null && value is TEngine) {
                engine = (TEngine)value;
                onEngineRegister();
            }
            _WriteDebugAndPrint("EngineRegister():exit", FeatureDetail.EnterExit, PrintTo.OutputTab1);
        }

        private void EngineUnregister() {
            _WriteDebugAndPrint("EngineUnregister():enter", FeatureDetail.EnterExit, PrintTo.OutputTab1);
            if(engine != null) {
                // The unregister hook runs while the engine is still set, so overrides can still
                // reach it before it is cleared.
                onEngineUnregister();
                engine = default(TEngine);
            }
            _WriteDebugAndPrint("EngineUnregister():exit", FeatureDetail.EnterExit, PrintTo.OutputTab1);
        }

        #endregion

        #region Event Handlers

        protected override void onCreateResources() {
            base.onCreateResources();
            // The dictionary is created only once, so settings that already exist survive when
            // resources are created again.
            if(dataSeriesSettings == null)
                dataSeriesSettings = new Dictionary<DataSeriesType, DataSeriesRendererSettings>();
            // Derived classes declare their data series here, after the dictionary is sure to
            // exist.
            onCreateDataSeriesSettings();
        }

        protected virtual void onDefaultValues() { }

        protected virtual void onCreateDataSeriesSettings() { }

        protected virtual void onEngineRegister() { }

        protected virtual void onEngineUnregister() { }

        #endregion

        #region Data Series Settings

        /// <summary>
        /// Settings are kept per series type, and at most one entry exists for each type. A null
        /// argument adds nothing and returns null.
        /// </summary>
        public DataSeriesRendererSettings SetDataSeriesSettings(DataSeriesType type, DataSeriesRendererSettings settings) {
            if(settings == null)
                return null;
            else if(!dataSeriesSettings.ContainsKey(type)) {
                dataSeriesSettings.Add(type, settings);
                // A new entry is registered as a child under the name "DataSeriesSettings" plus
                // the type, and the same name is used when it is replaced later.
                RegisterChildObject(settings, "DataSeriesSettings" + type);
            } else {
                var oldSettings = dataSeriesSettings[type];
                // For an existing type, a copy of the passed settings replaces the old child, so
                // the caller's object is not stored.
                var newSettings = ChangeChildValue(ref oldSettings, new DataSeriesRendererSettings(settings), "DataSeriesSettings" + type);
                dataSeriesSettings[type] = newSettings;
            }
            // Returns the stored instance, which is the copy when an entry was replaced, so
            // callers should keep the return value.
            return dataSeriesSettings[type];
        }


        /// <summary>
        /// Single-colour series: positive/negative colouring is switched off, so only the standard
        /// colour is set.
        /// </summary>
        public DataSeriesRendererSettings AddDataSeriesSettings(DataSeriesType type, Brush color, DataSeriesStyle style = DataSeriesStyle.Line, LineDashStyle dashStyle = LineDashStyle.Solid, float width = 2.0f, DataSeriesRendererSettings.CapabilitiesEnum capabilities = DataSeriesRendererSettings.CapabilitiesEnum.None, ICollection<string> excludedProperties = null) {
            var properties = excludedProperties != null ? excludedProperties.ToArray() : null;
            var settings = new DataSeriesRendererSettings {
                ExcludedProperties = properties,
                Capabilities = capabilities,
                UsePositiveNegativeColors = false,
                ColorStandard = color,
                Style = style,
                DashStyle = dashStyle,
                Width = width,
            };
            return SetDataSeriesSettings(type, settings);
        }

        /// <summary>
        /// Two-colour series: the standard colour is used for positive values and the negative
        /// colour for negative ones.
        /// </summary>
        public DataSeriesRendererSettings AddDataSeriesSettings(DataSeriesType type, Brush color, Brush negativeColor, DataSeriesStyle style = DataSeriesStyle.Line, LineDashStyle dashStyle = LineDashStyle.Solid, float width = 2.0f, DataSeriesRendererSettings.CapabilitiesEnum capabilities = DataSeriesRendererSettings.CapabilitiesEnum.None, ICollection<string> excludedProperties = null) {
            var properties = excludedProperties != null ? excludedProperties.ToArray() : null;
            var settings = new DataSeriesRendererSettings {
                ExcludedProperties = properties,
                Capabilities = capabilities,
                UsePositiveNegativeColors = true,
                ColorStandard = color,
                ColorNegative = negativeColor,
                Style = style,
                DashStyle = dashStyle,
                Width = width,
            };
            return SetDataSeriesSettings(type, settings);
        }

        #endregion
    }
}
