/*
 * Holds the order flow chart's drawing settings and turns them into Direct2D and DirectWrite
 * objects for painting. The settings are colors, fonts, widths, display toggles, and the pattern,
 * table and coloring-scheme child settings. Each property setter ignores null or unchanged input,
 * stores a frozen brush or a newly built copy, and raises a property-changed notification.
 * onCreateResources gives a default to anything still null. onCreateDxResources then builds a
 * device brush or text format from each stored value for a given render target, and Free releases
 * the child objects and clears every stored reference. onCreateDxResources reads every brush and
 * font with no null check, so the defaults from onCreateResources must already be in place when it
 * runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Media;

using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using static EVDELIX.Common.Settings;
using EVDELIX.Core.Render;
using EVDELIX.Drawing;
using EVDELIX.Indicator.OrderFlowChart.Core;
using EVDELIX.Indicator.OrderFlowChart.Patterns;
using EVDELIX.Indicator.OrderFlowChart.Patterns.UnfinishedBusiness;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;

using NinjaTrader.Gui.Tools;

using SharpDX.Direct2D1;
using SharpDX.DirectWrite;

using Brush = System.Windows.Media.Brush;

using Constants = EVDELIX.Common.Constants;

namespace EVDELIX.Indicator.OrderFlowChart.Render
{
	/// <summary>
	/// Pairs the order flow chart's parameter and engine types in the generic base; the settings
	/// below decide what the renderer draws and with which brushes and fonts.
	/// </summary>
	internal class OrderFlowChartRendererParameters : RendererParametersBase<OrderFlowChartParameters, OrderFlowChartEngine>
	{
		/// <summary>
		/// Only the base receives the parameters; every setting here stays null, false or zero
		/// until a setter or onCreateResources assigns it.
		/// </summary>
		public OrderFlowChartRendererParameters(OrderFlowChartParameters parameters) : base(parameters) { }

		#region Colors

		[Resource]
		private Brush profileColor;

		public override Boolean SupportsVisualSettings => true;

		public Brush ProfileColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.profileColor;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// A null brush is ignored, so this property can never be cleared back to null by
				// assignment; an equal brush is ignored too, which avoids a redundant store and
				// notification.
				if (value == null || value.Equals(this.profileColor))
					return;

				// The brush returned by GetFrozenBrush is stored, not the caller's brush, and the
				// DirectX brush is built from this stored one.
				this.profileColor = value.GetFrozenBrush();
				this.OnPropertyChanged(nameof(this.ProfileColor));
			}
		}

		[Resource]
		private Brush baseValueColor;

		public Brush BaseValueColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.baseValueColor;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.baseValueColor))
					return;

				this.baseValueColor = value.GetFrozenBrush();
				this.OnPropertyChanged(nameof(this.BaseValueColor));
			}
		}

		[Resource]
		private Brush bidAskSeparatorColor;

		public Brush BidAskSeparatorColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.bidAskSeparatorColor;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.bidAskSeparatorColor))
					return;

				this.bidAskSeparatorColor = value.GetFrozenBrush();
				this.OnPropertyChanged(nameof(this.BidAskSeparatorColor));
			}
		}

		[Resource]
		private ColoringScheme coloringScheme;

		public ColoringScheme ColoringScheme
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.coloringScheme;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Unlike the brush setters, null passes this check and can replace an existing
				// scheme.
				if (value == this.coloringScheme)
					return;

				// Replacement goes through ChangeChildValue with the property name, and then a
				// separate property-changed notification is still raised for the same name.
				this.ChangeChildValue(ref this.coloringScheme, value, nameof(this.ColoringScheme));
				this.OnPropertyChanged(nameof(this.ColoringScheme));
			}
		}

		private String coloringSchemeName;

		public String ColoringSchemeName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.coloringSchemeName;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Appended to the scheme name to form the XML file name, e.g. a name of "Default"
				// loads the file "Default.xml" in the coloring-scheme template folder.
				const String FILE_TYPE = ".xml";

				if (value == null)
					return;

				if (value != this.coloringSchemeName)
				{
					// The name is stored and announced before the file is loaded, so if
					// LoadFromXml fails the new name is already in place while the old scheme
					// remains.
					this.coloringSchemeName = value;

					this.OnPropertyChanged(nameof(this.ColoringSchemeName));

					// Assigning through the ColoringScheme property rather than the field routes
					// the loaded scheme through ChangeChildValue and its notification.
					this.ColoringScheme = ColoringScheme.LoadFromXml(Constants.Path_Templates_OrderFlowChart_ColoringScheme + this.coloringSchemeName + FILE_TYPE);
				}
			}
		}

		#endregion

		#region Appearance
		
		private Boolean showDelta;

		public Boolean ShowDelta
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.showDelta;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.showDelta)
					return;

				this.showDelta = value;

				this.OnPropertyChanged(nameof(this.ShowDelta));
			}
		}

		[Resource]
		private SimpleFont deltaFont;

		public SimpleFont DeltaFont
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.deltaFont;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.deltaFont))
					return;

				// A new SimpleFont is built from the four copied properties, so later edits to the
				// caller's font object do not change the stored delta font.
				this.deltaFont     = new SimpleFont { Family = value.Family, Bold = value.Bold, Italic = value.Italic, Size = value.Size };

				this.OnPropertyChanged(nameof(this.DeltaFont));
			}
		}

		[Resource]
		private Brush deltaPositiveColor;

		public Brush DeltaPositiveColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.deltaPositiveColor;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.deltaPositiveColor))
					return;

				this.deltaPositiveColor = value.GetFrozenBrush();

				this.OnPropertyChanged(nameof(this.DeltaPositiveColor));
			}
		}

		[Resource]
		private Brush deltaNegativeColor;

		public Brush DeltaNegativeColor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.deltaNegativeColor;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.deltaNegativeColor))
					return;

				this.deltaNegativeColor = value.GetFrozenBrush();

				this.OnPropertyChanged(nameof(this.DeltaNegativeColor));
			}
		}

		[Resource]
		private SimpleFont baseValueFont;

		public SimpleFont BaseValueFont
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.baseValueFont;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.baseValueFont))
					return;

				// Copied field by field like the delta font, so the stored base-value font is
				// independent of the object passed in.
				this.baseValueFont = new SimpleFont { Family = value.Family, Bold = value.Bold, Italic = value.Italic, Size = value.Size };

				this.OnPropertyChanged(nameof(this.BaseValueFont));
			}
		}

		/// <summary>
		/// No range check is made; any integer, including zero or negative, is stored as given.
		/// </summary>
		private Int32 barWidth;

		public Int32 BarWidth
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.barWidth;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.barWidth)
					return;

				this.barWidth = value;

				this.OnPropertyChanged(nameof(this.BarWidth));
			}
		}

		private Int32 numbersBarWidth;

		public Int32 NumbersBarWidth
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.numbersBarWidth;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.numbersBarWidth)
					return;

				this.numbersBarWidth = value;

				this.OnPropertyChanged(nameof(this.NumbersBarWidth));
			}
		}

		private Boolean showPOC;

		public Boolean ShowPOC
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.showPOC;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.showPOC)
					return;

				this.showPOC = value;

				this.OnPropertyChanged(nameof(this.ShowPOC));
			}
		}

		[Resource]
		private LineSettings pocStyle;

		public LineSettings POCStyle
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.pocStyle;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.pocStyle))
					return;

				// A new LineSettings built from value is stored, so the caller keeps no shared
				// reference to the POC line style held here.
				this.ChangeChildValue(ref this.pocStyle, new LineSettings(value), nameof(this.POCStyle));
				this.OnPropertyChanged(nameof(this.POCStyle));
			}
		}

		private Boolean showPatterns;

		public Boolean ShowPatterns
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.showPatterns;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.showPatterns)
					return;

				this.showPatterns = value;

				this.OnPropertyChanged(nameof(this.ShowPatterns));
			}
		}

		[Resource]
		private PatternAbsorbtionParameters patternAbsorbtionParameters;

		public PatternAbsorbtionParameters PatternAbsorbtionParameters
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.patternAbsorbtionParameters;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.patternAbsorbtionParameters))
					return;

				// Built from value before being handed to ChangeChildValue, the same pattern as
				// the POC style.
				this.ChangeChildValue(ref this.patternAbsorbtionParameters, new PatternAbsorbtionParameters(value), nameof(this.PatternAbsorbtionParameters));
				this.OnPropertyChanged(nameof(this.PatternAbsorbtionParameters));
			}
		}

		[Resource]
		private PatternUnfinishedBusinessParameters patternUnfinishedBusinessParameters;

		public PatternUnfinishedBusinessParameters PatternUnfinishedBusinessParameters
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.patternUnfinishedBusinessParameters;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.patternUnfinishedBusinessParameters))
					return;

				// Same copy-then-replace step as the absorption settings.
				this.ChangeChildValue(ref this.patternUnfinishedBusinessParameters, new PatternUnfinishedBusinessParameters(value), nameof(this.PatternUnfinishedBusinessParameters));
				this.OnPropertyChanged(nameof(this.PatternUnfinishedBusinessParameters));
			}
		}

		private ProportionalSizeType proportionalSizeType;

		public ProportionalSizeType ProportionalSizeType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.proportionalSizeType;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.proportionalSizeType)
					return;

				this.proportionalSizeType = value;

				this.OnPropertyChanged(nameof(this.ProportionalSizeType));
			}
		}

		private ProfileType profileType;

		public ProfileType ProfileType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.profileType;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.profileType)
					return;

				this.profileType = value;

				this.OnPropertyChanged(nameof(this.ProfileType));
			}
		}

		private Boolean showProfile;

		public Boolean ShowProfile
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.showProfile;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.showProfile)
					return;

				this.showProfile = value;

				this.OnPropertyChanged(nameof(this.ShowProfile));
			}
		}

		private Boolean showProfileAsBlock;

		public Boolean ShowProfileAsBlock
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.showProfileAsBlock;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.showProfileAsBlock)
					return;

				this.showProfileAsBlock = value;

				this.OnPropertyChanged(nameof(this.ShowProfileAsBlock));
			}
		}

		private Boolean showValues;

		public Boolean ShowValues
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.showValues;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.showValues)
					return;

				this.showValues = value;

				this.OnPropertyChanged(nameof(this.ShowValues));
			}
		}

		/// <summary>
		/// Has no public property; it is only given a value by the default in onCreateResources,
		/// and is converted to DxFontTableValue from there.
		/// </summary>
		[Resource]
		private SimpleFont tableValueFont;

		private ValueType valueType;

		public ValueType ValueType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.valueType;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.valueType)
					return;

				this.valueType = value;

				this.OnPropertyChanged(nameof(this.ValueType));
			}
		}

		private Boolean hideNarrowRows;

		public Boolean HideNarrowRows
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.hideNarrowRows;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.hideNarrowRows)
					return;

				this.hideNarrowRows = value;

				this.OnPropertyChanged(nameof(this.HideNarrowRows));
			}
		}

		private OrderFlowTableValues orderFlowTableValues;

		public OrderFlowTableValues OrderFlowTableValues
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.orderFlowTableValues;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == null || value.Equals(this.orderFlowTableValues))
					return;

				// Unlike the POC style and pattern settings, the object passed in is stored
				// without first building a copy.
				this.ChangeChildValue(ref this.orderFlowTableValues, value, nameof(this.OrderFlowTableValues));
				this.OnPropertyChanged(nameof(this.OrderFlowTableValues));
			}
		}

		/// <summary>
		/// Set only by the default in onCreateResources; there is no public property for it.
		/// </summary>
		[Resource]
		private Brush tableBackgroundColor;

		private PanelPosition panelPosition;

		public PanelPosition PanelPosition
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.panelPosition;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.panelPosition)
					return;

				this.panelPosition = value;

				this.OnPropertyChanged(nameof(this.PanelPosition));
			}
		}

		private Boolean showGraduatedSessionVolume;

		public Boolean ShowGraduatedSessionVolume
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this.showGraduatedSessionVolume;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value == this.showGraduatedSessionVolume)
					return;

				this.showGraduatedSessionVolume = value;

				this.OnPropertyChanged(nameof(this.ShowGraduatedSessionVolume));
			}
		}
		#endregion

		#region DirectResources

		/// <summary>
		/// Each device resource has a private setter and is assigned only in onCreateDxResources
		/// from the matching brush or font field.
		/// </summary>
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushSeparator { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushBaseValue { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushProfile { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushDeltaPositive { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushDeltaNegative { get; private set; }
		[DxResource]
		internal TextFormat DxFontDelta { get; private set; }
		[DxResource]
		internal TextFormat DxFontBaseValue { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushTableBackground { get; private set; }
		[DxResource]
		internal TextFormat DxFontTableValue { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushCell { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushMaxVolume { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushMaxPositive { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushMinNegative { get; private set; }
		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushTable { get; private set; }

		/// <summary>
		/// These five brushes have no public property, so their values come only from the defaults
		/// in onCreateResources.
		/// </summary>
		[Resource]
		private Brush maxVolumeColor;

		[Resource]
		private Brush maxPositiveColor;

		[Resource]
		private Brush minNegativeColor;

		[Resource]
		private Brush cellColor;

		[Resource]
		private Brush tableColor;

		#endregion

		#region MemberMethods

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override void Free()
		{
			// The four child setting objects are handed to Disposer before their references are
			// nulled, so freeing happens while the fields still point at them.
			Disposer.FreeObject(this.orderFlowTableValues);

			Disposer.FreeObject(this.coloringScheme);
			Disposer.FreeObject(this.patternAbsorbtionParameters);
			Disposer.FreeObject(this.patternUnfinishedBusinessParameters);

			// Brushes and fonts are only dereferenced, not disposed; a later onCreateResources
			// call would fill every one of them with defaults again.
			this.orderFlowTableValues = null;
			this.deltaFont = null;
			this.deltaPositiveColor = null;
			this.deltaNegativeColor = null;
			this.baseValueFont = null;
			this.baseValueColor = null;
			this.bidAskSeparatorColor = null;
			this.pocStyle = null;
			this.coloringScheme = null;
			this.patternAbsorbtionParameters = null;
			this.patternUnfinishedBusinessParameters = null;
			this.tableValueFont = null;
			this.profileColor = null;
			this.maxVolumeColor = null;
			this.maxPositiveColor = null;
			this.minNegativeColor = null;
			this.tableBackgroundColor = null;
			this.cellColor = null;
			this.tableColor = null;

			// Base cleanup runs last, after this class has released its own children.
			base.Free();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onCreateResources()
		{
			// Base resources are created first; then each null setting gets a default.
			base.onCreateResources();

			// Settings that have a public property are defaulted through it, so they go through
			// the same freezing, copying and notification as user input.
			if (ProfileColor == null) 
				this.ProfileColor = Color.FromArgb(130, 110, 210, 255).ToBrush();
			if (DeltaFont == null) 
				this.DeltaFont = new SimpleFont("Arial", 13) {Bold = true};
			if (DeltaNegativeColor == null) 
				this.DeltaNegativeColor = Brushes.Red;
			if (DeltaPositiveColor == null) 
				this.DeltaPositiveColor = Brushes.LimeGreen;
			if (BaseValueFont == null) 
				this.BaseValueFont = new SimpleFont("Arial", 11);
			// Fields without a property are assigned directly and frozen here, since no setter
			// exists to do it.
			if (this.maxVolumeColor == null) 
				this.maxVolumeColor = DrawingUtil.GetFrozenBrushFromArgb(255, 77, 77, 255);
			if (this.maxPositiveColor == null) 
				this.maxPositiveColor = Brushes.LimeGreen.GetFrozenBrush();
			if (this.minNegativeColor == null) 
				this.minNegativeColor = Brushes.Red.GetFrozenBrush();
			if (this.tableBackgroundColor == null) 
				this.tableBackgroundColor = DrawingUtil.GetFrozenBrushFromArgb(255, 227, 227, 227);
			if (this.cellColor == null) 
				this.cellColor = Brushes.White.GetFrozenBrush();
			if (this.tableColor == null) 
				this.tableColor = Brushes.Black.GetFrozenBrush();
			if (this.tableValueFont == null) 
				this.tableValueFont = new SimpleFont("Arial", 10);
			// Alpha 80 out of 255 gives a faint separator, roughly one third opaque.
			if (this.BidAskSeparatorColor == null) 
				this.BidAskSeparatorColor = Color.FromArgb(80, 170, 170, 170).ToBrush();
			if (this.BaseValueColor == null) 
				this.BaseValueColor = Brushes.DarkGray;
			if (this.POCStyle == null)
				this.POCStyle = new LineSettings(Brushes.Gold.GetFrozenBrush(), 2);

			// The file name is built from the current coloringSchemeName field, the same way the
			// ColoringSchemeName setter builds it.
			if (this.ColoringScheme == null)
				this.ColoringScheme = ColoringScheme.LoadFromXml(Constants.Path_Templates_OrderFlowChart_ColoringScheme + this.coloringSchemeName + ".xml");

			// The null check reads the field, but the default is assigned through the property so
			// ChangeChildValue sees the new child.
			if (this.patternAbsorbtionParameters == null)
				this.PatternAbsorbtionParameters = new PatternAbsorbtionParameters();

			if (this.patternUnfinishedBusinessParameters == null)
				this.PatternUnfinishedBusinessParameters = new PatternUnfinishedBusinessParameters();

			// Created last; nothing else in this method depends on the table values.
			if (this.orderFlowTableValues == null)
				this.OrderFlowTableValues = new OrderFlowTableValues();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void onCreateDxResources(RenderTarget target)
		{
			// Base device resources are created first; then every stored brush is converted for
			// this render target.
			base.onCreateDxResources(target);

			// ToDxBrush receives the target, so each DirectX brush is tied to the target passed
			// into this call.
			DxBrushProfile = this.ProfileColor.ToDxBrush(target);
			DxBrushMaxVolume = this.maxVolumeColor.ToDxBrush(target);
			DxBrushMaxPositive = this.maxPositiveColor.ToDxBrush(target);
			DxBrushDeltaNegative = this.DeltaNegativeColor.ToDxBrush(target);
			DxBrushDeltaPositive = this.DeltaPositiveColor.ToDxBrush(target);
			DxBrushMinNegative = this.minNegativeColor.ToDxBrush(target);
			DxBrushBaseValue = this.BaseValueColor.ToDxBrush(target);
			DxBrushSeparator = this.BidAskSeparatorColor.ToDxBrush(target);
			DxBrushTableBackground = this.tableBackgroundColor.ToDxBrush(target);
			DxBrushTable = this.tableColor.ToDxBrush(target);
			DxBrushCell = this.cellColor.ToDxBrush(target);

			// Text formats are built from the stored fonts alone and take no render target.
			DxFontDelta = this.DeltaFont.ToDirectWriteTextFormat();
			DxFontBaseValue = this.BaseValueFont.ToDirectWriteTextFormat();
			DxFontTableValue = this.tableValueFont.ToDirectWriteTextFormat();
		}

		#endregion
	}
}
