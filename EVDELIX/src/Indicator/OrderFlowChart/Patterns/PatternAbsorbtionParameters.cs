/*
 * Holds the editable settings of an absorption pattern on an order-flow chart. These are three
 * numeric thresholds (Ratio, Spread, Filter), ask and bid colors, line width and dash style, and
 * an alert mode with per-side alert switches and sound files. Most setters raise OnPropertyChanged
 * only when the value differs. The colors are kept as WPF brushes: onCreateResources fills in
 * defaults, onCreateDxResources turns them into Direct2D brushes, and the string properties at the
 * end carry them through XML. onCopyFrom copies every setting through the public setters.
 */
using EVDELIX.Gui.VisualSettings;
using EVDELIX.Indicator.OrderFlowChart.Patterns.Absorbtion;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Drawing;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using EVDELIX.Util.Serializer;
using NinjaTrader.Gui;
using SharpDX.Direct2D1;
using Brush = System.Windows.Media.Brush;
using DataAnnotations = System.ComponentModel.DataAnnotations;

namespace EVDELIX.Indicator.OrderFlowChart.Patterns
{
    /// <summary>
    /// The XML element name comes from this attribute rather than the class name, so renaming the
    /// class keeps stored settings readable, but changing this string does not.
    /// </summary>
    [XmlType("PatternAbsorbtion")]
    public class PatternAbsorbtionParameters : OrderFlowPatternParametersBase
    {
        #region Members
        /// <summary>
        /// The defaults for Ratio, Spread and Filter are 2, 1 and 100, which the parameters label
        /// shows as "R 2, S 1, F 100".
        /// </summary>
        double ratio = 2;

        int spread = 1;

        int filter = 100;

        float width = 1;

        LineDashStyle dashStyle = LineDashStyle.Solid;

        /// <summary>
        /// Alerts start with both sides switched off and the mode set to Realtime.
        /// </summary>
        PatternAbsorbtionAlertMode patternAbsorbtionAlertMode = PatternAbsorbtionAlertMode.Realtime;
        bool alertAskAbsorbtion = false;
        bool alertBidAbsorbtion = false;
        
        string alertAskAbsorbtionSoundFile = "";
        string alertBidAbsorbtionSoundFile = "";

        /// <summary>
        /// The brush is null until onCreateResources, a setter or XML loading assigns it, and it is
        /// never written to XML directly because its property is XmlIgnore.
        /// </summary>
        [Resource]
        Brush askAbsorbtionColor;

        [Resource]
        Brush bidAbsorbtionColor;
        #endregion


        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to rebuild the object from
        /// stored settings.
        /// </summary>
        public PatternAbsorbtionParameters() { }

        /// <summary>
        /// This constructor copies none of this class's fields itself, so anything copied from
        /// other comes from the base constructor; otherwise the field defaults above apply.
        /// </summary>
        public PatternAbsorbtionParameters(PatternAbsorbtionParameters other) : base(other) { }

        #region | Properties |


