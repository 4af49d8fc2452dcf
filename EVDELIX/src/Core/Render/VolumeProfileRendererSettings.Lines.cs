/*
 * Exposes the line-related settings of the volume profile renderer: naked-line toggles and their
 * line styles, the volume node mode with HVN and LVN lines, and the evo POC toggle and line. The
 * boolean toggles store nothing of their own; each reads or writes one PocVaStatisticsMode bit in
 * one of two shared flag fields, nakedLinesDisplay or evoValuesDisplay. Every setter returns early
 * when the value is unchanged, so OnPropertyChanged fires only on a real change. LineSettings
 * setters ignore null and store a newly built LineSettings through ChangeChildValue before
 * notifying.
 */
using EVDELIX.Drawing;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Util.Extensions;

namespace EVDELIX.Core.Render
{
	public partial class VolumeProfileRendererSettings : ConfigurableCopyableDrawingObjectBase
	{
		/// <summary>
		/// RefreshProperties.All asks a property grid to re-query every property after this one
		/// changes, not just to repaint.
		/// </summary>
		[Display(Name = "Naked lines display mode", Order = 28)]
		[RefreshProperties(RefreshProperties.All)]
		public NakedLinesDisplayMode NakedLinesDisplayMode
		{
			get { return nakedLinesDisplayMode; }
			set
			{
				// An equal value returns before the field is written, so no change notification is
				// raised.
				if (value == nakedLinesDisplayMode)
					return;

				nakedLinesDisplayMode = value;
				OnPropertyChanged(nameof(NakedLinesDisplayMode));
			}
		}

