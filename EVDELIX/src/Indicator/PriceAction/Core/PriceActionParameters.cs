#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core;
using EVDELIX.Core.Session;
using EVDELIX.Indicator.PriceAction.Classes;
using EVDELIX.Util;
using EVDELIX.Util.Serializer;
using Parameter = EVDELIX.Indicator.PriceAction.Core.PriceActionParameters;
#endregion

namespace EVDELIX.Indicator.PriceAction.Core
{
	#region PriceActionParameters class

	/// <summary>
	/// PriceAction engine parameters
	/// </summary>
	internal class PriceActionParameters : EngineParametersBase<PriceActionEngine>
	{
		#region Private members

		// Excluded (from saving in workspace) parameters
		private readonly string[]	pocVaExcluded = new[]
		{
			string.Format(Constants.RegExpPropertyPatternPattern, nameof(PocVaSettings))
		};

		// IB levels custom event
		public event FiboIbLevelsChangeEventHandler									IbLevelsChanged;
		//

		// Parameters members
		private bool																calculateGap				= false;
		private bool																calculateIb					= false;
		private bool																calculatePivot				= false;
		private bool																calculateVolumeProfile		= false;

		private bool																gapPreservePartial			= false;
		private bool																gapIgnoreSession			= false;
		private int																	gapMinPipsCount				= 1;

		private bool																ibCalcFromFirstBar			= false;
		private bool																ibCustomStartTime			= false;
		private int																	ibStartDay					= 1;
		private TimeSpan															ibStartTime					= new TimeSpan(9, 0, 0);
		private int																	ibEndDay					= 1;
		private TimeSpan															ibEndTime					= new TimeSpan(10, 0, 0);

		private bool																pivotIgnoreSession			= false;

		private IbMode																ibMode						= IbMode.RomanDvorak;
		private string																ibLevels					= Constants.IbLevels_RomanDvorak;
		private List<int>															ibLevelsKeys				= new List<int>();

		// PocVa statistics parameters
		private PocVaStatisticsSettings												pocVaSettings				= null;
		//
		#endregion

		#region Public properties

		/// <summary>
		/// Enables/Disables gap calculation
		/// </summary>
		public bool												CalculateGap
		{
			get
			{
				return calculateGap;
			}
			set
			{
				// Setters return early on equal values so that no change event is raised when
				// nothing changed. The other setters follow the same pattern.
				if (value == calculateGap)
				{
					return;
				}

				calculateGap = value;
				OnPropertyChanged(nameof(CalculateGap));
			}
		}

		/// <summary>
		/// Enables/Disables initial balance calculation
		/// </summary>
		public bool												CalculateIb
		{
			get
			{
				return calculateIb;
			}
			set
			{
				if (value == calculateIb)
				{
					return;
				}

				calculateIb = value;
				OnPropertyChanged(nameof(CalculateIb));
			}
		}

		/// <summary>
		/// Enables/Disables pivot calculation
		/// </summary>
		public bool												CalculatePivot
		{
			get
			{
				return calculatePivot;
			}
			set
			{
				if (value == calculatePivot)
				{
					return;
				}

				calculatePivot = value;
				OnPropertyChanged(nameof(CalculatePivot));
			}
		}

		/// <summary>
		/// Enables/Disables volume profile recalculation
		/// </summary>
		public bool												CalculateVolumeProfile
		{
			get
			{
				return calculateVolumeProfile;
			}
			set
			{
				if (value == calculateVolumeProfile)
				{
					return;
				}

				calculateVolumeProfile = value;
				OnPropertyChanged(nameof(CalculateVolumeProfile));
			}
		}

		/// <summary>
		/// Gaps: draw parts of gap (to session start if gap is open gap) if current no session open (yet) 
		/// </summary>
		public bool												GapPreservePartial
		{
			get
			{
				return gapPreservePartial;
			}
			set
			{
				if (value == gapPreservePartial)
				{
					return;
				}

				gapPreservePartial = value;
				OnPropertyChanged(nameof(GapPreservePartial));
			}
		}

