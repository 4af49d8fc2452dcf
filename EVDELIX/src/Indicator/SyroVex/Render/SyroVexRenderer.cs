/*
 * Renderer for the SyroVex engine that adds only its rendering chain, drawing the indicator part
 * and then the messages part; the engine and parameters go to the base class.
 */
using System.Windows;
using EVDELIX.Indicator.SyroVex.Core;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Data;
using NinjaTrader.Core.FloatingPoint;
using EVDELIX.Core;
using EVDELIX.Core.Render;
using System.Runtime.CompilerServices;

namespace EVDELIX.Indicator.SyroVex.Render
{
	internal class SyroVexRenderer : RendererBase<SyroVexEngine, SyroVexRendererParameters>
	{
		protected override RenderingChainPart[] RenderingChain
		{
			get
			{
				// Each read of the property builds a new array.
				return new RenderingChainPart[]
				{
					RenderingChainPart.Indicator,
					RenderingChainPart.Messages,
				};
			}
		}

		public SyroVexRenderer(SyroVexEngine engine, SyroVexRendererParameters parameters) : base(engine, parameters)
		{
		}
	}
}