        /// <summary>
        /// Gets or sets the ratio.
        /// </summary>
        /// <value>The ratio.</value>
        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Ratio", Order = 1)]
        [VisualSettings(false)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public double Ratio
        {
            get { return ratio; }
            set
            {
                // The guard keeps repeated assignments quiet; for example, setting 2 while ratio
                // is already 2 raises no notification and causes no repaint.
                if (value != ratio)
                {
                    ratio = value;
                    OnPropertyChanged(nameof(Ratio));
                }
            }
        }

        /// <summary>
        /// Gets or sets the spread.
        /// </summary>
        /// <value>The spread.</value>
        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Spread", Order = 2)]
        [VisualSettings(false)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int Spread
        {
            get { return spread; }
            set
            {
                if (value != spread)
                {
                    spread = value;
                    OnPropertyChanged(nameof(Spread));
                }
            }
        }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>The filter.</value>
        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Filter", Order = 3)]
        [VisualSettings(false)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int Filter
        {
            get { return filter; }
            set
            {
                if (value != filter)
                {
                    filter = value;
                    OnPropertyChanged(nameof(Filter));
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of the ask Absorbtion.
        /// </summary>
        /// <value>The color of the ask Absorbtion.</value>
        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Ask absorbtion color", Order = 4)]
        [VisualSettings]
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.Repaint)]
        public Brush AskAbsorbtionColor
        {
            get { return askAbsorbtionColor; }
            set
            {
                // A null value is ignored, so a color cannot be cleared through this property and
                // the previous brush stays.
                if (value != null && !value.Equals(askAbsorbtionColor))
                {
                    // The field holds the result of DrawingUtil.GetFrozenBrush rather than value
                    // itself, so later Equals checks compare against that result.
                    askAbsorbtionColor = DrawingUtil.GetFrozenBrush(value);
                    OnPropertyChanged(nameof(AskAbsorbtionColor));
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of the bid Absorbtion.
        /// </summary>
        /// <value>The color of the bid Absorbtion.</value>
        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Bid absorbtion color", Order = 5)]
        [VisualSettings]
        [XmlIgnore]
        [RefreshProperties(RefreshProperties.Repaint)]
        public Brush BidAbsorbtionColor
        {
            get { return bidAbsorbtionColor; }
            set
            {
                // This has the same null-ignoring rule as the ask color: a null value keeps the
                // current brush.
                if (value != null && !value.Equals(bidAbsorbtionColor))
                {
                    bidAbsorbtionColor = DrawingUtil.GetFrozenBrush(value);
                    OnPropertyChanged(nameof(BidAbsorbtionColor));
                }
            }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Line width", Order = 6)]
        [DataAnnotations.Range(1d, 20d)]
        [VisualSettings]
        [RefreshProperties(RefreshProperties.Repaint)]
        public float Width
        {
            get { return width; }
            set
            {
                // The Range attribute of 1 to 20 only guides the property grid, and this setter
                // stores any value that differs, with exact float comparison.
                if (value != width)
                {
                    width = value;
                    OnPropertyChanged(nameof(Width));
                }
            }
        }

        /// <summary>
        /// Gets or sets the dash style.
        /// </summary>
        /// <value>The dash style.</value>
        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Line style", Order = 7)]
        [VisualSettings]
        [RefreshProperties(RefreshProperties.Repaint)]
        public LineDashStyle DashStyle
        {
            get { return dashStyle; }
            set
            {
                if (value != dashStyle)
                {
                    dashStyle = value;
                    OnPropertyChanged(nameof(DashStyle));
                }
            }
        }

        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Absorbtion alert mode", Order = 13)]
        [VisualSettings]
        public PatternAbsorbtionAlertMode PatternAbsorbtionAlertMode
        {
            get { return patternAbsorbtionAlertMode; }
            set
            {
                // The alert settings follow the same pattern as the others: a change notification
                // is raised only when the value actually changes.
                if (value != patternAbsorbtionAlertMode)
                {
                    patternAbsorbtionAlertMode = value;
                    OnPropertyChanged(nameof(PatternAbsorbtionAlertMode));
                }
            }
        }
        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Ask absorbtion alert", Order = 14)]
        [VisualSettings]
        public bool AlertAskAbsorbtion
        {
            get { return alertAskAbsorbtion; }
            set
            {
                if (value != alertAskAbsorbtion)
                {
                    alertAskAbsorbtion = value;
                    OnPropertyChanged(nameof(AlertAskAbsorbtion));
                }
            }
        }

        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Ask absorbtion sound file", Order = 15)]
        [VisualSettings(VisualSettingsExtendedType.Filename)]
        [PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "Sound files (*.wav; *.mp3; *.ogg)|*.wav;*.mp3;*.ogg")]
        public string AlertAskAbsorbtionSoundFile
        {
            get { return alertAskAbsorbtionSoundFile; }
            // Unlike the other settings, this assignment has no equality check and raises no
            // OnPropertyChanged, so listeners are not told when the sound file changes.
            set { alertAskAbsorbtionSoundFile = value; }
        }

        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Bid absorbtion alert", Order = 16)]
        [VisualSettings]
        public bool AlertBidAbsorbtion
        {
            get { return alertBidAbsorbtion; }
            set
            {
                if (value != alertBidAbsorbtion)
                {
                    alertBidAbsorbtion = value;
                    OnPropertyChanged(nameof(AlertBidAbsorbtion));
                }
            }
        }

        [NotifyParentProperty(true)] // Handled by parent!
        [DataAnnotations.Display(Name = "Bid absorbtion sound file", Order = 17)]
        [VisualSettings(VisualSettingsExtendedType.Filename)]
        [PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "Sound files (*.wav; *.mp3; *.ogg)|*.wav;*.mp3;*.ogg")]
        public string AlertBidAbsorbtionSoundFile
        {
            get { return alertBidAbsorbtionSoundFile; }
            // This is the same as the ask sound file: a plain assignment with no notification.
            set { alertBidAbsorbtionSoundFile = value; }
        }
        #endregion
        /// <summary>
		/// Gets the dx ask absorbtion.
		/// </summary>
		/// <value>The dx ask absorbtion.</value>
		[DxResource]
        internal SharpDX.Direct2D1.Brush DxAskAbsorbtion { get; private set; }

        /// <summary>
        /// Gets the dx bid absorbtion.
        /// </summary>
        /// <value>The dx bid absorbtion.</value>
        [DxResource]
        internal SharpDX.Direct2D1.Brush DxBidAbsorbtion { get; private set; }

        /// <summary>
        /// Gets the pattern parameters label.
        /// </summary>
        /// <returns></returns>
        protected override string onGetPatternParametersLabel()
        {
            // The label is built from the current values, so after Ratio is set to 3 with the
            // other defaults it reads "R 3, S 1, F 100".
            return string.Format("R {0}, S {1}, F {2}", Ratio, Spread, Filter);
        }

        /// <summary>
		/// Called when the NinjaTrader drawing resources are created.
		/// </summary>
		protected override void onCreateResources()
        {
            // Base resources are created first, then this class's own colors.
            base.onCreateResources();

            // Defaults are applied only when no brush exists, so colors loaded from XML or set
            // earlier survive. Assigning through the setter freezes the default and raises a
            // change notification.
            if (AskAbsorbtionColor == null)
            {
                AskAbsorbtionColor = Brushes.LimeGreen;
            }

            if (BidAbsorbtionColor == null)
            {
                BidAbsorbtionColor = Brushes.Red;
            }
        }

        /// <summary>
		/// Called when the DirectX drawing resources are created.
		/// </summary>
		protected override void onCreateDxResources(RenderTarget target)
        {
            // The base creates its Direct2D resources before this class converts its own brushes
            // for the same render target.
            base.onCreateDxResources(target);

            // This reads the WPF brushes that onCreateResources defaults, so both Direct2D brushes
            // mirror the current ask and bid colors. Within this class, only this method assigns
            // them, because their setters are private.
            DxAskAbsorbtion = AskAbsorbtionColor.ToDxBrush(target);
            DxBidAbsorbtion = BidAbsorbtionColor.ToDxBrush(target);
        }

        /// <summary>
        /// Called when a member property is changed (to support copy/paste).
        /// </summary>
        /// <param name="other">The object copying from.</param>
        /// <returns></returns>
        protected override bool onCopyFrom(object other)
        {
            // The base decides whether copying proceeds, and the cast below relies on it returning
            // true only for a compatible object.
            if (base.onCopyFrom(other))
            {
                var s = other as PatternAbsorbtionParameters;

                // Each value goes through its setter, so only values that actually change raise
                // notifications.
                Ratio = s.Ratio;
                Spread = s.Spread;
                Filter = s.Filter;

                // A null color on the source leaves this object's color unchanged because the
                // setter ignores null, and copied brushes pass through GetFrozenBrush again.
                AskAbsorbtionColor = s.AskAbsorbtionColor;
                BidAbsorbtionColor = s.BidAbsorbtionColor;

                Width = s.Width;
                DashStyle = s.DashStyle;

                PatternAbsorbtionAlertMode = s.PatternAbsorbtionAlertMode;
                AlertAskAbsorbtion = s.AlertAskAbsorbtion;
                // The sound files go through setters that raise no notification, so copying them
                // changes the values silently.
                AlertAskAbsorbtionSoundFile = s.AlertAskAbsorbtionSoundFile;
                AlertBidAbsorbtion = s.AlertBidAbsorbtion;
                AlertBidAbsorbtionSoundFile = s.AlertBidAbsorbtionSoundFile;
                return true;
            }

            return false;
        }

        // xml serialization >>

        /// <summary>
        /// Gets or sets the color of the Xml ask Absorbtion.
        /// </summary>
        /// <value>The color of the Xml ask Absorbtion.</value>
        [Browsable(false)]
        [XmlElement("AskAbsorbtionColor")]
        public string XmlAskAbsorbtionColor
        {
            // The current brush is written out as a string through BrushSerializer.
            // Browsable(false) hides this property from the grid, and the XmlElement name stands
            // in for the ignored Brush property.
            get { return BrushSerializer.ToString(AskAbsorbtionColor); }
            // The parsed brush goes through the color setter, so a null parse result leaves the
            // color unset until onCreateResources supplies the default.
            set { AskAbsorbtionColor = BrushSerializer.FromString(value); }
        }

        /// <summary>
        /// Gets or sets the color of the Xml bid Absorbtion.
        /// </summary>
        /// <value>The color of the Xml bid Absorbtion.</value>
        [Browsable(false)]
        [XmlElement("BidAbsorbtionColor")]
        public string XmlBidAbsorbtionColor
        {
            get { return BrushSerializer.ToString(BidAbsorbtionColor); }
            // This is the bid counterpart of the ask color proxy: the string is parsed back
            // through the bid color setter, with the same null handling.
            set { BidAbsorbtionColor = BrushSerializer.FromString(value); }
        }
    }
}
