using System;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common.ComponentModel;

namespace EVDELIX.Common.Profile.Statistics.VolumeNodes
{
#if NT8
	public class VolumeNodesStatisticsSettings : VolumeProfileStatisticsSettingsBase
#else
	public class VolumeNodesStatisticsSettings : VolumeProfileStatisticsSettingsBase
#endif
	{
		private int priceRange;
		private int peakFactor;
		private int minimalNodesDistanceTicks;

		[Display(Name = "Price range", Order = 5)]
		public int PriceRange
		{
			get => priceRange; set
			{
				if (value != priceRange)
				{
					priceRange = value;
					OnPropertyChanged(nameof(PriceRange));
				}
			}
		}

		[VisualSettings(Slider = true)]
		[Range(1, 50)]
		[Display(Name = "Peak factor", Order = 6)]
		public int PeakFactor
		{
			get => peakFactor; set
			{
				if (value != peakFactor)
				{
					peakFactor = value;
					OnPropertyChanged(nameof(PeakFactor));
				}
			}
		}

		[VisualSettings(Slider = true)]
		[Range(1, 200)]
		[Display(Name = "Minimal distance ticks#", Order = 7)]
		public int MinimalNodesDistanceTicks
		{
			get => minimalNodesDistanceTicks; set
			{
				if (value != minimalNodesDistanceTicks)
				{
					minimalNodesDistanceTicks = value;
					OnPropertyChanged(nameof(MinimalNodesDistanceTicks));
				}
			}
		}

		protected override bool onCopyFrom(object other)
		{
			if (!base.onCopyFrom(other))
			{
				return false;
			}

			var settings = other as VolumeNodesStatisticsSettings;

			PriceRange = settings.PriceRange;
			PeakFactor = settings.PeakFactor;
			MinimalNodesDistanceTicks = settings.MinimalNodesDistanceTicks;

			return true;
		}
	}
}