		/// <summary>
		/// Gaps: session close/open is not a gap
		/// </summary>
		public bool												GapIgnoreSession
		{
			get
			{
				return gapIgnoreSession;
			}
			set
			{
				if (value == gapIgnoreSession)
				{
					return;
				}

				gapIgnoreSession = value;
				OnPropertyChanged(nameof(GapIgnoreSession));
			}
		}

		/// <summary>
		/// Minimal number of pips to define a gap
		/// </summary>
		[Range(1, int.MaxValue)]
		public int												GapMinPipsCount
		{
			get
			{
				return gapMinPipsCount;
			}
			set
			{
				if (value == gapMinPipsCount)
				{
					return;
				}

				gapMinPipsCount = value;
				OnPropertyChanged(nameof(GapMinPipsCount));
			}
		}

		/// <summary>
		/// IB: Time to open& close first day IB
		/// </summary>
		public bool												IbCalculateFromFirstBar
		{
			get
			{
				return ibCalcFromFirstBar;
			}
			set
			{
				if (value == ibCalcFromFirstBar)
				{
					return;
				}

				ibCalcFromFirstBar = value;
				OnPropertyChanged(nameof(IbCalculateFromFirstBar));
			}
		}

		/// <summary>
		/// Is IB start time custom? (or is default)
		/// </summary>
		public bool												IbCustomStartTime
		{
			get
			{
				return ibCustomStartTime;
			}
			set
			{
				if (value == ibCustomStartTime)
				{
					return;
				}

				ibCustomStartTime = value;
				OnPropertyChanged(nameof(IbCustomStartTime));
			}
		}

		/// <summary>
		/// IB: Day to open IB
		/// </summary>
		[Range(1, int.MaxValue)]
		public int												IbStartDay
		{
			get
			{
				return ibStartDay;
			}
			set
			{
				if (value == ibStartDay)
				{
					return;
				}

				// The start day is clamped so it never passes the current end day. With IbEndDay =
				// 2, setting 5 stores 2. Set IbEndDay first when raising both.
				ibStartDay = Math.Min(value, IbEndDay);
				OnPropertyChanged(nameof(IbStartDay));
			}
		}

		/// <summary>
		/// IB: Time to open IB
		/// </summary>
		[XmlIgnore]
		public TimeSpan											IbStartTime
		{
			get
			{
				return ibStartTime;
			}
			set
			{
				if (value == ibStartTime)
				{
					return;
				}

				// Times of day sessions can only be modified in custom mode
				if (Session.Type != SessionType.Day || IbMode == IbMode.Custom)
				{
					// Seconds and sub-second parts are dropped, so 09:30:45 is stored as 09:30:00.
					ibStartTime = new TimeSpan(value.Hours, value.Minutes, 0);
				}

				// The change is announced even when a day session outside custom mode leaves the
				// stored time unchanged. Listeners may then be told of a change that was not kept.
				OnPropertyChanged(nameof(IbStartTime));
			}
		}

		/// <summary>
		/// This string form stands in for the XmlIgnore'd TimeSpan. On load it goes through
		/// IbStartTime, so the session-mode rule and minute truncation still apply.
		/// </summary>
		[XmlElement("IbStartTime")]
		public string											XmlIbStartTime
		{
			get
			{
				return TimeSpanSerializer.ToString(IbStartTime);
			}
			set
			{
				IbStartTime = TimeSpanSerializer.FromString(value);
			}
		}

		/// <summary>
		/// IB: Day to close IB
		/// </summary>
		[Range(1, int.MaxValue)]
		public int												IbEndDay
		{
			get
			{
				return ibEndDay;
			}
			set
			{
				if (value == ibEndDay)
				{
					return;
				}

				// The end day is kept between the start day and the session's maximal day count.
				// With start 2 and a maximum of 3, a value of 1 stores 2 and a value of 9 stores
				// 3.
				ibEndDay = Math.Min(Math.Max(value, IbStartDay), Session.GetMaxDaysCount());
				OnPropertyChanged(nameof(IbEndDay));
			}
		}

