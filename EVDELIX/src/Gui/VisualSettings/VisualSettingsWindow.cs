/*
 * Builds a tabbed settings editor for a NinjaTrader indicator by reflecting over its properties
 * and placing a label and an editing control for each one on the grid of its tab. RenderProperties
 * drives the work: InitAllData resets the shared collections, internalGetVisualProperties fills
 * the property tree and tab list, CreateWindowTabs builds one scrolling grid per tab (first render
 * only), and CreateProperties lays properties out top to bottom. Layout state is the
 * propertyGridTop map, which holds the next free vertical offset for each tab grid. Controls call
 * CallPropertyChanged to notify subscribers and re-render without rebuilding the tabs.
 */
using EVDELIX.Gui.VisualSettings.PropertyControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util;
using NinjaTrader.NinjaScript.Indicators;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Screen = System.Windows.Forms.Screen;

namespace EVDELIX.Gui.VisualSettings
{
    public delegate void VisualSettingsPropertyValueChangedHandler(string propertyName, bool invalidateDx);

	internal partial class VisualSettingsWindow : NinjaTrader.Gui.Tools.NTWindow
	{
		private bool processing;
		private Button btnOk;
		private Grid gridMain;
		private TabControl tcMain;
		private Grid dummyGrid;
		private Border bgChecker;
		private Border bgWhite;
		private Border bgBlack;
		private Border bgChart;
		private List<VisualSettingsProperty> visualProperties;
		private List<string> tabs;
		private Dictionary<string, Grid> tabGrids;
		/// <summary>
		/// Next free vertical offset in each tab grid. Every Add* method reads it, places its
		/// controls at that offset and writes back the advanced value; AdjustFormHeight later uses
		/// the largest one to size the window.
		/// </summary>
		private Dictionary<Grid, int> propertyGridTop;
		private Dictionary<VisualSettingsProperty, List<TextBox>> propertyTimeSpanControls;
		private List<ColorPanel> colorPanels;
		private Button btnSend2Back;
		private Button btnBring2Front;
		private VisualSettingsPropertyValueChangedHandler visualSettingsPropertyValueChanged;
		private Brush textBrush;
		private Brush classPropertyBrush;
		/// <summary>
		/// Static, so one flag is shared by every window instance; Open shows nothing while it is
		/// true.
		/// </summary>
		private static bool displayed;
		private NinjaTrader.NinjaScript.Indicators.Indicator indicator;

		public NinjaTrader.NinjaScript.Indicators.Indicator Indicator
		{
			get
			{
				return this.indicator;
			}
			private set
			{
				this.indicator = value;
			}
		}

		public static bool Displayed
		{
			get
			{
				return displayed;
			}
			set
			{
				displayed = value;
			}
		}

		private void AddGroupLabel(Grid tabGrid, string text)
		{
			if (tabGrid == null)
			{
				return;
			}

			// The label sits 10 below the current offset, and the offset then moves down 32,
			// leaving room for the bold heading before the first property.
			var top = this.propertyGridTop[tabGrid];

			var lbl = new Label();
			
			lbl.VerticalAlignment = VerticalAlignment.Top;
			lbl.Margin = new Thickness(10, top + 10, 0, 0);
			lbl.HorizontalAlignment = HorizontalAlignment.Left;
			lbl.Content = text;
			lbl.FontWeight = FontWeights.Bold;
			lbl.Foreground = this.textBrush;
			tabGrid.Children.Add(lbl);
			top += 32;
			
			this.propertyGridTop[tabGrid] = top;
		}

		private void AddProperty(Grid tabGrid, VisualSettingsProperty visualProperty, int iteration)
		{
			if ((tabGrid == null) || (visualProperty == null))
			{
				return;
			}

			var prefix = (visualProperty.Properties != null) ? "+ " : "";
			var caption = prefix + visualProperty.DisplayName;
			var isClass = visualProperty.Properties != null;
			var top = this.propertyGridTop[tabGrid];

			var lbl = new Label();

			lbl.HorizontalAlignment = HorizontalAlignment.Left;
			lbl.VerticalAlignment = VerticalAlignment.Top;
			// Each nesting level indents by 30, so a property two levels deep (iteration 2) starts
			// at x = 90; TopSpace adds an extra 15 above it.
			lbl.Margin = new Thickness(30 + (iteration * 30), top + (visualProperty.TopSpace ? 15 : 0), 0, 0);
			lbl.Content = caption;
			lbl.Foreground = !isClass ? this.textBrush : this.classPropertyBrush;
			tabGrid.Children.Add(lbl);

			// Leaf properties hand over to AddPropertyControls, which advances the offset itself.
			// Class properties only get their caption and move the offset down 22; their children
			// follow from CreateProperties.
			if (!isClass)
			{
				AddPropertyControls(tabGrid, visualProperty);
				return;
			}

			top += 22;

			this.propertyGridTop[tabGrid] = top;
		}

