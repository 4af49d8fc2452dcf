/*
 * Exposes an order-flow marker indicator to NinjaTrader as a thin settings shell that keeps no
 * state of its own. Each public setting reads and writes straight through to one of two parameter
 * objects held by the base class. Four factory overrides build the parameter objects, the engine
 * and the renderer. The typed accessors cast the base members, and the factories read those
 * accessors, so the engine parameters must already be stored in the base before the renderer
 * parameters or the engine are built. The engine and the renderer parameters must in turn exist
 * before the renderer is built.
 */
using EVDELIX.Core;
using EVDELIX.Core.Indicator;
using EVDELIX.Core.Render;
using EVDELIX.Indicator.OrderFlowMarkers.Classes;
using EVDELIX.Indicator.OrderFlowMarkers.Core;
using EVDELIX.Indicator.OrderFlowMarkers.Render;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EVDELIX.Gui.VisualSettings;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.DrawingTools;
using System.Windows.Media.TextFormatting;
using NinjaTrader.Cbi;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using EVDELIX.Gui;
using System.Diagnostics;
using EVDELIX.Util;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using NinjaTrader.Gui.Tools;
using SharpDX;
using NinjaTrader.Data;
using EVDELIX.Util.Serializer;

#region NinjaScript generated code. Neither change nor remove.

namespace NinjaTrader.NinjaScript.Indicators
{
	namespace	Altezo
	{
		/// <summary>
		/// Every property and factory here goes through members inherited from
		/// MarketProfitPackIndicatorBase, so any new setting needs a backing field on one of the
		/// two parameter classes.
		/// </summary>
		public class EVDELIX_OrderFlowMarkers : MarketProfitPackIndicatorBase
		{
			#region Parameters

			/// <summary>
			/// The settings in the "(1) Settings" group are forwarded to the engine-side Parameters
			/// object.
			/// </summary>
			[Display(GroupName = "(1) Settings", Name = "Price per level multiplicator", Order = 1)]
			[VisualSettings(false)]
			public int PricePerLevelMultiplicator
			{
				get
				{
					return Parameters.PricePerLevelMultiplicator;
				}
				set
				{
					Parameters.PricePerLevelMultiplicator = value;
				}
			}

			[Display(GroupName = "(1) Settings", Name = "Trade placement mode", Order = 2)]
			[VisualSettings(false)]
			public TradePlacementMode TradePlacementMode
			{
				get
				{
					return Parameters.TradePlacementMode;
				}
	
				set
				{
					Parameters.TradePlacementMode = value;
				}
			}

			[Display(GroupName = "(1) Settings", Name = "Process historical data", Order = 900)]
			[VisualSettings(false)]
			public bool ProcessHistoricalData
			{
				get
				{
					return Parameters.ProcessHistoricalData;
				}
				set
				{
					Parameters.ProcessHistoricalData = value;
				}
			}

			/// <summary>
			/// The minimal trade, maximal trade mode and maximal trade settings write into the
			/// engine parameters, even though they share the "Filter settings" group with the
			/// display options below.
			/// </summary>
			[Display(GroupName = "Filter settings", Name = "Minimal trade", Order = 1)]
			[VisualSettings(false)]
			public int MinimalTrade
			{
				get
				{
					return Parameters.MinimalTrade;
				}
				set
				{
					Parameters.MinimalTrade = value;
				}
			}

			[Display(GroupName = "Filter settings", Name = "Maximal trade mode", Order = 2)]
			public FilterTradeMode MaximalTradeMode
			{
				get
				{
					return Parameters.MaximalTradeMode;
				}
				set
				{
					Parameters.MaximalTradeMode = value;
				}
			}

			[Display(GroupName = "Filter settings", Name = "Maximal trade", Order = 3)]
			public int MaximalTrade
			{
				get
				{
					return Parameters.MaximalTrade;
				}
				set
				{
					Parameters.MaximalTrade = value;
				}
			}

			/// <summary>
			/// From this property to the end of the group, values go to RendererParameters rather
			/// than to the engine parameters.
			/// </summary>
			[Display(GroupName = "Filter settings", Name = "Minimal mark size", Order = 4)]
			public int MinimalMarkSize
			{
				get
				{
					return RendererParameters.MinimalMarkSize;
				}
				set
				{
					RendererParameters.MinimalMarkSize = value;
				}
			}

			[Display(GroupName = "Filter settings", Name = "Maximal mark size", Order = 5)]
			public int MaximalMarkSize
			{
				get
				{
					return RendererParameters.MaximalMarkSize;
				}
				set
				{
					RendererParameters.MaximalMarkSize = value;
				}
			}

			[Display(GroupName = "Filter settings", Name = "Show trades", Order = 6)]
			public bool ShowTrades
			{
				get
				{
					return RendererParameters.ShowTrades;
				}
				set
				{
					RendererParameters.ShowTrades = value;
				}
			}

			[Display(GroupName = "Filter settings", Name = "Show guide line", Order = 7)]
			public bool ShowGuideLine
			{
				get
				{
					return RendererParameters.ShowGuideLine;
				}
				set
				{
					RendererParameters.ShowGuideLine = value;
				}
			}

			[Display(GroupName = "Filter settings", Name = "Mark distance", Order = 8)]
			public int MarkDistance
			{
				get
				{
					return RendererParameters.MarkDistance;
				}
				set
				{
					RendererParameters.MarkDistance = value;
				}
			}

			/// <summary>
			/// The brush is kept out of XML, and XmlAskTradesColor stores it as a string in its
			/// place.
			/// </summary>
			[XmlIgnore()]
			[Display(GroupName = "Filter settings", Name = "Ask trades color", Order = 9)]
			[VisualSettings()]
			public Brush AskTradesColor
			{
				get
				{
					return RendererParameters.AskTradesColor;
				}
				set
				{
					RendererParameters.AskTradesColor = value;
				}
			}

