/*
 * A modal WPF dialog for choosing an ARGB color, built on markup from WindowUtil.LoadContent whose
 * named controls are looked up and wired in InitControls. The color is held both as hue,
 * saturation and brightness fields and as the SelectedColor property. Dragging on the spectrum
 * sets hue, dragging on the picker square sets saturation and brightness, and the slider sets
 * alpha; each path rebuilds SelectedColor through UpdateSelectedColor. Setting SelectedColor
 * refreshes the alpha gradient, preview, picker panel and text boxes. Typed hex goes back in
 * through CheckColor and InitialColor, and OK or Escape sets DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using NinjaTrader.Gui.Tools;
using EVDELIX.Drawing;

namespace EVDELIX.Gui
{
	class ColorPickerWindow : NTWindow
	{
		#region Fields
		private Button btnOk;
		private Grid gridMain;
		private Grid gridPicker;
		private Grid gridSpectrum;
		private Border alphaBorder;
		private Grid colorPreview;
		private Slider alphaSlider;
		private TextBox tbAlpha;
		private TextBox tbAlphaHex;
		private TextBox tbRed;
		private TextBox tbRedHex;
		private TextBox tbGreen;
		private TextBox tbGreenHex;
		private TextBox tbBlue;
		private TextBox tbBlueHex;
		private TextBox tbColor;
		private Border panelPreview;
		private Border bgChecker;
		private Border bgWhite;
		private Border bgBlack;
		private Border bgChart;
		private Ellipse spectrumPicker;
		private Canvas canvasSpectrum;
		private Ellipse colorPicker;

		private ColorPickerPanel colorPickerPanel;
		private ColorSpectrumPanel colorSpectrumPanel;
		private SolidColorBrush textBrush;

		/// <summary>
		/// Backing field of SelectedColor; the property setter refreshes the UI only when the new
		/// value differs from this one.
		/// </summary>
		private Color selectedColor;
		/// <summary>
		/// Transparent means the picker panel is fed selectedColor. Otherwise it holds the
		/// full-saturation, full-brightness color of the current hue, used while saturation is 0.
		/// </summary>
		private Color saturation0Color;
		/// <summary>
		/// Hue runs 0..255 from the spectrum's Y position. Saturation is the picker X, and
		/// brightness is 255 minus the picker Y.
		/// </summary>
		private float hue, saturation, brightness;
		/// <summary>
		/// The grid where the current left-button drag began, so moves over the other grid are
		/// ignored until release.
		/// </summary>
		private object MouseDownObject;
		/// <summary>
		/// Set while CheckColor runs, so focus changes caused by its message box or Focus call do
		/// not re-enter it through ColorLostFocus.
		/// </summary>
		private bool checkingColor;
		private bool colorError;
		#endregion
		
		#region Properties
		public Color SelectedColor
		{
			get { return selectedColor; }
			private set
			{
				if(value != selectedColor)
				{
					selectedColor = value;
					UpdateAlphaBackground();
					UpdatePreview();
					UpdateColorPickerPanel();
					UpdateValues();
				}
			}
		}
		
		/// <summary>
		/// Sets the color first and then derives the HSB fields from it, so UpdateAlphaPosition
		/// rebuilds the color from the new fields when the slider change fires UpdateSelectedColor.
		/// </summary>
		public Color InitialColor
		{
			set
			{
				SelectedColor = value;
				
				HSBColor hsbColor = new HSBColor(value);
				hue = hsbColor.H;
				saturation = hsbColor.S;
				brightness = hsbColor.B;
				
				UpdateSpectrumPickerPosition();
				UpdateColorPickerPosition();
				UpdateAlphaPosition();	
			}
		}
		public Brush ChartColor
		{
			// Falls back to black when the markup has no BackgroundChart element.
			get { return bgChart == null ? Brushes.Black : bgChart.Background;}
			set {if (bgChart!=null)bgChart.Background = value;}
		}
		#endregion
		
		#region Constructors
		public ColorPickerWindow()
		{
			saturation0Color = Colors.Transparent;
			Caption = "ColorPicker";
			Name = "ColorPicker";
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			SizeToContent = SizeToContent.WidthAndHeight;
	
			Content = EVDELIX.Util.WindowUtil.LoadContent("ColorPickerWindow");
			
			textBrush = Application.Current.TryFindResource("DefaultText") as SolidColorBrush;

			// If the loaded content is not a DependencyObject, InitControls returns at once,
			// leaving every control field null and no handlers attached.
			InitControls(Content as DependencyObject);
			Topmost = true;
		}
		
		private void InitControls(DependencyObject content)
		{
			if(content == null)
				return;
			
			PreviewKeyDown += new KeyEventHandler(FormKeyDown);

			btnOk = LogicalTreeHelper.FindLogicalNode(content, "ButtonOk") as Button;
			gridMain = LogicalTreeHelper.FindLogicalNode(content, "GridMain") as Grid;
			gridPicker = LogicalTreeHelper.FindLogicalNode(content, "GridPicker") as Grid;
			gridSpectrum = LogicalTreeHelper.FindLogicalNode(content, "GridSpectrum") as Grid;

			alphaBorder = LogicalTreeHelper.FindLogicalNode(content, "AlphaBorder") as Border;
			colorPreview = LogicalTreeHelper.FindLogicalNode(content, "ColorPreview") as Grid;
			alphaSlider = LogicalTreeHelper.FindLogicalNode(content, "SliderAlpha") as Slider;
			tbAlpha = LogicalTreeHelper.FindLogicalNode(content, "TextBoxAlpha") as TextBox;
			tbAlphaHex = LogicalTreeHelper.FindLogicalNode(content, "TextBoxAlphaHex") as TextBox;
			tbRed = LogicalTreeHelper.FindLogicalNode(content, "TextBoxRed") as TextBox;
			tbRedHex = LogicalTreeHelper.FindLogicalNode(content, "TextBoxRedHex") as TextBox;
			tbGreen = LogicalTreeHelper.FindLogicalNode(content, "TextBoxGreen") as TextBox;
			tbGreenHex = LogicalTreeHelper.FindLogicalNode(content, "TextBoxGreenHex") as TextBox;
			tbBlue = LogicalTreeHelper.FindLogicalNode(content, "TextBoxBlue") as TextBox;
			tbBlueHex = LogicalTreeHelper.FindLogicalNode(content, "TextBoxBlueHex") as TextBox;
			tbColor = LogicalTreeHelper.FindLogicalNode(content, "TextBoxColor") as TextBox;
			panelPreview = LogicalTreeHelper.FindLogicalNode(content, "PanelPreview") as Border;
			bgChecker = LogicalTreeHelper.FindLogicalNode(content, "BackgroundChecker") as Border;
			bgWhite = LogicalTreeHelper.FindLogicalNode(content, "BackgroundWhite") as Border;
			bgBlack = LogicalTreeHelper.FindLogicalNode(content, "BackgroundBlack") as Border;
			bgChart = LogicalTreeHelper.FindLogicalNode(content, "BackgroundChart") as Border;
			spectrumPicker = LogicalTreeHelper.FindLogicalNode(content, "SpectrumPicker") as Ellipse;
			canvasSpectrum = LogicalTreeHelper.FindLogicalNode(content, "CanvasSpectrum") as Canvas;
			colorPicker = LogicalTreeHelper.FindLogicalNode(content, "ColorPicker") as Ellipse;
			
			if(btnOk != null)
				btnOk.Click += ButtonOkClick;

			if(alphaSlider != null)
				alphaSlider.ValueChanged += AlphaSlider_ValueChanged;

			if(gridPicker != null)
			{
				gridPicker.MouseDown += Picker_MouseDown;
				gridPicker.MouseMove += Picker_MouseMove;
				gridPicker.MouseUp += Picker_MouseUp;
			}

			if(gridSpectrum != null)
			{
				gridSpectrum.MouseDown += Spectrum_MouseDown;
				gridSpectrum.MouseMove += Spectrum_MouseMove;
				gridSpectrum.MouseUp += Spectrum_MouseUp;
			}
	
			if(bgChecker != null)
				bgChecker.MouseDown += ChangePreviewBackground;
			if(bgWhite != null)
				bgWhite.MouseDown += ChangePreviewBackground;
			if(bgBlack != null)
				bgBlack.MouseDown += ChangePreviewBackground;
			if(bgChart != null)
				bgChart.MouseDown += ChangePreviewBackground;

			colorPickerPanel = new ColorPickerPanel();
			colorPickerPanel.HorizontalAlignment = HorizontalAlignment.Left;
			colorPickerPanel.VerticalAlignment = VerticalAlignment.Top;
			colorPickerPanel.Margin = new Thickness(0, 0, 0, 0);
			colorPickerPanel.InitialColor = Colors.Black;

			// Inserted at index 0 so the generated panel renders beneath the markup children of
			// the same grid, such as the marker ellipse.
			if(gridPicker != null)
				gridPicker.Children.Insert(0, colorPickerPanel);

			colorSpectrumPanel = new ColorSpectrumPanel();
			colorSpectrumPanel.HorizontalAlignment = HorizontalAlignment.Left;
			colorSpectrumPanel.VerticalAlignment = VerticalAlignment.Top;
			colorSpectrumPanel.Margin = new Thickness(0, 0, 0, 0);

			if(gridSpectrum != null)
				gridSpectrum.Children.Insert(0, colorSpectrumPanel);

			if(tbColor != null) 
			{
				tbColor.KeyDown += ColorKeyDown;
				tbColor.PreviewLostKeyboardFocus += ColorLostFocus;
			}
		}
		#endregion
		
		#region Event Handlers
		private void FormKeyDown(object sender, KeyEventArgs e)
		{
			if(e.Key == Key.Escape)
			{
				e.Handled = true;
				// Escape closes the dialog with DialogResult false, which the caller reads as a
				// cancel.
				DialogResult = false;
				Close();
			}
		}
		
		private void ButtonOkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}
		
		/// <summary>
		/// Always opens modally, so this call returns only after OK, Escape or closing sets the
		/// dialog result.
		/// </summary>
		public void Show()
		{
			Topmost = true;
			ShowDialog();
		}
		
		/// <summary>
		/// Parses tbColor as hex AARRGGBB or RRGGBB, with any '#' removed. For example, "#80FF0000"
		/// becomes A=128, R=255, G=0, B=0, and "00FF00" becomes opaque green. Other lengths, or
		/// non-hex digits that make Int32.Parse throw, show an error, restore the text from the
		/// current color and reselect the box.
		/// </summary>
		private void CheckColor()
		{
			TextBox tb = (TextBox)tbColor;
			string value = tb.Text.Replace("#", "");
			string message = "Error in color!";
			Color color;

			int alpha = 0;
			int red = 0;
			int green = 0;
			int blue = 0;

			checkingColor = true;
			colorError = false;

			try
			{
				if(value.Length != 6 && value.Length != 8)
				{
					colorError = true;
					NinjaTrader.Gui.NTMessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
					UpdateValues();
					tb.SelectAll();
					tb.Focus();
					return;
				}

				// Six-digit input has no alpha pair, so it is taken as fully opaque and the RGB
				// pairs start at offset 0.
				alpha = 255;
				int aOffset = 0;
				if(value.Length == 8)
				{
					alpha = Int32.Parse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
					aOffset = 2;
				}

				red = Int32.Parse(value.Substring(0 + aOffset, 2), System.Globalization.NumberStyles.HexNumber);
				green = Int32.Parse(value.Substring(2 + aOffset, 2), System.Globalization.NumberStyles.HexNumber);
				blue = Int32.Parse(value.Substring(4 + aOffset, 2), System.Globalization.NumberStyles.HexNumber);
				
				color = Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue);
			
				InitialColor = color;
				UpdateSpectrumPickerPosition();
				UpdateColorPickerPosition();
				UpdateAlphaPosition();
			}
			catch (Exception) 
			{
				colorError = true;
				NinjaTrader.Gui.NTMessageBox.Show(this, message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				UpdateValues();
				tb.SelectAll();
				tb.Focus();
			}
			finally
			{
				checkingColor = false;
			}
		}

		private void ColorKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				CheckColor();
		}

		private void ColorLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if(checkingColor)
				return;
			CheckColor();
			// Marking PreviewLostKeyboardFocus handled cancels the focus change, which keeps the
			// caret in the box while the text is invalid.
			e.Handled = colorError;
		}

		private void ChangePreviewBackground(object sender, MouseButtonEventArgs e)
		{
			if(panelPreview == null)
				return;
			if (sender != null) 
			{
				// Copies the clicked swatch's brush into the preview panel's background, so the
				// color can be judged against checker, white, black or chart backgrounds.
				panelPreview.Background = (sender as Border).Background;
				panelPreview.InvalidateVisual();
			}
		}
		
		private void Spectrum_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if(e.LeftButton == MouseButtonState.Pressed)
			{
				UpdateSpectrumColor();
				MouseDownObject = sender;
			}
		}
		
		private void Spectrum_MouseUp(object sender, MouseButtonEventArgs e)
		{
			MouseDownObject = null;
		}
		
		private void Spectrum_MouseMove(object sender, MouseEventArgs e)
		{
			// Ignores moves unless the drag began on this same grid. If the button was released
			// outside the window, the first move clears the drag state.
			if(MouseDownObject != sender)
				return;

			if(e.LeftButton == MouseButtonState.Pressed)
				UpdateSpectrumColor();
			else
				MouseDownObject = null;
		}
		
		private void Picker_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if(e.LeftButton == MouseButtonState.Pressed)
			{
				UpdatePickerColor();
				MouseDownObject = sender;
			}
		}
		
		private void Picker_MouseUp(object sender, MouseButtonEventArgs e)
		{
			MouseDownObject = null;
		}
		
		private void Picker_MouseMove(object sender, MouseEventArgs e)
		{
			if(MouseDownObject != sender)
				return;

			if(e.LeftButton == MouseButtonState.Pressed)
				UpdatePickerColor();
			else
				MouseDownObject = null;
		}
		
		/// <summary>
		/// The slider only sets alpha; RGB is rebuilt from the stored hue, saturation and
		/// brightness.
		/// </summary>
		private void AlphaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if(alphaSlider == null)
				return;
			
			UpdateSelectedColor();
			UpdatePreview();
			UpdateValues();
		}
		
		private void UpdateAlphaBackground()
		{
			Color lastColor, currentColor;
			LinearGradientBrush brush;

			if(alphaBorder == null)
				return;

			// The gradient runs left to right from fully transparent to fully opaque in the
			// current RGB.
			lastColor = Color.FromArgb(0, SelectedColor.R, SelectedColor.G, SelectedColor.B);
			currentColor = Color.FromArgb(255, SelectedColor.R, SelectedColor.G, SelectedColor.B);
			brush = new LinearGradientBrush(lastColor, currentColor, new Point(0, 0), new Point(1, 0));

			alphaBorder.Background = brush;
		}
		private void UpdatePreview()
		{
			if(colorPreview == null)
				return;
			colorPreview.Background = new SolidColorBrush(SelectedColor);
		}
		
		private void UpdateColorPickerPanel()
		{
			if(colorPickerPanel == null)
				return;
			// While saturation is 0 the selected color is a gray with no hue, so the panel is
			// given the pure hue color instead.
			colorPickerPanel.InitialColor = (saturation0Color == Colors.Transparent) ? selectedColor : saturation0Color;
			colorPickerPanel.InvalidateVisual();
		}
		
		/// <summary>
		/// Writes each channel as decimal and two-digit uppercase hex, then joins the hex parts
		/// into tbColor as AARRGGBB.
		/// </summary>
		private void UpdateValues()
		{
			tbAlphaHex.Text = SelectedColor.A.ToString("X2");
			tbAlpha.Text = SelectedColor.A.ToString();
			
			tbRedHex.Text = SelectedColor.R.ToString("X2");
			tbRed.Text = SelectedColor.R.ToString();
			
			tbGreenHex.Text = SelectedColor.G.ToString("X2");
			tbGreen.Text = SelectedColor.G.ToString();
			
			tbBlueHex.Text = SelectedColor.B.ToString("X2");
			tbBlue.Text = SelectedColor.B.ToString();
			
			tbColor.Text = string.Format("{0}{1}{2}{3}", new object[] { tbAlphaHex.Text, tbRedHex.Text, tbGreenHex.Text, tbBlueHex.Text });
		}
		
		private void UpdateSpectrumColor()
		{
			if(canvasSpectrum == null || colorSpectrumPanel == null || spectrumPicker == null)
				return;
			
			// Only Y matters here. The clamp maps y=40 to hue 215, y=-10 to 255 and y=300 to 0.
			var pos = Mouse.GetPosition(canvasSpectrum);
			var xPos = (int)pos.X;
			var yPos = (int)pos.Y;
			
			hue = 255f - (Math.Min(255, (Math.Max(0, yPos))));
			
			UpdateSelectedColor();
			UpdateSpectrumPickerPosition();

			// Reset before the check, so leaving saturation 0 restores the normal panel feed.
			saturation0Color = Colors.Transparent;
			
			if(saturation == 0f)
			{
				var color = new HSBColor(hue, 255, 255);
				saturation0Color = color.Color;
				// Called directly because at saturation 0 the gray SelectedColor may not change
				// with hue, so its setter would not refresh the panel.
				UpdateColorPickerPanel();
			}
		}
		
		private void UpdatePickerColor()
		{
			if(gridPicker == null || colorPickerPanel == null || colorPicker == null)
				return;
				
			var pos = Mouse.GetPosition(gridPicker);
			
			var xPos = (int)pos.X;
			var yPos = (int)pos.Y;
			
			// Clicks outside the panel bounds are dropped instead of clamped, leaving the previous
			// saturation and brightness.
			if(xPos < 0
				|| yPos < 0
				|| xPos > colorPickerPanel.Width - 1
			  	|| yPos > colorPickerPanel.Height - 1)
				return;
	
			// For example, x=100, y=30 gives saturation 100 and brightness 225.
			saturation = xPos;
			brightness = 255 - yPos;
			
			UpdateSelectedColor();
			UpdateColorPickerPosition();
		}
		
		private void UpdateSelectedColor()
		{			
			var color = new HSBColor(hue, saturation, brightness);
			
			// The slider's double value is truncated to a byte, so 127.9 becomes 127.
			var alpha = (byte)alphaSlider.Value;
			var red = color.Color.R;
			var green = color.Color.G;
			var blue = color.Color.B;
			
			SelectedColor = Color.FromArgb(alpha, red, green, blue);
		}
		
		private void UpdateSpectrumPickerPosition()
		{
			if(spectrumPicker == null)
				return;
	 
			// Centers the marker vertically on the hue row: the top edge is 255 minus hue, less
			// half the marker height.
			spectrumPicker.SetValue(Canvas.TopProperty, (double)(255f - hue - spectrumPicker.Height/2));
		}
		
		private void UpdateColorPickerPosition()
		{
			if(colorPicker != null)
			{
	  			// Centers the marker on the picked point, mapping saturation to X and brightness
	  			// back to Y as 255 minus brightness.
	  			colorPicker.SetValue(Canvas.LeftProperty, (double)(saturation - colorPicker.Width/2));
				colorPicker.SetValue(Canvas.TopProperty, (double)(255f -brightness - colorPicker.Height/2));
			}
		}
		
		private void UpdateAlphaPosition()
		{
			// Setting the slider raises ValueChanged when the value differs, so this also rebuilds
			// SelectedColor from the HSB fields.
			if(alphaSlider != null)
				alphaSlider.Value = selectedColor.A;
		}
		#endregion
	}
}