		private void AddPropertyControls(Grid tabGrid, VisualSettingsProperty visualProperty)
		{
			if (tabGrid == null)
			{
				return;
			}

			// TopSpace is added here again so the control lines up with the label that AddProperty
			// shifted down by 15.
			var top = this.propertyGridTop[tabGrid] + ((visualProperty.TopSpace) ? 15 : 0);
			var added = false;
			
			// Only the first control type whose SupportsProperty accepts the property is used, so
			// this order decides which editor claims a property that several could handle; the
			// general string control is tried after the file name, e-mail, hot key and color
			// scheme controls.
			if (BooleanPropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = BooleanPropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (EnumPropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = EnumPropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (IntegerPropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = IntegerPropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (DoublePropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = DoublePropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (TimeSpanPropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = TimeSpanPropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (BrushPropertyControl.Instance.SupportsProperty(visualProperty))
			{
				((BrushPropertyControl) BrushPropertyControl.Instance).Indicator = this.Indicator;
				((BrushPropertyControl) BrushPropertyControl.Instance).TextBrush = this.textBrush;
				
				// The brush control is a shared instance, so the indicator, text brush and checker
				// brush are set on it just before each use rather than once.
				if (this.dummyGrid != null)
				{
					((BrushPropertyControl) BrushPropertyControl.Instance).CheckerBrush = (DrawingBrush) this.dummyGrid.Background;
				}

				added = BrushPropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);

				if (added)
				{
					// Takes the second-to-last child of the grid, cast with as, so
					// ChangePreviewBackground can later recolor this preview panel.
					this.colorPanels.Add(tabGrid.Children[tabGrid.Children.Count - 2] as ColorPanel);
				}
			}
			else if (FontPropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = FontPropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (FilenamePropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = FilenamePropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (EmailPropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = EmailPropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (HotKeyPropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = HotKeyPropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (ColorSchemePropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = ColorSchemePropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
			else if (StringPropertyControl.Instance.SupportsProperty(visualProperty))
			{
				added = StringPropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
			}
            else if (TimePropertyControl.Instance.SupportsProperty(visualProperty))
            {
                added = TimePropertyControl.Instance.AddPropertyControl(visualProperty, tabGrid, ref top);
            }

            // Placeholder label showing the type of a property no control supports
			if (!added)
			{
				var lbl = new Label();
				
				lbl.HorizontalAlignment = HorizontalAlignment.Left;
				lbl.VerticalAlignment = VerticalAlignment.Top;
				lbl.Margin = new Thickness(350, top + 2, 0, 0);
				// The red text shows the full CLR type name at x = 350, where an editor would sit,
				// and the offset then moves down 22.
				lbl.Content = visualProperty.Property.PropertyType.ToString();
				lbl.Foreground = Brushes.Red;
				tabGrid.Children.Add(lbl);
			}
			
			this.propertyGridTop[tabGrid] = top + ( added ? 0 : 22);
		}

		public event VisualSettingsPropertyValueChangedHandler VisualSettingsPropertyValueChanged
		{
			add
			{
				VisualSettingsPropertyValueChangedHandler previousHandler;
				var currentHandler = this.visualSettingsPropertyValueChanged;
				
				// Lock-free add: the combined delegate is stored only if the field still holds the
				// value read; if another thread changed it in between, CompareExchange returns the
				// newer value and the loop retries with it.
				do
				{
					previousHandler = currentHandler;
					currentHandler = System.Threading.Interlocked.CompareExchange(ref this.visualSettingsPropertyValueChanged, (VisualSettingsPropertyValueChangedHandler)Delegate.Combine(previousHandler, value), previousHandler);
				} while (currentHandler != previousHandler);
			}
			remove
			{
				VisualSettingsPropertyValueChangedHandler previousHandler;
				var currentHandler = this.visualSettingsPropertyValueChanged;
				
				do
				{
					previousHandler = currentHandler;
					// Same retry loop as add, using Delegate.Remove; removing a handler that is
					// not subscribed leaves the delegate unchanged.
					currentHandler = System.Threading.Interlocked.CompareExchange(ref this.visualSettingsPropertyValueChanged, (VisualSettingsPropertyValueChangedHandler)Delegate.Remove(previousHandler, value), previousHandler);
				} while (currentHandler != previousHandler);
			}
		}

		private void InitControls(DependencyObject content)
		{
			if (content == null)
			{
				return;
			}

			// Looks up the named elements in the loaded XAML; any that are missing stay null and
			// each use below is guarded.
			this.gridMain = LogicalTreeHelper.FindLogicalNode(content, "gridMain") as Grid;
			this.tcMain = LogicalTreeHelper.FindLogicalNode(content, "tcMain") as TabControl;
			this.dummyGrid = LogicalTreeHelper.FindLogicalNode(content, "dummyGrid") as Grid;
			this.bgChecker = LogicalTreeHelper.FindLogicalNode(content, "bgChecker") as Border;
			this.bgWhite = LogicalTreeHelper.FindLogicalNode(content, "bgWhite") as Border;
			this.bgBlack = LogicalTreeHelper.FindLogicalNode(content, "bgBlack") as Border;
			this.bgChart = LogicalTreeHelper.FindLogicalNode(content, "bgChart") as Border;
			this.btnOk = LogicalTreeHelper.FindLogicalNode(content, "btnOk") as Button;
			this.btnSend2Back = LogicalTreeHelper.FindLogicalNode(content, "btnSend2Back") as Button;
			this.btnBring2Front = LogicalTreeHelper.FindLogicalNode(content, "btnBring2Front") as Button;

			if (this.tcMain != null)
			{
				this.tcMain.Background = Brushes.Transparent;
			}

			if (this.btnOk != null)
			{
				this.btnOk.Click += this.ButtonOkClick;
			}

			if (this.bgChecker != null)
			{
				this.bgChecker.MouseDown += this.ChangePreviewBackground;  
			}

			if (this.bgWhite != null)
			{
				this.bgWhite.MouseDown += this.ChangePreviewBackground;
			}

			if (this.bgBlack != null)
			{
				this.bgBlack.MouseDown += this.ChangePreviewBackground;
			}

			if (this.bgChart != null)
			{
				this.bgChart.MouseDown += this.ChangePreviewBackground;

				if (this.Indicator != null)
				{
					if (this.Indicator.ChartControl != null)
					{
						// The chart swatch shows the indicator's real chart background, so
						// clicking it previews colors as they will look on the chart.
						this.bgChart.Background = this.Indicator.ChartControl.Properties.ChartBackground;
					}
				}
			}
			
			if (this.btnSend2Back != null)
			{
				this.btnSend2Back.Click += this.ButtonSend2BackClick;
			}

			if (this.btnBring2Front != null)
			{
				this.btnBring2Front.Click += this.ButtonBring2FrontClick;
			}
		}

		private void ButtonSend2BackClick(object sender, RoutedEventArgs e)
		{
			if (this.Indicator != null)
			{
				// After changing the z-order, CallPropertyChanged with its defaults raises the
				// event with an empty property name and re-renders the properties.
				this.Indicator.SetZOrder(-1);
				CallPropertyChanged();
			}
		}

		private void ButtonBring2FrontClick(object sender, RoutedEventArgs e)
		{
			if (this.Indicator != null)
			{
				this.Indicator.SetZOrder(int.MaxValue);
				CallPropertyChanged();
			}
		}

		private void ChangePreviewBackground(object sender, MouseButtonEventArgs e)
		{
			if (this.colorPanels != null)
			{
				foreach (var colorPanel in this.colorPanels)
				{
					// Copies the clicked swatch's background to every brush preview panel; the
					// handler is attached only to Border elements, so sender is always a Border
					// here.
					colorPanel.Background = (sender as Border).Background;
					
					colorPanel.InvalidateVisual();
				}
			}
		}

		private void ButtonOkClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
		
		internal void InitAllData(bool initialize)
		{
			// With initialize true, fresh empty dictionaries are created and the two clearing
			// loops below do nothing; with false the existing tab grids are kept, emptied, and
			// their offsets reset.
			if (initialize)
			{
				tabGrids = new Dictionary<string, Grid>();
				propertyGridTop = new Dictionary<Grid, int>();
			}

			foreach (var tabGrid in this.tabGrids)
			{
				tabGrid.Value.Children.Clear();
			}

			// The keys are copied to an array first because writing through the indexer while
			// enumerating the Keys collection would throw InvalidOperationException.
			var gridArray = new Grid[this.propertyGridTop.Keys.Count];

			propertyGridTop.Keys.CopyTo(gridArray, 0);

			foreach (var grid in gridArray)
			{
				// -5 is the starting offset of an empty tab grid, matching the value
				// CreateWindowTabs uses.
				propertyGridTop[grid] = -5;
			}

			visualProperties = new List<VisualSettingsProperty>();
			tabs = new List<string>();
			propertyTimeSpanControls = new Dictionary<VisualSettingsProperty, List<TextBox>>();
			colorPanels = new List<ColorPanel>();
		}

		public void RenderProperties(bool initialize = true)
		{
			if (this.Indicator != null)
			{
				// InitAllData must run first because it creates the visualProperties and tabs
				// lists that the reflection pass fills.
				InitAllData(initialize);

				internalGetVisualProperties(this.Indicator, this.visualProperties);

				// Tabs are built only on the first render; a re-render reuses them, so a tab name
				// first seen during a re-render gets no grid and its properties go to the General
				// tab.
				if (initialize)
				{
					CreateWindowTabs();
				}

				CreateProperties(this.visualProperties);
			}
		}
		
		private void CreateProperties(List<VisualSettingsProperty> visualProperties, int iteration = 0)
		{
			var lastGroupName = "";
			
			foreach (var visualProperty in visualProperties)
			{
				var propertyGrid = GetPropertyTabGrid(visualProperty);

				// A group heading is written only for top-level properties and only when the group
				// name differs from the previous property's, so one group split across
				// non-adjacent properties gets two headings.
				if ((visualProperty.ParentProperty == null) && (lastGroupName != visualProperty.GroupName))
				{
					lastGroupName = visualProperty.GroupName;
					AddGroupLabel(propertyGrid, lastGroupName);
				}

				if (visualProperty.DisplayName == "DataMode")
				{
					System.Diagnostics.Debug.WriteLine("DataMode");
				}
				
				AddProperty(propertyGrid, visualProperty, iteration);

				// Child properties are laid out right after their parent and indented one level
				// deeper, on the same tab grid.
				if (visualProperty.Properties != null)
				{
					CreateProperties(visualProperty.Properties, iteration + 1);
				}
			}
		}
		
		private void internalGetVisualProperties(object source, List<VisualSettingsProperty> properties, VisualSettingsProperty parent = null, int iteration = 0)
		{
			// Nesting stops at depth 5 (iterations 0 to 4), and a null source, such as a class
			// property whose value is null, leaves its child list empty.
			if ((iteration >= 5) || (source == null))
			{
				return;
			}
			
			// register default values
			string displayName = "";
			string groupName = "";
			bool displayProperty = true;
			string tabName = "";
            bool slider = false;
			int rangeMin = 0;
			int rangeMax = 0;
			bool topSpace = false;
			var extendedType = VisualSettingsExtendedType.NoExtension;
			var indicatorType = source.GetType();

			if (properties == null)
			{
				properties = new List<VisualSettingsProperty>();
			}

			// The caller's list is cleared, so each pass rebuilds it from scratch.
			properties.Clear();
			
			var interfaceConfiguratbleType = typeof(EVDELIX.Common.IConfigurable);

			foreach (var propInfo in indicatorType.GetProperties(EVDELIX.Common.Binding.Flags))
			{
				var attributes = propInfo.GetCustomAttributes(false);
				
				displayName = propInfo.Name;
				groupName = "";
				displayProperty = true;
				// Every attribute-driven setting is reset to its default for each property, so
				// values from one property do not carry into the next.
				tabName = "General";
                slider = false;
				rangeMin = 0;
				rangeMax = 0;
				topSpace = false;
				extendedType = VisualSettingsExtendedType.NoExtension;

				if (attributes != null)
				{
					foreach (var attribute in attributes)
					{
						// When a property has both Browsable and VisualSettings attributes,
						// whichever is met later in the attribute list sets its visibility.
						if (attribute is BrowsableAttribute browsableAttribute)
						{
							displayProperty = browsableAttribute.Browsable;
						}
						else if (attribute is DisplayAttribute displAttribute)
						{
							displayName = displAttribute.Name;
							// A nested property whose Display attribute has no GroupName gets
							// "Details", and the group filter below excludes it.
							groupName = (displAttribute.GroupName != null) ? displAttribute.GroupName : ((iteration > 0) ? "Details" : "");
						}
						else if (attribute is VisualSettingsAttribute genericAttribute)
						{
							displayProperty = genericAttribute.DisplayProperty;
                            tabName = genericAttribute.TabName;
                            slider = genericAttribute.Slider;
							topSpace = genericAttribute.TopSpace;
							extendedType = genericAttribute.ExtendedType;
						}
						else if (attribute is RangeAttribute rangeAttribute)
						{
							// Only int ranges are read; a Range attribute with another operand
							// type leaves RangeMin and RangeMax at 0.
							if (rangeAttribute.OperandType == typeof(int))
							{
								rangeMin = (int) rangeAttribute.Minimum;
								rangeMax = (int) rangeAttribute.Maximum;
							}
						}
					}
				}

				// An IConfigurable source can still hide an attribute-visible property by name,
				// but it cannot reveal one hidden by attributes.
				if (displayProperty && interfaceConfiguratbleType.IsAssignableFrom(indicatorType))
				{
					displayProperty = (source as EVDELIX.Common.IConfigurable).IsPropertyVisible(propInfo.Name);
				}

            	// Tab control contains only used tab names
            	if (!tabs.Contains(tabName))
            	{
            		tabs.Add(tabName);
            	}
            
            	var propertyAdded = true;
            	
				// do not show excluded properties
				if (displayProperty && groupName != "" && !groupName.Contains("Details") && !groupName.Contains("Misc") && !groupName.Contains("Common") && propertyAdded)
				{
					var visualProperty = new VisualSettingsProperty(this.Indicator)
                    {
                        DisplayName = displayName, 
                        GroupName = groupName, 
                        TabName = tabName, 
                        Property = propInfo, 
                        ParentProperty = parent, 
                        ParentPropertyReference = source, 
                        Slider = slider, 
                        RangeMin = rangeMin,
                        RangeMax = rangeMax,
                        TopSpace = topSpace,
                        ExtendedType = extendedType,
                    };
					
					properties.Add(visualProperty);

					// Reference-type properties (apart from the listed type names) are treated as
					// classes: their current value is read and its own properties become this
					// entry's children, one level deeper.
					if (propInfo.PropertyType.IsClass && 
					    !propInfo.PropertyType.ToString().Contains("stdString") &&
					    !propInfo.PropertyType.ToString().Contains("DateTime") &&
						!propInfo.PropertyType.ToString().Contains("TimeSpan"))
					{
						visualProperty.Properties = new List<VisualSettingsProperty>();
						
						internalGetVisualProperties(PropertyUtil.GetPropertyValue(source, propInfo.Name), visualProperty.Properties, visualProperty, iteration + 1);
					}
				}
			}
		}

		private Grid GetPropertyTabGrid(VisualSettingsProperty property)
		{
			if (property == null)
			{
				return null;
			}

			var prop = property;
			string tabName;
			
			// Only the root property's TabName counts, so nested properties always share their
			// top-level ancestor's tab.
			while (prop.ParentProperty != null)
			{
				prop = (VisualSettingsProperty) prop.ParentProperty;
			}

			tabName = "Tab_" + this.GetControlName(prop.TabName);
			
			if (this.tabGrids.ContainsKey(tabName))
			{
				return this.tabGrids[tabName];
			}
			
			// An unknown tab name falls back to the General tab grid.
			return this.tabGrids["Tab_General"];
		}

		private string GetControlName(string name)
		{
			// Spaces become underscores so the text is a valid element name; for example "Chart
			// Colors" gives "Tab_Chart_Colors".
			return name.Replace(" ", "_");
		}

		private void CreateWindowTabs()
		{
			if (this.tcMain == null)
			{
				return;
			}

			this.tabGrids.Clear();
			this.propertyGridTop.Clear();
			
			foreach (var tab in this.tabs)
			{
				// Each tab gets a Grid inside an always-scrollable ScrollViewer inside a TabItem,
				// and the grid is registered by name and starting offset for the layout methods.
				var grid = new Grid();
				var tabItem = new TabItem();
				var scrollViewer = new ScrollViewer();
				var tabName = "Tab_" + GetControlName(tab);

				tabItem.Header = tab;
				tabItem.Name = tabName;
				grid.Name = tabName;
				scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
				scrollViewer.Content = grid;
				tabItem.Content = scrollViewer;
				this.tabGrids.Add(grid.Name, grid);
				this.propertyGridTop.Add(grid, -5);
				this.tcMain.Items.Add(tabItem);
			}
		}

		public VisualSettingsWindow(NinjaTrader.NinjaScript.Indicators.Indicator indicator, string productName = "")
		{
			if (indicator == null)
			{
				throw new ArgumentNullException("indicator");
			}

			// Indicator must be set before InitControls, which reads its chart background.
			Indicator = indicator;
			Caption = ((productName.Length > 0) ? productName + " " : "") + "Settings";
			Name = "MarketProfitPackVisualSettingsWindow";
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			// Minimum and maximum width are set to the same value, so the window can only be
			// resized vertically.
			Width = 720;
			MaxWidth = Width;
			MinWidth = Width; 
			
			// The XAML content must be loaded before InitControls, which searches it for named
			// elements.
			Content = WindowUtil.LoadContent("VisualSettingsWindow.xaml");

			textBrush = Application.Current.TryFindResource("TabText.Static.Foreground") as SolidColorBrush;
			classPropertyBrush = Application.Current.TryFindResource("Output.TextBlue") as SolidColorBrush;
			
			InitControls(Content as DependencyObject);

			Topmost = true;
			displayed = false;
			SizeChanged += this.WindowSizeChanged;
			// Height is adjusted on Loaded, when the window has a handle for finding its screen.
			Loaded += this.WindowLoaded;   
		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			AdjustFormHeight();
		}

		private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.HeightChanged)
			{
				if (this.tcMain != null)
				{
					// Keeps a 50-unit strip below the tab control for the window's buttons.
					this.tcMain.Margin = new Thickness(4, 4, 4, 50);
				}
			}
		}

		public void CallPropertyChanged(string propertyName = "", bool doRerender = true, bool invalidateDx = false)
		{
			// The handler is copied to a local first so a concurrent unsubscribe cannot make it
			// null between the check and the call.
			var handler = this.visualSettingsPropertyValueChanged;

			if (handler != null)
			{
				handler(propertyName, invalidateDx);
			}
			if (doRerender)
			{
				// Re-renders with initialize false, so the tab grids are kept and only refilled.
				RenderProperties(false);
			}
		}

		public void Open()
		{
			if (displayed)
			{
				return;
			}

			Topmost = true;
			Show();
		}

		private void AdjustFormHeight()
		{
			var maxTop = 0;
			
			foreach (var item in this.propertyGridTop)
			{
				maxTop = Math.Max(maxTop, item.Value);
			}

			// Adds 140 to the tallest grid offset for the tab headers, buttons and window frame.
			maxTop += 140;
			
			var screen = Screen.FromHandle(new WindowInteropHelper(this).Handle);
			
			this.MinHeight = 200;
			// The height is at least 200 and at most 80% of the screen's working area. Example: a
			// largest offset of 620 gives 760; on a working area 1040 high the cap is 832, so the
			// height is 760 and Top is (1040 - 760) / 2 = 140.
			this.Height = Math.Min((int) Math.Round(screen.WorkingArea.Height * 0.8, 0), Math.Max(maxTop, this.MinHeight));
			this.Top = ((screen.WorkingArea.Height - this.Height) / 2);
			this.InvalidateVisual();
		}
		
		/// <summary>
		/// Walks up the logical Parent chain from a control to the window that hosts it, returning
		/// null if no ancestor is a VisualSettingsWindow.
		/// </summary>
		internal static VisualSettingsWindow GetVisualSettingsWindowFromControl(object control)
		{
			var frameWork = control as FrameworkElement;
				
			while (frameWork != null)
			{
				if (frameWork is VisualSettingsWindow)
				{
					break;
				}

				if (frameWork != null)
				{
					frameWork = frameWork.Parent as FrameworkElement;
				}
			}
			
			return (frameWork as VisualSettingsWindow);
		}
	}
}
