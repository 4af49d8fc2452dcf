/*
 * Plugs a trend-detection engine into the chart host by supplying factories for the parameter,
 * engine, renderer-parameter and renderer objects, and exposes their settings as editable
 * properties. Each later factory reads an object built by an earlier one, so parameters must exist
 * before the engine, and both before the renderer. The properties hold no values of their own;
 * each forwards to Parameters or RendererParameters. Brushes get string twins for XML persistence,
 * dependent options are hidden by the visibility hook, and two read-only plot lists are taken
 * straight from the engine's data series.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media;
using System.Xml.Serialization;
using NinjaTrader.Gui;
using EVDELIX.Util;
using EVDELIX.Util.Extensions;
using Serializer = EVDELIX.Util.Serializer;

namespace NinjaTrader.NinjaScript.Indicators.Altezo
{
public class EVDELIX_TrendWizard : EVDELIX.Core.Indicator.MarketProfitPackIndicatorBase
{        
    #region PRIVATE
    #region PRIVATE PROPERTIES   
    /// <summary>
    /// Hides the base member to give a typed view; the cast holds because onCreateParameters
    /// returns this exact type, and the other three getters rely on their factories the same way.
    /// </summary>
    new internal EVDELIX.Indicator.TrendWizard.Core.TrendWizardParameters Parameters => (EVDELIX.Indicator.TrendWizard.Core.TrendWizardParameters)base.Parameters;
    new internal EVDELIX.Indicator.TrendWizard.Core.TrendWizardEngine Engine => (EVDELIX.Indicator.TrendWizard.Core.TrendWizardEngine)base.Engine;  
    new internal EVDELIX.Indicator.TrendWizard.Render.TrendWizardRendererParameters RendererParameters => (EVDELIX.Indicator.TrendWizard.Render.TrendWizardRendererParameters)base.RendererParameters;  
    new internal EVDELIX.Indicator.TrendWizard.Render.TrendWizardRenderer Renderer => (EVDELIX.Indicator.TrendWizard.Render.TrendWizardRenderer)base.Renderer;
    #endregion PRIVATE PROPERTIES


    #region PRIVATE METHODS   
    /// <summary>
    /// Must return the concrete type that the Parameters getter casts to, or every forwarding
    /// property below fails at the cast.
    /// </summary>
    override internal EVDELIX.Core.IEngineParameters onCreateParameters()
    {
        return new EVDELIX.Indicator.TrendWizard.Core.TrendWizardParameters();
    }
    override internal EVDELIX.Core.IEngine onCreateEngine()
    {
        // Reads Parameters, so the base must have created and stored the parameters object before
        // asking for the engine.
        return new EVDELIX.Indicator.TrendWizard.Core.TrendWizardEngine(Source, Parameters, null);
    }

    override internal EVDELIX.Core.Render.IRendererParameters onCreateRendererParameters()
    {
        // Built from the engine parameters, so the renderer settings are derived from the same
        // object the engine uses.
        return new EVDELIX.Indicator.TrendWizard.Render.TrendWizardRendererParameters(Parameters);
    }
    override internal EVDELIX.Core.Render.IRenderer onCreateRenderer()
    {
        // Needs both the engine and the renderer parameters already in place; this is the last
        // object in the creation chain.
        return new EVDELIX.Indicator.TrendWizard.Render.TrendWizardRenderer(Engine, RendererParameters);
    }  

    /// <summary>
    /// Decides which options the property grid shows; anything not matched here falls through to
    /// the base rules at the end.
    /// </summary>
    override protected bool onIsPropertyVisible(string property)
    {
        switch (property)
        {                   
            case "ColorOutline":
                return ShowMarkOutline;
            // Filled-level height only matters when highlighting is on and drawn as a filled
            // level; for example, highlight on with type Line hides it.
            case "HighlightHeight":
                if (ShowPriceHighlight)
                    return HighlightType == EVDELIX.Indicator.TrendWizard.Classes.HighlightType.FilledLevel;
                else
                    return false;
            // These three apply to every highlight type, so only the highlight switch controls
            // them.
            case nameof(HighlightType):
            case nameof(HighlightOpacity):
            case nameof(HighlightWidth):
                return ShowPriceHighlight;
            // Line options show only for the Line type, the mirror of the filled-level case above.
            case nameof(HighlightLineWidth):            
            case "HighlightLineColor":
                if (ShowPriceHighlight)
                    return HighlightType == EVDELIX.Indicator.TrendWizard.Classes.HighlightType.Line;
                else
                    return false;
            // The sound file picker is hidden until alerts are switched on.
            case nameof(AlertsSoundFile):
                return AlertsEnabled;                            
        }


        return base.onIsPropertyVisible(property);
    }

    #endregion PRIVATE METHODS
    #endregion PRIVATE

    #region PUBLIC
     
    #region PUBLIC PROPERTIES

    /// <summary>
    /// Ties the indicator to its license product; the display name is derived from it through the
    /// GetLabel extension.
    /// </summary>
    public static EVDELIX.Common.Product LicenseProductCode => EVDELIX.Common.Product.TrendWizard;
    public static string LicenseProductName => LicenseProductCode.GetLabel();


    #region Inputs   

    /// <summary>
    /// Session settings are stored in the engine parameters, so changing them affects calculation
    /// rather than drawing.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(false),
    Display(GroupName = "(1) Settings", Name = "Session", Order = 1)]
    public EVDELIX.Core.Session.SessionSettings SessionSettings { get => Parameters.Session; set => Parameters.Session = value; }

    /// <summary>
    /// The display name gives this as a percentage; no range is enforced in this property, so any
    /// checks happen in the parameters object.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(false),
    Display(GroupName = "(1) Settings", Name = "Strength (%)", Order = 2)]
    public int Strength { get => Parameters.Strength; set => Parameters.Strength = value; }

    [EVDELIX.Common.ComponentModel.VisualSettings(false),
    Display(GroupName = "(1) Settings", Name = "Trade placement mode", Order = 3)]
    public EVDELIX.Common.TradePlacementMode TradePlacementMode { get => Parameters.TradePlacementMode; set => Parameters.TradePlacementMode = value; }

    /// <summary>
    /// Refreshing all properties makes the grid re-query visibility and values after this changes.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(false),
    Display(GroupName = "(1) Settings", Name = "Process historical data", Order = 900),
    RefreshProperties(RefreshProperties.All)]
    public bool ProcessHistoricalData { get => Parameters.ProcessHistoricalData; set => Parameters.ProcessHistoricalData = value; }
    
    [EVDELIX.Common.ComponentModel.VisualSettings(false),
    Display(GroupName = "(1) Settings", Name = "Historical data source", Order = 901)]        
    public EVDELIX.Core.HistoricalDataSource HistoricalDataSource { get => Parameters.HistoricalDataSource; set => Parameters.HistoricalDataSource = value; }

    /// <summary>
    /// The brush itself is excluded from XML; the string twin below carries it through saved
    /// settings.
    /// </summary>
    [XmlIgnore]
    [Display(GroupName = "(2) Display", Name = "Buy color", Order = 1),
    EVDELIX.Common.ComponentModel.VisualSettings()]
    public Brush ColorBuy { get => RendererParameters.ColorBuy; set => RendererParameters.ColorBuy = value; }
    /// <summary>
    /// Hidden from the grid to avoid a duplicate entry; the setter goes through ColorBuy so a
    /// loaded value reaches the renderer parameters.
    /// </summary>
    [Browsable(false), XmlElement("ColorBuy")]
    public string XmlColorBuy { get => Serializer.BrushSerializer.ToString(ColorBuy); set => ColorBuy = Serializer.BrushSerializer.FromString(value); }

    [XmlIgnore]
    [Display(GroupName = "(2) Display", Name = "Sell color", Order = 2),
    EVDELIX.Common.ComponentModel.VisualSettings()]
    public Brush ColorSell { get => RendererParameters.ColorSell; set => RendererParameters.ColorSell = value; }
    /// <summary>
    /// Same string round trip as the buy color, stored under the ColorSell element.
    /// </summary>
    [Browsable(false), XmlElement("ColorSell")]
    public string XmlColorSell { get => Serializer.BrushSerializer.ToString(ColorSell); set => ColorSell = Serializer.BrushSerializer.FromString(value); }

    [EVDELIX.Common.ComponentModel.VisualSettings(),
    Display(GroupName = "(2) Display", Name = "Mark size", Order = 3)]
    public int MarkSize { get => RendererParameters.MarkSize; set => RendererParameters.MarkSize = value; }

    /// <summary>
    /// Refresh is needed so the outline color option appears or disappears as soon as this is
    /// toggled.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(),
    RefreshProperties(RefreshProperties.All),
    Display(GroupName = "(2) Display", Name = "Show mark outline", Order = 4)]
    public bool ShowMarkOutline { get => RendererParameters.ShowMarkOutline; set => RendererParameters.ShowMarkOutline = value; }

    [Display(GroupName = "(2) Display", Name = "Mark outline color", Order = 5),
    XmlIgnore]
    [EVDELIX.Common.ComponentModel.VisualSettings()]
    public Brush ColorMarkOutline { get => RendererParameters.ColorOutline; set => RendererParameters.ColorOutline = value; }
    /// <summary>
    /// Persists the outline brush as text under its own element name; loading routes through the
    /// brush property into the renderer parameters.
    /// </summary>
    [XmlElement("ColorMarkOutline"), Browsable(false)]
    public string XmlColorMarkOutline { get => Serializer.BrushSerializer.ToString(ColorMarkOutline); set => ColorMarkOutline = Serializer.BrushSerializer.FromString(value); }

    /// <summary>
    /// Drives the visibility of all highlight options, so the grid must refresh when it changes.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(),
    RefreshProperties(RefreshProperties.All),
    Display(GroupName = "(2) Display", Name = "Show price highlight", Order = 6)]
    public bool ShowPriceHighlight { get => RendererParameters.ShowPriceHighlight; set => RendererParameters.ShowPriceHighlight = value; }
    /// <summary>
    /// Switching type changes which of the filled-level and line options are shown, hence the
    /// refresh.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(),
    RefreshProperties(RefreshProperties.All),
    Display(GroupName = "(2) Display", Name = "Highlight type", Order = 7)]
    public EVDELIX.Indicator.TrendWizard.Classes.HighlightType HighlightType { get => RendererParameters.HighlightType; set => RendererParameters.HighlightType = value; }

    [EVDELIX.Common.ComponentModel.VisualSettings(),
    Display(GroupName = "(2) Display", Name = "Highlight opacity [%]", Order = 8)]
    public int HighlightOpacity { get => RendererParameters.HighlightOpacity; set => RendererParameters.HighlightOpacity = value; }

    /// <summary>
    /// Measured in bars, per the display name.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(),
    Display(GroupName = "(2) Display", Name = "Highlight width [# bars]", Order = 9)]
    public int HighlightWidth { get => RendererParameters.HighlightWidth; set => RendererParameters.HighlightWidth = value; }

    /// <summary>
    /// Measured in ticks, and used only by the filled-level highlight.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(),
    Display(GroupName = "(2) Display", Name = "Filled level height [ticks]", Order = 10)]
    public int HighlightHeight { get => RendererParameters.HighlightHeight; set => RendererParameters.HighlightHeight = value; }

    /// <summary>
    /// Unlike the line width, this option has no visibility case above, so the base rules decide
    /// whether it shows.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(),
    Display(GroupName = "(2) Display", Name = "Highlight line style", Order = 11)]
    public EVDELIX.Drawing.LineDashStyle HighlightLineDashStyle { get => RendererParameters.HighlightLineDashStyle; set => RendererParameters.HighlightLineDashStyle = value; }

    [EVDELIX.Common.ComponentModel.VisualSettings(),
    Display(GroupName = "(2) Display", Name = "Highlight line width", Order = 12)]
    public int HighlightLineWidth { get => RendererParameters.HighlightLineWidth; set => RendererParameters.HighlightLineWidth = value; }            
    
    /// <summary>
    /// A drawing option only, stored in the renderer parameters like the rest of this group.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(),
    Display(GroupName = "(2) Display", Name = "Show sessions starts", Order = 999)]
    public bool ShowSessionsStarts { get => RendererParameters.ShowSessionsStarts; set => RendererParameters.ShowSessionsStarts = value; }

    
    /// <summary>
    /// Stored in the engine parameters, not the renderer ones; the refresh shows or hides the sound
    /// file picker.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(),
    Display(GroupName = "(3) Alerts", Name = "Enabled", Order = 1),
    RefreshProperties(RefreshProperties.All)]
    public bool AlertsEnabled { get => Parameters.AlertsEnabled; set => Parameters.AlertsEnabled = value; }

    /// <summary>
    /// Uses the host's file path picker, limited to wav, mp3 and ogg files.
    /// </summary>
    [EVDELIX.Common.ComponentModel.VisualSettings(EVDELIX.Gui.VisualSettings.VisualSettingsExtendedType.Filename),
    PropertyEditor("NinjaTrader.Gui.Tools.FilePathPicker", Filter = "Sound files (*.wav; *.mp3; *.ogg)|*.wav;*.mp3;*.ogg"),
    Display(GroupName = "(3) Alerts", Name = "Sound file", Order = 2),
    RefreshProperties(RefreshProperties.All)]
    public string AlertsSoundFile { get => Parameters.AlertsSoundFile; set => Parameters.AlertsSoundFile = value; }

    #endregion Inputs   

    #region Plots    
    /// <summary>
    /// Computed output rather than a setting, so it is kept out of the grid and saved XML; it is
    /// read from the engine on every access.
    /// </summary>
    [Browsable(false), XmlIgnore()]
    public List<double?> Delta
    {
        get { return Engine.DataSeries[EVDELIX.Common.DataSeriesType.Delta].Values; }
    }

    [Browsable(false), XmlIgnore()]
    public List<double?> MomentumSignal
    {
        // Looked up by series type on each call, so it reflects whatever the engine currently
        // holds for the momentum signal series.
        get { return Engine.DataSeries[EVDELIX.Common.DataSeriesType.MomentumSignal].Values; }
    }
    #endregion Plots 

    #endregion PUBLIC PROPERTIES

    #region PUBLIC METHOD


    #endregion PUBLIC METHOD
    #endregion PUBLIC

}
}
