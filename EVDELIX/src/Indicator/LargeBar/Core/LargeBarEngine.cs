#region Using declarations
using System;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using EVDELIX.Core;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.LargeBar.Classes;
using EVDELIX.Indicator.LargeBar.Events;
using EVDELIX.Util;
#endregion

namespace EVDELIX.Indicator.LargeBar.Core
{
    internal delegate void LargeBarNewEventHandler(LargeBarEventArgs e);

	/// <summary>
	/// Large bar engine implementation. 
	/// </summary>
	/// <see cref="EVDELIX.Core.EngineBase"/>
	internal class LargeBarEngine : EngineBase<LargeBarParameters>
	{
		Tick largeBar;
		double largeBarRange;
		double largeBarRequiredRange;
		FiboIbCore fibo;

		/// <summary>
		/// Occurs when new large bar is found. 
		/// </summary>
		public event LargeBarNewEventHandler NewLargeBar;
		
		/// <value>Returns found large bar</value>
		public Tick LargeBar
		{
			get { return largeBar; }
		}
		
		/// <value>Returns found large bar range</value>
		public double LargeBarRange
		{
			get { return largeBarRange; }
		}
		
		/// <value>Returns fibo object</value>
		public FiboIbCore Fibo
		{
			get { return fibo; }
		}
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="source">Source object</param>
		/// <param name="parameters">Source object parameters</param>
		/// <param name="licenseCheckProducts">Products for licensing check</param>
		/// <see cref="EVDELIX.Core.EngineBase"/>
		public LargeBarEngine(NinjaScriptBaseSource source, LargeBarParameters parameters, Product[] licenseCheckProducts = null) : base(source, parameters, licenseCheckProducts)
		{
		}

		/// <summary>
		/// Free engine resources. 
		/// </summary>
		internal override void Free()
		{
			Disposer.FreeObject(largeBar);
			largeBar = null;
			
			Disposer.FreeObject(fibo);
			fibo = null;
			
			base.Free();
		}
		
		/// <summary>
		/// On parameters property changed handler method. 
		/// </summary>
		/// <param name="propertyName">Changed parameters property name</param>
		/// <see cref="EVDELIX.Core.EngineBase"/>
		protected override void onPropertyChangedHandler(string propertyName)
		{
			base.onPropertyChangedHandler(propertyName);
			
			// The fibo levels are rebuilt only once bars exist; this rebuild spans the kept large bar,
			// or the bar read by the no-argument Bars.GetLow and Bars.GetHigh when none is kept.
			if (IsProperty(propertyName, Resource.FiboLevelsKeys, TextComparator.RegExp) && CurrentBarIndex >= 0)
			{
				fibo = new FiboIbCore(Parameters.FiboLevelsKeys, largeBar?.Low ?? Bars.GetLow(), largeBar?.High ?? Bars.GetHigh(), this);
			}
		}
		
		/// <summary>
		/// Clear internal data method. 
		/// </summary>
		void Clear()
		{
			largeBarRange = 0D;
			largeBarRequiredRange = 0D;
			Disposer.FreeObject(largeBar);
			largeBar = null;		
			Disposer.FreeObject(fibo);
			fibo = null;
			// Listeners are told of the reset with a null bar and fibo and a zero range.
			callNewLargeBarEvent();
		}
		
		/// <summary>
		/// On license method. 
		/// </summary>
		/// <param name="licensed">Licensed flag</param>
		/// <returns>True if license is valid</returns>
		/// <seealso cref="EVDELIX.Core.EngineBase"/>
		protected override bool onExternalLicenseCheck(ref bool licensed)
		{
			// No license needed
			licensed = true;     
			return true;
		}

		/// <summary>
		/// On start method. 
		/// </summary>
		/// <returns>True if success</returns>
		/// <see cref="EVDELIX.Core.EngineBase"/>
		protected override bool onStart()
		{
			if (!base.onStart())
				return false;

			Clear();
			return true;
		}
		
