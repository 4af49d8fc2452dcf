/*
 * Runs a NinjaTrader chart indicator whose calculation and drawing are delegated to an engine and
 * a renderer that a subclass supplies through four abstract factory methods. OnStateChange gives
 * the instance an id and a NinjaScriptBaseSource on its first call. It then dispatches each
 * NinjaScript state to a private handler, which calls the subclass hook before the matching engine
 * call, and afterwards passes the state on to the source. Parameters are built at SetDefaults, the
 * engine at Configure, and the renderer only on the first render that reaches it. Bar, tick, depth
 * and connection events go to the source, while chart mouse and keyboard events reach the renderer
 * only while both the engine and the renderer are valid.
 */
namespace EVDELIX.Core.Indicator
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Windows.Input;
	using System.Xml.Serialization;
	using NinjaTrader.Cbi;
	using NinjaTrader.Data;
	using NinjaTrader.Gui;
	using NinjaTrader.Gui.Chart;
	using NinjaTrader.NinjaScript;
    using NinjaTrader.NinjaScript.Indicators;
	using SharpDX.Direct2D1;
	using EVDELIX.Common;
	using EVDELIX.Core.Render;
	using EVDELIX.Core.Session;
	using EVDELIX.Drawing;
	using EVDELIX.Gui;
	using EVDELIX.Util;
    using EVDELIX.Util.Extensions;
    using EVDELIX.Util.Converter;

	/// <summary>
	/// Abstract base for the indicators. The properties below serve the implemented interfaces, and
	/// the internal properties give subclasses read access to the shared objects.
	/// </summary>
	[TypeConverter(typeof(EVDELIX.Util.Converter.IndicatorConverter))]
	public abstract class MarketProfitPackIndicatorBase : NinjaTrader.NinjaScript.Indicators.Indicator, ISource, IDynamicProperties, IInternalIdProvider, IProductProvider
	{
		/// <summary>
		/// A value of -1 means no id has been assigned yet. OnStateChange assigns one only while
		/// the value is negative, so the id stays the same for every later state change and appears
		/// in each log line.
		/// </summary>
		private long internalId = -1;
		/// <summary>
		/// Records whether the ten chart panel event handlers are subscribed, so that
		/// TryCreateAndAssociateRenderer adds them once and TryReleaseAndUnassociateRenderer
		/// removes them only if they were added.
		/// </summary>
		private bool handlersRegistered;
		/// <summary>
		/// Set to true at SetDefaults only when the indicator is not hosted by a strategy. It gates
		/// renderer creation and the renderer-parameters check in CopyTo.
		/// </summary>
		private bool useRenderer;
		/// <summary>
		/// Created lazily on the first OnStateChange. It receives all bar, market data, depth and
		/// connection events, and every state after its handler has run.
		/// </summary>
		private NinjaScriptBaseSource source;
		private IEngineParameters parameters;
		private IEngine engine;
		private IRendererParameters rendererParameters;
		private IRenderer renderer;
		/// <summary>
		/// One-shot flag used by OnRender. A pass that changes plot brushes sets it, requests a
		/// refresh and returns without drawing; the next pass skips the brush loop, resets the flag
		/// and draws.
		/// </summary>
		private bool refreshedAfterDataSeriesSettings;
		/// <summary>
		/// Cleared to null by TryRemoveProcessingProgressBar.
		/// </summary>
		private ProcessingProgressBar processingProgressBar;

		/// <summary>
		/// Called during SetDefaults. A null result is logged and thrown, but the same handler
		/// catches it, so the indicator continues with null parameters.
		/// </summary>
		internal abstract IEngineParameters onCreateParameters();

		/// <summary>
		/// Called during Configure. A null result throws, and the exception is logged and
		/// swallowed; the engine field then stays null, so the Active through Realtime handlers do
		/// nothing.
		/// </summary>
		internal abstract IEngine onCreateEngine();

		/// <summary>
		/// Called only when the indicator is not created by a strategy, right after the parameters
		/// exist.
		/// </summary>
		internal abstract IRendererParameters onCreateRendererParameters();

		/// <summary>
		/// Called lazily from OnRender. A null result only skips that pass, and the call is retried
		/// on the next render.
		/// </summary>
		internal abstract IRenderer onCreateRenderer();

		/// <summary>
		/// Joins the type name, the instrument's full name (or "-"), the active workspace name and
		/// the internal id with hyphens. For example, no instrument and id 7 give
		/// "Name---Workspace-7".
		/// </summary>
		protected string LogSource
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return string.Format("{0}-{1}-{2}-{3}", this.GetType().Name, this.Instrument != null ? this.Instrument.FullName : "-", NTUtil.GetActiveWorkspaceName(), this.InternalId); }
		}

        /// <summary>
        /// Fills the product name into the owner format. It feeds DisplayName and, through it, the
        /// Name set at SetDefaults; it yields the format with an empty name while parameters are
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual string FormatName()
        {
            return string.Format(Constants.OwnerProductNameVersionFormat, ProductName);
        }


        // ISource
        [Browsable(false)]
        [XmlIgnore]
		public long InternalId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.internalId; }
		}

        // IProductProvider
        [Browsable(false)]
        [XmlIgnore]
		public EVDELIX.Common.Product ProductCode
		{
			// Each product property falls back to None or an empty string while parameters are
			// null, which is the case before SetDefaults creates them and after LateRelease clears
			// them.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.Parameters == null ? EVDELIX.Common.Product.None : this.Parameters.ProductCode; }
		}

        // IProductProvider
        [Browsable(false)]
        [XmlIgnore]
		public string ProductName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.Parameters == null ? string.Empty : this.Parameters.ProductName; }
		}

        // IProductProvider
        [Browsable(false)]
        [XmlIgnore]
		public string ProductVersion
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.Parameters == null ? string.Empty : this.Parameters.ProductVersion; }
		}

		/// <summary>
		/// Source is null until the first OnStateChange, and LateRelease sets it back to null.
		/// </summary>
		internal NinjaScriptBaseSource Source
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.source; }
		}

		internal IEngineParameters Parameters
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.parameters; }
		}

		internal IEngine Engine
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.engine; }
		}

		internal IRendererParameters RendererParameters
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.rendererParameters; }
		}

		internal IRenderer Renderer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.renderer; }
		}

		internal ProcessingProgressBar ProcessingProgressBar
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.processingProgressBar; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { this.processingProgressBar = value; }
		}

		/// <summary>
		/// Computed on every read, so it tracks whatever parameters are current.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public override string DisplayName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return this.FormatName(); }
		}


		/// <summary>
		/// Registers the instance with ObjectManager before any state change. No engine, source or
		/// parameters exist yet at this point.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected MarketProfitPackIndicatorBase() : base()
		{
			ObjectManager.Instance.RegisterObject(this);

            Logger.Instance.DebugAndPrint(this.LogSource, "Instantiation completed.", EVDELIX.Common.Features.FeatureDetail.EnterExit);
        }

		/// <summary>
		/// Frees the renderer, the engine, the parameters, the renderer parameters and the source
		/// in that order, then nulls every field. Only StateTerminatedHandler calls it, and only
		/// when ChartBars is null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LateRelease()
		{
			Disposer.FreeObject<IRenderer>(this.renderer, null);

			Disposer.FreeObject<IEngine>(this.engine, null);

			Disposer.FreeObject<IEngineParameters>(this.parameters, null);

			// While on a chart, termination marks the renderer parameters as not releasable or
			// disposable. These flags are set back to true before Dispose, and IsDisposed is
			// checked afterwards; an error is logged if the object is still alive.
			if (this.rendererParameters != null)
			{
				((IDrawingObject)this.rendererParameters).CanBeReleased = true;
				((IDrawingObject)this.rendererParameters).CanBeDisposed = true;

				((IDisposable)this.rendererParameters).Dispose();

				if (!(this.rendererParameters as DrawingObjectBase).IsDisposed)
					Logger.Instance.Error(this.LogSource, "The renderer parameters could not be disposed.");
			}

			Disposer.FreeObject<IRendererParameters>(this.rendererParameters, null);

			Disposer.FreeObject<NinjaScriptBaseSource>(this.source, null);

            this.engine = null;
            this.renderer = null;
            this.source = null;
            this.parameters = null;
			this.rendererParameters = null;
		}


		/// <summary>
		/// The state hooks are empty by default. Each state handler calls its hook before the
		/// matching engine call, so the subclass sees every state before the engine does.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateSetDefaults()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateConfigure()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateActive()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateDataLoaded()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateHistorical()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateTransition()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateRealtime()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onStateTerminated()
		{
		}

		/// <summary>
		/// Called during Configure after the engine exists and before onStateConfigure. It is the
		/// point where subclasses can register plots through AddNewPlot, while Plots has just been
		/// reset to empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void onCreateAllUsedDataSeries()
		{
		}

		/// <summary>
		/// Consulted by IsPropertyVisible for every property name except the two handled there.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool onIsPropertyVisible(string property)
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool onIsPropertyEnabled(string property)
		{
			return true;
		}


		/// <summary>
		/// Applies the chart defaults, then rebuilds the parameters and, outside strategies, the
		/// renderer parameters, then sets Name and calls the subclass hook. Every exception is
		/// logged and swallowed, including the null-result ones thrown here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StateSetDefaultsHandler()
		{
			this.DrawOnPricePanel = true;
			this.ScaleJustification = ScaleJustification.Right;
			this.ArePlotsConfigurable = false;
			this.IsOverlay = true;
			this.IsSuspendedWhileInactive = false;
            this.ShowTransparentPlotsInDataBox = false;
            this.DisplayInDataBox = false;
            this.useRenderer = false;
            this.PaintPriceMarkers = true;
            this.Calculate = Calculate.OnEachTick;
			this.MaximumBarsLookBack = MaximumBarsLookBack.Infinite;

            try
			{
				// Any object already held in the field is freed before a new one replaces it.
				Disposer.FreeObject<BasicObjectBase>(this.parameters as BasicObjectBase, null);
				this.parameters = null;

				this.parameters = this.onCreateParameters();

				if (this.parameters == null)
				{
					Exception error = new Exception("The parameters object cannot be null.");
					Logger.Instance.Error(this.LogSource, error);
					throw error;
				}

				// A strategy-hosted instance never draws, so it gets neither renderer parameters
				// nor useRenderer.
				if (!this.IsCreatedByStrategy)
				{
					this.useRenderer = true;

					Disposer.FreeObject<BasicObjectBase>(this.rendererParameters as BasicObjectBase, null);
					this.rendererParameters = null;

	                this.rendererParameters = this.onCreateRendererParameters();

					if (this.rendererParameters == null)
					{
						Exception error = new Exception("The renderer parameters object cannot be null.");
						Logger.Instance.Error(this.LogSource, error);
						throw error;
					}
				}

				// Name reads DisplayName, which reads the new parameters, so this must follow
				// their creation.
				this.Name = this.DisplayName;

	            this.onStateSetDefaults();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
        }

		/// <summary>
		/// Subscribes to workspace changes, clears the plots, creates the engine, lets the subclass
		/// add data series and configure, then starts the engine. Any exception is logged and
		/// leaves the later steps undone.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StateConfigureHandler()
		{
			try
			{
                Logger.Instance.Log(this.LogSource, "Objects have been loaded.");

				// This line reads Parameters and Bars. If parameters were not created, it throws,
				// the handler stops here and the engine stays null.
				Logger.Instance.Log(this.LogSource, string.Format("Timeframe: {0}, Session={1}, IsTickReplay={2}, FromDate={3}, ToDate={4}", this.BarsPeriod.ToEvdelixPeriod().ToString(), this.Parameters.Session.Label, this.Parameters.HistoricalDataSource, this.Bars.FromDate.ToShortDateString(), this.Bars.IsTickReplay));

				// StateTerminatedHandler removes this subscription.
				NinjaTrader.Core.Globals.ActiveWorkspaceChanged += this.OnActiveWorkspaceChangedHandler;

				// Starting from an empty array makes AddNewPlot assign indices from zero.
				this.Plots = new Plot[0];

                this.engine = this.onCreateEngine();

                if (this.engine == null)
					throw new Exception("The engine object cannot be null.");

                this.onCreateAllUsedDataSeries();

                this.onStateConfigure();

                // IsActive is read only when Start returns true. The unit-bars series is requested
                // only for an engine that both started and is active.
                if (this.engine.Start() && this.engine.IsActive)
                    this.Source.TryCreateUnitBarsDataSeries();
            }
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StateActiveHandler()
		{
			// The Active, DataLoaded, Historical, Transition and Realtime handlers share this
			// guard: with no engine, or an invalid one, they do nothing at all.
			if (this.engine == null)
				return;

			if (!this.engine.IsValid)
				return;

            try
			{
                this.onStateActive();

                this.engine.OnStateActive();
            }
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StateDataLoadedHandler()
		{
			if (this.engine == null)
				return;

			if (!this.engine.IsValid)
				return;

            try
			{
                // Depth registration here is paired with UnregisterMarketDepth at termination.
                this.Source.RegisterMarketDepth();

                // The renderer parameters get the engine here; termination sets it back to null.
                if (this.rendererParameters != null)
                    this.rendererParameters.Engine = this.engine;

				this.onStateDataLoaded();

                this.engine.OnStateDataLoaded();
            }
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StateHistoricalHandler()
		{
			if (this.engine == null)
				return;

			if (!this.engine.IsValid)
				return;

            try
			{
				// A progress bar is shown during historical processing. StateRealtimeHandler or
				// termination removes it.
				this.TryCreateProcessingProgressBar();

                this.onStateHistorical();

                this.engine.OnStateHistorical();
            }
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StateTransitionHandler()
		{
			if (this.engine == null)
				return;

			if (!this.engine.IsValid)
				return;

            try
			{
                this.onStateTransition();

                this.engine.OnStateTransition();
            }
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StateRealtimeHandler()
		{
			if (this.engine == null)
				return;

			if (!this.engine.IsValid)
				return;

            try
			{
                this.TryRemoveProcessingProgressBar();

                this.onStateRealtime();

                this.engine.OnStateRealtime();
            }
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
		}

		/// <summary>
		/// Tears the indicator down in a fixed order. It removes the workspace handler and the
		/// progress bar, unregisters depth, releases the unit bars, calls the hook, detaches the
		/// engine, clears the plots, releases the renderer, then stops and frees the engine. Unlike
		/// the other handlers, it runs even when the engine is null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StateTerminatedHandler()
		{
			try
			{
				NinjaTrader.Core.Globals.ActiveWorkspaceChanged -= this.OnActiveWorkspaceChangedHandler;

				this.TryRemoveProcessingProgressBar();

                this.Source.UnregisterMarketDepth();

                this.Source.TryReleaseUnitBarsDataSeries();

				this.onStateTerminated();

				if (this.rendererParameters != null)
					this.rendererParameters.Engine = null;

				this.Plots = new Plot[0];

				// While on a chart, the renderer parameters are marked as not releasable or
				// disposable before the renderer is torn down. LateRelease flips them back before
				// disposing.
				if (this.ChartBars != null && this.rendererParameters != null)
				{
					((IDrawingObject)this.rendererParameters).CanBeReleased = false;
					((IDrawingObject)this.rendererParameters).CanBeDisposed = false;
				}

				this.TryReleaseAndUnassociateRenderer();

				// The engine is stopped before it is freed.
				if (this.engine != null)
				{
                    this.engine.Stop();
                    ((BasicObjectBase)this.engine).Free();
				}

				this.renderer = null;
                this.engine = null;

                // Indicators created from within a strategy are apparently not automatically disposed.
                if (this.ChartBars == null)
                    this.LateRelease();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnActiveWorkspaceChangedHandler(object sender, EventArgs e)
		{
			// Force render target change when the module changes (Control Center, New workspace).
			this.OnRenderTargetChanged();
		}

		/// <summary>
		/// Maps a data series type to a plot index in the source. A type that is already mapped
		/// changes nothing. For example, with plots "A" and "B", the name "B" maps to 1 and adds
		/// nothing, while "C" maps to 2 and appends a transparent plot at index 2. OnRender later
		/// colours the plot from the renderer settings.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void AddNewPlot(DataSeriesType type, string name = "")
		{
			if (this.Source.DataSeriesPlotIndex.ContainsKey(type))
				return;

			// An empty name falls back to the label of the type.
			if (string.IsNullOrEmpty(name))
				name = type.GetLabel();

			bool createAndUse = true;
			int plotIndex = -1;
			int n = 0;

			while (true)
			{
				if (n >= this.Plots.Length)
					break;

                if (this.Plots[n].Name == name)
				{
					plotIndex = n;
					createAndUse = false;
					break;
				}

                n++;
			}

			// A plot matched by name that has no Values entry still triggers AddPlot, while the
			// map keeps the matched index.
			if (this.Values.Length <= plotIndex)
				createAndUse = true;

            this.Source.DataSeriesPlotIndex.Add(type, plotIndex < 0 ? this.Plots.Length : plotIndex);

			if (createAndUse)
				this.AddPlot(System.Windows.Media.Brushes.Transparent, name);
		}

		/// <summary>
		/// Runs only for chart instances that have no renderer yet. It points the renderer's helper
		/// at the chart panel and control, adds the canvas element, and subscribes the ten panel
		/// events once.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryCreateAndAssociateRenderer()
		{
            if (!this.useRenderer)
				return;

			if (this.renderer != null)
				return;

			this.renderer = this.onCreateRenderer();

			if (this.renderer == null)
				return;

			this.renderer.Helper.ChartPanel = this.ChartPanel;
			this.renderer.Helper.ChartControl = this.ChartControl;

			this.CreateCanvasRenderElement();
			this.CreateDxRenderElement();

			if (this.handlersRegistered)
				return;

			this.renderer.Helper.ChartPanel.MouseLeftButtonDown += this.OnMouseLeftButtonDownHandler;
			this.renderer.Helper.ChartPanel.MouseRightButtonDown += this.OnMouseRightButtonDownHandler;
			this.renderer.Helper.ChartPanel.MouseDoubleClick += this.OnMouseDoubleClickHandler;
			this.renderer.Helper.ChartPanel.MouseMove += this.OnMouseMoveHandler;
			this.renderer.Helper.ChartPanel.MouseDown += this.OnMouseDownHandler;
			this.renderer.Helper.ChartPanel.MouseUp += this.OnMouseUpHandler;
			this.renderer.Helper.ChartPanel.KeyDown += this.OnKeyDownHandler;
			this.renderer.Helper.ChartPanel.KeyUp += this.OnKeyUpHandler;
			this.renderer.Helper.ChartPanel.MouseWheel += this.OnMouseWheelHandler;
			this.renderer.Helper.ChartPanel.GotFocus += this.OnChartGotFocusHandler;

			this.handlersRegistered = true;
		}

		/// <summary>
		/// Undoes TryCreateAndAssociateRenderer in reverse. It unsubscribes the panel events,
		/// removes the render elements, then stops, disposes, frees and nulls the renderer.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryReleaseAndUnassociateRenderer()
		{
			if (this.renderer == null)
				return;

            if (this.handlersRegistered)
			{
				this.renderer.Helper.ChartPanel.GotFocus -= this.OnChartGotFocusHandler;
				this.renderer.Helper.ChartPanel.MouseWheel -= this.OnMouseWheelHandler;
				this.renderer.Helper.ChartPanel.KeyUp -= this.OnKeyUpHandler;
				this.renderer.Helper.ChartPanel.KeyDown -= this.OnKeyDownHandler;
				this.renderer.Helper.ChartPanel.MouseUp -= this.OnMouseUpHandler;
				this.renderer.Helper.ChartPanel.MouseDown -= this.OnMouseDownHandler;
				this.renderer.Helper.ChartPanel.MouseMove -= this.OnMouseMoveHandler;
				this.renderer.Helper.ChartPanel.MouseDoubleClick -= this.OnMouseDoubleClickHandler;
				this.renderer.Helper.ChartPanel.MouseRightButtonDown -= this.OnMouseRightButtonDownHandler;
				this.renderer.Helper.ChartPanel.MouseLeftButtonDown -= this.OnMouseLeftButtonDownHandler;

                this.handlersRegistered = false;
			}

            this.DeleteDxRenderElement();
            this.DeleteCanvasRenderElement();

			this.renderer.Stop();
			((IDisposable)this.renderer).Dispose();
			Disposer.FreeObject<BasicObjectBase>(this.renderer as BasicObjectBase, null);

            this.renderer = null;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateDxRenderElement()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteDxRenderElement()
        {
        }

		/// <summary>
		/// Skips the work when there is no renderer or the element already exists. The element is
		/// created and added on the chart's dispatcher, synchronously at Render priority, because
		/// UserControlCollection holds WPF elements owned by that thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CreateCanvasRenderElement()
		{
			if (this.Renderer == null || this.renderer.CanvasRenderElement != null)
				return;

            this.renderer.Helper.ChartControl.Dispatcher.Invoke(() =>
				{
					this.renderer.CanvasRenderElement = new CanvasRenderElement(this.renderer);
					this.UserControlCollection.Add((System.Windows.FrameworkElement)this.renderer.CanvasRenderElement);
				}, System.Windows.Threading.DispatcherPriority.Render);
		}

		/// <summary>
		/// Removes the element on the same dispatcher and clears the renderer's reference, so a
		/// later create builds a fresh one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void DeleteCanvasRenderElement()
		{
			if (this.renderer == null || this.renderer.CanvasRenderElement == null)
				return;

            this.renderer.Helper.ChartControl.Dispatcher.Invoke(() =>
				{
					this.UserControlCollection.Remove((System.Windows.FrameworkElement)this.renderer.CanvasRenderElement);
					this.renderer.CanvasRenderElement = null;
				}, System.Windows.Threading.DispatcherPriority.Render);
        }


        /// <summary>
        /// Returns false for a null descriptor. EnableDebugPrint and HistoricalPath follow the
        /// parameters' historical-data flags, and every other name goes to the subclass hook.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsPropertyVisible(PropertyDescriptor property)
        {
            if (property == null)
				return false;

            if (property.Name == "EnableDebugPrint")
				return this.Parameters.SupportsHistoricalData;

            if (property.Name == "HistoricalPath")
				return this.Parameters.CanProcessHistoricalData;

            return this.onIsPropertyVisible(property.Name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsPropertyEnabled(PropertyDescriptor property)
        {
            if (property == null)
                return false;

            return this.onIsPropertyEnabled(property.Name);
        }



		/// <summary>
		/// Does nothing for strategy-hosted instances. It removes any existing bar first, so a
		/// repeated call does not subscribe the timer twice. The bar is added only when historical
		/// data can be processed, and the one-second tick then updates its value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryCreateProcessingProgressBar()
		{
            if (this.IsCreatedByStrategy)
				return;

            TryRemoveProcessingProgressBar();

			if (!this.Parameters.CanProcessHistoricalData)
                return;

            ProcessingFactory.AddProgressBar(this, "");

			OneSecondTimer.Instance.Tick += OnTimerTickHandler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TryRemoveProcessingProgressBar()
		{
			if (this.IsCreatedByStrategy)
				return;

            OneSecondTimer.Instance.Tick -= OnTimerTickHandler;
			
            ProcessingFactory.RemoveProgressBar(this);
			this.ProcessingProgressBar = null;
		}


		/// <summary>
		/// Runs once per second while the bar exists and pushes the current processing value to it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTimerTickHandler(OneSecondTimerEventArgs args)
		{
			ProcessingFactory.UpdateProcessingValue(this);
		}

		/// <summary>
		/// Each input handler forwards the event only when the renderer and the engine both exist
		/// and both report valid, so input arriving during setup or teardown is dropped.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs args)
		{
            if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnMouseLeftButtonDown(args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMouseRightButtonDownHandler(object sender, MouseButtonEventArgs args)
		{
			if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnMouseRightButtonDown(args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMouseDoubleClickHandler(object sender, MouseButtonEventArgs args)
		{
			if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnMouseDoubleClick(args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMouseMoveHandler(object sender, MouseEventArgs args)
		{
			if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnMouseMove(args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMouseDownHandler(object sender, MouseEventArgs args)
		{
			if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnMouseDown(args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMouseUpHandler(object sender, MouseEventArgs args)
		{
			if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnMouseUp(args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMouseWheelHandler(object sender, MouseWheelEventArgs args)
		{
			if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnMouseWheel(args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnKeyDownHandler(object sender, KeyEventArgs args)
		{
			if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnKeyDown(args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnKeyUpHandler(object sender, KeyEventArgs args)
		{
			if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnKeyUp(args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnChartGotFocusHandler(object sender, EventArgs args)
		{
			if (this.renderer != null && this.engine != null && this.engine.IsValid && this.renderer.IsValid)
				this.renderer.OnChartGotFocus();
		}

		/// <summary>
		/// Assigns the id and creates the source lazily, logs entry, dispatches to the state
		/// handler, then forwards the state to the source. The source therefore sees DataLoaded
		/// only after depth registration. Exceptions are logged and swallowed so that NinjaTrader
		/// continues its state sequence.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnStateChange()
		{
            try
			{
				if (this.internalId < 0)
				{
					this.internalId = EVDELIX.Common.Globals.GetIndicatorInternalId();
				}

				if (this.source == null)
					this.source = new NinjaScriptBaseSource(this);

				Logger.Instance.DebugAndPrint(this.LogSource, string.Format("{0} - Enter (State={1})", System.Reflection.MethodBase.GetCurrentMethod().Name, this.State), EVDELIX.Common.Features.FeatureDetail.EnterExit);

				switch (this.State)
				{
					case State.SetDefaults:
						this.StateSetDefaultsHandler();
						break;

					case State.Configure:
						this.StateConfigureHandler();
						break;

					case State.Active:
						this.StateActiveHandler();
						break;

					case State.DataLoaded:
						this.StateDataLoadedHandler();
						break;

					case State.Historical:
						this.StateHistoricalHandler();
						break;

					case State.Transition:
						this.StateTransitionHandler();
						break;

					case State.Realtime:
						this.StateRealtimeHandler();
						break;

					case State.Terminated:
						this.StateTerminatedHandler();
						break;

					default:
						break;

				}

				if (this.source != null)
					this.source.OnStateChange(this.State);

				Logger.Instance.DebugAndPrint(this.LogSource, string.Format("{0} - Exit (State={1})", System.Reflection.MethodBase.GetCurrentMethod().Name, this.State), EVDELIX.Common.Features.FeatureDetail.EnterExit);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
		}

        /// <summary>
        /// Connection status goes straight to the source.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnConnectionStatusUpdate(ConnectionStatusEventArgs connectionStatusUpdate)
		{
            this.Source.OnConnectionStatusUpdate(connectionStatusUpdate);
		}

		/// <summary>
		/// Copies settings into another NinjaScript through the base class only when the parameters
		/// exist and, for chart instances, the renderer parameters exist too. A null target or a
		/// missing object only produces a log entry.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void CopyTo(NinjaTrader.NinjaScript.NinjaScript ninjaScript)
		{
            if (ninjaScript == null)
			{
				Logger.Instance.DebugAndPrint(this.LogSource, string.Format("Abort release - The NinjaScript ({0}) is null.", this.internalId), EVDELIX.Common.Features.FeatureDetail.SourceToRelease);

                return;
			}

			try
			{
				bool releaseSource = true;

                if (this.parameters == null)
				{
					Logger.Instance.DebugAndPrint("IndicatorRenderBase.CopyTo: Abort release - The parameters are null.", EVDELIX.Common.Features.FeatureDetail.SourceToRelease);

					releaseSource = false;
				}

				if (this.useRenderer && this.rendererParameters == null)
				{
					Logger.Instance.DebugAndPrint("IndicatorRenderBase.CopyTo: Abort release - The renderer parameters are null.", EVDELIX.Common.Features.FeatureDetail.SourceToRelease);

                    releaseSource = false;
				}

				if (releaseSource)
				{
					Logger.Instance.DebugAndPrint(this.LogSource, string.Format("IndicatorRenderBase.CopyTo: The renderer settings are not null, checking 'LoadRenderer' in the '{0}'...", ninjaScript is IInternalIdProvider ? ((IInternalIdProvider)ninjaScript).InternalId : -1), EVDELIX.Common.Features.FeatureDetail.SourceToRelease);

                    base.CopyTo(ninjaScript);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
		}

		/// <summary>
		/// Bar updates, ticks and depth events are handed to the source unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnBarUpdate()
		{
			this.Source.OnBarUpdate();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnMarketData(MarketDataEventArgs marketDataUpdate)
		{
			this.Source.OnMarketData(marketDataUpdate);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnMarketDepth(MarketDepthEventArgs marketDepthUpdate)
		{
			this.Source.OnMarketDepth(marketDepthUpdate);
		}

		/// <summary>
		/// Also called by the workspace-change handler. It passes the current render target to the
		/// renderer when one exists.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnRenderTargetChanged()
		{
			if (this.renderer != null)
				this.renderer.RenderTargetChanged(this.RenderTarget);
		}

		/// <summary>
		/// Returns at once if the indicator, chart, panel or tab is hidden. Without an engine it
		/// falls back to base drawing. Otherwise it waits until the source processes realtime data,
		/// creates and starts the renderer when the dispatcher is not suspended, updates the helper
		/// geometry, syncs the plot brushes and draws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnRender(ChartControl chartControl, ChartScale chartScale)
		{
			if (!this.IsVisible || !this.ChartControl.IsVisible || !this.ChartPanel.IsVisible || !this.ChartControl.ChartTab.IsVisible)
				return;

			if (this.engine == null)
			{
				base.OnRender(chartControl, chartScale);
				return;
			}

            try
			{
                if (!this.Source.IsProcessingRealtimeData)
					return;

                if (this.renderer == null && !DispatcherUtil.IsSuspended(this.ChartControl.Dispatcher))
					this.TryCreateAndAssociateRenderer();

				if (this.renderer == null || !this.renderer.IsValid)
					return;

                // A start that succeeds pushes the render target and forces a full refresh, so the
                // first frame after starting is complete.
                if (!this.renderer.IsRunning && !DispatcherUtil.IsSuspended(this.ChartControl.Dispatcher) && this.renderer.Start())
				{
					this.renderer.RenderTargetChanged(this.RenderTarget);
					this.renderer.CallForcedRefresh();
				}

                this.renderer.Helper.ChartControl = chartControl;
				this.renderer.Helper.ChartPanel = this.ChartPanel;
				this.renderer.Helper.ChartScale = chartScale;
				// Example: X=0, W=800, right bar margin 10, Y=20, H=300 give an area with Left 0,
				// Right 790, Top 20 and Bottom 320.
				this.renderer.Helper.Area = new EVDELIX.Drawing.Rectangle { Left = this.ChartPanel.X, Right = this.ChartPanel.X + this.ChartPanel.W - this.ChartControl.Properties.BarMarginRight, Top = this.ChartPanel.Y, Bottom = this.ChartPanel.Y + this.ChartPanel.H };

				// The target is re-sent when the helper has none, has a disposed one, or holds a
				// different one from the chart's.
				if (this.renderer.Helper.RenderTarget == null || this.renderer.Helper.RenderTarget.IsDisposed || this.RenderTarget != this.renderer.Helper.RenderTarget)
					this.renderer.RenderTargetChanged(this.RenderTarget);

				// Brush pass: for each supported type that has both a plot index and renderer
				// settings, the plot brush is set to the standard colour, or to transparent when
				// Display is off.
				if (this.renderer.IsRunning && this.refreshedAfterDataSeriesSettings == false && this.engine.IsValid)
				{
					bool refrehsedBrushes = false;
					DataSeriesType[] dataSeriesTypes = this.engine.SupportedDataSeriesTypes;

                    int n = 0;

					while (true)
					{
						if (n >= dataSeriesTypes.Length)
							break;

                        DataSeriesType dst = dataSeriesTypes[n];

						if (this.Source.DataSeriesPlotIndex.ContainsKey(dst) && this.rendererParameters.DataSeriesSettings.ContainsKey(dst))
						{
							int brushIndex = this.Source.DataSeriesPlotIndex[dst];
							DataSeriesRendererSettings renderSettings = this.rendererParameters.DataSeriesSettings[dst];
							
                            System.Windows.Media.Brush pct = renderSettings.Display ? renderSettings.ColorStandard : System.Windows.Media.Brushes.Transparent;

							if (!this.Plots[brushIndex].Brush.Equals(pct))
							{
								this.Plots[brushIndex].Brush = pct;
								refrehsedBrushes = true;
							}
						}

                        n++;
					}

					// Changed brushes end this pass with a refresh request instead of drawing.
					if (refrehsedBrushes)
					{
						this.refreshedAfterDataSeriesSettings = true;
						this.renderer.CallRefresh();
						return;
					}
				}

				this.refreshedAfterDataSeriesSettings = false;

				// Drawing holds a lock on the chart control, serialising it with any other code
				// that locks the same object.
				lock (this.renderer.Helper.ChartControl)
				{
                    this.renderer.OnChartRender();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(this.LogSource, ex);
			}
			finally
			{
				// Resets the shared render target's transform to identity after every pass, so a
				// transform the renderer set does not carry into other chart drawing.
				if (this.renderer != null && this.renderer.IsValid)
				{
					lock (this.renderer.Helper.RenderTarget)
					{
                        this.renderer.Helper.RenderTarget.Transform = SharpDX.Matrix3x2.Identity;
					}
				}
			}
		}

        /// <summary>
        /// Falls back to the base scale unless the bars, the chart bars, and a valid renderer and
        /// engine all exist. The renderer receives sentinel extremes to narrow; a false return also
        /// falls back to the base scale.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnCalculateMinMax()
        {
            double minVal, maxVal;

            if (this.BarsArray[0] == null || this.ChartBars == null || this.Renderer == null || !this.Renderer.IsValid || this.Engine == null || !this.Engine.IsValid)
            {
                base.OnCalculateMinMax();
                return;
            }

            minVal = double.MaxValue;
            maxVal = double.MinValue;

            if (!this.Renderer.OnCalculateMinMax(ref minVal, ref maxVal))
            {
                base.OnCalculateMinMax();
                return;
            }

            this.MinValue = minVal;
            this.MaxValue = maxVal;
        }
    }
}
