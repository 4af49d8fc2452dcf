using System.Xml.Linq;
using EVDELIX.Gui;
using Xunit;

namespace EVDELIX.Tests;

// What lies behind the chart's windows and runs here: the colour model of the picker and the views the windows load by name.
public class GuiTests
{
    // The picker's scale: hue, saturation and brightness 0..255 (hue 85 green, 170 blue).
    [Theory]
    [InlineData(255, 0, 0, 0, 255, 255)]
    [InlineData(0, 255, 0, 85, 255, 255)]
    [InlineData(0, 0, 255, 170, 255, 255)]
    [InlineData(255, 255, 0, 42.5f, 255, 255)]
    [InlineData(255, 255, 255, 0, 0, 255)]
    [InlineData(128, 128, 128, 0, 0, 128)]
    [InlineData(0, 0, 0, 0, 0, 0)]
    public void HsbColorConvertsToAndFromRgb(byte r, byte g, byte b, float h, float s, float v)
    {
        var hsb = HSBColor.FromRgb(r, g, b);
        Assert.Equal((h, s, v), (hsb.H, hsb.S, hsb.B));
        Assert.Equal((r, g, b), new HSBColor(h, s, v).ToRgb());
    }

    [Fact]
    public void HueRunsRoundTheCircleFromRedBackToRed()
    {
        Assert.Equal(((byte)255, (byte)0, (byte)0), new HSBColor(255, 255, 255).ToRgb());
        Assert.Equal(((byte)0, (byte)255, (byte)255), new HSBColor(127.5f, 255, 255).ToRgb());
    }

    // WindowUtil.LoadContent finds the markup embedded under the name the window passes (or that name plus ".xaml").
    [Theory]
    [InlineData("VisualSettingsWindow.xaml", "gridMain tcMain dummyGrid bgChecker bgWhite bgBlack bgChart btnOk btnSend2Back btnBring2Front")]
    [InlineData("ColorPickerWindow", "ButtonOk GridMain GridPicker GridSpectrum AlphaBorder ColorPreview SliderAlpha TextBoxAlpha TextBoxAlphaHex TextBoxRed TextBoxRedHex TextBoxGreen TextBoxGreenHex TextBoxBlue TextBoxBlueHex TextBoxColor PanelPreview BackgroundChecker BackgroundWhite BackgroundBlack BackgroundChart SpectrumPicker CanvasSpectrum ColorPicker")]
    public void ViewsHoldTheElementsTheirWindowsLookUp(string name, string elements)
    {
        var assembly = typeof(HSBColor).Assembly;
        using var view = assembly.GetManifestResourceStream(name) ?? assembly.GetManifestResourceStream(name + ".xaml");
        var names = XDocument.Load(view).Descendants().Select(e => (string)e.Attribute("Name")).ToHashSet();
        Assert.Subset(names, elements.Split(' ').ToHashSet());
    }
}
