/*
 * Provides an abstract base for renderers that draw on top of a NinjaTrader chart: it holds an
 * engine and its parameters, adds the indicator's entries to the chart context menu, registers hot
 * keys, and paints filled areas, data series, session lines and error messages with Direct2D.
 * Start connects the renderer to the chart control, the shared render timer and the engine's
 * NewBar event, and Stop reverses those steps. CallRefresh and CallForcedRefresh only record a due
 * time, and the render timer calls the helper's refresh once that time has passed. OnChartRender
 * walks RenderingChain and hands each step to an overridable on* hook, which is how derived
 * renderers customise drawing, menus, input and price scaling. A static table, guarded by a lock,
 * records for each chart panel whether its bars are shown, and bar brushes, grid lines and
 * trading-hours break lines follow that shared state.
 */
namespace EVDELIX.Core.Render
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Windows.Controls;
    
    using SharpDX; 
    using SharpDX.Direct2D1; 
    using SharpDX.DirectWrite;
    using DXPixelFormat = SharpDX.Direct2D1.PixelFormat;
    using DXAlphaMode = SharpDX.Direct2D1.AlphaMode;
    using DXMatrix = SharpDX.Matrix;
    using DXPoint = SharpDX.Point;

    using NinjaTrader.Gui;
    using NinjaTrader.Gui.Chart;
    using NinjaTrader.Core;
    using NinjaTrader.Gui.NinjaScript;
    using NinjaTrader.NinjaScript;
    using NinjaTrader.Gui.Tools;
    using NinjaTrader.Cbi;
    using NinjaTrader.Data;

    using EVDELIX.Common;
    using EVDELIX.Common.ComponentModel;
    using EVDELIX.Common.Data;
    using EVDELIX.Core.Indicator;
    using EVDELIX.Drawing;
    using EVDELIX.Indicator;
    using EVDELIX.Indicator.Core.Events;
    using EVDELIX.Gui;
    using EVDELIX.Gui.VisualSettings;
    using EVDELIX.Util;
    using EVDELIX.Util.Extensions;
    
    /// <summary>
    /// Generic over the engine that supplies bars and data series and the parameters that hold
    /// display settings. Both are required by the constructor and stay set until Free or onDispose
    /// clears them, after which IsValid is false and the public methods do nothing.
    /// </summary>
    internal abstract class RendererBase<TEngine, TRendererParameters>
        : DrawingObjectBase,
          IRenderer
        where TEngine : class, IEngine
        where TRendererParameters : class, IRendererParameters
    {
        /// <summary>
        /// Sets the order of the drawing steps in OnChartRender. The steps all draw to the same
        /// render target one after another, so a later step paints over an earlier one; with this
        /// default, messages end up on top. The enum's numeric values play no part in the order.
        /// The getter builds a new array on every call, so an override may return a different chain
        /// at any time.
        /// </summary>
        protected virtual RenderingChainPart[] RenderingChain
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Data series are drawn over filled areas, the indicator over the series, and
                // session lines and messages last.
                return new RenderingChainPart[] 
                {
                    RenderingChainPart.FilledAreas,
                    RenderingChainPart.DataSeries,
                    RenderingChainPart.Indicator,
                    RenderingChainPart.SessionsStarts,
                    RenderingChainPart.Messages
                };
            }
        }

        /// <summary>
        /// Maps each chart panel to whether its price bars are currently shown. Every access takes
        /// a Monitor lock on the dictionary itself. As a static field of a generic class, one
        /// dictionary exists for each distinct combination of TEngine and TRendererParameters.
        /// </summary>
        private static Dictionary<ChartPanel, bool> ChartPanelBarsVisibility = new Dictionary<ChartPanel, bool>();

        //--------------------------------------------------------------------
        // Fields
        //--------------------------------------------------------------------


        #region Fields

        [Resource]
        private TRendererParameters parameters;
        /// <summary>
        /// Engine validity seen at the previous OnChartRender; starts as true so that an engine
        /// that is invalid from the start gets its menu items disabled on the first render.
        /// </summary>
        private bool lastEngineValidState;
        /// <summary>
        /// Copy of Parameters.ShowBars that SwitchBarsVisibility keeps current.
        /// </summary>
        private bool lastShowBars;

        private TEngine engine;
        /// <summary>
        /// Created in the constructor from this renderer and the engine; supplies the chart
        /// control, panel, render target, visible bar range and drawing calls used throughout the
        /// class.
        /// </summary>
        private RendererHelper helper;
        /// <summary>
        /// Created lazily by CreateMenuItems and cleared by ReleaseMenuItems or onDispose; a null
        /// value means no menu is installed.
        /// </summary>
        private MenuDef menuDef;
        
        /// <summary>
        /// Set when Direct2D brushes must be rebuilt. OnChartRender rebuilds them and leaves the
        /// flag set only when the render target is gone by then.
        /// </summary>
        private bool refreshDxResources;
        /// <summary>
        /// Earliest time the render timer may carry out the pending refresh.
        /// </summary>
        private DateTime nextRefreshTime;
        /// <summary>
        /// Selects Helper.ForcedRefresh instead of Helper.Refresh for the pending refresh.
        /// </summary>
        private bool nextRefreshIsForced;
        /// <summary>
        /// True while a refresh is waiting for the render timer; cleared once the timer carries it
        /// out.
        /// </summary>
        private bool nextRefreshIsScheduled;
        /// <summary>
        /// Set by OnChartRender after resources are created; OnCanvasRender draws nothing until it
        /// is true. Start and Stop reset it.
        /// </summary>
        private bool chartRenderIsDone;

        /// <summary>
        /// The open visual settings window, if any; cleared when the window closes so that a new
        /// one can be opened.
        /// </summary>
        private VisualSettingsWindow vsWindow;

        #endregion

        //--------------------------------------------------------
        // Items
        //--------------------------------------------------------

        #region Items

        [Resource]
        protected DataSeriesRenderer dataSeriesRenderer;

        /// <summary>
        /// Bold monospaced text format for the error box drawn by DrawMessages.
        /// </summary>
        [Resource]
        private TextFormat fontError;
        [Resource]
        private TextFormat fontMessage;

        /// <summary>
        /// Text format for the debug overlay. DrawChartDebug and DrawDataSeriesValues change its
        /// alignment temporarily and restore it before they return.
        /// </summary>
        [Resource]
        protected TextFormat fontDebug;
          
        /// <summary>
        /// Dotted line used for the session start markers; its colour comes from the inverted chart
        /// background.
        /// </summary>
        [Resource]
        protected LineSettings lineSessionStart;

        /// <summary>
        /// Direct2D brushes are tied to one render target, so they are rebuilt in
        /// onCreateDxResources whenever the target changes.
        /// </summary>
        [DxResource]
        private SharpDX.Direct2D1.Brush dxBrushError;
        [DxResource]
        private SharpDX.Direct2D1.Brush dxBrushMessage;
        [DxResource]
        protected SharpDX.Direct2D1.Brush dxBrushBlack;
        [DxResource]
        protected SharpDX.Direct2D1.Brush dxBrushWhite;
        [DxResource]
        protected SharpDX.Direct2D1.Brush dxBrushGray;
        /// <summary>
        /// Chart background colour, or white when the chart has none.
        /// </summary>
        [DxResource]
        protected SharpDX.Direct2D1.Brush dxBrushBackground;
        /// <summary>
        /// Inverse of the chart background, or black when the chart has none; used for debug text
        /// so that it contrasts with the background.
        /// </summary>
        [DxResource]
        protected SharpDX.Direct2D1.Brush dxBrushInverse;
        
        /// <summary>
        /// True between a successful Start and the next Stop.
        /// </summary>
        private bool isRunning;

        #endregion

        /// <summary>
        /// Optional element that OnChartRender refreshes after each complete pass through the
        /// rendering chain.
        /// </summary>
        private CanvasRenderElement canvasRenderElement;

        //--------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------

        #region Properties

        // IValid
        public bool IsValid
        {
            // The checks run in this order so that each one only runs when the objects it reads
            // are not null; onIsValid lets a derived renderer add its own conditions and is
            // reached only when the base ones pass.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                if (Parameters == null) return false;
                if (Engine == null) return false;
                if (Engine.Source == null) return false;
                if (Helper == null) return false;

                return onIsValid();
            }
        }

        /// <summary>
        /// Set only by Start and Stop; onDispose reads it to decide whether Stop is still needed.
        /// </summary>
        public bool IsRunning
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                return isRunning;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                isRunning = value;
            }
        }


        /// <summary>
        /// Null after Free or onDispose.
        /// </summary>
        public TEngine Engine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            { 
                return engine; 
            }
        }

        public TRendererParameters Parameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            { 
                return parameters; 
            }
        }
               
        public RendererHelper Helper
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return helper;
            }
        }

        public CanvasRenderElement CanvasRenderElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return canvasRenderElement;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                canvasRenderElement = value;
            }
        }

        protected MenuDef MenuDef
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return menuDef;
            }
        }

        #endregion
        
        //--------------------------------------------------------------------
        // Constructor
        //--------------------------------------------------------------------

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RendererBase(TEngine engine, TRendererParameters parameters) 
        {
            // Validity and the bar state start as true so that the first render only acts on a
            // real change. The render timer subscription made here is later replaced by Start and
            // removed by Stop. refreshDxResources starts as true so that the first OnChartRender
            // with a render target builds the brushes.
            lastEngineValidState = true;
            lastShowBars = true;
            nextRefreshTime = DateTime.Now;

            if (engine == null) throw new ArgumentNullException("engine");
            if (engine.Source == null) throw new ArgumentNullException("engine.Source");
            if (parameters == null) throw new ArgumentNullException("parameters");
            
            this.engine = engine;
            this.parameters = parameters;

            // Registers parameters and engine as children of this object, and onDispose
            // unregisters them. A value that is not an ObjectBase is passed as null by the as
            // cast.
            this.RegisterChildObject(this.parameters as ObjectBase, "Parameters");
            this.RegisterChildObject(this.engine as ObjectBase, "Engine");

            helper = new RendererHelper(this, engine);

            // Add event handlers
            RenderTimer.Instance.Elapsed += OnRenderTimerElapsedEventHandler;

            nextRefreshIsScheduled = false;
            refreshDxResources = true;
        }
        
        /// <summary>
        /// Closes any open settings window, frees the owned helper objects and clears every
        /// reference before the base class frees itself. It does not call Stop, so the render timer
        /// and chart event subscriptions are left as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            if (vsWindow != null)
            {
                vsWindow.Close();
            }

            Disposer.FreeObject(dataSeriesRenderer);
            Disposer.FreeObject(lineSessionStart);
            Disposer.FreeObject(helper);

            parameters = null;
            engine = null;
            fontError = null;
            fontMessage = null;
            fontDebug = null;
            lineSessionStart = null;
            dataSeriesRenderer = null;
            menuDef = null;
            helper = null;
            vsWindow = null;

            base.Free();
        }

        /// <summary>
        /// Runs the base dispose first, then detaches the child objects, stops the renderer if it
        /// is running, clears the menu definition and closes the helper. Stop runs while the engine
        /// and parameters are still set, because its cleanup needs IsValid to be true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onDispose()
        {
            base.onDispose();

            UnregisterChildObject(parameters as ObjectBase);
            UnregisterChildObject(engine as ObjectBase);

            if (IsRunning)
            {
                this.Stop();
            }

            // Delete main menu
            if (menuDef != null)
            {
                menuDef.Clear();
            }

            if (helper != null)
            {
                helper.Close();
            }

            menuDef = null;
            helper = null;
            parameters = null;
            engine = null;
        }

        #endregion

        #region IRenderer implementation
        //--------------------------------------------------------
        // Methods
        //--------------------------------------------------------

        //-----------------------
        // Menu methods
        //------------------------

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateMenuItems()
        {
            // Builds the menu definition once and reuses it on later calls, then fills a settings
            // item named after the source with the data series toggles, the derived renderer's
            // items, an optional session starts toggle and a visual settings entry. The menu is
            // added to the chart only when at least one top level item exists, and that is done on
            // the chart's dispatcher thread.
            if (!IsValid) return;

            if (menuDef == null)
            {
                menuDef = new MenuDef
                {
                    IndicatorId = Engine.InternalId,
                    OpenEventHandler = new RoutedEventHandler(OnMenuOpenedEventHandler),
                    ClickEventHandler = new RoutedEventHandler(OnMenuClickedEventHandler)
                };
            }

            MenuItemDef itemSettings = new MenuItemDef(Engine.Source.Name, false, new MenuItemDef[0]);
            MenuItemDef itemShow = new MenuItemDef("Show", "ShowItem", false);

            // The two lists tag their items "DataSeriesItem.Id" and "OHLCDataSeriesItem.Id" plus an
            // index; the click and open handlers read that index back into the matching
            // supported-types array.
            itemShow.Items.AddValues(
                MenuUtil.CreateItemWithCollection<DataSeriesType>("DataSeriesItem", "Render",
                    Engine.SupportedDataSeriesTypes,
                    getExcludedDataSeriesTypes(),
                    true, null, (x) => x.GetLabel()),
              
                MenuUtil.CreateItemWithCollection<DataSeriesType>("OHLCDataSeriesItem", "Render",
                    Engine.SupportedOHLCDataSeriesTypes,
                    null,
                    true, null, (x) => x.GetLabel())
            );

            // The blank MenuItemDef acts as a separator between the generated series toggles and
            // anything added after them.
            if (itemShow.Items.Count > 0)
            {
                itemShow.Items.Add(new MenuItemDef());
            }

            // The derived renderer receives itemShow and returns the entries for the settings
            // menu.
            itemSettings.Items.AddValues(onCreateMenuItems(itemShow));

            // The session starts toggle appears only when the rendering chain actually draws
            // session starts.
            if (RenderingChain.Contains(RenderingChainPart.SessionsStarts))
            {
                if (itemShow.Items.Count > 0)
                {
                    itemShow.Items.Add(new MenuItemDef());
                }

                itemShow.Items.Add(new MenuItemDef("SessionsStarts", "SessionsStartsItem", true));
            }

            // Remove trailing separator
            if (itemShow.Items.Count > 0 && itemShow.Items.Last().IsSeparator)
            {
                itemShow.Items.Remove(itemShow.Items.Last());
            }

            // Adds a separator before the visual settings entry only when other entries precede
            // it, so the menu never starts with a separator.
            if (Parameters.SupportsVisualSettings)
            {
                if (itemSettings.Items.Count > 0)
                {
                    itemSettings.Items.Add(new MenuItemDef());
                }

                itemSettings.Items.Add(new MenuItemDef("VisualSettings", "VisualSettingsItem", false));
            }

            if (itemSettings.Items.Count > 0)
            {
                MenuDef.ItemsDef.Add(itemSettings);
            }

            if (menuDef.ItemsDef == null) return;
            if (menuDef.ItemsDef.Count == 0) return;

            // Invoke blocks until AddMenuToContextMenu has run on the UI thread at Render
            // priority.
            Helper.ChartControl.Dispatcher.Invoke(new Action(AddMenuToContextMenu), DispatcherPriority.Render);
        }
        
        /// <summary>
        /// Gives the derived renderer the chance to clean up its own items first, then removes the
        /// menu from the chart on the UI thread and drops the definition, so a later
        /// CreateMenuItems starts from scratch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseMenuItems()
        {
            if (!IsValid) return;
            if (menuDef == null) return;

            onReleaseMenuItems();

            Helper.ChartControl.Dispatcher.Invoke(new Action(RemoveMenuFromContextMenu), DispatcherPriority.Render);

            menuDef.Clear();
            menuDef = null;
        }

        /// <summary>
        /// Runs on the UI thread. If the menu controls cannot be created, the chart menu is left
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddMenuToContextMenu()
        {
            if (!MenuUtil.CreateIndicatorMenu(menuDef)) return;

            // Add menu at the top
            for (int i = menuDef.MenuItems.Count - 1; i >= 0; i--)
            {
                // Inserting each item at index 0 while walking backwards leaves the items at the
                // top in their original order; for example items A, B, C are inserted as C, then
                // B, then A.
                Helper.ChartControl.ContextMenu.Items.Insert(0, menuDef.MenuItems.ElementAt(i));
            }

            // Separate our items from the instruments item
            object last = null;
            // Finds the first instruments item and puts a separator just before it unless the item
            // before it is already a separator or it is the first item in the menu. Only the first
            // instruments item is handled, because every path inside the loop that reaches it
            // returns.
            for (int i = 0; i < Helper.ChartControl.ContextMenu.Items.Count; i++)
            {
                object current = Helper.ChartControl.ContextMenu.Items[i];

                if (!(current is InstrumentsMenuItem))
                {
                    last = current;
                    continue;
                }

                if (last == null) return;
                if (last is Separator) return;

                Helper.ChartControl.ContextMenu.Items.Insert(i, new Separator());
                return;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Removes the separator left at the top after the menu items go,
        /// and detaches the hot key bindings that the menu definition registered on the chart
        /// control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveMenuFromContextMenu()
        {
            MenuUtil.RemoveIndicatorMenu(Helper.ChartControl.ContextMenu, menuDef);

            if (Helper.ChartControl.ContextMenu.Items[0] is Separator)
            {
                Helper.ChartControl.ContextMenu.Items.RemoveAt(0);
            }

            // Remove hot keys
            foreach (InputBinding binding in menuDef.InputBindings)
            {
                Helper.ChartControl.InputBindings.Remove(binding);
            }
        }
              
        /// <summary>
        /// Rebuilds the check, enable and visibility state of the menu each time it opens. Dynamic
        /// items are generated first on the UI thread, then the three dictionaries are filled by
        /// the derived renderer and by this method, and the result is applied to the menu on the UI
        /// thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMenuOpenedEventHandler(object sender, EventArgs args)
        {
            if (!IsValid) return;

            if (!(sender is NTMenuItem)) return;  // opened not in menu

            // Keys are menu item tags. The base adds its own keys with Dictionary.Add after the
            // derived renderer has filled the dictionaries, so an override that uses one of those
            // keys makes Add throw; the exception is caught and logged and the menu state is not
            // updated.
            Dictionary<string, bool> checkedValues = new Dictionary<string, bool>();
            Dictionary<string, bool> enabledValues = new Dictionary<string, bool>();
            Dictionary<string, bool> visibleValues = new Dictionary<string, bool>();

            try
            {
                // Dynamic items are generated before the state is collected so that any new items
                // can receive a state in the same pass.
                Helper.ChartControl.Dispatcher.Invoke(() => onMenuGenerateDynamicItems((NTMenuItem)sender), DispatcherPriority.Render);

                this.onMenuOpenedChecked((NTMenuItem)sender, checkedValues);
                this.onMenuOpenedEnabled((NTMenuItem)sender, enabledValues);
                this.onMenuOpenedVisible((NTMenuItem)sender, visibleValues);

                // Only supported series that have settings get an entry; a missing entry leaves
                // the item's check state unchanged.
                for (int i = 0; i < Engine.SupportedDataSeriesTypes.Length; i++)
                {
                    if (Parameters.DataSeriesSettings.ContainsKey(Engine.SupportedDataSeriesTypes[i]))
                    {
                        // These keys must match the menu item tags, for example
                        // "DataSeriesItem.Id2" for the third supported series.
                        checkedValues.Add("DataSeriesItem.Id" + i, Parameters.DataSeriesSettings[Engine.SupportedDataSeriesTypes[i]].Display);
                    }
                }

                for (int i = 0; i < Engine.SupportedOHLCDataSeriesTypes.Length; i++)
                {
                    if (Parameters.DataSeriesSettings.ContainsKey(Engine.SupportedOHLCDataSeriesTypes[i]))
                    {
                        checkedValues.Add("OHLCDataSeriesItem.Id" + i, Parameters.DataSeriesSettings[Engine.SupportedOHLCDataSeriesTypes[i]].ShowOHLCCandles);
                    }
                }

                checkedValues.Add("SessionsStarts", Parameters.ShowSessionsStarts);

                Helper.ChartControl.Dispatcher.Invoke(() =>
                {
                    MenuUtil.SetCheckedStatus(menuDef, checkedValues);
                    MenuUtil.SetEnabledStatus(menuDef, enabledValues);
                    MenuUtil.SetVisibleStatus(menuDef, visibleValues);
                },
                DispatcherPriority.Render);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        /// <summary>
        /// Moves focus back to the chart panel, lets the derived renderer handle the click, then
        /// applies the base tags and schedules a normal refresh so the chart redraws with the new
        /// settings. Clicks with an empty tag return before the refresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMenuClickedEventHandler(object sender, EventArgs args)
        {
            if (!IsValid) return;
            if (!(sender is NTMenuItem)) return;  // opened not in menu

            try
            {
                Helper.ChartPanel.Focus();

                onMenuClicked((NTMenuItem)sender);

                string tag = ((NTMenuItem)sender).Tag as string;

                if (string.IsNullOrEmpty(tag)) return;

                if (tag == "SessionsStarts")
                {
                    Parameters.ShowSessionsStarts = ((NTMenuItem)sender).IsChecked;
                }
                else if (tag == "VisualSettings")
                {
                    if (Parameters.SupportsVisualSettings)
                    {
                        OnVisualSettings();   
                    }
                }

                // "OHLCDataSeriesItem..." does not start with "DataSeriesItem", so the two branches
                // below never both run for one tag.
                if (tag.StartsWith("DataSeriesItem.Id"))
                {
                    // Recovers the index from the tag, for example "DataSeriesItem.Id2" gives 2. A
                    // tag that does not end in a number makes int.Parse throw, which is caught and
                    // logged below.
                    int dataSeriesIndex = int.Parse(tag.Replace("DataSeriesItem.Id", ""));

                    // Both the engine series and the stored settings are updated so that the
                    // display toggle survives beyond the current render.
                    Engine.DataSeries[Engine.SupportedDataSeriesTypes[dataSeriesIndex]].IsVisible = ((NTMenuItem)sender).IsChecked;

                    Parameters.DataSeriesSettings[Engine.SupportedDataSeriesTypes[dataSeriesIndex]].Display = ((NTMenuItem)sender).IsChecked;
                }

                if (tag.StartsWith("OHLCDataSeriesItem.Id"))
                {
                    int dataSeriesIndex = int.Parse(tag.Replace("OHLCDataSeriesItem.Id", ""));
                    
                    Parameters.DataSeriesSettings[Engine.SupportedOHLCDataSeriesTypes[dataSeriesIndex]].ShowOHLCCandles = ((NTMenuItem)sender).IsChecked;
                }

                CallRefresh();

            } catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        #endregion

        #region Renderer, all
        //-----------------------
        //  NinjaScript methods
        //------------------------

        protected virtual bool onIsValid()
        {
            // Default: no extra validity conditions.
            return true;
        }

        /// <summary>
        /// Empty in this class; Start and Stop still call these so their call order stays fixed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateToolbarButtons()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseToolbarButtons()
        {
        }

        /// <summary>
        /// Clearing this renderer's bindings first means repeated calls replace bindings instead of
        /// adding duplicates. The base binds the CSV export hot key taken from the global settings,
        /// then lets the derived renderer add its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterAllHotKeys()
        {
            UnregisterAllHotKeys();

            HotKeyBindingManager.Instance.AddOrUpdateHotKeyAction(this, "ExportToCsvFile",
                EVDELIX.Common.Settings.Instance.ExportToCsvFileHotKey, () => Engine.ExportToCsvFile());

            onRegisterAllHotKeys();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnregisterAllHotKeys()
        {
            HotKeyBindingManager.Instance.UnregisterAllBindings(this);
        }

        /// <summary>
        /// Each text format and the session line is created only when missing, so repeated calls
        /// keep the existing objects. OnChartRender calls CreateResources with false on every pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateResources()
        {
            base.onCreateResources();

            if (fontDebug == null) fontDebug = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, "Verdana", 11f);

            if (fontError == null) fontError = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, "Consolas", SharpDX.DirectWrite.FontWeight.Bold, SharpDX.DirectWrite.FontStyle.Normal, 11f);

            if (fontMessage == null) fontMessage = new TextFormat(NinjaTrader.Core.Globals.DirectWriteFactory, "Consolas", 11f);

            // The session line colour depends on the chart background at the time it is first
            // created.
            if (lineSessionStart == null)
            {
                lineSessionStart = new LineSettings(DrawingUtil.GetFrozenBrush(Helper.ChartControl.Properties.ChartBackground.Inverse(), 70),
                    1, LineDashStyle.Dot);
            }
        }

        /// <summary>
        /// Called when refreshDxResources is set. Builds every Direct2D brush again for the given
        /// target, because brushes from a previous target cannot be used with a new one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void onCreateDxResources(RenderTarget target)
        {
            base.onCreateDxResources(target);

            dxBrushBlack = Brushes.Black.ToDxBrush(target);
            dxBrushWhite = Brushes.White.ToDxBrush(target);
            dxBrushGray = Brushes.Gray.ToDxBrush(target);
            dxBrushError = Brushes.LightSalmon.ToDxBrush(target, 50);
            dxBrushMessage = Brushes.LightBlue.ToDxBrush(target, 50);

            // Without a chart background colour, white and black are used as background and
            // inverse.
            if (Helper.ChartControl.Properties.ChartBackground != null)
            {
                dxBrushBackground = Helper.ChartControl.Properties.ChartBackground.ToDxBrush(target);
                dxBrushInverse = Helper.ChartControl.Properties.ChartBackground.Inverse().ToDxBrush(target);
            }
            else
            {
                dxBrushBackground = Brushes.White.ToDxBrush(target);
                dxBrushInverse = Brushes.Black.ToDxBrush(target);
            }
        }

        /// <summary>
        /// Returns true when already running and false when invalid. The UI and chart setup runs
        /// only while the engine is valid; onStart runs in both cases, and if it fails Stop undoes
        /// whatever was done and Start returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Start()
        {
            if (IsRunning) return true;

            if (!IsValid) return false;

            // Removing the handler before adding it keeps the timer subscription single, since the
            // constructor has already subscribed once.
            RenderTimer.Instance.Elapsed -= OnRenderTimerElapsedEventHandler;
            RenderTimer.Instance.Elapsed += OnRenderTimerElapsedEventHandler;

            // Menu, toolbar, hot keys and context menu handlers are UI objects, so they are set up
            // synchronously on the chart's dispatcher thread.
            if (Engine.IsValid)
            {
                Helper.ChartControl.Dispatcher.Invoke(() =>
                {
                    // Create menu items in main menu
                    this.CreateMenuItems();

                    // Create toolbar buttons
                    CreateToolbarButtons();

                    // Register all hotkeys
                    RegisterAllHotKeys();

                    // Add change handlers in chart control's context menu that enable/disable our menu dynamically on right-click
                    Helper.ChartControl.ContextMenuOpening += OnChartContextMenuOpeningHandler;
                    Helper.ChartControl.ContextMenu.Closed += OnChartContextMenuClosedHandler;

                }, DispatcherPriority.Render);

                // The panel must be in the shared table before SwitchBarsVisibility runs, because
                // that method ignores panels that are not registered.
                RegisterIndicatorToChartPanel();

                // SwitchBarsVisibility updates the shared state and repaints only when it changes;
                // HideAllBarsIfNecessary then makes every bar transparent if any renderer on this
                // panel hides its bars.
                SwitchBarsVisibility();
                HideAllBarsIfNecessary();

                ((IEngine)Engine).NewBar += OnEngineNewBarHandler;
            }
                                 
            // The derived renderer's start runs after the base setup, so it can rely on menus, hot
            // keys and the NewBar handler being in place.
            if (!this.onStart())
            {
                Stop();
                return false;
            }

            // The canvas stays blank until the next chart render has run.
            chartRenderIsDone = false;

            IsRunning = true;

            return true;
        }
     
        /// <summary>
        /// Can be called whether or not the renderer is running, including from a failed Start and
        /// from onDispose. UI cleanup runs only while IsValid holds, since it needs the helper and
        /// chart control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            if (vsWindow != null)
            {
                vsWindow.Close();
                vsWindow = null;
            }

            // Only the engine reference is needed to detach, so this runs even when IsValid is
            // false.
            if (Engine != null)
            {
                ((IEngine)Engine).NewBar -= OnEngineNewBarHandler;
            }

            if (IsValid)
            {
                Helper.ChartControl.Dispatcher.Invoke(() =>
                {
                    // Remove change handlers in chart control's context menu
                    Helper.ChartControl.ContextMenu.Closed -= OnChartContextMenuClosedHandler;
                    Helper.ChartControl.ContextMenuOpening -= OnChartContextMenuOpeningHandler;

                }, DispatcherPriority.Render);

                Helper.ChartControl.Dispatcher.Invoke(() =>
                {
                    UnregisterAllHotKeys();

                    ReleaseToolbarButtons();

                    ReleaseMenuItems();
                }, DispatcherPriority.Render);
            }

            // Called before the panel is unregistered so that the shared visibility value can be
            // updated while the entry still exists.
            SwitchBarsVisibility();

            UnregisterIndicatorFromChartPanel();

            onStop();

            // After this, the render timer no longer reaches this renderer, and any pending
            // refresh is dropped by the flag reset below.
            RenderTimer.Instance.Elapsed -= OnRenderTimerElapsedEventHandler;

            nextRefreshIsScheduled = false;
            refreshDxResources = false;
            chartRenderIsDone = false;

            IsRunning = false;
        }
        
        #endregion

        #region OnChartRender methods

        /// <summary>
        /// Draws into the helper's full area.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnChartRender()
        {
            if (!IsValid) return;

            OnChartRender(Helper.Area);
        }

        /// <summary>
        /// Called for every chart render. Updates the bar visibility state, colours the newest bar,
        /// keeps the menu enable state in step with the engine, makes sure resources and brushes
        /// exist, then runs each step of RenderingChain. Any exception is logged and ends the pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnChartRender(EVDELIX.Drawing.Rectangle area)
        {
            Logger.Instance.DebugAndPrint("####################OnChartRender###### Everything or indicator isn't valid.", Features.FeatureDetail.Render);

            if (!IsValid) return;

            try
            {
                // When the shared visibility just changed, the bars have been recoloured and a
                // forced refresh scheduled, so this pass draws nothing and the next one draws with
                // the new state.
                if (SwitchBarsVisibility()) return;
                // While bars are hidden, the newest bar is given transparent brushes on every
                // render, because it can be created after the full repaint.
                if (!ChartPanelShowsBars())
                {
                    Engine.Source.SourceObject.BarBrushes.Set(Engine.Bars.LastBarIndex, GetBarBackBrush(Engine.Bars.LastBarIndex));
                    Engine.Source.SourceObject.CandleOutlineBrushes.Set(Engine.Bars.LastBarIndex, GetBarOutlineBrush(Engine.Bars.LastBarIndex));
                }

                // The menu is touched only when engine validity changes between renders, which
                // avoids a dispatcher call on every frame.
                if (IsRunning && MenuDef != null && Engine.IsValid != lastEngineValidState)
                {
                    Helper.ChartControl.Dispatcher.Invoke(() =>
                    {
                        foreach (object item in MenuDef.MenuItems)
                        {
                            if (item is NTMenuItem) ((NTMenuItem)item).IsEnabled = Engine.IsValid;
                        }
                    }, DispatcherPriority.Render);
                }
                lastEngineValidState = Engine.IsValid;

                // Text formats and the session line must exist before the chain draws, and the
                // canvas pass may run from this point on.
                CreateResources(false);
                chartRenderIsDone = true;

                if (Helper.RenderTarget == null) return;
                // Brushes are rebuilt only on request. If the target disappears during the rebuild
                // the flag stays set, so the next render tries again.
                if (refreshDxResources)
                {
                    this.CreateDxResources(Helper.RenderTarget, true);
                    refreshDxResources = Helper.RenderTarget == null;
                }
                if (Helper.RenderTarget == null) return;

                // An invalid engine skips only the Indicator step; the other drawing methods check
                // validity themselves, and DrawMessages still shows the engine's errors.
                foreach (RenderingChainPart part in RenderingChain)
                {
                    switch (part)
                    {
                        case RenderingChainPart.FilledAreas: DrawFilledAreas(); break;
                        case RenderingChainPart.DataSeries: DrawDataSeries(); break;
                        case RenderingChainPart.Indicator:
                            // In a switch inside a foreach, continue moves to the next chain step,
                            // just as break would here.
                            if (!Engine.IsValid) continue;
                            try
                            {
                                this.onDrawEngine();
                            }
                            catch (Exception e)
                            {
                                _WriteError(e, "");
                            }
                            break;
                        case RenderingChainPart.Messages: DrawMessages(); break;
                        case RenderingChainPart.SessionsStarts: DrawSessionsStarts(); break;
                    }
                }
                
                // Refreshed after all Direct2D drawing so that the canvas element is updated after
                // the chart layer has been drawn.
                if (CanvasRenderElement != null)
                {
                    CanvasRenderElement.Refresh();
                }

                DrawChartDebug();

                Logger.Instance.DebugAndPrint("--------------------OnChartRender-------------Exiting function.", Features.FeatureDetail.Render);
            } catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        /// <summary>
        /// Draws the WPF canvas layer through onCanvasDrawEngine. It is skipped until OnChartRender
        /// has run since the last Start or Stop, so the canvas never draws before the chart layer
        /// has its resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCanvasRender(DrawingContext drawingContext)
        {
            Logger.Instance.DebugAndPrint("####################OnCanvasRender###### ERROR: Everything or indicator isn't valid.", Features.FeatureDetail.Render);

            if (!IsValid) return;

            if (drawingContext == null) return;

            if (!chartRenderIsDone) return;

            try
            {
                onCanvasDrawEngine(drawingContext);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
            
            Logger.Instance.DebugAndPrint("=======CanvasRender==========Exiting function.", Features.FeatureDetail.Render);
        }

        #endregion

        #region Refresh methods

        /// <summary>
        /// Schedules a normal refresh 250 ms from now. An already scheduled refresh is replaced
        /// only when the new time is earlier. A plain call at time t gives t+250, while a forced
        /// call made at s ≤ t gives s+100, so a plain call never replaces a pending forced refresh
        /// and never turns it into a plain one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallRefresh()
        {
            if (!IsValid) return;

            // Repeated calls within 250 ms of each other are merged into the refresh already
            // scheduled.
            DateTime time = DateTime.Now.AddMilliseconds(250);

            // Keeping the earlier of the two times means frequent calls cannot keep pushing the
            // refresh further back.
            if (nextRefreshIsScheduled && !(time < nextRefreshTime))
            {
                // Refresh is scheduled already
                return;
            }

            nextRefreshTime = time;
            nextRefreshIsForced = false;
            nextRefreshIsScheduled = true;
        }

        /// <summary>
        /// Schedules a forced refresh 100 ms from now. It replaces a pending normal refresh
        /// whenever it is due earlier: a normal refresh scheduled at t+250 is replaced by a forced
        /// call at t+10, which is due at t+110.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallForcedRefresh()
        {
            if (!IsValid) return;

            DateTime time = DateTime.Now.AddMilliseconds(100);

            if (nextRefreshIsScheduled && !(time < nextRefreshTime))
            {
                // Refresh is scheduled already
                return;
            }

            nextRefreshTime = time;
            nextRefreshIsForced = true;
            nextRefreshIsScheduled = true;
        }

        /// <summary>
        /// Marks the brushes for rebuilding and schedules a normal refresh, for changes that affect
        /// Direct2D resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void CallRefreshWithInvalidatingRenderTarget()
        {
            if (!IsValid) return;

            InvalidateRenderTarget();
            CallRefresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void CallForcedRefreshWithInvalidatingRenderTarget()
        {
            if (!IsValid) return;

            InvalidateRenderTarget();
            CallForcedRefresh();
        }

        /// <summary>
        /// Only sets the flag; OnChartRender rebuilds the brushes on its next pass with a render
        /// target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void InvalidateRenderTarget()
        {
            if (!IsValid) return;

            refreshDxResources = true;
        }

        /// <summary>
        /// Stores the new render target on the helper while holding the helper's lock, and then
        /// marks the brushes for rebuilding, since brushes made for the old target cannot be used
        /// on the new one. A null target is ignored and the old one is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenderTargetChanged(RenderTarget target)
        {
            if (!IsValid) return;
            if (target == null) return;

            RendererHelper source = Helper;
            bool lockTaken = false;
            
            try
            {
                // Lock source during rendering operations
                Monitor.Enter(source, ref lockTaken);

                this.Helper.ChartRenderTarget = target;
              
                InvalidateRenderTarget();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(source);
                }
            }
        }

        /// <summary>
        /// Called on every tick of the shared render timer. Nothing happens until a refresh is
        /// scheduled and its due time has come. The flags are cleared after the helper call, so a
        /// refresh requested during that call is cleared as well.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRenderTimerElapsedEventHandler(DateTime time)
        {
            if (!IsValid) return;
            if (!nextRefreshIsScheduled) return;
            // For example, a refresh scheduled at 10:00:00.250 is skipped by a tick at .200 and
            // carried out by the first tick at or after .250.
            if (time < nextRefreshTime) return;

            if (nextRefreshIsForced)
            {
                Helper.ForcedRefresh();
            }
            else
            {
                Helper.Refresh();
            }

            nextRefreshIsScheduled = false;
            nextRefreshIsForced = false;
            nextRefreshTime = DateTime.Now;
        }
        
        #endregion
        
        #region Visual Settings methods
        //-----------------------
        //  Visual Settings methods
        //------------------------


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnVisualSettings()
        {
            // A derived renderer that shows its own settings returns true from onVisualSettings,
            // and the built-in window is then not opened. Only one built-in window is open at a
            // time; a second request while it is open does nothing.
            try
            {
                if (!onVisualSettings())
                {
                    if (vsWindow == null)
                    {
                        vsWindow = new VisualSettingsWindow(Engine.Source.Indicator, Engine.ProductName);
                        vsWindow.VisualSettingsPropertyValueChanged += OnVisualSettingsPropertyValueChangedHandler;

                        // Clearing the field when the window closes allows it to be opened again
                        // later.
                        vsWindow.Closed += OnVisualSettingsWindowClosedHandler;

                        vsWindow.RenderProperties(true);
                        vsWindow.Open();
                    }
                }
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        /// <summary>
        /// Handles an edit made in the visual settings window. Changes that affect Direct2D objects
        /// trigger a brush rebuild with a normal refresh; others trigger a forced refresh with the
        /// existing brushes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnVisualSettingsPropertyValueChangedHandler(string propertyName, bool invalidateDx)
        {
            _WriteDebugAndPrint(string.Format("OnVisualSettingsPropertyValueChangedHandler({0})", propertyName), Features.FeatureDetail.PropertyChange);

            // An empty property name still triggers the refresh, but the derived renderer is not
            // notified.
            if (propertyName != "")
            {
                // Let inheritors react to the changed property
                onVisualSettingsPropertyValueChangedHandler(propertyName);
            }

            // DirectX objects have to be recreated
            if (invalidateDx)
            {
                CallRefreshWithInvalidatingRenderTarget();
                return;
            }

            CallForcedRefresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnVisualSettingsWindowClosedHandler(object sender, EventArgs e)
        {
            vsWindow = null;
        }
        
        #endregion
        
        #region Virtual methods

        
        //-----------------------
        // Renderer Virtual methods
        //------------------------

        // Start of renderer
        protected virtual bool onStart()
        {
            // Returning false makes Start call Stop and report failure.
            return true;
        }

        // Stop of renderer
        protected virtual void onStop()
        {
        }

        /// <summary>
        /// Called in the Indicator step only while the engine is valid; exceptions thrown here are
        /// logged and the remaining chain steps still run.
        /// </summary>
        protected virtual void onDrawEngine()
        {
        }

        protected virtual void onDxDrawEngine()
        {
        }
        /// <summary>
        /// Receives the WPF drawing context from OnCanvasRender, which runs only after a chart
        /// render has completed.
        /// </summary>
        protected virtual void onCanvasDrawEngine(DrawingContext drawingContext)
        {
        }

        /// <summary>
        /// Called by DrawFilledAreas, which ignores the returned value.
        /// </summary>
        protected virtual bool onDrawFilledAreas()
        {
            return false;
        }
        
        /// <summary>
        /// Returning true means the derived renderer drew the series itself, and the default
        /// per-series drawing is skipped.
        /// </summary>
        protected virtual bool onDrawDataSeries()
        {
            return false;
        }

        /// <summary>
        /// Returning true replaces the default error box.
        /// </summary>
        protected virtual bool onDrawMessages()
        {
            return false;
        }

        /// <summary>
        /// Returning true replaces the default session start lines; it is called only when session
        /// starts are enabled.
        /// </summary>
        protected virtual bool onDrawSessionsStarts()
        {
            return false;
        }

        /// <summary>
        /// Called only when the chart debug feature includes the Indicator detail.
        /// </summary>
        protected virtual void onDrawChartDebug()
        {

        }

        //-----------------------
        // Menu Virtual methods
        //------------------------
            
        protected virtual MenuItemDef[] onCreateMenuItems(MenuItemDef itemShow)
        {
            // The returned items are added to the settings menu; the itemShow argument lets an
            // override add toggles of its own.
            return new MenuItemDef[0];
        }
        
        protected virtual void onReleaseMenuItems()
        {
        }

        /// <summary>
        /// Supported series types returned here are left out of the series toggle menu; null leaves
        /// none out.
        /// </summary>
        protected virtual DataSeriesType[] getExcludedDataSeriesTypes()
        {
            return null;
        }

        /// <summary>
        /// Called after the base hot keys are bound, each time they are registered.
        /// </summary>
        protected virtual void onRegisterAllHotKeys()
        {
        }
        
        /// <summary>
        /// Runs on the UI thread before the check, enable and visibility dictionaries are filled.
        /// </summary>
        protected virtual void onMenuGenerateDynamicItems(NTMenuItem sender)
        {
        }

        /// <summary>
        /// Fills item tag keys with check states; keys used by the base would make its later Add
        /// throw.
        /// </summary>
        protected virtual void onMenuOpenedChecked(NTMenuItem sender, Dictionary<string, bool> values)
        {
        }

        protected virtual void onMenuOpenedEnabled(NTMenuItem sender, Dictionary<string, bool> values)
        {
        }

        protected virtual void onMenuOpenedVisible(NTMenuItem sender, Dictionary<string, bool> values)
        {
        }

        /// <summary>
        /// Called before the base handles the clicked tag.
        /// </summary>
        protected virtual void onMenuClicked(NTMenuItem sender)
        {
        }

        //-----------------------
        // Input Virtual methods
        //------------------------

        protected virtual void onMouseLeftButtonDown(MouseButtonEventArgs args)
        {
        }

        /// <summary>
        /// Called through the public wrappers, which check validity and log exceptions; overrides
        /// need no exception handling of their own.
        /// </summary>
        protected virtual void onMouseRightButtonDown(MouseButtonEventArgs args)
        {
        }

        protected virtual void onMouseDoubleClick(MouseButtonEventArgs args)
        {
        }

        protected virtual void onMouseMove(MouseEventArgs args)
        {
        }

        protected virtual void onMouseDown(MouseEventArgs args)
        {
        }

        protected virtual void onMouseUp(MouseEventArgs args)
        {
        }

        protected virtual void onMouseWheel(MouseWheelEventArgs args)
        {
        }

        protected virtual void onKeyDown(KeyEventArgs args)
        {
        }

        protected virtual void onKeyUp(KeyEventArgs args)
        {
        }

        protected virtual void onChartGotFocus()
        {
        }

        //-----------------------
        // Visual Settings Virtual methods
        //------------------------

        protected virtual bool onVisualSettings()
        {
            // Returning true suppresses the built-in visual settings window.
            return false;
        }

        /// <summary>
        /// Not called when the property name is empty.
        /// </summary>
        protected virtual void onVisualSettingsPropertyValueChangedHandler(string propertyName)
        {
        }

        //--------------------------------------------------------------------
        // Protected NinjaScript Methods
        //--------------------------------------------------------------------
           
        //-----------------------
        // NinjaScript Object methods
        //------------------------

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool OnCalculateMinMax(ref double min, ref double max)
        {
            // Widens the caller's min and max to cover the visible bars and every displayed data
            // series, pads by one tick, and then lets the derived renderer adjust. The caller is
            // expected to pass double.MaxValue and double.MinValue when it has no range yet;
            // values are only ever extended, never narrowed, except by the adjustments near the
            // end.
            if (!IsValid) return false;
            if (!Engine.IsValid) return false;

            try
            {
                // The derived renderer may widen or narrow the range used for the bar highs and
                // lows; the data series loops below still use the helper's visible range.
                int firstBar = Helper.FirstVisibleBar;
                int lastBar = Helper.LastVisibleBar;
                
                // Allow inheritors to change visible range
                onGetCalculatedBars(ref firstBar, ref lastBar);

                // Clamps the bar loop to existing bars: a visible range of -3..505 with
                // LastBarIndex 500 becomes 0..500.
                int from = Math.Max(0, firstBar);
                int to = Math.Min(lastBar, Engine.Bars.LastBarIndex);

                for (int k = from; k <= to; k++)
                {
                    double low = Engine.Bars.GetLow(k);
                    double high = Engine.Bars.GetHigh(k);

                    if (low < min) min = low;
                    if (high > max) max = high;
                }

                // Padding happens after the bars and before the series, so series values widen the
                // range without extra padding. For bars spanning 100 to 110 with tick size 0.25
                // the range becomes 99.75 to 110.25.
                max = max + Engine.InstrumentPrice.InstrumentTickSize;
                min = min - Engine.InstrumentPrice.InstrumentTickSize;

                DataSeriesType[] dst = Engine.SupportedDataSeriesTypes;
                for (int i = 0; i < dst.Length; i++)
                {
                    DataSeriesType type = dst[i];

                    // Series without settings, with null settings or hidden from display do not
                    // affect the range.
                    if (!Parameters.DataSeriesSettings.ContainsKey(type)) continue;

                    DataSeriesRendererSettings s = Parameters.DataSeriesSettings[type];

                    if (s == null) continue;
                    if (!s.Display) continue;

                    bool allowCandle = s.ShowOHLCCandles;

                    EVDELIX.Common.Data.DataSeries ds = Engine.DataSeries[type];

                    // A series with OHLC data shown as candles contributes its candle highs and
                    // lows; otherwise each valid value, read according to the series settings, is
                    // used.
                    if (ds.SupportsOHLC && allowCandle)
                    {
                        for (int k = Helper.FirstVisibleBar; k <= Helper.LastVisibleBar; k++)
                        {
                            OHLCCandle oc = ds.GetOHLCValueAt(k);
                            if (oc == null) continue;

                            if (oc.Low < min) min = oc.Low;
                            if (oc.High > max) max = oc.High;
                        }
                    }
                    else
                    {
                        for (int k = Helper.FirstVisibleBar; k <= Helper.LastVisibleBar; k++)
                        {
                            if (!ds.IsValidValueAt(k)) continue;

                            double? val = ds.GetValueForMode(k, s);
                            if (!val.HasValue) continue;

                            if (val.Value < min) min = val.Value;
                            if (val.Value > max) max = val.Value;
                        }
                    }
                }

                // When onCalculateMinMax returns false and the range still holds the starting
                // values, nothing was found and false tells the caller to ignore this indicator.
                if (!onCalculateMinMax(ref min, ref max))
                {
                    if (min == double.MaxValue && max == double.MinValue) return false;
                }

                // A flat range is opened up by moving min to zero: min = max = 5 becomes 0..5, and
                // min = max = -5 becomes 0..-5 as the code is written. When both are zero, max
                // becomes the tick size.
                if (Math.Abs(max - min) < 0.00000001)
                {
                    // If all values are same
                    // We should extend the current range
                    if (min < 0) min = 0;
                    else if (min > 0) min = 0;
                    else if (min == 0) max = Engine.InstrumentPrice.TickSize;
                }

                // Applies only when fewer than three bars are visible, for example first 10 and
                // last 11.
                if (Helper.LastVisibleBar - Helper.FirstVisibleBar < 2)
                {
                    if (min == max)
                    {
                        if (min < 0) max = 0;
                        else if (max > 0) min = 0;
                    }
                    else if (min == double.MaxValue && max == double.MinValue)
                    {
                        min = 0;
                        max = 1;
                    }
                }
          
                return true;
            }
            catch (Exception e)
            {
                _WriteError(e, "");
                return false;
            }
        }

        /// <summary>
        /// Returning true also keeps OnCalculateMinMax from returning false for a range that still
        /// holds the starting values.
        /// </summary>
        protected virtual bool onCalculateMinMax(ref double min, ref double max)
        {
            return false;
        }

        /// <summary>
        /// Changes here affect only the bar high/low pass of OnCalculateMinMax.
        /// </summary>
        protected virtual void onGetCalculatedBars(ref int firstBar, ref int lastBar)
        {
        }

        #endregion

        #region NinjaScript methods
        //-----------------------
        //  NinjaScript methods
        //------------------------

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChartContextMenuOpeningHandler(object sender, ContextMenuEventArgs e)
        {
            // Passes the cursor position to the helper when the chart's context menu opens, so
            // that the menu state can depend on where the user clicked. Handled stays false so the
            // menu still opens.
            if (!IsValid) return;

            try
            {
                Helper.ContextMenuOpened(e.CursorLeft, e.CursorTop);
                e.Handled = false;
            }
            catch (Exception ex)
            {
                _WriteError(ex, "");
            }
        }

        /// <summary>
        /// Tells the helper the context menu has closed; Handled stays false so other handlers
        /// still run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnChartContextMenuClosedHandler(object sender, RoutedEventArgs e)
        {
            if (!IsValid) return;

            try
            {
                Helper.ContextMenuClosed();
                e.Handled = false;
            }
            catch (Exception ex)
            {
                _WriteError(ex, "");
            }
        }

        /// <summary>
        /// When a new bar arrives while bars are hidden, the newest bar gets transparent brushes at
        /// once and a forced refresh is scheduled, so it does not appear for even one frame with
        /// default colours.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEngineNewBarHandler(EngineNewBarEventArgs args)
        {
            if (!IsValid) return;
            if (!Engine.IsValid) return;

            if (!ChartPanelShowsBars())
            {
                Engine.Source.SourceObject.BarBrushes.Set(Engine.Bars.LastBarIndex, GetBarBackBrush(Engine.Bars.LastBarIndex));
                Engine.Source.SourceObject.CandleOutlineBrushes.Set(Engine.Bars.LastBarIndex, GetBarOutlineBrush(Engine.Bars.LastBarIndex));

                CallForcedRefresh();
            }
        }

        #region OnMouse* methods

        /// <summary>
        /// Each public input handler follows the same pattern: return when invalid, call the
        /// matching protected hook and log any exception instead of passing it to the chart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseLeftButtonDown(MouseButtonEventArgs args)
        {
            if (!IsValid) return;

            try
            {
                onMouseLeftButtonDown(args);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseRightButtonDown(MouseButtonEventArgs args)
        {
            if (!IsValid) return;
            try {
                onMouseRightButtonDown(args);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseDoubleClick(MouseButtonEventArgs args)
        {
            if (!IsValid) return;

            try
            {
                onMouseDoubleClick(args);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        
        /// <summary>
        /// Converts the WPF position, which is in device independent units relative to the chart
        /// panel, into device pixels through the presentation source, because the helper's drawing
        /// and hit tests work in pixels.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseMove(MouseEventArgs args)
        {
            if (!IsValid) return;

            try
            {
                System.Windows.Point pos = args.GetPosition(Helper.ChartPanel);

                // WPF position has to be converted to pixels
                int x = pos.X.ConvertToHorizontalPixels(Helper.ChartControl.PresentationSource);
                int y = pos.Y.ConvertToVerticalPixels(Helper.ChartControl.PresentationSource);

                // Stored before the override runs, so the hook and any hit tests read the current
                // position.
                Helper.MousePosition = new System.Windows.Point(x, y);

                onMouseMove(args);
            } catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseDown(MouseEventArgs args)
        {
            if (!IsValid) return;

            try
            {
                onMouseDown(args);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseUp(MouseEventArgs args)
        {
            if (!IsValid) return;

            try
            {
                onMouseUp(args);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseWheel(MouseWheelEventArgs args)
        {
            if (!IsValid) return;

            try
            {
                onMouseWheel(args);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        #endregion

        #region OnKey* methods

        /// <summary>
        /// Same wrapper pattern as the mouse handlers: validity check, hook call and logged
        /// exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnKeyDown(KeyEventArgs args)
        {
            if (!IsValid) return;

            try
            {
                onKeyDown(args);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnKeyUp(KeyEventArgs args)
        {
            if (!IsValid) return;

            try
            {
                onKeyUp(args);
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }

        #endregion

        /// <summary>
        /// Forwards focus changes to the derived renderer with the same guard and logging.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnChartGotFocus()
        {
            if (!IsValid) return;

            try
            {
                onChartGotFocus();
            }
            catch (Exception e)
            {
                _WriteError(e, "");
            }
        }
       
        /// <summary>
        /// Adds this renderer's panel to the shared table with bars shown. A panel that is already
        /// registered keeps its current value, so a second renderer on the same panel does not
        /// reset it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterIndicatorToChartPanel()
        {
            if (IsValid)
            {
                Dictionary<ChartPanel, bool> pbv = RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(pbv, ref lockTaken);

                    if (!RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility.ContainsKey(Helper.ChartPanel))
                    {
                        RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility.Add(Helper.ChartPanel, true);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(pbv);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the panel from the shared table only when no other indicator of the shared base
        /// type remains on the same panel, since those renderers still rely on the entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnregisterIndicatorFromChartPanel()
        {
            if (!IsValid) return;

            // Let's check, if no other indicators of ours are present on this ChartPanel
            // Then remove our ChartPanel from pbv
            bool removedPbv = true;
            // Negative panel numbers are treated as panel 0 here and in every other panel
            // comparison.
            int panelIdx = Math.Max(0, Engine.Source.SourceObject.Panel);

            foreach (IndicatorRenderBase item in Helper.ChartControl.Indicators)
            {
                if (item is MarketProfitPackIndicatorBase)
                {
                    int itemPanelIdx = Math.Max(0, item.Panel);

                    if (itemPanelIdx == panelIdx && item != Engine.Source.SourceObject)
                    {
                        // Another one on our panel
                        removedPbv = false;
                    }
                }

                if (!removedPbv) break;
            }

            // Removal takes the lock; the scan above reads the chart's indicator list without it.
            if (removedPbv)
            {
                Dictionary<ChartPanel, bool> pbv = RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(pbv, ref lockTaken);
                   
                    RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility.Remove(Helper.ChartPanel);            
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(pbv);
                    }
                }
            }
        }
        
        /// <summary>
        /// Scans the chart's indicators of the shared base type on this panel and returns false as
        /// soon as one with valid parameters and a valid engine has ShowBars off. Indicators that
        /// are missing parameters or an engine, or whose engine is invalid, are ignored, so their
        /// setting never hides the bars.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasPanelVisibleBarsInAllIndicators()
        {
            if (!IsValid) return false;

            int panelIdx = Math.Max(0, Engine.Source.SourceObject.Panel);

            foreach (IndicatorRenderBase item in Helper.ChartControl.Indicators)
            {
                MarketProfitPackIndicatorBase evdelixIndicator = item as MarketProfitPackIndicatorBase;
                if (evdelixIndicator == null) continue;

                int itemPanelIdx = Math.Max(0, evdelixIndicator.Panel);

                // For example, with this renderer on panel 0, an indicator on panel 1 is ignored
                // even if it hides its bars.
                if (itemPanelIdx != panelIdx) continue; // not our

                if (evdelixIndicator.RendererParameters == null) continue;
                if (evdelixIndicator.Engine == null) continue;
                if (!evdelixIndicator.Engine.IsValid) continue;
                if (evdelixIndicator.RendererParameters.ShowBars) continue; // it has visible bars

                return false;
            }

            return true;
        }

        /// <summary>
        /// Recomputes whether this panel shows bars and, only when the shared value changes,
        /// recolours every bar, shows or hides the grid lines and trading-hours break lines, and
        /// schedules a forced refresh. Returns true only in that case, which OnChartRender uses to
        /// skip the current pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SwitchBarsVisibility()
        {
            if (!IsValid) return false;
            
            // lastShowBars is kept in step with the parameters; the comparison below reads the
            // state of all renderers on the panel.
            if (Parameters.ShowBars != lastShowBars)
            {
                lastShowBars = Parameters.ShowBars;
            }

            if (!Engine.IsValid) return false;

            bool changed = false;

            Dictionary<ChartPanel, bool> pbv = RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(pbv, ref lockTaken);

                // Panels not registered by Start are left alone; returning from inside the try
                // still releases the lock in finally.
                if (!RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility.ContainsKey(Helper.ChartPanel)) return false;

                // A panel that is no longer visible is dropped from the table; ChartPanelShowsBars
                // then reports true for it.
                if (!Helper.ChartPanel.IsVisible)
                {
                    RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility.Remove(Helper.ChartPanel);
                    return false;
                }

                // HasPanelVisibleBarsInAllIndicators takes no lock of its own, so it can run while
                // this lock is held.
                bool newValue = HasPanelVisibleBarsInAllIndicators();

                if (newValue != RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility[Helper.ChartPanel])
                {
                    RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility[Helper.ChartPanel] = newValue;
                    changed = true;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(pbv);
                }
            }

            // The recolouring below runs outside the lock, so ChartPanelShowsBars can take the
            // lock again without waiting.
            if (!changed) return false;

            bool showBars = ChartPanelShowsBars();

            // Every bar is recoloured because the brushes are stored per bar index;
            // GetBarBackBrush and GetBarOutlineBrush return transparent while bars are hidden and
            // the normal colours otherwise.
            for (int i = 0; i < Engine.Bars.Count; i++)
            {
                Engine.Source.SourceObject.BarBrushes.Set(i, GetBarBackBrush(i));
                Engine.Source.SourceObject.CandleOutlineBrushes.Set(i, GetBarOutlineBrush(i));
            }

            // Grid lines and break lines are hidden together with the bars and return with them.
            Helper.ChartControl.Properties.GridLineHPen.IsVisible = showBars;
            Helper.ChartControl.Properties.GridLineVPen.IsVisible = showBars;
            Helper.ChartBars.Properties.TradingHoursBreakLine.TradingHoursBreakLineVisible = showBars
                ? TradingHoursBreakLineVisible.AllBreaks
                : TradingHoursBreakLineVisible.Off;

            CallForcedRefresh();

            return true;
        }

        // Return true, if bars are visible in the chart panel of this renderer.
        // By default (panel not registered) true is returned
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ChartPanelShowsBars()
        {
            // An invalid renderer reports true, the same as an unregistered panel.
            if (!IsValid) return true;

            Dictionary<ChartPanel, bool> pbv = RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(pbv, ref lockTaken);

                return RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility.ContainsKey(Helper.ChartPanel)
                    ? RendererBase<TEngine, TRendererParameters>.ChartPanelBarsVisibility[Helper.ChartPanel]
                    : true;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(pbv);
                }
            }
        }

        /// <summary>
        /// Used by Start to hide bars right away when another renderer on the panel already hides
        /// them, since SwitchBarsVisibility repaints only when the shared value changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HideAllBarsIfNecessary()
        {
            if (!IsValid) return;
            if (HasPanelVisibleBarsInAllIndicators()) return;

            for (int i = 0; i < Engine.Bars.Count; i++)
            {
                Engine.Source.SourceObject.BarBrushes.Set(i, Brushes.Transparent);
                Engine.Source.SourceObject.CandleOutlineBrushes.Set(i, Brushes.Transparent);
            }
        }
        
        /// <summary>
        /// Out of range indexes and hidden bars give a transparent outline; otherwise the chart
        /// text colour is used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private System.Windows.Media.Brush GetBarOutlineBrush(int barIndex)
        {
            if (barIndex < 0 || barIndex >= Engine.Bars.Count) return Brushes.Transparent;

            if (!ChartPanelShowsBars()) return Brushes.Transparent;

            return Helper.ChartControl.Properties.ChartText;
        }

        /// <summary>
        /// Chooses the body colour from the bar direction. Out of range indexes and hidden bars
        /// give transparent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private System.Windows.Media.Brush GetBarBackBrush(int barIndex)
        {
            if (barIndex < 0 || barIndex >= Engine.Bars.Count) return Brushes.Transparent;

            if (!ChartPanelShowsBars()) return Brushes.Transparent;

            // For example, open 10 and close 9 gives the down brush, open 9 and close 10 the up
            // brush, and equal values the chart text colour.
            double open = Engine.Bars.GetOpenForValidBarIndex(barIndex);
            double close = Engine.Bars.GetCloseForValidBarIndex(barIndex);
            if (close < open) return Helper.ChartBars.Properties.ChartStyle.DownBrush;
            if (close > open) return Helper.ChartBars.Properties.ChartStyle.UpBrush;

            return Helper.ChartControl.Properties.ChartText;
        }

        #endregion

        #region Drawing methods
        //-----------------------
        //    Draw methods
        //------------------------

        #region VP Hit Test

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected VolumeProfileHitTestType VolumeProfileHitTest(VolumeProfileRendererSettings settings, System.Windows.Point point)
        {
            // Classifies a point against one volume profile. The point must lie inside the
            // profile's total area; buttons are tested before the profile area, so a button lying
            // over the profile wins.
            if (!IsValid) return VolumeProfileHitTestType.None;
            if (!Engine.IsValid) return VolumeProfileHitTestType.None;
            if (settings.ProfileArea == null) return VolumeProfileHitTestType.None;
            if (!settings.ProfileArea.IsValid) return VolumeProfileHitTestType.None;
            if (settings.TotalArea == null) return VolumeProfileHitTestType.None;
            if (!settings.TotalArea.IsValid) return VolumeProfileHitTestType.None;
            if (!settings.TotalArea.Contains(point)) return VolumeProfileHitTestType.None;

            // The first button whose valid area contains the point decides the result; buttons
            // with missing or invalid areas are skipped.
            if (settings.HasButtonsSettings)
            {
                foreach (VolumeProfileButton btn in settings.Buttons.Buttons)
                {
                    if (btn.Area == null) continue;
                    if (!btn.Area.IsValid) continue;

                    if (btn.Area.Contains(point)) return VolumeProfileHitTestType.Button;
                }
            }

            if (settings.ProfileArea.Contains(point)) return VolumeProfileHitTestType.ProfileArea;

            return VolumeProfileHitTestType.None;
        }

        /// <summary>
        /// Tests against the last mouse position recorded by OnMouseMove.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool DoVolumeProfilesButtonHitTest(ICollection<VolumeProfileRendererSettings> volumeProfilesSettings)
        {
            return DoVolumeProfilesButtonHitTest(volumeProfilesSettings, Helper.MousePosition);
        }

        /// <summary>
        /// For each profile whose shown buttons were hit, presses at most one button: the first
        /// whose TryPressButton returns true. Returns true when any profile had a button pressed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool DoVolumeProfilesButtonHitTest(ICollection<VolumeProfileRendererSettings> volumeProfilesSettings,
                                                     System.Windows.Point point)
        {
            if (!IsValid) return false;
            if (!Engine.IsValid) return false;
            if (volumeProfilesSettings == null || volumeProfilesSettings.Count == 0) return false;


            bool result = false;
            foreach (VolumeProfileRendererSettings vpSettings in volumeProfilesSettings)
            {
                // The hit test here reads Helper.MousePosition.
                if (!(vpSettings.HasButtonsSettings && vpSettings.Buttons.Show &&
                     VolumeProfileHitTest(vpSettings, Helper.MousePosition) == VolumeProfileHitTestType.Button)) continue;
                
                foreach (VolumeProfileButton vpBtn in vpSettings.Buttons.Buttons)
                {
                    // Read before the press attempt, so the attached list is the one that held
                    // when the button was clicked.
                    bool isAttachedButton = vpBtn.AttachedButtons.Count() > 0;

                    if (!vpBtn.TryPressButton(Helper.MousePosition)) continue;

                    result = true;

                    // A button without attached buttons ends the search for this profile as soon
                    // as it is pressed.
                    if (!isAttachedButton) break;

                    foreach (string attachedBtnName in vpBtn.AttachedButtons)
                    {
                        // This button also has several attached buttons
                        // We need to find and refresh all of them, but we don't need
                        // to check their hittest state
                        
                        VolumeProfileButton attachedBtn = vpSettings.Buttons.GetButton(attachedBtnName);
                        if (attachedBtn != null)
                        {
                            attachedBtn.SendRefresh();
                        }
                    }

                    break;
                }
            }

            return result;
        }

        #endregion

        #region DrawFilledAreas

        /// <summary>
        /// Only the hook draws; the base class itself fills no areas.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawFilledAreas()
        {
            if (!IsValid) return;
            if (!Engine.IsValid) return;

            // The return value is ignored because there is no default drawing to skip.
            onDrawFilledAreas();
        }

        #endregion

        #region DrawDataSeries

        /// <summary>
        /// Draws each supported series that has settings with the shared data series renderer,
        /// unless the derived renderer drew the series itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void DrawDataSeries()
        {
            if (!IsValid) return;
            if (!Engine.IsValid) return;
            if (dataSeriesRenderer == null) return;
            // A derived renderer returning true takes over all series drawing.
            if (onDrawDataSeries()) return;

            DataSeriesRendererSettings settings;
            EVDELIX.Common.Data.DataSeries ds;

            DataSeriesType[] types = Engine.SupportedDataSeriesTypes;

            for (int i = 0; i < types.Length; i++)
            {
                DataSeriesType type = types[i];

                // Supported types without settings are not drawn.
                if (!Parameters.DataSeriesSettings.ContainsKey(type)) continue;

                settings = Parameters.DataSeriesSettings[type];
                ds = Engine.DataSeries[type];

                dataSeriesRenderer.Render(Helper, settings, ds);
            }
        }
        
        /// <summary>
        /// Fills the band between two supported series bar by bar with the given brush, from one
        /// bar before the visible range to one after it, stopping at the end of the shorter series.
        /// The settings of both series must exist, because they are read by indexer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void DrawFilledAreaBetweenDataSeries(DataSeriesType series1, DataSeriesType series2, SharpDX.Direct2D1.Brush brush)
        {
            if (!IsValid) return;
            if (!Engine.IsValid) return;
            if (!Engine.SupportedDataSeriesTypes.Contains(series1)) return;
            if (!Engine.SupportedDataSeriesTypes.Contains(series2)) return;

            EVDELIX.Common.Data.DataSeries ds1 = Engine.DataSeries[series1];
            EVDELIX.Common.Data.DataSeries ds2 = Engine.DataSeries[series2];

            DataSeriesRendererSettings settings1 = Parameters.DataSeriesSettings[series1];
            DataSeriesRendererSettings settings2 = Parameters.DataSeriesSettings[series2];

            // Starting one bar early lets the first visible segment join from the bar before it;
            // the start is clamped at 0.
            int from = Math.Max(Helper.FirstVisibleBar - 1, 0);
            for (int i = from; i <= Helper.LastVisibleBar + 1 && i < ds1.Count && i < ds2.Count; i++)
            {
                bool isSquare1 = settings1.Style == DataSeriesStyle.Square;
                bool isSquare2 = settings2.Style == DataSeriesStyle.Square;

                // Skip absent values
                if (!ds1.IsValidValueAt(i) || !ds2.IsValidValueAt(i)) continue;

                // Upper edge (x1, y1) - (x2, y2), lower edge (x4, y4) - (x3, y3)
                float x1;
                float y1;
                float x2;
                float y2;
                float x3;
                float y3;
                float x4;
                float y4;

                // When both series are drawn as squares, each bar gets a flat band of one bar
                // distance centred on the bar. With x = 105 and BarDistance 10 the band runs from
                // floor(100) = 100 to ceil(110) = 110.
                if (isSquare1 & isSquare2)
                {
                    float x = helper.GetXPos(i);

                    x1 = (float)Math.Floor(x - helper.BarDistance * 0.5f);
                    x2 = (float)Math.Ceiling(x + helper.BarDistance * 0.5f);
                    y1 = y2 = helper.GetYPos(ds1.GetValueAt(i));
                    x4 = (float)Math.Floor(x - helper.BarDistance * 0.5f);
                    x3 = (float)Math.Ceiling(x + helper.BarDistance * 0.5f);
                    y3 = y4 = helper.GetYPos(ds2.GetValueAt(i));
                }
                else if (i == 0)
                {
                    // The first bar has no previous point, so it fills from half a bar distance
                    // left of its centre up to the centre.
                    int x = helper.GetXPos(i);

                    x1 = (float)Math.Ceiling(x - helper.BarDistance * 0.5f);
                    x2 = x;
                    y1 = y2 = helper.GetYPos(ds1.GetValueAt(i));
                    x4 = (float)Math.Ceiling(x - helper.BarDistance * 0.5f);
                    x3 = x;
                    y3 = y4 = helper.GetYPos(ds2.GetValueAt(i));
                }
                else
                {
                    // Otherwise the quad joins the previous bar's centre to this bar's centre,
                    // following both series as sloped edges.
                    x1 = helper.GetXPos(i - 1);
                    x2 = helper.GetXPos(i);
                    y1 = helper.GetYPos(ds1.GetValueAt(i - 1));
                    y2 = helper.GetYPos(ds1.GetValueAt(i));
                    x4 = helper.GetXPos(i - 1);
                    x3 = helper.GetXPos(i);
                    y4 = helper.GetYPos(ds2.GetValueAt(i - 1));
                    y3 = helper.GetYPos(ds2.GetValueAt(i));
                }

                // The four corners are listed in drawing order, upper edge left to right then
                // lower edge right to left, so the closed figure does not cross itself.
                using (SharpDX.Direct2D1.PathGeometry geom = Helper.CreateGeometry(new Vector2[]
                    {
                        new Vector2(x1, y1),
                        new Vector2(x2, y2),
                        new Vector2(x3, y3),
                        new Vector2(x4, y4)
                    },
                    FigureBegin.Filled, FigureEnd.Closed))
                {
                    Helper.FillGeometry(geom, brush);
                }

                // If we are on last bar, we need to draw its right half manually
                if (i == ds1.Count - 1)
                {
                    float x5 = helper.GetXPos(i);
                    float x6 = (float)Math.Ceiling(x5 + helper.BarWidth * 0.5f);
                    float y5 = helper.GetYPos(ds1.GetValueAt(i));
                    float y6 = helper.GetYPos(ds2.GetValueAt(i));

                    using (SharpDX.Direct2D1.PathGeometry geom = Helper.CreateGeometry(new Vector2[]
                        {
                            new Vector2(x5, y5),
                            new Vector2(x6, y5),
                            new Vector2(x6, y6),
                            new Vector2(x5, y6)
                        },
                        FigureBegin.Filled, FigureEnd.Closed))
                    {
                        Helper.FillGeometry(geom, brush);
                    }
                }
            }
        }

        #endregion

        #region DrawSessionsStarts

        /// <summary>
        /// Draws a vertical line at the start bar of each session from the top to the bottom of the
        /// area, unless session starts are turned off or the derived renderer draws them itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawSessionsStarts()
        {
            if (!IsValid) return;
            if (!Engine.IsValid) return;
            if (!Parameters.ShowSessionsStarts) return;

            // A derived renderer returning true replaces these lines.
            if (onDrawSessionsStarts()) return;

            int[] sesStarts = Engine.StartBarsOfSessions;

            int barIndex;
            int x;

            for (int i = 0; i < sesStarts.Length; i++)
            {
                barIndex = sesStarts[i];

                // Negative entries are skipped, and starts more than one bar outside the visible
                // range are not drawn.
                if (barIndex < 0) continue;
                if (barIndex < Helper.FirstVisibleBar - 1) continue;
                // Stopping at the first start past the visible range means later entries are never
                // checked, so the array is expected in ascending order.
                if (barIndex > Helper.LastVisibleBar + 1) break;

                x = Helper.GetXPos(barIndex);
                
                Helper.DrawLine(x, Helper.Area.Top, x, Helper.Area.Bottom, lineSessionStart);
            }
        }

        #endregion

        #region DrawChartDebug

        /// <summary>
        /// Draws debug text when the chart debug feature is enabled: bar numbers, an info line with
        /// bar, volume, time and price, and the derived renderer's own debug output. Each part
        /// depends on its own feature detail.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawChartDebug()
        {
            if (!Features.Instance.Chart.IsEnabled) return;

            // Calculate position of this indicator among our indicators on this panel
            int indicatorsCounter = -1;
            int curPanelIdx = Math.Max(0, Engine.Source.SourceObject.Panel);

            // Counts indicators of the shared base type on this panel, up to and including this
            // one, so the first such indicator gets 0 and each later one a higher number. A result
            // below zero means none was found and nothing is drawn.
            foreach (IndicatorRenderBase item in Helper.ChartControl.Indicators)
            {
                if (item is MarketProfitPackIndicatorBase)
                {
                    int itemPanelIdx = Math.Max(0, item.Panel);

                    if (itemPanelIdx == curPanelIdx) indicatorsCounter++;
                }

                // The loop stops at this renderer's own indicator, so indicators after it are not
                // counted.
                if (item == Engine.Source.Indicator) break;  // self
            }

            if (indicatorsCounter < 0) return;

            int yPos = Helper.ChartPanel.Y + 20;

            // The alignment is changed on the shared text format, so it is saved here and restored
            // at the end. The early return below skips that restore when the engine is invalid.
            SharpDX.DirectWrite.TextAlignment oldAlign = fontDebug.TextAlignment;
            fontDebug.TextAlignment = SharpDX.DirectWrite.TextAlignment.Center;

            // Bar indexes are drawn by the first indicator only
            if (indicatorsCounter == 0 && Features.Instance.Chart.HasDetail(Features.FeatureDetail.BarIndex))
            {
                for (int i = Helper.FirstVisibleBar; i <= Helper.LastVisibleBar; i++)
                { 
                    float x = Helper.GetXPos(i) - Helper.BarDistance / 2;
                    // Every tenth bar shows its full index and the others show only the last
                    // digit, which keeps labels narrow: bar 120 shows "120", bar 123 shows "3".
                    int r = (i % 10 == 0) ? i : i % 10;

                    Helper.DrawText(new Vector2(x, yPos),
                            r.ToString(),
                            fontDebug,
                            new Size2F(Helper.BarDistance, 11), dxBrushInverse);
                }
            }

            if (!Engine.IsValid) return;

            if (Features.Instance.Chart.HasDetail(Features.FeatureDetail.Info))
            {
                Size2F size = Helper.GetTextSize("0", fontDebug);
                // Each indicator's info line sits one text line lower than the one before it, so
                // lines from several indicators on a panel do not overlap: with a text height of
                // 12, indicator 0 draws at yPos+14 and indicator 1 at yPos+28.
                float infoYPos = yPos + (indicatorsCounter + 1) * (size.Height + 2);

                string txt = string.Format("({0}): Bar: {1}/{2};   Vol:{3}/{4};   Time:{5};   Price:{6}",
                    Engine.ProductName,
                    Engine.CurrentBarIndex,
                    Engine.Bars.LastBarIndex,
                    Engine.CurrentBarVolume,
                    Engine.Bars.GetVolume(),
                    Engine.CurrentTime.ToString("yyyyMMdd/HHmmss"),
                    Engine.InstrumentPrice.FormatPrice(Engine.CurrentPrice));

                fontDebug.TextAlignment = SharpDX.DirectWrite.TextAlignment.Trailing;

                Helper.DrawText(new Vector2(Helper.Area.Left, infoYPos),
                    txt,
                    fontDebug,
                    new Size2F(Helper.Area.Width, 11),
                    dxBrushInverse);
            }

            if (Features.Instance.Chart.HasDetail(Features.FeatureDetail.Indicator))
            {
                onDrawChartDebug();
            }

            // Restores the alignment saved at the start, so other users of the text format are not
            // affected.
            fontDebug.TextAlignment = oldAlign;
        }
        

        /// <summary>
        /// Writes the value of one series under each visible bar at the given height, centred on
        /// the bar. Types the engine does not support are ignored, and bars without a valid value
        /// are skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void DrawDataSeriesValues(DataSeriesType seriesType, int posY)
        {
            if (!Engine.SupportedDataSeriesTypes.Contains(seriesType)) return;

            SharpDX.DirectWrite.TextAlignment oldAlign = fontDebug.TextAlignment;
            fontDebug.TextAlignment = SharpDX.DirectWrite.TextAlignment.Center;

            for (int i = Helper.FirstVisibleBar; i <= Helper.LastVisibleBar; i++)
            {
                if (!Engine.DataSeries[seriesType].IsValidValueAt(i)) continue;

                double val = Engine.GetDsValueAt(seriesType, i);
                float x = Helper.GetXPos(i) - Helper.BarDistance / 2;

                Helper.DrawText(new Vector2(x, posY),
                        val.ToString(),
                        fontDebug,
                        new Size2F(Helper.BarDistance, 11), dxBrushInverse);
            }

            fontDebug.TextAlignment = oldAlign;
        }

        #endregion

        #region DrawMessages

        /// <summary>
        /// Shows the engine's error notifications in a box at the bottom right of the total area,
        /// one line per error with the product name in front. Nothing is drawn when there are no
        /// errors or when the derived renderer draws messages itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void DrawMessages()
        {
            if (!IsValid) return;
            if (onDrawMessages()) return;

            // Only notifications of type Error are shown; other types are not drawn here.
            string errors = string.Join(
                Environment.NewLine,
                Engine.Notifications
                    .Where(n => n.Type == NotificationType.Error)
                    .Select(n => string.Format("({0}): {1}", Engine.ProductName, n.Message))
                );
            if (string.IsNullOrEmpty(errors)) return;

            Size2F size = Helper.GetTextSize(errors, fontError);

            // The measured text size plus 10 pixels gives 5 pixels of margin on each side of the
            // text.
            int w = (int)Math.Ceiling(size.Width + 10f);
            int h = (int)Math.Ceiling(size.Height + 10f);

            int left = Helper.TotalArea.Right - w;
            int top = Helper.TotalArea.Bottom - h;

            // The box starts 5 pixels above and left of the text, so its right and bottom edges
            // end 5 pixels inside the total area: text 100 wide gives w = 110, left = Right - 110,
            // and the box spans Right - 115 to Right - 5.
            Helper.FillRectangle(new SharpDX.RectangleF(left - 5, top - 5, w, h),
                dxBrushError);

            Helper.DrawText(new Vector2(left, top), errors, fontError, dxBrushBlack);
        }

        #endregion

        #endregion

        /// <summary>
        /// Names the drawing steps that RenderingChain can list; the drawing order comes from
        /// RenderingChain, not from these numeric values.
        /// </summary>
        protected enum RenderingChainPart
        {
            FilledAreas = 0,
            Indicator = 1,
            Messages = 2,
            DataSeries = 3,
            SessionsStarts = 4,
        }
    }
}
