/*
 * Wires a volume-profile indicator into NinjaTrader by overriding the base class's factory
 * methods, which build the engine parameters, engine, renderer parameters and renderer, each new
 * object taking the earlier ones as input. The class declares no fields. Most public properties
 * pass straight through to Parameters (engine side) or RendererParameters (display side). Nineteen
 * data series types each get a plot, a display-settings property saved under the enum member's
 * name, and a read-only list of computed values read from the engine. Whether a property appears
 * in the property grid depends on the POC/VA calculation flags and the cumulative-profile flag;
 * any other property is decided by the base class.
 */
#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using System.Xml.Serialization;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Core;
using EVDELIX.Core.Indicator;
using EVDELIX.Core.Render;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.VwapMarketProfile.Core;
using EVDELIX.Indicator.VwapMarketProfile.Render;
using EVDELIX.Util.Serializer;
using NinjaTrader.Cbi;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;
using NinjaTrader.Data;
using EVDELIX.Common;
using EVDELIX.Util.Extensions;
#endregion

namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
	/// <summary>
	/// Market profit pack VWAP market profile indicator
	/// </summary>
	public class EVDELIX_VwapMarketProfile : MarketProfitPackIndicatorBase
	{
		/// <summary>
		/// The four typed accessors cast what the base class holds to this indicator's concrete
		/// types. They assume the base stores the objects returned by the onCreate* overrides
		/// below; any other type there throws InvalidCastException, and a null passes through the
		/// cast as null.
		/// </summary>
		internal new VwapMarketProfileParameters Parameters => (VwapMarketProfileParameters)base.Parameters;
		internal new VwapMarketProfileEngine Engine => (VwapMarketProfileEngine)base.Engine;
		internal new VwapMarketProfileRendererParameters RendererParameters => (VwapMarketProfileRendererParameters)base.RendererParameters;
		internal new VwapMarketProfileRenderer Renderer => (VwapMarketProfileRenderer)base.Renderer;

		/// <summary>
		/// Static, so it can be read without an instance; it always returns the same enum member.
		/// </summary>
		public static Product LicenseProductCode => Product.VwapMarketProfile;

		/// <summary>
		/// Derived from LicenseProductCode through the GetLabel extension, so the two always refer
		/// to the same product.
		/// </summary>
		public static string LicenseProductName => LicenseProductCode.GetLabel();

		/// <summary>
		/// Base defaults run first, so the DisplayInDataBox assignment that follows overrides any
		/// value the base sets.
		/// </summary>
		protected override void onStateSetDefaults()
		{
			base.onStateSetDefaults();
			DisplayInDataBox = true;
		}

		/// <summary>
		/// Only the engine-side settings object is created here; every property that reads or
		/// writes Parameters goes through it once the base has stored it.
		/// </summary>
		internal override EVDELIX.Core.IEngineParameters onCreateParameters() => new VwapMarketProfileParameters();
		/// <summary>
		/// Reads Parameters, so the base must already hold the parameters object when it calls
		/// this; otherwise the engine receives null. The third argument is passed as null.
		/// </summary>
		internal override EVDELIX.Core.IEngine onCreateEngine() => new VwapMarketProfileEngine(Source, Parameters, null);
		/// <summary>
		/// The renderer parameters are built from the engine parameters, so they too must exist
		/// before this call.
		/// </summary>
		internal override IRendererParameters onCreateRendererParameters() => new VwapMarketProfileRendererParameters(Parameters);
		/// <summary>
		/// Takes both Engine and RendererParameters, so it depends on both earlier factories having
		/// run; the engine passed in is the one whose DataSeries the value properties below read.
		/// </summary>
		internal override IRenderer onCreateRenderer() => new VwapMarketProfileRenderer(Engine, RendererParameters);

		/// <summary>
		/// Base series are added first, and the plots below follow them.
		/// </summary>
		protected override void onCreateAllUsedDataSeries()
		{
			base.onCreateAllUsedDataSeries();
			// Adds one unnamed plot per DataSeriesType, 19 in all: twelve session and profile
			// levels, then seven Last* counterparts. Each type here has a matching settings
			// property and a matching value list below, so adding a type means adding it in all
			// three places.
			AddNewPlot(DataSeriesType.SessionOpen, "");
			AddNewPlot(DataSeriesType.SessionLow, "");
			AddNewPlot(DataSeriesType.SessionHigh, "");
			AddNewPlot(DataSeriesType.OpenRangeLow, "");
			AddNewPlot(DataSeriesType.OpenRangeHigh, "");
			AddNewPlot(DataSeriesType.Poc, "");
			AddNewPlot(DataSeriesType.Mean, "");
			AddNewPlot(DataSeriesType.VaMean, "");
			AddNewPlot(DataSeriesType.Va1Low, "");
			AddNewPlot(DataSeriesType.Va1High, "");
			AddNewPlot(DataSeriesType.Va2Low, "");
			AddNewPlot(DataSeriesType.Va2High, "");
			AddNewPlot(DataSeriesType.LastPoc, "");
			AddNewPlot(DataSeriesType.LastMean, "");
			AddNewPlot(DataSeriesType.LastVaMean, "");
			AddNewPlot(DataSeriesType.LastVa1Low, "");
			AddNewPlot(DataSeriesType.LastVa1High, "");
			AddNewPlot(DataSeriesType.LastVa2Low, "");
			AddNewPlot(DataSeriesType.LastVa2High, "");
		}

		/// <summary>
		/// The XML element name "Session" differs from the property name, so saved settings load
		/// only under that element name.
		/// </summary>
		[XmlElement("Session")]
		[VisualSettings(false)]
		[Display(GroupName = "(1) Settings", Name = "Session", Order = 1)]
		public SessionSettings SessionSettings
		{
			get => Parameters.Session;
			set => Parameters.Session = value;
		}

		[VisualSettings]
		[Display(GroupName = "(1) Settings", Name = "Blank between sessions", Order = 2)]
		public bool BlankBetweenSessions
		{
			get => Parameters.BlankBetweenSessions;
			set => Parameters.BlankBetweenSessions = value;
		}

		/// <summary>
		/// The Range attribute declares 1 as the smallest allowed length; zero or negative minutes
		/// fall outside it.
		/// </summary>
		[VisualSettings(false)]
		[Range(1, int.MaxValue)]
		[Display(GroupName = "(1) Settings", Name = "Open Range length (min)", Order = 3)]
		public int OpenRangeLength
		{
			get => Parameters.OpenRangeLength;
			set => Parameters.OpenRangeLength = value;
		}

		[VisualSettings(false)]
		[Display(GroupName = "(1) Settings", Name = "Open Range from first session bar", Order = 4)]
		public bool OpenRangeFromFirstBar
		{
			get => Parameters.OpenRangeFromFirstBar;
			set => Parameters.OpenRangeFromFirstBar = value;
		}

		/// <summary>
		/// Also limited to 1 or more by Range, so the multiplier can never be zero.
		/// </summary>
		[VisualSettings(false)]
		[Range(1, int.MaxValue)]
		[Display(GroupName = "(1) Settings", Name = "Price per level multiplicator", Order = 5)]
		public int PricePerLevelMultiplicator
		{
			get => Parameters.PricePerLevelMultiplicator;
			set => Parameters.PricePerLevelMultiplicator = value;
		}

		/// <summary>
		/// RefreshProperties.All makes the property grid query every property again when this value
		/// changes, so visibility rules are evaluated anew; those rules are not in this class's
		/// switch and fall through to the base class.
		/// </summary>
		[VisualSettings(false)]
		[RefreshProperties(RefreshProperties.All)]
		[Display(GroupName = "(1) Settings", Name = "Process historical data", Order = 900)]
		public bool ProcessHistoricalData
		{
			get => Parameters.ProcessHistoricalData;
			set => Parameters.ProcessHistoricalData = value;
		}

		[VisualSettings(false)]
		[Display(GroupName = "(1) Settings", Name = "Historical data source", Order = 901)]
		public HistoricalDataSource HistoricalDataSource
		{
			get => Parameters.HistoricalDataSource;
			set => Parameters.HistoricalDataSource = value;
		}

		/// <summary>
		/// A change here refreshes the grid, so ColorFillVa1 appears or disappears at once,
		/// following the FillVa1 rule in onIsPropertyVisible.
		/// </summary>
		[VisualSettings]
		[RefreshProperties(RefreshProperties.All)]
		[Display(GroupName = "(2) Display", Name = "Fill VA #1", Order = 1)]
		public bool FillVa1
		{
			get => RendererParameters.FillVa1;
			set => RendererParameters.FillVa1 = value;
		}

		/// <summary>
		/// A Brush is not written to XML directly; XmlIgnore keeps it out, and XmlColorFillVa1
		/// below carries it.
		/// </summary>
		[XmlIgnore]
		[VisualSettings]
		[Display(GroupName = "(2) Display", Name = "Fill VA #1 color", Order = 2)]
		public Brush ColorFillVa1
		{
			get => RendererParameters.ColorFillVa1;
			set => RendererParameters.ColorFillVa1 = value;
		}

		/// <summary>
		/// Hidden from the grid by Browsable(false), this string form is what gets saved, under the
		/// element name "ColorFillVa1". The setter goes through ColorFillVa1, so a loaded value
		/// ends up in RendererParameters.
		/// </summary>
		[Browsable(false)]
		[XmlElement(nameof(ColorFillVa1))]
		public string XmlColorFillVa1
		{
			get => BrushSerializer.ToString(ColorFillVa1);
			set => ColorFillVa1 = (Brush)BrushSerializer.FromString(value);
		}

		/// <summary>
		/// Same refresh behavior as FillVa1, controlling whether ColorFillVa2 is shown.
		/// </summary>
		[VisualSettings]
		[RefreshProperties(RefreshProperties.All)]
		[Display(GroupName = "(2) Display", Name = "Fill VA #2", Order = 3)]
		public bool FillVa2
		{
			get => RendererParameters.FillVa2;
			set => RendererParameters.FillVa2 = value;
		}

		[XmlIgnore]
		[VisualSettings]
		[Display(GroupName = "(2) Display", Name = "Fill VA #2 color", Order = 4)]
		public Brush ColorFillVa2
		{
			get => RendererParameters.ColorFillVa2;
			set => RendererParameters.ColorFillVa2 = value;
		}

		[Browsable(false)]
		[XmlElement(nameof(ColorFillVa2))]
		public string XmlColorFillVa2
		{
			get => BrushSerializer.ToString(ColorFillVa2);
			set => ColorFillVa2 = (Brush)BrushSerializer.FromString(value);
		}

		/// <summary>
		/// Unlike its neighbours, this property has no VisualSettings attribute.
		/// </summary>
		[Display(GroupName = "(2) Display", Name = "Show sessions starts", Order = 999)]
		public bool ShowSessionsStarts
		{
			get => RendererParameters.ShowSessionsStarts;
			set => RendererParameters.ShowSessionsStarts = value;
		}

		/// <summary>
		/// Its Calculate* flags drive most of the visibility rules in onIsPropertyVisible: turning
		/// off a statistic hides both its current and its Last* series settings.
		/// </summary>
		[VisualSettings(false)]
		[Display(GroupName = "(3) Volume profile", Name = "POC/Mean/VA settings", Order = 1)]
		public PocVaStatisticsSettings PocVaSettings
		{
			get => Parameters.PocVaSettings;
			set => Parameters.PocVaSettings = value;
		}

		[VisualSettings]
		[Display(GroupName = "(3) Volume profile", Name = "Display settings", Order = 2)]
		public VolumeProfileRendererSettings VolumeProfileSettings
		{
			get => RendererParameters.VapSettings;
			set => RendererParameters.VapSettings = value;
		}

		/// <summary>
		/// Stored in RendererParameters as VapLastRight.
		/// </summary>
		[VisualSettings]
		[Display(GroupName = "(3) Volume profile", Name = "Last session profile at right", Order = 3)]
		public bool LastProfileAtRight
		{
			get => RendererParameters.VapLastRight;
			set => RendererParameters.VapLastRight = value;
		}

		/// <summary>
		/// Refreshes the grid on change, because the three cumulative-profile properties below are
		/// shown only while this is true.
		/// </summary>
		[VisualSettings(false)]
		[RefreshProperties(RefreshProperties.All)]
		[Display(GroupName = "(4) Cumulative volume profile", Name = "Calculate cumulative profile", Order = 1)]
		public bool CalculateCumulativeProfile
		{
			get => Parameters.CalculateCumulativeProfile;
			set => Parameters.CalculateCumulativeProfile = value;
		}

		/// <summary>
		/// At least 1 by Range, so a cumulative profile always covers one or more sessions.
		/// </summary>
		[VisualSettings(false)]
		[Range(1, int.MaxValue)]
		[Display(GroupName = "(4) Cumulative volume profile", Name = "Sessions count", Order = 2)]
		public int CumulativeProfileSessionsCount
		{
			get => Parameters.CumulativeProfileSessionsCount;
			set => Parameters.CumulativeProfileSessionsCount = value;
		}

		[VisualSettings(false)]
		[Display(GroupName = "(4) Cumulative volume profile", Name = "POC/Mean/VA settings", Order = 3)]
		public PocVaStatisticsSettings CumulativeProfilePocVaSettings
		{
			get => Parameters.CumulativePocVaSettings;
			set => Parameters.CumulativePocVaSettings = value;
		}

		[VisualSettings]
		[Display(GroupName = "(4) Cumulative volume profile", Name = "Display settings", Order = 4)]
		public VolumeProfileRendererSettings CumulativeProfileSettings
		{
			get => RendererParameters.CumulativeProfileSettings;
			set => RendererParameters.CumulativeProfileSettings = value;
		}

		/// <summary>
		/// Each data-series settings property reads from the DataSeriesSettings indexer but writes
		/// through SetDataSeriesSettings. Its XML element name is the enum member's name (here
		/// "SessionOpen"), not the property name, so renaming an enum member changes the element
		/// that saved settings are matched against.
		/// </summary>
		[XmlElement(nameof(DataSeriesType.SessionOpen))]
		[VisualSettings]
		[Display(GroupName = "# Data series #", Name = "Session open", Order = 1)]
		public DataSeriesRendererSettings SessionOpenSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.SessionOpen];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.SessionOpen, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.SessionLow))]
		[Display(GroupName = "# Data series #", Name = "Session low", Order = 2)]
		public DataSeriesRendererSettings SessionLowSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.SessionLow];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.SessionLow, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.SessionHigh))]
		[Display(GroupName = "# Data series #", Name = "Session high", Order = 3)]
		public DataSeriesRendererSettings SessionHighSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.SessionHigh];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.SessionHigh, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.OpenRangeLow))]
		[Display(GroupName = "# Data series #", Name = "Open range low", Order = 4)]
		public DataSeriesRendererSettings OpenRangeLowSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.OpenRangeLow];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.OpenRangeLow, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.OpenRangeHigh))]
		[Display(GroupName = "# Data series #", Name = "Open range high", Order = 5)]
		public DataSeriesRendererSettings OpenRangeHighSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.OpenRangeHigh];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.OpenRangeHigh, value);
		}

		/// <summary>
		/// Shown only when CalculatePoc is set; the same flag governs LastPocSettings.
		/// </summary>
		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.Poc))]
		[Display(GroupName = "# Data series #", Name = "POC", Order = 6)]
		public DataSeriesRendererSettings PocSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.Poc];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.Poc, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.Mean))]
		[Display(GroupName = "# Data series #", Name = "Mean", Order = 7)]
		public DataSeriesRendererSettings MeanSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.Mean];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.Mean, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.VaMean))]
		[Display(GroupName = "# Data series #", Name = "VA Mean", Order = 8)]
		public DataSeriesRendererSettings VaMeanSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.VaMean];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.VaMean, value);
		}

		/// <summary>
		/// VA#1 low and high share the CalculateVa1 flag, so they are always shown or hidden
		/// together.
		/// </summary>
		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.Va1Low))]
		[Display(GroupName = "# Data series #", Name = "VA#1 low", Order = 9)]
		public DataSeriesRendererSettings Va1LowSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.Va1Low];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.Va1Low, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.Va1High))]
		[Display(GroupName = "# Data series #", Name = "VA#1 high", Order = 10)]
		public DataSeriesRendererSettings Va1HighSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.Va1High];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.Va1High, value);
		}

		/// <summary>
		/// Both VA#2 bounds, and their Last* pair, follow CalculateVa2.
		/// </summary>
		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.Va2Low))]
		[Display(GroupName = "# Data series #", Name = "VA#2 low", Order = 11)]
		public DataSeriesRendererSettings Va2LowSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.Va2Low];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.Va2Low, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.Va2High))]
		[Display(GroupName = "# Data series #", Name = "VA#2 high", Order = 12)]
		public DataSeriesRendererSettings Va2HighSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.Va2High];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.Va2High, value);
		}

		/// <summary>
		/// The Last* settings follow exactly the same visibility flags as their non-Last
		/// counterparts.
		/// </summary>
		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.LastPoc))]
		[Display(GroupName = "# Data series #", Name = "Last POC", Order = 13)]
		public DataSeriesRendererSettings LastPocSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.LastPoc];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.LastPoc, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.LastMean))]
		[Display(GroupName = "# Data series #", Name = "Last mean", Order = 14)]
		public DataSeriesRendererSettings LastMeanSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.LastMean];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.LastMean, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.LastVaMean))]
		[Display(GroupName = "# Data series #", Name = "Last VA mean", Order = 15)]
		public DataSeriesRendererSettings LastVaMeanSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.LastVaMean];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.LastVaMean, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.LastVa1Low))]
		[Display(GroupName = "# Data series #", Name = "Last VA#1 low", Order = 16)]
		public DataSeriesRendererSettings LastVa1LowSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.LastVa1Low];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.LastVa1Low, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.LastVa1High))]
		[Display(GroupName = "# Data series #", Name = "Last VA#1 high", Order = 17)]
		public DataSeriesRendererSettings LastVa1HighSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.LastVa1High];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.LastVa1High, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.LastVa2Low))]
		[Display(GroupName = "# Data series #", Name = "Last VA#2 low", Order = 18)]
		public DataSeriesRendererSettings LastVa2LowSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.LastVa2Low];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.LastVa2Low, value);
		}

		[VisualSettings]
		[XmlElement(nameof(DataSeriesType.LastVa2High))]
		[Display(GroupName = "# Data series #", Name = "Last VA#2 high", Order = 19)]
		public DataSeriesRendererSettings LastVa2HighSettings
		{
			get => RendererParameters.DataSeriesSettings[DataSeriesType.LastVa2High];
			set => RendererParameters.SetDataSeriesSettings(DataSeriesType.LastVa2High, value);
		}

		/// <summary>
		/// Each value property returns the Values list of the engine's series for its type. Entries
		/// are double?, so callers must expect nulls. XmlIgnore keeps the values out of saved
		/// settings, Browsable(false) keeps them out of the grid, and reading one before the engine
		/// exists throws NullReferenceException.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public List<double?> SessionOpen => Engine.DataSeries[DataSeriesType.SessionOpen].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> SessionLow => Engine.DataSeries[DataSeriesType.SessionLow].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> SessionHigh => Engine.DataSeries[DataSeriesType.SessionHigh].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> OpenRangeLow => Engine.DataSeries[DataSeriesType.OpenRangeLow].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> OpenRangeHigh => Engine.DataSeries[DataSeriesType.OpenRangeHigh].Values;

		/// <summary>
		/// Reads the engine's Poc series, the same type that has a plot and PocSettings above.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public List<double?> Poc => Engine.DataSeries[DataSeriesType.Poc].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> Mean => Engine.DataSeries[DataSeriesType.Mean].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> VaMean => Engine.DataSeries[DataSeriesType.VaMean].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> Va1Low => Engine.DataSeries[DataSeriesType.Va1Low].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> Va1High => Engine.DataSeries[DataSeriesType.Va1High].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> Va2Low => Engine.DataSeries[DataSeriesType.Va2Low].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> Va2High => Engine.DataSeries[DataSeriesType.Va2High].Values;

		/// <summary>
		/// The Last* lists come from their own engine series and are separate from the session
		/// lists above.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public List<double?> LastPoc => Engine.DataSeries[DataSeriesType.LastPoc].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> LastMean => Engine.DataSeries[DataSeriesType.LastMean].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> LastVaMean => Engine.DataSeries[DataSeriesType.LastVaMean].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> LastVa1Low => Engine.DataSeries[DataSeriesType.LastVa1Low].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> LastVa1High => Engine.DataSeries[DataSeriesType.LastVa1High].Values;

		[XmlIgnore]
		[Browsable(false)]
		public List<double?> LastVa2Low => Engine.DataSeries[DataSeriesType.LastVa2Low].Values;

		/// <summary>
		/// This is the last of the nineteen value lists, one for each plot added in
		/// onCreateAllUsedDataSeries.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public List<double?> LastVa2High => Engine.DataSeries[DataSeriesType.LastVa2High].Values;

		/// <summary>
		/// Matches on the property name and returns a visibility flag; names not listed fall
		/// through to the base. A fill color needs both its VA calculation and its fill switch.
		/// Example: CalculateVa1 = true and FillVa1 = false shows FillVa1 but hides ColorFillVa1,
		/// and setting FillVa1 to true, which refreshes the grid, reveals it. The cumulative
		/// properties depend only on CalculateCumulativeProfile, and each series setting depends on
		/// the Calculate* flag of its statistic.
		/// </summary>
		protected override bool onIsPropertyVisible(string property) => property switch
		{
			nameof(FillVa1) => PocVaSettings.CalculateVa1,
			nameof(FillVa2) => PocVaSettings.CalculateVa2,
			nameof(ColorFillVa1) => PocVaSettings.CalculateVa1 && FillVa1,
			nameof(ColorFillVa2) => PocVaSettings.CalculateVa2 && FillVa2,
			nameof(CumulativeProfileSessionsCount) => CalculateCumulativeProfile,
			nameof(CumulativeProfilePocVaSettings) => CalculateCumulativeProfile,
			nameof(CumulativeProfileSettings) => CalculateCumulativeProfile,
			nameof(PocSettings) => PocVaSettings.CalculatePoc,
			nameof(MeanSettings) => PocVaSettings.CalculateMean,
			nameof(VaMeanSettings) => PocVaSettings.CalculateVaMean,
			nameof(Va1LowSettings) => PocVaSettings.CalculateVa1,
			nameof(Va1HighSettings) => PocVaSettings.CalculateVa1,
			nameof(Va2LowSettings) => PocVaSettings.CalculateVa2,
			nameof(Va2HighSettings) => PocVaSettings.CalculateVa2,
			nameof(LastPocSettings) => PocVaSettings.CalculatePoc,
			nameof(LastMeanSettings) => PocVaSettings.CalculateMean,
			nameof(LastVaMeanSettings) => PocVaSettings.CalculateVaMean,
			nameof(LastVa1LowSettings) => PocVaSettings.CalculateVa1,
			nameof(LastVa1HighSettings) => PocVaSettings.CalculateVa1,
			nameof(LastVa2LowSettings) => PocVaSettings.CalculateVa2,
			nameof(LastVa2HighSettings) => PocVaSettings.CalculateVa2,
			_ => base.onIsPropertyVisible(property)
		};
	}
}
