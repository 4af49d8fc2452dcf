/*
 * Carries the data for one large-bar event: the bar as a Tick, its FiboIbCore and an integer
 * range, all fixed at construction.
 */
using System;

using System.ComponentModel.DataAnnotations;
using EVDELIX;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Core.Indicator;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using NinjaTrader.Data;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.Indicators;
using IO = System.IO;
using NtData = NinjaTrader.Data;
using SIO = System.IO;
using SWM = System.Windows.Media;
using DX = SharpDX;
using EVDELIX.Util;
using SharpDX.Direct2D1;
using EVDELIX.Indicator.LargeBar;
using EVDELIX.Indicator.LargeBar.Core;

namespace EVDELIX.Indicator.LargeBar.Events
{
	internal class LargeBarEventArgs : TimeStampedEventArgs
	{
		public Tick Bar { get; private set; }

		public FiboIbCore Fibo { get; private set; }

		public int Range { get; private set; }

		/// <summary>
		/// The arguments are stored as given, with no null checks, so Bar or Fibo is null whenever
		/// the caller passes null; the private setters keep all three values unchanged afterwards.
		/// </summary>
		public LargeBarEventArgs(Tick bar, FiboIbCore fibo, int range)
		{
			Bar = bar;
			Fibo = fibo;
			Range = range;
		}
	}
}
