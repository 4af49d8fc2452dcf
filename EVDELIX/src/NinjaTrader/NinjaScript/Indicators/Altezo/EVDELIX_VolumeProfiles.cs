/*
 * Exposes the volume profiles indicator to NinjaTrader by supplying four factory overrides and a
 * set of property-grid settings to MarketProfitPackIndicatorBase. The factories build a chain. A
 * parameters object comes first. An engine is fed with Source and those parameters. Renderer
 * parameters are derived from the same parameters, and a renderer draws from the engine using the
 * renderer parameters, so each factory reads what an earlier one produced. No public setting keeps
 * state of its own: calculation settings forward to Parameters and display settings forward to
 * RendererParameters. onIsPropertyVisible hides groups of settings whose enabling toggle is off.
 */
namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using System.Windows.Media;
	using System.Xml.Serialization;
	using EVDELIX.Core;
	using EVDELIX.Core.Render;
	using EVDELIX.Core.Session;
	using EVDELIX.Common;
	using EVDELIX.Common.ComponentModel;
	using EVDELIX.Common.Profile.Statistics.PocVa;
	using EVDELIX.Common.Profile.Statistics.VolumeNodes;
	using EVDELIX.Core.Indicator;
	using EVDELIX.Indicator.VolumeProfiles.Classes;
	using EVDELIX.Indicator.VolumeProfiles.Core;
	using EVDELIX.Indicator.VolumeProfiles.Render;
	using EVDELIX.Util.Extensions;
	using EVDELIX.Util.Serializer;

	/// <summary>
	/// Market Profit Pack - Volume Profiles
	/// </summary>
	public class EVDELIX_VolumeProfiles
		: MarketProfitPackIndicatorBase
	{
		#region Parameters & Renderer parameters

		/// <summary>
		/// Typed view of the base parameters object, cast again on every access. Every calculation
		/// property below goes through it, so an object of any type other than
		/// VolumeProfilesParameters makes them throw InvalidCastException.
		/// </summary>
		internal VolumeProfilesParameters Parameters => (VolumeProfilesParameters)base.Parameters;

		/// <summary>
		/// Typed view of the base engine, which onCreateEngine builds as a VolumeProfilesEngine.
		/// </summary>
		internal VolumeProfilesEngine Engine => (VolumeProfilesEngine)base.Engine;

		/// <summary>
		/// Typed view of the base renderer parameters, which all display properties below read and
		/// write.
		/// </summary>
		internal VolumeProfilesRendererParameters RendererParameters => (VolumeProfilesRendererParameters)base.RendererParameters;

		/// <summary>
		/// Typed view of the base renderer, which onCreateRenderer builds as a
		/// VolumeProfilesRenderer.
		/// </summary>
		internal VolumeProfilesRenderer Renderer => (VolumeProfilesRenderer)base.Renderer;

		#endregion

		#region Product & License

		/// <summary>
		/// Static, so the product code can be read without creating an indicator.
		/// </summary>
		public static Product LicenseProductCode
		{
			get { return Product.VolumeProfiles; }
		}

		public static string LicenseProductName
		{
			// Derived from the code's label, so the name always matches LicenseProductCode.
			get { return LicenseProductCode.GetLabel(); }
		}

		#endregion

		#region Constructor

		public EVDELIX_VolumeProfiles() : base()
		{

		}

		#endregion

		#region Abstract members

		internal override IEngineParameters onCreateParameters()
		{
			return new VolumeProfilesParameters();
		}

		internal override IEngine onCreateEngine()
		{
			// Reads Parameters, so base.Parameters must already hold the object from
			// onCreateParameters. A null there becomes a null argument, because casting null
			// yields null.
			return new VolumeProfilesEngine(Source, Parameters, null);
		}

		internal override IRendererParameters onCreateRendererParameters()
		{
			// Built from Parameters, so the renderer parameters start from the same calculation
			// settings the engine uses.
			return new VolumeProfilesRendererParameters(Parameters);
		}

		internal override IRenderer onCreateRenderer()
		{
			// Needs both the engine and the renderer parameters to exist already, because both
			// typed accessors are read here.
			return new VolumeProfilesRenderer(Engine, RendererParameters);
		}

		#endregion

		#region Session

		/// <summary>
		/// Saved under the XML element name Session rather than the property name.
		/// </summary>
		[XmlElement("Session"), Display(GroupName = "(1) Settings", Name = "Session", Order = 1), VisualSettings(false)]
		public SessionSettings SessionSettings
		{
			get => Parameters.Session;
			set => Parameters.Session = value;
		}

		#endregion

		#region Main properties

		/// <summary>
		/// RefreshProperties.All makes the grid query visibility again after a change, because
		/// onIsPropertyVisible shows or hides the periodical settings from this value.
		/// </summary>
		[Display(GroupName = "(1) Settings", Name = "Calculate periodical profiles", Order = 2), RefreshProperties(RefreshProperties.All)]
		public bool CalculatePeriodicalProfiles
		{
			get => Parameters.CalculatePeriodicalProfiles;
			set => Parameters.CalculatePeriodicalProfiles = value;
		}

		/// <summary>
		/// Toggles visibility of every cumulative-profile setting in onIsPropertyVisible, so the
		/// grid refreshes when it changes.
		/// </summary>
		[Display(GroupName = "(1) Settings", Name = "Calculate cumulative profile", Order = 3), RefreshProperties(RefreshProperties.All)]
		public bool CalculateCumulativeProfile
		{
			get => Parameters.CalculateCumulativeProfile;
			set => Parameters.CalculateCumulativeProfile = value;
		}

		/// <summary>
		/// Gates all manual-profile settings in onIsPropertyVisible.
		/// </summary>
		[Display(GroupName = "(1) Settings", Name = "Can create manual profiles", Order = 4), RefreshProperties(RefreshProperties.All)]
		public bool CanCreateManualProfiles
		{
			get => Parameters.CanCreateManualProfiles;
			set => Parameters.CanCreateManualProfiles = value;
		}

		/// <summary>
		/// Orders 899 to 901 place this and the two historical-data settings after the other
		/// entries of group (1).
		/// </summary>
		[Display(GroupName = "(1) Settings", Name = "Price per level multiplicator", Order = 899), VisualSettings(false)]
		public int PricePerLevelMultiplicator
		{
			get => Parameters.PricePerLevelMultiplicator;
			set => Parameters.PricePerLevelMultiplicator = value;
		}

		[Display(GroupName = "(1) Settings", Name = "Process historical data", Order = 900), RefreshProperties(RefreshProperties.All), VisualSettings(false)]
		public bool ProcessHistoricalData
		{
			get => Parameters.ProcessHistoricalData;
			set => Parameters.ProcessHistoricalData = value;
		}

		[Display(GroupName = "(1) Settings", Name = "Historical data source", Order = 901), VisualSettings(false)]
		public HistoricalDataSource HistoricalDataSource
		{
			get => Parameters.HistoricalDataSource;
			set => Parameters.HistoricalDataSource = value;
		}

		#endregion

		#region Layout
		/// <summary>
		/// The Show toggles only change what the renderer draws. They forward to
		/// RendererParameters, not to the calculation parameters.
		/// </summary>
		[Display(GroupName = "(2) Display", Name = "Show periodical profiles", Order = 1), VisualSettings]
		[RefreshProperties(RefreshProperties.All)]
		public bool ShowPeriodicalProfiles
		{
			get => RendererParameters.ShowPeriodicalProfiles;
			set => RendererParameters.ShowPeriodicalProfiles = value;
		}

		[Display(GroupName = "(2) Display", Name = "Show cumulative profile", Order = 2), VisualSettings]
		[RefreshProperties(RefreshProperties.All)]
		public bool ShowCumulativeProfile
		{
			get => RendererParameters.ShowCumulativeProfile;
			set => RendererParameters.ShowCumulativeProfile = value;
		}

		[Display(GroupName = "(2) Display", Name = "Show manual profiles", Order = 3), VisualSettings]
		[RefreshProperties(RefreshProperties.All)]
		public bool ShowManualProfiles
		{
			get => RendererParameters.ShowManualProfiles;
			set => RendererParameters.ShowManualProfiles = value;
		}

		[Display(GroupName = "(2) Display", Name = "Show sessions starts", Order = 999)]
		public bool ShowSessionsStarts
		{
			get => RendererParameters.ShowSessionsStarts;
			set => RendererParameters.ShowSessionsStarts = value;
		}

		#endregion

		#region Periodical profiles

		/// <summary>
		/// Refreshes the grid because PeriodicalProfileBarsCount is visible only for the BarsCount
		/// periodicity.
		/// </summary>
		[Display(GroupName = "(3) Periodical profiles", Name = "Periodicity", Order = 1), RefreshProperties(RefreshProperties.All), VisualSettings(TabName = "Periodical profiles")]
		public PeriodicityType PeriodicalProfilePeriodicity
		{
			get => Parameters.PeriodicalProfilePeriodicity;
			set => Parameters.PeriodicalProfilePeriodicity = value;
		}

		[Display(GroupName = "(3) Periodical profiles", Name = "Periodicity bars #", Order = 2), VisualSettings(TabName = "Periodical profiles")]
		public int PeriodicalProfileBarsCount
		{
			get => Parameters.PeriodicalProfileBarsCount;
			set => Parameters.PeriodicalProfileBarsCount = value;
		}

		[Display(GroupName = "(3) Periodical profiles", Name = "POC/Mean/VA settings", Order = 3), VisualSettings(TabName = "Periodical profiles")]
		public PocVaStatisticsSettings PeriodicalProfilePocVaSettings
		{
			get => Parameters.PeriodicalProfilePocVaSettings;
			set => Parameters.PeriodicalProfilePocVaSettings = value;
		}

		/// <summary>
		/// Not listed in onIsPropertyVisible, so its visibility comes from the base class rather
		/// than from CalculatePeriodicalProfiles.
		/// </summary>
		[Display(GroupName = "(3) Periodical profiles", Name = "Proportional size", Order = 4), VisualSettings(TabName = "Periodical profiles")]
		public bool PeriodicalProfileProportionalSize
		{
			get => RendererParameters.PeriodicalProfileProportionalSize;
			set => RendererParameters.PeriodicalProfileProportionalSize = value;
		}

		[Display(GroupName = "(3) Periodical profiles", Name = "Stick last on left", Order = 5), VisualSettings(TabName = "Periodical profiles")]
		public bool PeriodicalProfileStickLastOnLeft
		{
			get => RendererParameters.PeriodicalProfileStickLastOnLeft;
			set => RendererParameters.PeriodicalProfileStickLastOnLeft = value;
		}

		[Display(GroupName = "(3) Periodical profiles", Name = "Display settings", Order = 6), VisualSettings(TabName = "Periodical profiles")]
		public VolumeProfileRendererSettings PeriodicalProfileDisplaySettings
		{
			get => RendererParameters.PeriodicalProfileDisplaySettings;
			set => RendererParameters.PeriodicalProfileDisplaySettings = value;
		}

		#endregion

		#region Cumulative profiles

		/// <summary>
		/// Shown only while CalculateCumulativeProfile is true.
		/// </summary>
		[Display(GroupName = "(4) Cumulative profiles", Name = "Calculation mode", Order = 1), VisualSettings(TabName = "Cumulative profiles")]
		public CumulativeProfileCalculationMode CumulativeProfileCalculationMode
		{
			get => Parameters.CumulativeProfileCalculationMode;
			set => Parameters.CumulativeProfileCalculationMode = value;
		}

		[Display(GroupName = "(4) Cumulative profiles", Name = "POC/Mean/VA settings", Order = 2), VisualSettings(TabName = "Cumulative profiles")]
		public PocVaStatisticsSettings CumulativeProfilePocVaSettings
		{
			get => Parameters.CumulativeProfilePocVaSettings;
			set => Parameters.CumulativeProfilePocVaSettings = value;
		}

		[Display(GroupName = "(4) Cumulative profiles", Name = "HVN/LVN settings", Order = 3), VisualSettings(TabName = "Cumulative profiles")]
		public VolumeNodesStatisticsSettings CumulativeProfileVolumeNodesSettings
		{
			get => Parameters.CumulativeProfileVolumeNodesSettings;
			set => Parameters.CumulativeProfileVolumeNodesSettings = value;
		}

		[Display(GroupName = "(4) Cumulative profiles", Name = "Display settings", Order = 4), VisualSettings(TabName = "Cumulative profiles")]
		public VolumeProfileRendererSettings CumulativeProfileDisplaySettings
		{
			get => RendererParameters.CumulativeProfileDisplaySettings;
			set => RendererParameters.CumulativeProfileDisplaySettings = value;
		}

		#endregion

		#region Manual profiles

		/// <summary>
		/// Browsable(false) keeps this out of the grid, whatever onIsPropertyVisible returns for
		/// it.
		/// </summary>
		[Display(GroupName = "(5) Manual profiles", Name = "Save manual profiles", Order = 1), VisualSettings(false, TabName = "Manual profiles"), Browsable(false)]
		public bool SaveManualProfile
		{
			get => Parameters.SaveManualProfile;
			set => Parameters.SaveManualProfile = value;
		}

		/// <summary>
		/// Its CalculationMode also decides whether ManualProfileDisplaySettings is shown.
		/// </summary>
		[Display(GroupName = "(5) Manual profiles", Name = "POC/Mean/VA settings", Order = 2), VisualSettings(TabName = "Manual profiles")]
		public PocVaStatisticsSettings ManualProfilePocVaSettings
		{
			get => Parameters.ManualProfilePocVaSettings;
			set => Parameters.ManualProfilePocVaSettings = value;
		}

		[Display(GroupName = "(5) Manual profiles", Name = "Default display settings", Order = 3), VisualSettings(TabName = "Manual profiles")]
		public VolumeProfileRendererSettings ManualProfileDisplaySettings
		{
			get => RendererParameters.ManualProfileDisplaySettings;
			set => RendererParameters.ManualProfileDisplaySettings = value;
		}

		/// <summary>
		/// XmlIgnore keeps the Brush out of the saved XML. XmlColorManualProfileEdge carries it as
		/// a string instead.
		/// </summary>
		[Display(GroupName = "(5) Manual profiles", Name = "Profile edge snap color", Order = 4), VisualSettings(TabName = "Manual profiles"), XmlIgnore]
		public Brush ColorManualProfileSnapEdge
		{
			get => RendererParameters.ColorManualProfileSnapEdge;
			set => RendererParameters.ColorManualProfileSnapEdge = value;
		}

		[Browsable(false)]
		[XmlElement("ColorManualProfileEdgeSnap")]
		public string XmlColorManualProfileEdge
		{
			// String proxy for ColorManualProfileSnapEdge, written under the element name
			// ColorManualProfileEdgeSnap. Browsable(false) keeps the duplicate out of the grid.
			get => BrushSerializer.ToString(this.ColorManualProfileSnapEdge);
			// Casts the deserialized object to Brush, so a result of any other non-null type
			// throws InvalidCastException.
			set => ColorManualProfileSnapEdge = (Brush)BrushSerializer.FromString(value);
		}

		/// <summary>
		/// Stored as a string. The VisualSettings extended type HotKey marks it for the hot-key
		/// editor.
		/// </summary>
		[Display(GroupName = "(5) Manual profiles", Name = "Add profile hot key", Order = 6), VisualSettings(ExtendedType = EVDELIX.Gui.VisualSettings.VisualSettingsExtendedType.HotKey, TabName = "Manual profiles")]
		public string ManualAddProfileHotKey
		{
			get => RendererParameters.ManualAddProfileHotKey;
			set => RendererParameters.ManualAddProfileHotKey = value;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Returns the visibility of the named property. Each listed name depends on its section's
		/// calculation toggle, so switching a toggle off hides that whole section. The comparison
		/// is by exact, case-sensitive property name, so renaming a property without updating its
		/// case here sends it to the base rule.
		/// </summary>
		protected override bool onIsPropertyVisible(string property)
		{
			switch (property)
			{
				case "ShowPeriodicalProfiles":
				case "PeriodicalProfilePeriodicity":
				case "PeriodicalProfilePocVaSettings":
					return CalculatePeriodicalProfiles;
				case "PeriodicalProfileBarsCount":
					// The periodicity bar count is offered only when periodical profiles
					// are calculated and the period is a bar count. For session periodicity it
					// stays hidden but keeps its stored value.
					return CalculatePeriodicalProfiles && PeriodicalProfilePeriodicity == PeriodicityType.BarsCount;
				case "ShowCumulativeProfile":
				case "CumulativeProfilePocVaSettings":
				case "CumulativeProfileVolumeNodesSettings":
				case "CumulativeProfileDisplaySettings":
				case "CumulativeProfileCalculationMode":
					return CalculateCumulativeProfile;
				case "ShowManualProfiles":
				case "SaveManualProfile":
				case "ManualProfilePocVaSettings":
				case "XmlColorManualProfileEdge":
				case "ColorManualProfileSnapEdge":
				case "ManualAddProfileHotKey":
					return CanCreateManualProfiles;
				case "ManualProfileDisplaySettings":
					// Example: with manual profiles enabled and the manual POC/VA mode set to
					// Period, this returns false and the default display settings are hidden.
					// Under any other mode they are shown.
					return CanCreateManualProfiles && ManualProfilePocVaSettings.CalculationMode != PocVaStatisticsMode.Period;
			}
			// Any name not matched above falls through to the base class, including the periodical
			// proportional-size, stick-last and display settings, ShowSessionsStarts and the
			// historical-data options.
			return base.onIsPropertyVisible(property);
		}

		#endregion
	}
}
