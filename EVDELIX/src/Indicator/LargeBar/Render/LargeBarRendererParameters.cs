/*
 * Holds the large-bar renderer's display settings: three show flags, two WPF brushes for the pips
 * label, and line styles for the Fibonacci and range lines. Each setter raises a change
 * notification only when the value actually differs. The brush and line setters ignore null.
 * onCreateResources fills any setting that is still null with a default. onCreateDxResources then
 * turns the two pips brushes into Direct2D brushes for a render target, and it relies on those
 * brushes having been set first. Free clears the fields before the base cleanup.
 */
using NinjaTrader.NinjaScript;
using SIO = System.IO;
using IO = System.IO;

using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using EVDELIX.Common.ComponentModel;
using System.Windows.Media;
using System;
using EVDELIX.Drawing;
using EVDELIX.Core.Render;
using EVDELIX.Core.Indicator;
using EVDELIX.Core;
using SWM = System.Windows.Media;
using SharpDX.Direct2D1;
using System.ComponentModel.DataAnnotations;
using EVDELIX.Common;
using EVDELIX.Common.Data;
using NinjaTrader.Data;
using NtData = NinjaTrader.Data;
using EVDELIX.Indicator.LargeBar.Core;
using EVDELIX.Indicator.LargeBar;

namespace EVDELIX.Indicator.LargeBar.Render
{
	internal class LargeBarRendererParameters : RendererParametersBase<LargeBarParameters, LargeBarEngine>
	{
		/// <summary>
		/// The flags start false and are only changed through their properties below.
		/// </summary>
		private bool showFibo;
		private bool showRange;
		private bool showPipsCount;
		[Resource]
		private System.Windows.Media.Brush colorPipsBack;
		[Resource]
		private System.Windows.Media.Brush colorPipsText;
		[Resource]
		private LineSettings lineFibo;
		[Resource]
		private LineSettings lineRange;

		public LargeBarRendererParameters(LargeBarParameters parameters) : base(parameters) { }

		public bool ShowRange
		{
			get
			{
				return showRange;
			}
			set
			{
				if (value != showRange)
				{
					showRange  = value;
					OnPropertyChanged("ShowRange");
				}
			}
		}

		public bool ShowPipsCount
		{
			get
			{
				return showPipsCount;
			}
			set
			{
				if(value != showPipsCount)
				{
					showPipsCount = value;
					OnPropertyChanged("ShowPipsCount");
				}
			}
		}
		
		public bool ShowFibo
		{
			get
			{
				return showFibo;
			}
			set
			{
				if (value != showFibo)
				{
					showFibo = value;
					OnPropertyChanged("ShowFibo");
				}
			}
		}

		public System.Windows.Media.Brush ColorPipsBack
		{
            get { return colorPipsBack; }
			set
			{
				// Null is ignored, so a brush cannot be cleared through this setter. The
				// comparison is against the stored frozen brush, and the field holds whatever
				// GetFrozenBrush returns for the value.
				if (value != null && 
                   (colorPipsBack==null || !value.Equals(colorPipsBack)))
                {
					colorPipsBack = value.GetFrozenBrush();
					OnPropertyChanged("ColorPipsBack");
				}
			}
		}

		public System.Windows.Media.Brush ColorPipsText
		{
            get { return colorPipsText; }
			set
			{
				if (value != null &&
                   (colorPipsText==null || !value.Equals(colorPipsText)))
                {
					colorPipsText = value.GetFrozenBrush();
					OnPropertyChanged("ColorPipsText");
				}
			}
		}

		public LineSettings LineRange
		{
			get
			{
				return lineRange;
			}
			set
			{
				if (value != null && (lineRange == null || !value.Equals(lineRange)))
                {
					// The field receives a new LineSettings built from the value, so the caller's
					// own instance is never stored. ChangeChildValue gets the field by reference
					// along with the property name.
					ChangeChildValue(ref lineRange, new LineSettings(value), "LineRange");

					OnPropertyChanged("LineRange");
				}
			}
		}

		public LineSettings LineFibo
		{
            get { return lineFibo; }
			set
			{
				if (value != null && 
                   (lineFibo==null || !value.Equals(lineFibo)))
                {
					ChangeChildValue(ref lineFibo, new LineSettings(value), "LineFibo");

					OnPropertyChanged("LineFibo");
				}
			}
		}

		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushPipsBack { get; private set; }

		[DxResource]
		internal SharpDX.Direct2D1.Brush DxBrushPipsText { get; private set; }

		/// <summary>
		/// The fields are cleared directly rather than through the setters, which ignore null, so
		/// no change notifications fire here.
		/// </summary>
		internal override void Free()
		{
			colorPipsBack = null;
			colorPipsText = null;
			lineRange = null;
			lineFibo = null;

			base.Free();
		}

		protected override void onCreateResources()
		{
			base.onCreateResources();

			// The defaults go through the property setters, so each one raises a change
			// notification. Settings that are already non-null are kept.
			if (ColorPipsBack == null)
            {
				ColorPipsBack = Brushes.Yellow.GetFrozenBrush(20);
			}
			if (ColorPipsText == null)
            {
				ColorPipsText = Brushes.Black.GetFrozenBrush(10);
			}
			if (LineFibo == null)
            {
				LineFibo = new LineSettings(Brushes.Gray.GetFrozenBrush(10), 2f, LineDashStyle.Dash);
			}
			if (LineRange == null)
            {
				LineRange = new LineSettings(Brushes.Magenta.GetFrozenBrush(20), 2f, LineDashStyle.DotDash);
			}
		}

		protected override void onCreateDxResources(RenderTarget target)
		{
			base.onCreateDxResources(target);

			// These brushes are tied to the given render target and are rebuilt on each call from
			// the current WPF brushes.
			DxBrushPipsBack = ColorPipsBack.ToDxBrush(target);
			DxBrushPipsText = ColorPipsText.ToDxBrush(target);
		}
	}
}