		/// <summary>
		/// IB: Time to close IB
		/// </summary>
		[XmlIgnore]
		public TimeSpan											IbEndTime
		{
			get
			{
				return ibEndTime;
			}
			set
			{
				if (value == ibEndTime)
				{
					return;
				}

				// Times of day sessions can only be modified in custom mode
				if (Session.Type != SessionType.Day || IbMode == IbMode.Custom)
				{
					// Seconds and sub-second parts are dropped, so 10:15:59 is stored as 10:15:00.
					ibEndTime = new TimeSpan(value.Hours, value.Minutes, 0);
				}

				// The change is announced even when the stored end time was left unchanged.
				OnPropertyChanged(nameof(IbEndTime));
			}
		}

		/// <summary>
		/// On load the value goes through IbEndTime, so it is subject to the same mode rule and
		/// truncation.
		/// </summary>
		[XmlElement("IbEndTime")]
		public string											XmlIbEndTime
		{
			get
			{
				return TimeSpanSerializer.ToString(IbEndTime);
			}
			set
			{
				IbEndTime = TimeSpanSerializer.FromString(value);
			}
		}

		/// <summary>
		/// IB: Mode of the IB calculations
		/// </summary>
		public IbMode											IbMode
		{
			get
			{
				return ibMode;
			}
			set
			{
				if (value == ibMode)
				{
					return;
				}

				// SetIbMode stores the mode and reapplies that mode's preset times and levels
				// before the change is announced.
				SetIbMode(value);

				OnPropertyChanged(nameof(IbMode));
			}
		}

		/// <summary>
		/// IB: Serialized IB leveles
		/// </summary>
		public string											IbLevels
		{
			get { return ibLevels; }
			set
			{
				if (value == IbLevels)
				{
					return;
				}

				// Level sets can only be replaced in custom mode. In other modes SetIbMode sets
				// them from the mode's constants, and this setter returns without raising an
				// event.
				if (IbMode != IbMode.Custom)
				{
					return;
				}

				ibLevels = value;

				// Parse ibLevels and set into ibLevelsKeys (register callback to refresh IBL if needed)
				FiboIbUtil.ParseIbLevels(ibLevels, ibLevelsKeys, IbLevelsChanged);

				OnPropertyChanged(nameof(IbLevels));
			}
		}

		/// <summary>
		/// IB: Keys of the IBL
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public List<int>										IbLevelsKeys
		{
			get
			{
				return ibLevelsKeys;
			}
		}

		/// <summary>
		/// Pivots: Ignore session (until pivot is touched)
		/// </summary>
		public bool												PivotIgnoreSession
		{
			get
			{
				return pivotIgnoreSession;
			}
			set
			{
				if (value == pivotIgnoreSession)
				{
					return;
				}

				pivotIgnoreSession = value;
				OnPropertyChanged(nameof(PivotIgnoreSession));
			}
		}

		/// <summary>
		/// PocVa statistics settings
		/// </summary>
		public PocVaStatisticsSettings 							PocVaSettings
		{
			get
			{
				return pocVaSettings;
			}
			set
			{
				pocVaSettings = value;
				OnPropertyChanged(nameof(PocVaSettings));
			}
		}
		#endregion

		#region Constructor and clean up..
		/// <summary>
		/// Initialize parameters object
		/// </summary>
		public PriceActionParameters() : base(Product.PriceAction)
		{
		}

		/// <summary>
		/// Frees allocated resources
		/// </summary>
		internal override void Free()
		{
			// Clean ibLevelsKeys, PocVaSettings
			Disposer.FreeObject<PocVaStatisticsSettings>(PocVaSettings, null);
			// Both collections are released before the references are cleared, so a later Free
			// call passes nulls instead of freed objects.
			Disposer.FreeCollection<int>(ibLevelsKeys, null);

			pocVaSettings	= null;
			ibLevelsKeys	= null;

			// The base class is freed last, after this class's own resources.
			base.Free();
		}

