/*
 * Tests custom levels from three sides. Host runs of the indicator and the column end at the
 * licence refusal. The embedded XAML views must hold the elements their windows look up. The rest
 * covers the rules of levels, alerts, linked levels, the manager and the download service. One
 * Large Bar engine, started on first use and shared by the alert tests, supplies their previous
 * price and current time.
 */
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using EVDELIX.Common;
using EVDELIX.Common.Condition;
using EVDELIX.Common.CustomLevel;
using EVDELIX.Core;
using EVDELIX.Util;
using EVDELIX.Indicator.CustomLevels.Core;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.MarketAnalyzerColumns.Altezo;
using NinjaTrader.NinjaScript.Indicators.Altezo;
using Xunit;

namespace EVDELIX.Tests;

// Custom levels: the indicator and its column from the start (refused here: no licence), the views their windows load
// by name, and the rules behind the levels. A level's constructor gives it a default line whose colour is a WPF brush,
// which cannot load here, so the rule tests take levels without running it and never touch their line.
public class CustomLevelTests
{
    /// <summary>
    /// Lazy runs the Large Bar host once, on the first Value, and leaves its engine unterminated
    /// for every later test in this class.
    /// </summary>
    static readonly Lazy<IEngine> engine = new(() => ((EVDELIX_LargeBar)TestHost.Run("indicator", "LargeBar", new HostRun.Options { Terminate = false }).Script).Engine);

    static ChartLevel Level(double price)
    {
        // The Instrument is constructed only for its side effects, with the name and 0.25 tick the
        // level uses; the object itself is discarded.
        new Instrument("ES 12-26", new MasterInstrument(0.25));
        // The level is allocated without its constructor. Only instrument, price and an EndTime of
        // DateTime.MaxValue are set, so its end never limits it.
        var level = (ChartLevel)RuntimeHelpers.GetUninitializedObject(typeof(ChartLevel));
        level.Instrument = "ES 12-26";
        level.Price = price;
        level.EndTime = DateTime.MaxValue;
        return level;
    }

    [Fact]
    public void Indicator_FromTheStart_IsRefusedItsLicence()
    {
        var text = TestHost.Run("indicator", "CustomLevels").Text;
        // No "Error in" line: the refusal is reported through the engine's state and its
        // notification, not through an exception.
        Assert.DoesNotContain("Error in", text);
        Assert.Contains("engine: licensed False, active False, bars processed 0", text);
        Assert.Contains("notification Error: " + Resources.Notification_LicenseVerificationFailed, text);
    }

    // The column's configure step draws its cells with WPF brushes, so its engine is started here as Configure would.
    [Fact]
    public void Column_FromTheStart_ShowsNoLevel_AndItsEngineIsRefused()
    {
        var run = TestHost.Run("column", "CustomLevels");
        // Every cell is empty with value double.MinValue. A second column is then built by hand
        // and given the run's bars, so its engine can be created and started. After the refusal
        // that engine holds no levels.
        Assert.All(run.Text.Split('\n').Where(l => l.Contains(" cell \"")), c => Assert.Contains("cell \"\" (value -1.7976931348623157E+308", c));
        var column = new TC_CustomLevels();
        column.SetState(State.SetDefaults);
        column.SetBars(run.Script.Bars);
        var engine = (CustomLevelsEngine)column.onCreateEngine();
        Assert.False(engine.Start());
        Assert.Contains(engine.Notifications, n => n.Message == Resources.Notification_LicenseVerificationFailed);
        Assert.Empty(engine.CustomLevels);
    }

