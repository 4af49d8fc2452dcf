/*
 * Holds the Market Profile Plus settings and raises a property-changed notification through the
 * base class when an accepted value changes. Auto split times are stored both as a TimeSpan array
 * and as a comma-separated string, and each setter rewrites the other so the two stay in step.
 * onDefaultValues seeds the lengths, directory, split times and POC/VA settings, and Free releases
 * the POC/VA settings and clears the references.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using EVDELIX.Common;
using EVDELIX.Common.Profile.Statistics;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Core;

namespace EVDELIX.Indicator.MarketProfilePlus.Core
{
	internal partial class MarketProfilePlusParameters : EngineParametersBase<MarketProfilePlusEngine>
	{
		/// <summary>
		/// Becomes the ExcludedProperties of the POC/VA settings created in onDefaultValues.
		/// </summary>
		private readonly string[] pocVaExcluded = new[] { nameof(PocVaStatisticsSettings.CalculationMode) };
		private int openRangeLength;

		[System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)]
		public int OpenRangeLength
		{
			get => openRangeLength;
			// With tpoLength 30, 60 or 90 is accepted while 45 or 30 is silently ignored without a
			// notification. The check reads the current tpoLength, and TpoLength's setter does not
			// re-check this value, so set TpoLength first when both change.
			set
			{
				// No need to run change logic if value is unchanged
				if (value == this.openRangeLength)
					return;
				// Value must be greater than TpoLength
				if (value <= this.tpoLength)
					return;
				// Value must be a multiple of the TpoLength
				if (value % this.tpoLength != 0)
					return;

				this.openRangeLength = value;
				OnPropertyChanged(nameof(OpenRangeLength));
			}
		}

		private int ibLength;

		/// <summary>
		/// The Range attribute is metadata only; this setter accepts any differing value.
		/// </summary>
		[System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)]
		public int InitialBalanceLength
		{
			get => ibLength;
			set
			{
				// No need to run change logic if value is unchanged
				if (value == ibLength)
					return;

				ibLength = value;
				OnPropertyChanged(nameof(InitialBalanceLength));
			}
		}

		private int tpoLength;

		[System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)]
		public int TpoLength
		{
			get => tpoLength;
			set
			{
				// No need to run change logic if value is unchanged
				if (value == tpoLength)
					return;

				tpoLength = value;

				// Message the engine that this property has changed.
				OnPropertyChanged(nameof(TpoLength));
			}
		}

		private bool includeEmptyToSingles;

		public bool IncludeEmptyToSingles
		{
			get => includeEmptyToSingles;
			set
			{
				// No need to run change logic if value is unchanged
				if (value == includeEmptyToSingles)
					return;

				includeEmptyToSingles = value;

				// Message the engine that this property has changed.
				OnPropertyChanged(nameof(IncludeEmptyToSingles));
			}
		}

		private string templatesDirectory;

		public string TemplatesDirectory
		{
			get => templatesDirectory;
			set
			{
				// Null or empty is ignored, so the directory can't be cleared through this
				// property.
				if (string.IsNullOrEmpty(value))
					return;
				if (!string.Equals(value, templatesDirectory))
				{
					templatesDirectory = value;
					OnPropertyChanged(nameof(TemplatesDirectory));
				}
			}
		}

		private string sessionSplitMergeTemplate;

		public string SessionSplitMergeTemplate
		{
			get => sessionSplitMergeTemplate;
			set
			{
				if (string.IsNullOrEmpty(value))
					return;
				if (!string.Equals(value, sessionSplitMergeTemplate))
				{
					sessionSplitMergeTemplate = value;
					OnPropertyChanged(nameof(SessionSplitMergeTemplate));
				}
			}
		}

		/// <summary>
		/// The string always holds the normalized form produced by GenerateAutoSplitTimesString.
		/// </summary>
		private TimeSpan[] autoSplitTimes;
		private string autoSplitTimesString;

		public TimeSpan[] AutoSplitTimes
		{
			get => autoSplitTimes;
			// Equals compares array references, so a new array with the same contents still fires
			// both notifications. Values set here are not sorted or filtered, unlike the string
			// path.
			set
			{
				if (value == null)
					return;
				else if (value.Equals(autoSplitTimes))
					return;

				autoSplitTimes = value;
				autoSplitTimesString = GenerateAutoSplitTimesString(autoSplitTimes);
				OnPropertyChanged(nameof(AutoSplitTimes));
				OnPropertyChanged(nameof(AutoSplitTimesString));
			}
		}

		public string AutoSplitTimesString
		{
			get => autoSplitTimesString;
			set
			{
				// Null is stored as empty. The text is parsed and then regenerated, so "14:00;
				// 9:30,9:30 x" ends up as times 09:30 and 14:00 and the string
				// "09:30:00,14:00:00".
				value = value ?? "";
				if (string.Equals(value, autoSplitTimesString))
					return;

				autoSplitTimesString = value;
				autoSplitTimes = ParseAutoSplitTimesString(autoSplitTimesString);
				autoSplitTimesString = GenerateAutoSplitTimesString(autoSplitTimes);

				OnPropertyChanged(nameof(AutoSplitTimesString));
				OnPropertyChanged(nameof(AutoSplitTimes));
			}
		}

		private PocVaStatisticsSettings pocVaSettings;

		/// <summary>
		/// Null or the same instance is ignored.
		/// </summary>
		public PocVaStatisticsSettings PocVaSettings { get => pocVaSettings; set { if (value == null || ReferenceEquals(value, pocVaSettings)) return; pocVaSettings = value; OnPropertyChanged(nameof(PocVaSettings)); } }

		public MarketProfilePlusParameters() : base(Product.MarketProfilePlus)
		{
		}

		internal override void Free()
		{
			Disposer.FreeObject<PocVaStatisticsSettings>(pocVaSettings, null);
			pocVaSettings = null;
			autoSplitTimes = null;
			base.Free();
		}

		protected override void onDefaultValues()
		{
			// tpoLength, ibLength and openRangeLength are written to their fields, bypassing the
			// setters' checks and notifications. TemplatesDirectory and AutoSplitTimesString go
			// through their setters, and the empty string leaves autoSplitTimes as an empty array
			// rather than null.
			base.onDefaultValues();
			this.HistoricalDataSource = HistoricalDataSource.OneMinuteData;
			this.tpoLength = 30;
			this.ibLength = 2;
			this.openRangeLength = 60;
			this.TemplatesDirectory = Constants.Path_Templates_MarketProfilePlus;
			this.AutoSplitTimesString = "";
			this.pocVaSettings = new PocVaStatisticsSettings()
			{
				ExcludedProperties = pocVaExcluded,
				CalculationMode =
					PocVaStatisticsMode.Poc
					| PocVaStatisticsMode.Mean
					| PocVaStatisticsMode.VaMean
					| PocVaStatisticsMode.Va1
					| PocVaStatisticsMode.Va2
			};
		}

		private TimeSpan[] ParseAutoSplitTimesString(string value)
		{
			// Entries that are no time of day are dropped; the rest come back sorted, each once.
			return value.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => TimeSpan.TryParse(x, System.Globalization.CultureInfo.InvariantCulture, out var t) && t >= TimeSpan.Zero && t.TotalDays < 1 ? t : TimeSpan.MinValue)
				.Where(t => t != TimeSpan.MinValue).Distinct().OrderBy(t => t).ToArray();
		}

		private string GenerateAutoSplitTimesString(TimeSpan[] values)
		{
			// Null and empty arrays both give "".
			if (values == null || values.Length == 0)
				return "";

			// Each time is written as hh:mm:ss, joined by commas, a form the parser accepts back.
			return string.Join(",", values.Select(x => x.ToString()).ToArray());
		}
	}
}
