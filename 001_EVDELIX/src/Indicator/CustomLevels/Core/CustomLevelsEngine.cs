using EVDELIX.Common;
using EVDELIX.Core;

namespace EVDELIX.Indicator.CustomLevels.Core
{
    /// <summary>
    /// Custom levels engine: serves the instrument's levels from the custom level manager.
    /// </summary>
    internal class CustomLevelsEngine : EngineBase<CustomLevelsParameters>
    {
        public CustomLevelsEngine(NinjaScriptBaseSource source, CustomLevelsParameters parameters, Product[] licenseCheckProducts = null)
            : base(source, parameters, licenseCheckProducts)
        {
        }
    }
}