    [Theory]
    [InlineData("CustomLevelWindow.xaml", "gridMain btnOk lblType btnConvertToCustomLevel tbCaption tbPrice tbPriceRangeUpper tbPriceRangeLower chbValidFrom chbValidTo tbFromDate tbFromHours tbFromMinutes tbFromSeconds tbToDate tbToHours tbToMinutes tbToSeconds lblLeftAbove cpLeftAbove lblLeft cpLeft lblLeftBelow cpLeftBelow lblCenterAbove cpCenterAbove lblCenter cpCenter lblCenterBelow cpCenterBelow lblRightAbove cpRightAbove lblRight cpRight lblRightBelow cpRightBelow pnlLineColor cbLineStyle tbLineWidth tbLevelID cbFileName chbShowInAllWorkspaces dgAlerts btnAddAlert btnRemoveAlert gridLinkedLevels lblLinkedLevels dgLinkedLevels btnAddLinkedLevel btnRemoveLinkedLevel calFromDate calToDate btnTemplates lblArrows btnTemplateSave btnTemplateLoad btnRemoveLevel")]
    [InlineData(Resource.CL_LinkedLevelWindowContentXaml, "ButtonOK TextBoxDistance TextBoxPrice TextBoxPriceRangeUpper TextBoxPriceRangeLower TextBoxCaption LabelLeftAbove CaptionPositionLeftAbove LabelLeft CaptionPositionLeft LabelLeftBelow CaptionPositionLeftBelow LabelCenterAbove CaptionPositionCenterAbove LabelCenter CaptionPositionCenter LabelCenterBelow CaptionPositionCenterBelow LabelRightAbove CaptionPositionRightAbove LabelRight CaptionPositionRight LabelRightBelow CaptionPositionRightBelow TextBoxLevelID LineColor LineStyle LineWidth Alerts LabelAddAlert LabelRemoveAlert")]
    [InlineData("CustomLevelAlertWindow.xaml", "gridMain btnOk chbActive cbAttachedTo tbPrice tbPriceRangeUpper tbPriceRangeLower tbMessage tbSoundFileName btnGetFileName chbSendEmail tbEmailAddress tbEmailSubject tbEmailBody lblRangeAbove lblRangeBelow lblRangeDistanceType cbRangeDistanceType cbResetType tbResetInterval lblResetInterval")]
    [InlineData("TemplatesWindow.xaml", "tbFilename btnAction btnCancel dgFiles miRemoveFile")]
    [InlineData("CustomLevelsServicesWindow.xaml", "gridMain gridServices btnLevelsDialogOk btnLevelsDialogStorno tbDownloadInterval lblServices")]
    public void Views_HoldTheElementsTheirWindowsLookUp(string name, string elements)
    {
        // The second view is named by a resource constant, the others by file name. An unknown
        // name gives a null stream, which XDocument.Load rejects, so a missing resource fails the
        // test.
        using var view = typeof(CustomLevelManager).Assembly.GetManifestResourceStream(name);
        // Only unprefixed Name attributes are collected: an element named with x:Name would not be
        // found. The listed names must all be among them.
        var names = XDocument.Load(view).Descendants().Select(e => (string)e.Attribute("Name")).ToHashSet();
        Assert.Subset(names, elements.Split(' ').ToHashSet());
    }

    // The level lies 2 ticks below the engine's previous price; each step checks a price 4 ticks below it (crossing
    // down through the level) or at it (away from the level).
    [Theory]
    [InlineData(AlertResetType.Immediately, "TTFT")]
    [InlineData(AlertResetType.OnInverseCondition, "TFFT")]
    [InlineData(AlertResetType.AutoDisable, "TFFF")]
    public void Alert_FiresOnceWhenPriceCrossesTheLevel_AndRearmsAsItsResetSays(AlertResetType reset, string fired)
    {
        var e = engine.Value;
        // Immediately fires on every crossing step. OnInverseCondition stays silent on the repeat
        // until the check at the previous price rearms it, then fires again. AutoDisable fires
        // once and stays off. The check at the previous price itself never fires.
        var alert = new CustomLevelAlert { Parent = Level(e.PreviousPrice - 0.5), ResetType = reset, IsEnabled = true };
        var prices = new[] { e.PreviousPrice - 1, e.PreviousPrice - 1, e.PreviousPrice, e.PreviousPrice - 1 };
        Assert.Equal(fired, string.Concat(prices.Select(p => alert.Check(e, p) ? "T" : "F")));
    }

    [Theory]
    [InlineData(null, null, true)]
    [InlineData(-1, 1, true)]
    [InlineData(1, null, false)]
    [InlineData(null, -1, false)]
    public void Alert_FiresOnlyWithinTheLevelsValidity(int? startHours, int? endHours, bool fires)
    {
        var e = engine.Value;
        var level = Level(e.PreviousPrice - 0.5);
        // Bounds are written as "yyyyMMdd HH:mm:ss" text relative to the engine's current time,
        // and empty text means no bound. The alert fires with no bounds or within a window from an
        // hour before to an hour after. It does not fire when the start lies an hour ahead or the
        // end an hour behind.
        string Xml(int? hours) => hours == null ? "" : e.CurrentTime.AddHours(hours.Value).ToString("yyyyMMdd HH:mm:ss");
        level.StartTimeXml = Xml(startHours);
        level.EndTimeXml = Xml(endHours);
        Assert.Equal(fires, new CustomLevelAlert { Parent = level, IsEnabled = true }.Check(e, e.PreviousPrice - 1));
    }