		[VisualSettings(TopSpace = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Display(Name = "Show naked POC", Order = 29)]
		public bool ShowNakedPoc
		{
			// The five naked-line toggles (POC, Mean, VA Mean, VA#1, VA#2) are views over bits of
			// the single nakedLinesDisplay field, so any of them can be on together.
			get { return nakedLinesDisplay.HasFlag(PocVaStatisticsMode.Poc); }
			set
			{
				// Comparing with the getter means setting a bit that is already set, or clearing
				// one already clear, raises no notification.
				if (value == ShowNakedPoc)
					return;

				// The result of SetFlagValue is stored back into the field, because the extension
				// works on an enum value and returns the new flags rather than changing the field
				// itself.
				nakedLinesDisplay = nakedLinesDisplay.SetFlagValue(PocVaStatisticsMode.Poc, value);
				OnPropertyChanged(nameof(ShowNakedPoc));
			}
		}

		[Display(Name = "Naked POC line", Order = 30)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[NotifyParentProperty(true)]
		public LineSettings LineNakedPoc
		{
			get { return lineNakedPoc; }
			set
			{
				// A null assignment is ignored, so the property keeps its current LineSettings,
				// and assigning the value already held under == does nothing.
				if (value == null || value == lineNakedPoc)
					return;

				// The field receives a new LineSettings built from the incoming one, not the
				// caller's instance; ChangeChildValue gets the field by ref together with the
				// property name.
				ChangeChildValue(ref lineNakedPoc, new LineSettings(value), nameof(LineNakedPoc));
				OnPropertyChanged(nameof(LineNakedPoc));
			}
		}

		[VisualSettings(TopSpace = true)]
		[Display(Name = "Show naked Mean", Order = 31)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public bool ShowNakedMean
		{
			// Same pattern as ShowNakedPoc, but on the Mean bit of the same nakedLinesDisplay
			// flags.
			get { return nakedLinesDisplay.HasFlag(PocVaStatisticsMode.Mean); }
			set
			{
				if (value == ShowNakedMean)
					return;

				nakedLinesDisplay = nakedLinesDisplay.SetFlagValue(PocVaStatisticsMode.Mean, value);
				OnPropertyChanged(nameof(ShowNakedMean));
			}
		}

		[NotifyParentProperty(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Display(Name = "Naked Mean line", Order = 32)]
		public LineSettings LineNakedMean
		{
			get { return lineNakedMean; }
			set
			{
				if (value == null || value == lineNakedMean)
					return;

				ChangeChildValue(ref lineNakedMean, new LineSettings(value), nameof(LineNakedMean));
				OnPropertyChanged(nameof(LineNakedMean));
			}
		}

		[Display(Name = "Show naked VA Mean", Order = 33)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[VisualSettings(TopSpace = true)]
		public bool ShowNakedVaMean
		{
			// Uses the VaMean bit, which is separate from the Mean bit used by ShowNakedMean.
			get { return nakedLinesDisplay.HasFlag(PocVaStatisticsMode.VaMean); }
			set
			{
				if (value == ShowNakedVaMean)
					return;

				nakedLinesDisplay = nakedLinesDisplay.SetFlagValue(PocVaStatisticsMode.VaMean, value);
				OnPropertyChanged(nameof(ShowNakedVaMean));
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[NotifyParentProperty(true)]
		[Display(Name = "Naked VA Mean line", Order = 34)]
		public LineSettings LineNakedVaMean
		{
			get { return lineNakedVaMean; }
			set
			{
				if (value == null || value == lineNakedVaMean)
					return;

				ChangeChildValue(ref lineNakedVaMean, new LineSettings(value), nameof(LineNakedVaMean));
				OnPropertyChanged(nameof(LineNakedVaMean));
			}
		}

		[Display(Name = "Show naked VA#1", Order = 35)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[VisualSettings(TopSpace = true)]
		public bool ShowNakedVa1
		{
			// The VA#1 and VA#2 toggles use the separate Va1 and Va2 bits, so each can be shown
			// alone.
			get { return nakedLinesDisplay.HasFlag(PocVaStatisticsMode.Va1); }
			set
			{
				if (value == ShowNakedVa1)
					return;

				nakedLinesDisplay = nakedLinesDisplay.SetFlagValue(PocVaStatisticsMode.Va1, value);
				OnPropertyChanged(nameof(ShowNakedVa1));
			}
		}

		[Display(Name = "Naked VA#1 line", Order = 36)]
		[NotifyParentProperty(true)]
		[RefreshProperties(RefreshProperties.All)]
		public LineSettings LineNakedVa1
		{
			get { return lineNakedVa1; }
			set
			{
				if (value == null || value == lineNakedVa1)
					return;

				ChangeChildValue(ref lineNakedVa1, new LineSettings(value), nameof(LineNakedVa1));
				OnPropertyChanged(nameof(LineNakedVa1));
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[VisualSettings(TopSpace = true)]
		[Display(Name = "Show naked VA#2", Order = 37)]
		public bool ShowNakedVa2
		{
			get { return nakedLinesDisplay.HasFlag(PocVaStatisticsMode.Va2); }
			set
			{
				if (value == ShowNakedVa2)
					return;

				nakedLinesDisplay = nakedLinesDisplay.SetFlagValue(PocVaStatisticsMode.Va2, value);
				OnPropertyChanged(nameof(ShowNakedVa2));
			}
		}

		[NotifyParentProperty(true)]
		[Display(Name = "Naked VA#2 line", Order = 38)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public LineSettings LineNakedVa2
		{
			get { return lineNakedVa2; }
			set
			{
				if (value == null || value == lineNakedVa2)
					return;

				ChangeChildValue(ref lineNakedVa2, new LineSettings(value), nameof(LineNakedVa2));
				OnPropertyChanged(nameof(LineNakedVa2));
			}
		}

		[Display(Name = "Volume nodes display mode", Order = 39)]
		[VisualSettings(TopSpace = true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public VolumeNodesDisplayMode VolumeNodesDisplayMode
		{
			get { return volumeNodesDisplayMode; }
			set
			{
				// A plain enum field with the same unchanged-value guard, kept apart from the
				// naked-line flags.
				if (value == volumeNodesDisplayMode)
					return;

				volumeNodesDisplayMode = value;
				OnPropertyChanged(nameof(VolumeNodesDisplayMode));
			}
		}

		[Display(Name = "HVN line", Order = 40)]
		[NotifyParentProperty(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		public LineSettings LineHvn
		{
			get { return lineHvn; }
			set
			{
				// HVN and LVN lines follow the same null and same-value guard as the naked lines,
				// but no show flag here governs them.
				if (value == null || value == lineHvn)
					return;

				ChangeChildValue(ref lineHvn, new LineSettings(value), nameof(LineHvn));
				OnPropertyChanged(nameof(LineHvn));
			}
		}

		[NotifyParentProperty(true)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Display(Name = "LVN line", Order = 41)]
		public LineSettings LineLvn
		{
			get { return lineLvn; }
			set
			{
				if (value == null || value == lineLvn)
					return;

				ChangeChildValue(ref lineLvn, new LineSettings(value), nameof(LineLvn));
				OnPropertyChanged(nameof(LineLvn));
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[VisualSettings(TopSpace = true)]
		[Display(Name = "Show evo POC", Order = 42)]
		public bool ShowEvoPoc
		{
			// Evo toggles use their own evoValuesDisplay field, so this Poc bit is independent of
			// ShowNakedPoc even though both test PocVaStatisticsMode.Poc.
			get { return evoValuesDisplay.HasFlag(PocVaStatisticsMode.Poc); }
			set
			{
				if (value == ShowEvoPoc)
					return;

				evoValuesDisplay = evoValuesDisplay.SetFlagValue(PocVaStatisticsMode.Poc, value);
				OnPropertyChanged(nameof(ShowEvoPoc));
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[Display(Name = "evoPOC line", Order = 43)]
		[NotifyParentProperty(true)]
		public LineSettings LineEvoPoc
		{
			get { return lineEvoPoc; }
			set
			{
				// Same guard and rebuild-then-notify steps as the other line settings, so a null
				// evoPOC line is never stored through this setter.
				if (value == null || value == lineEvoPoc)
					return;

				ChangeChildValue(ref lineEvoPoc, new LineSettings(value), nameof(LineEvoPoc));
				OnPropertyChanged(nameof(LineEvoPoc));
			}
		}
	}
}
