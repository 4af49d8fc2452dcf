/*
 * Exposes four evo statistic toggles (Mean, VA Mean, VA#1, VA#2), each with its own line style,
 * plus the button settings, the Direct2D brush handles and the cleanup for this renderer's
 * settings. The four Show properties keep no booleans of their own; each reads and writes one
 * PocVaStatisticsMode flag in the shared evoValuesDisplay field. The line and button setters keep
 * a new object built from the assigned value, pass it through ChangeChildValue and then raise
 * OnPropertyChanged. Free passes the child objects to Disposer.FreeObject, then clears the
 * references and finally calls the base class.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Common.Profile.Statistics.PocVa;
using EVDELIX.Drawing;
using EVDELIX.Util.Extensions;
using SharpDX.Direct2D1;

namespace EVDELIX.Core.Render
{
    public partial class VolumeProfileRendererSettings : ConfigurableCopyableDrawingObjectBase
    {
        #region Settings

        [Display(Name = "Show evo Mean", Order = 44)]
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowEvoMean
        {
            // The value comes only from the Mean bit of evoValuesDisplay, so anything else that
            // changes that field also changes what this property reports.
            get { return evoValuesDisplay.HasFlag(PocVaStatisticsMode.Mean); }
            set
            {
                // Comparing against the current flag state means assigning the value already shown
                // changes nothing and raises no notification.
                if (value == ShowEvoMean)
                    return;
                // SetFlagValue's result is written back to the shared field, which the other three
                // Show properties also read.
                evoValuesDisplay = evoValuesDisplay.SetFlagValue(PocVaStatisticsMode.Mean, value);
                OnPropertyChanged(nameof(ShowEvoMean));
            }
        }

        [NotifyParentProperty(true)]
        [Display(Name = "evo Mean line", Order = 45)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public LineSettings LineEvoMean
        {
            get { return lineEvoMean; }
            set
            {
                // A null value or the instance already held is ignored, so this setter can never
                // clear the line settings.
                if (value == null || value == lineEvoMean)
                    return;
                // The field receives a new LineSettings built from the value rather than the
                // caller's object itself, and ChangeChildValue handles the swap under the
                // property's name.
                ChangeChildValue(ref lineEvoMean, new LineSettings(value), nameof(LineEvoMean));
                OnPropertyChanged(nameof(LineEvoMean));
            }
        }

        [Display(Name = "Show evo VA Mean", Order = 46)]
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowEvoVaMean
        {
            get { return evoValuesDisplay.HasFlag(PocVaStatisticsMode.VaMean); }
            set
            {
                // This follows the same pattern as ShowEvoMean, but on the VaMean bit.
                if (value == ShowEvoVaMean)
                    return;
                evoValuesDisplay = evoValuesDisplay.SetFlagValue(PocVaStatisticsMode.VaMean, value);
                OnPropertyChanged(nameof(ShowEvoVaMean));
            }
        }

        [NotifyParentProperty(true)]
        [Display(Name = "evo VA Mean line", Order = 47)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public LineSettings LineEvoVaMean
        {
            get { return lineEvoVaMean; }
            set
            {
                // A null value is ignored here too, so LineEvoVaMean keeps its last non-null
                // settings.
                if (value == null || value == lineEvoVaMean)
                    return;
                ChangeChildValue(ref lineEvoVaMean, new LineSettings(value), nameof(LineEvoVaMean));
                OnPropertyChanged(nameof(LineEvoVaMean));
            }
        }

        [Display(Name = "Show evo VA#1", Order = 48)]
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowEvoVa1
        {
            get { return evoValuesDisplay.HasFlag(PocVaStatisticsMode.Va1); }
            set
            {
                // Setting VA#1 to its current state returns early, so repeated assignments cause
                // no repaint.
                if (value == ShowEvoVa1)
                    return;
                evoValuesDisplay = evoValuesDisplay.SetFlagValue(PocVaStatisticsMode.Va1, value);
                OnPropertyChanged(nameof(ShowEvoVa1));
            }
        }

        [NotifyParentProperty(true)]
        [Display(Name = "evo VA#1 line", Order = 49)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public LineSettings LineEvoVa1
        {
            get { return lineEvoVa1; }
            set
            {
                // The same null and same-instance guard as the other line setters.
                if (value == null || value == lineEvoVa1)
                    return;
                ChangeChildValue(ref lineEvoVa1, new LineSettings(value), nameof(LineEvoVa1));
                OnPropertyChanged(nameof(LineEvoVa1));
            }
        }

        [Display(Name = "Show evo VA#2", Order = 50)]
        [VisualSettings(TopSpace = true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool ShowEvoVa2
        {
            get { return evoValuesDisplay.HasFlag(PocVaStatisticsMode.Va2); }
            set
            {
                // This works on the Va2 bit of the shared flag field, independently of the Va1
                // bit.
                if (value == ShowEvoVa2)
                    return;
                evoValuesDisplay = evoValuesDisplay.SetFlagValue(PocVaStatisticsMode.Va2, value);
                OnPropertyChanged(nameof(ShowEvoVa2));
            }
        }

        [NotifyParentProperty(true)]
        [Display(Name = "evo VA#2 line", Order = 51)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public LineSettings LineEvoVa2
        {
            get { return lineEvoVa2; }
            set
            {
                // The null guard means the VA#2 line style cannot be removed through this setter.
                if (value == null || value == lineEvoVa2)
                    return;
                ChangeChildValue(ref lineEvoVa2, new LineSettings(value), nameof(LineEvoVa2));
                OnPropertyChanged(nameof(LineEvoVa2));
            }
        }

        /// <summary>
        /// Because IsNullable is true, XmlSerializer writes a null Buttons as a ButtonsSettings
        /// element marked nil rather than leaving the element out.
        /// </summary>
        [XmlElement("ButtonsSettings", IsNullable = true)]
        [Display(Name = "Buttons", Order = 52)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public ButtonsSettings Buttons
        {
            get { return buttonsSettings; }
            set
            {
                if (value == buttonsSettings)
                    return;
                // Unlike the line setters, this one accepts null and stores it, so the buttons can
                // be removed; Free depends on that when it assigns null.
                ChangeChildValue(ref buttonsSettings, value == null ? null : new ButtonsSettings(value), nameof(Buttons));
                OnPropertyChanged(nameof(Buttons));
            }
        }

        /// <summary>
        /// The brush properties are marked DxResource, are readable inside the assembly and can be
        /// assigned only within this class.
        /// </summary>
        [DxResource]
        internal Brush DxBrushStandard { get { return brushStandard; } private set { brushStandard = value; } }

        [DxResource]
        internal Brush DxBrushVa1Inside { get { return brushVa1Inside; } private set { brushVa1Inside = value; } }
        [DxResource]
        internal Brush DxBrushVa2Inside { get { return brushVa2Inside; } private set { brushVa2Inside = value; } }

        [DxResource]
        internal Brush DxBrushVa1Low { get { return brushVa1Low; } private set { brushVa1Low = value; } }
        [DxResource]
        internal Brush DxBrushVa1High { get { return brushVa1High; } private set { brushVa1High = value; } }
        [DxResource]
        internal Brush DxBrushVa2Low { get { return brushVa2Low; } private set { brushVa2Low = value; } }
        [DxResource]
        internal Brush DxBrushVa2High { get { return brushVa2High; } private set { brushVa2High = value; } }

        [DxResource]
        internal Brush DxBrushPoc { get { return brushPoc; } private set { brushPoc = value; } }

        [DxResource]
        internal Brush DxBrushMean { get { return brushMean; } private set { brushMean = value; } }
        [DxResource]
        internal Brush DxBrushVaMean { get { return brushVaMean; } private set { brushVaMean = value; } }
        [DxResource]
        internal Brush DxBrushBarEdge { get { return brushBarEdge; } private set { brushBarEdge = value; } }
        /// <summary>
        /// Unlike the other brushes, DxBrushBack is an auto-property with no named backing field.
        /// </summary>
        [DxResource]
        internal Brush DxBrushBack { get; private set; }

        #endregion Settings


        #region Methods

        /// <summary>
        /// The order matters: each child object is handed to Disposer.FreeObject while its
        /// reference is still set, and only after that are the references cleared.
        /// </summary>
        internal override void Free()
        {
            Disposer.FreeObject(Background, null);
            Disposer.FreeObject(Border, null);
            Disposer.FreeObject(Buttons, null);
            Disposer.FreeObject(Data, null);

            // The PocVa settings and both areas are only cleared here; they are not passed to
            // Disposer first.
            PocVaSettings = null;

            ProfileArea = null;

            TotalArea = null;

            Background = null;
            Border = null;
            // Assigning null goes through the Buttons setter, so ChangeChildValue receives null
            // and a change notification is raised.
            Buttons = null;
            Data = null;

            // The base cleanup runs last, after this class has released and cleared its own
            // children.
            base.Free();
        }

        #endregion Methods
    }
}
