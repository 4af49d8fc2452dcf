using EVDELIX.Core.Render;
using EVDELIX.Common;
using EVDELIX.Core;
using NinjaTrader.Core;
using NinjaTrader.Gui;
using EVDELIX.Indicator.SyroVex.Core;

namespace EVDELIX.Indicator.SyroVex.Render
{
	/// <summary>
	/// Adds nothing to the base; it only binds the SyroVex parameter and engine types.
	/// </summary>
	internal class SyroVexRendererParameters : RendererParametersBase<SyroVexParameters, SyroVexEngine>
	{
		public SyroVexRendererParameters(SyroVexParameters parameters) : base(parameters) { }
	}
}