		/// <summary>
		/// On stop method. 
		/// </summary>
		/// <see cref="EVDELIX.Core.EngineBase"/>
		protected override void onStop()
		{
			// Clearing before the base stop lets listeners get the reset event while the engine is
			// still running.
			Clear();
			base.onStop();
		}
		
		/// <summary>
		/// Handler method for new session. 
		/// </summary>
		/// <param name="tick">Object to be calculated</param>
		/// <param name="sessionData">Session data</param>
		/// <see cref="EVDELIX.Core.EngineBase"/> 
		protected override void onNewSession(Tick tick, SessionTimes sessionData)
		{
			base.onNewSession(tick, sessionData);

			// Clear only at the session start
			if (Parameters.CalculationMode == LargeBarCalculationMode.SessionMaxRange)
				Clear();
		}
		
		/// <summary>
		/// On new bar handle method. 
		/// </summary>
		/// <param name="tick">Object to be calculated</param>
		/// <see cref="EVDELIX.Core.EngineBase"/>	
		protected override void onNewBar(Tick tick)
		{
			base.onNewBar(tick);

			if (!IsBarInSession)
				return;

			if (Parameters.CalculationMode == LargeBarCalculationMode.SessionMaxRange)
			{
				// In session mode the threshold carries the largest range seen so far, so a later
				// bar must exceed every earlier bar of the session.
				largeBarRequiredRange = Math.Max(largeBarRequiredRange, largeBarRange);
				return;
			}

			if (Parameters.CalculationMode != LargeBarCalculationMode.AverageRange)
				return;

			// Average range mode re-picks the large bar each bar: the previous one is dropped and
			// the threshold is rebuilt from the bars before the new one.
			largeBar = null;
			largeBarRange = 0D;
			largeBarRequiredRange = 0D;

			double range = 0D;
			int barsCount = 0;
			// Offsets -1 down to -BarsBackCount skip the forming bar; the loop stops early at the
			// first unset bar, so the average may use fewer bars than requested.
			for (int i = -1; i >= -Parameters.BarsBackCount; i--)
			{
				if (!Bars.IsSet(i))
					break;

				range += InstrumentPrice.Range(Bars.GetLow(i), Bars.GetHigh(i));
				barsCount++;
			}
			
			// With no history the threshold stays zero, so any bar with a positive range counts as
			// large.
			if (barsCount == 0)
				return;
			
			// Example: ranges summing to 30 over 3 bars with PercentSize 150 give a threshold of
			// 10 * 1.5 = 15.
			largeBarRequiredRange = range != 0D ? range / barsCount * (Parameters.PercentSize / 100D) : 0D;
		}
		
		/// <summary>
		/// On new tick handle method. 
		/// </summary>
		/// <param name="tick">Object to be calculated</param>
		/// <see cref="EVDELIX.Core.EngineBase"/>	
		protected override void onProcessTick(Tick tick)
		{
			base.onProcessTick(tick);

			Tick currentBar = (Tick)Bars.CurrentBar;
			double newRange = InstrumentPrice.Range(currentBar.Low, currentBar.High);
			// A bar must beat both the mode threshold and the current large bar's range, so equal
			// ranges never replace the kept bar and the event fires only on strict growth.
			if (newRange <= largeBarRequiredRange || newRange <= largeBarRange)
				return;

			largeBar = currentBar;
			fibo = new FiboIbCore(Parameters.FiboLevelsKeys, currentBar.Low, currentBar.High, this);

			largeBarRange = InstrumentPrice.Range(currentBar.Low, currentBar.High);
			fibo.Low = currentBar.Low;
			fibo.High = currentBar.High;

			callNewLargeBarEvent();
		}

		/// <summary>
		/// Call new large bar event method. 
		/// </summary>
		void callNewLargeBarEvent()
		{
			LargeBarNewEventHandler newLargeBar = NewLargeBar;
			if (newLargeBar != null)
				newLargeBar(new LargeBarEventArgs(largeBar, fibo, InstrumentPrice.Distance(largeBarRange)));
		}
	}
}