			/// <summary>
			/// This string twin is hidden from the property grid but saved under the element name
			/// AskTradesColor. Its setter goes through AskTradesColor, so a loaded value ends up in
			/// RendererParameters.
			/// </summary>
			[XmlElement("AskTradesColor")]
			[Browsable(false)]
			public string XmlAskTradesColor
			{
				get
				{
					return BrushSerializer.ToString(AskTradesColor);
				}
				set
				{
					AskTradesColor = BrushSerializer.FromString(value);
				}
			}

			/// <summary>
			/// Uses the same split as the ask color: the brush is ignored by XML and saved through
			/// XmlBidTradesColor.
			/// </summary>
			[XmlIgnore()]
			[Display(GroupName = "Filter settings", Name = "Bid trades color", Order = 10)]
			[VisualSettings()]
			public Brush BidTradesColor
			{
				get
				{
					return RendererParameters.BidTradesColor;
				}
				set
				{
					RendererParameters.BidTradesColor = value;
				}
			}

			[XmlElement("BidTradesColor")]
			[Browsable(false)]
			public string XmlBidTradesColor
			{
				get
				{
					return BrushSerializer.ToString(BidTradesColor);
				}
				set
				{
					BidTradesColor = BrushSerializer.FromString(value);
				}
			}

			/// <summary>
			/// Uses the same split again: the brush is ignored by XML and saved through
			/// XmlTradesTextColor.
			/// </summary>
			[XmlIgnore()]
			[Display(GroupName = "Filter settings", Name = "Trades text color", Order = 11)]
			[VisualSettings()]
			public Brush TradesTextColor
			{
				get
				{
					return RendererParameters.TradesTextColor;
				}
				set
				{
					RendererParameters.TradesTextColor = value;
				}
			}

			[XmlElement("TradesTextColor")]
			[Browsable(false)]
			public string XmlTradesTextColor
			{
				get
				{
					return BrushSerializer.ToString(TradesTextColor);
				}
				set
				{
					TradesTextColor = BrushSerializer.FromString(value);
				}
			}

			[Display(GroupName = "Filter settings", Name = "Use time range", Order = 12)]
			[VisualSettings()]
			public bool UseTimeRange
			{
				get
				{
					return RendererParameters.UseTimeRange;
				}
				set
				{
					RendererParameters.UseTimeRange = value;
				}
			}

			/// <summary>
			/// Uses NinjaTrader's time editor key, so the property grid edits only the time part of
			/// this DateTime.
			/// </summary>
			[VisualSettings(ExtendedType = VisualSettingsExtendedType.Time)]
			[PropertyEditor("NinjaTrader.Gui.Tools.TimeEditorKey")]
			[Display(GroupName = "Filter settings", Name = "Start time", Order = 13)]
			public DateTime StartTime
			{
				get
				{
					return RendererParameters.StartTime;
				}
				set
				{
					RendererParameters.StartTime = value;
				}
			}

			[VisualSettings(ExtendedType = VisualSettingsExtendedType.Time)]
			[PropertyEditor("NinjaTrader.Gui.Tools.TimeEditorKey")]
			[Display(GroupName = "Filter settings", Name = "End time", Order = 14)]
			public DateTime EndTime
			{
				get
				{
					return RendererParameters.EndTime;
				}
				set
				{
					RendererParameters.EndTime = value;
				}
			}

			/// <summary>
			/// Shadows the base member with a typed view. The cast throws InvalidCastException
			/// unless the base holds the object from onCreateParameters.
			/// </summary>
			internal OrderFlowMarkersParameters Parameters
			{
				get
				{
					return (OrderFlowMarkersParameters)base.Parameters;
				}
			}
			/// <summary>
			/// The cast holds only if the base stores the object returned by onCreateEngine.
			/// </summary>
			internal OrderFlowMarkersEngine Engine
			{
				get
				{
					return (OrderFlowMarkersEngine)base.Engine;
				}
			}

			/// <summary>
			/// The cast holds only if the base stores the object returned by
			/// onCreateRendererParameters.
			/// </summary>
			internal OrderFlowMarkersRendererParameters RendererParameters
			{
				get
				{
					return (OrderFlowMarkersRendererParameters)base.RendererParameters;
				}
			}

			internal OrderFlowMarkersRenderer Renderer
			{
				get
				{
					return (OrderFlowMarkersRenderer)base.Renderer;
				}
			}
			#endregion

			#region Construct

			#endregion

			#region Protected methods	

			/// <summary>
			/// This is the start of the factory chain; every later factory reads the result of this
			/// one through the Parameters accessor.
			/// </summary>
			internal override IEngineParameters onCreateParameters()
			{
				return new OrderFlowMarkersParameters();
			}

			internal override EVDELIX.Core.IEngine onCreateEngine()
			{
				// The engine receives the indicator's Source series together with the parameter
				// object reached through the Parameters accessor.
				return new OrderFlowMarkersEngine(Source, Parameters);
			}

			internal override IRendererParameters onCreateRendererParameters()
			{
				// Reading Parameters here means base.Parameters must already be assigned, or the
				// cast fails on null-derived state.
				return new OrderFlowMarkersRendererParameters(Parameters);
			}

			internal override IRenderer onCreateRenderer()
			{
				// Both arguments come through the typed accessors, so the engine and the renderer
				// parameters must both have been created before this call.
				return new OrderFlowMarkersRenderer(Engine, RendererParameters);
			}

			/// <summary>
			/// Adds no cleanup of its own and defers teardown entirely to the base class.
			/// </summary>
			protected override void onStateTerminated()
			{
				base.onStateTerminated();
			}

			#endregion
		}
	}
}

#endregion