    [Fact]
    public void LinkedLevel_FollowsItsSource()
    {
        var source = Level(5000);
        // A linked level's price is its source's price plus Distance ticks: 5000 - 3 × 0.25 =
        // 4999.25. When the source moves to 5010 it reads 5009.25, and the 1 assigned to Price is
        // not what it reads back.
        var linked = (LinkedLevel)RuntimeHelpers.GetUninitializedObject(typeof(LinkedLevel));
        linked.Parent = source;
        linked.Distance = -3;
        Assert.Equal(4999.25, linked.Price);
        source.Price = 5010;
        linked.Price = 1;
        Assert.Equal(5009.25, linked.Price);
    }

    [Theory]
    [InlineData(5000, "ES 12-26", "", "", false, true)]
    [InlineData(0, "ES 12-26", "", "", false, false)]
    [InlineData(5000, "ES 03-27", "", "", false, false)]
    [InlineData(5000, "", "", "", false, false)]
    [InlineData(5000, "ES 12-26", "R1", "Trading", false, true)]
    [InlineData(5000, "ES 12-26", "S1", "", false, false)]
    [InlineData(5000, "ES 12-26", "", "Other", false, false)]
    [InlineData(5000, "ES 12-26", "", "Other", true, true)]
    public void Level_MatchesItsInstrumentIdAndWorkspace(double price, string instrument, string id, string workspace, bool allWorkspaces, bool matches)
    {
        // Filter needs the level's own instrument name and a price other than 0. An empty or
        // different instrument fails. An empty id matches any level id and another id fails. A
        // workspace other than the level's fails unless ShowInAllWorkspaces is set, and an empty
        // workspace passes.
        var level = Level(5000);
        level.Price = price;
        level.LevelId = "R1";
        level.Workspace = "Trading";
        level.ShowInAllWorkspaces = allWorkspaces;
        Assert.Equal(matches, level.Filter(instrument, id, workspace));
    }

    [Fact]
    public void Level_WithoutAWorkspace_PassesNoWorkspaceFilter()
    {
        var level = Level(5000);
        // With its workspace never set, the level fails a named workspace and passes an empty one.
        Assert.Equal((false, true), (level.Filter("ES 12-26", "", "Trading"), level.Filter("ES 12-26", "", "")));
    }

    // The level files cannot be read here (the serializer cannot reflect the levels' WPF line): the load logs that
    // and ends, and the manager reports its reload and the changes after it.
    [Fact]
    public void Manager_AfterALoadThatFails_ReportsTheReloadAndLaterChanges()
    {
        var manager = CustomLevelManager.Instance;
        var statuses = new List<CustomLevelChangeStatus>();
        CustomLevelsChangedEventHandler record = statuses.Add;
        manager.Changed += record;
        try
        {
            // The manager is a singleton, so the handler is removed in finally. The "test" file
            // passed to LevelChanged is unregistered there as well, so the shared manager does not
            // keep it.
            manager.LoadAllLevelsFromXml();
            var level = Level(5000);
            level.FileName = "test";
            manager.LevelChanged(level);
            Assert.Equal(new[] { CustomLevelChangeStatus.NeedsReload, CustomLevelChangeStatus.NeedsReload }, statuses);
        }
        finally
        {
            manager.Changed -= record;
            manager.UnregisterChangedFile("test");
        }
    }

    [Fact]
    public void DownloadService_WithTheLicenceServerRefusing_DownloadsNothing()
    {
        Assert.False(new CustomLevelsServices().CheckCustomLevelsServer());
        // The licence address is set here as well, because the add-on test class that also sets it
        // may not have run in this process.
        Environment.SetEnvironmentVariable("EVDELIX_API_URL", "http://127.0.0.1:9/api");
        var services = CustomLevelsServices.Instance;
        services.Start();
        try
        {
            // After Start against a refusing server, no download URL is known and no service is
            // listed. Stop runs in finally so the singleton's work ends even when an assertion
            // fails.
            Assert.True(string.IsNullOrEmpty(services.URL));
            Assert.Empty(services.Services);
        }
        finally { services.Stop(); }
    }
}
