/*
 * Converts alert priorities between this library's AlertPriority and NinjaTrader's Priority in
 * both directions; each direction maps High to High and Low to Low, and sends Medium, plus any
 * value outside the named cases, to Medium.
 */
#region Using declarations
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using EVDELIX.Util.Serializer;
using EVDELIX.Util;
using NinjaTrader.Cbi;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.SuperDom;
using NinjaTrader.NinjaScript.DrawingTools;
using EVDELIX.Common.Condition;

#endregion

using NinjaTrader.NinjaScript;

namespace EVDELIX.Common.Condition
{
	public static class AlertPriorityExtensions
	{
		public static NinjaTrader.NinjaScript.Priority ToNTPriority(this AlertPriority value)
		{
			switch(value)
			{
			case AlertPriority.High:
				return NinjaTrader.NinjaScript.Priority.High;
			case AlertPriority.Low:
				return NinjaTrader.NinjaScript.Priority.Low;
			// The default label is stacked with Medium, so an undefined or out-of-range enum value
			// falls back to Medium instead of throwing.
			default:
			case AlertPriority.Medium:
				return NinjaTrader.NinjaScript.Priority.Medium;
			}
		}
		
		public static AlertPriority ToAlertPriority(this NinjaTrader.NinjaScript.Priority value)
		{
			switch(value)
			{
			case NinjaTrader.NinjaScript.Priority.High:
				return AlertPriority.High;
			case NinjaTrader.NinjaScript.Priority.Low:
				return AlertPriority.Low;
			// Mirrors the other direction: any Priority that is not High or Low becomes Medium.
			default:
			case NinjaTrader.NinjaScript.Priority.Medium:
				return AlertPriority.Medium;
			}
		}
	}
}
