/*
 * Computes a Market Analyzer column from pivot events raised by a price-action engine. The column
 * shows either whether a pivot is open or how many pivots closed. Event handlers write to pending
 * fields (newOpened, newClosedCount) while a bar builds. OnNewBar moves those pending values into
 * the displayed fields and resets them. In realtime mode, onSetCurrentValue copies the pending
 * values straight away, so the current bar's progress is visible. An optional type filter limits
 * counting to one pivot type.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core;
using EVDELIX.Core.MarketAnalyzer;
using EVDELIX.Indicator.Core;
using EVDELIX.Indicator.Core.Events;
using EVDELIX.Indicator.PriceAction;
using EVDELIX.Indicator.PriceAction.Core;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Indicator.PriceAction.Events;
using EVDELIX.Util.Extensions;
#endregion

//This namespace holds Market Analyzer columns in this folder and is required. Do not change it. 
namespace NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo
{
	/// <summary>
	/// Column state resets through onClear, and the engine is wired up in onRegisterEngine before
	/// any pivot event arrives.
	/// </summary>
	public class TC_Pivot : EVDELIX.Core.MarketAnalyzer.MarketProfitPackMarketAnalyzerColumnBase
	{
		#region Import members

		internal PriceActionParameters Parameters
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => (PriceActionParameters) base.Parameters;
		}
		internal PriceActionEngine Engine
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => (PriceActionEngine) base.Engine;
		}
		[TypeConverter("EVDELIX.Util.Converter.EnumDataConverter")]
		public enum ColumnValueType
		{
			[Data("Opened")]
			IsOpened,
			[Data("Closed #")]
			ClosedCount,

		}

		[Display(GroupName = "(1) Settings", Name = "Value type", Order = 1)]
		[CustomCopy(true)]
		public ColumnValueType ValueType { get; set; }

		[CustomCopy(true)]
		[Display(GroupName = "(1) Settings", Name = "Type filtering", Order = 2)]
		[RefreshProperties(RefreshProperties.All)]
		public bool TypeFiltering { get; set; }

		[Display(GroupName = "(1) Settings", Name = "Pivot type", Order = 3)]
		[CustomCopy(true)]
		[DynamicProperty]
		public PivotType PivotType { get; set; }

		[Display(GroupName = "(1) Settings", Name = "Realtime", Order = 900)]
		[CustomCopy(true)]
		public bool IsRealtime { get; set; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override IEngineParameters onCreateParameters()
		{
			// The engine is set up for pivots only: it reads indicator bars, skips IB, volume
			// profile and gap work, and ignores sessions when finding pivots.
			PriceActionParameters parameters = new PriceActionParameters();

			parameters.HistoricalDataSource = HistoricalDataSource.IndicatorBars;
			parameters.CalculateIb = false;
			parameters.CalculateVolumeProfile = false;
			parameters.CalculateGap = false;
			parameters.CalculatePivot = true;
			parameters.PivotIgnoreSession = true;
			return parameters;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override IEngine onCreateEngine()
		{
			// Builds the engine from the column's Source and the parameters made in
			// onCreateParameters, tagged with the license product code.
			return new PriceActionEngine(Source, Parameters, new Product[] { LicenseProductCode });
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onSetDefaultValues()
		{
			base.onSetDefaultValues();

			// The column starts at 0 until the first bar's values are committed.
			defaultCalculated = true;
			defaultValue = 0;		
			IsDataSeriesRequired = true;
			IsTickReplay = false;
			ValueType = ColumnValueType.IsOpened;
			TypeFiltering = false;
			PivotType = PivotType.Low;
			IsRealtime = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onClear()
		{
			base.onClear();

			// Clear resets both the shown and the pending state, so stale pivot counts never carry
			// into a reload.
			closedCount = 0;
			opened = false;
			newOpened = false;
			newClosedCount = 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onRegisterEngine()
		{
			base.onRegisterEngine();
			Engine.NewBar += OnNewBar;
			Engine.PivotOpened += OnPivotOpened;
			Engine.PivotEnded += OnPivotEnded;
			// Realtime mode counts pivots one by one as each closes. Otherwise it adds up the
			// batches that PivotsClosed delivers.
			if (IsRealtime == true)
				Engine.PivotClosed += OnPivotClosed;
			else
				Engine.PivotsClosed += OnPivotsClosed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onUnregisterEngine()
		{
			Engine.NewBar -= OnNewBar;
			Engine.PivotOpened -= OnPivotOpened;
			Engine.PivotEnded -= OnPivotEnded;
			// Both close handlers are removed because only one was attached. Removing a handler
			// that was never attached to a C# event has no effect.
			Engine.PivotClosed -= OnPivotClosed;
			Engine.PivotsClosed -= OnPivotsClosed;
			base.onUnregisterEngine();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnNewBar(EngineNewBarEventArgs args)
		{
			// Commits the finished bar's values and starts a new bar at zero. For example, two
			// closes during a bar make closedCount 2, and newClosedCount goes back to 0.
			closedCount = newClosedCount;
			opened = newOpened;
			newOpened = false;
			newClosedCount = 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onAfterDataProcessing()
		{
			base.onAfterDataProcessing();
			UpdateResult();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onSetCurrentValue()
		{
			// In realtime mode the pending values are shown at once instead of waiting for the
			// next bar.
			if (IsRealtime == true)
			{
				opened = newOpened;
				closedCount = newClosedCount;
			}

			switch (ValueType)
			{
				case ColumnValueType.IsOpened:
					SetCurrentValue(opened, false);
					return;

				case ColumnValueType.ClosedCount:
					SetCurrentValue(closedCount);
					return;

				default:
					return;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnPivotOpened(PivotEventArgs args)
		{
			if (args == null)
			{
				// A null event is treated as an engine reset, and the whole column state is
				// cleared.
				Clear();
				return;
			}
			// When filtering is on, only pivots of the chosen PivotType change the column.
			if (TypeFiltering && args.Type != PivotType)
				return;
			newOpened = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnPivotEnded(PivotEventArgs args)
		{
			if (args == null)
			{
				Clear();
				return;
			}
			if (TypeFiltering && args.Type != PivotType)
				return;
			
			// Ending a pivot clears only the pending open flag, so the change appears once
			// committed, or at once in realtime mode.
			newOpened = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnPivotClosed(PivotEventArgs args)
		{
			if (args == null)
			{
				Clear();
				return;
			}
			// A closed pivot with no Source is treated like a reset as well.
			if (args.Source == null)
			{
				Clear();
				return;
			}
			if (TypeFiltering && args.Type != PivotType)
				return;

			newClosedCount++;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnPivotsClosed(PivotsCloseEventArgs args)
		{
			// For example, with filtering on Low and a batch of three pivots of which two are Low,
			// the pending count rises by 2.
			newClosedCount += TypeFiltering ? args.Pivots.Where(x => x.Type == PivotType).Count() : args.Pivots.Count();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override string onColumnGetValueText()
		{
			switch (ValueType)
			{
				case ColumnValueType.IsOpened:
					// The open flag is shown as Yes/No, while the closed count is shown as a plain
					// number.
					return FormatValue(FormatType.YesNo);

				case ColumnValueType.ClosedCount:
					return FormatValue(FormatType.Value);

				default:
					return string.Empty;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool onIsPropertyVisible(string property)
		{
			// The PivotType setting is shown only while TypeFiltering is on. RefreshProperties on
			// TypeFiltering makes the grid query this again when it changes.
			return property == "PivotType" ? TypeFiltering : base.onIsPropertyVisible(property);
		}
		#endregion

		#region Properties

		public static Product LicenseProductCode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => Product.TraderCop;
		}

		public static string LicenseProductName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => Product.TraderCop.GetLabel();
		}

		#endregion

		#region Variables

			/// <summary>
			/// Displayed values come first, then their pending counterparts for the bar in
			/// progress.
			/// </summary>
			int closedCount;
			int newClosedCount;
			bool opened;
			bool newOpened;
		#endregion 
	}
}