		/// <summary>
		/// Set properties to their default values
		/// </summary>
		protected override void onDefaultValues()
		{
			base.onDefaultValues();

			// Create new PocVa statistics settings with default values
			var settings = new PocVaStatisticsSettings();

			// These patterns stop the PocVa settings from being saved with the workspace.
			settings.ExcludedProperties	= pocVaExcluded;

			settings.DataType			= VolumeProfileStatisticsDataType.TotalVolume;
			// Both the point of control and the first value area are calculated by default.
			settings.CalculationMode	= PocVaStatisticsMode.Poc | PocVaStatisticsMode.Va1; // Poc & Value Area

			settings.RecalculationSource = VolumeProfileStatisticsRecalculationSource.EachTick;

			// Keep in parameters (properties serialized/externally accessed
			pocVaSettings	= settings;

			// Keys are parsed from the default level set so that IbLevelsKeys matches ibLevels
			// from the start.
			FiboIbUtil.ParseIbLevels(ibLevels, ibLevelsKeys, IbLevelsChanged);
		}

		/// <summary>
		/// Called when property was changed
		/// </summary>
		protected override void onPropertyChangedHandler(string propertyName)
		{
			base.onPropertyChangedHandler(propertyName);

			// Handle IB Start/End day
			if (IsProperty(propertyName, "Ib.*Day*", TextComparator.RegExp))
			{
				// The day count is read once and used for both clamps. Start is still clamped
				// before end, so the two cannot cross when the maximum shrinks.
				var maxDaysCount = Session.GetMaxDaysCount();

				// Enforce validation: Start <= maximal number of days
				if (ibStartDay > maxDaysCount)
				{
					ibStartDay = maxDaysCount;
				}

				// Enforce validation: End <= maximal number of days
				if (ibEndDay > maxDaysCount)
				{
					ibEndDay = maxDaysCount;
				}

				// Reapplying the current mode clamps the days to a day session's length and
				// restores that mode's preset times and levels after any day change.
				SetIbMode(IbMode);
			}
			else if (IsProperty(propertyName, "PocVaSettings", TextComparator.RegExp))
			{
				// A PocVa settings change can alter the maximal day count, so both IB days are
				// clamped again. Unlike a day change, the mode is not reapplied.
				var maxDaysCount = Session.GetMaxDaysCount();

				// Enforce validation: Start <= maximal number of days
				if (ibStartDay > maxDaysCount)
				{
					ibStartDay = maxDaysCount;
				}

				// Enforce validation: End <= maximal number of days
				if (ibEndDay > maxDaysCount)
				{
					ibEndDay = maxDaysCount;
				}
			}
		}

		/// <summary>
		/// Set IB levels to selected predefined mode
		/// </summary>
		private void SetIbMode(IbMode mode)
		{
			// The field is set directly rather than through IbMode, so the setter's equality check
			// and change event are not triggered from here.
			ibMode = mode;

			// Session: (IB <= range)
			if (Session.Type == SessionType.Day)
			{
				// For day sessions, Session.Value caps both IB days, so the IB cannot run past the
				// session range.
				if (ibStartDay > Session.Value)
				{
					ibStartDay		= Session.Value;
				}

				if (ibEndDay > Session.Value)
				{
					ibEndDay		= Session.Value;
				}
			}

			// IbMode.Custom has no case here, so custom mode keeps the current times and level
			// set.
			switch (mode)
			{
				case IbMode.LudvikTurek:

					// The preset times are written only for day sessions. Other session types keep
					// their user-set times.
					if (Session.Type == SessionType.Day)
					{
						ibCustomStartTime	= true;

						ibStartTime			= new TimeSpan(9, 0, 0);
						ibEndTime			= new TimeSpan(10, 0, 0);
					}

					ibLevels			= Constants.IbLevels_LudvikTurek;
					break;

				case IbMode.RomanDvorak:

					if (Session.Type == SessionType.Day)
					{
						// This mode uses the default start time, running 00:00 to 08:00.
						ibCustomStartTime 	= false;

						ibStartTime			= new TimeSpan(0, 0, 0);
						ibEndTime			= new TimeSpan(8, 0, 0);
					}

					ibLevels 			= Constants.IbLevels_RomanDvorak;
					break;
			}

			// Parse ibLevels and set into ibLevelsKeys (register callback to refresh IBL if needed)
			FiboIbUtil.ParseIbLevels(ibLevels, ibLevelsKeys, IbLevelsChanged);
		}
		#endregion
	}
	#endregion
}
